/*
 * Holds a 64-bit integer parameter for the online side: value, default, limits and formats, plus
 * readable, writeable, insecure and dynamic flags and an error text, all in the base class's store
 * keyed by property id. CollectPropertyData and ApplyPropertyData move only the four numbers to
 * and from eight-byte arrays, after their base versions. ValidateInternal follows the base
 * validation. For selected ids it tests the discrete values before the inclusive range and records
 * the first failure in IsValid and ValidationError.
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
  /// The Int64 type argument aligns the base's discrete-value handling with the type of Value.
  /// </summary>
  public class LongOnlineParameter : DiscreteValueTypeParameter<Int64>, ILongOnlineParameter
  {
    #region Constructor

    public LongOnlineParameter(ValueSource valueSource)
      : base(valueSource)
    {
    }

    #endregion Constructor


    #region IValueProperties Members

    public long Value
    {
      // Value and the untyped GetValue/SetValue pair both use the PropertyIds.Value slot.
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
      // Reading as object gives back the Int64 boxed.
      return GetInternalValue<object>(PropertyIds.Value);
    }

    public void SetValue(object value)
    {
      // The argument is stored as passed; this class does not convert it to Int64.
      SetInternalValue(PropertyIds.Value, value);
    }

    #endregion IValueProperties Members


    #region IOnlineProperties

    public bool IsReadable
    {
      get { return GetInternalValue<Boolean>(PropertyIds.IsReadable); }
      // IsReadable, IsWriteable and IsInsecure are Boolean slots written through SetInternalValue,
      // like the numeric properties.
      set { SetInternalValue(PropertyIds.IsReadable, value); }
    }

    public bool IsWriteable
    {
      get { return GetInternalValue<Boolean>(PropertyIds.IsWriteable); }
      set { SetInternalValue(PropertyIds.IsWriteable, value); }
    }

    public Boolean IsInsecure
    {
      get { return GetInternalValue<Boolean>(PropertyIds.IsInsecure); }
      set { SetInternalValue(PropertyIds.IsInsecure, value); }
    }

    public bool IsDynamic
    {
      get { return GetInternalValue<Boolean>(PropertyIds.IsDynamic); }
      // IsDynamic takes the SetValueByConstant route with true, the same one the format strings
      // use.
      set { SetValueByConstant(PropertyIds.IsDynamic, value, true); }
    }

    public string ErrorInfo
    {
      get { return GetInternalValue<string>(PropertyIds.ErrorInfo); }
      // ErrorInfo is a string slot written through SetInternalValue.
      set { SetInternalValue(PropertyIds.ErrorInfo, value); }
    }

    #endregion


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
      // Format strings are written with SetValueByConstant and the flag true rather than
      // SetInternalValue.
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

      // Only the four numbers are added here, eight bytes each in platform byte order, e.g. 300
      // gives 2C 01 00 00 00 00 00 00 on little-endian. The flags, ErrorInfo and formats are not
      // added by this override.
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
      // Without an entry the current Value stays; if the id repeats, FirstOrDefault keeps only the
      // first.
      if (pdValueProperty != null)
      {
        // ToInt64 decodes bytes 0 to 7 and ignores the rest. A shorter entry makes BitConverter
        // throw, so the remaining properties are not applied.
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
      // The base validation runs first; the ids listed below then have IsValid and ValidationError
      // overwritten here.
      base.ValidateInternal(propertyId);

      switch (propertyId)
      {
        // Ids not listed skip the checks, so this override leaves IsValid and ValidationError
        // unchanged for them.
        case (PropertyIds.All):
        case (PropertyIds.Value):
        case (PropertyIds.MaximumValue):
        case (PropertyIds.MinimumValue):
        case 22:
        case 29:
          {
            // The discrete test precedes the range test, so a value failing both reports only the
            // discrete-value error; break leaves the switch early.
            if (!ValidateWithAllowableDiscreteValues())
            {
              this.IsValid = false;
              this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
              break;
            }
            if (!ValidateWithValueRange())
            {
              this.IsValid = false;
              // The current bounds become token arguments; e.g. Minimum -100, Maximum 100 and
              // Value 101 gives Validation_ValueOutOfRange with -100 and 100.
              this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", this.MinimumValue, this.MaximumValue);
              break;
            }
            // Reached only when both tests pass; nulling ValidationError clears an error from an
            // earlier run.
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
      // Both bounds are inclusive: with Minimum 1 and Maximum 3, values 1 to 3 pass and 0 or 4
      // fail. A Minimum above Maximum lets no value pass.
      if (comparer.Compare(this.Value, this.MinimumValue) >= 0 && comparer.Compare(this.Value, this.MaximumValue) <= 0)
      {
        return true;
      }
      // fail
      return false;
    }

    private bool ValidateWithAllowableDiscreteValues()
    {
      // The allowed-value rule is entirely the base class's IsValidDiscreteValue; this just passes
      // the current Value.
      if (this.IsValidDiscreteValue(this.Value))
      {
        return true;
      }
      return false;
    }

    #endregion Private Helpers
  }
}
