using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Common.DataStore;
using SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.WorkingCopy;


namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy
{
    /// <summary>
    /// Working copy of a tree based data container.
    /// </summary>
    internal class DataContainerWorkingCopy : IDataContainerWorkingCopy, IReadAccess, IMetadataReadAccess, IWriteAccess, IMetadataWriteAccess
    {
        private readonly IDataModel _dataModel;
        /// <summary>
        /// Holds only added elements and changed copies of existing values. Anything not found here
        /// is read from the data model.
        /// </summary>
        private readonly Common.DataStore.DataStore _workingCopy;
        private readonly MetadataWorkingCopy _metadataWorkingCopy;
        /// <summary>
        /// Roots of added subtrees, that is, paths created under a parent that is not itself in the
        /// working copy.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<ElementPath> _added;
        /// <summary>
        /// Data model values whose value differs from the committed one.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<ElementPath> _modified;
        /// <summary>
        /// Data model paths passed to Remove. These are applied first on commit.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<ElementPath> _deleted;
        /// <summary>
        /// Data model elements removed in this copy, including their sub-elements. They are hidden
        /// from every read although the data model still holds them until commit.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<ElementPath> _invalidated;
        /// <summary>
        /// Paths reported by IsPathDirty. They are kept through DirtyPathesHelper and are not
        /// consulted by IsDirty.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<ElementPath> _dirtyPathes;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataContainerWorkingCopy"/> class.
        /// </summary>
        /// <param name="dataModel">The data model.</param>
        public DataContainerWorkingCopy(IDataModel dataModel)
            : this(dataModel, new Common.DataStore.DataStore())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataContainerWorkingCopy"/> class.
        /// </summary>
        /// <param name="dataModel">The data model.</param>
        /// <param name="dataStore">The data store for the working copy.</param>
        public DataContainerWorkingCopy(IDataModel dataModel, Common.DataStore.DataStore dataStore)
        {
            _dataModel = dataModel;
            // From here on the store belongs to this instance: commit, undo and Clear all empty
            // it.
            _workingCopy = dataStore;
            _metadataWorkingCopy = new MetadataWorkingCopy(dataModel);
            _added = new System.Collections.Generic.HashSet<ElementPath>();
            _modified = new System.Collections.Generic.HashSet<ElementPath>();
            _deleted = new System.Collections.Generic.HashSet<ElementPath>();
            _invalidated = new System.Collections.Generic.HashSet<ElementPath>();
            _dirtyPathes = new System.Collections.Generic.HashSet<ElementPath>();
        }

        #region IReadAccess Members

        /// <summary>
        /// Gets the data model.
        /// </summary>
        public IDataModel DataModel => _dataModel;

        /// <summary>
        /// Determines whether [is valid node path] [the specified path].
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// true, if a node at <paramref name="path" /> exists, otherwise false.
        /// </returns>
        public bool IsValidNodePath(ElementPath path)
        {
            // This check must come first, because the data model still reports a removed element
            // until the changes are committed.
            if (IsInvalidated(path))
            {
                return false; // are always removed nodes invalidated
            }
            return _workingCopy.IsValidNodePath(path) || DataModel.ReadAccess.IsValidNodePath(path);
        }

        /// <summary>
        /// Determines whether [is valid value path] [the specified path].
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// true, if a value at <paramref name="path" /> exists, otherwise false.
        /// </returns>
        public bool IsValidValuePath(ElementPath path)
        {
            if (IsInvalidated(path))
            {
                return false; // are always removed nodes invalidated
            }
            return _workingCopy.IsValidValuePath(path) || DataModel.ReadAccess.IsValidValuePath(path);
        }

        /// <summary>
        /// Determines whether [is valid path] [the specified path].
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// true, if a node or a value at <paramref name="path" /> exists, otherwise false.
        /// </returns>
        public bool IsValidPath(ElementPath path)
        {
            if (IsInvalidated(path))
            {
                return false; // are always removed nodes invalidated
            }
            return _workingCopy.IsValidPath(path) || DataModel.ReadAccess.IsValidPath(path);
        }

        /// <summary>
        /// Gets the type of the element at the given path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// The type of the element at <paramref name="path" />, Nothing if the element has been deleted.
        /// </returns>
        public ElementType GetElementType(ElementPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (IsInvalidated(path))
            {
                return ElementType.Nothing; // are always removed nodes invalidated
            }
            // A working copy element shadows the data model element at the same path.
            ElementType elementType = _workingCopy.GetElementType(path);
            if (elementType == ElementType.Nothing)
            {
                elementType = DataModel.ReadAccess.GetElementType(path);
            }
            return elementType;
        }

        /// <summary>
        /// Gets the tag of a node or value at the given path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// The tag of the element.
        /// </returns>
        /// <exception cref="System.ArgumentException">When there is no element at the given path.</exception>
        public object GetTag(ElementPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (IsInvalidated(path))
            {
                throw new ArgumentException("Element has been deleted: " + path);
            }

            // The working copy is asked first, so tags of added elements and of changed values
            // come from it.
            switch (_workingCopy.GetElementType(path))
            {
                case ElementType.Node:
                    return _workingCopy.GetNode(path).Tag;
                case ElementType.Value:
                    return _workingCopy.GetValue(path).Tag;
                case ElementType.Nothing:
                    return DataModel.ReadAccess.GetTag(path);
                default:
                    throw new System.InvalidOperationException("Cannot handle unknown Element Type.");
            }
        }

        /// <summary>
        /// Gets the storage class of an element at the given path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// The storage class of the element.
        /// </returns>
        /// <exception cref="System.ArgumentException">When there is no element at the given path.</exception>
        public StorageClass GetStorageClass(ElementPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (IsInvalidated(path))
            {
                throw new ArgumentException("Element has been deleted: " + path);
            }

            switch (_workingCopy.GetElementType(path))
            {
                case ElementType.Node:
                    return _workingCopy.GetNode(path).StorageClass;
                case ElementType.Value:
                    return _workingCopy.GetValue(path).StorageClass;
                case ElementType.Nothing:
                    return DataModel.ReadAccess.GetStorageClass(path);
                default:
                    throw new System.InvalidOperationException("Cannot handle unknown Element Type.");
            }
        }

        /// <summary>
        /// Gets the type of the value at the given path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The actual Type.</returns>
        /// <exception cref="System.ArgumentException">When there is no element at the given path.</exception>
        public System.Type GetTypeInfo(ElementPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (IsInvalidated(path))
            {
                throw new ArgumentException("Element has been deleted: " + path);
            }

            ValueElement value;
            // A changed or added value carries its own type in the working copy.
            if (_workingCopy.TryGetValue(path, out value))
            {
                return value.ValueType;
            }
            return DataModel.ReadAccess.GetTypeInfo(path);
        }

        /// <summary>
        /// Gets the value of an element at the given path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// The value of the element.
        /// </returns>
        /// <exception cref="System.ArgumentException">When there is no element at the given path.</exception>
        public object GetValue(ElementPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (IsInvalidated(path))
            {
                throw new ArgumentException("Element has been deleted: " + path);
            }

            ValueElement value;
            if (_workingCopy.TryGetValue(path, out value))
            {
                return value.Value;
            }
            return DataModel.ReadAccess.GetValue(path);
        }

        /// <summary>
        /// Executes an action for every available NodeElement.
        /// </summary>
        /// <param name="action">
        /// The action being executed for each element with a given path.
        /// </param>
        public void ForEachNode(PathAction action)
        {
            // Working copy nodes need no filter, because RemoveImpl takes removed nodes out of the
            // store.
            _workingCopy.ForEachNode(node => action(node.Path));
            DataModel.ReadAccess.ForEachNode(path =>
                                                {
                                                    // Data model nodes removed in this copy are skipped, and so are nodes it holds itself.
                                                    if (!_invalidated.Contains(path) && !_workingCopy.IsValidNodePath(path))
                                                    {
                                                        action(path);
                                                    }
                                                });
        }

        /// <summary>
        /// Executes an action for every available ValueElement.
        /// </summary>
        /// <param name="action">
        /// The action being executed for each element with a given path.
        /// </param>
        public void ForEachValue(PathAction action)
        {
            _workingCopy.ForEachValue(value => action(value.Path));
            DataModel.ReadAccess.ForEachValue(path =>
                                                  {
                                                      if (!_invalidated.Contains(path) && !_workingCopy.IsValidValuePath(path))
                                                      {
                                                          action(path);
                                                      }
                                                  });
        }

        /// <summary>
        /// Executes an action for every sub-element (node) of a given path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="action">
        /// The action being executed for each element with a given path.
        /// </param>
        /// <remarks>
        /// The current implementation is based on the underlying data store and puts all paths into a temporary list before executing the action for every element. This ensures that the collection of nodes on which the action is executed is not modified during the execution (e.g. by adding or removing nodes in the action).
        /// </remarks>
        public void ForEachSubNodeAt(ElementPath path, PathAction action)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (IsInvalidated(path))
            {
                throw new ArgumentException("Element has been deleted: " + path);
            }

            var paths = new System.Collections.Generic.List<ElementPath>();
            // The data model is asked only if it has the node. A node that exists only in the
            // working copy has no children there.
            if (DataModel.ReadAccess.IsValidNodePath(path))
            {
                DataModel.ReadAccess.ForEachSubNodeAt(path, elementPath =>
                                                                {
                                                                    if (!IsInvalidated(elementPath))
                                                                    {
                                                                        paths.Add(elementPath);
                                                                    }
                                                                });
            }

            NodeElement node;
            // A node held in the working copy knows its own children. For a node that exists only
            // in the data model, its added children are found among the roots in _added instead.
            if (_workingCopy.TryGetNode(path, out node))
            {
                node.ForEachChild(childPath =>
                                  {
                                      if (!paths.Contains(childPath))
                                      {
                                          paths.Add(childPath);
                                      }
                                  });
            }
            else
            {
                foreach (ElementPath addedPath in _added)
                {
                    if ((addedPath.Parent == path) && (!IsInvalidated(addedPath)) && _workingCopy.IsValidNodePath(addedPath) && !paths.Contains(addedPath))
                    {
                        paths.Add(addedPath);
                    }
                }
            }
            foreach (ElementPath p in paths)
            {
                action(p);
            }
        }

        /// <summary>
        /// Executes an action for every value of a given node.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="action">
        /// The action being executed for each element with a given path.
        /// </param>
        /// <remarks>
        /// The current implementation is based on the underlying data store and puts all paths into a temporary list before executing the action for every element. This ensures that the collection of nodes on which the action is executed is not modified during the execution (e.g. by adding or removing nodes in the action).
        /// </remarks>
        public void ForEachValueAt(ElementPath path, PathAction action)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (IsInvalidated(path))
            {
                throw new ArgumentException("Element has been deleted: " + path);
            }

            var paths = new System.Collections.Generic.List<ElementPath>();
            if (DataModel.ReadAccess.IsValidNodePath(path))
            {
                DataModel.ReadAccess.ForEachValueAt(path, elementPath =>
                                                              {
                                                                  if (!IsInvalidated(elementPath))
                                                                  {
                                                                      paths.Add(elementPath);
                                                                  }
                                                              });
            }

            NodeElement node;
            if (_workingCopy.TryGetNode(path, out node))
            {
                node.ForEachValue(elementPath =>
                                  {
                                      if (!IsInvalidated(elementPath) && !paths.Contains(elementPath))
                                      {
                                          paths.Add(elementPath);
                                      }
                                  });
            }
            else
            {
                // The working copy has no node here, so any added or modified values whose parent
                // is this node are found by scanning all values. The Contains check keeps a
                // modified data model value, which is listed both by the data model and by the
                // working copy, in the list only once.
                _workingCopy.ForEachValuePath(valuePath =>
                                                  {
                                                      if ((valuePath.Parent == path) && (!IsInvalidated(valuePath)) && !paths.Contains(valuePath))
                                                      {
                                                          paths.Add(valuePath);
                                                      }
                                                  });
            }
            foreach (ElementPath p in paths)
            {
                action(p);
            }
        }
        #endregion

        #region IWriteAccess Members

        /// <summary>
        /// Creates a new node at the given path with the specified tag and storage class.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="storageClass">The storage class.</param>
        /// <returns>The path of the element</returns>
        /// <exception cref="System.ArgumentException">When an element at the given path exists already or when there is no parent node (unless the path is a top level entry).</exception>
        public virtual ElementPath CreateNode(ElementPath path, object tag, StorageClass storageClass)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // This uses the combined view, so a node removed in this copy can be created again at
            // the same path.
            if (IsValidNodePath(path))
            {
                throw new ArgumentException("Cannot create new NodeElement, as it already exists.");
            }
            // A null or empty parent means a top level entry, which needs no parent node.
            if ((path.Parent != null) && !path.Parent.IsEmptyPath && !IsValidNodePath(path.Parent))
            {
                throw new ArgumentException("Parent node doesn't exist.");
            }
            _workingCopy.AddNode(path, tag, storageClass);
            AddDirtyPath(path);
            NodeElement node;
            bool parentNodeFound = _workingCopy.TryGetNode(path.Parent, out node);
            // The parent is itself an added node, so this node is reached through the parent when
            // the subtree is committed.
            if (parentNodeFound)
            {
                node.AddChild(path);
            }

            // The parent is not in the working copy, so this path becomes a root in _added and
            // commit copies it with its subtree.
            if (!parentNodeFound)
            {
                _added.Add(path);
            }
            // Removing it from _invalidated lets a removed data model path be created again; the
            // delete recorded for it or its ancestor still runs first on commit.
            _invalidated.Remove(path);
            return path;
        }

        /// <summary>
        /// Creates a new value with the given path, tag, storage class and type.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="storageClass">The storage class.</param>
        /// <param name="type">The type.</param>
        /// <returns>The path of the value element.</returns>
        /// <exception cref="System.ArgumentException">When an element at the given path exists already or when there is no parent node.</exception>
        public virtual ElementPath CreateValue(ElementPath path, object tag, StorageClass storageClass, System.Type type)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // A removed value counts as missing here, so it can be created again.
            if (IsValidValuePath(path))
            {
                throw new ArgumentException("Cannot create new Value, as it already exists.");
            }
            if ((path.Parent != null) && !path.Parent.IsEmptyPath && !IsValidNodePath(path.Parent))
            {
                throw new ArgumentException("Parent node doesn't exist.");
            }
            _workingCopy.AddValue(path, tag, storageClass, type);
            AddDirtyPath(path);
            NodeElement node;
            bool parentNodeFound = _workingCopy.TryGetNode(path.Parent, out node);
            // The parent is an added node, so the value is committed together with it.
            if (parentNodeFound)
            {
                node.AddValue(path);
            }

            // Same rule as in CreateNode: this value becomes a root in _added, and any
            // invalidation of a removed data model value at this path is lifted.
            if (!parentNodeFound)
            {
                _added.Add(path);
            }
            _invalidated.Remove(path);
            return path;
        }

        /// <summary>
        /// Removes the element at the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        public virtual void Remove(ElementPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // The type is read before RemoveImpl runs, because afterwards the path reads as
            // Nothing.
            ElementType elementType = GetElementType(path);
            // A path inside an added subtree has nothing left to commit, so its dirty mark is
            // withdrawn.
            if (IsAddedPath(path))
            {
                RemoveDirtyPath(path);
            }
            RemoveImpl(path);

            ElementPath parentNode = path.Parent;
            // The element is detached from its parent node in the working copy, so that neither
            // commit nor child enumeration reaches it again.
            if ((parentNode != null) && !parentNode.IsEmptyPath && _workingCopy.IsValidNodePath(parentNode))
            {
                if (elementType == ElementType.Node)
                {
                    _workingCopy.GetNode(parentNode).RemoveChild(path.Id);
                }
                if (elementType == ElementType.Value)
                {
                    _workingCopy.GetNode(parentNode).RemoveValue(path.Id);
                }
            }

            // Only the path passed here is recorded for deletion. Its sub-elements are invalidated
            // by RemoveImpl but not added to _deleted.
            if (elementType == ElementType.Node)
            {
                if (DataModel.ReadAccess.IsValidNodePath(path))
                {
                    if (!_deleted.Contains(path))
                    {
                        _deleted.Add(path);
                    }
                }
            }
            else if (DataModel.ReadAccess.IsValidValuePath(path))
            {
                if (!_deleted.Contains(path))
                {
                    _deleted.Add(path);
                }
            }
        }

        /// <summary>
        /// Clears this data container (loosing all its content).
        /// </summary>
        public void Clear()
        {
            // Same effect as UndoChanges.
            ClearWorkingCopy();
        }

        /// <summary>
        /// Sets the value for the value element at the given path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="value">The value.</param>
        /// <remarks>
        /// This method only marks the value as changed as soon as its new value is actually different from its old one.
        /// </remarks>
        public virtual void SetValue(ElementPath path, object value)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (IsInvalidated(path))
            {
                throw new ArgumentException("Element has been deleted: " + path);
            }

            // The comparison is against the data model, not the working copy. Setting a value back
            // to its committed value therefore drops the pending change and its dirty mark.
            bool isValuePath = DataModel.ReadAccess.IsValidValuePath(path) && !IsAddedPath(path);
            bool valueChanged = true;
            if (isValuePath)
            {
                object oldValue = DataModel.ReadAccess.GetValue(path);
                valueChanged = !ParameterUtils.AreEqual(value, oldValue);
            }
            if (!valueChanged)
            {
                if (_modified.Contains(path))
                {
                    _workingCopy.Remove(path);
                    _modified.Remove(path);
                    RemoveDirtyPath(path);
                }
            }
            else
            {
                // First change to a data model value: its tag, storage class and type are copied
                // so the working copy entry matches the original.
                if (!_workingCopy.IsValidValuePath(path))
                {
                    object tag = DataModel.ReadAccess.GetTag(path);
                    StorageClass storageClass = DataModel.ReadAccess.GetStorageClass(path);
                    System.Type type = DataModel.ReadAccess.GetTypeInfo(path);
                    _workingCopy.AddValue(path, tag, storageClass, type);
                }
                _workingCopy.GetValue(path).Value = value;

                // A value that exists only in the working copy is committed through its added
                // root, so it is not tracked in _modified. Such values always count as changed
                // because there is no data model value to compare against.
                if (isValuePath)
                {
                    if (!_modified.Contains(path))
                    {
                        _modified.Add(path);
                        AddDirtyPath(path);
                    }
                }
            }
        }
        /// <summary>
        /// Sets the value for the value element at the given path, as side effect of the specified source.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="value">The value.</param>
        /// <param name="source">The source.</param>
        public void SetValue(ElementPath path, object value, Rules.ValueSource source)
            => SetValue(path, value); // ignore the source because it is irrelevant while the sideeffects are not applied, because the sideeffect rule, which causes the the SetValue to occur, has already checked the conditions of the source
        #endregion

        #region IMetadataReadAccess Members

        /// <summary>
        /// Determines whether metadata defined by metadataId at the given valueElementPath is valid.
        /// </summary>
        /// <param name="valueElementPath">The value element path.</param>
        /// <param name="metadataId">The metadata id.</param>
        /// <returns>true, if a metadata at <paramref name="valueElementPath" /> with given id exists, otherwise false.</returns>
        public bool IsValidMetadata(ElementPath valueElementPath, ushort metadataId)
        {
            // Metadata of a removed value is reported as missing, even though the data model may
            // still hold it.
            if (IsInvalidated(valueElementPath))
            {
                return false; // are always removed nodes invalidated
            }
            return _metadataWorkingCopy.IsValidMetadata(valueElementPath, metadataId);
        }

        /// <summary>
        /// Gets the type of the metadata element.
        /// </summary>
        /// <param name="valueElementPath">The value element path.</param>
        /// <param name="metadataId">The metadata id.</param>
        /// <returns>The actual Type.</returns>
        /// <exception cref="System.ArgumentException">When there is no element at the given path.</exception>
        public System.Type GetMetadataTypeInfo(ElementPath valueElementPath, ushort metadataId)
        {
            if (valueElementPath == null)
            {
                throw new ArgumentNullException("valueElementPath");
            }

            if (IsInvalidated(valueElementPath))
            {
                throw new ArgumentException("Element has been deleted: " + valueElementPath);
            }
            return _metadataWorkingCopy.GetMetadataTypeInfo(valueElementPath, metadataId);
        }

        /// <summary>
        /// Gets the value of an element at the given path.
        /// </summary>
        /// <param name="valueElementPath">The value element path.</param>
        /// <param name="metadataId">The metadata id.</param>
        /// <returns>
        /// The value of the metadata element.
        /// </returns>
        /// <exception cref="System.ArgumentException">When there is no metadata element at the given path.</exception>
        public object GetMetadataValue(ElementPath valueElementPath, ushort metadataId)
        {
            if (valueElementPath == null)
            {
                throw new ArgumentNullException("valueElementPath");
            }

            if (IsInvalidated(valueElementPath))
            {
                throw new ArgumentException("Element has been deleted: " + valueElementPath);
            }

            return _metadataWorkingCopy.GetMetadataValue(valueElementPath, metadataId);
        }

        /// <summary>
        /// Gets the metadata range.
        /// </summary>
        /// <param name="valueElementPath">The value element path.</param>
        /// <returns>
        /// A collection of pairs of metadataId and metadata element.
        /// </returns>
        /// <exception cref="System.ArgumentException">When there is no metadata element at the given path.</exception>
        public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<ushort, Common.IMetadataElement>> GetMetadataRange(ElementPath valueElementPath)
        {
            if (valueElementPath == null)
            {
                throw new ArgumentNullException("valueElementPath");
            }

            if (IsInvalidated(valueElementPath))
            {
                throw new ArgumentException("Element has been deleted: " + valueElementPath);
            }
            return _metadataWorkingCopy.GetMetadataRange(valueElementPath);
        }
        #endregion

        #region IMetadataWriteAccess Members

        /// <summary>
        /// Create metadata on the given value element with the given id, tag, storageclass and type.
        /// </summary>
        /// <param name="valueElementPath">The value element path.</param>
        /// <param name="metadataId">The metadata id.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="storageClass">The storage class.</param>
        /// <param name="typeInfo">The type info.</param>
        public virtual void CreateMetadata(ElementPath valueElementPath, ushort metadataId, object tag,
                                           StorageClass storageClass, System.Type typeInfo)
        {
            if (valueElementPath == null)
            {
                throw new ArgumentNullException("valueElementPath");
            }

            // IsValidValuePath is also false for removed values, so metadata cannot be changed on
            // them.
            if (!IsValidValuePath(valueElementPath))
            {
                throw new System.ArgumentException(string.Format("The specific value element '{0}' doesn't exist.", valueElementPath), "valueElementPath");
            }
            _metadataWorkingCopy.CreateMetadata(valueElementPath, metadataId, tag, storageClass, typeInfo);
        }

        /// <summary>
        /// Remove metadata with the given id from the value element on the given path. 
        /// </summary>
        /// <param name="valueElementPath">The value element path.</param>
        /// <param name="metadataId">The metadata id.</param>
        public virtual void RemoveMetadata(ElementPath valueElementPath, ushort metadataId)
        {
            if (valueElementPath == null)
            {
                throw new ArgumentNullException("valueElementPath");
            }

            if (!IsValidValuePath(valueElementPath))
            {
                throw new System.ArgumentException(string.Format("The specific value element '{0}' doesn't exist.", valueElementPath), "valueElementPath");
            }
            _metadataWorkingCopy.RemoveMetadata(valueElementPath, metadataId);
        }

        /// <summary>
        /// Sets the value for the metadataElement with the given Id at the given path.
        /// The value element has to exist already.
        /// </summary>
        /// <param name="valueElementPath">The value element path.</param>
        /// <param name="metadataId">The metadata id.</param>
        /// <param name="value">The value.</param>
        public virtual void SetMetadataValue(ElementPath valueElementPath, ushort metadataId, object value)
        {
            if (valueElementPath == null)
            {
                throw new ArgumentNullException("valueElementPath");
            }

            if (!IsValidValuePath(valueElementPath))
            {
                throw new System.ArgumentException(string.Format("The specific value element '{0}' doesn't exist.", valueElementPath), "valueElementPath");
            }

            if (IsInvalidated(valueElementPath))
            {
                throw new ArgumentException("Element has been deleted: " + valueElementPath);
            }
            _metadataWorkingCopy.SetMetadataValue(valueElementPath, metadataId, value);
        }

        /// <summary>
        /// Adds the specific metadata with its Id into the value element indicated by its element path.
        /// </summary>
        /// <param name="valueElementPath">The value element path.</param>
        /// <param name="metadataId">The metadata id.</param>
        /// <param name="metadataElement">The metadata.</param>
        public virtual void AddMetadata(ElementPath valueElementPath, ushort metadataId,
                                        Common.IMetadataElement metadataElement)
        {
            if (valueElementPath == null)
            {
                throw new ArgumentNullException("valueElementPath");
            }

            if (!IsValidValuePath(valueElementPath))
            {
                throw new System.ArgumentException(string.Format("The specific value element '{0}' doesn't exist.", valueElementPath), "valueElementPath");
            }
            _metadataWorkingCopy.AddMetadata(valueElementPath, metadataId, metadataElement);
        }

        /// <summary>
        /// Adds the metadata within the specific range into the value element indicated by its element path.
        /// </summary>
        /// <param name="valueElementPath">The value element path.</param>
        /// <param name="metadataElementSets">The metadata element sets.</param>
        public virtual void AddMetadataRange(ElementPath valueElementPath, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<ushort, Common.IMetadataElement>> metadataElementSets)
        {
            if (valueElementPath == null)
            {
                throw new ArgumentNullException("valueElementPath");
            }

            if (!IsValidValuePath(valueElementPath))
            {
                throw new System.ArgumentException(string.Format("The specific value element '{0}' doesn't exist.", valueElementPath), "valueElementPath");
            }
            _metadataWorkingCopy.AddMetadataRange(valueElementPath, metadataElementSets);
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is dirty; otherwise, <c>false</c>.
        /// </value>
        public bool IsDirty => (_added.Count != 0) ||
                               (_modified.Count != 0) ||
                               (_deleted.Count != 0) ||
                               _metadataWorkingCopy.IsDirty;

        /// <summary>
        /// Determines whether [is path dirty] [the specified path].
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        ///   <c>true</c> if [is path dirty] [the specified path]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPathDirty(ElementPath path)
        {
            if (_dirtyPathes.Contains(path))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Undoes all Changes.
        /// </summary>
        public void UndoChanges()
        {
            // Only pending changes are dropped. The data model itself is not written.
            ClearWorkingCopy();
        }

        /// <summary>
        /// Commits the changes.
        /// </summary>
        public void CommitChanges()
        {
            // Element writes are skipped when nothing changed, but metadata changes are still
            // committed.
            if (_deleted.Count > 0 || _added.Count > 0 || _modified.Count > 0)
            {
                // Deletes run before adds. A data model path that was removed and then created
                // again is in both _deleted and _added, so the old element is removed first and
                // the new one is then copied in.
                foreach (ElementPath deleted in _deleted)
                {
                    DataModel.WriteAccess.Remove(deleted);
                }

                // Each root in _added is copied with its whole subtree. Elements created under an
                // added node are reached only through that node.
                foreach (ElementPath added in _added)
                {
                    CopyToDataModel(added);
                }

                // Every path in _modified has a value in the working copy, because SetValue adds
                // it there and RemoveImpl takes the path out of _modified when the value is
                // removed.
                foreach (ElementPath changedValue in _modified)
                {
                    ValueElement value = _workingCopy.GetValue(changedValue);
                    DataModel.WriteAccess.SetValue(changedValue, value.Value);
                }
            }
            // Metadata is committed after the element writes, so value elements created above
            // already exist in the data model when the metadata changes are applied.
            _metadataWorkingCopy.CommitChanges();
            // Everything has been written to the data model, so reads can now fall through to it.
            // If a data model write throws, the loop stops, earlier writes stay in the data model
            // and this clear does not run.
            ClearWorkingCopy();
        }

        /// <summary>
        /// Clears the working copy.
        /// </summary>
        protected virtual void ClearWorkingCopy()
        {
            _workingCopy.Clear();
            _added.Clear();
            _modified.Clear();
            _deleted.Clear();
            _dirtyPathes.Clear();
            // Clearing _invalidated makes removed data model elements visible again.
            _invalidated.Clear();
            _metadataWorkingCopy.ClearWorkingCopy();
        }

        /// <summary>
        /// Determines whether the specified path is invalidated.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        ///   <c>true</c> if the specified path is invalidated; otherwise, <c>false</c>.
        /// </returns>
        private bool IsInvalidated(ElementPath path)
        {
            return _invalidated.Contains(path);
        }

        /// <summary>
        /// Removes the element and all its sub-elements from the working copy.
        /// </summary>
        /// <param name="path">The path.</param>
        private void RemoveImpl(ElementPath path)
        {
            // The type is read before anything is removed, because once the path is invalidated or
            // dropped from the store it reads as Nothing and the sub-elements would no longer be
            // visited.
            ElementType elementType = GetElementType(path);
            if (ElementType.Node == elementType)
            {
                // Sub-elements are removed before this path is invalidated, because
                // ForEachSubNodeAt and ForEachValueAt throw for an invalidated path. Both collect
                // their paths into a list first, so removing entries while the callback runs is
                // allowed.
                ForEachSubNodeAt(path, RemoveImpl);
                ForEachValueAt(path, RemoveImpl);
            }
            if (elementType == ElementType.Value)
            {
                // Pending metadata changes of a removed value are dropped so that they are not
                // committed.
                _metadataWorkingCopy.ClearPendingMetadataChanges(path);
            }

            // Inside an added subtree there is nothing to delete in the data model, so the dirty
            // mark is dropped. Anywhere else the removal is itself a change and the path is marked
            // dirty.
            if (IsAddedPath(path))
            {
                _dirtyPathes.Remove(path);
            }
            else
            {
                AddDirtyPath(path);
            }
            if (elementType == ElementType.Node)
            {
                if (_workingCopy.IsValidNodePath(path))
                {
                    _workingCopy.Remove(path);
                }
            }
            else if (_workingCopy.IsValidValuePath(path))
            {
                _workingCopy.Remove(path);
            }
            if (_added.Contains(path))
            {
                _added.Remove(path);
            }
            if (_modified.Contains(path))
            {
                _modified.Remove(path);
            }
            // Only elements that exist in the data model are invalidated. Purely added elements
            // just leave the store, so _invalidated never hides a working copy element that is
            // removed again.
            if (elementType == ElementType.Node)
            {
                if (DataModel.ReadAccess.IsValidNodePath(path))
                {
                    _invalidated.Add(path);
                }
            }
            else if (DataModel.ReadAccess.IsValidValuePath(path))
            {
                _invalidated.Add(path);
            }
        }

        /// <summary>
        /// Determines whether the specified path is added path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        ///   <c>true</c> if the specified path is added path; otherwise, <c>false</c>.
        /// </returns>
        private bool IsAddedPath(ElementPath path)
        {
            // True if the path or any of its ancestors is a root in _added. For example, if _added
            // holds node B, then B's child C and grandchild D give true, and B's parent gives
            // false.
            if (_added.Contains(path))
            {
                return true;
            }
            if (path.Parent == null || path.Parent.IsEmptyPath)
            {
                return false;
            }
            return IsAddedPath(path.Parent);
        }

        /// <summary>
        /// Adds the dirty path.
        /// </summary>
        /// <param name="path">The path.</param>
        private void AddDirtyPath(ElementPath path)
        {
            DirtyPathesHelper.AddDirtyPath(path, _dirtyPathes);
        }

        /// <summary>
        /// Removes the dirty path.
        /// </summary>
        /// <param name="pathToRemove">The path to remove.</param>
        private void RemoveDirtyPath( ElementPath pathToRemove )
        {
            DirtyPathesHelper.RemoveDirtyPath( pathToRemove, _dirtyPathes );
        }

        /// <summary>
        /// Copies to data model.
        /// </summary>
        /// <param name="path">The path.</param>
        private void CopyToDataModel(ElementPath path)
        {
            ElementType elementType = _workingCopy.GetElementType(path);
            switch (elementType)
            {
                case ElementType.Node:
                    NodeElement node = _workingCopy.GetNode(path);
                    // The node is created before its values and children, which are then created
                    // beneath it.
                    DataModel.WriteAccess.CreateNode(path, node.Tag, node.StorageClass);
                    node.ForEachValue(CopyToDataModel);
                    node.ForEachChild(CopyToDataModel);
                    break;
                case ElementType.Value:
                    ValueElement value = _workingCopy.GetValue(path);
                    // The value element is created first and its value is set afterwards.
                    DataModel.WriteAccess.CreateValue(value.Path, value.Tag, value.StorageClass, value.ValueType);
                    DataModel.WriteAccess.SetValue(path, value.Value);
                    break;
                // No element is stored at this path, so there is nothing to copy.
                case ElementType.Nothing:
                    break;
                default:
                    throw new InvalidOperationException("Cannot handle unknown Element Type.");
            }
        }
    }
}
