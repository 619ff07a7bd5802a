/*
 * Serves UI request messages against the device's online dataset, keeping a separate working copy
 * per registered page. DoProcessMessages sends each request through ProcessRequest to a
 * type-specific handler and collects one response per request. It then completes the operation
 * context, with either the result or a cancellation. Every handler except the initialize handler
 * returns an error until an InitializeDtmUiRequest has stored the operation mode. Device reads and
 * writes run synchronously through SimpleCommunicationJob over one cached connection, whose
 * reference is guarded by a lock and reset when the provider reports an abort or close, or when
 * Unregister closes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fdt;
using Fdt.Communication;
using Fdt.Datatypes;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.DataAccess;
using Fdt.Datatypes.PnP.Dtm;
using Fdt.Exceptions;
using Fdt.Frame.AuditTrail;
using Fdt.Frame.Dtm;
using Fdt.Interfaces;
using SydaRio.DtmManager.Communication;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Gui;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Exceptions;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.UserManagement;
using SydaRio.DtmManager.Utils;

namespace SydaRio.DtmManager.ParameterExposure
{
    public class OnlineUiMessageHandlerBase : UiMessageHandlerWithWorkingCopy
    {
        /// <summary>
        /// Name key under which CreateDefaultWorkingCopy registers the default working copy.
        /// </summary>
        protected const string DefaultOnlineWorkingCopy = "090DFB71-D765-42E9-A7EE-33D4DCE273B6";
        /// <summary>
        /// Property id read through TryGetValue in WriteParametersToDevice; a write request is
        /// added only for parameters where that call yields true.
        /// </summary>
        private const ushort UserIsAllowedToWritePropertyId = 11;
        /// <summary>
        /// Guards _communicationReference so the property accessors, EstablishConnection,
        /// CloseConnection and the connection event handlers all see one consistent value.
        /// </summary>
        private readonly object _syncLock = new object();

        /// <summary>
        /// Starts with no cached connection and subscribes to the provider's abort and close
        /// events, so a dropped connection clears the cached reference; Unregister detaches both
        /// handlers again.
        /// </summary>
        public OnlineUiMessageHandlerBase(DeviceModelBase deviceModel)
            : base(deviceModel, DtmOperationExecutionType.Background)
        {
            // Guid.Empty means "no connection yet"; the first device read or write opens one
            // through EstablishConnection.
            CommunicationReference = Guid.Empty;
            DeviceModel.CommunicationProvider.ConnectionAbortHandling += OnConnectionAbortHandling;
            DeviceModel.CommunicationProvider.ConnectionClosed += OnConnectClose;
        }

        /// <summary>
        /// Stays null until HandleInitializeDtmUiRequest stores the requested mode; the handlers
        /// test this field rather than the property to reject requests that arrive before
        /// initialization.
        /// </summary>
        private OperationMode? _operationMode = null;
        protected OperationMode OperationMode
        {
            get
            {
                // Before initialization the property reports BlockMode as its default.
                if (_operationMode == null)
                {
                    return OperationMode.BlockMode;
                }
                return (OperationMode)_operationMode;
            }
        }

        /// <summary>
        /// Communication reference of the established communication with the device.
        /// </summary>
        protected Guid CommunicationReference
        {
            get
            {
                lock (_syncLock)
                {
                    return _communicationReference;
                }
            }
            set
            {
                lock (_syncLock)
                {
                    _communicationReference = value;
                }
            }
        }
        /// <summary>
        /// Read and written only while _syncLock is held, either through the property or directly
        /// inside lock blocks.
        /// </summary>
        private Guid _communicationReference;

        /// <summary>
        /// Runs the action while holding the same lock as the CommunicationReference accessors, so
        /// derived code can read the reference and act on it without a connection event resetting
        /// it in between; Monitor locks are reentrant, so the action may use the property itself.
        /// </summary>
        protected void CommunicationReferenceSyncAccessScope(Action actionAccessCommunicationReference)
        {
            lock (_syncLock)
            {
                actionAccessCommunicationReference();
            }
        }

        /// <summary>
        /// Handles the requests in order and returns one response per request, in the same order. A
        /// handler exception becomes an ErrorResponse for that request only, so the remaining
        /// requests still run.
        /// </summary>
        public override void DoProcessMessages(ManualDtmOperation<IEnumerable<DtmResponseMessage>> dtmOperationContext,
            DtmOperationCancellationToken cancellationToken,
             IEnumerable<DtmRequestMessage> requestMessages,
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

            // Filled in request order; it is handed to SetResult only when no cancellation is seen
            // after the loop.
            var responses = new List<DtmResponseMessage>();

            foreach (var request in requestMessages)
            {
                // Checked before each request, so a request that has already started always runs
                // to completion; if the call below throws, the loop ends without SetResult or
                // SetCancelled being reached.
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
                try
                {
                    var response = ProcessRequest(request, progressCallback);
                    responses.Add(response);
                }
                catch (Exception ex)
                {
                    // The message names the request's assembly-qualified type, so the kind of
                    // message that failed can be found in the log.
                    DeviceModel.DtmComponent.Logger.LogError(this, ex, string.Format(
                        "An exception occured while processing {0} UI message.", request.GetType().AssemblyQualifiedName));

                    responses.Add(new DtmUiMessages.ErrorResponse() { ErrorDescription = ex.Message });
                }
            }

            // The cancellation check and the SetCancelled/SetResult call happen together under
            // DeviceModel.UiMessageCancelSyncObj, so code locking the same object sees either a
            // completed or a cancelled operation; a cancellation that arrives after the loop still
            // discards the collected responses.
            lock (DeviceModel.UiMessageCancelSyncObj)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    dtmOperationContext.SetCancelled();
                }
                else
                {
                    // Will also signal the job completion.
                    dtmOperationContext.SetResult(responses);
                }
            }
        }

        /// <summary>
        /// The base class unregisters first, then the event handlers are detached and the
        /// connection is closed. The close callback clears CommunicationReference itself, so it
        /// does not need the handlers that were just detached.
        /// </summary>
        public override void Unregister()
        {
            base.Unregister();

            UnregisterEvents();

            CloseConnection();
            ClearWorkingCopies();
        }

        private void UnregisterEvents()
        {
            DeviceModel.CommunicationProvider.ConnectionAbortHandling -= OnConnectionAbortHandling;
            DeviceModel.CommunicationProvider.ConnectionClosed -= OnConnectClose;
        }

        /// <summary>
        /// Closes only when a connection is cached, aborting its pending transactions. The
        /// reference is cleared in the callback rather than here, so the old value stays visible
        /// until the close has finished.
        /// </summary>
        private void CloseConnection()
        {
            lock (_syncLock)
            {
                if (_communicationReference != Guid.Empty)
                {
                    DeviceModel.CommunicationProvider.BeginCloseConnection(_communicationReference, CloseConnectionCallback,
                        null, null, AbortPendingTransactions.Yes);
                }
            }
        }

        /// <summary>
        /// Completes the asynchronous close and marks the connection as gone, so a later
        /// EstablishConnection opens a fresh one.
        /// </summary>
        private void CloseConnectionCallback(IAsyncResult asyncResult)
        {
            DeviceModel.CommunicationProvider.EndCloseConnection(asyncResult);
            CommunicationReference = Guid.Empty;
        }

        /// <summary>
        /// Holds requests back until the handler is initialized, except for a batch where
        /// ContainsInitialRequestMessage is true, because that batch must run to set Initialized.
        /// For example, before initialization a batch holding only a GetControlDataRequest is held
        /// back.
        /// </summary>
        protected sealed override bool PendUiRequestsHandlingOperation(IEnumerable<DtmRequestMessage> requestMessages)
        {
            if (Initialized)
            {
                return false;
            }

            if (ContainsInitialRequestMessage(requestMessages))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mirrors the holding rule: request operations may run only once Initialized is true,
        /// which HandleInitializeDtmUiRequest sets.
        /// </summary>
        protected sealed override bool CanRunUiRequestsHandlingOperations()
        {
            if (Initialized)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The default copy takes its values from the UserInterface source and is registered under
        /// DefaultOnlineWorkingCopy.
        /// </summary>
        protected override IWorkingCopy CreateDefaultWorkingCopy(out string defaultWorkingCopyName)
        {
            defaultWorkingCopyName = DefaultOnlineWorkingCopy;
            return DeviceModel.OnlineDataset.CreateWorkingCopy(ValueSource.UserInterface);
        }

        /// <summary>
        /// parameterType is not used: every parameter gets an OnlineUiMapper built with the current
        /// UI culture. A culture change therefore affects only mappers created after it.
        /// </summary>
        protected override UiMapper CreateUiMapper(Type parameterType)
        {
            return new OnlineUiMapper(DeviceModel.UserPermissionManager, DeviceModel.ResourceProvider, CurrentUiCulture);
        }

        /// <summary>
        /// Dispatches on the request's runtime type through a chain of as-casts, and the first
        /// matching type wins. Only InitializeUploadRequest receives the progress callback, and any
        /// unmatched type goes to HandleUnknownRequest. Derived classes can override the individual
        /// handlers or this dispatch.
        /// </summary>
        protected virtual DtmResponseMessage ProcessRequest(DtmRequestMessage request,
            ProgressCallback<FdtList<DtmResponseMessage>> progressCallback)
        {
            DtmResponseMessage response;
            var getControlDataRequest = request as DtmUiMessages.GetControlDataRequest;
            if (getControlDataRequest != null)
            {
                response = HandleGetControlDataRequest(getControlDataRequest);
            }
            else
            {
                var setControlDataRequest = request as DtmUiMessages.SetControlDataRequest;
                if (setControlDataRequest != null)
                {
                    response = HandleSetControlDataRequest(setControlDataRequest);
                }
                else
                {
                    var applyChangesRequest = request as DtmUiMessages.ApplyChangesRequest;
                    if (applyChangesRequest != null)
                    {
                        response = HandleApplyChangesRequest(applyChangesRequest);
                    }
                    else
                    {
                        var initializeMessage = request as DtmUiMessages.InitializeDtmUiRequest;
                        if (initializeMessage != null)
                        {
                            response = HandleInitializeDtmUiRequest(initializeMessage);
                        }
                        else
                        {
                            var getSummaryStateRequest = request as DtmUiMessages.GetSummaryStateRequest;
                            if (getSummaryStateRequest != null)
                            {
                                response = HandleGetPageSummaryStateRequest(getSummaryStateRequest);
                            }
                            else
                            {
                                var registerPageRequest = request as DtmUiMessages.RegisterPageRequest;
                                if (registerPageRequest != null)
                                {
                                    response = HandleRegisterPageRequest(registerPageRequest);
                                }
                                else
                                {
                                    var getDatasetStateRequest = request as DtmUiMessages.GetDatasetLockStatusRequest;
                                    if (getDatasetStateRequest != null)
                                    {
                                        response = HandleGetDatasetLockStatusRequest(getDatasetStateRequest);
                                    }
                                    else
                                    {
                                        var unregisterPageRequest = request as DtmUiMessages.UnregisterPageRequest;
                                        if (unregisterPageRequest != null)
                                        {
                                            response = HandleUnregisterPageRequest(unregisterPageRequest);
                                        }
                                        else
                                        {
                                            var changeCultureRequest = request as DtmUiMessages.ChangeCultureRequest;
                                            if (changeCultureRequest != null)
                                            {
                                                response = HandleChangeCultureRequest(changeCultureRequest);
                                            }
                                            else
                                            {
                                                var initializeUploadRequest = request as DtmUiMessages.InitializeUploadRequest;
                                                if (initializeUploadRequest != null)
                                                {
                                                    response = HandleInitializeUploadRequest(initializeUploadRequest, progressCallback);
                                                }
                                                else
                                                {
                                                    response = HandleUnknownRequest(request);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Page ids that match an online parameter group get a group working copy. In
        /// PageOrientedBlockMode any other page gets a full copy of the online dataset, and in
        /// other modes nothing is registered for it here. A page that is already registered keeps
        /// its existing copy, so registering it again does not discard pending edits.
        /// </summary>
        protected virtual DtmResponseMessage HandleRegisterPageRequest(DtmUiMessages.RegisterPageRequest registerPageRequest)
        {
            if (_operationMode == null)
            {
                return new DtmUiMessages.ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
            }

            if (!ExistsWorkingCopy(registerPageRequest.PageId))
            {
                // Register working copy for page.
                IParameterGroup pageGroup = DeviceModel.GetAllOnlineParameterGroups().FirstOrDefault(it => it.Id == registerPageRequest.PageId);
                if (pageGroup != null)
                {
                    // Online group exists. Page id is a group id.
                    var groupWorkingCopy = ((IParameterGroupWorkingCopyCreator)pageGroup).CreateGroupWorkingCopy(ValueSource.UserInterface);
                    AddWorkingCopy(registerPageRequest.PageId, groupWorkingCopy);
                }
                else
                {
                    if (_operationMode == OperationMode.PageOrientedBlockMode)
                    {
                        // Create a full working copy for controlling the page.
                        var workingCopy = DeviceModel.OnlineDataset.CreateWorkingCopy(ValueSource.UserInterface);
                        AddWorkingCopy(registerPageRequest.PageId, workingCopy);
                    }
                }
            }

            return new DtmUiMessages.RegisterPageResponse();
        }

        /// <summary>
        /// Only two statuses come out of this handler: LockedByAnotherInstance when another
        /// instance holds the dataset, otherwise CanBeLockedBySelf.
        /// </summary>
        protected virtual DtmResponseMessage HandleGetDatasetLockStatusRequest(DtmUiMessages.GetDatasetLockStatusRequest getDatasetStateRequest)
        {
            if (_operationMode == null)
            {
                return new DtmUiMessages.ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
            }

            bool isLockedByAnotherInstance = DeviceModel.IsDatasetLockedByAnotherInstance();

            DtmUiMessages.DatasetLockStatus datasetLockStatus = DtmUiMessages.DatasetLockStatus.CanBeLockedBySelf;
            if (isLockedByAnotherInstance)
            {
                datasetLockStatus = DtmUiMessages.DatasetLockStatus.LockedByAnotherInstance;
            }

            var getDatasetStateResponse = new DtmUiMessages.GetDatasetLockStatusResponse
            {
                DatasetLockStatus = datasetLockStatus
            };

            return getDatasetStateResponse;
        }

        /// <summary>
        /// The page's working copy is removed only in PageOrientedBlockMode. In other modes any
        /// copy added at registration, such as a group copy, stays registered.
        /// </summary>
        protected virtual DtmResponseMessage HandleUnregisterPageRequest(DtmUiMessages.UnregisterPageRequest unregisterPageRequest)
        {
            if (_operationMode == null)
            {
                return new DtmUiMessages.ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
            }

            // Remove working copy.
            if (_operationMode == OperationMode.PageOrientedBlockMode)
            {
                RemoveWorkingCopy(unregisterPageRequest.PageId);
            }

            return new DtmUiMessages.UnregisterPageResponse();
        }

        /// <summary>
        /// Applies one UI value to the page's working copy. The change is made on a temporary copy
        /// derived from the page copy, unless a transaction is already open on the page. The
        /// influenced parameters are found on the copy that was changed, and then the temporary
        /// copy is committed into the page copy. In DirectMode the parameter is written to the
        /// device at once; in other modes it waits for an ApplyChangesRequest.
        /// </summary>
        protected virtual DtmResponseMessage HandleSetControlDataRequest(DtmUiMessages.SetControlDataRequest setControlDataRequest)
        {
            if (_operationMode == null)
            {
                return new DtmUiMessages.ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
            }

            var explicitWorkingCopy = GetWorkingCopy(setControlDataRequest.PageId);
            if (explicitWorkingCopy == null)
            {
                return new DtmUiMessages.ErrorResponse(string.Format(CultureInfo.InvariantCulture,
                    "A page with id {0} has not been registered.", setControlDataRequest.PageId));
            }

            IWorkingCopy changingWorkingCopy;
            if (IsOpenTransactionWorkingCopy(setControlDataRequest.PageId))
            {
                // Do not create extra working copy if a transaction is already open on it.
                changingWorkingCopy = explicitWorkingCopy;
            }
            else
            {
                changingWorkingCopy = CreateWorkingCopyFrom(explicitWorkingCopy);
            }

            string parameterId = setControlDataRequest.ParameterLooking.ParameterId;
            var parameter = changingWorkingCopy.ParameterAccess.GetParameter(parameterId);
            var parameterUiInfo = setControlDataRequest.Value;

            // A mapper that implements IDeviceModelSetter receives the device model before use;
            // the other handlers repeat this step.
            var uiMapper = CreateUiMapper(parameter.GetType());
            var deviceModelSetter = uiMapper as IDeviceModelSetter;
            if (deviceModelSetter != null)
            {
                deviceModelSetter.SetDeviceModel(DeviceModel);
            }

            uiMapper.ApplyParameterUiValue(parameter, parameterUiInfo);

            // Worked out before the commit, on the copy that actually holds the new value.
            var influencedParameters = GetInfluencedParameters(parameterId, changingWorkingCopy);

            // A reference comparison that is true only when a temporary copy was created above, so
            // the page copy is never committed into itself.
            if (changingWorkingCopy != explicitWorkingCopy)
            {
                // Copy all changes of the temporary used working copy into the explicit one.
                changingWorkingCopy.CommitChanges();
            }

            // Only the one changed id is passed on. SynchronizeChangedParametersWithDevice writes
            // nothing unless every parameter in the page copy is valid, and otherwise it commits
            // the page copy to the online dataset before writing.
            if (_operationMode == OperationMode.DirectMode)
            {
                this.SynchronizeChangedParametersWithDevice(new[] { parameterId },
                    explicitWorkingCopy, T("WriteParameter"));
            }

            // To not refresh data, that is still in change.
            var excludedPageIds = new List<string> { setControlDataRequest.PageId };

            // Inform UI, that another parameter also has changed.
            InformUiToRefreshControlDataAsync(influencedParameters, excludedPageIds);

            // Echoes the request's ParameterLooking so the UI can match the response to its
            // control.
            return new DtmUiMessages.SetControlDataResponse { ParameterLooking = setControlDataRequest.ParameterLooking };
        }

        /// <summary>
        /// With DataSource.FromDevice, the requested ids are first read from the device through
        /// ReadParametersFromDevice, whose failures are only logged. Each looking is then mapped
        /// from the page's working copy, and Enabled defaults to true when the mapper leaves it
        /// unset. Parameters that are not found are logged and left out, so the response can hold
        /// fewer entries than were requested.
        /// </summary>
        protected virtual DtmResponseMessage HandleGetControlDataRequest(DtmUiMessages.GetControlDataRequest getControlDataRequest)
        {
            if (_operationMode == null)
            {
                return new DtmUiMessages.ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
            }
            var workingCopy = GetWorkingCopy(getControlDataRequest.PageId);
            if (workingCopy == null)
            {
                return new DtmUiMessages.ErrorResponse(string.Format(CultureInfo.InvariantCulture,
                    "A page with id {0} has not been registered.", getControlDataRequest.PageId));
            }

            if (getControlDataRequest.DataSource == DataSource.FromDevice)
            {
                ReadParametersFromDevice(getControlDataRequest.ParameterLookings.Select(l => l.ParameterId));
            }

            var retval = new DtmUiMessages.GetControlDataResponse
                            {
                                ParameterInfos =
                                    new Dictionary<DtmUiMessages.ParameterLookingInfo, DtmUiMessages.ParameterUiInfo>()
                            };
            foreach (var parameterLooking in getControlDataRequest.ParameterLookings)
            {
                try
                {
                    var parameter =
                        workingCopy.ParameterAccess.GetParameter(parameterLooking.ParameterId);

                    UiMapper uiMapper = CreateUiMapper(parameter.GetType());
                    var deviceModelSetter = uiMapper as IDeviceModelSetter;
                    if (deviceModelSetter != null)
                    {
                        deviceModelSetter.SetDeviceModel(DeviceModel);
                    }

                    var parameterUiInfo = new DtmUiMessages.ParameterUiInfo();

                    uiMapper.CreateControlData(parameter, parameterUiInfo);

                    if (!parameterUiInfo.Enabled.HasValue)
                    {
                        parameterUiInfo.Enabled = true;
                    }

                    // If two requested lookings compare equal, Add throws ArgumentException, which
                    // is not caught here, so DoProcessMessages returns an ErrorResponse for the
                    // whole request.
                    retval.ParameterInfos.Add(parameterLooking, parameterUiInfo);
                }
                catch (ParameterNotFoundException pnfex)
                {
                    DeviceModel.DtmComponent.Logger.LogError(this, pnfex,
                        string.Format("Failed to get control data, can't find parameter \"{0}\" in OnlineDataset.",
                            parameterLooking.ParameterId));
                }
            }

            return retval;
        }

        /// <summary>
        /// First reads every parameter of the online dataset from the device, with progress
        /// forwarded to the caller. Then it builds a looking-to-UI-info map for each page. An
        /// unregistered page ends the handler with an error and drops the maps built so far. Unlike
        /// HandleGetControlDataRequest, a missing parameter is not caught here, and Enabled is left
        /// as the mapper set it.
        /// </summary>
        protected virtual DtmResponseMessage HandleInitializeUploadRequest(DtmUiMessages.InitializeUploadRequest initializeUploadRequest,
            ProgressCallback<FdtList<DtmResponseMessage>> progressCallback)
        {
            if (_operationMode == null)
            {
                return new DtmUiMessages.ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
            }

            var initializeUploadResponse = new DtmUiMessages.InitializeUploadResponse();
            initializeUploadResponse.ParameterInfos =
                new Dictionary<string, Dictionary<DtmUiMessages.ParameterLookingInfo, DtmUiMessages.ParameterUiInfo>>();

            var parameterIds = new List<string>();
            var allParameters = DeviceModel.OnlineDataset.ParameterAccess.AllParameters;
            parameterIds.AddRange(allParameters.Select(parameter => parameter.Id));
            ReadParametersFromDevice(parameterIds, progressCallback);

            foreach (var kvp in initializeUploadRequest.PageParametersMappings)
            {
                var workingCopy = GetWorkingCopy(kvp.Key);
                if (workingCopy == null)
                {
                    return new DtmUiMessages.ErrorResponse(string.Format(CultureInfo.InvariantCulture,
                        "A page with id {0} has not been registered.", kvp.Key));
                }

                var parameterUiInfoMapping = new Dictionary<DtmUiMessages.ParameterLookingInfo, DtmUiMessages.ParameterUiInfo>();
                foreach (var parameterLookingInfo in kvp.Value)
                {
                    var parameter =
                        workingCopy.ParameterAccess.GetParameter(parameterLookingInfo.ParameterId);

                    UiMapper uiMapper = CreateUiMapper(parameter.GetType());
                    var deviceModelSetter = uiMapper as IDeviceModelSetter;
                    if (deviceModelSetter != null)
                    {
                        deviceModelSetter.SetDeviceModel(DeviceModel);
                    }

                    var parameterUiInfo = new DtmUiMessages.ParameterUiInfo();

                    uiMapper.CreateControlData(parameter, parameterUiInfo);
                    // The key is a new ParameterLookingInfo that carries only the ParameterId, so
                    // other fields of the requested looking are not echoed back.
                    parameterUiInfoMapping.Add(new DtmUiMessages.ParameterLookingInfo { ParameterId = parameterLookingInfo.ParameterId }, parameterUiInfo);
                }

                initializeUploadResponse.ParameterInfos[kvp.Key] = parameterUiInfoMapping;
            }

            return initializeUploadResponse;
        }

        /// <summary>
        /// In PageOrientedBlockMode only the named page's copy is handled; in other modes every
        /// registered working copy is. When Apply is true the dirty parameters of each copy are
        /// written; any other value undoes that copy's changes. A copy that has an invalid
        /// parameter is neither committed nor written, so its changes stay pending.
        /// </summary>
        protected virtual DtmResponseMessage HandleApplyChangesRequest(DtmUiMessages.ApplyChangesRequest applyChangesRequest)
        {
            if (_operationMode == null)
            {
                return new DtmUiMessages.ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
            }

            var workingCopies = new List<IWorkingCopy>();

            if (_operationMode == OperationMode.PageOrientedBlockMode)
            {
                var workingCopy = GetWorkingCopy(applyChangesRequest.PageId);
                if (workingCopy == null)
                {
                    return new DtmUiMessages.ErrorResponse(string.Format(CultureInfo.InvariantCulture,
                        "A page with id {0} has not been registered.", applyChangesRequest.PageId));
                }
                workingCopies.Add(workingCopy);
            }
            else
            {
                workingCopies.AddRange(GetAllWorkingCopies());
            }

            foreach (var workingCopy in workingCopies)
            {
                if (applyChangesRequest.Apply == true)
                {
                    // Keep copy of list of changed parameters.
                    IList<string> changedParameterIds = GetChangedParameters(workingCopy);
                    this.SynchronizeChangedParametersWithDevice(changedParameterIds, workingCopy,
                        T("ApplyParameterChanges"));
                }
                else
                {
                    workingCopy.UndoChanges();
                }
            }

            return new DtmUiMessages.ApplyChangesResponse() { Apply = applyChangesRequest.Apply };
        }

        /// <summary>
        /// This handler is the only one that runs without a stored mode, and sending it again
        /// overwrites both the mode and the culture. The mode is stored before the culture name is
        /// parsed, so if CultureInfo rejects the name, the resulting ErrorResponse leaves the mode
        /// set and Initialized unchanged.
        /// </summary>
        protected virtual DtmResponseMessage HandleInitializeDtmUiRequest(DtmUiMessages.InitializeDtmUiRequest initializeDtmUiRequest)
        {
            _operationMode = initializeDtmUiRequest.OperationMode;
            CurrentUiCulture = new CultureInfo(initializeDtmUiRequest.CultureName);

            Initialized = true;

            var response = new DtmUiMessages.InitializeDtmUiResponse();
            // Initialize values in onlineHandler
            var typeConfiguration = DeviceModel.DtmComponent.RuntimeInformation.GetDeviceType(DeviceModel.DtmComponent.RuntimeInformation.ActiveDeviceType);
            response.DeviceName = typeConfiguration.Identity.Name;
            response.DtmSpecificLine1 = typeConfiguration.Identity.Vendor;
            response.DtmSpecificLine2 = GetDeviceLabel();
            return response;
        }

        /// <summary>
        /// Reports the highest state among the listed parameters of the page, compared by the
        /// enum's underlying order. It starts at Normal, so an empty id list gives Normal, and ids
        /// that resolve to null are skipped. For example, a page whose parameters report Normal and
        /// one state with a larger enum value gets that larger state.
        /// </summary>
        protected virtual DtmResponseMessage HandleGetPageSummaryStateRequest(DtmUiMessages.GetSummaryStateRequest request)
        {
            if (_operationMode == null)
            {
                return new DtmUiMessages.ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
            }

           var response = new DtmUiMessages.GetSummaryStateResponse();

            var workingCopy = GetWorkingCopy(request.PageId);

            var summaryState = ParameterState.Normal;
            foreach (var parameterId in request.ParameterIds)
            {
                var parameter = workingCopy.ParameterAccess.GetParameter(parameterId);
                if (parameter != null)
                {
                    var parameterState = parameter.GetState();
                    if (parameterState > summaryState)
                    {
                        summaryState = parameterState;
                    }
                }
            }

            response.SummaryState = summaryState;

            return response;
        }

        /// <summary>
        /// Convenience overload that passes a no-op progress callback, so ReadDataJobProgress
        /// always has a callback to invoke.
        /// </summary>
        protected virtual void ReadParametersFromDevice(IEnumerable<string> parameterIds)
        {
            ReadParametersFromDevice(parameterIds, (info, state) => { });
        }

        /// <summary>
        /// Queues one read request per id on a job over a fresh working copy whose source is
        /// PhysicalDevice. It runs the job synchronously by calling EndCommunication straight after
        /// BeginCommunication. Exceptions are logged and not rethrown, so callers go on with
        /// whatever values are present. Raw job progress is turned into typed progress for the
        /// caller through ReadDataJobProgress.
        /// </summary>
        protected virtual void ReadParametersFromDevice(IEnumerable<string> parameterIds, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback)
        {
            IWorkingCopy workingCopy = DeviceModel.OnlineDataset.CreateWorkingCopy(ValueSource.PhysicalDevice);
            var communicationJob = new SimpleCommunicationJob(DeviceModel, workingCopy, DtmOperationExecutionType.Background, CurrentUiCulture);
            foreach (var parameterId in parameterIds)
            {
                communicationJob.AddReadRequest(new ParameterReadRequest { ParameterId = parameterId });
            }

            try
            {
                // Reuses the cached connection when there is one; the job does not close it
                // afterwards.
                Guid operationHandle = EstablishConnection(communicationJob);

                IAsyncResult readJobAsyncResult = communicationJob.BeginCommunication(operationHandle, null,
                    (progressinfo, asyncState) => ReadDataJobProgress(progressinfo, asyncState, progressCallback), null);

                communicationJob.EndCommunication(readJobAsyncResult);
            }
            catch (ParameterNotFoundException pnfex)
            {
                DeviceModel.DtmComponent.Logger.LogError(this, pnfex,
                    string.Format("Can't find parameter \"{0}\" in OnlineDataset.", pnfex.ParameterId));
            }
            catch (Exception ex)
            {
                DeviceModel.DtmComponent.Logger.LogError(this, ex, "An exception be thrown while trying read data from device.");
            }
        }

        /// <summary>
        /// Writes only the parameters that exist in a fresh PhysicalDevice working copy and pass
        /// the write-permission property check, with each request carrying its description as the
        /// original value. The description token labels the job. Exceptions are logged and not
        /// rethrown, as in ReadParametersFromDevice.
        /// </summary>
        protected virtual void WriteParametersToDevice(IList<ParameterDescription> parameterDescriptions, Globalization.ResourceToken description)
        {
            IWorkingCopy workingCopy = DeviceModel.OnlineDataset.CreateWorkingCopy(ValueSource.PhysicalDevice);
            var communicationJob = new SimpleCommunicationJob(DeviceModel, workingCopy, DtmOperationExecutionType.Background, description, CurrentUiCulture);
            foreach (var parameterDescription in parameterDescriptions)
            {
                var parameter = workingCopy.ParameterAccess.GetParameter(parameterDescription.Name);
                if (parameter != null && parameter.TryGetValue(UserIsAllowedToWritePropertyId, true))
                {
                    communicationJob.AddWriteRequest(new ParameterWriteRequest() { ParameterId = parameterDescription.Name, ParameterOriginalValue = parameterDescription });
                }
            }

            try
            {
                Guid operationHandle = EstablishConnection(communicationJob);

                IAsyncResult writeJobAsyncResult = communicationJob.BeginCommunication(operationHandle, null, null, null);

                communicationJob.EndCommunication(writeJobAsyncResult);

                // The check is on the descriptions passed in, not on how many write requests were
                // added; when it holds, the device data is marked Modified.
                if (parameterDescriptions.Any())
                {
                    NotifyDeviceDataModified();
                }
            }
            catch (ParameterNotFoundException pnfex)
            {
                DeviceModel.DtmComponent.Logger.LogError(this, pnfex,
                    string.Format("Can't find parameter \"{0}\" in OnlineDataset.", pnfex.ParameterId));
            }
            catch (Exception ex)
            {
                DeviceModel.DtmComponent.Logger.LogError(this, ex, "An exception be thrown while trying read data from device.");
            }
        }

        /// <summary>
        /// Establish a cached connection to the device, which holds its lifetime until e.g. IDTM.Dispose() is called.
        /// Returns the communication reference of an already existing communication if there is one.
        /// </summary>
        /// <param name="simpleCommunicationJob">The job using the communication</param>
        protected Guid EstablishConnection(SimpleCommunicationJob simpleCommunicationJob)
        {
            if (simpleCommunicationJob == null)
            {
                throw new ArgumentNullException("simpleCommunicationJob");
            }

            // The connection is opened outside the lock, so a slow connect does not block other
            // readers of the reference. If another thread stored a reference in the meantime, the
            // new connection is closed and the stored one is used. For example, threads X and Y
            // both see Empty and open A and B; X stores A, Y closes B, and both return A.
            if (CommunicationReference == Guid.Empty)
            {
                Guid newCommunicationReference = simpleCommunicationJob.EstablishConnection();

                lock (_syncLock)
                {
                    if (_communicationReference == Guid.Empty)
                    {
                        _communicationReference = newCommunicationReference;
                    }
                    else
                    {
                        simpleCommunicationJob.CloseConnection(newCommunicationReference);
                    }
                }
            }

            return CommunicationReference;
        }

        /// <summary>
        /// Clearing the cached reference makes the next EstablishConnection open a new connection
        /// instead of using the aborted one.
        /// </summary>
        protected virtual void OnConnectionAbortHandling(object sender, ConnectionAbortHandlingEventArgs args)
        {
            CommunicationReference = Guid.Empty;
        }

        /// <summary>
        /// Same reset as for an abort, so the next device access reconnects.
        /// </summary>
        protected virtual void OnConnectClose()
        {
            CommunicationReference = Guid.Empty;
        }

        /// <summary>
        /// Turns untyped job progress into a ProgressInfo&lt;T&gt; with the same percentage and
        /// message, and ignores null progress. progressCallback is invoked directly, so it must be
        /// non-null whenever progress arrives.
        /// </summary>
        protected void ReadDataJobProgress<T>(ProgressInfo progressInfo, object asyncState, ProgressCallback<T> progressCallback)
        {
            if (progressInfo != null)
            {
                var proginfo = new ProgressInfo<T>(progressInfo.PercentComplete) { Message = progressInfo.Message };
                progressCallback(proginfo, asyncState);
            }
        }

        /// <summary>
        /// Scans every parameter of the copy and returns the ids of the dirty ones in enumeration
        /// order; a copy with no edits gives an empty list.
        /// </summary>
        private IList<string> GetChangedParameters(IWorkingCopy workingCopy)
        {
            var changedParameterIds = new List<string>();
            foreach (var parameter in workingCopy.ParameterAccess.AllParameters)
            {
                if (parameter.IsDirty)
                {
                    changedParameterIds.Add(parameter.Id);
                }
            }
            return changedParameterIds;
        }

        /// <summary>
        /// Does nothing when the list is empty or any parameter in the copy is invalid, and the
        /// changes then stay in the copy. Otherwise the descriptions are built from a fresh copy of
        /// the online dataset before the commit, and those descriptions are what
        /// WriteParametersToDevice sends.
        /// </summary>
        protected void SynchronizeChangedParametersWithDevice(ICollection<string> changedParameterIds, IWorkingCopy changedWorkingCopy, Globalization.ResourceToken description)
        {
            if (changedParameterIds.Count > 0 && changedWorkingCopy.AllParametersValid())
            {
                IList<ParameterDescription> changedParameterDescriptions =
                    CreateParameterDescriptions(changedParameterIds);

                // Commit changes to online dataset.
                changedWorkingCopy.CommitChanges();

                WriteParametersToDevice(changedParameterDescriptions, description);
            }
        }

        /// <summary>
        /// Ids for which GetParameter returns null are skipped, so the result can be shorter than
        /// the input. The working copy is created without a PhysicalDevice source.
        /// </summary>
        protected IList<ParameterDescription> CreateParameterDescriptions(IEnumerable<string> parameterIds)
        {
            var retval = new List<ParameterDescription>();

            var workingCopy = DeviceModel.OnlineDataset.CreateWorkingCopy(); // Do not request the physical device!

            foreach (var parameterId in parameterIds)
            {
                var parameter = workingCopy.ParameterAccess.GetParameter(parameterId);
                if (parameter != null)
                {
                    // Create ParameterDescription of working copy.
                    ParameterDescription parameterDescription = parameter.CreateParameterDescription(DeviceModel.ResourceProvider);

                    retval.Add(parameterDescription);
                }
            }

            return retval;
        }

        /// <summary>
        /// Only a DeviceData that is a DeviceDataBase can be marked Modified; any other DeviceData
        /// is left unchanged.
        /// </summary>
        protected void NotifyDeviceDataModified()
        {
            var dataAccess = DeviceModel.DeviceData as DeviceDataBase;
            if (dataAccess != null)
            {
                dataAccess.SetDeviceDataState(ModificationInDevice.Modified);
            }
        }
    }
}
