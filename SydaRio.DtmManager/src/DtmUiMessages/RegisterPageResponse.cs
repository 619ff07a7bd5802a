/*
 * Response type deriving from DtmResponseMessage, with no members of its own.
 */
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
    public class RegisterPageResponse: DtmResponseMessage
    { }
}
