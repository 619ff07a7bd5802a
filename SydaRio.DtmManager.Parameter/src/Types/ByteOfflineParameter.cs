/*
 * Holds a byte parameter for offline use, with a current value, a default value and inclusive
 * minimum and maximum limits, all kept in the base class's property-id store. Each of the four
 * values is persisted as a one-byte payload. Validation first tests Value against the allowed
 * discrete values and then against the range, and the first failure sets its own error and stops
 * the check.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// Represents an offline parameter with a byte value.
    /// </summary>
    public class ByteOfflineParameter : DiscreteValueTypeParameter<byte>, IByteOfflineParameter
    {
        public ByteOfflineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        public byte Value
        {
            get { return GetInternalValue<byte>(PropertyIds.Value); }
            set { SetInternalValue(PropertyIds.Value, value); }
        }

        public byte DefaultValue
        {
            get { return GetInternalValue<byte>(PropertyIds.DefaultValue); }
            set { SetInternalValue(PropertyIds.DefaultValue, value); }
        }

        public object GetValue()
        {
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue(PropertyIds.Value, value);
        }

        public byte MinimumValue
        {
            get { return GetInternalValue<byte>(PropertyIds.MinimumValue); }
            set { SetInternalValue(PropertyIds.MinimumValue, value); }
        }

        public byte MaximumValue
        {
            get { return GetInternalValue<byte>(PropertyIds.MaximumValue); }
            set { SetInternalValue(PropertyIds.MaximumValue, value); }
        }

        /// <summary>
        /// Each byte is wrapped in a one-element array, so every one of the four payloads is
        /// exactly one byte long.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            propertyData.Add(new PropertyData(PropertyIds.Value, new[] { Value }));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, new[] { DefaultValue }));
            propertyData.Add(new PropertyData(PropertyIds.MinimumValue, new[] { MinimumValue }));
            propertyData.Add(new PropertyData(PropertyIds.MaximumValue, new[] { MaximumValue }));
        }

        /// <summary>
        /// Only Data[0] of each payload is read, so any extra bytes are ignored, while an empty
        /// payload makes the indexer throw. A missing id leaves that property unchanged.
        /// </summary>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            PropertyData value = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if (value != null)
                Value = value.Data[0];

            PropertyData defaultValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.DefaultValue);
            if (defaultValue != null)
                DefaultValue = defaultValue.Data[0];

            PropertyData minimumValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MinimumValue);
            if (minimumValue != null)
                MinimumValue = minimumValue.Data[0];

            PropertyData maximumValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MaximumValue);
            if (maximumValue != null)
                MaximumValue = maximumValue.Data[0];
        }

        /// <summary>
        /// Property id 0 and changes to Value, either limit, DistinctValues or Active rerun both
        /// checks in order. If Value is 5, 5 is not an allowed discrete value, and the limits are
        /// 10 and 200, the discrete error wins and the range test never runs. Other ids keep the
        /// base result.
        /// </summary>
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

            switch (propertyId)
            {
                case 0:
                case PropertyIds.Value:
                case PropertyIds.MaximumValue:
                case PropertyIds.MinimumValue:
                case PropertyIds.DistinctValues:
                case PropertyIds.Active:
                    if (!ValidateWithAllowableDiscreteValues())
                    {
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
                        return;
                    }

                    if (!ValidateWithValueRange())
                    {
                        IsValid = false;
                        // The limits travel with the error token so the message can show the
                        // allowed range.
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange",
                            MinimumValue, MaximumValue);
                        return;
                    }

                    IsValid = true;
                    ValidationError = null;
                    break;
            }
        }

        /// <summary>
        /// Inclusive at both ends. With limits 10 and 200, the values 10 and 200 pass while 9 and
        /// 201 fail. If the minimum is above the maximum, no value passes.
        /// </summary>
        private bool ValidateWithValueRange()
        {
            Comparer<byte> comparer = Comparer<byte>.Default;

            if (comparer.Compare(Value, MinimumValue) >= 0 &&
                comparer.Compare(Value, MaximumValue) <= 0)
                return true;

            return false;
        }

        /// <summary>
        /// Defers to the base class's IsValidDiscreteValue for the current Value. Unlike the array
        /// parameters, there is no SupportDiscreteValue check before it.
        /// </summary>
        private bool ValidateWithAllowableDiscreteValues()
        {
            if (IsValidDiscreteValue(Value))
                return true;

            return false;
        }
    }
}
