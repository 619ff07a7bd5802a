// Stands in for the FDT frame's HART communication channel (not a real HART modem or multiplexer): the parent
// channel that the DTM connects through, which hands each HART transaction to the simulated device.
using System;
using System.Collections.Generic;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

namespace Frame
{
    public class HartChannel : IParentCommunicationChannel, IParentCommunication
    {
        private readonly IDtmOperationController _controller;
        private Guid _connection;

        public HartChannel(SimulatedDevice device, IDtmOperationController controller)
        {
            Device = device;
            _controller = controller;
        }

        public SimulatedDevice Device { get; }

        /// <summary>False while no device answers on the channel.</summary>
        public bool DeviceConnected { get; set; } = true;

        public bool IsConnected => _connection != Guid.Empty;

        public DeviceTypeCheckResult? DeviceTypeCheckResult { get; set; }

        public IParentCommunication Communication => this;

        public IAsyncResult BeginConnect(ConnectRequest request, AbortCallback abortCallback, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            return Run("Connect", () =>
            {
                // Nothing in the connect request is read: every connect reaches the one simulated
                // device and replaces any earlier reference, whereas a real HART channel connects
                // to the device at the address the request names.
                _connection = Guid.NewGuid();
                return new ConnectResponse(_connection);
            }, callback, asyncState);
        }

        public void CancelConnect(IAsyncResult asyncResult)
        {
            ((DtmOperation)asyncResult).Cancel();
        }

        public ConnectResponse EndConnect(IAsyncResult asyncResult) => DtmOperation<ConnectResponse>.End(asyncResult);

        public IAsyncResult BeginCommunicationRequest(FdtList<TransactionRequest> requests, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress, AsyncCallback callback, object asyncState)
        {
            return Run("CommunicationRequest", () =>
            {
                var responses = new FdtList<TransactionResponse>();
                foreach (HartTransactionRequest request in requests)
                {
                    var response = new HartTransactionResponse(request.CommandNumber) { Id = request.Id };
                    if (communicationReference != _connection || !DeviceConnected)
                    {
                        response.ErrorInformation = new CommunicationError(
                            DeviceConnected ? CommunicationErrors.E_InvalidCommunicationReference : CommunicationErrors.E_Timeout, "No answer from the device.");
                    }
                    else
                    {
                        response.CommunicationData = Device.Answer(request.CommandNumber, request.CommunicationData, out byte code, out byte status);
                        response.Status.CommandStatus = code;
                        response.Status.DeviceStatus = status;
                    }
                    responses.Add(response);
                }
                return responses;
            }, callback, asyncState);
        }

        public void CancelCommunicationRequest(IAsyncResult asyncResult)
        {
            ((DtmOperation)asyncResult).Cancel();
        }

        public FdtList<TransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult) => DtmOperation<FdtList<TransactionResponse>>.End(asyncResult);

        public IAsyncResult BeginDisconnect(DisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            return Run("Disconnect", () =>
            {
                _connection = Guid.Empty;
                return new DisconnectResponse(request.CommunicationReference);
            }, callback, asyncState);
        }

        public DisconnectResponse EndDisconnect(IAsyncResult asyncResult) => DtmOperation<DisconnectResponse>.End(asyncResult);

        public void SetDeviceTypeCheckResult(DeviceTypeCheckResult deviceTypeCheckResult)
        {
            DeviceTypeCheckResult = deviceTypeCheckResult;
        }

        private IAsyncResult Run<T>(string name, Func<T> work, AsyncCallback callback, object asyncState)
        {
            var operation = new DtmOperation<T>(name, (context, token) => work(), callback, asyncState);
            _controller.Start(operation, DtmOperationExecutionType.Asynchronous);
            return operation;
        }
    }
}
