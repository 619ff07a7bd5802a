using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SydaRio.DtmManager.Communication.Hart
{
    /// <summary>
    /// Provide static convert function between hart data and dotNet data. 
    /// </summary>
    /// <remarks>
    /// Multiple-byte order is big-endian.
    /// </remarks>
    public static class HartBusMappingConverters
    {
        /// <summary>
        /// The Windows code page number for ISO-8859-1.
        /// </summary>
        private const int ISO_LATIN_1 = 28591;
        /// <summary>
        /// Each packed-ASCII character takes 6 bits, so 4 characters fill 3 bytes.
        /// </summary>
        private const int BitCountOfPackAscii = 6;
        
        /// <summary>
        /// Gets the date bytes.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>Converted bytes</returns>
        public static byte[] GetDateBytes(object value, int bitLength)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (!(value is DateTime))
            {
                throw new ArgumentException("Value must be a DateTime type.", "value");
            }

            if (bitLength != 3 * 8)
            {
                throw new ArgumentException("Length of a Date format argument must be 24 bits.", "bitLength");
            }

            DateTime date = (DateTime)value;
                     
            // The wire format stores the year as an offset from 1900 in one byte, so only 1900 + 0
            // to 1900 + 255 fit.
            if ((date.Year < 1900) || (date.Year > 2155))
            {
                throw new ArgumentOutOfRangeException("value", "Year out of range.");
            }

            // Byte order is day, month, year offset. ExtractDate reads it back in the same order.
            return new byte[] { 
                (byte)(date.Day), 
                (byte)(date.Month), 
                (byte)(date.Year - 1900) 
            };
        }

        /// <summary>
        /// Gets the time bytes.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>Converted bytes</returns>
        public static byte[] GetTimeBytes(object value, int bitLength)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (!(value is TimeSpan))
            {
                throw new ArgumentException("Value must be a TimeSpan type.", "value");
            }

            TimeSpan time = (TimeSpan)value;
            // Negative spans are rejected because the encoding is unsigned.
            if (time.Ticks < 0)
            {
                throw new ArgumentOutOfRangeException("value", value, "Ticks must not be negative.");
            }

            // The wire unit is 1/32 millisecond, rounded half up. Example: 1 second = 1000 ms,
            // which is 32000 units.
            long rawTime = (long)(time.Ticks * 32.0 / TimeSpan.TicksPerMillisecond + 0.5);
            if (rawTime > uint.MaxValue)
            {
                throw new ArgumentOutOfRangeException("value", value, "Exceeds limit");
            }

            // If bitLength is shorter than 4 bytes, the upper bytes of rawTime are dropped without
            // an error.
            return HartBusMappingConverters.GetUnsignedIntegerBytes((uint)rawTime, bitLength);
        }

        /// <summary>
        /// Gets the bytes of a string encoded in ISO Latin 1 encoding.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>Converted bytes</returns>
        public static byte[] GetLatin1Bytes(object value, int bitLength)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (!(value is string))
            {
                throw new ArgumentException("Value must be a string type.", "value");
            }

            byte[] dataArray = Encoding.GetEncoding(ISO_LATIN_1).GetBytes((string)value);
            
            // bitLength is rounded up to whole bytes. Example: 20 bits become 3 bytes.
            int byteLength = bitLength / 8;
            if (bitLength % 8 > 0)
            {
                byteLength++;
            }

            if (byteLength < dataArray.Length)
            {
                throw new FormatException("The string is too long for the specified bitLength.");
            }

            // A shorter string is padded with zero bytes. ExtractLatin1 stops at the first zero,
            // so the padding is removed again on the way back.
            if (byteLength > dataArray.Length)
            {
                dataArray = dataArray.Concat(new byte[byteLength - dataArray.Length]).ToArray();
            }

            return dataArray;
        }

        /// <summary>
        /// Gets the packed ascii bytes.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>Converted bytes</returns>
        public static byte[] GetPackedAsciiBytes(object value, int bitLength)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (!(value is string))
            {
                throw new ArgumentException("Value must be a string type.", "value");
            }

            // bitLength must be a multiple of 24. Example: 48 bits give 8 characters packed into 6
            // bytes.
            int packAsciiCount = bitLength / HartBusMappingConverters.BitCountOfPackAscii;
            if ((packAsciiCount % 4 != 0) || (bitLength % HartBusMappingConverters.BitCountOfPackAscii != 0))
            {
                throw new ArgumentException("Invalid bitLength, the bitLength should be multiple of 6.", "bitLength");
            }

            // Upper-casing comes first because lower-case letters fall outside the 0x20 to 0x5F
            // range that ConvertToCharArray accepts.
            string originalValue = ((string)value).ToUpper(CultureInfo.InvariantCulture);
            if (originalValue.Length > packAsciiCount)
            {
                throw new ArgumentException("The string is too long for the specified bitLength.", "value");
            }

            // Short strings are padded with spaces. ExtractPackedAscii trims trailing spaces, so
            // padding does not survive a round trip, but spaces the caller added at the end are
            // lost too.
            string paddedString = HartBusMappingConverters.PadWithSpace(originalValue, packAsciiCount);
            char[] charValue = HartBusMappingConverters.ConvertToCharArray(paddedString);
            int[] intValue = HartBusMappingConverters.ConvertLeastSignificantSixBitsOfEachCharToIntValue(charValue);

            return HartBusMappingConverters.PackEachFourIntValuesIntoThreeBytes(intValue);
        }

        /// <summary>
        /// Gets the unsigned integer bytes.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>Converted bytes</returns>
        public static byte[] GetUnsignedIntegerBytes(object value, int bitLength)
        {
            // A null or signed value ends in the ArgumentException below.
            byte[] bytesOfUInt;

            if (value is ulong)
            {
                bytesOfUInt = BitConverter.GetBytes((ulong)value);
            }
            else if (value is uint)
            {
                bytesOfUInt = BitConverter.GetBytes((uint)value);
            }
            else if (value is ushort)
            {
                bytesOfUInt = BitConverter.GetBytes((ushort)value);
            }
            else if (value is byte)
            {
                // A byte is widened to ushort so that BitConverter.GetBytes produces 2 bytes.
                bytesOfUInt = BitConverter.GetBytes((ushort)((byte)value));
            }
            else
            {
                throw new ArgumentException("value must be a ulong, uint, ushort or byte type.", "value");
            }

            int byteLength = bitLength / 8;
            if (bitLength % 8 > 0)
            {
                byteLength++;
            }

            byte[] resultBytes = new byte[byteLength];

            // Bytes are copied low byte first. A short bitLength keeps only the low bytes and
            // drops the rest without an error; extra bytes are zero.
            for (int i = 0; i < byteLength; i++)
            {
                if (i < bytesOfUInt.Length)
                {
                    resultBytes[i] = bytesOfUInt[i];
                }
                else
                {
                    resultBytes[i] = 0x00;
                }
            }

            // Reversing the little-endian bytes gives the big-endian order used on the wire.
            return BitOperations.Swap(resultBytes);
        }

		/// <summary>
		/// Extract bit value.
		/// </summary>
		/// <param name="value">The value as bool.</param>
		/// <param name="bitLength">Length of the bit.</param>
		/// <returns></returns>
		public static byte[] GetBitBytes(object value, int bitLength)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			
			if (!(value is bool))
			{
                throw new ArgumentException("Argument 'value' must be a float type.", "value");
			}

			if (bitLength != 1)
			{
				throw new ArgumentException("Argument 'bitLength' must be 1 for bool types", "bitLength");
			}

			// A true value is always written into bit 0 of the single byte.
			byte result1 = ((bool)value) ? (byte)0x01 : (byte)0x00;

            return new byte[] { result1};
		}

        /// <summary>
        /// Gets the integer bytes.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>Converted bytes</returns>
        public static byte[] GetIntegerBytes(object value, int bitLength)
        {
            byte[] bytesOfInt;
            bool isNegative;

            if (value is long)
            {
                bytesOfInt = BitConverter.GetBytes((long)value);
                isNegative = ((long)value < 0);
            }
            else if (value is int)
            {
                bytesOfInt = BitConverter.GetBytes((int)value);
                isNegative = ((int)value < 0);
            }
            else if (value is short)
            {
                bytesOfInt = BitConverter.GetBytes((short)value);
                isNegative = ((short)value < 0);
            }
            else if (value is sbyte)
            {
                bytesOfInt = BitConverter.GetBytes((short)((sbyte)value));
                isNegative = ((sbyte)value < 0);
            }
            else
            {
                throw new ArgumentException("Argument 'value' must be a long, int, short or sbyte type.", "value");
            }

            int byteLength = bitLength / 8;
            if (bitLength % 8 > 0)
            {
                byteLength++;
            }

            byte[] resultBytes = new byte[byteLength];

            // Extra high bytes are filled with 0xFF for negative values, which keeps
            // two's-complement sign extension. Truncation also keeps only the low bytes.
            for (int i = 0; i < byteLength; i++)
            {
                if(i < bytesOfInt.Length)
                {
                    resultBytes[i] = bytesOfInt[i];
                }
                else
                {
                    if (isNegative)
                    {
                        resultBytes[i] = 0xFF;
                    }
                    else
                    {
                        resultBytes[i] = 0x00;
                    }
                }
            }

            return BitOperations.Swap(resultBytes);
        }

        /// <summary>
        /// Gets the float bytes.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>Converted bytes</returns>
        public static byte[] GetFloatBytes(object value, int bitLength)
        {
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			
			if (!(value is float))
			{
                throw new ArgumentException("Argument 'value' must be a float type.", "value");
			}

			if (bitLength != 32)
			{
				throw new ArgumentException("Argument 'bitLength' must be 32 for float types", "bitLength");
			}

            // The IEEE single-precision bytes from BitConverter are reversed into big-endian wire
            // order.
            byte[] bytesOfSingle = BitConverter.GetBytes((float) value);

            return BitOperations.Swap(bytesOfSingle);
        }

        /// <summary>
        /// Gets the enum bytes.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>Converted bytes</returns>
		public static byte[] GetEnumBytes(object value, int bitLength)
		{
			// Signedness is decided by the boxed runtime type of value.
			if (value is long || value is int || value is short || value is sbyte)
			{
				return HartBusMappingConverters.GetIntegerBytes(value, bitLength);
			}

			if (value is ulong || value is uint || value is ushort || value is byte)
			{
				return HartBusMappingConverters.GetUnsignedIntegerBytes(value, bitLength);
			}

			throw new ArgumentException("Failed to convert enum parameter value to byte[]. " +
				"The actual data type of enum parameter's value is '" + value.GetType().Name + 
				"', the expected value type is either signed (sbyte, short, int, long) or an unsigned (byte, ushort, uint, ulong).", "value");
		}

        /// <summary>
        /// Extracts the float.
        /// </summary>
        /// <param name="commandData">The command data.</param>
        /// <param name="bitPosition">The bit position.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>The IEEE single precision floating point number</returns>
        public static float ExtractFloat(byte[] commandData, int bitPosition, int bitLength)
        {
            // ExtractByteData returns big-endian bytes. They are swapped because BitConverter
            // reads in platform order, so bitLength must be 32.
            byte[] data = BitOperations.Swap(BitOperations.ExtractByteData(commandData, bitPosition, bitLength));
            return BitConverter.ToSingle(data, 0);
        }

        /// <summary>
        /// Extracts the enum.
        /// </summary>
        /// <param name="commandData">The command data.</param>
        /// <param name="bitPosition">The bit position.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>The integer value.</returns>
        public static uint ExtractEnum(byte[] commandData, int bitPosition, int bitLength)
        {
            return HartBusMappingConverters.ExtractUnsignedInteger(commandData, bitPosition, bitLength);
        }

        /// <summary>
        /// Extracts the integer.
        /// </summary>
        /// <param name="commandData">The command data.</param>
        /// <param name="bitPosition">The bit position.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>The integer value</returns>
        public static int ExtractInteger(byte[] commandData, int bitPosition, int bitLength)
        {
            // The swapped bytes are read as a sign-extended int. Lengths above 32 bits throw in
            // ConvertToInt.
            byte[] data = BitOperations.Swap(BitOperations.ExtractByteData(commandData, bitPosition, bitLength));
            return BitOperations.ConvertToInt(data);
        }

        /// <summary>
        /// Extracts the unsigned integer.
        /// </summary>
        /// <param name="commandData">The command data.</param>
        /// <param name="bitPosition">The bit position.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>The integer value</returns>
        public static uint ExtractUnsignedInteger(byte[] commandData, int bitPosition, int bitLength)
        {
            byte[] data = BitOperations.Swap(BitOperations.ExtractByteData(commandData, bitPosition, bitLength));
            return BitOperations.ConvertToUInt(data);
        }

        /// <summary>
        /// Extracts the packed ascii.
        /// </summary>
        /// <param name="commandData">The command data.</param>
        /// <param name="bitPosition">The bit position.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>The converted string</returns>
        public static string ExtractPackedAscii(byte[] commandData, int bitPosition, int bitLength)
        {
            byte[] dataByteArr = BitOperations.ExtractByteData(commandData, bitPosition, bitLength);

            // The extracted range must fill whole 3-byte groups, so bitLength must be a multiple
            // of 24.
            if (dataByteArr.Length % 3 > 0)
            {
                throw new ArgumentException();
            }

            char[] strResult = new char[(dataByteArr.Length / 3) * 4];
            for (int j = 0; j < strResult.Length / 4; j++)
            {
                int intTemp = 0;
				// Three bytes are combined big-endian into a 24-bit value, which holds four 6-bit
				// characters.
				for (int i = 0; i < 3; i++)
				{
					intTemp <<= 8;
					intTemp |= Convert.ToInt32(dataByteArr[(3 * j + i)]);
				}

				for (int k = 0; k < 4; k++)
				{
					byte temp = Convert.ToByte(intTemp & 0x3F);
					// Rebuilds 7-bit ASCII from the 6-bit codes. Codes 0x00 to 0x1F get 0x40 added
					// (0x01 becomes 'A'), and 0x20 to 0x3F stay as they are (0x20 is a space).
					if ((temp & 0x20) == 0)
					{
						temp = (byte)(temp | 0x40);
					}

					// The lowest 6 bits are the last of the four characters, so the group is
					// filled from right to left.
					strResult[((4 * j) + 3 - k)] = Convert.ToChar(Convert.ToByte(temp));
					intTemp >>= 6;

				}
            }

            string resultString = new string(strResult);

            return resultString.TrimEnd(' ');
        }

        /// <summary>
        /// Extracts the bytes of a string encoded in ISO Latin 1 encoding.
        /// </summary>
        /// <param name="commandData">The command data.</param>
        /// <param name="bitPosition">The bit position.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>The converted string</returns>
        public static string ExtractLatin1(byte[] commandData, int bitPosition, int bitLength)
        {
            byte[] dataByteArr = BitOperations.ExtractByteData(commandData, bitPosition, bitLength);

            Encoding encoding1 = Encoding.GetEncoding(ISO_LATIN_1);

            // The text ends at the first zero byte; without one, the whole range is used.
            int endOfString = dataByteArr.Length;
            for (int i = 0; i < dataByteArr.Length; i++)
            {
                if (dataByteArr[i] == 0)
                {
                    endOfString = i;
                    break;
                }
            }

            try
            {
                return encoding1.GetString(dataByteArr, 0, endOfString);
            }
            catch (ArgumentException)
            {
                // if the string is not Latin-1 encoded the Decoder with a fallback should return the original string
                char[] charValue = new char[dataByteArr.Length];
                for (int i = 0; i < endOfString; i++)
                {
                    charValue[i] = Convert.ToChar(dataByteArr[i]);
                }

                return new string(charValue);
            }
        }

        /// <summary>
        /// Extracts the time.
        /// </summary>
        /// <param name="commandData">The command data.</param>
        /// <param name="bitPosition">The bit position.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>The integer value</returns>
        public static TimeSpan ExtractTime(byte[] commandData, int bitPosition, int bitLength)
        {
            // The inverse of GetTimeBytes: the raw count is in units of 1/32 ms, and ticks are
            // rounded half up.
            double totalMilliseconds = ExtractUnsignedInteger(commandData, bitPosition, bitLength) / 32d;

            return new TimeSpan((long)(totalMilliseconds * TimeSpan.TicksPerMillisecond + 0.5));
        }

        /// <summary>
        /// Extracts the date.
        /// </summary>
        /// <param name="commandData">The command data.</param>
        /// <param name="bitPosition">The bit position.</param>
        /// <param name="bitLength">Length of the bit.</param>
        /// <returns>The date value</returns>
        public static DateTime ExtractDate(byte[] commandData, int bitPosition, int bitLength)
        {
            byte[] dataByteArr = BitOperations.ExtractByteData(commandData, bitPosition, bitLength);

            // Only a 24-bit field is accepted. An invalid day or month in the data makes the
            // DateTime constructor throw.
            if (dataByteArr.Length != 3)
            {
                throw new ApplicationException();
            }

            return new DateTime(dataByteArr[2] + 1900, dataByteArr[1], dataByteArr[0]);
        }

		/// <summary>
		/// Extract bit value.
		/// </summary>
		/// <param name="commandData">The command data.</param>
		/// <param name="bitPosition">The bit position.</param>
		/// <param name="bitLength">Length of the bit.</param>
		/// <returns>bool value</returns>
		public static bool ExtractBit(byte[] commandData, int bitPosition, int bitLength)
		{
			byte[] dataByteArr = BitOperations.ExtractByteData(commandData, bitPosition, bitLength);

			if (dataByteArr.Length != 1)
			{
				throw new ApplicationException();
			}

			// ExtractByteData right-aligns the field, so bit 0 holds the last extracted bit.
			// bitLength must be between 1 and 8.
			return (dataByteArr[0] & 0x01) != 0x00;
		}

        private static string PadWithSpace(string originalValue, int packAsciiCount)
        {
            return originalValue.PadRight(packAsciiCount, ' ');
        }

        private static char[] ConvertToCharArray(string stringValue)
        {
            char[] charValue = stringValue.ToCharArray();
            for (int i = 0; i < charValue.Length; i++)
            {
                // Only characters 0x20 to 0x5F are accepted, the range that maps one to one onto
                // 6-bit codes.
                if (charValue[i] < 0x20 || charValue[i] > 0x5f)
                {
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Invalid character: {0}", charValue[i]));
                }
            }

            return charValue;
        }

        private static int[] ConvertLeastSignificantSixBitsOfEachCharToIntValue(char[] charValue)
        {
            int[] intValue = new int[charValue.Length];
            for (int i = 0; i < charValue.Length; i++)
            {
                try
                {
                    // Masking with 0x3F keeps the low 6 bits. Example: 'A' (0x41) becomes 0x01 and
                    // a space (0x20) stays 0x20.
                    intValue[i] = Convert.ToInt32(Convert.ToByte(charValue[i])) & 0x3f;
                }
                catch (OverflowException exception)
                {
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Invalid character: {0}", charValue[i]), exception);
                }
            }

            return intValue;
        }

        /// <summary>
        /// The input length must be a multiple of 4, which GetPackedAsciiBytes guarantees.
        /// </summary>
        private static byte[] PackEachFourIntValuesIntoThreeBytes(int[] intValue)
        {
            byte[] result = new byte[intValue.Length / 4 * 3];
            int iIntvalue = 0;
            int iByte = 0;

            while (iIntvalue < intValue.Length)
            {
                int intTemp = 0;
                for (int j = 0; j < 4; j++)
                {
                    intTemp <<= 6;
                    intTemp |= intValue[iIntvalue + j];
                }

                byte[] bytesOfInt = BitConverter.GetBytes(intTemp);
                for (int i = 0; i < 3; i++)
                {
                    // Bytes 2, 1 and 0 of the little-endian int are written in that order, which
                    // gives the 24-bit group in big-endian order.
                    result[iByte + i] = bytesOfInt[2 - i];
                }

                iIntvalue += 4;
                iByte += 3;
            }
            return result;
        }
    }
}
