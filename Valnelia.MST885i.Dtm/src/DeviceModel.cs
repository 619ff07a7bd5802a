using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.Communication.BusMapping;
using Fdt.Dtm.Functions;
using Fdt.Exceptions;
using Fdt.Hart;
using SydaRio.DtmManager.Communication;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.ParameterExposure;
using Valnelia.MST885i.Dtm.Communication;
using Valnelia.MST885i.Dtm.Functions;
using Valnelia.MST885i.Dtm.Ports;
using Valnelia.MST885i.Dtm.Resources;
using UserInterfaceConnector = Valnelia.MST885i.Dtm.ParameterExposure.UserInterfaceConnector;

namespace Valnelia.MST885i.Dtm
{
    /// <summary>
    ///     This class gives access to objects that are available in DTM by implementing the "CreateModel" function of the
    ///     respective interface
    ///     Declares methods that must be supported by the initialization manager component of an FDT DTM
    /// </summary>
    [DtmDeviceModel]
    public class DeviceModel : DeviceModelBase
    {
        /// <summary>
        ///     This operation will be called within the initialization process to create the outstanding data objects that can
        ///     not be created inside the contracts layer.
        /// </summary>
        protected override void CreateCommunicationObjects()
        {
            // InitializeFunctionInfo and GetOnlineUiFunctionState call
            // CommunicationProvider.IsDtmOnline, so they rely on the provider set here.
            CommunicationProvider communicationProvider = new CommunicationProvider(this);
            SetCommunicationProvider(communicationProvider);

            BusMappingModel busMappingModel = new BusMappingModel();
            // The mapping is populated before it is registered under the HART protocol id, so the
            // registered model is complete from the start.
            busMappingModel.SetupBusMapping();
            AddBusMappingModel(HartBasicInfo.ProtocolId, busMappingModel);

            OnlineOperation onlineOperation = new OnlineOperation(this);
            SetOnlineOperations(onlineOperation);
        }

        /// <summary>
        ///     CreateOflineDataset
        /// </summary>
        protected override void CreateOfflineDataset()
        {
            OfflineDataset offlineDataset = new OfflineDataset(this);
            // Parameters are added and defaulted before the set is handed to the base class, so it
            // never receives an empty dataset.
            offlineDataset.SetupParameters();
            SetOfflineDataset(offlineDataset);
        }

        /// <summary>
        ///     This operation will be called within the initialization process to create the online data set.
        /// </summary>
        protected override void CreateOnlineDataset()
        {
            OnlineDataset onlineDataset = new OnlineDataset(this);
            // Same order as the offline set: populate and default first, then register.
            onlineDataset.SetupParameters();
            SetOnlineDataset(onlineDataset);
        }

        /// <summary>
        ///     This operation will be called within the initialization process to initialize the resources (i.e. images, strings).
        /// </summary>
        protected override void CreateResources()
        {
            // The empty first argument is passed on as given; strings come from TextResources.
            ResXResourceTranslator translator = new ResXResourceTranslator(string.Empty, typeof(TextResources));
            AddResourceTranslator(translator);
        }

        /// <summary>
        ///     This operation will be called within the initialization process to create the UI adapter object and set the
        ///     message manager
        /// </summary>
        protected override void CreateUiAdapter()
        {
            UserInterfaceConnector userInterfaceConnector = new UserInterfaceConnector(this);
            SetUserInterfaceAdapter(userInterfaceConnector);
        }

        /// <summary>
        ///     This operation will be called within the initialization process to create the Dtm Messaging Connector.
        /// </summary>
        protected override void CreateDtmMessagingConnector()
        {
            // not used by this DTM
        }

        /// <summary>
        ///     This operation will be called within the initialization process to create the Parameter Exposure Objects.
        /// </summary>
        protected override void CreateParameterExposureObjects()
        {
            Communication.HardwareInformation hardwareInformation = new Communication.HardwareInformation(this);
            SetHardwareInformation(hardwareInformation);

            ParameterExposure.InstanceData instanceData = new ParameterExposure.InstanceData(this);
            SetInstanceData(instanceData);

            ParameterExposure.DeviceData deviceData = new ParameterExposure.DeviceData(this);
            SetDeviceData(deviceData);

            ParameterExposure.Reporting reporting = new ParameterExposure.Reporting(this);
            SetReporting(reporting);
        }

