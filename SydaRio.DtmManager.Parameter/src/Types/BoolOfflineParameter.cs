/*
 * Holds a boolean parameter for offline use, with current and default values and resource labels
 * for the true and false states, all kept in the base class's property-id store. Only the two
 * boolean values are persisted here, each as the one-byte form produced by BitConverter. There is
 * no discrete-value or range validation, because the class derives from
 * ParameterWithBaseProperties and does not override ValidateInternal.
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
    /// Represents an offline parameter with a boolean value.
    /// </summary>
    public class BoolOfflineParameter : ParameterWithBaseProperties, IBoolOfflineParameter
    {
        public BoolOfflineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        public bool Value
        {
            get { return GetInternalValue<bool>(PropertyIds.Value); }
            set { SetInternalValue(PropertyIds.Value, value); }
        }

        public bool DefaultValue
        {
            get { return GetInternalValue<bool>(PropertyIds.DefaultValue); }
            set { SetInternalValue(PropertyIds.DefaultValue, value); }
        }

        public ResourceToken LabelForTrue
        {
            get { return GetInternalValue<ResourceToken>(PropertyIds.LabelForTrue); }
            set { SetInternalValue(PropertyIds.LabelForTrue, value); }
        }

        public ResourceToken LabelForFalse
        {
            get { return GetInternalValue<ResourceToken>(PropertyIds.LabelForFalse); }
            set { SetInternalValue(PropertyIds.LabelForFalse, value); }
        }

        public object GetValue()
        {
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue(PropertyIds.Value, value);
        }

        /// <summary>
        /// BitConverter.GetBytes turns a bool into a single byte, 1 for true and 0 for false. The
        /// two labels are not written by this override.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            propertyData.Add(new PropertyData(PropertyIds.Value, BitConverter.GetBytes(Value)));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue)));
        }

        /// <summary>
        /// Only byte 0 of each payload is read, and BitConverter.ToBoolean treats any non-zero byte
        /// as true, so a stored 2 reads back as true. An absent id leaves that value unchanged.
        /// </summary>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            PropertyData value = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if (value != null)
                Value = BitConverter.ToBoolean(value.Data, 0);

            PropertyData defaultValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.DefaultValue);
            if (defaultValue != null)
                DefaultValue = BitConverter.ToBoolean(defaultValue.Data, 0);
        }
    }
}
