/*
 * Holds a TimeSpan parameter whose value, default value and inclusive minimum and maximum are kept
 * in the base class's store, keyed by property id. CollectPropertyData and ApplyPropertyData turn
 * these four TimeSpans into byte records of their tick counts and back, each calling the base
 * first. ValidateInternal rechecks the value when one of a set of ids is validated: first against
 * the allowed discrete values, then against the range. It records the outcome in IsValid and
 * ValidationError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Serialization;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <remarks>
    /// Implementation of ITimeSpanOfflineParameter.
    /// </remarks>
    public class TimeSpanOfflineParameter : DiscreteValueTypeParameter<TimeSpan>, ITimeSpanOfflineParameter
    {
        /*Constructors*/
        public TimeSpanOfflineParameter(Rules.ValueSource valueSource) : base(valueSource)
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
            // Same Value slot as the typed property, returned as an object.
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            // Writes the Value slot from any object, and no TimeSpan check is made here.
            SetInternalValue(PropertyIds.Value, value);
        }

        public TimeSpan MinimumValue
        {
            // Inclusive lower bound for Value. Since TimeSpan is signed, negative bounds are
            // possible.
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
            // Each TimeSpan is stored as its Ticks, an Int64 in 100-nanosecond units. This gives
            // eight bytes in the machine's byte order, so the round trip is exact.
            propertyData.Add(new PropertyData((ushort)PropertyIds.Value, BitConverter.GetBytes(Value.Ticks)));
            propertyData.Add(new PropertyData((ushort)PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue.Ticks)));
            propertyData.Add(new PropertyData((ushort)PropertyIds.MinimumValue, BitConverter.GetBytes(MinimumValue.Ticks)));
            propertyData.Add(new PropertyData((ushort)PropertyIds.MaximumValue, BitConverter.GetBytes(MaximumValue.Ticks)));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);
            // The first record with a matching id is used, and a missing one leaves the property
            // unchanged.
            var valueData = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.Value);
            if (valueData != null)
            {
                // ToInt64 needs at least eight bytes at offset 0, or it throws. FromTicks then
                // rebuilds the exact span.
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
            // Base validation runs first, and ids not listed below leave its result in place.
            base.ValidateInternal(propertyId);
            switch (propertyId)
            {
                case (ushort)PropertyIds.All:
                case (ushort)PropertyIds.Value:
                case (ushort)PropertyIds.MaximumValue:
                case (ushort)PropertyIds.MinimumValue:
                case (ushort)PropertyIds.DistinctValues:
                case (ushort)PropertyIds.Active:
                    // Discrete membership is tested before the range, so it decides the reported
                    // error when both fail.
                    if (!ValidateWithAllowableDiscreteValues())
                    {
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core",
                            "Validation_InvalidDiscreteValue");
                    }
                    else if (!ValidateWithValueRange())
                    {
                        // The token carries both bounds so the message can show the allowed range.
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
            // Comparer<TimeSpan>.Default orders spans by Ticks.
            var comparer = Comparer<TimeSpan>.Default;
            // Both bounds are inclusive. For example, with 00:00:01 and 00:01:00, the values
            // 00:00:30 and 00:01:00 pass, while 00:02:00 fails. If the minimum is greater than the
            // maximum, nothing passes.
            if (comparer.Compare(Value, MinimumValue) >= 0 && comparer.Compare(Value, MaximumValue) <= 0)
            {
                return true;
            }
            return false;
        }

        private bool ValidateWithAllowableDiscreteValues()
        {
            // Delegates to the inherited IsValidDiscreteValue with the current Value.
            if (IsValidDiscreteValue(Value))
            {
                return true;
            }
            return false;
        }
    }
}
