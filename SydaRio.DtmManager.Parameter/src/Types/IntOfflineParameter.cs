/*
 * Holds a 32-bit integer parameter whose value, default, minimum and maximum live in the base
 * class's property store and are read and written by property id. CollectPropertyData turns the
 * four numbers into byte arrays, and ApplyPropertyData reads them back; each calls its base
 * version first. ValidateInternal runs after the base validation for a set of property ids. It
 * sets IsValid and ValidationError by checking the value first against the allowed discrete values
 * and then against the inclusive minimum–maximum range.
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
  /// Int32 is the type argument given to the discrete-value base, matching the type of Value that
  /// IsValidDiscreteValue is called with.
  /// </summary>
  public class IntOfflineParameter : DiscreteValueTypeParameter<Int32>, IIntOfflineParameter
  {
    #region Constructor

    public IntOfflineParameter(ValueSource valueSource)
      : base(valueSource)
    {
    }

    #endregion Constructor


    #region IValueProperties Members

    public int Value
    {
      // Value, GetValue and SetValue all use the PropertyIds.Value slot, so typed and untyped
      // access share one stored number.
      get { return GetInternalValue<Int32>(PropertyIds.Value); }
      set { SetInternalValue(PropertyIds.Value, value); }
    }

    public Int32 DefaultValue
    {
      get { return GetInternalValue<Int32>(PropertyIds.DefaultValue); }
      set { SetInternalValue(PropertyIds.DefaultValue, value); }
    }

    /// <summary>
    /// The slot is read as object, so the Int32 comes back boxed.
    /// </summary>
    public object GetValue()
    {
      return GetInternalValue<object>(PropertyIds.Value);
    }

    public void SetValue(object value)
    {
      // The object is passed through as given; this class does no conversion to Int32 before
      // storing it.
      SetInternalValue(PropertyIds.Value, value);
    }

    #endregion IValueProperties Members


    #region ISingleValueProperties Members

    public int MinimumValue
    {
      get { return GetInternalValue<Int32>(PropertyIds.MinimumValue); }
      set { SetInternalValue(PropertyIds.MinimumValue, value); }
    }

    public int MaximumValue
    {
      get { return GetInternalValue<Int32>(PropertyIds.MaximumValue); }
      set { SetInternalValue(PropertyIds.MaximumValue, value); }
    }

    #endregion ISingleValueProperties Members


    #region IFormatProperties Members

    public string DisplayFormat
    {
      get { return GetInternalValue<string>(PropertyIds.DisplayFormat); }
      // Unlike the numeric properties, the format strings are stored through SetValueByConstant
      // with the flag true.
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

      // Each Int32 becomes four bytes in the platform's byte order, e.g. Value 300 on a
      // little-endian machine gives 2C 01 00 00. These entries follow whatever the base call
      // added, in the order Value, DefaultValue, MinimumValue, MaximumValue.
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
      // If the entry is absent, the current Value is kept, so a partial list overwrites only what
      // it carries. Because FirstOrDefault is used, only the first of duplicate ids counts.
      if (pdValueProperty != null)
      {
        // ToInt32 reads bytes 0 to 3 in the reader's byte order. BitConverter throws if fewer than
        // four bytes are present, and bytes past the fourth are ignored.
        this.Value = (Int32)BitConverter.ToInt32(pdValueProperty.Data, 0);
      }
      // Add default value property.
      PropertyData pdDefaultValueProperty = propertyData.FirstOrDefault(it => it.PropertyId == (PropertyIds.DefaultValue));
      if (pdDefaultValueProperty != null)
      {
        this.DefaultValue = (Int32)BitConverter.ToInt32(pdDefaultValueProperty.Data, 0);
      }
      // Add minimum value property.
      PropertyData pdMinimumValueProperty = propertyData.FirstOrDefault(it => it.PropertyId == (PropertyIds.MinimumValue));
      if (pdMinimumValueProperty != null)
      {
        this.MinimumValue = BitConverter.ToInt32(pdMinimumValueProperty.Data, 0);
      }
      // Add maximum value propery.
      PropertyData pdMaximumValueProperty = propertyData.FirstOrDefault(it => it.PropertyId == (PropertyIds.MaximumValue));
      if (pdMaximumValueProperty != null)
      {
        this.MaximumValue = (Int32)BitConverter.ToInt32(pdMaximumValueProperty.Data, 0);
      }
    }


    /// <summary>
    /// Bases upon a given property supplied determine if a parameter's internal values are valid.
    /// </summary>
    /// <param name="propertyId">Id of the updated property.</param>
    protected override void ValidateInternal(ushort propertyId)
    {
      // Base validation runs first; for the ids handled below, this override then overwrites
      // IsValid and ValidationError with its own result.
      base.ValidateInternal(propertyId);

      switch (propertyId)
      {
        // Only these ids trigger the checks; any other id leaves IsValid and ValidationError
        // untouched by this override.
        case (PropertyIds.All):
        case (PropertyIds.Value):
        case (PropertyIds.MaximumValue):
        case (PropertyIds.MinimumValue):
        case 22:
        case 29:
          {
            // The discrete check runs first, so a value failing both checks reports only the
            // discrete-value error; break leaves the switch before the range check.
            if (!ValidateWithAllowableDiscreteValues())
            {
              this.IsValid = false;
              this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
              break;
            }
            if (!ValidateWithValueRange())
            {
              this.IsValid = false;
              // The bounds go into the token as arguments; e.g. Minimum 0, Maximum 10 and Value 12
              // gives Validation_ValueOutOfRange with 0 and 10.
              this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", this.MinimumValue, this.MaximumValue);
              break;
            }
            // Reached only when both checks pass; clearing ValidationError drops an error left
            // from an earlier failed run.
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
      Comparer<Int32> comparer = Comparer<Int32>.Default;
      // Both bounds are inclusive: with Minimum 5 and Maximum 5 only 5 passes. If Minimum exceeds
      // Maximum nothing passes; e.g. Minimum 10, Maximum 0 rejects 5 because 5 is below 10.
      if (comparer.Compare(this.Value, this.MinimumValue) >= 0 && comparer.Compare(this.Value, this.MaximumValue) <= 0)
      {
        return true;
      }
      // fail
      return false;
    }

    private bool ValidateWithAllowableDiscreteValues()
    {
      // Whether the value is allowed is decided entirely by the base class's IsValidDiscreteValue;
      // this wrapper only passes the current Value.
      if (this.IsValidDiscreteValue(this.Value))
      {
        return true;
      }
      return false;
    }

    #endregion Private Helpers
  }
}
