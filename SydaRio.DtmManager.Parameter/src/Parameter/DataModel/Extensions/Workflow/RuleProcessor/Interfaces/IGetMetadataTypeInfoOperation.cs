#region Using clause

using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces;
using System;

#endregion Using clause

namespace SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces
{
    /// <summary>
    /// Specifies the operation to retrieve the Type of the metadata value in the data model at the specified path
    /// </summary>
    internal interface IGetMetadataTypeInfoOperation : IMetadataOperation
    {
        /// <summary>
        /// Gets the Type of the metadata value at the specified path
        /// </summary>
        Type ValueType { get; set; }
    }
}

// ReSharper disable once CheckNamespace
namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Operations
{
    /// <summary>
    /// Reads the type of one metadata element; ValueType stays null until the run.
    /// </summary>
    internal class GetMetadataTypeInfoOperation : MetadataOperationBase, global::SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces.IGetMetadataTypeInfoOperation
    {
        private Type _type;

        public GetMetadataTypeInfoOperation(ElementPath path, ushort metadataId)
            : base(OperationType.GetMetadataTypeInfo, path, metadataId, true)
        {
        }

        public Type ValueType
        {
            get { return _type; }
            set
            {
                // The result may be replaced only after the run, so after-rules can change what
                // the caller receives.
                RequireCompleted("TypeInfo", true);
                _type = value;
            }
        }

        public override void Run(IDataModel dataModel)
        {
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            try
            {
                // Writes the field directly, because the setter would reject a change while IsRun
                // is still false.
                _type = dataModel.ReadAccess.GetMetadataTypeInfo(Path, MetadataId);
            }
            finally
            {
                IsRun = true;
            }
        }
    }
}
