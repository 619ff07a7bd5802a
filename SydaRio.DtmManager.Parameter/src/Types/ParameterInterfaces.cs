using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// Typed access to the properties of a parameter or complex type, by property id.
    /// </summary>
    public interface IPropertyAccessor
    {
        T GetProperty<T>(ushort propertyId);
        void SetProperty<T>(ushort propertyId, T value);
        bool HasProperty(ushort propertyId);
        Type GetPropertyType(ushort propertyId);
        /// <summary>
        /// The property value converted to TValue, or defaultValue when the parameter has no such
        /// property.
        /// </summary>
        TValue TryGetValue<TValue>(ushort propertyId, TValue defaultValue);
    }

    /// <summary>
    /// A parameter of the model: a node of the data model whose properties are values below it.
    /// </summary>
    public interface IParameter : IPropertyAccessor
    {
        string Id { get; }
        bool IsDirty { get; }
        bool IsAvailable { get; }
        string PrimaryGroup { get; }
        bool IsPropertyDirty(ushort propertyId);
        void Initialize(ElementPath basePath, IParameterTemplate template, IDataModel dataModel);
        /// <summary>
        /// A read-only copy of the parameter as it is now, detached from the model.
        /// </summary>
        IParameter CreateSnapshot();
    }

    public interface IParameterGroupRelation
    {
        void AssignGroup(IParameterGroup parameterGroup, bool isPrimary);
        ReadOnlyCollection<string> GetGroups();
    }

    public interface ISerializableParameter
    {
        byte[] Serialize();
        void Deserialize(byte[] bytes);
    }

    internal interface IPropertyValidation
    {
        void ValidateInternal(ushort propertyId);
    }

    internal interface IParameterInternal
    {
        ParameterStateInternal State { get; }
        void ApplyDefaultValue();
    }

    /// <summary>
    /// NotSet until the parameter's value is written for the first time.
    /// </summary>
    public enum ParameterStateInternal : byte
    {
        NotSet = 0,
        ValueSet = 1
    }

    /// <summary>
    /// The parameter types known to a model, by type name.
    /// </summary>
    public interface ITypeContext
    {
        IParameterTemplate GetTemplate(string parameterType);
        bool TryGetTemplate(string parameterType, out IParameterTemplate parameterTemplate);
        IParameter CreateParameter(string id, string parameterType, IDataModel dataModel, ValueSource valueSource);
    }

    /// <summary>
    /// The layout of one parameter type: its properties, how to create its data and its objects.
    /// </summary>
    public interface IParameterTemplate
    {
        string Name { get; }
        IEnumerable<IProperty> Properties { get; }
        IProperty GetProperty(ushort id);
        bool TryGetProperty(ushort id, out IProperty property);
        bool HasProperty(ushort propertyId);
        void Initialize();
        void CreateData(ElementPath basePath, IDataModel dataModel);
        IParameter CreateParameter(ElementPath basePath, IDataModel dataModel, ValueSource valueSource);
        IComplexType CreateArrayElement(ElementPath basePath, IDataModel dataModel, ValueSource valueSource);
    }

    /// <summary>
    /// One property of a template; its value lives at the parameter's base path plus the id.
    /// </summary>
    public interface IProperty
    {
        ushort Id { get; }
        string Name { get; }
        Type GetValueType(ElementPath basePath, IReadAccess readAccess);
        bool IsDirty(ElementPath basePath, Predicate<ElementPath> checkWorkingCopyDirty);
        object Read(ElementPath basePath, IReadAccess readAccess);
        void Write(ElementPath basePath, object value, IWriteAccess writeAccess, ValueSource valueSource);
    }
}
