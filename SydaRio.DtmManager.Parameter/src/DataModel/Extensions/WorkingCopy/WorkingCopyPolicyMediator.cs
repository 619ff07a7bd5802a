/*
 * Connects a working copy to the change events of the model below it according to one
 * WorkingCopyPolicy. Initialize builds handlers for the chosen policy and subscribes them;
 * Terminate unsubscribes every stored handler. Under UpdateWorkingCopy, removals, clears and value
 * changes are copied into the working copy; under ClearWorkingCopyOnChange, any change discards
 * pending work; under PreventChangeIfDirty, changes are cancelled while the copy is dirty.
 */
using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Events;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.EventArgs;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy
{
    internal class WorkingCopyPolicyMediator
    {
        private readonly IChangeEvents _events;
        private readonly IDataModelWorkingCopy _workingCopy;

        /// <summary>
        /// Handlers are kept in fields so Terminate can remove the same delegate instances; those
        /// not set by the chosen policy stay null.
        /// </summary>
        private EventHandler<StructureChangedEventArgs> _structureChangedHandler;
        private EventHandler<ValueChangedEventArgs> _valueChangedHandler;
        private EventHandler<StructureChangingEventArgs> _structureChangingHandler;
        private EventHandler<ValueChangingEventArgs> _valueChangingHandler;
        private EventHandler<MetadataValueChangingEventArgs> _metadataValueChangingHandler;
        private EventHandler<MetadataValueChangedEventArgs> _metadataValueChangedHandler;

        public WorkingCopyPolicyMediator(IDataModelWorkingCopy workingCopy, IChangeEvents events)
        {
            _workingCopy = workingCopy;
            _events = events;
        }

        /// <summary>
        /// Meant to be called once before Terminate: a second call overwrites the stored handlers,
        /// so Terminate could then only remove the latest set.
        /// </summary>
        public void Initialize(WorkingCopyPolicy policy)
        {
            switch (policy)
            {
                case WorkingCopyPolicy.UpdateWorkingCopy:
                    {
                        // If the working copy is not also an IDataModel, nothing is subscribed for
                        // this policy.
                        if (_workingCopy is IDataModel writableWorkingCopy)
                        {
                            _structureChangedHandler = (x, y) =>
                            {
                                // Only removals and Clear are mirrored; created nodes or values
                                // are not copied into the working copy.
                                switch (y.ChangeType)
                                {
                                    case StructureChangeType.RemoveNode:
                                    case StructureChangeType.RemoveValue:
                                        writableWorkingCopy.WriteAccess.Remove(y.Path);
                                        break;
                                    case StructureChangeType.Clear:
                                        writableWorkingCopy.WriteAccess.Clear();
                                        break;
                                    default:
                                        // Nothing to do for other Change Types
                                        break;
                                }
                            };
                            // Value and metadata changes are written into the working copy; when
                            // it is a DataModelWorkingCopy, these writes go through its dirty and
                            // valid tracking.
                            _valueChangedHandler = (x, y) => writableWorkingCopy.WriteAccess.SetValue(y.Path, y.NewValue);
                            _metadataValueChangedHandler = (x, y) => writableWorkingCopy.WriteAccess.SetMetadataValue(y.Path, y.MetadataId, y.NewValue);

                            _events.StructureChanged += _structureChangedHandler;
                            _events.ValueChanged += _valueChangedHandler;
                            _events.MetadataValueChanged += _metadataValueChangedHandler;
                        }
                        break;
                    }
                // Any completed change below discards all pending changes through UndoChanges,
                // whatever path it touched.
                case WorkingCopyPolicy.ClearWorkingCopyOnChange:
                    {
                        _structureChangedHandler = (x, y) => _workingCopy.UndoChanges();
                        _valueChangedHandler = (x, y) => _workingCopy.UndoChanges();
                        _metadataValueChangedHandler = (x, y) => _workingCopy.UndoChanges();

                        _events.StructureChanged += _structureChangedHandler;
                        _events.ValueChanged += _valueChangedHandler;
                        _events.MetadataValueChanged += _metadataValueChangedHandler;

                        break;
                    }
                // Uses the changing events rather than the changed ones, so the change can be
                // cancelled before it is applied.
                case WorkingCopyPolicy.PreventChangeIfDirty:
                    {
                        _structureChangingHandler = (x, args) =>
                        {
                            if (_workingCopy.IsDirty)
                            {
                                args.Cancel("Working Copy has Pending Changes.");
                            }
                        };
                        _valueChangingHandler = (x, args) =>
                        {
                            if (_workingCopy.IsDirty)
                            {
                                args.Cancel("Working Copy has Pending Changes.");
                            }
                        };
                        _metadataValueChangingHandler = (x, args) =>
                        {
                            if (_workingCopy.IsDirty)
                            {
                                args.Cancel("Working Copy has Pending Changes.");
                            }
                        };

                        _events.StructureChanging += _structureChangingHandler;
                        _events.ValueChanging += _valueChangingHandler;
                        _events.MetadataValueChanging += _metadataValueChangingHandler;

                        break;
                    }
                // Other policy values subscribe nothing, leaving every handler field null.
                default:
                    // Nothing to Do for Default Policy
                    break;
            }
        }

        /// <summary>
        /// Removes all six handlers regardless of policy, including any that Initialize left null.
        /// </summary>
        public void Terminate()
        {
            _events.StructureChanged -= _structureChangedHandler;
            _events.StructureChanging -= _structureChangingHandler;

            _events.ValueChanged -= _valueChangedHandler;
            _events.ValueChanging -= _valueChangingHandler;

            _events.MetadataValueChanged -= _metadataValueChangedHandler;
            _events.MetadataValueChanging -= _metadataValueChangingHandler;
        }
    }
}
