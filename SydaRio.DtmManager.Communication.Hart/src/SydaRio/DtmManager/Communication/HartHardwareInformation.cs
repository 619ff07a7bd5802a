/*
 * Scans for the HART device reached through the device model's communication provider. It opens a
 * connection, sends one command 0 transaction request, decodes the reply into a HartDeviceScanInfo
 * and closes the connection again. HardwareScan runs these steps in that order and reports 0 and
 * 100 percent progress around them, forwarding communication progress in between. Failures while
 * connecting or communicating are logged, the connection is closed and the exception is set on the
 * operation; HardwareScan then returns early instead of setting a result. A reply carrying
 * communication errors yields a null scan result.
 */
using System;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Hart;
using Fdt.Dtm.Network;
using Fdt.Dtm.Network.Hart;
using Fdt.Hart;
using SydaRio.DtmManager.Communication.Hart;
using SydaRio.DtmManager.FdtIntegration;

namespace SydaRio.DtmManager.Communication
{
	/// <summary>
	/// Every connection, log entry and address lookup goes through DeviceModel, and instances are
	/// created only through derived types because the constructor is protected.
	/// </summary>
	public class HartHardwareInformation : HardwareInformationBase
	{
		/// <summary>
		/// Set only by the constructor, so it stays the same model for the whole lifetime of the
		/// object.
		/// </summary>
		protected DeviceModelBase DeviceModel { get; private set; }

		/// <summary>
		/// Passes the model's component DTM operation to the base, so deviceModel and its
		/// DtmComponent must not be null.
		/// </summary>
		protected HartHardwareInformation(DeviceModelBase deviceModel, DtmOperationExecutionType operationExecutionType)
			: base(deviceModel.DtmComponent.DtmOperation, operationExecutionType)
		{
			this.DeviceModel = deviceModel;
		}

        protected override void HardwareScan(ManualDtmOperation<DeviceScanInfo> operation, DtmOperationCancellationToken cancellationToken, Guid protocolId, ProgressCallback progressCallback)
        {
            this.HardwareScanProgress(new ProgressInfo(0), progressCallback);

            Guid communicationReference = this.GetConnection(operation, cancellationToken);
            // If the operation is already completed, for example after HandleException set an
            // exception, the scan stops here without a result.
            if (operation.IsCompleted)
            {
                return;
            }

            DeviceScanInfo deviceScanInfo = this.GetHardwareScanResult(operation, communicationReference, cancellationToken, protocolId, progressCallback);
            // Called on success and failure alike; CloseConnection ignores Guid.Empty and only
            // logs close errors, so closing again after HandleException does not throw.
            this.CloseConnection(communicationReference);
            if (operation.IsCompleted)
            {
                return;
            }

            this.HardwareScanProgress(new ProgressInfo(100), progressCallback);
            // deviceScanInfo is null when the reply reported a communication error, and that null
            // becomes the result meaning no device was found.
            operation.SetResult(deviceScanInfo);
        }

        private Guid GetConnection(ManualDtmOperation<DeviceScanInfo> operation, DtmOperationCancellationToken cancellationToken)
        {
            Guid communicationReference = Guid.Empty;
            try
            {
                // The cancellation exception is thrown inside the try, so it is logged and set on
                // the operation exactly like a connection failure.
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // The Begin and End calls are made back to back, so this method waits for the
                // connection instead of running asynchronously.
                IAsyncResult resultGetConnection = this.DeviceModel.CommunicationProvider.BeginGetConnection(null, null);
                communicationReference = this.DeviceModel.CommunicationProvider.EndGetConnection(resultGetConnection);
            }
            catch (Exception exception)
            {
                this.DeviceModel.DtmComponent.Logger.LogError(this, exception, "Failed to connect to device.");
                // communicationReference is still Guid.Empty when the End call threw, so
                // HandleException has no connection to close.
                this.HandleException(operation, communicationReference, exception);
            }

            return communicationReference;
        }

