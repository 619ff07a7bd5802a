/*
 * Wraps an IDataModel so that every query and change made through the wrapper runs under one
 * ILock. Path checks, lookups, enumerations and metadata queries take the read lock, while create,
 * remove, clear and set calls take the write lock. The outer class owns the lock and hands out a
 * single nested SynchronizerImpl as both its ReadAccess and its WriteAccess. Each SynchronizerImpl
 * method wraps the matching call on the wrapped model in an anonymous delegate and passes it to
 * one of four helpers, which obtain the lock, run the delegate and release the lock in a finally
 * block. Calls made directly on the wrapped model skip the lock.
 */
using System;
using System.Collections.Generic;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Synchronization {
    /// <summary>
    /// Implements IDataModel itself, so it can be used wherever the wrapped model is expected.
    /// </summary>
    public class DataModelSynchronizer : IDataModel, IDataModelSynchronizer {
        /// <summary>
        /// This single instance serves both access properties and holds the wrapped model together
        /// with the same lock as _lock.
        /// </summary>
        private readonly SynchronizerImpl _synchronizerImpl;
        /// <summary>
        /// Must be the same reference passed to _synchronizerImpl, so that Lock reports the lock
        /// the wrapped calls actually use.
        /// </summary>
        private readonly ILock _lock;

        /// <summary>
        /// Creates a fresh ReadWriteLock, so this wrapper shares exclusion only with callers that
        /// go through it or take its Lock.
        /// </summary>
        public DataModelSynchronizer( IDataModel dataModel )
            : this( dataModel, new ReadWriteLock() ) {
        }

        /// <summary>
        /// Passing one ILock to several synchronizers makes their reads and writes exclude each
        /// other as well. The lock is not checked for null, so a null lock fails with a
        /// NullReferenceException on the first wrapped call rather than here.
        /// </summary>
        public DataModelSynchronizer( IDataModel dataModel, ILock otherLock ) {
            _lock = otherLock;
            _synchronizerImpl = new SynchronizerImpl( dataModel, _lock );
        }

        /// <summary>
        /// Virtual so a subclass can supply another read view; by default it returns the same
        /// object as WriteAccess.
        /// </summary>
        public virtual IReadAccess ReadAccess {
            get {
                return _synchronizerImpl;
            }
        }

        public virtual IWriteAccess WriteAccess {
            get {
                return _synchronizerImpl;
            }
        }

        /// <summary>
        /// Returns the lock that every wrapped call takes, so a caller can hold it around several
        /// calls of its own; whether those calls can then go through this wrapper depends on
        /// whether the ILock allows re-entry.
        /// </summary>
        public ILock Lock {
            get {
                return _lock;
            }
        }

        /// <summary>
        /// Returns the unwrapped model; calls made on it do not take the lock.
        /// </summary>
        public IDataModel GetWrappedDataModel() {
            return _synchronizerImpl.DataModel;
        }

        /// <summary>
        /// Forwards each read and metadata-read call to DataModel.ReadAccess and each write and
        /// metadata-write call to DataModel.WriteAccess, and picks the read or write lock by that
        /// same split.
        /// </summary>
        private class SynchronizerImpl : IReadAccess, IMetadataReadAccess, IWriteAccess,
                                         IMetadataWriteAccess {
            private readonly IDataModel _dataModel;
            private readonly ILock _lock;

            public SynchronizerImpl( IDataModel dataModel, ILock theLock ) {
                _dataModel = dataModel;
                _lock = theLock;
            }

            public IDataModel DataModel {
                get {
                    return _dataModel;
                }
            }

            /// <summary>
            /// Path checks count as reads, so they can overlap with one another if the ILock allows
            /// several readers, but not with a write.
            /// </summary>
            public bool IsValidNodePath( ElementPath path ) {
                return DoWithReadLock<bool>(
                    delegate() {
                        return DataModel.ReadAccess.IsValidNodePath( path );
                    } );
            }

            public bool IsValidValuePath( ElementPath path ) {
                return DoWithReadLock<bool>(
                    delegate() {
                        return DataModel.ReadAccess.IsValidValuePath( path );
                    } );
            }

            public bool IsValidPath( ElementPath path ) {
                return DoWithReadLock<bool>(
                    delegate() {
                        return DataModel.ReadAccess.IsValidPath( path );
                    } );
            }

            public ElementType GetElementType( ElementPath path ) {
                return DoWithReadLock<ElementType>(
                    delegate() {
                        return DataModel.ReadAccess.GetElementType( path );
                    } );
            }

            public object GetTag( ElementPath path ) {
                return DoWithReadLock<object>(
                    delegate() {
                        return DataModel.ReadAccess.GetTag( path );
                    } );
            }

            public StorageClass GetStorageClass( ElementPath path ) {
                return DoWithReadLock<StorageClass>(
                    delegate() {
                        return DataModel.ReadAccess.GetStorageClass( path );
                    } );
            }

            public Type GetTypeInfo( ElementPath path ) {
                return DoWithReadLock<Type>(
                    delegate() {
                        return DataModel.ReadAccess.GetTypeInfo( path );
                    } );
            }

            /// <summary>
            /// The value is fetched under the read lock, but the returned object is not guarded
            /// once the call returns.
            /// </summary>
            public object GetValue( ElementPath path ) {
                return DoWithReadLock<object>(
                    delegate() {
                        return DataModel.ReadAccess.GetValue( path );
                    } );
            }

            /// <summary>
            /// The callback runs for each node while the read lock is still held. A callback that
            /// writes through this wrapper therefore asks for the write lock while that read lock
            /// is held.
            /// </summary>
            public void ForEachNode( PathAction action ) {
                DoWithReadLock(
                    delegate() {
                        DataModel.ReadAccess.ForEachNode( action );
                    } );
            }

            public void ForEachValue( PathAction action ) {
                DoWithReadLock(
                    delegate() {
                        DataModel.ReadAccess.ForEachValue( action );
                    } );
            }

            public void ForEachSubNodeAt( ElementPath path, PathAction action ) {
                DoWithReadLock(
                    delegate() {
                        DataModel.ReadAccess.ForEachSubNodeAt( path, action );
                    } );
            }

            public void ForEachValueAt( ElementPath path, PathAction action ) {
                DoWithReadLock(
                    delegate() {
                        DataModel.ReadAccess.ForEachValueAt( path, action );
                    } );
            }

            /// <summary>
            /// Returns the ElementPath produced by the wrapped model's CreateNode unchanged.
            /// </summary>
            public ElementPath CreateNode( ElementPath path, object tag,
                                           StorageClass storageClass ) {
                return DoWithWriteLock<ElementPath>(
                    delegate() {
                        return DataModel.WriteAccess.CreateNode( path, tag, storageClass );
                    } );
            }

            public ElementPath CreateValue( ElementPath path, object tag, StorageClass storageClass,
                                            Type type ) {
                return DoWithWriteLock<ElementPath>(
                    delegate() {
                        return DataModel.WriteAccess.CreateValue( path, tag, storageClass, type );
                    } );
            }

            public void Remove( ElementPath path ) {
                DoWithWriteLock(
                    delegate() {
                        DataModel.WriteAccess.Remove( path );
                    } );
            }

            /// <summary>
            /// The whole Clear runs inside a single hold of the write lock rather than one hold per
            /// element.
            /// </summary>
            public void Clear() {
                DoWithWriteLock(
                    delegate() {
                        DataModel.WriteAccess.Clear();
                    } );
            }

            public void SetValue( ElementPath path, object value ) {
                DoWithWriteLock(
                    delegate() {
                        DataModel.WriteAccess.SetValue( path, value );
                    } );
            }

            /// <summary>
            /// Same as the two-argument overload, but also forwards the ValueSource.
            /// </summary>
            public void SetValue( ElementPath path, object value, ValueSource source ) {
                DoWithWriteLock(
                    delegate() {
                        DataModel.WriteAccess.SetValue( path, value, source );
                    } );
            }

            /// <summary>
            /// Metadata calls go through the wrapped model's ReadAccess and WriteAccess, so those
            /// objects must also offer the metadata members.
            /// </summary>
            public bool IsValidMetadata( ElementPath valueElementPath, ushort metadataId ) {
                return DoWithReadLock<bool>(
                    delegate() {
                        return DataModel.ReadAccess.IsValidMetadata( valueElementPath, metadataId );
                    } );
            }

            public Type GetMetadataTypeInfo( ElementPath valueElementPath, ushort metadataId ) {
                return DoWithReadLock<Type>(
                    delegate() {
                        return DataModel.ReadAccess.GetMetadataTypeInfo( valueElementPath,
                                                                         metadataId );
                    } );
            }

            public object GetMetadataValue( ElementPath valueElementPath, ushort metadataId ) {
                return DoWithReadLock<object>(
                    delegate() {
                        return DataModel.ReadAccess.GetMetadataValue( valueElementPath,
                                                                      metadataId );
                    } );
            }

            /// <summary>
            /// The read lock is held only while the wrapped call runs and is released before the
            /// caller enumerates the returned sequence.
            /// </summary>
            public IEnumerable<KeyValuePair<ushort, IMetadataElement>>
                GetMetadataRange( ElementPath valueElementPath ) {
                return
                    DoWithReadLock<IEnumerable<KeyValuePair<ushort, IMetadataElement>>>(
                        delegate() {
                            return DataModel.ReadAccess.GetMetadataRange( valueElementPath );
                        } );
            }

            public void CreateMetadata( ElementPath valueElementPath, ushort metadataId,
                                        object tag, StorageClass storageClass, Type typeInfo ) {
                DoWithWriteLock(
                    delegate() {
                        DataModel.WriteAccess.CreateMetadata( valueElementPath, metadataId, tag,
                                                              storageClass, typeInfo );
                    } );
            }

            public void RemoveMetadata( ElementPath valueElementPath, ushort metadataId ) {
                DoWithWriteLock(
                    delegate() {
                        DataModel.WriteAccess.RemoveMetadata( valueElementPath, metadataId );
                    } );
            }

            public void SetMetadataValue( ElementPath valueElementPath, ushort metadataId,
                                          object value ) {
                DoWithWriteLock(
                    delegate() {
                        DataModel.WriteAccess.SetMetadataValue( valueElementPath, metadataId,
                                                                value );
                    } );
            }

            public void AddMetadata( ElementPath valueElementPath, ushort metadataId,
                                     IMetadataElement metadataElement ) {
                DoWithWriteLock(
                    delegate() {
                        DataModel.WriteAccess.AddMetadata( valueElementPath, metadataId,
                                                           metadataElement );
                    } );
            }

            /// <summary>
            /// The whole range is added within one hold of the write lock.
            /// </summary>
            public void
                AddMetadataRange( ElementPath valueElementPath,
                                  IEnumerable<KeyValuePair<ushort, IMetadataElement>>
                                      metadataElementSets ) {
                DoWithWriteLock(
                    delegate() {
                        DataModel.WriteAccess.AddMetadataRange( valueElementPath,
                                                                metadataElementSets );
                    } );
            }

            /// <summary>
            /// The lock is obtained before the try, so if ObtainWriteLock throws, nothing is
            /// released. Once the lock is obtained, finally releases it even when f throws, and the
            /// exception then reaches the caller.
            /// </summary>
            private void DoWithWriteLock( FunctionRef f ) {
                _lock.ObtainWriteLock();
                try {
                    f();
                } finally {
                    _lock.ReleaseWriteLock();
                }
            }

            /// <summary>
            /// Returns f's result; the value is computed before finally releases the lock.
            /// </summary>
            private T DoWithWriteLock<T>( FunctionRef<T> f ) {
                _lock.ObtainWriteLock();
                try {
                    return f();
                } finally {
                    _lock.ReleaseWriteLock();
                }
            }

            /// <summary>
            /// Read counterpart of the write helpers, with the same order: obtain before the try,
            /// release in finally.
            /// </summary>
            private void DoWithReadLock( FunctionRef f ) {
                _lock.ObtainReadLock();
                try {
                    f();
                } finally {
                    _lock.ReleaseReadLock();
                }
            }

            private T DoWithReadLock<T>( FunctionRef<T> f ) {
                _lock.ObtainReadLock();
                try {
                    return f();
                } finally {
                    _lock.ReleaseReadLock();
                }
            }
        }
    }
}
