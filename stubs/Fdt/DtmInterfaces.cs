// Stands in for the FDT 2 interfaces and common components (not the real component): the interfaces a DTM
// implements and hands out from its device model (Fdt.Dtm.CommonComponent.Infrastructure.Runtime,
// Fdt.Dtm.AccessControl, Fdt.Dtm.Functions, Fdt.Dtm.ProcessImage, Fdt.Dtm.IO, Fdt.Dtm.Reporting), with the
// data they exchange.
using System;
using System.Runtime.Serialization;
using Fdt.Communication;
using Fdt.Dtm.AccessControl;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Contract.UserInterface;
using Fdt.Dtm.DataAccess;
using Fdt.Dtm.Functions;
using Fdt.Dtm.IO;
using Fdt.Dtm.Network;
using Fdt.Dtm.ProcessImage;
using Fdt.Frame;
using Fdt.Frame.Storage;

namespace Fdt
{
    /// <summary>The application a DTM function or report belongs to.</summary>
    public enum ApplicationId { ParameterFromDtm, ParameterFromDevice }
}

namespace Fdt.Dtm.CommonComponent.Infrastructure.Runtime
{
    /// <summary>
    /// The DTM's device model: the class marked [DtmDeviceModel] that the frame creates, initializes and
    /// releases, and which hands out the DTM's interfaces (a property is null where the DTM offers none).
    /// </summary>
    public interface IDeviceModel
    {
        void Initialize(IDtmComponent dtmComponent, DatasetState datasetState, FdtList<ChangedTopologyNodes> newChildTopology, ProgressCallback progressCallback);
        IAsyncResult BeginRelease(bool deleteInstance, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void EndRelease(IAsyncResult asyncResult);
        IDeviceModelRoleAccess CreateDeviceModelRoleAccess(Guid roleId);
        IAsyncResult BeginCloseDeviceModelRoleAccess(Guid roleId, AsyncCallback callback, object asyncState);
        void EndCloseDeviceModelRoleAccess(IAsyncResult asyncResult);
        void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation);

        FunctionInfo Functions { get; }
        ICommandFunction CommandFunction { get; }
        IUserInterfaceConnector UserInterfaceConnector { get; }
        IDtmMessageConnector DtmMessageConnector { get; }
        IInstanceData InstanceData { get; }
        IDeviceData DeviceData { get; }
        IComparison Comparison { get; }
        IInstanceCustomConfiguration InstanceCustomConfiguration { get; }
        IDeviceCustomConfiguration DeviceCustomConfiguration { get; }
        IOnlineOperation OnlineOperations { get; }
        IHardwareInformation HardwareInformation { get; }
        ICommunicationController CommunicationController { get; }
        ChildCommunicationChannel ChildCommunicationChannel { get; }
        IChildDtmEvents ChildDtmEvents { get; }
        IReporting Reporting { get; }
        IPorts Ports { get; }
        INetworkData NetworkData { get; }
        INetworkInfoValidation NetworkInfoValidation { get; }
        IProcessImage ProcessImage { get; }
        IProcessData ProcessData { get; }
    }

    /// <summary>Comparing the DTM's data with the device's (none of the project's DTMs offers it).</summary>
    public interface IComparison
    {
    }

    /// <summary>DTM specific configuration of the instance (none of the project's DTMs offers it).</summary>
    public interface IInstanceCustomConfiguration
    {
    }

    /// <summary>DTM specific configuration of the device (none of the project's DTMs offers it).</summary>
    public interface IDeviceCustomConfiguration
    {
    }

    /// <summary>The channels through which the DTM lets child DTMs communicate.</summary>
    public class ChildCommunicationChannel
    {
        public ChildCommunicationChannel(IChildCommunication communication) { Communication = communication; }

        public IChildCommunication Communication { get; private set; }
    }

    /// <summary>Runs the DTM's command functions (the executable functions of its function menu).</summary>
    public interface ICommandFunction
    {
        IAsyncResult BeginExecute(int functionId, FdtList<FunctionArgument> parameters, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelExecute(IAsyncResult asyncResult);
        FunctionResult EndExecute(IAsyncResult asyncResult);
    }
}

namespace Fdt.Dtm.AccessControl
{
    /// <summary>The device model as one role sees it.</summary>
    public interface IDeviceModelRoleAccess
    {
    }
}

namespace Fdt.Dtm.Functions
{
    public enum StandardActionId { Apply, Close, Help }

    /// <summary>A standard action (button) the frame shows for a DTM user interface, and whether it is enabled.</summary>
    [DataContract]
    public class StandardActionItem : FdtDatatype<StandardActionItem>
    {
        public StandardActionItem() { }
        public StandardActionItem(bool enabled, StandardActionId actionId)
        {
            Enabled = enabled;
            ActionId = actionId;
        }

        [DataMember] public bool Enabled { get; set; }
        [DataMember] public StandardActionId ActionId { get; set; }
    }

