using System;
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
    /// Represents an online parameter with a byte value.
    /// </summary>
    public class ByteOnlineParameter : DiscreteValueTypeParameter<byte>, IByteOnlineParameter
    {
        public ByteOnlineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        public byte Value
        {
            get { return GetInternalValue<byte>(PropertyId.Value); }
            set { SetInternalValue(PropertyId.Value, value); }
        }

        public byte DefaultValue
        {
            get { return GetInternalValue<byte>(PropertyId.DefaultValue); }
            set { SetInternalValue(PropertyId.DefaultValue, value); }
        }

        public object GetValue()
        {
            return GetInternalValue<object>(PropertyId.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue(PropertyId.Value, value);
        }

        public bool IsReadable
        {
            get { return GetInternalValue<bool>(PropertyId.IsReadable); }
            set { SetInternalValue(PropertyId.IsReadable, value); }
        }

        public bool IsWriteable
        {
            get { return GetInternalValue<bool>(PropertyId.IsWriteable); }
            set { SetInternalValue(PropertyId.IsWriteable, value); }
        }

        public bool IsInsecure
        {
            get { return GetInternalValue<bool>(PropertyId.IsInsecure); }
            set { SetInternalValue(PropertyId.IsInsecure, value); }
        }

        /// <summary>
        /// IsDynamic is set through SetValueByConstant with true, not SetInternalValue.
        /// </summary>
        public bool IsDynamic
        {
            get { return GetInternalValue<bool>(PropertyId.IsDynamic); }
            set { SetValueByConstant(PropertyId.IsDynamic, value, true); }
        }

        public string ErrorInfo
        {
            get { return GetInternalValue<string>(PropertyId.ErrorInfo); }
            set { SetInternalValue(PropertyId.ErrorInfo, value); }
        }

        public byte MinimumValue
        {
            // ReSharper disable once RedundantNameQualifier
            get { return GetInternalValue<Byte>(PropertyId.MinimumValue); }
            set { SetInternalValue(PropertyId.MinimumValue, value); }
        }

        public byte MaximumValue
        {
            // ReSharper disable once RedundantNameQualifier
            get { return GetInternalValue<Byte>(PropertyId.MaximumValue); }
            set { SetInternalValue(PropertyId.MaximumValue, value); }
        }

        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            // Each byte property is stored as a one-byte record.
            propertyData.Add(new PropertyData(PropertyId.Value, new[] { Value }));
            propertyData.Add(new PropertyData(PropertyId.DefaultValue, new[] { DefaultValue }));
            propertyData.Add(new PropertyData(PropertyId.MinimumValue, new[] { MinimumValue }));
            propertyData.Add(new PropertyData(PropertyId.MaximumValue, new[] { MaximumValue }));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            PropertyData value = propertyData.FirstOrDefault(it => it.PropertyId == PropertyId.Value);
            // Only the first byte is read, so an empty record throws.
            if (value != null)
                Value = value.Data[0];

            PropertyData defaultValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyId.DefaultValue);
            if (defaultValue != null)
                DefaultValue = defaultValue.Data[0];

            PropertyData minimumValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyId.MinimumValue);
            if (minimumValue != null)
                MinimumValue = minimumValue.Data[0];

            PropertyData maximumValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyId.MaximumValue);
            if (maximumValue != null)
                MaximumValue = maximumValue.Data[0];
        }

        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

            // Unlike the offline type, this one has no case for id 0, so a full validation does
            // not reach these checks. A change to DefaultValue does re-check them, but it still
            // tests Value.
            switch (propertyId)
            {
                case PropertyId.Value:
                case PropertyId.DefaultValue:
                case PropertyId.MaximumValue:
                case PropertyId.MinimumValue:
                case PropertyId.AllowableDiscreteValues:
                case PropertyId.ValueSet:
                    // The discrete-value check runs before the range check, so its error wins when
                    // both fail.
                    if (!ValidateWithAllowableDiscreteValues())
                    {
                        IsValid = false;
                        ValidationError = new ResourceToken(ModuleInfo.NAMESPACE, "Validation_InvalidDiscreteValue");
                        return;
                    }

                    // The error carries the bounds, so the message can name the allowed range.
                    if (!ValidateWithValueRange())
                    {
                        IsValid = false;
                        ValidationError = new ResourceToken(ModuleInfo.NAMESPACE, "Validation_ValueOutOfRange",
                            MinimumValue, MaximumValue);
                        return;
                    }

                    IsValid = true;
                    ValidationError = null;
                    break;
            }
        }

        /// <summary>
        /// The range check is inclusive at both ends, so a value equal to MinimumValue or
        /// MaximumValue passes. When the minimum is greater than the maximum, nothing passes.
        /// </summary>
        private bool ValidateWithValueRange()
        {
            Comparer<byte> comparer = Comparer<byte>.Default;

            if (comparer.Compare(Value, MinimumValue) >= 0 &&
                comparer.Compare(Value, MaximumValue) <= 0)
                return true;

            return false;
        }

        private bool ValidateWithAllowableDiscreteValues()
        {
            if (IsValidDiscreteValue(Value))
                return true;

            return false;
        }
    }
}
