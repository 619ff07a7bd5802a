/*
 * Read operation that fetches all metadata-id and element pairs stored at a value path and keeps
 * the result on the operation, so the caller and any after-run rules can read it.
 */
#region Using clause

using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using System;
using System.Collections.Generic;

#endregion Using clause

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces
{
    /// <summary>
    /// Specifies the operation to retrieve a metadata elements from the data model at the specific path
    /// </summary>
    internal interface IGetMetadataRangeOperation : IOperationWithPath
    {
        /// <summary>
        /// Gets the metadata elements at the specified path
        /// </summary>
        IEnumerable<KeyValuePair<ushort, IMetadataElement>> MetadataRange { get; }
    }
}

// ReSharper disable once CheckNamespace
namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Operations
{
    internal class GetMetadataRangeOperation : OperationWithPathBase, Interfaces.IGetMetadataRangeOperation
    {
        /// <summary>
        /// Stays null until Run assigns it, and only Run can assign it because the setter is
        /// private.
        /// </summary>
        private IEnumerable<KeyValuePair<ushort, IMetadataElement>> _metadataRange;

        public GetMetadataRangeOperation(ElementPath path)
            : base(OperationType.GetMetadataRange, path, true)
        {
        }

        public IEnumerable<KeyValuePair<ushort, IMetadataElement>> MetadataRange
        {
            get { return _metadataRange; }
            private set { _metadataRange = value; }
        }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            try
            {
                // Reads through the data model given to Run; RuleProcessor passes its wrapped
                // model, so this read does not itself go back through the rules.
                MetadataRange = dataModel.ReadAccess.GetMetadataRange(Path);
            }
            finally
            {
                // IsRun becomes true even on failure, in which case MetadataRange keeps its
                // earlier value, which is null on a fresh operation.
                IsRun = true;
            }
        }
    }
}
