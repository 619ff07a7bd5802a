using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{

  /// <summary>
  /// Distinct value meta information for UI mapping.
  /// </summary>
  [DataContract]
  public class DistinctValueUiInfo
  {
    /// <summary>
    /// Internally used index of this entry.
    /// </summary>
    [DataMember]
    public int Index { get; set; }

    /// <summary/>
    [DataMember]
    public string Caption { get; set; }

    /// <summary/>
    [DataMember]
    public SerializedValue SerializedValue { get; set; }
  }
}
