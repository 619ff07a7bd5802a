/*
 * Request naming a page by PageId, built like RegisterPageRequest, with the invoke id stored by
 * RequestBase.
 */
using System;
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
    [DataContract]
    public class UnregisterPageRequest: RequestBase
    {
        public UnregisterPageRequest(Guid invokeId)
            :base(invokeId)
        { }

        [DataMember]
        public string PageId { get; set; }
    }
}
