using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{

  /// <summary>
  /// This message contains information about all parameters, that have changed their values or their condition 
  /// on device.
  /// </summary>
  [DataContract]
  public class OnlineParametersChangedEventData : DtmEventMessage
  {
    /// <summary/>
    [DataMember]
    public ParameterUiInfo[] ParameterUiInfos { get; set; }
  }
}
