/*
 * Supplies the offline set of parameter types to the TypeContext base. Its one override passes
 * sixteen Offline parameter classes to RegisterParameterType in a fixed sequence. They cover
 * enumeration, bool, the signed and unsigned integer widths, float, double, string, date, time
 * span and two binary forms.
 */
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter
{
    public class OfflineTypeContext : TypeContext
    {
        /// <summary>
        /// Each call passes a Type object, not an instance, so these classes are named here without
        /// being constructed.
        /// </summary>
        protected override void RegisterParameterTypes()
        {
            RegisterParameterType(typeof(EnumerationOfflineParameter));
            RegisterParameterType(typeof(BoolOfflineParameter));
            RegisterParameterType(typeof(ShortOfflineParameter));
            RegisterParameterType(typeof(IntOfflineParameter));
            
            
            RegisterParameterType(typeof(DoubleOfflineParameter));
            RegisterParameterType(typeof(StringOfflineParameter));
            RegisterParameterType(typeof(FloatOfflineParameter));
            RegisterParameterType(typeof(ByteOfflineParameter));
            RegisterParameterType(typeof(LongOfflineParameter));
            RegisterParameterType(typeof(UShortOfflineParameter));

            RegisterParameterType(typeof(UIntOfflineParameter));
            RegisterParameterType(typeof(ULongOfflineParameter));
            RegisterParameterType(typeof(DateTimeOfflineParameter));
            RegisterParameterType(typeof(TimeSpanOfflineParameter));
            RegisterParameterType(typeof(BinaryBitArrayOfflineParameter));
            RegisterParameterType(typeof(BinaryByteArrayOfflineParameter));
        }
    }
}
