/*
 * Extension methods that get a working copy of a parameter group, or register a property access
 * filter on it, by casting the group to a capability interface. The TryCreateWorkingCopy overloads
 * return null when the group does not implement IParameterGroupWorkingCopyCreator. The
 * CreateWorkingCopy overloads call the matching Try overload and turn a null result into an
 * ArgumentException. The AddPropertyAccessFilter overloads cast to IParameterGroupRules and throw
 * ArgumentException when that cast fails. A null group takes the same failure path in every
 * method, because both `is` and `as` treat null as a failed match.
 */
using System;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Utilities
{
    public static class ParameterGroupExtensions
    {
        /// <summary>
        /// Throws both when the group cannot create working copies and when its creator returns
        /// null, because the two cases look the same after TryCreateWorkingCopy.
        /// </summary>
        public static IParameterGroupWorkingCopy CreateWorkingCopy(this IParameterGroup parameterGroup)
        {
            var workingCopy = parameterGroup.TryCreateWorkingCopy();
            if (workingCopy == null)
                throw new ArgumentException("Can't creat working copy of the specified parameter group.", "parameterGroup");

            return workingCopy;
        }

        public static IParameterGroupWorkingCopy CreateWorkingCopy(this IParameterGroup parameterGroup, ValueSource valueSource)
        {
            var workingCopy = parameterGroup.TryCreateWorkingCopy(valueSource);
            if (workingCopy == null)
                throw new ArgumentException("Can't creat working copy of the specified parameter group.", "parameterGroup");

            return workingCopy;
        }

        public static IParameterGroupWorkingCopy CreateWorkingCopy(this IParameterGroup parameterGroup,
            WorkingCopyPolicy policy, ValueSource valueSource)
        {
            var workingCopy = parameterGroup.TryCreateWorkingCopy(policy, valueSource);
            if (workingCopy == null)
                throw new ArgumentException("Can't creat working copy of the specified parameter group.", "parameterGroup");

            return workingCopy;
        }

        /// <summary>
        /// Returns null instead of throwing, so callers can test for support without catching
        /// exceptions.
        /// </summary>
        public static IParameterGroupWorkingCopy TryCreateWorkingCopy(this IParameterGroup parameterGroup)
        {
            if (parameterGroup is IParameterGroupWorkingCopyCreator)
            {
                var workingCopyGroup = parameterGroup as IParameterGroupWorkingCopyCreator;
                return workingCopyGroup.CreateGroupWorkingCopy();
            }

            return null;
        }

        public static IParameterGroupWorkingCopy TryCreateWorkingCopy(this IParameterGroup parameterGroup, ValueSource valueSource)
        {
            if (parameterGroup is IParameterGroupWorkingCopyCreator)
            {
                var workingCopyGroup = parameterGroup as IParameterGroupWorkingCopyCreator;
                return workingCopyGroup.CreateGroupWorkingCopy(valueSource);
            }

            return null;
        }

        /// <summary>
        /// The policy and value source are passed through unchanged to the group's own creator.
        /// </summary>
        public static IParameterGroupWorkingCopy TryCreateWorkingCopy(this IParameterGroup parameterGroup,
            WorkingCopyPolicy policy, ValueSource valueSource)
        {
            if (parameterGroup is IParameterGroupWorkingCopyCreator)
            {
                var workingCopyGroup = parameterGroup as IParameterGroupWorkingCopyCreator;
                return workingCopyGroup.CreateGroupWorkingCopy(policy, valueSource);
            }

            return null;
        }

        /// <summary>
        /// Add property value access filter light-weight.
        /// </summary>
        public static void AddPropertyAccessFilter(this IParameterGroup parameterGroup,
            string parameterId, ushort propertyId, FilterAction filterAction, Object state)
        {

            // A group that does not support rules, or a null group, ends in ArgumentException and
            // no filter is added.
            var groupRule = parameterGroup as IParameterGroupRules;

            if(groupRule == null)
                throw new ArgumentException("Can't cast parameterGroup to IParameterGroupRules.", "parameterGroup");


            groupRule.AddPropertyAccessFilter(parameterId, propertyId, filterAction, state);

        }

        /// <summary>
        /// Unlike the overload above, no parameter id is given, and the filter call goes to the
        /// group-wide IParameterGroupRules method.
        /// </summary>
        public static void AddPropertyAccessFilter(this IParameterGroup parameterGroup,
            ushort propertyId, FilterAction filterAction, Object state)
        {
            var groupRule = parameterGroup as IParameterGroupRules;

            if (groupRule == null)
                throw new ArgumentException("Can't cast parameterGroup to IParameterGroupRules.", "parameterGroup");

            groupRule.AddPropertyAccessFilter(propertyId, filterAction, state);
        }
    }
}
