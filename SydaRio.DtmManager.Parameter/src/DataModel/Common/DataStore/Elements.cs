using System;
using System.Collections.Generic;
using System.Linq;

namespace SydaRio.DtmManager.Parameter.DataModel.Common.DataStore
{
    /// <summary>
    /// What nodes and values share: their path, a caller-defined tag and the storage class.
    /// </summary>
    internal abstract class Element
    {
        protected Element(ElementPath path, object tag, StorageClass storageClass)
        {
            Path = path;
            Tag = tag;
            StorageClass = storageClass;
        }

        public ElementPath Path { get; private set; }
        public object Tag { get; private set; }
        public StorageClass StorageClass { get; private set; }
    }

    /// <summary>
    /// A node lists the paths of its child nodes and of its values, in the order they were added.
    /// </summary>
    internal class NodeElement : Element
    {
        private readonly List<ElementPath> _children = new List<ElementPath>();
        private readonly List<ElementPath> _values = new List<ElementPath>();

        public NodeElement(ElementPath path, object tag, StorageClass storageClass)
            : base(path, tag, storageClass)
        {
        }

        public void AddChild(ElementPath path)
        {
            if (!_children.Contains(path))
            {
                _children.Add(path);
            }
        }

        public void AddValue(ElementPath path)
        {
            if (!_values.Contains(path))
            {
                _values.Add(path);
            }
        }

        public void RemoveChild(object id)
        {
            _children.RemoveAll(path => Equals(path.Id, id));
        }

        public void RemoveValue(object id)
        {
            _values.RemoveAll(path => Equals(path.Id, id));
        }

        public bool ContainsValue(ElementPath path)
        {
            return _values.Contains(path);
        }

        /// <summary>
        /// Both walks run over a copy of the list, so the action may change it.
        /// </summary>
        public void ForEachChild(PathAction action)
        {
            foreach (var path in _children.ToArray())
            {
                action(path);
            }
        }

        public void ForEachValue(PathAction action)
        {
            foreach (var path in _values.ToArray())
            {
                action(path);
            }
        }

        public void Clear()
        {
            _children.Clear();
            _values.Clear();
        }
    }

    /// <summary>
    /// A typed value with its metadata entries. A new value holds the default of its type (null
    /// for reference and nullable types).
    /// </summary>
    internal class ValueElement : Element
    {
        private readonly Dictionary<ushort, IMetadataElement> _metadata = new Dictionary<ushort, IMetadataElement>();

        public ValueElement(ElementPath path, object tag, StorageClass storageClass, Type valueType)
            : base(path, tag, storageClass)
        {
            ValueType = valueType;
            if (valueType != null && valueType.IsValueType)
            {
                Value = Activator.CreateInstance(valueType);
            }
        }

        public Type ValueType { get; private set; }

        public object Value { get; set; }

        public bool ContainsMetadata(ushort metadataId)
        {
            return _metadata.ContainsKey(metadataId);
        }

        public Type GetMetadataTypeInfo(ushort metadataId)
        {
            return GetMetadata(metadataId).ValueType;
        }

        public object GetMetadataValue(ushort metadataId)
        {
            return GetMetadata(metadataId).Value;
        }

        public void SetMetadataValue(ushort metadataId, object value)
        {
            GetMetadata(metadataId).Value = value;
        }

        /// <summary>
        /// Returns a copy, so the caller may keep or change it.
        /// </summary>
        public IEnumerable<KeyValuePair<ushort, IMetadataElement>> GetMetadataCollection()
        {
            return _metadata.ToList();
        }

        public void AddMetadata(ushort metadataId, IMetadataElement metadataElement)
        {
            if (metadataElement == null)
            {
                throw new ArgumentNullException("metadataElement");
            }
            if (_metadata.ContainsKey(metadataId))
            {
                throw new ArgumentException(string.Format("The metadata '{0}' of value element '{1}' already exists.", metadataId, Path));
            }
            _metadata.Add(metadataId, metadataElement);
        }

        public void AddMetadataRange(IEnumerable<KeyValuePair<ushort, IMetadataElement>> metadataElementSets)
        {
            foreach (var pair in metadataElementSets)
            {
                AddMetadata(pair.Key, pair.Value);
            }
        }

        public void RemoveMetadata(ushort metadataId)
        {
            if (!_metadata.Remove(metadataId))
            {
                throw new ArgumentException(string.Format("The metadata '{0}' of value element '{1}' doesn't exist.", metadataId, Path));
            }
        }

        private IMetadataElement GetMetadata(ushort metadataId)
        {
            IMetadataElement metadataElement;
            if (!_metadata.TryGetValue(metadataId, out metadataElement))
            {
                throw new ArgumentException(string.Format("The metadata '{0}' of value element '{1}' doesn't exist.", metadataId, Path));
            }
            return metadataElement;
        }
    }

    /// <summary>
    /// A metadata entry; Path is the value element it belongs to.
    /// </summary>
    internal class MetadataElement : IMetadataElement
    {
        public MetadataElement(ElementPath path, object tag, StorageClass storageClass, Type valueType)
        {
            Path = path;
            Tag = tag;
            StorageClass = storageClass;
            ValueType = valueType;
            if (valueType != null && valueType.IsValueType)
            {
                Value = Activator.CreateInstance(valueType);
            }
        }

        public ElementPath Path { get; private set; }
        public object Tag { get; private set; }
        public StorageClass StorageClass { get; private set; }
        public Type ValueType { get; private set; }
        public object Value { get; set; }
    }

    internal static class ParameterUtils
    {
        /// <summary>
        /// Equal when both are null, Equals says so, or both are collections with equal items in
        /// the same order (so two byte arrays with the same content are equal).
        /// </summary>
        public static bool AreEqual(object left, object right)
        {
            if (ReferenceEquals(left, right) || Equals(left, right))
            {
                return true;
            }
            var leftItems = left as System.Collections.IEnumerable;
            var rightItems = right as System.Collections.IEnumerable;
            if (leftItems == null || rightItems == null || left is string)
            {
                return false;
            }
            return leftItems.Cast<object>().SequenceEqual(rightItems.Cast<object>());
        }
    }

    /// <summary>
    /// Pending changes over a model that can be written back or dropped.
    /// </summary>
    internal interface IDataContainerWorkingCopy
    {
        bool IsDirty { get; }
        void UndoChanges();
        void CommitChanges();
    }
}
