/*
 * Base for every log entry: it demands a non-empty system tag, records a timestamp, and writes the
 * concrete entry to a stream as indented XML through DataContractSerializer. Subclasses override
 * Log to return early when they have nothing to record, and otherwise call this base version.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using SydaRio.DtmManager.Utils;

namespace SydaRio.DtmManager.Communication.BusMapping.Logging
{
    [DataContract]
    public abstract class LogMessage
    {
        protected LogMessage(Guid dtmSystemTag, DateTime timestamp)
        {
            if (dtmSystemTag == Guid.Empty)
            {
                throw new ArgumentException("Invalid dtmSystemTag.", "dtmSystemTag");
            }

            this.DtmSystemTag = dtmSystemTag;
            this.Timestamp = timestamp;
        }

        [DataMember]
        public Guid DtmSystemTag { get; private set; }

        [DataMember]
        public DateTime Timestamp { get; private set; }

        public virtual void Log(System.IO.Stream stream)
        {
            var xmlWriterSettings = new XmlWriterSettings
                                        {
                                            OmitXmlDeclaration = true,
                                            Indent = true,
                                            ConformanceLevel = ConformanceLevel.Fragment
                                        };

            var knownTypes = KnownTypesAnalyzer.GetKnownTypes(this);
            // Serializing with GetType() rather than LogMessage writes the subclass's own root
            // element and members.
            var serializer = new DataContractSerializer(this.GetType(), knownTypes);

            // Fragment conformance with no XML declaration lets several entries be appended to one
            // stream, with a blank line between them; disposing the writer flushes it, and because
            // CloseOutput defaults to false the caller's stream stays open.
            using (var xmlWriter = XmlWriter.Create(stream, xmlWriterSettings))
            {
                serializer.WriteObject(xmlWriter, this);
                xmlWriter.WriteString("\r\n\r\n");
            }
        }
    }
}
