/*
 * Exception type for when not all parameters are valid, with the usual constructors for a message,
 * a wrapped cause or serialization.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Parameter.Exceptions
{
    [Serializable]
    public class NotAllParametersValidException : Exception
    {
        public NotAllParametersValidException()
        { }

        public NotAllParametersValidException(string message) : base(message)
        { }

        /// <summary>
        /// The reason argument becomes InnerException, so the underlying failure stays available to
        /// callers.
        /// </summary>
        public NotAllParametersValidException(string message, Exception reason) : base(message, reason)
        { }

        protected NotAllParametersValidException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
