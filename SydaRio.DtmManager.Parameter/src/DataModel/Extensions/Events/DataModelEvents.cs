/*
 * Wraps another IDataModel so that each write goes through change events that observers can veto.
 * Reads pass straight through to the wrapped model, while WriteAccess and Events both return one
 * private EventsImpl. Each write checks its arguments and raises a Changing event whose handlers
 * may cancel. It then delegates to the wrapped model's WriteAccess and only afterwards raises the
 * matching Changed event, passing the very same argument object. If a handler cancels,
 * StructureChangeDeniedException or ValueChangeDeniedException is thrown with that handler's
 * reason, and the wrapped model is not touched.
 */
using System;
using System.Collections.Generic;

using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.EventArgs;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.Exceptions;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Events
{
    /// <summary>
    /// Because it also implements IDataModel, it can stand wherever a plain model is expected, or
    /// be wrapped again.
    /// </summary>
    public class DataModelEvents : IDataModelEvents, IDataModel
    {
        private readonly EventsImpl _eventsImpl;
        private readonly IDataModel _dataModel;

        /// <summary>
        /// This outer instance, not the inner model, is passed on to EventsImpl as the sender of
        /// every event.
        /// </summary>
        public DataModelEvents(IDataModel dataModel)
        {
            _dataModel = dataModel;
            _eventsImpl = new EventsImpl(dataModel, this);
        }

        /// <summary>
        /// Reads bypass events entirely. The accessors are virtual, so a subclass can replace any
        /// of the three.
        /// </summary>
        public virtual IReadAccess ReadAccess
        {
            get { return _dataModel.ReadAccess; }
        }

        public virtual IWriteAccess WriteAccess
        {
            get { return _eventsImpl; }
        }

        public virtual IChangeEvents Events
        {
            get { return _eventsImpl; }
        }

        public IDataModel GetWrappedDataModel()
        {
            return _dataModel;
        }

        /// <summary>
        /// Both the write side of the wrapper and the event source. _sender is the outer
        /// DataModelEvents.
        /// </summary>
        private class EventsImpl : IWriteAccess, IMetadataWriteAccess, IChangeEvents
        {
            private readonly IDataModel _dataModel;
            private readonly object _sender;

            public EventsImpl(IDataModel dataModel, object sender)
            {
                _dataModel = dataModel;
                _sender = sender;
            }

            public event EventHandler<ValueChangingEventArgs> ValueChanging;
            public event EventHandler<ValueChangedEventArgs> ValueChanged;

            public event EventHandler<MetadataValueChangingEventArgs> MetadataValueChanging;
            public event EventHandler<MetadataValueChangedEventArgs> MetadataValueChanged;

            public event EventHandler<StructureChangingEventArgs> StructureChanging;
            public event EventHandler<StructureChangedEventArgs> StructureChanged;

            public ElementPath CreateNode(ElementPath path, object tag, StorageClass storageClass)
            {
                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }
                // A duplicate is rejected before any event fires, so observers never approve a
                // create that this check would refuse.
                if (_dataModel.ReadAccess.IsValidNodePath(path))
                {
                    throw new ArgumentException("Element with same ElementPath already exists.", "path");
                }

                // Structure changes all refer to the existing parent structure,
                // so that's what we use in the event arguments.
                var eventArgs = new StructureChangingEventArgs(path.Parent, StructureChangeType.InsertNode);
                // Handlers run one at a time. The first one that cancels stops the rest and aborts
                // the create.
                if (!OnStructureChanging(eventArgs))
                {
                    throw new StructureChangeDeniedException(eventArgs.Reason);
                }

                // If the inner create throws, no Changed event fires, but the Changing handlers
                // have already run.
                var result = _dataModel.WriteAccess.CreateNode(path, tag, storageClass);

                OnStructureChanged(eventArgs);
                return result;
            }

            public ElementPath CreateValue(ElementPath path, object tag, StorageClass storageClass, Type type)
            {
                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }
                // Uses IsValidValuePath, which is false for values directly under the root, so
                // such a value is never reported as a duplicate by this check.
                if (_dataModel.ReadAccess.IsValidValuePath(path))
                {
                    throw new ArgumentException("Element with same ElementPath already exists.", "path");
                }

                // Structure changes all refer to the existing parent structure,
                // so that's what we use in the event arguments.
                var eventArgs = new StructureChangingEventArgs(path.Parent, StructureChangeType.AddValue);
                if (!OnStructureChanging(eventArgs))
                {
                    throw new StructureChangeDeniedException(eventArgs.Reason);
                }

                var result = _dataModel.WriteAccess.CreateValue(path, tag, storageClass, type);

                OnStructureChanged(eventArgs);
                return result;
            }

            public void Remove(ElementPath path)
            {
                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }
                if (!_dataModel.ReadAccess.IsValidPath(path))
                {
                    throw new ArgumentException("Cannot delete non existing Element at: " + path);
                }

                // Get info before the removal since this cannot
                // be done on forehand
                StructureChangeType changeType;
                var type = _dataModel.ReadAccess.GetElementType(path);
                // The element type picks RemoveNode or RemoveValue. Unlike the create methods, the
                // args carry the removed path itself rather than its parent.
                switch (type)
                {
                    case ElementType.None:
                        throw new ArgumentException("The Path points to a non existing Element.");
                    case ElementType.Node:
                        changeType = StructureChangeType.RemoveNode;
                        break;
                    case ElementType.Value:
                        changeType = StructureChangeType.RemoveValue;
                        break;
                    default:
                        throw new InvalidOperationException("Cannot handle unknown Element Type.");
                }

                // Event has to be fired before the removal since it would point
                // to unknown stuff otherwise
                var eventArgs = new StructureChangingEventArgs(path, changeType);
                if (!OnStructureChanging(eventArgs))
                {
                    throw new StructureChangeDeniedException(eventArgs.Reason);
                }

                _dataModel.WriteAccess.Remove(path);

                OnStructureChanged(eventArgs);
            }

            public void Clear()
            {
                // Fire event BEFORE the clear is even executed to ensure state doesn't change
                // unexpectedly
                var eventArgs = new StructureChangingEventArgs(null, StructureChangeType.Clear);
                // A clear carries a null path, because it concerns the whole model rather than one
                // element.
                if (!OnStructureChanging(eventArgs))
                {
                    throw new StructureChangeDeniedException(eventArgs.Reason);
                }

                _dataModel.WriteAccess.Clear();

                OnStructureChanged(eventArgs);
            }

            public void SetValue(ElementPath path, object value)
            {
                SetValue(path, value, ValueSource.Unspecified);
            }

            public void SetValue(ElementPath path, object value, ValueSource source)
            {
                // The old value is read before the change, so handlers see both the old and the
                // new value.
                var oldValue = _dataModel.ReadAccess.GetValue(path);
                var eventArgs = new ValueChangingEventArgs(path, oldValue, value, source);
                if (!OnValueChanging(eventArgs))
                {
                    throw new ValueChangeDeniedException(eventArgs.Reason);
                }

                // The source is passed through, but BaseDataModel ignores it. Observers learn it
                // only from the event args.
                _dataModel.WriteAccess.SetValue(path, value, source);
                OnValueChanged(eventArgs);
            }

            /// <summary>
            /// Walks the invocation list by hand instead of invoking the delegate, so it can stop
            /// at the first handler that cancels. Example: with handlers H1, H2 and H3, where H2
            /// cancels, H1 and H2 run, H3 does not, and false is returned.
            /// </summary>
            private bool OnValueChanging(ValueChangingEventArgs eventArgs)
            {
                // Copying to a local keeps an unsubscribe between the null check and the calls
                // from leaving a null delegate.
                var eventHandler = ValueChanging;

                if (eventHandler != null)
                {
                    foreach (var invocation in eventHandler.GetInvocationList())
                    {
                        ((EventHandler<ValueChangingEventArgs>)invocation)(_sender, eventArgs);
                        if (eventArgs.Canceled)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// Changed events use ordinary multicast invocation, so every handler runs and none can
            /// stop the others.
            /// </summary>
            private void OnValueChanged(ValueChangedEventArgs args)
            {
                var eventHandler = ValueChanged;

                if (eventHandler != null)
                {
                    eventHandler(_sender, args);
                }
            }

            /// <summary>
            /// Same first-cancel-wins loop as OnValueChanging, for metadata values.
            /// </summary>
            private bool OnMetadataValueChanging(MetadataValueChangingEventArgs eventArgs)
            {
                var eventHandler = MetadataValueChanging;

                if (eventHandler != null)
                {
                    foreach (var invocation in eventHandler.GetInvocationList())
                    {
                        ((EventHandler<MetadataValueChangingEventArgs>)invocation)(_sender, eventArgs);
                        if (eventArgs.Canceled)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            private void OnMetadataValueChanged(MetadataValueChangedEventArgs args)
            {
                var eventHandler = MetadataValueChanged;

                if (eventHandler != null)
                {
                    eventHandler(_sender, args);
                }
            }

            /// <summary>
            /// Same first-cancel-wins loop, shared by all structure changes, including those made
            /// by the metadata methods.
            /// </summary>
            private bool OnStructureChanging(StructureChangingEventArgs eventArgs)
            {
                var eventHandler = StructureChanging;

                if (eventHandler != null)
                {
                    foreach (var invocation in eventHandler.GetInvocationList())
                    {
                        ((EventHandler<StructureChangingEventArgs>)invocation)(_sender, eventArgs);
                        if (eventArgs.Canceled)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            private void OnStructureChanged(StructureChangedEventArgs eventArgs)
            {
                var eventHandler = StructureChanged;

                if (eventHandler != null)
                {
                    eventHandler(_sender, eventArgs);
                }
            }

            /// <summary>
            /// Creating metadata is reported and vetoed as a structure change on the value's path,
            /// not through the metadata value events.
            /// </summary>
            public void CreateMetadata(ElementPath valueElementPath, UInt16 metadataId, object tag, StorageClass storageClass, Type typeInfo)
            {
                if (valueElementPath == null)
                {
                    throw new ArgumentNullException("valueElementPath");
                }

                // Structure Changed since parent structure changes
                var eventArgs = new StructureChangingEventArgs(valueElementPath, StructureChangeType.AddMetadata);
                if (!OnStructureChanging(eventArgs))
                {
                    throw new StructureChangeDeniedException(eventArgs.Reason);
                }

                _dataModel.WriteAccess.CreateMetadata(valueElementPath, metadataId, tag, storageClass, typeInfo);

                OnStructureChanged(eventArgs);
            }

            public void RemoveMetadata(ElementPath valueElementPath, UInt16 metadataId)
            {
                if (valueElementPath == null)
                {
                    throw new ArgumentNullException("valueElementPath");
                }

                // Structure Changed since parent structure changes
                var changeType = StructureChangeType.RemoveMetadata;
                // The args do not carry metadataId, so observers learn only the value path and
                // RemoveMetadata.
                var eventArgs = new StructureChangingEventArgs(valueElementPath, changeType);
                if (!OnStructureChanging(eventArgs))
                {
                    throw new StructureChangeDeniedException(eventArgs.Reason);
                }

                _dataModel.WriteAccess.RemoveMetadata(valueElementPath, metadataId);

                OnStructureChanged(eventArgs);
            }

            public void SetMetadataValue(ElementPath valueElementPath, UInt16 metadataId, object value)
            {
                // The old metadata value is read first so that handlers get both values. The
                // source is always reported as Unspecified.
                var oldValue = _dataModel.ReadAccess.GetMetadataValue(valueElementPath, metadataId);
                var eventArgs = new MetadataValueChangingEventArgs(valueElementPath, metadataId, oldValue, value,
                                                                   ValueSource.Unspecified);
                if (!OnMetadataValueChanging(eventArgs))
                {
                    // A vetoed metadata write throws the same ValueChangeDeniedException that a
                    // vetoed value write throws.
                    throw new ValueChangeDeniedException(eventArgs.Reason);
                }

                _dataModel.WriteAccess.SetMetadataValue(valueElementPath, metadataId, value);
                OnMetadataValueChanged(eventArgs);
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

                // Structure Changed since parent structure changes
                var eventArgs = new StructureChangingEventArgs(valueElementPath, StructureChangeType.AddMetadata);
                if (!OnStructureChanging(eventArgs))
                {
                    throw new StructureChangeDeniedException(eventArgs.Reason);
                }

                _dataModel.WriteAccess.AddMetadata(valueElementPath, metadataId, metadataElement);

                OnStructureChanged(eventArgs);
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

                // Structure Changed since parent structure changes
                var eventArgs = new StructureChangingEventArgs(valueElementPath, StructureChangeType.AddMetadata);
                // The whole range is one event, not one per entry. A single cancel therefore
                // blocks every entry.
                if (!OnStructureChanging(eventArgs))
                {
                    throw new StructureChangeDeniedException(eventArgs.Reason);
                }

                _dataModel.WriteAccess.AddMetadataRange(valueElementPath, metadataElementSets);

                OnStructureChanged(eventArgs);
            }
        }
    }
}
