/*
 * Declares the change notifications a model layer can raise: a Changing and Changed pair each for
 * values, metadata values and structure. It also lists the kinds of structural change.
 */
using System;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.EventArgs;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Events
{
    /// <summary>
    /// Change notifications of a model: the Changing events may cancel a change, the Changed
    /// events follow it.
    /// </summary>
    public interface IChangeEvents
    {
        event EventHandler<ValueChangingEventArgs> ValueChanging;
        event EventHandler<ValueChangedEventArgs> ValueChanged;
        event EventHandler<MetadataValueChangingEventArgs> MetadataValueChanging;
        event EventHandler<MetadataValueChangedEventArgs> MetadataValueChanged;
        event EventHandler<StructureChangingEventArgs> StructureChanging;
        event EventHandler<StructureChangedEventArgs> StructureChanged;
    }

    public interface IDataModelEvents
    {
        IChangeEvents Events { get; }
    }

    /// <summary>
    /// Adding and removing a metadata entry are listed here as structure changes, apart from
    /// changing a metadata value.
    /// </summary>
    public enum StructureChangeType
    {
        InsertNode,
        AddValue,
        RemoveNode,
        RemoveValue,
        Clear,
        AddMetadata,
        RemoveMetadata
    }
}
