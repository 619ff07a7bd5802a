using System.Runtime.Serialization;
using Fdt.Frame.AuditTrail;

namespace SydaRio.DtmManager.Communication
{
    /// <summary>
    /// Base class for requests that write a value to a parameter.
    /// </summary>
    [DataContract]
    public class ParameterWriteRequest : ParameterRequest
    {
        /// <summary>
        /// Required in the data contract like ParameterId, so a write request without this value
        /// does not deserialize.
        /// </summary>
        [DataMember(IsRequired = true)]
        public ParameterDescription ParameterOriginalValue { get; set; }
    }
}
