using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Valnelia.SPT111i.Dtm.Shared
{
    /// <summary>
    /// Class holding methods to convert various types into and out of byte arrays.
    /// </summary>
    public static class TypeConverter
    {
        /// <summary>
        /// Converts bytes into a float
        /// </summary>
        /// <param name="bytes">The bytes</param>
        /// <param name="startIndex">The start index</param>
        /// <returns>The converted float</returns>
        public static float BytesToFloat(byte[] bytes, int startIndex)
        {
            // Bus floats arrive most significant byte first, so the four bytes are reversed before
            // BitConverter reads them; this assumes a little-endian host.
            return BitConverter.ToSingle(new byte[] { bytes[(startIndex + 3)], bytes[(startIndex + 2)], bytes[(startIndex + 1)], bytes[startIndex] }, 0);
        }

        /// <summary>
        /// Converts a float into bytes
        /// </summary>
        /// <param name="num">The float</param>
        /// <returns>The converted bytes</returns>
        public static byte[] FloatToBytes(float num)
        {
            // BitConverter yields host order, and reversing makes it most significant byte first
            // on a little-endian host, matching BytesToFloat.
            byte[] floatBytes = BitConverter.GetBytes(num);
            Array.Reverse(floatBytes);

            return floatBytes;
        }

        /// <summary>
        /// Converts two bytes into an int
        /// </summary>
        /// <param name="data">The bytes</param>
        /// <param name="startIndex">The start index</param>
        /// <returns>The converted int</returns>
        public static int TwoBytesToInt(byte[] data, int startIndex)
        {
            // Big-endian 16-bit read, e.g. bytes 0x01 0x2C give 1*256 + 44 = 300.
            return (data[startIndex] * 256) + data[(startIndex + 1)];
        }

        /// <summary>
        /// Converts an int into a byte array
        /// </summary>
        /// <param name="input">The int</param>
        /// <returns>The converted data bytes</returns>
        public static byte[] IntToTwoBytes(int input)
        {
            // Inputs above 65535 or below zero do not round-trip, because the byte casts keep only
            // the low eight bits of each part.
            return new byte[] { (byte)(input / 256), (byte)(input % 256) };
        }

        /// <summary>
        /// Convert a byte array to 24 bit unsigned integer starting at startIndex
        /// </summary>
        /// <param name="bytes">The byte array</param>
        /// <param name="startIndex">The first index of the array to convert - needs to point to the MSB</param>
        /// <returns>The converted UInt24</returns>
        public static uint BytesToUInt24(byte[] bytes, int startIndex)
        {
            byte b1 = bytes[startIndex];
            byte b2 = bytes[(startIndex + 1)];
            byte b3 = bytes[(startIndex + 2)];
            // Big-endian 24-bit read, e.g. 0x01 0x02 0x03 gives 0x010203 = 66051.
            return (uint)((b1 << 16) | (b2 << 8) | b3);
        }

        /// <summary>
        /// Convert a UInt24 into a 3 byte array
        /// </summary>
        /// <param name="number">The UInt24 to convert</param>
        /// <returns>Byte array with the bytes of number</returns>
        public static byte[] UInt24ToBytes(uint number)
        {
            // GetBytes is host order, so taking indexes 2, 1, 0 gives most significant byte first
            // on a little-endian host; the top byte of number is dropped.
            byte[] bytes4 = BitConverter.GetBytes(number);
            return new byte[] { bytes4[2], bytes4[1], bytes4[0] };
        }

        /// <summary>
        /// Converts a string to the packed ASCII format as described in 3.2.8 in HART Spec 127
        /// </summary>
        /// <param name="toPack">The string to pack</param>
        /// <param name="unpackedLength">The length of the unpacked String</param>
        /// <returns>The packed ASCII bytes</returns>
        public static byte[] StringToPackedASCII(string toPack, int unpackedLength)
        {
            // The padded length must be a multiple of 4, since each pass reads four characters; a
            // string longer than unpackedLength is not cut.
            byte[] ascii = Encoding.ASCII.GetBytes(toPack.PadRight(unpackedLength, ' '));
            List<Byte> packedASCII = new List<byte>();

            int index = 0;
            for (int i = 0; i < ascii.Length; i += 4)
            {
                // Each character keeps only its low 6 bits, and four of them fill 24 bits, e.g.
                // "ABCD" gives 0x042107 (bytes 0x04 0x21 0x07).
                byte[] temp = BitConverter.GetBytes(((ascii[index] & 0x3f) << 18) + ((ascii[index + 1] & 0x3f) << 12) + ((ascii[index + 2] & 0x3f) << 6) + (ascii[index + 3] & 0x3f));
                // Only the low three bytes of the int carry data, so the top byte is skipped in
                // either byte order.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(temp);
                    for (int j = 1; j < 4; j++)
                    {
                        packedASCII.Add(temp[j]);
                    }
                }
                else
                {
                    for (int j = 0; j < 3; j++)
                    {
                        packedASCII.Add(temp[j]);
                    }
                }
                index += 4;
            }
            return packedASCII.ToArray();
        }

        /// <summary>
        /// Converts from the packed ASCII format to a normal string
        /// </summary>
        /// <param name="toUnpack">The bytes to unpack</param>
        /// <returns>The string</returns>
        public static string PackedASCIIToString(byte[] toUnpack)
        {
            List<Byte> asciiBytes = new List<byte>();

            // The input length must be a multiple of 3; each group of three bytes becomes four
            // characters.
            for (int j = 0; j < toUnpack.Length; j += 3)
            {
                uint packedBytes = BytesToUInt24(new byte[] { toUnpack[j], toUnpack[j + 1], toUnpack[j + 2] }, 0);
                // This spreads the four 6-bit fields into separate bytes, one per character.
                byte[] toAdd = BitConverter.GetBytes(((packedBytes & 0xfc0000) << 6) + ((packedBytes & 0x03f000) << 4) + ((packedBytes & 0x0fc0) << 2) + (packedBytes & 0x3f));
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(toAdd);
                }
                for (int i = 0; i < 4; i++)
                {
                    // Bit 5 clear means codes 0x00-0x1F, which map back to 0x40-0x5F (letters and
                    // @[\]^_); set means 0x20-0x3F, kept as is.
                    if ((toAdd[i] & 0x20) == 0)
                    {
                        toAdd[i] |= 0x40;
                    }
                    else
                    {
                        toAdd[i] &= 0x3f;
                    }
                    asciiBytes.Add(toAdd[i]);
                }
            }
            string toReturn = Encoding.ASCII.GetString(asciiBytes.ToArray());
            int l = 0;
            // Drops the trailing spaces that the padding on the packing side adds; a string made
            // only of spaces comes back empty.
            for (l = toReturn.Length - 1; l >= 0 && toReturn[l] == ' '; l--) ;
            if (l != toReturn.Length - 1)
            {
                return toReturn.Remove(l + 1);
            }
            else
            {
                return toReturn;
            }
        }

        /// <summary>
        /// Converts a string to a Latin-1 encoded byte array.
        /// This is for the Long-Tag.
        /// </summary>
        /// <param name="msg">The string</param>
        /// <returns>The Latin-1 encoded byte array</returns>
        public static byte[] StringToLatin1(string msg)
        {
            // message is 32 bytes max - we don't care if the user wrote more
            byte[] returnArray = new byte[32];
            // An empty string returns 32 zero bytes without encoding anything.
            if (msg == string.Empty)
            {
                return returnArray;
            }
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");

            // we don't refer to msg.Length here since the string may contain unicode characters
            // which would then result in a failed conversion - however all necessary information
            // should be contained in the first 32 bytes since the max length is 32 bytes
            byte[] latinBytes = latin1.GetBytes(msg);
            int toCopy = latinBytes.Length > 32 ? 32 : latinBytes.Length;
            // This copies up to 32 Latin-1 bytes, one per character, and any byte past the copy
            // count stays zero.
            Array.Copy(latinBytes, 0, returnArray, 0, toCopy);
            // the bytes are already latin1
            return returnArray;
        }

        /// <summary>
        /// Converts a Latin-1 encoded byte array into a String
        /// </summary>
        /// <param name="isoBytes">The byte array</param>
        /// <returns>The converted string</returns>
        public static string Latin1ToString(byte[] isoBytes)
        {
            return Encoding.GetEncoding("ISO-8859-1").GetString(isoBytes);
        }

        /// <summary>
        /// Converts a DateTime object to a byte array
        /// </summary>
        /// <param name="date">The DateTime object</param>
        /// <returns>The byte array</returns>
        public static byte[] DateTimeToDate(DateTime date)
        {
            // The year is stored as an offset from 1900 in one byte, e.g. 2024 becomes 124, so
            // only years from 1900 to 2155 fit.
            return new byte[] { (byte)date.Day, (byte)date.Month, (byte)(date.Year - 1900) };
        }

        /// <summary>
        /// Converts a BitArray into a byte
        /// </summary>
        /// <param name="bits">The bit array</param>
        /// <returns>The byte</returns>
        /// <exception cref="ArgumentException">When the array's length is not 8</exception>
        public static byte BitArrayToByte(BitArray bits)
        {
            // make sure we have 8 bits
            if (bits.Count != 8)
            {
                // This is thrown for any count other than 8, too many as well as too few.
                throw new ArgumentException("Not enough bits!");
            }

            byte[] bytes = new byte[1];
            // BitArray puts bit index 0 in the least significant bit of the byte.
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }
    }
}
