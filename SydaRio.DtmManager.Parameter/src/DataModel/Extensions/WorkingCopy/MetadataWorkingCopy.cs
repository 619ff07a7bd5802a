/*
 * Buffers metadata edits for value elements on top of an IDataModel and writes them to it only on
 * commit. Reads look at local state first: ids removed in this copy are reported missing or throw,
 * ids held locally return their pending element, and anything else falls through to the data
 * model's read access. Writes record each id per element path as added, modified or deleted, and
 * keep the pending elements in one store that CommitChanges reads back. CommitChanges writes
 * deletions, then additions, then modifications, and clears all local state afterwards;
 * UndoChanges clears it without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Common.DataStore;


namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy
{
    internal class MetadataWorkingCopy : IDataContainerWorkingCopy, IMetadataReadAccess, IMetadataWriteAccess
    {
        private readonly IDataModel _dataModel;
        /// <summary>
        /// Pending elements per path and id. Every id in _added or _modified has an entry here,
        /// because each method that adds to those sets also adds here and each one that removes
        /// from the store also removes there. CommitChanges relies on this when it indexes the
        /// store without a check.
        /// </summary>
        private readonly Dictionary<ElementPath, Dictionary<UInt16, IMetadataElement>> _metadataElementsStore;
        /// <summary>
        /// _deleted and _invalidated receive an id together in RemoveMetadata, and only when the
        /// data model holds it; _deleted drives the removals at commit, while _invalidated hides
        /// the id from reads until then.
        /// </summary>
        private readonly Dictionary<ElementPath, HashSet<UInt16>> _deleted;
        /// <summary>
        /// _added holds ids the data model lacks; _modified holds ids it already has whose local
        /// value differs. Empty sets are dropped from both, so a Count of zero means nothing is
        /// pending there.
        /// </summary>
        private readonly Dictionary<ElementPath, HashSet<UInt16>> _added;
        private readonly Dictionary<ElementPath, HashSet<UInt16>> _modified;
        private readonly Dictionary<ElementPath, HashSet<UInt16>> _invalidated;


        /// <summary>
        /// All stores start empty, so a new copy reads exactly as the data model and IsDirty is
        /// false.
        /// </summary>
        public MetadataWorkingCopy(IDataModel dataModel)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }
            _dataModel = dataModel;
            
            _metadataElementsStore = new Dictionary<ElementPath, Dictionary<UInt16, IMetadataElement>>();
            _deleted = new Dictionary<ElementPath, HashSet<UInt16>>();
            _added = new Dictionary<ElementPath, HashSet<UInt16>>();
            _modified = new Dictionary<ElementPath, HashSet<UInt16>>();
            _invalidated = new Dictionary<ElementPath, HashSet<UInt16>>();
        }

        #region IMetadataWriteAccess Members

        /// <summary>
        /// Drops everything pending for one path in all five maps, including removals, so later
        /// reads of that path go straight to the data model again; other paths keep their changes.
        /// </summary>
        public void ClearPendingMetadataChanges(ElementPath valueElementPath)
        {
            _metadataElementsStore.Remove(valueElementPath);
            _deleted.Remove(valueElementPath);
            _added.Remove(valueElementPath);
            _modified.Remove(valueElementPath);
            _invalidated.Remove(valueElementPath);
        }

        #endregion

        #region IMetadataReadAccess Members

        /// <summary>
        /// Example: an id removed in this copy returns false even though the data model still has
        /// it, and an id added only locally returns true although the data model lacks it.
        /// </summary>
        public bool IsValidMetadata(ElementPath valueElementPath, ushort metadataId)
        {
            if (_invalidated.ContainsKey(valueElementPath) &&
                _invalidated[valueElementPath].Contains(metadataId))
            {
                return false;
            }

            if (_metadataElementsStore.ContainsKey(valueElementPath) &&
                _metadataElementsStore[valueElementPath].ContainsKey(metadataId))
            {
                return true;
            }

            if (_dataModel.ReadAccess.IsValidMetadata(valueElementPath, metadataId))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same lookup order as IsValidMetadata, except that a removed id throws ArgumentException
        /// instead of returning false; an id that is neither local nor removed is left to the data
        /// model's read access.
        /// </summary>
        public Type GetMetadataTypeInfo(ElementPath valueElementPath, ushort metadataId)
        {
            if (IsInvalidated(valueElementPath, metadataId))
            {
                throw new ArgumentException(String.Format("The metadata '{0}' of value element '{1}' has been deleted.", metadataId, valueElementPath));
            }

            if (_metadataElementsStore.ContainsKey(valueElementPath))
            {
                Dictionary<ushort, IMetadataElement> metadataElements = _metadataElementsStore[valueElementPath];
                if (metadataElements.ContainsKey(metadataId))
                {
                    return metadataElements[metadataId].ValueType;
                }
            }

            return _dataModel.ReadAccess.GetMetadataTypeInfo(valueElementPath, metadataId);
        }

        /// <summary>
        /// Returns the pending value when one exists, so a value set but not yet committed is what
        /// callers read.
        /// </summary>
        public object GetMetadataValue(ElementPath valueElementPath, ushort metadataId)
        {
            if (IsInvalidated(valueElementPath, metadataId))
            {
                throw new ArgumentException(String.Format("The metadata '{0}' of value element '{1}' has been deleted.", metadataId, valueElementPath));
            }

            if (_metadataElementsStore.ContainsKey(valueElementPath))
            {
                Dictionary<ushort, IMetadataElement> metadataElements = _metadataElementsStore[valueElementPath];
                if (metadataElements.ContainsKey(metadataId))
                {
                    return metadataElements[metadataId].Value;
                }
            }

            return _dataModel.ReadAccess.GetMetadataValue(valueElementPath, metadataId);
        }

        /// <summary>
        /// Local entries win over data model entries that share an id. Ids removed in this working
        /// copy are left out.
        /// </summary>
        public IEnumerable<KeyValuePair<UInt16, IMetadataElement>> GetMetadataRange(ElementPath valueElementPath)
        {
            Dictionary<ushort, IMetadataElement> result;

            if (_metadataElementsStore.ContainsKey(valueElementPath))
            {
                // A copy, so adding the data model entries below leaves the pending store as it is.
                result = new Dictionary<ushort, IMetadataElement>(_metadataElementsStore[valueElementPath]);
            }
            else
            {
                result = new Dictionary<ushort, IMetadataElement>();
            }

            // Example: local {1: a}, data model {1: x, 2: y, 3: z} with id 3 removed here gives
            // {1: a, 2: y}. A path unknown to the data model yields only the local entries.
            if (_dataModel.ReadAccess.IsValidPath(valueElementPath))
            {
                foreach (KeyValuePair<ushort, IMetadataElement> tempMetadataElement in _dataModel.ReadAccess.GetMetadataRange(valueElementPath))
                {
                    if (!result.ContainsKey(tempMetadataElement.Key) && !IsInvalidated(valueElementPath, tempMetadataElement.Key))
                    {
                        result.Add(tempMetadataElement.Key, tempMetadataElement.Value);
                    }
                }
            }
            return result;
        }

        #endregion

        #region IMetadataWriteAccess Members

        /// <summary>
        /// Goes through AddMetadata, so the same duplicate checks and the same tracking as added
        /// apply.
        /// </summary>
        public void CreateMetadata(ElementPath valueElementPath, ushort metadataId, object tag, StorageClass storageClass, Type typeInfo)
        {
            MetadataElement newMetadata = new MetadataElement(valueElementPath, tag, storageClass, typeInfo);
            AddMetadata(valueElementPath, metadataId, newMetadata);
        }

        /// <summary>
        /// Never throws for an unknown id. Pending local state for the id is dropped, so an id that
        /// was only added locally vanishes entirely; only when the data model holds the id is it
        /// hidden from reads and queued for removal at commit.
        /// </summary>
        public void RemoveMetadata(ElementPath valueElementPath, ushort metadataId)
        {
            if (_metadataElementsStore.ContainsKey(valueElementPath))
            {
                Dictionary<ushort, IMetadataElement> metadataItems = _metadataElementsStore[valueElementPath];
                metadataItems.Remove(metadataId);
                if (metadataItems.Count == 0)
                {
                    _metadataElementsStore.Remove(valueElementPath);
                }
            }

            if (_added.ContainsKey(valueElementPath))
            {
                HashSet<UInt16> items = _added[valueElementPath];
                items.Remove(metadataId);
                if (items.Count == 0)
                {
                    _added.Remove(valueElementPath);
                }
            }

            if (_modified.ContainsKey(valueElementPath))
            {
                HashSet<UInt16> items = _modified[valueElementPath];
                items.Remove(metadataId);
                if (items.Count == 0)
                {
                    _modified.Remove(valueElementPath);
                }                
            }

            if (_dataModel.ReadAccess.IsValidMetadata(valueElementPath, metadataId))
            {
                HashSet<UInt16> invalidMetadata;
                if (_invalidated.ContainsKey(valueElementPath))
                {
                    invalidMetadata = _invalidated[valueElementPath];
                }
                else
                {
                    invalidMetadata = new HashSet<ushort>();
                    _invalidated.Add(valueElementPath, invalidMetadata);
                }
                invalidMetadata.Add(metadataId);
            }

            if (_dataModel.ReadAccess.IsValidMetadata(valueElementPath, metadataId))
            {
                if (!_deleted.ContainsKey(valueElementPath))
                {
                    _deleted.Add(valueElementPath, new HashSet<ushort>());
                }

                HashSet<UInt16> deletedMetadata = _deleted[valueElementPath];
                if (!deletedMetadata.Contains(metadataId))
                {
                    deletedMetadata.Add(metadataId);
                }
            }
        }

        /// <summary>
        /// Compares against the data model's stored value, not against a pending local one.
        /// </summary>
        public void SetMetadataValue(ElementPath valueElementPath, ushort metadataId, object value)
        {
            if (IsInvalidated(valueElementPath, metadataId))
            {
                throw new ArgumentException(String.Format("The metadata '{0}' of value element '{1}' has been deleted.", metadataId, valueElementPath));
            }

            // True only for ids in the data model; an id added locally is false here, so it counts
            // as changed and stays tracked in _added.
            bool metadataExists = _dataModel.ReadAccess.IsValidMetadata(valueElementPath, metadataId);

            bool valueChanged = true;
            if (metadataExists)
            {
                object objectnValue = _dataModel.ReadAccess.GetMetadataValue(valueElementPath, metadataId);

                // Values are not set if there are no changes
                valueChanged = !ParameterUtils.AreEqual(value, objectnValue);
            }

            // Example: the data model holds 10 for id 5; setting 20 stores a local element and
            // marks 5 as modified; setting 10 again removes both, so reads return the data model's
            // value and IsDirty can drop back to false.
            if (!valueChanged)
            {
                // Remove addition to pending changes
                if (_modified.ContainsKey(valueElementPath))
                {
                    HashSet<UInt16> modifiedItems = _modified[valueElementPath];
                    modifiedItems.Remove(metadataId);
                    if (modifiedItems.Count == 0)
                    {
                        _modified.Remove(valueElementPath);
                    }

                    if (_metadataElementsStore.ContainsKey(valueElementPath))
                    {
                        Dictionary<ushort, IMetadataElement> metadataItems = _metadataElementsStore[valueElementPath];
                        metadataItems.Remove(metadataId);
                        if (metadataItems.Count == 0)
                        {
                            _metadataElementsStore.Remove(valueElementPath);
                        }
                    }                    
                }
            }
            else
            {
                IMetadataElement metadataElement;
                Dictionary<ushort, IMetadataElement> metadataItems;
                if (_metadataElementsStore.ContainsKey(valueElementPath))
                {
                    metadataItems = _metadataElementsStore[valueElementPath];
                }
                else
                {
                    metadataItems = new Dictionary<ushort, IMetadataElement>();
                    _metadataElementsStore.Add(valueElementPath, metadataItems);
                }

                if (metadataItems.ContainsKey(metadataId))
                {
                    // The pending element is updated in place, so the same object handed to
                    // AddMetadata carries the new value.
                    metadataElement = metadataItems[metadataId];
                    metadataElement.Value = value;
                }
                else
                {
                    // The element is created with no tag, Dynamic storage and type object; an id
                    // unknown to the data model goes into _added below, so CommitChanges adds it.
                    metadataElement = new MetadataElement(valueElementPath, null, StorageClass.Dynamic, typeof(object));
                    metadataElement.Value = value;
                    metadataItems.Add(metadataId, metadataElement);
                }

                // Ids already in the data model are tracked as modified, others as added.
                Dictionary<ElementPath, HashSet<UInt16>> pendingItems = metadataExists ? _modified : _added;
                HashSet<UInt16> pendingIds;
                if (pendingItems.ContainsKey(valueElementPath))
                {
                    pendingIds = pendingItems[valueElementPath];
                }
                else
                {
                    pendingIds = new HashSet<ushort>();
                    pendingItems.Add(valueElementPath, pendingIds);
                }
                if (!pendingIds.Contains(metadataId))
                {
                    pendingIds.Add(metadataId);
                }
            }
        }

        /// <summary>
        /// Throws ArgumentException for an id the data model already has, even one removed in this
        /// copy, and for an id already pending locally; otherwise the element is stored and the id
        /// tracked as added.
        /// </summary>
        public void AddMetadata(ElementPath valueElementPath, ushort metadataId, IMetadataElement metadataElement)
        {
            if (metadataElement == null)
            {
                throw new ArgumentNullException("metadataElement");
            }

            if (_dataModel.ReadAccess.IsValidMetadata(valueElementPath, metadataId))
            {
                throw new ArgumentException(String.Format("The metadata '{0}' of value element '{1}' already exists.", metadataId, valueElementPath));
            }


            Dictionary<ushort, IMetadataElement> metadataItems;
            if (_metadataElementsStore.ContainsKey(valueElementPath))
            {
                metadataItems = _metadataElementsStore[valueElementPath];
                if (metadataItems.ContainsKey(metadataId))
                {
                    throw new ArgumentException(String.Format("The metadata '{0}' of value element '{1}' already exists.", metadataId, valueElementPath));
                }                
            }
            else
            {
                metadataItems = new Dictionary<ushort, IMetadataElement>();
                _metadataElementsStore.Add(valueElementPath, metadataItems);
            }

            metadataItems.Add(metadataId, metadataElement);

            HashSet<UInt16> addedItems;
            if (_added.ContainsKey(valueElementPath))
            {
                addedItems = _added[valueElementPath];
            } 
            else
            {
                addedItems = new HashSet<ushort>();
                _added.Add(valueElementPath, addedItems);
            }
            addedItems.Add(metadataId);

            RemoveInvalidatedMetadata(valueElementPath, metadataId);
        }

        /// <summary>
        /// Elements are added one by one with no rollback: if one fails, the ones before it stay
        /// pending. A null element in the sequence throws from AddMetadata.
        /// </summary>
        public void AddMetadataRange(ElementPath valueElementPath, IEnumerable<KeyValuePair<ushort, IMetadataElement>> metadataElementSets)
        {
            if (metadataElementSets == null)
            {
                throw new ArgumentNullException("metadataElementSets");
            }

            foreach (KeyValuePair<ushort, IMetadataElement> metadataSet in metadataElementSets)
            {
                AddMetadata(valueElementPath, metadataSet.Key, metadataSet.Value);
            }
        }
        #endregion

        #region Dirty checking, commit & transactions

        /// <summary>
        /// Needs no check of _invalidated, since every id in it is also in _deleted.
        /// </summary>
        public bool IsDirty
        {
            get { return _added.Count != 0 || _modified.Count != 0 || _deleted.Count != 0; }
        }

        /// <summary>
        /// Discards all pending changes for every path; nothing is written to the data model.
        /// </summary>
        public void UndoChanges()
        {
            ClearWorkingCopy();
        }

        /// <summary>
        /// Writes go through the data model's own write access. If one of them throws, the loops
        /// stop, writes made so far stay in the data model and the local state is not cleared.
        /// Local state is cleared even when nothing was dirty.
        /// </summary>
        public void CommitChanges()
        {
            if (IsDirty)
            {
                foreach (KeyValuePair<ElementPath, HashSet<UInt16>> deletedItems in _deleted)
                {
                    foreach (UInt16 metadataId in deletedItems.Value)
                    {
                        _dataModel.WriteAccess.RemoveMetadata(deletedItems.Key, metadataId);
                    }
                }

                foreach (KeyValuePair<ElementPath, HashSet<UInt16>> addedItems in _added)
                {
                    ElementPath valuePath = addedItems.Key;
                    // Safe to index without a check because every added id has a pending element
                    // in the store.
                    Dictionary<ushort, IMetadataElement> metadata = _metadataElementsStore[valuePath];
                    foreach (UInt16 metadataId in addedItems.Value)
                    {
                        IMetadataElement metadataElement = metadata[metadataId];
                        _dataModel.WriteAccess.AddMetadata(valuePath, metadataId, metadataElement);
                    }
                }

                foreach (KeyValuePair<ElementPath, HashSet<UInt16>> modifiedItems in _modified)
                {
                    ElementPath valuePath = modifiedItems.Key;
                    Dictionary<ushort, IMetadataElement> metadata = _metadataElementsStore[valuePath];
                    foreach (UInt16 metadataId in modifiedItems.Value)
                    {
                        object metadataValue = metadata[metadataId].Value;
                        // Only the value is written; the local element itself is not passed to the
                        // data model for ids it already has.
                        _dataModel.WriteAccess.SetMetadataValue(valuePath, metadataId, metadataValue);
                    }
                }
            }
            ClearWorkingCopy();
        }

        public void ClearWorkingCopy()
        {
            _added.Clear();
            _modified.Clear();
            _deleted.Clear();
            _invalidated.Clear();
            _metadataElementsStore.Clear();
        }
        #endregion


        #region Helper methods

        private bool IsInvalidated(ElementPath valueElementPath, ushort metadataId)
        {
            if (_invalidated.ContainsKey(valueElementPath) &&
                _invalidated[valueElementPath].Contains(metadataId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes one id from the hidden set and drops the path's set once it is empty.
        /// </summary>
        void RemoveInvalidatedMetadata(ElementPath valueElementPath, ushort metadataId)
        {
            if (_invalidated.ContainsKey(valueElementPath))
            {
                HashSet<UInt16> invalidMetadata = _invalidated[valueElementPath];
                invalidMetadata.Remove(metadataId);
                if (invalidMetadata.Count == 0)
                {
                    _invalidated.Remove(valueElementPath);
                }
            }
        }
        #endregion

    }
}
