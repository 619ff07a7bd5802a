/*
 * Holds a string parameter for online use. Alongside value, default value and inclusive length
 * bounds, it keeps readable, writeable, insecure and dynamic flags and an error text, all in the
 * base class's store keyed by property id. Only the value, default and length bounds are
 * serialized by this class's CollectPropertyData and ApplyPropertyData, and both methods call the
 * base first. ValidateInternal checks discrete-value membership before the length range, and
 * stores the result in IsValid and ValidationError.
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
    /// Implementation of IStringOnlineParameter.
    /// </remarks>
    public class StringOnlineParameter : DiscreteValueTypeParameter<string>, IStringOnlineParameter
    {
        /*Constructors*/
        public StringOnlineParameter(ValueSource valueSource)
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
            // Returns the Value slot untyped, without casting to string.
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            // Stores any object in the Value slot, and no type check happens here.
            SetInternalValue(PropertyIds.Value, value);
        }

        public bool IsReadable
        {
            // IsReadable, IsWriteable, IsInsecure and ErrorInfo live in the same keyed store. This
            // class does not serialize them, and they are not among the ids ValidateInternal
            // reacts to.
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
            // Unlike every other setter here, IsDynamic is written through SetValueByConstant,
            // with true as its third argument.
            set { SetValueByConstant(PropertyIds.IsDynamic, value, true); }
        }

        public string ErrorInfo
        {
            get { return GetInternalValue<string>(PropertyIds.ErrorInfo); }
            set { SetInternalValue(PropertyIds.ErrorInfo, value); }
        }

        public uint MinimumLength
        {
            // Inclusive lower length bound. As a uint it cannot go below 0.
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
            // Four records are appended after the base's own. Strings go through Serializer, and
            // the uint bounds are four-byte BitConverter output in the machine's byte order.
            propertyData.Add(new PropertyData((ushort)PropertyIds.Value, Serializer.GetBytesFromString(Value)));
            propertyData.Add(new PropertyData((ushort)PropertyIds.DefaultValue,
                Serializer.GetBytesFromString(DefaultValue)));
            propertyData.Add(new PropertyData((ushort)PropertyIds.MinimumLength, BitConverter.GetBytes(MinimumLength)));
            propertyData.Add(new PropertyData((ushort)PropertyIds.MaximumLength, BitConverter.GetBytes(MaximumLength)));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);
            // FirstOrDefault means the first of any duplicate records is applied. Absent records
            // leave the current property value untouched.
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
                // BitConverter.ToUInt32 throws if fewer than four bytes are present, and ignores
                // bytes past the fourth.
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
            // After the base validation, only the listed ids trigger this re-evaluation. Other ids
            // keep whatever state the base set.
            base.ValidateInternal(propertyId);
            switch (propertyId)
            {
                case (ushort)PropertyIds.All:
                case (ushort)PropertyIds.Value:
                case (ushort)PropertyIds.MaximumLength:
                case (ushort)PropertyIds.MinimumLength:
                case (ushort)PropertyIds.DistinctValues:
                case (ushort)PropertyIds.Active:
                    // Discrete membership is checked first, so a value that fails it never reports
                    // a length error.
                    if (!ValidateWithAllowableDiscreteValues())
                    {
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core",
                            "Validation_InvalidDiscreteValue");
                    }
                    else if (!ValidateWithLengthRange())
                    {
                        // Used for a length on either side of the range. The bounds are passed
                        // into the token as message arguments.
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
            // A null Value is treated as length 0, and Length is the UTF-16 code-unit count. For
            // example, with Minimum 1 and Maximum 3, "ab" passes and "abcd" fails.
            var length = Value?.Length ?? 0;
            // Both ends are inclusive. If the minimum is greater than the maximum, every length
            // fails.
            if (length >= MinimumLength && length <= MaximumLength)
            {
                return true;
            }
            return false;
        }

        private bool ValidateWithAllowableDiscreteValues()
        {
            // The result comes from the inherited IsValidDiscreteValue applied to the current
            // Value.
            if (IsValidDiscreteValue(Value))
            {
                return true;
            }
            return false;
        }
    }
}
