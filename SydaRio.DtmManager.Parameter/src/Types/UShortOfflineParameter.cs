/*
 * Holds a 16-bit unsigned parameter whose value, default, minimum and maximum are entries in the
 * inherited property store, keyed by property id. The typed properties and the untyped GetValue
 * and SetValue share those entries. Persistence extends the inherited collect and apply hooks with
 * two-byte encodings of the four numbers. ValidateInternal checks the value against the allowed
 * discrete values first and then against the inclusive range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// Parameter that represents an unsigned short (16-bit) value type.
    /// </summary>
    public class UShortOfflineParameter: DiscreteValueTypeParameter<UInt16>, IUShortOfflineParameter
    {
        public UShortOfflineParameter(ValueSource valueSource)
            :base(valueSource)
        {

        }

        public UInt16 Value
        {
            get { return GetInternalValue<UInt16>(PropertyIds.Value); }
            set { SetInternalValue(PropertyIds.Value, value); }
        }

        public UInt16 DefaultValue
        {
            get { return GetInternalValue<UInt16>(PropertyIds.DefaultValue); }
            set { SetInternalValue(PropertyIds.DefaultValue, value);}
        }

        public object GetValue()
        {
            // Returns the stored entry untyped; the typed Value property reads the same entry as
            // UInt16.
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            // The object is handed to the store with no conversion here.
            SetInternalValue(PropertyIds.Value, value);
        }
        
        public UInt16 MinimumValue
        {
            get { return GetInternalValue<UInt16>(PropertyIds.MinimumValue); }
            set { SetInternalValue(PropertyIds.MinimumValue, value); }
        }

        public UInt16 MaximumValue
        {
            get { return GetInternalValue<UInt16>(PropertyIds.MaximumValue); }
            set { SetInternalValue(PropertyIds.MaximumValue, value); }
        }

        public string DisplayFormat
        {
            get { return GetInternalValue<string>(PropertyIds.DisplayFormat); }
            // Format strings are set through SetValueByConstant, and they are not among the
            // records this class adds for serialization.
            set { SetValueByConstant(PropertyIds.DisplayFormat, value, true); }
        }

        public string EditFormat
        {
            get { return GetInternalValue<string>(PropertyIds.EditFormat); }
            set { SetValueByConstant(PropertyIds.EditFormat, value, true); }
        }

        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);
            // Each number takes the two bytes BitConverter produces in machine byte order.
            // Example: 513 becomes 01 02 on a little-endian machine.
            propertyData.Add(new PropertyData(PropertyIds.Value, BitConverter.GetBytes(Value)));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue)));
            propertyData.Add(new PropertyData(PropertyIds.MinimumValue, BitConverter.GetBytes(MinimumValue)));
            propertyData.Add(new PropertyData(PropertyIds.MaximumValue, BitConverter.GetBytes(MaximumValue)));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            // The base groups are restored before the numbers, matching the order used when
            // collecting.
            base.ApplyPropertyData(propertyData);

            // Only the first record with a given id is used, and a missing id leaves the property
            // unchanged. A record shorter than two bytes makes ToUInt16 throw.
            var valuePd = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if (valuePd != null)
            {
                Value = BitConverter.ToUInt16(valuePd.Data, 0);
            }

            var defaultValuePd = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.DefaultValue);
            if (defaultValuePd != null)
            {
                DefaultValue = BitConverter.ToUInt16(defaultValuePd.Data, 0);
            }

            var minPd = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MinimumValue);
            if (minPd != null)
            {
                MinimumValue = BitConverter.ToUInt16(minPd.Data, 0);
            }

            var maxPd = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MaximumValue);
            if (maxPd != null)
            {
                MaximumValue = BitConverter.ToUInt16(maxPd.Data, 0);
            }
        }

        protected override void ValidateInternal(ushort propertyId)
        {
            // Base validation runs first. For the ids listed below this override replaces the base
            // outcome, while any other id keeps the base result.
            base.ValidateInternal(propertyId);
            
            switch (propertyId)
            {
                case PropertyIds.All:
                case PropertyIds.Value:
                case PropertyIds.MaximumValue:
                case PropertyIds.MinimumValue:
                case PropertyIds.DistinctValues:
                case PropertyIds.Active:
                    // validate with member variables
                    if (!ValidateWithAllowableDiscreteValues())
                    {
                        // Because this check runs first, a value that fails both checks is
                        // reported as an invalid discrete value.
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core",
                                                           "Validation_InvalidDiscreteValue");
                        return;
                    }
                    if (!ValidateWithValueRange())
                    {
                        IsValid = false;
                        // Example: with Min 100 and Max 200, a Value of 50 reports the range error
                        // with 100 and 200 as message arguments.
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core",
                                                           "Validation_ValueOutOfRange", MinimumValue, MaximumValue);
                        return;
                    }

                    // Set only after both checks pass, clearing any earlier error.
                    IsValid = true;
                    ValidationError = null;
                    break;
            }
        }

        /// <summary>
        /// Inclusive on both ends, so 65535 passes only when MaximumValue is 65535. An inverted
        /// range, with Min above Max, rejects every value.
        /// </summary>
        private bool ValidateWithValueRange()
        {
            Comparer<UInt16> comparer = Comparer<UInt16>.Default;

            if (comparer.Compare(Value, MinimumValue) >= 0 && comparer.Compare(Value, MaximumValue) <= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The allowed set is decided by the inherited IsValidDiscreteValue.
        /// </summary>
        private bool ValidateWithAllowableDiscreteValues()
        {
            if (IsValidDiscreteValue(Value))
            {
                return true;
            }

            return false;
        }

    }
}
