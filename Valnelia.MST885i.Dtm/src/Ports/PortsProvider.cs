/*
 * Reports the device's port layout through the shared ports base, which takes the DTM operation
 * service from the device model and runs synchronously. GetPortInfo builds a fixed description and
 * sets it on the operation.
 */
using System;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Infrastructure.Proxies;
using Fdt.Dtm.Infrastructure.Proxies.Ports;
using Fdt.Dtm.Network;
using SydaRio.DtmManager.FdtIntegration;

namespace Valnelia.MST885i.Dtm.Ports
{
    class PortsProvider : PortsBase
    {
        private readonly DeviceModelBase _deviceModel;

        public PortsProvider(DeviceModelBase deviceModel)
            : base(deviceModel.DtmComponent.DtmOperation, DtmOperationExecutionType.Synchronous)
        {
            _deviceModel = deviceModel;
        }

        /// <summary>
        /// A null operation throws ArgumentNullException. Otherwise the result is one port with
        /// fixed text fields, false and 0, one physical layer and one data link layer, each with
        /// Guid.Empty, set directly with no asynchronous step.
        /// </summary>
        public override void GetPortInfo(ManualDtmOperation<PortInfo> operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }

            PortInfo portinfo = new PortInfo(new Fdt.FdtList<Port>(
                new Port("port_id", "port_label", "port_name", "port_type", false, 0,
                new Fdt.FdtList<PhysicalLayer>(
                            new PhysicalLayer(Guid.Empty, "physicalLayer_name") // dummy guid
                        ),
                new Fdt.FdtList<DataLinkLayer>(
                            new DataLinkLayer(Guid.Empty,  "dataLinkLayer_name") // dummy guid
                        ))
            ));

            operation.SetResult(portinfo);
        }
    }
}
