/*
 * Walks an object graph by reflection and collects distinct runtime types, in first-seen order. It
 * gathers each object's type, the generic arguments of generic types, the types of enumerable
 * elements, and the values of properties marked with DataMemberAttribute. A thread-static set
 * compared by reference ensures each object is visited once, so cycles end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Utilities
{
  internal static class KnownTypesAnalyzer
  {
    /// <summary>
    /// Each thread has its own set. GetKnownTypes saves the previous set and restores it in
    /// finally, so a nested call on the same thread does not disturb an outer walk.
    /// </summary>
    [ThreadStatic]
    private static HashSet<object> visitedObjects;

    /// <summary>
    /// Compares by identity and hashes with RuntimeHelpers.GetHashCode, so overridden Equals or
    /// GetHashCode cannot merge distinct objects.
    /// </summary>
    private sealed class ReferenceComparer : IEqualityComparer<object>
    {
      public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
      public int GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
    }
    public static IEnumerable<Type> GetKnownTypes(Object objectToBeSerialized)
    {
      List<Type> result = new List<Type>();
      HashSet<object> previousVisited = visitedObjects;
      visitedObjects = new HashSet<object>(new ReferenceComparer());
      try
      {
        InnerGetKnownTypes(result, objectToBeSerialized);
      }
      finally
      {
        visitedObjects = previousVisited;
      }
      if (result.Count > 0)
        return result.ToArray();
      else
        return null;

    }

    private static void InnerGetKnownTypes(IList<Type> knowTypes, Object objectToBeSerialized)
    {
      Type objectToBeSerializedType = objectToBeSerialized.GetType();

      // Add returns false for an object already seen, which stops cycles such as a parent that
      // refers to a child that refers back.
      if (!visitedObjects.Add(objectToBeSerialized))
        return;

      AddKnownType(knowTypes, objectToBeSerializedType);
      // Check for enumeration types
      if (objectToBeSerialized is IEnumerable)
        GetKnownTypesForEnumeration(knowTypes, (IEnumerable)objectToBeSerialized);

      // Generic types support
      GetGenericTypes(knowTypes, objectToBeSerializedType);

      PropertyInfo[] properties = objectToBeSerializedType.GetProperties();
      foreach (PropertyInfo pi in properties)
      {

        // Only properties carrying DataMemberAttribute, including inherited ones, are followed,
        // and null values are not walked.
        if (pi.GetCustomAttributes(typeof(DataMemberAttribute), true).Length > 0)
        {
          var value = pi.GetGetMethod().Invoke(objectToBeSerialized, null);
          if (value != null)
            InnerGetKnownTypes(knowTypes, value);
        }
      }
    }


    /// <summary>
    /// Adds the closed generic type and each argument, recursing into nested generic arguments:
    /// List&lt;Dictionary&lt;string,int&gt;&gt; adds the list type, Dictionary&lt;string,int&gt;,
    /// string and int.
    /// </summary>
    private static void GetGenericTypes(IList<Type> knowTypes, Type type)
    {
      if (type.IsGenericType)
      {
        AddKnownType(knowTypes, type);
        Type[] genericArguments = type.GetGenericArguments();

        foreach (Type t in genericArguments)
        {

          AddKnownType(knowTypes, t);
          if (t.IsGenericType)
            GetGenericTypes(knowTypes, t);
        }
      }
    }

    /// <summary>
    /// Strings are not enumerated, and neither are non-generic arrays whose element type is a value
    /// type or sealed, such as int[] or string[]; object[] is enumerated. Each other non-null
    /// element has its type added and is walked recursively.
    /// </summary>
    private static void GetKnownTypesForEnumeration(IList<Type> knowTypes, IEnumerable enumerable)
    {
      Type enumerableType = enumerable.GetType();

      bool foundProhibitedType = false;
      if (enumerableType == typeof(String))
        foundProhibitedType = true;
      else if (!enumerableType.IsGenericType && enumerableType.HasElementType)
      {
        Type t = enumerableType.GetElementType();
        if (t != null)
          if (t.IsValueType || t.IsSealed)
            foundProhibitedType = true;
      }

      if (foundProhibitedType)
        return;

      foreach (object o in enumerable)
      {
        if (o != null)
        {
          Type oType = o.GetType();

          if (!IsKnownType(knowTypes, oType))
            AddKnownType(knowTypes, oType);

          InnerGetKnownTypes(knowTypes, o);
        }
      }
    }

    /// <summary>
    /// A linear Contains check keeps the list free of repeats and preserves insertion order.
    /// </summary>
    private static void AddKnownType(IList<Type> knowTypes, Type type)
    {
      if (!IsKnownType(knowTypes, type))
      {
        knowTypes.Add(type);
      }
    }

    private static bool IsKnownType(IList<Type> knowTypes, Type type)
    {
      return knowTypes.Contains(type);
    }

  }
}
