using System;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary>
  /// UI information about a property of an array elemnt.
  /// </summary>
  public class ArrayElementPropertyUiInfo : ParameterUiInfo
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public ArrayElementPropertyUiInfo()
    {
    }

    /// <summary>
    /// Converts a ParameterUiInfo to a ArrayElementPropertyUiInfo.
    /// </summary>
    /// <param name="parameterUiInfo">ParameterUiInfo to convert.</param>
    public ArrayElementPropertyUiInfo(ParameterUiInfo parameterUiInfo)
    {
      if (parameterUiInfo == null)
      {
        throw new ArgumentNullException("parameterUiInfo");
      }

      // Copies every UI property one by one. ArrayElementId and ArrayElementPropertyName are left
      // null for the caller to set.
      Available = parameterUiInfo.Available;
      Enabled = parameterUiInfo.Enabled;
      ReadOnly = parameterUiInfo.ReadOnly;
      Label = parameterUiInfo.Label;
      Modified = parameterUiInfo.Modified;
      Refreshing = parameterUiInfo.Refreshing;
      SemanticError = parameterUiInfo.SemanticError;
      Id = parameterUiInfo.Id;
      Description = parameterUiInfo.Description;
      Unit = parameterUiInfo.Unit;
      Visible = parameterUiInfo.Visible;
      Valid = parameterUiInfo.Valid;
      ValidationError = parameterUiInfo.ValidationError;
      DisplayFormat = parameterUiInfo.DisplayFormat;
      EditFormat = parameterUiInfo.EditFormat;
      Precision = parameterUiInfo.Precision;
      StateMessage = parameterUiInfo.StateMessage;

      // The value and the lists of choices are assigned directly rather than rebuilt.
      SerializedValue = parameterUiInfo.SerializedValue;
      DistinctValues = parameterUiInfo.DistinctValues;
      EnumEntries = parameterUiInfo.EnumEntries;
      LabelForFalse = parameterUiInfo.LabelForFalse;
      LabelForTrue = parameterUiInfo.LabelForTrue;
    }

    /// <summary>
    /// Gets or sets the Id of the array element this parameter represents.
    /// </summary>
    public string ArrayElementId { get; set; }

    /// <summary>
    /// Gets or sets the name of the parameter property in the DeviceData object this parameter represents.
    /// </summary>
    public string ArrayElementPropertyName { get; set; }
  }
}
