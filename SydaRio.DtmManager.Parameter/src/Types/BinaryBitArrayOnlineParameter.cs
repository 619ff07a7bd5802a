/*
 * Holds a bit-array parameter for device-connected use. It has a current value, a default value,
 * readable, writeable, insecure and dynamic flags, and error text, and each is read and written
 * through the base class's property-id store. For persistence, CollectPropertyData turns both bit
 * arrays into byte payloads with GetBytes, and ApplyPropertyData turns them back with GetBitArray,
 * so those two helpers must keep one layout. ValidateInternal then checks Value against the
 * allowed discrete values, but only when the base reports that discrete values are supported.
 */
using System;
using System.Collections;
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
    /// Represents an online parameter with an array of bit values.
    /// </summary>
    public class BinaryBitArrayOnlineParameter : DiscreteValueTypeParameter<BitArray>, IBinaryBitArrayOnlineParameter
    {
        public BinaryBitArrayOnlineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        public BitArray Value
        {
            get { return GetInternalValue<BitArray>(PropertyIds.Value); }
            set { SetInternalValue(PropertyIds.Value, value); }
        }

        public BitArray DefaultValue
        {
            get { return GetInternalValue<BitArray>(PropertyIds.DefaultValue); }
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
        /// The setter goes through SetValueByConstant with a true argument rather than
        /// SetInternalValue, so this flag follows that method's rules instead of the plain path the
        /// other properties use.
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
        /// Only the two bit arrays are added here, after whatever the base adds. The four flags and
        /// ErrorInfo are not written by this override.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            propertyData.Add(new PropertyData(PropertyIds.Value, GetBytes(Value)));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, GetBytes(DefaultValue)));
        }

        /// <summary>
        /// Each id is looked up with FirstOrDefault. A missing entry leaves that property
        /// unchanged, and when an id appears twice only its first entry is used.
        /// </summary>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            PropertyData value = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if (value != null)
                Value = GetBitArray(value.Data);

            PropertyData defaultValue = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.DefaultValue);
            if (defaultValue != null)
                DefaultValue = GetBitArray(defaultValue.Data);
        }

        /// <summary>
        /// When discrete values are not supported, the method returns after the base check and
        /// leaves IsValid and ValidationError as the base set them. Property id 0 and changes to
        /// Value, DistinctValues or Active rerun the check. Any other id changes nothing here.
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

        /// <summary>
        /// Reverses GetBytes. The first four bytes give the bit count, and the rest hold the packed
        /// bits. The count also trims the padding: ten stored bits arrive as two bytes, which make
        /// a 16-bit array, and setting Length to 10 cuts it back to ten bits.
        /// </summary>
        private BitArray GetBitArray(byte[] data)
        {
            // BitConverter reads the count in the machine's byte order and throws when the payload
            // is shorter than four bytes.
            int length = BitConverter.ToInt32(data, 0);
            var newArray = new BitArray(Serializer.GetSubArray(data, 4, data.Length - 4))
                {
                    Length = length
                };

            return newArray;
        }

        /// <summary>
        /// Builds the layout GetBitArray reads back, a four-byte bit count followed by the packed
        /// bits. For 10 bits, (10 + 7) / 8 gives 2 data bytes, so the payload is 6 bytes long.
        /// </summary>
        private byte[] GetBytes(BitArray bitArray)
        {
            var length = bitArray.Count;
            var lengthBytes = BitConverter.GetBytes(length);
            var data = new byte[(length + 7) / 8];

            // BitArray.CopyTo packs bit 0 into the lowest bit of byte 0, so any unused high bits
            // of the last byte stay zero.
            bitArray.CopyTo(data, 0);

            return Serializer.JoinArrays(new[] { lengthBytes, data });
        }
    }
}
