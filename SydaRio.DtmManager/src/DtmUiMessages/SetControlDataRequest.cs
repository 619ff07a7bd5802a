/*
 * Request carrying a page id, a ParameterLookingInfo and a ParameterUiInfo value; the invoke id is
 * stored by RequestBase.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{
    [DataContract]
    public class SetControlDataRequest : RequestBase
    {
        public SetControlDataRequest(Guid invokeId)
            : base(invokeId)
        { }

        [DataMember]
        public string PageId { get; set; }

        [DataMember]
        public ParameterLookingInfo ParameterLooking { get; set; }

        [DataMember]
        public ParameterUiInfo Value { get; set; }
    }
}
