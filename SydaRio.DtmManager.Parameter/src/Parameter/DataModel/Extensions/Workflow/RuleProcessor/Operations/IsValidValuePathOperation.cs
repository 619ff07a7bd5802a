/*
 * Wraps a value-path validity query as a rule-processor operation whose Run stores the data
 * model's answer in IsValid and then flags itself as run.
 */
using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces;

namespace SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Operations
{
    internal class IsValidValuePathOperation : OperationWithPathBase, IIsValidPathOperation
    {
        private bool _isValid;

        /// <summary>
        /// Reports the same OperationType.IsValidPath as the node-path operation; only the class
        /// tells which read-access check Run makes.
        /// </summary>
        public IsValidValuePathOperation(ElementPath path) : base(OperationType.IsValidPath, path, false)
        {
        }

        public bool IsValid
        {
            get { return _isValid; }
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
                _isValid = dataModel.ReadAccess.IsValidValuePath(Path);
            } 
            finally
            {
                // Runs even when the query throws; IsValid then keeps its earlier value.
                IsRun = true;
            }
        }
    }
}
