/*
 * Declares what every model layer offers: a tree of nodes and typed values addressed by
 * ElementPath, where each value can carry metadata entries keyed by a ushort id. Reads go through
 * IReadAccess, which also takes in the metadata reads, and changes go through IWriteAccess, which
 * also takes in the metadata writes. The walk methods hand each path they visit to a PathAction
 * callback.
 */
using System;
using System.Collections.Generic;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.DataModel.Common
{
    /// <summary>
    /// A layer of the model stack: reads and writes go through the two access views, and
    /// GetWrappedDataModel gives the layer below (null for the innermost one).
    /// </summary>
    public interface IDataModel
    {
        IReadAccess ReadAccess { get; }
        IWriteAccess WriteAccess { get; }
        IDataModel GetWrappedDataModel();
    }

    public interface IMetadataReadAccess
    {
        /// <summary>
        /// ValueElement throws ArgumentException when asked for the type or value of an id it
        /// doesn't hold, so checking here first avoids that.
        /// </summary>
        bool IsValidMetadata(ElementPath valueElementPath, ushort metadataId);
        Type GetMetadataTypeInfo(ElementPath valueElementPath, ushort metadataId);
        object GetMetadataValue(ElementPath valueElementPath, ushort metadataId);
        /// <summary>
        /// The pairs have the same shape as the input of AddMetadataRange, so the entries of one
        /// value can be copied to another. ValueElement hands out a copy of its entries here.
        /// </summary>
        IEnumerable<KeyValuePair<ushort, IMetadataElement>> GetMetadataRange(ElementPath valueElementPath);
    }

    public interface IReadAccess : IMetadataReadAccess
    {
        bool IsValidNodePath(ElementPath path);
        bool IsValidValuePath(ElementPath path);
        bool IsValidPath(ElementPath path);
        ElementType GetElementType(ElementPath path);
        object GetTag(ElementPath path);
        StorageClass GetStorageClass(ElementPath path);
        Type GetTypeInfo(ElementPath path);
        object GetValue(ElementPath path);
        void ForEachNode(PathAction action);
        void ForEachValue(PathAction action);
        /// <summary>
        /// NodeElement walks a copy of its child and value lists, so an action may add or remove
        /// elements while the walk runs.
        /// </summary>
        void ForEachSubNodeAt(ElementPath path, PathAction action);
        void ForEachValueAt(ElementPath path, PathAction action);
    }

    public interface IMetadataWriteAccess
    {
        /// <summary>
        /// A MetadataElement built from these arguments starts with the default of typeInfo, for
        /// example 0 for int and null for string.
        /// </summary>
        void CreateMetadata(ElementPath valueElementPath, ushort metadataId, object tag, StorageClass storageClass, Type typeInfo);
        void RemoveMetadata(ElementPath valueElementPath, ushort metadataId);
        void SetMetadataValue(ElementPath valueElementPath, ushort metadataId, object value);
        /// <summary>
        /// ValueElement throws ArgumentNullException for a null element and ArgumentException for
        /// an id it already holds. The range call adds the entries one by one, so a duplicate
        /// halfway through leaves the earlier entries added.
        /// </summary>
        void AddMetadata(ElementPath valueElementPath, ushort metadataId, IMetadataElement metadataElement);
        void AddMetadataRange(ElementPath valueElementPath, IEnumerable<KeyValuePair<ushort, IMetadataElement>> metadataElementSets);
    }

    public interface IWriteAccess : IMetadataWriteAccess
    {
        ElementPath CreateNode(ElementPath path, object tag, StorageClass storageClass);
        ElementPath CreateValue(ElementPath path, object tag, StorageClass storageClass, Type type);
        void Remove(ElementPath path);
        void Clear();
        void SetValue(ElementPath path, object value);
        void SetValue(ElementPath path, object value, ValueSource source);
    }

    /// <summary>
    /// A metadata entry attached to a value element under a ushort id.
    /// </summary>
    public interface IMetadataElement
    {
        object Value { get; set; }
        Type ValueType { get; }
    }

    public enum StorageClass
    {
        /// <summary>
        /// Static is the first member, so default(StorageClass) is Static.
        /// </summary>
        Static,
        Dynamic
    }

    /// <summary>
    /// Kind of element found at a path; Nothing (also named None) when there is none.
    /// </summary>
    public enum ElementType
    {
        /// <summary>
        /// Nothing is the first member, so default(ElementType), the value 0, means no element.
        /// </summary>
        Nothing,
        Node,
        Value,
        None = Nothing
    }

    public delegate void PathAction(ElementPath path);

    public delegate void FunctionRef();

    public delegate T FunctionRef<T>();
}
