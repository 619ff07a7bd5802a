/*
 * Acts as a write guard in a workflow. It matches SetValue operations that have not yet run, and
 * throws InvalidWriteOperationException unless the written property is covered by an exception
 * added through AddException. An exception without property ids covers every property of its
 * parameter path. The reference and post-validation rules build one per browser: empty for reading
 * sources, and carrying the target path for the target browser. Because it keeps no enabled state,
 * it applies to every matching operation it is executed for.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces;

#endregion

namespace SydaRio.DtmManager.Parameter.Rules
{
    internal class RestrictedAccessRule : IRule
    {
        /// <summary>
        /// Grows only through AddException. Nothing removes entries, so each instance is built for
        /// one browser.
        /// </summary>
        private readonly List<ExceptionInfo> _exceptionInfos;

        public RestrictedAccessRule()
        {
            _exceptionInfos = new List<ExceptionInfo>();
        }

        /// <summary>
        /// Calling this with only a path stores an empty array, which covers every property of that
        /// parameter.
        /// </summary>
        public void AddException(ElementPath parameterPath, params int[] propertyIDs)
        {
            var info = new ExceptionInfo(parameterPath, propertyIDs);
            _exceptionInfos.Add(info);
        }

        #region IRule Members

        /// <summary>
        /// Both values are fixed: precedence 0, and EnableRules always true.
        /// </summary>
        public int Precedence
        {
            get { return 0; }
        }

        public bool EnableRules
        {
            get { return true; }
        }

        public bool Matches(IOperation operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }
            // Selects the IsRun false phase of a SetValue, the phase the Execute-after-run rules
            // do not match.
            if ((operation.OperationType == OperationType.SetValue) && (operation.IsRun == false))
            {
                return true;
            }
            return false;
        }

        public void Execute(IOperation operation, IDataModel dataModel)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }
            if (operation.OperationType == OperationType.SetValue)
            {
                // Only Path is needed here, so the narrower IOperationWithPath is enough.
                var setOperation = operation as IOperationWithPath;
                if (setOperation == null)
                {
                    throw new ArgumentException(string.Format("The argument 'operation' should implements interface '{0}'",
                        typeof (IOperationWithPath).AssemblyQualifiedName), "operation");
                }
                // Paths that are not a ushort property under a string parameter id pass without
                // any check.
                if ((setOperation.Path.Id is ushort) && (setOperation.Path.Parent.Id is string))
                {
                    ElementPath parameterPath = setOperation.Path.Parent;
                    var propertyId = (ushort) setOperation.Path.Id;
                    bool hasException = false;
                    // An exception matches when its path equals the parameter path and its id list
                    // is null, empty, or contains the property. Example: an exception added with
                    // property ids 7 and 8 allows writing 7 but not 9.
                    if (
                        _exceptionInfos.Where(info => info.ParameterPath == parameterPath).Any(
                            info =>
                                info.PropertyIds == null || info.PropertyIds.Length == 0 ||
                                info.PropertyIds.Any(id => id == propertyId)))
                    {
                        hasException = true;
                    }
                    if (hasException)
                    {
                        return;
                    }
                    // Runs only when both ancestors exist and are not empty paths. An exception on
                    // the grandparent path, with the same property test, then also covers this
                    // parameter.
                    if (parameterPath.Parent != null && !parameterPath.Parent.IsEmptyPath
                        && parameterPath.Parent.Parent != null && !parameterPath.Parent.Parent.IsEmptyPath)
                    {
                        parameterPath = parameterPath.Parent.Parent;
                        if (
                            _exceptionInfos.Where(info => info.ParameterPath == parameterPath)
                                .Any(
                                    info =>
                                        info.PropertyIds == null || info.PropertyIds.Length == 0 ||
                                        info.PropertyIds.Any(id => id == propertyId)))
                        {
                            hasException = true;
                        }
                    }
                    if (!hasException)
                    {
                        // Reached when neither the parameter path nor its grandparent has a
                        // matching exception.
                        throw new InvalidWriteOperationException();
                    }
                }
            }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Pairs a parameter path with the property ids allowed on it. Null or empty ids mean every
        /// property is allowed.
        /// </summary>
        private class ExceptionInfo
        {
            public ExceptionInfo(ElementPath parameterPath, int[] propertyIds)
            {
                ParameterPath = parameterPath;
                PropertyIds = propertyIds;
            }

            public ElementPath ParameterPath { get; private set; }
            public int[] PropertyIds { get; private set; }
        }

        #endregion
    }
}
