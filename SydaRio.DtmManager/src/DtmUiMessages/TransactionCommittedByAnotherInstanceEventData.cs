/*
 * Event message type with no data members; the type alone carries the meaning.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
    [DataContract]
    public class TransactionCommittedByAnotherInstanceEventData : DtmEventMessage
    { }
}
