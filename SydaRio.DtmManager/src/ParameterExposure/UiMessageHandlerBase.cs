/*
 * Base for handlers that answer batches of DTM UI request messages for a device model.
 * ProcessRequestMessages is the entry point. When the first message is a dataset-initialization
 * check, it answers that alone. Otherwise it either parks the batch, with its operation,
 * cancellation token and progress callback, in a locked pending list, or it waits for the dataset,
 * moves UI-initialization requests to the front and passes the batch to the subclass's
 * DoProcessMessages. After each directly processed batch, parked batches are replayed if
 * CanRunUiRequestsHandlingOperations allows, and a failed replay completes its operation with an
 * ErrorResponse. Both hooks return false here, so by default nothing is parked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.ParameterExposure
{
    /// <summary>
    /// Base class for handling User-Interface-specific messages.
    /// </summary>
    /// <remarks>
    /// Within this class, messages are handled that are UI-related, e.g. messages that require UI information.
    /// Implementations of this class are also responsible for setting up the UI.
    /// </remarks>
    public abstract class UiMessageHandlerBase
    {
        /// <summary>
        /// A class that wraps an <see cref="ManualDtmOperation{TResult}"/>
        /// together with its <see cref="DtmRequestMessage"/> objects to be handled.
        /// </summary>
        /// <remarks>
        /// Instances of this class are persisted in order to execute the UI requests
        /// with which the enclosed operations are associated with in a delayed manner.
        /// </remarks>
        protected class UiRequestsHandlingOperation
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="UiRequestsHandlingOperation" /> class.
            /// </summary>
            /// <param name="requestMessages">The <see cref="DtmRequestMessage"/> objects belonging to a single DTM operation.</param>
            /// <param name="uiRequestsHandlingOperation">The DTM operation to be persisted.</param>
            /// <param name="cancellationToken">The cancellation token for this operation.</param>
            /// <param name="progressCallback">The operations progress callback.</param>
            public UiRequestsHandlingOperation(IEnumerable<DtmRequestMessage> requestMessages, ManualDtmOperation<IEnumerable<DtmResponseMessage>> uiRequestsHandlingOperation, DtmOperationCancellationToken cancellationToken, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback)
            {
                // Only the request messages and the operation are checked; the token and callback
                // are stored as given.
                if (requestMessages == null)
                {
                    throw new ArgumentNullException("requestMessages");
                }

                if (uiRequestsHandlingOperation == null)
                {
                    throw new ArgumentNullException("uiRequestsHandlingOperation");
                }

                RequestMessages = requestMessages;
                DtmOperation = uiRequestsHandlingOperation;
                CancellationToken = cancellationToken;
                ProgressCallback = progressCallback;
            }

            /// <summary>
            /// Gets the cancellation token for this operation.
            /// </summary>
            public DtmOperationCancellationToken CancellationToken { get; private set; }

            /// <summary>
            /// Gets the <see cref="DtmRequestMessage"/> objects with which this class has been instantiated.
            /// </summary>
            public IEnumerable<DtmRequestMessage> RequestMessages { get; private set; }

            /// <summary>
            /// Gets the DTM operation with which this class has been instantiated.
            /// </summary>
            public ManualDtmOperation<IEnumerable<DtmResponseMessage>> DtmOperation { get; private set; }

            /// <summary>
            /// Gets the progress callback with which this class has been instantiated.
            /// </summary>
            public ProgressCallback<FdtList<DtmResponseMessage>> ProgressCallback { get; private set; }
        }

        /// <summary>
        /// Dereferenced in the constructor to read its culture, so it has to be supplied.
        /// </summary>
        private readonly DeviceModelBase _deviceModel;
        private readonly DtmOperationExecutionType _operationExecutionType;
        /// <summary>
        /// Guards the pending list in the save, replay and unregister paths.
        /// </summary>
        private readonly object _pendingOpertionsLock = new object();
        /// <summary>
        /// Created on the first save; null means nothing has been parked yet.
        /// </summary>
        private List<UiRequestsHandlingOperation> _pendingUiRequestsHandlingOperations;

        /// <summary>
        /// Gets a value indicating whether this instance has been properly initialized.
        /// </summary>
        public bool Initialized { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the user interface has been properly initialized.
        /// </summary>
        public bool UiInitialized { get; protected set; }

        /// <summary>
        /// Gets the <see cref="DtmOperationExecutionType"/> of this message handler.
        /// </summary>
        public DtmOperationExecutionType DtmOperationExecutionType
        {
            get
            {
                return _operationExecutionType;
            }
        }

        /// <summary>
        /// Readable by subclasses but settable only within this assembly.
        /// </summary>
        protected internal Guid InvokedId { get; internal set; }

        protected internal int FunctionId { get; internal set; }
        
        /// <summary>
        /// Starts as the device model's culture, is replaced by HandleChangeCultureRequest, and is
        /// passed to each mapper that CreateUiMapper builds.
        /// </summary>
        protected CultureInfo CurrentUiCulture { get; set; }

        /// <summary>
        /// Used to interact with dtmMANAGER
        /// </summary>
        protected DeviceModelBase DeviceModel { get { return _deviceModel; } }

        protected UiMessageHandlerBase(DeviceModelBase deviceModel, DtmOperationExecutionType operationExecutionType)
        {
            this._deviceModel = deviceModel;
            _operationExecutionType = operationExecutionType;

            CurrentUiCulture = _deviceModel.CurrentCulture;
        }

        internal void ProcessRequestMessages(ManualDtmOperation<IEnumerable<DtmResponseMessage>> dtmOperationContext, DtmOperationCancellationToken cancellationToken, IEnumerable<DtmRequestMessage> requestMessages,
                                    ProgressCallback<FdtList<DtmResponseMessage>> progressCallback)
        {
            if (dtmOperationContext == null)
            {
                throw new ArgumentNullException("dtmOperationContext");
            }

            if (requestMessages == null)
            {
                throw new ArgumentNullException("requestMessages");
            }

            // Only the first message is inspected. A batch such as [check, X] gets only the check
            // answered, and X receives no response. An empty batch yields null and falls through
            // to normal handling.
            var firstType = requestMessages.FirstOrDefault();
            if (firstType is CheckDatasetInitializationRequest)
            {
                var dtmResponseMessages = new FdtList<DtmResponseMessage>();
                // The reply reports the device model's InitializingDataset value and completes the
                // operation without waiting for the dataset.
                var checkDatasetInitializationResponse = new CheckDatasetInitializationResponse(DeviceModel.InitializingDataset);
                dtmResponseMessages.Add(checkDatasetInitializationResponse);
                dtmOperationContext.SetResult(dtmResponseMessages);
                return;
            }

            // A parked batch returns without setting a result; its operation completes only when
            // the batch is replayed.
            if (PendUiRequestsHandlingOperation(requestMessages))
            {
                var uiRequestsHandlingOperationContext = new UiRequestsHandlingOperation(requestMessages, dtmOperationContext, cancellationToken, progressCallback);
                SavePendingUiRequestsHandlingOperation(uiRequestsHandlingOperationContext);
                return;
            }

            try
            {
                // Runs before sorting and dispatch, so the subclass does not see the batch until
                // this wait returns.
                DeviceModel.WaitForInitializingDataset();

                var requestMessagesSorted = SortRequestMessages(requestMessages);
                DoProcessMessages(dtmOperationContext, cancellationToken, requestMessagesSorted, progressCallback);
            }
            finally
            {
                // In the finally block, so pending batches are replayed even when
                // DoProcessMessages throws; the exception still propagates afterwards.
                if (CanRunUiRequestsHandlingOperations())
                {
                    RunPendingUiRequestsHandlingOperations();
                }
            }
        }

        /// <summary>
        /// On the direct path the base sets no result, so the implementation has to complete
        /// dtmOperationContext itself.
        /// </summary>
        public abstract void DoProcessMessages(ManualDtmOperation<IEnumerable<DtmResponseMessage>> dtmOperationContext, DtmOperationCancellationToken cancellationToken, IEnumerable<DtmRequestMessage> requestMessages,
            ProgressCallback<FdtList<DtmResponseMessage>> progressCallback);

        /// <summary>
        /// Discards every parked batch; their operations are given no result here.
        /// </summary>
        public virtual void Unregister()
        {
            lock (_pendingOpertionsLock)
            {
                if (_pendingUiRequestsHandlingOperations == null)
                {
                    return;
                }

                if (!_pendingUiRequestsHandlingOperations.Any())
                {
                    return;
                }

                _pendingUiRequestsHandlingOperations.Clear();
            }
        }

        /// <summary>
        /// Uses an exact type match, so subclasses of InitializeDtmUiRequest do not count here,
        /// unlike in SortRequestMessages, which uses "is".
        /// </summary>
        protected internal virtual bool ContainsInitialRequestMessage(IEnumerable<DtmRequestMessage> requestMessages)
        {
            foreach (var message in requestMessages)
            {
                if (message.GetType() == typeof(InitializeDtmUiRequest))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each initialization request is inserted at index 0, which reverses their relative order.
        /// For example, [A, Init1, B, Init2] becomes [Init1, A], then [Init1, A, B], and finally
        /// [Init2, Init1, A, B].
        /// </summary>
        protected virtual IEnumerable<DtmRequestMessage> SortRequestMessages(IEnumerable<DtmRequestMessage> requestMessages)
        {
            var requestMessagesSorted = new List<DtmRequestMessage>();
            foreach (var message in requestMessages)
            {
                if (message is InitializeDtmUiRequest)
                {
                    requestMessagesSorted.Insert(0, message);
                }
                else
                {
                    requestMessagesSorted.Add(message);
                }
            }
            return requestMessagesSorted;
        }

        /// <summary>
        /// Hook deciding whether a batch is parked instead of processed now; the base never parks.
        /// </summary>
        protected virtual bool PendUiRequestsHandlingOperation(IEnumerable<DtmRequestMessage> requestMessages)
        {
            return false;
        }

        /// <summary>
        /// Hook allowing parked batches to be replayed after a direct batch; the base never
        /// replays.
        /// </summary>
        protected virtual bool CanRunUiRequestsHandlingOperations()
        {
            return false;
        }

        protected DtmResponseMessage HandleUnknownRequest(DtmRequestMessage request)
        {
            // Names the request's full type name, or "(null)" when no request was given.
            var requestType = request != null ? request.GetType().FullName : "(null)";
            var errorResponse = new ErrorResponse();
            errorResponse.ErrorDescription = string.Format(CultureInfo.InvariantCulture, "The request of type {0} is not implemented in the DTM business logic.", requestType);
            return errorResponse;
        }

        protected DtmResponseMessage HandleChangeCultureRequest(ChangeCultureRequest changeCultureRequest)
        {
            // An unknown culture name throws from the CultureInfo constructor before
            // CurrentUiCulture changes. The response echoes the culture's normalized Name.
            var cultureInfo = new CultureInfo(changeCultureRequest.CultureName);
            CurrentUiCulture = cultureInfo;
            return new ChangeCultureResponse(cultureInfo.Name);
        }

        protected virtual string GetDeviceLabel()
        {
            string deviceModelLabel = string.Empty;
            try
            {
                // Uses the label of the first active protocol's network data. Any exception is
                // logged, and the label stays empty.
                if (DeviceModel.NetworkData != null &&
                    DeviceModel.NetworkData.ActiveProtocols != null && DeviceModel.NetworkData.ActiveProtocols.Any())
                {
                    var networkId = DeviceModel.NetworkData.ActiveProtocols[0].ProtocolId;
                    deviceModelLabel = DeviceModel.NetworkData.GetNetworkDataInfo(networkId).Label;
                }
            }
            catch (Exception ex)
            {
                DeviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to get the device label from NetWorkData.");
            }
            return deviceModelLabel;
        }

        protected virtual UiMapper CreateUiMapper(Type parameterType)
        {
            // Ignores parameterType. Mappers capture CurrentUiCulture when created, so a mapper
            // built before a culture change keeps the old culture.
            return new UiMapper(DeviceModel.UserPermissionManager, DeviceModel.ResourceProvider, CurrentUiCulture);
        }

        /// <summary>
        /// Resource token shortcut for a constant.
        /// </summary>
        protected ResourceToken C(string constant)
        {
            return new ResourceToken(constant);
        }

        /// <summary>
        /// Language token shortcut.
        /// </summary>
        protected ResourceToken T(string token)
        {
            return new ResourceToken("", token);
        }

        /// <summary>
        /// Language token shortcut.
        /// </summary>
        protected ResourceToken T(string module, string token)
        {
            return new ResourceToken(module, token);
        }

        private void RunPendingUiRequestsHandlingOperations()
        {
            // Holds the lock for the whole replay, so concurrent saves or unregistration wait
            // until every parked batch has run.
            lock (_pendingOpertionsLock)
            {
                if (_pendingUiRequestsHandlingOperations == null)
                {
                    return;
                }

                var pendingOperationCount = _pendingUiRequestsHandlingOperations.Count;
                if (pendingOperationCount == 0)
                {
                    return;
                }

                // Walks from the last index down so that RemoveAt(i) shifts no unvisited entry; as
                // a result, the most recently parked batch replays first.
                for (var i = pendingOperationCount - 1; i >= 0; i--)
                {
                    var uiRequestsHandlingOperation = _pendingUiRequestsHandlingOperations[i];

                    try
                    {
                        DoProcessMessages(uiRequestsHandlingOperation.DtmOperation, uiRequestsHandlingOperation.CancellationToken, uiRequestsHandlingOperation.RequestMessages, uiRequestsHandlingOperation.ProgressCallback);
                    }
                    catch (Exception ex)
                    {
                        // A failing batch is logged and completed with an ErrorResponse carrying
                        // the exception message, so the remaining batches still run.
                        _deviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to run pending UI request handling operations.");
                        var errorResponse = new ErrorResponse();
                        errorResponse.ErrorDescription = ex.Message;
                        var errorResponses = new FdtList<DtmResponseMessage>();
                        errorResponses.Add(errorResponse);
                        uiRequestsHandlingOperation.DtmOperation.SetResult(errorResponses);
                    }
                    finally
                    {
                        // Each batch is removed whether it succeeded or failed, so none is
                        // replayed twice.
                        _pendingUiRequestsHandlingOperations.RemoveAt(i);
                    }
                }
            }
        }

        private void SavePendingUiRequestsHandlingOperation(UiRequestsHandlingOperation uiRequestsHandlingOperation)
        {
            if (uiRequestsHandlingOperation == null)
            {
                throw new ArgumentNullException("uiRequestsHandlingOperation");
            }

            lock (_pendingOpertionsLock)
            {
                // The list is created on first use, inside the lock, so two concurrent first saves
                // cannot create separate lists.
                if (_pendingUiRequestsHandlingOperations == null)
                {
                    _pendingUiRequestsHandlingOperations = new List<UiRequestsHandlingOperation>();
                }

                _pendingUiRequestsHandlingOperations.Add(uiRequestsHandlingOperation);
            }
        }
    }
}
