/*
 * Keeps a list of ReferenceInfo links and runs their actions after a SetValue completes on a
 * source parameter property, or for all links through ExecuteAll. The flow matches
 * PostValidationRule's, except that links carry a target property id. Dependent sources are
 * gathered per target property. The target browser's restriction excepts just that property, or
 * the whole target parameter when the id is 0. The action also receives TargetPropertyId. The
 * source is read through a browser whose restriction has no exceptions, and disconnected sources
 * are skipped.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces;
using SydaRio.DtmManager.Parameter.ParameterAccess;
using SydaRio.DtmManager.Parameter.Types;

#endregion

namespace SydaRio.DtmManager.Parameter.Rules
{
    internal class ReferenceRule : CommonRule
    {
        /// <summary>
        /// Registered links in insertion order. Duplicates are allowed, and each copy runs its
        /// action.
        /// </summary>
        private readonly List<ReferenceInfo> _references;
        private readonly ITypeContext _typeContext;

        public ReferenceRule(ITypeContext typeContext, int precedence, bool initiallyEnabled)
        {
            _typeContext = typeContext;
            _references = new List<ReferenceInfo>();
            Precedence = precedence;
            EnableRules = true;
            Enable(initiallyEnabled);
        }

        #region IRule Members

        /// <summary>
        /// Accepts only SetValue operations with IsRun true while enabled. A null operation throws
        /// before the enabled check.
        /// </summary>
        public sealed override bool Matches(IOperation operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }
            if (!IsEnabled)
            {
                return false;
            }
            if ((operation.OperationType == OperationType.SetValue) && (operation.IsRun))
            {
                return true;
            }
            return false;
        }

        public sealed override void Execute(IOperation operation, IDataModel dataModel)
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
                var setOperation = operation as ISetValueOperation;
                if (setOperation == null)
                {
                    throw new ArgumentException(string.Format("The argument 'operation' should implements interface '{0}'",
                        typeof (ISetValueOperation).AssemblyQualifiedName), "operation");
                }
                // Handles only a ushort property id under a string parameter id. Other paths are
                // ignored silently.
                if ((setOperation.Path.Id is ushort) && (setOperation.Path.Parent.Id is string))
                {
                    ElementPath path = setOperation.Path.Parent;
                    var propertyId = (ushort) setOperation.Path.Id;
                    ExecuteInternal(dataModel, path, propertyId, setOperation.ValueSource);
                }
            }
        }

        #endregion

        public void AddReferenceInfo(ReferenceInfo referenceInfo)
        {
            _references.Add(referenceInfo);
        }

        public void RemoveReferenceInfo(string id)
        {
            // Removes the first entry with that Id. An unknown id does nothing.
            ReferenceInfo item = _references.FirstOrDefault(item1 => item1.Id == id);
            if (item != null)
            {
                _references.Remove(item);
            }
        }

        public void RemoveByTargetPath(ElementPath targetPath)
        {
            // The query result is copied before removing, because removing from _references during
            // a live Where enumeration makes List throw InvalidOperationException.
            var itemsToRemove = new List<ReferenceInfo>();
            itemsToRemove.AddRange(GetReferencesByTargetPath(targetPath));
            foreach (ReferenceInfo item in itemsToRemove)
            {
                _references.Remove(item);
            }
        }

        public void RemoveBySourcePath(ElementPath sourcePath)
        {
            var itemsToRemove = new List<ReferenceInfo>();
            itemsToRemove.AddRange(GetReferencesBySourcePath(sourcePath));
            foreach (ReferenceInfo item in itemsToRemove)
            {
                _references.Remove(item);
            }
        }

        /// <summary>
        /// A propertyId of 0, the default, or a SourcePropertyId of 0 in the link matches any
        /// property. Example: a link on property 3 matches calls with 0 or 3 but not with 4.
        /// </summary>
        public IEnumerable<ReferenceInfo> GetReferencesBySourcePath(ElementPath sourcePath, int propertyId = 0)
        {
            return _references.Where(
                info =>
                    info.SourceParameterPath == sourcePath &&
                    (propertyId == 0 || info.SourcePropertyId == 0 || info.SourcePropertyId == propertyId));
        }

        /// <summary>
        /// Matches links whose TargetPropertyId is 0 or equals propertyId. Example: with propertyId
        /// 9, links on 0 and 9 match. With propertyId 0, only links on 0 match.
        /// </summary>
        public IEnumerable<ReferenceInfo> GetReferencesByTargetPath(ElementPath targetPath, int propertyId)
        {
            return _references.Where(info => info.TargetParameterPath == targetPath && (info.TargetPropertyId == 0 || info.TargetPropertyId == propertyId));
        }

        public IEnumerable<ReferenceInfo> GetReferencesByTargetPath(ElementPath targetPath)
        {
            return _references.Where(info => info.TargetParameterPath == targetPath);
        }

        internal override void ExecuteAll(IDataModel dataModel, ValueSource valueSource)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }
            // _references is enumerated directly, so actions must not add or remove links during
            // ExecuteAll. Each link starts a pass with property 0 over all links of its source, so
            // a source with two links runs each action twice.
            foreach (ReferenceInfo referenceInfo in _references)
            {
                ElementPath sourceParameterPath = referenceInfo.SourceParameterPath;
                ExecuteInternal(dataModel, sourceParameterPath, 0, valueSource);
            }
        }

        private void ExecuteInternal(IDataModel dataModel, ElementPath sourceParameterPath, ushort propertyId, ValueSource valueSource)
        {
            // This is a deferred query over _references. It is evaluated by Any and again by the
            // foreach, and the actions run inside that foreach, so they must leave _references
            // unchanged.
            IEnumerable<ReferenceInfo> infos = GetReferencesBySourcePath(sourceParameterPath, propertyId);
            if (infos.Any() == false)
            {
                return;
            }
            // This restriction has no exceptions, so it throws InvalidWriteOperationException for
            // any SetValue it executes. The source browser is meant for reading only.
            var sourceRestrictions = new RestrictedAccessRule();
            var sourceBrowser = new ParameterBrowser(new DataModelWorkflow(dataModel,
                new RulesCollection
                {
                    sourceRestrictions
                }), _typeContext, valueSource);
            IParameter sourceParameter = sourceBrowser.GetParameter(sourceParameterPath);
            if (sourceParameter == null)
            {
                return;
            }
            // A missing IsConnected property counts as connected. Only an explicit false skips
            // every link of this source.
            if (sourceParameter.HasProperty(PropertyIds.IsConnected))
            {
                if (sourceParameter.GetProperty<bool>(PropertyIds.IsConnected) == false)
                {
                    return;
                }
            }
            foreach (ReferenceInfo referenceInfo in infos)
            {
                // Collects every source linked to the same target property, including the current
                // one. Unresolvable sources are dropped, not passed as null.
                IEnumerable<ReferenceInfo> referenceInfos =
                    GetReferencesByTargetPath(referenceInfo.TargetParameterPath, referenceInfo.TargetPropertyId);
                var dependingParameters = new List<IParameter>();
                foreach (ReferenceInfo info in referenceInfos)
                {
                    IParameter parameter = sourceBrowser.GetParameter(info.SourceParameterPath);
                    if (parameter != null)
                    {
                        dependingParameters.Add(parameter);
                    }
                }

                // A target property id of 0 adds an exception with no property ids, which
                // RestrictedAccessRule treats as covering every property of the target parameter.
                var targetRestrictions = new RestrictedAccessRule();
                if (referenceInfo.TargetPropertyId != 0)
                {
                    targetRestrictions.AddException(referenceInfo.TargetParameterPath, referenceInfo.TargetPropertyId);
                }
                else
                {
                    targetRestrictions.AddException(referenceInfo.TargetParameterPath);
                }
                var targetBrowser = new ParameterBrowser(new DataModelWorkflow(dataModel,
                    new RulesCollection
                    {
                        targetRestrictions
                    }), _typeContext, valueSource);
                IParameter targetParameter = targetBrowser.GetParameter(referenceInfo.TargetParameterPath);
                if (targetParameter != null)
                {
                    // Uses the link's SourcePropertyId, which may be 0, rather than the id that
                    // was actually set.
                    var referenceValueChangedInfo = new PropertyChangedInfo(sourceParameter, referenceInfo.SourcePropertyId
                        , valueSource);

                    referenceInfo.Action(referenceValueChangedInfo, dependingParameters
                        , targetParameter, referenceInfo.TargetPropertyId
                        , referenceInfo.ActionState);
                }
            }
        }
    }
}
