/*
 * Plain text log entry; Log passes it to the base XML writer only when the text is non-empty, so
 * null or empty messages produce no output at all.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Communication.BusMapping.Logging
{
    [DataContract]
    public class NormalLogMessage : LogMessage
    {
        public NormalLogMessage(Guid dtmSystemTag, DateTime timestamp, string messageToLog)
            : base(dtmSystemTag, timestamp)
        {
            this.MessageToLog = messageToLog;
        }

        [DataMember]
        public string MessageToLog { get; private set; }

        public override void Log(System.IO.Stream stream)
        {
            if (string.IsNullOrEmpty(this.MessageToLog))
            {
                return;
            }

            base.Log(stream);
        }
    }
}
