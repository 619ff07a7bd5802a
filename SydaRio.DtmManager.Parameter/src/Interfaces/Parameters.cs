/*
 * Declares the parameter contracts: each interface is tagged with a ParameterType name and built
 * from shared property-group interfaces, so a parameter kind is defined by which groups it
 * combines. PropertyId attributes give individual properties numeric ids, and the offline and
 * online variants of one value type reuse the same ids for the same properties. Each online
 * interface differs from its offline partner only by adding IOnlineProperties. Label-like
 * properties are ResourceToken values, the type that Serializer.GetBytesFromResourceToken writes
 * as either constant text or a token plus a module.
 */
using System;
using System.Collections;
using SydaRio.DtmManager.Generator;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces.Base;
using SydaRio.DtmManager.Parameter.Types;
namespace SydaRio.DtmManager.Parameter.Interfaces
{
    /// <summary>
    /// Ids 30 and 31 are shared by the offline and online bool types, so each id means the same
    /// thing in both.
    /// </summary>
    [ParameterType("BoolOfflineParameter")]
    public interface IBoolOfflineParameter : IBaseProperties, IValueProperties<bool>
    {
        /// <summary>
        /// The link between id 30 and the true state comes only from the name; nothing in this
        /// interface ties it to the bool Value from IValueProperties&lt;bool&gt;.
        /// </summary>
        [PropertyId(30)]
        ResourceToken LabelForTrue { get; set; }

        /// <summary>
        /// Id 31 must stay distinct from 30 here, or two labels would share one numeric key.
        /// </summary>
        [PropertyId(31)]
        ResourceToken LabelForFalse { get; set; }
    }

    /// <summary>
    /// Same shape as the offline bool type plus IOnlineProperties, so code written against the
    /// shared groups can handle either.
    /// </summary>
    [ParameterType("BoolOnlineParameter")]
    public interface IBoolOnlineParameter : IBaseProperties, IValueProperties<bool>, IOnlineProperties
    {
        /// <summary>
        /// Must stay 30 to match the offline type; changing only one side would make the same id
        /// mean different labels.
        /// </summary>
        [PropertyId(30)]
        ResourceToken LabelForTrue { get; set; }

        [PropertyId(31)]
        ResourceToken LabelForFalse { get; set; }
    }
    /// <summary>
    /// Ids 16 and 15 hold the minimum and maximum length, in that order. They are unsigned, so
    /// negative lengths cannot be expressed.
    /// </summary>
    [ParameterType("StringOfflineParameter")]
    public interface IStringOfflineParameter : IBaseProperties, IValueProperties<string>, IDistinctValueProperties<string>
    {
        /// <summary>
        /// Nothing here enforces MinimumLength &lt;= MaximumLength; both are independent uint
        /// setters, so a minimum above the maximum can be stored.
        /// </summary>
        [PropertyId(16)]
        uint MinimumLength { get; set; }

        /// <summary>
        /// Being uint, the largest expressible maximum is 4294967295.
        /// </summary>
        [PropertyId(15)]
        uint MaximumLength { get; set; }
    }

    /// <summary>
    /// The same ids as the offline string type, plus the online ids 10, 11, 6, 14 and 12.
    /// </summary>
    [ParameterType("StringOnlineParameter")]
    public interface IStringOnlineParameter : IBaseProperties, IValueProperties<string>, IOnlineProperties, IDistinctValueProperties<string>
    {
        /// <summary>
        /// Keep equal to the offline id 16 so a stored minimum length means the same in both
        /// variants.
        /// </summary>
        [PropertyId(16)]
        uint MinimumLength { get; set; }

        /// <summary>
        /// Keep equal to the offline id 15 for the same reason.
        /// </summary>
        [PropertyId(15)]
        uint MaximumLength { get; set; }
    }

    /// <summary>
    /// The typed offline and online parameters below combine the base, value and distinct-value
    /// ids, the online ids 10, 11, 6, 14 and 12, and where the type has them the min/max (19, 18),
    /// format (23, 24) and floating point (25 to 28) ids.
    /// </summary>
    [ParameterType("BinaryBitArrayOfflineParameter")]
    public interface IBinaryBitArrayOfflineParameter : IBaseProperties, IValueProperties<BitArray>, IDistinctValueProperties<BitArray>
    {
    }

    /// <summary>
    /// Bit arrays take no min/max, format or floating point group, only value and distinct values.
    /// </summary>
    [ParameterType("BinaryBitArrayOnlineParameter")]
    public interface IBinaryBitArrayOnlineParameter : IBaseProperties, IValueProperties<BitArray>, IOnlineProperties, IDistinctValueProperties<BitArray>
    {
    }

