/*
 * Keeps a tree of node and value elements in one DataStore, each addressed by an ElementPath, and
 * exposes it through read and write interfaces. ReadAccess and WriteAccess both return the same
 * private DataModelImpl, so a write is visible to reads at once and each model has exactly one
 * store. Creating an element first adds it to the store and then registers its path with its
 * parent node. Removing does the reverse: it unlinks the element from the parent, then deletes it,
 * and a node is deleted depth-first together with its values. Metadata hangs off value elements
 * and is always reached by first looking up the value at the given path.
 */
using System;
using System.Collections.Generic;
using SydaRio.DtmManager.Parameter.DataModel.Common.DataStore;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.DataModel.Common
{
    /// <summary>
    /// Innermost model in a wrapper chain. GetWrappedDataModel returns null here, while a wrapper
    /// such as DataModelEvents returns the model it wraps.
    /// </summary>
    public class BaseDataModel : IDataModel
    {
        /// <summary>
        /// One object serves as both the read and the write side, so both views share one store.
        /// </summary>
        private readonly DataModelImpl _impl;

        /// <summary>
        /// Starts with a fresh, empty DataStore that belongs to this model alone.
        /// </summary>
        public BaseDataModel()
        {
            _impl = new DataModelImpl();
        }

        /// <summary>
        /// Lets code in the same assembly build a model over an existing store. A null store is
        /// rejected by the DataModelImpl constructor with ArgumentNullException.
        /// </summary>
        internal BaseDataModel(DataStore.DataStore dataStore)
        {
            _impl = new DataModelImpl(dataStore);
        }

        public IReadAccess ReadAccess
        {
            get { return _impl; }
        }

        public IWriteAccess WriteAccess
        {
            get { return _impl; }
        }

        public IDataModel GetWrappedDataModel()
        {
            return null;
        }

        /// <summary>
        /// Puts the read, write and metadata interfaces on one object over one DataStore. Every
        /// member delegates to the store or to an element fetched from it.
        /// </summary>
        private class DataModelImpl : IReadAccess, IMetadataReadAccess, IWriteAccess, IMetadataWriteAccess
        {
            private readonly DataStore.DataStore _dataStore;

            public DataModelImpl()
            {
                _dataStore = new DataStore.DataStore();
            }

            public DataModelImpl(DataStore.DataStore dataStore)
            {
                if (dataStore == null)
                {
                    throw new ArgumentNullException("dataStore");
                }
                _dataStore = dataStore;
            }

            #region Read

            public object GetTag(ElementPath path)
            {
                return _dataStore.GetElement(path).Tag;
            }

            public StorageClass GetStorageClass(ElementPath path)
            {
                return _dataStore.GetElement(path).StorageClass;
            }

            public Type GetTypeInfo(ElementPath path)
            {
                return _dataStore.GetValue(path).ValueType;
            }

            public object GetValue(ElementPath path)
            {
                return _dataStore.GetValue(path).Value;
            }

            public bool IsValidNodePath(ElementPath path)
            {
                return _dataStore.IsValidNodePath(path);
            }

            /// <summary>
            /// Unlike IsValidNodePath, this does not ask the store directly. It asks the parent
            /// node whether it lists the path among its values. A value whose parent is null or
            /// empty is therefore never valid. For example, a value created directly under the root
            /// gets no parent registration in CreateValue, so this returns false for it even though
            /// it exists in the store.
            /// </summary>
            public bool IsValidValuePath(ElementPath path)
            {
                var parent = path.Parent;
                if (parent == null || parent.IsEmptyPath)
                {
                    return false;
                }

                NodeElement parentNode;
                // TryGetNode turns a missing parent into false instead of an exception.
                return (_dataStore.TryGetNode(parent, out parentNode) && parentNode.ContainsValue(path));
            }

            public bool IsValidPath(ElementPath path)
            {
                return _dataStore.IsValidPath(path);
            }

            public ElementType GetElementType(ElementPath path)
            {
                return _dataStore.GetElementType(path);
            }

            /// <summary>
            /// Visits every node in the store and hands only its path to the callback.
            /// </summary>
            public void ForEachNode(PathAction action)
            {
                _dataStore.ForEachNode(node => action.Invoke(node.Path));
            }

            public void ForEachValue(PathAction action)
            {
                _dataStore.ForEachValue(value => action.Invoke(value.Path));
            }

            /// <summary>
            /// Child lists come from the registrations that CreateNode makes on the parent, not
            /// from scanning the store. A top-level node therefore never shows up as anyone's
            /// child.
            /// </summary>
            public void ForEachSubNodeAt(ElementPath path, PathAction action)
            {
                var node = _dataStore.GetNode(path);
                node.ForEachChild(action);
            }

            /// <summary>
            /// Value lists come from the registrations that CreateValue makes on the parent node.
            /// </summary>
            public void ForEachValueAt(ElementPath path, PathAction action)
            {
                var node = _dataStore.GetNode(path);
                node.ForEachValue(action);
            }

            #endregion

            #region Write

            /// <summary>
            /// Creates a new node element at the specified path using
            /// the tag and storage class parameters provided.
            /// 
            /// In case the node is created the path of the node is returned.
            /// </summary>
            public ElementPath CreateNode(ElementPath path, object tag, StorageClass storageClass)
            {
                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }

                // The node is stored first. The parent then records the child path, so that
                // ForEachSubNodeAt and the recursive DeleteNode can find it later.
                _dataStore.AddNode(path, tag, storageClass);

                // add node management information to object tree
                if (path.Parent != null && !path.Parent.IsEmptyPath)
                {
                    NodeElement parentNode;
                    if (!_dataStore.TryGetNode(path.Parent, out parentNode))
                    {
                        throw new ArgumentException("Parent node doesn't exist.");
                    }

                    // Without this link, Remove on an ancestor would not reach this node through
                    // DeleteNode.
                    parentNode.AddChild(path);
                }

                return path;
            }

            /// <summary>
            /// Creates a new value element at the provided path using
            /// the tag, storage class and type information.
            /// </summary>
            public ElementPath CreateValue(ElementPath path, object tag, StorageClass storageClass, Type type)
            {
                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }

                // Same order as CreateNode: store entry first, then registration with the parent.
                _dataStore.AddValue(path, tag, storageClass, type);

                // add node management information to object tree
                if (path.Parent != null && !(path.Parent.IsEmptyPath))
                {
                    NodeElement parentNode;
                    if (!_dataStore.TryGetNode(path.Parent, out parentNode))
                    {
                        throw new ArgumentException("Parent node doesn't exist.");
                    }

                    // The parent's value list is what IsValidValuePath and ForEachValueAt read,
                    // and what DeleteNode walks to remove values.
                    parentNode.AddValue(path);
                }

                return path;
            }

            /// <summary>
            /// Removes an Element at the specified path. In case of a
            /// value element path has to be a valid value path otherwise
            /// an exception is thrown.
            /// </summary>
            public void Remove(ElementPath path)
            {
                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }
                // The existence check comes first, so the GetElementType call below is always made
                // on a real element.
                if (!IsValidPath(path))
                {
                    throw new ArgumentException("Cannot delete non existing Element at: " + path);
                }

                var type = _dataStore.GetElementType(path);
                var parent = path.Parent;
                // The element is unlinked from its parent before the store entry goes, so the
                // parent never lists a path that has been removed. Top-level elements have no
                // parent link and skip this step.
                if (parent != null && !parent.IsEmptyPath)
                {
                    switch (type)
                    {
                        case ElementType.Node:
                            _dataStore.GetNode(parent).RemoveChild(path.Id);
                            break;
                        case ElementType.Value:
                            _dataStore.GetNode(parent).RemoveValue(path.Id);
                            break;
                        default:
                            throw new InvalidOperationException("Cannot handle unknown Element Type.");
                    }
                }

                // A node goes through DeleteNode so that its children and values leave the store
                // too. A value is a single store entry.
                switch (type)
                {
                    case ElementType.Node:
                        DeleteNode(path);
                        break;
                    case ElementType.Value:
                        _dataStore.Remove(path);
                        break;
                    default:
                        throw new InvalidOperationException("Cannot handle unknown Element Type.");
                }
            }

            /// <summary>
            /// Removes all Elements within this model.
            /// </summary>
            public void Clear()
            {
                // Delegates to the store's Clear. Unlike Remove, it does not walk nodes or unlink
                // parents.
                _dataStore.Clear();
            }

            /// <summary>
            /// Writes straight into the stored value element and raises no events. DataModelEvents
            /// adds notifications around this call.
            /// </summary>
            public void SetValue(ElementPath path, object value)
            {
                _dataStore.GetValue(path).Value = value;
            }

            /// <summary>
            /// The source argument is ignored here, so the write is the same as the two-argument
            /// overload. DataModelEvents still passes the source to its observers through the event
            /// args.
            /// </summary>
            public void SetValue(ElementPath path, object value, ValueSource source)
            {
                SetValue(path, value);
            }

            #endregion

            /// <summary>
            /// Each metadata method rejects a null value path itself, then delegates either to the
            /// store or to the value element found at that path.
            /// </summary>
            public bool IsValidMetadata(ElementPath valueElementPath, ushort metadataId)
            {
                if (valueElementPath == null)
                {
                    throw new ArgumentNullException("valueElementPath");
                }

                return _dataStore.IsValidMetadata(valueElementPath, metadataId);
            }

            public Type GetMetadataTypeInfo(ElementPath valueElementPath, UInt16 metadataId)
            {
                if (valueElementPath == null)
                {
                    throw new ArgumentNullException("valueElementPath");
                }

                var valueElement = _dataStore.GetValue(valueElementPath);
                return valueElement.GetMetadataTypeInfo(metadataId);
            }

            public object GetMetadataValue(ElementPath valueElementPath, ushort metadataId)
            {
                if (valueElementPath == null)
                {
                    throw new ArgumentNullException("valueElementPath");
                }

                var valueElement = _dataStore.GetValue(valueElementPath);
                return valueElement.GetMetadataValue(metadataId);
            }

            /// <summary>
            /// Returns the value element's own metadata collection, keyed by metadata id.
            /// </summary>
            public IEnumerable<KeyValuePair<ushort, IMetadataElement>> GetMetadataRange(ElementPath valueElementPath)
            {
                if (valueElementPath == null)
                {
                    throw new ArgumentNullException("valueElementPath");
                }

                var valueElement = _dataStore.GetValue(valueElementPath);
                return valueElement.GetMetadataCollection();
            }

            public void CreateMetadata(ElementPath valueElementPath, UInt16 metadataId, object tag, StorageClass storageClass, Type typeInfo)
            {
                if (valueElementPath == null)
                {
                    throw new ArgumentNullException("valueElementPath");
                }

                var valueElement = _dataStore.GetValue(valueElementPath);
                // Builds a new MetadataElement bound to the owning value's path from the given
                // tag, storage class and type. AddMetadata, by contrast, takes an element that is
                // already built.
                valueElement.AddMetadata(metadataId, new MetadataElement(valueElementPath, tag, storageClass, typeInfo));
            }

            public void RemoveMetadata(ElementPath valueElementPath, UInt16 metadataId)
            {
                if (valueElementPath == null)
                {
                    throw new ArgumentNullException("valueElementPath");
                }

                var valueElement = _dataStore.GetValue(valueElementPath);
                valueElement.RemoveMetadata(metadataId);
            }

            public void SetMetadataValue(ElementPath valueElementPath, UInt16 metadataId, object value)
            {
                if (valueElementPath == null)
                {
                    throw new ArgumentNullException("valueElementPath");
                }

                var valueElement = _dataStore.GetValue(valueElementPath);
                valueElement.SetMetadataValue(metadataId, value);
            }

            public void AddMetadata(ElementPath valueElementPath, UInt16 metadataId, IMetadataElement metadataElement)
            {
                if (valueElementPath == null)
                {
                    throw new ArgumentNullException("valueElementPath");
                }
                if (metadataElement == null)
                {
                    throw new ArgumentNullException("metadataElement");
                }

                var valueElement = _dataStore.GetValue(valueElementPath);
                valueElement.AddMetadata(metadataId, metadataElement);
            }

            public void AddMetadataRange(ElementPath valueElementPath, IEnumerable<KeyValuePair<ushort, IMetadataElement>> metadataElementSets)
            {
                if (valueElementPath == null)
                {
                    throw new ArgumentNullException("valueElementPath");
                }
                if (metadataElementSets == null)
                {
                    throw new ArgumentNullException("metadataElementSets");
                }

                var valueElement = _dataStore.GetValue(valueElementPath);
                valueElement.AddMetadataRange(metadataElementSets);
            }

            /// <summary>
            /// Deletes depth-first: each child node is deleted recursively, then this node's values
            /// are removed from the store, node.Clear() runs, and finally the node's own entry
            /// goes. For example, removing node A that has a child node B holding value v first
            /// calls DeleteNode on B, which removes v and then B. After that, A is removed.
            /// </summary>
            private void DeleteNode(ElementPath path)
            {
                var node = _dataStore.GetNode(path);
                node.ForEachChild(DeleteNode);
                node.ForEachValue(p => _dataStore.Remove(p));
                node.Clear();
                _dataStore.Remove(path);
            }
        }
    }
}
