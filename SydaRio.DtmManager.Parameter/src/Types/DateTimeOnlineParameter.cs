/*
 * Holds a DateTime parameter with a default and an inclusive minimum and maximum, plus readable,
 * writeable, insecure and dynamic flags and an error text. Every property is read and written
 * through the base property store under its PropertyIds key. Only the four DateTime properties are
 * turned into 8-byte entries in CollectPropertyData and read back in ApplyPropertyData; the flags
 * and ErrorInfo are not added by these overrides. ValidateInternal reruns the allowed-list check
 * and then the range check when an affecting id arrives, and records the outcome in IsValid and
 * ValidationError.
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
    public class DateTimeOnlineParameter : DiscreteValueTypeParameter<DateTime>, IDateTimeOnlineParameter
    {
        #region Construction

        /// <summary>
        /// valueSource is only forwarded to the base constructor, and the class adds no fields of
        /// its own.
        /// </summary>
        public DateTimeOnlineParameter(ValueSource valueSource)
            : base(valueSource)
        {

        }

        #endregion // Construction

        #region Protected interface

        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            // The base class writes its entries first and these four are appended. Reading looks
            // entries up by id, so their position in the list has no effect.
            base.CollectPropertyData(propertyData);
            // ToBinary keeps both ticks and DateTimeKind in a single Int64, which GetBytes turns
            // into 8 bytes in this machine's byte order. FromBinary reverses this in
            // ApplyPropertyData.
            propertyData.Add(new PropertyData((ushort)PropertyIds.Value, BitConverter.GetBytes(Value.ToBinary())));
            propertyData.Add(new PropertyData((ushort)PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue.ToBinary())));
            propertyData.Add(new PropertyData((ushort)PropertyIds.MinimumValue, BitConverter.GetBytes(MinimumValue.ToBinary())));
            propertyData.Add(new PropertyData((ushort)PropertyIds.MaximumValue, BitConverter.GetBytes(MaximumValue.ToBinary())));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            // If an id is missing from the list, that property keeps its current value. If an id
            // is present twice, the first entry wins.
            var pd = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.Value);
            if (pd != null)
            {
                // The first 8 bytes of Data are read as an Int64. A shorter array makes
                // BitConverter.ToInt64 throw ArgumentException.
                Value = DateTime.FromBinary(BitConverter.ToInt64(pd.Data, 0));
            }
            pd = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.DefaultValue);
            if (pd != null)
            {
                DefaultValue = DateTime.FromBinary(BitConverter.ToInt64(pd.Data, 0));
            }
            pd = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.MinimumValue);
            if (pd != null)
            {
                MinimumValue = DateTime.FromBinary(BitConverter.ToInt64(pd.Data, 0));
            }
            pd = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.MaximumValue);
            if (pd != null)
            {
                MaximumValue = DateTime.FromBinary(BitConverter.ToInt64(pd.Data, 0));
            }
        }

        /// <summary>
        /// Only properties that can change the outcome trigger the check; PropertyIds.All
        /// requests a full validation.
        /// </summary>
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

            // If propertyId is not one of the listed ids, validation state is left untouched.
            switch (propertyId)
            {
                case (ushort)PropertyIds.All:
                case (ushort)PropertyIds.Value:
                case (ushort)PropertyIds.DistinctValues:
                case (ushort)PropertyIds.MinimumValue:
                case (ushort)PropertyIds.MaximumValue:
                case (ushort)PropertyIds.Active:
                    {
                        // Membership in the allowed list is tested before the range. A value that
                        // fails both checks therefore reports only the discrete-value error.
                        if (ValidateWithAllowableDiscreteValues() == false)
                        {
                            IsValid = false;
                            ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
                            break;
                        }

                        if (ValidateWithValueRange() == false)
                        {
                            IsValid = false;
                            // The current bounds are passed into the message token. Changing
                            // MinimumValue or MaximumValue later does not update a token that has
                            // already been created.
                            ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", MinimumValue, MaximumValue);
                            break;
                        }

                        // This point is reached only after both checks pass. It clears any earlier
                        // error.
                        IsValid = true;
                        ValidationError = null;
                        break;
                    }
            }
        }

        #endregion // Protected interface

        #region Private methods

        /// <summary>
        /// Both bounds are inclusive. For example, with bounds of 100 and 200 ticks, a Value of 100
        /// passes and 99 fails. The comparison looks at ticks only, not Kind. A MinimumValue later
        /// than MaximumValue makes every Value fail.
        /// </summary>
        private bool ValidateWithValueRange()
        {
            Comparer<DateTime> comp = Comparer<DateTime>.Default;

            if (comp.Compare(Value, MinimumValue) >= 0 && comp.Compare(Value, MaximumValue) <= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This returns true whenever no allowed list is set, because IsValidDiscreteValue treats
        /// an absent or empty list as accepting any value.
        /// </summary>
        private bool ValidateWithAllowableDiscreteValues()
        {
            if (IsValidDiscreteValue(Value))
            {
                return true;
            }

            return false;
        }

        #endregion // Private methods

        #region IDateTimeParameter implementation

        public DateTime Value
        {
            // Value, DefaultValue and the bounds each map to one PropertyIds key in the base
            // store.
            get { return GetInternalValue<DateTime>((ushort)PropertyIds.Value); }
            set { SetInternalValue((ushort)PropertyIds.Value, value); }
        }

        public DateTime DefaultValue
        {
            get { return GetInternalValue<DateTime>((ushort)PropertyIds.DefaultValue); }
            set { SetInternalValue((ushort)PropertyIds.DefaultValue, value); }
        }

        public object GetValue()
        {
            // This returns the same stored Value as an object. SetValue writes its argument to
            // that key without a type check here.
            return GetInternalValue<object>((ushort)PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue((ushort)PropertyIds.Value, value);
        }

        // Online Properties:

        public bool IsReadable
        {
            get { return GetInternalValue<bool>((ushort)PropertyIds.IsReadable); }
            set { SetInternalValue((ushort)PropertyIds.IsReadable, value); }
        }

        public bool IsWriteable
        {
            get { return GetInternalValue<bool>((ushort)PropertyIds.IsWriteable); }
            set { SetInternalValue((ushort)PropertyIds.IsWriteable, value); }
        }

        public bool IsInsecure
        {
            get { return GetInternalValue<bool>((ushort)PropertyIds.IsInsecure); }
            set { SetInternalValue((ushort)PropertyIds.IsInsecure, value); }
        }

        public bool IsDynamic
        {
            get { return GetInternalValue<bool>((ushort)PropertyIds.IsDynamic); }
            // Unlike the other setters, IsDynamic is written through SetValueByConstant, with true
            // as the third argument.
            set { SetValueByConstant((ushort)PropertyIds.IsDynamic, value, true); }
        }

        public string ErrorInfo
        {
            // ErrorInfo is stored like the flags and plays no part in ValidateInternal above.
            get { return GetInternalValue<string>((ushort)PropertyIds.ErrorInfo); }
            set { SetInternalValue((ushort)PropertyIds.ErrorInfo, value); }
        }

        public DateTime MinimumValue
        {
            get { return GetInternalValue<DateTime>((ushort)PropertyIds.MinimumValue); }
            set { SetInternalValue((ushort)PropertyIds.MinimumValue, value); }
        }

        public DateTime MaximumValue
        {
            get { return GetInternalValue<DateTime>((ushort)PropertyIds.MaximumValue); }
            set { SetInternalValue((ushort)PropertyIds.MaximumValue, value); }
        }

        #endregion // IDateTimeParameter implementation
    }
}
