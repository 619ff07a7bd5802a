/*
 * Serializable record of one parameter's id, value and type name for logging; the overloads take
 * the type name explicitly or from the value's runtime type.
 */
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Communication.BusMapping.Logging
{
    [DataContract]
    public class ParameterData
    {
        /// <summary>
        /// The value stays null here, so only the id and declared type are logged.
        /// </summary>
        public ParameterData(string parameterId, string dataTypeName)
            : this(parameterId, parameterValue: null, dataTypeName: dataTypeName)
        {
        }

        /// <summary>
        /// parameterValue must not be null, since GetType() is called on it; an int value, for
        /// example, gives the type name Int32.
        /// </summary>
        public ParameterData(string parameterId, object parameterValue)
            : this(parameterId, parameterValue, parameterValue.GetType().Name)
        {
        }

        public ParameterData(string parameterId, object parameterValue, string dataTypeName)
        {
            this.ParameterId = parameterId;
            this.ParameterValue = parameterValue;
            this.DataTypeName = dataTypeName;
        }

        [DataMember]
        public string ParameterId { get; set; }

        [DataMember]
        public object ParameterValue { get; set; }

        [DataMember]
        public string DataTypeName { get; set; }
    }
}
