using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
using SydaRio.DtmManager.Parameter.Exceptions;
using SydaRio.DtmManager.Parameter.GroupAccess;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter
{
	/// <summary>
	/// Parameter group API.
	/// </summary>
    internal class ParameterGroup : ParameterGroupBase, IParameterGroupWorkingCopyCreator, IParameterGroupRules
	{
        /// <summary>
        /// Never null after construction. The working copy, the accessor and the filter checks all
        /// reach the parameter tree through it.
        /// </summary>
        private readonly DataModelContainer _dataModelContainer;

		/// <summary>
		/// Constructor for the parameter group.
		/// </summary>
		/// <param name="id">Parameter group id</param>
		/// <param name="dataModelContainer">Data model container</param>
		/// <param name="typeContext">Type context where parameter groups are accessed</param>
		/// <param name="rules">Collection of rules for the group</param>
		/// <param name="valueSource">Source of values registered for parameters related to this group (used by precedence calculator)</param>
		/// <param name="groupFilterRulesManager">Parameter group filter rules manager that can be used to divert operations on parameters for this group.</param>
		public ParameterGroup(string id, DataModelContainer dataModelContainer, ITypeContext typeContext, RulesCollection rules, ValueSource valueSource, IParameterGroupFilterRulesManager groupFilterRulesManager) 
            : base(id, dataModelContainer, typeContext, rules, valueSource, groupFilterRulesManager)
		{
            // Checked here as well as being passed to the base, so every member below can use
            // _dataModelContainer without a null test.
            if (dataModelContainer == null)
    			throw new ArgumentNullException("dataModelContainer");
            
            _dataModelContainer = dataModelContainer;
		}

        /// <summary>
        /// Create the working copy based on the parameter group.
        /// The filter rules will be copied from the orginal group.
        /// </summary>
        /// <returns>Working copy of the parameter group</returns>
        public virtual IParameterGroupWorkingCopy CreateGroupWorkingCopy()
        {
            // Uses the group's own value source and the DoNothing policy. The overloads differ
            // only in those two inputs.
            return CreateGroupWorkingCopy(WorkingCopyPolicy.DoNothing, ValueSource);
        }

        /// <summary>
        /// Create the working copy based on the parameter group.
        /// The filter rules will be copied from the orginal group.
        /// </summary>
        /// <param name="valueSource">Value source used by precedence calculator</param>
        /// <returns>Working copy of the parameter group</returns>
        public virtual IParameterGroupWorkingCopy CreateGroupWorkingCopy(ValueSource valueSource)
        {
            return CreateGroupWorkingCopy(WorkingCopyPolicy.DoNothing, valueSource);
        }

        /// <summary>
        /// Create the working copy based on the parameter group.
        /// The filter rules will be copied from the orginal group.
        /// </summary>
        /// <param name="policy">Working copy policy</param>
        /// <param name="valueSource">Value source used by precedence calculator</param>
        /// <returns>Working copy of the parameter group</returns>
        public virtual IParameterGroupWorkingCopy CreateGroupWorkingCopy(WorkingCopyPolicy policy, ValueSource valueSource)
        {
            // A missing group fails here, before any working copy container is created.
            if (!GroupExists())
                throw new GroupNotFoundException(Id, string.Format("The group {0} doesn't exists.", Id));

            // The copy gets a new container layered over this group's data model. It reuses this
            // group's id, type context and rules, and the same filter rules manager instance
            // rather than a new one.
            return new ParameterGroupWorkingCopy(Id, _dataModelContainer.CreateWorkingCopy(policy), TypeContext, Rules, valueSource, ParameterGroupFilterRulesManager);
        }

        /// <summary>
        /// Defines a filter for a specific paramter property for this group.
        /// When this filter is set, all operations on the property identified by the specific parameter id
        /// will be diverted to the specific filter action. If the filter action should operate in read mode
        /// the parameter state must be ParameterStateInernal.NotSet. If the filter action should operate in
        /// write mode the parameter state must be ParameterStateInternal.ValueSet. Otherwise nothing happens.
        /// </summary>
        /// <param name="parameterId">The id for the parameter owning the property that the filter should act upon</param>
        /// <param name="propertyId">The id for the parameter property that the filter should act upon</param>
        /// <param name="filterAction">The filter action to call during read/write operations</param>
        /// <param name="state">User specific state transfered to the filter action every time the action is called</param>
        public void AddPropertyAccessFilter(string parameterId, ushort propertyId, FilterAction filterAction, object state)
        {
            // Arguments are validated before the group and parameter lookups, so a bad argument is
            // reported even for a missing group. Null and empty ids raise different exceptions.
            if (parameterId == null)
                throw new ArgumentNullException("parameterId");
            if (parameterId == string.Empty)
                throw new ArgumentException("The argument 'parameterId' can't be empty.", "parameterId");
            if (filterAction == null)
                throw new ArgumentNullException("filterAction");

            if (!GroupExists())
                throw new GroupNotFoundException(Id, string.Format("The group {0} doesn't exists.", Id));

            // Membership is checked per group. A parameter that exists in the model but is not
            // assigned to this group is rejected.
            var group = new GroupOperations(_dataModelContainer.GetAccess());
            if (!group.ParameterExists(Id, parameterId))
                throw new ArgumentException("The group doesn't contain the specific parameter.", "parameterId");

            // GetParameterElement creates the parameters root node if it is absent, so this call
            // may write to the data model.
            var parameterOperations = new ParameterOperations(_dataModelContainer.GetAccess());
            var filterInfo = new FilterRuleInfo(parameterOperations.GetParameterElement(parameterId), propertyId, filterAction, state);
            // The rule is registered under this group's id.
            ParameterGroupFilterRulesManager.AddParameterGroupFilterRuleInfo(Id, filterInfo);
        }

        /// <summary>
        /// Defines a filter for a specific paramter property for this group.
        /// When this filter is set, all operations on the property identified by the specific parameter id
        /// will be diverted to the specific filter action. If the filter action should operate in read mode
        /// the parameter state must be ParameterStateInernal.NotSet. If the filter action should operate in
        /// write mode the parameter state must be ParameterStateInternal.ValueSet. Otherwise nothing happens.
        /// </summary>
        /// <param name="propertyId">The id for the parameter property that the filter should act upon</param>
        /// <param name="filterAction">The filter action to call during read/write operations</param>
        /// <param name="state">User specific state transfered to the filter action every time the action is called</param>
        public void AddPropertyAccessFilter(ushort propertyId, FilterAction filterAction, object state)
        {
            // Unlike the per-parameter overload, there is no parameter to validate, only the
            // action and the group.
            if (filterAction == null)
                throw new ArgumentNullException("filterAction");

            if (!GroupExists())
                throw new GroupNotFoundException(Id, string.Format("The group {0} doesn't exists.", Id));

            // A wildcard path stands in for a parameter path, so the rule is not tied to any one
            // parameter, and no membership check is made.
            var filterInfo = new FilterRuleInfo(PathFactory.WildcardPath(), propertyId, filterAction, state);
            ParameterGroupFilterRulesManager.AddParameterGroupFilterRuleInfo(Id, filterInfo);
        }

        /// <summary>
        /// Gives derived groups access to the raw container.
        /// </summary>
        protected DataModelContainer DataModelContainer
        {
            get { return _dataModelContainer; }
        }

        /// <summary>
        /// The accessor shares this group's container and filter rules manager instance.
        /// </summary>
        protected override IParameterGroupAccess CreateParameterGroupAccess()
        {
            return new ParameterGroupAccessor(_dataModelContainer, TypeContext, Rules, Id, ValueSource, ParameterGroupFilterRulesManager);
        }
	}
}
