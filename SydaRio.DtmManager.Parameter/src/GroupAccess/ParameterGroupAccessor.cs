/*
 * Write-capable group accessor over the main data model: it passes the container and rule settings
 * to ParameterGroupAccessorBase, which does all browsing, creating and removing of groups. This
 * class only supplies the factory step that wraps each group id in a ParameterGroup bound to this
 * container and its filter rules manager.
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
    internal class ParameterGroupAccessor : ParameterGroupAccessorBase

    {
        #region Fields (2)

        private readonly DataModelContainer _dataModelContainer;
        private readonly IParameterGroupFilterRulesManager _groupFilterRulesManager;

        #endregion Fields

        public ParameterGroupAccessor(DataModelContainer dataModelContainer, ITypeContext typeContext,
            RuleProcessor.RulesCollection rules, string rootLevelId, Rules.ValueSource valueSource, IParameterGroupFilterRulesManager groupFilterRulesManager)
            : base(dataModelContainer, typeContext, rules, rootLevelId, valueSource)
        {
            // The base constructor has already stored the container without any check, so null is
            // rejected here, after base construction has run.
            if (dataModelContainer == null)
            {
                throw new ArgumentNullException("dataModelContainer");
            }
            if (groupFilterRulesManager == null)
            {
                throw new ArgumentNullException("groupFilterRulesManager");
            }

            // The container is kept a second time as its concrete type, because the base holds it
            // only as DataModelContainerBase and ParameterGroup is given the concrete
            // DataModelContainer.
            _dataModelContainer = dataModelContainer;
            _groupFilterRulesManager = groupFilterRulesManager;
        }

        #region Properties (2)

        protected DataModelContainer DataModelContainer
        {
            get
            {
                return this._dataModelContainer;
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
            // Called by every base-class method that hands out a group; each call builds a new
            // wrapper, so two lookups of the same id give distinct objects sharing this accessor's
            // container.
            return new ParameterGroup(groupId, this._dataModelContainer, TypeContext, Rules, ValueSource, this._groupFilterRulesManager);
        }

        #endregion Methods
    }
}
