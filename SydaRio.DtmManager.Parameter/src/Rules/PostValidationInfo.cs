using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;

namespace SydaRio.DtmManager.Parameter.Rules
{
	/// <summary>
	/// Pairs a source parameter property with a target parameter and an action to run after
	/// validation, along with state passed to that action.
	/// </summary>
	internal class PostValidationInfo
	{
		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="PostValidationInfo"/> class.
		/// </summary>
		/// <param name="sourceParameterPath">The source parameter path.</param>
		/// <param name="sourcePropertyId">The source property id.</param>
		/// <param name="targetParameterPath">The target parameter path.</param>
        /// <param name="action">The post-validate action.</param>
        /// <param name="actionState">The action state.</param>
		public PostValidationInfo(ElementPath sourceParameterPath, ushort sourcePropertyId, ElementPath targetParameterPath, PostValidateAction action, object actionState)
		{
			// A new GUID string per instance gives each entry a unique id, even when two entries
			// share the same paths and action.
			Id = Guid.NewGuid().ToString();
			ActionState = actionState;
			Action = action;
			TargetParameterPath = targetParameterPath;
			SourcePropertyId = sourcePropertyId;
			SourceParameterPath = sourceParameterPath;
		}

		#endregion Constructors

		#region Properties (6)

		/// <summary>
		/// Gets the action.
		/// </summary>
		public PostValidateAction Action { get; private set; }

		/// <summary>
		/// Gets the action state.
		/// </summary>
		public object ActionState { get; private set; }

		/// <summary>
		/// Gets the id.
		/// </summary>
		public string Id { get; private set; }

		/// <summary>
		/// Gets the source parameter path.
		/// </summary>
		public ElementPath SourceParameterPath { get; private set; }

		/// <summary>
		/// Gets the source property id.
		/// </summary>
		public ushort SourcePropertyId { get; private set; }

		/// <summary>
		/// Gets the target parameter path.
		/// </summary>
		public ElementPath TargetParameterPath { get; private set; }

		#endregion Properties
	}
}
