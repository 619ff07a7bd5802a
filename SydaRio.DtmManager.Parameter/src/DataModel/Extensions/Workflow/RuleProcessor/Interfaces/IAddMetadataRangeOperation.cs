/*
 * Operation that adds a sequence of metadata-id and element pairs at one value path through a
 * single AddMetadataRange call on the write access of the data model given to Run.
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
    /// Specifies the operation to insert metadata elements into the data model
    /// </summary>
    internal interface IAddMetadataRangeOperation : IOperationWithPath
    {
        /// <summary>
        /// Gets the collection of metadata elements to create metadata from
        /// </summary>
        IEnumerable<KeyValuePair<ushort, IMetadataElement>> NewMetadataSets { get; }
    }
}

// ReSharper disable once CheckNamespace
namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Operations
{
    internal class AddMetadataRangeOperation : OperationWithPathBase, Interfaces.IAddMetadataRangeOperation
    {
        public AddMetadataRangeOperation(ElementPath path, IEnumerable<KeyValuePair<ushort, IMetadataElement>> newMetadataSets)
            : base(OperationType.AddMetadataRange, path, true)
        {
            // Only the sequence itself is checked for null; its pairs are not inspected here.
            if (newMetadataSets == null)
                throw new ArgumentNullException("newMetadataSets");
            // The reference is kept as passed and is not copied, so changes made to a mutable
            // source before Run are what Run passes on.
            NewMetadataSets = newMetadataSets;
        }

        public IEnumerable<KeyValuePair<ushort, IMetadataElement>> NewMetadataSets { get; private set; }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            // finally marks the operation as run even if the write fails, which also locks Path
            // against further changes.
            try
            {
                dataModel.WriteAccess.AddMetadataRange(Path, NewMetadataSets);
            }
            finally
            {
                IsRun = true;
            }
        }
    }
}
