namespace Valnelia.SPT111i.Dtm.Shared.UiMessages
{
    using System;
    using System.Runtime.Serialization;
    using SydaRio.DtmManager.DtmUiMessages;

    /// <summary>
    /// Represents the request to send a command
    /// </summary>
    [DataContract]
    public class SendCommandRequest : RequestBase
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SendCommandRequest"/> class
        /// </summary>
        /// <param name="invokeId">The id of this request</param>
        /// <param name="commandNumber">The command number to send</param>
        public SendCommandRequest(Guid invokeId, byte commandNumber)
            : this(invokeId, commandNumber, null)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="SendCommandRequest"/> class
        /// </summary>
        /// <param name="invokeId">The id of this request</param>
        /// <param name="commandNumber">The command number to send</param>
        /// <param name="commandData">The command specific data</param>
        public SendCommandRequest(Guid invokeId, byte commandNumber, byte[] commandData)
            : base(invokeId)
        {
            // CommandData stays null when the two-argument constructor is used, so receivers must
            // handle null as well as an empty array.
            this.CommandNumber = commandNumber;
            // The array is stored by reference, so changing the caller's array later also changes
            // what this request carries.
            this.CommandData = commandData;
        }

        /// <summary>
        /// Gets the command number to execute
        /// </summary>
        [DataMember]
        public byte CommandNumber { get; set; }

        /// <summary>
        /// Gets the command specific data bytes
        /// </summary>
        [DataMember]
        public byte[] CommandData { get; set; }
    }
}
