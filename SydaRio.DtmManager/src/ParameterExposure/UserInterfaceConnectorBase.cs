/*
 * Connects opened device user interfaces to per-UI message handlers and runs their message batches
 * as device operations. RegisterUserInterface asks the subclass for a handler for the function ID,
 * stores it under the UI's invoke ID, records the invoke ID under its function ID, and refreshes
 * the device model's functions; UnregisterUserInterface undoes these steps. BeginProcessMessages
 * requires every request message in a batch to carry the same invoke ID. It looks up that UI's
 * handler and starts a ManualDtmOperation in an execution group named after the invoke ID;
 * CancelProcessMessages and EndProcessMessages take the returned result. Two separate locks guard
 * the handler map and the function-to-invoke-ID map. SendDtmEventToInitializedUIs blocks until
 * every registered handler reports its UI initialized, then raises one dataset-initialized event.
 */
using System;
using System.Collections.Generic;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.UserInterface;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Globalization;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using System.Linq;
using Fdt;
using System.Threading;
using SydaRio.DtmManager.DtmUiMessages;

namespace SydaRio.DtmManager.ParameterExposure
{
    public abstract class UserInterfaceConnectorBase : IUserInterfaceConnector
    {        
        /// <summary>
        /// Joined with the invoke ID to form the execution group name, so all operations of one UI
        /// instance share a group.
        /// </summary>
        private const string UiMessagingGroupNamePrefix = "UiMessaging";        
        private readonly object _openUiInfoLock = new object();
        private readonly object _messageHandlerLock = new object();
        
        
        /// <summary>
        /// Handlers keyed by UI invoke ID; read and written only under _messageHandlerLock.
        /// </summary>
        private readonly Dictionary<Guid, UiMessageHandlerBase> _messageHandlers;
        /// <summary>
        /// Maps a function ID to the invoke IDs of its open UIs, because the same function can be
        /// opened more than once; guarded by _openUiInfoLock, and a key is removed once its list
        /// empties.
        /// </summary>
        private readonly Dictionary<int, List<Guid>> _openUiInfo;
        private DeviceModelBase _deviceModel;
        /// <summary>
        /// Filled on first read of KnownMessageTypes and reused afterwards.
        /// </summary>
        private List<Type> _knownMessageTypes;
        
        /// <summary>
        /// Subclasses create the handler for a function; the base class sets its InvokedId and
        /// FunctionId afterwards, during registration.
        /// </summary>
        protected abstract UiMessageHandlerBase CreateMessageHandler(int functionId);


        protected UserInterfaceConnectorBase(DeviceModelBase deviceModel)
        {
            _deviceModel = deviceModel;
            _messageHandlers = new Dictionary<Guid, UiMessageHandlerBase>();
            _openUiInfo = new Dictionary<int, List<Guid>>();
        }

        protected DeviceModelBase DeviceModel
        {
            get { return _deviceModel; }
        }

        IAsyncResult IUserInterfaceConnector.BeginProcessMessages(IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState)
        {
            // Guid.Empty here means the batch held no RequestBase message, or held RequestBase
            // messages with differing invoke IDs.
            var invokeId = GetUniqueInvokeId(requestMessages);

            if (invokeId == Guid.Empty)
            {
                throw new FdtOperationFailedException("Could not get a unique and valid user interface invoke ID from the request messages.");
            }

            // A null handler means the invoke ID was never registered or has already been
            // unregistered.
            var messageHandler = GetMessageHandler(invokeId);

            if (messageHandler == null)
            {
                throw new FdtOperationFailedException("The user interface connector did not register a message handler for this user interface.");
            }

            var groupName = UiMessagingGroupNamePrefix + invokeId.ToString();

            // The handler does the actual work inside the operation delegate, receiving the
            // operation context and cancellation token, so cancellation and completion go through
            // this operation object.
            var asyncResult = new ManualDtmOperation<IEnumerable<DtmResponseMessage>>(
                "ProcessUiMessages",
                delegate(ManualDtmOperation<IEnumerable<DtmResponseMessage>> context, DtmOperationCancellationToken cancelToken)
                {
                    messageHandler.ProcessRequestMessages(context, cancelToken, requestMessages, progressCallback);
                },
                callback,
                asyncState) {ExecutionGroupName = groupName};

            // Starts from the handler's own execution type; only a batch holding the initial
            // request is forced to run asynchronously.
            var executionType = messageHandler.DtmOperationExecutionType;

            if (messageHandler.ContainsInitialRequestMessage(requestMessages)) // The initializing request must be executed with another execution type.
            {
                executionType = DtmOperationExecutionType.Asynchronous;
            }

            // The same operation object is returned to the caller, who must pass it back to
            // EndProcessMessages or CancelProcessMessages.
            _deviceModel.DtmComponent.DtmOperation.Start(groupName, asyncResult, executionType);

            return asyncResult;
        }

