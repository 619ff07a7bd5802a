/*
 * Holds a 64-bit integer parameter whose value, default, minimum and maximum are kept in the base
 * class's property store by property id. CollectPropertyData converts the four numbers to
 * eight-byte arrays and ApplyPropertyData converts them back, each after its base version.
 * ValidateInternal runs the base validation and then, for selected property ids, checks the value
 * against the allowed discrete values before the inclusive minimum–maximum range. The first failed
 * check sets IsValid and ValidationError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SydaRio.DtmManager.Parameter.Serialization;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Rules;


namespace SydaRio.DtmManager.Parameter.Types
{
  /// <summary>
  /// Int64 as type argument lets the discrete-value base check values of the same type as Value.
  /// </summary>
  public class LongOfflineParameter : DiscreteValueTypeParameter<Int64>, ILongOfflineParameter
  {
    #region Constructor

    public LongOfflineParameter(ValueSource valueSource)
      : base(valueSource)
    {
    }

    #endregion Constructor


    #region IValueProperties Members

    public long Value
    {
      // Value, GetValue and SetValue share the PropertyIds.Value slot, so typed and untyped access
      // see one stored number.
      get { return GetInternalValue<Int64>(PropertyIds.Value); }
      set { SetInternalValue(PropertyIds.Value, value); }
    }

    public Int64 DefaultValue
    {
      get { return GetInternalValue<Int64>(PropertyIds.DefaultValue); }
      set { SetInternalValue(PropertyIds.DefaultValue, value); }
    }

    public object GetValue()
    {
      // The slot is returned as object, so the Int64 arrives boxed.
      return GetInternalValue<object>(PropertyIds.Value);
    }

    public void SetValue(object value)
    {
      // The given object is stored without conversion to Int64 in this class.
      SetInternalValue(PropertyIds.Value, value);
    }

    #endregion IValueProperties Members


    #region ISingleValueProperties Members

    public long MinimumValue
    {
      get { return GetInternalValue<Int64>(PropertyIds.MinimumValue); }
      set { SetInternalValue(PropertyIds.MinimumValue, value); }
    }

    public long MaximumValue
    {
      get { return GetInternalValue<Int64>(PropertyIds.MaximumValue); }
      set { SetInternalValue(PropertyIds.MaximumValue, value); }
    }

    #endregion ISingleValueProperties Members


    #region IFormatProperties Members

    public string DisplayFormat
    {
      get { return GetInternalValue<string>(PropertyIds.DisplayFormat); }
      // Format strings are stored through SetValueByConstant with the flag true, unlike the
      // numeric properties.
      set { SetValueByConstant(PropertyIds.DisplayFormat, value, true); }
    }

    public string EditFormat
    {
      get { return GetInternalValue<string>(PropertyIds.EditFormat); }
      set { SetValueByConstant(PropertyIds.EditFormat, value, true); }
    }

    #endregion IFormatProperties Members



    #region AbstractParameter Members

    /// <summary>
    /// Gathers internal data and puts it into a list of serialization elements.
    /// </summary>
    /// <param name="propertyData">List of data serialization elements.</param>
    protected override void CollectPropertyData(List<PropertyData> propertyData)
    {
      // Add all the required sub-element serialization data first.
      base.CollectPropertyData(propertyData);

      // Each Int64 becomes eight bytes in platform byte order, e.g. Value 300 on little-endian
      // gives 2C 01 00 00 00 00 00 00. The entries follow the base's entries in the order Value,
      // DefaultValue, MinimumValue, MaximumValue.
      propertyData.Add(new PropertyData(PropertyIds.Value, BitConverter.GetBytes(this.Value)));
      propertyData.Add(new PropertyData(PropertyIds.DefaultValue, BitConverter.GetBytes(this.DefaultValue)));
      propertyData.Add(new PropertyData(PropertyIds.MinimumValue, BitConverter.GetBytes(this.MinimumValue)));
      propertyData.Add(new PropertyData(PropertyIds.MaximumValue, BitConverter.GetBytes(this.MaximumValue)));
    }


    /// <summary>
    /// Applies data from a list of serialized elements to an internal or external referenced object.
    /// </summary>
    /// <param name="propertyData">Serialized data elements.</param>
    protected override void ApplyPropertyData(List<PropertyData> propertyData)
    {
      // Call this version's base method.
      base.ApplyPropertyData(propertyData);

      // Add property value.
      PropertyData pdValueProperty = propertyData.FirstOrDefault(it => it.PropertyId == (PropertyIds.Value));
      // An absent entry leaves the current Value as it is; for a repeated id only the first entry
      // found is used.
      if (pdValueProperty != null)
      {
        // ToInt64 reads bytes 0 to 7 and ignores any beyond. An entry shorter than eight bytes,
        // such as one holding four bytes, makes BitConverter throw.
        this.Value = (Int64)BitConverter.ToInt64(pdValueProperty.Data, 0);
      }
      // Add default value property.
      PropertyData pdDefaultValueProperty = propertyData.FirstOrDefault(it => it.PropertyId == (PropertyIds.DefaultValue));
      if (pdDefaultValueProperty != null)
      {
        this.DefaultValue = (Int64)BitConverter.ToInt64(pdDefaultValueProperty.Data, 0);
      }
      // Add minimum value property.
      PropertyData pdMinimumValueProperty = propertyData.FirstOrDefault(it => it.PropertyId == (PropertyIds.MinimumValue));
      if (pdMinimumValueProperty != null)
      {
        // Decoding uses the reader's byte order, matching GetBytes in CollectPropertyData when
        // both run with the same byte order.
        this.MinimumValue = BitConverter.ToInt64(pdMinimumValueProperty.Data, 0);
      }
      // Add maximum value propery.
      PropertyData pdMaximumValueProperty = propertyData.FirstOrDefault(it => it.PropertyId == (PropertyIds.MaximumValue));
      if (pdMaximumValueProperty != null)
      {
        this.MaximumValue = (Int64)BitConverter.ToInt64(pdMaximumValueProperty.Data, 0);
      }
    }


    /// <summary>
    /// Bases upon a given property supplied determine if a parameter's internal values are valid.
    /// </summary>
    /// <param name="propertyId">Id of the updated property.</param>
    protected override void ValidateInternal(ushort propertyId)
    {
      // After the base validation, the ids handled below get their IsValid and ValidationError
      // replaced by this override's result.
      base.ValidateInternal(propertyId);

      switch (propertyId)
      {
        // Any id not listed here bypasses the checks and leaves IsValid and ValidationError as
        // they were.
        case (PropertyIds.All):
        case (PropertyIds.Value):
        case (PropertyIds.MaximumValue):
        case (PropertyIds.MinimumValue):
        case 22:
        case 29:
          {
            // The discrete check runs first, so a value failing both shows only the discrete-value
            // error; break skips the range check.
            if (!ValidateWithAllowableDiscreteValues())
            {
              this.IsValid = false;
              this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
              break;
            }
            if (!ValidateWithValueRange())
            {
              this.IsValid = false;
              // The token gets the current bounds as arguments; e.g. Minimum 0, Maximum 1000 and
              // Value 5000 yields Validation_ValueOutOfRange with 0 and 1000.
              this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", this.MinimumValue, this.MaximumValue);
              break;
            }
            // Reached only if both checks pass; setting ValidationError to null removes an error
            // left by an earlier failure.
            this.IsValid = true;
            this.ValidationError = null;
          }
          break;
      }
    }
    #endregion AbstractParameter Members


    #region Private Helpers

    private bool ValidateWithValueRange()
    {
      Comparer<Int64> comparer = Comparer<Int64>.Default;
      // Both bounds are inclusive: Minimum 5 with Maximum 5 admits only 5. Minimum 10 with Maximum
      // 0 admits nothing, since 5, for example, is below 10.
      if (comparer.Compare(this.Value, this.MinimumValue) >= 0 && comparer.Compare(this.Value, this.MaximumValue) <= 0)
      {
        return true;
      }
      // fail
      return false;
    }

    private bool ValidateWithAllowableDiscreteValues()
    {
      // Whether the value is allowed is up to the base class's IsValidDiscreteValue; this only
      // passes the current Value.
      if (this.IsValidDiscreteValue(this.Value))
      {
        return true;
      }
      return false;
    }

    #endregion Private Helpers
  }
}