        private DeviceScanInfo GetHardwareScanResult(ManualDtmOperation<DeviceScanInfo> operation, Guid communicationReference, DtmOperationCancellationToken cancellationToken, Guid protocolId, ProgressCallback progressCallback)
        {
            DeviceScanInfo deviceScanInfo = null;
            try
            {
                FdtList<Fdt.Communication.TransactionRequest> hartTransactionRequests = this.CreateHardwareScanRequests(protocolId);

                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Progress reported by the provider is routed through CommunicationProgress to the
                // caller's callback.
                IAsyncResult resultComm = this.DeviceModel.CommunicationProvider.BeginCommunicationRequest(hartTransactionRequests, communicationReference, delegate(ProgressInfo<FdtList<Fdt.Communication.TransactionResponse>> progressInfo, object state)
                                                                                                                                                                           {
                                                                                                                                                                               this.
                                                                                                                                                                                   CommunicationProgress
                                                                                                                                                                                   (progressInfo, progressCallback, state);
                                                                                                                                                                           }, null, null);

                FdtList<Fdt.Communication.TransactionResponse> hartTransactionResponses = this.DeviceModel.CommunicationProvider.EndCommunicationRequest(resultComm);
                // Exceptions from mapping, such as a null response list or a response of the wrong
                // type, are caught below and handled like communication failures.
                deviceScanInfo = this.MapResponsesToDeviceScanInfo(protocolId, hartTransactionResponses);
            }
            catch (Exception exception)
            {
                this.DeviceModel.DtmComponent.Logger.LogError(this, exception, "Failed to communicate with device.");
                this.HandleException(operation, communicationReference, exception);
            }

            return deviceScanInfo;
        }

        private void CloseConnection(Guid communicationReference)
        {
            // Guid.Empty marks a connection that was never opened, so nothing is sent to the
            // provider.
            if (communicationReference != Guid.Empty)
            {
                try
                {
                    // Any error while closing is only logged, so the scan result or the exception
                    // already set on the operation is kept.
                    ManualDtmOperation operation = this.DeviceModel.CommunicationProvider.BeginCloseConnection(communicationReference, null, AbortPendingTransactions.Yes);
                    this.DeviceModel.CommunicationProvider.EndCloseConnection(operation);
                }
                catch (Exception exception)
                {
                    this.DeviceModel.DtmComponent.Logger.LogError(this, exception, "Failed to close the connection.");
                }
            }
        }

        private void CommunicationProgress(ProgressInfo<FdtList<Fdt.Communication.TransactionResponse>> progressInfo, ProgressCallback progressCallback, object asyncState)
        {
            // Copies the percentage and message of the typed progress into a plain ProgressInfo
            // before forwarding it.
            ProgressInfo copyProgress = new ProgressInfo(progressInfo.PercentComplete);
            copyProgress.Message =  progressInfo.Message;
            
            this.HardwareScanProgress(copyProgress, progressCallback);
        }

        private void HardwareScanProgress(ProgressInfo progressInfo, ProgressCallback progressCallback)
        {
            if (progressCallback != null)
            {
                // A new ProgressInfo with only the percentage is passed with a null state; without
                // a callback, progress is dropped.
                progressCallback(new ProgressInfo(progressInfo.PercentComplete), null);
            }
        }

        private void HandleException(ManualDtmOperation<DeviceScanInfo> operation, Guid communicationReference, Exception exception)
        {
            // The connection is closed before the exception is set, and a null operation only gets
            // the close.
            this.CloseConnection(communicationReference);

            if (operation != null)
            {
                operation.SetException(exception);
            }
        }

        private FdtList<Fdt.Communication.TransactionRequest> CreateHardwareScanRequests(Guid protocolId)
        {
            // The constructor argument 0 selects the command whose reply
            // MapResponsesToDeviceScanInfo decodes; a fresh Guid string gives the request a unique
            // Id.
            HartTransactionRequest readUniqueIdentifierResponse = new HartTransactionRequest(0)
                                                                  {
                                                                      Id = Guid.NewGuid().ToString()
                                                                  };

            FdtList<Fdt.Communication.TransactionRequest> hartTransactionRequests = new FdtList<Fdt.Communication.TransactionRequest>();
            hartTransactionRequests.Add(readUniqueIdentifierResponse);

            return hartTransactionRequests;
        }

