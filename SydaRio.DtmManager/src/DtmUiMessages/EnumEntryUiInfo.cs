using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{

  /// <summary>
  /// Enum entry meta information for UI mapping.
  /// </summary>
  [DataContract]
  public class EnumEntryUiInfo
  {
    /// <summary>
    /// Internally used index of this entry.
    /// </summary>
    [DataMember]
    public int Index { get; set; }

    /// <summary/>
    [DataMember]
    public string Caption { get; set; }
  }
}
