/*
 * Implements the begin, cancel and end calls of IChildCommunication by wrapping each request in a
 * ManualDtmOperation and starting it on the scheduler in a group named after the channel, using
 * that channel's execution type. Channel objects live in a dictionary guarded by _lockObj.
 * BeginConnect creates one on first use through CreateChannelCommunication, while transactions and
 * disconnects only look up an existing one. Connect and disconnect completions pass through the
 * channel's callbacks, which update its abort-callback table before the caller's own callback
 * runs.
 */
using System;
using System.Collections.Generic;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

namespace SydaRio.DtmManager.Communication
{
    public abstract class ChildCommunicationBase : IChildCommunication
    {
        /// <summary>
        /// Prefixed to the channel id to name the scheduler group, so channel "A" yields group
        /// "ChannelCommunicationA" for all of its connects, transactions and disconnects.
        /// </summary>
        private const string ChannelCommunicationGroupNamePrefix = "ChannelCommunication";

        /// <summary>
        /// Maps each channel id to its channel object; it is accessed only inside a lock on
        /// _lockObj.
        /// </summary>
        private readonly Dictionary<string, ChannelCommunication> _channelCommunicationMappingTable;
        private readonly IDtmOperationController _scheduler;

        protected ChildCommunicationBase(IDtmOperationController scheduler)
        {
            _scheduler = scheduler;
            _channelCommunicationMappingTable = new Dictionary<string, ChannelCommunication>();
        }

        /// <summary>
        /// GetChannelCommunication creates the channel when it is missing, so the null check below
        /// fails only when CreateChannelCommunication returned null.
        /// </summary>
        System.IAsyncResult IChildCommunication.BeginConnect(string channelId, ConnectRequest request, ProgressCallback progress, AbortCallback abortCallback, AsyncCallback callback, object asyncState)
        {
            var channelCommunication = GetChannelCommunication(channelId);
            if (channelCommunication == null)
            {
                throw new FdtOperationFailedException(string.Format("A ChannelCommunication is not created for channel {0}.", channelId));
            }

            var groupName = ChannelCommunicationGroupNamePrefix + channelId;

            // The work lambda hands the scheduler's cancellation token to Connect, and completion
            // goes through ConnectAsyncCallback so the abort callback is registered before the
            // caller's callback runs.
            var dtmOperation =
                new ManualDtmOperation<ConnectResponse>(
                    "Connect",
                    (ManualDtmOperation<ConnectResponse> operation, DtmOperationCancellationToken token) => channelCommunication.Connect(operation, token, request, progress, abortCallback), 
                    (ar) => channelCommunication.ConnectAsyncCallback(ar, abortCallback, callback),
                    asyncState);

            _scheduler.Start(groupName, dtmOperation, channelCommunication.DtmOperationExecutionType);

            // The returned operation is the IAsyncResult that CancelConnect and EndConnect expect.
            return dtmOperation;
        }

        /// <summary>
        /// Accepts only an operation produced by BeginConnect; anything else, including null,
        /// raises ArgumentException.
        /// </summary>
        void IChildCommunication.CancelConnect(System.IAsyncResult asyncResult)
        {
            var operation = asyncResult as ManualDtmOperation<ConnectResponse>;
            if (operation == null)
            {
                throw new ArgumentException("Could not interpret the async result.", "asyncResult");
            }

            operation.Cancel();
        }

        ConnectResponse IChildCommunication.EndConnect(System.IAsyncResult asyncResult)
        {
            return DtmOperation<ConnectResponse>.End(asyncResult);
        }

        /// <summary>
        /// Unlike BeginConnect, this never creates a channel: FindChannelCommunication throws for
        /// an unknown id, so the null check below fires only for a stored null.
        /// </summary>
        System.IAsyncResult IChildCommunication.BeginCommunicationRequest(
            string channelId,
            FdtList<TransactionRequest> request,
            Guid communicationReference,
            ProgressCallback<FdtList<TransactionResponse>> progress,
            AsyncCallback callback,
            object asyncState)
        {
            var channelCommunication = FindChannelCommunication(channelId);
            if (channelCommunication == null)
            {
                throw new FdtOperationFailedException(string.Format("A ChannelCommunication is not created for channel {0}.", channelId));
            }

            var groupName = ChannelCommunicationGroupNamePrefix + channelId;

