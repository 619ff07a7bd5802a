/*
 * Runs child transactions of a gateway by translating them into requests on the parent
 * communication and translating the answers back. Transaction creates a protocol mapping job, maps
 * the child requests and starts an asynchronous parent request. CommunicationCallback ends that
 * request and maps the responses. It then either starts another round while the job reports
 * NeedMoreTransactions, or completes the operation. CommunicationProgress rescales parent progress
 * into overall child progress using a GatewayTransactionPercent per child reference. These entries
 * sit in a dictionary shared by the callbacks and guarded by one lock. The completion paths in
 * CommunicationCallback detach the job's abort handler and drop the percent entry.
 */
using System;
using System.Collections.Generic;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using SydaRio.DtmManager.FdtIntegration;

namespace SydaRio.DtmManager.Communication.Gateway;

public abstract class GatewayChannelCommunication : ChannelCommunication
{
    /// <summary>
    /// Guards every access to _transactionPercents, because progress and completion callbacks
    /// arrive asynchronously alongside new Transaction calls.
    /// </summary>
    private readonly object _lockObject;
    /// <summary>
    /// Progress bookkeeping keyed by child communication reference; an entry lives from the start
    /// of a Transaction until that transaction completes or fails.
    /// </summary>
    private readonly Dictionary<Guid, GatewayTransactionPercent> _transactionPercents;

    protected GatewayChannelCommunication(string channelId, DtmOperationExecutionType dtmOperationExecutionType, DeviceModelBase deviceModel)
        : base(channelId, dtmOperationExecutionType, deviceModel)
    {
        if (deviceModel == null)
        {
            throw new ArgumentNullException("deviceModel");
        }
        _lockObject = new object();
        _transactionPercents = new Dictionary<Guid, GatewayTransactionPercent>();
    }

    /// <summary>
    /// Child-to-parent reference mapping; Transaction uses it to pick the parent connection that
    /// carries a child's traffic.
    /// </summary>
    protected abstract Guid GetParentCommunicationReference(Guid childCommunicationReference);

    protected abstract bool TryGetChildCommunicationReference(Guid parentCommunicationReference, out Guid childCommunication);

    protected internal abstract bool AssociatedWithAnyChildConnection(Guid parentCommunicationReference);

    protected abstract IEnumerable<Guid> GetAllChildCommunicationReferences();

    protected abstract void RemoveChildCommunicationReference(Guid childCommunicationReference);

    /// <summary>
    /// Fans a parent abort out to every tracked child. For each child reference, a fresh mapping
    /// job translates the abort message, the child link is told, the reference is dropped and the
    /// OnChildConnectionAborted hook runs.
    /// </summary>
    protected internal virtual void ParentConnectionAbort(AbortMessage parentAbortMessage)
    {
        foreach (var childCommunicationReference in GetAllChildCommunicationReferences())
        {
            var protocolMappingJob = DeviceModel.ProtocolMapping.CreateProtocolMappingJob(ChannelId, DeviceModel);
            var childAbortMessage = protocolMappingJob.MapAbortMessage(parentAbortMessage, childCommunicationReference);
            InformCommunicationLinkAborted(childAbortMessage);
            RemoveChildCommunicationReference(childCommunicationReference);
            OnChildConnectionAborted(childCommunicationReference);
        }
    }

    /// <summary>
    /// Hook for derived classes, called after a child link was reported aborted, either by a parent
    /// abort or by a mapping job's request; empty by default.
    /// </summary>
    protected virtual void OnChildConnectionAborted(Guid childCommunicationReference)
    {
    }

    protected internal override void Transaction(ManualDtmOperation<FdtList<TransactionResponse>> operation,
                                                 DtmOperationCancellationToken cancellationToken,
                                                 FdtList<TransactionRequest> requests, Guid communicationReference,
                                                 ProgressCallback<FdtList<TransactionResponse>> progress)
    {
        try
        {
            lock (_lockObject)
            {
                // Remove-then-add gives a reused communication reference a fresh zeroed entry;
                // Dictionary.Add alone would throw on the duplicate key.
                if (_transactionPercents.ContainsKey(communicationReference))
                {
                    _transactionPercents.Remove(communicationReference);
                }
                _transactionPercents.Add(communicationReference, new GatewayTransactionPercent());
            }
            var parentCommReference = GetParentCommunicationReference(communicationReference);
            var protocolMappingJob = DeviceModel.ProtocolMapping.CreateProtocolMappingJob(ChannelId, DeviceModel);
            // The job may raise AbortChildConnectionRequired while this transaction runs;
            // CommunicationCallback detaches the handler when the transaction finishes or fails.
            protocolMappingJob.AbortChildConnectionRequired += AbortChildConnection;
            var newRequests = protocolMappingJob.MapRequests(requests, communicationReference);

            // The operation is passed as async state so CommunicationCallback can recover it; both
            // lambdas capture the same job and child reference for use in later rounds.
            DeviceModel.CommunicationProvider.BeginCommunicationRequest(newRequests, parentCommReference,
                                                                        (progressInfo, state) =>
                                                                        CommunicationProgress(progressInfo, progress,
                                                                                              protocolMappingJob,
                                                                                              communicationReference),
                                                                        asyncResult =>
                                                                        CommunicationCallback(asyncResult, progress,
                                                                                              requests,
                                                                                              protocolMappingJob,
                                                                                              parentCommReference,
                                                                                              communicationReference),
                                                                        operation);
        }
        catch (Exception exception)
        {
            // A failure while starting drops the percent entry, logs the error and hands it to the
            // caller through the operation instead of throwing.
            RemoveTransactionPercentInfo(communicationReference);
            DeviceModel.DtmComponent.Logger.LogError(this, exception, exception.Message);
            operation.SetException(exception);
        }
    }