    /// <summary>
    /// Byte arrays, like bit arrays, have no ordering or format group.
    /// </summary>
    [ParameterType("BinaryByteArrayOfflineParameter")]
    public interface IBinaryByteArrayOfflineParameter : IBaseProperties, IValueProperties<byte[]>, IDistinctValueProperties<byte[]>
    {
    }

    [ParameterType("BinaryByteArrayOnlineParameter")]
    public interface IBinaryByteArrayOnlineParameter : IBaseProperties, IValueProperties<byte[]>, IOnlineProperties, IDistinctValueProperties<byte[]>
    {
    }

    /// <summary>
    /// Byte takes min/max but, unlike int, short and the unsigned types, no IFormatProperties.
    /// </summary>
    [ParameterType("ByteOfflineParameter")]
    public interface IByteOfflineParameter : IBaseProperties, IValueProperties<byte>, IDistinctValueProperties<byte>, IMinMaxProperties<byte>
    {
    }

    [ParameterType("ByteOnlineParameter")]
    public interface IByteOnlineParameter : IBaseProperties, IValueProperties<byte>, IOnlineProperties, IDistinctValueProperties<byte>, IMinMaxProperties<byte>
    {
    }

    /// <summary>
    /// DateTime has min/max bounds but no format group.
    /// </summary>
    [ParameterType("DateTimeOfflineParameter")]
    public interface IDateTimeOfflineParameter : IBaseProperties, IValueProperties<DateTime>, IDistinctValueProperties<DateTime>, IMinMaxProperties<DateTime>
    {
    }

    [ParameterType("DateTimeOnlineParameter")]
    public interface IDateTimeOnlineParameter : IBaseProperties, IValueProperties<DateTime>, IOnlineProperties, IDistinctValueProperties<DateTime>, IMinMaxProperties<DateTime>
    {
    }

    /// <summary>
    /// Double and float are the only types here that take IFloatPointTypeProperties.
    /// </summary>
    [ParameterType("DoubleOfflineParameter")]
    public interface IDoubleOfflineParameter : IBaseProperties, IValueProperties<double>, IDistinctValueProperties<double>, IMinMaxProperties<double>, IFormatProperties, IFloatPointTypeProperties
    {
    }

    [ParameterType("DoubleOnlineParameter")]
    public interface IDoubleOnlineParameter : IBaseProperties, IValueProperties<double>, IOnlineProperties, IDistinctValueProperties<double>, IMinMaxProperties<double>, IFormatProperties, IFloatPointTypeProperties
    {
    }

    [ParameterType("FloatOfflineParameter")]
    public interface IFloatOfflineParameter : IBaseProperties, IValueProperties<float>, IDistinctValueProperties<float>, IMinMaxProperties<float>, IFormatProperties, IFloatPointTypeProperties
    {
    }

    [ParameterType("FloatOnlineParameter")]
    public interface IFloatOnlineParameter : IBaseProperties, IValueProperties<float>, IOnlineProperties, IDistinctValueProperties<float>, IMinMaxProperties<float>, IFormatProperties, IFloatPointTypeProperties
    {
    }

    /// <summary>
    /// Int takes format and min/max but no floating point group.
    /// </summary>
    [ParameterType("IntOfflineParameter")]
    public interface IIntOfflineParameter : IBaseProperties, IValueProperties<int>, IDistinctValueProperties<int>, IMinMaxProperties<int>, IFormatProperties
    {
    }

    [ParameterType("IntOnlineParameter")]
    public interface IIntOnlineParameter : IBaseProperties, IValueProperties<int>, IOnlineProperties, IDistinctValueProperties<int>, IMinMaxProperties<int>, IFormatProperties
    {
    }

    [ParameterType("LongOfflineParameter")]
    public interface ILongOfflineParameter : IBaseProperties, IValueProperties<long>, IDistinctValueProperties<long>, IMinMaxProperties<long>, IFormatProperties
    {
    }

    [ParameterType("LongOnlineParameter")]
    public interface ILongOnlineParameter : IBaseProperties, IValueProperties<long>, IOnlineProperties, IDistinctValueProperties<long>, IMinMaxProperties<long>, IFormatProperties
    {
    }

    [ParameterType("ShortOfflineParameter")]
    public interface IShortOfflineParameter : IBaseProperties, IValueProperties<short>, IDistinctValueProperties<short>, IMinMaxProperties<short>, IFormatProperties
    {
    }

    [ParameterType("ShortOnlineParameter")]
    public interface IShortOnlineParameter : IBaseProperties, IValueProperties<short>, IOnlineProperties, IDistinctValueProperties<short>, IMinMaxProperties<short>, IFormatProperties
    {
    }

    /// <summary>
    /// TimeSpan, like DateTime, has bounds without a format group.
    /// </summary>
    [ParameterType("TimeSpanOfflineParameter")]
    public interface ITimeSpanOfflineParameter : IBaseProperties, IValueProperties<TimeSpan>, IDistinctValueProperties<TimeSpan>, IMinMaxProperties<TimeSpan>
    {
    }

