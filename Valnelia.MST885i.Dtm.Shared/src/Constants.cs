/*
 * Holds shared constants; the two ids tagged ExecutableFunctionId are 5 and 6, the same numbers as
 * Hart5 and Hart6 but declared separately, and the GUID is fixed at load.
 */
using System;
using SydaRio.DtmManager.Gui;

namespace Valnelia.MST885i.Dtm.Shared
{
    [ExecutableFunctionIdConstants]
    public class Constants
    {
        [ExecutableFunctionId]
        public const int OfflineParameterUiFunctionId = 5;

        [ExecutableFunctionId]
        public const int OnlineParameterUiFunctionId = 6;

        public const int Hart5 = 5;

        public const int Hart6 = 6;

        public const int Hart7 = 7;

        public static readonly Guid HartBasicFskProtocolId = new Guid("036d1498-387b-11d4-86e1-00e0987270b9");

    }
}
