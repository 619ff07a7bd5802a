using System;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    /// <summary>
    /// Event arguments for the selected node changing event
    /// </summary>
    public class SelectedNodeChangingEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor of this class
        /// </summary>
        public SelectedNodeChangingEventArgs()
        {
            // Default setting
            ChangingAccepted = true;
        }

        /// <summary>
        /// The page selector item of the current selected item
        /// </summary>
        public IPageSelectorNode CurrentSelectorItem { get; set; }

        /// <summary>
        /// The target item this event is about
        /// </summary>
        public IPageSelectorNode TargetSelectorItem { get; set; }

        /// <summary>
        /// Gets or sets whether this event argument's underlying action has been accepted.
        /// This is a kind of return value. Setting this flag to false, the underlying action
        /// is canceled.
        /// </summary>
        public bool ChangingAccepted { get; set; }
    }
}
