using System;
using System.Collections;
using System.Collections.Generic;

using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces.Base;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter
{
	/// <summary>
	/// Helper base class for parameter set definitions to simplify the creation of standard offline parameters.
	/// </summary>
	public abstract class OfflineParameterModel : ParameterModelCore, IVersionedDataset
	{
		#region Constructor

		/// <summary>
		/// Parameter model core cotr
		/// </summary>
		protected OfflineParameterModel() : this(new OfflineTypeContext()) { }

		/// <summary>
		/// Parameter model core cotr
		/// </summary>
		/// <param name="typeContext">Type context to be used</param>
		protected OfflineParameterModel(ITypeContext typeContext) : 
			this(typeContext, global::SydaRio.DtmManager.Parameter.Rules.ValueSource.Unspecified) { }

		/// <summary>
		/// Parameter model core cotr
		/// </summary>
		/// <param name="typeContext">Type context to be used</param>
		/// <param name="valueSource">The value source of the parameters</param>
		protected OfflineParameterModel(ITypeContext typeContext, Rules.ValueSource valueSource) : base(typeContext, valueSource) { }

		#endregion

		#region IVersionedDataset
		/// <summary>
		/// An implementing class can migrate its datase based on the given dataset format id
		/// </summary>
		/// <param name="datasetFormatId">The id of the dataset format</param>
		/// <remarks>This methode will be called for each separate dataset class that will be de-serialized from the database.
		/// In order to migrate a byte array datatype, you may use <see cref="ParameterModelCore.RegisterDynamicBinaryValueDiscriminator"/> inside 
		/// this method to manipulate the de-serialized byte array.</remarks>
		public virtual void MigrateDataset(Guid datasetFormatId)
		{

		}
		#endregion

		#region Standard parameter constructor methods

		/// <summary>
		/// Helper method to create an offline enumeration parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="entries">The set of <see cref="EnumerationEntry"/></param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public EnumerationOfflineParameter AddEnumParameter(
			string id, ResourceToken label, IEnumerable<EnumerationEntry> entries, EnumerationEntry value, ResourceToken unit, bool editable)
		{
			// The null check runs before AddParameter, so a missing default throws
			// ArgumentNullException and no parameter is registered under this id.
			if (value == null)
				throw new ArgumentNullException("value");

			EnumerationOfflineParameter par = AddParameter<EnumerationOfflineParameter>(id);
			// Copies the caller's sequence into a new list, so later changes to that collection do
			// not change the parameter's entries. entries must not be null, because the List
			// constructor throws ArgumentNullException for null.
			par.Entries = new List<EnumerationEntry>(entries);
			// Only the entry's Value becomes the default. Nothing here requires value to be one of
			// entries.
			par.DefaultValue = value.Value;

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline boolean parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public BoolOfflineParameter AddBoolParameter(
			string id, ResourceToken label, bool value, ResourceToken unit, bool editable)
		{
			BoolOfflineParameter par = AddParameter<BoolOfflineParameter>(id);
			par.DefaultValue = value;

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline integer parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public IntOfflineParameter AddIntParameter(
			string id, ResourceToken label, int value, ResourceToken unit, bool editable)
		{
			IntOfflineParameter par = AddParameter<IntOfflineParameter>(id);
			par.DefaultValue = value;
			// Min and max span the whole int range, so no bound applies beyond the type itself.
			// Callers who need a narrower range set MinimumValue and MaximumValue on the returned
			// parameter.
			par.MaximumValue = int.MaxValue;
			par.MinimumValue = int.MinValue;
			// "G" is the .NET general numeric format. For an int it prints plain digits with a
			// leading minus and no group separators, e.g. -1500 prints as "-1500".
			par.DisplayFormat = "G";

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline short parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public ShortOfflineParameter AddShortParameter(
			string id, ResourceToken label, short value, ResourceToken unit, bool editable)
		{
			ShortOfflineParameter par = AddParameter<ShortOfflineParameter>(id);
			par.DefaultValue = value;
			// Whole short range, -32,768 to 32,767.
			par.MaximumValue = short.MaxValue;
			par.MinimumValue = short.MinValue;
			par.DisplayFormat = "G";

			SetBaseProperties(par, label, unit, editable);

			return par;
		}
		
		/// <summary>
		/// Helper method to create an offline double parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public DoubleOfflineParameter AddDoubleParameter(
			string id, ResourceToken label, double value, ResourceToken unit, bool editable)
		{
			DoubleOfflineParameter par = AddParameter<DoubleOfflineParameter>(id);
			par.DefaultValue = value;
			// double.MinValue is the most negative finite double (about -1.8e308), not the
			// smallest positive one. The pair therefore covers every finite value, and the
			// infinities fall outside it.
			par.MaximumValue = double.MaxValue;
			par.MinimumValue = double.MinValue;
			// NaN is excluded even though the range above is otherwise unrestricted.
			par.AllowNaN = false;
			// Under .NET Framework, "G" on a double shows at most 15 significant digits, so 0.1 +
			// 0.2 displays as 0.3.
			par.DisplayFormat = "G";
			par.Precision = -1;

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline string parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public StringOfflineParameter AddStringParameter(
			string id, ResourceToken label, string value, ResourceToken unit, bool editable)
		{
			StringOfflineParameter par = AddParameter<StringOfflineParameter>(id);
			par.DefaultValue = value;
			// The bounds 0 to uint.MaxValue (4,294,967,295) are wider than any .NET string can be,
			// since string length is an int, so they never limit a value. The default itself is
			// not checked and may be null.
			par.MaximumLength = uint.MaxValue;
			par.MinimumLength = 0;

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline float parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public FloatOfflineParameter AddFloatParameter(
			string id, ResourceToken label, float value, ResourceToken unit, bool editable)
		{
			FloatOfflineParameter par = AddParameter<FloatOfflineParameter>(id);
			par.DefaultValue = value;
			// float.MinValue is the most negative finite float (about -3.4e38). As with double,
			// the pair spans all finite values.
			par.MaximumValue = float.MaxValue;
			par.MinimumValue = float.MinValue;
			par.AllowNaN = false;
			// Under .NET Framework, "G" on a float shows at most 7 significant digits, e.g. 1f / 3
			// displays as 0.3333333.
			par.DisplayFormat = "G";
			par.Precision = -1;

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline byte parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public ByteOfflineParameter AddByteParameter(
			string id, ResourceToken label, byte value, ResourceToken unit, bool editable)
		{
			ByteOfflineParameter par = AddParameter<ByteOfflineParameter>(id);
			par.DefaultValue = value;
			// Covers 0 to 255. Unlike the other integer helpers, this one assigns no
			// DisplayFormat, so the parameter keeps its initial one.
			par.MaximumValue = byte.MaxValue;
			par.MinimumValue = byte.MinValue;

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline long parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public LongOfflineParameter AddLongParameter(
			string id, ResourceToken label, long value, ResourceToken unit, bool editable)
		{
			LongOfflineParameter par = AddParameter<LongOfflineParameter>(id);
			par.DefaultValue = value;
			// Whole long range, -9,223,372,036,854,775,808 to 9,223,372,036,854,775,807.
			par.MaximumValue = long.MaxValue;
			par.MinimumValue = long.MinValue;
			par.DisplayFormat = "G";

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline UShort parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public UShortOfflineParameter AddUShortParameter(
			string id, ResourceToken label, ushort value, ResourceToken unit, bool editable)
		{
			UShortOfflineParameter par = AddParameter<UShortOfflineParameter>(id);
			par.DefaultValue = value;
			// 0 to 65,535. For unsigned types MinValue is 0, so negative input is outside the
			// range by definition.
			par.MaximumValue = ushort.MaxValue;
			par.MinimumValue = ushort.MinValue;
			par.DisplayFormat = "G";

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline UInt parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public UIntOfflineParameter AddUIntParameter(
			string id, ResourceToken label, uint value, ResourceToken unit, bool editable)
		{
			UIntOfflineParameter par = AddParameter<UIntOfflineParameter>(id);
			par.DefaultValue = value;
			// 0 to 4,294,967,295.
			par.MaximumValue = uint.MaxValue;
			par.MinimumValue = uint.MinValue;
			par.DisplayFormat = "G";

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline ULong parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public ULongOfflineParameter AddULongParameter(
			string id, ResourceToken label, ulong value, ResourceToken unit, bool editable)
		{
			ULongOfflineParameter par = AddParameter<ULongOfflineParameter>(id);
			par.DefaultValue = value;
			// 0 to 18,446,744,073,709,551,615.
			par.MaximumValue = ulong.MaxValue;
			par.MinimumValue = ulong.MinValue;
			par.DisplayFormat = "G";

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline DateTime parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public DateTimeOfflineParameter AddDateTimeParameter(
			string id, ResourceToken label, DateTime value, ResourceToken unit, bool editable)
		{
			DateTimeOfflineParameter par = AddParameter<DateTimeOfflineParameter>(id);
			par.DefaultValue = value;
			// Whole DateTime range. No DisplayFormat is set for dates.
			par.MaximumValue = DateTime.MaxValue;
			par.MinimumValue = DateTime.MinValue;

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline TimeSpan parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public TimeSpanOfflineParameter AddTimeSpanParameter(
			string id, ResourceToken label, TimeSpan value, ResourceToken unit, bool editable)
		{
			TimeSpanOfflineParameter par = AddParameter<TimeSpanOfflineParameter>(id);
			par.DefaultValue = value;
			// TimeSpan.MinValue is negative, so negative durations fit the range as well as
			// positive ones.
			par.MaximumValue = TimeSpan.MaxValue;
			par.MinimumValue = TimeSpan.MinValue;

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline byte array parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public BinaryByteArrayOfflineParameter AddBinaryByteArrayParameter(
			string id, ResourceToken label, byte[] value, ResourceToken unit, bool editable)
		{
			// Binary parameters get no range, length or format settings. The default is assigned
			// as given, and a null value is not rejected here.
			BinaryByteArrayOfflineParameter par = AddParameter<BinaryByteArrayOfflineParameter>(id);
			par.DefaultValue = value;

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Helper method to create an offline bit array parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <returns>The created parameter instance</returns>
		public BinaryBitArrayOfflineParameter AddBinaryBitArrayParameter(
			string id, ResourceToken label, BitArray value, ResourceToken unit, bool editable)
		{
			BinaryBitArrayOfflineParameter par = AddParameter<BinaryBitArrayOfflineParameter>(id);
			par.DefaultValue = value;

			SetBaseProperties(par, label, unit, editable);

			return par;
		}

		/// <summary>
		/// Takes IBaseProperties directly, so every offline parameter type passed in must implement
		/// it at compile time. Each new parameter gets the same starting state: valid, visible,
		/// active and with no validation error.
		/// </summary>
		private void SetBaseProperties(IBaseProperties parameter, ResourceToken label, ResourceToken unit, bool editable)
		{
			parameter.Unit = unit;
			parameter.Label = label;
			parameter.IsEditable = editable;
			// IsValid is set to true and ValidationError is cleared without running any
			// validation, so a new parameter counts as valid whatever its default is.
			parameter.IsValid = true;
			parameter.Description = C(string.Empty);
			parameter.ValidationError = null;
			parameter.Visible = true;
			parameter.Active = true;
		}
		#endregion
	}
}
