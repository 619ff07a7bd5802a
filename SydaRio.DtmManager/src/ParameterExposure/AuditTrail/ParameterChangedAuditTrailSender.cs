/*
 * Records parameter changes by comparing descriptions captured before an edit with the parameters'
 * current state in the working copy. Each snapshot entry is looked up by name and turned into a
 * fresh description. It is reported as a before/after change notification only when its value or
 * unit differs.
 */
using System.Collections.Generic;
using Fdt;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Frame.AuditTrail;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.ParameterAccess;
using SydaRio.DtmManager.Utils;

namespace SydaRio.DtmManager.ParameterExposure.AuditTrail
{
    public sealed class ParameterChangedAuditTrailSender : AuditTrailSender
    {
        /// <summary>
        /// Snapshot taken by the caller before the change. GetAuditTrailNotifications writes "Null"
        /// into entries with empty values, so the objects in this list are changed in place.
        /// </summary>
        private readonly IList<ParameterDescription> _parameterDescriptionsBeforeChanged;
        private readonly IWorkingCopy _workingCopy;

        public ParameterChangedAuditTrailSender(IWorkingCopy workingCopy,
            IList<ParameterDescription> parameterDescriptions, IDtmComponent dtmComponent,
            IResourceProvider resourceProvider, ResourceToken descriptionToken, bool isOnlineNotification)
            : base(dtmComponent, resourceProvider, descriptionToken, isOnlineNotification)
        {
            _workingCopy = workingCopy;
            _parameterDescriptionsBeforeChanged = parameterDescriptions;
        }

        protected override FdtList<AuditTrailNotification> GetAuditTrailNotifications()
        {
            var auditTrailNotifications = new FdtList<AuditTrailNotification>();
            foreach (var parameterDescription in _parameterDescriptionsBeforeChanged)
            {
                var parameter = _workingCopy.ParameterAccess.GetParameter(parameterDescription.Name);
                // Parameters that the working copy no longer returns are skipped rather than
                // reported.
                if (parameter == null)
                {
                    continue;
                }

                var parameterDescriptionCurrent = parameter.CreateParameterDescription(ResourceProvider);
                if ((parameterDescription.Value == parameterDescriptionCurrent.Value)
                    && (parameterDescription.Unit == parameterDescriptionCurrent.Unit))
                {
                    continue;
                }

                // Empty or null values on either side are replaced by the text "Null" only after
                // the comparison, so a change from "" to "5" is logged as "Null" to "5".
                if (string.IsNullOrEmpty(parameterDescription.Value))
                {
                    parameterDescription.Value = "Null";
                }

                if (string.IsNullOrEmpty(parameterDescriptionCurrent.Value))
                {
                    parameterDescriptionCurrent.Value = "Null";
                }

                auditTrailNotifications.Add(new ParameterChangeNotification(parameterDescription,
                    parameterDescriptionCurrent));
            }

            return auditTrailNotifications;
        }
    }
}
