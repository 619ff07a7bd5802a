/*
 * Holds the state of one parameter page and talks to the DTM business logic through request
 * messages. Initialize stores the host view model, registers the page, builds the control list and
 * pushes the culture into it. Every control added to ControlData is then wired, so its state, edit
 * and sync events drive the page's summary, modified and invalid flags and trigger write-then-read
 * exchanges. Replies come back through DefaultMessageHandler and ProcessMessage, which route
 * control data, summary state and apply results to the handlers below. Host events for offline
 * updates and refresh requests re-read the affected controls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.ParameterExposure;
using SydaRio.DtmManager.Utils;

namespace SydaRio.DtmManager.Gui.ViewModel
{
	/// <summary>
	/// Bindable page view model; it also serves as resource provider for its controls and forwards
	/// parameter state changes to other pages through ParameterControlsStateChanged.
	/// </summary>
	public class PageViewModel : ViewModelElement, ParameterControlsState.INotifyParameterControlsStateChanged, IDisposable, IResourceProvider
	{
		/// <summary>
		/// Names raised in change notifications; each constant equals the string its property
		/// passes to SetProperty, so bindings and listeners can compare against them.
		/// </summary>
		public static class PropertyNames
		{
			public const string ControlData = "ControlData";

			public const string ParameterSummaryState = "ParameterSummaryState";

			public const string IsModified = "IsModified";

			public const string HasInvalidValue = "HasInvalidValue";
		}

		/// <summary>
		/// Tags one in-flight synchronization, so a reply can be matched to the request that
		/// produced it and stale replies for the same control can be told apart.
		/// </summary>
		private class SyncRequestInfo
		{
			public string ControlId { get; private set; }

			public Guid RequestId { get; private set; }

			public SyncRequestInfo(string controlId)
			{
				ControlId = controlId;
				// A fresh Guid for each instance keeps two requests for the same control distinct.
				RequestId = Guid.NewGuid();
			}
		}

		private ParameterState _parameterSummaryState;

		private bool _isModified;

		private bool _hasInvalidValue;

		/// <summary>
		/// Cached once a non-empty value is read from the host function; Guid.Empty means it has
		/// not been resolved yet.
		/// </summary>
		private Guid _invokeId = Guid.Empty;

		/// <summary>
		/// Synchronizations sent but not yet answered; entries are added in
		/// SynchronizeControlWithBusinessLogic and removed when their reply is handled.
		/// </summary>
		private readonly List<SyncRequestInfo> _pendingSyncRequests = new List<SyncRequestInfo>();

		/// <summary>
		/// Starts as the thread's UI culture and is replaced by the host's culture in Initialize.
		/// </summary>
		private CultureInfo _currentCulture = Thread.CurrentThread.CurrentUICulture;

		public string HelpContextId
		{
			get;
			set;
		}

		public IDtmUiViewModel DtmUiViewModel
		{
			get;
			private set;
		}

		public ObservableCollection<ControlViewModel> ControlData
		{
			get;
			private set;
		}

		public string PageId
		{
			get;
			private set;
		}

		public ParameterState ParameterSummaryState
		{
			get
			{
				return _parameterSummaryState;
			}
			set
			{
				SetProperty(ref _parameterSummaryState, value, "ParameterSummaryState");
			}
		}

		public bool IsModified
		{
			get
			{
				return _isModified;
			}
			set
			{
				SetProperty(ref _isModified, value, "IsModified");
			}
		}

		public bool HasInvalidValue
		{
			get
			{
				return _hasInvalidValue;
			}
			set
			{
				SetProperty(ref _hasInvalidValue, value, "HasInvalidValue");
			}
		}

		public bool IsInitialized
		{
			get;
			private set;
		}

		public event ParameterControlsState.ParameterControlsStateChangedEventHandler ParameterControlsStateChanged;

		public PageViewModel(string pageId)
		{
			PageId = pageId;
			// The collection starts empty; the handler is attached right after so every control
			// added later, including those from CreateControlData, gets wired.
			ControlData = new ObservableCollection<ControlViewModel>(new ObservableCollection<ControlViewModel>());
			ControlData.CollectionChanged += HandleControlDataCollectionChanged;
			IsInitialized = false;
		}

		public PageViewModel()
			: this(Guid.NewGuid().ToString())
		{
		}

		/// <summary>
		/// DtmUiViewModel must be set first, because RegisterPage needs it for the invoke id and
		/// for sending. CreateControlData runs before the culture step so the culture reaches the
		/// new controls, and CustomInitialize runs last with everything in place.
		/// </summary>
		public void Initialize(IDtmUiViewModel dtmUiViewModel)
		{
			DtmUiViewModel = dtmUiViewModel;
			IsInitialized = true;
			RegisterPage();
			CreateControlData();
			InitializeCurrentCulture();
			CustomInitialize();
		}

		/// <summary>
		/// Called when the view appears; the culture may have changed while it was hidden, so it is
		/// resynchronized before listening for further changes.
		/// </summary>
		public virtual void PageControlLoaded()
		{
			ChangeCurrentCulture();
			RegisterCurrentCultureChangedEventHandler();
		}

		/// <summary>
		/// Stops culture updates, tells every parameter control it is disconnected, and, when the
		/// mode calls for it, sends an apply request with Apply set to false so pending edits are
		/// discarded.
		/// </summary>
		public virtual void PageControlUnloaded()
		{
			UnRegisterCurrentCultureChangedEventHandler();
			foreach (ControlViewModel controlViewModel in ControlData)
			{
				ParameterControlViewModel parameterControlViewModel = controlViewModel as ParameterControlViewModel;
				parameterControlViewModel?.OnControlDisconnected();
			}
			if (UndoPendingChangesAfterPageControlUnloaded())
			{
				ApplyAllChanges(apply: false);
			}
		}

		public IList<string> GetControlDataIds()
		{
			// Ids in collection order; CreateReadRequests and RefreshPageSummaryState use this
			// list to name the parameters they ask about.
			return ControlData.Select((ControlViewModel controlViewModel) => controlViewModel.Id).ToList();
		}

		/// <summary>
		/// Mirrors state changes raised by another page onto this page's controls with the same
		/// ids. Events from a page with the same PageId are ignored, and the summary is recomputed
		/// only if at least one state actually changed.
		/// </summary>
		public virtual void HandleOtherPageParameterControlsStateChanged(PageViewModel otherPageViewModel, ParameterControlsState.ParameterControlsStateChangedEventArgs eventArgs)
		{
			if (otherPageViewModel.PageId == PageId)
			{
				return;
			}
			bool flag = false;
			foreach (ParameterControlsState.ParameterControlState parameterControlState in eventArgs.CurrentParameterControlStateCollection)
			{
				foreach (ControlViewModel controlViewModel in ControlData)
				{
					if (parameterControlState.ParameterControlId == controlViewModel.Id)
					{
						ParameterControlViewModel parameterControlViewModel = controlViewModel as ParameterControlViewModel;
						if (parameterControlViewModel != null && parameterControlViewModel.State != parameterControlState.State)
						{
							flag = true;
							parameterControlViewModel.State = parameterControlState.State;
						}
					}
				}
			}
			if (flag)
			{
				RefreshParameterSummaryState();
			}
		}

		/// <summary>
		/// Reads the invoke id from the host function on first use and caches it; while the
		/// component or its function is null it returns Guid.Empty and tries again on the next
		/// call.
		/// </summary>
		protected Guid GetInvokeId()
		{
			if (_invokeId == Guid.Empty && DtmUiViewModel.UserInterfaceFunctionComponent != null && DtmUiViewModel.UserInterfaceFunctionComponent.Function != null)
			{
				_invokeId = DtmUiViewModel.UserInterfaceFunctionComponent.Function.InvokeId;
			}
			return _invokeId;
		}

		/// <summary>
		/// Dispose(bool) is empty here; subclasses override it to release their own resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(disposing: true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Hook for subclasses, called at the end of Initialize after registration, control
		/// creation and culture setup.
		/// </summary>
		protected virtual void CustomInitialize()
		{
		}

		/// <summary>
		/// Subclasses add their controls to ControlData here; the collection handler wires each
		/// one.
		/// </summary>
		protected virtual void CreateControlData()
		{
		}

		/// <summary>
		/// Matches each entry to a control by ParameterId; entries with no matching control are
		/// skipped. If an update throws, the exception is logged and the summary refresh is skipped
		/// for that call.
		/// </summary>
		public virtual void UpdateControlData(Dictionary<ParameterLookingInfo, ParameterUiInfo> parameterUiInfos)
		{
			try
			{
				foreach (KeyValuePair<ParameterLookingInfo, ParameterUiInfo> parameterUiInfo in parameterUiInfos)
				{
					ControlViewModel controlViewModel = ControlData.FirstOrDefault((ControlViewModel it) => it.Id == parameterUiInfo.Key.ParameterId);
					if (controlViewModel != null)
					{
						controlViewModel.Update(parameterUiInfo.Value);
					}
				}
				RefreshParameterSummaryState();
			}
			catch (Exception exception)
			{
				LogException("Update Control Data", exception);
			}
		}

		/// <summary>
		/// True only in page-oriented block mode, where edits stay pending until applied, so
		/// unloading the page discards them.
		/// </summary>
		protected virtual bool UndoPendingChangesAfterPageControlUnloaded()
		{
			return DtmUiViewModel.OperationMode == OperationMode.PageOrientedBlockMode;
		}

		/// <summary>
		/// Returns null both when no control has the id and when the found control is not of type
		/// T.
		/// </summary>
		protected T GetControlById<T>(string id) where T : ControlViewModel
		{
			return ControlData.FirstOrDefault((ControlViewModel it) => it.Id == id) as T;
		}

		/// <summary>
		/// Logs only when the host, its function component and its logger all exist; otherwise the
		/// exception is dropped silently.
		/// </summary>
		public virtual void LogException(string classification, Exception exception)
		{
			if (DtmUiViewModel != null && DtmUiViewModel.UserInterfaceFunctionComponent != null && DtmUiViewModel.UserInterfaceFunctionComponent.Logger != null)
			{
				string formatString = string.Format("classification:{0}. Exception Message:{1}.", classification, exception.Message);
				DtmUiViewModel.UserInterfaceFunctionComponent.Logger.LogError(GetType().Name, exception, formatString);
			}
		}

		public virtual void LogError(string errorMessage)
		{
			if (DtmUiViewModel != null && DtmUiViewModel.UserInterfaceFunctionComponent != null && DtmUiViewModel.UserInterfaceFunctionComponent.Logger != null)
			{
				DtmUiViewModel.UserInterfaceFunctionComponent.Logger.LogError(GetType().Name, errorMessage);
			}
		}

		/// <summary>
		/// Same matching as UpdateControlData, but keyed by each ParameterUiInfo's own Id; a null
		/// event is ignored.
		/// </summary>
		protected virtual void HandleControlDataChangedEvent(OnlineParametersChangedEventData eventData)
		{
			if (eventData == null)
			{
				return;
			}
			try
			{
				ParameterUiInfo[] parameterUiInfos = eventData.ParameterUiInfos;
				for (int i = 0; i < parameterUiInfos.Length; i++)
				{
					ParameterUiInfo parameterUiInfo = parameterUiInfos[i];
					ControlViewModel controlViewModel = ControlData.FirstOrDefault((ControlViewModel it) => it.Id == parameterUiInfo.Id);
					if (controlViewModel != null)
					{
						controlViewModel.Update(parameterUiInfo);
					}
				}
				RefreshParameterSummaryState();
			}
			catch (Exception exception)
			{
				LogException("HandleControlDataChangedEvent", exception);
			}
		}

		/// <summary>
		/// Reacts only to State and Modified. A State change is also broadcast to other pages; both
		/// changes recompute the summary, invalid and modified flags.
		/// </summary>
		private void HandleViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (!(args.PropertyName == "State") && !(args.PropertyName == "Modified"))
			{
				return;
			}
			if (args.PropertyName == "State")
			{
				ParameterControlViewModel parameterControlViewModel = sender as ParameterControlViewModel;
				FiresParameterControlsStateChangedEvent(parameterControlViewModel);
			}
			RefreshParameterSummaryState();
			RefreshInvalidState();
			RefreshModifiedState();
		}

		/// <summary>
		/// Wraps the single control's id and state in a one-element list; a sender that is not a
		/// parameter control raises nothing.
		/// </summary>
		private void FiresParameterControlsStateChangedEvent(ParameterControlViewModel parameterControlViewModel)
		{
			if (parameterControlViewModel != null)
			{
				ParameterControlsState.ParameterControlState parameterControlState = new ParameterControlsState.ParameterControlState(parameterControlViewModel.Id, parameterControlViewModel.State);
				ParameterControlsState.ParameterControlsStateChangedEventArgs e = new ParameterControlsState.ParameterControlsStateChangedEventArgs(new List<ParameterControlsState.ParameterControlState>
				{
					parameterControlState
				});
				OnParameterControlsStateChanged(e);
			}
		}

		protected void OnParameterControlsStateChanged(ParameterControlsState.ParameterControlsStateChangedEventArgs e)
		{
			this.ParameterControlsStateChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Takes the largest State among parameter controls by the enum's ordering, starting from
		/// Normal, so an empty page or one without parameter controls reports Normal.
		/// </summary>
		protected virtual void RefreshParameterSummaryState()
		{
			ParameterState parameterState = ParameterState.Normal;
			foreach (ControlViewModel item in ControlData)
			{
				ParameterControlViewModel parameterControlViewModel = item as ParameterControlViewModel;
				if (parameterControlViewModel != null && parameterControlViewModel.State > parameterState)
				{
					parameterState = parameterControlViewModel.State;
				}
			}
			ParameterSummaryState = parameterState;
		}

		/// <summary>
		/// Modified when any control is in Modified state, or when it reports Modified while its
		/// modified state is suppressed and its State stays Normal; the loop stops at the first
		/// hit.
		/// </summary>
		protected virtual void RefreshModifiedState()
		{
			bool flag = false;
			foreach (ControlViewModel item in ControlData)
			{
				if (item is ParameterControlViewModel parameterControlViewModel && (parameterControlViewModel.State == ParameterState.Modified || (parameterControlViewModel.Modified && parameterControlViewModel.SuppressModifiedState && parameterControlViewModel.State == ParameterState.Normal)))
				{
					flag = true;
					break;
				}
			}
			IsModified = flag;
		}

		/// <summary>
		/// True as soon as one parameter control is in Invalid state.
		/// </summary>
		protected virtual void RefreshInvalidState()
		{
			bool flag = false;
			foreach (ControlViewModel item in ControlData)
			{
				if (item is ParameterControlViewModel parameterControlViewModel && parameterControlViewModel.State == ParameterState.Invalid)
				{
					flag = true;
					break;
				}
			}
			HasInvalidValue = flag;
		}

		protected IDtmOperationController GetOperationController()
		{
			return DtmUiViewModel.UserInterfaceFunctionComponent.DtmOperation;
		}

		/// <summary>
		/// On Add, each control gets this page as resource provider only if it has none, and its
		/// events are hooked; on Remove, the hooks are undone and the provider cleared only if it
		/// is still this page, so a provider set elsewhere is kept.
		/// </summary>
		private void HandleControlDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			if (args.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (object newItem in args.NewItems)
				{
					ControlViewModel controlViewModel = newItem as ControlViewModel;
					if (controlViewModel != null)
					{
						if (controlViewModel.ResourceProvider == null)
						{
							controlViewModel.ResourceProvider = this;
						}
						controlViewModel.PropertyChanged += HandleViewModelPropertyChanged;
					}
					ParameterControlViewModel parameterControlViewModel = newItem as ParameterControlViewModel;
					if (parameterControlViewModel != null)
					{
						parameterControlViewModel.ControlSyncStateChanged += HandleControlSyncStateChanged;
						parameterControlViewModel.EditStarted += HandleControlEditStarted;
						parameterControlViewModel.EditFinished += HandleControlEditFinished;
					}
				}
			}
			if (args.Action != NotifyCollectionChangedAction.Remove)
			{
				return;
			}
			foreach (object oldItem in args.OldItems)
			{
				ControlViewModel controlViewModel2 = oldItem as ControlViewModel;
				if (controlViewModel2 != null)
				{
					controlViewModel2.PropertyChanged -= HandleViewModelPropertyChanged;
					if (controlViewModel2.ResourceProvider == this)
					{
						controlViewModel2.ResourceProvider = null;
					}
				}
				ParameterControlViewModel parameterControlViewModel2 = oldItem as ParameterControlViewModel;
				if (parameterControlViewModel2 != null)
				{
					parameterControlViewModel2.ControlSyncStateChanged -= HandleControlSyncStateChanged;
					parameterControlViewModel2.EditStarted -= HandleControlEditStarted;
					parameterControlViewModel2.EditFinished -= HandleControlEditFinished;
				}
			}
		}

		/// <summary>
		/// These overloads pass this page to UiThreadOperationExtension, with a null callback and
		/// state where none is given.
		/// </summary>
		public void RunOnUiThread(Action<DtmOperationContext> actionToRun)
		{
			RunOnUiThread(actionToRun, null, null);
		}

		public void SafeRunOnUiThread(Action actionToRun)
		{
			UiThreadOperationExtension.SafeRunOnUiThread(this, actionToRun);
		}

		public void RunOnUiThread(Action<DtmOperationContext> actionToRun, AsyncCallback callback)
		{
			RunOnUiThread(actionToRun, callback, null);
		}

		public void RunOnUiThread(Action<DtmOperationContext> actionToRun, AsyncCallback callback, object asyncState)
		{
			UiThreadOperationExtension.RunOnUiThread(this, actionToRun, callback, asyncState);
		}

		private void InitializeCurrentCulture()
		{
			UpdateCurrentCulture();
		}

		/// <summary>
		/// Skips the control update when the host culture equals the one already applied.
		/// </summary>
		private void ChangeCurrentCulture()
		{
			if (!DtmUiViewModel.CurrentCulture.Equals(_currentCulture))
			{
				UpdateCurrentCulture();
			}
		}

		/// <summary>
		/// Stores the host culture and pushes it into every control currently on the page.
		/// </summary>
		private void UpdateCurrentCulture()
		{
			_currentCulture = DtmUiViewModel.CurrentCulture;
			foreach (ControlViewModel controlData in ControlData)
			{
				controlData.CurrentCulture = _currentCulture;
			}
		}

		private void RegisterCurrentCultureChangedEventHandler()
		{
			DtmUiViewModel.CurrentCultureChanged += HandleCurrentCultureChanged;
		}

		private void UnRegisterCurrentCultureChangedEventHandler()
		{
			DtmUiViewModel.CurrentCultureChanged -= HandleCurrentCultureChanged;
		}

		/// <summary>
		/// After a culture switch the controls get the new culture and are re-read from the dataset
		/// so texts can be reloaded in that language.
		/// </summary>
		protected virtual void HandleCurrentCultureChanged(object sender, EventArgs e)
		{
			UpdateCurrentCulture();
			RefreshControlData(DataSource.FromDataSet);
		}

		/// <summary>
		/// Token translated with the host's default translator.
		/// </summary>
		protected GuiResourceToken GuiT(string token)
		{
			return new GuiResourceToken(GetDefaultTranslator(), token);
		}

		/// <summary>
		/// Token translated with the translator of the named resource module.
		/// </summary>
		protected GuiResourceToken GuiT(string token, string resourceModule)
		{
			return new GuiResourceToken(GetTranslator(resourceModule), token);
		}

		/// <summary>
		/// Wraps a fixed text without a translator.
		/// </summary>
		protected GuiResourceToken GuiC(string constant)
		{
			return new GuiResourceToken(constant);
		}

		public IResourceTranslator GetDefaultTranslator()
		{
			return DtmUiViewModel.GetDefaultTranslator();
		}

		public IResourceTranslator GetTranslator(string resourceModule)
		{
			return DtmUiViewModel.GetTranslator(resourceModule);
		}

		public string TranslateToken(ResourceToken token)
		{
			return DtmUiViewModel.TranslateToken(token);
		}

		public string TranslateToken(ResourceToken token, CultureInfo culture)
		{
			return DtmUiViewModel.TranslateToken(token, culture);
		}

		protected IDtmUiMessaging GetDtmUiMessaging()
		{
			return DtmUiViewModel.UserInterfaceFunctionComponent.DtmUiMessaging;
		}

		/// <summary>
		/// Without an explicit handler, replies go to DefaultMessageHandler.
		/// </summary>
		protected virtual IAsyncResult SendRequestMessages(FdtList<DtmRequestMessage> requests)
		{
			return DtmUiViewModel.SendRequestMessages(requests, DefaultMessageHandler);
		}

		protected virtual IAsyncResult SendRequestMessages(FdtList<DtmRequestMessage> requests, Action<IEnumerable<DtmResponseMessage>> messageHandler)
		{
			return DtmUiViewModel.SendRequestMessages(requests, messageHandler);
		}

		protected virtual void SendCancellableRequestMessages(FdtList<DtmRequestMessage> requests)
		{
			DtmUiViewModel.SendCancellableRequestMessages(requests, DefaultMessageHandler);
		}

		protected virtual void SendCancellableRequestMessages(FdtList<DtmRequestMessage> requests, Action<IEnumerable<DtmResponseMessage>> messageHandler)
		{
			DtmUiViewModel.SendCancellableRequestMessages(requests, messageHandler);
		}

		/// <summary>
		/// Routes each reply, in the order given, through ProcessMessage.
		/// </summary>
		protected virtual void DefaultMessageHandler(IEnumerable<DtmResponseMessage> responses)
		{
			foreach (DtmResponseMessage response in responses)
			{
				ProcessMessage(response);
			}
		}

		/// <summary>
		/// Dispatches on the reply type: control data updates controls, summary state sets the
		/// summary, apply results trigger a re-read, and errors are logged; other types and null
		/// are ignored. Exceptions from a handler are logged, not rethrown.
		/// </summary>
		protected virtual void ProcessMessage(DtmResponseMessage dtmResponseMessage)
		{
			if (dtmResponseMessage == null)
			{
				return;
			}
			try
			{
				if (dtmResponseMessage is GetControlDataResponse)
				{
					GetControlDataResponse controlDataResponse = (GetControlDataResponse)dtmResponseMessage;
					HandleGetControlDataResponse(controlDataResponse);
				}
				else if (dtmResponseMessage is GetSummaryStateResponse)
				{
					GetSummaryStateResponse summaryStateResponse = (GetSummaryStateResponse)dtmResponseMessage;
					HandleGetSummaryStateResponse(summaryStateResponse);
				}
				else if (dtmResponseMessage is ApplyChangesResponse)
				{
					ApplyChangesResponse applyChangesResponse = (ApplyChangesResponse)dtmResponseMessage;
					HandleApplyChangesResponse(applyChangesResponse);
				}
				else if (dtmResponseMessage is ErrorResponse)
				{
					ErrorResponse errorResponse = (ErrorResponse)dtmResponseMessage;
					LogError(errorResponse.ErrorDescription);
				}
			}
			catch (Exception exception)
			{
				LogException("ProcessMessages", exception);
			}
		}

		/// <summary>
		/// After changes are applied or discarded, values are re-read from the dataset so the
		/// controls show the stored state.
		/// </summary>
		protected virtual void HandleApplyChangesResponse(ApplyChangesResponse applyChangesResponse)
		{
			RefreshControlData(DataSource.FromDataSet);
		}

		protected virtual void HandleGetControlDataResponse(GetControlDataResponse controlDataResponse)
		{
			UpdateControlData(controlDataResponse.ParameterInfos);
		}

		/// <summary>
		/// Overwrites the locally computed summary with the value reported by the business logic.
		/// </summary>
		protected virtual void HandleGetSummaryStateResponse(GetSummaryStateResponse summaryStateResponse)
		{
			ParameterState summaryState = summaryStateResponse.SummaryState;
			ParameterSummaryState = summaryState;
		}

		/// <summary>
		/// Each offline data update message triggers a full re-read, and each refresh event is
		/// handled separately, so a batch with several such messages causes several requests.
		/// </summary>
		protected internal virtual void HandleDtmSpecificEvent(FdtList<DtmEventMessage> eventMessages)
		{
			foreach (DtmEventMessage eventMessage in eventMessages)
			{
				if (eventMessage is OfflineDataUpdateMessage)
				{
					RefreshControlData(DataSource.FromDataSet);
				}
				RefreshControlDataEventData refreshControlDataEventData = eventMessage as RefreshControlDataEventData;
				if (refreshControlDataEventData != null)
				{
					HandleRefreshControlDataDtmEvent(refreshControlDataEventData);
				}
			}
		}

		/// <summary>
		/// Skips pages listed as excluded, then requests only the controls named in the event that
		/// exist on this page. For example, with ControlsToUpdate {A, X} and a page holding A and
		/// B, only A is requested; if none match, nothing is sent.
		/// </summary>
		protected virtual void HandleRefreshControlDataDtmEvent(RefreshControlDataEventData refreshControlDataEvent)
		{
			if (refreshControlDataEvent == null || refreshControlDataEvent.ExcludePages.Contains(PageId))
			{
				return;
			}
			List<string> list = new List<string>();
			using (IEnumerator<string> enumerator = refreshControlDataEvent.ControlsToUpdate.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string controlToUpdate = enumerator.Current;
					IEnumerable<ControlViewModel> source = from control in ControlData
						where control.Id == controlToUpdate
						select control;
					if (source.Any())
					{
						list.Add(controlToUpdate);
					}
				}
			}
			if (!list.Any())
			{
				return;
			}
			RefreshControlData(DataSource.FromDataSet, CancellableUiRequest.No, (ControlViewModel control) => refreshControlDataEvent.ControlsToUpdate.Contains(control.Id), DefaultMessageHandler);
		}

		/// <summary>
		/// One SetControlDataRequest per parameter control whose SyncState is Edited, in collection
		/// order; an empty list when nothing is edited.
		/// </summary>
		public IEnumerable<DtmRequestMessage> CreateSetModifiedControlDataRequest()
		{
			FdtList<DtmRequestMessage> fdtList = new FdtList<DtmRequestMessage>();
			foreach (ControlViewModel controlData in ControlData)
			{
				ParameterControlViewModel parameterControlViewModel = controlData as ParameterControlViewModel;
				if (parameterControlViewModel != null && parameterControlViewModel.SyncState == ControlSyncState.Edited)
				{
					DtmRequestMessage item = CreateWriteRequests(parameterControlViewModel);
					fdtList.Add(item);
				}
			}
			return fdtList;
		}

		/// <summary>
		/// Reads the page's controls from the dataset, the source the base class refreshes from.
		/// </summary>
		public virtual void RefreshControlData()
		{
			RefreshControlData(DataSource.FromDataSet);
		}

		/// <summary>
		/// The base CreateReadRequests always yields one request, so the count check only matters
		/// for overrides that may return none.
		/// </summary>
		public virtual void RefreshControlData(DataSource dataSource)
		{
			FdtList<DtmRequestMessage> fdtList = new FdtList<DtmRequestMessage>();
			fdtList.AddRange(CreateReadRequests(dataSource));
			if (fdtList.Count > 0)
			{
				SendRequestMessages(fdtList);
			}
		}

		/// <summary>
		/// Requests only the controls the filter accepts; a request is still sent when none match,
		/// with an empty parameter list. The cancellable flag chooses between the two send paths.
		/// </summary>
		public virtual void RefreshControlData(DataSource dataSource, CancellableUiRequest cancellableUiRequest, Predicate<ControlViewModel> filter, Action<IEnumerable<DtmResponseMessage>> messageHandler)
		{
			FdtList<DtmRequestMessage> fdtList = new FdtList<DtmRequestMessage>();
			IEnumerable<ControlViewModel> source = ControlData.Where((ControlViewModel it) => filter(it));
			GetControlDataRequest getControlDataRequest = new GetControlDataRequest(GetInvokeId());
			getControlDataRequest.PageId = PageId;
			getControlDataRequest.DataSource = dataSource;
			getControlDataRequest.ParameterLookings = (from it in source
				select new ParameterLookingInfo
				{
					ParameterId = it.Id
				}).ToList();
			GetControlDataRequest item = getControlDataRequest;
			fdtList.Add(item);
			if (cancellableUiRequest == CancellableUiRequest.No)
			{
				SendRequestMessages(fdtList, messageHandler);
			}
			else
			{
				SendCancellableRequestMessages(fdtList, messageHandler);
			}
		}

		/// <summary>
		/// With apply true, writes for all edited controls go first, so the apply request commits
		/// them; with false, only the apply request with Apply false is sent. The reply reaches
		/// HandleApplyChangesResponse, which re-reads the page.
		/// </summary>
		public virtual void ApplyAllChanges(bool apply)
		{
			FdtList<DtmRequestMessage> fdtList = new FdtList<DtmRequestMessage>();
			if (apply)
			{
				fdtList.AddRange(CreateSetModifiedControlDataRequest());
			}
			ApplyChangesRequest applyChangesRequest = new ApplyChangesRequest(GetInvokeId());
			applyChangesRequest.PageId = PageId;
			applyChangesRequest.Apply = apply;
			ApplyChangesRequest item = applyChangesRequest;
			fdtList.Add(item);
			SendRequestMessages(fdtList);
		}

		/// <summary>
		/// Like ApplyAllChanges, but also appends a read request to the same batch and blocks until
		/// all replies arrive. Only the first control data reply is applied, and that update is
		/// marshaled to the UI thread.
		/// </summary>
		internal void ApplyAllChangesSynchronously(bool apply)
		{
			FdtList<DtmRequestMessage> fdtList = new FdtList<DtmRequestMessage>();
			if (apply)
			{
				fdtList.AddRange(CreateSetModifiedControlDataRequest());
			}
			ApplyChangesRequest applyChangesRequest = new ApplyChangesRequest(GetInvokeId());
			applyChangesRequest.PageId = PageId;
			applyChangesRequest.Apply = apply;
			ApplyChangesRequest item = applyChangesRequest;
			fdtList.Add(item);
			IEnumerable<DtmRequestMessage> collection = CreateReadRequests(DataSource.FromDataSet);
			fdtList.AddRange(collection);
			IAsyncResult asyncResult = DtmUiViewModel.UserInterfaceFunctionComponent.DtmUiMessaging.BeginSendMessages(fdtList, null, null, null);
			// The replies are cast to List<DtmResponseMessage>, so this path depends on the
			// messaging layer returning that concrete type.
			foreach (DtmResponseMessage item2 in (List<DtmResponseMessage>)DtmUiViewModel.UserInterfaceFunctionComponent.DtmUiMessaging.EndSendMessages(asyncResult))
			{
				GetControlDataResponse getControlDataResponse = item2 as GetControlDataResponse;
				if (getControlDataResponse != null)
				{
					RunOnUiThread(delegate
					{
						UpdateControlData(getControlDataResponse.ParameterInfos);
					});
					break;
				}
			}
		}

		/// <summary>
		/// The base page supplies no initial load requests and returns null, not an empty list.
		/// </summary>
		public virtual IEnumerable<DtmRequestMessage> CreateInitialLoadRequests()
		{
			return null;
		}

		/// <summary>
		/// Announces the page id to the business logic; called from Initialize, so DtmUiViewModel
		/// must already be set.
		/// </summary>
		protected virtual void RegisterPage()
		{
			FdtList<DtmRequestMessage> fdtList = new FdtList<DtmRequestMessage>();
			RegisterPageRequest registerPageRequest = new RegisterPageRequest(GetInvokeId());
			registerPageRequest.PageId = PageId;
			fdtList.Add(registerPageRequest);
			FdtList<DtmRequestMessage> requests = fdtList;
			SendRequestMessages(requests);
		}

		/// <summary>
		/// Counterpart of RegisterPage for the same PageId.
		/// </summary>
		public void UnRegisterPage()
		{
			FdtList<DtmRequestMessage> fdtList = new FdtList<DtmRequestMessage>();
			UnregisterPageRequest unregisterPageRequest = new UnregisterPageRequest(GetInvokeId());
			unregisterPageRequest.PageId = PageId;
			fdtList.Add(unregisterPageRequest);
			FdtList<DtmRequestMessage> requests = fdtList;
			SendRequestMessages(requests);
		}

		/// <summary>
		/// Sends all edited values followed by a read of the page, but only when every parameter
		/// control is valid and at least one is edited. For example, controls A edited and B
		/// invalid send nothing, while A and C both edited and valid send two writes and one read.
		/// </summary>
		internal void SyncPendingChangesWithBl()
		{
			bool flag = true;
			FdtList<DtmRequestMessage> fdtList = new FdtList<DtmRequestMessage>();
			foreach (ControlViewModel controlData in ControlData)
			{
				ParameterControlViewModel parameterControlViewModel = controlData as ParameterControlViewModel;
				if (parameterControlViewModel == null)
				{
					continue;
				}
				if (!parameterControlViewModel.Valid)
				{
					flag = false;
					break;
				}
				if (parameterControlViewModel.SyncState == ControlSyncState.Edited)
				{
					DtmRequestMessage item = CreateWriteRequests(parameterControlViewModel);
					fdtList.Add(item);
				}
			}
			if (flag && fdtList.Count > 0)
			{
				fdtList.AddRange(CreateReadRequests(DataSource.FromDataSet));
				DtmUiViewModel.SyncDataWithRequestMessages(fdtList, DefaultMessageHandler);
			}
		}

		/// <summary>
		/// Builds a single GetControlDataRequest naming every control on the page, for the given
		/// data source.
		/// </summary>
		protected virtual IEnumerable<DtmRequestMessage> CreateReadRequests(DataSource dataSource)
		{
			List<DtmRequestMessage> list = new List<DtmRequestMessage>();
			GetControlDataRequest getControlDataRequest = new GetControlDataRequest(GetInvokeId());
			getControlDataRequest.PageId = PageId;
			getControlDataRequest.DataSource = dataSource;
			GetControlDataRequest getControlDataRequest2 = getControlDataRequest;
			foreach (string controlDataId in GetControlDataIds())
			{
				getControlDataRequest2.ParameterLookings.Add(new ParameterLookingInfo
				{
					ParameterId = controlDataId
				});
			}
			list.Add(getControlDataRequest2);
			return list;
		}

		/// <summary>
		/// The written value comes from the control's GetParameterValue, addressed by the control's
		/// id.
		/// </summary>
		protected virtual DtmRequestMessage CreateWriteRequests(ParameterControlViewModel parameterControlViewModel)
		{
			SetControlDataRequest setControlDataRequest = new SetControlDataRequest(GetInvokeId());
			setControlDataRequest.PageId = PageId;
			setControlDataRequest.ParameterLooking = new ParameterLookingInfo
			{
				ParameterId = parameterControlViewModel.Id
			};
			setControlDataRequest.Value = parameterControlViewModel.GetParameterValue();
			return setControlDataRequest;
		}

		/// <summary>
		/// The reply is handled by HandleGetSummaryStateResponse, replacing the locally computed
		/// summary.
		/// </summary>
		protected virtual void RefreshPageSummaryState()
		{
			FdtList<DtmRequestMessage> fdtList = new FdtList<DtmRequestMessage>();
			GetSummaryStateRequest getSummaryStateRequest = new GetSummaryStateRequest(GetInvokeId());
			getSummaryStateRequest.PageId = PageId;
			getSummaryStateRequest.ParameterIds = GetControlDataIds();
			GetSummaryStateRequest item = getSummaryStateRequest;
			fdtList.Add(item);
			SendRequestMessages(fdtList);
		}

		/// <summary>
		/// Only controls set to synchronize on every edit and currently valid are sent on a sync
		/// state change; other strategies wait for the edit to finish.
		/// </summary>
		private void HandleControlSyncStateChanged(object sender, EventArgs args)
		{
			ParameterControlViewModel parameterControlViewModel = sender as ParameterControlViewModel;
			if (parameterControlViewModel != null && parameterControlViewModel.SyncStrategy == SynchronizationStrategy.SynchronizeOnEdited && parameterControlViewModel.Valid)
			{
				SynchronizeControlWithBusinessLogic(parameterControlViewModel);
			}
		}

		private void HandleControlEditStarted(object sender, EventArgs args)
		{
		}

		/// <summary>
		/// Sends on edit finish for three strategies, SynchronizeOnEdited included;
		/// SynchronizeControlWithBusinessLogic then skips the send unless the control is still
		/// Edited and valid.
		/// </summary>
		private void HandleControlEditFinished(object sender, EventArgs args)
		{
			ParameterControlViewModel parameterControlViewModel = sender as ParameterControlViewModel;
			if (parameterControlViewModel != null && (parameterControlViewModel.SyncStrategy == SynchronizationStrategy.SynchronizeOnEditFinished || parameterControlViewModel.SyncStrategy == SynchronizationStrategy.NotSynchronized || parameterControlViewModel.SyncStrategy == SynchronizationStrategy.SynchronizeOnEdited))
			{
				SynchronizeControlWithBusinessLogic(parameterControlViewModel);
			}
		}

		/// <summary>
		/// Sends only when the control is Edited and valid and the UI function is not closed. The
		/// write goes first and the read after it, so the reply carries the values after the write.
		/// The request is recorded as pending, and its replies are handled by a DTM operation on
		/// the main service thread.
		/// </summary>
		protected virtual void SynchronizeControlWithBusinessLogic(ParameterControlViewModel parameterControlViewModel)
		{
			if (parameterControlViewModel.SyncState == ControlSyncState.Edited && DtmUiViewModel.UiFunctionCurrentState != UiFunctionState.Closed && parameterControlViewModel.Valid)
			{
				string id = parameterControlViewModel.Id;
				FdtList<DtmRequestMessage> fdtList = new FdtList<DtmRequestMessage>();
				DtmRequestMessage item = CreateWriteRequests(parameterControlViewModel);
				fdtList.Add(item);
				SyncRequestInfo info = new SyncRequestInfo(id);
				_pendingSyncRequests.Add(info);
				IEnumerable<DtmRequestMessage> collection = CreateReadRequests(DataSource.FromDataSet);
				fdtList.AddRange(collection);
				parameterControlViewModel.OnSynchronizationStarted();
				SendRequestMessages(fdtList, delegate(IEnumerable<DtmResponseMessage> messages)
				{
					DtmOperation dtmOperation = new DtmOperation("SynchronizeControlData", delegate
					{
						HandleControlDataSyncResponseMessages(id, info.RequestId, messages);
					});
					DtmUiViewModel.UserInterfaceFunctionComponent.DtmOperation.Start(dtmOperation, DtmOperationExecutionType.DtmUiSpecific, DtmOperationThreadType.MainService);
				});
			}
		}

		/// <summary>
		/// Drops this request from the pending list, then applies the replies only if no newer
		/// request for the same control is still pending and the control is still Synchronizing.
		/// For example, with two quick edits on C, the first reply finds the second pending and is
		/// discarded; the second reply is processed and OnSynchronizationDone is called.
		/// </summary>
		private void HandleControlDataSyncResponseMessages(string controlId, Guid requestId, IEnumerable<DtmResponseMessage> messages)
		{
			ParameterControlViewModel controlById = GetControlById<ParameterControlViewModel>(controlId);
			SyncRequestInfo syncRequestInfo = _pendingSyncRequests.FirstOrDefault((SyncRequestInfo it) => it.RequestId == requestId);
			if (syncRequestInfo != null)
			{
				_pendingSyncRequests.Remove(syncRequestInfo);
			}
			if (_pendingSyncRequests.FirstOrDefault((SyncRequestInfo it) => it.ControlId == controlId) == null && controlById != null && controlById.SyncState == ControlSyncState.Synchronizing)
			{
				try
				{
					foreach (DtmResponseMessage message in messages)
					{
						ProcessMessage(message);
					}
					controlById.OnSynchronizationDone();
				}
				catch (Exception exception)
				{
					DtmUiViewModel.UserInterfaceFunctionComponent.Logger.LogError(this, exception, "Error occurs while processing control data synchronization response response message.");
				}
			}
		}
	}
}
