using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;
using System;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// Numeric device parameter of type <see cref="SByte"/>.
    /// </summary>
    public class SByteOnlineParameter : TypeParameterBase, ISByteOnlineParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SByteOnlineParameter"/> class.
        /// </summary>
        /// <param name="valueSource">The value source.</param>
        public SByteOnlineParameter(ValueSource valueSource) : base(valueSource) {}

        #region ISByteParameter, IOnlineProperties Members

        /// <summary>
        /// Gets or sets the value of this parameter.
        /// </summary>
        /// <value>The value of this parameter.</value>
        public sbyte Value
        {
            get { return GetInternalValue<sbyte>(PropertyIds.Value); }
            set { SetInternalValue(PropertyIds.Value, value); }
        }

        /// <summary>
        /// Gets the value of a parameter instance.
        /// </summary>
        /// <returns>The value of this parameter as <see cref="Object"/>.</returns>
        public object GetValue()
        {
            return GetInternalValue<object>(PropertyIds.Value);
        }

        /// <summary>
        /// Assigns a value to this instance.
        /// </summary>
        /// <param name="value">The new value. May be <c>null</c>.</param>
        public void SetValue(object value)
        {
            SetInternalValue(PropertyIds.Value, value);
        }

        /// <summary>
        /// Gets or sets the default value of the parameter.
        /// </summary>
        /// <value>The default value.</value>
        public sbyte DefaultValue
        {
            get { return GetInternalValue<sbyte>(PropertyIds.DefaultValue); }
            set { SetInternalValue(PropertyIds.DefaultValue, value); }
        }

        /// <summary>
        /// Gets or sets the label of the parameter.
        /// </summary>
        /// <value>The label.</value>
        public ResourceToken Label
        {
            get { return GetInternalValue<ResourceToken>(PropertyIds.Label); }
            set { SetInternalValue(PropertyIds.Label, value); }
        }

        /// <summary>
        /// Gets or sets the description of the parameter.
        /// </summary>
        /// <value>The description.</value>
        public ResourceToken Description
        {
            get { return GetInternalValue<ResourceToken>(PropertyIds.Description); }
            set { SetInternalValue(PropertyIds.Description, value); }
        }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>The unit.</value>
        public ResourceToken Unit
        {
            get { return GetInternalValue<ResourceToken>(PropertyIds.Unit); }
            set { SetInternalValue(PropertyIds.Unit, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter can be edited.
        /// </summary>
        /// <value><c>true</c> if this instance is editable; otherwise, <c>false</c>.</value>
        public bool IsEditable
        {
            get { return GetInternalValue<bool>(PropertyIds.IsEditable); }
            set { SetInternalValue(PropertyIds.IsEditable, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the value of this parameter is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            get { return GetInternalValue<bool>(PropertyIds.IsValid); }
            set { SetInternalValue(PropertyIds.IsValid, value); }
        }

        /// <summary>
        /// Gets or sets the validation error.
        /// </summary>
        /// <value>The validation error.</value>
        public ResourceToken ValidationError
        {
            get { return GetInternalValue<ResourceToken>(PropertyIds.ValidationError); }
            set { SetInternalValue(PropertyIds.ValidationError, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter should be visible in the UI.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool Visible
        {
            get { return GetInternalValue<bool>(PropertyIds.Visible); }
            set { SetInternalValue(PropertyIds.Visible, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter is readable from the device.
        /// </summary>
        /// <value><c>true</c> if readable; otherwise, <c>false</c>.</value>
        public bool IsReadable
        {
            get { return GetInternalValue<bool>(PropertyIds.IsReadable); }
            set { SetInternalValue(PropertyIds.IsReadable, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter is writeable to the device.
        /// </summary>
        /// <value><c>true</c> if writeable; otherwise, <c>false</c>.</value>
        public bool IsWriteable
        {
            get { return GetInternalValue<bool>(PropertyIds.IsWriteable); }
            set { SetInternalValue(PropertyIds.IsWriteable, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter is insecure.
        /// </summary>
        /// <value><c>true</c> if this instance is insecure; otherwise, <c>false</c>.</value>
        public bool IsInsecure
        {
            get { return GetInternalValue<bool>(PropertyIds.IsInsecure); }
            set { SetInternalValue(PropertyIds.IsInsecure, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter supposed to be read repeatedly.
        /// </summary>
        /// <value><c>true</c> if this instance is dynamic; otherwise, <c>false</c>.</value>
        public bool IsDynamic
        {
            get { return GetInternalValue<bool>(PropertyIds.IsDynamic); }
            set { SetValueByConstant(PropertyIds.IsDynamic, value, true); }
        }

        /// <summary>
        /// Gets or sets any additional error information.
        /// </summary>
        /// <value>The error info.</value>
        public string ErrorInfo
        {
            get { return GetInternalValue<string>(PropertyIds.ErrorInfo); }
            set { SetInternalValue(PropertyIds.ErrorInfo, value); }
        }

        /// <summary>
        /// Gets or sets the distinct values.
        /// </summary>
        /// <value>The distinct values.</value>
        public IEnumerable<DistinctValue<sbyte>> DistinctValues
        {
            get { return GetInternalValue<ReadOnlyCollection<DistinctValue<sbyte>>>(PropertyIds.DistinctValues); }
            set
            {
                var list = new ReadOnlyCollection<DistinctValue<sbyte>>(value.ToList());
                SetInternalValue(PropertyIds.DistinctValues, list);
            }
        }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        /// <value>The minimum value.</value>
        public sbyte MinimumValue
        {
            get { return GetInternalValue<sbyte>(PropertyIds.MinimumValue); }
            set { SetInternalValue(PropertyIds.MinimumValue, value); }
        }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        /// <value>The maximum value.</value>
        public sbyte MaximumValue
        {
            get { return GetInternalValue<sbyte>(PropertyIds.MaximumValue); }
            set { SetInternalValue(PropertyIds.MaximumValue, value); }
        }

        /// <summary>
        /// Gets or sets the display format.
        /// </summary>
        /// <value>The display format.</value>
        /// <remarks>
        /// Display format string for presenting the value of the variable to the view.
        /// </remarks>
        public string DisplayFormat
        {
            get { return GetInternalValue<string>(PropertyIds.DisplayFormat); }
            set { SetValueByConstant(PropertyIds.DisplayFormat, value, true); }
        }

        /// <summary>
        /// Gets or sets the edit format.
        /// </summary>
        /// <value>The edit format.</value>
        /// <remarks>
        /// Edit format string that controls the entry and the refresh behavior in the input field for the value. 
        /// If only one format character is specified, this is interpreted as a standardized format.
        /// </remarks>
        public string EditFormat
        {
            get { return GetInternalValue<string>(PropertyIds.EditFormat); }
            set { SetValueByConstant(PropertyIds.EditFormat, value, true); }
        }
        #endregion

        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            propertyData.Add(new PropertyData(PropertyIds.Value, BitConverter.GetBytes((Int16)Value)));
            propertyData.Add(new PropertyData(PropertyIds.DefaultValue, BitConverter.GetBytes((Int16)DefaultValue)));
            propertyData.Add(new PropertyData(PropertyIds.MinimumValue, BitConverter.GetBytes((Int16)MinimumValue)));
            propertyData.Add(new PropertyData(PropertyIds.MaximumValue, BitConverter.GetBytes((Int16)MaximumValue)));
        }

        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            var valueData = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.Value);
            if (valueData != null)
            {
                this.Value = (sbyte)valueData.Data[0];
            }

            var defaultValueData = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.DefaultValue);
            if (defaultValueData != null)
            {
                this.DefaultValue = (sbyte)defaultValueData.Data[0];
            }

            var minValueData = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MinimumValue);
            if (minValueData != null)
            {
                this.MinimumValue = (sbyte)minValueData.Data[0];
            }

            var maxValueData = propertyData.FirstOrDefault(it => it.PropertyId == PropertyIds.MaximumValue);
            if (maxValueData != null)
            {
                this.MaximumValue = (sbyte)maxValueData.Data[0];
            }
        }

        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);

            switch (propertyId)
            {
                case 0:
                case (PropertyIds.Value):
                case (PropertyIds.MaximumValue):
                case (PropertyIds.MinimumValue):
                case 12:
                case 13:
                    var comparer = System.Collections.Generic.Comparer<sbyte>.Default;

                    if (comparer.Compare(Value, MinimumValue) >= 0 && comparer.Compare(Value, MaximumValue) <= 0)
                    {
                        IsValid = true;
                        ValidationError = null;
                    }
                    else
                    {
                        IsValid = false;
                        ValidationError = new ResourceToken("dtmMANAGER3_Standard_Library", "Validation_ValueOutOfRange", MinimumValue, MaximumValue);
                    }
                    break;
            }
        }
    }
}
