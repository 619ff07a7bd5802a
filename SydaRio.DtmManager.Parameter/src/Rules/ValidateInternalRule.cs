/*
 * Runs a parameter's own internal validation after a value is set on it, or for every parameter
 * through ExecuteAll. Execute resolves the parameter through a browser with an empty rule
 * collection and passes it to ExecuteInternal. ExecuteInternal marks a disconnected parameter
 * valid instead of validating it. It validates a Value change only once the parameter's internal
 * state is ValueSet. The check itself is delegated to IPropertyValidation.ValidateInternal with
 * the changed property id, or with 0 from ExecuteAll.
 */
#region

using System;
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
    internal class ValidateInternalRule : CommonRule
    {
        private readonly ITypeContext _typeContext;

        public ValidateInternalRule(ITypeContext typeContext, int precedence, bool initiallyEnabled)
        {
            _typeContext = typeContext;
            Precedence = precedence;
            EnableRules = true;
            Enable(initiallyEnabled);
        }

        #region IRule Members

        /// <summary>
        /// The enabled check comes first, so a disabled rule returns false even for a null
        /// operation.
        /// </summary>
        public sealed override bool Matches(IOperation operation)
        {
            if (!IsEnabled)
            {
                return false;
            }

            if (operation == null)
            {
                throw new ArgumentNullException("operation");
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
                // Only a ushort property id under a string parameter id is validated. Other set
                // operations are ignored.
                if ((setOperation.Path.Id is ushort) && (setOperation.Path.Parent.Id is string))
                {
                    ElementPath path = setOperation.Path.Parent;
                    var propertyId = (ushort) setOperation.Path.Id;

                    // An empty rule collection adds no RestrictedAccessRule, so this browser
                    // places no write restriction on the parameter.
                    var sourceBrowser = new ParameterBrowser(new DataModelWorkflow(dataModel,
                        new RulesCollection()), _typeContext, setOperation.ValueSource);

                    IParameter parameter = sourceBrowser.GetParameter(path);

                    ExecuteInternal(parameter, propertyId);
                }
            }
        }

        #endregion

        /// <summary>
        /// Passes property id 0 for each parameter. The Value state check is skipped, and
        /// ValidateInternal receives 0.
        /// </summary>
        internal override void ExecuteAll(IDataModel dataModel, ValueSource valueSource)
        {
            var sourceBrowser = new ParameterBrowser(new DataModelWorkflow(dataModel,
                new RulesCollection()), _typeContext, valueSource);
            foreach (IParameter parameter in sourceBrowser.AllParameters)
            {
                ExecuteInternal(parameter, 0);
            }
        }

        internal void ExecuteInternal(IParameter parameter, ushort propertyId)
        {
            // Returns quietly for a path the browser could not resolve.
            if (parameter == null)
            {
                return;
            }
            if (parameter.HasProperty(PropertyIds.IsConnected))
            {
                // A disconnected parameter is not validated. Its ValidResult, if present, is set
                // to true so it does not show as invalid. Parameters without IsConnected are
                // validated normally.
                if (parameter.GetProperty<bool>(PropertyIds.IsConnected) == false)
                {
                    if (parameter.HasProperty(PropertyIds.ValidResult))
                    {
                        parameter.SetProperty(PropertyIds.ValidResult, true);
                    }
                    return;
                }
            }
          
            // A Value change is validated only for an IParameterInternal whose State is ValueSet.
            // Any other state, or another implementation, skips validation.
            if (propertyId == PropertyIds.Value)
            {
                var value = parameter as IParameterInternal;
                if (value == null)
                {
                    return;
                }
                if (value.State != ParameterStateInternal.ValueSet)
                {
                    return;
                }
            }

            // Parameters that do not implement IPropertyValidation are left unchanged.
            var validation = parameter as IPropertyValidation;
            if (validation != null)
            {
                validation.ValidateInternal(propertyId);
            }
        }
    }
}
