using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using SydaRio.DtmManager.Security;

namespace SydaRio.DtmManager.Utils
{
    /// <summary>
    /// Provides helper methods for data contract serialization and deserialization
    /// </summary>
    internal static class DataContractHelper
    {
        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>The serialized data as string</returns>
        public static string Serialize(object obj)
        {
            // The serializer is built from the runtime type, so obj must not be null and a derived
            // type is written under its own contract.
            StringBuilder sb = new StringBuilder();
            DataContractSerializer dataContractSerializer = new DataContractSerializer(obj.GetType());
            // The writer uses the invariant culture so the produced XML does not depend on the
            // current thread culture.
            using (StringWriter stringWriter = new StringWriter(sb, CultureInfo.InvariantCulture))
            {
                // The XmlWriter must be disposed before the builder is read, because disposing
                // flushes any buffered output into it.
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
                {
                    dataContractSerializer.WriteObject(xmlWriter, obj);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="knownTypes">Provides a list of types that might be present in the object graph.</param>
        /// <returns>The serialized data as string</returns>
        public static string Serialize(object obj, IEnumerable<Type> knownTypes)
        {
            StringBuilder sb = new StringBuilder();
            // Without the known types, a member whose runtime type differs from its declared type
            // makes WriteObject throw.
            DataContractSerializer dataContractSerializer = new DataContractSerializer(obj.GetType(), knownTypes);
            using (StringWriter stringWriter = new StringWriter(sb, CultureInfo.InvariantCulture))
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
                {
                    dataContractSerializer.WriteObject(xmlWriter, obj);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="knownTypes">Provides a list of types that might be present in the object graph.</param>
        /// <param name="xmlWriterSettings">The settings for XmlWriter.</param>
        /// <returns>The serialized data as string</returns>
        public static string Serialize(object obj, IEnumerable<Type> knownTypes, XmlWriterSettings xmlWriterSettings)
        {
            StringBuilder sb = new StringBuilder();
            DataContractSerializer dataContractSerializer = new DataContractSerializer(obj.GetType(), knownTypes);
            using (StringWriter stringWriter = new StringWriter(sb, CultureInfo.InvariantCulture))
            {
                // The caller's settings decide indentation, encoding declaration and whether the
                // XML declaration is written.
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
                {
                    dataContractSerializer.WriteObject(xmlWriter, obj);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Deserializes the given string.
        /// </summary>
        /// <typeparam name="T">Type of the object which should be returned.</typeparam>
        /// <param name="xml">The xml string.</param>
        /// <returns>The deserialized object</returns>
        public static T Deserialize<T>(string xml) where T : class
        {
            Type type = typeof(T);
            T result;
            using (StringReader stringReader = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlReader.Create(stringReader))
                {
                    // Only T itself is known to the serializer here, so XML holding derived types
                    // of its members fails to read.
                    result = (T)new DataContractSerializer(type).ReadObject(xmlReader);
                }
            }

            return result;
        }

        /// <summary>
        /// Deserializes the given string.
        /// </summary>
        /// <typeparam name="T">Type of the object which should be returned.</typeparam>
        /// <param name="type">The type.</param>
        /// <param name="xml">The xml string.</param>
        /// <returns>The deserialized object</returns>
        public static T Deserialize<T>(Type type, string xml) where T : class
        {
            T result;
            using (StringReader stringReader = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlReader.Create(stringReader))
                {
                    // The object is read as type and then cast to T, so an incompatible pair
                    // throws InvalidCastException after reading.
                    result = (T)new DataContractSerializer(type).ReadObject(xmlReader);
                }
            }

            return result;
        }

        /// <summary>
        /// Deserializes the given string.
        /// </summary>
        /// <typeparam name="T">Type of the object which should be returned.</typeparam>
        /// <param name="type">The type.</param>
        /// <param name="safeKnownTypes">The safe known types.</param>
        /// <param name="knownTypes">The known types.</param>
        /// <param name="xml">The xml string.</param>
        /// <returns>The deserialized object</returns>
        public static T Deserialize<T>(Type type, ISafeKnownTypes safeKnownTypes, IEnumerable<Type> knownTypes, string xml)
            where T : class
        {
            // The known types are checked before any XML is read, so an unlisted type stops
            // deserialization before an instance is created.
            CheckKnowTypes(safeKnownTypes, knownTypes);

            T result;
            using (StringReader stringReader = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlReader.Create(stringReader))
                {
                    result = (T)new DataContractSerializer(type, knownTypes).ReadObject(xmlReader);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the know types.
        /// </summary>
        /// <param name="safeKnownTypes">The safe known types.</param>
        /// <param name="knownTypes">The known types.</param>
        /// <exception cref="System.InvalidOperationException">A known type is not a safe type.</exception>
        public static void CheckKnowTypes(ISafeKnownTypes safeKnownTypes, IEnumerable<Type> knownTypes)
        {
            // The first type that is not on the safe list aborts the loop; an empty sequence
            // passes without a check.
            foreach (Type type in knownTypes)
            {
                if (safeKnownTypes.IsSafeType(type, true))
                {
                    continue;
                }

                // The assembly full name is included so that two types with the same name from
                // different assemblies can be told apart.
                throw new InvalidOperationException(
                    string.Format("Attempt to deserialize an unsupported type: {0} [{1}].", type.FullName,
                                  type.Assembly.FullName));
            }
        }
    }
}
