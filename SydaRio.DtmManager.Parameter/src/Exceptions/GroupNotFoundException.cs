/*
 * Exception type for a group that cannot be found, which stores the group identifier given at
 * construction next to the usual message and optional inner cause, and exposes it read-only
 * through GroupId.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Parameter.Exceptions
{
    [Serializable]
    public class GroupNotFoundException : Exception
    {
        private readonly string _groupId;

        public GroupNotFoundException()
        {
            // With no identifier to record, GroupId is an empty string here rather than null.
            _groupId = string.Empty;
        }

        public GroupNotFoundException(string groupId, string message)
            : base(message)
        {
            _groupId = groupId;
        }

        public GroupNotFoundException(string groupId, string message, Exception reason)
            : base(message, reason)
        {
            _groupId = groupId;
        }

        protected GroupNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public string GroupId
        {
            get { return _groupId; }
        }
    }
}
