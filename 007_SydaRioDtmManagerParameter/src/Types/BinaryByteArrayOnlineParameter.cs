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
            get { return GetInternalValue<byte[]>(PropertyId.Value); }
            set { SetInternalValue(PropertyId.Value, value); }
        }

        public byte[] DefaultValue
        {
            get { return GetInternalValue<byte[]>(PropertyId.DefaultValue); }
            set { SetInternalValue(PropertyId.DefaultValue, value); }
        }

        public object GetValue()
        {
            return GetInternalValue<Object>(PropertyId.Value);
        }

        public void SetValue(object value)
        {
            SetInternalValue(PropertyId.Value, value);
        }

        public bool IsReadable
        {
            get { return GetInternalValue<bool>(PropertyId.IsReadable); }
            set { SetInternalValue(PropertyId.IsReadable, value); }
        }

        public bool IsWriteable
        {
            get { return GetInternalValue<bool>(PropertyId.IsWriteable); }
            set { SetInternalValue(PropertyId.IsWriteable, value); }
        }

        public bool IsInsecure
        {
            get { return GetInternalValue<bool>(PropertyId.IsInsecure); }
            set { SetInternalValue(PropertyId.IsInsecure, value); }
        }

        /// <summary>
        /// IsDynamic is set through SetValueByConstant with true, not SetInternalValue like the
        /// other flags.
        /// </summary>
        public bool IsDynamic
        {
            get { return GetInternalValue<bool>(PropertyId.IsDynamic); }
            set { SetValueByConstant(PropertyId.IsDynamic, value, true); }
        }

        public string ErrorInfo
        {
            get { return GetInternalValue<string>(PropertyId.ErrorInfo); }
            set { SetInternalValue(PropertyId.ErrorInfo, value); }
        }

        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            // The arrays are stored without a length prefix, because the record itself bounds the
            // data.
            propertyData.Add(new PropertyData(PropertyId.Value, Value));
            propertyData.Add(new PropertyData(PropertyId.DefaultValue, DefaultValue));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            // Only the first record with each id is applied, and a missing record keeps the
            // current value.
            PropertyData value = propertyData.FirstOrDefault(it => it.PropertyId == PropertyId.Value);
            if (value != null)
                Value = value.Data;

            PropertyData defaultValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyId.DefaultValue);
            if (defaultValue != null)
                DefaultValue = defaultValue.Data;
        }

        /// <summary>
        /// Id 0 triggers a full check. A change to the value, the allowed values or the value set
        /// re-checks the value against the allowed discrete values.
        /// </summary>
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

            // Without discrete-value support validation stops here, and validity stays as the base
            // class left it.
            if (!SupportDiscreteValue())
                return;

            switch (propertyId)
            {
                case 0:
                case PropertyId.Value:
                case PropertyId.AllowableDiscreteValues:
                case PropertyId.ValueSet:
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