    [ParameterType("TimeSpanOnlineParameter")]
    public interface ITimeSpanOnlineParameter : IBaseProperties, IValueProperties<TimeSpan>, IOnlineProperties, IDistinctValueProperties<TimeSpan>, IMinMaxProperties<TimeSpan>
    {
    }

    /// <summary>
    /// The unsigned integers follow the same group set as their signed counterparts.
    /// </summary>
    [ParameterType("UIntOfflineParameter")]
    public interface IUIntOfflineParameter : IBaseProperties, IValueProperties<uint>, IDistinctValueProperties<uint>, IMinMaxProperties<uint>, IFormatProperties
    {
    }

    [ParameterType("UIntOnlineParameter")]
    public interface IUIntOnlineParameter : IBaseProperties, IValueProperties<uint>, IOnlineProperties, IDistinctValueProperties<uint>, IMinMaxProperties<uint>, IFormatProperties
    {
    }

    [ParameterType("ULongOfflineParameter")]
    public interface IULongOfflineParameter : IBaseProperties, IValueProperties<ulong>, IDistinctValueProperties<ulong>, IMinMaxProperties<ulong>, IFormatProperties
    {
    }

    [ParameterType("ULongOnlineParameter")]
    public interface IULongOnlineParameter : IBaseProperties, IValueProperties<ulong>, IOnlineProperties, IDistinctValueProperties<ulong>, IMinMaxProperties<ulong>, IFormatProperties
    {
    }

    [ParameterType("UShortOfflineParameter")]
    public interface IUShortOfflineParameter : IBaseProperties, IValueProperties<ushort>, IDistinctValueProperties<ushort>, IMinMaxProperties<ushort>, IFormatProperties
    {
    }

    /// <summary>
    /// As with every online variant here, the only difference from the offline ushort type is
    /// IOnlineProperties.
    /// </summary>
    [ParameterType("UShortOnlineParameter")]
    public interface IUShortOnlineParameter : IBaseProperties, IValueProperties<ushort>, IOnlineProperties, IDistinctValueProperties<ushort>, IMinMaxProperties<ushort>, IFormatProperties
    {
    }

    /// <summary>
    /// Value holds the entry identifier; SelectedEntry is the entry with that value and has no id.
    /// </summary>
    [ParameterType("EnumerationOfflineParameter")]
    public interface IEnumerationOfflineParameter : IBaseProperties, IEnumerationProperties
    {
        /// <summary>
        /// Read-only: callers cannot assign an entry through this property.
        /// </summary>
        EnumerationEntry SelectedEntry { get; }
    }

    [ParameterType("EnumerationOnlineParameter")]
    public interface IEnumerationOnlineParameter : IBaseProperties, IEnumerationProperties, IOnlineProperties
    {
        /// <summary>
        /// Also read-only and without a PropertyId, matching the offline enumeration type.
        /// </summary>
        EnumerationEntry SelectedEntry { get; }
    }

    /// <summary>
    /// The sbyte type has no Active property, so it declares the base ids it has itself instead of
    /// taking IBaseProperties.
    /// </summary>
    [ParameterType("SByteOnlineParameter")]
    public interface ISByteOnlineParameter : IValueProperties<sbyte>, IOnlineProperties, IDistinctValueProperties<sbyte>, IMinMaxProperties<sbyte>, IFormatProperties
    {
        /// <summary>
        /// The ids are declared out of numeric order (2, 4, 3, 8, 5, 13, 7); each property's id
        /// comes from its attribute, not from its position in the interface.
        /// </summary>
        [PropertyId(2)]
        ResourceToken Label { get; set; }

        /// <summary>
        /// Id 4, the next-higher id after Unit's 3, though Unit is declared after it.
        /// </summary>
        [PropertyId(4)]
        ResourceToken Description { get; set; }

        /// <summary>
        /// Unit is a ResourceToken like Label, so it can hold either constant text or a token with
        /// its module.
        /// </summary>
        [PropertyId(3)]
        ResourceToken Unit { get; set; }

        /// <summary>
        /// IsEditable and IsValid are separate ids (8 and 5), so a value can be valid while not
        /// editable, or the reverse.
        /// </summary>
        [PropertyId(8)]
        bool IsEditable { get; set; }

        [PropertyId(5)]
        bool IsValid { get; set; }

        /// <summary>
        /// If written with GetBytesFromResourceToken, a null ValidationError becomes an empty array
        /// and reads back as null.
        /// </summary>
        [PropertyId(13)]
        ResourceToken ValidationError { get; set; }

        /// <summary>
        /// Id 7 completes the base set this type declares for itself; there is no Active property
        /// to go with it.
        /// </summary>
        [PropertyId(7)]
        bool Visible { get; set; }
    }
}
