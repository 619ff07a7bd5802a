using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary> Apply changes response. </summary>
  [DataContract]
  public class ApplyChangesResponse : DtmResponseMessage
  {
    #region Public Data Types and Public Fields

    /// <summary> Gets or sets a value indicating whether to apply. </summary>
    [DataMember]
    public bool Apply { get; set; }

    #endregion
  }
}
