/*
 * Keeps an online short parameter in the inherited property store, where every property reads and
 * writes its own PropertyIds entry. Only Value, DefaultValue, MinimumValue and MaximumValue become
 * PropertyData records, each as 2 bytes after the base records, and ApplyPropertyData reads the
 * same ids back with ToInt16. The online flags, ErrorInfo and the formats live only in the store.
 * After the base validation and for value-related ids only, ValidateInternal writes IsValid and
 * ValidationError as a pair: first the discrete error, then the range error, otherwise valid.
 */
namespace SydaRio.DtmManager.Parameter.Types
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Globalization;
    using Interfaces;
    using Interfaces.Base;
    using Serialization;
    using Rules;

    /// <summary>
    /// Online short parameter: the offline fields plus read, write, insecure, dynamic and
    /// error-info state.
    /// </summary>
    public class ShortOnlineParameter : DiscreteValueTypeParameter<short>, IShortOnlineParameter
    {
        /// <summary>
        /// The value source is only handed on to DiscreteValueTypeParameter&lt;short&gt;.
        /// </summary>
        public ShortOnlineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        #region Properties

        /// <summary>
        /// This is the store entry that ValidateInternal checks, whether a caller or
        /// ApplyPropertyData wrote it.
        /// </summary>
        public short Value
        {
            get
            {
                return GetInternalValue<short>(PropertyIds.Value);
            }

            set
            {
                SetInternalValue(PropertyIds.Value, value);
            }
        }

        /// <summary>
        /// The default is serialized but never validated, and changing it does not trigger
        /// revalidation.
        /// </summary>
        public short DefaultValue
        {
            get
            {
                return GetInternalValue<short>(PropertyIds.DefaultValue);
            }

            set
            {
                SetInternalValue(PropertyIds.DefaultValue, value);
            }
        }

        /// <summary>
        /// GetValue and SetValue address the same PropertyIds.Value entry as the typed Value
        /// property, but as object.
        /// </summary>
        public object GetValue()
        {
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue<object>(PropertyIds.Value, value);
        }

        /// <summary>
        /// No other member of this type reads IsReadable, IsWriteable or IsInsecure; they are
        /// neither serialized nor part of validation.
        /// </summary>
        public bool IsReadable
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.IsReadable);
            }

            set
            {
                SetInternalValue(PropertyIds.IsReadable, value);
            }
        }

        public bool IsWriteable
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.IsWriteable);
            }

            set
            {
                SetInternalValue(PropertyIds.IsWriteable, value);
            }
        }

        public bool IsInsecure
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.IsInsecure);
            }

            set
            {
                SetInternalValue(PropertyIds.IsInsecure, value);
            }
        }

        public bool IsDynamic
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.IsDynamic);
            }

            set
            {
                // Set through SetValueByConstant with true, as DisplayFormat and EditFormat are.
                SetValueByConstant(PropertyIds.IsDynamic, value, true);
            }
        }

        /// <summary>
        /// ErrorInfo is separate from ValidationError, and the validation here never writes it.
        /// </summary>
        public string ErrorInfo
        {
            get
            {
                return GetInternalValue<string>(PropertyIds.ErrorInfo);
            }

            set
            {
                SetInternalValue(PropertyIds.ErrorInfo, value);
            }
        }

        /// <summary>
        /// A MinimumValue above MaximumValue leaves no short inside the range, so every value that
        /// passes the discrete check then fails the range check.
        /// </summary>
        public short MinimumValue
        {
            get
            {
                return GetInternalValue<short>(PropertyIds.MinimumValue);
            }

            set
            {
                SetInternalValue(PropertyIds.MinimumValue, value);
            }
        }

        /// <summary>
        /// Example: with MinimumValue 100 and MaximumValue 200, a Value of 150 passes the range and
        /// 201 fails it.
        /// </summary>
        public short MaximumValue
        {
            get
            {
                return GetInternalValue<short>(PropertyIds.MaximumValue);
            }

            set
            {
                SetInternalValue(PropertyIds.MaximumValue, value);
            }
        }

        public string DisplayFormat
        {
            get
            {
                return GetInternalValue<string>(PropertyIds.DisplayFormat);
            }

            // The formats use SetValueByConstant with true rather than SetInternalValue, and
            // CollectPropertyData writes neither of them.
            set
            {
                SetValueByConstant(PropertyIds.DisplayFormat, value, true);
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
                SetValueByConstant(PropertyIds.EditFormat, value, true);
            }
        }

        #endregion Properties

        #region Overridden functionalities

        /// <summary>
        /// Only the value, default and limits are written; the online flags and formats are not
        /// among these records.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            // The base records come first, so these four follow them in the list.
            base.CollectPropertyData(propertyData);

            // Nothing checks for ids already in the list, so collecting twice into one list leaves
            // duplicates, and only the first of each is applied later.
            propertyData.Add(new PropertyData(PropertyIds.Value, BitConverter.GetBytes(Value)));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue)));
            propertyData.Add(new PropertyData(PropertyIds.MinimumValue, BitConverter.GetBytes(MinimumValue)));
            propertyData.Add(new PropertyData(PropertyIds.MaximumValue, BitConverter.GetBytes(MaximumValue)));
        }

        /// <summary>
        /// Each present record must carry at least 2 bytes or ToInt16 throws; absent records leave
        /// values unchanged and duplicates after the first are ignored.
        /// </summary>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            // The base records are applied before these, and Value is set before the limits.
            base.ApplyPropertyData(propertyData);

            var propertyValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if(propertyValue != null)
            {
                // ToInt16 reads bytes 0 and 1 and ignores any further bytes; if it throws, the
                // records after this one are not applied.
                Value = BitConverter.ToInt16(propertyValue.Data, 0);
            }

            var propertyDefaultValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.DefaultValue);
            if(propertyDefaultValue != null)
            {
                DefaultValue = BitConverter.ToInt16(propertyDefaultValue.Data, 0);
            }

            var propertyMinimumValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MinimumValue);
            if (propertyMinimumValue != null)
            {
                MinimumValue = BitConverter.ToInt16(propertyMinimumValue.Data, 0);
            }

            var propertyMaximumValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MaximumValue);
            if (propertyMaximumValue != null)
            {
                MaximumValue = BitConverter.ToInt16(propertyMaximumValue.Data, 0);
            }
        }

        /// <summary>
        /// Revalidates only for the value, the limits, the name, Active or a change of the discrete
        /// set; other properties keep the last result.
        /// </summary>
        protected override void ValidateInternal(ushort propertyId)
        {
            // For the ids below, whatever IsValid and ValidationError the base validation leaves
            // is overwritten by this switch.
            base.ValidateInternal(propertyId);

            switch (propertyId)
            {
                case PropertyIds.All:
                case PropertyIds.Value:
                case PropertyIds.MinimumValue:
                case PropertyIds.MaximumValue:
                case PropertyIds.Active:
                // DefaultValue, the online flags and the formats are not listed, so changing them
                // leaves the last result in place.
                case PropertyIds.DistinctValues:
                    {
                        // The discrete check comes first, so a value failing both checks reports
                        // the discrete error rather than the range.
                        if (!ValidateWithAllowableDiscreteValues())
                        {
                            IsValid = false;
                            ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
                            // Returning here skips the range check and the success assignment, so
                            // the discrete error stays in place.
                            return;
                        }

                        // A value can pass the discrete check yet still fail here, because
                        // discrete values are not exempt from the range.
                        if (!ValidateWithValueRange())
                        {
                            IsValid = false;
                            // Example: with Minimum 0 and Maximum 10, a Value of -1 that passes
                            // the discrete check records this error, with 0 and 10 as its
                            // arguments.
                            ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", this.MinimumValue, this.MaximumValue);;
                            return;
                        }

                        // This point is reached only when both checks pass, and clearing the error
                        // keeps ValidationError null while IsValid is true.
                        IsValid = true;
                        ValidationError = null;
                        break;
                    }
                default:
                    {
                        // do nothing
                        break;
                    }
            }
        }

        #endregion Overridden functionalities

        #region Validation rules
        /// <summary>
        /// Both limits are inclusive; with Minimum equal to Maximum only that single value passes.
        /// </summary>
        private bool ValidateWithValueRange()
        {
            // Comparer<short>.Default orders shorts numerically, so the test is MinimumValue <=
            // Value <= MaximumValue.
            var valueComparer = Comparer<short>.Default;
            if (valueComparer.Compare(this.Value, this.MinimumValue) >= 0 &&
                valueComparer.Compare(this.Value, this.MaximumValue) <= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Delegates to the base IsValidDiscreteValue, which is not overridden in this type.
        /// </summary>
        private bool ValidateWithAllowableDiscreteValues()
        {
            if (IsValidDiscreteValue(this.Value))
            {
                return true;
            }

            return false;
        }
        #endregion Validation rules
    }
}
