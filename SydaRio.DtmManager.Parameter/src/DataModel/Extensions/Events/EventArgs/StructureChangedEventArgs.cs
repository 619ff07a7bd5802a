using SydaRio.DtmManager.Parameter.DataModel.Common;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.EventArgs
{
    /// <summary>
    /// The meaning of Path depends on ChangeType: the parent for InsertNode and AddValue, the
    /// element itself for removals, the value for metadata, and null for Clear.
    /// </summary>
    public class StructureChangedEventArgs : ChangeEventArgs
    {
        public StructureChangedEventArgs(ElementPath path, StructureChangeType changeType)
            : base(path)
        {
            ChangeType = changeType;
        }

        /// <summary>
        /// Returns the type of structure change that occurred.
        /// To remove the need to analyse the <see cref="Path"/>
        /// this return value should be used by event receivers.
        /// </summary>
        public StructureChangeType ChangeType { get; private set; }
    }
}
