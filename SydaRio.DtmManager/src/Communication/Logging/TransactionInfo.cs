using System;
using System.Runtime.Serialization;
using Fdt.Communication;

namespace SydaRio.DtmManager.Communication.Logging
{
    /// <summary>
    /// Represents the entity of request and response group of single transaction.
    /// </summary>
    [DataContract]
    public class TransactionInfo
    {
        /// <summary>
        /// Gets or sets the request.
        /// </summary>
        [DataMember]
        public TransactionRequest Request { get; internal set; }

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        [DataMember]
        public TransactionResponse Response { get; internal set; }

        /// <summary>
        /// Gets or sets the request time stamp.
        /// </summary>
        [DataMember]
        public DateTime RequestTimeStamp { get; internal set; }

        /// <summary>
        /// Gets or sets the response time stamp.
        /// </summary>
        [DataMember]
        public DateTime ResponseTimeStamp { get; internal set; }
    }
}
