using Fdt.Dtm;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.ParameterExposure;

namespace Valnelia.MST885i.Dtm.ParameterExposure
{
    /// <summary>
    /// Handles messages from the offline user interface, created for function id 5 by the user
    /// interface connector.
    /// </summary>
    public class OfflineUiMessageHandler : OfflineUiMessageHandlerBase
    {
        /// <summary>
        /// Initialize an instance of the <see cref="OfflineUiMessageHandler"/> class.
        /// </summary>
        public OfflineUiMessageHandler(DeviceModelBase deviceModel)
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
            // No offline-specific messages exist, so every request goes to the base handler.
            return base.ProcessRequest(request, progressCallback);
        }
    }
}
