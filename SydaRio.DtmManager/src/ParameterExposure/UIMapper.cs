/*
 * Copies an IParameter's properties into a ParameterUiInfo for display, and writes a value coming
 * from the UI back into the parameter. GetControlData and the id-based ApplyParameterUiValue look
 * the parameter up through IParameterAccess and then call the IParameter overloads.
 * CreateControlData checks its arguments and calls MapParameterInfo. MapParameterInfo copies each
 * property the parameter has, translating resource tokens through the resource provider, and ends
 * by deriving a state message from the fields it has just set. Visibility and changeability come
 * from the permission object unless the parameter's own Visible property is false. In that case
 * the control is forced hidden, disabled and unmodified, and validity and availability errors are
 * suppressed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.ParameterAccess;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.UserManagement;

using DistinctValue = SydaRio.DtmManager.Parameter.Types.DistinctValue;
using EnumerationEntry = SydaRio.DtmManager.Parameter.Types.EnumerationEntry;

namespace SydaRio.DtmManager.ParameterExposure
{
    /// <summary>
    /// Keeps no state of its own beyond the three readonly fields set in the constructor, so one
    /// instance can map any number of parameters.
    /// </summary>
    public class UiMapper
    {
        protected readonly IResourceProvider _resourceProvider;
        protected readonly IParameterAccessPermission _parameterAccessPermission;
        /// <summary>
        /// Optional; when null, TranslateToken calls the provider overload that takes no culture
        /// argument.
        /// </summary>
        protected readonly CultureInfo _cultureInfo;

        /// <summary>
        /// Leaves the culture null, so every translation goes through the provider overload without
        /// a culture.
        /// </summary>
        public UiMapper(IParameterAccessPermission parameterAccessPermission, IResourceProvider resourceProvider) :
            this(parameterAccessPermission, resourceProvider, null)
        {
        }

        public UiMapper(IParameterAccessPermission parameterAccessPermission, IResourceProvider resourceProvider, CultureInfo culture)
        {
            // Both dependencies are required; only the culture may be null.
            if(resourceProvider == null)
                throw new ArgumentNullException("resourceProvider");

            if(parameterAccessPermission == null)
                throw new ArgumentNullException("parameterAccessPermission");

            _resourceProvider = resourceProvider;
            _parameterAccessPermission = parameterAccessPermission;
            _cultureInfo = culture;
        }

        /// <summary>
        /// Returns up to date control data reflecting the actual state of the parameter represented by control
        /// </summary>
        /// <param name="parameterAccess">parameter access</param>
        /// <param name="parameterId">parameter id</param>
        /// <param name="parameterUiInfo">control data to create</param>
        public void GetControlData(IParameterAccess parameterAccess, string parameterId, ParameterUiInfo parameterUiInfo)
        {
            if(parameterAccess == null)
                throw new ArgumentNullException("parameterAccess");
            if(string.IsNullOrEmpty(parameterId))
                throw new ArgumentException("Parameter id can't be null or empty.", "parameterId");
            if(parameterUiInfo == null) 
                throw new ArgumentNullException("parameterUiInfo");

            // The lookup result is passed on unchecked; a null result reaches CreateControlData
            // and raises ArgumentNullException for "parameter" there.
            IParameter parameter = parameterAccess.GetParameter(parameterId);

            CreateControlData(parameter, parameterUiInfo);
        }

        /// <summary>
        /// Returns the up to date control data reflecting the actual state of the parameter represented by control
        /// </summary>
        /// <param name="parameter">parameter</param>
        /// <param name="parameterUiInfo">control data to create</param>
        public virtual void CreateControlData(IParameter parameter, ParameterUiInfo parameterUiInfo)
        {
            if(parameter == null)
                throw new ArgumentNullException("parameter");
            if(parameterUiInfo == null)
                throw new ArgumentNullException("parameterUiInfo");

            MapParameterInfo(parameter, parameterUiInfo);
        }

        /// <summary>
        /// Fills the parameter with UI data
        /// </summary>
        /// <param name="parameterAccess">parameter access</param>
        /// <param name="parameterId">parameter Id</param>
        /// <param name="parameterUiInfo">Parameter UI data</param>
        public virtual void ApplyParameterUiValue(IParameterAccess parameterAccess, string parameterId, ParameterUiInfo parameterUiInfo)
        {
            if(parameterAccess == null)
                throw new ArgumentNullException("parameterAccess");
            if(string.IsNullOrEmpty(parameterId))
                throw new ArgumentException("Parameter id can't be null or empty.", "parameterId");
            if(parameterUiInfo == null)
                throw new ArgumentNullException("parameterUiInfo");

            //get to update parameter
            IParameter parameter = parameterAccess.GetParameter(parameterId);
            //apply values to parameter
            ApplyParameterUiValue(parameter, parameterUiInfo);
        }

        /// <summary>
        /// Fills the parameter with UI data
        /// </summary>
        /// <param name="parameter">the parameter to set the values in</param>
        /// <param name="parameterUiInfo">the parameter ui info to get the values from</param>
        public virtual void ApplyParameterUiValue(IParameter parameter, ParameterUiInfo parameterUiInfo)
        {
            if(parameter == null)
                throw new ArgumentNullException("parameter");
            if(parameterUiInfo == null)
                throw new ArgumentNullException("parameterUiInfo");

            // A parameter without a Value property is left unchanged, so applying UI data to it
            // does nothing and raises no error.
            if(parameter.HasProperty(PropertyIds.Value))
            {
                // The value is deserialized as a plain object and handed to SetProperty without
                // conversion, so matching the parameter's expected type is left to SetProperty.
                var val = parameterUiInfo.SerializedValue.Deserialize<object>();
                parameter.SetProperty(PropertyIds.Value, val);
            }
        }

        #region private methods

        /// <summary>
        /// Each field is written only when HasProperty reports the matching property. For missing
        /// properties, the passed-in ParameterUiInfo keeps whatever it already held, so a reused
        /// instance retains earlier values for them.
        /// </summary>
        protected virtual void MapParameterInfo(IParameter parameter, ParameterUiInfo parameterUiInfo)
        {
            parameterUiInfo.Id = parameter.Id;
            // Hiding takes effect only when Visible exists and is false. If Visible is absent or
            // true, the permission object alone decides whether the control is enabled and
            // visible.
            if(parameter.HasProperty(PropertyIds.Visible) && !parameter.GetProperty<bool>(PropertyIds.Visible))
            {
                parameterUiInfo.Modified = false;
                parameterUiInfo.Enabled = false;
                parameterUiInfo.Visible = false;
            }
            else
            {
                // Modified mirrors IsDirty and later selects the modified state message.
                parameterUiInfo.Modified = parameter.IsDirty;
                parameterUiInfo.Enabled = _parameterAccessPermission.IsChangeable(parameter);
                parameterUiInfo.Visible = _parameterAccessPermission.IsVisible(parameter);
            }

            // is parameter available
            if(parameter.HasProperty(PropertyIds.IsInsecure))
            {
                // if present take available attribute in this case - the ui will do it by itself
                if(parameter.HasProperty(PropertyIds.Visible) && !parameter.GetProperty<bool>(PropertyIds.Visible))
                {
                    // A hidden parameter is reported as available even when it is insecure, so it
                    // cannot produce the insecure state message.
                    parameterUiInfo.Available = true;
                }
                else
                {
                    // Available is the negation of IsInsecure: IsInsecure true gives Available
                    // false, which SetStateMessage turns into an insecure or semantic-error
                    // message.
                    parameterUiInfo.Available = !parameter.GetProperty<bool>(PropertyIds.IsInsecure);
                }
            }

            // lock the paramter because of wrong fdt 1.2 interpretation
            if(parameter.HasProperty(PropertyIds.IsEditable))
            {
                // if present take available attribute in this case - the ui will do it by itself
                if (parameter.HasProperty(PropertyIds.Visible) && !parameter.GetProperty<bool>(PropertyIds.Visible))
                {
                    // When IsEditable is present, a hidden parameter is read-only even if
                    // IsEditable is true.
                    parameterUiInfo.ReadOnly = true;
                }
                else
                {
                    parameterUiInfo.ReadOnly = !parameter.GetProperty<bool>(PropertyIds.IsEditable);
                }
            }

            if(parameter.HasProperty(PropertyIds.Unit))
                parameterUiInfo.Unit = TranslateToken(parameter.GetProperty<ResourceToken>(PropertyIds.Unit));

            // Refreshing feeds the lowest-priority state message in SetStateMessage.
            if(parameter.HasProperty(PropertyIds.IsDynamic))
                parameterUiInfo.Refreshing = parameter.GetProperty<bool>(PropertyIds.IsDynamic);

            // Copied as a raw string without translation. SetStateMessage shows it when the
            // parameter is unavailable.
            if(parameter.HasProperty(PropertyIds.ErrorInfo))
                parameterUiInfo.SemanticError = parameter.GetProperty<string>(PropertyIds.ErrorInfo);

            if(parameter.HasProperty(PropertyIds.IsValid))
            {
                if (parameter.HasProperty(PropertyIds.Visible) && !parameter.GetProperty<bool>(PropertyIds.Visible))
                {
                    // Hidden parameters always report valid, so their validation error cannot
                    // become the state message.
                    parameterUiInfo.Valid = true;
                }
                else
                {
                    parameterUiInfo.Valid = parameter.GetProperty<bool>(PropertyIds.IsValid);
                }
            }

            // The error text is cleared when the parameter is hidden or when IsValid is present
            // and true. It is translated when IsValid is false or absent. For example,
            // ValidationError present without IsValid still shows the translated text.
            if(parameter.HasProperty(PropertyIds.ValidationError))
            {
                if (parameter.HasProperty(PropertyIds.Visible) && !parameter.GetProperty<bool>(PropertyIds.Visible))
                {
                    parameterUiInfo.ValidationError = null;
                }
                else if (parameter.HasProperty(PropertyIds.IsValid) && parameter.GetProperty<bool>(PropertyIds.IsValid))
                {
                    parameterUiInfo.ValidationError = null;
                }
                else
                {
                    parameterUiInfo.ValidationError = TranslateToken(parameter.GetProperty<ResourceToken>(PropertyIds.ValidationError));
                }
            }

            if(parameter.HasProperty(PropertyIds.Label))
                parameterUiInfo.Label = TranslateToken(parameter.GetProperty<ResourceToken>(PropertyIds.Label));

            if(parameter.HasProperty(PropertyIds.Description))
                parameterUiInfo.Description = TranslateToken(parameter.GetProperty<ResourceToken>(PropertyIds.Description));

            if(parameter.HasProperty(PropertyIds.DisplayFormat))
                parameterUiInfo.DisplayFormat = parameter.GetProperty<string>(PropertyIds.DisplayFormat);

            if(parameter.HasProperty(PropertyIds.EditFormat))
                parameterUiInfo.EditFormat = parameter.GetProperty<string>(PropertyIds.EditFormat);

            // Precision is read as a short; a differently typed stored value depends on
            // GetProperty's handling.
            if(parameter.HasProperty(PropertyIds.Precision))
                parameterUiInfo.Precision = parameter.GetProperty<short>(PropertyIds.Precision);

            if(parameter.HasProperty(PropertyIds.Value))
            {
                var currentValue = parameter.GetProperty<object>(PropertyIds.Value);
                // A null value leaves the existing SerializedValue as it was rather than
                // serializing null.
                if(currentValue != null)
                    parameterUiInfo.SerializedValue.Serialize(currentValue);
            }

            if(parameter.HasProperty(PropertyIds.DistinctValues))
            {
                // A null collection leaves DistinctValues as it was; an empty one yields an empty
                // array.
                var values = parameter.GetProperty<IEnumerable>(PropertyIds.DistinctValues);

                if(values != null)
                {
                    var distinctValueUiInfos = new List<DistinctValueUiInfo>();
                    foreach (var val in values)
                    {
                        // Items that are not DistinctValue are skipped. The rest keep their
                        // enumeration order, and each gets its own SerializedValue.
                        var distinctValue = val as DistinctValue;
                        if (distinctValue != null)
                        {
                            var serVal = new SerializedValue();
                            serVal.Serialize(distinctValue.GetValue());
                            var distinctValueUiInfo = new DistinctValueUiInfo
                                {
                                    Index = distinctValue.Index,
                                    Caption = TranslateToken(distinctValue.Caption),
                                    SerializedValue = serVal
                                };
                            distinctValueUiInfos.Add(distinctValueUiInfo);
                        }
                    }

                    parameterUiInfo.DistinctValues = distinctValueUiInfos.ToArray();
                }
            }

            if (parameter.HasProperty(PropertyIds.Entries))
            {
                var values = parameter.GetProperty<IEnumerable>(PropertyIds.Entries);

                var enumEntryUiInfos = new List<EnumEntryUiInfo>();
                foreach (var val in values)
                {
                    // Non-EnumerationEntry items are skipped. The entry's Value becomes the UI
                    // Index, so the UI identifies entries by value rather than by position.
                    var enumEntry = val as EnumerationEntry;
                    if (enumEntry != null)
                    {
                        var enumEntryUiInfo = new EnumEntryUiInfo
                            {
                                Index = enumEntry.Value, 
                                Caption = TranslateToken(enumEntry.Caption),
                            };
                        enumEntryUiInfos.Add(enumEntryUiInfo);
                    }
                }

                parameterUiInfo.EnumEntries = enumEntryUiInfos.ToArray();
            }

            // The true and false captions are set independently; either may be present without the
            // other.
            if (parameter.HasProperty(PropertyIds.LabelForTrue))
            {
                parameterUiInfo.LabelForTrue = TranslateToken(parameter.GetProperty<ResourceToken>(PropertyIds.LabelForTrue));
            }
            if (parameter.HasProperty(PropertyIds.LabelForFalse))
            {
                parameterUiInfo.LabelForFalse = TranslateToken(parameter.GetProperty<ResourceToken>(PropertyIds.LabelForFalse));
            }


            //set state message
            SetStateMessage(parameterUiInfo);
        }

        /// <summary>
        /// Picks the provider overload by whether a culture was supplied at construction.
        /// </summary>
        protected string TranslateToken(ResourceToken token)
        {
            if (_cultureInfo == null)
                return _resourceProvider.TranslateToken(token);

            return _resourceProvider.TranslateToken(token, _cultureInfo);
        }

        /// <summary>
        /// Reads only fields already written to parameterUiInfo, so it has to run after all mapping
        /// steps.
        /// </summary>
        protected virtual void SetStateMessage(ParameterUiInfo parameterUiInfo)
        {
            //set state
            string state;
            // The first matching case wins: invalid gives the validation error (possibly null),
            // then modified, then unavailable without a semantic error gives the insecure text,
            // then unavailable with one gives that error, then refreshing, otherwise empty. Unset
            // flags match nothing. For example, Valid false and Modified true yields the
            // validation error, not the modified text.
            if (parameterUiInfo.Valid.HasValue && parameterUiInfo.Valid.Value == false)
                state = parameterUiInfo.ValidationError;
            else if (parameterUiInfo.Modified.HasValue && parameterUiInfo.Modified.Value == true)
                state = TranslateToken(new ResourceToken("dtmMANAGER3_Standard_Library", "ModifiedState"));
            else if (parameterUiInfo.Available.HasValue && parameterUiInfo.Available.Value == false && string.IsNullOrEmpty(parameterUiInfo.SemanticError))
                state = TranslateToken(new ResourceToken("dtmMANAGER3_Standard_Library", "InSecureState"));
            else if (parameterUiInfo.Available.HasValue && parameterUiInfo.Available.Value == false)
                    state = parameterUiInfo.SemanticError;
            else if (parameterUiInfo.Refreshing.HasValue && parameterUiInfo.Refreshing.Value == true)
                state = TranslateToken(new ResourceToken("dtmMANAGER3_Standard_Library", "RefreshingState"));
            else
                state = string.Empty;

            // set state
            parameterUiInfo.StateMessage = state;
        }
        #endregion
    }
}
