/*
 * Holds a 32-bit integer parameter for the online side: it keeps value, default, limits and
 * formats, plus readable, writeable, insecure and dynamic flags and an error text, all in the base
 * class's store keyed by property id. CollectPropertyData and ApplyPropertyData move only the four
 * numbers to and from byte arrays, after their base versions run. ValidateInternal follows the
 * base validation. For selected property ids it tests the discrete values before the inclusive
 * range and records the first failure in IsValid and ValidationError.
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
  /// The Int32 type argument makes the base's discrete-value handling work on the same type as
  /// Value.
  /// </summary>
  public class IntOnlineParameter : DiscreteValueTypeParameter<Int32>, IIntOnlineParameter
  {
    #region Constructor

    public IntOnlineParameter(ValueSource valueSource)
      : base(valueSource)
    {
    }

    #endregion Constructor


    #region IValueProperties Members

    public int Value
    {
      // Typed Value and the untyped GetValue/SetValue pair share the PropertyIds.Value slot.
      get { return GetInternalValue<Int32>(PropertyIds.Value); }
      set { SetInternalValue(PropertyIds.Value, value); }
    }

    public Int32 DefaultValue
    {
      get { return GetInternalValue<Int32>(PropertyIds.DefaultValue); }
      set { SetInternalValue(PropertyIds.DefaultValue, value); }
    }

    public object GetValue()
    {
      // Reading the slot as object hands back the Int32 boxed.
      return GetInternalValue<object>(PropertyIds.Value);
    }

    public void SetValue(object value)
    {
      // The argument is stored as passed, with no conversion to Int32 in this class.
      SetInternalValue(PropertyIds.Value, value);
    }

    #endregion IValueProperties Members


    #region IOnlineProperties

    public bool IsReadable
    {
      get { return GetInternalValue<Boolean>(PropertyIds.IsReadable); }
      // IsReadable, IsWriteable and IsInsecure are plain Boolean slots written through
      // SetInternalValue, like the numeric properties.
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
      // IsDynamic is written through SetValueByConstant with the flag true, the same route the two
      // format strings take.
      set { SetValueByConstant(PropertyIds.IsDynamic, value, true); }
    }

    public string ErrorInfo
    {
      get { return GetInternalValue<string>(PropertyIds.ErrorInfo); }
      // ErrorInfo is a string slot stored through SetInternalValue.
      set { SetInternalValue(PropertyIds.ErrorInfo, value); }
    }

    #endregion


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
      // Format strings go through SetValueByConstant with true, not SetInternalValue.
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

      // This override adds only the four numbers, each as four bytes in platform byte order, e.g.
      // 300 gives 2C 01 00 00 on little-endian. The flags, ErrorInfo and formats are not added
      // here.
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
      // An absent entry keeps the current Value; with duplicate ids FirstOrDefault takes only the
      // first one.
      if (pdValueProperty != null)
      {
        // ToInt32 decodes bytes 0 to 3 and ignores the rest. An entry shorter than four bytes
        // makes BitConverter throw, which stops the remaining properties from being applied.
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
        // Decoding uses the reader's byte order, which matches GetBytes in CollectPropertyData
        // when both run with the same byte order.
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
      // The base validation runs first. For the ids below, the result here replaces whatever
      // IsValid and ValidationError held.
      base.ValidateInternal(propertyId);

      switch (propertyId)
      {
        // Ids outside this list skip the checks, so IsValid and ValidationError are not changed by
        // this override.
        case (PropertyIds.All):
        case (PropertyIds.Value):
        case (PropertyIds.MaximumValue):
        case (PropertyIds.MinimumValue):
        case 22:
        case 29:
          {
            // The discrete test comes first, so a value failing both reports only
            // Validation_InvalidDiscreteValue; break exits the switch before the range test.
            if (!ValidateWithAllowableDiscreteValues())
            {
              this.IsValid = false;
              this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_InvalidDiscreteValue");
              break;
            }
            if (!ValidateWithValueRange())
            {
              this.IsValid = false;
              // The token carries the current bounds; e.g. Minimum -5, Maximum 5 and Value 9 gives
              // Validation_ValueOutOfRange with -5 and 5.
              this.ValidationError = new ResourceToken("dtmMANAGER3_Parameter_Core", "Validation_ValueOutOfRange", this.MinimumValue, this.MaximumValue);
              break;
            }
            // Reached only when both tests pass; nulling ValidationError clears an error from a
            // previous failed validation.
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
      // Both bounds are inclusive: with Minimum 1 and Maximum 3, the values 1, 2 and 3 pass and 0
      // and 4 fail. If Minimum is greater than Maximum, no value can pass.
      if (comparer.Compare(this.Value, this.MinimumValue) >= 0 && comparer.Compare(this.Value, this.MaximumValue) <= 0)
      {
        return true;
      }
      // fail
      return false;
    }

    private bool ValidateWithAllowableDiscreteValues()
    {
      // The allowed-value rule belongs entirely to the base class's IsValidDiscreteValue; only the
      // current Value is handed over.
      if (this.IsValidDiscreteValue(this.Value))
      {
        return true;
      }
      return false;
    }

    #endregion Private Helpers
  }
}
