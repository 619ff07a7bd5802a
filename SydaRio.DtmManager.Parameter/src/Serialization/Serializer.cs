/*
 * Provides the binary encoding used by the parameter serializers. Strings are plain UTF-16 bytes,
 * and lengths are 4-byte ints from BitConverter in the machine's byte order. ResourceTokens and
 * enumeration entries are built from length-prefixed blocks that JoinArrays glues together. The
 * readers walk the same layout with a running index that ReadString and the callers advance, so
 * the write and read methods must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Types;
namespace SydaRio.DtmManager.Parameter.Serialization
{
    /// <summary>
    /// Pairs a property id with its encoded bytes; Data may be null, which
    /// FormatPropertiesSerializer uses to mark a null string.
    /// </summary>
    public class PropertyData
    {
        public PropertyData(int propertyId, byte[] data)
        {
            Data = data;
            PropertyId = propertyId;
        }

        public int PropertyId { get; private set; }

        public byte[] Data { get; private set; }
    }

    public class Serializer
    {
        /// <summary>
        /// Produces UTF-16 little-endian bytes with no byte-order mark and no length prefix, so
        /// callers add a length where one is needed.
        /// </summary>
        public static byte[] GetBytesFromString(string str)
        {
            return Encoding.Unicode.GetBytes(str);
        }

        public static string GetStringFromBytes(byte[] bytes)
        {
            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>
        /// Starts with a marker byte: 255 for a constant, followed by a length and the text.
        /// Otherwise the marker is 0, followed by the token and then the module, each with its own
        /// length. A null token gives an empty array. For example, the constant "ab" becomes 1 + 4
        /// + 4 = 9 bytes.
        /// </summary>
        public static byte[] GetBytesFromResourceToken(ResourceToken token)
        {
            if (token == null)
            {
                return new byte[0];
            }

            if (token.IsConstant)
            {
                var bytes = GetBytesFromString(token.ConstantValue);
                var length = BitConverter.GetBytes(bytes.Length);
                return JoinArrays(new byte[] { 255 }, length, bytes);
            }

            var tokenBytes = GetBytesFromString(token.Token);
            var tokenLength = BitConverter.GetBytes(tokenBytes.Length);
            var moduleBytes = GetBytesFromString(token.Module);
            var moduleLength = BitConverter.GetBytes(moduleBytes.Length);
            return JoinArrays(new byte[] { 0 }, tokenLength, tokenBytes, moduleLength, moduleBytes);
        }

        /// <summary>
        /// A null or empty array yields null, which mirrors the empty array written for a null
        /// token. Any nonzero marker byte is read as a constant, not only 255.
        /// </summary>
        public static ResourceToken GetResourceTokenFromBytes(byte[] bytes)
        {
            ResourceToken token = null;
            if (bytes != null && bytes.Length > 0)
            {
                var index = 0;
                var constant = bytes[index] > 0;
                index++;
                if (constant)
                {
                    token = new ResourceToken(ReadString(bytes, ref index));
                }
                else
                {
                    var tokenValue = ReadString(bytes, ref index);
                    // The token string is read first because it was written first. The second
                    // string, the module, is passed as the first constructor argument.
                    token = new ResourceToken(ReadString(bytes, ref index), tokenValue);
                }
            }

            return token;
        }

        /// <summary>
        /// Reads a 4-byte byte count, not a character count, then that many bytes. The index is
        /// moved past both. A zero length moves it past the prefix only and returns an empty
        /// string.
        /// </summary>
        protected static string ReadString(byte[] bytes, ref int index)
        {
            var readBytes = 4;
            var length = BitConverter.ToInt32(bytes, index);
            index += readBytes;
            if (length == 0)
            {
                return string.Empty;
            }

            var data = GetSubArray(bytes, index, length);
            index += length;
            return GetStringFromBytes(data);
        }

        /// <summary>
        /// The layout is a 4-byte entry count, then for each entry a 4-byte length and that many
        /// bytes. A null or empty array gives an empty list, matching the empty array written for
        /// null entries.
        /// </summary>
        public static IEnumerable<EnumerationEntry> GetEnumerationEntriesFromBytes(byte[] bytes)
        {
            var entryList = new List<EnumerationEntry>();
            if (bytes != null && bytes.Length > 0)
            {
                var index = 0;
                var readBytes = 4;
                var count = BitConverter.ToInt32(bytes, index);
                index += readBytes;
                for (var i = 0; i < count; i++)
                {
                    var length = BitConverter.ToInt32(bytes, index);
                    index += readBytes;
                    var data = GetSubArray(bytes, index, length);
                    index += length;
                    var item = GetEnumerationEntryFromBytes(data);
                    entryList.Add(item);
                }
            }

            return entryList;
        }

        /// <summary>
        /// The layout is a 4-byte value, a 4-byte caption length and the caption bytes. A zero
        /// caption length gives an empty sub-array, which GetResourceTokenFromBytes turns back into
        /// a null caption.
        /// </summary>
        public static EnumerationEntry GetEnumerationEntryFromBytes(byte[] bytes)
        {
            EnumerationEntry enumerationEntry = null;
            var index = 0;
            var readBytes = 4;
            if (bytes != null && bytes.Length > 0)
            {
                var value = BitConverter.ToInt32(bytes, index);
                index += readBytes;
                var length = BitConverter.ToInt32(bytes, index);
                index += readBytes;
                var caption = GetResourceTokenFromBytes(GetSubArray(bytes, index, length));
                enumerationEntry = new EnumerationEntry(value, caption);
            }

            return enumerationEntry;
        }

        /// <summary>
        /// Each entry gets its own length prefix so the reader can cut it out before decoding it.
        /// </summary>
        public static byte[] GetBytesFromEnumerationEntries(IEnumerable<EnumerationEntry> enumerationEntries)
        {
            if (enumerationEntries == null)
            {
                return new byte[0];
            }
            
            var countBytes = BitConverter.GetBytes(enumerationEntries.Count());
            var result = countBytes;

            foreach (var entry in enumerationEntries)
            {
                var entryBytes = GetBytesFromEnumerationEntry(entry);
                var entryLength = BitConverter.GetBytes(entryBytes.Length);
                result = JoinArrays(result, entryLength, entryBytes);
            }

            return result;
        }

        /// <summary>
        /// Throws on a null entry, so GetBytesFromEnumerationEntries fails if any element of the
        /// sequence is null.
        /// </summary>
        public static byte[] GetBytesFromEnumerationEntry(EnumerationEntry enumerationEntry)
        {
            if (enumerationEntry == null)
            {
                throw new ArgumentNullException("enumerationEntry");
            }

            var valueBytes = BitConverter.GetBytes(enumerationEntry.Value);
            var captionBytes = GetBytesFromResourceToken(enumerationEntry.Caption);
            var captionLength = BitConverter.GetBytes(captionBytes.Length);
            return JoinArrays(valueBytes, captionLength, captionBytes);
        }

        /// <summary>
        /// Concatenates the arrays in argument order; every element must be non-null because its
        /// Length is read.
        /// </summary>
        protected internal static byte[] JoinArrays(params byte[][] arrays)
        {
            var length = 0;
            for (var i = 0; i < arrays.Length; i++)
            {
                length += arrays[i].Length;
            }

            var result = new byte[length];
            var resIndex = 0;
            for (var i = 0; i < arrays.Length; i++)
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                Buffer.BlockCopy(arrays[i], 0, result, resIndex, arrays[i].Length);
                resIndex += arrays[i].Length;
            }

            return result;
        }

        /// <summary>
        /// A zero length returns an empty array without touching the source, so a null source is
        /// allowed only in that case.
        /// </summary>
        protected internal static byte[] GetSubArray(byte[] bytes, int startIndex, int length)
        {
            var result = new byte[length];
            if (length > 0)
            {
                Buffer.BlockCopy(bytes, startIndex, result, 0, length);
            }

            return result;
        }
    }
}
