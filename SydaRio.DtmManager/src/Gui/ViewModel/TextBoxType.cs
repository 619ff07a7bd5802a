/*
 * Fifteen value kinds a text box can hold; Text, zero, is the default.
 */
namespace SydaRio.DtmManager.Gui.ViewModel
{
  public enum TextBoxType
  {
    Text,
    Short,
    Integer,
    Double,
    Float,
    Long,
    Byte,
    UInt16,
    UInt32,
    UInt64,
    TimeSpan,
    ByteArray,
    BitArray,
    DateTime,
    DistinctValue
  }
}