            // The caller's completion callback is passed straight through, because DoTransaction
            // wraps only the progress callback.
            var dtmOperation =
                new ManualDtmOperation<FdtList<TransactionResponse>>(
                    "Transaction",
                    (ManualDtmOperation<FdtList<TransactionResponse>> operation, DtmOperationCancellationToken token) =>
                    channelCommunication.DoTransaction(operation, token, request, communicationReference, progress), callback,
                    asyncState);

            _scheduler.Start(groupName, dtmOperation, channelCommunication.DtmOperationExecutionType);

            return dtmOperation;
        }

        /// <summary>
        /// Accepts only transaction operations from BeginCommunicationRequest.
        /// </summary>
        void IChildCommunication.CancelCommunicationRequest(System.IAsyncResult asyncResult)
        {
            var operation = asyncResult as ManualDtmOperation<FdtList<TransactionResponse>>;
            if (operation == null)
            {
                throw new ArgumentException("Could not interpret the async result.", "asyncResult");
            }

            operation.Cancel();
        }

        FdtList<TransactionResponse> IChildCommunication.EndCommunicationRequest(System.IAsyncResult asyncResult)
        {
            return DtmOperation<FdtList<TransactionResponse>>.End(asyncResult);
        }

        /// <summary>
        /// Requires an existing channel, like BeginCommunicationRequest. The work lambda takes no
        /// token, matching Disconnect, and completion goes through DisconnectAsyncCallback so the
        /// abort entry is dropped.
        /// </summary>
        System.IAsyncResult IChildCommunication.BeginDisconnect(string channelId, DisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            var channelCommunication = FindChannelCommunication(channelId);
            if (channelCommunication == null)
            {
                throw new FdtOperationFailedException(string.Format("A ChannelCommunication is not created for channel {0}.", channelId));
            }

            var groupName = ChannelCommunicationGroupNamePrefix + channelId;
            var dtmOperation =
                new ManualDtmOperation<DisconnectResponse>(
                    "Disconnect",
                    (ManualDtmOperation<DisconnectResponse> operation) => channelCommunication.Disconnect(operation, request, progress), 
                    (ar) => channelCommunication.DisconnectAsyncCallback(ar, callback),asyncState);

            _scheduler.Start(groupName, dtmOperation, channelCommunication.DtmOperationExecutionType);

            return dtmOperation;
        }

        DisconnectResponse IChildCommunication.EndDisconnect(System.IAsyncResult asyncResult)
        {
            return DtmOperation<DisconnectResponse>.End(asyncResult);
        }

        /// <summary>
        /// Called under _lockObj and only when the id has no entry yet.
        /// </summary>
        protected abstract ChannelCommunication CreateChannelCommunication(string channelId);

        private  ChannelCommunication GetChannelCommunication(string channelId)
        {
            lock (_lockObj)
            {
                if (!_channelCommunicationMappingTable.ContainsKey(channelId))
                {
                    var channelCommunication = CreateChannelCommunication(channelId);
                    _channelCommunicationMappingTable.Add(channelId, channelCommunication);
                }

                return _channelCommunicationMappingTable[channelId];
            }
        }

        /// <summary>
        /// Throws FdtOperationFailedException for an unknown id after releasing the lock, so
        /// callers never get null for a missing channel.
        /// </summary>
        protected ChannelCommunication FindChannelCommunication(string channelId)
        {
            lock (_lockObj)
            {
                if (_channelCommunicationMappingTable.ContainsKey(channelId))
                {
                    return _channelCommunicationMappingTable[channelId];
                }
            }

            throw new FdtOperationFailedException(string.Format("Can't find the associated ChannelCommunication of the channel '{0}'.", channelId));
        }

        /// <summary>
        /// Non-throwing lookup: returns false with a null out value when the id is unknown.
        /// </summary>
        protected bool TryFindChannelCommunication(string channelId, out ChannelCommunication channelCommunication)
        {
            channelCommunication = null;
            lock (_lockObj)
            {
                if (_channelCommunicationMappingTable.ContainsKey(channelId))
                {
                    channelCommunication = _channelCommunicationMappingTable[channelId];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the values into a new list under the lock, so callers can enumerate the result
        /// without holding the lock, and later additions don't change it.
        /// </summary>
        protected IEnumerable<ChannelCommunication> FindAllChannelCommunications()
        {
            lock (_lockObj)
            {
                var all = new List<ChannelCommunication>();
                foreach (var channelCommunication in _channelCommunicationMappingTable.Values)
                {
                    all.Add(channelCommunication);
                }
                return all;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this is set before any method can
        /// lock on it, even though it is declared last.
        /// </summary>
        private readonly object _lockObj = new object();


    }
}
