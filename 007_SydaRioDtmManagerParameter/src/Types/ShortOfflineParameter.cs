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
    using Validation;

    /// <summary>
    /// Offline short parameter; its value must be in the discrete set and within the inclusive
    /// Minimum/Maximum range.
    /// </summary>
    public class ShortOfflineParameter : DiscreteValueTypeParameter<short>, IShortOfflineParameter
    {
        public ShortOfflineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        #region Properties

        public short Value
        {
            get
            {
                return GetInternalValue<short>(ValueId);
            }

            set
            {
                SetInternalValue(ValueId, value);
            }
        }

        public short DefaultValue
        {
            get
            {
                return GetInternalValue<short>(DefaultValueId);
            }

            set
            {
                SetInternalValue(DefaultValueId, value);
            }
        }

        public object GetValue()
        {
            return GetInternalValue<object>(ValueId);
        }

        public void SetValue(object value)
        {
            SetInternalValue<object>(ValueId, value);
        }

        public short MinimumValue
        {
            get
            {
                return GetInternalValue<short>(MinimumValueId);
            }

            set
            {
                SetInternalValue(MinimumValueId, value);
            }
        }

        public short MaximumValue
        {
            get
            {
                return GetInternalValue<short>(MaximumValueId);
            }

            set
            {
                SetInternalValue(MaximumValueId, value);
            }
        }

        public string DisplayFormat
        {
            get
            {
                return GetInternalValue<string>(DisplayFormatId);
            }

            set
            {
                SetValueByConstant(DisplayFormatId, value, true);
            }
        }

        public string EditFormat
        {
            get
            {
                return GetInternalValue<string>(EditFormatId);
            }

            set
            {
                SetValueByConstant(EditFormatId, value, true);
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
            base.CollectPropertyData(propertyData);

            propertyData.Add(new PropertyData(ValueId, BitConverter.GetBytes(Value)));
            propertyData.Add(new PropertyData(DefaultValueId, BitConverter.GetBytes(DefaultValue)));
            propertyData.Add(new PropertyData(MinimumValueId, BitConverter.GetBytes(MinimumValue)));
            propertyData.Add(new PropertyData(MaximumValueId, BitConverter.GetBytes(MaximumValue)));
        }

        /// <summary>
        /// Missing records leave the current values unchanged; only the first record for an id is
        /// applied.
        /// </summary>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            var propertyValue = propertyData.FirstOrDefault(it => it.PropertyId == ValueId);
            if(propertyValue != null)
            {
                Value = BitConverter.ToInt16(propertyValue.Data, 0);
            }

            var propertyDefaultValue = propertyData.FirstOrDefault(it => it.PropertyId == DefaultValueId);
            if(propertyDefaultValue != null)
            {
                DefaultValue = BitConverter.ToInt16(propertyDefaultValue.Data, 0);
            }

            var propertyMinimumValue = propertyData.FirstOrDefault(it => it.PropertyId == MinimumValueId);
            if (propertyMinimumValue != null)
            {
                MinimumValue = BitConverter.ToInt16(propertyMinimumValue.Data, 0);
            }

            var propertyMaximumValue = propertyData.FirstOrDefault(it => it.PropertyId == MaximumValueId);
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
            base.ValidateInternal(propertyId);

            switch (propertyId)
            {
                case ParameterTypeMetadata.ParameterNamePropertyId:
                case ValueId:
                case MinimumValueId:
                case MaximumValueId:
                case ActiveId:
                case DefinedDiscreteValueId:
                    {
                        // The discrete check comes first, so a value outside both the discrete set
                        // and the range reports the discrete error.
                        if (!ValidateWithAllowableDiscreteValues())
                        {
                            IsValid = false;
                            ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
                            return;
                        }

                        if (!ValidateWithValueRange())
                        {
                            IsValid = false;
                            ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", this.MinimumValue, this.MaximumValue);;
                            return;
                        }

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
