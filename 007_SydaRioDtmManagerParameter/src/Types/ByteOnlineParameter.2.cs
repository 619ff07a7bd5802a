using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// Byte parameter for device-connected use: a value with default, inclusive limits and an
    /// optional list of allowed values, plus read/write flags and error info from the device.
    /// </summary>
    public class ByteOnlineParameter : DiscreteValueTypeParameter<byte>, IByteOnlineParameter
    {
        #region Construction

        public ByteOnlineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        #endregion // Construction

        #region Protected interface

        /// <summary>
        /// Each of the four values is stored as a one-element byte array, so one byte per property
        /// goes into the binary form.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            // Base properties are collected first so the shared entries come ahead of the typed
            // ones.
            base.CollectPropertyData(propertyData);
            propertyData.Add(new PropertyData((ushort)ParameterProperty.Value, new[] { Value }));
            propertyData.Add(new PropertyData((ushort)ParameterProperty.DefaultValue, new[] { DefaultValue }));
            propertyData.Add(new PropertyData((ushort)ParameterProperty.MinimumValue, new[] { MinimumValue }));
            propertyData.Add(new PropertyData((ushort)ParameterProperty.MaximumValue, new[] { MaximumValue }));
        }

        /// <summary>
        /// Properties missing from the data are skipped and keep their current value, so partial
        /// data can be applied.
        /// </summary>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            var pd = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)ParameterProperty.Value);
            if (pd != null)
            {
                // Only the first byte is read; an empty Data array throws here rather than
                // yielding a default.
                Value = (byte)pd.Data[0];
            }
            pd = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)ParameterProperty.DefaultValue);
            if (pd != null)
            {
                DefaultValue = (byte)pd.Data[0];
            }
            pd = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)ParameterProperty.MinimumValue);
            if (pd != null)
            {
                MinimumValue = (byte)pd.Data[0];
            }
            pd = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)ParameterProperty.MaximumValue);
            if (pd != null)
            {
                MaximumValue = (byte)pd.Data[0];
            }
        }

        /// <summary>
        /// Only changes that can affect the value's validity rerun the check; BaseProperty.None
        /// runs it as a full validation.
        /// </summary>
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

            switch (propertyId)
            {
                case (ushort)Interfaces.Base.BaseProperty.None:
                case (ushort)ParameterProperty.Value:
                case (ushort)ParameterProperty.DiscreteValues:
                case (ushort)ParameterProperty.MinimumValue:
                case (ushort)ParameterProperty.MaximumValue:
                case (ushort)ParameterProperty.ValidationRules:
                    {
                        // The allowed-value list is checked before the limits, so a value failing
                        // both reports the discrete-value error, not the range error.
                        if (ValidateWithAllowableDiscreteValues() == false)
                        {
                            IsValid = false;
                            ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
                            break;
                        }

                        if (ValidateWithValueRange() == false)
                        {
                            IsValid = false;
                            // The limits are passed into the message token so the localized text
                            // can show the range, e.g. 10 and 200.
                            ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", MinimumValue, MaximumValue);
                            break;
                        }

                        // Validity is reset only when both checks pass, clearing any error left by
                        // an earlier change.
                        IsValid = true;
                        ValidationError = null;
                        break;
                    }
            }
        }

        #endregion // Protected interface

        #region Private methods

        /// <summary>
        /// Both limits are inclusive: with limits 10 and 200, values 10 and 200 pass while 9 and
        /// 201 fail. If the minimum exceeds the maximum, no value passes.
        /// </summary>
        private bool ValidateWithValueRange()
        {
            Comparer<byte> comp = Comparer<byte>.Default;

            if (comp.Compare(Value, MinimumValue) >= 0 && comp.Compare(Value, MaximumValue) <= 0)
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

        #endregion // Private methods

        #region IByteParameter implementation

        public byte Value
        {
            get { return GetInternalValue<byte>((ushort)ParameterProperty.Value); }
            set { SetInternalValue((ushort)ParameterProperty.Value, value); }
        }

        public byte DefaultValue
        {
            get { return GetInternalValue<byte>((ushort)ParameterProperty.DefaultValue); }
            set { SetInternalValue((ushort)ParameterProperty.DefaultValue, value); }
        }

        /// <summary>
        /// Untyped access for callers that handle parameters without knowing the value type.
        /// </summary>
        public object GetValue()
        {
            return GetInternalValue<object>((ushort)ParameterProperty.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue((ushort)ParameterProperty.Value, value);
        }

        // Online Properties:
        public bool IsReadable
        {
            get { return GetInternalValue<bool>((ushort)ParameterProperty.IsReadable); }
            set { SetInternalValue((ushort)ParameterProperty.IsReadable, value); }
        }

        public bool IsWriteable
        {
            get { return GetInternalValue<bool>((ushort)ParameterProperty.IsWriteable); }
            set { SetInternalValue((ushort)ParameterProperty.IsWriteable, value); }
        }

        public bool IsInsecure
        {
            get { return GetInternalValue<bool>((ushort)ParameterProperty.IsInsecure); }
            set { SetInternalValue((ushort)ParameterProperty.IsInsecure, value); }
        }

        public bool IsDynamic
        {
            get { return GetInternalValue<bool>((ushort)ParameterProperty.IsDynamic); }
            // IsDynamic is set through SetValueByConstant with true as the third argument, unlike
            // the other flags, which use SetInternalValue.
            set { SetValueByConstant((ushort)ParameterProperty.IsDynamic, value, true); }
        }

        public string ErrorInfo
        {
            get { return GetInternalValue<string>((ushort)ParameterProperty.ErrorInformation); }
            set { SetInternalValue((ushort)ParameterProperty.ErrorInformation, value); }
        }

        public byte MinimumValue
        {
            get { return GetInternalValue<byte>((ushort)ParameterProperty.MinimumValue); }
            set { SetInternalValue((ushort)ParameterProperty.MinimumValue, value); }
        }

        public byte MaximumValue
        {
            get { return GetInternalValue<byte>((ushort)ParameterProperty.MaximumValue); }
            set { SetInternalValue((ushort)ParameterProperty.MaximumValue, value); }
        }

        #endregion // IByteParameter implementation
    }
}
