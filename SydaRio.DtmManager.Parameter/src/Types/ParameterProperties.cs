namespace SydaRio.DtmManager.Parameter.Types
{
	/// <summary>
	/// Provides common property identifiers.
	/// </summary>
	public class PropertyIds
	{
		// In parameter interface, PropertyIdAttribute is mandatory.

		/// <summary>
		/// Reserved for all properties.
		/// </summary>
		public const ushort All = 0x0000;

		/// <summary>
		/// Reserved for id property.
		/// </summary>
		public const ushort Id = 0x0001;

		/// <summary>
		/// Reserved for label property.
		/// </summary>
		public const ushort Label = 0x0002;

		/// <summary>
		/// Reserved for unit property.
		/// </summary>
		public const ushort Unit = 0x0003;

		/// <summary>
		/// Reserved for description property.
		/// </summary>
		public const ushort Description = 0x0004;

		/// <summary>
		/// Reserved for isValid property
		/// </summary>
		public const ushort IsValid = 0x0005;

		/// <summary>
		/// Reserved for isInsecure property.
		/// </summary>
		public const ushort IsInsecure = 0x0006;

		/// <summary>
		/// Reserved for visible property.
		/// </summary>
		public const ushort Visible = 0x0007;

		/// <summary>
		/// Reserved for isEditable property.
		/// </summary>
		public const ushort IsEditable = 0x0008;

		/// <summary>
		/// Reserved for isReadOnly property.
		/// </summary>
		public const ushort IsReadOnly = 0x0009;

		/// <summary>
		/// Reserved for isReadable property.
		/// </summary>
		public const ushort IsReadable = 0x000A;

		/// <summary>
		/// Reserved for isWriteable property.
		/// </summary>
		public const ushort IsWriteable = 0x000B;

		/// <summary>
		/// Reserved for isDynamic property.
		/// </summary>
		public const ushort IsDynamic = 0x000C;

		/// <summary>
		/// Reserved for validationError property.
		/// </summary>
		public const ushort ValidationError = 0x000D;

		/// <summary>
		/// Reserved for errorInfo property.
		/// </summary>
		public const ushort ErrorInfo = 0x000E;

		/// <summary>
		/// Reserved for maximumLength property.
		/// </summary>
		public const ushort MaximumLength = 0x000F;

		/// <summary>
		/// Reserved for minimumLength property.
		/// </summary>
		public const ushort MinimumLength = 0x0010;

		/// <summary>
		/// Reserved for value property.
		/// </summary>
		public const ushort Value = 0x0011;

		/// <summary>
		/// Reserved for maximumValue property.
		/// </summary>
		public const ushort MaximumValue = 0x0012;

		/// <summary>
		/// Reserved for minimumValue property.
		/// </summary>
		public const ushort MinimumValue = 0x0013;

		/// <summary>
		/// Reserved for entries property.
		/// </summary>
		public const ushort Entries = 0x0014;

		/// <summary>
		/// Reserved for defaultValue property.
		/// </summary>
		public const ushort DefaultValue = 0x0015;

		/// <summary>
		/// Reserved for distinctValues property.
		/// </summary>
		public const ushort DistinctValues = 0x0016;

		/// <summary>
		/// Reserved for displayFormat property.
		/// </summary>
		public const ushort DisplayFormat = 0x0017;

		/// <summary>
		/// Reserved for editFormat property.
		/// </summary>
		public const ushort EditFormat = 0x0018;

		/// <summary>
		/// Reserved for allowNaN property.
		/// </summary>
		public const ushort AllowNaN = 0x0019;

		/// <summary>
		/// Reserved for allowNegativeInfinity property.
		/// </summary>
		public const ushort AllowNegativeInfinity = 0x001A;

		/// <summary>
		/// Reserved for allowPositiveInfinity property.
		/// </summary>
		public const ushort AllowPositiveInfinity = 0x001B;

		/// <summary>
		/// Reserved for precision property.
		/// </summary>
		public const ushort Precision = 0x001C;

		/// <summary>
		/// Reserved for active property
		/// </summary>
		public const ushort Active = 0x001D;

		/// <summary>
		/// Reserved for LabelForTrue propertie
		/// </summary>
		public const ushort LabelForTrue = 0x001E;

		/// <summary>
		/// Reserved for LabelForFalse propertie
		/// </summary>
		public const ushort LabelForFalse = 0x001F;

		/// <summary>
		/// Reserved (INTERNAL) for state property.
		/// </summary>
		public const ushort State = 0x0020;

		/// <summary>
		/// Minimum internal property id.
		/// </summary>
		internal const ushort MinimumInternalProperty = 0x0200;

		/// <summary>
		/// Maximum internal property id.
		/// </summary>
		internal const ushort MaximumInternalProperty = 0x02FF;

		/// <summary>
		/// Denotes the minumum property id for a custom property.
		/// </summary>
		public const ushort MinimumCustomProperty = 0x0400;

		/// <summary>
		/// Reserved for isConnected property; the rules skip a parameter whose value is false.
		/// </summary>
		public const ushort IsConnected = 0x0040;

		/// <summary>
		/// Reserved for validResult property, written by post-validation.
		/// </summary>
		public const ushort ValidResult = 0x0041;

		/// <summary>
		/// Reserved for validInternalResult property, written by post-validation.
		/// </summary>
		public const ushort ValidInternalResult = 0x0042;

		/// <summary>
		/// Private so the class is only a holder of constants and cannot be instantiated.
		/// </summary>
		private PropertyIds()
		{
		}

		/// <summary>
		/// Reserved for parameterIdentification property.
		/// </summary>
		public const ushort ParameterIdentification = 0x0021;

		/// <summary>
		/// Reserved for isChangingLocked property.
		/// </summary>
		public const ushort IsChangingLocked = 0x0022;

		/// <summary>
		/// Reserved for isMemoryChangingLocked property.
		/// </summary>
		public const ushort IsMemoryChangingLocked = 0x0023;

		/// <summary>
		/// Reserved for isCalculationChangingLocked property.
		/// </summary>
		public const ushort IsCalculationChangingLocked = 0x0024;

		/// <summary>
		/// Reserved for isResetable property.
		/// </summary>
		public const ushort IsResetable = 0x0025;

		/// <summary>
		/// Reserved for language property.
		/// </summary>
		public const ushort Language = 0x0026;

		/// <summary>
		/// Reserved for isValueArrayAllowed property.
		/// </summary>
		public const ushort IsValueArrayAllowed = 0x0027;
	}

	/// <summary>
	/// Provides common internal property identifiers.
	/// </summary>
	internal class InternalPropertyIds
	{
		/// <summary>
		/// Falls inside the internal range 0x0200 to 0x02FF, so it cannot collide with the standard
		/// ids or with custom ids from 0x0400.
		/// </summary>
		public const ushort ParameterInternalState = 0x0201;
	}
}
