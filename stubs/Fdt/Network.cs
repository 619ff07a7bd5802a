// Stands in for the FDT 2 interfaces and common components (not the real component): network addressing,
// network data and ports (Fdt.Dtm.Network, Fdt.Dtm.Infrastructure.Proxies(.Ports)), the scan result of
// Fdt.Dtm and the HART specific types (Fdt.Dtm.Communication.BusMapping, Fdt.Hart, Fdt.Dtm.Hart,
// Fdt.Dtm.Network.Hart).
using System;
using System.Runtime.Serialization;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Hart;
using Fdt.Dtm.Infrastructure.Proxies;
using Fdt.Dtm.Infrastructure.Proxies.Ports;
using Fdt.Dtm.Network;
using Fdt.Dtm.Network.Hart;

namespace Fdt.Dtm
{
    /// <summary>What a hardware or channel scan found: one device.</summary>
    [DataContract]
    [KnownType(typeof(DeviceScanInfo<HartDeviceScanInfo>))]
    public class DeviceScanInfo : FdtDatatype<DeviceScanInfo>
    {
    }

    /// <summary>A scan result with its protocol specific information.</summary>
    [DataContract]
    public class DeviceScanInfo<T> : DeviceScanInfo
    {
        public DeviceScanInfo() { }
        public DeviceScanInfo(T protocolSpecificScanInfo) { ProtocolSpecificScanInfo = protocolSpecificScanInfo; }

        [DataMember] public T ProtocolSpecificScanInfo { get; set; }
    }
}

namespace Fdt.Dtm.Network
{
    /// <summary>Base of the protocol specific device addresses.</summary>
    [DataContract]
    [KnownType(typeof(HartDeviceAddress))]
    public abstract class ProtocolDeviceAddress : FdtDatatype<ProtocolDeviceAddress>
    {
    }

    /// <summary>One address of the device.</summary>
    [DataContract]
    [KnownType(typeof(DeviceAddress<HartDeviceAddress>))]
    public class DeviceAddress : FdtDatatype<DeviceAddress>
    {
        public DeviceAddress() { }
        public DeviceAddress(int id) { Id = id; }

        [DataMember] public int Id { get; set; }
    }

    [DataContract]
    public class DeviceAddress<T> : DeviceAddress where T : ProtocolDeviceAddress
    {
        public DeviceAddress() { }
        public DeviceAddress(int id, T protocolSpecificDeviceAddress) : base(id) { ProtocolSpecificDeviceAddress = protocolSpecificDeviceAddress; }

        [DataMember] public T ProtocolSpecificDeviceAddress { get; set; }
    }

    /// <summary>The addresses of the device for one protocol.</summary>
    [DataContract]
    public class AddressInfo : FdtDatatype<AddressInfo>
    {
        public AddressInfo() { DeviceAddresses = new FdtList<DeviceAddress>(); }
        public AddressInfo(Guid protocolId, FdtList<DeviceAddress> deviceAddresses)
        {
            ProtocolId = protocolId;
            DeviceAddresses = deviceAddresses ?? new FdtList<DeviceAddress>();
        }

        [DataMember] public Guid ProtocolId { get; set; }
        [DataMember] public FdtList<DeviceAddress> DeviceAddresses { get; set; }
    }

    /// <summary>An entry of the network data: a value or a group of entries.</summary>
    [DataContract]
    [KnownType(typeof(NetworkData)), KnownType(typeof(NetworkDataGroup))]
    public abstract class NetworkDataItem : FdtDatatype<NetworkDataItem>
    {
    }

    /// <summary>One network setting of the device.</summary>
    [DataContract]
    public class NetworkData : NetworkDataItem
    {
        public NetworkData() { }
        public NetworkData(int id, bool isWritable)
        {
            Id = id;
            IsWritable = isWritable;
        }

        [DataMember] public int Id { get; set; }
        [DataMember] public bool IsWritable { get; set; }
    }

