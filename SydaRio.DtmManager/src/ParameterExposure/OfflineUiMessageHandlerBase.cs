/*
 * Handles DTM user-interface request messages against editable working copies of the device's
 * offline parameter dataset. DoProcessMessages feeds each request of a batch through
 * ProcessRequest, which dispatches by message type to a handler and collects one response per
 * request. An InitializeDtmUiRequest must come first: it stores the operation mode in
 * _operationMode, and until then every page and parameter handler answers with an ErrorResponse.
 * Pages are then registered to get their own working copies, edited through set requests, and
 * committed or undone by apply requests. In direct mode, set requests also write valid values to
 * the dataset straight away.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Gui;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Exceptions;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.Utils;

using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.DataAccess;

namespace SydaRio.DtmManager.ParameterExposure
{
  /// <summary>
  /// Base class for OfflineUiMessageHandler implementations (PageOrientedBlockingMode and BlockingMode).
  /// </summary>
  public class OfflineUiMessageHandlerBase : UiMessageHandlerWithWorkingCopy
  {
    /// <summary>
    /// Name under which the working copy from CreateDefaultWorkingCopy is stored alongside the
    /// per-page copies.
    /// </summary>
    protected const string DefaultOfflineWorkingCopy = "A8B8E5B2-2CD7-473F-88EB-D4775FD6A9E6";

    /// <summary>
    /// Stays null until HandleInitializeDtmUiRequest stores the requested mode, and the handlers
    /// test HasValue to detect that state; the OperationMode property instead reports BlockMode
    /// while it is null.
    /// </summary>
    private OperationMode? _operationMode;

    /// <summary>
    /// Creates a new OfflineUiMessageHandler instance.
    /// </summary>
    /// <param name="deviceModel">The device model.</param>
    public OfflineUiMessageHandlerBase(DeviceModelBase deviceModel)
      : base(deviceModel, DtmOperationExecutionType.Manual)
    {
    }

    /// <summary>
    /// Gets the operation mode.
    /// </summary>
    protected OperationMode OperationMode
    {
      get
      {
        if (!_operationMode.HasValue)
        {
          return OperationMode.BlockMode;
        }
        return _operationMode.Value;
      }
    }

    /// <summary>
    /// Processes a collection of messages.
    /// </summary>
    /// <param name="dtmOperationContext">The operation.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <param name="requestMessages">The collection of messages.</param>
    /// <param name="progressCallback">The progress callback.</param>
    public override void DoProcessMessages(ManualDtmOperation<IEnumerable<DtmResponseMessage>> dtmOperationContext, DtmOperationCancellationToken cancellationToken, IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback)
    {
      if (dtmOperationContext == null)
      {
        throw new ArgumentNullException("dtmOperationContext");
      }
      if (requestMessages == null)
      {
        throw new ArgumentNullException("requestMessages");
      }

      // Responses are gathered in request order, one per request, so a failure in one message
      // never drops or reorders the others.
      var responseMessages = new List<DtmResponseMessage>();
      foreach (DtmRequestMessage requestMessage in requestMessages)
      {
        // A cancellation seen between messages throws out of the loop, so the operation never
        // receives a partial result list.
        if (cancellationToken.IsCancellationRequested)
        {
          cancellationToken.ThrowIfCancellationRequested();
        }
        // Any exception from a single request is logged and turned into an ErrorResponse carrying
        // its message, and processing continues with the next request.
        try
        {
          DtmResponseMessage responseMessage = ProcessRequest(requestMessage, progressCallback);
          responseMessages.Add(responseMessage);
        }
        catch (Exception exception)
        {
          DeviceModel.DtmComponent.Logger.LogError(this, exception, string.Format("An exception occured will processing {0} UI message.", requestMessage.GetType().AssemblyQualifiedName));
          responseMessages.Add(new ErrorResponse {ErrorDescription = exception.Message});
        }
      }
      // The shared sync object keeps the cancellation check and the setting of the result atomic;
      // a cancellation that arrives after the loop still wins over the collected responses.
      lock (DeviceModel.UiMessageCancelSyncObj)
      {
        if (cancellationToken.IsCancellationRequested)
        {
          dtmOperationContext.SetCancelled();
          return;
        }
        dtmOperationContext.SetResult(responseMessages);
      }
    }

    /// <summary>
    /// Is called when the UiMessageHandler should be unregistered.
    /// </summary>
    public override void Unregister()
    {
      base.Unregister();
      // Working copies are dropped after the base unregistration, so later requests find no
      // registered pages.
      ClearWorkingCopies();
    }

    /// <summary>
    /// Returning true defers the batch; batches are deferred only before initialization, unless
    /// ContainsInitialRequestMessage reports that the batch holds the initial message that brings
    /// the handler into the initialized state.
    /// </summary>
    protected sealed override bool PendUiRequestsHandlingOperation(IEnumerable<DtmRequestMessage> requestMessages)
    {
      if (Initialized)
      {
        // Assert that the dtm ui was fully initialized.
        return false;
      }
      if (ContainsInitialRequestMessage(requestMessages))
      {
        // Message list contains initial request message, processing it.
        return false;
      }
      return true;
    }

    /// <summary>
    /// Request-handling operations may run only once Initialized has been set by
    /// HandleInitializeDtmUiRequest.
    /// </summary>
    protected sealed override bool CanRunUiRequestsHandlingOperations()
    {
      if (Initialized)
      {
        // Assert that the dtm ui was fully initialized.
        return true;
      }
      return false;
    }

    /// <summary>
    /// The default working copy spans the whole offline dataset and is tagged as changed from the
    /// user interface.
    /// </summary>
    protected override IWorkingCopy CreateDefaultWorkingCopy(out string defaultWorkingCopyName)
    {
      defaultWorkingCopyName = DefaultOfflineWorkingCopy;
      return DeviceModel.OfflineDataset.CreateWorkingCopy(ValueSource.UserInterface);
    }

    /// <summary>
    /// Dispatches on the runtime type of the request; any type not listed falls through to
    /// HandleUnknownRequest. InformUiInitializedRequest is answered inline by setting
    /// UiInitialized.
    /// </summary>
    protected virtual DtmResponseMessage ProcessRequest(DtmRequestMessage request, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback)
    {
      DtmResponseMessage responseMessage;
      if (request is GetControlDataRequest)
      {
        var message = (GetControlDataRequest)request;
        responseMessage = HandleGetControlDataRequest(message);
      }
      else if (request is SetControlDataRequest)
      {
        var message = (SetControlDataRequest)request;
        responseMessage = HandleSetControlDataRequest(message);
      }
      else if (request is ApplyChangesRequest)
      {
        var message = (ApplyChangesRequest)request;
        responseMessage = HandleApplyChangesRequest(message);
      }
      else if (request is InitializeDtmUiRequest)
      {
        var message = (InitializeDtmUiRequest)request;
        responseMessage = HandleInitializeDtmUiRequest(message);
      }
      else if (request is GetDatasetLockStatusRequest)
      {
        var message = (GetDatasetLockStatusRequest)request;
        responseMessage = HandleGetDatasetLockStatusRequest(message);
      }
      else if (request is GetSummaryStateRequest)
      {
        var message = (GetSummaryStateRequest)request;
        responseMessage = HandleGetPageSummaryStateRequest(message);
      }
      else if (request is RegisterPageRequest)
      {
        var message = (RegisterPageRequest)request;
        responseMessage = HandleRegisterPageRequest(message);
      }
      else if (request is UnregisterPageRequest)
      {
        var message = (UnregisterPageRequest)request;
        responseMessage = HandleUnregisterPageRequest(message);
      }
      else if (request is ChangeCultureRequest)
      {
        var message = (ChangeCultureRequest)request;
        responseMessage = HandleChangeCultureRequest(message);
      }
      else if (request is InformUiInitializedRequest)
      {
        UiInitialized = true;
        responseMessage = new InformUiInitializedResponse();
      }
      else
      {
        responseMessage = HandleUnknownRequest(request);
      }
      return responseMessage;
    }

    /// <summary>
    /// A page id that already has a working copy is left untouched, so registering the same page
    /// twice keeps its pending edits.
    /// </summary>
    protected virtual DtmResponseMessage HandleRegisterPageRequest(RegisterPageRequest registerPageRequest)
    {
      if (!_operationMode.HasValue)
      {
        return new ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
      }
      if (!ExistsWorkingCopy(registerPageRequest.PageId))
      {
        // A page whose id matches an offline parameter group gets a working copy of only that
        // group.
        IParameterGroup rootGroup = DeviceModel.GetAllOfflineParameterGroups().FirstOrDefault(it => it.Id == registerPageRequest.PageId);
        if (rootGroup != null)
        {
          // The cast throws if the group does not implement the creator interface;
          // DoProcessMessages then turns the exception into an ErrorResponse.
          IParameterGroupWorkingCopy pageWorkingCopy = ((IParameterGroupWorkingCopyCreator)rootGroup).CreateGroupWorkingCopy(ValueSource.UserInterface);
          AddWorkingCopy(registerPageRequest.PageId, pageWorkingCopy);
        }
        else
        {
          // Class is pageOrientedBlockMode and the page is not a group so it's the full dataset.
          if (_operationMode == OperationMode.PageOrientedBlockMode)
          {
            // In any other mode an unmatched page id gets no working copy, yet still receives a
            // RegisterPageResponse; later get and set requests for it answer "not registered".
            IWorkingCopy pageWorkingCopy = DeviceModel.OfflineDataset.CreateWorkingCopy(ValueSource.UserInterface);
            AddWorkingCopy(registerPageRequest.PageId, pageWorkingCopy);
          }
        }
      }
      return new RegisterPageResponse();
    }

    protected virtual DtmResponseMessage HandleUnregisterPageRequest(UnregisterPageRequest unregisterPageRequest)
    {
      if (!_operationMode.HasValue)
      {
        return new ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
      }
      // Only page-oriented mode discards the page's working copy; in other modes copies survive
      // until Unregister clears them.
      if (_operationMode.Value == OperationMode.PageOrientedBlockMode)
      {
        RemoveWorkingCopy(unregisterPageRequest.PageId);
      }
      return new UnregisterPageResponse();
    }

    protected virtual DtmResponseMessage HandleSetControlDataRequest(SetControlDataRequest setControlDataRequest)
    {
      if (!_operationMode.HasValue)
      {
        return new ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
      }

      // A null result means the page was never registered or its copy was removed.
      IWorkingCopy workingCopy = GetWorkingCopy(setControlDataRequest.PageId);
      if (workingCopy == null)
      {
        return new ErrorResponse(string.Format(CultureInfo.InvariantCulture, "A page with id {0} has not been registered.", setControlDataRequest.PageId));
      }

      IWorkingCopy currentWorkingCopy;
      // Outside an open transaction the edit is made in a child copy of the page copy and then
      // committed into it, so the page copy takes the change only after the value has been applied
      // and influenced parameters computed.
      if (IsOpenTransactionWorkingCopy(setControlDataRequest.PageId))
      {
        currentWorkingCopy = workingCopy;
      }
      else
      {
        currentWorkingCopy = CreateWorkingCopyFrom(workingCopy);
      }

      string parameterId = setControlDataRequest.ParameterLooking.ParameterId;
      IParameter parameter = currentWorkingCopy.ParameterAccess.GetParameter(parameterId);
      ParameterUiInfo controlData = setControlDataRequest.Value;
      // The mapper chosen for the parameter's runtime type converts the UI control value into the
      // parameter's value.
      CreateUiMapper(parameter.GetType()).ApplyParameterUiValue(parameter, controlData);

      // Influenced parameters are read from the copy that holds the new value, before it is
      // committed into the page copy.
      IEnumerable<string> influencedParameters = GetInfluencedParameters(parameterId, currentWorkingCopy);

      if (!ReferenceEquals(currentWorkingCopy, workingCopy))
      {
        currentWorkingCopy.CommitChanges();
      }
      // Direct mode pushes the page copy to the dataset immediately, but only when every parameter
      // is valid; otherwise the change waits in the page copy.
      if (_operationMode == OperationMode.DirectMode)
      {
        if (workingCopy.AllParametersValid())
        {
          workingCopy.CommitChanges();
          SaveChangedPageToDataset(setControlDataRequest.PageId);
          NotifyInstanceDataModified();
        }
      }

      // The UI refresh covers only the influenced parameters on the page that sent the request.
      InformUiToRefreshControlDataAsync(influencedParameters, new List<string> {setControlDataRequest.PageId});
      return new SetControlDataResponse {ParameterLooking = setControlDataRequest.ParameterLooking};
    }

    protected virtual DtmResponseMessage HandleGetControlDataRequest(GetControlDataRequest getControlDataRequest)
    {
      if (!_operationMode.HasValue)
      {
        return new ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
      }
      IWorkingCopy workingCopy = GetWorkingCopy(getControlDataRequest.PageId);
      if (workingCopy == null)
      {
        return new ErrorResponse(string.Format(CultureInfo.InvariantCulture, "A page with id {0} has not been registered.", getControlDataRequest.PageId));
      }
      // The response maps each requested looking to its UI info; lookings whose parameter cannot
      // be found are left out.
      var getControlDataResponse = new GetControlDataResponse {ParameterInfos = new Dictionary<ParameterLookingInfo, ParameterUiInfo>()};
      foreach (ParameterLookingInfo parameterLookingInfo in getControlDataRequest.ParameterLookings)
      {
        try
        {
          var parameterUiInfo = new ParameterUiInfo();
          IParameter parameter = workingCopy.ParameterAccess.GetParameter(parameterLookingInfo.ParameterId);
          CreateUiMapper(parameter.GetType()).CreateControlData(parameter, parameterUiInfo);

          // A mapper that leaves Enabled unset yields an enabled control; only an explicit false
          // disables it.
          parameterUiInfo.Enabled = !parameterUiInfo.Enabled.HasValue || parameterUiInfo.Enabled.Value;
          // A looking requested twice makes Dictionary.Add throw ArgumentException, which the
          // catch below does not handle, so DoProcessMessages answers the whole request with an
          // ErrorResponse.
          getControlDataResponse.ParameterInfos.Add(parameterLookingInfo, parameterUiInfo);
        }
        catch (ParameterNotFoundException exception)
        {
          DeviceModel.DtmComponent.Logger.LogError(this, exception, string.Format("Failed to get control data, can't find parameter \"{0}\" in OfflineDataset.", parameterLookingInfo));
        }
      }

      return getControlDataResponse;
    }

    protected virtual DtmResponseMessage HandleGetDatasetLockStatusRequest(GetDatasetLockStatusRequest getDatasetStateRequest)
    {
      if (!_operationMode.HasValue)
      {
        return new ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
      }
      // Only two states are reported: locked by another instance, or otherwise lockable by this
      // one.
      bool isDatasetLocked = DeviceModel.IsDatasetLockedByAnotherInstance();
      DatasetLockStatus datasetLockStatus = DatasetLockStatus.CanBeLockedBySelf;
      if (isDatasetLocked)
      {
        datasetLockStatus = DatasetLockStatus.LockedByAnotherInstance;
      }

      return new GetDatasetLockStatusResponse {DatasetLockStatus = datasetLockStatus};
    }

    protected virtual DtmResponseMessage HandleApplyChangesRequest(ApplyChangesRequest applyChangesRequest)
    {
      if (!_operationMode.HasValue)
      {
        return new ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
      }

      var relevantWorkingCopies = new List<IWorkingCopy>();
      // Page-oriented mode applies or discards only the requesting page; other modes act on every
      // registered working copy, including the default one.
      if (_operationMode == OperationMode.PageOrientedBlockMode)
      {
        IWorkingCopy workingCopy = GetWorkingCopy(applyChangesRequest.PageId);
        if (workingCopy == null)
        {
          return new ErrorResponse(string.Format(CultureInfo.InvariantCulture,
                                                 "A page with id {0} has not been registered.",
                                                 applyChangesRequest.PageId));
        }
        relevantWorkingCopies.Add(workingCopy);
      }
      else
      {
        relevantWorkingCopies.AddRange(GetAllWorkingCopies());
      }

      bool saveDatasetWithTransaction = false;
      foreach (IWorkingCopy workingCopy in relevantWorkingCopies)
      {
        // When Apply is true, copies with an invalid parameter are neither committed nor undone,
        // and the response still echoes Apply as true.
        if (applyChangesRequest.Apply)
        {
          // Check if all parameter settings are in range or valid or...
          if (workingCopy.AllParametersValid())
          {
            workingCopy.CommitChanges();
            // Some group contained in relevant working copies is not an ParameterGroupWorkingCopy.
            if (workingCopy is IParameterGroupWorkingCopy)
            {
              var parameterGroupWorkingCopy = (IParameterGroupWorkingCopy)workingCopy;
              IParameterGroup rootGroup = DeviceModel.GetOfflineParameterGroup(parameterGroupWorkingCopy.Id);
              DeviceModel.SaveAllParametersInGroup(rootGroup, OpenTransaction.Yes);
            }
            else
            {
              DeviceModel.SaveOfflineDatasetWithTransaction();
            }
            saveDatasetWithTransaction = true;
          }
        }
        else
        {
          workingCopy.UndoChanges();
        }
      }
      // Instance data is marked modified only if at least one working copy was actually saved.
      if (saveDatasetWithTransaction)
      {
        NotifyInstanceDataModified();
      }
      return new ApplyChangesResponse {Apply = applyChangesRequest.Apply};
    }

    protected virtual DtmResponseMessage HandleInitializeDtmUiRequest(InitializeDtmUiRequest initializeDtmUiRequest)
    {
      // Initialized is set only once the mode is stored and the culture is built, so a CultureName
      // the CultureInfo constructor rejects leaves Initialized false and the exception becomes an
      // ErrorResponse.
      _operationMode = initializeDtmUiRequest.OperationMode;
      CurrentUiCulture = new CultureInfo(initializeDtmUiRequest.CultureName);
      var initializeDtmUiResponse = new InitializeDtmUiResponse();
      Initialized = true;

      // The header lines come from the device type the runtime reports as active, with its vendor
      // as the first specific line and the device label as the second.
      var currentDevice = DeviceModel.DtmComponent.RuntimeInformation.GetDeviceType(DeviceModel.DtmComponent.RuntimeInformation.ActiveDeviceType);
      initializeDtmUiResponse.DeviceName = currentDevice.Identity.Name;
      initializeDtmUiResponse.DtmSpecificLine1 = currentDevice.Identity.Vendor;
      initializeDtmUiResponse.DtmSpecificLine2 = GetDeviceLabel();
      return initializeDtmUiResponse;
    }

    protected virtual DtmResponseMessage HandleGetPageSummaryStateRequest(GetSummaryStateRequest request)
    {
      if (!_operationMode.HasValue)
      {
        return new ErrorResponse("The handler has not been initialized by sending a InitializeDtmUiRequestMessage.");
      }
      var response = new GetSummaryStateResponse();
      IWorkingCopy workingCopy = GetWorkingCopy(request.PageId);
      // The result is the highest state by enum order among the listed parameters that exist, so
      // an empty id list yields Normal; for example, one Normal parameter and one with a greater
      // state yields that greater state.
      ParameterState summaryState = ParameterState.Normal;
      foreach (string parameterId in request.ParameterIds)
      {
        IParameter parameter = workingCopy.ParameterAccess.GetParameter(parameterId);
        // Ids that resolve to null are skipped rather than failing the summary.
        if (parameter != null)
        {
          ParameterState parameterState = parameter.GetState();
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
    /// A page id naming an offline group saves only that group's parameters; any other page id
    /// saves the whole offline dataset, both within a transaction.
    /// </summary>
    protected void SaveChangedPageToDataset(string pageId)
    {
      IParameterGroup group = DeviceModel.GetOfflineParameterGroup(pageId);
      if (group != null)
      {
        DeviceModel.SaveAllParametersInGroup(group, OpenTransaction.Yes);
      }
      else
      {
        DeviceModel.SaveOfflineDatasetWithTransaction();
      }
    }

    protected void NotifyInstanceDataModified()
    {
      // Only instance data of the InstanceDataBase type is flagged; for any other type this call
      // has no effect.
      var instanceData = DeviceModel.InstanceData as InstanceDataBase;
      if (instanceData != null)
      {
        instanceData.SetInstanceDataState(ModificationInDtm.Modified);
      }
    }
  }
}
