/*
 * Per-transaction progress state: the overall percent reported so far and the baseline of finished
 * parent rounds.
 */
namespace SydaRio.DtmManager.Communication.Gateway;

public class GatewayTransactionPercent
{
    public int PercentOfAllChildTransactions
    {
        get;
        set;
    }

    public int PercentOfCompletedParentTransactionGroups
    {
        get;
        set;
    }
}
