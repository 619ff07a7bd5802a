using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Linq;
using System.Threading;
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.AccessControl;
using Fdt.Dtm.DataAccess;
using Fdt.Datatypes;
using Fdt.Frame;
using Fdt.Frame.Storage;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.CommonComponent.Contract.UserInterface;
using SydaRio.DtmManager.Communication.Gateway;
using SydaRio.DtmManager.Communication.BusMapping;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Utilities;
using SydaRio.DtmManager.ParameterExposure;
using SydaRio.DtmManager.ParameterExposure.AuditTrail;
using SydaRio.DtmManager.Communication;
using SydaRio.DtmManager.Resources;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Security;
using SydaRio.DtmManager.UserManagement;
using SydaRio.DtmManager.Utils;
using System.IO;
using Fdt.Dtm.CommonComponent.Infrastructure.Runtime;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Network;
using Fdt.Dtm.ProcessImage;
using Fdt.Dtm.IO;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;

namespace SydaRio.DtmManager.FdtIntegration
{
	/// <summary>
	/// This class provides the facade access to the lower levels of the FdtAnnex3 Library.
	/// </summary>
	public abstract class DeviceModelBase : IDeviceModel
	{
		#region Data Members
		private IReporting _reporting;

		private IPorts _ports;

		private object _uiMessageCancelSyncObj;

		private IUserPermission _userPermission;

		private readonly ResourceProvider _resourceProvider = new ResourceProvider();

		private CultureInfo _currentCulture;

		private IInstanceData _instanceData;

		private IComparison _comparison;

		private IDeviceData _deviceData;

		private IInstanceCustomConfiguration _instanceCustomConfig;

		private IDeviceCustomConfiguration _deviceCustomConfig;

		private readonly object _initializingDatasetLock = new object();

		private bool _initializeDataAsynchronously;

		private bool _initializingDataset;

		private readonly ManualResetEvent _initializingEvent = new ManualResetEvent(false);

		/// <summary>
		/// Default wait, in milliseconds, for asynchronous dataset initialization (90000 ms = 90
		/// s). GetDatasetAsyncInitializationTimeout can override it.
		/// </summary>
		private readonly int _defaultDatasetInitializationTimeout = 90000;

		private int _datasetInitializationTimeout;

		private Guid _latestDatasetFormatId;

		private Guid _loadingDatasetFormatId;

		// Communication related fields
		private IChildDtmEvents _childDtmEvents;

		private ICommunicationController _communicationController;

		private ChildCommunicationChannel _childCommunicationChannel;

		private IOnlineOperation _onlineOperations;

		private IHardwareInformation _hardwareInformation;

		private readonly Dictionary<Guid, BusMappingModelBase> _busMappingModels =
			new Dictionary<Guid, BusMappingModelBase>();

		// AuditTrail related fields
		private SupportedAuditTrail _supportedAuditTrail;

		private readonly IList<AuditTrailFunction> _supportedAuditTrailFunctions = new List<AuditTrailFunction>();

		// Functions related fields
		private FunctionInfo _functionInfo;

		private ICommandFunction _commandFunction;

		private INetworkData _networkData;

		private INetworkInfoValidation _networkInfoValidation;

		#region IO related fields

		// IO Configuration fields
		private IProcessImage _processImage;

		private IProcessData _processData;

		#endregion

		#endregion

		#region Abstract methods

		/// <summary>
		/// Creates and initializes ports.
		/// </summary>
		protected abstract void CreatePorts();

		/// <summary>
		/// Creates and initializes UiAdapter.
		/// </summary>
		protected abstract void CreateUiAdapter();

		/// <summary>
		/// Creates offline dataset.
		/// </summary>
		protected abstract void CreateOfflineDataset();
		
		/// <summary>
		/// Creates online dataset.
		/// </summary>
		protected abstract void CreateOnlineDataset();

		/// <summary>
		/// Creates and initializes parameter exposures(such as ProcessData, ProcessImage, NetworkData and Datasets) and bus mappings.
		/// </summary>
		protected abstract void CreateParameterExposureObjects();

		/// <summary>
		/// Create and initialize communication objects (such as CommunicationHandler, CommunicationProvider and ProtocolMapping)
		/// </summary>
		protected abstract void CreateCommunicationObjects();

		/// <summary>
		/// Create and initialize command functions.
		/// </summary>
		protected abstract void CreateCommandFunctions();

		#endregion

        #region IDeviceModel Members

        #region 'Initialize' Function call

		/// <summary>
		/// This initialization method is called by the Bootstrapper after having loaded the device type assembly.
		/// </summary>
		public void Initialize(IDtmComponent dtmComponent, DatasetState datasetState, FdtList<ChangedTopologyNodes> newChildTopology, ProgressCallback progressCallback)
		{
			// Initialize order matters. DtmComponent must be set first, because safe types,
			// resources and the dataset all read from it. Dataset events are registered before the
			// dataset loads. Communication objects are created before
			// InitializeCommunicationObjects, which reads _communicationController. Ports and
			// command functions come after the parameter exposure objects.
			DtmComponent = dtmComponent;
			DtmProxies = new DtmProxyManager(this);
			CustomPreInitialize();
			InitializeSafeKnownTypes();
			// The setter raises CurrentCultureChanged, so subscribers added in CustomPreInitialize
			// are notified here.
			CurrentCulture = Thread.CurrentThread.CurrentUICulture;

			// Both settings are read before InitializeDataset, which uses them to choose the
			// synchronous or asynchronous path.
			_initializeDataAsynchronously = InitializeDatasetAsynchronously();
			_datasetInitializationTimeout = GetDatasetAsyncInitializationTimeout();

			// Translators must exist before DtmDataset is built, because the constructor is given
			// the ResourceProvider.
			InitializeResources();

			DtmDataset = new DtmDataset(DtmComponent.Dataset, dtmComponent, ResourceProvider);
			DatasetState = datasetState;


			CreateUiAdapter();
			CreateDtmMessagingConnector();

			RegisterDatasetEvents();
			InitializeDataset(datasetState, newChildTopology);

			CreateIOConfigObjects();
			CreateCommunicationObjects();
			InitializeCommunicationObjects();
			CreateParameterExposureObjects();
			CreatePorts();
			CreateCommandFunctions();

			InitializeFunctionInfo();

			// The userInfo argument is not used by the base implementation, which reads UserInfo
			// from RuntimeInformation. It replaces any permission set up earlier by the
			// UserPermissionManager getter.
			SetupUserPermission(dtmComponent.RuntimeInformation.UserInfo);
			CustomInitialize();
		}
		protected virtual int GetDatasetAsyncInitializationTimeout()
		{
			return _defaultDatasetInitializationTimeout;
		}

		#endregion

		#region 'Release' Function call

