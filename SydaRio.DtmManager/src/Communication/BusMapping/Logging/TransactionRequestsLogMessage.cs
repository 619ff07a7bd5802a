/*
 * Log entry holding a batch of transaction requests; Log writes it as XML through the base class
 * only when the batch is non-null and holds at least one request.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Fdt.Communication;

namespace SydaRio.DtmManager.Communication.BusMapping.Logging
{
    [DataContract]
    public class TransactionRequestsLogMessage : LogMessage
    {
        public TransactionRequestsLogMessage(Guid dtmSystemTag, DateTime timestamp, ReadOnlyCollection<TransactionRequest> transactionRequests)
            : base(dtmSystemTag, timestamp)
        {
            this.TransactionRequests = transactionRequests;
        }

        [DataMember]
        public ReadOnlyCollection<TransactionRequest> TransactionRequests { get; private set; }

        public override void Log(System.IO.Stream stream)
        {
            // An empty batch writes nothing, not even the blank-line separator that the base
            // writer adds.
            if (this.TransactionRequests == null || this.TransactionRequests.Count == 0)
            {
                return;
            }

            base.Log(stream);
        }
    }
}
