using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary/>
  [DataContract]
  public class ParameterLookingInfo
  {
    /// <summary/>
    [DataMember]
    public string ParameterId { get; set; }
  }
}