		/// <summary>
		/// Starts an asynchronous call to release the DeviceModel when it is no longer in use.
		/// This either shuts the device down or puts it in the cache.
		/// If the device is closed the instance data is persisted in its online state.
		/// The DTM Runtime reinitializes the device and passes a flag to indicates whether to restore the checkpointed instance data or not
		/// 
		/// <param name="deleteInstance">
		///		<para>Indicates whether the device is to be deleted or not</para>
		///		<para>Value of true indicates that the device will no longer be used and is to be deleted from the list of devices.</para>
		///		<para>Instance data and device data associated with this device is also removed. No checkpointing takes place.</para>
		///		<para>Value of false indicates that the device will be unloaded from memory but will exist in the device list.</para>
		///		<para>The DTM will be loaded when the device is needed again.</para>
		/// </param>
		/// <param name="progress">
		///		<para>The callback object to inform the DTM Runtime about the progress of the currently active method.</para>
		///		<para>The DTM can retrieve progress information from the datatype.</para>
		/// </param>
		/// <param name="callback">The optional System.AsyncCallback delegate object. </param>
		/// <param name="asyncState">
		///		<para>A user-provided object that distinguishes the BeginRelease method invocation from other invocation of the same method.</para>
		///		<para>This parameter is optional.</para>
		/// </param>
		/// </summary>
		/// <returns>A System.IAsyncResult delegate that represents the status of the asynchronous call executed. </returns>
		/// <exception cref="System.ArgumentNullException">The progress parameter is a null reference.</exception>
		/// <exception cref="System.Exception">Exception is thrown when error occurred. If the Initialize method returns an error then neither the EndRelease nor the Release methods should be called. Release method must be called if the BeginRelease method returns an error.</exception>
		/// <remarks>
		///		<para>The DTM Runtime calls this method when it no longer needs the capabilities of the device.</para>
		///		<para>If the parameter deleteInstance is set to true all data related to this device will be removed.</para>
		///		<para>Saving of the instance data or device data will not take place. Deleting the device means that the DTM Runtime will not communicate with it anymore.</para>
		///		<para>The call can return before the device has been disconnected. There can still be SimpleBroker tasks running.</para>
		///		<para>The DTM Runtime may not close the Busconnections to the device until these tasks are completed.</para>
		///		<para>When the deleteInstance flag is false the DTM must not save its PDs or process datas to the device</para>
		///		<para>as this could ruin a new configuration that might be loaded later on.</para>
		/// </remarks>
		public IAsyncResult BeginRelease(bool deleteInstance, ProgressCallback progress, AsyncCallback callback, object asyncState)
		{
			// Release runs synchronized with the host through DtmComponent.DtmOperation. progress
			// and asyncState are not used.
			var dtmOperation = new DtmOperation(
				"Release",
				(context, token) => Release(deleteInstance),
				callback);
			DtmComponent.DtmOperation.Start(dtmOperation, DtmOperationExecutionType.SychronizedWithHost);

			return dtmOperation;
		}
		/// <summary>
		/// Waits for the pending asynchronous method(BeginRelease) to complete.
		/// </summary>
		/// <param name="asyncResult">The System.IAsyncResult delegate that represents the asynchronous call.</param>
		public void EndRelease(IAsyncResult asyncResult)
		{
			DtmOperation.End(asyncResult);
		}
		/// <summary>
		/// The base implementation provides no role access and returns null.
		/// </summary>
		public virtual IDeviceModelRoleAccess CreateDeviceModelRoleAccess(Guid roleId)
		{
			return null;
		}

		/// <summary>
		/// Starts an asynchronous call to close the DeviceModel Role Access of the specified role.
		/// </summary>
		/// <param name="roleId">Id of the role whose access is to be closed.</param>
		/// <param name="callback">The optional System.AsyncCallback delegate object. </param>
		/// <param name="asyncState">A user-provided object. This parameter is optional.</param>
		/// <returns>A System.IAsyncResult delegate that represents the status of the asynchronous call executed. </returns>
		public IAsyncResult BeginCloseDeviceModelRoleAccess(Guid roleId, AsyncCallback callback, object asyncState)
		{
			var dtmOperation = new DtmOperation(
				"CloseDeviceModelRoleAccess",
				(context, token) => CloseDeviceModelRoleAccess(roleId),
				callback);
			DtmComponent.DtmOperation.Start(dtmOperation, DtmOperationExecutionType.Asynchronous);

			return dtmOperation;
		}

		/// <summary>
		/// Waits for the pending asynchronous method(BeginCloseDeviceModelRoleAccess) to complete.
		/// </summary>
		/// <param name="asyncResult">The System.IAsyncResult delegate that represents the asynchronous call.</param>
		public void EndCloseDeviceModelRoleAccess(IAsyncResult asyncResult)
		{
			DtmOperation.End(asyncResult);
		}

		/// <summary>
		/// Closes the DeviceModel Role Access of the specified role.
		/// </summary>
		protected virtual void CloseDeviceModelRoleAccess(Guid roleId)
		{
		}

		public virtual void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation)
		{
		}
		/// <summary>
		/// Bus mappings are disposed first, before the communication objects they may still call.
		/// Dataset events are unregistered before the data objects are released, so a late commit
		/// from another instance does not reach released objects.
		/// </summary>
		protected virtual void Release(bool deleteInstance)
		{
			// Entries stay in _busMappingModels after Dispose, so a second Release would dispose
			// them again.
			foreach (var busMappingTuple in _busMappingModels)
			{
				// Need to call before any communication object is released,
				// To avoid NullReferenceException when BusMapping called bus by some undone AI threads.
				busMappingTuple.Value.Dispose();
			}

			// _communicationController holds whichever of provider or handler was set last, so at
			// most one of the two branches applies.
			var communicationProvider = _communicationController as CommunicationProviderBase;
			if (communicationProvider != null) 
			{
				// Unsubscribes from the CommunicationProvider property, not the local variable.
				// The two are the same object only when SetCommunicationProvider was the last
				// setter.
				CommunicationProvider.ConnectionAbortHandled -= OnConnectionAbortHandled;
				communicationProvider.Release();
			}

			var communicationHandler = _communicationController as CommunicationHandlerBase;
			if (communicationHandler != null)
			{
				communicationHandler.Release();
			}

			UnRegisterDatasetEvents();

			// Free NetworkData
			var networkData = _networkData as NetworkDataBase;
			if (networkData != null)
			{
				networkData.Release();
			}
			// Free ProcessData
			var processData = _processData as ProcessDataBase;
			if (processData != null)
			{
				processData.Release();
			}
			// Free ProcessImage
			var processImage = _processImage as ProcessImageBase;
			if (processImage != null)
			{
				processImage.Release();
			}
			// Free InstanceData
			var instanceData = _instanceData as InstanceDataBase;
			if (instanceData != null)
			{
				instanceData.Release();
			}
			// Free DeviceData
			var deviceData = _deviceData as DeviceDataBase;
			if (deviceData != null)
			{
				deviceData.Release();
			}
			if (DtmProxies != null)
			{
				DtmProxies.Dispose();
			}
		}
        #endregion

		/// <summary>
		/// This call is made when the DTM Runtime Environment changes the bus design or if the device was re-created.
		/// The device retrieves also child topology nodes that represent changed child DTM instances.
		/// The ChangedTopologyNodes object includes a change tag in case of updated topology nodes. 
		/// </summary>
		/// <param name="newChildTopology">Contains one or several updated topology node trees. Could be empty but not null.</param>
		protected virtual void MapChildren(FdtList<ChangedTopologyNodes> newChildTopology)
		{
		}

		/// <summary>
		/// <para>This call will be made before any other actions in the initialize function with the parameter DatasetState</para>
		/// <para>of <see cref="DeviceModel"/> class can be executed.</para>
		/// </summary>
		protected virtual void CustomPreInitialize()
		{
		}

		/// <summary>
		/// <para>This call will be made after all initialization operation with the parameter DatasetState of</para>
		/// <para><see cref="DeviceModel"/> class has been finished.</para>
		/// </summary>
		protected virtual void CustomInitialize()
		{
		}

		/// <summary>
		/// <para>Gets the FDT 2.0 Core and Annex assembly full names used in FDT 2.0 desc file.</para>
		/// <para>An empty collection must be returned if the DTM only supports FDT 3.0 core.</para>
		/// </summary>
		/// <value>
		/// The FDT 2.0 Core and Annex assembly full names.
		/// </value>
		protected virtual IEnumerable<string> GetSafeAssemblyFullNames(string dtmRootPath)
		{
			// Reads the DTM configuration manifest from the DTM root folder and loads the device
			// model assembly it names. Only the referenced assembly names beginning with "Fdt",
			// compared case-insensitively, are returned. A missing manifest or assembly throws.
			var assemblyFullNames = Assembly.Load(DataContractHelper.Deserialize<DtmConfigurationManifest>(File.ReadAllText(Path.Combine(dtmRootPath, "DtmConfiguration.manifest"))).DtmDeviceModel.AssemblyName).GetReferencedAssemblies().Select(q => q.FullName);
			return assemblyFullNames.Where(q => q.StartsWith("Fdt", StringComparison.CurrentCultureIgnoreCase));
		}

		#endregion

#region [Device info]

		/// <summary>
		/// <para>Gets <see cref="IDtmComponent"/> object, which provides</para>
		/// <para>the DTM with additional information such as available translation files,</para>
		/// <para>approved IP addresses that can be accessed, user information such as the current logged in user, some supported parameters, etc.</para>
		/// </summary>
		/// <value>
		/// The IDtmComponent object.
		/// </value>
		public IDtmComponent DtmComponent { get; private set; }

		/// <summary>
		/// <para>Gets the globally unique DTM system tag for a specify device instance.</para>
		/// <para>This tag must not equal with the system tags of other DTMs in the system.</para>
		/// </summary>
		/// <remarks>
		///		<para>At minimum the tag includes the vendor code and the device code in the </para>
		///		<para>system section of the XML description. Alternatively the </para>
		///		<para>DTM Device Model code can use its own private key to generate </para>
		///		<para>additional signature information to identify this instance in </para>
		///		<para>the network. The information must be obtained from the Runtime </para>
		///		<para>Environment in the Bus Route.</para>
		/// </remarks>
		/// <value>
		/// The globally unique DTM system tag for specify device instance.
		/// </value>
		public Guid DtmSystemTag
		{
			get
			{
				return DtmComponent.RuntimeInformation.DtmSystemTag;
			}
		}

