/*
 * Holds a string parameter whose current value, default value and inclusive length bounds are kept
 * in the base class's store, keyed by property id. CollectPropertyData turns these four entries
 * into byte records, and ApplyPropertyData reads them back; each method calls the base first.
 * ValidateInternal reruns a two-stage check when one of a set of ids is validated: first
 * membership in the allowed discrete values, then the length range. It records the outcome in
 * IsValid and ValidationError.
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
    /// Implementation of IStringOfflineParameter.
    /// </remarks>
    public class StringOfflineParameter : DiscreteValueTypeParameter<string>, IStringOfflineParameter
    {
        /*Constructors*/
        public StringOfflineParameter(Rules.ValueSource valueSource)
            : base(valueSource)
        {
        }

        /*Properties*/
        public string Value
        {
            get { return GetInternalValue<string>(PropertyIds.Value); }
            set { SetInternalValue(PropertyIds.Value, value); }
        }

        public string DefaultValue
        {
            get { return GetInternalValue<string>(PropertyIds.DefaultValue); }
            set { SetInternalValue(PropertyIds.DefaultValue, value); }
        }

        public object GetValue()
        {
            // Reads the same slot as Value, but as an object with no string cast.
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            // Writes the Value slot from an untyped object, and nothing here checks that it is a
            // string.
            SetInternalValue(PropertyIds.Value, value);
        }

        public uint MinimumLength
        {
            // Inclusive lower bound on the length of Value. Because it is a uint, it can never be
            // negative.
            get { return GetInternalValue<uint>(PropertyIds.MinimumLength); }
            set { SetInternalValue(PropertyIds.MinimumLength, value); }
        }

        public uint MaximumLength
        {
            get { return GetInternalValue<uint>(PropertyIds.MaximumLength); }
            set { SetInternalValue(PropertyIds.MaximumLength, value); }
        }

        /*Serialization*/
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);
            // Strings are encoded by Serializer, while each bound is raw BitConverter output of
            // four bytes in the machine's byte order.
            propertyData.Add(new PropertyData((ushort)PropertyIds.Value, Serializer.GetBytesFromString(Value)));
            propertyData.Add(new PropertyData((ushort)PropertyIds.DefaultValue,
                Serializer.GetBytesFromString(DefaultValue)));
            propertyData.Add(new PropertyData((ushort)PropertyIds.MinimumLength, BitConverter.GetBytes(MinimumLength)));
            propertyData.Add(new PropertyData((ushort)PropertyIds.MaximumLength, BitConverter.GetBytes(MaximumLength)));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);
            // Each id is looked up with FirstOrDefault, so if records are duplicated the first one
            // wins. A missing record leaves the current value as it was.
            var valueData = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.Value);
            if (valueData != null)
            {
                Value = Serializer.GetStringFromBytes(valueData.Data);
            }
            var defaultValueData =
                propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.DefaultValue);
            if (defaultValueData != null)
            {
                DefaultValue = Serializer.GetStringFromBytes(defaultValueData.Data);
            }
            var minLengthData = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.MinimumLength);
            if (minLengthData != null)
            {
                // ToUInt32 reads the first four bytes at offset 0. Shorter data makes it throw,
                // and any extra bytes are ignored.
                MinimumLength = BitConverter.ToUInt32(minLengthData.Data, 0);
            }
            var maxLengthData = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.MaximumLength);
            if (maxLengthData != null)
            {
                MaximumLength = BitConverter.ToUInt32(maxLengthData.Data, 0);
            }
        }

        /*Validation*/
        protected override void ValidateInternal(ushort propertyId)
        {
            // The base check runs first. For ids not listed below, IsValid and ValidationError
            // stay as the base left them.
            base.ValidateInternal(propertyId);
            switch (propertyId)
            {
                case (ushort)PropertyIds.All:
                case (ushort)PropertyIds.Value:
                case (ushort)PropertyIds.MaximumLength:
                case (ushort)PropertyIds.MinimumLength:
                case (ushort)PropertyIds.DistinctValues:
                case (ushort)PropertyIds.Active:
                    // The discrete check takes priority: a value outside the allowed set reports
                    // that error even if its length is also out of range.
                    if (!ValidateWithAllowableDiscreteValues())
                    {
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core",
                            "Validation_InvalidDiscreteValue");
                    }
                    else if (!ValidateWithLengthRange())
                    {
                        // Reached when the length is below the minimum or above the maximum. The
                        // token carries both bounds.
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core",
                            "Validation_StringLengthToLong", MinimumLength, MaximumLength);
                    }
                    else
                    {
                        IsValid = true;
                        ValidationError = null;
                    }
                    break;
            }
        }

        private bool ValidateWithLengthRange()
        {
            // Null counts as length 0, and Length counts UTF-16 code units. For example, with
            // bounds 2 and 5, "abc" (3) passes, while null or "" (0) fails.
            var length = Value?.Length ?? 0;
            // Both bounds are inclusive, so if MinimumLength is greater than MaximumLength no
            // length can pass.
            if (length >= MinimumLength && length <= MaximumLength)
            {
                return true;
            }
            return false;
        }

        private bool ValidateWithAllowableDiscreteValues()
        {
            // Delegates wholly to the inherited IsValidDiscreteValue, passing the current Value.
            if (IsValidDiscreteValue(Value))
            {
                return true;
            }
            return false;
        }
    }
}
