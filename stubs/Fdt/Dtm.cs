// Stands in for the FDT 2 interfaces and common components (not the real component): namespace Fdt.Dtm,
// the messages that the DTM user interface and the DTM exchange (serialized by data contract) and the
// frame's UI messaging channel.
using System;
using System.Runtime.Serialization;

namespace Fdt.Dtm
{
    /// <summary>Base of the requests a DTM user interface sends to its DTM.</summary>
    [DataContract]
    public abstract class DtmRequestMessage
    {
    }

    /// <summary>Base of the responses a DTM returns for the requests of its user interface.</summary>
    [DataContract]
    public abstract class DtmResponseMessage
    {
    }

    /// <summary>Base of the events a DTM sends to its user interfaces.</summary>
    [DataContract]
    public abstract class DtmEventMessage
    {
    }

    public enum OnlineState { Offline, Connected, Disconnecting, OnlineGateway }

    /// <summary>The status a DTM reads from its device.</summary>
    [DataContract]
    public class DeviceStatus : FdtDatatype<DeviceStatus>
    {
        [DataMember] public byte StatusByte { get; set; }
        [DataMember] public string Descriptor { get; set; }
    }

    /// <summary>
    /// The channel through which a DTM user interface sends its request messages to the DTM (the frame
    /// supplies it) and receives the DTM's events.
    /// </summary>
    public interface IDtmUiMessaging
    {
        IAsyncResult BeginSendMessages(FdtList<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState);
        void CancelSendMessages(IAsyncResult asyncResult);
        FdtList<DtmResponseMessage> EndSendMessages(IAsyncResult asyncResult);
        event Action<FdtList<DtmEventMessage>> DtmSpecificEventOccured;
    }
}
