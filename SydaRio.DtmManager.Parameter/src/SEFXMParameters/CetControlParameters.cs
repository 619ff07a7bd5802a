using System;
using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter.SEFXMParameters
{
    /// <summary>
    /// The property ids of a CetControlParameter
    /// </summary>
    public class CetPropertyIds
    {
        /// <summary>
        /// The ID of the LockedForChange property.
        /// </summary>
        public const ushort LockedForChange = 60;

        /// <summary>
        /// The ID of the ValidationRule property.
        /// </summary>
        public const ushort ValidationRule = 61;

        /// <summary>
        /// The ID of the CetId property
        /// </summary>
        public const ushort CetId = 62;
    }

    /// <summary>
    /// String parameter carrying control settings.
    /// </summary>
    public class CetControlOfflineParameter : StringOfflineParameter, ICetControlParaProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CetControlOfflineParameter"/> class.
        /// </summary>
        /// <param name="valueSource">The value source of this instance.</param>
        public CetControlOfflineParameter(ValueSource valueSource) : base(valueSource)
        {}

        /// <summary>
        /// Gets or sets a value indicating whether this parameter is locked for change.
        /// </summary>
        public bool LockedForChange
        {
            get { return GetInternalValue<bool>(CetPropertyIds.LockedForChange); }
            set { SetInternalValue(CetPropertyIds.LockedForChange, value); }
        }

        /// <summary>
        /// Gets or sets the validation rule.
        /// </summary>
        public string ValidationRule
        {
            get { return GetInternalValue<string>(CetPropertyIds.ValidationRule); }
            set { SetInternalValue(CetPropertyIds.ValidationRule, value); }
        }

        /// <summary>
        /// Gets or sets the control id.
        /// </summary>
        public string CetId
        {
            get { return GetInternalValue<string>(CetPropertyIds.CetId); }
            set { SetInternalValue(CetPropertyIds.CetId, value); }
        }

        /// <summary>
        /// Collects the property data.
        /// </summary>
        /// <param name="propertyData">The property data.</param>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            if (this.ValidationRule != null)
            {
                propertyData.Add(new PropertyData(CetPropertyIds.ValidationRule, Serializer.GetBytesFromString(this.ValidationRule)));
            }

            propertyData.Add(new PropertyData(CetPropertyIds.LockedForChange, BitConverter.GetBytes(this.LockedForChange)));

            if (this.CetId != null)
            {
                propertyData.Add(new PropertyData(CetPropertyIds.CetId, Serializer.GetBytesFromString(this.CetId)));
            }
        }

        /// <summary>
        /// Applies the property data.
        /// </summary>
        /// <param name="propertyData">The property data.</param>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            var validationRuleData = propertyData.FirstOrDefault(it => it.PropertyId == CetPropertyIds.ValidationRule);
            if (validationRuleData != null)
            {
                this.ValidationRule = Serializer.GetStringFromBytes(validationRuleData.Data);
            }

            var lockedData = propertyData.FirstOrDefault(it => it.PropertyId == CetPropertyIds.LockedForChange);
            if (lockedData != null)
            {
                this.LockedForChange = BitConverter.ToBoolean(lockedData.Data, 0);
            }

            var cetIdData = propertyData.FirstOrDefault(it => it.PropertyId == CetPropertyIds.CetId);
            if (cetIdData != null)
            {
                this.CetId = Serializer.GetStringFromBytes(cetIdData.Data);
            }
        }
    }
}
