using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Communication.BusMapping.Logging
{
    /// <summary>
    /// All log levels enabled for DTM Manager.
    /// Add new log levels if required.
    /// </summary>
    [DataContract]
    public enum LogLevel
    {
        /// <summary>
        /// Serialized by name. Declared order is not severity, because Debug follows Error.
        /// </summary>
        [EnumMember]
        None,
        [EnumMember]
        Info,
        [EnumMember]
        Warning,
        [EnumMember]
        Error,
        [EnumMember]
        Debug,
        [EnumMember]
        AllCommunications,
    }
}