        /// <summary>
        ///     This operation will be called within the initialization process to create the IO Config Objects.
        /// </summary>
        protected override void CreateIOConfigObjects()
        {
            NetworkDataProvider networkDataProvider = new NetworkDataProvider(this);
            SetNetworkData(networkDataProvider);

            ProcessDataProvider processDataProvider = new ProcessDataProvider(this);
            SetProcessData(processDataProvider);
        }

        /// <summary>
        ///     This operation will be called within the initialization process to create the ports object.
        /// </summary>
        protected override void CreatePorts()
        {
            PortsProvider portsProvider = new PortsProvider(this);
            SetPorts(portsProvider);
        }

        /// <summary>
        ///     This operation will be called within the initialization process to create the command functions object.
        /// </summary>
        protected override void CreateCommandFunctions()
        {
            CommandFunctionProvider commandFunctionProvider = new CommandFunctionProvider(this);
            SetCommandFunction(commandFunctionProvider);
        }

        /// <summary>
        ///     This operation will be called within the initialization process to initialize the function infos.
        /// </summary>
        protected override void InitializeFunctionInfo()
        {
            FunctionInfo functionInfo = new FunctionInfo {FunctionItems = new FdtList<FunctionItem>()};

            // Ids 5 and 6 passed to the state lookups must equal the FunctionId given to each
            // UiFunction below. Otherwise the enabled state is read for a different function.
            bool offlineParameterUiState = GetOfflineUiFunctionState(5);
            UiFunction offlineParameterMenuItem = new UiFunction(5, "Offline Parameters", offlineParameterUiState)
            {
                Descriptor = "Editor for offline parameters.",
                ApplicationId = ApplicationId.ParameterFromDtm
            };

            bool onlineParameterUiState = GetOnlineUiFunctionState(6);
            UiFunction onlineParameterMenuItem = new UiFunction(6, "Online Parameters", onlineParameterUiState)
            {
                Descriptor = "Editor for online parameters.",
                ApplicationId = ApplicationId.ParameterFromDevice
            };

            functionInfo.FunctionItems.Add(offlineParameterMenuItem);
            functionInfo.FunctionItems.Add(onlineParameterMenuItem);

            // The audit trail flag is false for the offline editor and true for the online editor.
            // Keep each flag with the editor it belongs to if the ids change.
            AddSupportedAuditTrailFunction(offlineParameterMenuItem.FunctionId, false);
            AddSupportedAuditTrailFunction(onlineParameterMenuItem.FunctionId, true);

            // The default editor is chosen once, at initialization. It is the online editor only
            // if the DTM is already online at that moment, and it does not follow later connection
            // changes.
            functionInfo.DefaultFunctionId = CommunicationProvider.IsDtmOnline()
                ? onlineParameterMenuItem.FunctionId
                : offlineParameterMenuItem.FunctionId;

            SetFunctionInfo(functionInfo);
        }

        protected override void CustomInitialize()
        {
            // Sets the audit trail mode for the whole DTM. The per-function flags above only
            // choose which editors take part.
            SetSupportedAuditTrail(SupportedAuditTrail.AuditChangesBeforeSendingContinueWithoutAux);
        }


        private bool GetOfflineUiFunctionState(int functionId)
        {
            // Returns true exactly when the function has not executed yet. Unlike the online
            // check, this ignores the connection state.
            return !UserInterfaceAdapter.HasUiFunctionExecuted(functionId) ? true : false;
        }

        private bool GetOnlineUiFunctionState(int functionId)
        {
            // The online editor is enabled only when the DTM is online and the function has not
            // yet executed. Either condition failing disables it.
            if (!CommunicationProvider.IsDtmOnline())
            {
                return false;
            }

            if (UserInterfaceAdapter.HasUiFunctionExecuted(functionId))
            {
                return false;
            }

            return true;
        }
    }
}
