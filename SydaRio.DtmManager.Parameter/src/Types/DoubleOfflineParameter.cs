using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Rules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// Represents a parameter of type <see cref="System.Double"/> having an offline value.
    /// </summary>
    /// <remarks>
    /// A double-precision floating-point number is a 64-bit IEEE 754 double precision floating point 
    /// number which has the following range of values:
    /// Approximately ±5.0 × 10−324 to ±1.8 × 10308
    /// </remarks>
    public class DoubleOfflineParameter : DiscreteValueTypeParameter<double>, IDoubleOfflineParameter
    {
        /// <summary>
        /// Specifies the precision of the check whether two double values are equal.
        /// </summary>
        private const double DoublePrecision = 1e-16;

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleOfflineParameter"/> class.
        /// </summary>
        /// <param name="valueSource">The value source.</param>
        public DoubleOfflineParameter(ValueSource valueSource) : base(valueSource)
        {
        }

        /// <summary>
        /// Gets or sets the value of the parameter.
        /// Only allowed values are set (see <see cref="ValueTypeParameter{T}.DistinctValues"/> and <see cref="AllowNaN"/>, 
        /// <see cref="AllowNegativeInfinity"/> and <see cref="AllowPositiveInfinity"/>).
        /// </summary>
        public double Value
        {
            // Reads the stored value with no range or allowed-value check; validity is reported
            // through IsValid and ValidationError instead.
            get { return GetInternalValue<double>((ushort)PropertyIds.Value); }
            set
            {
                SetInternalValue((ushort)PropertyIds.Value, value);
            }
        }

        /// <summary>
        /// Gets or sets the default (recommended) value of the parameter.
        /// </summary>
        public double DefaultValue
        {
            get { return GetInternalValue<double>((ushort)PropertyIds.DefaultValue); }
            set { SetInternalValue((ushort)PropertyIds.DefaultValue, value); }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns></returns>
        public object GetValue()
        {
            return GetInternalValue<object>((ushort)PropertyIds.Value);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetValue(object value)
        {
            SetInternalValue<object>((ushort)PropertyIds.Value, value);
        }

        /// <summary>
        /// Gets or sets the minimum allowed value of the <see cref="IDoubleOfflineParameter.Value"/> property.
        /// </summary>
        public double MinimumValue
        {
            get { return GetInternalValue<double>((ushort)PropertyIds.MinimumValue); }
            set { SetInternalValue((ushort)PropertyIds.MinimumValue, value); }
        }

        /// <summary>
        /// Gets or sets the maximum allowed value of the <see cref="IDoubleOfflineParameter.Value"/> property.
        /// </summary>
        public double MaximumValue
        {
            get { return GetInternalValue<double>((ushort)PropertyIds.MaximumValue); }
            set { SetInternalValue((ushort)PropertyIds.MaximumValue, value); }
        }

        /// <summary>
        /// Gets or sets the format specification that is used to format <see cref="IDoubleOfflineParameter.Value"/> property for presentation.
        /// </summary>
        public string DisplayFormat
        {
            get { return GetInternalValue<string>((ushort)PropertyIds.DisplayFormat); }
            set { SetValueByConstant((ushort)PropertyIds.DisplayFormat, value, true); }
        }

        /// <summary>
        /// Gets or sets the format specification that is used to format <see cref="IDoubleOfflineParameter.Value"/> property for editing.
        /// </summary>
        public string EditFormat
        {
            get { return GetInternalValue<string>((ushort)PropertyIds.EditFormat); }
            set { SetValueByConstant((ushort)PropertyIds.EditFormat, value, true); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is it allowable to set <see cref="IDoubleOfflineParameter.Value"/> property depending on <see cref="double.IsNaN"/> result.
        /// </summary>
        public bool AllowNaN
        {
            get { return GetInternalValue<bool>((ushort)PropertyIds.AllowNaN); }
            set { SetValueByConstant((ushort)PropertyIds.AllowNaN, value, true); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is it allowable to set <see cref="IDoubleOfflineParameter.Value"/> property depending on <see cref="double.IsNegativeInfinity"/> result.
        /// </summary>
        public bool AllowNegativeInfinity
        {
            get { return GetInternalValue<bool>((ushort)PropertyIds.AllowNegativeInfinity); }
            set { SetValueByConstant((ushort)PropertyIds.AllowNegativeInfinity, value, true); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether is it allowable to set <see cref="IDoubleOfflineParameter.Value"/> property depending on <see cref="double.IsPositiveInfinity"/> result.
        /// </summary>
        public bool AllowPositiveInfinity
        {
            get { return GetInternalValue<bool>((ushort)PropertyIds.AllowPositiveInfinity); }
            set { SetValueByConstant((ushort)PropertyIds.AllowPositiveInfinity, value, true); }
        }

        /// <summary>
        /// Gets or sets the number of decimal digits that are to the right of the decimal point 
        /// when <see cref="IDoubleOfflineParameter.Value"/> property values are expressed as decimal numbers.
        /// </summary>
        public short Precision
        {
            get { return GetInternalValue<short>((ushort)PropertyIds.Precision); }
            set { SetValueByConstant((ushort)PropertyIds.Precision, value, true); }
        }

        /// <summary>
        /// Takes all available property ids from IParameter and assigns them to a list.
        /// The current property values will be added to a PropertyData object and written to the list.
        /// </summary>
        /// <param name="propertyData"></param>
        protected override void CollectPropertyData(List<Serialization.PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            // Each double takes 8 bytes, each bool 1 byte and the short 2 bytes, all in the
            // machine's byte order as BitConverter writes them; ApplyPropertyData must read them
            // back with the same widths.
            propertyData.Add(new Serialization.PropertyData((ushort)PropertyIds.Value, BitConverter.GetBytes(Value)));
            propertyData.Add(new Serialization.PropertyData((ushort)PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue)));
            propertyData.Add(new Serialization.PropertyData((ushort)PropertyIds.MinimumValue, BitConverter.GetBytes(MinimumValue)));
            propertyData.Add(new Serialization.PropertyData((ushort)PropertyIds.MaximumValue, BitConverter.GetBytes(MaximumValue)));
            propertyData.Add(new Serialization.PropertyData((ushort)PropertyIds.AllowNaN, BitConverter.GetBytes(AllowNaN)));
            propertyData.Add(new Serialization.PropertyData((ushort)PropertyIds.AllowNegativeInfinity, BitConverter.GetBytes(AllowNegativeInfinity)));
            propertyData.Add(new Serialization.PropertyData((ushort)PropertyIds.AllowPositiveInfinity, BitConverter.GetBytes(AllowPositiveInfinity)));
            propertyData.Add(new Serialization.PropertyData((ushort)PropertyIds.Precision, BitConverter.GetBytes(Precision)));
        }

        /// <summary>
        /// Takes a list of PropertyData objects and tries to assign their binary content to the properties of the IDataobject.
        /// </summary>
        /// <param name="propertyData"></param>
        protected override void ApplyPropertyData(List<Serialization.PropertyData> propertyData)
        {
            // The base properties are applied first, so the values below are set on top of
            // whatever the base has already restored.
            base.ApplyPropertyData(propertyData);

            // FirstOrDefault means a missing id leaves the property unchanged, and if an id
            // appears twice only the first entry is used.
            Serialization.PropertyData value = propertyData.FirstOrDefault(it => it.PropertyId == (int)PropertyIds.Value);
            if (value != null) Value = BitConverter.ToDouble(value.Data, 0);

            Serialization.PropertyData defaultValue = propertyData.FirstOrDefault(it => it.PropertyId == (int)PropertyIds.DefaultValue);
            if (defaultValue != null) DefaultValue = BitConverter.ToDouble(defaultValue.Data, 0);

            Serialization.PropertyData minimumValue = propertyData.FirstOrDefault(it => it.PropertyId == (int)PropertyIds.MinimumValue);
            if (minimumValue != null) MinimumValue = BitConverter.ToDouble(minimumValue.Data, 0);

            Serialization.PropertyData maximumValue = propertyData.FirstOrDefault(it => it.PropertyId == (int)PropertyIds.MaximumValue);
            if (maximumValue != null) MaximumValue = BitConverter.ToDouble(maximumValue.Data, 0);

            Serialization.PropertyData allowNan = propertyData.FirstOrDefault(it => it.PropertyId == (int)PropertyIds.AllowNaN);
            if (allowNan != null) AllowNaN = BitConverter.ToBoolean(allowNan.Data, 0);

            Serialization.PropertyData allowNeg = propertyData.FirstOrDefault(it => it.PropertyId == (int)PropertyIds.AllowPositiveInfinity);
            if (allowNeg != null) AllowPositiveInfinity = BitConverter.ToBoolean(allowNeg.Data, 0);

            Serialization.PropertyData allowPos = propertyData.FirstOrDefault(it => it.PropertyId == (int)PropertyIds.AllowNegativeInfinity);
            if (allowPos != null) AllowNegativeInfinity = BitConverter.ToBoolean(allowPos.Data, 0);

            Serialization.PropertyData precision = propertyData.FirstOrDefault(it => it.PropertyId == (int)PropertyIds.Precision);
            if (precision != null) Precision = BitConverter.ToInt16(precision.Data, 0);
        }

        /// <summary>
        /// Validates the specified property.
        /// </summary>
        /// <param name="propertyId">The property id.</param>
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

            // Only the listed ids trigger this value check; any other id keeps whatever IsValid
            // and ValidationError the base validation left. All (id 0) is included so that a general
            // revalidation also runs it.
            switch (propertyId)
            {
                case PropertyIds.All:
                case PropertyIds.Value:
                case PropertyIds.MaximumValue:
                case PropertyIds.MinimumValue:
                case PropertyIds.AllowNaN:
                case PropertyIds.AllowPositiveInfinity:
                case PropertyIds.AllowNegativeInfinity:
                case PropertyIds.DistinctValues:
                case PropertyIds.Active:
                    // Order matters: the first check that recognises the value decides the result
                    // and the later checks are skipped. So an allowed NaN or infinity is valid
                    // even outside the range, and once distinct values are supported they replace
                    // the range check entirely.
                    bool validationResult = ValidateNaN();
                    if (!validationResult)
                        validationResult = ValidateNegativeInfinity();

                    if (!validationResult)
                        validationResult = ValidatePositiveInfinity();

                    if (!validationResult)
                        validationResult = ValidateWithAllowableDiscreteValues();

                    if (!validationResult)
                        ValidateWithValueRange();
                    break;
            }
        }

        /// <summary>
        /// Determines whether the specified <see paramref="value"/> belongs to <see cref="ValueTypeParameter{T}.DistinctValues"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// 	<c>true</c> if the specified value is a distinct value; otherwise, <c>false</c>.
        /// </returns>
        protected override bool IsValidDiscreteValue(double value)
        {
            // With no distinct values in use, every value counts as allowed.
            if (!SupportDiscreteValue())
                return true;
            // The tolerance is absolute, not relative, so for numbers of magnitude 1 or more this
            // is in effect exact equality. For example, 1.0 and 1.0 + 2.2e-16 differ by more than
            // 1e-16 and do not match. A NaN entry never matches, because a comparison with NaN is
            // always false.
            return DistinctValues.Any(distinctValue => Math.Abs(distinctValue.Value - value) < DoublePrecision);
        }

        /// <summary>
        /// Validates with <see cref="AllowNaN"/> value.
        /// </summary>
        /// <returns></returns>
        private bool ValidateNaN()
        {
            // Returns true whenever Value is NaN, whether it was accepted or rejected, so that no
            // later check overwrites the result.
            if (double.IsNaN(Value))
            {
                if (AllowNaN)
                {
                    IsValid = true;
                    ValidationError = null;
                }
                else
                {
                    IsValid = false;
                    ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_NaNNotAllowed");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Validates with <see cref="AllowNegativeInfinity"/> value.
        /// </summary>
        /// <returns></returns>
        private bool ValidateNegativeInfinity()
        {
            // Returns true for negative infinity alone; positive infinity is handled by the next
            // check.
            if (double.IsNegativeInfinity(Value))
            {
                if (AllowNegativeInfinity)
                {
                    IsValid = true;
                    ValidationError = null;
                }
                else
                {
                    IsValid = false;
                    ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_NegativeInfinityNotAllowed");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Validates with <see cref="AllowPositiveInfinity"/> value.
        /// </summary>
        /// <returns></returns>
        private bool ValidatePositiveInfinity()
        {
            // Returns true for positive infinity alone, ending the validation chain.
            if (double.IsPositiveInfinity(Value))
            {
                if (AllowPositiveInfinity)
                {
                    IsValid = true;
                    ValidationError = null;
                }
                else
                {
                    IsValid = false;
                    ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_PositiveInfinityNotAllowed");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Validates using value estimation with the whole range [<see cref="MinimumValue"/>; <see cref="MaximumValue"/>].
        /// </summary>
        private void ValidateWithValueRange()
        {
            Comparer<double> comparer = Comparer<double>.Default;
            // Both ends of the range are inclusive. With MinimumValue 0 and MaximumValue 10, the
            // value 10 is valid and 10.5 is out of range. NaN never reaches this point because
            // ValidateNaN has already handled it.
            if (comparer.Compare(Value, MinimumValue) >= 0 && comparer.Compare(Value, MaximumValue) <= 0)
            {
                IsValid = true;
                ValidationError = null;
            }
            else
            {
                IsValid = false;
                // The limits are passed as format arguments so that the localized message can show
                // the allowed range.
                ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", new object[] { MinimumValue, MaximumValue });
            }
        }

        /// <summary>
        /// Validates using values of <see cref="ValueTypeParameter{T}.DistinctValues"/>.
        /// </summary>
        /// <returns></returns>
        private bool ValidateWithAllowableDiscreteValues()
        {
            // Returns false only when discrete values are not supported, which lets the range
            // check run instead.
            if (SupportDiscreteValue())
            {
                if (IsValidDiscreteValue(Value))
                {
                    IsValid = true;
                    ValidationError = null;
                }
                else
                {
                    IsValid = false;
                    ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
                }
                return true;
            }
            return false;
        }
    }
}
