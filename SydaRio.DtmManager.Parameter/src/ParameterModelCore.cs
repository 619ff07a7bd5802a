/*
 * Holds one parameter data model together with the rules that run against it, and hands out
 * accessors and working copies over that model. The constructor builds three rules and places them
 * in one shared collection. It then creates the data root and registers a default group with an
 * empty label and an empty parent. The parameter, group and default-group accessors are built
 * lazily through virtual factory methods, and all of them share the same container, type context,
 * rules and value source. Reference and post-validation links are stored by the parameters' base
 * paths, so any id passed in is first resolved through ParameterAccess.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Parameter.ParameterAccess;
using SydaRio.DtmManager.Parameter.GroupAccess;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Utilities;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.DataModel;
using SydaRio.DtmManager.Parameter.Parameter.Groups;
namespace SydaRio.DtmManager.Parameter
{
    public class ParameterModelCore : IParameterModel, IWorkingCopyCreator, IParameterGroupFilterRulesManager
    {
        /// <summary>
        /// The one data model that the accessors read and write; working copies are branched from
        /// it.
        /// </summary>
        private readonly DataModelContainer _dataModelContainer;
        private readonly ITypeContext _typeContext;
        private readonly ValueSource _valueSource;
        /// <summary>
        /// Holds the three rule objects below by reference, and the same collection instance goes
        /// to every accessor, group and working copy, so a rule enabled or disabled here is the
        /// same object they all use.
        /// </summary>
        private readonly RulesCollection _rules;

        /// <summary>
        /// Null until the matching property is first read; after that the created accessor is
        /// cached and reused.
        /// </summary>
        private IParameterAccess _parameterAccess;
        private IParameterGroupAccess _groupAccess;
        private IParameterGroup _defaultParameterGroup;

        /// <summary>
        /// Direct fields let the add, remove and enable methods reach each rule without searching
        /// the rules collection.
        /// </summary>
        private readonly ValidateInternalRule _internalValidationRule;
        private readonly PostValidationRule _postValidationRule;
        private readonly ReferenceRule _referenceRule;
        /// <summary>
        /// Null until the first filter rule info is added; maps a group id to that group's single
        /// FilterRule.
        /// </summary>
        private Dictionary<string, FilterRule> _parameterGroupFilterRules;
        
        /// <summary>
        /// Only typeContext is checked for null; valueSource is stored as given.
        /// </summary>
        protected internal ParameterModelCore(ITypeContext typeContext, ValueSource valueSource)
        {
            if (typeContext == null)
            {
                throw new ArgumentNullException("typeContext");
            }
            _typeContext = typeContext;
            _valueSource = valueSource;
            
            _referenceRule = new ReferenceRule(typeContext, 200, false);
            _internalValidationRule = new ValidateInternalRule(typeContext, 300, false);
            _postValidationRule = new PostValidationRule(typeContext, 400, false);

            _rules = new RulesCollection
            {
                _referenceRule,
                _internalValidationRule,
                _postValidationRule
            };

            _dataModelContainer = new DataModelContainer();

            //Create the root of the data
            var parameterOperations = new ParameterOperations(_dataModelContainer.GetAccess());
            parameterOperations.CreateRoot();

            //Intial the default parameter group
            var groupOperations = new GroupOperations(_dataModelContainer.GetAccess());
            // This group id is repeated in CreateDefaultParameterGroup and CreateParameterAccess,
            // so all three places must use the same string.
            groupOperations.CreateGroup("{6609A565-5279-4B66-94B6-181FAEA8E56B}");
            groupOperations.SetGroupLabel("{6609A565-5279-4B66-94B6-181FAEA8E56B}", new ResourceToken(string.Empty));
            // The parent is set to an empty id, which is also the id CreateGroupAccess passes to
            // the group accessor.
            groupOperations.SetGroupParent("{6609A565-5279-4B66-94B6-181FAEA8E56B}", "");
        }

        public IParameterGroup DefaultParameterGroup
        {
            get
            {
                if(_defaultParameterGroup == null)
                {
                    _defaultParameterGroup = CreateDefaultParameterGroup();
                }
                return _defaultParameterGroup;
            }
        }

        public IParameterAccess ParameterAccess
        {
            get
            {
                if (_parameterAccess == null)
                {
                    _parameterAccess = CreateParameterAccess();
                }
                return _parameterAccess;
            }
        }

        public IParameterGroupAccess GroupAccess
        {
            get 
            {
                if(_groupAccess == null)
                {
                    _groupAccess = CreateGroupAccess();
                }
                return _groupAccess;
            }
        }

        internal DataModelContainer DataModelContainer
        {
            get { return _dataModelContainer; }
        }
        
        protected ITypeContext TypeContext
        {
            get { return _typeContext; }
        }
        
        protected ValueSource ValueSource
        {
            get 
            { 
                return _valueSource;
            }
        }
        
        protected RulesCollection Rules
        {
            get
            {
                return _rules;
            }
        }
        
        /// <summary>
        /// The type is passed to the accessor as its assembly-qualified name, and the result is
        /// cast back to TParameter, which throws InvalidCastException if the accessor returns a
        /// different type.
        /// </summary>
        protected TParameter AddParameter<TParameter>(string id)
            where TParameter : Types.ParameterCore
        {
            string parameterType = typeof(TParameter).AssemblyQualifiedName;
            return (TParameter)ParameterAccess.AddParameter(id, parameterType);
        }

        /// <summary>
        /// Both ids must resolve to ParameterCore instances, or ArgumentException names the bad
        /// argument. The link is stored by base paths, and the returned id is the one
        /// RemoveReferneceRule takes.
        /// </summary>
        public string AddReferenceRule(string sourceParameterId, ushort sourcePropertyId, string targetParameterId, ushort targetPropertyId, ReferenceAction action, object actionState)
        {
            var source = ParameterAccess.GetParameter(sourceParameterId) as Types.ParameterCore;
            if(source == null)
            {
                throw new ArgumentException("Invalid parameter id", "sourceParameterId");
            }
            var target = ParameterAccess.GetParameter(targetParameterId) as Types.ParameterCore;
            if (target == null)
            {
                throw new ArgumentException("Invalid parameter id", "targetParameterId");
            }
            var referenceInfo = new ReferenceInfo(source.BasePath, sourcePropertyId, target.BasePath, targetPropertyId, action, actionState);
            _referenceRule.AddReferenceInfo(referenceInfo);
            return referenceInfo.Id;
        }

        /// <summary>
        /// A null or empty id is ignored without error, unlike the remove-by-parameter methods,
        /// which throw.
        /// </summary>
        public void RemoveReferneceRule(string ruleId)
        {
            if(string.IsNullOrEmpty(ruleId))
            {
                return;
            }
            _referenceRule.RemoveReferenceInfo(ruleId);
        }

        /// <summary>
        /// Removes every reference whose target path equals this parameter's base path; an
        /// IParameter that is not a ParameterCore is rejected with ArgumentException.
        /// </summary>
        public void RemoveReferenceRulesByTargetParameter(IParameter parameter)
        {
            if(parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }
            var parameterCore = parameter as Types.ParameterCore;
            if(parameterCore == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Can't cast type {0} to type {1}.", typeof(IParameter).AssemblyQualifiedName, typeof(Types.ParameterCore).AssemblyQualifiedName), "parameter");
            }
            _referenceRule.RemoveByTargetPath(parameterCore.BasePath);
        }

        /// <summary>
        /// Same checks as the target variant, but matches on the source path instead.
        /// </summary>
        public void RemoveReferenceRulesBySourceParameter(IParameter parameter)
        {
            if(parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }
            var parameterCore = parameter as Types.ParameterCore;
            if(parameterCore == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Can't cast type {0} to type {1}.", typeof(IParameter).AssemblyQualifiedName, typeof(Types.ParameterCore).AssemblyQualifiedName), "parameter");
            }
            _referenceRule.RemoveBySourcePath(parameterCore.BasePath);
        }

        /// <summary>
        /// The string overloads reject an empty or unknown id with ArgumentException before
        /// delegating to the IParameter overload.
        /// </summary>
        public void RemoveReferenceRulesByTargetParameter(string targetParameterId)
        {
            if(string.IsNullOrEmpty(targetParameterId))
            {
                throw new ArgumentException("The parameter id can't be null or empty.", "targetParameterId");
            }
            var parameter = ParameterAccess.GetParameter(targetParameterId);
            if(parameter == null)
            {
                throw new ArgumentException("Invalid parameter id.", "targetParameterId");
            }
            RemoveReferenceRulesByTargetParameter(parameter);
        }

        public void RemoveReferenceRulesBySourceParameter(string sourceParameterId)
        {
            if(string.IsNullOrEmpty(sourceParameterId))
            {
                throw new ArgumentException("The parameter id can't be null or empty.", "sourceParameterId");
            }
            var parameter = ParameterAccess.GetParameter(sourceParameterId);
            if (parameter == null)
            {
                throw new ArgumentException("Invalid parameter id.", "sourceParameterId");
            }
            RemoveReferenceRulesBySourceParameter(parameter);
        }

        /// <summary>
        /// Returns the ids of all parameters that reference the target directly or through a chain,
        /// in discovery order. For example, if B references C and A references B, asking for C
        /// yields B and then A.
        /// </summary>
        public IEnumerable<string> GetReferencingParameters(string targetParameterId)
        {
            var referencingParameters = new List<string>();
            GetReferencingParameters(targetParameterId, referencingParameters);
            return referencingParameters;
        }

        /// <summary>
        /// The shared list also serves as the visited set, so each id is recursed into once and a
        /// cycle of references ends instead of looping. An id that does not resolve to a
        /// ParameterCore adds nothing.
        /// </summary>
        private void GetReferencingParameters(string targetParameterId, List<string> referencingParameters)
        {
            var target = ParameterAccess.GetParameter(targetParameterId) as Types.ParameterCore;
            if(target != null)
            {
                var referencingInfos = _referenceRule.GetReferencesByTargetPath(target.BasePath);
                foreach (var info in referencingInfos)
                {
                    ElementPath idPath = info.SourceParameterPath;
                    string parameterId = ParameterIdFromPath(idPath);
                    if(!referencingParameters.Contains(parameterId))
                    {
                        referencingParameters.Add(parameterId);
                        GetReferencingParameters(parameterId, referencingParameters);
                    }
                }
            }
        }

        /// <summary>
        /// Works like AddReferenceRule but takes no target property; the target is identified by
        /// its base path alone.
        /// </summary>
        public string AddPostValidation(string sourceParameterId, ushort sourcePropertyId, string targetParameterId, PostValidateAction action, object actionState)
        {
            var source = ParameterAccess.GetParameter(sourceParameterId) as Types.ParameterCore;
            if(source == null)
            {
                throw new ArgumentException("Invalid parameter id", "sourceParameterId");
            }
            var target = ParameterAccess.GetParameter(targetParameterId) as Types.ParameterCore;
            if(target == null)
            {
                throw new ArgumentException("Invalid parameter id", "targetParameterId");
            }
            var postValidationInfo = new PostValidationInfo(source.BasePath, sourcePropertyId, target.BasePath, action, actionState);
            _postValidationRule.AddPostValidationInfo(postValidationInfo);
            return postValidationInfo.Id;
        }

        /// <summary>
        /// Same validation as the reference-rule removals, applied to the post-validation rule by
        /// target path.
        /// </summary>
        public void RemovePostValidationsByTargetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }
            var parameterCore = parameter as Types.ParameterCore;
            if (parameterCore == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Can't cast type {0} to type {1}.", typeof(IParameter).AssemblyQualifiedName, typeof(Types.ParameterCore).AssemblyQualifiedName), "parameter");
            }
            _postValidationRule.RemoveByTargetPath(parameterCore.BasePath);
        }

        public void RemovePostValidationsBySourceParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }
            var parameterCore = parameter as Types.ParameterCore;
            if (parameterCore == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Can't cast type {0} to type {1}.", typeof(IParameter).AssemblyQualifiedName, typeof(Types.ParameterCore).AssemblyQualifiedName), "parameter");
            }
            _postValidationRule.RemoveBySourcePath(parameterCore.BasePath);
        }

        public void RemovePostValidationsByTargetParameter(string targetParameterId)
        {
            if (string.IsNullOrEmpty(targetParameterId))
            {
                throw new ArgumentException("The parameter id can't be null or empty.", "targetParameterId");
            }
            var parameter = ParameterAccess.GetParameter(targetParameterId);
            if (parameter == null)
            {
                throw new ArgumentException("Invalid parameter id.", "targetParameterId");
            }
            RemovePostValidationsByTargetParameter(parameter);
        }

        /// <summary>
        /// Resolves the id first and throws ArgumentException for an empty or unknown id.
        /// </summary>
        public void RemovePostValidationsBySourceParameter(string sourceParameterId)
        {
            if (string.IsNullOrEmpty(sourceParameterId))
            {
                throw new ArgumentException("The parameter id can't be null or empty.", "sourceParameterId");
            }
            var parameter = ParameterAccess.GetParameter(sourceParameterId);
            if (parameter == null)
            {
                throw new ArgumentException("Invalid parameter id.", "sourceParameterId");
            }
            RemovePostValidationsBySourceParameter(parameter);
        }

        /// <summary>
        /// A null or empty id is ignored, matching RemoveReferneceRule.
        /// </summary>
        public void RemovePostValidation(string ruleId)
        {
            if (string.IsNullOrEmpty(ruleId))
            {
                return;
            }
            _postValidationRule.RemovePostValidationInfo(ruleId);
        }

        /// <summary>
        /// Builds a ResourceToken from the single given string.
        /// </summary>
        protected ResourceToken C(string constant)
        {
            return new ResourceToken(constant);
        }

        /// <summary>
        /// Same as the two-argument overload with an empty module.
        /// </summary>
        protected ResourceToken T(string token)
        {
            return new ResourceToken(string.Empty, token);
        }

        protected ResourceToken T(string module, string token)
        {
            return new ResourceToken(module, token);
        }

        /// <summary>
        /// Exactly one of Enable and Disable must be set, and ForceRun may be combined with either.
        /// With ForceRun, every rule runs over the whole data model before the enable state
        /// changes, so the run still happens when disabling. For example, Disable | ForceRun runs
        /// all three rules and then disables them.
        /// </summary>
        public void EnableRules(EnableRulesFlags flags)
        {
            if (flags.CheckForFlags(EnableRulesFlags.Enable) && flags.CheckForFlags(EnableRulesFlags.Disable))
            {
                throw new ArgumentException("Enable and Disable cannot be set at the same time.", "flags");
            }
            if (!flags.CheckForFlags(EnableRulesFlags.Enable) && !flags.CheckForFlags(EnableRulesFlags.Disable))
            {
                throw new ArgumentException("Either Enable or Disable must be set.", "flags");
            }
            if (flags.CheckForFlags(EnableRulesFlags.ForceRun))
            {
                // The run order here is reference, then internal validation, then post validation;
                // the Enable calls below use a different order.
                _referenceRule.ExecuteAll(_dataModelContainer.GetAccess(), ValueSource.DefaultValue);
                _internalValidationRule.ExecuteAll(_dataModelContainer.GetAccess(), ValueSource.DefaultValue);
                _postValidationRule.ExecuteAll(_dataModelContainer.GetAccess(), ValueSource.DefaultValue);
            }

            bool state = flags.CheckForFlags(EnableRulesFlags.Enable);
            _internalValidationRule.Enable(state);
            _postValidationRule.Enable(state);
            _referenceRule.Enable(state);
        }
        
        /// <summary>
        /// Parameters that do not implement IParameterInternal are skipped.
        /// </summary>
        protected void ApplyDefaultValues()
        {
            var parameters = ParameterAccess.AllParameters;
            foreach(var parameter in parameters)
            {
                var parameterInternal = parameter as IParameterInternal;
                if(parameterInternal != null)
                {
                    parameterInternal.ApplyDefaultValue();
                }
            }
        }
        
        /// <summary>
        /// The copy shares this model's rules and type context and receives this instance as its
        /// filter-rules manager, so group filter rules added here are seen by the copy. This
        /// overload and the next one use WorkingCopyPolicy.DoNothing; only the third lets the
        /// caller choose.
        /// </summary>
        public virtual IWorkingCopy CreateWorkingCopy()
        {
            return new ParameterModelWorkingCopy(_dataModelContainer.CreateWorkingCopy(WorkingCopyPolicy.DoNothing), _typeContext, _rules, _valueSource, this);
        }

        public virtual IWorkingCopy CreateWorkingCopy(ValueSource valueSource)
        {
            return new ParameterModelWorkingCopy(_dataModelContainer.CreateWorkingCopy(WorkingCopyPolicy.DoNothing), _typeContext, _rules, valueSource, this);
        }

        public virtual IWorkingCopy CreateWorkingCopy(WorkingCopyPolicy policy, ValueSource valueSource)
        {
            return new ParameterModelWorkingCopy(_dataModelContainer.CreateWorkingCopy(policy), _typeContext, _rules, valueSource, this);
        }

        /// <summary>
        /// Throws ArgumentException for an unknown id. The group found must implement
        /// IParameterGroupWorkingCopyCreator, or the cast throws InvalidCastException.
        /// </summary>
        public IParameterGroupWorkingCopy CreateGroupWorkingCopy(string groupId)
        {
            var group = GroupAccess.GetGroup(groupId);
            if(group == null)
            {
                throw new ArgumentException("The group doesn't exit.");
            }
            return ((IParameterGroupWorkingCopyCreator)group).CreateGroupWorkingCopy();
        }

        /// <summary>
        /// Rejects a null or empty group id and a null info. A group's FilterRule is created with
        /// its first info, and later infos for the same id go into that same rule.
        /// </summary>
        void IParameterGroupFilterRulesManager.AddParameterGroupFilterRuleInfo(string parameterGroupId, FilterRuleInfo filterRuleInfo)
        {
            if(parameterGroupId == null)
            {
                throw new ArgumentNullException("parameterGroupId");
            }
            if(parameterGroupId == string.Empty)
            {
                throw new ArgumentException("The argument 'parameterGroupId' can't be empty.", "parameterGroupId");
            }
            if(filterRuleInfo == null)
            {
                throw new ArgumentNullException("filterRuleInfo");
            }
            if(_parameterGroupFilterRules == null)
            {
                _parameterGroupFilterRules = new Dictionary<string, FilterRule>();
            }
            if(!_parameterGroupFilterRules.ContainsKey(parameterGroupId))
            {
                var filterRule = new FilterRule(_typeContext, new List<FilterRuleInfo>(), 100, true);
                _parameterGroupFilterRules.Add(parameterGroupId, filterRule);
            }
            _parameterGroupFilterRules[parameterGroupId].AddFilterRuleInfo(filterRuleInfo);
        }

        /// <summary>
        /// Returns null when no filter info was ever added for the group, instead of throwing.
        /// </summary>
        FilterRule IParameterGroupFilterRulesManager.GetParameterGroupFilterRule(string parameterGroupId)
        {
            if(parameterGroupId == null)
            {
                throw new ArgumentNullException("parameterGroupId");
            }
            if(parameterGroupId == string.Empty)
            {
                throw new ArgumentException("The argument 'parameterGroupId' can't be empty.", "parameterGroupId");
            }

            if(_parameterGroupFilterRules == null)
            {
                return null;
            }
            if(!_parameterGroupFilterRules.ContainsKey(parameterGroupId))
            {
                return null;
            }

            return _parameterGroupFilterRules[parameterGroupId];
        }

        /// <summary>
        /// Uses the default group id registered in the constructor.
        /// </summary>
        protected virtual IParameterGroup CreateDefaultParameterGroup()
        {
            return new ParameterGroup("{6609A565-5279-4B66-94B6-181FAEA8E56B}", _dataModelContainer, _typeContext, _rules, _valueSource, this);
        }

        protected virtual IParameterAccess CreateParameterAccess()
        {
            // The parameter accessor works through a workflow created over the shared rules and is
            // given the default group id.
            return new ParameterAccessor(_dataModelContainer.CreateWorkflow(_rules), _typeContext, "{6609A565-5279-4B66-94B6-181FAEA8E56B}", _valueSource);
        }

        protected virtual IParameterGroupAccess CreateGroupAccess()
        {
            // The group accessor is given an empty id, the same value set as the default group's
            // parent in the constructor.
            return new ParameterGroupAccessor(_dataModelContainer, _typeContext, _rules, string.Empty, _valueSource, this);
        }

        /// <summary>
        /// The path id is cast to string, so a non-string id throws InvalidCastException.
        /// </summary>
        private string ParameterIdFromPath(ElementPath path)
        {
            return (string)path.Id;
        }
    }
}
