using System;
using Fdt;
using Fdt.Dtm.Functions;

namespace SydaRio.DtmManager.Gui
{
    /// <summary>
    /// Class used to manage the state of standard action items.
    /// </summary>
    public class StandardActions
    {
        private FdtList<StandardActionItem> _actionItemSet;
        private bool? _closeState;
        private bool? _applyState;
        private bool? _helpState;

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardActions"/> class.
        /// </summary>
        public StandardActions()
        {
            _actionItemSet = null;
        }

        /// <summary>
        /// Occurs when the action item set has changed.
        /// </summary>
        public event EventHandler ActionItemSetChanged;

        /// <summary>
        /// Gets or sets the state of the 'Apply' action item.
        /// </summary>
        public bool? ApplyState
        {
            get
            {
                return _applyState;
            }

            set
            {
                UpdateStandardActionState(StandardActionId.Apply, value);
            }
        }

        /// <summary>
        /// Gets or sets the state of the 'Close' action item.
        /// </summary>
        public bool? CloseState
        {
            get
            {
                return _closeState;
            }

            set
            {
                UpdateStandardActionState(StandardActionId.Close, value);
            }
        }

        /// <summary>
        /// Gets or sets the state of the 'Help' action item.
        /// </summary>
        public bool? HelpState
        {
            get
            {
                return _helpState;
            }

            set
            {
                UpdateStandardActionState(StandardActionId.Help, value);
            }
        }

        /// <summary>
        /// A null state removes that action from the set; true or false keeps it as an item with
        /// that value.
        /// </summary>
        private void UpdateStandardActionState(StandardActionId standardActionId, bool? state)
        {
            switch (standardActionId)
            {
                case StandardActionId.Apply:
                    _applyState = state;
                    break;
                case StandardActionId.Close:
                    _closeState = state;
                    break;
                case StandardActionId.Help:
                    _helpState = state;
                    break;
            }

            // The set is rebuilt from all three states on every change, in the fixed order Close,
            // Apply, Help, so an item's position never depends on which property was set last.
            var standardActionSet = new FdtList<StandardActionItem>();
            if (_closeState.HasValue)
            {
                standardActionSet.Add(new StandardActionItem(_closeState.Value, StandardActionId.Close));
            }

            if (_applyState.HasValue)
            {
                standardActionSet.Add(new StandardActionItem(_applyState.Value, StandardActionId.Apply));
            }

            if (_helpState.HasValue)
            {
                standardActionSet.Add(new StandardActionItem(_helpState.Value, StandardActionId.Help));
            }

            // An empty set is published as null, so a caller sees null rather than an empty list
            // once every state has been set back to null.
            if (standardActionSet.Count == 0)
            {
                standardActionSet = null;
            }

            _actionItemSet = standardActionSet;
            // The event fires on every assignment, even when the value is unchanged.
            RaiseActionItemSetChanged();
        }

        /// <summary>
        /// Gets the action item set.
        /// </summary>
        /// <returns>The action item set.</returns>
        public FdtList<StandardActionItem> GetActionItemSet()
        {
            return _actionItemSet;
        }

        private void RaiseActionItemSetChanged()
        {
            // The handler is copied to a local first, so a subscriber leaving on another thread
            // between the check and the call cannot cause a null invocation.
            EventHandler handler = ActionItemSetChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
