/*
 * Builds the audit trail notification for a function's start, holding the function name and the
 * descriptor token translated by the resource provider; the name, token and provider come from the
 * base senders.
 */
using Fdt;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Frame.AuditTrail;
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.ParameterExposure.AuditTrail
{
    public sealed class FunctionStartAuditTrailSender : FunctionAuditTrailSender
    {
        /// <summary>
        /// The description token goes to the base sender and also becomes the initial
        /// DescriptorToken.
        /// </summary>
        public FunctionStartAuditTrailSender(string name, IDtmComponent dtmComponent, IResourceProvider resourceProvider,
            ResourceToken descriptionToken, bool isOnlineNotification)
            : base(name, dtmComponent, resourceProvider, descriptionToken, isOnlineNotification)
        {
        }

        /// <summary>
        /// Always sends exactly one start notification with the function name and translated
        /// descriptor.
        /// </summary>
        protected override FdtList<AuditTrailNotification> GetAuditTrailNotifications()
        {
            var auditTrailNotifications = new FdtList<AuditTrailNotification>();
            // Translation happens on each call, so a DescriptorToken set after construction
            // replaces the constructor's token here.
            FunctionStartNotification functionStartNotification = new FunctionStartNotification(Name)
                {Descriptor = ResourceProvider.TranslateToken(DescriptorToken)};
            auditTrailNotifications.Add(functionStartNotification);
            return auditTrailNotifications;
        }
    }
}
