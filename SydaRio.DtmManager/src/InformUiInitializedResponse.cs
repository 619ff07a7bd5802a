using System.Runtime.Serialization;
using Fdt.Dtm;
using Fdt.Frame.Storage;

namespace SydaRio.DtmManager
{
    /// <summary>
    /// Is returned when UI was initialized.
    /// </summary>
    [DataContract]
    public class InformUiInitializedResponse : DtmResponseMessage
    {
    }
}
