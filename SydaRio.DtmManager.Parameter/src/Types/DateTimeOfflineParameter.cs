/*
 * Stores a DateTime value, its default and an inclusive minimum and maximum in the base class's
 * property store, keyed by PropertyIds, and checks the value against an optional list of allowed
 * values and against that range. CollectPropertyData and ApplyPropertyData turn the four DateTime
 * properties into 8-byte entries and back, each after the base class has handled its own entries.
 * When ValidateInternal gets an id that can change the result, it reruns both checks and sets
 * IsValid and ValidationError.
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
    public class DateTimeOfflineParameter : DiscreteValueTypeParameter<DateTime>, IDateTimeOfflineParameter
    {
        #region Construction

        /// <summary>
        /// valueSource goes unchanged to the base constructor, and this class declares no fields,
        /// so all of its state lives in the inherited property store.
        /// </summary>
        public DateTimeOfflineParameter(ValueSource valueSource)
            : base(valueSource)
        {

        }

        #endregion // Construction

        #region Protected interface

        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            // Base entries go in first and these four follow. ApplyPropertyData finds entries by
            // id, not by position, so this order does not matter when reading them back.
            base.CollectPropertyData(propertyData);
            // DateTime.ToBinary packs the ticks and the DateTimeKind into one Int64, so
            // DateTime.FromBinary can restore the Kind. BitConverter.GetBytes then gives 8 bytes
            // in this machine's byte order.
            propertyData.Add(new PropertyData((ushort)PropertyIds.Value, BitConverter.GetBytes(Value.ToBinary())));
            propertyData.Add(new PropertyData((ushort)PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue.ToBinary())));
            propertyData.Add(new PropertyData((ushort)PropertyIds.MinimumValue, BitConverter.GetBytes(MinimumValue.ToBinary())));
            propertyData.Add(new PropertyData((ushort)PropertyIds.MaximumValue, BitConverter.GetBytes(MaximumValue.ToBinary())));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            // FirstOrDefault returns null when the id is absent, and that property then keeps its
            // current value. If an id appears more than once, only the first entry is used.
            var pd = propertyData.FirstOrDefault(it => it.PropertyId == (ushort)PropertyIds.Value);
            if (pd != null)
            {
                // BitConverter.ToInt64 reads bytes 0 to 7 in this machine's byte order. If Data
                // has fewer than 8 bytes, it throws ArgumentException.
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
        /// Validation runs only for changes to the value, the allowed list, the limits or
        /// Active, or for a full check via PropertyIds.All.
        /// </summary>
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

            // Any id not listed below leaves IsValid and ValidationError exactly as they were.
            switch (propertyId)
            {
                case (ushort)PropertyIds.All:
                case (ushort)PropertyIds.Value:
                case (ushort)PropertyIds.DistinctValues:
                case (ushort)PropertyIds.MinimumValue:
                case (ushort)PropertyIds.MaximumValue:
                case (ushort)PropertyIds.Active:
                    {
                        // The allowed-list check runs first. If both checks would fail, only the
                        // discrete-value error is reported, because break skips the range check.
                        if (ValidateWithAllowableDiscreteValues() == false)
                        {
                            IsValid = false;
                            ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
                            break;
                        }

                        if (ValidateWithValueRange() == false)
                        {
                            IsValid = false;
                            // The current MinimumValue and MaximumValue are passed with the
                            // resource key as arguments for the message.
                            ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", MinimumValue, MaximumValue);
                            break;
                        }

                        // The parameter is marked valid and the previous error is cleared only
                        // when both checks pass.
                        IsValid = true;
                        ValidationError = null;
                        break;
                    }
            }
        }

        #endregion // Protected interface

        #region Private methods

        /// <summary>
        /// Both bounds are inclusive. With MinimumValue at 100 ticks and MaximumValue at 200 ticks,
        /// a Value of 200 passes and 201 fails. DateTime comparison uses ticks only and ignores
        /// Kind. If MinimumValue is later than MaximumValue, no Value passes.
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

        private bool ValidateWithAllowableDiscreteValues()
        {
            // IsValidDiscreteValue returns true when no allowed list is set, so this check only
            // restricts values once DistinctValues has entries.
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
            // Each property reads and writes the base store under its own PropertyIds key, so the
            // serialization and validation code above sees the same values.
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
            // This reads the same Value entry as an object. SetValue passes its argument on
            // without a type check here.
            return GetInternalValue<object>((ushort)PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue((ushort)PropertyIds.Value, value);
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
