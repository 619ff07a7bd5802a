/*
 * Reports the end of a function run as a single function-end notification with the function name,
 * its result state and the translated descriptor. For a failed run, FailureInfo must be set before
 * SendAuditTrailNotification, or nothing is sent.
 */
using Fdt;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Frame.AuditTrail;
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.ParameterExposure.AuditTrail
{
    public sealed class FunctionEndAuditTrailSender : FunctionAuditTrailSender
    {
        private readonly FunctionExecutionResultState _executionResult;

        public string FailureInfo { get; set; }

        public FunctionEndAuditTrailSender(string name, FunctionExecutionResultState executionResult,
            IDtmComponent dtmComponent, IResourceProvider resourceProvider, ResourceToken descriptionToken,
            bool isOnlineNotification)
            : base(name, dtmComponent, resourceProvider, descriptionToken, isOnlineNotification)
        {
            _executionResult = executionResult;
        }

        protected override FdtList<AuditTrailNotification> GetAuditTrailNotifications()
        {
            var auditTrailNotifications = new FdtList<AuditTrailNotification>();
            FunctionEndNotification functionEndNotification = new FunctionEndNotification(Name, _executionResult) {Descriptor = ResourceProvider.TranslateToken(DescriptorToken)};

            // For a failed result with empty FailureInfo, the method returns null, which the base
            // class treats as nothing to send. Other result states ignore FailureInfo.
            if (_executionResult == FunctionExecutionResultState.Failed)
            {
                if (string.IsNullOrEmpty(FailureInfo))
                {
                    return null;
                }

                functionEndNotification.FailureInfo = FailureInfo;
            }

            auditTrailNotifications.Add(functionEndNotification);
            return auditTrailNotifications;
        }
    }
}
