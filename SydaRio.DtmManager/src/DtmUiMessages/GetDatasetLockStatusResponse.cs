using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{

  /// <summary> Get dataset lock status response. </summary>
  [DataContract]
  public class GetDatasetLockStatusResponse : DtmResponseMessage
  {
    /// <summary> Gets or sets a value indicating whether the dataset is locked or not. </summary>
    [DataMember]
    public DatasetLockStatus DatasetLockStatus { get; set; }
  }
}
