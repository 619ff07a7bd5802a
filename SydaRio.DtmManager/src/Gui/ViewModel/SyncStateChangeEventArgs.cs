using System;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    /// <summary>
    /// Event arguments for the synchronization state change event
    /// </summary>
    public class SyncStateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of this class
        /// </summary>
        /// <param name="oldSyncState">The old state the element was in</param>
        /// <param name="newSyncState">The new state the element is in</param>
        public SyncStateChangeEventArgs(ControlSyncState oldSyncState, ControlSyncState newSyncState)
        {
            // Both states are set only here and cannot be changed afterwards, so every handler
            // sees the same pair.
            OldSyncState = oldSyncState;
            NewSyncState = newSyncState;
        }

        /// <summary>
        /// The old state the element was in
        /// </summary>
        public ControlSyncState OldSyncState { get; private set; }

        /// <summary>
        /// The new state the element is in
        /// </summary>
        public ControlSyncState NewSyncState { get; private set; }
    }
}
