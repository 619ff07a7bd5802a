/*
 * Holds a TimeSpan parameter for online use. Besides value, default value and inclusive bounds, it
 * keeps readable, writeable, insecure and dynamic flags and an error text, all in the base class's
 * store keyed by property id. This class's CollectPropertyData and ApplyPropertyData only handle
 * the four TimeSpans, as tick counts, after the base's own records. ValidateInternal reacts to a
 * fixed set of ids, checking discrete-value membership and then the range. It writes the outcome
 * to IsValid and ValidationError.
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
            get { return GetInternalValue<TimeSpan>(PropertyIds.Value); }
            set { SetInternalValue(PropertyIds.Value, value); }
        }

        public TimeSpan DefaultValue
        {
            get { return GetInternalValue<TimeSpan>(PropertyIds.DefaultValue); }
            set { SetInternalValue(PropertyIds.DefaultValue, value); }
        }

        public object GetValue()
        {
            // Untyped read of the Value slot.
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            // Puts any object into the Value slot, with no TimeSpan check at this point.
            SetInternalValue(PropertyIds.Value, value);
        }

        public bool IsReadable
        {
            // This and the other flags, plus ErrorInfo, share the keyed store. None of them are
            // serialized by this class or listed in its validation cases.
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
            // IsDynamic is the one property set through SetValueByConstant, with true as the third
            // argument, rather than SetInternalValue.
            set { SetValueByConstant(PropertyIds.IsDynamic, value, true); }
        }

        public string ErrorInfo
        {
            get { return GetInternalValue<string>(PropertyIds.ErrorInfo); }
            set { SetInternalValue(PropertyIds.ErrorInfo, value); }
        }

        public TimeSpan MinimumValue
        {
            // Inclusive lower bound, which may be negative because TimeSpan is signed.
            get { return GetInternalValue<TimeSpan>(PropertyIds.MinimumValue); }
            set { SetInternalValue(PropertyIds.MinimumValue, value); }
        }

        public TimeSpan MaximumValue
        {
            get { return GetInternalValue<TimeSpan>(PropertyIds.MaximumValue); }
            set { SetInternalValue(PropertyIds.MaximumValue, value); }
        }

        /*Serialization*/
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);
            // Spans are written as Int64 tick counts, eight bytes each in machine byte order, so
            // no precision is lost.
            propertyData.Add(new PropertyData((ushort)PropertyIds.Value, BitConverter.GetBytes(Value.Ticks)));
            propertyData.Add(new PropertyData((ushort)PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue.Ticks)));
            propertyData.Add(new PropertyData((ushort)PropertyIds.MinimumValue, BitConverter.GetBytes(MinimumValue.Ticks)));
            propertyData.Add(new PropertyData((ushort)PropertyIds.MaximumValue, BitConverter.GetBytes(MaximumValue.Ticks)));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);
            // With duplicate ids the first record wins, and a missing id keeps the current value.
            var valueData = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.Value);
            if (valueData != null)
            {
                // Fewer than eight bytes makes ToInt64 throw, and bytes past the eighth are
                // ignored.
                Value = TimeSpan.FromTicks(BitConverter.ToInt64(valueData.Data, 0));
            }
            var defaultValueData =
                propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.DefaultValue);
            if (defaultValueData != null)
            {
                DefaultValue = TimeSpan.FromTicks(BitConverter.ToInt64(defaultValueData.Data, 0));
            }
            var minValueData = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.MinimumValue);
            if (minValueData != null)
            {
                MinimumValue = TimeSpan.FromTicks(BitConverter.ToInt64(minValueData.Data, 0));
            }
            var maxValueData = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.MaximumValue);
            if (maxValueData != null)
            {
                MaximumValue = TimeSpan.FromTicks(BitConverter.ToInt64(maxValueData.Data, 0));
            }
        }

        /*Validation*/
        protected override void ValidateInternal(ushort propertyId)
        {
            // The base validation always runs. Only the ids listed below replace its outcome.
            base.ValidateInternal(propertyId);
            switch (propertyId)
            {
                case (ushort)PropertyIds.All:
                case (ushort)PropertyIds.Value:
                case (ushort)PropertyIds.MaximumValue:
                case (ushort)PropertyIds.MinimumValue:
                case (ushort)PropertyIds.DistinctValues:
                case (ushort)PropertyIds.Active:
                    // A value outside the allowed discrete set is reported as such, even when it
                    // is also out of range.
                    if (!ValidateWithAllowableDiscreteValues())
                    {
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core",
                            "Validation_InvalidDiscreteValue");
                    }
                    else if (!ValidateWithValueRange())
                    {
                        // Out-of-range error, with the minimum and maximum passed to the token.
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
            // The default comparer compares TimeSpans by their Ticks.
            var comparer = Comparer<TimeSpan>.Default;
            // Both ends are inclusive. For example, with bounds 0 and 00:00:10, the values 0 and
            // 00:00:10 pass, while -00:00:01 fails. Bounds given in reverse order reject every
            // value.
            if (comparer.Compare(Value, MinimumValue) >= 0 && comparer.Compare(Value, MaximumValue) <= 0)
            {
                return true;
            }
            return false;
        }

        private bool ValidateWithAllowableDiscreteValues()
        {
            // Membership test comes from the inherited IsValidDiscreteValue on the current Value.
            if (IsValidDiscreteValue(Value))
            {
                return true;
            }
            return false;
        }
    }
}
