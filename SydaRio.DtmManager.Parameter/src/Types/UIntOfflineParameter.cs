/*
 * Holds a 32-bit unsigned parameter whose value, default, minimum and maximum are entries in the
 * inherited property store, keyed by property id. The typed properties and the untyped GetValue
 * and SetValue all go through GetInternalValue and SetInternalValue, so they read and write the
 * same entries. For persistence the class extends the inherited collect and apply hooks with
 * four-byte encodings of the four numbers. ValidateInternal checks the value first against the
 * allowed discrete values and then against the inclusive minimum-to-maximum range.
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
    /// Parameter type for the System.UInt32 value type.
    /// </summary>
    public class UIntOfflineParameter : DiscreteValueTypeParameter<UInt32>, IUIntOfflineParameter
    {

        public UIntOfflineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }
                

        /// <summary>
        /// Gets or sets the Value property.
        /// </summary>
        /// <value>The value.</value>
        public UInt32 Value
        {
            get { return GetInternalValue<UInt32>(PropertyIds.Value); }
            set { SetInternalValue(PropertyIds.Value, value); }
        }

        /// <summary>
        /// Gets or sets the DefaultValue property.
        /// </summary>
        /// <value>The value.</value>
        public UInt32 DefaultValue
        {
            get { return GetInternalValue<UInt32>(PropertyIds.DefaultValue); }
            set { SetInternalValue(PropertyIds.DefaultValue, value); }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public object GetValue()
        {
            // Returns the stored Value entry as object, without converting it to UInt32.
            return GetInternalValue<object>(PropertyIds.Value);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetValue(object value)
        {
            // No conversion or type check happens here; the object goes to the same Value entry
            // that the typed Value property reads as UInt32.
            SetInternalValue(PropertyIds.Value, value);
        }

        /// <summary>
        /// Gets or sets the MinimumValue property.
        /// </summary>
        /// <value>The value.</value>
        public UInt32 MinimumValue
        {
            get { return GetInternalValue<UInt32>(PropertyIds.MinimumValue); }
            set { SetInternalValue(PropertyIds.MinimumValue, value); }
        }

        /// <summary>
        /// Gets or sets the MaximumValue property.
        /// </summary>
        /// <value>The value.</value>
        public UInt32 MaximumValue
        {
            get { return GetInternalValue<UInt32>(PropertyIds.MaximumValue); }
            set { SetInternalValue(PropertyIds.MaximumValue, value); }
        }

        /// <summary>
        /// Gets or sets the DisplayFormat property.
        /// </summary>
        /// <value>The value.</value>
        /// <remarks> The DisplayFormat property is constant.</remarks>
        public string DisplayFormat
        {
            get { return GetInternalValue<string>(PropertyIds.DisplayFormat); }
            set { SetValueByConstant(PropertyIds.DisplayFormat, value, true); }
        }

        /// <summary>
        /// Gets or sets the EditFormat property.
        /// </summary>
        /// <value>The value.</value>
        /// <remarks> The EditFormat property is constant.</remarks>
        public string EditFormat
        {
            get { return GetInternalValue<string>(PropertyIds.EditFormat); }
            set { SetValueByConstant(PropertyIds.EditFormat, value, true); }
        }

        /// <summary>
        /// Base records come first and the four numbers follow, each as the four bytes BitConverter
        /// produces in the machine's byte order. The format strings are not added here. Example:
        /// Value 258 on a little-endian machine becomes 02 01 00 00.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);
            propertyData.Add(new PropertyData(PropertyIds.Value, BitConverter.GetBytes(Value)));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue)));
            propertyData.Add(new PropertyData(PropertyIds.MinimumValue, BitConverter.GetBytes(MinimumValue)));
            propertyData.Add(new PropertyData(PropertyIds.MaximumValue, BitConverter.GetBytes(MaximumValue)));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            // The base groups are applied first, then the four numbers in the same order they were
            // written.
            base.ApplyPropertyData(propertyData);

            // FirstOrDefault takes the first record with this id, so any later duplicate is
            // ignored, and a missing record leaves the current value unchanged. A record shorter
            // than four bytes, including a zero-length one, makes ToUInt32 throw.
            var valuePd = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if (valuePd != null)
            {
                Value = BitConverter.ToUInt32(valuePd.Data, 0);
            }
            var defaultValuePd = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.DefaultValue);
            if (defaultValuePd != null)
            {
                DefaultValue = BitConverter.ToUInt32(defaultValuePd.Data, 0);
            }

            var minPd = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MinimumValue);
            if (minPd != null)
            {
                MinimumValue = BitConverter.ToUInt32(minPd.Data, 0);
            }

            var maxPd = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MaximumValue);
            if (maxPd != null)
            {
                MaximumValue = BitConverter.ToUInt32(maxPd.Data, 0);
            }
        }

        protected override void ValidateInternal(ushort propertyId)
        {
            // Base validation runs first. For the ids in the cases below, the result here
            // overwrites whatever IsValid and ValidationError the base left; any other id keeps
            // the base outcome.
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
                        // The discrete check runs first, so a value that fails both checks reports
                        // InvalidDiscreteValue rather than the range error.
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core",
                                                           "Validation_InvalidDiscreteValue");
                        return;
                    }
                    if (!ValidateWithValueRange())
                    {
                        IsValid = false;
                        // The bounds become arguments of the range message. Example: with Min 10
                        // and Max 20, a Value of 25 that passes the discrete check fails here and
                        // reports 10 and 20.
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core",
                                                           "Validation_ValueOutOfRange", MinimumValue, MaximumValue);
                        return;
                    }

                    // Reached only when both checks pass, and clears any error left by an earlier
                    // failure.
                    IsValid = true;
                    ValidationError = null;
                    break;
            }
        }

        /// <summary>
        /// Both bounds are inclusive: with Min 10 and Max 20, the values 10 and 20 both pass. If
        /// Min is greater than Max, no value passes.
        /// </summary>
        private bool ValidateWithValueRange()
        {
            Comparer<UInt32> comparer = Comparer<UInt32>.Default;

            if (comparer.Compare(Value, MinimumValue) >= 0 && comparer.Compare(Value, MaximumValue) <= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The inherited IsValidDiscreteValue decides which values are allowed.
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
