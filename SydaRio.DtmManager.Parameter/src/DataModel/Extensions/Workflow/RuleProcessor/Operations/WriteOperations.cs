/*
 * Wraps each change to the data model in an operation object that rules see once before it runs
 * and once after. Before the run, rules may rewrite an operation's inputs through setters guarded
 * by RequireCompleted with false. The creation, value and metadata writes expose such setters, but
 * the source of a value cannot be changed. Each Run forwards the current inputs to
 * dataModel.WriteAccess and sets IsRun in a finally block, so a failed write still counts as run
 * and its exception reaches the caller.
 */
using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Operations
{
    /// <summary>
    /// Creates a node; before-rules may change the path, tag and storage class.
    /// </summary>
    internal class CreateNodeOperation : OperationWithPathBase
    {
        private object _tag;
        private StorageClass _storageClass;

        public CreateNodeOperation(ElementPath path, object tag, StorageClass storageClass)
            : this(OperationType.CreateNode, path, tag, storageClass)
        {
        }

        /// <summary>
        /// Passes false for requiresValidPath because the path to create does not exist yet; a null
        /// path is still rejected here, before the operation reaches any rule.
        /// </summary>
        protected CreateNodeOperation(OperationType operationType, ElementPath path, object tag, StorageClass storageClass)
            : base(operationType, path, false)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            _tag = tag;
            _storageClass = storageClass;
        }

        public object Tag
        {
            get { return _tag; }
            set { RequireCompleted("Tag", false); _tag = value; }
        }

        public StorageClass StorageClass
        {
            get { return _storageClass; }
            set { RequireCompleted("StorageClass", false); _storageClass = value; }
        }

        /// <summary>
        /// Virtual so CreateValueOperation can reuse Run and the tag and storage class handling
        /// while adding the value type.
        /// </summary>
        protected virtual void Create(IWriteAccess writeAccess)
        {
            // Reads the properties rather than the constructor arguments, so the model receives
            // whatever before-rules changed.
            writeAccess.CreateNode(Path, Tag, StorageClass);
        }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            try
            {
                Create(dataModel.WriteAccess);
            }
            finally
            {
                IsRun = true;
            }
        }
    }

    internal class CreateValueOperation : CreateNodeOperation
    {
        private Type _valueType;

        public CreateValueOperation(ElementPath path, object tag, StorageClass storageClass, Type valueType)
            : base(OperationType.CreateValue, path, tag, storageClass)
        {
            // A value cannot be created without a type, so a null one fails at construction.
            if (valueType == null)
                throw new ArgumentNullException("valueType");
            _valueType = valueType;
        }

        public Type ValueType
        {
            get { return _valueType; }
            set { RequireCompleted("ValueType", false); _valueType = value; }
        }

        protected override void Create(IWriteAccess writeAccess)
        {
            writeAccess.CreateValue(Path, Tag, StorageClass, ValueType);
        }
    }

    internal class RemoveOperation : OperationWithPathBase
    {
        /// <summary>
        /// Requires a valid path, unlike creation, since only an existing element can be removed.
        /// </summary>
        public RemoveOperation(ElementPath path) : base(OperationType.Remove, path, true)
        {
            if (path == null)
                throw new ArgumentNullException("path");
        }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            try
            {
                dataModel.WriteAccess.Remove(Path);
            }
            finally
            {
                IsRun = true;
            }
        }
    }

    internal class ClearOperation : OperationBase
    {
        /// <summary>
        /// Has no path, so it derives from OperationBase and clears the whole model through
        /// WriteAccess.Clear.
        /// </summary>
        public ClearOperation() : base(OperationType.Clear)
        {
        }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            try
            {
                dataModel.WriteAccess.Clear();
            }
            finally
            {
                IsRun = true;
            }
        }
    }

    /// <summary>
    /// Writes a value with its source; before-rules may replace the value or reject the write by
    /// throwing.
    /// </summary>
    internal class SetValueOperation : OperationWithPathBase, ISetValueOperation
    {
        private object _value;

        public SetValueOperation(ElementPath path, object value, ValueSource valueSource)
            : base(OperationType.SetValue, path, true)
        {
            _value = value;
            // ValueSource has only a private setter, so before-rules may change the value but
            // never where it came from.
            ValueSource = valueSource;
        }

        public object Value
        {
            get { return _value; }
            set { RequireCompleted("Value", false); _value = value; }
        }

        public ValueSource ValueSource { get; private set; }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            try
            {
                // Forwards both the value and its source to the model, unlike
                // SetMetadataValueOperation, which passes the value only.
                dataModel.WriteAccess.SetValue(Path, Value, ValueSource);
            }
            finally
            {
                IsRun = true;
            }
        }
    }

    internal class RemoveMetadataOperation : MetadataOperationBase
    {
        /// <summary>
        /// Passes true, so the value element must exist; whether the metadata id exists is left to
        /// the model's RemoveMetadata.
        /// </summary>
        public RemoveMetadataOperation(ElementPath path, ushort metadataId)
            : base(OperationType.RemoveMetadata, path, metadataId, true)
        {
        }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            try
            {
                dataModel.WriteAccess.RemoveMetadata(Path, MetadataId);
            }
            finally
            {
                IsRun = true;
            }
        }
    }

    /// <summary>
    /// Writes a metadata value; the source is kept for the rules, the model takes the value only.
    /// </summary>
    internal class SetMetadataValueOperation : MetadataOperationBase
    {
        private object _value;

        /// <summary>
        /// Requires a valid path, as the value element that owns the metadata must already exist.
        /// </summary>
        public SetMetadataValueOperation(ElementPath path, ushort metadataId, object value, ValueSource valueSource)
            : base(OperationType.SetMetadataValue, path, metadataId, true)
        {
            _value = value;
            ValueSource = valueSource;
        }

        public object Value
        {
            get { return _value; }
            set { RequireCompleted("Value", false); _value = value; }
        }

        public ValueSource ValueSource { get; private set; }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            try
            {
                dataModel.WriteAccess.SetMetadataValue(Path, MetadataId, Value);
            }
            finally
            {
                IsRun = true;
            }
        }
    }
}
