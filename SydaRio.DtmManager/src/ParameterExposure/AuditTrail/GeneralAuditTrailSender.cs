/*
 * Sends one general notification with a free-text message and the translated descriptor through
 * the base class's send path.
 */
using Fdt;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Frame.AuditTrail;
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.ParameterExposure.AuditTrail
{
    public sealed class GeneralAuditTrailSender : AuditTrailSender
    {
        /// <summary>
        /// The constructor does not set this token, unlike in the function senders, so it stays
        /// null unless the caller assigns it before sending. Its translation becomes the
        /// notification's Descriptor.
        /// </summary>
        public ResourceToken DescriptorToken { get; set; }

        private readonly string _message;

        public GeneralAuditTrailSender(string message,
            IDtmComponent dtmComponent, IResourceProvider resourceProvider, ResourceToken descriptionToken,
            bool isOnlineNotification) : base(dtmComponent, resourceProvider, descriptionToken, isOnlineNotification)
        {
            _message = message;
        }

        protected override FdtList<AuditTrailNotification> GetAuditTrailNotifications()
        {
            var auditTrailNotifications = new FdtList<AuditTrailNotification>();
            GeneralNotification generalNotification = new GeneralNotification(_message) {Descriptor = ResourceProvider.TranslateToken(DescriptorToken)};
            auditTrailNotifications.Add(generalNotification);
            return auditTrailNotifications;
        }
    }
}
