/*
 * Wraps one metadata validity query as a rule-processor operation: Run asks the data model's read
 * access whether the metadata id at the path is valid, stores the answer and marks the operation
 * as run.
 */
using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Operations;

namespace SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Operations
{
    internal class IsValidMetadataOperation : MetadataOperationBase, IIsValidMetadataOperation
    {
        private bool _isValid;

        public IsValidMetadataOperation(ElementPath path, UInt16 metadataId) : base(OperationType.IsValidMetadata, path, metadataId, false)
        {
        }

        public bool IsValid
        {
            get { return _isValid; }
            // The setter goes through the base class check before writing, while Run writes the
            // field directly.
            set { RequireCompleted("IsValid", true); _isValid = value; }
        }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }

            try
            {
                _isValid = dataModel.ReadAccess.IsValidMetadata(Path, MetadataId);
            }
            finally
            {
                // Set in finally, so a throwing query still leaves IsRun true while IsValid keeps
                // its prior value, false unless assigned earlier.
                IsRun = true;
            }
        }
    }
}
