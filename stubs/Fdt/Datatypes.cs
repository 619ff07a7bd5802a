// Stands in for the FDT 2 interfaces and common components (not the real component): the data values and
// data descriptions of Fdt.Datatypes, plain data-carrying classes.
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace Fdt.Datatypes
{
    public enum QualityIndicator { Good, Bad, UncertainLastUseableValue }

    public enum LimitState { None }

    [DataContract]
    public class QualityInfo : FdtDatatype<QualityInfo>
    {
        public QualityInfo() { }
        public QualityInfo(QualityIndicator qualityIndicator) { QualityIndicator = qualityIndicator; }

        [DataMember] public QualityIndicator QualityIndicator { get; set; }
        [DataMember] public LimitState LimitState { get; set; }
    }

    /// <summary>Why reading or writing a data item failed (DataId and DataIdNotFound name the same error).</summary>
    public enum DataAccessError
    {
        Unknown,
        GeneralError,
        DataIdNotFound,
        DataId = DataIdNotFound,
        Permission,
        ReadOnly,
        FormatError,
        CommunicationError,
        NonvolatileMemoryDatasetNotWriteable,
    }

    [DataContract]
    public class DataAccessErrorInfo : FdtDatatype<DataAccessErrorInfo>
    {
        public DataAccessErrorInfo() { }
        public DataAccessErrorInfo(DataAccessError error) { Error = error; }

        [DataMember] public DataAccessError Error { get; set; }
        [DataMember] public string Descriptor { get; set; }
    }

    public enum Datatype
    {
        Boolean, Byte, Int, UInt, Long, ULong, Float, Double, String, DateTime, TimeSpan,
        Enumerator, BinaryByteArray, BinaryBitArray,
    }

    public enum EnumType { Undefined }

    [DataContract]
    public class EnumEntry : FdtDatatype<EnumEntry>
    {
        public EnumEntry() { }
        public EnumEntry(uint index, string name)
        {
            Index = index;
            Name = name;
        }

        [DataMember] public uint Index { get; set; }
        [DataMember] public string Name { get; set; }

        public override string ToString() { return Name; }
    }

    [DataContract]
    public class EnumInfo : FdtDatatype<EnumInfo>
    {
        [DataMember] public Datatype Datatype { get; set; }
        [DataMember] public EnumType Type { get; set; }
        [DataMember] public FdtList<EnumEntry> EnumEntries { get; set; }
    }

    [DataContract]
    public class DatatypeInfo : FdtDatatype<DatatypeInfo>
    {
        [DataMember] public Datatype Datatype { get; set; }
        [DataMember] public EnumInfo Enumerator { get; set; }
    }

    /// <summary>A value of a data item; Value gives it as an object.</summary>
    [DataContract]
    [KnownType(typeof(BooleanValue)), KnownType(typeof(ByteValue)), KnownType(typeof(IntValue)), KnownType(typeof(UIntValue))]
    [KnownType(typeof(LongValue)), KnownType(typeof(ULongValue)), KnownType(typeof(FloatValue)), KnownType(typeof(DoubleValue))]
    [KnownType(typeof(StringValue)), KnownType(typeof(DateTimeValue)), KnownType(typeof(TimeSpanValue)), KnownType(typeof(EnumValue))]
    [KnownType(typeof(BinaryByteArrayValue)), KnownType(typeof(BinaryBitArrayValue))]
    public abstract class DataValue : FdtDatatype<DataValue>
    {
        public abstract object Value { get; }

        public override string ToString() { return Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture); }
    }

    /// <summary>A DataValue of a given CLR type.</summary>
    [DataContract]
    public abstract class DataValue<T> : DataValue
    {
        protected DataValue() { }
        protected DataValue(T value) { TypedValue = value; }

        [DataMember(Name = "Value")] public T TypedValue { get; set; }

        public override object Value { get { return TypedValue; } }
    }

    [DataContract] public class BooleanValue : DataValue<bool> { public BooleanValue() { } public BooleanValue(bool value) : base(value) { } }
    [DataContract] public class ByteValue : DataValue<byte> { public ByteValue() { } public ByteValue(byte value) : base(value) { } }
    [DataContract] public class IntValue : DataValue<int> { public IntValue() { } public IntValue(int value) : base(value) { } }
    [DataContract] public class UIntValue : DataValue<uint> { public UIntValue() { } public UIntValue(uint value) : base(value) { } }
    [DataContract] public class LongValue : DataValue<long> { public LongValue() { } public LongValue(long value) : base(value) { } }
    [DataContract] public class ULongValue : DataValue<ulong> { public ULongValue() { } public ULongValue(ulong value) : base(value) { } }
    [DataContract] public class FloatValue : DataValue<float> { public FloatValue() { } public FloatValue(float value) : base(value) { } }
    [DataContract] public class DoubleValue : DataValue<double> { public DoubleValue() { } public DoubleValue(double value) : base(value) { } }
    [DataContract] public class StringValue : DataValue<string> { public StringValue() { } public StringValue(string value) : base(value) { } }
    [DataContract] public class DateTimeValue : DataValue<DateTime> { public DateTimeValue() { } public DateTimeValue(DateTime value) : base(value) { } }
    [DataContract] public class TimeSpanValue : DataValue<TimeSpan> { public TimeSpanValue() { } public TimeSpanValue(TimeSpan value) : base(value) { } }
    [DataContract] public class EnumValue : DataValue<EnumEntry> { public EnumValue() { } public EnumValue(EnumEntry value) : base(value) { } }
    [DataContract] public class BinaryByteArrayValue : DataValue<byte[]> { public BinaryByteArrayValue() { } public BinaryByteArrayValue(byte[] value) : base(value) { } }

    [DataContract]
    public class BinaryBitArrayValue : DataValue
    {
        public BinaryBitArrayValue() { }
        public BinaryBitArrayValue(BitArray value) { TypedValue = value; }

        public BitArray TypedValue { get; set; }

        /// <summary>The bits as stored by data contract serialization.</summary>
        [DataMember(Name = "Value")]
        private bool[] Bits
        {
            get
            {
                if (TypedValue == null) return null;
                var bits = new bool[TypedValue.Length];
                TypedValue.CopyTo(bits, 0);
                return bits;
            }
            set { TypedValue = value == null ? null : new BitArray(value); }
        }

        public override object Value { get { return TypedValue; } }
    }

    /// <summary>An entry of a data description: a data item or a group of them.</summary>
    [DataContract]
    [KnownType(typeof(Data)), KnownType(typeof(DataGroup))]
    public abstract class DataItem : FdtDatatype<DataItem>
    {
        protected DataItem() { }
        protected DataItem(string id, string label)
        {
            Id = id;
            Label = label;
        }

        [DataMember] public string Id { get; set; }
        [DataMember] public string Label { get; set; }
        [DataMember] public string Descriptor { get; set; }
    }

    /// <summary>Describes one data item that can be read or written by its id.</summary>
    [DataContract]
    public class Data : DataItem
    {
        public Data() { }
        public Data(string id, string semanticId, string label, bool isReadable, bool isWritable, DatatypeInfo datatypeInfo)
            : base(id, label)
        {
            SemanticId = semanticId;
            IsReadable = isReadable;
            IsWritable = isWritable;
            DatatypeInfo = datatypeInfo;
        }

        [DataMember] public string SemanticId { get; set; }
        [DataMember] public bool IsReadable { get; set; }
        [DataMember] public bool IsWritable { get; set; }
        [DataMember] public bool IsChangeEnabled { get; set; }
        [DataMember] public string DisplayFormat { get; set; }
        [DataMember] public DatatypeInfo DatatypeInfo { get; set; }
    }

    [DataContract]
    public class DataGroup : DataItem
    {
        public DataGroup() { DataItems = new FdtList<DataItem>(); }
        public DataGroup(string id, string label, FdtList<DataItem> dataItems)
            : base(id, label)
        {
            DataItems = dataItems ?? new FdtList<DataItem>();
        }

        [DataMember] public FdtList<DataItem> DataItems { get; set; }
    }
}
