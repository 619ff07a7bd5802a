/*
 * Wraps a data model so that every read and write, metadata access included, becomes an operation
 * object passed through ordered rules before and after it runs on the wrapped model. Each public
 * method builds one operation, hands it to ProcessOperation and, where it has one, returns the
 * result property that the operation filled in. ProcessOperation tracks operations in progress to
 * catch a rule re-entering with an equal operation, calls the matching rules, runs the operation
 * on the wrapped model, then calls the rules again. Rules receive either this processor, so their
 * own calls nest through the same pipeline, or the wrapped model, which bypasses it.
 */
#region Using clause

using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Operations;
using SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Operations;
using SydaRio.DtmManager.Parameter.Rules;
using System;
using System.Collections.Generic;

#endregion Using clause

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor
{
    #region Class: RuleProcessor

    internal class RuleProcessor : IDataModel, IReadAccess, IMetadataReadAccess, IWriteAccess, IMetadataWriteAccess
    {
        #region Fields

        private readonly IDataModel _dataModel;
        /// <summary>
        /// Operations currently between entry and exit of ProcessOperation, across all threads and
        /// nesting levels; it is used only for the circular-call check.
        /// </summary>
        private readonly List<IOperation> _modifications;
        /// <summary>
        /// Rules are sorted once at construction, so later changes to the RulesCollection do not
        /// affect this processor.
        /// </summary>
        private readonly IRule[] _rules;

        #endregion Fields

        #region Initialization

        public RuleProcessor(IDataModel dataModel, RulesCollection rulesCollection)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");
            if (rulesCollection == null)
                throw new ArgumentNullException("rulesCollection");

            _dataModel = dataModel;
            _modifications = new List<IOperation>();
            var rules = new List<IRule>(rulesCollection);
            // Sorts by ascending Precedence, so lower values run first: precedences 5, 1, 3 run as
            // 1, 3, 5. List.Sort is not stable, so rules with equal precedence are not guaranteed
            // to keep their collection order.
            rules.Sort((x, y) => x.Precedence - y.Precedence);
            _rules = rules.ToArray();
        }

        #endregion Initialization

        #region Properties

        #region IDataModel Members

        /// <summary>
        /// Returning this makes callers that go through IDataModel.ReadAccess or WriteAccess reach
        /// the rule-processing methods below rather than the wrapped model.
        /// </summary>
        public IReadAccess ReadAccess
        {
            get { return this; }
        }

        public IWriteAccess WriteAccess
        {
            get { return this; }
        }

        #endregion IDataModel Members

        #endregion Properties

        #region Methods

        // *************************************
        // IDataModelReadAccess methods
        // *************************************
        #region IReadAccess Methods

        public bool IsValidNodePath(ElementPath path)
        {
            var operation = new IsValidNodePathOperation(path);
            return ProcessOperation(operation).IsValid;
        }

        public bool IsValidValuePath(ElementPath path)
        {
            var operation = new IsValidValuePathOperation(path);
            return ProcessOperation(operation).IsValid;
        }

        public bool IsValidPath(ElementPath path)
        {
            var operation = new IsValidPathOperation(path);
            return ProcessOperation(operation).IsValid;
        }

        public ElementType GetElementType(ElementPath path)
        {
            var operation = new GetElementTypeOperation(path);
            return ProcessOperation(operation).ElementType;
        }

        public object GetTag(ElementPath path)
        {
            var operation = new GetTagOperation(path);
            return ProcessOperation(operation).Tag;
        }

        public StorageClass GetStorageClass(ElementPath path)
        {
            var operation = new GetStorageClassOperation(path);
            return ProcessOperation(operation).StorageClass;
        }

        public Type GetTypeInfo(ElementPath path)
        {
            var operation = new GetValueTypeOperation(path);
            return ProcessOperation(operation).ValueType;
        }

        public object GetValue(ElementPath path)
        {
            var operation = new GetValueOperation(path);
            return ProcessOperation(operation).Value;
        }

        public void ForEachNode(PathAction action)
        {
            var operation = new ForEachNodeOperation(action);
            ProcessOperation(operation);
        }

        public void ForEachValue(PathAction action)
        {
            var operation = new ForEachValueOperation(action);
            ProcessOperation(operation);
        }

        public void ForEachSubNodeAt(ElementPath path, PathAction action)
        {
            var operation = new ForEachSubNodeAtOperation(path, action);
            ProcessOperation(operation);
        }

        public void ForEachValueAt(ElementPath path, PathAction action)
        {
            var operation = new ForEachValueAtOperation(path, action);
            ProcessOperation(operation);
        }

        #endregion IReadAccess Methods

        // *************************************
        // IDataModelWriteAccess methods
        // *************************************
        #region IWriteAccess Methods

        public ElementPath CreateNode(ElementPath path, object tag, StorageClass storageClass)
        {
            var operation = new CreateNodeOperation(path, tag, storageClass);
            return ProcessOperation(operation).Path;
        }

        public ElementPath CreateValue(ElementPath path, object tag, StorageClass storageClass, Type type)
        {
            var operation = new CreateValueOperation(path, tag, storageClass, type);
            return ProcessOperation(operation).Path;
        }

        public void Remove(ElementPath path)
        {
            var operation = new RemoveOperation(path);
            ProcessOperation(operation);
        }

        public void Clear()
        {
            var operation = new ClearOperation();
            ProcessOperation(operation);
        }

        public void SetValue(ElementPath path, object value)
        {
            // Forwards with ValueSource.Unspecified, so both overloads create the same
            // SetValueOperation and rules see one kind of operation.
            SetValue(path, value, ValueSource.Unspecified);
        }

        public void SetValue(ElementPath path, object value, ValueSource source)
        {
            var operation = new SetValueOperation(path, value, source);
            ProcessOperation(operation);
        }

        #endregion IWriteAccess Methods

        // *************************************
        // IDataModelMetadataReadAccess methods
        // *************************************
        #region IMetadataReadAccess Methods

        public bool IsValidMetadata(ElementPath valueElementPath, ushort metadataId)
        {
            var operation = new IsValidMetadataOperation(valueElementPath, metadataId);
            return ProcessOperation(operation).IsValid;
        }

        public Type GetMetadataTypeInfo(ElementPath valueElementPath, ushort metadataId)
        {
            var operation = new GetMetadataTypeInfoOperation(valueElementPath, metadataId);
            return ProcessOperation(operation).ValueType;
        }

        public object GetMetadataValue(ElementPath valueElementPath, ushort metadataId)
        {
            var operation = new GetMetadataValueOperation(valueElementPath, metadataId);
            return ProcessOperation(operation).Value;
        }

        public IEnumerable<KeyValuePair<ushort, IMetadataElement>> GetMetadataRange(ElementPath valueElementPath)
        {
            var operation = new GetMetadataRangeOperation(valueElementPath);
            return ProcessOperation(operation).MetadataRange;
        }

        #endregion IMetadataReadAccess Methods

        // *************************************
        // IDataModelMetadataWriteAccess methods
        // *************************************
        #region IMetadataWriteAccess Methods

        public void CreateMetadata(ElementPath valueElementPath, ushort metadataId, object tag, StorageClass storageClass, Type typeInfo)
        {
            var operation = new CreateMetadataOperation(valueElementPath, metadataId, tag, storageClass, typeInfo);
            ProcessOperation(operation);
        }

        public void RemoveMetadata(ElementPath valueElementPath, ushort metadataId)
        {
            var operation = new RemoveMetadataOperation(valueElementPath, metadataId);
            ProcessOperation(operation);
        }

        public void SetMetadataValue(ElementPath valueElementPath, ushort metadataId, object value)
        {
            var operation = new SetMetadataValueOperation(valueElementPath, metadataId, value, ValueSource.Unspecified);
            ProcessOperation(operation);
        }

        public void AddMetadata(ElementPath valueElementPath, ushort metadataId, IMetadataElement metadataElement)
        {
            var operation = new AddMetadataOperation(valueElementPath, metadataId, metadataElement);
            ProcessOperation(operation);
        }

        public void AddMetadataRange(ElementPath valueElementPath, IEnumerable<KeyValuePair<ushort, IMetadataElement>> metadataElementSets)
        {
            var operation = new AddMetadataRangeOperation(valueElementPath, metadataElementSets);
            ProcessOperation(operation);
        }

        #endregion IMetadataWriteAccess Methods
        #endregion Methods

        #region Internal methods

        /// <summary>
        /// Runs one operation through the rule pipeline and returns the same instance, so callers
        /// can read its result properties. The operation stays registered in _modifications for its
        /// whole lifetime and is removed in finally, even when a rule or Run throws.
        /// </summary>
        private T ProcessOperation<T>(T operation) where T : IOperation
        {
            lock (_modifications)
            {
                // Contains matches by the Equals overrides in OperationBase: same runtime type,
                // kind, run state, creating thread and, for path operations, path. Example: a
                // before-run rule with EnableRules calls GetMetadataRange(P) while
                // GetMetadataRange(P) is pending; the new operation is unrun, on the same thread
                // and path, so it equals the pending one and the exception is thrown. From an
                // after-run rule the pending operation has IsRun true, so the nested call is
                // allowed.
                if (_modifications.Contains(operation))
                {
                    throw new Exceptions.CircularDependencyException("Circular dependency executing " + operation);
                }
            }
            lock (_modifications)
            {
                _modifications.Add(operation);
            }

            // Rules are called twice with the same instance; for the operations shown here IsRun
            // is false before Run and true after, which lets a rule tell the phases apart. If a
            // before-run rule or Run throws, the after-run rules are skipped.
            try
            {
                // Before
                CallRules(operation);

                // Run
                operation.Run(_dataModel);

                // After
                CallRules(operation);
            }
            finally
            {
                lock (_modifications)
                {
                    _modifications.Remove(operation);
                }
            }
            return operation;
        }

        private void CallRules(IOperation operation)
        {
            // Every matching rule is called in precedence order, and a match does not stop later
            // rules from being checked.
            foreach (var rule in _rules)
            {
                if (rule.Matches(operation))
                {
                    // With EnableRules true the rule gets this processor, so its own data-model
                    // calls become operations that are rule-checked and circularity-checked; with
                    // false it gets the wrapped model, so its calls bypass every rule.
                    IDataModel rulesDataModel = rule.EnableRules ? (IDataModel)this : _dataModel;
                    rule.Execute(operation, rulesDataModel);
                }
            }
        }

        #endregion Internal methods

        #region IDataModel Members

        /// <summary>
        /// Gives direct access to the wrapped model; calls made through it skip both the rules and
        /// the circular-call check.
        /// </summary>
        public IDataModel GetWrappedDataModel()
        {
            return _dataModel;
        }

        #endregion IDataModel Members
    }
    #endregion Class: RuleProcessor
}
