/*
 * Wraps each read of the data model in an operation object that rules see before and after it
 * runs. Every Run reads through dataModel.ReadAccess and sets IsRun in a finally block, so the
 * operation counts as run even when the read throws. Single-result reads share ReadOperationBase,
 * whose Result may be rewritten only once the run is done, which lets after-rules replace what the
 * caller gets. The walks instead expose their PathAction, which may be swapped before the run. One
 * walk class serves two operation types, picking between them by OperationType.
 */
using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Operations
{
    /// <summary>
    /// Base of the reads that return one result: the result is read from the model in Run, and
    /// after-rules may replace it (before the run it cannot be set).
    /// </summary>
    internal abstract class ReadOperationBase<TResult> : OperationWithPathBase
    {
        /// <summary>
        /// Holds default(TResult) until Run succeeds, so a failed read leaves false, Nothing or
        /// null for after-rules to see.
        /// </summary>
        private TResult _result;

        protected ReadOperationBase(OperationType operationType, ElementPath path, bool requiresValidPath)
            : base(operationType, path, requiresValidPath)
        {
        }

        protected TResult Result
        {
            get { return _result; }
            // The true flag restricts this setter to after the run, the reverse of the false flag
            // used by setters that rules may change only before it.
            set { RequireCompleted(OperationType.ToString(), true); _result = value; }
        }

        protected abstract TResult Read(IReadAccess readAccess);

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            try
            {
                // Run stores into the field rather than through Result, because the setter's check
                // would refuse a value before the run has completed.
                _result = Read(dataModel.ReadAccess);
            }
            finally
            {
                // Set in finally so a throwing Read still marks the operation as run; the
                // exception itself propagates to the caller.
                IsRun = true;
            }
        }
    }

    internal class IsValidPathOperation : ReadOperationBase<bool>, IIsValidPathOperation
    {
        /// <summary>
        /// Passes false for requiresValidPath because the point of this read is to ask about a path
        /// that may not exist; GetElementTypeOperation does the same and can answer
        /// ElementType.Nothing.
        /// </summary>
        public IsValidPathOperation(ElementPath path) : base(OperationType.IsValidPath, path, false)
        {
        }

        public bool IsValid
        {
            get { return Result; }
            set { Result = value; }
        }

        protected override bool Read(IReadAccess readAccess)
        {
            return readAccess.IsValidPath(Path);
        }
    }

    internal class GetElementTypeOperation : ReadOperationBase<ElementType>
    {
        public GetElementTypeOperation(ElementPath path) : base(OperationType.GetElementType, path, false)
        {
        }

        public ElementType ElementType
        {
            get { return Result; }
            set { Result = value; }
        }

        protected override ElementType Read(IReadAccess readAccess)
        {
            return readAccess.GetElementType(Path);
        }
    }

    internal class GetTagOperation : ReadOperationBase<object>
    {
        /// <summary>
        /// The tag, storage class, value type and value reads pass true, since they only make sense
        /// for an element that exists.
        /// </summary>
        public GetTagOperation(ElementPath path) : base(OperationType.GetTag, path, true)
        {
        }

        public object Tag
        {
            get { return Result; }
            set { Result = value; }
        }

        protected override object Read(IReadAccess readAccess)
        {
            return readAccess.GetTag(Path);
        }
    }

    internal class GetStorageClassOperation : ReadOperationBase<StorageClass>
    {
        public GetStorageClassOperation(ElementPath path) : base(OperationType.GetStorageClass, path, true)
        {
        }

        public StorageClass StorageClass
        {
            get { return Result; }
            set { Result = value; }
        }

        protected override StorageClass Read(IReadAccess readAccess)
        {
            return readAccess.GetStorageClass(Path);
        }
    }

    internal class GetValueTypeOperation : ReadOperationBase<Type>
    {
        public GetValueTypeOperation(ElementPath path) : base(OperationType.GetValueType, path, true)
        {
        }

        public Type ValueType
        {
            get { return Result; }
            set { Result = value; }
        }

        protected override Type Read(IReadAccess readAccess)
        {
            return readAccess.GetTypeInfo(Path);
        }
    }

    internal class GetValueOperation : ReadOperationBase<object>, IGetValueOperation
    {
        public GetValueOperation(ElementPath path) : base(OperationType.GetValue, path, true)
        {
        }

        /// <summary>
        /// Exposed through IGetValueOperation, so after-rules can replace the value returned to the
        /// caller.
        /// </summary>
        public object Value
        {
            get { return Result; }
            set { Result = value; }
        }

        protected override object Read(IReadAccess readAccess)
        {
            return readAccess.GetValue(Path);
        }
    }

    /// <summary>
    /// Walk over every node of the model; the action may be replaced before the run.
    /// </summary>
    internal class ForEachNodeOperation : OperationBase
    {
        private PathAction _action;

        public ForEachNodeOperation(PathAction action) : this(OperationType.ForEachNode, action)
        {
        }

        /// <summary>
        /// Protected so ForEachValueOperation can reuse this class with OperationType.ForEachValue;
        /// a null action is rejected at construction.
        /// </summary>
        protected ForEachNodeOperation(OperationType operationType, PathAction action) : base(operationType)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            _action = action;
        }

        public PathAction Action
        {
            get { return _action; }
            set { RequireCompleted("Action", false); _action = value; }
        }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            try
            {
                // Any type other than ForEachNode is treated as ForEachValue, so the value walk
                // depends on the subclass passing that type.
                if (OperationType == OperationType.ForEachNode)
                    dataModel.ReadAccess.ForEachNode(Action);
                else
                    dataModel.ReadAccess.ForEachValue(Action);
            }
            finally
            {
                IsRun = true;
            }
        }
    }

    internal class ForEachValueOperation : ForEachNodeOperation
    {
        public ForEachValueOperation(PathAction action) : base(OperationType.ForEachValue, action)
        {
        }
    }

    /// <summary>
    /// Walk over the child nodes of the node at Path.
    /// </summary>
    internal class ForEachSubNodeAtOperation : OperationWithPathBase
    {
        private PathAction _action;

        public ForEachSubNodeAtOperation(ElementPath path, PathAction action) : this(OperationType.ForEachSubNodeAt, path, action)
        {
        }

        /// <summary>
        /// Passes true for requiresValidPath, since the walk starts from an existing node;
        /// ForEachValueAtOperation reuses this constructor with its own type.
        /// </summary>
        protected ForEachSubNodeAtOperation(OperationType operationType, ElementPath path, PathAction action)
            : base(operationType, path, true)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            _action = action;
        }

        public PathAction Action
        {
            get { return _action; }
            set { RequireCompleted("Action", false); _action = value; }
        }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            try
            {
                // Every other type falls through to ForEachValueAt, which visits the value paths
                // of the node at Path instead of its child nodes.
                if (OperationType == OperationType.ForEachSubNodeAt)
                    dataModel.ReadAccess.ForEachSubNodeAt(Path, Action);
                else
                    dataModel.ReadAccess.ForEachValueAt(Path, Action);
            }
            finally
            {
                IsRun = true;
            }
        }
    }

    /// <summary>
    /// Walk over the values of the node at Path.
    /// </summary>
    internal class ForEachValueAtOperation : ForEachSubNodeAtOperation
    {
        public ForEachValueAtOperation(ElementPath path, PathAction action) : base(OperationType.ForEachValueAt, path, action)
        {
        }
    }
}
