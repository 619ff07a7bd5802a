/*
 * Supplies the online counterpart of the offline type list. It registers the same sixteen value
 * kinds in the same order, each as its Online parameter class, through the TypeContext
 * RegisterParameterType call.
 */
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter
{
    public class OnlineTypeContext : TypeContext
    {
        /// <summary>
        /// This body lines up call for call with the offline override, so each value kind is
        /// available in both contexts; a kind registered in only one body would exist only in that
        /// context.
        /// </summary>
        protected override void RegisterParameterTypes()
        {
            RegisterParameterType(typeof(EnumerationOnlineParameter));
            RegisterParameterType(typeof(BoolOnlineParameter));
            RegisterParameterType(typeof(ShortOnlineParameter));
            RegisterParameterType(typeof(IntOnlineParameter));
            
            
            RegisterParameterType(typeof(DoubleOnlineParameter));
            RegisterParameterType(typeof(StringOnlineParameter));
            RegisterParameterType(typeof(FloatOnlineParameter));
            RegisterParameterType(typeof(ByteOnlineParameter));
            RegisterParameterType(typeof(LongOnlineParameter));
            RegisterParameterType(typeof(UShortOnlineParameter));

            RegisterParameterType(typeof(UIntOnlineParameter));
            RegisterParameterType(typeof(ULongOnlineParameter));
            RegisterParameterType(typeof(DateTimeOnlineParameter));
            RegisterParameterType(typeof(TimeSpanOnlineParameter));
            RegisterParameterType(typeof(BinaryBitArrayOnlineParameter));
            RegisterParameterType(typeof(BinaryByteArrayOnlineParameter));
        }
    }
}
