using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Parameter.Types;
using System;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.ParameterExposure;
using Fdt.Frame.AuditTrail;

namespace SydaRio.DtmManager
{
    /// <summary>
    /// Extensions for the <see cref="IParameter"/> interface.
    /// </summary>
    public static class ParameterExtensions
    {
        /// <summary>
        /// These property ids must match the ids the parameter implementation uses for these
        /// properties.
        /// </summary>
        private const ushort DescriptorTagProperty = 2;
        private const ushort NameTagProperty = 3;
        private const ushort IsValidProperty = 5;
        private const ushort IsUnavailableProperty = 6;
        private const ushort RefreshingProperty = 12;
        private const ushort SelectedEnumValueProperty = 17;
        private const ushort EnumerationEntriesProperty = 20;

        #region Extension methods

        /// <summary>
        /// Tries to get the value of the given property.
        /// If the value doesn't exists the default value is returned.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="propertyId">The property id.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <typeparam name="T">Type of the value of the property.</typeparam>
        /// <returns>Value of the property or the default value</returns>
        public static T TryGetValue<T>(this IParameter parameter, ushort propertyId, T defaultValue)
        {
            // GetProperty is called only after HasProperty confirms the property exists, so a
            // missing property returns the default instead of failing.
            if (parameter.HasProperty(propertyId))
            {
                return parameter.GetProperty<T>(propertyId);
            }

            return defaultValue;
        }

        /// <summary>
        /// Determines whether a parameter is an enumeration parameter.
        /// </summary>
        /// <param name="parameter">Parameter to be checked.</param>
        /// <returns>True if parameter is an enumeration parameter, else false.</returns>
        public static bool IsEnumerationParameter(this IParameter parameter)
        {
            // Both the property ids and their exact types must match; a parameter with a long
            // selected value or a list of entries does not qualify.
            return parameter.HasProperty(SelectedEnumValueProperty) &&
                parameter.GetPropertyType(SelectedEnumValueProperty) == typeof(int) &&
                parameter.HasProperty(EnumerationEntriesProperty) &&
                parameter.GetPropertyType(EnumerationEntriesProperty) ==
                    typeof(IEnumerable<EnumerationEntry>);
        }

        /// <summary>
        /// Gets the selected enumeration entry of an enumeration parameter.
        /// </summary>
        /// <param name="parameter">Enumeration parameter.</param>
        /// <returns>Selected enumeration entry.</returns>
        /// <exception cref="System.ArgumentException">Parameter is not an enumeration parameter 
        /// and therefore does not support the necessary properties.</exception>
        public static EnumerationEntry GetSelectedEnumerationEntry(this IParameter parameter)
        {
            if (!IsEnumerationParameter(parameter))
            {
                throw new ArgumentException(
                    "Parameter does not support the properties which are required for an enumeration parameter.");
            }

            int selectedValue = parameter.GetProperty<int>(SelectedEnumValueProperty);
            IEnumerable<EnumerationEntry> enumerationEntries =
                parameter.GetProperty<IEnumerable<EnumerationEntry>>(EnumerationEntriesProperty);

            if (enumerationEntries == null)
            {
                // A missing list of entries returns null, the same as a selected value that no
                // entry matches.
                return null;
            }

            return enumerationEntries.FirstOrDefault(
                enumerationEntry => enumerationEntry.Value == selectedValue);
        }

        /// <summary>
        /// Gets the state of the parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>The state of the parameter.</returns>
        public static ParameterState GetState(this IParameter parameter)
        {
            ParameterState state = ParameterState.Normal;
            // If any one of the three flags is missing, the state stays Normal.
            if (parameter.HasProperty(IsValidProperty) &&
                    parameter.HasProperty(IsUnavailableProperty) &&
                    parameter.HasProperty(RefreshingProperty))
            {
                // The order sets the priority: an invalid parameter is reported as Invalid even if
                // it is also modified or unavailable.
                if (!parameter.GetProperty<bool>(IsValidProperty))
                {
                    state = ParameterState.Invalid;
                }
                else if (parameter.IsDirty)
                {
                    state = ParameterState.Modified;
                }
                else if (parameter.GetProperty<bool>(IsUnavailableProperty))
                {
                    state = ParameterState.Unavailable;
                }
                else if (parameter.GetProperty<bool>(RefreshingProperty))
                {
                    state = ParameterState.Refreshing;
                }
                else
                {
                    state = ParameterState.Normal;
                }
            }

            return state;
        }

        /// <summary>
        /// Creates the parameter description.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="resourceProvider">The resource provider.</param>
        /// <returns>Parameter description which is required for the audit trail</returns>
        public static ParameterDescription CreateParameterDescription(this IParameter parameter,
                                                                     IResourceProvider resourceProvider)
        {
            string id = parameter.Id;
            bool isUnavailable = parameter.TryGetValue(IsUnavailableProperty, false);

            string value = string.Empty;
            if (isUnavailable)
            {
                // An unavailable parameter is recorded as "?" rather than with its possibly stale
                // selected value.
                value = "?";
            }
            else
            {
                // Reading the value as object avoids a type mismatch; a parameter without a
                // selected value is recorded with an empty value.
                object o = parameter.TryGetValue<object>(SelectedEnumValueProperty, null);
                if (o != null)
                {
                    value = o.ToString();
                }
            }

            // A missing name or descriptor is translated from an empty token.
            ResourceToken nameToken = parameter.TryGetValue(NameTagProperty, new ResourceToken(string.Empty));
            string name = resourceProvider.TranslateToken(nameToken);

            ResourceToken descriptorToken = parameter.TryGetValue(
                DescriptorTagProperty, new ResourceToken(string.Empty));
            string descriptor = resourceProvider.TranslateToken(descriptorToken);

            return new ParameterDescription(id, value, name)
                       {
                           Descriptor = descriptor
                       };
        }
        #endregion
    }
}
