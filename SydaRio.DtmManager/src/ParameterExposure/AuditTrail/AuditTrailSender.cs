/*
 * Sends a batch of audit trail notifications to the frame application and leaves what goes into
 * the batch to subclasses. SendAuditTrailNotification gets the list from the
 * GetAuditTrailNotifications override. It then passes the list, the translated description and the
 * online flag to the frame's audit trail. The C and T helpers let subclasses wrap strings in
 * resource tokens.
 */
using System.Linq;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Frame.AuditTrail;
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.ParameterExposure.AuditTrail
{
    public abstract class AuditTrailSender
    {
        private readonly bool _isOnlineNotification;
        protected IResourceProvider ResourceProvider { get; private set; }
        private readonly ResourceToken _descriptionToken;
        private readonly IDtmComponent _dtmComponent;

        protected AuditTrailSender(IDtmComponent dtmComponent, IResourceProvider resourceProvider,
            ResourceToken descriptionToken, bool isOnlineNotification)
        {
            _dtmComponent = dtmComponent;
            _descriptionToken = descriptionToken;
            _isOnlineNotification = isOnlineNotification;
            ResourceProvider = resourceProvider;
        }

        /// <summary>
        /// If the override returns null or an empty list, nothing is sent. The description is
        /// translated only when something is sent.
        /// </summary>
        public void SendAuditTrailNotification()
        {
            var auditTrailNotification = GetAuditTrailNotifications();
            if ((auditTrailNotification != null) && auditTrailNotification.Any())
            {
                var description = ResourceProvider.TranslateToken(_descriptionToken);
                _dtmComponent.FrameApplication.AuditTrail.Notify(auditTrailNotification, description,
                   _isOnlineNotification);
            }
        }

        protected abstract Fdt.FdtList<AuditTrailNotification> GetAuditTrailNotifications();

        protected ResourceToken C(string constant)
        {
            return new ResourceToken(constant);
        }

        /// <summary>
        /// Uses string.Empty as the module, so T(x) builds the same token as T(string.Empty, x).
        /// </summary>
        protected ResourceToken T(string token)
        {
            return new ResourceToken(string.Empty, token);
        }

        protected ResourceToken T(string module, string token)
        {
            return new ResourceToken(module, token);
        }
    }
}
