/*
 * Registry of types deemed safe: single types, type sets and whole assemblies are added, then
 * queried by IsSafeType, which ignores assembly version by default.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SydaRio.DtmManager.Security
{
  public interface ISafeKnownTypes
  {
    bool IsSafeType(Type type, bool ignoreAssemblyVersion = true);
    void AddSafeAssemblies(IEnumerable<AssemblyName> safeAssemblies);
    void AddSafeTypes(IEnumerable<Type> types, bool ignoreVersion);
    void AddSafeType(Type type, bool ignoreVersion);
  }
}
