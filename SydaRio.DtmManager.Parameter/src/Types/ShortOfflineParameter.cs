/*
 * Keeps an offline short parameter in the inherited property store, where every property reads and
 * writes its own PropertyIds entry. CollectPropertyData appends Value, DefaultValue, MinimumValue
 * and MaximumValue as 2-byte records after the base records, and ApplyPropertyData reads the same
 * four ids back with ToInt16. ValidateInternal runs after the base validation, but only for the
 * value-related ids. It checks the discrete set before the inclusive range and writes IsValid and
 * ValidationError together, so the error is null exactly when the value is valid.
 */
namespace SydaRio.DtmManager.Parameter.Types
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Globalization;
    using Interfaces;
    using Interfaces.Base;
    using Serialization;
    using Rules;

    /// <summary>
    /// Offline short parameter; its value must be in the discrete set and within the inclusive
    /// Minimum/Maximum range.
    /// </summary>
    public class ShortOfflineParameter : DiscreteValueTypeParameter<short>, IShortOfflineParameter
    {
        /// <summary>
        /// The value source is only handed on to DiscreteValueTypeParameter&lt;short&gt;; nothing
        /// is stored here.
        /// </summary>
        public ShortOfflineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        #region Properties

        public short Value
        {
            get
            {
                return GetInternalValue<short>(PropertyIds.Value);
            }

            set
            {
                SetInternalValue(PropertyIds.Value, value);
            }
        }

        /// <summary>
        /// DefaultValue is serialized but never validated, so a default outside the range or the
        /// discrete set is not flagged.
        /// </summary>
        public short DefaultValue
        {
            get
            {
                return GetInternalValue<short>(PropertyIds.DefaultValue);
            }

            set
            {
                SetInternalValue(PropertyIds.DefaultValue, value);
            }
        }

        /// <summary>
        /// The untyped accessors address the same PropertyIds.Value entry as the typed Value
        /// property.
        /// </summary>
        public object GetValue()
        {
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue<object>(PropertyIds.Value, value);
        }

        /// <summary>
        /// A MinimumValue above MaximumValue leaves no short inside the range, so every value that
        /// passes the discrete check is then reported out of range.
        /// </summary>
        public short MinimumValue
        {
            get
            {
                return GetInternalValue<short>(PropertyIds.MinimumValue);
            }

            set
            {
                SetInternalValue(PropertyIds.MinimumValue, value);
            }
        }

        public short MaximumValue
        {
            get
            {
                return GetInternalValue<short>(PropertyIds.MaximumValue);
            }

            set
            {
                SetInternalValue(PropertyIds.MaximumValue, value);
            }
        }

        public string DisplayFormat
        {
            get
            {
                return GetInternalValue<string>(PropertyIds.DisplayFormat);
            }

            // Unlike the value and the limits, the formats go through SetValueByConstant with
            // true, and CollectPropertyData writes neither format.
            set
            {
                SetValueByConstant(PropertyIds.DisplayFormat, value, true);
            }
        }

        public string EditFormat
        {
            get
            {
                return GetInternalValue<string>(PropertyIds.EditFormat);
            }

            set
            {
                SetValueByConstant(PropertyIds.EditFormat, value, true);
            }
        }

        #endregion Properties

        #region Overridden functionalities

        /// <summary>
        /// Each short is written as 2 bytes in machine byte order, matching the ToInt16 reads in
        /// ApplyPropertyData.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            // The base records come first, so this type's four records follow them in the list.
            base.CollectPropertyData(propertyData);

            // Nothing checks for ids already in the list, so collecting twice into one list leaves
            // duplicates, and ApplyPropertyData then uses only the first of each.
            propertyData.Add(new PropertyData(PropertyIds.Value, BitConverter.GetBytes(Value)));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue)));
            propertyData.Add(new PropertyData(PropertyIds.MinimumValue, BitConverter.GetBytes(MinimumValue)));
            propertyData.Add(new PropertyData(PropertyIds.MaximumValue, BitConverter.GetBytes(MaximumValue)));
        }

        /// <summary>
        /// Missing records leave the current values unchanged; only the first record for an id is
        /// applied.
        /// </summary>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            // The base records are applied before these four, and Value is set before the limits.
            base.ApplyPropertyData(propertyData);

            var propertyValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if(propertyValue != null)
            {
                // ToInt16 reads bytes 0 and 1 and ignores any further bytes; if Data holds fewer
                // than 2 bytes it throws, and the records after this one are not applied.
                Value = BitConverter.ToInt16(propertyValue.Data, 0);
            }

            var propertyDefaultValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.DefaultValue);
            if(propertyDefaultValue != null)
            {
                DefaultValue = BitConverter.ToInt16(propertyDefaultValue.Data, 0);
            }

            var propertyMinimumValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MinimumValue);
            if (propertyMinimumValue != null)
            {
                MinimumValue = BitConverter.ToInt16(propertyMinimumValue.Data, 0);
            }

            var propertyMaximumValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MaximumValue);
            if (propertyMaximumValue != null)
            {
                MaximumValue = BitConverter.ToInt16(propertyMaximumValue.Data, 0);
            }
        }

        /// <summary>
        /// Unlike the float type, both checks always apply: a value must pass the discrete check
        /// and then the range check.
        /// </summary>
        protected override void ValidateInternal(ushort propertyId)
        {
            // For the ids below, whatever IsValid and ValidationError the base validation leaves
            // is overwritten by this switch.
            base.ValidateInternal(propertyId);

            switch (propertyId)
            {
                case PropertyIds.All:
                case PropertyIds.Value:
                case PropertyIds.MinimumValue:
                case PropertyIds.MaximumValue:
                case PropertyIds.Active:
                // DefaultValue is not in this list, so changing it never triggers revalidation.
                case PropertyIds.DistinctValues:
                    {
                        // The discrete check comes first, so a value outside both the discrete set
                        // and the range reports the discrete error.
                        if (!ValidateWithAllowableDiscreteValues())
                        {
                            IsValid = false;
                            ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
                            // Returning here skips both the range check and the success assignment
                            // below, so the discrete error stays in place.
                            return;
                        }

                        if (!ValidateWithValueRange())
                        {
                            IsValid = false;
                            // Example: with Minimum 0 and Maximum 10, a Value of 12 that passes
                            // the discrete check records this range error, with 0 and 10 as its
                            // arguments.
                            ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", this.MinimumValue, this.MaximumValue);;
                            return;
                        }

                        // This point is reached only when both checks pass.
                        IsValid = true;
                        ValidationError = null;
                        break;
                    }
                default:
                    {
                        // do nothing
                        break;
                    }
            }
        }

        #endregion Overridden functionalities

        #region Validation rules
        /// <summary>
        /// Limits are inclusive; with Minimum -5 and Maximum 5 a value of 5 passes and 6 fails.
        /// </summary>
        private bool ValidateWithValueRange()
        {
            // Comparer<short>.Default orders shorts numerically, so the test is MinimumValue <=
            // Value <= MaximumValue.
            var valueComparer = Comparer<short>.Default;
            if (valueComparer.Compare(this.Value, this.MinimumValue) >= 0 &&
                valueComparer.Compare(this.Value, this.MaximumValue) <= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The result depends on the base IsValidDiscreteValue, which for this type is not
        /// overridden here.
        /// </summary>
        private bool ValidateWithAllowableDiscreteValues()
        {
            if (IsValidDiscreteValue(this.Value))
            {
                return true;
            }

            return false;
        }
        #endregion Validation rules
    }
}
