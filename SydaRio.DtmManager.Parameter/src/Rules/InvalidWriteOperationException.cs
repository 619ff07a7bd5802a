/*
 * Declares a serializable exception type with the usual constructors: none, a message, or a
 * message with an inner cause.
 */
namespace SydaRio.DtmManager.Parameter.Rules
{
    using System;

    [Serializable]
    public class InvalidWriteOperationException : Exception
    {
        public InvalidWriteOperationException()
        {
        }

        public InvalidWriteOperationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The inner exception is kept as InnerException, so the original failure stays in the
        /// chain.
        /// </summary>
        public InvalidWriteOperationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data during deserialization, alongside the
        /// Serializable attribute.
        /// </summary>
        protected InvalidWriteOperationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
