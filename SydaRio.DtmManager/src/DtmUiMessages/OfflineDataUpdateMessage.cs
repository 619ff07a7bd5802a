using System.Runtime.Serialization;
using Fdt.Dtm;
using SydaRio.DtmManager.ParameterExposure;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary/>
  [DataContract]
  public class OfflineDataUpdateMessage : DtmEventMessage
  {
  }
}
