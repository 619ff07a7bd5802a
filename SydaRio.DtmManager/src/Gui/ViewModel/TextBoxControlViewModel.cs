/*
 * Converts one parameter value between its typed serialized form and editable text for a text box,
 * with the conversion chosen by TextType. Update deserializes an incoming ParameterUiInfo, formats
 * it with CurrentCulture, records that culture in LastUpdateUsedCulture and passes the text to
 * UpdateValue. GetParameterValue goes the other way: it parses Value with CurrentCulture and
 * serializes the result into a fresh ParameterUiInfo. IsInvalidInput and AreValueEqual override
 * base hooks that check typed text and compare two texts of the current type. The _editing flag is
 * set by OnEditStarted and cleared by OnEditFinished, which lets OnControlDisconnected close an
 * edit that is still open, while byte and bit arrays go through the hex helpers at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    /// <summary>
    /// Text box that shows a parameter of the type given by TextType as culture-aware text and
    /// converts edited text back.
    /// </summary>
    public class TextBoxControlViewModel: TypedParameterControlViewModel<string>
    {
        /// <summary>
        /// Display texts for NaN and infinities; GetParameterValue and IsInvalidInput do not parse
        /// these back.
        /// </summary>
        private const string NanString = "-/-";
        private const string NegativeInfinityString = "<<<";
        private const string PositiveInfinityString = ">>>";
        /// <summary>
        /// Number of hex characters per byte, used as the substring width when hex text is parsed
        /// back into bytes.
        /// </summary>
        private const int OneByteHexStringLength = 2;
        /// <summary>
        /// Tolerances below which two float or double values count as equal.
        /// </summary>
        private const float FloatPrecision = 1e-06f;
		/// <summary>
		/// Near 1.0 neighbouring doubles are about 2.2e-16 apart, so for values of that size and
		/// larger only identical doubles fall under this bound.
		/// </summary>
		private const double DoublePrecision = 1e-16;

        /// <summary>
        /// Stays null until the first Update completes, and Update falls back to CurrentCulture
        /// while it is null.
        /// </summary>
        private CultureInfo _lastUpdateUsedCulture;
        /// <summary>
        /// True between OnEditStarted and OnEditFinished; OnControlDisconnected reads it to decide
        /// whether an edit must still be closed.
        /// </summary>
        private bool _editing;
        /// <summary>
        /// Holds the collection built by the last successful Update, or null when that update
        /// carried no suggestions.
        /// </summary>
        private IEnumerable _autoCompleteSuggestions;

        /// <summary>
        /// Empty id, Text type and empty initial text, with the edit-finished synchronization
        /// strategy that the shorter constructors use.
        /// </summary>
        public TextBoxControlViewModel()
            : this(string.Empty, TextBoxType.Text)
        {
        }

        public TextBoxControlViewModel(string id)
            : this(id, TextBoxType.Text)
        {
        }

        public TextBoxControlViewModel(string id, TextBoxType type)
            : this(id, string.Empty, type, SynchronizationStrategy.SynchronizeOnEditFinished)
        {
        }
  
        public TextBoxControlViewModel(string id, string value, TextBoxType type)
            : this(id, value, type, SynchronizationStrategy.SynchronizeOnEditFinished)
        {
        }

        public TextBoxControlViewModel(string id, TextBoxType type, SynchronizationStrategy synchronizationStrategy)
            : this(id, string.Empty, type, synchronizationStrategy)
        {
        }

        public TextBoxControlViewModel(string id, string value, TextBoxType type, SynchronizationStrategy synchronizationStrategy)
            : this(id, value, type, synchronizationStrategy, null)
        {  
        }

        /// <summary>
        /// Every other constructor ends here, passing a null resource provider unless one is given.
        /// </summary>
        public TextBoxControlViewModel(string id, string value, TextBoxType type, SynchronizationStrategy synchronizationStrategy, IResourceProvider resourceProvider)
            : base(synchronizationStrategy, resourceProvider)
        {
            Id = id;
            TextType = type;   
            
            // LastUpdateUsedCulture is still null here, so the first Double or Float Update parses
            // this initial text with CurrentCulture.
            UpdateValue(value);
        }  

        /// <summary>
        /// Fixed at construction and read by every conversion method to pick its branch.
        /// </summary>
        public TextBoxType TextType {
            get;
            private set;
        }

        /// <summary>
        /// Gets the culture which is used to format the last value received from DTM.
        /// </summary>
        public CultureInfo LastUpdateUsedCulture
        {
            get 
            { 
                return _lastUpdateUsedCulture; 
            }
            private set 
            { 
                SetProperty(ref _lastUpdateUsedCulture, value, "LastUpdateUsedCulture"); 
            }
        }

        /// <summary>
        /// Gets or sets the suggestions that are displayed in the autocomplete function.
        /// </summary>
        public IEnumerable AutoCompleteSuggestions
        {
            get 
            { 
                return _autoCompleteSuggestions; 
            }
            set 
            { 
                SetProperty(ref _autoCompleteSuggestions, value, "AutoCompleteSuggestions"); 
            }
        }

        /// <summary>
        /// Unreadable or unconvertible values are swallowed, leaving the displayed value and
        /// suggestions as they were.
        /// </summary>
        public override void Update(ParameterUiInfo parameterUiInfo)
        {
            // A null info returns before base.Update, so the base state is left untouched as well.
            if (parameterUiInfo == null)
            {
                return;
            }

            base.Update(parameterUiInfo);
            
            // Starts empty, so a TextType that no case handles ends up showing empty text.
            var newValue = string.Empty;
            // base.Update has already run when this try starts, so an exception here still leaves
            // the base updated while LastUpdateUsedCulture stays as it was.
            try
            {
                switch (TextType)
                {
                    case TextBoxType.Integer:
                        // Integral ToString with only a provider uses the general format, so no
                        // group separators appear, e.g. -1234 shows as "-1234".
                        newValue = parameterUiInfo.SerializedValue.Deserialize<int>().ToString(CurrentCulture);
                        break;
                    case TextBoxType.Short:
                        newValue = parameterUiInfo.SerializedValue.Deserialize<short>().ToString(CurrentCulture);
                        break;
                    case TextBoxType.Double:
                        var doubleValue = parameterUiInfo.SerializedValue.Deserialize<double>();
                        // NaN and the infinities get fixed placeholder texts rather than
                        // culture-dependent symbols.
                        if (Double.IsNaN(doubleValue))
                        {
                            newValue = NanString;
                        }
                        else if (Double.IsNegativeInfinity(doubleValue))
                        {
                            newValue = NegativeInfinityString;
                        }
                        else if (Double.IsPositiveInfinity(doubleValue))
                        {
                            newValue = PositiveInfinityString;
                        }
                        else if (!string.IsNullOrEmpty(Value) && Value != NanString && Value != NegativeInfinityString && Value != PositiveInfinityString)
                        {
                            // The current text was formatted with the culture of the last update,
                            // so it is parsed with that culture.
                            var usedCulture = LastUpdateUsedCulture ?? CurrentCulture;
                            // If the current text does not parse in that culture, this throws and
                            // the outer catch drops the whole update.
                            var convertedValue = Convert.ToDouble(Value, usedCulture);
                            // Keeps the text the user sees when the incoming number matches it,
                            // e.g. "1.50" stays "1.50" in en-US when 1.5 arrives, instead of being
                            // replaced by "1.5".
                            if (Math.Abs(convertedValue - doubleValue) < DoublePrecision)
                            {
                                // If the culture changed since then, the old value is reformatted
                                // in the current culture.
                                newValue = CurrentCulture.Equals(LastUpdateUsedCulture) ? Value : convertedValue.ToString("R", CurrentCulture);
                            }
                            else
                            {
                                // "R" gives round-trip text, so parsing it back yields the same
                                // double.
                                newValue = doubleValue.ToString("R", CurrentCulture);
                            }
                        }
                        else
                        {
                            newValue = doubleValue.ToString("R", CurrentCulture);
                        }
                        break;
                    case TextBoxType.Float:
                        // Follows the same steps as the Double branch, with single-precision
                        // parsing and FloatPrecision as the tolerance.
                        var floatValue = parameterUiInfo.SerializedValue.Deserialize<float>();
                        if (Single.IsNaN(floatValue))
                        {
                            newValue = NanString;
                        }
                        else if (Single.IsNegativeInfinity(floatValue))
                        {
                            newValue = NegativeInfinityString;
                        }
                        else if (Single.IsPositiveInfinity(floatValue))
                        {
                            newValue = PositiveInfinityString;
                        }
                        else if (!string.IsNullOrEmpty(Value) && Value != NanString && Value != NegativeInfinityString && Value != PositiveInfinityString)
                        {
                            // Uses the same culture fallback as the Double branch: the culture the
                            // current text was written in, or CurrentCulture before any update.
                            var usedCulture = LastUpdateUsedCulture ?? CurrentCulture;
                            var convertedValue = Convert.ToSingle(Value, usedCulture);
                            // The tolerance is absolute: near 0.001 small float noise is absorbed,
                            // while near 1000000, where floats are 0.0625 apart, only identical
                            // values count as equal.
                            if (Math.Abs(convertedValue - floatValue) < FloatPrecision)
                            {
                                newValue = CurrentCulture.Equals(LastUpdateUsedCulture) ? Value : convertedValue.ToString("R", CurrentCulture);
                            }
                            else
                            {
                                newValue = floatValue.ToString("R", CurrentCulture);
                            }
                        }
                        else
                        {
                            newValue = floatValue.ToString("R", CurrentCulture);
                        }
                        break;
                    case TextBoxType.Long:
                        // Long and the unsigned types below are formatted with the general format
                        // and CurrentCulture, just as Integer and Short are.
                        var longValue = parameterUiInfo.SerializedValue.Deserialize<long>();
                        newValue = longValue.ToString(CurrentCulture);
                        break;
                    case TextBoxType.Byte:
                        var byteValue = parameterUiInfo.SerializedValue.Deserialize<byte>();
                        newValue = byteValue.ToString(CurrentCulture);
                        break;
                    case TextBoxType.UInt16:
                        var uInt16Value = parameterUiInfo.SerializedValue.Deserialize<UInt16>();
                        newValue = uInt16Value.ToString(CurrentCulture);
                        break;
                    case TextBoxType.UInt32:
                        var uInt32Value = parameterUiInfo.SerializedValue.Deserialize<UInt32>();
                        newValue = uInt32Value.ToString(CurrentCulture);
                        break;
                    case TextBoxType.UInt64:
                        var uInt64Value = parameterUiInfo.SerializedValue.Deserialize<UInt64>();
                        newValue = uInt64Value.ToString(CurrentCulture);
                        break;
                    case TextBoxType.TimeSpan:
                        var timeSpanValue = parameterUiInfo.SerializedValue.Deserialize<TimeSpan>();
                        // TimeSpan uses invariant formatting here, while GetParameterValue parses
                        // it with the current culture.
                        newValue = timeSpanValue.ToString();
                        break;
                    case TextBoxType.ByteArray:
                        var byteArrayValues = parameterUiInfo.SerializedValue.Deserialize<byte[]>();
                        // Bytes become two uppercase hex digits each, e.g. {0x0A, 0xFF} shows as
                        // "0AFF".
                        newValue = CovertByteArrayToHexString(byteArrayValues, CurrentCulture);
                        break;
                    case TextBoxType.BitArray:
                        // The bits are packed into bytes first, so bit 0 is the lowest bit of the
                        // first hex pair; e.g. 9 bits with only bit 8 set give {0x00, 0x01} and
                        // show as "0001".
                        var bitArrayValues = parameterUiInfo.SerializedValue.Deserialize<BitArray>();
                        newValue = CovertByteArrayToHexString(ConvertBitArrayToByteArray(bitArrayValues), CurrentCulture);
                        break;
                    case TextBoxType.DateTime:
                        var dateTimeValue = parameterUiInfo.SerializedValue.Deserialize<DateTime>();
                        // DisplayFormat is not declared in this class; GetParameterValue reads the
                        // text back with DateTime.Parse and CurrentCulture, not with this exact
                        // pattern.
                        newValue = dateTimeValue.ToString(DisplayFormat, CurrentCulture);
                        break;
                    case TextBoxType.Text:
                        // String.ToString with a provider returns the same string; a null
                        // deserialized string throws here, and the catch then leaves the view
                        // unchanged.
                        newValue = parameterUiInfo.SerializedValue.Deserialize<String>().ToString(CurrentCulture);
                        break;
                    // Shows the caption of the entry with an equal serialized value; the last
                    // match wins and no match gives an empty text.
                    case TextBoxType.DistinctValue:
                        newValue = string.Empty;

                        // Null DistinctValues leaves the text empty, as does a list with no
                        // matching entry.
                        if (parameterUiInfo.DistinctValues != null)
                        {
                           foreach (var distinctValueUiInfo in parameterUiInfo.DistinctValues)
                            {
                                if (distinctValueUiInfo.SerializedValue == parameterUiInfo.SerializedValue)
                                {
                                    newValue = distinctValueUiInfo.Caption;
                                }
                            }
                        }

                        break;
                }

                // Recorded before UpdateValue so the next update knows which culture the text was
                // written in.
                LastUpdateUsedCulture = CurrentCulture;
                UpdateValue(newValue);

                if (parameterUiInfo.AutoCompleteSuggestions != null)
                {
                    // The suggestions are copied into a new ObservableCollection, so the view
                    // holds its own list rather than the one passed in with the info.
                    AutoCompleteSuggestions = new ObservableCollection<string>(parameterUiInfo.AutoCompleteSuggestions);
                }
                else
                {
                    AutoCompleteSuggestions = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// On a conversion failure the returned info holds no serialized value instead of throwing.
        /// </summary>
        public override ParameterUiInfo GetParameterValue() 
        {
            // A new info is built on every call, and its SerializedValue is filled only when the
            // conversion below succeeds.
            var parameterUIInfo = new ParameterUiInfo();

            try
            {
                switch (TextType)
                {
                    case TextBoxType.Integer:
                        // Convert.ToInt32 turns a null string into 0, while empty or non-numeric
                        // text throws and leaves the info without a value.
                        var intValue = Convert.ToInt32(Value, CurrentCulture);
                        parameterUIInfo.SerializedValue.Serialize(intValue);
                        break;
                    case TextBoxType.Short:
                        var shortValue = Convert.ToInt16(Value, CurrentCulture);
                        parameterUIInfo.SerializedValue.Serialize(shortValue);
                        break;
                    case TextBoxType.Double:
                        var doubleValue = Convert.ToDouble(Value, CurrentCulture);
                        parameterUIInfo.SerializedValue.Serialize(doubleValue);
                        break;
                    case TextBoxType.Float:
                        var floatValue = Convert.ToSingle(Value, CurrentCulture);
                        parameterUIInfo.SerializedValue.Serialize(floatValue);
                        break;
                    case TextBoxType.Long:
                        var longValue = Convert.ToInt64(Value, CurrentCulture);
                        parameterUIInfo.SerializedValue.Serialize(longValue);
                        break;
                    case TextBoxType.Byte:
                        // Out-of-range text such as "256" throws OverflowException, which the
                        // catch below absorbs.
                        var byteValue = Convert.ToByte(Value, CurrentCulture);
                        parameterUIInfo.SerializedValue.Serialize(byteValue);
                        break;
                    case TextBoxType.UInt16:
                        var uInt16Value = Convert.ToUInt16(Value, CurrentCulture);
                        parameterUIInfo.SerializedValue.Serialize(uInt16Value);
                        break;
                    case TextBoxType.UInt32:
                        var uInt32Value = Convert.ToUInt32(Value, CurrentCulture);
                        parameterUIInfo.SerializedValue.Serialize(uInt32Value);
                        break;
                    case TextBoxType.UInt64:
                        var uInt64Value = Convert.ToUInt64(Value, CurrentCulture);
                        parameterUIInfo.SerializedValue.Serialize(uInt64Value);
                        break;
                    case TextBoxType.TimeSpan:
                        // Reads back text in the form Update writes, e.g. "01:30:00" for ninety
                        // minutes.
                        var timeSpanValue = TimeSpan.Parse(Value);
                        parameterUIInfo.SerializedValue.Serialize(timeSpanValue);
                        break;
                    case TextBoxType.ByteArray:
                        var byteArrayValues = ConvertHexStringToByteArray(Value, CurrentCulture);
                        parameterUIInfo.SerializedValue.Serialize(byteArrayValues);
                        break;
                    case TextBoxType.BitArray:
                        var data = ConvertHexStringToByteArray(Value, CurrentCulture);
                        // A BitArray built from bytes has 8 bits per byte, so its Count is always
                        // a multiple of 8; "0001" gives 16 bits with only bit 8 set.
                        var bitArray = new BitArray(data);
                        parameterUIInfo.SerializedValue.Serialize(bitArray);
                        break;
                    case TextBoxType.DateTime:
                        var dateTimeValues = DateTime.Parse(Value, CurrentCulture);
                        parameterUIInfo.SerializedValue.Serialize(dateTimeValues);
                        break;
                    // Text and distinct values are sent back as the raw text.
                    default:
                        parameterUIInfo.SerializedValue.Serialize(Value);
                        break;
                }
            }
            catch (Exception)
            {
            }

            return parameterUIInfo;
        }       

        /// <summary>
        /// ByteArray and BitArray have no TryParse, so their conversion is attempted and any
        /// exception marks the input invalid.
        /// </summary>
        protected override bool IsInvalidInput(string value)
        {
            try
            {
                switch (TextType)
                {
                    case TextBoxType.Short:
                        short newShortValue;
                        // NumberStyles.Integer is the same style Convert.ToInt16 and the other
                        // integral conversions use in GetParameterValue, so text accepted here
                        // converts there too.
                        return !short.TryParse(value, NumberStyles.Integer, CurrentCulture, out newShortValue);
                    case TextBoxType.Integer:
                        int newIntValue;
                        return !int.TryParse(value, NumberStyles.Integer, CurrentCulture, out newIntValue);
                    case TextBoxType.Double:
                        double newDoubleValue;
                        // NumberStyles.Float allows a sign, a decimal point and an exponent but no
                        // group separators, so "1,234.5" in en-US counts as invalid here.
                        return !double.TryParse(value, NumberStyles.Float, CurrentCulture, out newDoubleValue);
                    case TextBoxType.Float:
                        float newFloatValue;
                        return !float.TryParse(value, NumberStyles.Float, CurrentCulture, out newFloatValue);
                    case TextBoxType.Long:
                        long newLongValue;
                        return !long.TryParse(value, NumberStyles.Integer, CurrentCulture, out newLongValue);
                    case TextBoxType.Byte:
                        byte newByteValue;
                        return !byte.TryParse(value, NumberStyles.Integer, CurrentCulture, out newByteValue);
                    case TextBoxType.UInt16:
                        UInt16 newUInt16Value;
                        return !UInt16.TryParse(value, NumberStyles.Integer, CurrentCulture, out newUInt16Value);
                    case TextBoxType.UInt32:
                        UInt32 newUInt32Value;
                        return !UInt32.TryParse(value, NumberStyles.Integer, CurrentCulture, out newUInt32Value);
                    case TextBoxType.UInt64:
                        UInt64 newUInt64Value;
                        return !UInt64.TryParse(value, NumberStyles.Integer, CurrentCulture, out newUInt64Value);
                    case TextBoxType.TimeSpan:
                        TimeSpan newTimeSpanValue;
                        // Parsed with CurrentCulture, so culture-specific TimeSpan text is
                        // accepted here as well as the invariant form.
                        return !TimeSpan.TryParse(value, CurrentCulture, out newTimeSpanValue);
                    case TextBoxType.ByteArray:
                        // The result is discarded; only whether the conversion throws matters,
                        // e.g. "ABC" (odd length) or "ZZ" (not hex) both throw.
                        ConvertHexStringToByteArray(value, CurrentCulture);
                        break;
                    case TextBoxType.BitArray:
                        // Builds the BitArray as GetParameterValue does, so input that converts
                        // here also converts there.
                        new BitArray(ConvertHexStringToByteArray(value, CurrentCulture));
                        break;
                    case TextBoxType.DateTime:
                        DateTime newDateTimeValue;
                        return !DateTime.TryParse(value, CurrentCulture, DateTimeStyles.None, out newDateTimeValue);
                }
            }
            catch (Exception)
            {
                return true;
            }

            // Reached after a successful ByteArray or BitArray conversion and for Text and
            // DistinctValue, which accept any text.
            return false;
        }

        /// <summary>
        /// Only Double and Float compare within tolerance; all other types, and unparsable text,
        /// report not equal.
        /// </summary>
        protected override bool AreValueEqual(string oldValue, string newValue)
        {
            var isEqual = false;

            try
            {
                // "1,5" and "1,50" in de-DE both parse to 1.5, so they count as equal even though
                // the strings differ.
                if (TextType == TextBoxType.Double)
                {
                    var oldDoubleValue = Convert.ToDouble(oldValue, CurrentCulture);
                    var newDoubleValue = Convert.ToDouble(newValue, CurrentCulture);
                    if (Math.Abs(oldDoubleValue - newDoubleValue) < DoublePrecision)
                    {
                        isEqual = true;
                    }
                }
                else if (TextType == TextBoxType.Float)
                {
                    var oldFloatValue = Convert.ToSingle(oldValue, CurrentCulture);
                    var newFloatValue = Convert.ToSingle(newValue, CurrentCulture);
                    // e.g. "0.1000001" and "0.1" differ by about 1.2e-7 as floats, which is under
                    // 1e-06, so they count as equal.
                    if (Math.Abs(oldFloatValue - newFloatValue) < FloatPrecision)
                    {
                        isEqual = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Stays false for every other type, even when both strings are identical, and whenever
            // either text fails to parse.
            return isEqual;
        }
        
        protected override void OnEditStarted()
        {
            // Set before the base call, mirroring OnEditFinished, so the flag already shows an
            // open edit while the base handles the start.
            _editing = true;
            base.OnEditStarted();
        }

        /// <summary>
        /// The flag is cleared after the base call so a disconnect during it still sees an active
        /// edit.
        /// </summary>
        protected override void OnEditFinished()
        {
            base.OnEditFinished();
            _editing = false;
        }

        /// <summary>
        /// A control disconnected mid-edit finishes the edit so it is not left pending.
        /// </summary>
        public override void OnControlDisconnected()
        {
            base.OnControlDisconnected();

            // OnEditFinished clears the flag, so a second disconnect does not finish the same edit
            // twice.
            if (_editing)
            {
                OnEditFinished();
            }
        }

        /// <summary>
        /// Produces two uppercase hex digits per byte in order; an empty sequence gives an empty
        /// string.
        /// </summary>
        private static string CovertByteArrayToHexString(IEnumerable<byte> values, IFormatProvider provider)
        {
            var stringBuilder = new StringBuilder();

            foreach (var value in values)
            {
                // "X2" pads to two digits, so 0x0A becomes "0A" and not "A", which keeps every
                // byte at the width the parser expects.
                stringBuilder.Append(value.ToString("X2", provider));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Accepts even-length text only and parses two characters per byte, e.g. "0AFF" gives
        /// {0x0A, 0xFF}; non-hex characters make Byte.Parse throw.
        /// </summary>
        private static byte[] ConvertHexStringToByteArray(string hexString, IFormatProvider provider)
        {
            // An odd length is rejected up front so the two-character slices below never run past
            // the end of the text.
            if (!IsValidHexString(hexString))
            {
                throw new ArgumentException(string.Format(provider, "Invalid hex string."), "hexString");
            }

            var byteArray = new List<byte>();
            var length = hexString.Length;
            // Steps two characters at a time; an empty string skips the loop and yields an empty
            // array.
            for (var index = 0; index < length; index += 2)
            {
                // Each slice of two characters becomes one byte, e.g. "FF" gives 255.
                byte result = Byte.Parse(hexString.Substring(index, OneByteHexStringLength), NumberStyles.HexNumber, provider);
                byteArray.Add(result);
            }

            return byteArray.ToArray();
        }

        private static byte[] ConvertBitArrayToByteArray(BitArray bitArray)
        {
            // Rounds up to whole bytes, e.g. 9 bits need 2 bytes.
            var byteArray = new byte[(bitArray.Count + 7) / 8];
            // BitArray.CopyTo puts bit i into byte i / 8 at bit position i % 8; unused high bits
            // of the last byte stay zero from the new array.
            bitArray.CopyTo(byteArray, 0);
            return byteArray;
        }

        /// <summary>
        /// Checks only for an even length, not for hex characters.
        /// </summary>
        private static bool IsValidHexString(string hexString)
        {
            var modulo = 0;
            // Only the remainder of length divided by 2 is used, e.g. "ABC" leaves 1 and is
            // rejected, while "0AFF" leaves 0.
            Math.DivRem(hexString.Length, 2, out modulo);   

            if (modulo != 0)
            {
                return false;
            }

            return true;
        }
    }
}
