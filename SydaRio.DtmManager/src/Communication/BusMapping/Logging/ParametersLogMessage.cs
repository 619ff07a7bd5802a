/*
 * Log entry for a batch of parameters together with whether they were read or written. Log skips a
 * null or empty batch; otherwise the whole entry, the operation type included, is serialized by
 * the base class.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Communication.BusMapping.Logging
{
    [DataContract]
    public class ParametersLogMessage : LogMessage
    {
        public ParametersLogMessage(Guid dtmSystemTag, DateTime timestamp, ReadOnlyCollection<ParameterData> parameters, ParameterOperationType operationType)
            : base(dtmSystemTag, timestamp)
        {
            this.Parameters = parameters;
            this.OperationType = operationType;
        }

        [DataMember]
        public ReadOnlyCollection<ParameterData> Parameters { get; private set; }

        [DataMember]
        public ParameterOperationType OperationType { get; private set; }

        public override void Log(System.IO.Stream stream)
        {
            // Null and a count of zero both mean nothing to record, so neither an XML fragment nor
            // the blank-line separator is written.
            if (this.Parameters == null || this.Parameters.Count == 0)
            {
                return;
            }

            base.Log(stream);
        }

        [DataContract]
        public enum ParameterOperationType
        {
            [EnumMember]
            Read,

            [EnumMember]
            Write,
        }
    }
}
