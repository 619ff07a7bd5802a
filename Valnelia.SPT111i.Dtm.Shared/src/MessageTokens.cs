namespace Valnelia.SPT111i.Dtm.Shared
{
    using SydaRio.DtmManager.Globalization;

    /// <summary>
    /// A class that stores tokens used when displaying user messages.
    /// If a message is shown to the user then it should be defined in here.
    /// </summary>
    public static class MessageTokens
    {
        /// <summary>
        /// The reset totalization error.
        /// </summary>
        public static ResourceToken ResetTotalizationError = new ResourceToken(string.Empty, "reset_totalized_value_error_message");

        /// <summary>
        /// The reset totalization error title.
        /// </summary>
        public static ResourceToken ResetTotalizationErrorTitle = new ResourceToken(string.Empty, "reset_totalized_value_error_title");

        /// <summary>
        /// The "Confirm Fix Current" message token.
        /// </summary>
        public static ResourceToken ConfirmFixCurrentMessage = new ResourceToken(string.Empty, "command_fix_current_message");

        /// <summary>
        /// The "Confirm Fix Current" title text token.
        /// </summary>
        public static ResourceToken ConfirmFixCurrentTitle = new ResourceToken(string.Empty, "command_fix_current_title");
    }
}
