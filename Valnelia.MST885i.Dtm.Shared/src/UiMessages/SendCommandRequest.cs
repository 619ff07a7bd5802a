/*
 * A data-contract request that gives the invoke id to its base and adds a command number with
 * optional data bytes; both properties are serialized.
 */
using System;
using Fdt.Dtm;
using SydaRio.DtmManager.DtmUiMessages;

namespace Valnelia.MST885i.Dtm.Shared.UiMessages
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class SendCommandRequest : RequestBase
    {
        // Constructors
        public SendCommandRequest(Guid invokeId, byte commandNumber)
            : this(invokeId, commandNumber, null)
        {
        }
        /// <summary>
        /// Both constructors end here; the array reference is stored without copying, and null
        /// means a command with no data.
        /// </summary>
        public SendCommandRequest(Guid invokeId, byte commandNumber, byte[] commandData)
            : base(invokeId)
        {
            CommandNumber = commandNumber;
            CommandData = commandData;
        }

        // Properties
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte CommandNumber { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] CommandData { get; set; }
    }
}
