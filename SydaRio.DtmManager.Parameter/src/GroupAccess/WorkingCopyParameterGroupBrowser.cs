/*
 * Read-only counterpart of WorkingCopyParameterGroupAccessor: it derives straight from
 * ParameterGroupBrowser, so it can list and look up groups in a working copy but has no create or
 * remove operations. Its only behaviour of its own is turning group ids into
 * ParameterGroupWorkingCopy objects bound to the working copy and the filter rules manager.
 */
using SydaRio.DtmManager.Globalization;
using System;
namespace SydaRio.DtmManager.Parameter.GroupAccess
{
    using Exceptions;
    using Groups;
    using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
    using Types;
    using SydaRio.DtmManager.Parameter.Rules;
    using SydaRio.DtmManager.Parameter.Parameter.Groups;

    internal class WorkingCopyParameterGroupBrowser : ParameterGroupBrowser
    {
        #region Fields (2)

        private readonly WorkingCopyContainer _workingCopyContainer;
        private readonly IParameterGroupFilterRulesManager _groupFilterRulesManager;

        #endregion Fields

        #region Constructors (1)

        public WorkingCopyParameterGroupBrowser(WorkingCopyContainer workingCopyContainer, ITypeContext typeContext, RulesCollection rules, string rootLevelId, Rules.ValueSource valueSource, IParameterGroupFilterRulesManager groupFilterRulesManager)
            : base(workingCopyContainer, typeContext, rules, rootLevelId, valueSource)
        {
            // These null checks run after the base constructor has already stored the container
            // without checking it.
            if (workingCopyContainer == null)
            {
                throw new ArgumentNullException("workingCopyContainer");
            }
            if (groupFilterRulesManager == null)
            {
                throw new ArgumentNullException("groupFilterRulesManager");
            }

            // The concrete container is kept here because the base holds it only as
            // DataModelContainerBase.
            _workingCopyContainer = workingCopyContainer;
            _groupFilterRulesManager = groupFilterRulesManager;
        }

        #endregion Constructors

        #region Properties (2)

        protected WorkingCopyContainer WorkingCopyContainer
        {
            get
            {
                return this._workingCopyContainer;
            }
        }

        protected IParameterGroupFilterRulesManager ParameterGroupFilterRulesManager
        {
            get
            {
                return this._groupFilterRulesManager;
            }
        }

        #endregion Properties
        #region Methods (1)

        // Protected Methods (1) 

        protected override IParameterGroup CreateParameterGroupInstance(string groupId)
        {
            // Used by GetRootGroups, GetGroups, GetGroup and ParentGroup; each call makes a fresh
            // wrapper, so the same id yields separate objects.
            return new ParameterGroupWorkingCopy(groupId, this._workingCopyContainer, TypeContext, Rules, ValueSource, this._groupFilterRulesManager);
            
        }

        #endregion Methods
    }
}
