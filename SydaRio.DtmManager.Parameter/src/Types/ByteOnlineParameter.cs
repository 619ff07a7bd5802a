/*
 * Stores every property through the base class's property-id store. CollectPropertyData and
 * ApplyPropertyData persist the four byte values (value, default and both limits) as one-byte
 * payloads. ValidateInternal reruns on relevant changes and applies two tests in order: the
 * allowed-value test, then the inclusive range test. The first failing test sets IsValid to false
 * with its own error, and a value that passes both clears the error.
 */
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
    /// Byte parameter for device-connected use: a value with default, inclusive limits and an
    /// optional list of allowed values, plus read/write flags and error info from the device.
    /// </summary>
    public partial class ByteOnlineParameter : DiscreteValueTypeParameter<byte>, IByteOnlineParameter
    {
        #region Construction

        public ByteOnlineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        #endregion // Construction

        #region IByteParameter implementation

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

        // Online Properties:
        public bool IsReadable
        {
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

        /// <summary>
        /// This is the one setter that goes through SetValueByConstant, with a true argument,
        /// rather than SetInternalValue, so the flag is stored under that method's rules.
        /// </summary>
        public bool IsDynamic
        {
            get { return GetInternalValue<bool>(PropertyIds.IsDynamic); }
            set { SetValueByConstant(PropertyIds.IsDynamic, value, true); }
        }

        public string ErrorInfo
        {
            get { return GetInternalValue<string>(PropertyIds.ErrorInfo); }
            set { SetInternalValue(PropertyIds.ErrorInfo, value); }
        }

        public byte MinimumValue
        {
            // ReSharper disable once RedundantNameQualifier
            get { return GetInternalValue<Byte>(PropertyIds.MinimumValue); }
            set { SetInternalValue(PropertyIds.MinimumValue, value); }
        }

        public byte MaximumValue
        {
            // ReSharper disable once RedundantNameQualifier
            get { return GetInternalValue<Byte>(PropertyIds.MaximumValue); }
            set { SetInternalValue(PropertyIds.MaximumValue, value); }
        }

        #endregion // IByteParameter implementation

        #region Protected interface

        /// <summary>
        /// Each byte becomes a one-element array, so every payload here is one byte long. The
        /// online flags and ErrorInfo are not written by this override.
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
        /// Only Data[0] is read from each payload, so extra bytes are ignored and an empty payload
        /// makes the indexer throw. FirstOrDefault applies the first entry per id and leaves absent
        /// ids unchanged.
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
        /// Only changes that can affect the value's validity rerun the check; PropertyIds.All
        /// runs it as a full validation.
        /// </summary>
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

            // A change to DefaultValue also re-checks them, but it still tests Value.
            switch (propertyId)
            {
                case PropertyIds.All:
                case PropertyIds.Value:
                case PropertyIds.DefaultValue:
                case PropertyIds.MaximumValue:
                case PropertyIds.MinimumValue:
                case PropertyIds.DistinctValues:
                case PropertyIds.Active:
                    {
                        // Checked before the range, so a value that fails both tests reports the
                        // discrete-value error rather than the range error.
                        if (ValidateWithAllowableDiscreteValues() == false)
                        {
                            IsValid = false;
                            ValidationError = new ResourceToken(ResourceToken.ParameterCoreModule, "Validation_InvalidDiscreteValue");
                            break;
                        }

                        // The error carries the bounds, so the message can name the allowed range,
                        // e.g. 10 and 200.
                        if (ValidateWithValueRange() == false)
                        {
                            IsValid = false;
                            ValidationError = new ResourceToken(ResourceToken.ParameterCoreModule, "Validation_ValueOutOfRange",
                                MinimumValue, MaximumValue);
                            break;
                        }

                        // Reached only when both tests pass, which clears any error left by an
                        // earlier failing run.
                        IsValid = true;
                        ValidationError = null;
                        break;
                    }
            }
        }

        #endregion // Protected interface

        #region Private methods

        /// <summary>
        /// The range check is inclusive at both ends, so a value equal to MinimumValue or
        /// MaximumValue passes: with limits 10 and 200, values 10 and 200 pass while 9 and 201
        /// fail. When the minimum is greater than the maximum, nothing passes.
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
        /// Defers to the base class's IsValidDiscreteValue for the current Value. No
        /// SupportDiscreteValue check runs before it, unlike the array parameter types.
        /// </summary>
        private bool ValidateWithAllowableDiscreteValues()
        {
            if (IsValidDiscreteValue(Value))
                return true;

            return false;
        }

        #endregion // Private methods
    }
}
