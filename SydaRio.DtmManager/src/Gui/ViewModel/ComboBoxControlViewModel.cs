/*
 * Lets the user pick one item for a parameter and turns that choice back into a parameter value.
 * Update builds the items from a ParameterUiInfo in one of two ways: from its enum entries,
 * matched by deserialized index, or from its distinct values, matched by comparing serialized
 * values. The choice is held both in the base Value and in _selectedValue, and every item's
 * IsSelected flag is kept in line with it. Setting an item's IsSelected to true sets the selection
 * in turn. SetItems moves the event subscriptions from the old item list to the new one.
 */
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Globalization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;


namespace SydaRio.DtmManager.Gui.ViewModel
{
    public class ComboBoxControlViewModel : TypedParameterControlViewModel<ComboBoxItemViewModel>
    {
        #region Member Variables

        ReadOnlyCollection<ComboBoxItemViewModel> _items;
        ComboBoxItemViewModel _selectedValue;

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public ComboBoxControlViewModel()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public ComboBoxControlViewModel(string id)
            : this(id, SynchronizationStrategy.SynchronizeOnEdited)
        {
        }

        public ComboBoxControlViewModel(string id, SynchronizationStrategy synchronizationStrategy)
            : this(id, synchronizationStrategy, null)
        {
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public ComboBoxControlViewModel(string id, SynchronizationStrategy synchronizationStrategy, IResourceProvider resourceProvider)
            : base(synchronizationStrategy, resourceProvider)
        {
            Id = id;
            _items = new ReadOnlyCollection<ComboBoxItemViewModel>(new List<ComboBoxItemViewModel>());
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Turned off by SynchronizeItemStates so that its own IsSelected writes are not treated as
        /// user selections.
        /// </summary>
        private bool _handleItemEvents = true;

        /// <summary>
        /// Gets the available items.
        /// </summary>
        public ReadOnlyCollection<ComboBoxItemViewModel> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Gets/sets the currently selected value.
        /// </summary>
        public ComboBoxItemViewModel SelectedValue
        {
            // Reads the base Value, not _selectedValue, which is only written so that SetProperty
            // raises the change notification.
            get { return Value; }
            set
            {
                // A null selection is ignored here, so the setter cannot clear the choice; only
                // UpdateSelectedValue can store null.
                if (value == null)
                {
                    return;
                }

                // This path writes the Value property, whereas Update goes through UpdateValue in
                // UpdateSelectedValue.
                Value = value;
                SetProperty(ref _selectedValue, value, PropertyNames.SelectedValue);
                SynchronizeItemStates();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the available items.
        /// </summary>
        public void SetItems(IList<ComboBoxItemViewModel> items)
        {
            // The old items must be unhooked before _items is replaced, or they would keep
            // changing the selection.
            DisconnectItemsEvents();

            if (items != null)
            {
                // The list is copied, so later changes to the caller's list do not reach Items.
                ReadOnlyCollection<ComboBoxItemViewModel> itemsCopy = new ReadOnlyCollection<ComboBoxItemViewModel>(new List<ComboBoxItemViewModel>(items));
                SetProperty(ref _items, itemsCopy, PropertyNames.Items);
            }
            else
            {
                SetProperty(ref _items, null, PropertyNames.Items);
            }

            // ConnectItemsEvents and DisconnectItemsEvents both skip a null list.
            ConnectItemsEvents();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the parameter values.
        /// </summary>
        public override void Update(ParameterUiInfo parameterUiInfo)
        {
            if (parameterUiInfo == null)
            {
                return;
            }

            base.Update(parameterUiInfo);

            if (parameterUiInfo.EnumEntries != null)
            {
                // For example, entries with indices 0, 1 and 2 and a serialized value of 1 select
                // the second item. A value with no matching entry selects null.
                int valueIndex = parameterUiInfo.SerializedValue.Deserialize<int>();
                List<ComboBoxItemViewModel> items = parameterUiInfo.EnumEntries.Select(enumEntry => (new ComboBoxItemViewModel
                {
                    Value = enumEntry.Index,
                    Caption = enumEntry.Caption
                })).ToList();

                SetItems(items);

                ComboBoxItemViewModel selectedItem = items.FirstOrDefault(it => it.Value == valueIndex);
                UpdateSelectedValue(selectedItem);
            }
            else if (parameterUiInfo.DistinctValues != null)
            {
                var items = new List<ComboBoxItemViewModel>();
                // Stays null when no serialized value matches. In that case the previous Value is
                // kept and none of the new items is flagged as selected.
                int? valueIndex = null;

                foreach (var distinctValue in parameterUiInfo.DistinctValues)
                {
                    var item = new ComboBoxItemViewModel
                    {
                        Caption = distinctValue.Caption,
                        Value = distinctValue.Index,
                        Tag = distinctValue.SerializedValue
                    };
                    items.Add(item);
                    // If several distinct values match, the last one wins.
                    if (distinctValue.SerializedValue == parameterUiInfo.SerializedValue)
                    {
                        valueIndex = distinctValue.Index;
                    }
                }

                SetItems(items);

                if (valueIndex.HasValue)
                {
                    // If two items share an Index, the first one in the list is picked.
                    var selectedItem = items.FirstOrDefault(it => it.Value == valueIndex.Value);
                    UpdateSelectedValue(selectedItem);
                }
            }
        }

        /// <summary>
        /// Gets the current parameter value.
        /// </summary>
        public override ParameterUiInfo GetParameterValue()
        {
            // With no selection, the index -1 is sent.
            int valueIndex = Value != null ? Value.Value : -1;
            var serializedValue = Value != null ? Value.Tag as SerializedValue : null;
            var uploadMessage = new ParameterUiInfo();
            // Items built from distinct values carry a SerializedValue in Tag and send that. Enum
            // items have no Tag and send their index.
            if (serializedValue != null)
            {
                uploadMessage.SerializedValue.CopyFrom(serializedValue);
            }
            else
            {
                uploadMessage.SerializedValue.Serialize(valueIndex);
            }
            return uploadMessage;
        }

        #endregion

        #region Private

        private void UpdateSelectedValue(ComboBoxItemViewModel newValue)
        {
            UpdateValue(newValue);
            SetProperty(ref _selectedValue, newValue, PropertyNames.SelectedValue);
            SynchronizeItemStates();
        }

        private void SynchronizeItemStates()
        {
            // The flag is restored in finally, so an exception while setting the flags cannot
            // leave item events ignored for good.
            _handleItemEvents = false;
            try
            {
                foreach (var item in _items)
                {
                    // == is the overloaded value comparison, so any item equal in caption, value
                    // and tag is flagged, even if it is not the same instance.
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
                foreach (var item in _items)
                {
                    // Removing a handler that was never added has no effect, so this is harmless
                    // on the first call.
                    item.PropertyChanged -= HandleItemPropertyChanged;
                }
            }
        }

        private void ConnectItemsEvents()
        {
            if (_items != null)
            {
                foreach (var item in _items)
                {
                    item.PropertyChanged += HandleItemPropertyChanged;
                }
            }
        }

        private void HandleItemPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a change of IsSelected to true acts. Clearing an item's flag does not clear the
            // selection.
            if ((_handleItemEvents) && (args.PropertyName == ComboBoxItemViewModel.PropertyNames.IsSelected))
            {
                ComboBoxItemViewModel sourceItem = sender as ComboBoxItemViewModel;
                if ((sourceItem != null) && (sourceItem.IsSelected))
                {
                    SelectedValue = sourceItem;
                }
            }
        }

        #endregion

        public static class PropertyNames
        {
            public const string Items = "Items";
            public const string SelectedValue = "SelectedValue";
        }
    }
    /// <summary>
    /// One entry in the list. Equality and hashing use Caption, Value and Tag, while IsSelected is
    /// left out.
    /// </summary>
    public class ComboBoxItemViewModel : ViewModelElement, IEquatable<ComboBoxItemViewModel>
    {
        private string _caption;
        public string Caption
        {
            get { return _caption; }
            set { SetProperty(ref _caption, value, PropertyNames.Caption);}
        }

        private int _value;
        public int Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value, PropertyNames.Value); }
        }

        public object Tag { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, PropertyNames.IsSelected); }
        }

        public bool Equals(ComboBoxItemViewModel other)
        {
            // Captions are compared with string.Equals, which is ordinal, and tags with
            // object.Equals.
            return string.Equals(_caption, other._caption) && _value == other._value && Equals(Tag, other.Tag);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a base instance.
            if (obj.GetType() != GetType()) return false;
            var itemVm = obj as ComboBoxItemViewModel;
            if (itemVm == null)
            {
                return false;
            }
            return Equals(itemVm);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // For example, a null Caption, Value 5 and a null Tag give (0*397)^5 = 5, then
                // 5*397^0 = 1985. Overflow wraps around because of unchecked.
                var hashCode = (Caption != null ? Caption.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ Value;
                hashCode = (hashCode*397) ^ (Tag != null ? Tag.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(ComboBoxItemViewModel left, ComboBoxItemViewModel right)
        {
            // object.Equals(left, right) handles nulls on either side before calling the
            // overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(ComboBoxItemViewModel left, ComboBoxItemViewModel right)
        {
            return !Equals(left, right);
        }

        public static class PropertyNames
        {
            public const string Value = "Value";
            public const string Caption = "Caption";
            public const string IsSelected = "IsSelected";
        }
    }
}
