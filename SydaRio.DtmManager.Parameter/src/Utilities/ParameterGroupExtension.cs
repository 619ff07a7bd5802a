/*
 * Extension methods that let callers add property access filters through plain IParameterGroup by
 * forwarding to IParameterGroupRules when the group implements it. Any other group gets an
 * ArgumentException. So does a null group, because the is-test is false for null.
 */
using System;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.Utilities
{
    public static class ParameterGroupExtension
    {
        public static void AddPropertyAccessFilter(this IParameterGroup parameterGroup, string parameterId, ushort propertyId, FilterAction filterAction, object state)
        {
            if (parameterGroup is IParameterGroupRules)
                (parameterGroup as IParameterGroupRules).AddPropertyAccessFilter(parameterId, propertyId, filterAction, state);
            else
                throw new ArgumentException("Can't add property access filter to the parameter group working copy.", "parameterGroup");
        }

        /// <summary>
        /// This overload has no parameter id, and ParameterGroup registers its filter under a
        /// wildcard path instead of a single parameter's path.
        /// </summary>
        public static void AddPropertyAccessFilter(this IParameterGroup parameterGroup, ushort propertyId, FilterAction filterAction, object state)
        {
            if (parameterGroup is IParameterGroupRules)
                (parameterGroup as IParameterGroupRules).AddPropertyAccessFilter(propertyId, filterAction, state);
            else
                throw new ArgumentException("Can't add property access filter to the parameter group working copy.", "parameterGroup");
        }
    }
}
