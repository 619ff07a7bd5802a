using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Fdt.Exceptions;
using SydaRio.DtmManager.DtmUiMessages;
using System.Collections.ObjectModel;
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    /// <summary>
    /// Implementation of a radio button group control, i.e. a list of radio
    /// buttons of which only one can be selected at any point of time
    /// </summary>
    public class RadioButtonGroupControlViewModel : TypedParameterControlViewModel<RadioButtonViewModel>
    {
        /// <summary>
        /// Constructor of this class
        /// </summary>
        /// <param name="id">
        /// The ViewModel of this radio button group control.
        /// This ID must be unique among all ViewModels within a device DTM.
        /// </param>
        public RadioButtonGroupControlViewModel(string id) : this(id, Guid.NewGuid().ToString())
        {
        }

        /// <summary>
        /// Constructor of this class
        /// </summary>
        /// <param name="id">
        /// The ViewModel of this radio button group control.
        /// This ID must be unique among all ViewModels within a device DTM.
        /// </param>
        /// <param name="groupName">The group name</param>
        public RadioButtonGroupControlViewModel(string id, string groupName) : this(id, groupName, null)
        {
        }

        /// <summary>
        /// Constructor of this class
        /// </summary>
        /// <param name="id">
        /// The ViewModel of this radio button group control.
        /// This ID must be unique among all ViewModels within a device DTM.
        /// </param>
        /// <param name="groupName">The group name</param>
        /// <param name="resourceProvider">The resource provider</param>
        public RadioButtonGroupControlViewModel(string id, string groupName, IResourceProvider resourceProvider)
            : base(SynchronizationStrategy.SynchronizeOnEdited, resourceProvider)
        {
            // The id and group name are checked only here; the GroupName setter can still be
            // assigned null or empty later.
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentException("The 'id' argument can't be null or empty.", "id");
            }
            if (String.IsNullOrEmpty(groupName))
            {
                throw new ArgumentException("The 'groupName' argument can't be null or empty.", "groupName");
            }

            Id = id;
            GroupName = groupName;
        }

        /// <summary>
        /// Constants for property names. This is used instead of using reflection for type safety.
        /// </summary>
        public static class PropertyNames
        {
            /// <summary> Property Items</summary>
            public const string Items = "Items";

            /// <summary> Property SelectedValue</summary>
            public const string SelectedValue = "SelectedValue";
        }

        #region Properties
        /// <summary>
        /// The list of radio button items
        /// </summary>
        public ReadOnlyCollection<RadioButtonViewModel> Items
        {
            // This is null until SetItems has run or Update has received enum entries or distinct
            // values.
            get { return _items; }
        }

        /// <summary>
        /// Gets or sets the selected value
        /// </summary>
        public RadioButtonViewModel SelectedValue
        {
            get { return Value; }
            set
            {
                // A null value is ignored, so the UI cannot clear the selection; only Update can
                // clear it, when no item matches.
                if (value == null)
                {
                    return;
                }
                Value = value;
                SetProperty(ref _selectedValue, value, PropertyNames.SelectedValue);
                SynchronizeItemStates();
            }
        }

        /// <summary>
        /// Gets or sets the group name; must be unique among all other group names of this element type
        /// </summary>
        public string GroupName { get; set; }

        #endregion

        /// <summary>
        /// Reads the value out of radio button group control
        /// </summary>
        /// <returns>The read parameter UI info</returns>
        public override ParameterUiInfo GetParameterValue()
        {
            // With no selection, -1 is serialized. An item built from distinct values sends its
            // own serialized value rather than its index.
            int value = SelectedValue != null ? SelectedValue.Value : -1;
            SerializedValue tag = (SelectedValue != null) ? SelectedValue.Tag as SerializedValue : null;
            ParameterUiInfo puiInfo = new ParameterUiInfo();
            if (tag != null)
            {
                puiInfo.SerializedValue.CopyFrom(tag);
            }
            else
            {
                puiInfo.SerializedValue.Serialize(value);
            }
            return puiInfo;
        }

        /// <summary>
        /// Updates the view model with the given parameter information
        /// </summary>
        /// <param name="parameterUiInfo">The parameter information</param>
        public override void Update(ParameterUiInfo parameterUiInfo)
        {
            if (parameterUiInfo == null)
            {
                return;
            }

            base.Update(parameterUiInfo);

            if (parameterUiInfo.EnumEntries != null)
            {
                // Enum entries are matched by index, so an index that has no entry leaves nothing
                // selected.
                int valueIndex = parameterUiInfo.SerializedValue.Deserialize<int>();
                List<RadioButtonViewModel> candidates = parameterUiInfo.EnumEntries.Select(enumEntry => new RadioButtonViewModel
                {
                    Value = enumEntry.Index,
                    Caption = enumEntry.Caption
                }).ToList();

                // When the entries equal the current items, the existing item instances and their
                // event hooks are kept, and no Items change is raised.
                if (!CompareLists(candidates, _items))
                {
                    // Only assign if there is a real change
                    SetItems(candidates);
                }
                RadioButtonViewModel selectedValue = _items.FirstOrDefault(it => (it.Value == valueIndex));
                UpdateSelectedValue(selectedValue);
            }
            else if (parameterUiInfo.DistinctValues != null)
            {
                List<RadioButtonViewModel> candidates = new List<RadioButtonViewModel>();
                // This stays null when no distinct value matches the incoming value, and then the
                // current selection is left unchanged.
                int? valueIndex = null;
                foreach (DistinctValueUiInfo rec in parameterUiInfo.DistinctValues)
                {
                    RadioButtonViewModel item = new RadioButtonViewModel
                    {
                        Caption = rec.Caption,
                        Value = rec.Index,
                        Tag = rec.SerializedValue
                    };
                    candidates.Add(item);
                    // The match uses the == operator, so it depends on how SerializedValue defines
                    // equality.
                    if (rec.SerializedValue == parameterUiInfo.SerializedValue)
                    {
                        valueIndex = rec.Index;
                    }
                }
                if (!CompareLists(candidates, _items))
                {
                    // Only assign if there is a real change
                    SetItems(candidates);
                }
                if (valueIndex != null)
                {
                    RadioButtonViewModel selectedValue = _items.FirstOrDefault(it => (it.Value == valueIndex.Value));
                    UpdateSelectedValue(selectedValue);
                }
            }
        }

        /// <summary>
        /// Sets the content items of the list view control
        /// </summary>
        /// <param name="items">The item list</param>
        public void SetItems(IList<RadioButtonViewModel> items)
        {
            // Handlers are removed from the old items first, so items that are replaced no longer
            // report to this control.
            DisconnectItemsEvents();
            if(items != null) {
                // The items are copied into a new list, so later changes to the caller's list do
                // not reach Items.
                ReadOnlyCollection<RadioButtonViewModel> candidates = new ReadOnlyCollection<RadioButtonViewModel>(new List<RadioButtonViewModel>(items));
                SetProperty(ref _items, candidates, PropertyNames.Items);
            }
            else
            {
                SetProperty(ref _items, null, PropertyNames.Items);
            }
            ConnectItemsEvents();
        }

        /// <summary>
        /// Updates the selected value in this control
        /// </summary>
        /// <param name="newValue">The new value</param>
        private void UpdateSelectedValue(RadioButtonViewModel newValue)
        {
            UpdateValue(newValue);
            SetProperty(ref _selectedValue, newValue, PropertyNames.SelectedValue);
            SynchronizeItemStates();
        }

        /// <summary>
        /// Synchronizes the item states with the SelectedValue
        /// </summary>
        private void SynchronizeItemStates()
        {
            // Event handling is turned off so that the IsSelected changes made here do not reach
            // HandleItemPropertyChanged and set Value again. The finally block turns it back on
            // even if something throws.
            _handleItemEvents = false;
            try
            {
                // This throws if _items is null, which can happen when a value is selected before
                // any items are set.
                foreach (RadioButtonViewModel item in _items)
                {
                    if (item == SelectedValue)
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }
            }
            finally
            {
                _handleItemEvents = true;
            }
        }

        private void DisconnectItemsEvents()
        {
            if (_items != null)
            {
                foreach (RadioButtonViewModel item in _items)
                {
                    item.PropertyChanged -= HandleItemPropertyChanged;
                }
            }
        }

        private void ConnectItemsEvents()
        {
            if (_items != null)
            {
                foreach (RadioButtonViewModel item in _items)
                {
                    item.PropertyChanged += HandleItemPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Updates SelectedItem property when item's IsSelected has been changed to true
        /// </summary>
        /// <param name="sender">Event's sender</param>
        /// <param name="args">Event's arguments</param>
        private void HandleItemPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // This array must never contain more than one element
            if (args.PropertyName == "IsSelected" && _handleItemEvents)
            {
                List<RadioButtonViewModel> selectedItems = _items.Where(it => it.IsSelected).ToList();
                // Value is only taken over when exactly one item is selected. While one button is
                // being switched off and another on, the change that leaves zero or two items
                // selected is ignored.
                if (selectedItems.Count() == 1)
                {
                    Value = selectedItems.First();
                }
            }
        }

        private ReadOnlyCollection<RadioButtonViewModel> _items;
        private RadioButtonViewModel _selectedValue;
        private bool _handleItemEvents = true;
    }
}
