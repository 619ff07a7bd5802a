/*
 * Runs registered post-validation callbacks after a value has been set on a parameter. Each
 * PostValidationInfo links a source parameter path, optionally narrowed to one source property, to
 * a target parameter path and a callback. Two things trigger it: a completed SetValue reported
 * through Execute, or a call to ExecuteAll. In both cases ExecuteInternal reads the source through
 * a browser whose RestrictedAccessRule has no exceptions, and it stops when the source is
 * disconnected. It then calls each matching action with three things: the changed source, every
 * readable source of the same target, and the target itself. The target is read through a browser
 * whose restriction excepts only ValidInternalResult and ValidResult on that target.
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
    internal class PostValidationRule : CommonRule
    {
        /// <summary>
        /// Registered links in insertion order. That order sets the order in which ExecuteAll and
        /// ExecuteInternal run the actions.
        /// </summary>
        private readonly List<PostValidationInfo> _postValidationInfos;
        private readonly ITypeContext _typeContext;

        public PostValidationRule(ITypeContext typeContext, int precedence, bool initiallyEnabled)
        {
            _typeContext = typeContext;
            _postValidationInfos = new List<PostValidationInfo>();
            Precedence = precedence;
            EnableRules = true;
            Enable(initiallyEnabled);
        }

        #region IRule Members

        /// <summary>
        /// Accepts only SetValue operations with IsRun true, and only while the rule is enabled.
        /// RestrictedAccessRule matches the IsRun false side of the same operation. A null
        /// operation throws before the enabled check.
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
                // Only a path whose last id is a ushort property id under a string parameter id is
                // handled. Any other set operation is ignored. Example: setting property 5 of a
                // parameter runs the infos on that parameter whose source property is 0 or 5.
                if ((setOperation.Path.Id is ushort) && (setOperation.Path.Parent.Id is string))
                {
                    ElementPath path = setOperation.Path.Parent;
                    var propertyId = (ushort) setOperation.Path.Id;
                    ExecuteInternal(dataModel, path, propertyId, setOperation.ValueSource);
                }
            }
        }

        #endregion

        public void AddPostValidationInfo(PostValidationInfo referenceInfo)
        {
            // There is no duplicate check, so an info added twice has its action run twice.
            _postValidationInfos.Add(referenceInfo);
        }

        public void RemovePostValidationInfo(string id)
        {
            // Removes only the first entry with that Id. An unknown id does nothing.
            PostValidationInfo item = _postValidationInfos.FirstOrDefault(item1 => item1.Id == id);
            if (item != null)
            {
                _postValidationInfos.Remove(item);
            }
        }

        public IEnumerable<PostValidationInfo> GetPostValidationInfosBySourcePath(ElementPath sourcePath, int propertyId)
        {
            // A propertyId of 0 in the call, or a SourcePropertyId of 0 in the info, acts as a
            // wildcard. Example: an info with SourcePropertyId 5 matches calls with 0 or 5 but not
            // with 7.
            return _postValidationInfos.Where(
                info =>
                    info.SourceParameterPath == sourcePath &&
                    (propertyId == 0 || info.SourcePropertyId == 0 || info.SourcePropertyId == propertyId));
        }

        /// <summary>
        /// Returns every info for the source, whatever its property.
        /// </summary>
        public IEnumerable<PostValidationInfo> GetPostValidationInfosBySourcePath(ElementPath sourcePath)
        {
            return _postValidationInfos.Where(info => info.SourceParameterPath == sourcePath);
        }

        public IEnumerable<PostValidationInfo> GetPostValidationInfosByTargetPath(ElementPath targetPath)
        {
            return _postValidationInfos.Where(info => info.TargetParameterPath == targetPath);
        }

        public void RemoveByTargetPath(ElementPath targetPath)
        {
            // The deferred query is copied first, because removing from _postValidationInfos while
            // the Where enumerates it would make List throw InvalidOperationException.
            var itemsToRemove = new List<PostValidationInfo>();
            itemsToRemove.AddRange(GetPostValidationInfosByTargetPath(targetPath));
            foreach (PostValidationInfo item in itemsToRemove)
            {
                _postValidationInfos.Remove(item);
            }
        }

        public void RemoveBySourcePath(ElementPath sourcePath)
        {
            var itemsToRemove = new List<PostValidationInfo>();
            itemsToRemove.AddRange(GetPostValidationInfosBySourcePath(sourcePath));
            foreach (PostValidationInfo item in itemsToRemove)
            {
                _postValidationInfos.Remove(item);
            }
        }

        internal override void ExecuteAll(IDataModel dataModel, ValueSource valueSource)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }
            // ToList takes a snapshot, so actions may add or remove infos during the loop. Each
            // info triggers its own pass with property 0, and each pass runs all infos of that
            // source. Two infos on one source therefore run each action twice.
            foreach (PostValidationInfo referenceInfo in _postValidationInfos.ToList())
            {
                ElementPath sourceParameterPath = referenceInfo.SourceParameterPath;
                ExecuteInternal(dataModel, sourceParameterPath, 0, valueSource);
            }
        }

        private void ExecuteInternal(IDataModel dataModel, ElementPath parameterPath, ushort propertyId,
            ValueSource valueSource)
        {
            // Copied to a list so the query is evaluated once, even if the actions change
            // _postValidationInfos.
            List<PostValidationInfo> infos =
                new List<PostValidationInfo>(GetPostValidationInfosBySourcePath(parameterPath, propertyId));
            if (infos.Any() == false)
            {
                return;
            }
            // A restriction with no exceptions throws InvalidWriteOperationException for every
            // SetValue it executes. Reads through this browser must therefore not write.
            var sourceRestrictions = new RestrictedAccessRule();
            var sourceBrowser = new ParameterBrowser(new DataModelWorkflow(dataModel,
                new RulesCollection
                {
                    sourceRestrictions
                }), _typeContext, valueSource);
            // Sources that are not ParameterCore come back null and end the pass.
            var sourceParameter = sourceBrowser.GetParameter(parameterPath) as ParameterCore;
            if (sourceParameter == null)
            {
                return;
            }
            // A source without an IsConnected property counts as connected. Only an explicit false
            // stops the actions.
            if (sourceParameter.HasProperty(PropertyIds.IsConnected))
            {
                if (!sourceParameter.GetProperty<bool>(PropertyIds.IsConnected))
                {
                    return;
                }
            }
            foreach (PostValidationInfo referenceInfo in infos)
            {
                // The target lookup ignores property ids. dependingParameters therefore holds
                // every source that feeds this target, the current one included, read through the
                // source browser. Sources that cannot be resolved are left out.
                IEnumerable<PostValidationInfo> referenceInfos =
                    GetPostValidationInfosByTargetPath(referenceInfo.TargetParameterPath);
                var dependingParameters = new List<IParameter>();
                foreach (PostValidationInfo info in referenceInfos)
                {
                    IParameter parameter = sourceBrowser.GetParameter(info.SourceParameterPath);
                    if (parameter != null)
                    {
                        dependingParameters.Add(parameter);
                    }
                }

                // A fresh restriction per target, so writes are excepted only for this target's
                // two validation properties.
                var targetRestrictions = new RestrictedAccessRule();
                targetRestrictions.AddException(referenceInfo.TargetParameterPath,
                    PropertyIds.ValidInternalResult, PropertyIds.ValidResult);
                var targetBrowser = new ParameterBrowser(new DataModelWorkflow(dataModel,
                    new RulesCollection
                    {
                        targetRestrictions
                    }), _typeContext, valueSource);
                IParameter targetParameter = targetBrowser.GetParameter(referenceInfo.TargetParameterPath);
                if (targetParameter != null)
                {
                    // Passes the info's SourcePropertyId, not the property that was actually set.
                    // It may be 0 for a wildcard info.
                    var referenceValueChangedInfo = new PropertyChangedInfo(sourceParameter, referenceInfo.SourcePropertyId
                        , valueSource);

                    referenceInfo.Action(referenceValueChangedInfo, dependingParameters, targetParameter, referenceInfo.ActionState);
                }
            }
        }
    }

    /// <summary>
    /// Immutable description of a source change that is handed to post-validation and reference
    /// actions: the source parameter, the property id taken from the link (0 for a wildcard), and
    /// the ValueSource used for the read.
    /// </summary>
    public class PropertyChangedInfo
    {
        public PropertyChangedInfo(IParameter parameter, ushort propertyId, ValueSource valueSource)
        {
            PropertyId = propertyId;
            Parameter = parameter;
            ValueSource = valueSource;
        }

        public IParameter Parameter { get; private set; }
        public ushort PropertyId { get; private set; }
        public ValueSource ValueSource { get; private set; }
    }
}
