/*
 * Serializable yes-or-no flag marking whether a UI request may be cancelled.
 */
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{
    [DataContract]
    public enum CancellableUiRequest
    {
        [EnumMember]
        No,

        [EnumMember]
        Yes
    }
}
