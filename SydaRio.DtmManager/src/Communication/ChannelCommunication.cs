/*
 * Abstract per-channel communication endpoint: subclasses perform connect, disconnect and
 * transactions, while this base validates its inputs and keeps a lock-guarded table that maps each
 * communication reference to the caller's abort callback. A successful connect completion adds an
 * entry and a successful disconnect completion removes it. InformCommunicationLinkAborted looks an
 * entry up, invokes it and removes it. Transactions go through DoTransaction, which routes
 * progress reports through CommunicationProgress before they reach the caller.
 */
using System;
using System.Collections.Generic;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using SydaRio.DtmManager.FdtIntegration;

namespace SydaRio.DtmManager.Communication
{
    public abstract class ChannelCommunication
    {
        /// <summary>
        /// Guards _abortCallbackMappingTable; every read and write of the table in this class
        /// happens inside a lock on this object.
        /// </summary>
        private readonly object _abortCallbackLockObj = new object();
        /// <summary>
        /// Holds one entry per open connection that supplied an abort callback; a connect response
        /// that reuses a reference still in the table makes AddAbortCallback throw.
        /// </summary>
        private readonly Dictionary<Guid, AbortCallback> _abortCallbackMappingTable =
            new Dictionary<Guid, AbortCallback>();

        /// <summary>
        /// Rejects a null or empty channelId with ArgumentException and a null deviceModel with
        /// ArgumentNullException; the execution type is stored without checks.
        /// </summary>
        protected ChannelCommunication(string channelId, DtmOperationExecutionType dtmOperationExecutionType,  DeviceModelBase deviceModel)
        {
            if (string.IsNullOrEmpty(channelId))
            {
                throw new ArgumentException("The channelId argument can't be null or empty.", "channelId");
            }

            if (deviceModel == null)
            {
                throw new ArgumentNullException("deviceModel");
            }

            this.ChannelId = channelId;
            this.DtmOperationExecutionType = dtmOperationExecutionType;
            this.DeviceModel = deviceModel;
        }

        public string ChannelId { get; private set; }

        public DtmOperationExecutionType DtmOperationExecutionType { get; private set; }

        protected DeviceModelBase DeviceModel { get; private set; }

      
        /// <summary>
        /// Runs inside the operation that BeginConnect schedules; the abortCallback is handed in
        /// here, but it is registered later, in ConnectAsyncCallback.
        /// </summary>
        protected internal abstract void Connect(ManualDtmOperation<ConnectResponse> operation, DtmOperationCancellationToken cancellationToken,
                                                 ConnectRequest request, ProgressCallback progress,
                                                 AbortCallback abortCallback);

        protected internal abstract void Disconnect(ManualDtmOperation<DisconnectResponse> operation, DisconnectRequest disconnectRequest,
                                                    ProgressCallback progress);

        /// <summary>
        /// Reached only through DoTransaction, so the progress callback it receives is either null
        /// or the wrapper around CommunicationProgress.
        /// </summary>
        protected internal abstract void Transaction(ManualDtmOperation<FdtList<TransactionResponse>> operation, DtmOperationCancellationToken cancellationToken, FdtList<TransactionRequest> requests,
                                                     Guid communicationReference,
                                                     ProgressCallback<FdtList<TransactionResponse>>
                                                         progressCallback);

        /// <summary>
        /// Completion callback of a connect operation: only a
        /// ManualDtmOperation&lt;ConnectResponse&gt; that succeeded has its response's
        /// CommunicationReference registered. Registration comes before the caller's callback, so
        /// the entry already exists when the caller learns of the completion, and the caller's
        /// callback also runs for operations that did not succeed.
        /// </summary>
        internal void ConnectAsyncCallback(IAsyncResult ar, AbortCallback abortCallback, AsyncCallback originAsyncCallback)
        {
            var manualDtmOperation = ar as ManualDtmOperation<ConnectResponse>;
            if (manualDtmOperation != null && manualDtmOperation.Status == DtmOperationStatus.Succeeded)
            {
                var connectResult = manualDtmOperation.GetResult();
                var communicationReference = connectResult.CommunicationReference;
                AddAbortCallback(communicationReference, abortCallback);
            }

            if (originAsyncCallback != null)
            {
                originAsyncCallback.Invoke(ar);
            }
        }

