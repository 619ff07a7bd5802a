using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Communication
{
    /// <summary>
    /// Base class for requests read variable values.
    /// </summary>
    [DataContract]
    public class ParameterReadRequest : ParameterRequest
    {
    }
}
