using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.Rules;
using System.Diagnostics.CodeAnalysis;
using SydaRio.DtmManager.Generator;

namespace SydaRio.DtmManager.Parameter.Types
{
	/// <summary>
	/// Template for one parameter type: maps each property id to its property, filled once by
	/// Initialize and read-only after that.
	/// </summary>
	public class ParameterTemplate : IParameterTemplate
	{
		#region Fields (3)

		private readonly Type _parameterType;
		private bool _initComplete;
		/// <summary>
		/// Keyed by property id, so two interface properties with the same id leave only the last
		/// one found.
		/// </summary>
		private readonly Dictionary<ushort, IProperty> _properties;

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterTemplate"/> class.
		/// </summary>
		/// <param name="parameterType">Type of the parameter.</param>
		public ParameterTemplate(Type parameterType)
		{

			_parameterType = parameterType;
			_properties = new Dictionary<ushort, IProperty>();
			_initComplete = false;
		}

		#endregion Constructors

		#region Properties (3)

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				// The assembly-qualified name is the key TypeContext.RegisterParameterType stores
				// this template under, so lookups must pass that same full name.
				return _parameterType.AssemblyQualifiedName;
			}
		}

		/// <summary>
		/// Gets the properties.
		/// </summary>
		/// <value>The properties.</value>
		public IEnumerable<IProperty> Properties
		{
			get
			{
				// Yields lazily, so a caller that enumerates while properties are still being
				// added will see the dictionary change under it and get an exception.
				foreach (var property in _properties.Values)
				{
					yield return property;
				}
				yield break;
			}
		}

		/// <summary>
		/// Gets the type of the parameter.
		/// </summary>
		/// <value>The type of the parameter.</value>
		protected Type ParameterType
		{
			get
			{
				return _parameterType;
			}
		}

		#endregion Properties

		#region Indexers (1)

		/// <summary>
		/// Gets the <see cref="IProperty"/> with the specified id.
		/// </summary>
		public IProperty GetProperty(ushort id)
		{
			// Throws KeyNotFoundException for an unknown id; use TryGetProperty when the id may be
			// missing.
			return _properties[id];
		}

		#endregion Indexers

		#region Methods (13)

		// Public Methods (8) 
		/// <summary>
		/// Creates the parameter.
		/// </summary>
		/// <param name="basePath">The base path.</param>
		/// <param name="dataModel">The data model.</param>
		/// <param name="valueSource">Indicates the value source.</param>
		/// <returns>IParameter.</returns>
		public IParameter CreateParameter(ElementPath basePath, IDataModel dataModel, ValueSource valueSource)
		{
			if (basePath == null)
			{
				throw new ArgumentNullException("basePath");
			}

			if (dataModel == null)
			{
				throw new ArgumentNullException("dataModel");
			}

			// The parameter type must have a public constructor taking exactly one ValueSource, or
			// no parameter can be created.
			var constructor = _parameterType.GetConstructor(new[] { typeof(ValueSource) });
			if (constructor == null)
			{
				throw new ApplicationException("Could not find a suitable c'tor in class " + _parameterType.FullName);
			}

			// "as" gives null when the constructed object does not implement IParameter, which is
			// turned into the exception below.
			var parameter = constructor.Invoke(new object[] { valueSource }) as IParameter;
			if (parameter == null)
			{
				throw new ArgumentException("Faile to create parameter.");
			}
			
			// The parameter is bound to this template and the data model only after construction,
			// so its constructor cannot yet reach either.
			parameter.Initialize(basePath, this, dataModel);
			return parameter;
		}

		/// <summary>
		/// Creates an element of an array parameter; unlike CreateParameter the type must be an
		/// IComplexType.
		/// </summary>
		public IComplexType CreateArrayElement(ElementPath basePath, IDataModel dataModel, ValueSource valueSource)
		{
			if (basePath == null)
			{
				throw new ArgumentNullException("basePath");
			}

			if (dataModel == null)
			{
				throw new ArgumentNullException("dataModel");
			}

			var constructor = _parameterType.GetConstructor(new[] { typeof(ValueSource) });
			if (constructor == null)
			{
				throw new ApplicationException("Could not find a suitable c'tor in class " + _parameterType.FullName);
			}

			var element = constructor.Invoke(new object[] { valueSource }) as IComplexType;
			if (element == null)
			{
				throw new ArgumentException("Failed to create array element.");
			}

			element.Initialize(basePath, this, dataModel);
			return element;
		}

		/// <summary>
		/// Creates the data.
		/// </summary>
		/// <param name="basePath">The base path.</param>
		/// <param name="dataModel">The data model.</param>
		public virtual void CreateData(ElementPath basePath, IDataModel dataModel)
		{
			if (basePath == null)
			{
				throw new ArgumentNullException("basePath");
			}

			if (dataModel == null)
			{
				throw new ArgumentNullException("dataModel");
			}


			// The parameter node must exist before any property value is created beneath it.
			dataModel.WriteAccess.CreateNode(basePath, Name, StorageClass.Static);

			// The cast assumes every entry was added through AddProperty; any other IProperty
			// placed in InteralProperties makes this throw InvalidCastException.
			foreach (var property in _properties.Values)
			{
				((Property)property).Create(basePath, dataModel.WriteAccess);
			}

			// The internal state value is created last, after the properties, under the reserved
			// internal id.
			CreateParameterInternalStateNode(basePath, dataModel);
		}

		/// <summary>
		/// Determines whether the specified property id has property.
		/// </summary>
		/// <param name="propertyId">The property id.</param>
		/// <returns>
		///   <c>true</c> if the specified property id has property; otherwise, <c>false</c>.
		/// </returns>
		public bool HasProperty(ushort propertyId)
		{
			return _properties.ContainsKey(propertyId);
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public void Initialize()
		{
			// Properties must be collected before the flag is set, because AddProperty refuses to
			// run once it is true.
			CreateProperties();
			_initComplete = true;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public bool TryGetProperty(ushort id, out IProperty property)
		{
			// Two lookups here; the result is the same as a single TryGetValue.
			if (_properties.ContainsKey(id))
			{
				property = _properties[id];
				return true;
			}

			property = null;
			return false;
		}

		// Protected Methods (2) 
		/// <summary>
		/// Gets a value indicating whether [init complete].
		/// </summary>
		/// <value><c>true</c> if [init complete]; otherwise, <c>false</c>.</value>
		protected bool InitComplete
		{
			get
			{
				return _initComplete;
			}
		}

		/// <summary>
		/// Gets the internal properties.
		/// </summary>
		/// <value>The internal properties.</value>
		protected IDictionary<ushort, IProperty> InteralProperties
		{
			// Hands out the live dictionary, so derived templates can change it even after
			// initialization and bypass the check in AddProperty.
			get
			{
				return _properties;
			}
		}

		/// <summary>
		/// Adds the property.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="name">The name.</param>
		/// <param name="tag">The tag.</param>
		/// <param name="storageClass">The storage class.</param>
		/// <param name="propertyType">The type.</param>
		/// <param name="constraints">The constraints.</param>
		protected void AddProperty(ushort id, string name, object tag, StorageClass storageClass, Type propertyType, object constraints)
		{
			// Blocks changes once the template is in use, so all parameters built from it share
			// one fixed set of properties.
			if (_initComplete)
			{
				throw new InvalidOperationException("Cannot add Properties after initialization.");
			}
			// Indexer assignment: a repeated id silently replaces the earlier property instead of
			// throwing.
			_properties[id] = new Property(id, name, tag, storageClass, propertyType, constraints);
		}

		/// <summary>
		/// Creates the parameter internal state node.
		/// </summary>
		/// <param name="basePath">The base path.</param>
		/// <param name="dataModel">The data model.</param>
		/// <returns></returns>
		protected ElementPath CreateParameterInternalStateNode(ElementPath basePath, IDataModel dataModel)
		{
			// Stored as Dynamic with a null initial value and typed as ParameterStateInternal.
			return dataModel.WriteAccess.CreateValue(PathFactory.Create(basePath, InternalPropertyIds.ParameterInternalState), null, StorageClass.Dynamic, typeof(ParameterStateInternal));
		}

		// Private Methods (1) 
		/// <summary>
		/// Creates the properties.
		/// </summary>
		protected virtual void CreateProperties()
		{
			// Only attributes declared on the type's interfaces count; properties declared on the
			// class itself are ignored.
			foreach (var ni in _parameterType.GetInterfaces())
			{
				foreach (var property in ni.GetProperties())
				{
					// Inherit is false, and only the first PropertyIdAttribute is used; properties
					// without one get no node.
					var pia = property.GetCustomAttributes(typeof(PropertyIdAttribute), false).FirstOrDefault() as PropertyIdAttribute;
					if (pia != null)
					{
						AddProperty(pia.Id, property.Name, null, StorageClass.Dynamic, property.PropertyType, null);
					}
				}
			}
		}

		#endregion Methods

		#region Nested Classes (1)

		/// <summary>
		/// One property of a template: knows its id and storage details and reaches its value at
		/// basePath plus id.
		/// </summary>
		protected class Property : IProperty
		{
			#region Fields (5)

			private readonly ushort _id;
			private readonly string _name;
			private readonly StorageClass _storageClass;
			private readonly object _tag;
			private readonly Type _type;

			#endregion Fields

			#region Constructors (1)

			/// <summary>
			/// The constraints argument is accepted but not stored.
			/// </summary>
			public Property(ushort id, string name, object tag, StorageClass storageClass, Type type, object constraints = null)
			{
				_id = id;
				_tag = tag;
				_name = name;
				_storageClass = storageClass;
				_type = type;
			}

			#endregion Constructors

			#region Properties (2)

			/// <summary>
			/// Gets the id.
			/// </summary>
			/// <value>The id.</value>
			public ushort Id
			{
				get
				{
					return _id;
				}
			}

			/// <summary>
			/// Gets the name.
			/// </summary>
			/// <value>The name.</value>
			public string Name
			{
				get
				{
					return _name;
				}
			}

			#endregion Properties

			#region Methods (5)

			// Public Methods (5) 
			/// <summary>
			/// Creates the specified base path.
			/// </summary>
			/// <param name="basePath">The base path.</param>
			/// <param name="writeAccess">The write access.</param>
			public void Create(ElementPath basePath, IWriteAccess writeAccess)
			{
				if (writeAccess == null)
				{
					throw new ArgumentNullException("writeAccess");
				}
				writeAccess.CreateValue(PathFactory.Create(basePath, _id), _tag, _storageClass, _type);
			}

			/// <summary>
			/// Gets the type of the value.
			/// </summary>
			/// <param name="basePath">The base path.</param>
			/// <param name="readAccess">The read access.</param>
			/// <returns></returns>
			public Type GetValueType(ElementPath basePath, IReadAccess readAccess)
			{
				if (readAccess == null)
				{
					throw new ArgumentNullException("readAccess");
				}
				return readAccess.GetTypeInfo(PathFactory.Create(basePath, _id));
			}

			public bool IsDirty(ElementPath basePath, Predicate<ElementPath> checkWorkingCopyDirty)
			{
				// With no checker supplied the property counts as clean rather than throwing.
				if (checkWorkingCopyDirty == null)
				{
					return false;
				}
				return checkWorkingCopyDirty(PathFactory.Create(basePath, Id));
			}

			/// <summary>
			/// Reads the specified parameter.
			/// </summary>
			/// <param name="basePath">The base path.</param>
			/// <param name="readAccess">The read access.</param>
			/// <returns></returns>
			public object Read(ElementPath basePath, IReadAccess readAccess)
			{
				if (readAccess == null)
				{
					throw new ArgumentNullException("readAccess");
				}
				return readAccess.GetValue(PathFactory.Create(basePath, _id));
			}

			/// <summary>
			/// Writes the specified parameter.
			/// </summary>
			/// <param name="basePath">The base path.</param>
			/// <param name="value">The value.</param>
			/// <param name="writeAccess">The write access.</param>
			/// <param name="valueSource">Indicates the value source</param>
			public void Write(ElementPath basePath, object value, IWriteAccess writeAccess, ValueSource valueSource)
			{
				if (writeAccess == null)
				{
					throw new ArgumentNullException("writeAccess");
				}
				writeAccess.SetValue(PathFactory.Create(basePath, _id), value, valueSource);
			}

			#endregion Methods
		}

		#endregion Nested Classes
	}
}
