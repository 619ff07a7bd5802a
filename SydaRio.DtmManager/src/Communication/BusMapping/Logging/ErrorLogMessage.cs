/*
 * Builds an error log entry from a message text, an exception, or both, and writes it through the
 * base XML log writer. With only an exception, its message and stack trace are copied onto the
 * entry. Log writes nothing when both the text and the stack trace are null or empty.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Communication.BusMapping.Logging
{
    [DataContract]
    public class ErrorLogMessage : LogMessage
    {
        public ErrorLogMessage(Guid dtmSystemTag, DateTime timestamp, string errorMessage)
            : this(dtmSystemTag, timestamp, errorMessage, exception: null)
        {
        }

        public ErrorLogMessage(Guid dtmSystemTag, DateTime timestamp, Exception exception)
            : this(dtmSystemTag, timestamp, errorMessage: null, exception: exception)
        {
        }

        public ErrorLogMessage(Guid dtmSystemTag, DateTime timestamp, string errorMessage, Exception exception)
            : base(dtmSystemTag, timestamp)
        {
            // An explicit message wins even when an exception is also given, so that exception's
            // stack trace is dropped; if both arguments are null, both properties stay null and
            // Log skips the entry.
            if (errorMessage != null)
            {
                this.ErrorMessage = errorMessage;
            }
            else if (exception != null)
            {
                this.ErrorMessage = exception.Message;
                this.StackTrace = exception.StackTrace;
            }
        }

        [DataMember]
        public string ErrorMessage { get; private set; }

        [DataMember]
        public string StackTrace { get; private set; }

        public override void Log(System.IO.Stream stream)
        {
            if (string.IsNullOrEmpty(this.ErrorMessage) && string.IsNullOrEmpty(this.StackTrace))
            {
                return;
            }

            base.Log(stream);
        }
    }
}
