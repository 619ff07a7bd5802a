/*
 * Log entry for a batch of response-and-request pairs; Log writes it as XML through the base class
 * only when the batch is non-null and holds at least one pair.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Communication.BusMapping.Logging
{
    [DataContract]
    public class TransactionResponsesLogMessage : LogMessage
    {
        public TransactionResponsesLogMessage(Guid dtmSystemTag, DateTime timestamp, ReadOnlyCollection<TransactionData> transactionDataCollection)
            : base(dtmSystemTag, timestamp)
        {
            this.TransactionDataCollection = transactionDataCollection;
        }

        [DataMember]
        public ReadOnlyCollection<TransactionData> TransactionDataCollection { get; private set; }

        public override void Log(System.IO.Stream stream)
        {
            // An empty batch writes nothing, not even the blank-line separator that the base
            // writer adds.
            if (this.TransactionDataCollection == null || this.TransactionDataCollection.Count == 0)
            {
                return;
            }

            base.Log(stream);
        }
    }
}
