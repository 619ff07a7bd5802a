/*
 * Turns the properties of an IParameter into display strings, one property identifier at a time.
 * GetPropertyValue switches on the identifier. Simple properties are read directly: resource
 * tokens go through the resource provider and booleans through a fixed True/False conversion. The
 * value, format strings, numeric bounds, length limits and state are handed to helpers. The value
 * path checks the parameter's concrete online or offline type, tries a matching distinct-value
 * caption first, and otherwise formats the raw value with the parameter's display format and the
 * culture given to the constructor. A null parameter, an unknown identifier and most absent
 * properties produce an empty string.
 */
namespace SydaRio.DtmManager.Parameter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    using Globalization;
    using Types;

    /// <summary>
    /// Default implementation for <see cref="IParameterPropertyMapper"/>. This type maps <see cref="IParameter"/>'s properties to same structured string properties. The <see cref="IParameter"/>'s properties is human-readable values are expected.
    /// See <see cref="IParameter"/> for a list of available properties.
    /// </summary>
    public class DefaultParameterPropertyMapper : IParameterPropertyMapper
    {
        #region private constants

        /// <summary>the default float equality precision</summary>
        private const float FloatPrecision = 0.000001F;

        /// <summary>The default double equality precision</summary>
        private const double DoublePrecision = 0.0000000000000001F;
        #endregion

        #region Fields

        /// <summary>
        /// The resource provider service
        /// </summary>
        private readonly IResourceProvider _resourceProvider;

        /// <summary>
        /// The used culture
        /// </summary>
        private readonly CultureInfo _cultureInfo;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultParameterPropertyMapper"/> class.
        /// </summary>
        /// <param name="resourceProvider">The resource provider.</param>
        /// <param name="culture">The culture info.</param>
        public DefaultParameterPropertyMapper(IResourceProvider resourceProvider, CultureInfo culture)
        {
            // Both dependencies are required up front, because every translation and formatting
            // call below uses them; the readonly fields are assigned only here, so later methods
            // never see a null culture or provider.
            if (resourceProvider == null)
            {
                throw new ArgumentNullException("resourceProvider");
            }

            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }

            _resourceProvider = resourceProvider;
            _cultureInfo = culture;
        }

        #region Implementation of IParameterPropertyMapper

        /// <summary>
        /// Gets the string property with the specified <paramref name="propertyId" /> of the given <paramref name="parameter" />
        /// </summary>
        /// <param name="parameter">The parameter whose string property is obtained.</param>
        /// <param name="propertyId">The property identifier.</param>
        /// <returns>
        /// The string property with the specified property identifier.
        /// </returns>
        public virtual string GetPropertyValue(IParameter parameter, ushort propertyId)
        {
            // A null parameter gives an empty string instead of throwing, so callers can ask for
            // any property without checking the parameter first.
            if (parameter == null)
            {
                return string.Empty;
            }

            // Stays empty for any identifier not listed in the switch and for listed properties
            // that the parameter does not carry.
            string stringValue = string.Empty;

            switch (propertyId)
            {
                case PropertyIds.Id:
                    // The Id comes from the interface member itself, so no HasProperty check is
                    // made for it.
                    stringValue = parameter.Id;
                    break;
                case PropertyIds.ParameterIdentification:
                    // Token-valued properties are translated through the resource provider with
                    // the mapper's culture; the HasProperty guard keeps GetProperty from being
                    // called for a property the parameter lacks.
                    if (parameter.HasProperty(PropertyIds.ParameterIdentification))
                    {
                        stringValue = TranslateToken(parameter.GetProperty<ResourceToken>(PropertyIds.ParameterIdentification));
                    }
                    break;
                case PropertyIds.Value:
                    // Value, bounds, formats and lengths go to helpers that make their own
                    // HasProperty checks, so no guard is needed here.
                    stringValue = GetParameterValue(parameter);
                    break;
                case PropertyIds.Label:
                    if (parameter.HasProperty(PropertyIds.Label))
                    {
                        stringValue = TranslateToken(parameter.GetProperty<ResourceToken>(PropertyIds.Label));
                    }
                    break;
                case PropertyIds.MinimumValue:
                    stringValue = GetNumericParameterMinimumValue(parameter);
                    break;
                case PropertyIds.MaximumValue:
                    stringValue = GetNumericParameterMaximumValue(parameter);
                    break;
                case PropertyIds.IsChangingLocked:
                    if (parameter.HasProperty(PropertyIds.IsChangingLocked))
                    {
                        // Booleans go through ConvertBoolToString, so the text is the fixed "True"
                        // or "False" whatever the culture.
                        stringValue = ConvertBoolToString(parameter.GetProperty<bool>(PropertyIds.IsChangingLocked));
                    }
                    break;
                case PropertyIds.IsMemoryChangingLocked:
                    if (parameter.HasProperty(PropertyIds.IsMemoryChangingLocked))
                    {
                        stringValue = ConvertBoolToString(parameter.GetProperty<bool>(PropertyIds.IsMemoryChangingLocked));
                    }
                    break;
                case PropertyIds.IsCalculationChangingLocked:
                    if (parameter.HasProperty(PropertyIds.IsCalculationChangingLocked))
                    {
                        stringValue = ConvertBoolToString(parameter.GetProperty<bool>(PropertyIds.IsCalculationChangingLocked));
                    }
                    break;
                case PropertyIds.DisplayFormat:
                    stringValue = GetParameterDisplayFormat(parameter);
                    break;
                case PropertyIds.EditFormat:
                    stringValue = GetParameterEditFormat(parameter);
                    break;
                case PropertyIds.IsInsecure:
                    if (parameter.HasProperty(PropertyIds.IsInsecure))
                    {
                        stringValue = ConvertBoolToString(parameter.GetProperty<bool>(PropertyIds.IsInsecure));
                    }
                    break;
                case PropertyIds.IsResetable:
                    if (parameter.HasProperty(PropertyIds.IsResetable))
                    {
                        stringValue = ConvertBoolToString(parameter.GetProperty<bool>(PropertyIds.IsResetable));
                    }
                    break;
                case PropertyIds.IsValid:
                    if (parameter.HasProperty(PropertyIds.IsValid))
                    {
                        stringValue = ConvertBoolToString(parameter.GetProperty<bool>(PropertyIds.IsValid));
                    }
                    break;
                case PropertyIds.Language:
                    if (parameter.HasProperty(PropertyIds.Language))
                    {
                        // The language is returned as stored, without translation.
                        stringValue = parameter.GetProperty<string>(PropertyIds.Language);
                    }
                    break;
                case PropertyIds.Unit:
                    if (parameter.HasProperty(PropertyIds.Unit))
                    {
                        var unitToken = parameter.GetProperty<ResourceToken>(PropertyIds.Unit);
                        // A Unit property that is present but holds a null token yields an empty
                        // string instead of a translation call.
                        stringValue = unitToken == null ? string.Empty : TranslateToken(unitToken);
                    }
                    break;
                case PropertyIds.MaximumLength:
                    stringValue = GetStringParameterMaximumLength(parameter);
                    break;
                case PropertyIds.MinimumLength:
                    stringValue = GetStringParameterMinimumLength(parameter);
                    break;
                case PropertyIds.IsValueArrayAllowed:
                    if (parameter.HasProperty(PropertyIds.IsValueArrayAllowed))
                    {
                        stringValue = ConvertBoolToString(parameter.GetProperty<bool>(PropertyIds.IsValueArrayAllowed));
                    }
                    break;
                case PropertyIds.Description:
                    if (parameter.HasProperty(PropertyIds.Description))
                    {
                        stringValue = TranslateToken(parameter.GetProperty<ResourceToken>(PropertyIds.Description));
                    }
                    break;
                case PropertyIds.State:
                    if (parameter.HasProperty(PropertyIds.State))
                    {
                        // Only reached when the parameter carries a State property, but the text
                        // is built from the IsInsecure and IsValid flags, not from the State value
                        // itself.
                        stringValue = GenerateParameterState(parameter);
                    }
                    break;
            }

            return stringValue;
        }

        /// <summary>
        /// Gets the string value of the <paramref name="parameter" />
        /// </summary>
        /// <param name="parameter">The parameter whose string value is returned.</param>
        /// <returns>The string value of the parameter</returns>
        protected virtual string GetParameterValue(IParameter parameter)
        {
            // Without a Value property nothing else is read, not even the display format.
            if (!parameter.HasProperty(PropertyIds.Value))
            {
                return string.Empty;
            }

            // Read once for the numeric and date branches; an empty format makes the .NET ToString
            // calls use their general format, so an int 42 prints as "42".
            string displayFormat = GetParameterDisplayFormat(parameter);

            // The type checks run in order and the first match returns; each pair covers the
            // online and offline variant of one value type. Booleans skip the distinct-value
            // lookup and use their label tokens instead.
            if (parameter is BoolOnlineParameter || parameter is BoolOfflineParameter)
            {
                return ObtainBoolParameterValue(parameter);
            }

            if (parameter is ByteOnlineParameter || parameter is ByteOfflineParameter)
            {
                string formattedValue;
                // A distinct value equal to the current one wins over the raw number; for example,
                // a caption translated as "Off" with unit "V" gives "Off V".
                if (FormatPossibleDiscreteParameterValue<byte>(parameter, out formattedValue))
                {
                    return formattedValue;
                }

                byte value = parameter.GetProperty<byte>(PropertyIds.Value);
                var builder = new StringBuilder();
                // Two lower-case hex digits are written and then upper-cased with the culture, so
                // 10 becomes "0a" and then "0A", and 255 becomes "FF".
                builder.AppendFormat("{0:x2}", value);
                return builder.ToString().ToUpper(_cultureInfo);
            }

            if (parameter is DateTimeOnlineParameter || parameter is DateTimeOfflineParameter)
            {
                // Dates use the display format directly and have no distinct-value lookup.
                return parameter.GetProperty<DateTime>(PropertyIds.Value).ToString(displayFormat, _cultureInfo);
            }

            if (parameter is DoubleOnlineParameter || parameter is DoubleOfflineParameter)
            {
                string formattedValue;
                if (FormatPossibleDiscreteParameterValue<double>(parameter, out formattedValue))
                {
                    return formattedValue;
                }

                return parameter.GetProperty<double>(PropertyIds.Value).ToString(displayFormat, _cultureInfo);
            }

            if (parameter is EnumerationOnlineParameter || parameter is EnumerationOfflineParameter)
            {
                int parameterValue = parameter.GetProperty<int>(PropertyIds.Value);
                // The first entry whose Value equals the stored integer supplies the caption; if
                // several entries share a value, the earlier one wins.
                EnumerationEntry enumerationValue = parameter.GetProperty<IEnumerable<EnumerationEntry>>(PropertyIds.Entries).FirstOrDefault(it => it.Value == parameterValue);

                if (enumerationValue != null)
                {
                    return TranslateToken(enumerationValue.Caption);
                }

                // Without a matching entry the raw integer is shown, so 7 with an empty format
                // prints "7".
                return parameterValue.ToString(displayFormat, _cultureInfo);
            }

            if (parameter is FloatOnlineParameter || parameter is FloatOfflineParameter)
            {
                string formattedValue;
                if (FormatPossibleDiscreteParameterValue<float>(parameter, out formattedValue))
                {
                    return formattedValue;
                }

                return parameter.GetProperty<float>(PropertyIds.Value).ToString(displayFormat, _cultureInfo);
            }

            if (parameter is IntOnlineParameter || parameter is IntOfflineParameter)
            {
                string formattedValue;
                if (FormatPossibleDiscreteParameterValue<int>(parameter, out formattedValue))
                {
                    return formattedValue;
                }

                return parameter.GetProperty<int>(PropertyIds.Value).ToString(displayFormat, _cultureInfo);
            }

            if (parameter is LongOnlineParameter || parameter is LongOfflineParameter)
            {
                string formattedValue;
                if (FormatPossibleDiscreteParameterValue<long>(parameter, out formattedValue))
                {
                    return formattedValue;
                }

                return parameter.GetProperty<long>(PropertyIds.Value).ToString(displayFormat, _cultureInfo);
            }

            if (parameter is ShortOnlineParameter || parameter is ShortOfflineParameter)
            {
                string formattedValue;
                if (FormatPossibleDiscreteParameterValue<short>(parameter, out formattedValue))
                {
                    return formattedValue;
                }

                return parameter.GetProperty<short>(PropertyIds.Value).ToString(displayFormat, _cultureInfo);
            }

            if (parameter is StringOnlineParameter || parameter is StringOfflineParameter)
            {
                // Strings are returned as stored, ignoring both the display format and the
                // culture.
                return parameter.GetProperty<string>(PropertyIds.Value);
            }

            if (parameter is TimeSpanOnlineParameter || parameter is TimeSpanOfflineParameter)
            {
                // TimeSpan ignores both the display format and the culture, so ninety minutes
                // prints as "01:30:00".
                return parameter.GetProperty<TimeSpan>(PropertyIds.Value).ToString();
            }

            if (parameter is UIntOnlineParameter || parameter is UIntOfflineParameter)
            {
                string formattedValue;
                if (FormatPossibleDiscreteParameterValue<uint>(parameter, out formattedValue))
                {
                    return formattedValue;
                }

                return parameter.GetProperty<uint>(PropertyIds.Value).ToString(displayFormat, _cultureInfo);
            }

            if (parameter is ULongOnlineParameter || parameter is ULongOfflineParameter)
            {
                string formattedValue;
                if (FormatPossibleDiscreteParameterValue<ulong>(parameter, out formattedValue))
                {
                    return formattedValue;
                }

                return parameter.GetProperty<ulong>(PropertyIds.Value).ToString(displayFormat, _cultureInfo);
            }

            if (parameter is UShortOnlineParameter || parameter is UShortOfflineParameter)
            {
                string formattedValue;
                if (FormatPossibleDiscreteParameterValue<ushort>(parameter, out formattedValue))
                {
                    return formattedValue;
                }

                return parameter.GetProperty<ushort>(PropertyIds.Value).ToString(displayFormat, _cultureInfo);
            }

            if (parameter is BinaryByteArrayOnlineParameter || parameter is BinaryByteArrayOfflineParameter)
            {
                string formattedValue;
                // For byte[] and BitArray, the distinct-value comparison uses Equals, which for
                // these types compares references. A caption is therefore found only when the
                // entry holds the same instance as the value.
                if (FormatPossibleDiscreteParameterValue<byte[]>(parameter, out formattedValue))
                {
                    return formattedValue;
                }

                byte[] value = parameter.GetProperty<byte[]>(PropertyIds.Value);
                // Each byte becomes two upper-case hex digits in array order, so {0x0A, 0xFF}
                // gives "0AFF", and an empty array gives an empty string.
                var builder = new StringBuilder(value.Count());
                foreach (byte v in value)
                {
                    builder.AppendFormat("{0:x2}", v);
                }

                return builder.ToString().ToUpper(_cultureInfo);
            }

            if (parameter is BinaryBitArrayOnlineParameter || parameter is BinaryBitArrayOfflineParameter)
            {
                string formattedValue;
                if (FormatPossibleDiscreteParameterValue<BitArray>(parameter, out formattedValue))
                {
                    return formattedValue;
                }

                BitArray value = parameter.GetProperty<BitArray>(PropertyIds.Value);
                // Bit i adds 2 to the power i, so index 0 is the least significant bit: bits true,
                // true, false, true sum to 1 + 2 + 8 = 11, printed as "0B".
                ulong intValue = 0;
                for (int i = 0; i < value.Count; i++)
                {
                    if (value[i])
                    {
                        // A ulong holds the first 64 bits this way; longer arrays cannot be
                        // represented in the sum.
                        intValue += (ulong)Math.Pow(2, i);
                    }
                }

                var builder = new StringBuilder(value.Count);
                // Upper-case hex like the byte-array branch, so 171 appears as "AB".
                builder.AppendFormat("{0:X2}", intValue);
                return builder.ToString();
            }

            // Any other parameter type falls back to the object's own ToString, upper-cased with
            // the mapper's culture.
            return parameter.GetProperty<object>(PropertyIds.Value).ToString().ToUpper(_cultureInfo);
        }

        /// <summary>
        /// Translates the specified localization token by using the configured <see cref="IResourceProvider"/> and current culture.
        /// </summary>
        /// <param name="token">The localization token.</param>
        /// <returns>The localized string or the identification (the token wasn't localized).</returns>
        private string TranslateToken(ResourceToken token)
        {
            // Every token translation in the class goes through here, passing the mapper's culture
            // to the resource provider.
            return _cultureInfo != null ? _resourceProvider.TranslateToken(token, _cultureInfo) : _resourceProvider.TranslateToken(token);
        }

        /// <summary>
        /// Without a label token for the current value, the result is bool.ToString(), that is
        /// "True" or "False".
        /// </summary>
        private string ObtainBoolParameterValue(IParameter parameter)
        {
            var value = parameter.GetProperty<bool>(PropertyIds.Value);
            // Default text, kept when the matching label property is missing or holds a null
            // token.
            var key = value.ToString();
            // A true value reads LabelForTrue, a false one LabelForFalse, each when present.
            if (value && parameter.HasProperty(PropertyIds.LabelForTrue))
            {
                ResourceToken token = parameter.GetProperty<ResourceToken>(PropertyIds.LabelForTrue);
                if (token != null)
                {
                    key = TranslateToken(token);
                }
            }
            else if (!value && parameter.HasProperty(PropertyIds.LabelForFalse))
            {
                ResourceToken token = parameter.GetProperty<ResourceToken>(PropertyIds.LabelForFalse);

                if (token != null)
                {
                    key = TranslateToken(token);
                }
            }

            return key;
        }

        /// <summary>
        /// Builds the state text from the IsInsecure and IsValid flags, and changes it only when
        /// both properties are present.
        /// </summary>
        private string GenerateParameterState(IParameter parameter)
        {
            var validation = new ResourceToken("This parameter does not have State");
            // The default message is the translation of a token made from a literal text. It is
            // returned when either flag is missing, or when the parameter is valid and not
            // insecure.
            var stateMessage = TranslateToken(validation);
            if (parameter.HasProperty(PropertyIds.IsInsecure) && parameter.HasProperty(PropertyIds.IsValid))
            {
                bool isSafe = parameter.GetProperty<bool>(PropertyIds.IsInsecure);
                bool isInError = parameter.GetProperty<bool>(PropertyIds.IsValid);
                // A false IsValid selects the invalid key, which is returned as a literal string
                // and is not translated.
                if (!isInError)
                {
                    stateMessage = "ParameterState_Invalid";
                }

                // Checked after validity, so an insecure parameter reports
                // "ParameterState_InSecure" even when it is also invalid; IsValid false with
                // IsInsecure true gives "ParameterState_InSecure".
                if (isSafe)
                {
                    stateMessage = "ParameterState_InSecure";
                }
            }

            return stateMessage;
        }

        /// <summary>
        /// Returns true with a "caption unit" string when DistinctValues holds an entry equal to
        /// the current value. Otherwise it returns false with an empty string, and the caller
        /// formats the raw value instead.
        /// </summary>
        private bool FormatPossibleDiscreteParameterValue<T>(IParameter parameter, out string formattedValue)
        {
            // The unit is read as a resource token and translated, as in GetPropertyValue.
            var unitToken = parameter.TryGetValue<ResourceToken>(PropertyIds.Unit, null);
            // A missing or null unit becomes an empty string, and the output then ends with the
            // separating space, for example "High ".
            string localizedUnit = unitToken == null ? string.Empty : TranslateToken(unitToken);
            // Read as T, so T must match the type stored under Value for the calling branch's
            // parameter class.
            var valueType = parameter.GetProperty<T>(PropertyIds.Value);
            // A missing DistinctValues list yields null through TryGetValue's default, and the
            // method then returns false below.
            var discreteValues = parameter.TryGetValue<IEnumerable<DistinctValue<T>>>(PropertyIds.DistinctValues, null);
            if (discreteValues != null)
            {
                // The first equal entry wins; for the numeric types, Equals compares the values
                // themselves.
                var selectedValue = discreteValues.FirstOrDefault(it => it.Value.Equals(valueType));
                if (selectedValue != null)
                {
                    var builder = new StringBuilder();
                    builder.Append(TranslateToken(selectedValue.Caption));
                    builder.Append(" ");
                    builder.Append(localizedUnit);
                    formattedValue = builder.ToString();
                    return true;
                }
            }

            formattedValue = string.Empty;
            return false;
        }

        /// <summary>
        /// Empty when the parameter has no display format, which the numeric and date ToString
        /// calls treat as their general format.
        /// </summary>
        private string GetParameterDisplayFormat(IParameter parameter)
        {
            if (parameter.HasProperty(PropertyIds.DisplayFormat))
            {
                return parameter.GetProperty<string>(PropertyIds.DisplayFormat);
            }

            return string.Empty;
        }

        /// <summary>
        /// Only reports the EditFormat property; it is never used to format values.
        /// </summary>
        private string GetParameterEditFormat(IParameter parameter)
        {
            if (parameter.HasProperty(PropertyIds.EditFormat))
            {
                return parameter.GetProperty<string>(PropertyIds.EditFormat);
            }

            return string.Empty;
        }

        /// <summary>
        /// Both bound helpers read the bound as object and leave type detection to
        /// FormatExtremeValue, so one path serves every numeric, TimeSpan and DateTime parameter.
        /// </summary>
        private string GetNumericParameterMinimumValue(IParameter parameter)
        {
            if (!parameter.HasProperty(PropertyIds.MinimumValue))
            {
                return string.Empty;
            }

            string displayFormat = GetParameterDisplayFormat(parameter);
            object minimumValue = parameter.GetProperty<object>(PropertyIds.MinimumValue);
            // A bound at its type's limit comes back empty; an int minimum of int.MinValue, for
            // example, is shown as "" rather than as a number.
            return FormatExtremeValue(minimumValue, displayFormat);
        }

        /// <summary>
        /// Formats the specified value using .Net's ToString method, the specified display format is used as formatstring.
        /// <para>
        /// The returned minimum and maximum values is not represented if its value is the minimun or maximum value of its C# type.
        /// </para>
        /// </summary>
        /// <param name="value">The value which should be converted to a human-readable string.</param>
        /// <param name="displayFormat">The display format used as formatsring by the .Net ToString method.</param>
        /// <remarks>The function checkes  the value against its minimum and maximum value. If the <paramref name="value" /> is the same like its type's minimum or maximum value 
        /// this method returns an empty string.</remarks>
        /// <returns>A empty string if the <paramref name="value" /> is the same like its type's minimum or maximum or a human-readable string representation of the <paramref name="value" /> object. </returns>
        private string FormatExtremeValue(object value, string displayFormat)
        {
            // The branches are separate ifs, but a boxed value has one runtime type, so at most
            // one runs, and a type not listed here returns empty. Matching is on the exact boxed
            // type, so a bound boxed as int only reaches the int branch.
            string minimumValueString = string.Empty;
            if (value is byte)
            {
                byte valueAsType = (byte)value;
                minimumValueString = valueAsType.ToString(displayFormat, _cultureInfo);
                // The string is built first and then dropped when the value sits at either end of
                // the type's range: byte 0 or 255 give "", while 100 gives "100".
                if (valueAsType == byte.MinValue || valueAsType == byte.MaxValue)
                {
                    minimumValueString = string.Empty;
                }
            }

            if (value is double)
            {
                double valueAsType = (double)value;
                minimumValueString = valueAsType.ToString(displayFormat, _cultureInfo);
                // Floating-point values are tested against the limits through the precision
                // constant rather than with ==.
                if (Math.Abs(valueAsType - double.MinValue) < DoublePrecision || Math.Abs(valueAsType - double.MaxValue) < DoublePrecision)
                {
                    minimumValueString = string.Empty;
                }
            }

            if (value is float)
            {
                float valueAsType = (float)value;
                minimumValueString = valueAsType.ToString(displayFormat, _cultureInfo);
                // Same test for float with its own precision constant, so only bounds at
                // float.MinValue or float.MaxValue are blanked.
                if (Math.Abs(valueAsType - float.MinValue) < FloatPrecision || Math.Abs(valueAsType - float.MaxValue) < FloatPrecision)
                {
                    minimumValueString = string.Empty;
                }
            }

            if (value is int)
            {
                int valueAsType = (int)value;
                minimumValueString = valueAsType.ToString(displayFormat, _cultureInfo);
                // An int of 2147483647 gives "", while 1000 with format "N0" and the invariant
                // culture gives "1,000".
                if (valueAsType == int.MinValue || valueAsType == int.MaxValue)
                {
                    minimumValueString = string.Empty;
                }
            }

            if (value is long)
            {
                long valueAsType = (long)value;
                minimumValueString = valueAsType.ToString(displayFormat, _cultureInfo);
                if (valueAsType == long.MinValue || valueAsType == long.MaxValue)
                {
                    minimumValueString = string.Empty;
                }
            }

            if (value is short)
            {
                short valueAsType = (short)value;
                minimumValueString = valueAsType.ToString(displayFormat, _cultureInfo);
                if (valueAsType == short.MinValue || valueAsType == short.MaxValue)
                {
                    minimumValueString = string.Empty;
                }
            }

            if (value is uint)
            {
                uint valueAsType = (uint)value;
                minimumValueString = valueAsType.ToString(displayFormat, _cultureInfo);
                // For the unsigned types the minimum is 0, so a bound of 0 is reported as empty as
                // well.
                if (valueAsType == uint.MinValue || valueAsType == uint.MaxValue)
                {
                    minimumValueString = string.Empty;
                }
            }

            if (value is ulong)
            {
                ulong valueAsType = (ulong)value;
                minimumValueString = valueAsType.ToString(displayFormat, _cultureInfo);
                if (valueAsType == ulong.MinValue || valueAsType == ulong.MaxValue)
                {
                    minimumValueString = string.Empty;
                }
            }

            if (value is ushort)
            {
                ushort valueAsType = (ushort)value;
                minimumValueString = valueAsType.ToString(displayFormat, _cultureInfo);
                if (valueAsType == ushort.MinValue || valueAsType == ushort.MaxValue)
                {
                    minimumValueString = string.Empty;
                }
            }

            if (value is TimeSpan)
            {
                TimeSpan valueAsType = (TimeSpan)value;
                // TimeSpan bounds ignore the display format and culture, as on the value path.
                minimumValueString = valueAsType.ToString();
                if (valueAsType == TimeSpan.MinValue || valueAsType == TimeSpan.MaxValue)
                {
                    minimumValueString = string.Empty;
                }
            }

            if (value is DateTime)
            {
                DateTime valueAsType = (DateTime)value;
                minimumValueString = valueAsType.ToString(displayFormat, _cultureInfo);
                // DateTime.MinValue and DateTime.MaxValue are blanked like the numeric limits.
                if (valueAsType == DateTime.MinValue || valueAsType == DateTime.MaxValue)
                {
                    minimumValueString = string.Empty;
                }
            }

            return minimumValueString;
        }
        /// <summary>
        /// Mirrors the minimum helper for MaximumValue, so a maximum at either limit of its type
        /// also comes back empty.
        /// </summary>
        private string GetNumericParameterMaximumValue(IParameter parameter)
        {
            if (!parameter.HasProperty(PropertyIds.MaximumValue))
            {
                return string.Empty;
            }

            object maximumValue = parameter.GetProperty<object>(PropertyIds.MaximumValue);
            string displayFormat = GetParameterDisplayFormat(parameter);

            return FormatExtremeValue(maximumValue, displayFormat);
        }

        private string GetStringParameterMaximumLength(IParameter parameter)
        {
            if (!parameter.HasProperty(PropertyIds.MaximumLength))
            {
                return string.Empty;
            }

            // Lengths are read as uint and formatted with the invariant culture and general
            // format, so 1000 prints as "1000" without group separators.
            return parameter.GetProperty<uint>(PropertyIds.MaximumLength).ToString(CultureInfo.InvariantCulture);
        }

        private string GetStringParameterMinimumLength(IParameter parameter)
        {
            if (!parameter.HasProperty(PropertyIds.MinimumLength))
            {
                return string.Empty;
            }

            // A missing MinimumLength gives an empty string, while a stored 0 gives "0".
            return parameter.GetProperty<uint>(PropertyIds.MinimumLength).ToString(CultureInfo.InvariantCulture);
        }

        private string ConvertBoolToString(bool value)
        {
            // Same text as bool.ToString(), and it does not depend on the culture.
            return value ? "True" : "False";
        }

        #endregion
    }
}
