using System;
using System.Linq;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using SydaRio.DtmManager.Communication;

namespace Valnelia.MST885i.Dtm.Communication
{
    /// <summary>
    /// The DTM's connection to its parent HART channel. The device type check sends HART command 0
    /// and compares the identity the device answers with the DTM's active device type.
    /// </summary>
    public class CommunicationProvider : CommunicationProviderBase
    {
        /// <summary>Byte offsets of the manufacturer id and the device type code in the command 0 response.</summary>
        private const int ManufacturerIdIndex = 1;
        private const int DeviceTypeIndex = 2;

        public CommunicationProvider(DeviceModel deviceModel)
            : base(deviceModel)
        {
        }

        /// <summary>
        /// The parent channel knows the device's address from the topology, so the request carries
        /// nothing more.
        /// </summary>
        protected override ConnectRequest CreateConnectRequest()
        {
            return new ConnectRequest();
        }

        protected override DisconnectRequest CreateDisconnectRequest(Guid communicationReference)
        {
            return new DisconnectRequest(communicationReference);
        }

        /// <summary>
        /// Correct when manufacturer id and device type code of the device equal those of the
        /// active device type, Incorrect otherwise; no valid answer fails the operation (the base
        /// then counts the check as Incorrect).
        /// </summary>
        protected override void CheckDeviceType(ManualDtmOperation<DeviceTypeCheckResult> operation, Guid communicationReference)
        {
            try
            {
                var request = new HartTransactionRequest(0) { Id = Guid.NewGuid().ToString() };
                IAsyncResult asyncResult = BeginCommunicationRequest(new FdtList<TransactionRequest>(request), communicationReference, null, null, null);
                HartTransactionResponse response = EndCommunicationRequest(asyncResult).OfType<HartTransactionResponse>().FirstOrDefault();

                if (response == null || response.ErrorInformation != null || response.Status == null
                    || (response.Status.CommunicationStatus ?? 0) != 0 || (response.Status.CommandStatus ?? 0) != 0
                    || response.CommunicationData == null || response.CommunicationData.Length <= DeviceTypeIndex)
                {
                    throw new FdtOperationFailedException("The device gave no valid answer to HART command 0.");
                }

                var runtimeInformation = DeviceModel.DtmComponent.RuntimeInformation;
                DeviceTypeIdentity identity = runtimeInformation.GetDeviceType(runtimeInformation.ActiveDeviceType).Identity;
                bool isSameType = response.CommunicationData[ManufacturerIdIndex] == identity.ManufacturerId
                                  && response.CommunicationData[DeviceTypeIndex] == identity.DeviceTypeId;
                if (!isSameType)
                {
                    DeviceModel.DtmComponent.Logger.LogError(this, string.Format("Device type check failed: the device reports manufacturer id {0} and device type {1}, expected {2} and {3}.",
                        response.CommunicationData[ManufacturerIdIndex], response.CommunicationData[DeviceTypeIndex], identity.ManufacturerId, identity.DeviceTypeId));
                }

                operation.SetResult(isSameType ? DeviceTypeCheckResult.Correct : DeviceTypeCheckResult.Incorrect);
            }
            catch (Exception ex)
            {
                DeviceModel.DtmComponent.Logger.LogError(this, ex, "Device type check failed.");
                operation.SetException(ex);
            }
        }
    }
}
