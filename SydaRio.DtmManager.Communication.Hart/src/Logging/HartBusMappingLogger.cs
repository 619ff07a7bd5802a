using System;
using System.Collections.ObjectModel;

using Fdt.Communication;

using SydaRio.DtmManager.Communication.BusMapping.Logging;

namespace SydaRio.DtmManager.Communication.Hart.Logging
{
    /// <summary>
    /// Concrete Bus Mapping Logger for Hart Client-Server Bus Mapping
    /// </summary>
    public class HartBusMappingLogger : BusMappingLogger
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dtmRootPath">The path of DTM Folder</param>
        /// <param name="dtmSystemTag">The Unique dtm system tag of the DTM's currently used in DTM Manager.</param>
        public HartBusMappingLogger(string dtmRootPath, Guid dtmSystemTag)
            : base(dtmRootPath, dtmSystemTag)
        {
        }

        /// <summary>
        /// Log the Transaction Response Data
        /// </summary>
        /// <param name="transactionResponses">The Transaction Responses</param>
        /// <param name="correspondingTransactionRequests">The Transaction Requests corresponding to the response</param>
        public override void LogTransactionResponses(ReadOnlyCollection<TransactionResponse> transactionResponses, ReadOnlyCollection<TransactionRequest> correspondingTransactionRequests)
        {
            // Skip un-necessary log message generation.
            if (LogConfiguration.LoggingLevel != LogLevel.AllCommunications)
            {
                // Returns before building the transaction data, so no work is done below
                // AllCommunications.
                return;
            }

            // Requests are paired with responses here, so the response log also holds the request
            // bytes.
            ReadOnlyCollection<TransactionData> transactionDataCollection =
                CreateTransactionDataCollection(transactionResponses, correspondingTransactionRequests);

            // Local time from DateTime.Now, not UTC.
            var logMessage = new HartTransactionResponsesLogMessage(DtmSystemTag, DateTime.Now, transactionDataCollection);

            EqueueLogMessage(logMessage);
        }

        /// <summary>
        /// Log the Transaction Request Data
        /// </summary>
        /// <param name="transactionRequests">The Transaction Requests</param>
        public override void LogTransactionRequests(ReadOnlyCollection<TransactionRequest> transactionRequests)
        {
            // Skip un-necessary log message generation.
            if (LogConfiguration.LoggingLevel != LogLevel.AllCommunications)
            {
                return;
            }

            var logMessage = new HartTransactionRequestsLogMessage(DtmSystemTag, DateTime.Now, transactionRequests);

            EqueueLogMessage(logMessage);
        }
    }
}
