using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary>
  /// Sent when the DTM is Connected Online.
  /// </summary>
  [DataContract]
  public class DtmGoConnectedOnlineEventData : DtmEventMessage
  {
  }
}
