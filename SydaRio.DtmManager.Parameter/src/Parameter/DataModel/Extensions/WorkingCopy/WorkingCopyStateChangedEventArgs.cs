/*
 * Pairs the working-copy state before and after a change; OldState is fixed after construction,
 * but NewState is a writable public field.
 */
namespace SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.WorkingCopy
{
    public class WorkingCopyStateChangedEventArgs
    {
        public WorkingCopyStateChangedEventArgs(WorkingCopyState oldState, WorkingCopyState newState)
        {
            OldState = oldState;
            NewState = newState;
        }
        public WorkingCopyState OldState { get; private set; }

        public WorkingCopyState NewState;
    }
}
