/*
 * Limits parameter access to a single group. Each operation first checks through GroupOperations
 * that the group exists and throws GroupNotFoundException if it does not, then hands the work to
 * ParameterAccessor. The group id is also passed to the base as its initial group, so a parameter
 * added here is registered in this group and marked primary there. Membership is read fresh from
 * the data model on every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.Exceptions;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Parameter.Types;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter.ParameterAccess
{
    internal class GroupParameterAccessor : ParameterAccessor
    {
        private readonly string _groupId;

        public GroupParameterAccessor(string groupId, IDataModel dataModel, ITypeContext context, ValueSource valueSource)
            : base(dataModel, context, groupId, valueSource)
        {
            _groupId = groupId;
        }

        protected override IParameter GetParameterImpl(ElementPath path)
        {
            var groupOperations = new GroupOperations(_dataModel);
            
            if (!groupOperations.GroupExists(_groupId))
            {
                throw new GroupNotFoundException(_groupId, string.Format(@"The group {0} doesn't exist.", _groupId));
            }

            // The last id of the path is used as the parameter id. A parameter that exists in the
            // model but not in this group yields null.
            string parameterId = path.Id.ToString();
            if (groupOperations.ParameterExists(_groupId, parameterId))
            {
                return base.GetParameterImpl(path);
            }
            else
            {
                return null;
            }
        }

        protected override IEnumerable<IParameter> GetAllParametersImpl()
        {
            var groupOperations = new GroupOperations(_dataModel);
            // This is an iterator method, so the group check runs when enumeration starts, not
            // when AllParameters is read.
            if (!groupOperations.GroupExists(_groupId))
            {
                throw new GroupNotFoundException(_groupId, string.Format(@"The group {0} doesn't exist.", _groupId));
            }

            // The ids are collected before anything is yielded, so the model is no longer being
            // walked while callers use the results.
            var parameterIds = new System.Collections.Generic.List<string>();
            groupOperations.ForEachParameterIdInGroup(_groupId, parameterIds.Add);
            foreach (var currentParameterId in parameterIds)
            {
                // GetParameter(string) goes back through the GetParameterImpl override, so the
                // group and membership checks run again for each id.
                yield return GetParameter(currentParameterId);
            }
        }

        protected override IParameter AddParameterImpl(string id, string parameterType)
        {
            var groupOperations = new GroupOperations(_dataModel);

            if (!groupOperations.GroupExists(_groupId))
            {
                throw new GroupNotFoundException(_groupId, string.Format(@"The group {0} doesn't exist.", _groupId));
            }

            // The base method registers the parameter under _initialGroupId, which the constructor
            // set to this group's id.
            return base.AddParameterImpl(id, parameterType);
        }

        protected override void RemoveParameterImpl(string id)
        {
            var groupOperations = new GroupOperations(_dataModel);

            if (!groupOperations.GroupExists(_groupId))
            {
                throw new GroupNotFoundException(_groupId, string.Format(@"The group {0} doesn't exist.", _groupId));
            }

            // Membership is required here, but the base method removes the parameter's data and
            // its entries in every group, not just in this one.
            if (!groupOperations.ParameterExists(_groupId, id))
            {
                throw new ArgumentException(string.Format(@"The parameter {0} doesn't exist in group {1}.", id, _groupId), "id");
            }

            base.RemoveParameterImpl(id);
        }
    }
}
