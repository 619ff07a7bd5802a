/*
 * Keeps a layer of pending changes on top of another data model and tracks two state flags for it:
 * Dirty while pending changes exist and Invalid from a validity value written to the copy. The
 * public class forwards every call to a private nested class built on DataContainerWorkingCopy.
 * Each write override there calls the base first and then recomputes the flags, so they describe
 * the state after the change. A WorkingCopyStateChanged event with the old and new state is raised
 * only when the flags actually change, and internal callers subscribe through the register and
 * unregister methods.
 */
using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Common.DataStore;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Utilities;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy
{
    /// <summary>
    /// ReadAccess and WriteAccess both return the same nested object, so writes made through
    /// WriteAccess pass through its overrides and keep the state flags current.
    /// </summary>
    public class DataModelWorkingCopy : IDataModel, IDataModelWorkingCopy
    {
        private readonly WorkingCopyImpl _workingCopyImpl;
        /// <summary>
        /// Guards only adding and removing handlers; raising the event in the nested class does not
        /// take this lock.
        /// </summary>
        private readonly object _eventLock = new object();

        /// <summary>
        /// Pending changes go into a new, empty DataStore.
        /// </summary>
        public DataModelWorkingCopy(IDataModel dataModel)
        {
            _workingCopyImpl = new WorkingCopyImpl(dataModel);
        }

        /// <summary>
        /// Lets internal callers supply the store that holds the pending changes.
        /// </summary>
        internal DataModelWorkingCopy(IDataModel dataModel, DataStore workCopyStorage)
        {
            _workingCopyImpl = new WorkingCopyImpl(dataModel, workCopyStorage);
        }

        internal void RegisterWorkingStateChangedEvent(WorkingCopyStateChangedEventHandler eventHandler)
        {

            // A null handler is ignored rather than subscribed.
            if (eventHandler == null)
            {
                return;
            }

            lock (_eventLock)
            {
                _workingCopyImpl.WorkingCopyStateChanged += eventHandler;
            }
        }

        internal void UnregisterWorkingStateChangedEvent(WorkingCopyStateChangedEventHandler eventHandler)
        {
            if (eventHandler == null)
            {
                return;
            }

            lock (_eventLock)
            {
                _workingCopyImpl.WorkingCopyStateChanged -= eventHandler;
            }
        }

        public virtual IReadAccess ReadAccess => _workingCopyImpl;

        public virtual IWriteAccess WriteAccess => _workingCopyImpl;

        public bool IsDirty => _workingCopyImpl.IsDirty;

        public bool IsPathDirty(ElementPath path)
        {

            return _workingCopyImpl.IsPathDirty(path);
        }

        public void UndoChanges()
        {
            _workingCopyImpl.UndoChanges();
        }


        public void CommitChanges()
        {
            _workingCopyImpl.CommitChanges();
        }

        /// <summary>
        /// Returns the model this copy sits on, which lets WorkingCopyDirtyChecker walk inward
        /// through stacked working copies.
        /// </summary>
        public IDataModel GetWrappedDataModel()
        {
            return _workingCopyImpl.DataModel;
        }

        private class WorkingCopyImpl : DataContainerWorkingCopy, IDataModelWorkingCopy
        {
            /// <summary>
            /// Flag set that starts as Normal and changes only in UpdateDirtyState and
            /// UpdateState(ushort, object).
            /// </summary>
            private WorkingCopyState _currentState;

            public WorkingCopyImpl(IDataModel dataModel) : this(dataModel, new DataStore())
            {
            }

            public WorkingCopyImpl(IDataModel dataModel, DataStore dataStore) : base(dataModel, dataStore)
            {
                _currentState = WorkingCopyState.Normal;
            }

            public event WorkingCopyStateChangedEventHandler WorkingCopyStateChanged;

            /// <summary>
            /// The structural overrides below all follow the same order: base change first, then
            /// UpdateDirtyState, so the Dirty flag reflects the change just made.
            /// </summary>
            public override ElementPath CreateNode(ElementPath path, object tag, StorageClass storageClass)
            {
                ElementPath elementPath = base.CreateNode(path, tag, storageClass);

                UpdateDirtyState();

                return elementPath;
            }

            public override ElementPath CreateValue(ElementPath path, object tag, StorageClass storageClass, Type type)
            {
                ElementPath elementPath = base.CreateValue(path, tag, storageClass, type);

                UpdateDirtyState();

                return elementPath;
            }

            public override void Remove(ElementPath path)
            {
                base.Remove(path);

                UpdateDirtyState();
            }

            /// <summary>
            /// A value write goes through UpdateState, which may also set or clear the Invalid
            /// flag, not just Dirty.
            /// </summary>
            public override void SetValue(ElementPath path, object value)
            {
                base.SetValue(path, value);

                UpdateState(path.Id, value);
            }

            public override void CreateMetadata(ElementPath valueElementPath, ushort metadataId, object tag, StorageClass storageClass, Type typeInfo)
            {
                base.CreateMetadata(valueElementPath, metadataId, tag, storageClass, typeInfo);

                UpdateDirtyState();
            }

            public override void AddMetadata(ElementPath valueElementPath, ushort metadataId, IMetadataElement metadataElement)
            {
                base.AddMetadata(valueElementPath, metadataId, metadataElement);

                UpdateDirtyState();
            }

            public override void RemoveMetadata(ElementPath valueElementPath, ushort metadataId)
            {
                base.RemoveMetadata(valueElementPath, metadataId);

                UpdateDirtyState();
            }

            /// <summary>
            /// The metadata id, not the path id, decides whether the Invalid flag is considered.
            /// </summary>
            public override void SetMetadataValue(ElementPath valueElementPath, ushort metadataId, object value)
            {
                base.SetMetadataValue(valueElementPath, metadataId, value);

                UpdateState(metadataId, value);
            }

            public override void AddMetadataRange(ElementPath valueElementPath, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<ushort, IMetadataElement>> metadataElementSets)
            {
                base.AddMetadataRange(valueElementPath, metadataElementSets);

                UpdateDirtyState();
            }

            /// <summary>
            /// Re-checking after the base clears lets the Dirty flag drop once no pending changes
            /// remain.
            /// </summary>
            protected override void ClearWorkingCopy()
            {
                base.ClearWorkingCopy();
                UpdateDirtyState();
            }

            private void OnWorkingStateChanged(WorkingCopyStateChangedEventArgs eventArgs)
            {
                // With no subscribers nothing happens; the state has already been stored by then.
                WorkingCopyStateChanged?.Invoke(eventArgs);
            }

            /// <summary>
            /// Fires only on a transition: for example, Normal with IsDirty now true becomes
            /// Normal|Dirty and raises one event with (Normal, Normal|Dirty); further calls while
            /// still dirty raise nothing.
            /// </summary>
            private void UpdateDirtyState()
            {
                if (IsDirty)
                {
                    if (!_currentState.CheckForFlags(WorkingCopyState.Dirty))
                    {
                        WorkingCopyState oldState = _currentState;
                        WorkingCopyState newState = _currentState | WorkingCopyState.Dirty;

                        _currentState = newState;
                        OnWorkingStateChanged(new WorkingCopyStateChangedEventArgs(oldState, newState));
                    }
                }
                else
                {
                    if (_currentState.CheckForFlags(WorkingCopyState.Dirty))
                    {
                        WorkingCopyState oldState = _currentState;
                        // Clearing only the Dirty bit keeps any other flag, such as Invalid, as it
                        // was.
                        WorkingCopyState newState = oldState & (~WorkingCopyState.Dirty);

                        _currentState = newState;
                        OnWorkingStateChanged(new WorkingCopyStateChangedEventArgs(oldState, newState));
                    }
                }
            }

            private void UpdateState(object id, object value)
            {
                // Ids that are not ushort skip the Invalid logic and only refresh the Dirty flag.
                if (id.GetType() != typeof(ushort))
                {
                    UpdateDirtyState();
                    return;
                }

                ushort node = (ushort)id;
                UpdateState(node, value);
            }

            private void UpdateState(ushort id, object value)
            {
                // Any id other than the one checked below is treated as an ordinary change.
                if (!IsChangingIsValidValue(id))
                {
                    UpdateDirtyState();
                    return;
                }

                bool stateChanged;

                // For that id the value is unboxed as bool: true clears Invalid, false sets it.
                bool isValidValue = (bool)value;
                WorkingCopyState oldState = _currentState;
                WorkingCopyState newState = GetNewState(isValidValue, oldState, out stateChanged);

                // The new state is stored even when nothing changed, and a single event covers a
                // change to Invalid, Dirty or both.
                _currentState = newState;

                if (stateChanged)
                {

                    OnWorkingStateChanged(new WorkingCopyStateChangedEventArgs(oldState, newState));
                }
            }

            private bool IsChangingIsValidValue(ushort id)
            {
                // Only id 5 counts; every other id returns false.
                if (id == 5)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Works on a copy of the flags and sets stateChanged if either bit moves; for example,
            /// oldState Dirty with isValid false and IsDirty true gives Dirty|Invalid and
            /// stateChanged true.
            /// </summary>
            private WorkingCopyState GetNewState(bool isValid, WorkingCopyState oldState, out bool stateChanged)
            {
                WorkingCopyState newState = oldState;
                bool lclStateChanged = false;

                if (isValid)
                {
                    if (newState.CheckForFlags(WorkingCopyState.Invalid))
                    {
                        newState &= ~WorkingCopyState.Invalid;
                        lclStateChanged = true;
                    }
                }
                else
                {
                    if (!newState.CheckForFlags(WorkingCopyState.Invalid))
                    {
                        newState |= WorkingCopyState.Invalid;
                        lclStateChanged = true;
                    }
                }

                // IsDirty is read after the base write, so the Dirty bit matches the copy's
                // current pending changes.
                if (IsDirty)
                {
                    if (!newState.CheckForFlags(WorkingCopyState.Dirty))
                    {
                        newState |= WorkingCopyState.Dirty;
                        lclStateChanged = true;
                    }
                }
                else
                {
                    if (newState.CheckForFlags(WorkingCopyState.Dirty))
                    {
                        newState &= ~WorkingCopyState.Dirty;
                        lclStateChanged = true;
                    }
                }

                stateChanged = lclStateChanged;
                return newState;
            }
        }
    }
}
