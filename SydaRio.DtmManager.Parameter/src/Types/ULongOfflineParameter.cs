using System;
using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// A parameter class for the 'IO-Types.xml#ULongOfflineParameterT'.
    /// </summary>
    public class ULongOfflineParameter : DiscreteValueTypeParameter<UInt64>, IULongOfflineParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ULongOfflineParameter"/> class.
        /// </summary>
        /// <param name="valueSource">The initial <see cref="ValueSource"/> for this parameter.</param>
        public ULongOfflineParameter(ValueSource valueSource) : base(valueSource)
        {
        }

        /// <summary>
        /// Gets or sets the Value of the parameter.
        /// </summary>
        public UInt64 Value
        {
            // The value is stored under the shared Value id, which the boxed accessors and the
            // serializer also use.
            get { return this.GetInternalValue<UInt64>((UInt16)PropertyIds.Value); }
            set { this.SetInternalValue<UInt64>((UInt16)PropertyIds.Value, value); }
        }

        /// <summary>
        /// Gets or sets the DefaultValue of the parameter.
        /// </summary>
        public UInt64 DefaultValue
        {
            get { return this.GetInternalValue<UInt64>((UInt16)PropertyIds.DefaultValue); }
            set { this.SetInternalValue<UInt64>((UInt16)PropertyIds.DefaultValue, value); }
        }

        /// <summary>
        /// Gets the current value of the Value property and returns it in boxed form. This allows for generic programming.
        /// </summary>
        /// <returns>The Value in its boxed form.</returns>
        public object GetValue()
        {
            // This returns the same store entry as Value, in boxed form.
            return this.GetInternalValue<object>((UInt16)PropertyIds.Value);
        }

        /// <summary>
        /// Sets the Value property to the given 'boxed' generic value. This allows for generic programming.
        /// </summary>
        /// <param name="value">The value to set. Must be of the correct value type, otherwise an exception will be thrown.</param>
        public void SetValue(object value)
        {
            // This writes the same Value id as the typed setter.
            this.SetInternalValue<object>((UInt16)PropertyIds.Value, value);
        }

        /// <summary>
        /// Gets or sets the MinimumValue of the parameter.
        /// </summary>
        public UInt64 MinimumValue
        {
            get { return this.GetInternalValue<UInt64>((UInt16)PropertyIds.MinimumValue); }
            set { this.SetInternalValue<UInt64>((UInt16)PropertyIds.MinimumValue, value); }
        }

        /// <summary>
        /// Gets or sets the MaximumValue of the parameter.
        /// </summary>
        public UInt64 MaximumValue
        {
            get { return this.GetInternalValue<UInt64>((UInt16)PropertyIds.MaximumValue); }
            set { this.SetInternalValue<UInt64>((UInt16)PropertyIds.MaximumValue, value); }
        }

        /// <summary>
        /// Gets or sets the DisplayFormat of the parameter.
        /// </summary>
        public string DisplayFormat
        {
            get { return this.GetInternalValue<String>((UInt16)PropertyIds.DisplayFormat); }
            // This uses SetValueByConstant with true, like EditFormat.
            set { this.SetValueByConstant<String>((UInt16)PropertyIds.DisplayFormat, value, true); }
        }

        /// <summary>
        /// Gets or sets the EditFormat of the parameter.
        /// </summary>
        public string EditFormat
        {
            get { return this.GetInternalValue<String>((UInt16)PropertyIds.EditFormat); }
            set { this.SetValueByConstant<String>((UInt16)PropertyIds.EditFormat, value, true); }
        }

        /// <summary>
        /// Collects the property data for serialization.
        /// </summary>
        /// <param name="propertyData">The property data.</param>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            // Base properties come first, and the four 64-bit entries are appended after them.
            base.CollectPropertyData(propertyData);
            // A UInt64 gives eight bytes in machine byte order. For example, 1 becomes
            // {1,0,0,0,0,0,0,0} on a little-endian machine.
            propertyData.Add(new PropertyData((UInt16)PropertyIds.Value, BitConverter.GetBytes(this.Value)));
            propertyData.Add(new PropertyData((UInt16)PropertyIds.DefaultValue, BitConverter.GetBytes(this.DefaultValue)));
            propertyData.Add(new PropertyData((UInt16)PropertyIds.MinimumValue, BitConverter.GetBytes(this.MinimumValue)));
            propertyData.Add(new PropertyData((UInt16)PropertyIds.MaximumValue, BitConverter.GetBytes(this.MaximumValue)));
        }

        /// <summary>
        /// Applies the given property data after deserialization.
        /// </summary>
        /// <param name="propertyData">The property data.</param>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            // The base entries are applied first. Each numeric entry below is applied only if it
            // is present.
            base.ApplyPropertyData(propertyData);
            // For a duplicate id the first entry wins. A missing id keeps the current value.
            var valueData = propertyData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.Value);
            if (valueData != null)
            {
                // ToUInt64 needs at least eight bytes from index 0. A four-byte entry from a
                // 32-bit type throws here.
                this.Value = BitConverter.ToUInt64(valueData.Data, 0);
            }
            var defaultValueData = propertyData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.DefaultValue);
            if (defaultValueData != null)
            {
                this.DefaultValue = BitConverter.ToUInt64(defaultValueData.Data, 0);
            }
            // The limits are restored after Value, so only the state after the last assignment has
            // been checked against the restored limits.
            var minValueData = propertyData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.MinimumValue);
            if (minValueData != null)
            {
                this.MinimumValue = BitConverter.ToUInt64(minValueData.Data, 0);
            }
            var maxValueData = propertyData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.MaximumValue);
            if (maxValueData != null)
            {
                this.MaximumValue = BitConverter.ToUInt64(maxValueData.Data, 0);
            }
        }

        /// <summary>
        /// Performs the type specific validation that is invoked when a property has changed.<br/>
        /// The result is stored in IsValid and ValidationError.
        /// </summary>
        /// <param name="propertyId">The id of the property that was changed and thus causes this validation.</param>
        protected override void ValidateInternal(UInt16 propertyId)
        {
            // The base validation runs first. The listed ids then overwrite its result.
            base.ValidateInternal(propertyId);
            switch (propertyId)
            {
                case (UInt16)PropertyIds.Value:
                case (UInt16)PropertyIds.DefaultValue:
                case (UInt16)PropertyIds.MaximumValue:
                case (UInt16)PropertyIds.MinimumValue:
                case (UInt16)PropertyIds.Active:
                // A change to the set of allowed or disallowed values re-checks the current Value
                // as well.
                case (UInt16)PropertyIds.DistinctValues:
                    // The discrete-value error takes priority over the range error.
                    if (!ValidateWithAllowableDiscreteValues())
                    {
                        this.IsValid = false;
                        this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
                    }
                    else if (!ValidateWithValueRange())
                    {
                        this.IsValid = false;
                        // The limits are passed so the message can show the valid range.
                        this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", this.MinimumValue, this.MaximumValue);
                    }
                    else
                    {
                        this.IsValid = true;
                        this.ValidationError = null;
                    }
                    break;
            }
        }

        private bool ValidateWithValueRange()
        {
            var uInt64Comparer = Comparer<UInt64>.Default;
            // Both bounds are inclusive. With Min=0 and Max=UInt64.MaxValue, every value passes.
            // If Min is greater than Max, none passes.
            if (uInt64Comparer.Compare(Value, MinimumValue) >= 0 && uInt64Comparer.Compare(Value, MaximumValue) <= 0)
            {
                return true;
            }
            return false;
        }

        private bool ValidateWithAllowableDiscreteValues()
        {
            // The discrete rules are defined by IsValidDiscreteValue in the base class.
            if (IsValidDiscreteValue(Value))
            {
                return true;
            }
            return false;
        }
    }
}
