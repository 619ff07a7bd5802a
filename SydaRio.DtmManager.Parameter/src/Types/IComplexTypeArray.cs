/*
 * Contract for an ordered, enumerable array of complex-type entries that is also a parameter with
 * property access. Positions run from 0 to Count-1, and entries can be appended, inserted,
 * fetched, removed by position or id, swapped and moved.
 */
using System.Collections;
using System.Collections.Generic;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter.Types
{
    public interface IComplexTypeArray<TEntryType> : IParameter, IPropertyAccessor, IParameterGroupRelation, IEnumerable<TEntryType>, IEnumerable where TEntryType : IComplexType
    {
        int Count { get; }
        TEntryType Append();
        TEntryType Insert(int index);
        TEntryType Insert(int index, string id);
        TEntryType GetAt(int index);
        void RemoveAt(int index);
        void RemoveById(string id);
        void Swap(int index1, int index2);
        void Move(int fromIndex, int toIndex);
    }
}
