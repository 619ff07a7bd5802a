/*
 * Holds a float parameter whose properties all live in the base class's store keyed by
 * PropertyIds, read with GetInternalValue and written with SetInternalValue or SetValueByConstant.
 * CollectPropertyData turns the value, default, range limits, the three special-value flags and
 * Precision into bytes with BitConverter, and ApplyPropertyData decodes them back.
 * ValidateInternal runs after the base validation and hands the current Value to exactly one rule:
 * NaN, negative infinity, positive infinity, the discrete value list, then the min/max range.
 * Whichever rule decides writes the IsValid and ValidationError pair.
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

    public class FloatOnlineParameter : DiscreteValueTypeParameter<float>, IFloatOnlineParameter
    {
        /// <summary>
        /// Absolute tolerance for matching against distinct values: 0.5000004 matches 0.5 because
        /// the difference is about 4e-7, but 0.500002 does not; near 100000 float spacing is about
        /// 0.0078, so there only an exact match passes.
        /// </summary>
        private const float FloatPrecision = 0.000001f;

        public FloatOnlineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        #region Properties

        public float Value
        {
            get
            {
                return GetInternalValue<float>(PropertyIds.Value);
            }

            set
            {
                SetInternalValue(PropertyIds.Value, value);
            }
        }

        public float DefaultValue
        {
            get
            {
                return GetInternalValue<float>(PropertyIds.DefaultValue);
            }

            set
            {
                SetInternalValue(PropertyIds.DefaultValue, value);
            }
        }

        /// <summary>
        /// GetValue and SetValue use the same PropertyIds.Value slot as the typed Value property,
        /// so a write through either is seen by both, only without the float type at compile time.
        /// </summary>
        public object GetValue()
        {
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue<object>(PropertyIds.Value, value);
        }

        public bool IsReadable
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.IsReadable);
            }

            set
            {
                SetInternalValue(PropertyIds.IsReadable, value);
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
                SetInternalValue(PropertyIds.IsWriteable, value);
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
                SetInternalValue(PropertyIds.IsInsecure, value);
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
                // Unlike the plain properties above, this and the format, special-value and
                // Precision setters go through SetValueByConstant, so how they are stored follows
                // that base method.
                SetValueByConstant(PropertyIds.IsDynamic, value, true);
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
                SetInternalValue(PropertyIds.ErrorInfo, value);
            }
        }

        public float MinimumValue
        {
            get
            {
                return GetInternalValue<float>(PropertyIds.MinimumValue);
            }

            set
            {
                SetInternalValue(PropertyIds.MinimumValue, value);
            }
        }

        public float MaximumValue
        {
            get
            {
                return GetInternalValue<float>(PropertyIds.MaximumValue);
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

        public bool AllowNaN
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.AllowNaN);
            }

            set
            {
                SetValueByConstant(PropertyIds.AllowNaN, value, true);
            }
        }

        public bool AllowNegativeInfinity
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.AllowNegativeInfinity);
            }

            set
            {
                SetValueByConstant(PropertyIds.AllowNegativeInfinity, value, true);
            }
        }

        public bool AllowPositiveInfinity
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.AllowPositiveInfinity);
            }

            set
            {
                SetValueByConstant(PropertyIds.AllowPositiveInfinity, value, true);
            }
        }

        public short Precision
        {
            get
            {
                return GetInternalValue<short>(PropertyIds.Precision);
            }

            set
            {
                SetValueByConstant(PropertyIds.Precision, value, true);
            }
        }

        #endregion Properties

        #region Overridden functionalities

        /// <summary>
        /// Appends after the base entries: a float gives 4 bytes, a bool 1 byte and the short
        /// Precision 2 bytes, in BitConverter's machine byte order. ApplyPropertyData must decode
        /// each id with the matching BitConverter method, so a change of type here needs the same
        /// change there.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            propertyData.Add(new PropertyData(PropertyIds.Value, BitConverter.GetBytes(Value)));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue)));
            propertyData.Add(new PropertyData(PropertyIds.MinimumValue, BitConverter.GetBytes(MinimumValue)));
            propertyData.Add(new PropertyData(PropertyIds.MaximumValue, BitConverter.GetBytes(MaximumValue)));
            propertyData.Add(new PropertyData(PropertyIds.AllowNaN, BitConverter.GetBytes(AllowNaN)));
            propertyData.Add(new PropertyData(PropertyIds.AllowNegativeInfinity, BitConverter.GetBytes(AllowNegativeInfinity)));
            propertyData.Add(new PropertyData(PropertyIds.AllowPositiveInfinity, BitConverter.GetBytes(AllowPositiveInfinity)));
            propertyData.Add(new PropertyData(PropertyIds.Precision, BitConverter.GetBytes(Precision)));
        }

        /// <summary>
        /// Each id is looked up with FirstOrDefault, so with duplicate entries the first one wins
        /// and an absent id leaves the current value untouched. BitConverter throws if Data is null
        /// or shorter than the 4, 1 or 2 bytes read from offset 0.
        /// </summary>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            var propertyValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if(propertyValue != null)
            {
                // Decoded values are assigned through the public setters, so they reach the store
                // exactly as a caller's assignment would.
                Value = BitConverter.ToSingle(propertyValue.Data, 0);
            }

            var propertyDefaultValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.DefaultValue);
            if(propertyDefaultValue != null)
            {
                DefaultValue = BitConverter.ToSingle(propertyDefaultValue.Data, 0);
            }

            var propertyMinimumValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MinimumValue);
            if (propertyMinimumValue != null)
            {
                MinimumValue = BitConverter.ToSingle(propertyMinimumValue.Data, 0);
            }

            var propertyMaximumValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MaximumValue);
            if (propertyMaximumValue != null)
            {
                MaximumValue = BitConverter.ToSingle(propertyMaximumValue.Data, 0);
            }

            var propertyAllowNaN = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.AllowNaN);
            if (propertyAllowNaN != null)
            {
                AllowNaN = BitConverter.ToBoolean(propertyAllowNaN.Data, 0);
            }

            var propertyPositiveInfinityValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.AllowPositiveInfinity);
            if (propertyPositiveInfinityValue != null)
            {
                AllowPositiveInfinity = BitConverter.ToBoolean(propertyPositiveInfinityValue.Data, 0);
            }

            var propertyNegativeInfinityValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.AllowNegativeInfinity);
            if (propertyNegativeInfinityValue != null)
            {
                AllowNegativeInfinity = BitConverter.ToBoolean(propertyNegativeInfinityValue.Data, 0);
            }

            var propertyPrecision = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Precision);
            if (propertyPrecision != null)
            {
                Precision = BitConverter.ToInt16(propertyPrecision.Data, 0);
            }
        }

        /// <summary>
        /// After the base check, only All and the ids that can change the outcome of the float
        /// check lead to revalidation; any other id leaves IsValid as the base set it. Example:
        /// Value NaN with AllowNaN false gives invalid with the NaN token and the range is never
        /// looked at; Value 5 with no discrete list, Min 0 and Max 10 falls through to the range
        /// check and is valid.
        /// </summary>
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

            switch (propertyId)
            {
                case PropertyIds.All:
                case PropertyIds.Value:
                case PropertyIds.MinimumValue:
                case PropertyIds.MaximumValue:
                case PropertyIds.AllowNaN:
                case PropertyIds.AllowPositiveInfinity:
                case PropertyIds.AllowNegativeInfinity:
                case PropertyIds.Active:
                case PropertyIds.DistinctValues:
                    {
                        // Each Validate step returns true once it has decided, which stops the
                        // chain. NaN must come first because Comparer<float>.Default orders NaN
                        // below every number, so the range check would report it as out of range.
                        // The infinity checks come before the discrete and range checks, so an
                        // allowed infinity is valid even beyond MaximumValue. When a discrete list
                        // is supported it decides alone and the range is skipped.
                        var propertyIsValidByValue = ValidateNaN();
                        if (!propertyIsValidByValue)
                        {
                            propertyIsValidByValue = ValidateNegativeInfinity();
                        }
                        if (!propertyIsValidByValue)
                        {
                            propertyIsValidByValue = ValidatePositiveInfinity();
                        }
                        if (!propertyIsValidByValue)
                        {
                            propertyIsValidByValue = ValidateWithAllowableDiscreteValues();
                        }
                        if (!propertyIsValidByValue)
                        {
                            ValidateWithValueRange();
                        }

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
        /// Returns true when discrete values are not supported, so no value is rejected here.
        /// Otherwise a value passes only if some distinct value lies within FloatPrecision of it;
        /// with support on and an empty DistinctValues, Any returns false and every value is
        /// rejected.
        /// </summary>
        protected override bool IsValidDiscreteValue(float value)
        {
            if (!SupportDiscreteValue())
            {
                return true;
            }

            return DistinctValues.Any(distinctValue => Math.Abs(distinctValue.Value - value) < FloatPrecision);
        }
  
        /// <summary>
        /// Returns true only when Value is NaN, after setting IsValid from AllowNaN and the
        /// matching error token. It returns false without touching IsValid so the next rule
        /// decides; the two infinity checks below follow the same contract.
        /// </summary>
        private bool ValidateNaN()
        {
            if (float.IsNaN(this.Value))
            {
                if (this.AllowNaN)
                {
                    this.IsValid = true;
                    this.ValidationError = null;
                }
                else
                {
                    this.IsValid = false;
                    this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_NaNNotAllowed");
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        private bool ValidateNegativeInfinity()
        {
            if (float.IsNegativeInfinity(this.Value))
            {
                if (this.AllowNegativeInfinity)
                {
                    this.IsValid = true;
                    this.ValidationError = null;
                }
                else
                {
                    this.IsValid = false;
                    this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_NegativeInfinityNotAllowed");
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        private bool ValidatePositiveInfinity()
        {
            if (float.IsPositiveInfinity(this.Value))
            {
                if (this.AllowPositiveInfinity)
                {
                    this.IsValid = true;
                    this.ValidationError = null;
                }
                else
                {
                    this.IsValid = false;
                    this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_PositiveInfinityNotAllowed");
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Both limits are inclusive: with Min 0 and Max 10, Value 10 compares 0 against Max and is
        /// valid, while 10.5 is invalid and the error token carries Min and Max as arguments. If
        /// Min is greater than Max, no value passes.
        /// </summary>
        private void ValidateWithValueRange()
        {
            var valueComparer = Comparer<float>.Default;
            if (valueComparer.Compare(this.Value, this.MinimumValue) >= 0 && 
                valueComparer.Compare(this.Value, this.MaximumValue) <= 0)
            {
                this.IsValid = true;
                this.ValidationError = null;
            }
            else
            {
                this.IsValid = false;
                this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", this.MinimumValue, this.MaximumValue);
            }
        }

        /// <summary>
        /// Returns false when discrete values are not supported, so ValidateInternal moves on to
        /// the range check; otherwise it decides validity here and returns true.
        /// </summary>
        private bool ValidateWithAllowableDiscreteValues()
        {
            if (SupportDiscreteValue())
            {
                if (IsValidDiscreteValue(this.Value))
                {
                    this.IsValid = true;
                    this.ValidationError = null;
                }
                else
                {
                    this.IsValid = false;
                    this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
                }

                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion Validation rules

    }
}
