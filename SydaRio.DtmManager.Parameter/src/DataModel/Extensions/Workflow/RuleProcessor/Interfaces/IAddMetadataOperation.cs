/*
 * Operation that adds a given metadata element under a metadata id at a value path, carried out
 * through the write access of the data model passed to Run.
 */
#region Using clause

using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using System;

#endregion Using clause

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces
{
    /// <summary>
    /// Specifies the operation to insert a metadata element into the data model
    /// </summary>
    internal interface IAddMetadataOperation : IMetadataOperation
    {
        /// <summary>
        /// Gets the metadata element instance to create metadata from
        /// </summary>
        IMetadataElement NewMetadataElement { get; }
    }
}

// ReSharper disable once CheckNamespace
namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Operations
{
    internal class AddMetadataOperation : MetadataOperationBase, Interfaces.IAddMetadataOperation
    {
        public AddMetadataOperation(ElementPath path, ushort metadataId, IMetadataElement metadataElement)
            : base(OperationType.AddMetadata, path, metadataId, true)
        {
            // Rejected up front so that the operation never carries a null element into Run.
            if (metadataElement == null)
                throw new ArgumentNullException("metadataElement");
            NewMetadataElement = metadataElement;
        }

        public IMetadataElement NewMetadataElement { get; private set; }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            // IsRun is set in finally, so even when AddMetadata throws, the operation counts as
            // run and setters guarded with RequireCompleted(..., false), such as Path, are locked
            // from then on.
            try
            {
                dataModel.WriteAccess.AddMetadata(Path, MetadataId, NewMetadataElement);
            }
            finally
            {
                IsRun = true;
            }
        }
    }
}
