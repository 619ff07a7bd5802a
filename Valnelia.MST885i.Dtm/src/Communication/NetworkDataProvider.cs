using System;
using System.Collections.Generic;
using Fdt;
using Fdt.Dtm.Communication.BusMapping;
using Fdt.Dtm.Network;
using Fdt.Dtm.Network.Hart;
using SydaRio.DtmManager.Communication;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Types;

namespace Valnelia.MST885i.Dtm.Communication
{
    /// <summary>
    /// Network data of the DTM: HART is the one active protocol, under the id the bus mapping is
    /// registered with, and the device is addressed by its polling address.
    /// </summary>
    public class NetworkDataProvider : NetworkDataBase
    {
        /// <summary>Id of the polling address, as device address and as network data item.</summary>
        private const int PollingAddressId = 0;

        public NetworkDataProvider(DeviceModel deviceModel)
            : base(deviceModel)
        {
            // A new dataset (or one saved without protocols) gets HART as its active protocol.
            if (ActiveProtocols == null)
            {
                ActiveProtocols = new FdtList<BusCategory>(new BusCategory(HartBasicInfo.ProtocolId, BusCategory.CategoryType.Byapp));
            }
        }

        /// <summary>
        /// The polling address comes from the offline dataset (the DTM's instance data).
        /// </summary>
        protected override Dictionary<Guid, AddressInfo> InitializeAddressInfo()
        {
            var deviceAddress = new DeviceAddress<HartDeviceAddress>(PollingAddressId, new HartDeviceAddress(GetPollingAddress()));
            return new Dictionary<Guid, AddressInfo>
            {
                { HartBasicInfo.ProtocolId, new AddressInfo(HartBasicInfo.ProtocolId, new FdtList<DeviceAddress>(deviceAddress)) }
            };
        }

        protected override Dictionary<Guid, NetworkDataInfo> InitializeNetworkDataInfo()
        {
            var items = new FdtList<NetworkDataItem>(new NetworkData(PollingAddressId, true));
            return new Dictionary<Guid, NetworkDataInfo>
            {
                { HartBasicInfo.ProtocolId, new NetworkDataInfo(HartBasicInfo.ProtocolId, "HART", items) }
            };
        }

        protected override Guid GetNetworkDataProtocolId(NetworkData networkData)
        {
            return HartBasicInfo.ProtocolId;
        }

        private byte GetPollingAddress()
        {
            IParameter pollingAddress = DeviceModel.OfflineDataset == null ? null : DeviceModel.OfflineDataset.ParameterAccess.GetParameter("PollingAddress");
            return pollingAddress == null ? (byte)0 : Convert.ToByte(pollingAddress.GetProperty<object>(PropertyIds.Value));
        }
    }
}
