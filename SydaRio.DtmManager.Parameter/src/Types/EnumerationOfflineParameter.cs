using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Serialization;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// Represents a parameter of type <see cref="EnumerationOfflineParameter"/> having an offline value.
    /// </summary>
    /// <remarks>
    /// Element mechanism defines that <see cref="EnumerationOfflineParameter.Value"/> property accepts integers only.
    /// Each element has its own identifier (integer value) that represents an element itself as well.
    /// So, in order to manipulate elements we operate with elements identifiers.
    /// </remarks>
    public class EnumerationOfflineParameter : EnumerationTypeParameter, IEnumerationOfflineParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnumerationOfflineParameter"/> class.
        /// </summary>
        /// <param name="valueSource">The value source.</param>
        public EnumerationOfflineParameter(ValueSource valueSource) : base(valueSource)
        {
        }

        /// <summary>
        /// Gets or sets the value of the parameter.
        /// </summary>
        public int Value
        {
            get { return GetInternalValue<int>((ushort)PropertyIds.Value); }
            set { SetInternalValue((ushort)PropertyIds.Value, value); }
        }

        /// <summary>
        /// Gets or sets the default (recommended) value of the parameter.
        /// </summary>
        public int DefaultValue
        {
            get { return GetInternalValue<int>((ushort)PropertyIds.DefaultValue); }
            set { SetInternalValue((ushort)PropertyIds.DefaultValue, value); }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns></returns>
        public object GetValue()
        {
            return GetInternalValue<object>((ushort)PropertyIds.Value);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetValue(object value)
        {
            SetInternalValue<object>((ushort)PropertyIds.Value, value);
        }

        /// <summary>
        /// Takes all available property ids from IParameter and assigns them to a list.
        /// The current property values will be added to a PropertyData object and written to the list.
        /// </summary>
        /// <param name="propertyData"></param>
        protected override void CollectPropertyData(List<Serialization.PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            // Value and DefaultValue are written as 4-byte integers in the machine's byte order.
            // The entries use the Serializer format, which ApplyPropertyData must read back the
            // same way.
            propertyData.Add(new Serialization.PropertyData((ushort)PropertyIds.Value, BitConverter.GetBytes(Value)));
            propertyData.Add(new Serialization.PropertyData((ushort)PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue)));
            propertyData.Add(new Serialization.PropertyData((ushort)PropertyIds.Entries, Serializer.GetBytesFromEnumerationEntries(Entries)));
        }

        /// <summary>
        /// Takes a list of PropertyData objects and tries to assign their binary content to the properties of the IDataobject.
        /// </summary>
        /// <param name="propertyData"></param>
        protected override void ApplyPropertyData(List<Serialization.PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            // FirstOrDefault means a missing id leaves the property unchanged, and if an id
            // appears twice only the first entry is used.
            Serialization.PropertyData value = propertyData.FirstOrDefault(it => it.PropertyId == (int)PropertyIds.Value);
            if (value != null) Value = BitConverter.ToInt32(value.Data, 0);

            Serialization.PropertyData defaultValue = propertyData.FirstOrDefault(it => it.PropertyId == (int)PropertyIds.DefaultValue);
            if (defaultValue != null) DefaultValue = BitConverter.ToInt32(defaultValue.Data, 0);

            Serialization.PropertyData entriesData = propertyData.FirstOrDefault(it => it.PropertyId == (int)PropertyIds.Entries);
            // The restored list replaces the current entries as a whole rather than being merged
            // with them.
            if (entriesData != null) Entries = Serializer.GetEnumerationEntriesFromBytes(entriesData.Data);
        }

        /// <summary>
        /// Validates the specified property.
        /// </summary>
        /// <param name="propertyId">The property id.</param>
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

            // Only Value, Entries, Active and a general revalidation (All) run this check;
            // other ids keep the result the base validation set.
            switch (propertyId)
            {
                case PropertyIds.All:
                case PropertyIds.Value:
                case PropertyIds.Entries:
                case PropertyIds.Active:
                    // A null or empty list is checked first, so with no entries the error is
                    // always Validation_EmptyElementList, whatever Value holds.
                    if (Entries == null || !Entries.Any())
                    {
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core",
                                                            "Validation_EmptyElementList");
                        break;
                    }
                    // Value is an entry identifier, not a position in the list, so it is checked
                    // against the entry values.
                    if (!IsValidEnumerationValue(Value))
                    {
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidEnumerationValue");
                        break;
                    }
                    IsValid = true;
                    ValidationError = null;
                    break;
            }
        }

        /// <summary>
        /// Gets the element (<see cref="EnumerationEntry"/>) that is described by <see cref="EnumerationOfflineParameter.Value"/> property.
        /// </summary>
        public EnumerationEntry SelectedEntry
        {
            get
            {
                // Value is read once into a local so that the lambda does not reread the stored
                // property for every entry.
                int index = Value;
                // Returns null when no entry has this identifier. Entries itself must not be null,
                // because FirstOrDefault throws on a null source.
                return Entries.FirstOrDefault(it => it.Value == index);
            }
        }
    }
}