    [DataContract]
    public class NetworkDataGroup : NetworkDataItem
    {
        public NetworkDataGroup() { NetworkDataItems = new FdtList<NetworkDataItem>(); }
        public NetworkDataGroup(FdtList<NetworkDataItem> networkDataItems) { NetworkDataItems = networkDataItems ?? new FdtList<NetworkDataItem>(); }

        [DataMember] public FdtList<NetworkDataItem> NetworkDataItems { get; set; }
    }

    /// <summary>The network data of the device for one protocol.</summary>
    [DataContract]
    public class NetworkDataInfo : FdtDatatype<NetworkDataInfo>
    {
        public NetworkDataInfo() { NetworkDataItems = new FdtList<NetworkDataItem>(); }
        public NetworkDataInfo(Guid protocolId, string label, FdtList<NetworkDataItem> networkDataItems)
        {
            ProtocolId = protocolId;
            Label = label;
            NetworkDataItems = networkDataItems ?? new FdtList<NetworkDataItem>();
        }

        [DataMember] public Guid ProtocolId { get; set; }
        [DataMember] public string Label { get; set; }
        [DataMember] public FdtList<NetworkDataItem> NetworkDataItems { get; set; }
    }

    public delegate void AddressInfoChangedEventHandler(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedDeviceAddresses);

    public delegate void NetworkDataInfoChangedEventHandler(Guid dtmSystemTag, Guid protocolId, FdtList<IdReference> changedNetworkDataItems);

    /// <summary>The DTM's protocols, device addresses and network data.</summary>
    public interface INetworkData
    {
        FdtList<BusCategory> ActiveProtocols { get; }
        AddressInfo GetAddressInfo(Guid protocolId);
        void SetAddressInfo(AddressInfo deviceAddresses);
        NetworkDataInfo GetNetworkDataInfo(Guid protocolId);
        void SetNetworkData(NetworkData networkData);
        event AddressInfoChangedEventHandler AddressInfoChanged;
        event NetworkDataInfoChangedEventHandler NetworkDataInfoChanged;
    }

    /// <summary>Checks network data before the frame applies it.</summary>
    public interface INetworkInfoValidation
    {
        IAsyncResult BeginValidateNetworkInfo(NetworkDataInfo networkInfo, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelValidateNetworkInfo(IAsyncResult asyncResult);
        bool EndValidateNetworkInfo(IAsyncResult asyncResult);
    }

    /// <summary>A physical layer (for example HART FSK) a port supports.</summary>
    [DataContract]
    public class PhysicalLayer : FdtDatatype<PhysicalLayer>
    {
        public PhysicalLayer() { }
        public PhysicalLayer(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
    }

    /// <summary>The ports of the device.</summary>
    [DataContract]
    public class PortInfo : FdtDatatype<PortInfo>
    {
        public PortInfo() { Ports = new FdtList<Port>(); }
        public PortInfo(FdtList<Port> ports) { Ports = ports ?? new FdtList<Port>(); }

        [DataMember] public FdtList<Port> Ports { get; set; }
    }

    public interface IPorts
    {
        IAsyncResult BeginGetPortInfo(AsyncCallback callback, object asyncState);
        PortInfo EndGetPortInfo(IAsyncResult asyncResult);
    }
}

namespace Fdt.Dtm.Infrastructure.Proxies
{
    [DataContract]
    public class DataLinkLayer : FdtDatatype<DataLinkLayer>
    {
        public DataLinkLayer() { }
        public DataLinkLayer(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
    }
}

namespace Fdt.Dtm.Infrastructure.Proxies.Ports
{
    /// <summary>One port of the device with the layers it supports.</summary>
    [DataContract]
    public class Port : FdtDatatype<Port>
    {
        public Port() { }
        public Port(string id, string label, string name, string type, bool isExclusive, int maxConnections,
            FdtList<PhysicalLayer> physicalLayers, FdtList<DataLinkLayer> dataLinkLayers)
        {
            Id = id;
            Label = label;
            Name = name;
            Type = type;
            IsExclusive = isExclusive;
            MaxConnections = maxConnections;
            PhysicalLayers = physicalLayers;
            DataLinkLayers = dataLinkLayers;
        }

