/*
 * Base for complex-type values that keep their data in a data model rather than in fields. The
 * constructor fixes the value source used for writes, and Initialize binds the base path, template
 * and data model; every other member needs Initialize first. Property reads and writes go through
 * the template's property objects at the base path. Metadata such as parameter state is written
 * straight to base path plus id. Writing the value property also marks the parameter state as
 * ValueSet. IsDirty asks each template property and supplies a callback that checks the chain of
 * working-copy data models.
 */
using System;
using System.Globalization;
using System.Linq;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Parameter.Exceptions;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Resources;

namespace SydaRio.DtmManager.Parameter.Types
{
    public abstract class ComplexTypeCore : IComplexType, IPropertyAccessor, IPropertyValidation, ISerializableParameter
    {
        private const ushort ValuePropertyId = 14;
        private const ushort ParameterStateId = 100;

        private ElementPath _basePath;
        private IParameterTemplate _template;
        private IDataModel _dataModel;
        private readonly ValueSource _valueSource;

        public ComplexTypeCore(ValueSource valueSource)
        {
            _valueSource = valueSource;
        }

        public void Initialize(ElementPath basePath, IParameterTemplate template, IDataModel dataModel)
        {
            _basePath = basePath;
            _template = template;
            _dataModel = dataModel;
        }

        /// <summary>
        /// True as soon as any template property reports dirty; CheckWorkingCopyDirty is handed in
        /// to test individual paths.
        /// </summary>
        public bool IsDirty
        {
            get { 
                return _template.Properties.Any(property =>
                    property.IsDirty(
                        _basePath, CheckWorkingCopyDirty
                    )
                ); 
            }
        }

        public String Id
        {
            get { return _basePath.Id.ToString(); }
        }

        public abstract void Deserialize(Byte[] bytes);

        public abstract Byte[] Serialize();

        /// <summary>
        /// Reports whether the data model still holds the base path.
        /// </summary>
        public bool IsAvailable
        {
            get { return _dataModel.ReadAccess.IsValidPath(_basePath); }
        }

        internal ElementPath BasePath
        {
            get { return _basePath; }
        }

        public T GetProperty<T>(ushort propertyId)
        {
            return this.GetInternalValue<T>(propertyId);
        }

        public void SetProperty<T>(ushort propertyId, T value)
        {
            this.SetInternalValue(propertyId, value);
        }

        /// <summary>
        /// The answer depends only on the template, not on whether a value has been stored.
        /// </summary>
        public bool HasProperty(ushort propertyId)
        {
            return _template.Properties.Any(it => it.Id == propertyId);
        }

        /// <summary>
        /// Throws ArgumentException for ids the template lacks; otherwise the property reports the
        /// type for this base path.
        /// </summary>
        public System.Type GetPropertyType(ushort propertyId)
        {
            var property = _template.Properties.FirstOrDefault(it => it.Id == propertyId );
            if (property == null)
            {
                throw new ArgumentException(String.Format(CultureInfo.CurrentCulture,
                    "The property with id {0} is not supported by parameter type {1}", propertyId, GetType().FullName));
            }
            return property.GetValueType(_basePath, _dataModel.ReadAccess);
        }

        /// <summary>
        /// The default is returned only when the template lacks the property; a present but unset
        /// value-type property still throws PropertyNotSetException.
        /// </summary>
        public TValue TryGetValue<TValue>(ushort propertyId, TValue defaultValue)
        {
            if (!HasProperty(propertyId))
            {
                return defaultValue;
            }

            return this.GetInternalValue<TValue>(propertyId);
        }

        /// <summary>
        /// A null stored value becomes default(T) for reference types, such as null for string. For
        /// value types such as int, it throws PropertyNotSetException instead.
        /// </summary>
        protected T GetInternalValue<T>(ushort id)
        {
            object value = _template.GetProperty(id).Read(_basePath, _dataModel.ReadAccess);

            if (value == null)
            {
                if (typeof (T).IsValueType) // we can't return null on a value type -> throw exception
                {
                    throw new PropertyNotSetException();
                }

                return default(T);
            }

            // Unboxing needs the exact stored type, so an int value read as long throws
            // InvalidCastException.
            return (T) value;
        }

        protected ElementPath GetPropertyPath(int propertyId)
        {
            return PathFactory.Create(_basePath, propertyId);
        }

        /// <summary>
        /// The property is written first, and then, for the value property only, the state metadata
        /// is set to ValueSet.
        /// </summary>
        protected void SetInternalValue<T>(ushort id, T value)
        {
            _template.GetProperty(id).Write(_basePath, value, _dataModel.WriteAccess, _valueSource);

            // If a property is changed make the parameter as valueSet
            if (id == ValuePropertyId)
            {
                SetMetadataValue<ParameterStateInternal>(ParameterStateId, ParameterStateInternal.ValueSet);
            }
        }

        protected void SetValueByConstant<T>(ushort propertyId, T value, bool deleteRule)
        {
            SetInternalValue<T>(propertyId, value);
        }

        /// <summary>
        /// The explicit interface member forwards to the protected virtual hook, so subclasses can
        /// override validation; the base hook does nothing.
        /// </summary>
        void IPropertyValidation.ValidateInternal(ushort propertyId)
        {
            ValidateInternal(propertyId);
        }

        protected virtual void ValidateInternal(ushort propertyId)
        {
        }

        /// <summary>
        /// Writes straight to base path plus id, bypassing the template and the value source.
        /// </summary>
        private void SetMetadataValue<T>(ushort id, T value)
        {
            var targetPath = PathFactory.Create(_basePath, id);
            _dataModel.WriteAccess.SetValue(targetPath, value);
        }

        private T GetMetadataValue<T>(ushort id)
        {
            var targetPath = PathFactory.Create(_basePath, id);
            return (T)_dataModel.ReadAccess.GetValue(targetPath);
        }

        /// <summary>
        /// Walks from this instance's data model through each wrapped model until
        /// GetWrappedDataModel returns null. It stops at the first working copy that reports the
        /// path dirty. Models that are not working copies are skipped but still unwrapped.
        /// </summary>
        private bool CheckWorkingCopyDirty(ElementPath path)
        {
            bool anyDirty = false;
            IDataModel dataModel = _dataModel;
            while (dataModel != null)
            {
                var workingCopy = dataModel as IDataModelWorkingCopy;
                if (workingCopy != null && workingCopy.IsPathDirty(path))
                {
                    anyDirty = true;
                    break;
                }
                dataModel = dataModel.GetWrappedDataModel();
            }
            return anyDirty;
        }
    }
}
