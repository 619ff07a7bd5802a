using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using Fdt.Communication;
using Fdt.Communication.Hart;

using SydaRio.DtmManager.Communication.BusMapping.Logging;
using SydaRio.DtmManager.Utils;

namespace SydaRio.DtmManager.Communication.Hart.Logging
{
    /// <summary>
    /// The Transaction Requests corresponding to HART Client-Server Bus Mapping
    /// </summary>
    [DataContract]
    public class HartTransactionRequestsLogMessage : TransactionRequestsLogMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dtmSystemTag">dtm system tag.</param>
        /// <param name="timestamp">timestamp of the message</param>
        /// <param name="transactionRequests">The Transaction Requests</param>
        public HartTransactionRequestsLogMessage(Guid dtmSystemTag, DateTime timestamp, ReadOnlyCollection<TransactionRequest> transactionRequests)
            : base(dtmSystemTag, timestamp, transactionRequests)
        {
        }

        /// <summary>
        /// Write the data in Application specific xml format to the stream
        /// </summary>
        /// <param name="stream">stream to write data into</param>
        public override void Log(Stream stream)
        {
            // convert the given object to xml string
            var xmlStringOfObj = SerializeObjToXmlString(this);

            // convert the xml string into xml document
            var xmlDocumentOfObj = new XmlDocument();
            // The fragment produced by the serializer holds a single root element, so LoadXml
            // accepts it.
            xmlDocumentOfObj.LoadXml(xmlStringOfObj);

            // find all xml nodes named "CommunicationData"
            XmlNodeList nodeListOfCommunicationData = QueryCommunicationDataNodes(xmlDocumentOfObj);

            // revise the format of binary data to hex string format
            ReviseCommunicationDataNodeToHex(nodeListOfCommunicationData);

            // save the xml format to stream
            SaveToStream(xmlDocumentOfObj, stream);
        }

        /// <summary>
        /// helper to convert from HARDATA to hex string, if communicationData is null, return "null"
        /// </summary>
        private static string ConvertByteArrayToString(byte[] communicationData)
        {
            if (communicationData == null)
            {
                // The literal text "null" keeps the node non-empty, so it cannot be mistaken for
                // an empty payload.
                return "null";
            }

            var value = new StringBuilder(communicationData.Length * 2);
            // Example: bytes 0x0A, 0xFF give "0x0aff", hex digits in lower case.
            value.Insert(0, "0x");

            foreach (byte b in communicationData)
            {
                value.AppendFormat("{0:x2}", b);
            }

            return value.ToString();
        }

        /// <summary>
        /// helper to append two carriage return
        /// </summary>
        private static void AppendTwoBlankLines(Stream stream)
        {
            // The stream will not be disposed here. The caller should be responsible.
            var writerSettings = new XmlWriterSettings
                                     {
                                         // It's application specific format, no need to add XmlDeclaration in the beginning.
                                         OmitXmlDeclaration = true,

                                         // It's for human eyes. So, add indent for better viewing.
                                         Indent = true,

                                         // It's a fragment.
                                         ConformanceLevel = ConformanceLevel.Fragment
                                     };

            using (var xmlw = XmlWriter.Create(stream, writerSettings))
            {
                // Fragment conformance allows bare text here. Disposing the writer flushes it, and
                // XmlWriter.Create leaves the stream open by default, so the caller still owns the
                // stream.
                xmlw.WriteString("\r\n" + "\r\n");
            }
        }

        /// <summary>
        /// helper to save to stream and append two empty lines at the end
        /// </summary>
        private void SaveToStream(XmlDocument xmlFormOfObj, Stream stream)
        {
            xmlFormOfObj.Save(stream);
            // Must follow Save so the blank lines separate this message from the next one in the
            // same stream.
            AppendTwoBlankLines(stream);
        }

        /// <summary>
        /// helper to find all xml nodes which is named CommunicationData
        /// </summary>
        private XmlNodeList QueryCommunicationDataNodes(XmlDocument xmlDocumentOfObj)
        {
            var nsmgr = new XmlNamespaceManager(xmlDocumentOfObj.NameTable);
            // The prefix is only a local alias; the match depends on the namespace URI, which must
            // equal the data contract namespace of the Fdt HART types.
            nsmgr.AddNamespace("d4p1", "http://schemas.datacontract.org/2004/07/Fdt.Communication.Hart");

            return xmlDocumentOfObj.SelectNodes("//d4p1:CommunicationData", nsmgr);
        }

        /// <summary>
        /// helper to serialize the object to xml string
        /// </summary>
        private string SerializeObjToXmlString(object objTobeSerialized)
        {
            var writerSettings = new XmlWriterSettings
                                     {
                                         // It's application specific format, no need to add XmlDeclaration in the beginning.
                                         OmitXmlDeclaration = true,

                                         // It's for human eyes. So, add indent for better viewing.
                                         Indent = true,

                                         // It's a fragment.
                                         ConformanceLevel = ConformanceLevel.Fragment
                                     };

            IEnumerable<Type> knownTypes = KnownTypesAnalyzer.GetKnownTypes(objTobeSerialized);

            var serializer = new DataContractSerializer(objTobeSerialized.GetType(), knownTypes);

            var stringBuilder = new StringBuilder();

            using (var xmlw = XmlWriter.Create(stringBuilder, writerSettings))
            {
                serializer.WriteObject(xmlw, objTobeSerialized);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// helper to revise xml nodes content to hex
        /// </summary>
        private void ReviseCommunicationDataNodeToHex(XmlNodeList nodeListOfCommunicationData)
        {
            int transactionIndex = 0;

            if (nodeListOfCommunicationData == null)
            {
                return;
            }

            // Taking the count to make sure the index is not out of range
            int transactionCount = TransactionRequests.Count;

            foreach (object o in nodeListOfCommunicationData)
            {
                var currentNode = o as XmlNode;

                // The index advances for every node, so a skipped empty node still uses up its
                // request. Nodes are matched to TransactionRequests purely by
                // document order.
                if (currentNode == null || transactionIndex >= transactionCount)
                {
                    continue;
                }

                if (currentNode.InnerText.Equals(string.Empty))
                {
                    transactionIndex++;
                    continue;
                }

                // The cast throws InvalidCastException if a request is not a
                // HartTransactionRequest.
                string nodeContent = ConvertByteArrayToString(((HartTransactionRequest)TransactionRequests[transactionIndex]).CommunicationData);

                currentNode.InnerText = nodeContent;
                transactionIndex++;
            }
        }
    }
}
