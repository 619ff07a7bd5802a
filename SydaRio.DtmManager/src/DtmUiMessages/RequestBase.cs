/*
 * Base for the UI request messages: the constructor stores the caller's invoke id in the
 * serialized InvokeId property.
 */
using System;
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
    [DataContract]
    public abstract class RequestBase: DtmRequestMessage
    {
        protected RequestBase(Guid invokeId)
        {
            this.InvokeId = invokeId;
        }

        [DataMember]
        public Guid InvokeId { get; set; }
    }
}
