/*
 * Describes one call on a model so that rules can inspect it: its kind, whether it has run, and
 * the path for calls that take one.
 */
using SydaRio.DtmManager.Parameter.DataModel.Common;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common
{
    /// <summary>
    /// One call on a model, passed to the rules before (IsRun false) and after (IsRun true) it runs.
    /// </summary>
    public interface IOperation
    {
        OperationType OperationType { get; }
        bool IsRun { get; }
        /// <summary>
        /// The model comes in as an argument, so the operation can run against whichever layer it
        /// is given.
        /// </summary>
        void Run(IDataModel dataModel);
    }

    public interface IOperationWithPath : IOperation
    {
        ElementPath Path { get; }
    }

    /// <summary>
    /// There is one member per access method, except that the three path checks share IsValidPath
    /// and both SetValue overloads share SetValue.
    /// </summary>
    public enum OperationType
    {
        IsValidPath,
        GetElementType,
        GetTag,
        GetStorageClass,
        GetValueType,
        GetValue,
        ForEachNode,
        ForEachValue,
        ForEachSubNodeAt,
        ForEachValueAt,
        CreateNode,
        CreateValue,
        Remove,
        Clear,
        SetValue,
        IsValidMetadata,
        GetMetadataTypeInfo,
        GetMetadataValue,
        GetMetadataRange,
        CreateMetadata,
        RemoveMetadata,
        SetMetadataValue,
        AddMetadata,
        AddMetadataRange
    }
}
