using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Synchronization;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
using SydaRio.DtmManager.Parameter.Rules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow
{
    /// <summary>
    /// Provides access to a DataModel which lets you inject rules how to read, write and manipulate Values and Nodes of a DataModel.
    /// </summary>
    public class DataModelWorkflow : DataModelSynchronizer
    {
        /// <summary>
        /// Constructs a new instance of this class.
        /// </summary>
        /// <param name="dataModel">DataModel to acquire read and write permissions from.</param>
        /// <param name="rulesCollection">Rules class that redirects and manipulats inner and outer reads and writes.</param>
        public DataModelWorkflow(IDataModel dataModel, RulesCollection rulesCollection)
            : base(new TransactionManager(dataModel, rulesCollection))
        {
        }

        /// <summary>
        /// Constructs a new instance of this class.
        /// </summary>
        /// <param name="dataModel">DataModel to acquire read and write permissions from.</param>
        /// <param name="rulesCollection">Rules class that redirects and manipulats inner and outer reads and writes.</param>
        /// <param name="otherLock">Another lock object whose reads and writes are synchronized.</param>
        public DataModelWorkflow(IDataModel dataModel, RulesCollection rulesCollection, ILock otherLock)
            : base(new TransactionManager(dataModel, rulesCollection), otherLock)
        {
        }

        /// <summary>
        /// Transaction manager used internally in DataModelWorkflow.
        /// Itprovides functions for transactions and is itself a DataModel that injects rules when reading and writing.
        /// </summary>
        internal class TransactionManager : IDataModel, IReadAccess, IWriteAccess
        {
            /// <summary>
            /// Every read and write goes through this working copy, which is reset before each call
            /// so that it starts from the state of the wrapped model.
            /// </summary>
            readonly TransactionWorkingCopy _workingCopy;
            /// <summary>
            /// The rule processor is built over the working copy, not the raw model, so that the
            /// rules also read and write through the transaction.
            /// </summary>
            readonly RuleProcessor.RuleProcessor _ruleProcessor;

            /// <summary>
            /// Constructs a new instance of this class.
            /// </summary>
            /// <param name="dataModel">DataModel to acquire read and write permissions from.</param>
            /// <param name="rulesCollection">Rules class that redirects and manipulats inner and outer reads and writes.</param>
            public TransactionManager(IDataModel dataModel, RulesCollection rulesCollection )
                : this(new TransactionWorkingCopy(dataModel), rulesCollection)
            {
            }

            /// <summary>
            /// Constructs a new instance of this class.
            /// </summary>
            /// <param name="dataModelWorkingCopy">DataModel to acquire read and write permissions from. Working Copy is used.</param>
            /// <param name="rulesCollection">Rules class that redirects and manipulats inner and outer reads and writes.</param>
            public TransactionManager(TransactionWorkingCopy dataModelWorkingCopy, RulesCollection rulesCollection)
            {
                _workingCopy = dataModelWorkingCopy;
                // The rule processor must be created after the working copy is assigned, because
                // it is handed that same instance.
                _ruleProcessor = new RuleProcessor.RuleProcessor(_workingCopy, rulesCollection);
            }

            /// <summary>
            /// Both access views are this object itself, so the rules apply to reads and writes
            /// alike.
            /// </summary>
            public IReadAccess ReadAccess { get { return this; } }
            public IWriteAccess WriteAccess { get { return this; } }

            public bool IsValidNodePath(ElementPath path)
            {
                // Reads discard pending working-copy changes first and never commit, so a read
                // sees only committed state and leaves nothing behind.
                _workingCopy.UndoChanges();
                return _ruleProcessor.IsValidNodePath(path);
            }

            public bool IsValidValuePath(ElementPath path)
            {
                _workingCopy.UndoChanges();
                return _ruleProcessor.IsValidValuePath(path);
            }

            public bool IsValidPath(ElementPath path)
            {
                _workingCopy.UndoChanges();
                return _ruleProcessor.IsValidPath(path);
            }

            public ElementType GetElementType(ElementPath path)
            {
                _workingCopy.UndoChanges();
                return _ruleProcessor.GetElementType(path);
            }

            public object GetTag(ElementPath path)
            {
                _workingCopy.UndoChanges();
                return _ruleProcessor.GetTag(path);
            }

            public StorageClass GetStorageClass(ElementPath path)
            {
                _workingCopy.UndoChanges();
                return _ruleProcessor.GetStorageClass(path);
            }

            public Type GetTypeInfo(ElementPath path)
            {
                _workingCopy.UndoChanges();
                return _ruleProcessor.GetTypeInfo(path);
            }

            /// <summary>
            /// Like the other reads, this is not wrapped in a transaction, so any changes the rules
            /// make while computing the value are dropped at the next undo.
            /// </summary>
            public object  GetValue(ElementPath path)
            {
                _workingCopy.UndoChanges();
                return _ruleProcessor.GetValue(path);

            }
        
            /// <summary>
            /// Iteration runs inside a transaction, so writes made by the action or the rules
            /// during the walk are committed together at the end.
            /// </summary>
            public void ForEachNode(PathAction action)
            {
                RunTransaction(delegate()
                {
                    _ruleProcessor.ForEachNode(action);
                    return;
                });
            }

            public void ForEachValue(PathAction action)
            {
                RunTransaction(delegate()
                {
                    _ruleProcessor.ForEachValue(action);
                    return;
                });            
            }

            public void ForEachSubNodeAt(ElementPath path, PathAction action)
            {
                RunTransaction(delegate()
                {
                    _ruleProcessor.ForEachSubNodeAt(path, action);
                    return;
                }); 
            }

            public void ForEachValueAt(ElementPath path, PathAction action)
            {
                RunTransaction(delegate()
                {
                    _ruleProcessor.ForEachValueAt(path, action);
                    return;
                });
            }

            /// <summary>
            /// The path returned by the rule processor may differ from the one passed in if a rule
            /// redirects the creation.
            /// </summary>
            public ElementPath CreateNode(ElementPath path, object tag, StorageClass storageClass)
            {
            
                return RunTransaction<ElementPath>(delegate()
                {
                    return _ruleProcessor.CreateNode(path, tag, storageClass);
                });
            }

            public ElementPath CreateValue(ElementPath path, object tag, StorageClass storageClass, Type type)
            {
                return RunTransaction<ElementPath>(delegate()
                {
                    return _ruleProcessor.CreateValue(path, tag, storageClass, type);
                });
            }
        
            /// <summary>
            /// Removal goes through a transaction like any other write, so rules can add related
            /// changes that commit with it.
            /// </summary>
            public void Remove(ElementPath path)
            {
                RunTransaction(delegate()
                {
                    _ruleProcessor.Remove(path);
                    return;
                });
            }

            /// <summary>
            /// Clearing is routed through the rule processor as well, so rules can act on a full
            /// clear.
            /// </summary>
            public void Clear()
            {
                RunTransaction(delegate()
                {
                    _ruleProcessor.Clear();
                    return;
                });
            }

            public void SetValue(ElementPath path, object value)
            {
                RunTransaction(delegate()
                {
                    _ruleProcessor.SetValue(path, value);
                    return;
                });            
            }

            public void SetValue(ElementPath path, object value, ValueSource source)
            {
                RunTransaction(delegate()
                {
                    _ruleProcessor.SetValue(path, value, source);
                    return;
                });
            }

            /// <summary>
            /// Metadata reads follow the same pattern: undo pending changes first, never commit.
            /// </summary>
            public bool IsValidMetadata(ElementPath valueElementPath, ushort metadataId)
            {
                _workingCopy.UndoChanges();
                return _ruleProcessor.IsValidMetadata(valueElementPath, metadataId);
            }

            public Type GetMetadataTypeInfo(ElementPath valueElementPath, ushort metadataId)
            {
                _workingCopy.UndoChanges();
                return _ruleProcessor.GetMetadataTypeInfo(valueElementPath, metadataId);
            }

            public object  GetMetadataValue(ElementPath valueElementPath, ushort metadataId)
            {
                _workingCopy.UndoChanges();
                return _ruleProcessor.GetMetadataValue(valueElementPath, metadataId);
            }

            /// <summary>
            /// The returned sequence is produced after the undo, and nothing here copies it before
            /// returning.
            /// </summary>
            public IEnumerable<KeyValuePair<ushort, IMetadataElement>> GetMetadataRange(ElementPath valueElementPath)
            {
                _workingCopy.UndoChanges();
                return _ruleProcessor.GetMetadataRange(valueElementPath);
            }

            public void CreateMetadata(ElementPath valueElementPath, ushort metadataId, object tag, StorageClass storageClass, Type typeInfo)
            {
                RunTransaction(delegate()
                {
                    _ruleProcessor.CreateMetadata(valueElementPath, metadataId, tag, storageClass, typeInfo);
                    return;
                });
            }

            public void RemoveMetadata(ElementPath valueElementPath, ushort metadataId)
            {
                RunTransaction(delegate()
                {
                    _ruleProcessor.RemoveMetadata(valueElementPath, metadataId);
                    return;
                });
            }

            public void SetMetadataValue(ElementPath valueElementPath, ushort metadataId, object value)
            {
                RunTransaction(delegate()
                {
                    _ruleProcessor.SetMetadataValue(valueElementPath, metadataId, value);
                    return;
                });
            }

            public void AddMetadata(ElementPath valueElementPath, ushort metadataId, IMetadataElement metadataElement)
            {
                RunTransaction(delegate()
                {
                    _ruleProcessor.AddMetadata(valueElementPath, metadataId, metadataElement);
                    return;
                });
            }

            /// <summary>
            /// The whole range is added in one transaction and committed once, after every element
            /// has been processed.
            /// </summary>
            public void AddMetadataRange(ElementPath valueElementPath, IEnumerable<KeyValuePair<ushort, IMetadataElement>> metadataElementSets)
            {
                RunTransaction(delegate()
                {
                    _ruleProcessor.AddMetadataRange(valueElementPath, metadataElementSets);
                    return;
                });
            }

            /// <summary>
            /// This returns the working copy, not the model originally passed in, so callers see
            /// the transactional layer.
            /// </summary>
            public IDataModel GetWrappedDataModel()
            {
                return _workingCopy;
            }

            /// <summary>
            /// Convenience method to execute a functor within the transaction.
            /// </summary>
            /// <param name="f">Functor to envoke within transaction.</param>
            void RunTransaction(FunctionRef f)
            {
                // Leftovers from an earlier call that failed before committing are discarded here,
                // so the function starts from committed state.
                _workingCopy.UndoChanges();
                f();
                // The commit only happens if the function returns normally. If it throws, the
                // changes stay uncommitted until the next undo discards them.
                _workingCopy.CommitChanges();
            }

            /// <summary>
            /// Convenience method to execute a functor within the transaction.
            /// </summary>
            /// <typeparam name="T">Function return type.</typeparam>
            /// <param name="f">Functor to envoke within transaction.</param>
            /// <returns>Result of the called function.</returns>
            T RunTransaction<T>(FunctionRef<T> f)
            {
                // The same undo, run and commit order applies here. The result is captured before
                // the commit and returned after it.
                _workingCopy.UndoChanges();
                T result = f();
                _workingCopy.CommitChanges();
                return result;
            }
        }
    }
}
