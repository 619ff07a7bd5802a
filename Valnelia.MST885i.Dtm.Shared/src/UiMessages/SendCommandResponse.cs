using Fdt.Communication.Hart;
using Fdt.Dtm;
using Valnelia.MST885i.Dtm.Shared.HartObjects;

namespace Valnelia.MST885i.Dtm.Shared.UiMessages
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class SendCommandResponse : DtmResponseMessage
    {
        // Constructor
        public SendCommandResponse(HartTransactionResponse hartResponse)
        {
            // With no response or status, ResponseCode stays 0 and the other properties keep their
            // defaults.
            if (hartResponse != null && hartResponse.Status != null)
            {
                // Extract response code
                ResponseCode = (byte)hartResponse.Status.CommandStatus;

                if (hartResponse.Status.CommunicationStatus != null)
                {
                    // The high bit flags that the byte is a communication error; masking it off
                    // leaves the individual error bits for the enum.
                    var commStatus = hartResponse.Status.CommunicationStatus & 127; // mask off the high bit
                    CommunicationStatus = (CommunicationStatusEnum)(byte)(commStatus);
                }

                DeviceStatus =
                    (DeviceStatusEnum)(byte)(hartResponse.Status.DeviceStatus);

                CommandResponseData = hartResponse.CommunicationData;
            }
        }

        // Properties
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte? ResponseCode { get; set; } = 0;

        /// <summary>
        /// DeviceStatus and CommandResponseData are serialized with the response, since the UI
        /// pages read them; CommunicationStatus carries no DataMember and stays on the DTM side.
        /// </summary>
        public CommunicationStatusEnum? CommunicationStatus { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DeviceStatusEnum DeviceStatus { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] CommandResponseData { get; set; }
    }
}
