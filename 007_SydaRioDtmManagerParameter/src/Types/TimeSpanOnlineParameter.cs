using System;
using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <remarks>
    /// Implementation of ITimeSpanOnlineParameter.
    /// </remarks>
    public class TimeSpanOnlineParameter : DiscreteValueTypeParameter<TimeSpan>, ITimeSpanOnlineParameter
    {
        /*Constructors*/
        public TimeSpanOnlineParameter(ValueSource valueSource) : base(valueSource)
        {
        }

        /*Properties*/
        public TimeSpan Value
        {
            // Same internal-store access as the offline TimeSpan parameter, plus the device access
            // flags and error info.
            get { return GetInternalValue<TimeSpan>(SpecificPropertyId.Value); }
            set { SetInternalValue(SpecificPropertyId.Value, value); }
        }

        public TimeSpan DefaultValue
        {
            get { return GetInternalValue<TimeSpan>(SpecificPropertyId.DefaultValue); }
            set { SetInternalValue(SpecificPropertyId.DefaultValue, value); }
        }

        public object GetValue()
        {
            return GetInternalValue<object>(SpecificPropertyId.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue(SpecificPropertyId.Value, value);
        }

        public bool IsReadable
        {
            // The flags are kept under base property ids, so the base class serializes them and
            // they are not written here.
            get { return GetInternalValue<bool>(BasePropertyId.IsReadable); }
            set { SetInternalValue(BasePropertyId.IsReadable, value); }
        }

        public bool IsWriteable
        {
            get { return GetInternalValue<bool>(BasePropertyId.IsWriteable); }
            set { SetInternalValue(BasePropertyId.IsWriteable, value); }
        }

        public bool IsInsecure
        {
            get { return GetInternalValue<bool>(BasePropertyId.IsInsecure); }
            set { SetInternalValue(BasePropertyId.IsInsecure, value); }
        }

        public bool IsDynamic
        {
            get { return GetInternalValue<bool>(SpecificPropertyId.IsDynamic); }
            // Unlike the other setters, IsDynamic is set through SetValueByConstant with true.
            set { SetValueByConstant(SpecificPropertyId.IsDynamic, value, true); }
        }

        public string ErrorInfo
        {
            // ErrorInfo is stored but not validated.
            get { return GetInternalValue<string>(BasePropertyId.ErrorInfo); }
            set { SetInternalValue(BasePropertyId.ErrorInfo, value); }
        }

        public TimeSpan MinimumValue
        {
            get { return GetInternalValue<TimeSpan>(SpecificPropertyId.MinValue); }
            set { SetInternalValue(SpecificPropertyId.MinValue, value); }
        }

        public TimeSpan MaximumValue
        {
            get { return GetInternalValue<TimeSpan>(SpecificPropertyId.MaxValue); }
            set { SetInternalValue(SpecificPropertyId.MaxValue, value); }
        }

        /*Serialization*/
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);
            // Ticks are written as eight bytes in machine byte order. For example, 250 ms is
            // 2,500,000 ticks.
            propertyData.Add(new PropertyData((ushort)SpecificPropertyId.Value, BitConverter.GetBytes(Value.Ticks)));
            propertyData.Add(new PropertyData((ushort)SpecificPropertyId.DefaultValue, BitConverter.GetBytes(DefaultValue.Ticks)));
            propertyData.Add(new PropertyData((ushort)SpecificPropertyId.MinValue, BitConverter.GetBytes(MinimumValue.Ticks)));
            propertyData.Add(new PropertyData((ushort)SpecificPropertyId.MaxValue, BitConverter.GetBytes(MaximumValue.Ticks)));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            // Base entries are applied first, and the specific entries override them.
            base.ApplyPropertyData(propertyData);
            // A missing entry keeps the current value, and duplicate ids use the first match.
            var valueData = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)SpecificPropertyId.Value);
            if (valueData != null)
            {
                // ToInt64 throws if the entry holds fewer than eight bytes.
                Value = TimeSpan.FromTicks(BitConverter.ToInt64(valueData.Data, 0));
            }
            var defaultValueData =
                propertyData.FirstOrDefault(it => it.PropertyId == (ushort)SpecificPropertyId.DefaultValue);
            if (defaultValueData != null)
            {
                DefaultValue = TimeSpan.FromTicks(BitConverter.ToInt64(defaultValueData.Data, 0));
            }
            var minValueData = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)SpecificPropertyId.MinValue);
            if (minValueData != null)
            {
                MinimumValue = TimeSpan.FromTicks(BitConverter.ToInt64(minValueData.Data, 0));
            }
            var maxValueData = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)SpecificPropertyId.MaxValue);
            if (maxValueData != null)
            {
                MaximumValue = TimeSpan.FromTicks(BitConverter.ToInt64(maxValueData.Data, 0));
            }
        }

        /*Validation*/
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);
            // Any change to the value, limits or allowed values re-evaluates both IsValid and
            // ValidationError.
            switch (propertyId)
            {
                case (ushort)BasePropertyId.Value:
                case (ushort)SpecificPropertyId.Value:
                case (ushort)SpecificPropertyId.MaxValue:
                case (ushort)SpecificPropertyId.MinValue:
                case (ushort)SpecificPropertyId.AllowedValues:
                case (ushort)SpecificPropertyId.DiscreteValues:
                    // A discrete-value failure is reported ahead of a range failure.
                    if (!ValidateWithAllowableDiscreteValues())
                    {
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core",
                            "Validation_InvalidDiscreteValue");
                    }
                    else if (!ValidateWithValueRange())
                    {
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core",
                            "Validation_ValueOutOfRange", MinimumValue, MaximumValue);
                    }
                    else
                    {
                        IsValid = true;
                        ValidationError = null;
                    }
                    break;
            }
        }

        private bool ValidateWithValueRange()
        {
            // Inclusive range check on ticks. A value equal to MinimumValue or MaximumValue
            // passes.
            var comparer = Comparer<TimeSpan>.Default;
            if (comparer.Compare(Value, MinimumValue) >= 0 && comparer.Compare(Value, MaximumValue) <= 0)
            {
                return true;
            }
            return false;
        }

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
