/*
 * Base of the operations that target one metadata entry of a value: it carries the metadata id and
 * folds it into equality and the hash, on top of the path checks of the base class.
 */
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common
{
    /// <summary>
    /// Adds the metadata id to the path, so only operations on the same metadata entry are equal.
    /// </summary>
    internal abstract class MetadataOperationBase : OperationWithPathBase, IMetadataOperation
    {
        protected MetadataOperationBase(OperationType operationType, ElementPath path, ushort metadataId, bool requiresValidPath)
            : base(operationType, path, requiresValidPath)
        {
            MetadataId = metadataId;
        }

        public ushort MetadataId { get; private set; }

        public override bool Equals(object obj)
        {
            // base.Equals runs first and && short-circuits, so the cast runs only after the base
            // has already matched.
            return base.Equals(obj) && ((MetadataOperationBase)obj).MetadataId == MetadataId;
        }

        public override int GetHashCode()
        {
            // The XOR changes only the low 16 bits, for example a base hash of 0x10 with id 3
            // gives 0x13. Equal operations still get equal hashes.
            return base.GetHashCode() ^ MetadataId;
        }
    }
}