    private void CommunicationCallback(IAsyncResult asyncResult, ProgressCallback<FdtList<TransactionResponse>> progress,
                                       FdtList<TransactionRequest> requests, ProtocolMappingJobBase protocolMappingJob,
                                       Guid parentCommReference, Guid childCommReference)
    {
        // Without the operation there is nothing to complete, so cleanup is done and the exception
        // propagates to whoever invoked this callback.
        var operation = asyncResult.AsyncState as ManualDtmOperation<FdtList<TransactionResponse>>;
        if (operation == null)
        {
            protocolMappingJob.AbortChildConnectionRequired -= AbortChildConnection;
            RemoveTransactionPercentInfo(childCommReference);
            throw new FdtInvalidReferenceException("Can't cast IAsyncResult.AsyncState to ManualDtmOperation<FdtList<TransactionResponse>> type.");
        }

        try
        {
            GatewayTransactionPercent transactionPercent;
            lock (_lockObject)
            {
                // The indexer throws KeyNotFoundException if the entry was already removed; the
                // catch below then fails the operation.
                transactionPercent = _transactionPercents[childCommReference];
            }
            // Freezes the progress reached so far as the baseline for the next round, so
            // CommunicationProgress spreads only later progress over the remaining span.
            transactionPercent.PercentOfCompletedParentTransactionGroups = transactionPercent.PercentOfAllChildTransactions;

            var responses = DeviceModel.CommunicationProvider.EndCommunicationRequest(asyncResult);
            var resultResponses = protocolMappingJob.MapResponses(responses, childCommReference);
            // For multi-round mapping, the same original child requests are mapped again and sent
            // with the same operation as state, so this callback repeats until the job reports no
            // more transactions. Only the last round's mapped responses are passed to SetResult.
            if (protocolMappingJob.NeedMoreTransactions)
            {
                var newRequests = protocolMappingJob.MapRequests(requests, childCommReference);
                DeviceModel.CommunicationProvider.BeginCommunicationRequest(newRequests, parentCommReference,
                                                                            (progressInfo, state) =>
                                                                            CommunicationProgress(progressInfo, progress,
                                                                                                  protocolMappingJob, childCommReference),
                                                                            asyncRes =>
                                                                            CommunicationCallback(asyncRes, progress,
                                                                                                  requests,
                                                                                                  protocolMappingJob,
                                                                                                  parentCommReference,
                                                                                                  childCommReference),
                                                                            asyncResult.AsyncState);
            }
            else
            {
                protocolMappingJob.AbortChildConnectionRequired -= AbortChildConnection;
                RemoveTransactionPercentInfo(childCommReference);
                operation.SetResult(resultResponses);
            }
        }
        catch (Exception exception)
        {
            protocolMappingJob.AbortChildConnectionRequired -= AbortChildConnection;
            RemoveTransactionPercentInfo(childCommReference);
            DeviceModel.DtmComponent.Logger.LogError(this, exception, exception.Message);
            operation.SetException(exception);
        }
    }

    private void CommunicationProgress(ProgressInfo<FdtList<TransactionResponse>> progressInfo,
                                       ProgressCallback<FdtList<TransactionResponse>> progressCallback,
                                       ProtocolMappingJobBase protocolMappingJob, Guid communicationReference)
    {
        // A missing callback means nothing to report; a missing entry means the transaction has
        // already finished or failed.
        if (progressCallback == null)
        {
            return;
        }

        GatewayTransactionPercent transactionPercent;
        lock (_lockObject)
        {
            if (!_transactionPercents.ContainsKey(communicationReference))
            {
                return;
            }

            transactionPercent = _transactionPercents[communicationReference];
        }

        // Scales parent progress into the span between the baseline and the job's creation
        // percentage, using integer division. Example: baseline 40, PercentTransactionsCreation 80
        // and parent at 50 give 40 + 50 * 40 / 100 = 60. Baseline 0, creation 10 and parent 33
        // give 330 / 100 = 3.
        var totalPercent = transactionPercent.PercentOfCompletedParentTransactionGroups +
                           (progressInfo.PercentComplete *
                            (protocolMappingJob.PercentTransactionsCreation -
                             transactionPercent.PercentOfCompletedParentTransactionGroups)) / 100;

        var convertedProgressInfo = new ProgressInfo<FdtList<TransactionResponse>>(totalPercent)
        {
            Message = progressInfo.Message
        };
        progressCallback(convertedProgressInfo, null);
        // Stored after reporting, so the next completion callback takes it as the new baseline.
        transactionPercent.PercentOfAllChildTransactions = totalPercent;
    }

    private void RemoveTransactionPercentInfo(Guid childCommunication)
    {
        lock (_lockObject)
        {
            // Dictionary.Remove returns false for an absent key instead of throwing, so repeated
            // cleanup for one reference does not fail.
            _transactionPercents.Remove(childCommunication);
        }
    }

    /// <summary>
    /// Handler for the mapping job's AbortChildConnectionRequired event; unlike
    /// ParentConnectionAbort, it does not remove the child reference.
    /// </summary>
    private void AbortChildConnection(Guid childCommunicationReference, AbortMessage abortMessage)
    {
        InformCommunicationLinkAborted(abortMessage);
        OnChildConnectionAborted(childCommunicationReference);
    }
}
