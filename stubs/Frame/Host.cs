// Stands in for the FDT frame (not a real frame application): the services a frame hands to the DTM it
// loads. It reads the DTM's configuration manifest, finds the class marked [DtmDeviceModel], initializes
// it with this component and keeps what the DTM publishes: its functions, UI events and audit trail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.Runtime;
using Fdt.Dtm.Functions;
using Fdt.Frame;
using Fdt.Frame.AuditTrail;
using Fdt.Frame.Storage;

namespace Frame
{
    public class FrameHost : IDtmComponent, IDtmRuntimeInformation, IDtmFunctions, IDtmChannels, IDtmLogger, IFrameApplication, IAuditTrail
    {
        private readonly DtmConfigurationManifest _manifest;

        /// <summary>Where the DTM is installed: its configuration manifest lies there.</summary>
        public static readonly string DefaultRootPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FDT", "DTMS", "MST885i");

        public FrameHost(IDataset dataset, string dtmRootPath = null)
        {
            Dataset = dataset;
            DtmRootPath = dtmRootPath ?? DefaultRootPath;
            using (var stream = File.OpenRead(Path.Combine(DtmRootPath, "DtmConfiguration.manifest")))
                _manifest = (DtmConfigurationManifest)new DataContractSerializer(typeof(DtmConfigurationManifest)).ReadObject(stream);
            ActiveDeviceType = _manifest.DeviceTypes.First().Id;
            Device = new SimulatedDevice();
            Channel = new HartChannel(Device, DtmOperation);
        }

        public IDeviceModel DeviceModel { get; private set; }
        public SimulatedDevice Device { get; }
        public HartChannel Channel { get; }
        public FunctionInfo PublishedFunctions { get; private set; }
        public List<DtmEventMessage> UiEvents { get; } = new List<DtmEventMessage>();
        public List<AuditTrailNotification> AuditTrailEntries { get; } = new List<AuditTrailNotification>();
        public List<string> Log { get; } = new List<string>();

        /// <summary>Creates the DTM's device model and initializes it: a new instance, or one whose dataset was saved.</summary>
        public IDeviceModel Start(DatasetState datasetState)
        {
            Assembly assembly = Assembly.Load(_manifest.DtmDeviceModel.AssemblyName);
            Type type = assembly.GetTypes().Single(t => t.GetCustomAttributes(typeof(DtmDeviceModelAttribute), false).Any());
            DeviceModel = (IDeviceModel)Activator.CreateInstance(type);
            DeviceModel.Initialize(this, datasetState, new FdtList<ChangedTopologyNodes>(), null);
            return DeviceModel;
        }

        public void Release()
        {
            DeviceModel.EndRelease(DeviceModel.BeginRelease(false, null, null, null));
        }

        // IDtmComponent
        public IDtmLogger Logger => this;
        public IDtmOperationController DtmOperation { get; } = new DtmOperationController();
        public IDtmRuntimeInformation RuntimeInformation => this;
        public IDtmFunctions Functions => this;
        public IFrameApplication FrameApplication => this;
        public IParentCommunicationChannel ParentCommunicationChannel => Channel;
        public IDtmChannels Channels => this;
        public IDataset Dataset { get; set; }

        // IDtmRuntimeInformation
        public Guid DtmSystemTag { get; } = Guid.NewGuid();
        public string DtmSystemGuiLabel => "MST885i";
        public string DtmRootPath { get; }
        public UserInfo UserInfo { get; set; } = new UserInfo(UserInfo.UserLevel.Maintenance);
        public OnlineState DtmOnlineState { get; set; } = OnlineState.Offline;
        public string ActiveDeviceType { get; }

        public DeviceTypeConfiguration GetDeviceType(string deviceTypeId) => _manifest.DeviceTypes.Single(t => t.Id == deviceTypeId);

        // IDtmFunctions
        public void SetFunctions(FunctionInfo functionInfo) => PublishedFunctions = functionInfo;

        public void SendUiFunctionEvent(DtmEventMessage eventMessage)
        {
            lock (UiEvents)
                UiEvents.Add(eventMessage);
        }

        // IDtmChannels: the DTM offers no child channels to the frame.
        public void SetCommunicationChannels(IEnumerable<CommunicationChannelConfiguration> channels)
        {
        }

        // IDtmLogger
        public void LogError(object sender, string message) => Write("error", message);
        public void LogError(object sender, Exception exception, string message) => Write("error", message + ": " + exception);
        public void LogInfo(object sender, string message) => Write("info", message);

        private void Write(string level, string message)
        {
            lock (Log)
                Log.Add(level + ": " + message);
        }

        // IFrameApplication: this frame has no other DTMs and no message boxes.
        public ITopology Topology => null;
        public IFrameUi FrameUi => null;
        public IAuditTrail AuditTrail => this;

        public void Notify(FdtList<AuditTrailNotification> notifications, string description, bool isOnlineNotification)
        {
            lock (AuditTrailEntries)
                AuditTrailEntries.AddRange(notifications);
        }
    }
}