		/// <summary>
		/// Gets DtmProxyManager object that provides all DTM proxies.
		/// </summary>
		public DtmProxyManager DtmProxies { get;private set; }

		/// <summary>
		/// Gets dataset needs to be created or restored.
		/// </summary>
		/// <value>
		/// DatasetState which indicates dataset needs to be created or restored.
		/// </value>
		public DatasetState DatasetState{ get; private set; }

		/// <summary>
		/// Gets information about safe types in dataset.
		/// </summary>
		/// <value>
		/// ISafeKnownTypes object of dataset types.
		/// </value>
		public ISafeKnownTypes SafeKnownTypes { get; private set; }

		/// <summary>
		/// Sets IReporting object.
		/// </summary>
		protected void SetReporting(IReporting reporting)
		{
			_reporting = reporting;
		}

		/// <summary>
		/// Gets the <see cref="IReporting"/> of the DTM.
		/// </summary>
		public IReporting Reporting
		{
			get
			{
				return _reporting;
			}
		}

		/// <summary>
		/// Sets IPorts object.
		/// </summary>
		protected void SetPorts(IPorts ports)
		{
			_ports = ports;
		}

		/// <summary>
		/// Gets the <see cref="IPorts"/> of the DTM.
		/// </summary>
		public IPorts Ports
		{
			get
			{
				return _ports;
			}
		}

		private void InitializeSafeKnownTypes()
		{
			SafeKnownTypes = new SafeKnownTypes();
			SafeKnownTypes.AddSafeAssemblies(GetDefaultSafeAssemblies(DtmComponent.RuntimeInformation.DtmRootPath));
		}

		/// <summary>
		/// Allows exactly the FDT core assembly this library is built against, plus any referenced
		/// assembly whose name starts with "Fdt.Datatypes".
		/// </summary>
		private IEnumerable<AssemblyName> GetDefaultSafeAssemblies(string dtmRootPath)
		{
			var assemblyNames = Assembly.Load(DataContractHelper.Deserialize<DtmConfigurationManifest>(File.ReadAllText(Path.Combine(dtmRootPath, "DtmConfiguration.manifest"))).DtmDeviceModel.AssemblyName).GetReferencedAssemblies();

			return assemblyNames.Where(assemblyName => IsFdt2CoreAssembly(assemblyName) || IsFdt2AnnexAssembly(assemblyName));
		}

		private static bool IsFdt2CoreAssembly(AssemblyName assemblyName)
		{
			if (assemblyName == null)
			{
				return false;
			}

			var fdt2CoreAssemblyFullName = GetFdt2CoreAssemblyFullName();

			// The full name includes version and public key token, so a core assembly with a
			// different version does not match.
			return assemblyName.FullName.Equals(fdt2CoreAssemblyFullName, StringComparison.InvariantCultureIgnoreCase);
		}

		private static string GetFdt2CoreAssemblyFullName()
		{
			Assembly assembly = typeof(FdtDatatype<>).Assembly;

			return assembly.FullName;
		}

		private static bool IsFdt2AnnexAssembly(AssemblyName assemblyName)
		{
			return assemblyName.FullName.StartsWith("Fdt.Datatypes", StringComparison.InvariantCultureIgnoreCase);
		}

#endregion // [Device Info]

#region [Access Object]

		#region Dtm Message

		/// <summary>
		/// Gets the class object which can be passed to the DtmMessage socket of the host to gain access to a server function.
		/// </summary>
		/// <value>
		/// The DtmMessagingAdapter object can be casted to <see cref="Fdt.Dtm.CommonComponent.Contract.Topology.IDtmMessageConnector"/>.
		/// </value>
		/// <remarks>
		///		<para>In the DTM Runtime Environment the DTM Device Model has access to the &quot;DTM Messaging&quot; interface of the host.</para>
		///		<para>See IDtmMessageConnector interface for details.</para>
		///	</remarks>
		///	<seealso cref="IDeviceModel.DtmMessageConnector"/> 
		///	<seealso cref="IDtmMessageConnector"/>
		public IDtmMessageConnector DtmMessageConnector
		{
			get
			{
				return DtmMessagingAdapter;
			}
		}
		public DtmMessageConnectorBase DtmMessagingAdapter { get; private set; }

		protected void SetDtmMessageConnector(DtmMessageConnectorBase dtmMessageConnector)
		{
			this.DtmMessagingAdapter = dtmMessageConnector;
		}

		protected virtual void CreateDtmMessagingConnector ()
		{
		}

		#endregion Dtm Message

		#region User Interface

		/// <summary>
		/// Gets the class object that provides the infrastructure for communication between the DTM and the host.
		/// </summary>
		/// <value>
		/// The UserInterfaceAdapter object can be casted to <see cref='Fdt.Dtm.CommonComponent.Contract.UserInterface.IUserInterfaceConnector'/>. 
		/// </value>
		/// <remarks>
		/// The DTM can open multiple user interface for a DTM instance in the Runtime Environment. To supports this, 
		/// User Interface Connector is used to cross thread transaction and user interface messages between DTM Device Model 
		/// and multiple user interface instances.
		/// </remarks>
		public IUserInterfaceConnector UserInterfaceConnector
		{
			get
			{
				return UserInterfaceAdapter;
			}
		}
		public UserInterfaceConnectorBase UserInterfaceAdapter { get; private set; }

		protected void SetUserInterfaceAdapter(UserInterfaceConnectorBase userInterfaceAdapter)
		{
			this.UserInterfaceAdapter = userInterfaceAdapter;
		}

		/// <summary>
		/// The sync object is created lazily without a lock, so two threads reading it for the
		/// first time at the same moment could each get a different object.
		/// </summary>
		public object UiMessageCancelSyncObj
		{
			get
			{
				return _uiMessageCancelSyncObj ?? (_uiMessageCancelSyncObj = new object());
			}
		}

		#endregion User Interface


		#region User Management

		/// <summary>
		/// Gets <see cref='IUserPermission'/> object that represents the access right and access level
		/// for features and dataset attributes of the DTM and for the specified device instance.
		/// </summary>
		public IUserPermission UserPermissionManager
		{
			// Created lazily with DefaultUserPermission when nothing was set. A later
			// SetUserPermission or SetupUserPermission replaces it.
			get
			{
				if (_userPermission != null)
				{
					return _userPermission;
				}

				_userPermission = new DefaultUserPermission();
				_userPermission.SetUpUserPermission(DtmComponent.RuntimeInformation.UserInfo);
				return _userPermission;
			}
		}

		/// <summary>
		/// When invoked by FdtAnnex3Library, this method sets-up the DefaultUserPermission instance.
		/// </summary>
		/// <param name="userInfo">The user information. For most users, this method can set UserPermissionManager to null.</param>
		protected virtual void SetupUserPermission(UserInfo userInfo)
		{
			this._userPermission = new DefaultUserPermission();
			_userPermission.SetUpUserPermission(DtmComponent.RuntimeInformation.UserInfo);
		}

		protected void SetUserPermission(IUserPermission userPermission)
		{
			this._userPermission = userPermission;
		}

		#endregion User Management

		#region Internationalization(I18N)

		/// <summary>
		/// Occurs when CurrentCulture changed.
		/// </summary>
		public event EventHandler CurrentCultureChanged;

		/// <summary>
		/// Creates DTM global resources.
		/// </summary>
		protected virtual void CreateResources()
		{
		}

		/// <summary>
		/// Adds IResourceTranslator object to ResourceProvider.
		/// </summary>
		/// <param name="resourceTranslator">
		///		<para>DTM Device Model can extend its capabilities with an optional</para>
		///		<para>monolingual translation plug-in. In that case</para>
		///		<para>the plug-in object translates the DD user interface text </para>
		///		<para>strings independent from the user's locale for the user interface.</para>
		/// </param>
		protected void AddResourceTranslator(IResourceTranslator resourceTranslator)
		{
			// Each translator starts with the culture current at registration time.
			resourceTranslator.CurrentCulture = CurrentCulture;
			_resourceProvider.RegisterTranslator(resourceTranslator);
		}

