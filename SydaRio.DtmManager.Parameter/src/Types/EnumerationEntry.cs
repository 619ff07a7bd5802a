using System;
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.Parameter.Types
{
	/// <summary>
	/// One enumeration choice: an integer value paired with its caption, plus an optional free Tag.
	/// </summary>
	[Serializable]
	public class EnumerationEntry
	{
		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumerationEntry"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="caption">The caption.</param>
		public EnumerationEntry(int value, ResourceToken caption)
		{
			Value = value;
			Caption = caption;
		}

		#endregion Constructors

		#region Properties (3)

		/// <summary>
		/// Gets or sets the caption.
		/// </summary>
		/// <value>The caption.</value>
		public ResourceToken Caption { get; set; }

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>The value.</value>
		public int Value { get; private set; }

		/// <summary>
		/// Gets or sets the tag.
		/// </summary>
		/// <value>The tag.</value>
		public object Tag { get; set; }

		#endregion Properties
	}
}
