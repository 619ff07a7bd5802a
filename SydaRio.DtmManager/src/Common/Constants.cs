/*
 * Shares one mutable static wait timeout, initially 500, across the code.
 */
namespace SydaRio.DtmManager.Common
{
    public class Constants
    {
        public Constants()
        {
        }

        public static int WaitForSyncOperationTimeout = 500;
    }
}
