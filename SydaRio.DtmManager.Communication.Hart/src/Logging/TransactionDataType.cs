namespace SydaRio.DtmManager.Communication.Hart.Logging
{
    /// <summary>
    /// Represents the Transaction Data Type
    /// </summary>
    internal enum TransactionDataType
    {
        /// <summary>
        /// Request Data
        /// </summary>
        RequestData = 1,

        /// <summary>
        /// Response Data
        /// </summary>
        ResponseData
    }
}
