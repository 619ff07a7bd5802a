/*
 * Abstract base for rules: subclasses decide which operations they handle in Matches, act on one
 * operation in Execute, and act on a whole data model for a given value source in ExecuteAll.
 */
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;

namespace SydaRio.DtmManager.Parameter.Rules
{
	public abstract class CommonRule : IRule
	{
		#region Fields (1)

		private bool _isEnabled;

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="CommonRule"/> class.
		/// </summary>
		protected CommonRule()
		{
		}

		#endregion Constructors

		#region Properties (3)

		public bool EnableRules { get; protected set; }

		public int Precedence { get; protected set; }

		protected bool IsEnabled
		{
			get { return _isEnabled; }
		}

		#endregion Properties

		#region Methods (4)

		public void Enable(bool enable)
		{
			// Enable changes only this flag, which subclasses read through IsEnabled; EnableRules
			// is a separate flag that only subclasses set.
			_isEnabled = enable;
		}

		public abstract void Execute(IOperation operation, IDataModel dataModel);

		public abstract bool Matches(IOperation operation);

		internal abstract void ExecuteAll(IDataModel dataModel, ValueSource valueSource);

		#endregion Methods
	}
}
