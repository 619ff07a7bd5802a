/*
 * Holds a boolean parameter for device-connected use. It has current and default values, readable,
 * writeable, insecure and dynamic flags, error text, and resource labels for the two states, all
 * kept in the base class's property-id store. Only the two boolean values are persisted by this
 * class, each as a single byte. Nothing beyond the base validation runs, because there is no
 * ValidateInternal override.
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
    /// Represents an online parameter with a boolean value.
    /// </summary>
    public class BoolOnlineParameter : ParameterWithBaseProperties, IBoolOnlineParameter
    {
        public BoolOnlineParameter(ValueSource valueSource)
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

        public object GetValue()
        {
            return GetInternalValue<object>(PropertyIds.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue(PropertyIds.Value, value);
        }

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
        /// The setter uses SetValueByConstant with a true argument instead of SetInternalValue, so
        /// this flag is stored under that method's rules rather than the plain path.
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

        /// <summary>
        /// Each value becomes one byte, 1 for true and 0 for false. The flags, ErrorInfo and labels
        /// are not written by this override.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            propertyData.Add(new PropertyData(PropertyIds.Value, BitConverter.GetBytes(Value)));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, BitConverter.GetBytes(DefaultValue)));
        }

        /// <summary>
        /// FirstOrDefault picks the first entry for each id, and a missing id leaves the property
        /// unchanged. ToBoolean reads only byte 0 and returns true for any non-zero byte.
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
