/*
 * Serializable dataset lock state with explicit values 1 and 2; zero matches no member.
 */
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{
    [DataContract]
    public enum DatasetLockStatus
    {
        [EnumMember]
        CanBeLockedBySelf = 1,

        [EnumMember]
        LockedByAnotherInstance = 2,
    }
}
