using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary>
  /// Sent when the DTM is Not Connected.
  /// </summary>
  [DataContract]
  public class DtmGoNotConnectedEventData : DtmEventMessage
  {
  }
}
