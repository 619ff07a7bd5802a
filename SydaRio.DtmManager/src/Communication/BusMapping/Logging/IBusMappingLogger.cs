/*
 * Contract for logging bus-mapping traffic: parameters to read or write, transaction requests, and
 * responses together with their requests, plus error, warning and info text in plain, exception or
 * format-string forms.
 */
using System;
using System.Collections.ObjectModel;
using Fdt.Communication;

namespace SydaRio.DtmManager.Communication.BusMapping.Logging
{
    public interface IBusMappingLogger
    {
        void LogParametersToRead(ReadOnlyCollection<ParameterData> parameters);

        void LogParametersToWrite(ReadOnlyCollection<ParameterData> parameters);

        void LogTransactionRequests(ReadOnlyCollection<TransactionRequest> transactionRequests);

        /// <summary>
        /// The requests are passed alongside the responses so a log entry can relate each response
        /// to what was sent.
        /// </summary>
        void LogTransactionResponses(ReadOnlyCollection<TransactionResponse> transactionResponses, ReadOnlyCollection<TransactionRequest> correspondingTransactionRequests);

        void LogError(string errorMessage);

        void LogError(Exception exception);

        void LogError(string messageFormat, params object[] args);

        void LogWarning(string errorMessage);

        void LogWarning(Exception exception);

        void LogWarning(string messageFormat, params object[] args);

        void LogInfo(string message);

        void LogInfo(string messageFormat, params object[] args);
    }
}
