/*
 * Exception for a refused value change. It mirrors the structure-change exception with the same
 * four constructors.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.Exceptions
{
    [Serializable]
    public class ValueChangeDeniedException : Exception
    {
        public ValueChangeDeniedException()
        { }

        public ValueChangeDeniedException(string message) : base(message)
        { }

        /// <summary>
        /// The reason argument is passed on as InnerException.
        /// </summary>
        public ValueChangeDeniedException(String message, Exception reason) : base(message, reason)
        { }

        /// <summary>
        /// The serialization constructor restores state that the base Exception stored.
        /// </summary>
        protected ValueChangeDeniedException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }
}
