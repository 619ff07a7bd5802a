using System;
using System.Collections.Generic;
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.Parameter.Types
{
	/// <summary>
	/// Base for a selectable value with a display caption; Index orders it within its list.
	/// </summary>
	[Serializable]
	public abstract class DistinctValue
	{
		#region Constructors (1)

		/// <param name="index">The index.</param>
		/// <param name="caption">The caption.</param>
		protected DistinctValue(int index, ResourceToken caption)
		{
			Index = index;
			Caption = caption;
		}

		#endregion Constructors

		#region Properties (3)

		/// <summary>
		/// Gets the caption.
		/// </summary>
		/// <value>The caption.</value>
		public ResourceToken Caption { get; private set; }

		/// <summary>
		/// Gets the index.
		/// </summary>
		/// <value>The index.</value>
		public int Index { get; private set; }

		/// <summary>
		/// Gets or sets the tag.
		/// </summary>
		/// <value>The tag.</value>
		public object Tag { get; set; }

		#endregion Properties

		#region Methods (2)

		/// <summary>
		/// Determines whether the specified distinct value is equal to the current distinct value.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns>
		///   <c>true</c> if [compare to] [the specified other]; otherwise, <c>false</c>.
		/// </returns>
		public abstract bool CompareTo(DistinctValue other);

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns></returns>
		public abstract object GetValue();

		#endregion Methods
	}

	[Serializable]
	public class DistinctValue<TValueType> : DistinctValue
	{
		#region Constructors (1)

		/// <param name="index">The index.</param>
		/// <param name="value">The value.</param>
		/// <param name="caption">The caption.</param>
		public DistinctValue(int index, TValueType value, ResourceToken caption)
			: base(index, caption)
		{
			Value = value;
		}

		#endregion Constructors

		#region Properties (1)

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>The value.</value>
		public TValueType Value { get; private set; }

		#endregion Properties

		#region Methods (2)

		// Public Methods (2) 
		/// <summary>
		/// Determines whether the specified distinct value is equal to the current distinct value.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns>
		///   <c>true</c> if [compare to] [the specified other]; otherwise, <c>false</c>.
		/// </returns>
		public override bool CompareTo(DistinctValue other)
		{
			// Values of another generic type are never equal, even if the values themselves would
			// compare equal.
			if (!(other is DistinctValue<TValueType>))
			{
				return false;
			}

			var otherValue = (TValueType)other.GetValue();
			if (!EqualityComparer<TValueType>.Default.Equals(otherValue, Value))
			{
				return false;
			}

			// Captions must be the same ResourceToken instance; two equal but separate tokens make
			// the values unequal.
			if (!ReferenceEquals(other.Caption, Caption))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns></returns>
		public override object GetValue()
		{
			return Value;
		}

		#endregion Methods
	}
}
