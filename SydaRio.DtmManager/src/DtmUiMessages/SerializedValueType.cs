/*
 * Tags the kind of a serialized value, from numbers and text to dates, spans, and byte or bit
 * arrays; None is zero.
 */
namespace SydaRio.DtmManager.DtmUiMessages
{
    public enum SerializedValueType
    {
        None,
        Integer,
        Double,
        String,
        Enumerator,
        Bool,
        Float,
        Long,
        Byte,
        UInteger,
        ULong,
        DateTime,
        TimeSpan,
        ByteArray,
        BitArray,
        Short,
        UShort,
        SByte
    }
}
