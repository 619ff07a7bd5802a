using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces
{
    internal interface IMetadataOperation : IOperationWithPath
    {
        ushort MetadataId { get; }
    }

    /// <summary>
    /// A value write; before-rules may still replace the value.
    /// </summary>
    internal interface ISetValueOperation : IOperationWithPath
    {
        object Value { get; set; }
        ValueSource ValueSource { get; }
    }

    /// <summary>
    /// A value read; after-rules may replace the value the caller receives.
    /// </summary>
    internal interface IGetValueOperation : IOperationWithPath
    {
        object Value { get; set; }
    }

    internal interface IIsValidPathOperation : IOperationWithPath
    {
        bool IsValid { get; set; }
    }

    internal interface IIsValidMetadataOperation : IMetadataOperation
    {
        bool IsValid { get; set; }
    }
}
