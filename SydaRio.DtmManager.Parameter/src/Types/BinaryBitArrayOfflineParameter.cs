namespace SydaRio.DtmManager.Parameter.Types
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Globalization;
    using Interfaces;
    using Rules;
    using Serialization;

    /// <summary>
    /// Defines a BinaryBitArray Offline parameter
    /// </summary>
    public class BinaryBitArrayOfflineParameter : DiscreteValueTypeParameter<BitArray>, IBinaryBitArrayOfflineParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryBitArrayOfflineParameter"/> class.
        /// </summary>
        /// <param name="valueSource">Parameter Value Source</param>
        public BinaryBitArrayOfflineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        #region Methods  
        /// <summary>
        /// Gets the actual valid parameter data value.
        /// </summary>
        /// <value>Parameter Value</value>
        public BitArray Value
        {
            get
            {
                // Reads go through the shared property store under the Value id, so Value,
                // GetValue and serialized data all see the same entry.
                return GetInternalValue<BitArray>(PropertyIds.Value);
            }

            set
            {
                SetInternalValue(PropertyIds.Value, value);
            }
        }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        /// <value>Default Parameter Value</value>
        public BitArray DefaultValue
        {
            get
            {
                return GetInternalValue<BitArray>(PropertyIds.DefaultValue);
            }

            set
            {
                SetInternalValue(PropertyIds.DefaultValue, value);
            }
        }

        /// <summary>
        /// Gets the current value of the parameter.
        /// </summary>
        /// <returns>Parameter</returns>
        public object GetValue()
        {
            // This returns the same stored object as Value, boxed as object.
            return GetInternalValue<object>(PropertyIds.Value);
        }

        /// <summary>
        /// Sets a new value for the parameter
        /// </summary>
        /// <param name="value">Parameter</param>
        public void SetValue(object value)
        {
            // Any object is accepted here; its type is not checked before storing, unlike the
            // typed Value setter.
            SetInternalValue(PropertyIds.Value, value);
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Collects the property data for serialization.
        /// </summary>
        /// <param name="propertyData">The property data.</param>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            // Value and DefaultValue are stored as a four-byte bit count followed by the packed
            // bits, the layout GetBitArray reads back.
            propertyData.Add(new PropertyData(PropertyIds.Value, GetBytes(Value)));
            propertyData.Add(
                new PropertyData(PropertyIds.DefaultValue, GetBytes(DefaultValue)));
        }

        /// <summary>Applies the property data after deserialization.</summary>
        /// <param name="propertyData">The property data.</param>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            // Properties absent from the data keep their current values rather than being cleared.
            var value = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if (value != null)
            {
                Value = GetBitArray(value.Data);
            }

            var defaultValue =
                propertyData.FirstOrDefault(
                    it => it.PropertyId == PropertyIds.DefaultValue);
            if (defaultValue != null)
            {
                DefaultValue = GetBitArray(defaultValue.Data);
            }
        }

        /// <summary>Validates the value and dependent properties.</summary>
        /// <param name="propertyId">The property identifier.</param>
        protected override void ValidateInternal(ushort propertyId)
        {
            // defined in base
            base.ValidateInternal(propertyId);

            // Without discrete-value support only the base validation applies.
            if (!SupportDiscreteValue())
            {
                return;
            }

            // defined in this class
            switch (propertyId)
            {
                // Id 0 and the literal 29 trigger revalidation alongside Value and DistinctValues;
                // a change to any of them rechecks the current value against the allowed choices.
                case 0:
                case PropertyIds.Value:
                case PropertyIds.DistinctValues:
                case 29:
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

        #endregion

        #region Private methods

        /// <summary>
        /// Gets the bit array.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>Bit Array</returns>
        private BitArray GetBitArray(byte[] data)
        {
            // The first four bytes hold the bit count in the platform byte order used by
            // BitConverter; data shorter than four bytes throws.
            var length = BitConverter.ToInt32(data, 0);
            var restData = Serializer.GetSubArray(data, sizeof(int), data.Length - sizeof(int));
            // Setting Length trims the padding bits of the last byte, so 10 bits stored in 2 bytes
            // come back as exactly 10 bits.
            return new BitArray(restData) { Length = length };
        }

        /// <summary>
        /// Gets the bytes.
        /// </summary>
        /// <param name="bitArray">
        /// The offline Binary BitArray value.
        /// </param>
        /// <returns>
        /// Serialized Binary Bit Array
        /// </returns>
        private byte[] GetBytes(BitArray bitArray)
        {
            var length = bitArray.Count;
            byte[] lengthBytes = BitConverter.GetBytes(length);
            // Bits are rounded up to whole bytes: 10 bits need (10 + 7) / 8 = 2 bytes, and 0 bits
            // need none.
            var bytes = new byte[(length + 7) / 8];

            // BitArray.CopyTo packs bit 0 into the lowest bit of the first byte, matching the
            // BitArray(byte[]) constructor used when reading.
            bitArray.CopyTo(bytes, 0);

            return Serializer.JoinArrays(new[] { lengthBytes, bytes });
        }
        #endregion
    }
}
