using System.ComponentModel;
using System.Linq;
using Fdt;
using Fdt.Dtm.Functions;
using SydaRio.DtmManager.Globalization;
using System;
using System.Collections.Generic;
using Int32 = System.Int32;

namespace SydaRio.DtmManager.Gui
{
    /// <summary>
    /// Holds custom menu actions keyed by a unique action id and keeps each label in step with its
    /// translatable token.
    /// </summary>
    public class CustomActions
    {
        /// <summary>
        /// Stays null until the first item is added; GetActionItemSet returns null before then.
        /// </summary>
        private FdtList<ApplicationSpecificActionItem> _actionItemSet;

        private readonly Dictionary<int, GuiResourceToken> _resourceTokens;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomActions"/> class.
        /// </summary>
        public CustomActions()
        {
            _actionItemSet = null;
            _resourceTokens = new Dictionary<int, GuiResourceToken>();
        }

        /// <summary>
        /// Occurs when something in the action item set has changed.
        /// </summary>
        public event EventHandler ActionItemSetChanged;

        /// <summary>
        /// Adds an action item with the specified Id, label and activity status.
        /// </summary>
        /// <param name="actionId">The Id of the action for the new action item.</param>
        /// <param name="label">The label.</param>
        /// <param name="enabled">If true, an action is enabled, otherwise an action is disabled.</param>
        public void AddActionItem(int actionId, GuiResourceToken label, bool enabled)
        {
            AddActionItem(actionId, label, enabled, null);
        }


        /// <summary>
        /// Adds an action item with the specified Id, label, activity status and descriptor.
        /// Throws an exception if an item whose Id is already listed in the action item list is added.
        /// </summary>
        /// <param name="actionId">The Id of the action for the new action item.</param>
        /// <param name="label">The label.</param>
        /// <param name="enabled">If true, an action is enabled, otherwise an action is disabled.</param>
        /// <param name="descriptor">The descriptor of action item.</param>
        public void AddActionItem(int actionId, GuiResourceToken label, bool enabled, string descriptor)
        {
            if (_actionItemSet == null)
            {
                _actionItemSet = new FdtList<ApplicationSpecificActionItem>();
            }
            else if (_actionItemSet.Any(it => it.ActionId == actionId))
            {
                throw new ApplicationException("An item with the specified actionId already exists.");
            }

            var actionItem = new ApplicationSpecificActionItem
                                 {ActionId = actionId, Label = label.TranslatedValue, Enabled = enabled, Descriptor = descriptor};

            // Throws on a duplicate id only when the list already exists; for the very first add
            // the list is empty, so the duplicate check is not needed.
            _resourceTokens.Add(actionId, label);
            // The subscription lets a change of language relabel the item; RemoveActionItem undoes
            // it.
            label.PropertyChanged += HandleLabelPropertyChanged;

            _actionItemSet.Add(actionItem);

            RaiseActionItemSetChanged();
        }

        /// <summary>
        /// Removes the action item with the specified Id. Throws an exception if no such item exists.
        /// </summary>
        /// <param name="actionId">The Id of the action whose item should be removed.</param>
        public void RemoveActionItem(int actionId)
        {
            var actionItem = GetItemWithCheck(actionId);

            _actionItemSet.Remove(actionItem);

            // Unsubscribes so the removed token no longer updates this instance.
            if (_resourceTokens.ContainsKey(actionId))
            {
                _resourceTokens[actionId].PropertyChanged -= HandleLabelPropertyChanged;
                _resourceTokens.Remove(actionId);
            }

            RaiseActionItemSetChanged();
        }

        /// <summary>
        /// Enables or disables the action item with the specified Id.
        /// Throws an exception if no action item exists with the specified Id.
        /// </summary>
        /// <param name="actionId">The Id of the action whose activity status should be changed.</param>
        /// <param name="enabled">If true, an action is enabled, otherwise an action is disabled.</param>
        public void SetEnabled(int actionId, bool enabled)
        {
            var actionItem = GetItemWithCheck(actionId);
            if (actionItem.Enabled != enabled)
            {
                actionItem.Enabled = enabled;
                RaiseActionItemSetChanged();
            }
        }

        /// <summary>
        /// Sets the label of the action item with the specified Id.
        /// Throws an exception if no action item exists with the specified Id.
        /// </summary>
        /// <param name="actionId">The Id of the action whose label should be changed.</param>
        /// <param name="label">The label.</param>
        public void SetLabel(int actionId, string label)
        {
            var actionItem = GetItemWithCheck(actionId);
            if (actionItem.Label != label)
            {
                // A label set here is overwritten when the registered token's TranslatedValue
                // changes next.
                actionItem.Label = label;
                RaiseActionItemSetChanged();
            }
        }

        /// <summary>
        /// Sets the descriptor of the action item with the specified Id.
        /// Throws an exception if no action item exists with the specified Id.
        /// </summary>
        /// <param name="actionId">The Id of the action whose descriptor should be changed.</param>
        /// <param name="descriptor">The descriptor of action item</param>
        public void SetDescriptor(int actionId, string descriptor)
        {
            var actionItem = GetItemWithCheck(actionId);
            if (actionItem.Descriptor != descriptor)
            {
                actionItem.Descriptor = descriptor;
                RaiseActionItemSetChanged();
            }
        }
        
        /// <summary>
        /// Semantic: "Gets the presently listed custom action items."
        /// </summary>
        /// <returns>The presently listed custom action items.</returns>
        public FdtList<ApplicationSpecificActionItem> GetActionItemSet()
        {
            // Returns the live list, not a copy; changes made through it bypass the id check and
            // raise no ActionItemSetChanged.
            return _actionItemSet;
        }
        
        /// <summary>
        /// Handles changes in the resource token properties that are members of the collection.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args"> A <see cref="T:System.ComponentModel.PropertyChangedEventArgs"/> that contains the event data.</param>
        private void HandleLabelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only translation changes matter; other token properties are ignored.
            if (args.PropertyName != "TranslatedValue")
            {
                return;
            }

            int? actionId = null;

            var guiResourceToken = sender as GuiResourceToken;
            if (guiResourceToken != null)
            {
                foreach (var pair in _resourceTokens)
                {
                    // Reference lookup: if one token object is registered for several ids, only
                    // the first match is relabelled.
                    if (pair.Value == guiResourceToken)
                    {
                        actionId = pair.Key;
                        break;
                    }
                }

                if (actionId.HasValue)
                {
                    var actionItem = _actionItemSet.FirstOrDefault(it => it.ActionId == actionId.Value);
                    if (actionItem != null)
                    {
                        actionItem.Label = guiResourceToken.TranslatedValue;
                        RaiseActionItemSetChanged();
                    }
                }
            }
        }

        private ApplicationSpecificActionItem GetItemWithCheck(int actionId)
        {
            // Throws both when the list is not yet created and when the id is missing.
            var actionItem = (_actionItemSet != null) ? _actionItemSet.FirstOrDefault(it => it.ActionId == actionId) : null;
            if (actionItem == null)
            {
                throw new ApplicationException("The collection does not contain an item with the specified actionId.");
            }

            return actionItem;
        }

        private void RaiseActionItemSetChanged()
        {
            // The handler is copied before the null check so a concurrent unsubscribe cannot cause
            // a null call.
            var handler = ActionItemSetChanged;
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }
    }
}
