namespace SydaRio.DtmManager.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.Serialization;

    /// <summary>
    /// Serialization binder which only allows the types needed to deserialize
    /// a list of known types.
    /// </summary>
    public class KnownTypesFormatterBinder : SerializationBinder
    {
        /// <summary>
        /// Only these two entries are accepted; a list of types is stored as type objects, which
        /// binary serialization writes through the holder type.
        /// </summary>
        private static List<string> SafeTypes
        {
            get
            {
                return new List<string>()
                {
                    "System.Type, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089",
                    "System.UnitySerializationHolder, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
                };
            }
        }

        /// <summary>
        /// Controls binary serialization and deserialization of an object.
        /// </summary>
        /// <param name="assemblyName">Specifies the <see cref="T:System.Reflection.Assembly"/> name of the serialized
        /// object.</param>
        /// <param name="typeName">Specifies the <see cref="T:System.Type"/> name of the serialized object.</param>
        /// <returns>The type of the object the formatter creates a new instance of.</returns>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The type is not a safe type.</exception>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // The key has the same "type, assembly" form as the list entries, and the comparison
            // is exact and case sensitive.
            string key = string.Format(CultureInfo.InvariantCulture, "{0}, {1}", typeName, assemblyName);
            if (SafeTypes.Contains(key))
            {
                // Returning the type only for listed names means the formatter can never create
                // any other type from the stream.
                return Type.GetType(key);
            }

            throw new SerializationException(
                string.Format("Attempt to deserialize an unexpected type： {0}.", key));
        }
    }
}
