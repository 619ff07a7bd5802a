/*
 * Wraps a working copy container so that callers can edit parameters and groups in a working copy
 * and then commit or undo those edits. It mirrors ParameterModelCore: the accessors and the
 * default group are built lazily by virtual factory methods over the container, using the rules,
 * type context and value source passed in. Dirty state, commit and undo are forwarded to the
 * container's data model working copy, and state-change handlers are registered on the container
 * itself. Nested working copies branch from this container and pass on the same rules and the same
 * filter-rules manager.
 */
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Parameter.ParameterAccess;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.Parameter.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.GroupAccess;
using SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.WorkingCopy;

namespace SydaRio.DtmManager.Parameter
{
    internal class ParameterModelWorkingCopy : IWorkingCopy, IWorkingCopyOperations, IParameterModel, IWorkingCopyCreator
    {
        private readonly WorkingCopyContainer _workingCopyContainer;
        private readonly ITypeContext _typeContext;
        private readonly ValueSource _valueSource;
        private readonly RulesCollection _rules;
        /// <summary>
        /// Group filter rules are not stored here; they are looked up through this manager, which
        /// for a first-level copy is the core model.
        /// </summary>
        private readonly IParameterGroupFilterRulesManager _groupFilterRulesManager;
        private IParameterAccess _parameterAccess;
        private IParameterGroupAccess _groupAccess;
        private IParameterGroup _defaultParameterGroup;

        /// <summary>
        /// No argument is checked for null here.
        /// </summary>
        public ParameterModelWorkingCopy(WorkingCopyContainer workingCopyContainer, ITypeContext typeContext, RulesCollection rules, ValueSource valueSource, IParameterGroupFilterRulesManager groupFilterRulesManager)
        {
            _workingCopyContainer = workingCopyContainer;
            _typeContext = typeContext;
            _rules = rules;
            _valueSource = valueSource;
            _groupFilterRulesManager = groupFilterRulesManager;
        }

        /// <summary>
        /// Asks the container for its data model working copy on every call instead of caching it.
        /// </summary>
        public bool IsDirty
        {
            get { return _workingCopyContainer.GetDataModelWorkingCopy().IsDirty; }
        }
        
        /// <summary>
        /// Forwards to the data model working copy; the cached accessors and default group are kept
        /// as they are.
        /// </summary>
        public virtual void CommitChanges()
        {
            _workingCopyContainer.GetDataModelWorkingCopy().CommitChanges();
        }

        public virtual void UndoChanges()
        {
            _workingCopyContainer.GetDataModelWorkingCopy().UndoChanges();
        }

        /// <summary>
        /// A parameter counts as invalid only when it is active and reports IsValid as false.
        /// The true defaults make a parameter that lacks these properties count as active and
        /// valid, so it never fails the check.
        /// </summary>
        public bool AllParametersValid()
        {

            var parameters = ParameterAccess.AllParameters;
            foreach (var parameter in parameters)
            {
                // For example, an inactive parameter with IsValid false passes, while an active
                // one with IsValid false ends the loop and returns false at once.
                if (parameter.TryGetValue<bool>(PropertyIds.Active, true) && parameter.TryGetValue<bool>(PropertyIds.IsValid, true) == false)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Built on first access by CreateDefaultParameterGroup and then cached for the life of
        /// this copy.
        /// </summary>
        public IParameterGroup DefaultParameterGroup
        {
            get
            {
                if (_defaultParameterGroup == null)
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
                if (_groupAccess == null)
                {
                    _groupAccess = CreateGroupAccess();
                }
                return _groupAccess;
            }
        }

        /// <summary>
        /// The nested copy branches from this copy's container, not from the core model, and keeps
        /// the same rules and filter-rules manager. This overload and the next one use
        /// WorkingCopyPolicy.DoNothing.
        /// </summary>
        public virtual IWorkingCopy CreateWorkingCopy()
        {
            return new ParameterModelWorkingCopy(_workingCopyContainer.CreateWorkingCopy(WorkingCopyPolicy.DoNothing), _typeContext, _rules, _valueSource, _groupFilterRulesManager);
        }

        public virtual IWorkingCopy CreateWorkingCopy(ValueSource valueSource)
        {
            return new ParameterModelWorkingCopy(_workingCopyContainer.CreateWorkingCopy(WorkingCopyPolicy.DoNothing), _typeContext, _rules, valueSource, _groupFilterRulesManager);
        }

        public virtual IWorkingCopy CreateWorkingCopy(WorkingCopyPolicy policy, ValueSource valueSource)
        {
            return new ParameterModelWorkingCopy(_workingCopyContainer.CreateWorkingCopy(policy), _typeContext, _rules, valueSource, _groupFilterRulesManager);
        }
        
        /// <summary>
        /// Handlers are registered on the container, so they follow that container's state changes.
        /// </summary>
        public void RegisterWorkingStateChangedEvent(WorkingCopyStateChangedEventHandler eventHandler)
        {
            _workingCopyContainer.RegisterWorkingStateChangedEvent(eventHandler);
        }

        public void UnregisterWorkingStateChangedEvent(WorkingCopyStateChangedEventHandler eventHandler)
        {
            _workingCopyContainer.UnregisterWorkingStateChangedEvent(eventHandler);
        }

        protected WorkingCopyContainer WorkingCopyContainer
        {
            get { return _workingCopyContainer; }
        }
        
        protected ITypeContext TypeContext
        {
            get 
            { 
                return _typeContext;
            }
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
            get { return _rules; }
        }

        protected IParameterGroupFilterRulesManager ParameterGroupFilterRulesManager
        {
            get 
            {
                return _groupFilterRulesManager;
            }
        }

        protected virtual IParameterGroup CreateDefaultParameterGroup()
        {
            // Uses the same default group id as the core model, together with the shared
            // filter-rules manager.
            return new ParameterGroupWorkingCopy("{6609A565-5279-4B66-94B6-181FAEA8E56B}", _workingCopyContainer, _typeContext, _rules, _valueSource, _groupFilterRulesManager);
        }

        protected virtual IParameterAccess CreateParameterAccess()
        {
            // Same construction as in the core model, but the workflow is created over the working
            // copy container.
            return new ParameterAccessor(_workingCopyContainer.CreateWorkflow(_rules), _typeContext, "{6609A565-5279-4B66-94B6-181FAEA8E56B}", _valueSource);
        }

        protected virtual IParameterGroupAccess CreateGroupAccess()
        {
            // The group accessor is given an empty id, as in the core model, and the shared
            // filter-rules manager.
            return new WorkingCopyParameterGroupAccessor(_workingCopyContainer, _typeContext, _rules, string.Empty, _valueSource, _groupFilterRulesManager);
        }
    }
}