        private DeviceScanInfo MapResponsesToDeviceScanInfo(Guid protocolId, FdtList<Fdt.Communication.TransactionResponse> responses)
		{
			if (responses == null)
			{
				throw new ArgumentNullException("responses");
			}
            
		    // Only the first response is read, matching the single request that was sent.
		    HartTransactionResponse hartTransactionResponse = responses[0] as HartTransactionResponse;
			if (hartTransactionResponse == null)
			{
				throw new ArgumentNullException("hartTransactionResponses");
			}

            // if the DTM is not active, device response is not received, assume no device
            if (IsCommunicationErrorResponse(hartTransactionResponse))
            {
                return null;
            }

			// The offsets below are bit offsets into CommunicationData, so byte n starts at bit
			// 8n; offset 72, for example, is byte 9.
			byte[] commandData = hartTransactionResponse.CommunicationData;

			HartDeviceAddress deviceAddress = this.GetDeviceAddress(protocolId);

			// The command 0 reply: bytes 1, 2, 3, 4 and 6 hold manufacturer, device type, preambles,
			// HART major revision and software revision, and bytes 9 to 11 the device id.
			int manufacturerIdCode = (int)HartBusMappingConverters.ExtractUnsignedInteger(commandData, 8, 8);
			int deviceType = (int)HartBusMappingConverters.ExtractUnsignedInteger(commandData, 16, 8);
			// Reading 24 bits returns three big-endian bytes that are swapped and zero-extended,
			// so bytes 0x12 0x34 0x56 give 0x123456.
			int deviceId = (int)HartBusMappingConverters.ExtractUnsignedInteger(commandData, 72, 24);

			int minPreambles = (int)HartBusMappingConverters.ExtractUnsignedInteger(commandData, 24, 8);
			int hartMajorRevision = (int)HartBusMappingConverters.ExtractUnsignedInteger(commandData, 32, 8);
			int softwareRevision = (int)HartBusMappingConverters.ExtractUnsignedInteger(commandData, 48, 8);
			// Byte 7: its top 5 bits (bit offset 56) hold the hardware revision; the low 3 bits
			// are the physical signaling code.
			int hardwareRevision = (int)HartBusMappingConverters.ExtractUnsignedInteger(commandData, 56, 5);
			// Byte 8 is read whole and handed to the scan info as its flags value.
			int flag = (int)HartBusMappingConverters.ExtractUnsignedInteger(commandData, 64, 8);

			// The physical layer is always reported as FSK; it is not decoded from the reply.
			PhysicalLayer layer = HartInfo.CreatePhysicalLayerFsk();

			return new DeviceScanInfo<HartDeviceScanInfo>(
				new HartDeviceScanInfo(protocolId, deviceAddress, deviceId, manufacturerIdCode, deviceType, hartMajorRevision, softwareRevision, hardwareRevision, 0, minPreambles, flag, layer, null));
		}

        private bool IsCommunicationErrorResponse(HartTransactionResponse hartTransactionResponse)
        {
            // The HART-DTM can be inactive if no port is assigned.
            // In that case the the response status should be error
            if (hartTransactionResponse.ErrorInformation != null)
            {
                return true;
            }

            // A non-null communication status also counts as a failed exchange, so the reply data
            // is not decoded.
            if (hartTransactionResponse.Status.CommunicationStatus != null)
            {
                return true;
            }

            return false;
        }

		private HartDeviceAddress GetDeviceAddress(Guid protocolId)
		{
		    // Only the first address registered for protocolId is used, and null is returned when
		    // it is not a DeviceAddress<HartDeviceAddress>.
		    DeviceAddress<HartDeviceAddress> deviceAddress = this.DeviceModel.NetworkData.GetAddressInfo(protocolId).DeviceAddresses[0] as DeviceAddress<HartDeviceAddress>;
			if (deviceAddress != null)
			{
				return deviceAddress.ProtocolSpecificDeviceAddress;
			}

			return null;
		}        
	}
}
