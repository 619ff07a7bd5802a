// Stands in for the FDT 2 interfaces and common components (not the real component): what the frame hands
// to a DTM (Fdt.Dtm.CommonComponent.Contract, .Infrastructure and Fdt.Frame) and the configuration of a DTM
// (Fdt.Dtm.CommonComponent.Contract.Configuration). The frame implements the interfaces.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using Fdt.Dtm.CommonComponent.Contract.Configuration;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure;
using Fdt.Dtm.Functions;
using Fdt.Dtm.IO;
using Fdt.Dtm.Network;
using Fdt.Frame;
using Fdt.Frame.AuditTrail;
using Fdt.Frame.Storage;

namespace Fdt.Dtm.CommonComponent.Contract
{
    /// <summary>What the frame gives a DTM instance (handed to IDeviceModel.Initialize).</summary>
    public interface IDtmComponent
    {
        IDtmLogger Logger { get; }
        IDtmOperationController DtmOperation { get; }
        IDtmRuntimeInformation RuntimeInformation { get; }
        IDtmFunctions Functions { get; }
        IFrameApplication FrameApplication { get; }
        IParentCommunicationChannel ParentCommunicationChannel { get; }
        IDtmChannels Channels { get; }
        IDataset Dataset { get; }
    }

    /// <summary>The frame's side of the DTM's functions.</summary>
    public interface IDtmFunctions
    {
        /// <summary>Publishes the DTM's function menu.</summary>
        void SetFunctions(FunctionInfo functionInfo);

        /// <summary>Sends an event to the DTM's open user interfaces.</summary>
        void SendUiFunctionEvent(DtmEventMessage eventMessage);
    }

    /// <summary>The frame's side of the DTM's communication channels.</summary>
    public interface IDtmChannels
    {
        void SetCommunicationChannels(IEnumerable<CommunicationChannelConfiguration> channels);
    }

    /// <summary>What the frame tells when it suspects a deadlock.</summary>
    [DataContract]
    public class DtmDiagnosticInformation : FdtDatatype<DtmDiagnosticInformation>
    {
    }
}

namespace Fdt.Dtm.CommonComponent.Infrastructure
{
    /// <summary>The frame's information about the running DTM instance.</summary>
    public interface IDtmRuntimeInformation
    {
        Guid DtmSystemTag { get; }
        string DtmSystemGuiLabel { get; }
        string DtmRootPath { get; }
        UserInfo UserInfo { get; }
        OnlineState DtmOnlineState { get; }
        string ActiveDeviceType { get; }
        DeviceTypeConfiguration GetDeviceType(string deviceTypeId);
    }

    /// <summary>The configuration of one device type of the DTM.</summary>
    [DataContract]
    public class DeviceTypeConfiguration : FdtDatatype<DeviceTypeConfiguration>
    {
        public DeviceTypeConfiguration()
        {
            BusCategories = new FdtList<BusCategory>();
            SupportedDatasetFormats = new FdtList<Guid?>();
        }

        /// <summary>The device type's id (ActiveDeviceType names it).</summary>
        [DataMember] public string Id { get; set; }
        /// <summary>The format of the dataset this DTM version writes.</summary>
        [DataMember] public Guid? DatasetFormatId { get; set; }
        /// <summary>Older dataset formats this DTM version can still read.</summary>
        [DataMember] public FdtList<Guid?> SupportedDatasetFormats { get; set; }
        [DataMember] public FdtList<BusCategory> BusCategories { get; set; }
        [DataMember] public DeviceTypeIdentity Identity { get; set; }
    }

    /// <summary>How a device type names itself.</summary>
    [DataContract]
    public class DeviceTypeIdentity : FdtDatatype<DeviceTypeIdentity>
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Vendor { get; set; }
        /// <summary>The manufacturer id and device type code the device reports (HART command 0).</summary>
        [DataMember] public int ManufacturerId { get; set; }
        [DataMember] public int DeviceTypeId { get; set; }
    }
}

namespace Fdt.Dtm.CommonComponent.Contract.Configuration
{
    /// <summary>The DTM's function menu.</summary>
    [DataContract]
    public class FunctionInfo : FdtDatatype<FunctionInfo>
    {
        public FunctionInfo() { FunctionItems = new FdtList<FunctionItem>(); }

        [DataMember] public FdtList<FunctionItem> FunctionItems { get; set; }
        [DataMember] public int DefaultFunctionId { get; set; }
    }

    /// <summary>Marks the class that the frame creates as the DTM's device model.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DtmDeviceModelAttribute : Attribute
    {
    }

    /// <summary>The DTM configuration manifest (DtmConfiguration.manifest in the DTM root folder).</summary>
    [DataContract]
    public class DtmConfigurationManifest
    {
        [DataMember] public DtmDeviceModelEntry DtmDeviceModel { get; set; }
        /// <summary>The device types the DTM supports.</summary>
        [DataMember] public FdtList<DeviceTypeConfiguration> DeviceTypes { get; set; }
    }

    /// <summary>Names the assembly that holds the DTM's device model.</summary>
    [DataContract]
    public class DtmDeviceModelEntry
    {
        [DataMember] public string AssemblyName { get; set; }
    }
}

namespace Fdt.Frame
{
    /// <summary>The frame application's services.</summary>
    public interface IFrameApplication
    {
        ITopology Topology { get; }
        IFrameUi FrameUi { get; }
        IAuditTrail AuditTrail { get; }
    }

    /// <summary>Access to the other DTMs of the project.</summary>
    public interface ITopology
    {
        /// <summary>Starts getting a proxy of the DTM; the IAsyncResult is a DtmOperation.</summary>
        IAsyncResult BeginGetDtm(Guid dtmSystemTag, AsyncCallback callback, object asyncState);
        IDtmProxy EndGetDtm(IAsyncResult asyncResult);
    }

    /// <summary>A proxy of another DTM.</summary>
    public interface IDtmProxy : IDisposable
    {
        INetworkData NetworkData { get; }
        IProcessData ProcessData { get; }
    }

    /// <summary>The frame's user interface services.</summary>
    public interface IFrameUi
    {
        MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon = MessageBoxImage.None);
    }

    /// <summary>A node (DTM instance) of the project topology.</summary>
    [DataContract]
    public class TopologyNode : FdtDatatype<TopologyNode>
    {
        public TopologyNode() { }
        public TopologyNode(Guid dtmSystemTag) { DtmSystemTag = dtmSystemTag; }

        [DataMember] public Guid DtmSystemTag { get; set; }
    }

    /// <summary>A child node that got a new system tag (for example when the project was copied).</summary>
    [DataContract]
    public class ChangedTopologyNodes : FdtDatatype<ChangedTopologyNodes>
    {
        public ChangedTopologyNodes() { }
        public ChangedTopologyNodes(TopologyNode oldTopologyNode, TopologyNode newTopologyNode)
        {
            OldTopologyNode = oldTopologyNode;
            NewTopologyNode = newTopologyNode;
        }

        [DataMember] public TopologyNode OldTopologyNode { get; set; }
        [DataMember] public TopologyNode NewTopologyNode { get; set; }
    }
}