        void IUserInterfaceConnector.CancelProcessMessages(IAsyncResult asyncResult)
        {
            // Only results produced by BeginProcessMessages are accepted; any other IAsyncResult
            // throws ArgumentException.
            var dtmOperation = asyncResult as ManualDtmOperation<IEnumerable<DtmResponseMessage>>;

            if (dtmOperation == null)
            {
                throw new ArgumentException("Could not interpret the async result.", "asyncResult");
            }
            
            // Let only one ui cancel the communication
            lock (DeviceModel.UiMessageCancelSyncObj)
            {
                // Checking completion inside the device model's shared lock means a second UI
                // cancelling at the same moment finds the operation already cancelled or finished,
                // rather than cancelling it again.
                if (!dtmOperation.IsCompleted)
                {
                    dtmOperation.Cancel();
                }
            }            
        }

        IEnumerable<DtmResponseMessage> IUserInterfaceConnector.EndProcessMessages(IAsyncResult asyncResult)
        {
            // Hands the result to ManualDtmOperation's static End, which returns the response
            // messages produced by the handler.
            return ManualDtmOperation<IEnumerable<DtmResponseMessage>>.End(asyncResult);
        }

        /// <summary>
        /// The order matters: subscribers see the registering event before any state changes, and
        /// the registered event only after the handler and open-UI entry exist and functions are
        /// refreshed. A duplicate invoke ID makes AddMessageHandler throw after the registering
        /// event, leaving _openUiInfo unchanged.
        /// </summary>
        void IUserInterfaceConnector.RegisterUserInterface(int functionId, Guid invokeId)
        {
            OnUserInterfaceRegistering(functionId, invokeId);

            var messageHandler = CreateMessageHandler(functionId);
            messageHandler.InvokedId = invokeId;
            messageHandler.FunctionId = functionId;

            AddMessageHandler(invokeId, messageHandler);
            AddOpenUiInfo(functionId, invokeId);

            _deviceModel.RefreshFunctions();

            OnUserInterfaceRegistered(functionId, invokeId);
        }

        void IUserInterfaceConnector.UnregisterUserInterface(Guid invokeId)
        {
            // Throws FdtOperationFailedException for an unknown invoke ID before any event is
            // raised or state is touched.
            var functionId = GetFunctionId(invokeId);

            OnUserInterfaceUnregistering(functionId, invokeId);

            RemoveMessageHandler(invokeId);
            RemoveOpenUiInfo(invokeId);
            _deviceModel.RefreshFunctions();

            OnUserInterfaceUnregistered(functionId, invokeId);
        }


        IEnumerable<Type> IUserInterfaceConnector.KnownMessageTypes
        {
            // Built once through the virtual GetKnownMessageTypes, so an override takes effect on
            // the first read.
            get { return _knownMessageTypes ?? (_knownMessageTypes = GetKnownMessageTypes()); }            
        }

