/*
 * Turns parameter nodes in the data model into IParameter objects through the ITypeContext, taking
 * each parameter's type name from its node's tag. GetParameter and AllParameters run through
 * virtual Impl methods, which subclasses override to narrow the results, for example to one group.
 */
using System.Collections.Generic;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.Parameter.Types;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter.ParameterAccess
{
    internal class ParameterBrowser : IParameterBrowser
    {
        /// <summary>
        /// These fields are shared with the subclasses that override the Impl methods.
        /// </summary>
        protected readonly IDataModel _dataModel;
        protected readonly ITypeContext _context;
        protected readonly ValueSource _valueSource;

        public ParameterBrowser(IDataModel dataModel, ITypeContext context, ValueSource valueSource)
        {
            _dataModel = dataModel;
            _context = context;
            _valueSource = valueSource;
        }

        /// <summary>
        /// A string id is turned into a path and then sent through the path overload, so any
        /// override of GetParameterImpl applies here too.
        /// </summary>
        public IParameter GetParameter(string id)
        {
            ElementPath parameterPath = ParameterPathFromId(id);
            return GetParameter(parameterPath);
        }

        public IParameter GetParameter(ElementPath path)
        {
            return GetParameterImpl(path);
        }

        public IEnumerable<IParameter> AllParameters
        {
            // Returns a lazy sequence, so the ids are read again each time it is enumerated.
            get { return GetAllParametersImpl(); }
        }

        protected virtual IParameter GetParameterImpl(ElementPath path)
        {
            var parameterOperations = new ParameterOperations(_dataModel);
            // A path that is not a valid parameter path returns null instead of throwing.
            if (parameterOperations.IsValidParameterPath(path))
            {
                // The node's tag has to be the type name as a string. Any other tag throws
                // InvalidCastException.
                var typeName = _dataModel.ReadAccess.GetTag(path) as string;
                if (typeName == null)
                {
                    throw new System.InvalidCastException("Failed to cast the tag of element node to string.");
                }

                string parameterId = ParameterIdFromPath(path);

                IParameter parameter = _context.CreateParameter(parameterId, typeName, _dataModel, _valueSource);
                var paramTypeSetter = parameter as ITypeContextSetter;
                if (null != paramTypeSetter)
                    paramTypeSetter.SetTypeContext(_context);

                return parameter;
            }
            
            return null;
        }

        protected virtual IEnumerable<IParameter> GetAllParametersImpl()
        {
            var parameterOperations = new ParameterOperations(_dataModel);
            // The ids are collected first, then each one is resolved through GetParameter, which
            // goes through GetParameterImpl.
            var parameterIds = new System.Collections.Generic.List<string>();
            parameterOperations.ForEachParameterIdInModel(parameterIds.Add);
            foreach (string currentParameterId in parameterIds)
            {
                yield return GetParameter(currentParameterId);
            }
        }

        protected ElementPath ParameterPathFromId(string id)
        {
            var parameterOperations = new ParameterOperations(_dataModel);
            return parameterOperations.GetParameterElement(id);
        }

        private string ParameterIdFromPath(ElementPath path)
        {
            // The last id of the path is cast to string, and that string is the parameter id.
            return (string)path.Id;
        }
    }
}
