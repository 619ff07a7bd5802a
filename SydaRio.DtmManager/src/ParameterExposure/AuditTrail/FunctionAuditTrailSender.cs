/*
 * Base for senders that describe a single function. It keeps the function name for subclasses and
 * starts DescriptorToken equal to the description token, so descriptor and description match
 * unless a caller replaces DescriptorToken.
 */
using Fdt.Dtm.CommonComponent.Contract;
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.ParameterExposure.AuditTrail
{
    public abstract class FunctionAuditTrailSender : AuditTrailSender
    {
        protected string Name { get; private set; }

        public ResourceToken DescriptorToken { get; set; }

        protected FunctionAuditTrailSender(string name, IDtmComponent dtmComponent, IResourceProvider resourceProvider, ResourceToken descriptionToken, bool isOnlineNotification) : base(dtmComponent, resourceProvider, descriptionToken, isOnlineNotification)
        {
            Name = name;
            DescriptorToken = descriptionToken;
        }
    }
}
