using System;
using System.Collections;
using System.Collections.Generic;

using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces.Base;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter
{
	/// <summary>
	/// Helper base class for protocol commands to simplify the creation of standard online parameters.
	/// </summary>
	public abstract class OnlineParameterModel : ParameterModelCore
	{
		#region Constructor

		/// <summary>
		/// Parameter model core cotr
		/// </summary>
		protected OnlineParameterModel() : 
			base(new OnlineTypeContext(), global::SydaRio.DtmManager.Parameter.Rules.ValueSource.Unspecified) { }

		/// <summary>
		/// Parameter model core cotr
		/// </summary>
		/// <param name="typeContext">Type context to be used</param>
		protected OnlineParameterModel(ITypeContext typeContext) : 
			this(typeContext, global::SydaRio.DtmManager.Parameter.Rules.ValueSource.Unspecified) { }

		/// <summary>
		/// Parameter model core cotr
		/// </summary>
		/// <param name="typeContext">Type context to be used</param>
		/// <param name="valueSource">The value source of the parameters</param>
		protected OnlineParameterModel(ITypeContext typeContext, Rules.ValueSource valueSource) : base(typeContext, valueSource) { }

		#endregion

		#region Standard parameter constructor methods

		/// <summary>
		/// Helper method to create an online enumeration parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="entries">The set of <see cref="EnumerationEntry"/></param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public EnumerationOnlineParameter AddEnumParameter(
			string id, ResourceToken label, IEnumerable<EnumerationEntry> entries, EnumerationEntry value, ResourceToken unit, 
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			// The null check runs before AddParameter, so a missing default throws
			// ArgumentNullException and no parameter is registered under this id.
			if (value == null)
				throw new ArgumentNullException("value");

			EnumerationOnlineParameter par = AddParameter<EnumerationOnlineParameter>(id);
			// Copies the caller's sequence into a new list, so later changes to that collection do
			// not alter the parameter's entries. A null entries throws ArgumentNullException from
			// the List constructor.
			par.Entries = new List<EnumerationEntry>(entries);
			// Only the entry's Value becomes the default. Nothing here requires value to appear
			// among entries.
			par.DefaultValue = value.Value;

			// All five flags reach the parameter only through this call. Which of them are applied
			// depends on the interfaces the parameter type implements.
			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}

		/// <summary>
		/// Helper method to create an online boolean parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public BoolOnlineParameter AddBoolParameter(
			string id, ResourceToken label, bool value, ResourceToken unit, 
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			BoolOnlineParameter par = AddParameter<BoolOnlineParameter>(id);
			par.DefaultValue = value;

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}

		/// <summary>
		/// Helper method to create an online integer parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public IntOnlineParameter AddIntParameter(
			string id, ResourceToken label, int value, ResourceToken unit, 
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			IntOnlineParameter par = AddParameter<IntOnlineParameter>(id);
			par.DefaultValue = value;
			// Min and max span the whole int range, so no bound applies beyond the type itself.
			// Narrower limits must be set on the returned parameter.
			par.MaximumValue = int.MaxValue;
			par.MinimumValue = int.MinValue;
			// "G" is the .NET general numeric format. For an int it prints plain digits with a
			// leading minus and no group separators, e.g. -1500 prints as "-1500".
			par.DisplayFormat = "G";

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}

		/// <summary>
		/// Helper method to create an online short parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public ShortOnlineParameter AddShortParameter(
			string id, ResourceToken label, short value, ResourceToken unit,
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			ShortOnlineParameter par = AddParameter<ShortOnlineParameter>(id);
			par.DefaultValue = value;
			// Whole short range, -32,768 to 32,767.
			par.MaximumValue = short.MaxValue;
			par.MinimumValue = short.MinValue;
			par.DisplayFormat = "G";

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}
		
		/// <summary>
		/// Helper method to create an online double parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public DoubleOnlineParameter AddDoubleParameter(
			string id, ResourceToken label, double value, ResourceToken unit, 
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			DoubleOnlineParameter par = AddParameter<DoubleOnlineParameter>(id);
			par.DefaultValue = value;
			// double.MinValue is the most negative finite double (about -1.8e308), not the
			// smallest positive one. Together with MaxValue it covers every finite value, and the
			// infinities fall outside.
			par.MaximumValue = double.MaxValue;
			par.MinimumValue = double.MinValue;
			// NaN is excluded even though the range above is otherwise unrestricted.
			par.AllowNaN = false;
			// Under .NET Framework, "G" on a double shows at most 15 significant digits, so 0.1 +
			// 0.2 displays as 0.3.
			par.DisplayFormat = "G";
			par.Precision = -1;

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}

		/// <summary>
		/// Helper method to create an online string parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public StringOnlineParameter AddStringParameter(
			string id, ResourceToken label, string value, ResourceToken unit,
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			StringOnlineParameter par = AddParameter<StringOnlineParameter>(id);
			par.DefaultValue = value;
			// The bounds 0 to uint.MaxValue (4,294,967,295) are wider than any .NET string can be,
			// since string length is an int, so they never limit a value. The default is not
			// checked and may be null.
			par.MaximumLength = uint.MaxValue;
			par.MinimumLength = 0;

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}

		/// <summary>
		/// Helper method to create an online float parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public FloatOnlineParameter AddFloatParameter(
			string id, ResourceToken label, float value, ResourceToken unit,
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			FloatOnlineParameter par = AddParameter<FloatOnlineParameter>(id);
			par.DefaultValue = value;
			// float.MinValue is the most negative finite float (about -3.4e38). The pair spans all
			// finite floats.
			par.MaximumValue = float.MaxValue;
			par.MinimumValue = float.MinValue;
			// NaN is excluded, as for double.
			par.AllowNaN = false;
			// Under .NET Framework, "G" on a float shows at most 7 significant digits, e.g. 1f / 3
			// displays as 0.3333333.
			par.DisplayFormat = "G";
			par.Precision = -1;

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}

		/// <summary>
		/// Helper method to create an online byte parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public ByteOnlineParameter AddByteParameter(
			string id, ResourceToken label, byte value, ResourceToken unit,
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			ByteOnlineParameter par = AddParameter<ByteOnlineParameter>(id);
			par.DefaultValue = value;
			// Covers 0 to 255. Unlike the other integer helpers, this one assigns no
			// DisplayFormat, so the parameter keeps its initial one.
			par.MaximumValue = byte.MaxValue;
			par.MinimumValue = byte.MinValue;

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}

		/// <summary>
		/// Helper method to create an online long parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public LongOnlineParameter AddLongParameter(
			string id, ResourceToken label, long value, ResourceToken unit,
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			LongOnlineParameter par = AddParameter<LongOnlineParameter>(id);
			par.DefaultValue = value;
			// Whole long range, -9,223,372,036,854,775,808 to 9,223,372,036,854,775,807.
			par.MaximumValue = long.MaxValue;
			par.MinimumValue = long.MinValue;
			par.DisplayFormat = "G";

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}

		/// <summary>
		/// Helper method to create an online UInt parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public UIntOnlineParameter AddUIntParameter(
			string id, ResourceToken label, uint value, ResourceToken unit,
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			UIntOnlineParameter par = AddParameter<UIntOnlineParameter>(id);
			par.DefaultValue = value;
			// 0 to 4,294,967,295. For unsigned types MinValue is 0, so negative input is outside
			// the range by definition.
			par.MaximumValue = uint.MaxValue;
			par.MinimumValue = uint.MinValue;
			par.DisplayFormat = "G";

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}

		/// <summary>
		/// Helper method to create an online UShort parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public UShortOnlineParameter AddUShortParameter(
			string id, ResourceToken label, ushort value, ResourceToken unit,
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			UShortOnlineParameter par = AddParameter<UShortOnlineParameter>(id);
			par.DefaultValue = value;
			// 0 to 65,535.
			par.MaximumValue = ushort.MaxValue;
			par.MinimumValue = ushort.MinValue;
			par.DisplayFormat = "G";

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}
		
		/// <summary>
		/// Helper method to create an online ULong parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public ULongOnlineParameter AddULongParameter(
			string id, ResourceToken label, ulong value, ResourceToken unit,
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			ULongOnlineParameter par = AddParameter<ULongOnlineParameter>(id);
			par.DefaultValue = value;
			// 0 to 18,446,744,073,709,551,615.
			par.MaximumValue = ulong.MaxValue;
			par.MinimumValue = ulong.MinValue;
			par.DisplayFormat = "G";

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}

		/// <summary>
		/// Helper method to create an online DateTime parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public DateTimeOnlineParameter AddDateTimeParameter(
			string id, ResourceToken label, DateTime value, ResourceToken unit,
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			DateTimeOnlineParameter par = AddParameter<DateTimeOnlineParameter>(id);
			par.DefaultValue = value;
			// Whole DateTime range. No DisplayFormat is set for dates.
			par.MaximumValue = DateTime.MaxValue;
			par.MinimumValue = DateTime.MinValue;

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}

		/// <summary>
		/// Helper method to create an online TimeSpan parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public TimeSpanOnlineParameter AddTimeSpanParameter(
			string id, ResourceToken label, TimeSpan value, ResourceToken unit,
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			TimeSpanOnlineParameter par = AddParameter<TimeSpanOnlineParameter>(id);
			par.DefaultValue = value;
			// TimeSpan.MinValue is negative, so negative durations fit the range as well as
			// positive ones.
			par.MaximumValue = TimeSpan.MaxValue;
			par.MinimumValue = TimeSpan.MinValue;

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}

		/// <summary>
		/// Helper method to create an online byte array parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public BinaryByteArrayOnlineParameter AddBinaryByteArrayParameter(
			string id, ResourceToken label, byte[] value, ResourceToken unit,
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			// Binary parameters get no range, length or format settings. The default is assigned
			// as given, and a null value is not rejected here.
			BinaryByteArrayOnlineParameter par = AddParameter<BinaryByteArrayOnlineParameter>(id);
			par.DefaultValue = value;

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}
		
		/// <summary>
		/// Helper method to create an online bit array parameter.
		/// Access to the created parameter is provided through the standard indexer.
		/// </summary>
		/// <param name="id">The unique id (max length 32 characters) of the parameter</param>
		/// <param name="label">The localized label of the parameter</param>
		/// <param name="value">The default value of the parameter</param>
		/// <param name="unit">The localized unit info of the parameter</param>
		/// <param name="editable">If true the parameter will be marked editable</param>
		/// <param name="readable">If true the parameter will be marked readable</param>
		/// <param name="writable">If true the parameter will be marked writable</param>
		/// <param name="insecure">If true the parameter will be marked insecure</param>
		/// <param name="isDynamic">If true the parameter will be marked dynamic</param>
		/// <returns>The created parameter instance</returns>
		public BinaryBitArrayOnlineParameter AddBinaryBitArrayParameter(
			string id, ResourceToken label, BitArray value, ResourceToken unit,
			bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
		{
			// Nothing fixes the bit count. The default BitArray may have any length, or be null.
			BinaryBitArrayOnlineParameter par = AddParameter<BinaryBitArrayOnlineParameter>(id);
			par.DefaultValue = value;

			SetBaseProperties(par, label, unit, editable, readable, writable, insecure, isDynamic);

			return par;
		}

		/// <summary>
		/// Takes the general IParameter and casts it, so a type that implements only one of
		/// IBaseProperties or IOnlineProperties receives just that half. A type that implements
		/// neither passes through unchanged and without error, and the label, unit and all flags
		/// are silently dropped. Unlike the offline model, Description is never assigned here.
		/// </summary>
		private void SetBaseProperties(
			IParameter parameter, ResourceToken label, ResourceToken unit, bool editable, 
			bool readable, bool writable, bool insecure, bool isDynamic)
		{
			// The as-cast yields null instead of throwing when the interface is missing, and that
			// null is what lets this block be skipped.
			IBaseProperties baseProp = parameter as IBaseProperties;
			if(baseProp != null)
            {
				baseProp.Unit = unit;
				baseProp.Label = label;
				// editable is kept apart from writable: one is set here, the other below, and
				// neither is derived from the other. A parameter can therefore be editable but not
				// writable, or writable but not editable.
				baseProp.IsEditable = editable;
				// IsValid is set to true and ValidationError is cleared without running any
				// validation, so a new parameter starts as valid whatever its default.
				baseProp.IsValid = true;
				baseProp.ValidationError = null;
				baseProp.Visible = true;
				baseProp.Active = true;
			}

			// This is a second, independent cast. These flags are applied even when the base block
			// above was skipped, and the reverse is also true.
			IOnlineProperties onlineProp = parameter as IOnlineProperties;
			if (onlineProp != null)
			{
				// readable and writable are taken exactly as passed. Both false is accepted, and
				// nothing ties them to insecure or isDynamic.
				onlineProp.IsReadable = readable;
				onlineProp.IsWriteable = writable;
				onlineProp.IsInsecure = insecure;
				onlineProp.IsDynamic = isDynamic;
				// ErrorInfo starts null, so a newly created parameter carries no error from an
				// earlier exchange.
				onlineProp.ErrorInfo = null;
			}
		}
		#endregion
	}
}
