#region Using clause

using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using System;

#endregion Using clause

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces
{
    /// <summary>
    /// Specifies the operation to create an empty metadata element in the data model
    /// </summary>
    internal interface ICreateMetadataOperation : IMetadataOperation
    {
        /// <summary>
        /// Gets or sets the application-supplied data to associate with the metadata to be created
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// Gets or sets the storage class which specifies how the directory will store the metadata to be created
        /// </summary>
        StorageClass StorageClass { get; set; }

        /// <summary>
        /// Gets or sets the type of the value
        /// </summary>
        Type ValueType { get; set; }
    }
}

// ReSharper disable once CheckNamespace
namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Operations
{
    /// <summary>
    /// Creates empty metadata; the false argument marks it as not needing a valid path.
    /// </summary>
    internal class CreateMetadataOperation : MetadataOperationBase, Interfaces.ICreateMetadataOperation
    {
        private object _tag;
        private StorageClass _storageClass;
        private Type _type;

        public CreateMetadataOperation(ElementPath path, ushort metadataId, object tag, StorageClass storageClass, Type valueType)
            : base(OperationType.CreateMetadata, path, metadataId, false)
        {
            // Only the value type is required; the tag may be null.
            if (valueType == null)
                throw new ArgumentNullException("valueType");

            Tag = tag;
            StorageClass = storageClass;
            ValueType = valueType;
        }

        public object Tag
        {
            get { return _tag; }
            set
            {
                // Rules may change tag, storage class and type before the run, but not after it.
                RequireCompleted("Tag", false);
                _tag = value;
            }
        }

        public StorageClass StorageClass
        {
            get { return _storageClass; }
            set
            {
                RequireCompleted("StorageClass", false);
                _storageClass = value;
            }
        }

        public Type ValueType
        {
            get { return _type; }
            set
            {
                // The error message calls this property TypeInfo.
                RequireCompleted("TypeInfo", false);
                _type = value;
            }
        }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            try
            {
                dataModel.WriteAccess.CreateMetadata(Path, MetadataId, Tag, StorageClass, ValueType);
            }
            finally
            {
                IsRun = true;
            }
        }
    }
}
