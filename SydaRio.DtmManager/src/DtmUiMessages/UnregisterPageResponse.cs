/*
 * Data contract response deriving from DtmResponseMessage, with no members of its own.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
    [DataContract]
    public class UnregisterPageResponse : DtmResponseMessage
    { }
}
