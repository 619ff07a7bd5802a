/*
 * Holds a 16-bit unsigned parameter with the same numeric entries, serialization and validation as
 * the 16-bit offline type, plus online flags and an error text. Every property, including
 * IsReadable, IsWriteable, IsInsecure, IsDynamic and ErrorInfo, reads and writes an entry in the
 * inherited property store keyed by id. The overrides here persist only the four numbers. The
 * flags and ErrorInfo reach the serialized records only through whichever base serializers apply
 * to the instance. Validation looks only at the value, its allowed discrete values and the
 * inclusive range.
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
    public class UShortOnlineParameter: DiscreteValueTypeParameter<UInt16>, IUShortOnlineParameter
    {
        public UShortOnlineParameter(ValueSource valueSource)
            :base(valueSource)
        {

        }

        public UInt16 Value
        {
            get { return GetInternalValue<UInt16>(PropertyIds.Value); }
            set { SetInternalValue(PropertyIds.Value, value); }
        }

        public object GetValue()
        {
            // Untyped access to the same Value entry that the typed property uses.
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            // No conversion happens here; the object is handed to the store as it is.
            SetInternalValue(PropertyIds.Value, value);
        }
        
        public UInt16 DefaultValue {
            get { return GetInternalValue<UInt16>(PropertyIds.DefaultValue); }
            set { SetInternalValue(PropertyIds.DefaultValue, value); }
        }

        public bool IsReadable
        {
            get { return GetInternalValue<bool>(PropertyIds.IsReadable); }
            set { SetInternalValue(PropertyIds.IsReadable, value); }
        }

        public bool IsWriteable
        {
            get { return GetInternalValue<bool>(PropertyIds.IsWriteable); }
            set { SetInternalValue(PropertyIds.IsWriteable, value); }
        }

        public bool IsInsecure
        {
            get { return GetInternalValue<bool>(PropertyIds.IsInsecure); }
            set { SetInternalValue(PropertyIds.IsInsecure, value); }
        }

        public bool IsDynamic
        {
            get { return GetInternalValue<bool>(PropertyIds.IsDynamic); }
            // IsDynamic is the one flag set through SetValueByConstant with the flag true, like
            // the format strings; the other flags use SetInternalValue.
            set { SetValueByConstant(PropertyIds.IsDynamic, value, true); }
        }

        public string ErrorInfo
        {
            get { return GetInternalValue<string>(PropertyIds.ErrorInfo); }
            set { SetInternalValue(PropertyIds.ErrorInfo, value); }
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
            // Two bytes per number in machine byte order; the online flags and ErrorInfo are not
            // added by this override.
            propertyData.Add(new PropertyData(PropertyIds.Value, BitConverter.GetBytes(Value)));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue)));
            propertyData.Add(new PropertyData(PropertyIds.MinimumValue, BitConverter.GetBytes(MinimumValue)));
            propertyData.Add(new PropertyData(PropertyIds.MaximumValue, BitConverter.GetBytes(MaximumValue)));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            // The base groups are applied first, then the numbers in the order they were written.
            base.ApplyPropertyData(propertyData);

            // The first matching record wins and a missing id keeps the current value. Data
            // shorter than two bytes, such as an empty record, makes ToUInt16 throw.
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
            // A change to only a flag or to ErrorInfo is not among the cases below, so for those
            // ids the base result stands.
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
                        // The discrete check comes first, so a value outside the allowed set gets
                        // InvalidDiscreteValue even if it is also out of range.
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core",
                                                           "Validation_InvalidDiscreteValue");
                        return;
                    }
                    if (!ValidateWithValueRange())
                    {
                        IsValid = false;
                        // Example: with Min 1 and Max 10, a Value of 0 that passes the discrete
                        // check gives the range error with 1 and 10.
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
        /// Both bounds are inclusive. An inverted range, with Min above Max, rejects every value.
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
