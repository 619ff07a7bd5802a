/*
 * Declares the property sets a parameter can expose, each member tagged with a numeric PropertyId.
 * The serializers in Serialization use these same numbers as the keys of their PropertyData
 * records: 23 and 24 for formats, and 10, 11, 6, 14 and 12 for online state. Every id here is
 * distinct, so a new property needs a fresh number. None of these interfaces inherits another,
 * except that IValueProperties<TValue> extends the untyped IValueProperties and
 * IEnumerationProperties fixes the value type to int.
 */
using SydaRio.DtmManager.Generator;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Types;
using System.Collections.Generic;

namespace SydaRio.DtmManager.Parameter.Interfaces.Base
{
    public interface IBaseProperties
    {
        [PropertyId(2)]
        ResourceToken Label { get; set; }

        [PropertyId(4)]
        ResourceToken Description { get; set; }

        [PropertyId(3)]
        ResourceToken Unit { get; set; }

        [PropertyId(8)]
        bool IsEditable { get; set; }

        [PropertyId(5)]
        bool IsValid { get; set; }

        [PropertyId(13)]
        ResourceToken ValidationError { get; set; }

        [PropertyId(7)]
        bool Visible { get; set; }

        [PropertyId(29)]
        bool Active { get; set; }
    }

    public interface IOnlineProperties
    {
        [PropertyId(10)]
        bool IsReadable { get; set; }

        [PropertyId(11)]
        bool IsWriteable { get; set; }

        [PropertyId(6)]
        bool IsInsecure { get; set; }

        [PropertyId(14)]
        string ErrorInfo { get; set; }

        [PropertyId(12)]
        bool IsDynamic { get; set; }
    }

    /// <summary>
    /// Gives untyped access to the value, so a caller can read or write it without knowing the
    /// generic TValue.
    /// </summary>
    public interface IValueProperties
    {
        object GetValue();
        void SetValue(object value);
    }

    public interface IValueProperties<TValue> : IValueProperties
    {
        [PropertyId(17)]
        TValue Value { get; set; }

        [PropertyId(21)]
        TValue DefaultValue { get; set; }
    }
    
    /// <summary>
    /// The value is an int chosen from Entries, where each EnumerationEntry pairs an int value with
    /// a ResourceToken caption.
    /// </summary>
    public interface IEnumerationProperties : IValueProperties<int>
    {
        [PropertyId(20)]
        IEnumerable<EnumerationEntry> Entries { get; set; }
    }

    public interface IDistinctValueProperties<TValue>
    {
        [PropertyId(22)]
        IEnumerable<DistinctValue<TValue>> DistinctValues { get; set; }
    }

    /// <summary>
    /// The ids do not follow member order: the minimum is 19 and the maximum is 18, so they must
    /// not be swapped when matching records.
    /// </summary>
    public interface IMinMaxProperties<TValue>
    {
        [PropertyId(19)]
        TValue MinimumValue { get; set; }

        [PropertyId(18)]
        TValue MaximumValue { get; set; }
    }
    
    public interface IFloatPointTypeProperties
    {
        [PropertyId(25)]
        bool AllowNaN { get; set; }

        [PropertyId(26)]
        bool AllowNegativeInfinity { get; set; }

        [PropertyId(27)]
        bool AllowPositiveInfinity { get; set; }

        [PropertyId(28)]
        short Precision { get; set; }
    }

    /// <summary>
    /// DisplayFormat and EditFormat are written by FormatPropertiesSerializer under ids 23 and 24.
    /// </summary>
    public interface IFormatProperties
    {
        [PropertyId(23)]
        string DisplayFormat { get; set; }

        [PropertyId(24)]
        string EditFormat { get; set; }
    }
}
