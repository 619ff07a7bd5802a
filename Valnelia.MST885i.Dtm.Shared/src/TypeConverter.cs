using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Valnelia.MST885i.Dtm.Shared
{
    public static class TypeConverter
    {
        //This method returns the float value composed by the bytes of BytesArray positions startIndex, startIndex+1, 
        // startIndex+2 and startIndex+3.
        public static float BytesToFloat(byte[] bytes, int startIndex)
        {
            // HART sends floats most significant byte first, so the four bytes are reversed before
            // BitConverter reads them on a little-endian host.
            return BitConverter.ToSingle(new byte[] {bytes[startIndex + 3], bytes[startIndex + 2], bytes[startIndex + 1], bytes[startIndex]}, 0);
        }

        //This method converts a float number to a byte array in reversed byte order.
        public static byte[] FloatToBytes(float num)
        {
            // Reversing assumes a little-endian host, giving big-endian wire order; BytesToFloat
            // undoes it.
            var convert = BitConverter.GetBytes(num);
            Array.Reverse(convert);

            return convert;
        }

        //This method converts a 2 bytes array into an integer number.
        public static int TwoBytesToInt(byte[] data, int startIndex)
        {
            // Big-endian: bytes 0x01, 0x2C give 300. Only values 0 to 65535 round-trip through
            // IntToTwoBytes.
            return (256 * data[startIndex]) + data[startIndex + 1];
        }

        //This method converts an integer number into a 2 bytes array.
        public static byte[] IntToTwoBytes(int input)
        {
            // Inputs outside 0 to 65535 lose their high bits; 300 gives 0x01, 0x2C.
            return new byte[] {(byte) (input / 256), (byte) (input%256)};
        }

        //This method converts a 3 bytes array into an integer number.
        public static uint BytesToUInt24(byte[] bytes, int startIndex)
        {
            byte firstbyte, secondbyte, thirdbyte;

            firstbyte = bytes[startIndex]; 
            secondbyte = bytes[startIndex + 1];
            thirdbyte = bytes[startIndex + 2];

            // Big-endian 24-bit read: 0x01, 0x02, 0x03 gives 66051.
            return (UInt32) firstbyte << 16 | (UInt32) secondbyte << 8 | (UInt32) thirdbyte;
        }

        //This method converts a 24-bit number to a 3-bytes array.
        public static byte[] UInt24ToBytes(UInt32 number)
        {
            var aux = BitConverter.GetBytes(number);

            // Takes the low three bytes in reverse, which is big-endian only on a little-endian
            // host; bits above 24 are dropped.
            return new byte[] {aux[2], aux[1], aux[0]};
        }

        // This method converts a string to a Packed ASCII encoding array following the HART® Protocol Specification FCG TS20001: Rev. 8.1 l May 2009.
        public static byte[] StringToPackedASCII(string toPack, int unpackedLength)
        {
            // Padding to unpackedLength with spaces fills the last group; the loop reads four
            // characters per step, so the padded length must be a multiple of 4 or it indexes past
            // the end.
            var arrayASCII = Encoding.ASCII.GetBytes(toPack.PadRight(unpackedLength, ' '));
            var res = new List<byte>();
            var pos = 0;

            for (var i = 0; i < arrayASCII.Length; i += 4)
            {
                // Each character keeps its low 6 bits, and four 6-bit values fill 24 bits, so
                // every 4 characters become 3 bytes.
                var packed = BitConverter.GetBytes(((arrayASCII[pos]     & 0x3Fu) << 18) +
                                                   ((arrayASCII[pos + 1] & 0x3Fu) << 12) +
                                                   ((arrayASCII[pos + 2] & 0x3Fu) << 6) +
                                                   (arrayASCII[pos + 3]  & 0x3Fu));
                if (BitConverter.IsLittleEndian)
                {
                    // After reversing to big-endian the top byte is always zero and is skipped,
                    // leaving the 3 packed bytes.
                    Array.Reverse(packed);
                    for (var j = 1; j < 4; j++)
                        res.Add(packed[j]);
                }
                else
                {
                    for (var j = 0; j < 3; j++)
                        res.Add(packed[j]);
                }

                pos += 4;
            }

            return res.ToArray();
        }

        // This method converts a Packed ASCII encoding array to a string (unpacks it) following the HART® Protocol Specification FCG TS20001: Rev. 8.1 l May 2009.
        public static string PackedASCIIToString(byte[] toUnpack)
        {
            var res = new List<byte>();

            for (var i = 0; i < toUnpack.Length; i += 3)
            {
                // Input length must be a multiple of 3 or this indexes past the end.
                var packedBits = BytesToUInt24(new byte[] {toUnpack[i], toUnpack[i + 1], toUnpack[i + 2]}, 0);
                // Spreads the four 6-bit fields into the low 6 bits of four separate bytes.
                var unpacked = BitConverter.GetBytes(((packedBits & 0x00FC0000) << 6) |
                                                     ((packedBits & 0x0003F000) << 4) |
                                                     ((packedBits & 0x00000FC0) << 2) |
                                                     (packedBits & 0x0000003F));
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(unpacked);

                for (var j = 0; j < 4; j++)
                {
                    // Rebuilds the ASCII code: bit 5 clear means the 0x40 to 0x5F range, so 0x40
                    // is set; bit 5 set is already the 0x20 to 0x3F range.
                    if ((unpacked[j] & 0x20) == 0)
                        unpacked[j] |= 0x40;
                    else unpacked[j] &= 0x3F;
                    res.Add(unpacked[j]);
                }
            }

            // Now we remove any trailing blanks
            var result = Encoding.ASCII.GetString(res.ToArray());
            // Scans back past trailing spaces added by padding; an all-space result becomes empty.
            var lastIndex = result.Length - 1;
            for (; lastIndex >= 0; lastIndex--)
                if (result[lastIndex] != ' ')
                    break;

            if (lastIndex != (result.Length - 1))
                return result.Remove(lastIndex + 1);
            return result;
        }

        // This method converts a string to an ISO (Latin-1) encoding array of ASCII codes
        public static byte[] StringToLatin1(string msg)
        {
            // Output is always exactly 32 bytes, zero-filled past the text.
            const int maximumLength = 32;
            var isoBytes = new byte[maximumLength];

            if (msg == "")
                return isoBytes;

            var encodingFrom = Encoding.GetEncoding("ISO-8859-1");

            var latin1Bytes = encodingFrom.GetBytes(msg);
            var length = latin1Bytes.Length > maximumLength ? maximumLength: latin1Bytes.Length;
            // Copies up to 32 Latin-1 bytes, one byte per character; characters outside Latin-1
            // are replaced by the encoder.
            Array.Copy(latin1Bytes, 0, isoBytes, 0, length);

            return isoBytes;
        }

        // This method converts an ISO (Latin-1) encoding array of ASCII codes to a string
        public static string Latin1ToString(byte[] isoBytes)
        {
            return Encoding.GetEncoding("ISO-8859-1").GetString(isoBytes);
        }

        //This method converts a DateTime to a 3 bytes array to simulate 'Date Format'
        public static byte[] DateTimeToDate(DateTime date)
        {
            // Day, month, then year offset from 1900: 5 March 2021 gives 5, 3, 121. Years before
            // 1900 or after 2155 do not fit in a byte.
            return new byte[] {(byte) date.Day, (byte) date.Month, (byte) (date.Year - 1900)};
        }

        //This method converts a BitArray (8 bits only) to Byte
        public static byte BitArrayToByte(BitArray bits)
        {
            // Exactly 8 bits are needed so the copy fills one byte; bit 0 of the BitArray becomes
            // the least significant bit.
            if (bits.Count != 8)
                throw new ArgumentException("Not enough bits!");

            var array = new byte[1];

            bits.CopyTo(array, 0);

            return array[0];
        }
    }
}
