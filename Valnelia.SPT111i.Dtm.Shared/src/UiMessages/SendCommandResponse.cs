namespace Valnelia.SPT111i.Dtm.Shared.UiMessages
{
    using System.Runtime.Serialization;
    using Fdt.Communication.Hart;
    using Fdt.Dtm;
    using global::Valnelia.SPT111i.Dtm.Shared.HartObjects;

    /// <summary>
    /// Represents the response to sending a command
    /// </summary>
    [DataContract]
    public class SendCommandResponse : DtmResponseMessage
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SendCommandResponse"/> class
        /// </summary>
        /// <param name="hartResponse">The hart transaction executed on the device gateway</param>
        public SendCommandResponse(HartTransactionResponse hartResponse)
        {
            // With a null response or status, ResponseCode keeps its default of 0,
            // CommunicationStatus stays null and CommandResponseData stays null.
            if (hartResponse != null && hartResponse.Status != null)
            {
                this.ResponseCode = (byte)hartResponse.Status.CommandStatus;
                if (hartResponse.Status.CommunicationStatus != null)
                {
                    // The mask clears bit 7 before the value is cast to the enum.
                    this.CommunicationStatus = (CommunicationStatusEnum)(0x7f & (byte)hartResponse.Status.CommunicationStatus);
                }

                this.DeviceStatus = (DeviceStatusEnum)(byte)hartResponse.Status.DeviceStatus;
                // DeviceStatus and CommandResponseData go with ResponseCode through DataContract
                // serialization, since the UI pages read them; CommunicationStatus stays local.
                this.CommandResponseData = hartResponse.CommunicationData;
            }
        }

        /// <summary>
        /// Gets or sets the HART CommunicationStatus
        /// </summary>
        public CommunicationStatusEnum? CommunicationStatus { get; set; }

        /// <summary>
        /// Gets or sets the HART DeviceStatus
        /// </summary>
        [DataMember]
        public DeviceStatusEnum DeviceStatus { get; set; }

        /// <summary>
        /// Gets or sets the byte response from providing a command to the device
        /// </summary>
        [DataMember]
        public byte[] CommandResponseData { get; set; }

        /// <summary>
        /// Gets or sets the HART ResponseCode
        /// </summary>
        [DataMember]
        public byte? ResponseCode { get; set; } = default(byte);
    }
}