        /// <summary>
        /// Counterpart of ConnectAsyncCallback: a successful disconnect drops the entry for the
        /// reference in its response before the caller's callback runs, and other outcomes leave
        /// the table unchanged.
        /// </summary>
        internal void DisconnectAsyncCallback(IAsyncResult ar, AsyncCallback originAsyncCallback)
        {
            // The cast is to the disconnect operation type; when it yields null, no entry is removed.
            var manualDtmOperation = ar as ManualDtmOperation<DisconnectResponse>;
            if (manualDtmOperation != null && manualDtmOperation.Status == DtmOperationStatus.Succeeded)
            {
                var disconnectResult = manualDtmOperation.GetResult();
                var communicationReference = disconnectResult.CommunicationReference;
                RemoveAbortCallback(communicationReference);
            }

            if (originAsyncCallback != null)
            {
                originAsyncCallback.Invoke(ar);
            }
        }

        private void AddAbortCallback(Guid communicationReference, AbortCallback abortCallback)
        {
            // With no callback nothing is stored, so a later abort on this reference is only
            // logged as having no callback.
            if (abortCallback == null)
            {
                return;
            }

            lock (_abortCallbackLockObj)
            {
                if (_abortCallbackMappingTable.ContainsKey(communicationReference))
                {
                    throw new FdtOperationFailedException("The specific communicationReference already exits.");
                }

                _abortCallbackMappingTable.Add(communicationReference, abortCallback);
            }
        }

        /// <summary>
        /// Removing a reference that is not in the table does nothing, so a disconnect after an
        /// abort has already removed the entry has no effect on the table.
        /// </summary>
        private void RemoveAbortCallback(Guid communicationReference)
        {
            lock (_abortCallbackLockObj)
            {
                if (_abortCallbackMappingTable.ContainsKey(communicationReference))
                {
                    _abortCallbackMappingTable.Remove(communicationReference);
                }
            }
        }

        /// <summary>
        /// A null progress is passed on as null rather than wrapped; otherwise each report passes
        /// through CommunicationProgress before reaching the caller's callback.
        /// </summary>
        internal void DoTransaction(ManualDtmOperation<FdtList<TransactionResponse>> operation, DtmOperationCancellationToken cancellationToken, FdtList<TransactionRequest> requests,
                                    Guid communicationReference,
                                    ProgressCallback<FdtList<TransactionResponse>> progress)
        {
            if (progress == null)
            {
                Transaction(operation, cancellationToken, requests, communicationReference, null);
            }
            else
            {
                Transaction(operation, cancellationToken, requests, communicationReference,
                            (progressInfo, asyncState) => CommunicationProgress(progressInfo, asyncState, progress));
            }
        }

        /// <summary>
        /// Replaces a non-null intermediate result with what its Clone returns before forwarding
        /// the report; progressCallback is non-null here because DoTransaction builds this wrapper
        /// only when it has one.
        /// </summary>
        private void CommunicationProgress(ProgressInfo<FdtList<TransactionResponse>> progressInfo, object asyncState,
                                           ProgressCallback<FdtList<TransactionResponse>> progressCallback)
        {
            if (progressInfo != null && progressInfo.IntermediateResult != null)
            {
                progressInfo.IntermediateResult = progressInfo.IntermediateResult.Clone();
            }

            progressCallback.Invoke(progressInfo, asyncState);
        }

        /// <summary>
        /// Called by subclasses when a link drops. The callback is fetched under the lock but
        /// invoked outside it, so callback code never runs while the table is locked.
        /// </summary>
        protected void InformCommunicationLinkAborted(AbortMessage abortMessage)
        {
            AbortCallback abortCallback = null;
            var communicationReference = abortMessage.CommunicationReference;
            lock (_abortCallbackLockObj)
            {
                if (_abortCallbackMappingTable.ContainsKey(communicationReference))
                {
                    abortCallback = _abortCallbackMappingTable[communicationReference];
                }
            }

            // A missing entry, for example when connect supplied no abort callback or a disconnect
            // already removed it, is logged as an error and then ignored.
            if (abortCallback == null)
            {
                DeviceModel.DtmComponent.Logger.LogError(this, string.Format("The abortCallback for connection '{0}' is null.", communicationReference));
                return;
            }

            try
            {
                abortCallback.Invoke(abortMessage);
            }
            catch (Exception ex)
            {
                // The exception is logged here and then rethrown to the subclass that reported the
                // abort.
                DeviceModel.DtmComponent.Logger.LogError(this, ex, "An exception occured while invoking child AbortCallback.");
                throw;
            }
            finally
            {
                // Runs whether or not the callback threw, so the entry is gone after either
                // outcome and a second abort for the same reference is only logged.
                RemoveAbortCallback(communicationReference);
            }
        }
    }
}