    /// <summary>A DTM specific action the frame shows for a DTM user interface.</summary>
    [DataContract]
    public class ApplicationSpecificActionItem : FdtDatatype<ApplicationSpecificActionItem>
    {
        [DataMember] public int ActionId { get; set; }
        [DataMember] public string Label { get; set; }
        [DataMember] public string Descriptor { get; set; }
        [DataMember] public bool Enabled { get; set; }
    }

    /// <summary>An entry of the DTM's function menu.</summary>
    [DataContract]
    [KnownType(typeof(UiFunction)), KnownType(typeof(ExecutableFunction))]
    public abstract class FunctionItem : FdtDatatype<FunctionItem>
    {
        protected FunctionItem() { }
        protected FunctionItem(int functionId, string label, bool enabled)
        {
            FunctionId = functionId;
            Label = label;
            Enabled = enabled;
        }

        [DataMember] public int FunctionId { get; set; }
        [DataMember] public string Label { get; set; }
        [DataMember] public string Descriptor { get; set; }
        [DataMember] public bool Enabled { get; set; }
    }

    /// <summary>A function that opens a DTM user interface.</summary>
    [DataContract]
    public class UiFunction : FunctionItem
    {
        public UiFunction() { }
        public UiFunction(int functionId, string label, bool enabled) : base(functionId, label, enabled) { }

        [DataMember] public ApplicationId ApplicationId { get; set; }
    }

    /// <summary>A function that runs through the DTM's ICommandFunction.</summary>
    [DataContract]
    public class ExecutableFunction : FunctionItem
    {
        public ExecutableFunction() { }
        public ExecutableFunction(int functionId, string label, bool enabled) : base(functionId, label, enabled) { }
    }

    /// <summary>An argument of a command or static function.</summary>
    [DataContract]
    public class FunctionArgument : FdtDatatype<FunctionArgument>
    {
    }

    /// <summary>The result of a command function or of a modal user interface.</summary>
    [DataContract]
    public class FunctionResult : FdtDatatype<FunctionResult>
    {
    }

    /// <summary>The frame's log for DTM messages.</summary>
    public interface IDtmLogger
    {
        void LogError(object sender, string message);
        void LogError(object sender, Exception exception, string message);
        void LogInfo(object sender, string message);
    }

    /// <summary>A static function of a DTM: it runs without a DTM instance.</summary>
    public interface IDtmStaticFunction2
    {
        void Initialize(Guid staticFunction2Tag, string dtmRootPath, IDtmLogger dtmLogger, IDtmOperationController dtmOperationController, IParentCommunicationChannel parentCommunicationChannel, AddressInfo deviceAddresses, FdtList<NetworkDataItem> networkDataItems);
        IAsyncResult BeginExecute(int functionId, FdtList<FunctionArgument> parameters, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelExecute(IAsyncResult asyncResult);
        FunctionResult EndExecute(IAsyncResult asyncResult);
        IAsyncResult BeginRelease(ProgressCallback progress, AsyncCallback callback, object asyncState);
        void EndRelease(IAsyncResult asyncResult);
        void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation);
    }
}

namespace Fdt.Dtm
{
    /// <summary>Finding the connected device and its identity.</summary>
    public interface IHardwareInformation
    {
        IAsyncResult BeginHardwareScan(Guid protocolId, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelHardwareScan(IAsyncResult asyncResult);
        DeviceScanInfo EndHardwareScan(IAsyncResult asyncResult);
    }

    /// <summary>The DTM's reports.</summary>
    public interface IReporting
    {
        Fdt.Dtm.Reporting.ReportInfo Reports { get; }
        IAsyncResult BeginGenerateReport(int reportId, Uri directoryPath, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelGenerateReport(IAsyncResult asyncResult);
        /// <summary>Returns the file name of the generated report.</summary>
        string EndGenerateReport(IAsyncResult asyncResult);
    }
}

namespace Fdt.Dtm.Reporting
{
    /// <summary>The reports a DTM offers, as a tree of groups and executable reports.</summary>
    [DataContract]
    public class ReportInfo : FdtDatatype<ReportInfo>
    {
        public ReportInfo() { AvailableReports = new FdtList<ReportItem>(); }

        [DataMember] public FdtList<ReportItem> AvailableReports { get; set; }
    }

    [DataContract]
    [KnownType(typeof(ReportGroup)), KnownType(typeof(ExecutableReport))]
    public abstract class ReportItem : FdtDatatype<ReportItem>
    {
        [DataMember] public string Label { get; set; }
        [DataMember] public string Description { get; set; }
    }

    [DataContract]
    public class ReportGroup : ReportItem
    {
        public ReportGroup() { ReportItems = new FdtList<ReportItem>(); }

        [DataMember] public FdtList<ReportItem> ReportItems { get; set; }
    }

