/*
 * Handles messages from the online user interface. A SendCommandRequest becomes a single HART
 * transaction carrying its command number and optional data. That transaction is sent through the
 * device model's communication provider, and the reply is wrapped in a SendCommandResponse. Every
 * other request goes to the base handler. The send begins and then at once ends the communication
 * request with the same handle, and only the first entry of the returned list is used.
 */
using System;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Dtm;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.ParameterExposure;
using Valnelia.MST885i.Dtm.Shared.UiMessages;

namespace Valnelia.MST885i.Dtm.ParameterExposure
{
    public class OnlineUiMessageHandler : OnlineUiMessageHandlerBase
    {
        /// <summary>
        /// Initialize an instance of the <see cref="OnlineUiMessageHandler"/> class.
        /// </summary>
        public OnlineUiMessageHandler(DeviceModelBase deviceModel)
            : base(deviceModel)
        {
        }

        /// <summary>
        /// Forwards the <see cref="DtmRequestMessage"/> to the internal methods.
        /// </summary>
        /// <param name="request">The <see cref="DtmRequestMessage"/>.</param>
        /// <param name="progressCallback">Optional progress callback method.</param>
        /// <returns>The <see cref="DtmResponseMessage"/>.</returns>
        protected override DtmResponseMessage ProcessRequest(DtmRequestMessage request, Fdt.ProgressCallback<Fdt.FdtList<DtmResponseMessage>> progressCallback)
        {
            // This test runs before the base handler, so command requests never reach the generic
            // handling.
            if (request is SendCommandRequest)
            {
                return this.HandleSendCommandRequest(request as SendCommandRequest);
            }

            return base.ProcessRequest(request, progressCallback);
        }

        #region call backs for provided requests/responses
        private DtmResponseMessage HandleSendCommandRequest(SendCommandRequest request)
        {
            // The list always holds exactly one transaction, which is why SendHartCommand reads
            // only index 0 of the result.
            var requestList = this.CreateSendCommandTransactionRequest(request.CommandNumber, request.CommandData);
            // A failed send yields null, and that null goes into the response unchanged.
            return new SendCommandResponse(this.SendHartCommand(requestList));
        }

        private FdtList<TransactionRequest> CreateSendCommandTransactionRequest(byte commandNumber, byte[] commandData)
        {
            var requestList = new FdtList<TransactionRequest>();

            var command = new HartTransactionRequest(commandNumber);
            // Null data is skipped rather than assigned, leaving the request's own
            // CommunicationData as it was.
            if (commandData != null)
            {
                command.CommunicationData = commandData;
            }
            requestList.Add(command);

            return requestList;
        }

        private HartTransactionResponse SendHartCommand(FdtList<TransactionRequest> hartCommandRequest)
        {
            try
            {
                // No callback or state is passed, so the result is collected synchronously by the
                // End call below.
                var ar = this.DeviceModel.CommunicationProvider.BeginCommunicationRequest(hartCommandRequest, this.CommunicationReference, null, null, null);
                // If the first entry is not a HartTransactionResponse, the cast gives null.
                var result = this.DeviceModel?.CommunicationProvider?.EndCommunicationRequest(ar)?[0] as HartTransactionResponse;
                return result;
            }
            catch (Exception)
            {
                // Any exception during the begin, end or cast becomes a null response.
                return null;
            }
        }
        #endregion
    }
}
