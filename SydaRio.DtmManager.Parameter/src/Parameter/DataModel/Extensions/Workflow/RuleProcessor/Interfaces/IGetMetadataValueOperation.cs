#region Using clause

using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces;
using System;

#endregion Using clause

namespace SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces
{
    /// <summary>
    /// Specifies the operation to retrieve the value of the metadata in the data model at the specified path
    /// </summary>
    internal interface IGetMetadataValueOperation : IMetadataOperation
    {
        /// <summary>
        /// Gets the value of the metadata at the specified path
        /// </summary>
        object Value { get; set; }
    }
}

// ReSharper disable once CheckNamespace
namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Operations
{
    /// <summary>
    /// Reads one metadata value; Value stays null until the run.
    /// </summary>
    internal class GetMetadataValueOperation : MetadataOperationBase, global::SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces.IGetMetadataValueOperation
    {
        private object _value;

        public GetMetadataValueOperation(ElementPath path, ushort metadataId)
            : base(OperationType.GetMetadataValue, path, metadataId, true)
        {
        }

        public object Value
        {
            get { return _value; }
            set
            {
                // Only after-rules can replace the value the caller receives.
                RequireCompleted("Value", true);
                _value = value;
            }
        }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            try
            {
                // Assigns the field, because the setter is refused before IsRun is true.
                _value = dataModel.ReadAccess.GetMetadataValue(Path, MetadataId);
            }
            finally
            {
                IsRun = true;
            }
        }
    }
}
