using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Communication.BusMapping.Exceptions
{
    /// <summary>
    /// This exception means device setting with respect to bus mapping 
    /// is invalid. Such as having wrong plc address, comm address, etc.
    /// </summary>
    [Serializable]
    public class InvalidBusMappingSettingException : BusMappingException
    {
        /// <summary>
        /// Thrown for a device setting that cannot be mapped to the bus. A BusMappingException
        /// handler also catches it.
        /// </summary>
        public InvalidBusMappingSettingException() : base() { }

        public InvalidBusMappingSettingException(String message) : base(message) { }

        public InvalidBusMappingSettingException(String message, Exception reason) : base(message, reason) { }

        /// <summary>
        /// Rebuilds a serialized instance, as [Serializable] requires.
        /// </summary>
        protected InvalidBusMappingSettingException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
