namespace Valnelia.MST885i.Dtm.Shared.Codes
{
    /// <summary>
    /// Numbers of the HART commands that the UI pages send on their own (no request data).
    /// </summary>
    public static class ShortAddressCommandCodes
    {
        public const byte SetUpperRangeValue = 36;
        public const byte SetLowerRangeValue = 37;
        public const byte ResetConfigurationChangedFlag = 38;
        public const byte ResetDevice = 42;
        public const byte SetPrimaryVariableZero = 43;
    }
}
