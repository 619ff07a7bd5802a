/*
 * Defines a serializable base for parameter requests that requires a ParameterId. ToString returns
 * the runtime type name and the id, or "(null)" when no id is set.
 */
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Communication
{
    /// <summary>
    /// Base class for CSI parameter requests.
    /// </summary>
    [DataContract]
    public abstract class ParameterRequest
    {
        [DataMember(IsRequired = true)]
        public string ParameterId { get; set; }

        public override string ToString()
        {
            return GetType().Name + " {" + (ParameterId ?? "(null)") + "}";
        }
    }
}
