/*
 * Exception type for a failed commit of changes, with the four usual constructors for an empty,
 * message-only, wrapped-cause or deserialized instance.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Parameter.Exceptions
{
    [Serializable]
    public class CommitChangesFailedException : Exception    
    {
        public CommitChangesFailedException()
        { }

        public CommitChangesFailedException(string message) : base(message)
        { }

        public CommitChangesFailedException(string message, Exception reason) : base(message, reason)
        { }

        /// <summary>
        /// The runtime serializer calls this to rebuild the exception from stored data.
        /// </summary>
        protected CommitChangesFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
