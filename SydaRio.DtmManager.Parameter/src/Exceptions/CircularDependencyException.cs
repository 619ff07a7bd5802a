using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Parameter.Exceptions
{
    /// <summary>
    /// Raised by the rule processor when an operation is started again while an equal one is
    /// still running on the same thread.
    /// </summary>
    [Serializable]
    public class CircularDependencyException : Exception
    {
        public CircularDependencyException()
        { }

        public CircularDependencyException(string message) : base(message)
        { }

        public CircularDependencyException(string message, Exception reason) : base(message, reason)
        { }

        protected CircularDependencyException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
