/*
 * Exception for a refused structural change. It offers the usual constructors: empty, message
 * only, message with an inner exception, and the serialization form.
 */
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.Exceptions;
using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.Exceptions
{
    [Serializable]
    public class StructureChangeDeniedException : Exception
    {
        public StructureChangeDeniedException()
        { }

        public StructureChangeDeniedException(string message) : base(message)
        { }

        /// <summary>
        /// The reason argument becomes the base exception's InnerException.
        /// </summary>
        public StructureChangeDeniedException(String message, Exception reason) : base(message, reason)
        { }

        /// <summary>
        /// The runtime calls this to rebuild the exception from SerializationInfo during
        /// deserialization.
        /// </summary>
        protected StructureChangeDeniedException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }
}
