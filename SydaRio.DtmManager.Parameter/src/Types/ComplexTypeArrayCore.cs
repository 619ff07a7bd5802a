/*
 * Stores an ordered array of complex-type entries in a data model under the parameter's base path.
 * The element count lives at metadata id 101. Each entry's data is kept under the elements root,
 * keyed by its string id. The indices root holds slots 0..Count-1, each storing one entry's id.
 * Insert, RemoveAt, Swap and Move only rewrite those id slots, carrying ids along through SetIdAt,
 * which returns the id it replaced, so entry data never moves. Initialize must run before use
 * because it creates the count value. GetAt and ArrayEnumerator build a fresh wrapper from the
 * lazily created element template on each access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.Types
{
    public abstract class ComplexTypeArrayCore<TEntryType> : ParameterCore, 
        IComplexTypeArray<TEntryType> where TEntryType : IComplexType
    {
        /// <summary>
        /// Path segment under the base path that holds the element count; Initialize creates it
        /// with value 0, and the Count property reads and writes it.
        /// </summary>
        private const ushort ArrayCountPropertyId = 101;

        /// <summary>
        /// Built once by GetElementTemplate on first use, then shared by inserts, GetAt and
        /// enumerators.
        /// </summary>
        private ParameterTemplate _elementTemplate;

        protected abstract ParameterTemplate CreateElementTemplate();

        protected ComplexTypeArrayCore(ValueSource valueSource) : base(valueSource)
        {
        }

        public TEntryType Append()
        {
            // Inserting at position Count places the new entry after the last one.
            return Insert(Count);
        }

        public TEntryType Insert(int index)
        {
            // The "D" format gives a hyphenated GUID string, so each appended entry gets a fresh
            // id to key its data under the elements root.
            var uniqueId = Guid.NewGuid().ToString("D");
            return InsertInternal(index, uniqueId);
        }

        public TEntryType Insert(int index, string id)
        {
            return InsertInternal(index, id);
        }

        private ParameterTemplate GetElementTemplate()
        {
            // Lazy initialization of the element template
            if (_elementTemplate == null)
            {
                _elementTemplate = CreateElementTemplate();
            }

            return _elementTemplate;
        }
        /// <summary>
        /// Clamps an out-of-range index to the end: with Count 4, both index -3 and index 10 become
        /// 4. The method creates the entry's data, opens a new slot at the old Count, then ripples
        /// ids rightward from the target position. Example: slots [a,b,c], insert x at 1. Slot 3 is
        /// created as null. Position 1 gets x and carries b, position 2 gets b and carries c,
        /// position 3 gets c. The result is [a,x,b,c].
        /// </summary>
        protected TEntryType InsertInternal(int index, string id)
        {
            // Correct the index if it is invalid
            if (index < 0 || index > Count)
            {
                index = Count;
            }

            // Create root path for the element representation
            ParameterOperations paraOperations = new ParameterOperations(_dataModel);
            ElementPath elementsRootPath = paraOperations.BuildArrayElementsRootPath(_basePath);
            ElementPath indicesRootPath = paraOperations.BuildArrayIndicesRootPath(_basePath);

            ElementPath newElementPath = PathFactory.Create(elementsRootPath, id);

            // Create and initialize new element instance based on the element template
            IComplexType newElement = GetElementTemplate().CreateArrayElement(newElementPath, _dataModel, _valueSource);
           
            //Create store model for element
            GetElementTemplate().CreateData(newElementPath, _dataModel);
            newElement.Initialize(newElementPath, GetElementTemplate(), _dataModel);

            // Insert the id at the specified position
            int newCount = Count + 1;
            ElementPath tempPath = PathFactory.Create(indicesRootPath, newCount - 1);
            // The new last slot must exist before the shift loop writes to it; it starts as null
            // with type string.
            _dataModel.WriteAccess.CreateValue(tempPath, null, StorageClass.Dynamic, typeof(string));


            string tempId = id;
            
            // The loop uses the local newCount, because Count is only updated after the shift.
            for (int position = index; position < newCount; ++position)
            {
                tempId = SetIdAt(position, tempId);
            }


            // Update count of elements
            Count = newCount;

            return (TEntryType)newElement;
        }
        /// <summary>
        /// Reads the id stored in the slot at this position.
        /// </summary>
        private string GetIdAt(int index)
        {
            ParameterOperations paraOperations = new ParameterOperations(_dataModel);
            ElementPath indicesRootPath =paraOperations.BuildArrayIndicesRootPath(_basePath);

            ElementPath targetPath = PathFactory.Create(indicesRootPath, index);
            return (string)_dataModel.ReadAccess.GetValue(targetPath);
        }

        /// <summary>
        /// Scans every slot under the indices root and returns the slot's path id as the position,
        /// or -1 if no slot holds the id. If several slots match, the last one visited wins.
        /// </summary>
        private int GetIndexById(string id)
        {
            ParameterOperations paraOperations = new ParameterOperations(_dataModel);
            ElementPath indicesRootPath = paraOperations.BuildArrayIndicesRootPath(_basePath);

            int index = -1;
            _dataModel.ReadAccess.ForEachValueAt(indicesRootPath, (path) =>
            {
                String idTemp = (String)_dataModel.ReadAccess.GetValue(path);
                if (idTemp == id)
                {
                    index = (int)path.Id;
                }
            });

            return index;
        }

        /// <summary>
        /// Returning the replaced id lets callers carry each displaced id into the next slot during
        /// a shift.
        /// </summary>
        private string SetIdAt(int index, string id)
        {
            ParameterOperations paraOperations = new ParameterOperations(_dataModel);
            ElementPath indicesRootPath = paraOperations.BuildArrayIndicesRootPath(_basePath);

            ElementPath targetPath = PathFactory.Create(indicesRootPath, index);
            string oldId = (string)_dataModel.ReadAccess.GetValue(targetPath);

            _dataModel.WriteAccess.SetValue(targetPath, id);
            return oldId;
        }

        /// <summary>
        /// Maps the position to an id through the indices slot, then wraps the data at elements/id.
        /// A new wrapper is created on every call, so no instance is cached.
        /// </summary>
        public TEntryType GetAt(int index)
        {
            if (index >= Count || index < 0)
            {
                throw new IndexOutOfRangeException();
            }

            ParameterOperations paraOperations = new ParameterOperations(_dataModel);
            ElementPath elementsRootPath = paraOperations.BuildArrayElementsRootPath(_basePath);
            ElementPath indicesRootPath = paraOperations.BuildArrayIndicesRootPath(_basePath);


            // Get the relative element path by reading the element id
            ElementPath id = PathFactory.Create(indicesRootPath, index);
            string name = (string)_dataModel.ReadAccess.GetValue(id);
            ElementPath elementPath = PathFactory.Create(elementsRootPath, name);

            // Create the element instance based on the element id
            IComplexType element = GetElementTemplate().CreateArrayElement(elementPath, _dataModel, _valueSource);

            return (TEntryType)element;
        }

        /// <summary>
        /// First removes the entry's data, then shifts ids left by walking from the last slot down
        /// to the removed position. Example: slots [a,b,c,d], remove index 1. Slot 3 gets null and
        /// carries d, slot 2 gets d and carries c, slot 1 gets c. The slots become [a,c,d,null],
        /// and then the now-empty slot 3 is deleted.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (index >= Count || index < 0)
            {
                throw new IndexOutOfRangeException();
            }

            // Get the id of the element that should be removed
            string id = GetIdAt(index);

            ParameterOperations paraOperations = new ParameterOperations(_dataModel);
            ElementPath elementsRootPath = paraOperations.BuildArrayElementsRootPath(_basePath);
            ElementPath indicesRootPath = paraOperations.BuildArrayIndicesRootPath(_basePath);

            // Remove the element

            ElementPath removedElementPath = PathFactory.Create(elementsRootPath, id);
            _dataModel.WriteAccess.Remove(removedElementPath);

            // Shift all following elements back by one position
            int newCount = Count - 1;
            string tempId = null;
            for (int position = newCount; position >= index; --position)
            {
                tempId = SetIdAt(position, tempId);
            }

            ElementPath removeIndcePath = PathFactory.Create(indicesRootPath, newCount);
            _dataModel.WriteAccess.Remove(removeIndcePath);

            // Update count of elements
            Count = newCount;
        }

        /// <summary>
        /// Throws ArgumentException when no slot holds the id; otherwise the removal goes through
        /// RemoveAt.
        /// </summary>
        public void RemoveById(string id)
        {
            int targetIndex = GetIndexById(id);

            if (targetIndex < 0)
            {
                throw new ArgumentException("No element with the given id exists in the array.");
            }

            RemoveAt(targetIndex);
        }

        /// <summary>
        /// Writes id1 into index2, takes the id it replaced, and writes that into index1. When the
        /// two indices are equal, the same id is written back and nothing changes.
        /// </summary>
        public void Swap(int index1, int index2)
        {
            if (index1 >= Count || index1 < 0)
            {
                throw new IndexOutOfRangeException();
            }

            if (index2 >= Count || index2 < 0)
            {
                throw new IndexOutOfRangeException();
            }

            string id1 = GetIdAt(index1);
            string id2 = SetIdAt(index2, id1);
            SetIdAt(index1, id2);
        }

        /// <summary>
        /// Rotates ids between the two positions. Example with [a,b,c,d]: moving 3 to 1 carries d
        /// rightward from 1, giving [a,d,b,c]. Moving 0 to 2 carries a leftward from 2, giving
        /// [b,c,a,d].
        /// </summary>
        public void Move(int fromIndex, int toIndex)
        {
            if (fromIndex >= Count || fromIndex < 0)
            {
                throw new IndexOutOfRangeException();
            }

            if (toIndex >= Count || toIndex < 0)
            {
                throw new IndexOutOfRangeException();
            }

            if (fromIndex == toIndex)
            {
                return;
            }

            string tempId = GetIdAt(fromIndex);
            if (toIndex < fromIndex)
                for (int index = toIndex; index <= fromIndex; ++index)
                {
                    tempId = SetIdAt(index, tempId);
                }
            else
                for (int index = toIndex; index >= fromIndex; --index)
                {
                    tempId = SetIdAt(index, tempId);
                }

        }

        /// <summary>
        /// The count value is created only when its path is missing, so wrapping data that already
        /// exists keeps its count and elements.
        /// </summary>
        public void Initialize(ElementPath basePath, ParameterTemplate template, IDataModel dataModel)
        {
            base.Initialize(basePath, template, dataModel);

            //Initialize the data if needed
            ElementPath targetEleme = PathFactory.Create(_basePath, ArrayCountPropertyId);
            if (!_dataModel.ReadAccess.IsValidPath(targetEleme))
            {
                //This is initial creation
                dataModel.WriteAccess.CreateValue(targetEleme, null, StorageClass.Dynamic, typeof(int));
                dataModel.WriteAccess.SetValue(targetEleme, 0);
            }
        }

        /// <summary>
        /// Count is stored in the data model rather than in a field; the private setter means only
        /// insert and remove change it.
        /// </summary>
        public int Count
        {
            get { return GetMetadataValue<int>(ArrayCountPropertyId); }
            private set { SetMetadataValue(ArrayCountPropertyId, value); }
        }

        /// <summary>
        /// Each call returns a new enumerator, which stands in for the unsupported Reset.
        /// </summary>
        public IEnumerator<TEntryType> GetEnumerator()
        {
            return new ArrayEnumerator<TEntryType>(_basePath, GetElementTemplate(), _dataModel, _valueSource);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // A list enumerator wrapper.
    // The list enumerator wrapper is responsible for wrapping data model enumerator and wrapping
    // element id to complex type.

    class ArrayEnumerator<TValue> : IEnumerator<TValue> where TValue : IComplexType
    {
        private readonly ElementPath _basePath;
        private readonly IParameterTemplate _template;

        private readonly IDataModel _dataModel;
        private readonly ValueSource _valueSource;

        /// <summary>
        /// The slot paths are collected on the first MoveNext, not in the constructor.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Snapshot of index slot paths in position order; _currentIndex stays at -1 until the
        /// first MoveNext.
        /// </summary>
        private readonly List<ElementPath> _parameterPaths;
        private int _currentIndex;

        public ArrayEnumerator(
            ElementPath basePath, 
            IParameterTemplate template,
            IDataModel dataModel, 
            ValueSource valueSource)
        {
            _basePath = basePath;
            _template = template;
            _dataModel = dataModel;
            _valueSource = valueSource;

            _initialized = false;

            _parameterPaths = new List<ElementPath>();
            _currentIndex = -1;

            Current = default(TValue);
        }

        public void Dispose()
        {
            
        }

        /// <summary>
        /// The set of slots is fixed at the first call, but the id in each slot is read only when
        /// that slot is reached.
        /// </summary>
        public bool MoveNext()
        {
            if (!_initialized)
            {
                Inititialize();
            }

            // Once past the end, _currentIndex keeps growing, so every later call also returns
            // false and leaves Current at default.
            if (++_currentIndex >= _parameterPaths.Count)
            {
                Current = default(TValue);
                return false;
            }

            ParameterOperations paraOperations = new ParameterOperations(_dataModel);
            ElementPath elementsRootPath = paraOperations.BuildArrayElementsRootPath(_basePath);
                     

            string id = (string)_dataModel.ReadAccess.GetValue(_parameterPaths[_currentIndex]);
            ElementPath elementPath = PathFactory.Create(elementsRootPath, id);
            IComplexType element = _template.CreateArrayElement(elementPath, _dataModel, _valueSource);
            Current = (TValue)element;

            return true;
        }

        public void Reset()
        {
            // Rewinding is not supported; call GetEnumerator again to iterate anew.
            throw new NotSupportedException();
        }

        public TValue Current { get; private set; }

        object IEnumerator.Current { get { return Current; } }

        /// <summary>
        /// Probes slots 0, 1, 2 and so on until the first missing path, so iteration stops at the
        /// first gap. With Count 3, it collects slots 0 to 2 and stops at 3.
        /// </summary>
        private void Inititialize()
        {
            ParameterOperations paraOperations = new ParameterOperations(_dataModel);
            ElementPath indicesRootPath = paraOperations.BuildArrayIndicesRootPath(_basePath);


            // Save all possible id paths to the list to be able to iterate over it
            int index = 0;
            ElementPath currentPath = PathFactory.Create(indicesRootPath, index);

            while (_dataModel.ReadAccess.IsValidPath(currentPath))
            {
                _parameterPaths.Add(currentPath);

                ++index;
                currentPath = PathFactory.Create(indicesRootPath, index);
            }

            _initialized = true;
        }
    }
}
