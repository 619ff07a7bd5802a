/*
 * Drives the view side of a DTM user interface function. Initialize wires up a page selector,
 * resource translators, actions and DTM event handlers, then sends start-up requests such as
 * InitializeDtmUi, an optional initial upload, a dataset lock query and InformUiInitialized. Each
 * request goes out through the component's messaging object, and its completion callback starts a
 * DtmOperation that passes the responses to a handler, by default ProcessMessages. A counter is
 * raised before each send and lowered after handling, so PerformCloseOperation can cancel
 * cancellable requests and wait for the rest. Lock events switch offline data sources between
 * writable and read-only variants.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.UserInterface;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt;
using Fdt.Exceptions;
using Fdt.Interfaces;
using Fdt.Datatypes;
using Fdt.Dtm.Ui;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.ParameterExposure;
using SydaRio.DtmManager.Utils;
using DataSource = Fdt.Dtm.Ui.DataSource;


namespace SydaRio.DtmManager.Gui.ViewModel
{
    /// <summary>
    /// This is the base class for all user interface view models.
    /// </summary>
    public class DtmUiViewModel : ViewModelElement, IDtmUiViewModel, IRunningOperation, IUiRequestSender, IResourceProvider, ICurrentCultureInfo, ICoverWindowService, IResourceTranslatorManager, ISyncOperationManager, IDisposable
    {
        #region Public Type

        /// <summary>
        /// Defines string constants to represent property names that will be raised whenever the respective property changes.
        /// </summary>
        public static class PropertyNames
        {
            /// <summary>
            /// Each constant is the name passed to SetProperty by the matching property setter, so
            /// bindings and listeners must use these exact strings.
            /// </summary>
            public const String DeviceName = "DeviceName";
            public const String DtmSpecificLine1 = "DtmSpecificLine1";
            public const String DtmSpecificLine2 = "DtmSpecificLine2";
            public const String IsEnabled = "IsEnabled";
            public const String IdentificationAreaVisibility = "IdentificationAreaVisibility";
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Mirrors IsEnabled for change notification; the IsEnabled getter reads from
        /// _statusManager, not from this field.
        /// </summary>
        private bool _isEnabled = true;
        private bool _disposed;
        /// <summary>
        /// Fixed at construction; it decides how Apply behaves, block mode versus page-oriented
        /// block mode, and is sent to the DTM in InitializeDtmUi.
        /// </summary>
        private readonly OperationMode _operationMode;
        private readonly IUiFunctionState _uiFunctionState;
        private String _deviceName;
        private String _dtmSpecificLine1;
        private String _dtmSpecificLine2;
        /// <summary>
        /// Cached invoke id; it stays Guid.Empty until the InvokeId getter finds a function to read
        /// it from.
        /// </summary>
        private Guid _invokeId = Guid.Empty;
        /// <summary>
        /// Set by InitialUploadNeeded or SetInitialUploadProgressView, read by PerformInitialUpload
        /// and cleared by InitialUploadFinished.
        /// </summary>
        private bool _initialUploadNeeded;
        /// <summary>
        /// Optional progress page for the initial upload; when null the upload runs without a
        /// progress page and without disabling the UI.
        /// </summary>
        private IInitialUploadPageSelectorNode _initialUploadPageSelectorNode;
        private OverlayControlViewModel _overlayControl;
        private Visibility _identificationAreaVisibility;

        private readonly DtmUiStatusManager _statusManager;
        private bool _isBlInitializingDataset;
        /// <summary>
        /// Guards both _isBlInitializingDataset and _datasetInitializedEventReceived, so the
        /// start-up check in CheckDatasetInitializationState and the DatasetInitialized event
        /// cannot interleave.
        /// </summary>
        private readonly Object _isBlInitializingDatasetLock = new Object();
        /// <summary>
        /// Becomes true once the DatasetInitialized event arrives; if that happens before the
        /// start-up check reads its response, the check does not open the progress cover window.
        /// </summary>
        private bool _datasetInitializedEventReceived;
        private Type _datasetInitializationProgressViewType;
        private CultureInfo _currentCulture;


        /// <summary>
        /// Filled lazily by GetDtmUiMessaging from UserInterfaceFunctionComponent.
        /// </summary>
        private IDtmUiMessaging _dtmUiMessaging;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uiFunctionState">
        /// The <see cref="IUiFunctionState">UiFunctionState</see> to set.
        /// </param>
        /// <param name="operationMode">
        /// The DTM re-adapted operation mode.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="uiFunctionState"/> is <c>null</c>. <br />
        /// </exception>
        public DtmUiViewModel(IUiFunctionState uiFunctionState, OperationMode operationMode)
        {
            // Only uiFunctionState is checked here; UserInterfaceFunctionComponent stays null
            // until Initialize, so nothing that sends messages may run before then.
            if (uiFunctionState == null)
            {
                throw new ArgumentNullException("uiFunctionState");
            }

            _operationMode = operationMode;
            _uiFunctionState = uiFunctionState;
            StandardActions = new StandardActions();
            CustomActions = new CustomActions();
            _statusManager = new DtmUiStatusManager();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the user interface function which bridges the UI part and FDT standardized interface.
        /// </summary>
        public IUserInterfaceFunctionComponent UserInterfaceFunctionComponent { get; private set; }

        /// <summary>
        /// Gets the unique id which identifies the function component instance.
        /// </summary>
        /// <value>
        /// The unique id which identifies the function component instance.
        /// </value>
        public Guid InvokeId
        {
            get
            {
                // The id is copied from the function only once it is available; before Initialize,
                // or while Function is null, every call returns Guid.Empty and tries again next
                // time.
                if (_invokeId == Guid.Empty && UserInterfaceFunctionComponent != null && UserInterfaceFunctionComponent.Function != null)
                {
                    _invokeId = UserInterfaceFunctionComponent.Function.InvokeId;
                }
                return _invokeId;
            }
        }



        /// <summary>
        /// Gets the current state of the associated user interface function.
        /// </summary>
        public UiFunctionState UiFunctionCurrentState
        {
            // Read live on every access, so the Closing/Closed guards throughout the class see
            // state changes made elsewhere.
            get { return _uiFunctionState.CurrentState; }
        }

        /// <summary>
        /// Gets the DTM re-adapted operation mode.
        /// </summary>
        public OperationMode OperationMode { get { return _operationMode; } }

        /// <summary>
        /// Gets the page selector.
        /// </summary>
        public IPageSelector PageSelector { get; protected set; }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        public String DeviceName
        {
            get { return _deviceName; }
            set { SetProperty(ref _deviceName, value, PropertyNames.DeviceName); }
        }

        /// <summary>
        /// Gets or sets the 1st line of the area which contains device specific information.
        /// </summary>
        /// <value>
        /// The 1st line of the area which contains device specific information.
        /// </value>
        public String DtmSpecificLine1
        {
            get { return _dtmSpecificLine1; }
            set { SetProperty(ref _dtmSpecificLine1, value, PropertyNames.DtmSpecificLine1); }
        }

        /// <summary>
        /// Gets or sets the 2nd line of the area which contains device specific information.
        /// </summary>
        /// <value>
        /// The 2nd line of the area which contains device specific information.
        /// </value>
        public String DtmSpecificLine2
        {
            get { return _dtmSpecificLine2; }
            set { SetProperty(ref _dtmSpecificLine2, value, PropertyNames.DtmSpecificLine2); }
        }

        /// <summary>
        /// Gets a value indicating whether the DTM User Interface is enabled.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <c>true</c> indicates that the DTM User Interface is enabled, and <c>false</c> stands for disabled.
        /// </para>
        /// <para>
        /// When the property is set to <c>false</c>, all DTM specific tabs, buttons and controls will be disabled until the property is set back to <c>true</c>.
        /// </para>
        /// </remarks>
        public bool IsEnabled
        {
            // The value comes from the status manager, which also receives the lock state in
            // UpdateDataSetLockState; the setter writes both the manager and _isEnabled, the
            // latter to raise the change notification.
            get { return _statusManager.IsEnabled; }
            set
            {
                _statusManager.IsEnabled = value;
                SetProperty(ref _isEnabled, value, PropertyNames.IsEnabled);
            }
        }

        /// <summary>
        /// Filled by InitializeStandardActions and sent to the function again whenever its item set
        /// changes.
        /// </summary>
        protected StandardActions StandardActions { get; private set; }

        protected CustomActions CustomActions { get; private set; }

        /// <summary>
        /// Changed only through SetFdtDataSource, which also passes the value to the function.
        /// </summary>
        protected DataSource FdtDataSource { get; private set; }

        /// <summary>
        /// Gets or sets view model of overlap window.
        /// </summary>
        /// <value>The overlay control.</value>
        public OverlayControlViewModel OverlayControl
        {
            get
            {
                return _overlayControl;
            }
            set
            {
                SetProperty(ref _overlayControl, value,"OverlayControl");
            }
        }

        
        /// <summary>
        /// Gets or sets the visibility of identification area.
        /// </summary>
        public Visibility IdentificationAreaVisibility
        {
            get { return _identificationAreaVisibility; }
            set
            {
                SetProperty(ref _identificationAreaVisibility, value, PropertyNames.IdentificationAreaVisibility);
            }
        }

        /// <summary>
        /// Initializes the <see cref="DtmUiViewModel"/>.
        /// </summary>
        /// <param name="userInterfaceFunctionComponent">The <see cref="IUserInterfaceFunctionComponent">UserInterfaceFunctionComponent</see> to set.</param>
        public void Initialize(IUserInterfaceFunctionComponent userInterfaceFunctionComponent)
        {
            // Must come first: GetDtmUiMessaging, InvokeId and every step below read this
            // component.
            UserInterfaceFunctionComponent = userInterfaceFunctionComponent;
            // Runs synchronously before the page selector exists, so the dataset-initialization
            // cover window can appear before any page is built.
            CheckDatasetInitializationState();
            InitializePageSelector();
            // Sets CurrentCulture, which InitializeDtmUi reads through CurrentCulture.Name;
            // swapping these two calls would make that read fail on a null culture.
            InitializeResourceTranslator();
            InitializeDtmUi();
            InitializeFdtDataSource();
            // Pages must exist before PerformInitialUpload, which iterates them to build the
            // upload request, and before RegisterDtmSpecificEvent subscribes each page.
            CreatePageViewModels();
            // Hook where a subclass may call InitialUploadNeeded or SetInitialUploadProgressView;
            // it must run before PerformInitialUpload reads the flag.
            ConfigInitialUpload();
            PerformInitialUpload();
            InitializeParameterSummaryState();
            RegisterDtmSpecificEvent();
            // Both setup calls run the overridable Initialize*Actions first and then push the
            // resulting item sets to the function.
            SetupStandardActions();
            SetupCustomActions();
            InitializeIdentificationAreaVisibility();
            CustomInitialize();
            InitializeDatasetLockedStatus();
            // Sent last, after all handlers and actions are in place.
            InformUiInitialized();
        }

        /// <summary>
        /// Check whether a function is initializing dataset from offline DD.
        /// </summary>
        /// <returns>True if in such state, else False.</returns>
        
        protected bool IsBlInitilizingDataset()
        {
            // Locked so a reader never sees a value half-way through the start-up check or the
            // DatasetInitialized handler.
            lock (_isBlInitializingDatasetLock)
            {
                return _isBlInitializingDataset;
            }
            
        }
        /// <summary>
        /// Sends one CheckDatasetInitializationRequest and blocks on EndSendMessages right after
        /// BeginSendMessages, so Initialize waits for the answer; any failure, including an empty
        /// response list, is logged and start-up continues.
        /// </summary>
        private void CheckDatasetInitializationState()
        {
            // Paired with OperationEnded in the finally block, so close-time waiting also covers
            // this call.
            OperationStarted();
            var requests = new FdtList<DtmRequestMessage>(new CheckDatasetInitializationRequest(InvokeId));
            IAsyncResult asyncResult = GetDtmUiMessaging().BeginSendMessages(requests, null, null, null);
            try
            {
                var response = GetDtmUiMessaging().EndSendMessages(asyncResult)[0] as CheckDatasetInitializationResponse;
                if (response != null)
                {
                    lock (_isBlInitializingDatasetLock)
                    {
                        _isBlInitializingDataset = response.IsInitializingDataset;
                        // The cover is shown only while the DTM reports initialization and no
                        // DatasetInitialized event has been seen yet; a subclass that returns null
                        // from GetDatasetInitProgressViewType gets no cover at all.
                        if (_isBlInitializingDataset && !_datasetInitializedEventReceived)
                        {
                            _datasetInitializationProgressViewType = GetDatasetInitProgressViewType();
                            if (_datasetInitializationProgressViewType != null)
                            {
                                // Shown stretched and without a view model;
                                // HandleDatasetInitialized closes it.
                                ShowCoverWindow(_datasetInitializationProgressViewType, null,true);
                            }
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                LogException("CheckDatasetInitializationState()", ex);
            }
            finally
            {
                OperationEnded();
            }
        }

        /// <summary>
        /// Gets the type of the dataset initialization progress view.
        /// </summary>
        /// <returns></returns>
        protected virtual Type GetDatasetInitProgressViewType()
        {
            // Null by default, which turns off the dataset-initialization cover window.
            return null;
        }

        /// <summary>
        /// Enables the DTM User Interface.
        /// </summary>
        public virtual void EnableDtmUi()
        {
            IsEnabled = true;
            // Recomputes ApplyState from the page selector instead of simply setting it to true.
            RefreshApplyState();
        }

        /// <summary>
        /// Disables the DTM User Interface.
        /// </summary>
        public virtual void DisableDtmUi()
        {
            IsEnabled = false;
            // A null ApplyState means apply is absent (block mode); leaving it null keeps it
            // absent rather than turning it into a disabled button.
            if (StandardActions.ApplyState != null)
            {
                    StandardActions.ApplyState = false;
            }
        }

        private void InitializePageSelector()
        {
            // These three subscriptions keep the function's parameter summary and the Apply button
            // in step with page edits; each handler ignores events once the function is closing or
            // closed.
            PageSelector = CreatePageSelector();
            PageSelector.ParameterSummaryStateChanged += HandleParameterSummaryStateChanged;
            PageSelector.IsModifiedChanged += HandleIsModifiedChanged;
            PageSelector.HasInvalidValueChanged += HandleHasInvalidChanged;
        }

        public virtual void HandleApply()
        {
            ApplyAllChanges();
        }

        public virtual void HandleClose()
        {
            // Only sends the close request to the function; nothing is torn down here.
            UserInterfaceFunctionComponent.Function.SendCloseRequest();
        }

        public virtual void HandleHelp()
        {}

        public virtual void HandleCustomAction(int actionId)
        { }

        public virtual void PerformCloseOperation(ProgressCallback progress)
        {
            // Order matters: the active page is told it is unloaded, cancellable requests are
            // cancelled, all counted operations are awaited, and only then are the DTM event
            // handlers removed, so DTM events that arrive while pending operations drain are still
            // handled.
            IPageSelectorNode selectedNode = PageSelector != null ? PageSelector.GetActiveNode() : null;
            if (selectedNode != null && selectedNode.PageViewModel != null)
            {
                selectedNode.PageViewModel.PageControlUnloaded();
            }
            CancelProcessingUiRequests();
            WaitForPendingOperations();
            UnRegisterDtmSpecificEvent();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the page selector is disposed at most once.
            if (_disposed)
            {
                return;
            }
            // With disposing false only the flag is set; the page selector is disposed only if it
            // implements IDisposable.
            if (disposing)
            {
                var disposablePageSelector = PageSelector as IDisposable;
                if (disposablePageSelector != null)
                {
                    disposablePageSelector.Dispose();
                }
            }
            _disposed = true;
        }

        protected static ParametersSummaryState GetFdt2ParameterState(SydaRio.DtmManager.ParameterExposure.ParameterState summaryState)
        {
            // Normal is also the fallback for any state not listed below. Refreshing maps to
            // Normal as well, so a page that is reloading reports Normal, while Modified,
            // Unavailable and Invalid map one to one.
            var fdt2SummaryState = ParametersSummaryState.Normal;
            switch (summaryState)
            {
                case SydaRio.DtmManager.ParameterExposure.ParameterState.Normal:
                    fdt2SummaryState = ParametersSummaryState.Normal;
                    break;
                case SydaRio.DtmManager.ParameterExposure.ParameterState.Refreshing:
                    fdt2SummaryState = ParametersSummaryState.Normal;
                    break;
                case SydaRio.DtmManager.ParameterExposure.ParameterState.Modified:
                    fdt2SummaryState = ParametersSummaryState.Modified;
                    break;
                case SydaRio.DtmManager.ParameterExposure.ParameterState.Unavailable:
                    fdt2SummaryState = ParametersSummaryState.Unavailable;
                    break;
                case SydaRio.DtmManager.ParameterExposure.ParameterState.Invalid:
                    fdt2SummaryState = ParametersSummaryState.Invalid;
                    break;
            }
            return fdt2SummaryState;
        }

        /// <summary>
        /// Invoked this method manually if you want perform initial upload by yourself.
        /// </summary>
        protected void InitialUploadNeeded()
        {
            // Only sets the flag; without SetInitialUploadProgressView the upload runs with no
            // progress page.
            _initialUploadNeeded = true;
        }
        
        protected void SetInitialUploadProgressView(Type initialUploadProgressView, IInitialUploadProgressViewModel initialUploadProgressViewModel)
        {
            // Both arguments are required; on success the progress page node is built and the
            // upload flag is set in one step.
            if (initialUploadProgressView == null)
            {
                throw new ArgumentNullException("initialUploadProgressView");
            }
            else if (initialUploadProgressViewModel == null)
            {
                throw new ArgumentNullException("initialUploadProgressViewModel");
            }
            else
            {
                _initialUploadPageSelectorNode = new InitialUploadPageSelectorNode(initialUploadProgressView, initialUploadProgressViewModel);
                _initialUploadNeeded = true;
            }
            
        }

        protected virtual IPageSelector CreatePageSelector()
        {
            // Default selector; a subclass may return another IPageSelector, which
            // InitializePageSelector then subscribes to.
            return new PageSelectorViewModel(this, OperationMode);
        }

        protected virtual void CreatePageViewModels()
        {}

        protected virtual void InitializeStandardActions()
        {
            // Close is enabled and Help is absent (null); ApplyState false means present but
            // disabled until RefreshApplyState finds changes.
            StandardActions.CloseState = true;
            if (_operationMode == OperationMode.BlockMode)
            {
                // DTM in block mode doesn't support independent apply,
                // it supports only apply for all mode
                StandardActions.ApplyState = null;
            }
            else
            {
                StandardActions.ApplyState = false;
            }
            StandardActions.HelpState = null;
        }

        protected virtual void PerformInitialUpload()
        {
            // Does nothing unless the flag was set by ConfigInitialUpload or by the subclass.
            if (_initialUploadNeeded)
            {
                OnStartingInitialUpload();
                // The work runs as an asynchronous DtmOperation: it shows the progress page if one
                // was configured, builds the upload requests from all pages and sends them; the
                // response ends in HandleInitializeUploadResponse, which calls
                // InitialUploadFinished.
                DtmOperation initialUploadOperation = new DtmOperation("InitialUpload", context =>
                {
                    DisplayInitialUploadProgressPage(_initialUploadPageSelectorNode);
                    var requests = new FdtList<DtmRequestMessage>();
                    requests.AddRange(CreateInitilizeUploadRequests());
                    // The progress view model becomes the async state of the send, so progress
                    // reports reach it through InitialUploadProgressCallback.
                    var initialUploadViewModel = _initialUploadPageSelectorNode != null ? _initialUploadPageSelectorNode.InitialUploadProgressViewModel : null;
                    SendInitialUploadRequest(requests, initialUploadViewModel);
                });
                UserInterfaceFunctionComponent.DtmOperation.Start(initialUploadOperation,
                    Fdt.Dtm.CommonComponent.Contract.DtmOperations.DtmOperationExecutionType.Asynchronous,
                        DtmOperationThreadType.BackgroundThread);
            }
        }

       

        protected virtual void OnStartingInitialUpload()
        { }

        /// <summary>
        /// Keeps the local FdtDataSource and the function's data source the same; every switch in
        /// this class goes through here.
        /// </summary>
        protected void SetFdtDataSource(DataSource currentDataSource)
        {
            FdtDataSource = currentDataSource;
            UserInterfaceFunctionComponent.Function.SetDataSource(currentDataSource);
        }

        /// <summary>
        /// Only the two offline data sources switch. Example: OfflineDd with
        /// LockedByAnotherInstance becomes OfflineDdInReadonlyMode, and with CanBeLockedBySelf it
        /// returns to OfflineDd; any other data source or lock status leaves FdtDataSource
        /// unchanged and sends nothing to the function.
        /// </summary>
        private void UpdateFdtDataSource(DatasetLockStatus datasetLockStatus)
        {
                if (datasetLockStatus == DatasetLockStatus.LockedByAnotherInstance)
                {

                    if (FdtDataSource == DataSource.OfflineDdWithDeviceAdapter)
                    {
                        SetFdtDataSource(DataSource.OfflineDdWithDeviceAdapterInReadonlyMode);
                    }
                    else if (FdtDataSource == DataSource.OfflineDd)
                    {
                        SetFdtDataSource(DataSource.OfflineDdInReadonlyMode);
                    }
                }
                else if (datasetLockStatus == DatasetLockStatus.CanBeLockedBySelf)
                {
                    if (FdtDataSource == DataSource.OfflineDdWithDeviceAdapterInReadonlyMode)
                    {
                        SetFdtDataSource(DataSource.OfflineDdWithDeviceAdapter);
                    }
                    else if (FdtDataSource == DataSource.OfflineDdInReadonlyMode)
                    {
                        SetFdtDataSource(DataSource.OfflineDd);
                    }
                }
        }

        protected virtual void InitializeCustomActions()
        {}

        protected virtual void CustomInitialize()
        { }

        protected virtual void ConfigInitialUpload()
        { }

        protected virtual void LogException(String classification, Exception exception)
        {
            // Both log helpers do nothing before Initialize or when the component has no logger,
            // so they can be called from any path without a null check.
            if ((UserInterfaceFunctionComponent != null) && (UserInterfaceFunctionComponent.Logger != null))
            {
                UserInterfaceFunctionComponent.Logger.LogError(this, exception, exception.Message);
            }
        }

        protected virtual void LogError(String errorMessage)
        {
            if ((UserInterfaceFunctionComponent != null) && (UserInterfaceFunctionComponent.Logger != null))
            {
                UserInterfaceFunctionComponent.Logger.LogError(this, errorMessage);
            }
        }

        /// <summary>
        /// Non-stretched variant of the three-argument overload.
        /// </summary>
        public  void ShowCoverWindow(Type controlType, object viewModel)
        {
            ShowCoverWindow(controlType, viewModel, false);
        }
        public void ShowCoverWindow(Type controlType, object viewModel, bool stretch)
        {
            // Replacing OverlayControl drops any overlay already shown, so there is one cover
            // window at a time.
            OverlayControlViewModel overlayControl = new OverlayControlViewModel() {ControlType = controlType, ViewModel = viewModel, Visible = true, Stretch = stretch };
            OverlayControl = overlayControl;
            // A page view model shown in the overlay gets the same loaded notification a page gets
            // in the selector.
            PageViewModel pageViewModel = viewModel as PageViewModel;
            if (pageViewModel != null)
            {
                pageViewModel.PageControlLoaded();
            }
        }

        public void CloseCoverWindow()
        {
            // Setting null raises the change so the view removes the overlay.
            OverlayControl = null;
        }

        private void InformUiInitialized()
        {
            // Sent through the default handler, so any response goes to ProcessMessages.
            var requestMessage = new InformUiInitializedRequest(InvokeId);
            SendRequestMessages(new FdtList<DtmRequestMessage>(requestMessage));
        }

        private void InitializeParameterSummaryState()
        {

            // Pushes the starting summary state asynchronously; later changes arrive through
            // HandleParameterSummaryStateChanged.
            DtmOperation initialParameterOperation = new DtmOperation("SetParameterSummaryState", context =>
            {
                UserInterfaceFunctionComponent.Function.SetParametersSummaryState(
                    GetFdt2ParameterState(PageSelector.ParameterSummaryState));
            });
            UserInterfaceFunctionComponent.DtmOperation.Start(initialParameterOperation,
                Fdt.Dtm.CommonComponent.Contract.DtmOperations.DtmOperationExecutionType.Asynchronous,
                    DtmOperationThreadType.BackgroundThread);   
        }

        private void SetupStandardActions()
        {
            // Subclass overrides run first so the first item set sent to the function already
            // holds their states; the subscription afterwards resends the set on each later
            // change.
            InitializeStandardActions();
            UserInterfaceFunctionComponent.Function.SetStandardActions(StandardActions.GetActionItemSet());
            StandardActions.ActionItemSetChanged += HandleStandardActionItemChanged;
        }

        private void SetupCustomActions()
        {
            InitializeCustomActions();
            UserInterfaceFunctionComponent.Function.SetCustomActions(CustomActions.GetActionItemSet());
            CustomActions.ActionItemSetChanged += HandleCustomActionItemChanged;
        }

        private void HandleStandardActionItemChanged(object sender, EventArgs e)
        {
            // Calls to the function are skipped once it is closing or closed; the same guard
            // appears in the handlers below.
            if (UiFunctionCurrentState == UiFunctionState.Closing || UiFunctionCurrentState == UiFunctionState.Closed)
            {
                return;
            }
            UserInterfaceFunctionComponent.Function.SetStandardActions(StandardActions.GetActionItemSet());
        }

        private void HandleCustomActionItemChanged(object sender, EventArgs e)
        {
            if (UiFunctionCurrentState == UiFunctionState.Closing || UiFunctionCurrentState == UiFunctionState.Closed)
            {
                return;
            }
            UserInterfaceFunctionComponent.Function.SetCustomActions(CustomActions.GetActionItemSet());
        }

        private void HandleParameterSummaryStateChanged(object sender, EventArgs args)
        {
            if (UiFunctionCurrentState == UiFunctionState.Closing || UiFunctionCurrentState == UiFunctionState.Closed)
            {
                return;
            }
            UserInterfaceFunctionComponent.Function.SetParametersSummaryState(GetFdt2ParameterState(PageSelector.ParameterSummaryState));
        }

        private void HandleIsModifiedChanged(object sender, EventArgs args)
        {
            if (UiFunctionCurrentState == UiFunctionState.Closing || UiFunctionCurrentState == UiFunctionState.Closed)
            {
                return;
            }
            RefreshApplyState();
        }

        private void HandleHasInvalidChanged(object sender, EventArgs args)
        {
            if (UiFunctionCurrentState == UiFunctionState.Closing || UiFunctionCurrentState == UiFunctionState.Closed)
            {
                return;
            }
            RefreshApplyState();
        }

        protected virtual void RefreshApplyState()
        {
            // Null means apply is absent in this operation mode, so it stays null.
            if (StandardActions.ApplyState == null)
            {            //at this operation stage, apply is absent mode, do nothing            
                return;
            }        //if opreation model pageorientedblockmode    
            // In page-oriented block mode only the selected page counts, otherwise all pages do.
            // Example: IsModified true and HasInvalidValue false give ApplyState true; any invalid
            // value forces false even when there are changes.
            if (OperationMode == OperationMode.PageOrientedBlockMode)
            {            
                StandardActions.ApplyState = PageSelector.SelectedPageIsModified && (!PageSelector.SelectedPageHasInvalidValue);        
            }
            else         
            {            
                 StandardActions.ApplyState = PageSelector.IsModified && (!PageSelector.HasInvalidValue);        
            }        
        }

        private void DisplayInitialUploadProgressPage(IInitialUploadPageSelectorNode initialUploadPageSelectorNode)
        {
            // Without a configured progress node the UI stays enabled and no page is shown.
            if (initialUploadPageSelectorNode == null)
            {
                return;
            }
            IsEnabled = false;
            PageSelector.ShowInitialUploadPage(initialUploadPageSelectorNode);
        }

        private void InitialUploadFinished()
        {
            // Re-enables the UI only if an upload was pending, and clears the node so a later
            // upload needs new configuration.
            if (_initialUploadNeeded)
            {
                _initialUploadNeeded = false;
                _initialUploadPageSelectorNode = null;
                IsEnabled = true;
            }
            // Called in every case, even when no upload was flagged.
            PageSelector.DestroyInitialUploadPage();

            OnInitialUploadFinished();
        }

        protected virtual void OnInitialUploadFinished()
        { }

        private void InitializeIdentificationAreaVisibility()
        {
            // The area is hidden only when a function exists and asks not to show it; with no
            // component or function it stays visible.
            if (UserInterfaceFunctionComponent != null && UserInterfaceFunctionComponent.Function != null && !UserInterfaceFunctionComponent.Function.ShowIdentificationArea)
            {
                IdentificationAreaVisibility = Visibility.Collapsed;
            }
            else
            {
                IdentificationAreaVisibility = Visibility.Visible;
            }
        }

        private void UpdateDataSetLockState(bool hasLock)
        {
            // Raising IsEnabled lets bindings re-read its getter, which reads the same status
            // manager that now holds the new lock state.
            _statusManager.IsDataSetLocked = hasLock;
            OnPropertyChanged(PropertyNames.IsEnabled);
        }
        
        #endregion

        #region Implement IResourceProvider

        /// <summary>
        /// Ordered list; lookups by module take the first match, so a later translator with the
        /// same module is never used by TranslateToken or GetTranslator.
        /// </summary>
        private readonly List<IResourceTranslator> _resourceTranslators = new List<IResourceTranslator>();

        public IEnumerable<IResourceTranslator> ResourceTranslators { get { return _resourceTranslators; } }

        public event EventHandler CurrentCultureChanged;

        public CultureInfo CurrentCulture
        {
            get
            {
                return _currentCulture;
            }

            private set
            {
                // The first assignment raises no event; later ones raise CurrentCultureChanged
                // only on a real change. Example: null to en-US is silent, en-US to de-DE raises
                // it, de-DE to de-DE does nothing.
                if (_currentCulture == null)
                {
                    _currentCulture = value;
                }
                else
                {
                    if (!_currentCulture.Equals(value))
                    {
                        _currentCulture = value;
                        InvokeCurrentCultureChanged();
                    }
                }
            }
        }

        protected void AddResourceTranslator(IResourceTranslator resourceTranslator)
        {
            // The new translator starts in the view model's current culture; before
            // InitializeResourceTranslator this is null.
            resourceTranslator.CurrentCulture = CurrentCulture;
            _resourceTranslators.Add(resourceTranslator);
        }

        protected virtual void SetCulture(CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }

            // Nothing changes locally here; when the DTM answers with a ChangeCultureResponse,
            // HandleChangeCultureResponse applies the culture. Asking for the current culture
            // sends no request.
            if (CurrentCulture == null || !CurrentCulture.Equals(culture))
            {
                SendRequestMessages(new FdtList<DtmRequestMessage>(new ChangeCultureRequest(InvokeId, culture.Name)));
            }
        }

        protected GuiResourceToken GuiT(String token)
        {
            // Resolves the translator now; if none is registered, the token is built with a null
            // translator.
            return new GuiResourceToken(GetDefaultTranslator(), token);
        }

        protected GuiResourceToken GuiT(String token, String resourceModule)
        {
            return new GuiResourceToken(GetTranslator(resourceModule), token);
        }

        protected GuiResourceToken GuiC(String constant)
        {
            // Constant text, built without any translator.
            return new GuiResourceToken(constant);
        }

        /// <summary>
        /// Subclasses override this method to register their own resource translator.
        /// </summary>
        protected virtual void CreateResourceTranslators()
        {}

        private void InitializeResourceTranslator()
        {
            // Set before the first translator is added, so AddResourceTranslator hands it the
            // thread's UI culture.
            CurrentCulture = Thread.CurrentThread.CurrentUICulture;
            var standardResourceTranslator = new ResXResourceTranslator("dtmMANAGER3_Standard_Library", typeof(Resources.TextResources));
            AddResourceTranslator(standardResourceTranslator);
            // Subclass translators are added after the standard library one.
            CreateResourceTranslators();
        }

        private void HandleChangeCultureResponse(ChangeCultureResponse changeCultureResponse)
        {
            // Translators switch before CurrentCulture, so CurrentCultureChanged handlers already
            // get text in the new culture.
            var culture = new CultureInfo(changeCultureResponse.CultureName);
            foreach (var resouceTranslator in _resourceTranslators)
            {
                resouceTranslator.CurrentCulture = culture;
            }
            CurrentCulture = culture;
        }

        private void InvokeCurrentCultureChanged()
        {
            // Copies the delegate first, so a handler removed concurrently does not lead to a call
            // on null.
            var handler = CurrentCultureChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Implement IResourceTranslatorManager

        public IResourceTranslator GetDefaultTranslator()
        {
            // Returns null when no translator matches.
            return _resourceTranslators.FirstOrDefault(it => it.ResourceModule == "");
        }

        public IResourceTranslator GetTranslator(String resourceModule)
        {
            return _resourceTranslators.FirstOrDefault(it => it.ResourceModule == resourceModule);
        }

        public String TranslateToken(ResourceToken token)
        {
            // Falls back to the raw token text when the token's module has no translator, so an
            // unknown module shows the token itself.
            var translator = _resourceTranslators.FirstOrDefault(it => it.ResourceModule == token.Module);
            if (translator != null)
            {
                return translator.TranslateString(token.Token);
            }
            return token.Token;
        }

        public String TranslateToken(ResourceToken token, CultureInfo culture)
        {
            var translator = _resourceTranslators.FirstOrDefault(it => it.ResourceModule == token.Module);
            if (translator != null)
            {
                return translator.TranslateString(token.Token, culture);
            }
            return token.Token;
        }

        void IResourceTranslatorManager.AddResouceTranslator(IResourceTranslator resourceTranslator)
        {
            AddResourceTranslator(resourceTranslator);
        }

        void IResourceTranslatorManager.RemoveResourceTranslator(IResourceTranslator resourceTranslator)
        {
            // Removes that instance only; the culture and the other translators are untouched.
            _resourceTranslators.Remove(resourceTranslator);
        }

        void IResourceTranslatorManager.RemoveResourceTranslator(String resourceModule)
        {
            // Removes only the first translator with the module; the break is needed because
            // changing the list inside foreach would throw on the next step.
            foreach (var translator in _resourceTranslators)
            {
                if (translator.ResourceModule == resourceModule)
                {
                    _resourceTranslators.Remove(translator);
                    break;
                }
            }
        }


        #endregion

        #region Implement IUiRequestSender

        /// <summary>
        /// Default overload: responses go to DefaultMessagesHandler, which passes each one to
        /// ProcessMessages.
        /// </summary>
        public virtual IAsyncResult SendRequestMessages(FdtList<DtmRequestMessage> requests)
        {
            return SendRequestMessages(requests, DefaultMessagesHandler);
        }

        public IAsyncResult SendRequestMessages(FdtList<DtmRequestMessage> requests, Action<IEnumerable<DtmResponseMessage>> messageHandler)
        {
            // A closed function sends nothing and gets null back; otherwise the counter is raised,
            // and OperationEnded runs when the handler finishes or the callback fails.
            if (UiFunctionCurrentState == UiFunctionState.Closed)
            {
                return null;
            }
            OperationStarted();
            return GetDtmUiMessaging().BeginSendMessages(requests, null, ar => SendMessagesCallback(ar, messageHandler), null);
        }


        public IAsyncResult SendRequestMessages(FdtList<DtmRequestMessage> requests, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, object asyncState)
        {
            // Used for the initial upload: progress reports go to progressCallback with
            // asyncState, and completion goes through SendMessagesCallback with the default
            // handler.
            if (UiFunctionCurrentState == UiFunctionState.Closed)
            {
                return null;
            }
            OperationStarted();
            return GetDtmUiMessaging().BeginSendMessages(requests, progressCallback, SendMessagesCallback, asyncState);
        }

        public void SendCancellableRequestMessages(FdtList<DtmRequestMessage> requests, Action<IEnumerable<DtmResponseMessage>> messageHandler)
        {
            if (UiFunctionCurrentState == UiFunctionState.Closed)
            {
                return;
            }
            // The result is recorded so CancelProcessingUiRequests can cancel it at close; the
            // completion callback removes it again.
            IAsyncResult asyncResult = SendRequestMessages(requests, messageHandler);
            AddToCancellableUiRequestsList(asyncResult);
        }

        public void SendCancellableRequestMessages(FdtList<DtmRequestMessage> requests)
        {
            if (UiFunctionCurrentState == UiFunctionState.Closed)
            {
                return;
            }
            IAsyncResult asyncResult = SendRequestMessages(requests);
            AddToCancellableUiRequestsList(asyncResult);
        }

        #endregion

        #region IDtmUiViewModel

        /// <summary>
        /// Requires UserInterfaceFunctionComponent to be set, which Initialize does first; the
        /// first value read is cached for later calls.
        /// </summary>
        protected IDtmUiMessaging GetDtmUiMessaging()
        {
            if(_dtmUiMessaging==null)
            {
                _dtmUiMessaging = UserInterfaceFunctionComponent.DtmUiMessaging;
            }
            return _dtmUiMessaging;
        }

        protected virtual void ProcessMessages(DtmResponseMessage dtmResponseMessage)
        {
            // Dispatches on the runtime type of one response; unknown types are ignored and
            // ErrorResponse is only logged. Exceptions are logged here, so in
            // DefaultMessagesHandler one failing response does not stop the rest.
            try
            {
                if (dtmResponseMessage is InitializeDtmUiResponse)
                {
                    var response = (InitializeDtmUiResponse)dtmResponseMessage;
                    HandleInitializeDtmUiResponse(response);
                }
                else if (dtmResponseMessage is ApplyChangesResponse)
                {
                    var response = (ApplyChangesResponse)dtmResponseMessage;
                    HandleApplyChangesResponse(response);
                }
                else if (dtmResponseMessage is ChangeCultureResponse)
                {
                    var response = (ChangeCultureResponse)dtmResponseMessage;
                    HandleChangeCultureResponse(response);
                }
                else if (dtmResponseMessage is InitializeUploadResponse)
                {
                    var response = (InitializeUploadResponse)dtmResponseMessage;
                    HandleInitializeUploadResponse(response);
                }
                else if (dtmResponseMessage is GetDatasetLockStatusResponse)
                {
                    var response = (GetDatasetLockStatusResponse)dtmResponseMessage;
                    HandleGetDatasetLockStatusResponse(response);
                }
                else if (dtmResponseMessage is ErrorResponse)
                {
                    var errorResponse = dtmResponseMessage as ErrorResponse;
                    LogError(errorResponse.ErrorDescription);
                }
            }
            catch (Exception ex)
            {
                LogException("ProcessMessages", ex);
            }
        }

        protected virtual void ApplyAllChanges()
        {
            // In page-oriented block mode the active page applies its own changes; in block mode
            // the modified control data of the active page is sent, followed by an
            // ApplyChangesRequest for that page. Any other mode does nothing.
            IPageSelectorNode activeNode = PageSelector != null ? PageSelector.GetActiveNode() : null;
            if (_operationMode == OperationMode.PageOrientedBlockMode)
            {
                if (activeNode != null &&
                    activeNode.PageViewModel != null)
                {
                    activeNode.PageViewModel.ApplyAllChanges(true);
                }
            }
            else if (_operationMode == OperationMode.BlockMode)
            {
                var requests = new FdtList<DtmRequestMessage>();
                var applyRequest = new ApplyChangesRequest(InvokeId);
                if (activeNode != null &&
                    activeNode.PageViewModel != null)
                {
                    requests.AddRange(activeNode.PageViewModel.CreateSetModifiedControlDataRequest());
                    applyRequest.PageId = activeNode.PageViewModel.PageId;
                    requests.Add(applyRequest);
                }
                // With no active page the list is empty but is still sent.
                SendRequestMessages(requests);
            }
        }

        protected virtual void HandleApplyChangesResponse(ApplyChangesResponse applyChangesResponse)
        {
            if (UiFunctionCurrentState == UiFunctionState.Closing || UiFunctionCurrentState == UiFunctionState.Closed)
            {
                return;
            }
            // In block mode every page reloads its controls from the dataset after an apply.
            if (OperationMode == OperationMode.BlockMode)
            {
                PageSelector.Iterate((node, state) =>
                {
                    if (node.PageViewModel != null)
                    {
                        node.PageViewModel.RefreshControlData(SydaRio.DtmManager.ParameterExposure.DataSource.FromDataSet);
                    }
                }, null);
            }
        }

        protected virtual void HandleGetDatasetLockStatusResponse(GetDatasetLockStatusResponse getDatasetLockStatusResponse)
        {
            if (getDatasetLockStatusResponse != null)
            {
                var datasetLockStatus = getDatasetLockStatusResponse.DatasetLockStatus;
                // Only CanBeLockedBySelf counts as holding the lock; any other status marks the
                // dataset as not locked by this view.
                UpdateDataSetLockState(datasetLockStatus == DatasetLockStatus.CanBeLockedBySelf);
                UpdateFdtDataSource(datasetLockStatus);
            }
        }

        protected virtual void HandleInitializeDtmUiResponse(InitializeDtmUiResponse initializeDtmUiResponse)
        {
            if (initializeDtmUiResponse != null)
            {
                // Fills the identification area texts bound to the view.
                DeviceName = initializeDtmUiResponse.DeviceName;
                DtmSpecificLine1 = initializeDtmUiResponse.DtmSpecificLine1;
                DtmSpecificLine2 = initializeDtmUiResponse.DtmSpecificLine2;
            }
        }
        
        /// <summary>
        /// Builds a single InitializeUploadRequest mapping each page id to the control data ids of
        /// that page. Example: page A with ids 1 and 2 and page B with id 3 give { A: [1, 2], B:
        /// [3] }; a second page with the same id replaces the first entry.
        /// </summary>
        protected virtual IEnumerable<DtmRequestMessage> CreateInitilizeUploadRequests()
        {
            var result = new List<DtmRequestMessage>();
            var request = new InitializeUploadRequest(InvokeId);

            PageSelector.Iterate((node, state) =>
            {
                var viewModel = node.PageViewModel;
                if (viewModel != null)
                {
                    request.PageParametersMappings[viewModel.PageId] = viewModel.GetControlDataIds().Select(
                        p => new ParameterLookingInfo() {ParameterId = p}).ToList();
                }
            }, null);
            result.Add(request);
            return result;
        }
        
        protected virtual void HandleInitializeUploadResponse(InitializeUploadResponse initializeUploadResponse)
        {
            // Pages whose id is missing from the response keep their data; InitialUploadFinished
            // runs in finally, so the progress page is removed and the UI re-enabled even if an
            // update throws.
            try
            {
                PageSelector.Iterate((node, state) =>
                {
                    var viewModel = node.PageViewModel;
                    if (viewModel != null &&
                        initializeUploadResponse.ParameterInfos.ContainsKey(viewModel.PageId))
                    {
                        var pageParameters = initializeUploadResponse.ParameterInfos[viewModel.PageId];
                        viewModel.UpdateControlData(pageParameters);
                    }
                }, null);
            }
            finally
            {
                InitialUploadFinished();
            }        
            
        }

        protected virtual void HandleDtmSpecificEvent(FdtList<DtmEventMessage> eventMessages)
        {
            // Events are handled in list order; unrecognised event types are skipped.
            foreach (var eventMessage in eventMessages)
            {
                if (eventMessage is TransactionStartedByAnotherInstanceEventData)
                {
                    HandleTransactionStartedByAnotherInstance();
                }
                else if (eventMessage is TransactionCommittedByAnotherInstanceEventData)
                {
                    HandleTransactionCommittedByAnotherInstance();
                }
                else if (eventMessage is TransactionClosedByAnotherInstanceEventData)
                {
                    HandleTransactionClosedByAnotherInstance();
                }
                else if (eventMessage is DatasetInitializedEventData)
                {
                    HandleDatasetInitialized();
                }
            }
        }

        private void HandleDatasetInitialized()
        {
            // The flag is set under the lock, so a start-up check still waiting for its response
            // will not open the cover afterwards.
            lock (_isBlInitializingDatasetLock)
            {
                _datasetInitializedEventReceived = true;
                _isBlInitializingDataset = false;
                CloseCoverWindow();
            }
            
            // The subclass hook runs outside the lock.
            DatasetInitialized();
        }

        protected virtual void DatasetInitialized()
        {
        }

        protected virtual void HandleTransactionStartedByAnotherInstance()
        {
            // Treated like a LockedByAnotherInstance status: offline sources become read-only and
            // the lock is marked as lost.
            UpdateFdtDataSource(DatasetLockStatus.LockedByAnotherInstance);
            UpdateDataSetLockState(false);
        }

        protected virtual void HandleTransactionCommittedByAnotherInstance()
        {
        }

        protected virtual void HandleTransactionClosedByAnotherInstance()
        {
            // Mirror of the started case: read-only offline sources become writable again and the
            // lock is marked as held.
            UpdateFdtDataSource(DatasetLockStatus.CanBeLockedBySelf);
            UpdateDataSetLockState(true);
        }

        protected virtual void InitializeFdtDataSource()
        {}

        protected virtual void InitializeDatasetLockedStatus()
        {
            // The answer arrives in HandleGetDatasetLockStatusResponse through ProcessMessages.
            var requestMessage = new GetDatasetLockStatusRequest(InvokeId);
            SendRequestMessages(new FdtList<DtmRequestMessage>(requestMessage));
        }

        private void InitializeDtmUi()
        {
            var requestMessage = new InitializeDtmUiRequest(InvokeId);
            requestMessage.OperationMode = _operationMode;
            // Needs CurrentCulture, so InitializeResourceTranslator must run first.
            requestMessage.CultureName = CurrentCulture.Name;
            
            SendRequestMessages(new FdtList<DtmRequestMessage>(requestMessage));
        }

        private void SendInitialUploadRequest(FdtList<DtmRequestMessage> requests, IInitialUploadProgressViewModel initialUploadProgressViewModel)    
        {       
            // Both branches use the three-argument overload, so completion goes through the
            // default handler; progress reports are delivered only when a progress view model is
            // present.
            if (initialUploadProgressViewModel != null)
            {            
                SendRequestMessages(requests, 
                    InitialUploadProgressCallback, 
                    initialUploadProgressViewModel);            
            }        
            else        
            {            
                SendRequestMessages(requests, null, null);            
            }        
        }

        /// <summary>
        /// Completion path for the progress-capable overload: the request leaves the cancellable
        /// list, the responses are collected and a DtmOperation hands them to the default handler,
        /// whose finally lowers the counter. If collecting fails, the counter is lowered here
        /// instead, so each send lowers it once.
        /// </summary>
        private void SendMessagesCallback(IAsyncResult asyncResult)
        {
            try
            {
                RemoveFromCancellableUiRequestsList(asyncResult);
                var responses = GetDtmUiMessaging().EndSendMessages(asyncResult);
                var uiOperation = new DtmOperation("HandleResponses", context =>
                {
                    HandleUiReponseMessagesOnUiThread(responses, DefaultMessagesHandler);
                });
                UserInterfaceFunctionComponent.DtmOperation.Start(uiOperation,
                    Fdt.Dtm.CommonComponent.Contract.DtmOperations.DtmOperationExecutionType.Asynchronous,
                        DtmOperationThreadType.BackgroundThread);    
            
            }
            catch (Exception ex)
            {
                LogException("SendMessagesCallback(IAsyncResult)", ex);
                OperationEnded();
            }
        }

        /// <summary>
        /// Same path as above, but with a caller-supplied handler.
        /// </summary>
        private void SendMessagesCallback(IAsyncResult asyncResult, Action<IEnumerable<DtmResponseMessage>> messageHandler)
        {
            try
            {
                RemoveFromCancellableUiRequestsList(asyncResult);
                var responses = GetDtmUiMessaging().EndSendMessages(asyncResult);
                var uiOperation = new DtmOperation("HandleResponses", context =>
                {
                    HandleUiReponseMessagesOnUiThread(responses, messageHandler);
                });
                UserInterfaceFunctionComponent.DtmOperation.Start(uiOperation,
                    Fdt.Dtm.CommonComponent.Contract.DtmOperations.DtmOperationExecutionType.Asynchronous,
                        DtmOperationThreadType.BackgroundThread);
            }
            catch (Exception ex)
            {
                LogException("SendMessagesCallback(IAsyncResult, Action<IEnumerable<DtmResponseMessage>>)", ex);
                OperationEnded();
            }
            
        }

        private void DefaultMessagesHandler(IEnumerable<DtmResponseMessage> responses)
        {
            foreach (DtmResponseMessage responseMessage in responses)
            {
                ProcessMessages(responseMessage);
            }
        }

        private void HandleUiReponseMessagesOnUiThread(IEnumerable<DtmResponseMessage> responses, Action<IEnumerable<DtmResponseMessage>> messageHandler)
        {
            try
            {
                // OperationEnded in finally lowers the counter whether or not the handler throws,
                // which lets WaitForPendingOperations return.
                messageHandler(responses);
            }
            catch (Exception ex)
            {
                LogException("HandleUiReponseMessagesOnUiThread(IEnumerable<DtmResponseMessage>, Action<IEnumerable<DtmResponseMessage>>)", ex);
            }
            finally
            {
                OperationEnded();
            }
        }

        private void InitialUploadProgressCallback<T>(ProgressInfo<T> progressInfo, object asyncState)
        {
            try
            {
                // Keeps the UI disabled while below 100 percent; re-enabling is left to
                // InitialUploadFinished.
                if (progressInfo.PercentComplete < 100)
                {
                    IsEnabled = false;
                }
                // The async state is the progress view model passed in SendInitialUploadRequest;
                // any other state is ignored.
                var progressViewModel = asyncState as IInitialUploadProgressViewModel;
                if (progressViewModel != null)
                {
                    // The percentage is forwarded to the progress view model inside a DtmOperation
                    // rather than directly in the callback.
                    var operation = new DtmOperation("InitialUploadProgress", context =>
                    {
                        progressViewModel.ProcessProgress(progressInfo.PercentComplete);
                    });
                    UserInterfaceFunctionComponent.DtmOperation.Start(operation,
                        Fdt.Dtm.CommonComponent.Contract.DtmOperations.DtmOperationExecutionType.Asynchronous,
                            DtmOperationThreadType.BackgroundThread);
                }
            }
            catch (Exception ex)
            {
                LogException("InitialUploadProgressCallback<T>(ProgressInfo<T>, object)", ex);
            } 
        }

        private void RegisterDtmSpecificEvent()
        {
            // Each page view model gets its own subscription next to the view model's, so pages
            // must exist before this runs; UnRegisterDtmSpecificEvent removes them the same way.
            UserInterfaceFunctionComponent.DtmUiMessaging.DtmSpecificEventOccured += HandleDtmSpecificEvent;
            PageSelector.Iterate((node, state) =>
            {
                if (node.PageViewModel != null)
                {
                    GetDtmUiMessaging().DtmSpecificEventOccured += node.PageViewModel.HandleDtmSpecificEvent;
                }
            }, null);
        }

        private void UnRegisterDtmSpecificEvent()
        {
            GetDtmUiMessaging().DtmSpecificEventOccured -= HandleDtmSpecificEvent;
            PageSelector.Iterate((node, state) =>
            {
                if (node.PageViewModel != null)
                {
                    GetDtmUiMessaging().DtmSpecificEventOccured -= node.PageViewModel.HandleDtmSpecificEvent;
                }
            }, null);
        }

        #endregion

        #region Cancel Related Methods

        /// <summary>
        /// Guards _cancellablePendingUiRequests, which senders, completion callbacks and close all
        /// touch.
        /// </summary>
        private readonly object _syncObject = new object();
        private readonly List<IAsyncResult> _cancellablePendingUiRequests = new List<IAsyncResult>();

        internal void AddToCancellableUiRequestsList(IAsyncResult asyncResult)
        {
            lock (_syncObject)
            {
                // Duplicates are ignored, so one request is cancelled at most once.
                if (!_cancellablePendingUiRequests.Contains(asyncResult))
                {
                    _cancellablePendingUiRequests.Add(asyncResult);
                }
            }
        }

        internal void RemoveFromCancellableUiRequestsList(IAsyncResult asyncResult)
        {
            lock (_syncObject)
            {
                _cancellablePendingUiRequests.Remove(asyncResult);
            }
        }

        private void CancelProcessingUiRequests()
        {
            lock (_syncObject)
            {
                // Only unfinished requests are cancelled; the list is not cleared here, since each
                // completion callback removes its own entry. A failed cancel is ignored so the
                // loop reaches the remaining requests.
                foreach (var asyncResult in _cancellablePendingUiRequests)
                {
                    try
                    {
                        if (!asyncResult.IsCompleted)
                        {
                            GetDtmUiMessaging().CancelSendMessages(asyncResult);
                        }
                    }
                    catch (FdtCancelFailedException)
                    {}
                }
            }
        }

        #endregion

        #region IRunningOperation

        /// <summary>
        /// Counts all message operations started and not yet ended; PerformCloseOperation waits on
        /// it.
        /// </summary>
        private readonly ManualResetEventCounter _runningOperationsCounter = new ManualResetEventCounter();
        /// <summary>
        /// Counts only sync-data operations, each of which is also in the general counter.
        /// </summary>
        private readonly ManualResetEventCounter _runningSyncOperationsCounter = new ManualResetEventCounter();

        public void OperationStarted()
        {
            _runningOperationsCounter.Increment();
        }

        public void OperationEnded()
        {
            _runningOperationsCounter.Decrement();
        }

        public void WaitForPendingOperations()
        {
            // Blocks the caller on the general counter.
            _runningOperationsCounter.Wait();
        }

        void ISyncOperationManager.SyncOperationStarted()
        {
            _runningSyncOperationsCounter.Increment();
        }

        void ISyncOperationManager.SyncOperationEnded()
        {
            _runningSyncOperationsCounter.Decrement();
        }

        void ISyncOperationManager.WaitForPendingSyncOperations()
        {
            _runningSyncOperationsCounter.Wait();
        }

        void ISyncOperationManager.WaitForPendingSyncOperations(int milliseondsTimeout)
        {
            // Same wait, bounded by a timeout in milliseconds.
            _runningSyncOperationsCounter.Wait(milliseondsTimeout);
        }

        #endregion

        #region Implement ISyncOperationManager

        /// <summary>
        /// Default-handler variant, routed through the explicit interface implementation.
        /// </summary>
        void ISyncOperationManager.SyncDataWithRequestMessages(FdtList<DtmRequestMessage> requests)
        {
            ((ISyncOperationManager)this).SyncDataWithRequestMessages(requests, DefaultMessagesHandler);
        }

        void ISyncOperationManager.SyncDataWithRequestMessages(FdtList<DtmRequestMessage> requests, Action<IEnumerable<DtmResponseMessage>> messageHandler)
        {
            if (UiFunctionCurrentState == UiFunctionState.Closed)
            {
                return;
            }
            // Raises both counters; both are lowered together, either in SyncDataCallback on
            // failure or after the handler runs. These requests are not put in the cancellable
            // list, so close does not cancel them.
            OperationStarted();
            ((ISyncOperationManager)this).SyncOperationStarted();
            GetDtmUiMessaging().BeginSendMessages(requests, null, ar => SyncDataCallback(ar, messageHandler), null);
        }

        private void SyncDataCallback(IAsyncResult asyncResult, Action<IEnumerable<DtmResponseMessage>> messageHandler)
        {
            try
            {
                var responses = GetDtmUiMessaging().EndSendMessages(asyncResult);
                var uiOperation = new DtmOperation("HandleSyncDataResponses", context =>
                {
                    HandleSyncDataResponsesOnUiThread(responses, messageHandler);
                });
                UserInterfaceFunctionComponent.DtmOperation.Start(uiOperation,
                    Fdt.Dtm.CommonComponent.Contract.DtmOperations.DtmOperationExecutionType.Asynchronous,
                        DtmOperationThreadType.BackgroundThread);
            }
            catch (Exception ex)
            {
                LogException("SyncDataCallback(IAsyncResult, Action<IEnumerable<DtmResponseMessage>>)", ex);
                OperationEnded();
                ((ISyncOperationManager)this).SyncOperationEnded();
            }
        }

        private void HandleSyncDataResponsesOnUiThread(IEnumerable<DtmResponseMessage> responses, Action<IEnumerable<DtmResponseMessage>> messageHandler)
        {
            try
            {
                messageHandler(responses);
            }
            catch (Exception ex)
            {
                LogException("HandleSyncDataResponsesOnUiThread(IEnumerable<DtmResponseMessage>, Action<IEnumerable<DtmResponseMessage>>)", ex);
            }
            finally
            {
                // Both counters drop together, matching the pair raised in
                // SyncDataWithRequestMessages.
                OperationEnded();
                ((ISyncOperationManager)this).SyncOperationEnded();
            }
        }

        #endregion
    }
}
