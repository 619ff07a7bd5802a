using SydaRio.DtmManager.Parameter.DataModel.Common;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy
{
    /// <summary>
    /// A model layer that buffers changes until they are committed to the layer below or undone.
    /// </summary>
    public interface IDataModelWorkingCopy
    {
        bool IsDirty { get; }
        bool IsPathDirty(ElementPath path);
        void UndoChanges();
        void CommitChanges();
    }

    /// <summary>
    /// How a working copy reacts to changes made to the model below it while it is open.
    /// </summary>
    public enum WorkingCopyPolicy
    {
        DoNothing,
        UpdateWorkingCopy,
        ClearWorkingCopyOnChange,
        PreventChangeIfDirty
    }
}
