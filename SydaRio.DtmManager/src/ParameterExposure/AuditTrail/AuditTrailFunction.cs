/*
 * Pairs a function identifier with a flag marking its audit trail entry as an online notification;
 * only this assembly can construct one.
 */
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.ParameterExposure.AuditTrail
{
    public class AuditTrailFunction
    {
        internal AuditTrailFunction(int functionId, bool isOnlineNotification)
        {
            FunctionId = functionId;
            IsOnlineNotification = isOnlineNotification;
        }

        public int FunctionId { get; set; }

        public bool IsOnlineNotification { get; set; }

    }
}
