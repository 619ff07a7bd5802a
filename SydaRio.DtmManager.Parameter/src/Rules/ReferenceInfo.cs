/*
 * Holds one immutable link used by ReferenceRule: a source parameter path and property id, a
 * target parameter path and property id, the ReferenceAction to run, and a state object passed
 * back to that action unchanged. Id is a fresh GUID string per instance and is the key that
 * RemoveReferenceInfo looks up. In ReferenceRule's queries a property id of 0 acts as a wildcard.
 */
#region

using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;

#endregion

namespace SydaRio.DtmManager.Parameter.Rules
{
    internal class ReferenceInfo
    {
        public ReferenceInfo(ElementPath sourceParameterPath, ushort sourcePropertyId
            , ElementPath targetParameterPath, ushort targetPropertyId
            , ReferenceAction action, object actionState)
        {
            Id = Guid.NewGuid().ToString();
            TargetPropertyId = targetPropertyId;
            SourcePropertyId = sourcePropertyId;
            SourceParameterPath = sourceParameterPath;
            TargetParameterPath = targetParameterPath;
            Action = action;
            ActionState = actionState;
        }

        public string Id { get; private set; }
        public ElementPath SourceParameterPath { get; private set; }
        public ElementPath TargetParameterPath { get; private set; }
        public ushort SourcePropertyId { get; private set; }
        public ushort TargetPropertyId { get; private set; }
        public ReferenceAction Action { get; private set; }
        public object ActionState { get; private set; }
    }
}
