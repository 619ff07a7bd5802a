using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary>
  /// Sent when the DTM is Offline.
  /// </summary>
  [DataContract]
  public class DtmGoOfflineEventData : DtmEventMessage
  {
  }
}