		/// <summary>
		/// Gets ResourceProvider object that can return string resource with default culture or given culture.
		/// </summary>
		/// <value>
		/// ResourceProvider object.
		/// </value>
		public IResourceProvider ResourceProvider
		{
			get
			{
				return _resourceProvider;
			}
		}

		/// <summary>
		/// Gets or sets CurrentCulture that indicates the current user's preferred language.
		/// </summary>
		/// <remarks>
		/// <para>The preferred period formatting options are identified. Please see the comments</para>
		/// <para>for types contained in the System.Globalization namespace to determine how these</para>
		/// <para>preferences are persisted within the DTM Runtime simulator. </para>
		/// <para>The values of CurrentCulture.IetfLanguageTag identify the available resource set. </para>
		/// <para>It is up to the implementer how best to identify the available resource sets.</para>
		/// <para>If resource set cannot be found for the indicated language, </para>
		/// <para>DTMs shall process strings using the values of invariant culture.</para>
		/// <para>If null indicates invariant culture is in effect.</para>
		/// </remarks>
		/// <value>
		/// A <see cref="CultureInfo"/> value identifying the preferred user culture.
		/// </value>
		public CultureInfo CurrentCulture
		{
			get
			{
				return _currentCulture;
			}
			// Setting the culture raises CurrentCultureChanged even when the value does not
			// change. Null means invariant culture, which TranslateToken handles.
			set
			{
				_currentCulture = value;
				InvokeCurrentCultureChanged();
			}
		}

		/// <summary>
		/// Translate specified ResourceToken to string with current culture.
		/// </summary>
		/// <param name="token">ResourceToken object contains token(key) for a given string.</param>
		/// <returns>The string that in target language.</returns>
		public string TranslateToken(ResourceToken token)
		{
			if (CurrentCulture == null)
			{
				return ResourceProvider.TranslateToken(token);
			}

			return ResourceProvider.TranslateToken(token, CurrentCulture);
		}

		private void InitializeResources()
		{
			// Create Language Provider/Resouces
			var resourceTranslator = new ResXResourceTranslator(
				"dtmMANAGER3_Standard_Library",
				typeof(TextResources));

			AddResourceTranslator(resourceTranslator);

			// Add Parameter Module Resource Translator
			var parameterModuleResourceTranslator = ParameterModuleResourceCreator.CreateResourceTranslator();
			AddResourceTranslator(parameterModuleResourceTranslator);

			// Create Resources
			CreateResources();
		}