        public virtual void Release()
        {
            // After Release, any member that dereferences the device model, such as registration
            // or BeginProcessMessages, throws NullReferenceException.
            _deviceModel = null;
        }

        public bool HasUiFunctionExecuted(int functionId)
        {
            // A key exists only while at least one UI of that function is open, because
            // RemoveOpenUiInfo drops keys whose list becomes empty.
            return _openUiInfo.Any(keyValuePair => keyValuePair.Key == functionId);
        }

        /// <summary>
        /// Blocks the calling thread until every registered handler reports UiInitialized, then
        /// sends exactly one DatasetInitializedEventData; it returns without sending anything when
        /// no UI is open or no handler exists.
        /// </summary>
        internal void SendDtmEventToInitializedUIs(DtmEventMessage eventMessage)
        {
            ICollection<UiMessageHandlerBase> messageHandlers;

            lock (_openUiInfoLock)
            {
                if (!_openUiInfo.Any())                
                    return;                
            }

            lock (_messageHandlerLock)
            {
                // This is the live value collection, not a copy, so the polling below sees
                // handlers added or removed later; each poll reads it under the lock.
                messageHandlers = _messageHandlers.Values;
            }

            if (messageHandlers.Count == 0)            
                return;
            
            // Polls every 100 ms with no upper bound on the number of polls.
            while (true)
            {
                bool allInitialized;

                lock (_messageHandlerLock)
                {
                    // All() is true for an empty collection, so if every handler is unregistered
                    // while waiting, the loop ends and the event is still sent.
                    allInitialized = messageHandlers.All(item => item.UiInitialized);
                }

                if (allInitialized)
                {
                    _deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new DatasetInitializedEventData());
                    break;
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Lists every request, response and event type the UI message channel may carry; overrides
        /// can extend the list with their own message types.
        /// </summary>
        protected virtual List<Type> GetKnownMessageTypes()
        {
            return new List<Type>
                       {
                           typeof (GetControlDataRequest),
                           typeof (GetControlDataResponse),
                           typeof (SetControlDataRequest),
                           typeof (SetControlDataResponse),
                           typeof (GetSummaryStateRequest),
                           typeof (GetSummaryStateResponse),
                           typeof (ApplyChangesRequest),
                           typeof (ApplyChangesResponse),
                           typeof (CyclicUpdateRequest),
                           typeof (CyclicUpdateResponse),
                           typeof (OnlineParametersChangedEventData),
                           typeof (InitializeDtmUiRequest),
                           typeof (InitializeDtmUiResponse),
                           typeof (RegisterPageRequest),
                           typeof (RegisterPageResponse),
                           typeof (UnregisterPageRequest),
                           typeof (UnregisterPageResponse),
                           typeof (ChangeCultureRequest),
                           typeof (ChangeCultureResponse),
                           typeof (InitializeUploadRequest),
                           typeof (InitializeUploadResponse),                           
                           typeof (OfflineDataUpdateMessage),
                           typeof (DtmGoOfflineEventData),
                           typeof (DtmGoOnlineEventData),
                           typeof (TransactionStartedByAnotherInstanceEventData),
                           typeof (TransactionCommittedByAnotherInstanceEventData),
                           typeof (TransactionClosedByAnotherInstanceEventData),
                           typeof (GetDatasetLockStatusRequest),                           
                           typeof (GetDatasetLockStatusResponse),
						   typeof (DtmGoConnectedOnlineEventData),
                           typeof (DtmGoNotConnectedEventData),
                           typeof (RefreshControlDataEventData),
                           typeof (OpenTransactionRequest),
                           typeof (OpenTransactionResponse),
                           typeof (CloseTransactionRequest),
                           typeof (CloseTransactionResponse),   
                           typeof(CheckDatasetInitializationRequest),
                           typeof(CheckDatasetInitializationResponse),
                           typeof(DatasetInitializedEventData),
                           typeof(ConnectionAbortedEventData),
                           typeof (InformUiInitializedRequest),
                           typeof (InformUiInitializedResponse),
                           typeof (ErrorResponse)
                       };
        }

        /// <summary>
        /// C wraps a literal text as a token; the T overloads build a token for a module and token
        /// name, with the one-argument form passing an empty module name.
        /// </summary>
        protected ResourceToken C(string constant)
        {
            return new ResourceToken(constant);
        }

        protected ResourceToken T(string token)
        {
            return new ResourceToken(string.Empty, token);
        }

        protected ResourceToken T(string module, string token)
        {
            return new ResourceToken(module, token);
        }
        
        /// <summary>
        /// A second UI of the same function appends to the existing list instead of replacing it.
        /// </summary>
        private void AddOpenUiInfo(int functionId, Guid invokeId)
        {
            lock (_openUiInfoLock)
            {
                if (_openUiInfo.ContainsKey(functionId))
                {
                    _openUiInfo[functionId].Add(invokeId);
                }
                else
                {
                    var invokeIds = new List<Guid> {invokeId};
                    _openUiInfo.Add(functionId, invokeIds);
                }
            }
        }

        /// <summary>
        /// Removes the first occurrence of the invoke ID from every list that holds it. The break
        /// after removing an emptied key is required, because changing the dictionary while
        /// enumerating it throws InvalidOperationException.
        /// </summary>
        private void RemoveOpenUiInfo(Guid invokeId)
        {
            lock (_openUiInfoLock)
            {
                foreach (var keyValuePair in _openUiInfo)
                {
                    if (keyValuePair.Value.Contains(invokeId))
                    {
                        keyValuePair.Value.Remove(invokeId);

                        if (keyValuePair.Value.Count == 0)
                        {
                            _openUiInfo.Remove(keyValuePair.Key);
                            break;
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Non-RequestBase messages are skipped. For example, IDs (A, A, non-request) give A, while
        /// (A, B) give Guid.Empty, and so does a batch with no RequestBase at all.
        /// </summary>
        private Guid GetUniqueInvokeId(IEnumerable<DtmRequestMessage> requestMessages)
        {
            var uniqueInvokeId = Guid.Empty;

            foreach (var requestMessage in requestMessages)
            {
                var uiMessage = requestMessage as RequestBase;

                if (uiMessage == null)
                {
                    continue;
                }

                if (uniqueInvokeId == Guid.Empty)
                {
                    uniqueInvokeId = uiMessage.InvokeId;
                }
                else if (uniqueInvokeId != uiMessage.InvokeId)
                {
                    uniqueInvokeId = Guid.Empty;
                    break;
                }
            }

            return uniqueInvokeId;
        }


        /// <summary>
        /// Returns null rather than throwing for an unknown ID, leaving BeginProcessMessages to
        /// report the error.
        /// </summary>
        private UiMessageHandlerBase GetMessageHandler(Guid invokeId)
        {
            lock (_messageHandlerLock)
            {
                UiMessageHandlerBase messageHandler;

                if (!_messageHandlers.TryGetValue(invokeId, out messageHandler))
                {
                    return null;
                }

                return messageHandler;
            }            
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the invoke ID is already registered.
        /// </summary>
        private void AddMessageHandler(Guid invokeId, UiMessageHandlerBase uiMessageHandler)
        {
            lock (_messageHandlerLock)
            {
                _messageHandlers.Add(invokeId, uiMessageHandler);
            }            
        }

        /// <summary>
        /// The handler's Unregister runs while the lock is still held and before the entry is
        /// removed; an unknown ID is ignored.
        /// </summary>
        private void RemoveMessageHandler(Guid invokeId)
        {
            lock (_messageHandlerLock)
            {
                if (_messageHandlers.ContainsKey(invokeId))
                {
                    _messageHandlers[invokeId].Unregister();
                    _messageHandlers.Remove(invokeId);
                }
            }            
        }

        private void OnUserInterfaceRegistering(int functionId, Guid invokeId)
        {
            // Copying the delegate to a local first means a subscriber removed after the null
            // check cannot turn the invocation into a null call; the other three raisers follow
            // the same pattern.
            var eventHandler = UserInterfaceRegistering;
            
            if (eventHandler != null)
            {
                var args = new UserInterfaceRegisteringEventArgs(functionId, invokeId);
                eventHandler(this, args);
            }
        }

        private void OnUserInterfaceRegistered(int functionId, Guid invokeId)
        {
            var eventHandler = UserInterfaceRegistered;

            if (eventHandler != null)
            {
                var args = new UserInterfaceRegisteredEventArgs(functionId, invokeId);
                eventHandler(this, args);
            }
        }

        private void OnUserInterfaceUnregistering(int functionId, Guid invokeId)
        {
            var eventHandler = UserInterfaceUnregistering;

            if (eventHandler != null)
            {
                var args = new UserInterfaceUnregisteringEventArgs(functionId, invokeId);
                eventHandler(this, args);
            }
        }

        private void OnUserInterfaceUnregistered(int functionId, Guid invokeId)
        {
            var eventHandler = UserInterfaceUnregistered;

            if (eventHandler != null)
            {
                var args = new UserInterfaceUnregisteredEventArgs(functionId, invokeId);
                eventHandler(this, args);
            }
        }

        /// <summary>
        /// Returns the first function whose list holds the invoke ID and throws
        /// FdtOperationFailedException when none does.
        /// </summary>
        private int GetFunctionId(Guid invokeId)
        {
            lock (_openUiInfoLock)
            {
                foreach (var keyValuePair in _openUiInfo)
                {
                    if (keyValuePair.Value.Contains(invokeId))
                    {
                        return keyValuePair.Key;
                    }
                }
            }
            
            throw new FdtOperationFailedException(string.Format("Can't get the function ID that is associated with the specified invoke ID."));
        }
        
        public event EventHandler<UserInterfaceRegisteringEventArgs> UserInterfaceRegistering;

        public event EventHandler<UserInterfaceRegisteredEventArgs> UserInterfaceRegistered;

        public event EventHandler<UserInterfaceUnregisteringEventArgs> UserInterfaceUnregistering;

        public event EventHandler<UserInterfaceUnregisteredEventArgs> UserInterfaceUnregistered;        
    }

    /// <summary>
    /// Carries the function ID and invoke ID of the UI to subscribers; the registering,
    /// unregistering and unregistered arguments below have the same shape.
    /// </summary>
    public class UserInterfaceRegisteredEventArgs : EventArgs
    {
        public UserInterfaceRegisteredEventArgs(int functionId, Guid invokeId)
        {
            FunctionId = functionId;
            InvokeId = invokeId;
        }

        public int FunctionId { get; private set; }
        public Guid InvokeId { get; private set; }
    }

    public class UserInterfaceRegisteringEventArgs : EventArgs
    {
        public UserInterfaceRegisteringEventArgs(int functionId, Guid invokeId)
        {
            FunctionId = functionId;
            InvokeId = invokeId;
        }

        public int FunctionId { get; private set; }
        public Guid InvokeId { get; private set; }
    }

    public class UserInterfaceUnregisteredEventArgs : EventArgs
    {
        public UserInterfaceUnregisteredEventArgs(int functionId, Guid invokeId)
        {
            FunctionId = functionId;
            InvokeId = invokeId;
        }

        public int FunctionId { get; private set; }
        public Guid InvokeId { get; private set; }
    }

    public class UserInterfaceUnregisteringEventArgs : EventArgs
    {
        public UserInterfaceUnregisteringEventArgs(int functionId, Guid invokeId)
        {
            FunctionId = functionId;
            InvokeId = invokeId;
        }

        public int FunctionId { get; private set; }
        public Guid InvokeId { get; private set; }
    }
}
