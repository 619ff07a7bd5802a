/*
 * Adds and removes parameters in the data model and keeps the group records in step. A new
 * parameter gets an entry in the initial group and is marked primary there, while removal deletes
 * the parameter's data and its entry in every group. The public methods reject null or empty
 * strings, then call virtual Impl methods that subclasses can narrow.
 */
using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Parameter.Types;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter.ParameterAccess
{
    internal class ParameterAccessor : ParameterBrowser, IParameterAccess
    {
        /// <summary>
        /// Group in which every parameter added through this accessor is registered and marked
        /// primary.
        /// </summary>
        protected readonly string _initialGroupId;

        public ParameterAccessor(IDataModel dataModel, ITypeContext context, string initialGroupId, ValueSource valueSource)
            : base(dataModel, context, valueSource)
        {
            _initialGroupId = initialGroupId;
        }

        public IParameter AddParameter(string id, string parameterType)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException(@"Invalid parameter id.", @"id");
            }

            if (string.IsNullOrEmpty(parameterType))
            {
                throw new ArgumentException(@"Invalid parameter type.", @"parameterType");
            }

            return AddParameterImpl(id, parameterType);
        }

        public void RemoveParameter(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException(@"Invalid parameter id.", @"id");
            }

            RemoveParameterImpl(id);
        }

        protected virtual IParameter AddParameterImpl(string id, string parameterType)
        {
            var parameterPath = ParameterPathFromId(id);
            // A parameter id that already exists in the model is rejected, so its data is not
            // overwritten.
            if (_dataModel.ReadAccess.IsValidPath(parameterPath))
            {
                throw new ArgumentException(@"A Parameter with this name is already defined.", @"id");
            }

            // The type's template writes the parameter's data into the model before the parameter
            // object is created over it.
            _context.GetTemplate(parameterType).CreateData(parameterPath, _dataModel);

            IParameter parameter = _context.CreateParameter(id, parameterType, _dataModel, _valueSource);
            // The type context is passed on only to parameters that implement ITypeContextSetter.
            var paramTypeSetter = parameter as ITypeContextSetter;
            if (null != paramTypeSetter)
                paramTypeSetter.SetTypeContext(_context);

            // The group entry has to exist before MarkParameterAsPrimary, because the flag is
            // stored beneath it. CreateParameter also creates the group if it is missing.
            var groupOperations = new GroupOperations(_dataModel);
            groupOperations.CreateParameter(_initialGroupId, id);
            groupOperations.MarkParameterAsPrimary(_initialGroupId, id);

            return parameter;
        }

        protected virtual void RemoveParameterImpl(string id)
        {
            var parameterOperations = new ParameterOperations(_dataModel);
            // The path is resolved through ParameterOperations, the same way ParameterPathFromId
            // resolves it.
            ElementPath parameterPath = parameterOperations.GetParameterElement(id);

            if (!_dataModel.ReadAccess.IsValidPath(parameterPath))
            {
                throw new ArgumentException(@"Invalid parameter id.", @"id");
            }

            // The parameter's data is removed first, then its membership entries in every group
            // are cleared.
            _dataModel.WriteAccess.Remove(parameterPath);
            var groupOperations = new GroupOperations(_dataModel);
            groupOperations.RemoveParameterFromAllGroups(id);
        }
    }
}
