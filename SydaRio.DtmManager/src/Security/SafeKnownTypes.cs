/*
 * Decides whether a runtime type may be accepted by checking it against two allow lists: per-type
 * entries, seeded with common primitives, arrays, lists, dictionaries and value types, and whole
 * assembly names. IsSafeType consults the type entries first and falls back to the assembly names,
 * where the assembly version can be stripped before comparing. AddSafeType, AddSafeTypes and
 * AddSafeAssemblies grow the per-instance lists, skipping names or types already present. The
 * defaults are built once per process and copied into each instance, so instances never share
 * added entries.
 */
namespace SydaRio.DtmManager.Security
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    internal class SafeKnownTypes : ISafeKnownTypes
    {
        /// <summary>
        /// Matches the version component of an assembly full name, including the comma after it, so
        /// removal leaves the other components comparable.
        /// </summary>
        private const string AssemblyVersionPattern = ", Version=(\\d+\\.\\d+\\.\\d+\\.\\d+),";

        private static readonly Regex AssemblyVersionRegex;

        /// <summary>
        /// Built once in the static constructor and only copied from afterwards, so additions on
        /// one instance never show up in another.
        /// </summary>
        private static readonly List<WhiteListTypeEntry> DefaultWhiteListTypeEntries;

        /// <summary>
        /// Full assembly names, any of which admits every type from that assembly.
        /// </summary>
        private readonly List<string> _safeAssemblyNames;

        private readonly List<WhiteListTypeEntry> _whiteListTypeEntries;

        static SafeKnownTypes()
        {
            // Compiled once for the process, because every version-insensitive comparison in
            // IsMatch runs this pattern twice.
            AssemblyVersionRegex = new Regex(AssemblyVersionPattern, RegexOptions.Compiled);
            DefaultWhiteListTypeEntries = GetDefaultWhiteListTypes();
        }

        public SafeKnownTypes()
        {
            _safeAssemblyNames = new List<string>();
            // A fresh copy of the defaults, so AddSafeType appends to this instance's list rather
            // than the shared static one.
            _whiteListTypeEntries = new List<WhiteListTypeEntry>(DefaultWhiteListTypeEntries);
        }

        public bool IsSafeType(Type knownType, bool ignoreAssemblyVersion = true)
        {
            string targetTypeAssemblyFullName = knownType.Assembly.FullName;
            // The type entries get the assembly full name and type full name;
            // ignoreAssemblyVersion is not passed here and only affects the assembly fallback
            // below.
            bool isInSafeEntries = this._whiteListTypeEntries.Any<WhiteListTypeEntry>((WhiteListTypeEntry it) => it.Compare(knownType.Assembly.FullName, knownType.FullName));
            if (isInSafeEntries)
            {
                return true;
            }
            // Reached only when no type entry matched; any trusted assembly that matches admits
            // the type.
            return this._safeAssemblyNames.Any<string>((string it) => SafeKnownTypes.IsMatch(it, targetTypeAssemblyFullName, ignoreAssemblyVersion));
        }

        public void AddSafeAssemblies(IEnumerable<AssemblyName> safeAssemblies)
        {
            if (safeAssemblies == null)
            {
                return;
            }
            // Names already in the list are skipped; a null sequence returns early instead.
            this._safeAssemblyNames.AddRange((
                from assembly in safeAssemblies
                select assembly.FullName into assemblyFullName
                where !this._safeAssemblyNames.Contains(assemblyFullName)
                select assemblyFullName));
        }

        public void AddSafeTypes(IEnumerable<Type> types, bool ignoreVersion)
        {
            // Null elements are ignored because AddSafeType returns early on null.
            foreach (Type type in types)
            {
                this.AddSafeType(type, ignoreVersion);
            }
        }

        public void AddSafeType(Type type, bool ignoreVersion)
        {
            if (type == null)
            {
                return;
            }
            // Registration is skipped when any existing entry reports a match for this type and
            // flag, so repeated calls do not grow the list.
            bool typeRegistered = this._whiteListTypeEntries.Any<WhiteListTypeEntry>((WhiteListTypeEntry entry) => entry.Compare(type, ignoreVersion));
            if (typeRegistered)
            {
                return;
            }
            WhiteListTypeEntry entryForRegister = new WhiteListTypeEntry(type, ignoreVersion);
            this._whiteListTypeEntries.Add(entryForRegister);
        }

        /// <summary>
        /// Both names are compared case-insensitively with the invariant culture, with or without
        /// the version removed.
        /// </summary>
        private static bool IsMatch(string assemblyQualifiedName1, string assemblyQualifiedName2, bool ignoreAssemblyVersion)
        {
            if (ignoreAssemblyVersion)
            {
                string right = SafeKnownTypes.RemoveVersion(assemblyQualifiedName1);
                string left = SafeKnownTypes.RemoveVersion(assemblyQualifiedName2);
                return string.Equals(right, left, StringComparison.InvariantCultureIgnoreCase);
            }
            return string.Equals(assemblyQualifiedName1, assemblyQualifiedName2, StringComparison.InvariantCultureIgnoreCase);
        }

        private static string RemoveVersion(string assemblyQualifiedName)
        {
            // A name with no four-part version passes through unchanged, so it can still match an
            // identical name exactly.
            return SafeKnownTypes.AssemblyVersionRegex.Replace(assemblyQualifiedName, string.Empty);
        }

        private static List<WhiteListTypeEntry> GetDefaultWhiteListTypes()
        {
            // Every default is registered with ignoreVersion set to false; the list also includes
            // the open generic List<> alongside the closed List types.
            return new List<WhiteListTypeEntry>
			{
				new WhiteListTypeEntry(typeof(bool), false),
				new WhiteListTypeEntry(typeof(byte), false),
				new WhiteListTypeEntry(typeof(sbyte), false),
				new WhiteListTypeEntry(typeof(char), false),
				new WhiteListTypeEntry(typeof(decimal), false),
				new WhiteListTypeEntry(typeof(double), false),
				new WhiteListTypeEntry(typeof(float), false),
				new WhiteListTypeEntry(typeof(int), false),
				new WhiteListTypeEntry(typeof(uint), false),
				new WhiteListTypeEntry(typeof(long), false),
				new WhiteListTypeEntry(typeof(ulong), false),
				new WhiteListTypeEntry(typeof(short), false),
				new WhiteListTypeEntry(typeof(ushort), false),
				new WhiteListTypeEntry(typeof(string), false),
				new WhiteListTypeEntry(typeof(bool[]), false),
				new WhiteListTypeEntry(typeof(byte[]), false),
				new WhiteListTypeEntry(typeof(sbyte[]), false),
				new WhiteListTypeEntry(typeof(char[]), false),
				new WhiteListTypeEntry(typeof(decimal[]), false),
				new WhiteListTypeEntry(typeof(double[]), false),
				new WhiteListTypeEntry(typeof(float[]), false),
				new WhiteListTypeEntry(typeof(int[]), false),
				new WhiteListTypeEntry(typeof(uint[]), false),
				new WhiteListTypeEntry(typeof(long[]), false),
				new WhiteListTypeEntry(typeof(ulong[]), false),
				new WhiteListTypeEntry(typeof(short[]), false),
				new WhiteListTypeEntry(typeof(ushort[]), false),
				new WhiteListTypeEntry(typeof(string[]), false),
				new WhiteListTypeEntry(typeof(List<bool>), false),
				new WhiteListTypeEntry(typeof(List<byte>), false),
				new WhiteListTypeEntry(typeof(List<sbyte>), false),
				new WhiteListTypeEntry(typeof(List<char>), false),
				new WhiteListTypeEntry(typeof(List<decimal>), false),
				new WhiteListTypeEntry(typeof(List<double>), false),
				new WhiteListTypeEntry(typeof(List<float>), false),
				new WhiteListTypeEntry(typeof(List<int>), false),
				new WhiteListTypeEntry(typeof(List<uint>), false),
				new WhiteListTypeEntry(typeof(List<long>), false),
				new WhiteListTypeEntry(typeof(List<ulong>), false),
				new WhiteListTypeEntry(typeof(List<short>), false),
				new WhiteListTypeEntry(typeof(List<ushort>), false),
				new WhiteListTypeEntry(typeof(List<string>), false),
				new WhiteListTypeEntry(typeof(TimeSpan), false),
				new WhiteListTypeEntry(typeof(DateTime), false),
				new WhiteListTypeEntry(typeof(BitArray), false),
				new WhiteListTypeEntry(typeof(Guid), false),
				new WhiteListTypeEntry(typeof(Uri), false),
				new WhiteListTypeEntry(typeof(Version), false),
				new WhiteListTypeEntry(typeof(List<>), false),
				new WhiteListTypeEntry(typeof(Dictionary<string, string>), false),
				new WhiteListTypeEntry(typeof(Dictionary<int, int>), false),
				new WhiteListTypeEntry(typeof(Dictionary<int, string>), false),
				new WhiteListTypeEntry(typeof(KeyValuePair<string, string>), false),
				new WhiteListTypeEntry(typeof(KeyValuePair<int, int>), false),
				new WhiteListTypeEntry(typeof(KeyValuePair<int, string>), false)
			};
        }

    }
}
