using System;

namespace Valnelia.SPT111i.Dtm.Shared
{
    using SydaRio.DtmManager.Gui;

    /// <summary>
    /// A class containing constant values that are not visible to the user
    /// </summary>
    [ExecutableFunctionIdConstants]
    public class Constants
    {
        /// <summary>
        /// The id of the function to open the Offline Parameterization UI
        /// </summary>
        [ExecutableFunctionId]
        public const int OfflineParameterUiFunctionId = 5;

        /// <summary>
        /// The id of the function to open the Online Parameterization UI
        /// </summary>
        [ExecutableFunctionId]
        public const int OnlineParameterUiFunctionId = 6;

        /// <summary>
        /// The HART5 System ID
        /// </summary>
        public const int Hart5 = 5;

        /// <summary>
        /// The HART6 System ID
        /// </summary>
        public const int Hart6 = 6;

        /// <summary>
        /// The HART7 System ID
        /// </summary>
        public const int Hart7 = 7;
        /// <summary>
        /// The HART Basic Fsk Protocol Guid
        /// </summary>
        public static readonly Guid HartBasicFskProtocolId = new Guid("036d1498-387b-11d4-86e1-00e0987270b9");
    }
}
