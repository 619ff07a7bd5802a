/*
 * Response that returns a ParameterLookingInfo as its only serialized member.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
    [DataContract]
    public class SetControlDataResponse : DtmResponseMessage
    {
        [DataMember]
        public ParameterLookingInfo ParameterLooking { get; set; }
    }
}
