using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Communication.BusMapping.Exceptions
{
    /// <summary>
    /// This exception means transaction reponses data can't be mapped to parameter data because
    /// the data is estimated to be wrong data, such as non-numeric data or out of the parameter
    /// value ranges.
    /// </summary>
    [Serializable]
    public class TransactionResponseMappingException : BusMappingException
    {
        /// <summary>
        /// For response data judged wrong, such as non-numeric or out of range. It derives from
        /// BusMappingException, so one handler catches all.
        /// </summary>
        public TransactionResponseMappingException() : base() { }

        public TransactionResponseMappingException(String message) : base(message) { }

        public TransactionResponseMappingException(String message, Exception reason)
            : base(message, reason)
        { }

        /// <summary>
        /// Rebuilds a serialized instance, as [Serializable] requires.
        /// </summary>
        protected TransactionResponseMappingException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
