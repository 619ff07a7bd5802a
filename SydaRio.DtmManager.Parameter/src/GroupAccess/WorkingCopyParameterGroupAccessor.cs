/*
 * Write-capable group accessor over a working-copy container. ParameterGroupAccessorBase does the
 * browsing, creating and removing of groups against that container, and this class only wraps each
 * group id it hands out in a ParameterGroupWorkingCopy. Each wrapper is bound to the same working
 * copy, type context, rules, value source and filter rules manager.
 */
using System;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Exceptions;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.Utilities;
using RuleProcessor = SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;

namespace SydaRio.DtmManager.Parameter.GroupAccess
{
    internal class WorkingCopyParameterGroupAccessor : ParameterGroupAccessorBase

    {
        #region Fields (2)

        private readonly WorkingCopyContainer _workingCopyContainer;
        private readonly IParameterGroupFilterRulesManager _groupFilterRulesManager;

        #endregion Fields
        #region Constructors (1)

        public WorkingCopyParameterGroupAccessor(WorkingCopyContainer workingCopyContainer, ITypeContext typeContext,
            RuleProcessor.RulesCollection rules, string rootLevelId, Rules.ValueSource valueSource, IParameterGroupFilterRulesManager groupFilterRulesManager)
            : base(workingCopyContainer, typeContext, rules, rootLevelId, valueSource)
        {
            // The base constructor has already stored the container unchecked, so null is refused
            // here after base construction has run.
            if (workingCopyContainer == null)
            {
                throw new ArgumentNullException("workingCopyContainer");
            }
            if (groupFilterRulesManager == null)
            {
                throw new ArgumentNullException("groupFilterRulesManager");
            }

            // Kept as WorkingCopyContainer as well, because the base sees it only as
            // DataModelContainerBase and ParameterGroupWorkingCopy is given the concrete type.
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
            // Each call makes a new wrapper around the same working copy container, so repeated
            // lookups of one id return distinct objects.
            return new ParameterGroupWorkingCopy(groupId, this._workingCopyContainer, TypeContext, Rules, ValueSource, this._groupFilterRulesManager);
        }

        #endregion Methods
    }
}
