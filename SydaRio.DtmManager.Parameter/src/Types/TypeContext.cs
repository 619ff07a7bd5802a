using System;
using System.Collections.Generic;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.ParameterAccess;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.Types
{
	/// <summary>
	/// Abstract base class for Type contexts. 
	/// </summary>
	public abstract class TypeContext : ITypeContext
	{
		/// <summary>
		/// Keyed by the name given at registration; RegisterTemplate and RegisterParameterType
		/// both use the assembly-qualified type name.
		/// </summary>
		private readonly Dictionary<string, IParameterTemplate> _templates;
		private bool _isInitialized;

		/// <summary>
		/// Registers the parameter types.
		/// </summary>
		protected abstract void RegisterParameterTypes();

		/// <summary>
		/// Initializes a new instance of the <see cref="TypeContext"/> class.
		/// </summary>
		protected TypeContext()
		{
			_templates = new Dictionary<string, IParameterTemplate>();
			_isInitialized = false;
		}

		/// <summary>
		/// Gets the template.
		/// </summary>
		/// <exception cref="System.ArgumentException">Can't find specified parameter template.</exception>
		/// <returns></returns>
		public IParameterTemplate GetTemplate(string parameterType)
		{
			IParameterTemplate template;
			if (TryGetTemplate(parameterType, out template))
			{
				return template;
			}
			throw new ArgumentException("Can't find specified parameter template.");
		}

		/// <summary>
		/// Tries to get parameter template.
		/// </summary>
		/// <param name="parameterType">The type.</param>
		/// <param name="parameterTemplate">The type template.</param>
		public bool TryGetTemplate(string parameterType, out IParameterTemplate parameterTemplate)
		{
			// Types are registered lazily on first use; this is not thread-safe, and two threads
			// could both register and hit the duplicate-key throw.
			if (!_isInitialized)
			{
				RegisterParameterTypes();
				_isInitialized = true;
			}

			// A null parameterType makes ContainsKey throw ArgumentNullException.
			if (_templates.ContainsKey(parameterType))
			{
				parameterTemplate = _templates[parameterType];
				return true;
			}

			parameterTemplate = null;
			return false;
		}

		/// <summary>
		/// Registers the template.
		/// </summary>
		/// <param name="parameterType">Type of the parameter.</param>
		/// <param name="parameterTemplate">The parameter template.</param>
		public void RegisterTemplate(Type parameterType, IParameterTemplate parameterTemplate)
		{
			if (parameterType == null)
			{
				throw new ArgumentNullException("parameterType");
			}

			if (parameterTemplate == null)
			{
				throw new ArgumentNullException("parameterTemplate");
			}

			// Keys by the assembly-qualified name, as RegisterParameterType does.
			string name = parameterType.AssemblyQualifiedName;
			if (_templates.ContainsKey(name))
			{
				// Each name can be registered only once; a second registration throws instead of
				// replacing.
				throw new ArgumentException("The specific parameter type already exists.", "parameterType");
			}
			_templates.Add(name, parameterTemplate);
		}

		#region ITypeContext Members

		public IParameter CreateParameter(string id, string parameterType, IDataModel dataModel, ValueSource valueSource)
		{
			if (!_isInitialized)
			{
				RegisterParameterTypes();
				_isInitialized = true;
			}

			var po = new ParameterOperations(dataModel);
			ElementPath basePath = po.GetParameterElement(id);

			// Throws ArgumentException when no template is registered under parameterType.
			return GetTemplate(parameterType).CreateParameter(basePath, dataModel, valueSource);
		}
		#endregion

		/// <summary>
		/// Registers the type of the parameter.
		/// </summary>
		/// <param name="parameterType">Type of the parameter.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		protected void RegisterParameterType(Type parameterType)
		{
			if (parameterType == null)
			{
				throw new ArgumentNullException("parameterType");
			}

			var template = CreateParameterTemplate(parameterType);
			// Initialize must run before the template is stored, so stored templates always have
			// their properties fixed.
			template.Initialize();
			// Add throws on a type registered twice under its assembly-qualified name.
			_templates.Add(template.Name, template);
		}

		/// <summary>
		/// Creates the parameter template.
		/// </summary>
		/// <param name="parameterType">Type of the parameter.</param>
		/// <returns>The parameter template.</returns>
		protected virtual IParameterTemplate CreateParameterTemplate(Type parameterType)
		{
			// Override to supply a template with extra properties, for instance one that overrides
			// CreateProperties.
			return new ParameterTemplate(parameterType);
		}
	}
}
