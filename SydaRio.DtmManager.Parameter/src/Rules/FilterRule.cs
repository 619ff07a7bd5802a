/*
 * Rewrites the result of GetValue operations. While enabled, the rule matches every GetValue
 * operation that is being run. Execute then picks the first FilterRuleInfo whose path (or the
 * wildcard path) and property id (or PropertyIds.All) fit the request, and replaces the
 * operation's value with what that entry's FilterAction returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Interfaces;
using SydaRio.DtmManager.Parameter.ParameterAccess;

namespace SydaRio.DtmManager.Parameter.Rules
{
	internal class FilterRule : IRule
	{
		private readonly IList<FilterRuleInfo> _filterRuleInfos;
		private readonly ITypeContext _typeContext;
		private bool _isEnabled;

		public FilterRule(ITypeContext typeContext, IList<FilterRuleInfo> filterRuleInfos, int precedence, bool initiallyEnabled)
		{
			if (typeContext == null)
			{
				throw new ArgumentNullException("typeContext");
			}

			if (filterRuleInfos == null)
			{
				throw new ArgumentNullException("filterRuleInfos");
			}

			_typeContext = typeContext;

			// The caller's list is kept as is, not copied, so AddFilterRuleInfo appends to that
			// same list.
			_filterRuleInfos = filterRuleInfos;
			Precedence = precedence;
			EnableRules = true;
			// EnableRules is always true here; only _isEnabled starts from initiallyEnabled, and
			// Enable changes only that flag.
			_isEnabled = initiallyEnabled;
		}

		public int Precedence { get; private set; }

		public bool EnableRules { get; private set; }

		public bool Matches(IOperation operation)
		{
			if (operation == null)
			{
				throw new ArgumentNullException("operation");
			}

			if (!_isEnabled)
				return false;

			if (operation.OperationType == OperationType.GetValue && operation.IsRun)
			{
				// Note: Just check operation right now - this may be too storng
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

			if (operation.OperationType == OperationType.GetValue)
			{
				var getValueOperation = operation as IGetValueOperation;
				if (getValueOperation != null)
				{
					var rule = new RestrictedAccessRule();
					// The parameter is read through its own workflow over the same data model,
					// whose rule collection holds only a RestrictedAccessRule, with
					// ValueSource.Unspecified.
					var pb = new ParameterBrowser(new DataModelWorkflow(dataModel,
					                                                    new RulesCollection {rule}), _typeContext, ValueSource.Unspecified);
					// Only a path that ends in a ushort property id under a string-identified
					// parameter is filtered; for a parent "P1" and id 0x0011 this gives
					// parameterPath P1 and propertyId 17. Any other shape leaves the value
					// unchanged.
					if (getValueOperation.Path.Id is ushort && getValueOperation.Path.Parent.Id is string)
					{

						var parameterPath = getValueOperation.Path.Parent;
						var propertyId = (ushort)getValueOperation.Path.Id;

						// Entries are searched in list order, so an earlier wildcard or All entry
						// wins over a later exact one.
						var filterRuleInfo = _filterRuleInfos.FirstOrDefault(info => (info.ParameterPath == PathFactory.WildcardPath() || info.ParameterPath == parameterPath)
							&& ((info.PropertyId == PropertyIds.All) || (info.PropertyId == propertyId)));

						if (filterRuleInfo != null)
						{
                            var filterParameter = pb.GetParameter(parameterPath) as ParameterCore;

                            // If the parameter is not a ParameterCore, the value stays as it was.
                            if (filterParameter != null)
                            {
                                object retValue = filterRuleInfo.FilterAction(
                                    filterParameter,
                                    propertyId,
                                    getValueOperation.Value,
                                    filterRuleInfo.State);
                                // The action's result replaces the value even when it is null.
                                getValueOperation.Value = retValue;
                            }
						}
					}
				}
			}
		}

		public void Enable(bool enable)
		{
			_isEnabled = enable;
		}

		public void AddFilterRuleInfo(FilterRuleInfo filterRuleInfo)
		{
			if (filterRuleInfo == null)
			{
				throw new ArgumentNullException("filterRuleInfo");
			}

			_filterRuleInfos.Add(filterRuleInfo);
		}
	}

	internal class FilterRuleInfo
	{
		public FilterRuleInfo(ElementPath sourceParameterPath, int sourcePropertyId, FilterAction filterAction, object state)
		{
			State = state;
			FilterAction = filterAction;
			PropertyId = sourcePropertyId;
			ParameterPath = sourceParameterPath;
		}

		public ElementPath ParameterPath { get; private set; }
		public int PropertyId { get; private set; }
		public FilterAction FilterAction { get; private set; }
		public object State { get; private set; }
	}
}
