/*
 * Holds a byte-array parameter for offline use. Its current and default values are kept in the
 * base class's property-id store. Because a PropertyData payload is itself a byte array, both
 * arrays are persisted as they are, with no length prefix or conversion. Validation checks Value
 * against the allowed discrete values when the base reports that they are supported. Otherwise the
 * base result stays in place.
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
    /// Represents an offline parameter with an array of bytes.
    /// </summary>
    public class BinaryByteArrayOfflineParameter : DiscreteValueTypeParameter<byte[]>, IBinaryByteArrayOfflineParameter
    {
        public BinaryByteArrayOfflineParameter(ValueSource valueSource)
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

        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            // The arrays go in unchanged, so each payload's length is simply the array's length,
            // and an empty array gives an empty payload.
            propertyData.Add(new PropertyData(PropertyIds.Value, Value));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, DefaultValue));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            // Each id is looked up with FirstOrDefault. A missing entry leaves that property
            // unchanged, and when an id appears twice only its first entry is applied.
            PropertyData value = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if (value != null)
                Value = value.Data;

            PropertyData defaultValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.DefaultValue);
            if (defaultValue != null)
                DefaultValue = defaultValue.Data;
        }

        /// <summary>
        /// When discrete values are unsupported, the method stops after the base check. Property id
        /// 0 and changes to Value, DistinctValues or Active set IsValid and ValidationError from
        /// the discrete-value test. Other ids keep the base result.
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
