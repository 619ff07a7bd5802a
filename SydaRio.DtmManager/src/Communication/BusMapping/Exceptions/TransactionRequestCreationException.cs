using System;
using System.Runtime.Serialization;


namespace SydaRio.DtmManager.Communication.BusMapping.Exceptions
{
    /// <summary>
    /// This exception means can't create writing or readings transaction request according to
    /// provided parameter data.
    /// </summary>
    [Serializable]
    public class TransactionRequestCreationException : BusMappingException
    {
        /// <summary>
        /// For parameter data from which no read or write request can be built. It is also caught
        /// as BusMappingException.
        /// </summary>
        public TransactionRequestCreationException() : base() { }

        public TransactionRequestCreationException(String message) : base(message) { }

        public TransactionRequestCreationException(String message, Exception reason)
            : base(message, reason)
        { }

        /// <summary>
        /// Rebuilds a serialized instance, as [Serializable] requires.
        /// </summary>
        protected TransactionRequestCreationException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
