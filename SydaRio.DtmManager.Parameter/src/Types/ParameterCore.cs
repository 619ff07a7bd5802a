using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
using SydaRio.DtmManager.Parameter.Exceptions;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.ParameterAccess;
using SydaRio.DtmManager.Parameter.Parameter.Types;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.Types
{
	/// <summary>
	/// Base implementation of the parameter API.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
			Justification = "The interfaces that needs to be implemented makes it necessary to depend on a lot of namespace this should be acceptable since the coupling here is all interface dependencies")]
    public abstract class ParameterCore : IParameter, IPropertyAccessor, IParameterGroupRelation, ITypeContextSetter, IPropertyValidation, ISerializableParameter, IParameterInternal
    {
        /// <summary>
        /// IsDirty skips the property with this id, but IsPropertyDirty does not, so asking for
        /// this property directly can still report it dirty.
        /// </summary>
        private const ushort ExcludedFromDirtyCheckPropertyId = 29;

        protected readonly ValueSource _valueSource;
        /// <summary>
        /// _basePath, _template and _dataModel stay null until Initialize runs, and nearly every
        /// member dereferences them.
        /// </summary>
        protected ElementPath _basePath;
        protected IParameterTemplate _template;
        protected IDataModel _dataModel;
        /// <summary>
        /// Null until ITypeContextSetter.SetTypeContext is called.
        /// </summary>
        private ITypeContext _typeContext;

        public abstract void Deserialize(byte[] bytes);

        public abstract byte[] Serialize();

        protected ParameterCore(ValueSource valueSource)
        {
            _valueSource = valueSource;
        }

        protected ITypeContext TypeContext
        {
            get { return _typeContext; }
        }

        /// <summary>
        /// Gets the value of the specified parameter property.
        /// </summary>
        /// <typeparam name="T">Type of the property being read</typeparam>
        /// <param name="propertyId">The identifier of the property being read</param>
        /// <returns>The property value</returns>
        public T GetProperty<T>(ushort propertyId)
        {
            return GetInternalValue<T>(propertyId);
        }

        /// <summary>
        /// Sets the specified parameter property to a new value.        
        /// </summary>
        /// <typeparam name="T">Type of the property being written</typeparam>
        /// <param name="propertyId">The identifier of the property being written</param>
        /// <param name="value">The value being written to the property</param>
        public void SetProperty<T>(ushort propertyId, T value)
        {
            SetInternalValue(propertyId, value);
        }

        /// <summary>
        /// Indicates if this parameter contains the specified property.
        /// </summary>
        /// <param name="propertyId">The identifier of the property being checked</param>
        /// <returns>true if the property exists otherwise false</returns>
        public bool HasProperty(ushort propertyId)
        {
            return _template.HasProperty(propertyId);
        }

        /// <summary>
        /// Returns true if the property has been dirtyied by the current scope.
        /// In scopes where the data model is a working copy the proeprty will not be dirty until the working copy is changed.
        /// E.g if a property is dirty in a specific group, the property will not be dirty if the parameter is asked 
        /// for non-dirtyness identifying a specific group.
        /// </summary>
        /// <param name="propertyId">The identifier of the property being checked</param>
        /// <returns>true if the parameter is dirty, otherwise false. Returns flase if the property don't exists</returns>
        public bool IsPropertyDirty(ushort propertyId)
        {
            var result = false;
            // An unknown id yields false here rather than an exception, unlike GetPropertyType.
            var property = _template.Properties.FirstOrDefault(it => it.Id == propertyId);
            if (property != null)
                result = property.IsDirty(_basePath, CheckWorkingCopyDirty);
            
            return result;
        }

        /// <summary>
        /// Gets the type of the specified parameter property.
        /// </summary>
        /// <param name="propertyId">The identifier of the property being queried for type.</param>
        /// <returns>The type of of the specified property.</returns>
        public Type GetPropertyType(ushort propertyId)
        {
            var property = _template.Properties.FirstOrDefault(it => it.Id == propertyId);
            if (property == null)
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "The property with id {0} is not supported by parameter type {1}", propertyId, GetType().FullName));

            return property.GetValueType(_basePath, _dataModel.ReadAccess);
        }

        /// <summary>
        /// Reads the specified property value attempting to convert the value if needed.
        /// </summary>
        /// <typeparam name="TValue">The type to try return the value as.</typeparam>
        /// <param name="propertyId">The id of the property to retrieve.</param>
        /// <param name="defaultValue">The default value in case the property doesn't exist.</param>
        /// <returns>The property value converted to the type TValue if needed.
        /// Default value in case the property doesn't exist.</returns>        
        /// <exception cref="T:System.InvalidCastException">
        ///     In case the property type can't be casted/converted to the requested type.
        /// </exception>
        public TValue TryGetValue<TValue>(ushort propertyId, TValue defaultValue)
        {
            // Only a missing property yields the default. An existing but unset property still
            // goes through GetInternalValue and throws PropertyNotSetException for a value-type
            // TValue.
            if (!HasProperty(propertyId))
                return defaultValue;

            return GetInternalValue<TValue>(propertyId);
        }

        /// <summary>
        /// Get the value of the identified property.
        /// </summary>
        /// <typeparam name="T">The requested type of the property value.</typeparam>
        /// <param name="id">The identifier of the property being read.</param>
        /// <returns>The property value converted into the specified type.
        /// Can be null.</returns>
        protected T GetInternalValue<T>(ushort id)
        {
            // The id is not checked here. Callers that need a fallback for unknown ids use
            // TryGetValue.
            var value = _template.GetProperty(id).Read(_basePath, _dataModel.ReadAccess);

            if (value == null)
            {
                // Nullable<T> also counts as a value type here, so reading an unset property as
                // int? throws rather than returning null.
                if (typeof(T).IsValueType)
                    throw new PropertyNotSetException();
                
                return default(T);
            }

            // Values already of type T are cast directly. Other IConvertible values are converted
            // under the current culture, for example a stored int 5 read as long gives 5L, and a
            // string "12" read as int gives 12. Anything else must cast directly, or an
            // InvalidCastException follows.
            var converted = typeof(T);
            if (!converted.IsInstanceOfType(value) && (value is IConvertible))
                return (T)Convert.ChangeType(value, converted);
            
            return (T)value;
        }

        protected ElementPath GetPropertyPath(int propertyId)
        {
            return PathFactory.Create(_basePath, propertyId);
        }

        /// <summary>
        /// Set the value of the idetified property.
        /// </summary>
        /// <typeparam name="T">The type of the property</typeparam>
        /// <param name="id">Identifies the property being written</param>
        /// <param name="value">The value being written to the property.</param>
        protected void SetInternalValue<T>(ushort id, T value)
        {
            // Writes only when the value differs, so setting the current value leaves the data
            // model and its value source untouched. Because of this read, a value-type T requires
            // the property to be set already, or PropertyNotSetException is thrown before anything
            // is written.
            if (!AreEqual(GetInternalValue<T>(id), value))
            {
                _template.GetProperty(id).Write(_basePath, value, _dataModel.WriteAccess, _valueSource);
            }

            // Setting Value moves the parameter to ValueSet even when the value equaled
            // the stored one. The state itself is written only when it is not already ValueSet.
            if (id == PropertyIds.Value && GetMetadataValue<ParameterStateInternal>(InternalPropertyIds.ParameterInternalState) != ParameterStateInternal.ValueSet)
                SetMetadataValue(InternalPropertyIds.ParameterInternalState, ParameterStateInternal.ValueSet);
        }       

        /// <summary>
        /// For callers that have only a path and a model. It sets ValueSet unconditionally, without
        /// reading the current state or any property.
        /// </summary>
        public static void SetToValueSetState(ElementPath basePath, IDataModel dataModel)
        {
            if (basePath == null)
                throw new ArgumentNullException("basePath");
            if (dataModel == null)
                throw new ArgumentNullException("dataModel");

            var internalStatePath = PathFactory.Create(basePath, InternalPropertyIds.ParameterInternalState);
            dataModel.WriteAccess.SetValue(internalStatePath, ParameterStateInternal.ValueSet);
        }

        protected void SetValueByConstant<T>(ushort propertyId, T value, bool deleteRule = true)
        {
            SetInternalValue(propertyId, value);
        }
        
        #region IParameterGroupRelation implementation

        public void AssignGroup(IParameterGroup parameterGroup, bool isPrimary)
        {
            if (parameterGroup == null)
                throw new ArgumentNullException("parameterGroup");

            // Group membership lives in the data model. PrimaryGroup and GetGroups read it back
            // from there, not from fields of this class.
            parameterGroup.AddParameter(this, isPrimary);
        }

        public string PrimaryGroup
        {
            get
            {
                // A new GroupOperations is built per call, so the answer follows the current data
                // model.
                var groupOperations = new GroupOperations(_dataModel);
            	return groupOperations.GetPrimaryGroupOfParameter(Id);
            }
        }

        public ReadOnlyCollection<string> GetGroups()
        {
			var result = new List<string>();
            var groupOperations = new GroupOperations(_dataModel);
			// Scans every group in the model and tests membership, so the cost grows with the
			// number of groups. The returned list does not change with later assignments.
			groupOperations.ForEachGroupId(groupId =>
			                               	{
			                               		if (groupOperations.ParameterExists(groupId, Id))
			                               			result.Add(groupId);
			                               	});
				
			return new ReadOnlyCollection<string>(result);
        }

        #endregion

        /// <summary>
        /// Base initializer that most parameters need to override
        /// </summary>
        /// <param name="basePath">Base path pointing at the details of a specific parameter.</param>
        /// <param name="template">Attributes template</param>
        /// <param name="dataModel">Data model for accessing a specific parameter.</param>		
        public void Initialize(ElementPath basePath, IParameterTemplate template, IDataModel dataModel)
        {
            // No null checks are made. A later call rebinds the parameter to another path,
            // template or model.
            _basePath = basePath;
            _template = template;
            _dataModel = dataModel;
        }

        /// <summary>
        /// Boolean saying if the parameter has changed from it's original state.
        /// </summary>
        /// <value>A boolean value</value>
        public bool IsDirty
        {
            get
            {
                // A parameter is dirty if any template property other than
                // ExcludedFromDirtyCheckPropertyId is dirty. Each path is judged through
                // CheckWorkingCopyDirty.
                return _template.Properties.Any(property => property.Id != ExcludedFromDirtyCheckPropertyId && property.IsDirty(_basePath, CheckWorkingCopyDirty));
            }
        }

        /// <summary>
        /// Gets the identifier of this parameter.
        /// </summary>
        /// <value>An string</value>
        public string Id
        {
            // Derived from the base path, so it changes if Initialize rebinds the parameter.
            get { return _basePath.Id.ToString(); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter is available.
        /// </summary>
        /// <value>true if the parameter is available; otherwise, false.</value>
        /// <remarks>Used internally to determine parameter existence/availability in the datamodel</remarks>
        public bool IsAvailable
        {
            // False when the base path is absent from the current model.
            get { return _dataModel.ReadAccess.IsValidPath(_basePath); }
        }

        /// <summary>
        /// Gets the base path for the specific parameter.
        /// </summary>
        /// <value>A element path object</value>
        internal ElementPath BasePath
        {
            get { return _basePath; }
        }

        #region IPropertyValidation implementation

        void IPropertyValidation.ValidateInternal(ushort propertyId)
        {
            ValidateInternal(propertyId);
        }

        /// <summary>
        /// No validation by default. Derived types override this per property.
        /// </summary>
        protected virtual void ValidateInternal(ushort propertyId)
        {
        }

        #endregion

        #region ITypeContextSetter implementation

        /// <summary>
        /// Set type context for parameter to run within.
        /// </summary>
        /// <param name="typeContext">Type context to execute within</param>
        void ITypeContextSetter.SetTypeContext(ITypeContext typeContext)
        {
            if (typeContext == null)
                throw new ArgumentNullException("typeContext");

            _typeContext = typeContext;
        }

        #endregion

        #region IParameter Members

        IParameter IParameter.CreateSnapshot()
        {
            // The snapshot is built in a fresh BaseDataModel, separate from _dataModel, and is
            // created with ValueSource.Unspecified.
            var operations = new ParameterOperations(new BaseDataModel());
            var snapShotDataModel = operations.CreateParameterSnapShotDataModel(_basePath, _dataModel);

            return _template.CreateParameter(_basePath, snapShotDataModel, ValueSource.Unspecified);
        }

        #endregion

        protected internal void SetMetadataValue<T>(ushort id, T value)
        {
            var path = PathFactory.Create(_basePath, id);
            _dataModel.WriteAccess.SetValue(path, value);
        }

        protected internal T GetMetadataValue<T>(ushort id)
        {
            var path = PathFactory.Create(_basePath, id);
            // The stored object is cast without conversion, unlike GetInternalValue. A stored null
            // read as a value type T throws NullReferenceException.
            return (T)_dataModel.ReadAccess.GetValue(path);	            
        }

        #region IParameterInternal members

        ParameterStateInternal IParameterInternal.State
        {
            get { return GetMetadataValue<ParameterStateInternal>(InternalPropertyIds.ParameterInternalState); }
        }

        void IParameterInternal.ApplyDefaultValue()
        {
            // Both properties must exist and the state must still be NotSet. The byte casts
            // compare the enum values numerically. Writing Value through SetProperty then
            // moves the state to ValueSet, so a second call does nothing.
            if (HasProperty(PropertyIds.DefaultValue) && HasProperty(PropertyIds.Value) && ((byte)GetMetadataValue<ParameterStateInternal>(InternalPropertyIds.ParameterInternalState) == (byte)ParameterStateInternal.NotSet))
            {
                // Read as object, so an unset default yields null instead of throwing.
                var defaultValue = GetProperty<object>(PropertyIds.DefaultValue);
                SetProperty(PropertyIds.Value, defaultValue);
            }   
        }
        #endregion

        protected bool CheckWorkingCopyDirty(ElementPath path)
        {
            // Passed to the property dirty checks so that each path is judged against this
            // parameter's data model.
            return WorkingCopyDirtyChecker.IsPathDirty(_dataModel, path);
        }

        protected static IParameterBrowser CreateParameterBrowser(IDataModel dataModel, ITypeContext typeContext)
        {
            // A workflow with an empty rule collection, so the browser applies no rules of its
            // own.
            var restrictedAccessRuleProcessor = new DataModelWorkflow(dataModel, new RulesCollection());
            return new ParameterBrowser(restrictedAccessRuleProcessor, typeContext, ValueSource.Unspecified);
        }

        private static bool AreEqual<T>(T leftValue, T rightValue)
        {
            if (!typeof(T).IsValueType)
            {
                // For reference types, the same instance is equal, and a single null side is not.
                if (ReferenceEquals(leftValue, rightValue))
                    return true;

                if (leftValue == null || rightValue == null)
                    return false;
                
                // Element-wise comparison applies only when T itself is a collection type, so with
                // T = object a list falls through to Equals. A string also qualifies and is
                // compared char by char.
                if (typeof(IEnumerable).IsAssignableFrom(typeof(T))
                    && CompareCollection(leftValue as IEnumerable, rightValue as IEnumerable))
                {
                    return true;
                }
            }

            // Value types and all remaining cases use Equals, for example boxed 3 equals 3.
            if (Equals(leftValue, rightValue))
                return true;

            return false;
        }

        private static bool CompareCollection(IEnumerable leftCollection, IEnumerable rightCollection)
        {
            if (ReferenceEquals(leftCollection, rightCollection))
                return true;

            if (leftCollection == null || rightCollection == null)
                return false;

            var leftEnumerator = leftCollection.GetEnumerator();
            var rightEnumerator = rightCollection.GetEnumerator();
            while (true)
            {
                // Both enumerators advance in step, so order matters: [1,2] and [2,1] differ.
                // [1,2] against [1,2,3] fails at the third step, when only one side has ended.
                // Elements are compared with Equals, not recursively.
                var leftEnded = !leftEnumerator.MoveNext();
                var rightEnded = !rightEnumerator.MoveNext();
                if (leftEnded != rightEnded)
                    return false;
                if (leftEnded)
                    return true;
                if (!Equals(leftEnumerator.Current, rightEnumerator.Current))
                    return false;
            }
        }
    }
}
