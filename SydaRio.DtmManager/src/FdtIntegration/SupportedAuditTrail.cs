/*
 * Three levels of audit trail support, declared as a plain enumeration.
 */
namespace SydaRio.DtmManager.FdtIntegration
{
  public enum SupportedAuditTrail
  {
    NotSupported,
    Supported,
    AuditChangesBeforeSendingContinueWithoutAux
  }
}