    /// <summary>A report that IReporting.BeginGenerateReport generates by its id.</summary>
    [DataContract]
    public class ExecutableReport : ReportItem
    {
        [DataMember] public int ReportId { get; set; }
        [DataMember] public bool ContainsOnlineData { get; set; }
        [DataMember] public int? LinkedFunctionId { get; set; }
        [DataMember] public ApplicationId? ApplicationId { get; set; }
    }
}

namespace Fdt.Dtm.ProcessImage
{
    /// <summary>A bus master whose process image the DTM describes.</summary>
    [DataContract]
    public class BusMasterInfo : FdtDatatype<BusMasterInfo>
    {
        public BusMasterInfo() { }
        public BusMasterInfo(string id) { Id = id; }

        [DataMember] public string Id { get; set; }
    }

    [DataContract]
    [KnownType(typeof(DeviceProcessImageGroup)), KnownType(typeof(ProcessImageSection))]
    public abstract class ProcessImageItem : FdtDatatype<ProcessImageItem>
    {
    }

    /// <summary>The process image items of one device.</summary>
    [DataContract]
    public class DeviceProcessImageGroup : ProcessImageItem
    {
        public DeviceProcessImageGroup() { ProcessImageItems = new FdtList<ProcessImageItem>(); }

        [DataMember] public Guid DtmSystemTag { get; set; }
        [DataMember] public FdtList<ProcessImageItem> ProcessImageItems { get; set; }
    }

    /// <summary>A section of the process image that holds one IO signal.</summary>
    [DataContract]
    public class ProcessImageSection : ProcessImageItem
    {
        public ProcessImageSection() { }
        public ProcessImageSection(Fdt.Dtm.IO.IOSignalInfo ioSignalInfo) { IOSignalInfo = ioSignalInfo; }

        [DataMember] public Fdt.Dtm.IO.IOSignalInfo IOSignalInfo { get; set; }
    }

    /// <summary>The process image of one bus master.</summary>
    [DataContract]
    public class ProcessImageInfo : FdtDatatype<ProcessImageInfo>
    {
        public ProcessImageInfo() { ProcessImageItems = new FdtList<ProcessImageItem>(); }

        [DataMember] public FdtList<ProcessImageItem> ProcessImageItems { get; set; }
    }

    public delegate void ProcessImageChangedEventHandler(Guid dtmSystemTag, string masterId, FdtList<IdReference> changedProcessImageItems);

    public interface IProcessImage
    {
        FdtList<BusMasterInfo> BusMasterInfo { get; }
        IAsyncResult BeginGetProcessImageInfo(string masterId, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelGetProcessImageInfo(IAsyncResult asyncResult);
        ProcessImageInfo EndGetProcessImageInfo(IAsyncResult asyncResult);
        IAsyncResult BeginSetProcessImageInfo(string masterId, ProcessImageInfo processImageDescription, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void EndSetProcessImageInfo(IAsyncResult asyncResult);
        void SetIOSignalInfo(string id, string frameApplicationTag, bool isLocked);
        event ProcessImageChangedEventHandler ProcessImageChanged;
    }
}

namespace Fdt.Dtm.IO
{
    [DataContract]
    [KnownType(typeof(IOSignalInfo)), KnownType(typeof(ProcessDataGroup))]
    public abstract class ProcessDataItem : FdtDatatype<ProcessDataItem>
    {
    }

    /// <summary>One IO signal of the device.</summary>
    [DataContract]
    public class IOSignalInfo : ProcessDataItem
    {
        public IOSignalInfo() { }
        public IOSignalInfo(string id) { Id = id; }

        [DataMember] public string Id { get; set; }
        [DataMember] public string FrameApplicationTag { get; set; }
        [DataMember] public bool IsLocked { get; set; }
    }

    [DataContract]
    public class ProcessDataGroup : ProcessDataItem
    {
        public ProcessDataGroup() { ProcessDataItems = new FdtList<ProcessDataItem>(); }

        [DataMember] public FdtList<ProcessDataItem> ProcessDataItems { get; set; }
    }

    /// <summary>The process data (IO signals) of the device for one protocol.</summary>
    [DataContract]
    public class ProcessDataInfo : FdtDatatype<ProcessDataInfo>
    {
        public ProcessDataInfo() { ProcessDataItems = new FdtList<ProcessDataItem>(); }

        [DataMember] public FdtList<ProcessDataItem> ProcessDataItems { get; set; }
    }

    public delegate void ProcessDataChangedEventHandler(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedIOSignalInfos);

    public interface IProcessData
    {
        IAsyncResult BeginGetProcessData(Guid protocolId, AsyncCallback callback, object asyncState);
        ProcessDataInfo EndGetProcessData(IAsyncResult asyncResult);
        void SetIOSignalInfo(Guid protocolId, string id, string frameApplicationTag, bool isLocked);
        event ProcessDataChangedEventHandler ProcessDataChanged;
    }
}
