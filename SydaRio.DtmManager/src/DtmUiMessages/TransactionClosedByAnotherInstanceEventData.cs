/*
 * Event message type with no data; the type alone is the whole message.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
    [DataContract]
    public class TransactionClosedByAnotherInstanceEventData : DtmEventMessage
    { }
}
