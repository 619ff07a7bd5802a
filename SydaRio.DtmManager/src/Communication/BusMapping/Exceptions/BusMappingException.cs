/*
 * Base exception for bus mapping failures, so callers can catch any bus mapping error through one
 * type; each constructor only forwards its arguments to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Communication.BusMapping.Exceptions
{
    /// <summary>
    /// Any exception occuring in DTM communication bus mapping.
    /// </summary>
    [Serializable]
    public class BusMappingException : Exception
    {
        public BusMappingException() : base() {}

        public BusMappingException(String message) : base(message) { }

        public BusMappingException(String message, Exception reason) : base(message, reason) { }

        protected BusMappingException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