		private void InvokeCurrentCultureChanged()
		{
			var handler = CurrentCultureChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		#endregion I18N

		#region DataAccess

		/// <summary>
		/// Gets the <see cref="IInstanceData"/> of the DTM
		/// </summary>
		/// <value>
		/// The <see cref="IInstanceData"/> of the DTM
		/// </value>
		public IInstanceData InstanceData
		{
			get
			{
				return _instanceData;
			}
		}

		/// <summary>
		/// Gets the <see cref="IDeviceCustomConfiguration"/> of the DTM
		/// </summary>
		/// <value>
		/// The <see cref="IDeviceCustomConfiguration"/> of the DTM
		/// </value>
		public IDeviceCustomConfiguration DeviceCustomConfiguration
		{
			get
			{
				return _deviceCustomConfig;
			}
		}

		/// <summary>
		/// Gets the <see cref="IInstanceCustomConfiguration"/> of the DTM
		/// </summary>
		/// <value>
		/// The <see cref="IInstanceCustomConfiguration"/> of the DTM
		/// </value>
		public IInstanceCustomConfiguration InstanceCustomConfiguration
		{
			get
			{
				return _instanceCustomConfig;
			}
		}

		/// <summary>
		/// Gets the <see cref="IDeviceData"/> of the DTM
		/// </summary>
		/// <value>
		/// The <see cref="IDeviceData"/> of the DTM
		/// </value>
		public IDeviceData DeviceData
		{
			get
			{
				return _deviceData;
			}
		}


		/// <summary>
		/// Gets the <see cref="IComparison"/> of the DTM
		/// </summary>
		/// <value>
		/// The <see cref="IComparison"/> of the DTM
		/// </value>
		public IComparison Comparison
		{
			get
			{
				return _comparison;
			}
		}

		/// <summary>
		/// Gets or sets offline parameter model that includes all premissible values of offline parameters and manages those offline parameters.
		/// </summary>
		/// <value>
		/// ParameterModel object that represents the offline parameters.
		/// </value>
		public ParameterModelCore OfflineDataset { get; private set; }

		/// <summary>
		/// Gets or sets online parameter model that includes all premissible values of online parameters and manages those online parameters.
		/// </summary>
		/// <value>
		/// ParameterModel object that represents the online parameters.
		/// </value>
		public ParameterModelCore OnlineDataset { get; private set; }

		/// <summary>
		/// Gets IDataset object that represents the storage frame for all content of the DTM, which includes OfflineDataset, OnlineDataset.
		/// </summary>
		public IDataset DtmDataset { get; private set; }

		#region DataAccess tool function

		/// <summary>
		/// Gets IParameterGroup object by given parameter model(Offline or Online) and id of IParameterGroup.
		/// </summary>
		/// <value>
		/// IParameterGroup object with full access.
		/// </value>
		public static IParameterGroup GetParameterGroup(IParameterModel parameterModel, string parameterGroupId)
		{
			return parameterModel.GroupAccess.GetGroup(parameterGroupId);
		}

		/// <summary>
		/// Gets IParameterGroups collection by given parameter model(Offline or Online).
		/// </summary>
		/// <value>
		/// All primary IParameterGroup objects with full access.
		/// </value>
		public static IEnumerable<IParameterGroup> GetAllParameterGroups(IParameterModel parameterModel)
		{
			return parameterModel.GroupAccess.GetGroups(GetGroupOptions.InitialPrimary | GetGroupOptions.Primary);
		}

		/// <summary>
		/// Load All Parameters(included parameters in overlapped primary parameter groups) in specified parameter group.
		/// </summary>
		/// <param name="parameterGroupId">
		/// Id of parameter group which should be loaded.
		/// </param>
		public void LoadAllParametersInGroup(string parameterGroupId)
		{
			IParameterGroup parameterGroup = GetOfflineParameterGroup(parameterGroupId);
			LoadAllParametersInGroup(parameterGroup);
		}

		/// <summary>
		/// Load All Parameters(included parameters in all overlapped primary parameter groups) in specified parameter group.
		/// </summary>
		/// <param name="parameterGroup">
		/// specified parameter group.
		/// </param>
		public void LoadAllParametersInGroup(IParameterGroup parameterGroup)
		{
			// A group already loaded stops the recursion. This also ends cycles between
			// overlapping groups, as long as Load marks the group as loaded.
			if (parameterGroup == null)
			{
				return;
			}
			if (((IParameterGroupPersistent)parameterGroup).IsLoaded())
			{
				return;
			}
			LoadParameterGroup(parameterGroup);
			var overlappedPrimaryParameterGroupIds = parameterGroup.GetOverlappedPrimaryParameterGroups();
			foreach (var overlappedPrimaryParameterGroupId in overlappedPrimaryParameterGroupIds)
			{
				// The recursion goes through the id overload, which resolves groups in the offline
				// dataset only.
				LoadAllParametersInGroup(overlappedPrimaryParameterGroupId);
			}
		}

		/// <summary>
		/// Save All Parameters(and all overlapped primary parameter groups recursively) in specified parameter group and create transaction.
		/// </summary>
		/// <param name="parameterGroup">
		/// specified parameter group.
		/// </param>
		/// <param name="openTransaction">
		/// when it is yes a transaction wrapper the set action operate is required.
		/// </param>
		public void SaveAllParametersInGroup(IParameterGroup parameterGroup, OpenTransaction openTransaction)
		{
			if (parameterGroup == null)
			{
				return;
			}
			Action action = () => SaveAllParametersInGroup(parameterGroup);
			if (OpenTransaction.Yes == openTransaction)
			{
				PersistHelper.DatasetTransactionScope(this.DtmDataset, action);
			}
			else
			{
				action();
			}
		}

		/// <summary>
		/// Save All Parameters(and all overlapped primary parameter groups recursively) in specified parameter group.
		/// </summary>
		/// <param name="parameterGroup">
		/// specified parameter group.
		/// </param>
		private void SaveAllParametersInGroup(IParameterGroup parameterGroup)
		{
			// Unlike loading, saving has no loaded check, so overlapping groups are rewritten on
			// every call. Group ids already saved in this call are skipped, which ends cycles.
			SaveAllParametersInGroup(parameterGroup, new HashSet<string>());
		}

		private void SaveAllParametersInGroup(IParameterGroup parameterGroup, HashSet<string> savedGroupIds)
		{
			if (!savedGroupIds.Add(parameterGroup.Id))
			{
				return;
			}
			SaveParameterGroup(parameterGroup);
			var overlappedPrimaryParameterGroupIds = parameterGroup.GetOverlappedPrimaryParameterGroups();
			foreach (var overlappedPrimaryParameterGroupId in overlappedPrimaryParameterGroupIds)
			{
				var overlappedPrimaryParameterGroup = GetOfflineParameterGroup(overlappedPrimaryParameterGroupId);
				if (overlappedPrimaryParameterGroup != null)
				{
					SaveAllParametersInGroup(overlappedPrimaryParameterGroup, savedGroupIds);
				}
			}
		}

		/// <summary>
		/// Gets IParameterGroup object by given parameter group id in OfflineDataset.
		/// </summary>
		/// <value>
		/// IParameterGroup object with full access.
		/// </value>
		public IParameterGroup GetOfflineParameterGroup(string parameterGroupId)
		{
			return GetParameterGroup(OfflineDataset, parameterGroupId);
		}

		/// <summary>
		/// Gets IParameterGroup object by given parameter group id in OnlineDataset.
		/// </summary>
		/// <value>
		/// IParameterGroup object with full access.
		/// </value>
		public IParameterGroup GetOnlineParameterGroup(string parameterGroupId)
		{
			return GetParameterGroup(OnlineDataset, parameterGroupId);
		}

		/// <summary>
		/// Gets all primary IParameterGroups collection in OnlineDataset.
		/// </summary>
		/// <value>
		/// IParameterGroup objects collection with full access.
		/// </value>
		public IEnumerable<IParameterGroup> GetAllOnlineParameterGroups()
		{
			return GetAllParameterGroups(OnlineDataset);
		}

		/// <summary>
		/// Gets all primary IParameterGroups collection in OfflineDataset.
		/// </summary>
		/// <value>
		/// IParameterGroup objects collection with full access.
		/// </value>
		public IEnumerable<IParameterGroup> GetAllOfflineParameterGroups()
		{
			return GetAllParameterGroups(OfflineDataset);
		}
		/// <summary>
		/// Indicates whether the dataset is locked by another DTM-Instance.
		/// </summary>
		/// <returns>
		///True if dataset cannot be locked by this instance.
		/// </returns>
		public bool IsDatasetLockedByAnotherInstance()
		{
			// Casts to the concrete DtmDataset, so this throws if DtmDataset was replaced by
			// another IDataset implementation.
			return !((DtmDataset)DtmDataset).CanBeLocked();
		}

		/// <summary>
		///Save the offline dataset to a temporary storage into DtmDataset with a transaction.
		/// </summary>
		public void SaveOfflineDatasetWithTransaction()
		{
			this.SaveOfflineDataset(OpenTransaction.Yes);
		}

		/// <summary>
		///Save the offline dataset to a temporary storage into DtmDataset without a transaction.
		/// </summary>
		/// <remarks>
		///Only in the Initialize, RequestCheckpoint and Release methods of DeviceModel, DTM can call this method. 
		///And this method can't be used in other positions in this class.
		/// </remarks>
		public void SaveOfflineDatasetWithoutTransaction()
		{
			this.SaveOfflineDataset(OpenTransaction.No);
		}

		/// <summary>
		/// Registers an event handler to be called when transaction is started by another DTM-Instance.
		/// </summary>
		/// <param name='transactionStartedByAnotherInstanceEvent'>
		/// An event handler
		/// </param>
		public void RegisterTransactionStartedByAnotherInstanceEvent(TransactionStartedEventHandler transactionStartedByAnotherInstanceEvent)
		{
			// These register and unregister calls silently do nothing while DtmDataset is still
			// null.
			if (null != DtmDataset)
			{
				((DtmDataset)DtmDataset).RegisterTransactionStartedByAnotherInstanceEvent(transactionStartedByAnotherInstanceEvent);
			}
		}

		/// <summary>
		/// Registers an event handler to be called when transaction is closed by another DTM-Instance.
		/// </summary>
		/// <param name='transactionClosedByAnotherInstanceEvent'>
		/// An event handler
		/// </param>
		public void RegisterTransactionClosedByAnotherInstanceEvent(TransactionClosedEventHandler transactionClosedByAnotherInstanceEvent)
		{
			if (null != DtmDataset)
			{
				((DtmDataset)DtmDataset).RegisterTransactionClosedByAnotherInstanceEvent(transactionClosedByAnotherInstanceEvent);
			}
		}

		/// <summary>
		/// Registers an event handler to be called when transaction is committed by another DTM-Instance.
		/// </summary>
		/// <param name='transactionCommittedByAnotherInstanceEvent'>
		/// An event handler
		/// </param>
		public void RegisterTransactionCommittedByAnotherInstanceEvent(TransactionCommittedEventHandler transactionCommittedByAnotherInstanceEvent)
		{
			if (null != DtmDataset)
			{
				((DtmDataset)DtmDataset).RegisterTransactionCommittedByAnotherInstanceEvent(transactionCommittedByAnotherInstanceEvent);
			}
		}

		/// <summary>
		/// Unregisters a event handler that would be called when transaction is started by another DTM-Instance.
		/// </summary>
		/// <param name='transactionStartedByAnotherInstanceEvent'>
		/// An event handler
		/// </param>
		public void UnRegisterTransactionStartedByAnotherInstanceEvent(TransactionStartedEventHandler transactionStartedByAnotherInstanceEvent)
		{
			if (null != DtmDataset)
			{
				((DtmDataset)DtmDataset).UnRegisterTransactionStartedByAnotherInstanceEvent(transactionStartedByAnotherInstanceEvent);
			}
		}

		/// <summary>
		/// Unregisters a event handler that would be called when transaction is closed by another DTM-Instance.
		/// </summary>
		/// <param name='transactionClosedByAnotherInstanceEvent'>
		/// An event handler
		/// </param>
		public void UnRegisterTransactionClosedByAnotherInstanceEvent(TransactionClosedEventHandler transactionClosedByAnotherInstanceEvent)
		{
			if (null != DtmDataset)
			{
				((DtmDataset)DtmDataset).UnRegisterTransactionClosedByAnotherInstanceEvent(transactionClosedByAnotherInstanceEvent);
			}
		}

		/// <summary>
		/// Unregisters a event handler that would be called when transaction is committed by another DTM-Instance.
		/// </summary>
		/// <param name='transactionCommittedByAnotherInstanceEvent'>
		/// An event handler
		/// </param>
		public void UnRegisterTransactionCommittedByAnotherInstanceEvent(TransactionCommittedEventHandler transactionCommittedByAnotherInstanceEvent)
		{
			if (null != DtmDataset)
			{
				((DtmDataset)DtmDataset).UnRegisterTransactionCommittedByAnotherInstanceEvent(transactionCommittedByAnotherInstanceEvent);
			}
		}

		/// <summary>
		/// Waits for initializing dataset finish.
		/// </summary>
		public void WaitForInitializingDataset()
		{
			// Synchronous initialization has already finished by the time Initialize returns, so
			// there is nothing to wait for.
			if (!_initializeDataAsynchronously)
			{
				return;
			}

			// Waits at most _datasetInitializationTimeout, 90000 ms (90 s) unless overridden. The
			// bool result is ignored, so after a timeout the caller goes on with a dataset that
			// may not be complete.
			_initializingEvent.WaitOne(_datasetInitializationTimeout);
		}

		/// <summary>
		/// Gets a value indicating whether this DTM instance is initializing dataset.
		/// </summary>
		/// <value>
		/// <c>true</c> if this device model is initializing dataset; otherwise, <c>false</c>.
		/// </value>
		public bool InitializingDataset
		{
			get
			{
				lock (_initializingDatasetLock)
				{
					return _initializingDataset;
				}
			}
			private set
			{
				lock (_initializingDatasetLock)
				{
					_initializingDataset = value;
				}
			}
		}

		/// <summary>
		/// Determines whether to initialize dataset asynchronously or not.
		/// </summary>
		/// <returns></returns>
		protected virtual bool InitializeDatasetAsynchronously()
		{
			return false;
		}

		#endregion // DataAccess tool function

		#region DtmDataset Related

		/// <summary>
		/// Sets InstanceData object.
		/// </summary>
		protected void SetInstanceData(IInstanceData instanceData)
		{
			_instanceData = instanceData;
		}

		/// <summary>
		/// Sets Comparison object.
		/// </summary>
		protected void SetComparison(IComparison comparison)
		{
			_comparison = comparison;
		}

		/// <summary>
		/// Sets DeviceData object.
		/// </summary>
		protected void SetDeviceData(IDeviceData deviceData)
		{
			_deviceData = deviceData;
		}

		/// <summary>
		/// Sets OfflineDataset object.
		/// </summary>
		protected void SetOfflineDataset(ParameterModelCore offlineDataset)
		{
			this.OfflineDataset = offlineDataset;
		}

		/// <summary>
		/// Sets InstanceCustomConfiguration object.
		/// </summary>
		protected void SetInstanceCustomConfiguration(IInstanceCustomConfiguration instanceCustomConfiguration)
		{
			_instanceCustomConfig = instanceCustomConfiguration;
		}

		/// <summary>
		/// Sets DeviceCustomConfiguration object.
		/// </summary>
		protected void SetDeviceCustomConfiguration(IDeviceCustomConfiguration deviceCustomConfiguration)
		{
			_deviceCustomConfig = deviceCustomConfiguration;
		}

		/// <summary>
		/// Sets OnlineDataset object.
		/// </summary>
		protected void SetOnlineDataset(ParameterModelCore onlineDataset)
		{
			this.OnlineDataset = onlineDataset;
		}

		/// <summary>
		/// When Data set was loaded the data set is a old version data set, this method will be trigger.
		/// </summary>
		protected virtual void CreateOldVersionOfflineDataset(Guid datasetFormatId)
		{
		}

		/// <summary>
		/// When Data set was loaded the data set is a old version data set, migrate the dataset to new dataset.
		/// </summary>
		protected virtual void MigrateDataset()
		{
			// Migration only happens when the model implements IVersionedDataset and the formats
			// differ. It receives the format the data was read in.
			var offlineDataset = this.OfflineDataset as IVersionedDataset;
			if (offlineDataset != null && _latestDatasetFormatId != _loadingDatasetFormatId)
			{
				offlineDataset.MigrateDataset(_loadingDatasetFormatId);
			}
		}

		/// <summary>
		/// Load parameter model from DtmDataset
		/// </summary>
		protected virtual void LoadOfflineDataset()
		{
			// If have not create parameter model already, so createing a new one
			if (this.OfflineDataset == null)
			{
				// A stored dataset in an older format gets an old-version model through
				// CreateOldVersionOfflineDataset, so its stored group layout can still be read.
				// The base implementation creates nothing, and in that case the method returns
				// early below.
				if (_latestDatasetFormatId != _loadingDatasetFormatId)
				{
					var olderDatasetFormatId = _loadingDatasetFormatId;
					CreateOldVersionOfflineDataset(olderDatasetFormatId);
				}
				else
				{
					CreateOfflineDataset();
				}
			}

			// The offline model is optional: a device type that creates none skips loading
			// entirely.
			if (this.OfflineDataset == null)
			{
				return;
			}
			this.OfflineDataset.EnableRules(EnableRulesFlags.SuspendAutoAction);
			foreach (var parameterGroup in GetAllOfflineParameterGroups())
			{
				LoadParameterGroup(parameterGroup);
			}

			// After migration the result is saved straight away in a transaction, so later loads
			// already find data in the latest format.
			if (_latestDatasetFormatId != _loadingDatasetFormatId)
			{
				MigrateDataset();
				this.SaveOfflineDatasetWithTransaction();
			}

			this.OfflineDataset.EnableRules(EnableRulesFlags.AutoAction);
		}

		/// <summary>
		/// Save parameter model to DtmDataset.
		/// </summary>
		protected virtual void SaveOfflineDataset(OpenTransaction openTransaction)
		{
			if (this.OfflineDataset == null)
			{
				return;
			}

			Action action = () =>
			{
				foreach (var parameterGroup in GetAllOfflineParameterGroups())
				{
					SaveParameterGroup(parameterGroup);
				}
			};

			if (openTransaction == OpenTransaction.Yes)
			{
                PersistHelper.DatasetTransactionScope(this.DtmDataset, action);
			}
			else
			{
				action();
			}

		}

		/// <summary>
		/// This event is triggered when transaction is started by another DTM-Instance
		/// </summary>
		protected virtual void OnTransactionStartedByAnotherInstance()
		{
			var eventData = new TransactionStartedByAnotherInstanceEventData();
			DtmComponent.Functions.SendUiFunctionEvent(eventData);
		}

		/// <summary>
		/// This event is triggered by DTM Runtime when transaction is closed by another DTM-Instance.
		/// </summary>
		protected virtual void OnTransactionClosedByAnotherInstance()
		{
			var eventData = new TransactionClosedByAnotherInstanceEventData();
			DtmComponent.Functions.SendUiFunctionEvent(eventData);
		}

		/// <summary>
		/// This event is triggered by DTM Runtime when transaction is committed by another DTM-Instance.
		/// </summary>
		protected virtual void OnTransactionCommittedByAnotherInstance(FdtList<DataSubsetInfo> subsetsChanged)
		{
			TryLoadChangedParameterGroup(subsetsChanged);
			var eventData = new TransactionCommittedByAnotherInstanceEventData();
			DtmComponent.Functions.SendUiFunctionEvent(eventData);
		}

		/// <summary>
		/// Reloads only offline groups whose InstanceData subsets another instance changed or
		/// created. Deleted subsets and other dictionaries are ignored, and so are keys with no
		/// matching group. Any failure is logged and swallowed, so the UI event in
		/// OnTransactionCommittedByAnotherInstance is still sent.
		/// </summary>
		protected void TryLoadChangedParameterGroup(FdtList<DataSubsetInfo> subsetsChanged)
		{
			try
			{
				foreach (var dataSubsetInfo in subsetsChanged)
				{
					if (SubsetDictionary.InstanceData == dataSubsetInfo.Dictionary)
					{
						if (DataSubsetModificationAction.Changed == dataSubsetInfo.ModificationAction
							|| DataSubsetModificationAction.Create == dataSubsetInfo.ModificationAction)
						{
							IParameterGroup parameterGroup = GetOfflineParameterGroup(dataSubsetInfo.Key);
							if (parameterGroup != null)
							{
								LoadParameterGroup(parameterGroup);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				DtmComponent.Logger.LogError(this, e, "Update ParameterGroup fails.");
			}
		}

		/// <summary>
		/// Invoked after dataset was initialized.
		/// </summary>
		protected virtual void DatasetInitializationFinished()
		{
		}

		/// <summary>
		/// The online model is always created new, not loaded from the dataset. It may be null, in
		/// which case rules are not enabled.
		/// </summary>
		private void InitializeOnlineDataset()
		{
			CreateOnlineDataset();
			if (this.OnlineDataset != null)
			{
				this.OnlineDataset.EnableRules(EnableRulesFlags.AutoAction | EnableRulesFlags.SuspendReplyAccess);
			}
		}

		/// <summary>
		/// Resolves which format the stored dataset has before anything is loaded. For Create the
		/// loading format is taken to be the latest; otherwise the stored FormatId must be either
		/// the latest or one listed in SupportedDatasetFormats, or FdtInvalidDatasetException is
		/// thrown and initialization stops before any dataset object is built.
		/// </summary>
		private void InitializeDataset(DatasetState datasetState, FdtList<ChangedTopologyNodes> newChildTopology)
		{
			// check dataset format version
			var activeDeviceType = DtmComponent.RuntimeInformation.ActiveDeviceType;
			var typeConfiguration = DtmComponent.RuntimeInformation.GetDeviceType(activeDeviceType);
			// The active device type's DatasetFormatId is taken as the latest format; comparing it
			// with _loadingDatasetFormatId decides later whether an old-format model is created
			// and migrated.
			_latestDatasetFormatId = typeConfiguration.DatasetFormatId.Value;

			if (datasetState == DatasetState.Create)
			{
				// createNew
				_loadingDatasetFormatId = _latestDatasetFormatId;
			}
			else
			{
				// actice or passive

				// If dataset format is not latest format, check whether dataset is a valid dataset or not.
				if(_latestDatasetFormatId != DtmDataset.FormatId)
				{
					// A null SupportedDatasetFormats list counts as "nothing supported", so any
					// stored format other than the latest is rejected.
					var supportedDatasetFormats = typeConfiguration.SupportedDatasetFormats;
					// load an invalid dataset(all supported dataset format not match loaded dataset).
					var isInvalidDataset = supportedDatasetFormats == null
					                       || supportedDatasetFormats.All(item => item.Value != DtmDataset.FormatId);

					if (isInvalidDataset)
					{
						throw new FdtInvalidDatasetException("Invalid dataset."); }
				}
				// _loadingDatasetFormatId keeps the stored format. It must be captured here,
				// before UpdateDtmDatasetFormatId overwrites DtmDataset.FormatId with the latest
				// one, or the migration path in LoadOfflineDataset would never run.
				_loadingDatasetFormatId = DtmDataset.FormatId;
			}

			// The stored FormatId is stamped with the latest format in its own transaction before
			// the content is loaded or migrated. The format actually read is tracked only in
			// _loadingDatasetFormatId.
			UpdateDtmDatasetFormatId();

			if (_initializeDataAsynchronously)
			{
				InitializeDatasetAsync(newChildTopology);
			}
			else
			{
				InitializeDatasetSync(newChildTopology);
			}
		}

		/// <summary>
		/// Writes only when the ids differ, so an up-to-date dataset is not touched and no
		/// transaction is opened.
		/// </summary>
		private void UpdateDtmDatasetFormatId()
		{
			if (DtmDataset.FormatId != _latestDatasetFormatId)
			{
				Action action = () => DtmDataset.FormatId = _latestDatasetFormatId;

				PersistHelper.DatasetTransactionScope(DtmDataset, action);
			}
		}

		/// <summary>
		/// Runs InitializeDatasetSync on a non-UI thread while Initialize returns.
		/// InitializingDataset is set here, before the operation starts, so callers see true
		/// immediately. Other code uses WaitForInitializingDataset to block until
		/// _initializingEvent is set.
		/// </summary>
		private void InitializeDatasetAsync(FdtList<ChangedTopologyNodes> newChildTopology)
		{
			InitializingDataset = true;
			var dtmOperation = new DtmOperation("InitializeOrLoadDataSet",
				context =>
				{
					// The hooks run only after both datasets exist. If InitializeDatasetSync
					// throws, neither DatasetInitializationFinished nor the UI notification is
					// sent.
					InitializeDatasetSync(newChildTopology);
					DatasetInitializationFinished();
					InformUiDatasetInitializationFinished();
				});

			DtmComponent.DtmOperation.Start("InitialzeOrLoadDataset", dtmOperation, DtmOperationExecutionType.Asynchronous, DtmOperationThreadType.NonUiThread);
		}

		/// <summary>
		/// The finally block always clears the flag and signals the event, even on failure. Without
		/// it, WaitForInitializingDataset would block for the whole timeout after a failed load.
		/// </summary>
		private void InitializeDatasetSync(FdtList<ChangedTopologyNodes> newChildTopology)
		{
			InitializingDataset = true;
			try
			{
				InitializeOfflineDataset(newChildTopology);
				InitializeOnlineDataset();
			}
			catch (Exception exception)
			{
				this.DtmComponent.Logger.LogError(this, exception, "Failed to initailize offline or online dataset.");
				throw;
			}
			finally
			{
				// Flag and event change under the same lock the property uses, so a reader never
				// sees the flag cleared while the event is still unset.
				lock (_initializingDatasetLock)
				{
					_initializingDataset = false;
					_initializingEvent.Set();
				}
			}
		}

		private void InformUiDatasetInitializationFinished()
		{
			UserInterfaceAdapter.SendDtmEventToInitializedUIs(new DatasetInitializedEventData());
		}
		/// <summary>
		/// On Create, a new model is saved at once so that InstanceData holds a subset for every
		/// primary group. Otherwise the stored data is loaded, and children are mapped only for an
		/// Active dataset.
		/// </summary>
		private void InitializeOfflineDataset(FdtList<ChangedTopologyNodes> newChildTopology)
		{
			if (DatasetState == DatasetState.Create)
			{
				CreateOfflineDataset();
				if (this.OfflineDataset != null)
				{
					// SuspendReplyAccess is set for a new offline model, and also for the online
					// model, but not for a loaded offline model.
					this.OfflineDataset.EnableRules(EnableRulesFlags.AutoAction|EnableRulesFlags.SuspendReplyAccess);
				}

				// The save runs without its own transaction because it is wrapped in the
				// transaction scope opened on the next line; nesting a second scope there is
				// avoided.
				Action action = () => SaveOfflineDatasetWithoutTransaction();

				PersistHelper.DatasetTransactionScope(DtmDataset, action);
			}
			else
			{
				LoadOfflineDataset();
				if (DatasetState == DatasetState.Active)
				{
					MapChildren(newChildTopology);
				}
			}
		}

		#region Attach DatasetEvent

		private void RegisterDatasetEvents()
		{
			RegisterTransactionStartedByAnotherInstanceEvent(OnTransactionStartedByAnotherInstance);
			RegisterTransactionCommittedByAnotherInstanceEvent(OnTransactionCommittedByAnotherInstance);
			RegisterTransactionClosedByAnotherInstanceEvent(OnTransactionClosedByAnotherInstance);
		}

		private void UnRegisterDatasetEvents()
		{
			UnRegisterTransactionStartedByAnotherInstanceEvent(OnTransactionStartedByAnotherInstance);
			UnRegisterTransactionCommittedByAnotherInstanceEvent(OnTransactionCommittedByAnotherInstance);
			UnRegisterTransactionClosedByAnotherInstanceEvent(OnTransactionClosedByAnotherInstance);
		}

		#endregion

		/// <summary>
		/// Each group is stored as a single InstanceData subset keyed by group id. An existing
		/// subset is overwritten and a missing one is added, so saving the same group twice leaves
		/// one entry.
		/// </summary>
		private void SaveParameterGroup(IParameterGroup parameterGroup)
		{
			using (var memoryStream = new MemoryStream())
			{
				((IParameterGroupPersistent)parameterGroup).Save(memoryStream);
				var memoryStreamArray = memoryStream.ToArray();
				var parameterGroupId = parameterGroup.Id;
				var instanceData = DtmDataset.InstanceData;
				IDataSubset instanceDataSubset;
				if (instanceData.TryGetValue(parameterGroupId, out instanceDataSubset))
				{
					instanceDataSubset.WriteData(memoryStreamArray);
				}
				else
				{
					instanceData.Add(parameterGroupId, memoryStreamArray);
				}
			}

		}

		/// <summary>
		/// A missing subset, or one that is null or empty, leaves the group with its current
		/// in-memory values and raises no error.
		/// </summary>
		private void LoadParameterGroup(IParameterGroup parameterGroup)
		{
			IDataSubset dataSubset;
			if (DtmDataset.InstanceData.TryGetValue(parameterGroup.Id, out dataSubset))
			{
				var memoryStreamArray = dataSubset.ReadData();
				if(memoryStreamArray == null || memoryStreamArray.Length == 0)
				{
					return;
				}
				using (var memoryStream = new MemoryStream(memoryStreamArray, false))
				{
					((IParameterGroupPersistent)parameterGroup).Load(memoryStream);
				}
			}
		}

		#endregion // DtmDataset Related

		#endregion Data Access

		#region Communication

		#region Tool properties

		public IOnlineOperation OnlineOperations
		{
			get
			{
				return _onlineOperations;
			}
		}

		public IHardwareInformation HardwareInformation
		{
			get
			{
				return _hardwareInformation;
			}
		}

		public ChildCommunicationChannel ChildCommunicationChannel
		{
			get
			{
				return _childCommunicationChannel;
			}
		}

		public IChildDtmEvents ChildDtmEvents
		{
			get
			{
				return _childDtmEvents;
			}
		}

		public ICommunicationController CommunicationController
		{
			get
			{
				return _communicationController;
			}
		}

		protected void SetChildDtmEvents(IChildDtmEvents childDtmEvents)
		{
			_childDtmEvents = childDtmEvents;
		}

		protected void SetChildCommunicationChannel(ChildCommunicationChannel childCommunicationChannel)
		{
			_childCommunicationChannel = childCommunicationChannel;
		}

		protected void SetOnlineOperations(IOnlineOperation onlineOperation)
		{
			_onlineOperations = onlineOperation;
		}

		protected void SetHardwareInformation(IHardwareInformation hardwareInformation)
		{
			_hardwareInformation = hardwareInformation;
		}

		protected void SetProtocolMapping(ProtocolMappingBase protocolMapping)
		{
			ProtocolMapping = protocolMapping;
		}

		/// <summary>
		/// The handler and the provider share _communicationController, and the one set last wins.
		/// </summary>
		protected void SetCommunicationHandler(CommunicationHandlerBase communicationHandler)
		{
			CommunicationHandler = communicationHandler;
			_communicationController = communicationHandler;
		}

		/// <summary>
		/// The handler is subscribed here and removed in Release. Calling this twice without a
		/// Release leaves the first provider's subscription in place.
		/// </summary>
		protected void SetCommunicationProvider(CommunicationProviderBase communicationProvider)
		{
			CommunicationProvider = communicationProvider;
			_communicationController = communicationProvider;
			CommunicationProvider.ConnectionAbortHandled += OnConnectionAbortHandled;
		}

		protected virtual void OnConnectionAbortHandled(object sender, ConnectionAbortHandlingEventArgs args)
		{
			DtmComponent.Functions.SendUiFunctionEvent(new ConnectionAbortedEventData());
		}
		#endregion // Tool properties

		#region Bus Mapping

		[Obsolete("Please use AddBusMapping(Guid, BusMappingModelBase) instead.")]
		protected void SetBusMappingModel(BusMappingModelBase busMappingModel)
		{
			if (busMappingModel == null)
			{
				throw new ArgumentNullException("busMappingModel");
			}

			var activeDeviceType = DtmComponent.RuntimeInformation.ActiveDeviceType;
			var busCategories = DtmComponent.RuntimeInformation.GetDeviceType(activeDeviceType).BusCategories;
			// The same model is registered under every Byapp bus category of the active device
			// type. Other categories are skipped.
			foreach (var busCategory in busCategories)
			{
				if (busCategory.CommunicationType == BusCategory.CategoryType.Byapp)
				{
					AddBusMappingModel(busCategory.ProtocolId, busMappingModel);
				}
			}
		}

		/// <summary>
		/// Adding again for the same protocol id replaces the earlier model without disposing it.
		/// </summary>
		public void AddBusMappingModel(Guid protocolId, BusMappingModelBase busMappingModel)
		{
			if (busMappingModel == null)
			{
				throw new ArgumentNullException("busMappingModel");
			}

			if (_busMappingModels.ContainsKey(protocolId))
			{
				_busMappingModels[protocolId] = busMappingModel;
			}
			else
			{
				_busMappingModels.Add(protocolId, busMappingModel);
			}
		}

		public void RemoveBusMappingModel(Guid protocolId)
		{
			_busMappingModels.Remove(protocolId);
		}

		/// <summary>
		/// An unknown protocol throws ArgumentException rather than returning null.
		/// </summary>
		public BusMappingModelBase GetBusMappingModel(Guid protocolId)
		{
			if (_busMappingModels.ContainsKey(protocolId))
			{
				return _busMappingModels[protocolId];
			}

			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Can't find BusMapping for protocol {0}.", protocolId), "protocolId");
		}

		/// <summary>
		/// Uses only the first active protocol. It throws FdtOperationFailedException when there is
		/// none and ArgumentException when that protocol has no mapping. A null NetworkData throws
		/// NullReferenceException.
		/// </summary>
		public virtual BusMappingModelBase GetBusMappingModel()
		{
			var activeProtocols = NetworkData.ActiveProtocols;
			if(activeProtocols == null || activeProtocols.Count == 0)
			{
				throw new FdtOperationFailedException("Can't get active protocol.");
			}
			return GetBusMappingModel(activeProtocols[0].ProtocolId);
		}

		#endregion // Bus Mapping

		#region CreateCommunicationObjects

		/// <summary>
		/// Gets the ProtocolMappingBase object
		/// </summary>
		/// <value>
		/// The ProtocolMappingBase object.
		/// </value>
		public ProtocolMappingBase ProtocolMapping
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the CommunicationHandlerBase object.
		/// </summary>
		/// <value>
		/// The CommunicationHandlerBase object.
		/// </value>
		public CommunicationHandlerBase CommunicationHandler
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the CommunicationProviderBase object.
		/// </summary>
		/// <value>
		/// The CommunicationProviderBase object.
		/// </value>
		public CommunicationProviderBase CommunicationProvider
		{
			get;
			private set;
		}

		/// <summary>
		/// Channel configurations are pushed to the runtime only for a newly created dataset, and
		/// only when the controller supports ICommunicationChannelConfiguration. Loaded datasets
		/// keep their stored channels.
		/// </summary>
		private void InitializeCommunicationObjects()
		{
			if ((DatasetState == DatasetState.Create) && (_communicationController is ICommunicationChannelConfiguration))
			{
				var channels = ((ICommunicationChannelConfiguration)_communicationController).GetChannelConfigurations();
				DtmComponent.Channels.SetCommunicationChannels(channels);
			}
		}

		#endregion //CreateCommunicationObjects

		#region AuditTrail

		public bool IsSupportedAuditTrail()
		{
			return (_supportedAuditTrail != SupportedAuditTrail.NotSupported);
		}

		protected void SetSupportedAuditTrail(SupportedAuditTrail supportedAuditTrail)
		{
			_supportedAuditTrail = supportedAuditTrail;
		}

		protected void AddSupportedAuditTrailFunction(int functionId, bool isOnlineNotification)
		{
			var auditTrailFunction = new AuditTrailFunction(functionId, isOnlineNotification);
			_supportedAuditTrailFunctions.Add(auditTrailFunction);
		}

		/// <summary>
		/// Returns the first function registered with the id, or null when none is registered.
		/// Duplicate ids are not rejected.
		/// </summary>
		public AuditTrailFunction GetAuditTrailFunction(int functionId)
		{
			foreach(var auditTrailFunction in _supportedAuditTrailFunctions)
			{
				if(auditTrailFunction.FunctionId == functionId)
				{
					return auditTrailFunction;
				}
			}

			return null;
		}

		#endregion //AuditTrail

		#region Functions

		public FunctionInfo Functions
		{
			get
			{
				return _functionInfo;
			}
		}

		public ICommandFunction CommandFunction
		{
			get
			{
				return _commandFunction;
			}
		}

		/// <summary>
		/// Setting the info also publishes it to the runtime. RefreshFunctions depends on overrides
		/// of InitializeFunctionInfo calling this method.
		/// </summary>
		protected void SetFunctionInfo(FunctionInfo functionInfo)
		{
			this._functionInfo = functionInfo;
			DtmComponent.Functions.SetFunctions(_functionInfo);
		}

		protected void SetCommandFunction(ICommandFunction commandFunction)
		{
			this._commandFunction = commandFunction;
		}

		protected virtual void InitializeFunctionInfo()
		{
		}

		public void RefreshFunctions()
		{
			InitializeFunctionInfo();
		}

		/// <summary>
		/// Returns null when no executable function has the id. Throws if Functions has not been
		/// set.
		/// </summary>
		public ExecutableFunction GetExecutableFunction(int functionId)
		{
			foreach (var item in Functions.FunctionItems)
			{
				if(item is ExecutableFunction){
					var exFunction = item as ExecutableFunction;
					if(functionId == exFunction.FunctionId){
						return exFunction;
					}
				}
			}

			return null;
		}

		#endregion // Functions

		#region IO

		/// <summary>
		/// Gets the IProcessImage object
		/// </summary>
		/// <value>
		/// The IProcessImage object.
		/// </value>
		public IProcessImage ProcessImage
		{
			get
			{
				return _processImage;
			}
		}
		public IProcessData ProcessData
		{
			get
			{
				return _processData;
			}
		}
		public INetworkData NetworkData
		{
			get
			{
				return _networkData;
			}
		}

		public INetworkInfoValidation NetworkInfoValidation
		{
			get
			{
				return _networkInfoValidation;
			}
		}

		protected virtual void CreateIOConfigObjects ()
		{
		}

		protected void SetProcessImage(IProcessImage processImage)
		{
			_processImage = processImage;
		}

		protected void SetProcessData(IProcessData processData)
		{
			_processData = processData;
		}

		protected void SetNetworkData(INetworkData networkData)
		{
			_networkData = networkData;
		}

		protected void SetNetworkInfoValidation(INetworkInfoValidation networkInfoValidation)
		{
			_networkInfoValidation = networkInfoValidation;
		}

		#endregion // IO

		#endregion Communication
#endregion
	}
}
