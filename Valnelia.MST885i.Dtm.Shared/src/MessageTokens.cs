/*
 * Declares two resource tokens, the message and the title for confirming the fix-current command,
 * each built from an empty first argument and a key.
 */
using SydaRio.DtmManager.Globalization;

namespace Valnelia.MST885i.Dtm.Shared
{
    public static class MessageTokens
    {
        public static ResourceToken ConfirmFixCurrentMessage = new ResourceToken("", "command_fix_current_message");
        public static ResourceToken ConfirmFixCurrentTitle = new ResourceToken("", "command_fix_current_title");
    }
}
