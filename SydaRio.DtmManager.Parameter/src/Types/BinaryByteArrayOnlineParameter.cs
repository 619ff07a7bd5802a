/*
 * Holds a byte-array parameter for device-connected use. It has current and default values plus
 * readable, writeable, insecure and dynamic flags and error text, all kept in the base class's
 * property-id store. Both arrays are persisted as raw PropertyData payloads, with no prefix or
 * conversion. Validation checks Value against the allowed discrete values only when the base
 * reports that they are supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Exceptions;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// Represents an online parameter with an array of bytes.
    /// </summary>
    public class BinaryByteArrayOnlineParameter : DiscreteValueTypeParameter<byte[]>, IBinaryByteArrayOnlineParameter
    {
        public BinaryByteArrayOnlineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        public byte[] Value
        {
            get { return GetInternalValue<byte[]>(PropertyIds.Value); }
            set { SetInternalValue(PropertyIds.Value, value); }
        }

        public byte[] DefaultValue
        {
            get { return GetInternalValue<byte[]>(PropertyIds.DefaultValue); }
            set { SetInternalValue(PropertyIds.DefaultValue, value); }
        }

        public object GetValue()
        {
            return GetInternalValue<Object>(PropertyIds.Value);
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
        /// Unlike the other setters, this one goes through SetValueByConstant with a true argument,
        /// so this flag follows that method's rules rather than the plain SetInternalValue path.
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

        /// <summary>
        /// Only the two arrays are added, after the base entries. The flags and ErrorInfo are not
        /// written by this override, and each array goes in unchanged as its own payload.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            propertyData.Add(new PropertyData(PropertyIds.Value, Value));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, DefaultValue));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            // FirstOrDefault means that an absent id leaves the property unchanged, and that only
            // the first of any duplicate entries is applied.
            PropertyData value = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if (value != null)
                Value = value.Data;

            PropertyData defaultValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.DefaultValue);
            if (defaultValue != null)
                DefaultValue = defaultValue.Data;
        }

        /// <summary>
        /// After the base check, nothing more happens when discrete values are unsupported. For
        /// property id 0 and for changes to Value, DistinctValues or Active, the discrete-value
        /// test decides IsValid and ValidationError. Any other id leaves them as the base set them.
        /// </summary>
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

            if (!SupportDiscreteValue())
                return;

            switch (propertyId)
            {
                case 0:
                case PropertyIds.Value:
                case PropertyIds.DistinctValues:
                case PropertyIds.Active:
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

                    break;
            }
        }
    }
}
