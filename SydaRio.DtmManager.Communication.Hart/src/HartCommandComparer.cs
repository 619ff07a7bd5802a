namespace SydaRio.DtmManager.Communication.Hart
{
    /// <summary>
    /// Static class to compare HART Commands
    /// </summary>
    public static class HartCommandComparer
    {
        /// <summary>
        /// Compare whether two HartCommands are same.
        /// </summary>
        /// <param name="hartCommand1">The HartCommand 1.</param>
        /// <param name="hartCommand2">The HartCommand 2.</param>
        /// <returns>true if same; Otherwise false.</returns>
        public static bool IsSameCommand(HartCommand hartCommand1, HartCommand hartCommand2)
        {
            // if Reference to the object is to same object
            if (hartCommand1 == hartCommand2)
            {
                // Reference equality also covers both arguments being null, so two nulls count as
                // the same command.
                return true;
            }

            // Past the reference check, only one side can be null here.
            if (hartCommand1 == null || hartCommand2 == null)
            {
                return false;
            }

            // if Command Numbers are not same
            if (hartCommand1.CommandNumber != hartCommand2.CommandNumber)
            {
                return false;
            }

            // if Command Type is not same. Read, Write or Operation
            if (hartCommand1.CommandType != hartCommand2.CommandType)
            {
                return false;
            }

            // if Transaction Id's are not same.
            // Transaction Id has default value as 0
            if (hartCommand1.TransactionId != hartCommand2.TransactionId)
            {
                return false;
            }

            return true;
        }
    }
}
