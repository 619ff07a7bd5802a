/*
 * Request naming a page by PageId; the invoke id is passed to RequestBase, which stores it.
 */
using System;
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
    [DataContract]
    public class RegisterPageRequest: RequestBase
    {
        public RegisterPageRequest(Guid invokeId)
            :base(invokeId)
        { }

        [DataMember]
        public string PageId { get; set; }
    }
}
