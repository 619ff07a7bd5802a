/*
 * Two-valued flag telling a caller whether pending transactions are aborted.
 */
namespace SydaRio.DtmManager.Communication
{
    public enum AbortPendingTransactions
    {
        Yes,
        No
    }
}
