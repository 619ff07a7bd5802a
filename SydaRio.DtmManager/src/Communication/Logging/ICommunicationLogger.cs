/*
 * Contract for logging a batch of transaction info records at once.
 */
using System.Collections.Generic;

namespace SydaRio.DtmManager.Communication.Logging
{
    public interface ICommunicationLogger
    {
        void LogTransactions(IEnumerable<TransactionInfo> transactionInfoList);
    }
}
