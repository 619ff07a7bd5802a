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
    /// A parameter class for the 'IO-Types.xml#UIntOnlineParameterT'.
    /// </summary>
    public class UIntOnlineParameter : DiscreteValueTypeParameter<UInt32>, IUIntOnlineParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UIntOnlineParameter"/> class.
        /// </summary>
        /// <param name="valueSource">The initial <see cref="ValueSource"/> for this parameter.</param>
        public UIntOnlineParameter(ValueSource valueSource) : base(valueSource)
        {
        }

        /// <summary>
        /// Gets or sets the Value of the parameter.
        /// </summary>
        public UInt32 Value
        {
            // The value is kept in the shared property store under the Value id, not in a field,
            // so the boxed accessors and the serializer see the same value.
            get { return this.GetInternalValue<UInt32>((UInt16)PropertyIds.Value); }
            set { this.SetInternalValue<UInt32>((UInt16)PropertyIds.Value, value); }
        }

        /// <summary>
        /// Gets the current value of the Value property and returns it in boxed form. This allows for generic programming.
        /// </summary>
        /// <returns>The Value in its boxed form.</returns>
        public object GetValue()
        {
            // This reads the same store entry as Value, so GetValue and Value always agree.
            return this.GetInternalValue<object>((UInt16)PropertyIds.Value);
        }

        /// <summary>
        /// Sets the Value property to the given 'boxed' generic value. This allows for generic programming.
        /// </summary>
        /// <param name="value">The value to set. Must be of the correct value type, otherwise an exception will be thrown.</param>
        public void SetValue(object value)
        {
            // This writes through the same Value id as the typed setter, so validation for Value
            // is handled the same way on both paths.
            this.SetInternalValue<object>((UInt16)PropertyIds.Value, value);
        }

        /// <summary>
        /// Gets or sets the DefaultValue of the parameter.
        /// </summary>
        public UInt32 DefaultValue
        {
            get { return this.GetInternalValue<UInt32>((UInt16)PropertyIds.DefaultValue); }
            set { this.SetInternalValue<UInt32>((UInt16)PropertyIds.DefaultValue, value); }
        }

        /// <summary>
        /// Gets or sets the IsReadable of the parameter.
        /// </summary>
        public bool IsReadable
        {
            get { return this.GetInternalValue<System.Boolean>((UInt16)PropertyIds.IsReadable); }
            set { this.SetInternalValue<System.Boolean>((UInt16)PropertyIds.IsReadable, value); }
        }

        /// <summary>
        /// Gets or sets the IsWriteable of the parameter.
        /// </summary>
        public bool IsWriteable
        {
            get { return this.GetInternalValue<System.Boolean>((UInt16)PropertyIds.IsWriteable); }
            set { this.SetInternalValue<System.Boolean>((UInt16)PropertyIds.IsWriteable, value); }
        }

        /// <summary>
        /// Gets or sets the IsInsecure of the parameter.
        /// </summary>
        public bool IsInsecure
        {
            get { return this.GetInternalValue<System.Boolean>((UInt16)PropertyIds.IsInsecure); }
            set { this.SetInternalValue<System.Boolean>((UInt16)PropertyIds.IsInsecure, value); }
        }

        /// <summary>
        /// Gets or sets the IsDynamic of the parameter.
        /// </summary>
        public bool IsDynamic
        {
            get { return this.GetInternalValue<System.Boolean>((UInt16)PropertyIds.IsDynamic); }
            // Unlike the plain flags, this setter goes through SetValueByConstant with true, so
            // keep it that way if the flag is edited.
            set { this.SetValueByConstant<System.Boolean>((UInt16)PropertyIds.IsDynamic, value, true); }
        }

        /// <summary>
        /// Gets or sets the ErrorInfo of the parameter.
        /// </summary>
        public string ErrorInfo
        {
            get { return this.GetInternalValue<String>((UInt16)PropertyIds.ErrorInfo); }
            set { this.SetInternalValue<String>((UInt16)PropertyIds.ErrorInfo, value); }
        }

        /// <summary>
        /// Gets or sets the MinimumValue of the parameter.
        /// </summary>
        public UInt32 MinimumValue
        {
            get { return this.GetInternalValue<UInt32>((UInt16)PropertyIds.MinimumValue); }
            set { this.SetInternalValue<UInt32>((UInt16)PropertyIds.MinimumValue, value); }
        }

        /// <summary>
        /// Gets or sets the MaximumValue of the parameter.
        /// </summary>
        public UInt32 MaximumValue
        {
            get { return this.GetInternalValue<UInt32>((UInt16)PropertyIds.MaximumValue); }
            set { this.SetInternalValue<UInt32>((UInt16)PropertyIds.MaximumValue, value); }
        }

        /// <summary>
        /// Gets or sets the DisplayFormat of the parameter.
        /// </summary>
        public string DisplayFormat
        {
            get { return this.GetInternalValue<String>((UInt16)PropertyIds.DisplayFormat); }
            // This uses SetValueByConstant, like EditFormat and IsDynamic, and not
            // SetInternalValue.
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
            // Base properties are collected first and the four numeric entries are appended after
            // them, so one list holds both.
            base.CollectPropertyData(propertyData);
            // BitConverter writes the four bytes of a UInt32 in machine byte order. For example,
            // 258 becomes {2,1,0,0} on a little-endian machine, so the saved data must be read
            // back on a machine with the same byte order.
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
            // The base entries are applied first. The entries below then overwrite only the
            // properties they carry.
            base.ApplyPropertyData(propertyData);
            // If an id appears more than once, only the first entry is used. If the id is missing,
            // Value keeps its current content.
            var valueData = propertyData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.Value);
            if (valueData != null)
            {
                // ToUInt32 needs at least four bytes from index 0. A shorter array throws, and the
                // later properties are then not applied.
                this.Value = BitConverter.ToUInt32(valueData.Data, 0);
            }
            var defaultValueData = propertyData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.DefaultValue);
            if (defaultValueData != null)
            {
                this.DefaultValue = BitConverter.ToUInt32(defaultValueData.Data, 0);
            }
            // Value is restored before the limits, so a range check started by this setter may
            // still see the old limits. The final state is correct only after MinValue and
            // MaxValue have also been applied.
            var minValueData = propertyData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.MinimumValue);
            if (minValueData != null)
            {
                this.MinimumValue = BitConverter.ToUInt32(minValueData.Data, 0);
            }
            var maxValueData = propertyData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.MaximumValue);
            if (maxValueData != null)
            {
                this.MaximumValue = BitConverter.ToUInt32(maxValueData.Data, 0);
            }
        }

        /// <summary>
        /// Performs the type specific validation that is invoked when a property has changed.<br/>
        /// The result is stored in IsValid and ValidationError.
        /// </summary>
        /// <param name="propertyId">The id of the property that was changed and thus causes this validation.</param>
        protected override void ValidateInternal(UInt16 propertyId)
        {
            // The base validation runs first. The cases below then overwrite IsValid and
            // ValidationError for the listed ids.
            base.ValidateInternal(propertyId);
            // Ids that are not listed leave the result of the base validation unchanged.
            switch (propertyId)
            {
                case (UInt16)PropertyIds.Value:
                // A change to any limit, to the allowed set, to Active or to DefaultValue
                // re-checks the current Value. Otherwise, tightening a limit could leave an
                // out-of-range value marked valid.
                case (UInt16)PropertyIds.DefaultValue:
                case (UInt16)PropertyIds.MaximumValue:
                case (UInt16)PropertyIds.MinimumValue:
                case (UInt16)PropertyIds.Active:
                case (UInt16)PropertyIds.DistinctValues:
                    // The discrete check comes first, so a value that is both disallowed and out
                    // of range reports the discrete-value error and not the range error.
                    if (!ValidateWithAllowableDiscreteValues())
                    {
                        this.IsValid = false;
                        this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
                    }
                    else if (!ValidateWithValueRange())
                    {
                        this.IsValid = false;
                        // The current limits are passed as format arguments so the message can
                        // show the range.
                        this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", this.MinimumValue, this.MaximumValue);
                    }
                    else
                    {
                        this.IsValid = true;
                        // Clearing the error together with IsValid keeps the two from
                        // contradicting each other.
                        this.ValidationError = null;
                    }
                    break;
            }
        }

        private bool ValidateWithValueRange()
        {
            var uInt32Comparer = Comparer<UInt32>.Default;
            // Both bounds are inclusive. With Min=10 and Max=20, the values 10 and 20 pass and 21
            // fails. If Min is greater than Max, no value passes.
            if (uInt32Comparer.Compare(Value, MinimumValue) >= 0 && uInt32Comparer.Compare(Value, MaximumValue) <= 0)
            {
                return true;
            }
            return false;
        }

        private bool ValidateWithAllowableDiscreteValues()
        {
            // The rules for allowed and disallowed values live in IsValidDiscreteValue in the base
            // class.
            if (IsValidDiscreteValue(Value))
            {
                return true;
            }
            return false;
        }
    }
}
