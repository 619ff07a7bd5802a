namespace SydaRio.DtmManager.Utils
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// Provides methods to analyse objects for knowns types needed for serialization.
    /// </summary>
    public static class KnownTypesAnalyzer
    {
        /// <summary>
        /// The objects already walked during the current analysis on this thread.
        /// </summary>
        [ThreadStatic]
        private static List<object> visitedObjects;
        /// <summary>
        /// Gets the known types needed for the serialization of the object.
        /// If object is an enumeration th elements in the enumeration will also be analized.
        /// </summary>
        /// <param name="objectToBeSerialized">The object to be serialized.</param>
        /// <returns>The known types.</returns>
        public static IEnumerable<Type> GetKnownTypes(object objectToBeSerialized)
        {
            List<Type> knowTypes = new List<Type>();
            List<object> previousVisitedObjects = visitedObjects;
            visitedObjects = new List<object>();
            try
            {
                InnerGetKnownTypes(knowTypes, objectToBeSerialized);
            }
            finally
            {
                visitedObjects = previousVisitedObjects;
            }

            // A filled list is returned as an array copy; an empty result is returned as the list
            // itself.
            if (knowTypes.Count > 0)
            {
                return knowTypes.ToArray();
            }

            return knowTypes;
        }

        /// <summary>
        /// Inners the get known types.
        /// </summary>
        /// <param name="knowTypes">The know types.</param>
        /// <param name="objectToBeSerialized">The object to be serialized.</param>
        private static void InnerGetKnownTypes(
            IList<Type> knowTypes, object objectToBeSerialized)
        {
            if (visitedObjects.Any(o => ReferenceEquals(o, objectToBeSerialized)))
            {
                return;
            }

            visitedObjects.Add(objectToBeSerialized);

            // The runtime type is used, so derived types reached through base-typed members are
            // also collected.
            Type type = objectToBeSerialized.GetType();
            AddKnownType(knowTypes, type);

            if (objectToBeSerialized is IEnumerable)
            {
                GetKnownTypesForEnumeration(knowTypes, (IEnumerable)objectToBeSerialized);
            }

            // need to add generic known types as well
            GetGenericTypes(knowTypes, type);

            // Only public properties that carry DataMember are walked; fields and members without
            // the attribute add no types. Each object is walked only once, so cyclic graphs end.
            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                if (propertyInfo.GetCustomAttributes(typeof(DataMemberAttribute), true).Length > 0)
                {
                    // Every getter on the path is invoked, so any side effect or exception in a
                    // getter happens here.
                    object propertyValue = propertyInfo.GetGetMethod().Invoke(objectToBeSerialized, null);
                    if (propertyValue != null)
                    {
                        InnerGetKnownTypes(knowTypes, propertyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the generic types.
        /// </summary>
        /// <param name="knowTypes">The know types.</param>
        /// <param name="type">The type.</param>
        private static void GetGenericTypes(IList<Type> knowTypes, Type type)
        {
            if (type.IsGenericType)
            {
                AddKnownType(knowTypes, type);
                foreach (Type genType in type.GetGenericArguments())
                {
                    AddKnownType(knowTypes, genType);
                    if (genType.IsGenericType)
                    {
                        GetGenericTypes(knowTypes, genType);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the known types for enumeration.
        /// </summary>
        /// <param name="knowTypes">The know types.</param>
        /// <param name="enumerable">The enumerable.</param>
        private static void GetKnownTypesForEnumeration(
            IList<Type> knowTypes, IEnumerable enumerable)
        {
            Type type = enumerable.GetType();
            bool sealedType = false;

            // case for string
            if (type == typeof(string))
            {
                sealedType = true;
            }
            else if (!type.IsGenericType && type.HasElementType)
            {
                Type elementType = type.GetElementType();
                // Arrays of value types or sealed types can hold only their element type, so their
                // items are not visited.
                if (elementType != null && (elementType.IsValueType || elementType.IsSealed))
                {
                    sealedType = true;
                }
            }

            // return if the type is a value type or a sealed type
            if (sealedType)
            {
                return;
            }

            // Each non-null item is walked recursively, so large collections make this cost grow
            // with the number of items.
            foreach (var item in enumerable)
            {
                if (item != null)
                {
                    Type itemType = item.GetType();

                    if (!IsKnownType(knowTypes, itemType))
                    {
                        AddKnownType(knowTypes, itemType);
                    }

                    InnerGetKnownTypes(knowTypes, item);
                }
            }
        }

        /// <summary>
        /// Adds the known type to the list.
        /// </summary>
        /// <param name="knowTypes">The know types.</param>
        /// <param name="type">The type.</param>
        private static void AddKnownType(IList<Type> knowTypes, Type type)
        {
            // Keeps the list free of duplicates; Contains is a linear scan, so each add costs time
            // in proportion to the list size.
            if (!IsKnownType(knowTypes, type))
            {
                knowTypes.Add(type);
            }
        }

        /// <summary>
        /// Determines whether the specified type is known type.
        /// </summary>
        /// <param name="knowTypes">The know types.</param>
        /// <param name="type">The type.</param>
        /// <returns>True if the type is already existing in the known types list.</returns>
        private static bool IsKnownType(IList<Type> knowTypes, Type type)
        {
            return knowTypes.Contains(type);
        }
    }
}
