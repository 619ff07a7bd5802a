using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{

  /// <summary>
  /// Event data send from DTM to UI.
  /// </summary>
  [DataContract]
  public class DatasetInitializedEventData : DtmEventMessage
  {
  }
}
