/*
 * Two-valued flag telling whether a transaction should be opened.
 */
namespace SydaRio.DtmManager.FdtIntegration
{
    public enum OpenTransaction
    {
        Yes,
        No,
    }
}