        [DataMember] public string Id { get; set; }
        [DataMember] public string Label { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Type { get; set; }
        [DataMember] public bool IsExclusive { get; set; }
        [DataMember] public int MaxConnections { get; set; }
        [DataMember] public FdtList<PhysicalLayer> PhysicalLayers { get; set; }
        [DataMember] public FdtList<DataLinkLayer> DataLinkLayers { get; set; }
    }
}

namespace Fdt.Dtm.Communication.BusMapping
{
    /// <summary>Constants of the HART protocol.</summary>
    public static class HartBasicInfo
    {
        /// <summary>The protocol id of HART basic FSK communication (the one the MST885i shared Constants name).</summary>
        public static readonly Guid ProtocolId = new Guid("036d1498-387b-11d4-86e1-00e0987270b9");
    }
}

namespace Fdt.Hart
{
    public static class HartInfo
    {
        /// <summary>The id of the HART FSK physical layer (fixed for this stand-in).</summary>
        public static readonly Guid PhysicalLayerFskId = new Guid("662d3e17-f779-407b-b346-77a09fcaf742");

        public static PhysicalLayer CreatePhysicalLayerFsk()
        {
            return new PhysicalLayer(PhysicalLayerFskId, "FSK");
        }
    }
}

namespace Fdt.Dtm.Network.Hart
{
    /// <summary>A HART device address: the polling address and, when known, the long address.</summary>
    [DataContract]
    public class HartDeviceAddress : ProtocolDeviceAddress
    {
        public HartDeviceAddress() { }
        public HartDeviceAddress(byte pollingAddress) { PollingAddress = pollingAddress; }

        [DataMember] public byte PollingAddress { get; set; }
    }
}

namespace Fdt.Dtm.Hart
{
    /// <summary>The identity of a HART device as command 0 reports it.</summary>
    [DataContract]
    public class HartDeviceScanInfo : FdtDatatype<HartDeviceScanInfo>
    {
        public HartDeviceScanInfo() { }
        public HartDeviceScanInfo(Guid protocolId, HartDeviceAddress deviceAddress, int deviceId, int manufacturerId, int deviceType,
            int hartRevision, int softwareRevision, int hardwareRevision, int transmitterRevision, int minPreambles, int flags,
            PhysicalLayer physicalLayer, string tag)
        {
            ProtocolId = protocolId;
            DeviceAddress = deviceAddress;
            DeviceId = deviceId;
            ManufacturerId = manufacturerId;
            DeviceType = deviceType;
            HartRevision = hartRevision;
            SoftwareRevision = softwareRevision;
            HardwareRevision = hardwareRevision;
            TransmitterRevision = transmitterRevision;
            MinPreambles = minPreambles;
            Flags = flags;
            PhysicalLayer = physicalLayer;
            Tag = tag;
        }

        [DataMember] public Guid ProtocolId { get; set; }
        [DataMember] public HartDeviceAddress DeviceAddress { get; set; }
        [DataMember] public int DeviceId { get; set; }
        [DataMember] public int ManufacturerId { get; set; }
        [DataMember] public int DeviceType { get; set; }
        [DataMember] public int HartRevision { get; set; }
        [DataMember] public int SoftwareRevision { get; set; }
        [DataMember] public int HardwareRevision { get; set; }
        [DataMember] public int TransmitterRevision { get; set; }
        [DataMember] public int MinPreambles { get; set; }
        [DataMember] public int Flags { get; set; }
        [DataMember] public PhysicalLayer PhysicalLayer { get; set; }
        [DataMember] public string Tag { get; set; }
    }
}
