/*
 * Holds a single-precision value along with its default, inclusive minimum and maximum, display
 * and edit formats, NaN and infinity permissions and a precision, all kept in the base property
 * store by id. CollectPropertyData and ApplyPropertyData convert the numeric and flag properties
 * to BitConverter bytes and back, after the base class has handled its own. ValidateInternal
 * decides validity through a chain in which the first check that applies wins. The order is NaN,
 * then negative infinity, then positive infinity, then the discrete value list from
 * DiscreteValueTypeParameter, and only if none of these applies, the range check.
 */
using System;
using System.Collections.Generic;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;
using System.Linq;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// Represents a float offline parameter
    /// </summary>
    public class FloatOfflineParameter : DiscreteValueTypeParameter<float>, IFloatOfflineParameter
    {
        #region Constructors

        public FloatOfflineParameter(ValueSource valueSource)
            : base(valueSource)
        { }

        #endregion Constructors

        #region Operations

        #region IFloatOfflineParameter

        public float Value
        {
            get
            {
                return GetInternalValue<float>(PropertyIds.Value);
            }
            set
            {
                SetInternalValue<float>(PropertyIds.Value, value);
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
                SetInternalValue<float>(PropertyIds.DefaultValue, value);
            }
        }

        public object GetValue()
        {
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue<object>(PropertyIds.Value, value);
        }

        #endregion IFloatOfflineParameter

        #region IMinMaxProperties<float>

        public float MinimumValue
        {
            get
            {
                return GetInternalValue<float>(PropertyIds.MinimumValue);
            }
            set
            {
                SetInternalValue<float>(PropertyIds.MinimumValue, value);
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
                SetInternalValue<float>(PropertyIds.MaximumValue, value);
            }
        }

        #endregion IMinMaxProperties<float>

        #region IFormatProperties

        public string DisplayFormat
        {
            get
            {
                return GetInternalValue<string>(PropertyIds.DisplayFormat);
            }
            set
            {
                SetValueByConstant<string>(PropertyIds.DisplayFormat, value);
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
                SetValueByConstant<string>(PropertyIds.EditFormat, value);
            }
        }

        #endregion IFormatProperties

        #region IFloatPointTypeProperties

        public bool AllowNaN
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.AllowNaN);
            }
            set
            {
                SetValueByConstant<bool>(PropertyIds.AllowNaN, value);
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
                SetValueByConstant<bool>(PropertyIds.AllowNegativeInfinity, value);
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
                SetValueByConstant<bool>(PropertyIds.AllowPositiveInfinity, value);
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
                SetValueByConstant<short>(PropertyIds.Precision, value);
            }
        }

        #endregion IFloatPointTypeProperties

        /// <summary>
        /// Floats are written as four bytes, the three flags as one byte each and Precision as two
        /// bytes, all in the platform's byte order. The base class's items come first in the list.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            propertyData.Add(new PropertyData(PropertyIds.Value, BitConverter.GetBytes(this.Value)));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, BitConverter.GetBytes(this.DefaultValue)));
            propertyData.Add(new PropertyData(PropertyIds.MinimumValue, BitConverter.GetBytes(this.MinimumValue)));
            propertyData.Add(new PropertyData(PropertyIds.MaximumValue, BitConverter.GetBytes(this.MaximumValue)));
            propertyData.Add(new PropertyData(PropertyIds.AllowNaN, BitConverter.GetBytes(this.AllowNaN)));
            propertyData.Add(new PropertyData(PropertyIds.AllowNegativeInfinity, BitConverter.GetBytes(this.AllowNegativeInfinity)));
            propertyData.Add(new PropertyData(PropertyIds.AllowPositiveInfinity, BitConverter.GetBytes(this.AllowPositiveInfinity)));
            propertyData.Add(new PropertyData(PropertyIds.Precision, BitConverter.GetBytes(this.Precision)));
        }

        /// <summary>
        /// Each id is looked up on its own, so the order of the blocks below doesn't matter, and an
        /// id missing from the list keeps its current value. Only the first item with a given id is
        /// used.
        /// </summary>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            PropertyData item = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if (item != null)
            {
                this.Value = BitConverter.ToSingle(item.Data, 0);
            }

            item = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.DefaultValue);
            if (item != null)
            {
                this.DefaultValue = BitConverter.ToSingle(item.Data, 0);
            }

            item = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MinimumValue);
            if (item != null)
            {
                this.MinimumValue = BitConverter.ToSingle(item.Data, 0);
            }

            item = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MaximumValue);
            if (item != null)
            {
                this.MaximumValue = BitConverter.ToSingle(item.Data, 0);
            }

            item = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.AllowNaN);
            if (item != null)
            {
                // ToBoolean reads one byte and treats any nonzero byte as true.
                this.AllowNaN = BitConverter.ToBoolean(item.Data, 0);
            }

            item = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.AllowPositiveInfinity);
            if (item != null)
            {
                this.AllowPositiveInfinity = BitConverter.ToBoolean(item.Data, 0);
            }

            item = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.AllowNegativeInfinity);
            if (item != null)
            {
                this.AllowNegativeInfinity = BitConverter.ToBoolean(item.Data, 0);
            }

            item = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Precision);
            if (item != null)
            {
                // Reads the value back as a 16-bit integer, matching the two bytes written for the
                // short.
                this.Precision = BitConverter.ToInt16(item.Data, 0);
            }
        }

        /// <summary>
        /// Each helper returns true once it has set IsValid and ValidationError, which stops the
        /// chain. The special values go first because Comparer&lt;float&gt; orders NaN below every
        /// number, so NaN would otherwise fail any range; for example, NaN with AllowNaN set is
        /// valid whatever the bounds are. When discrete values are supported they replace the range
        /// test: with distinct values 1, 2 and 3 and a range of 0 to 10, a Value of 5 is invalid.
        /// Any id that isn't listed keeps the base result.
        /// </summary>
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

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
                    if (!ValidateNaN())
                    {
                        if (!ValidateNegativeInfinity())
                        {
                            if (!ValidatePositiveInfinity())
                            {
                                if (!ValidateWithAllowableDiscreteValues())
                                {
                                    ValidateWithValueRange();
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true when discrete values aren't in use. Otherwise it matches within an absolute
        /// tolerance of 0.000001: a Value of 0.1f matches a stored 0.1000004f, since the gap is
        /// about 4e-7. At magnitudes of 16 and above, adjacent floats lie further apart than the
        /// tolerance, so there only an exact match counts.
        /// </summary>
        protected override bool IsValidDiscreteValue(float value)
        {
            if (!SupportDiscreteValue())
            {
                return true;
            }

            const float FloatPrecision = 0.000001f;
            return DistinctValues.Any(distinctValue => Math.Abs(distinctValue.Value - value) < FloatPrecision);
        }

        /// <summary>
        /// For any value that isn't NaN, returns false without touching the validation state. For
        /// NaN, sets the result from AllowNaN and returns true so the chain stops.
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
                    this.ValidationError = new Globalization.ResourceToken(Globalization.ResourceToken.ParameterCoreModule, "Validation_NaNNotAllowed");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same pattern as ValidateNaN, for negative infinity and
        /// AllowNegativeInfinity.
        /// </summary>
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
                    this.ValidationError = new Globalization.ResourceToken(Globalization.ResourceToken.ParameterCoreModule, "Validation_NegativeInfinityNotAllowed");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same pattern as ValidateNaN, for positive infinity and
        /// AllowPositiveInfinity.
        /// </summary>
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
                    this.ValidationError = new Globalization.ResourceToken(Globalization.ResourceToken.ParameterCoreModule, "Validation_PositiveInfinityNotAllowed");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Both bounds are inclusive: with a minimum of 0 and a maximum of 10, a Value of 10 is
        /// valid and 10.5 fails, with both bounds passed as arguments of the message. If
        /// MinimumValue exceeds MaximumValue, no value passes. Only finite values reach this point,
        /// because the chain handles NaN and both infinities earlier.
        /// </summary>
        private void ValidateWithValueRange()
        {
            Comparer<float> comparer = Comparer<float>.Default;
            if ((comparer.Compare(this.Value, this.MinimumValue) >= 0) &&
                (comparer.Compare(this.Value, this.MaximumValue) <= 0))
            {
                this.IsValid = true;
                this.ValidationError = null;
            }
            else
            {
                this.IsValid = false;
                this.ValidationError = new Globalization.ResourceToken(Globalization.ResourceToken.ParameterCoreModule, "Validation_ValueOutOfRange",
                    new object[2] { this.MinimumValue, this.MaximumValue });
            }
        }

        /// <summary>
        /// Returns false when discrete values aren't supported, which hands the decision to the
        /// range check. Otherwise validity is decided by membership alone, and the range is never
        /// consulted.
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
                    this.ValidationError = new Globalization.ResourceToken(Globalization.ResourceToken.ParameterCoreModule, "Validation_InvalidDiscreteValue");
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion Operations
    }

}
