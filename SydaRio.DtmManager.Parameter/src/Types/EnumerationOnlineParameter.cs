/*
 * Stores an integer enumeration parameter whose value, default value, online flags and error text
 * all sit in the base class's property store, read and written by property id through
 * GetInternalValue and SetInternalValue. CollectPropertyData and ApplyPropertyData turn the value,
 * the default and the entry list into byte blobs keyed by property id, and back again. Each of
 * them calls the base class first, so the base properties travel in the same list.
 * ValidateInternal runs the base checks and then, for the value-related ids, replaces the result
 * by testing Value against the entry list inherited from EnumerationTypeParameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// Represents an online parameter with enumeration type
    /// </summary>
    public class EnumerationOnlineParameter : EnumerationTypeParameter, IEnumerationOnlineParameter
    {
        #region Constructors

        public EnumerationOnlineParameter(ValueSource valueSource)
            : base(valueSource)
        { }

        #endregion Constructors

        #region Operations

        #region IEnumerationOnlineParameter

        public int Value
        {
            get
            {
                return GetInternalValue<int>(PropertyIds.Value);
            }
            set
            {
                SetInternalValue<int>(PropertyIds.Value, value);
            }
        }

        public int DefaultValue
        {
            get
            {
                return GetInternalValue<int>(PropertyIds.DefaultValue);
            }
            set
            {
                SetInternalValue<int>(PropertyIds.DefaultValue, value);
            }
        }

        /// <summary>
        /// Gives untyped access to the same Value slot as the int property, for callers that handle
        /// parameters without knowing their type.
        /// </summary>
        public object GetValue()
        {
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue<object>(PropertyIds.Value, value);
        }

        #endregion IEnumerationOnlineParameter

        #region IOnlineProperties

        public bool IsReadable
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.IsReadable);
            }
            set
            {
                SetInternalValue<bool>(PropertyIds.IsReadable, value);
            }
        }

        public bool IsWriteable
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.IsWriteable);
            }
            set
            {
                SetInternalValue<bool>(PropertyIds.IsWriteable, value);
            }
        }

        public bool IsInsecure
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.IsInsecure);
            }
            set
            {
                SetInternalValue<bool>(PropertyIds.IsInsecure, value);
            }
        }

        public bool IsDynamic
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.IsDynamic);
            }
            set
            {
                SetValueByConstant<bool>(PropertyIds.IsDynamic, value);
            }
        }

        public string ErrorInfo
        {
            get
            {
                return GetInternalValue<string>(PropertyIds.ErrorInfo);
            }
            set
            {
                SetInternalValue<string>(PropertyIds.ErrorInfo, value);
            }
        }

        #endregion IOnlineProperties

        /// <summary>
        /// Appends after the base entries: Value and DefaultValue become four bytes each in the
        /// platform's byte order via BitConverter, and Serializer encodes the entry list.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            propertyData.Add(new PropertyData(PropertyIds.Value, BitConverter.GetBytes(this.Value)));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, BitConverter.GetBytes(this.DefaultValue)));
            propertyData.Add(new PropertyData(PropertyIds.Entries, Serializer.GetBytesFromEnumerationEntries(Entries)));
        }

        /// <summary>
        /// Restores the base properties first, then takes the first item for each id. An id that is
        /// absent from the list leaves the current value as it is, and any later duplicate of an id
        /// is ignored.
        /// </summary>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            PropertyData item = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if (item != null)
            {
                // Reads the first four bytes; BitConverter throws if Data is shorter than that.
                this.Value = BitConverter.ToInt32(item.Data, 0);
            }

            item = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.DefaultValue);
            if (item != null)
            {
                this.DefaultValue = BitConverter.ToInt32(item.Data, 0);
            }

            // Entries are applied after Value, so Value is set before the list it is checked
            // against is replaced; a full validation (id 0) covers both
            // together.
            item = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Entries);
            if (item != null)
            {
                this.Entries = Serializer.GetEnumerationEntriesFromBytes(item.Data);
            }
        }

        /// <summary>
        /// Base validation runs first, and for the listed ids the result set here replaces whatever
        /// the base set. The empty-list test comes first, so IsValidEnumerationValue never
        /// enumerates a null list. For example, entries with values 1, 2 and 5 and a Value of 3
        /// give Validation_InvalidEnumerationValue. Any other id leaves the base result alone.
        /// </summary>
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

            switch (propertyId)
            {
                case PropertyIds.All:
                case PropertyIds.Value:
                case PropertyIds.Entries:
                case PropertyIds.Active:
                    if ((Entries == null) || !Entries.Any())
                    {
                        this.IsValid = false;
                        this.ValidationError = new Globalization.ResourceToken(Globalization.ResourceToken.ParameterCoreModule, "Validation_EmptyElementList");
                    }
                    else if (!IsValidEnumerationValue(Value))
                    {
                        this.IsValid = false;
                        this.ValidationError = new Globalization.ResourceToken(Globalization.ResourceToken.ParameterCoreModule, "Validation_InvalidEnumerationValue");
                    }
                    else
                    {
                        this.IsValid = true;
                        this.ValidationError = null;
                    }
                    break;
            }
        }

        #endregion Operations

        #region Properties

        /// <summary>
        /// Copies Value into a local so the store is read once rather than once per entry. Returns
        /// null when no entry carries that value, and throws when Entries is null.
        /// </summary>
        public EnumerationEntry SelectedEntry
        {
            get
            {
                int value = this.Value;
                return Entries.FirstOrDefault(it => it.Value == value);
            }
        }

        #endregion Properties

    }

}
