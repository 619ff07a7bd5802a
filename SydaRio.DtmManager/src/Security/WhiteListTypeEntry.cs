using System;
using System.Reflection;

namespace SydaRio.DtmManager.Security
{
    /// <summary>
    /// Represents a type object on the white list.
    /// </summary>
    internal class WhiteListTypeEntry
    {
        private readonly AssemblyName _assemblyName;
        private readonly bool _ignoreVersion;
        private readonly string _typeName;

        /// <summary>
        /// Constructor for type provide the type name and assembly name.
        /// </summary>
        /// <param name="assemblyName">The assembly name will be included.</param>
        /// <param name="typeName">Type name will be included</param>
        /// <param name="ignoreVersion">if the assembly will ignore the version.</param>
        public WhiteListTypeEntry(AssemblyName assemblyName, string typeName, bool ignoreVersion = false)
        {
            _typeName = typeName;
            _assemblyName = assemblyName;
            _ignoreVersion = ignoreVersion;
        }

        /// <summary>
        /// Constructor for type provide the type
        /// </summary>
        /// <param name="t">type will be included</param>
        /// <param name="ignoreVersion">if the assembly will ignore the version.</param>
        public WhiteListTypeEntry(Type t, bool ignoreVersion = false)
        {
            _typeName = t.FullName;
            _assemblyName = t.Assembly.GetName();
            _ignoreVersion = ignoreVersion;
        }

        /// <summary>
        /// Compare the type is in this list.
        /// </summary>
        /// <param name="type">type to be compared</param>
        /// <param name="ignoreVersion">if the assembly will ignore the version.</param>
        /// <returns>return true if it is matched the type, otherwise false.</returns>
        public bool Compare(Type type, bool ignoreVersion)
        {
            // The version-ignoring flag must match exactly; an entry created with one flag never
            // matches a lookup made with the other, even for the same type.
            if(_ignoreVersion != ignoreVersion)
            {
                return false;
            }
            // The full assembly name includes version, culture and public key token, which is what
            // the strict comparison in the string overload needs.
            string assemblyName = type.Assembly.FullName;
            string typeName = type.FullName;
            return Compare(assemblyName, typeName);
        }

        /// <summary>
        /// Compare the type is in this list.
        /// </summary>
        /// <param name="assemblyName">The assembly name will be included.</param>
        /// <param name="typeName">Type name will be included.</param>
        /// <returns>return true if it is matched the type, otherwise false.</returns>
        public bool Compare(string assemblyName, string typeName)
        {
            if(!_ignoreVersion)
            {
                // Strict mode requires the whole display name to match, case-insensitively, so a
                // change in version, culture or token fails the match.
                return String.Compare(_assemblyName.FullName, assemblyName, StringComparison.InvariantCultureIgnoreCase) == 0 && String.Compare(_typeName, typeName, StringComparison.InvariantCultureIgnoreCase) == 0;
            }
   
            // Parsing the caller's name only to get its public key token; an unparsable name
            // throws here.
            var newAssemblyName = new AssemblyName(assemblyName);
            // In version-ignoring mode the assembly's culture is not compared; the type name, the
            // assembly's simple name and the public key token decide the match.
            if (String.Compare(_typeName, typeName, StringComparison.InvariantCultureIgnoreCase) == 0
                && String.Compare(_assemblyName.Name, newAssemblyName.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                byte[] settingsPublicKey = _assemblyName.GetPublicKeyToken();
                byte[] typePublicKey = newAssemblyName.GetPublicKeyToken();
                return CompareArrays(settingsPublicKey, typePublicKey);
            }   
            return false;
        }
      
        /// <summary>
        /// Convert current object to a string.
        /// </summary>
        /// <returns>A string but not null.</returns>
        public override string ToString()
        {
            return String.Format("{0}, {1}", _assemblyName, _typeName);
        }

        private static bool CompareArrays(byte[] a1, byte[] a2)
        {
            // Two missing tokens count as equal, so unsigned assemblies match each other, but an
            // unsigned assembly never matches a signed one.
            if (a1 == null || a2 == null)
            {
                return a1 == a2;
            }
            // Tokens of different length differ; otherwise they are compared byte by byte.
            if (a1.Length!=a2.Length)
            {
                return false;
            }
            for (int i = 0; i < a1.Length; i++)
            {
                if(a1[i] != a2[i])
                {
                    return false;
                }
            }
            return true;
        }

 
    }
}
