using System;
using System.Linq;

namespace SydaRio.DtmManager.Communication.Hart
{
	/// <summary>
	/// Bit operations helper class
	/// </summary>
	public class BitOperations
	{
		/// <summary> 
        /// This method copies a subset of BYTEs from the source BYTE to the destination BYTE.
		/// The inserted array "has no holes" in it, so there are no toggled bits in the inserted piece
		/// of code 
       ///
		/// APPEARANCE  sourceStartBytePosition                         Address
		/// 7 6 5 4 3 2 1 x                    		---------	wStartByteAddr
		/// x x x x x x x x       		---------	wStartByteAddr + 1
		/// x x x 7 6 5 4 3       		---------	wStartByteAddr + 2
		/// 2 1 0 x x x x x                    		---------	wStartByteAddr + 3
		/// </summary>
		/// <param name="source">Array of source values</param>
		/// <param name="destination">Array of destination values</param>
		/// <param name="sourceStartBit">Start bit in the source array</param>
		/// <param name="destinationStartBit">Where to save the subset in the destination array</param>
		/// <param name="bitLength">Length of the source value in bits</param>
		/// <remarks>An Exception is thrown in case the subset is larger than the destination array.</remarks>	
		public static void InsertByteData(byte[] source, byte[] destination, int sourceStartBit, int destinationStartBit, int bitLength)
		{
			// The checks run before any write, so on bad arguments the destination is left
			// unchanged.
			if (destination == null)
			{
				throw new ArgumentNullException("destination");
			}

			if (source == null)
			{
                throw new ArgumentNullException("source");
			}		

			if (destinationStartBit < 0)
			{
				throw new ArgumentOutOfRangeException("destination");
			}

			if (sourceStartBit < 0)
			{
				throw new ArgumentOutOfRangeException("sourceStartBit");
			}

			if(bitLength < 0)
			{
				throw new ArgumentException("bitLength < 0");
			}

			// Example: with a 2-byte source, sourceStartBit 10 plus bitLength 6 reaches exactly
			// bit 16, which is allowed; one bit more throws.
			if ((sourceStartBit + bitLength) > (source.Length * 8))
			{
				throw new ArgumentException("The Source-Array is to small for the amount of Bits to read. (sourceStartBit + bitLength > source.Length*8)");
			}

			if ((destinationStartBit + bitLength) > (destination.Length * 8))
			{
				throw new ArgumentException("The Destination-Array is to small for the amount of Bits to write. (destinationStartBit + bitLength > destination.Length*8)");
			}

			InsertByteDataImpl(destination, destinationStartBit, source, sourceStartBit, bitLength);
		}


		/// <summary>
		/// Writes whole destination bytes only. The existing bits before destinationStartBit and
		/// after the end are read back and written again, so they are kept.
		/// </summary>
		private static void InsertByteDataImpl(byte[] destination, int destinationStartBit, byte[] source, int sourceStartBit, int bitLength)
		{
			int sourceCurrentByte = (int)(sourceStartBit / 8);
			int sourceShift = (int)(sourceStartBit % 8);
			int destinationCurrentByte = (int)(destinationStartBit / 8);
			
			// This is the byte that holds the first bit after the copied range, and its remaining
			// bits are appended at the end.
			int destinationEndByte = (destinationStartBit + bitLength) / 8;

			int offset = 0 ; // it handles the situation when the current bits can not fill a byte, and it could be updated in InsertBuffer if necessary
			int buffer = 0; // it handles the situation when the current bits can not fill a byte, and it could be updated in InsertBuffer if necessary

			// The number of bits already used in the end byte. Zero means the copy ends exactly on
			// a byte boundary and there is nothing to append.
			int destinationShift = (destinationStartBit + bitLength) % 8;

			// If the data does not start at a BYTE-Boundary, the remaining bits of the last BYTE are copied
			// If it does start at a BYTE-Boundary, nothing is done
			int destinationBitShift = destinationStartBit - (destinationCurrentByte * 8);

			// Example: with destinationStartBit 3, the top 3 bits of the first byte are pushed
			// first so they survive the rewrite.
			if (destinationBitShift != 0)
			{
				// Huddle the remaining bits of the last BYTE
				int sourceValue = destination[destinationCurrentByte];
				int count = destinationBitShift;   

				// Step to the next BYTE, because all bits of the current BYTE are consumed		
				InsertBuffer(destination, sourceValue, buffer, count, out buffer, ref destinationCurrentByte, ref offset);
			}
			
			// if the remaining piece of data is larger than the remaining bits in the BYTE, copy the first part
			if (bitLength > (8 - sourceShift))
			{
				// Shifting left puts the first wanted source bit into the top bit position.
				// InsertBuffer then takes the top count bits.
				int sourceValue = source[sourceCurrentByte++] << sourceShift;
				int count = 8 - sourceShift;

				// Step to the next BYTE, because all bits of the current BYTE are consumed			
				InsertBuffer(destination, sourceValue, buffer, count, out buffer, ref destinationCurrentByte, ref offset);

				// Remove the saved data from the length counter
				bitLength -= (8 - sourceShift);

				// Initialize the shift value for the following blocks
				sourceShift = 0;

				// While there are more than 8 bits, copy these blocks to the next BYTE
				for (; bitLength > 8; bitLength -= 8) 
				{
					// Full source bytes in the middle are copied unshifted. The loop stops at 8
					// bits or fewer, so the last block goes through the tail step.
					int sourceValue1 = source[sourceCurrentByte++];
					int count1 = 8;
				
					// Step to the next BYTE, because all bits of the current BYTE are consumed
					InsertBuffer(destination, sourceValue1, buffer, count1, out buffer, ref destinationCurrentByte, ref offset);
				} // for
			} //if (bitLength > (8 - sourceShift))

			// If there is stil sourceValue remaining sourceValue, copy this one
			if (bitLength > 0) 
			{
				int sourceValue = source[sourceCurrentByte] << sourceShift;
				int count = bitLength;

				//insert buffer into byte array
				InsertBuffer(destination, sourceValue, buffer, count, out buffer, ref destinationCurrentByte, ref offset);

				//calculate the shift to get to the start position of the last 16-bit int value
				if (destinationShift > 0)
				{
					// Example: with destinationStartBit 3 and bitLength 10, the copy ends at bit
					// 13, so the last 3 bits of byte 1 are appended. That makes 3 + 10 + 3 = 16
					// bits, which is two whole bytes.
					int sourceValue3 = destination[destinationEndByte] << destinationShift;
					int count3 = 8 - destinationShift;

					//insert buffer into byte array
					InsertBuffer(destination, sourceValue3, buffer, count3, out buffer, ref destinationCurrentByte, ref offset);
				}
			}// if (bitLength > 0)

			// The prefix, data and suffix together must add up to whole bytes. Bits left over mean
			// the bookkeeping above went wrong.
			if(offset != 0)
			{
				throw new InvalidOperationException();
			}	
		}

		// This function inserts count of LSB bits of sourceValue into destination at offset.
		// Multiple bytes are inserted using same offset sequentially.
		// When offset is greater than 8,  a byte value is added to destination[destinationIndex].
		// In the latter case the remainder of  sourceValue is accumulated to be added to 
		// destination on the next entry to InsertBuffer.
		// Caller is responsible for the data in the remainder of destination that was not included 
		// in the copy.
		private static int InsertBuffer(byte[] destination, int sourceByte, int buffer, int count, out int newBuffer, ref int destinationStartByte, ref int offset)
		{
			// Mask illegal high bits
			sourceByte &= 0xFF;

			// Or any leftover bits in buffer with sourceByte
			buffer |= sourceByte;

			// Careful not to shift negatively not all environments do that :-)
			// Remove offset count low order bits from sourceByte
			buffer >>= (8 - count);

			// Put those bits in high order of buffer
			// buffer is 16 bits
			buffer <<= 8;

			// Accumulate offset count of low order bits from sourceByte
			// to be put in destination at offset end of this routine.
			offset = offset + count;

			// If offset is greater than 8, we have a byte value in the
			// high order byte of  buffer  to put in destination at offset.
			// This offset cannot be (not generally) one to put the data in
			// destination since offset is greater than 8.
			// When offset is less than 8 we have a byte in destination to use to put
			// a byte value at offset.
			if (offset >= 8) 
			{
				// Put that value in a byte variable
				byte value = (byte)(buffer >> offset);
				// remove it from the buffer
				buffer &= ~0xFF;
				// Remove the 8 bits of this byte from the offset.
				offset = offset - 8;
				// Now put the byte in it out destination at destinationStartByte (sequential).
				destination[destinationStartByte++] = value;
			}

			// The return value and newBuffer are always the same value.
			newBuffer = buffer;
			return (newBuffer);
		}

		/// <summary> 
		/// This method can extract bits from the input array. It extracts some BYTE data from Bytes: for example 5 bits 
		/// from the 7th bit of the first Byte.
		/// 
		/// 1st BYTE      2nd BYTE     3rd BYTE     4th BYTE (Result)
		/// 7 6 5 4 3 2 1 x    x x x x x x x x    x x x 7 6 5 4 3    x x x 7 6 5 4 3     
		///               |                        |^^^^^^^^^^^|                        
		/// bitPosition --|                                  |--- bitLength
		/// </summary> 
		/// <param name="commandData">Byte Array</param>
		/// <param name="bitPosition">Bit Position</param>
		/// <param name="bitLength">Bit Length</param>
		/// <returns>Byte Array</returns>
		public static byte[] ExtractByteData(byte[] commandData, int bitPosition, int bitLength)
		{
			// bitPosition and bitLength are not checked, so a range past the end of commandData
			// throws IndexOutOfRangeException. bitLength must be at least 1.
			if (commandData == null)
			{
				throw new ArgumentNullException("commandData");
			}

			int startByteIndex = bitPosition / 8;
			// The index of the byte holding the last bit. Without the minus 1, a range ending
			// exactly on a byte boundary would read one byte too many.
			int endByteIndex = (bitPosition + bitLength -1) / 8; //minus 1 is very important!!!
			int startByteBitOffset = bitPosition % 8;

			// When startByteBitOffset is 0 this mask is 0, so nothing is taken from the next byte
			// and each byte is copied as it is.
			byte endByteMask = (byte)(0xff<<(8-startByteBitOffset));

			int resultByteLength = endByteIndex - startByteIndex + 1;
			byte[] result = new byte[resultByteLength];
			for (int i = startByteIndex; i <= endByteIndex; i++)
			{
				// Every byte is shifted left by the start offset, and the top bits of the next
				// byte fill the gap. The data is left-aligned until the final shift.
				byte value = (byte)(commandData[i]<<startByteBitOffset);
				if(i<endByteIndex)
				{
					value = (byte)(value|((commandData[i+1] & endByteMask)>>(8-startByteBitOffset)));
				}

				result[i-startByteIndex] = value;
			}

			byte resultEndByteMask = (byte)(0xff<<startByteBitOffset);
			// Example: bitPosition 61 with bitLength 3 gives offset 5. The byte data[7] << 5 is
			// masked with 0xE0 and then shifted right by 5, which leaves the low 3 bits of byte 7.
			result[result.Length-1] &= resultEndByteMask;
			
			//shift right
			if(bitLength%8!=0)
			{
				// Right-aligns the value so its last bit lands in bit 0 of its last byte. The
				// output is big-endian.
				BitOperations.RightShift(ref result, 8 - bitLength%8);
			}

			// A range that starts inside a byte can touch one byte more than the value needs;
			// that byte holds only the bits after the value and is dropped.
			Array.Resize(ref result, (bitLength + 7) / 8);

			return result;
		}

		/// <summary>
		/// Right shifts the content of the buffer array by the specified numbers of bits.
		/// 
		/// For buffer = { 0x50, 0x57 } and bits = 2:
		/// Result: buffer = { 0x14, 0x15 }
		/// </summary>
		/// <param name="buffer">The buffer.</param>
		/// <param name="bits">The amount of bits to shift the buffer to the right.</param>
		private static void RightShift(ref byte[] buffer, int bits)
		{
			// bits must be between 0 and 8. The 8 - bits below would otherwise be a negative or an
			// oversized shift count.
			if (bits < 0 || bits > 8)
				throw new ArgumentException("Invalid bits value, it should be within 0~8.", "bits");

			byte leftRest = 0;
			for (int i = 0; i < buffer.Length; i++)
			{
				byte current = buffer[i];

				// shift right
				buffer[i] = (byte)((byte)(current >> bits) | leftRest);
				// The low bits pushed out of this byte become the high bits of the next byte. What
				// falls off the last byte is lost.
				leftRest = (byte)(current << (8 - bits));
			}
		}

		/// <summary>
		/// Reverses the bytes without swapping the nibbles or using other bitwise operations. 
		/// This is useful to convert from big-endian to little-endian and vice versa.
		/// </summary>
		/// <param name="byteArray">The byte array.</param>
		/// <returns>An array with the bytes in reversed order.</returns>
		public static byte[] Swap(byte[] byteArray)
		{
			if (byteArray == null)
			{
				throw new ArgumentNullException("byteArray");
			}

			int length = byteArray.Length;
			// Arrays of length 0 or 1 are returned as the same instance, while longer ones get a
			// new array. Callers must not rely on getting a copy.
			if (length <= 1)
			{
				return byteArray;
			}

			byte[] resultByteArray = new byte[byteArray.Length];
			for (int i = 0; i < length; i++)
			{
				resultByteArray[i] = byteArray[length - 1 - i];
			}

			return resultByteArray;
		}

		/// <summary>
		/// Converts to int value.
		/// </summary>
		/// <param name="parameterData">The parameter data.</param>
		/// <returns><see cref="System.Int32"/></returns>
		public static int ConvertToInt(byte[] parameterData)
		{
			if (parameterData == null)
			{
				throw new ArgumentNullException("parameterData");
			}

			if (parameterData.Length == 1)
			{
				// if parameterData represents a negative sbyte, extend it with '1' otherwise with '0'
				byte extendedByte = ((parameterData[0] & 0x80) == 0x80) ? (byte)0xff : (byte)0x00; 

				// Example: { 0x80 } becomes 0x80, 0xFF, which is -128.
				return BitConverter.ToInt16(new byte[2] { parameterData[0], extendedByte }, 0);
			}

			if (parameterData.Length == 2)
			{
                // A 2-byte value is read as Int16, so it stays negative when widened to int.
                return BitConverter.ToInt16(parameterData, 0);
			}

			if (parameterData.Length == 3)
			{
				// if parameterData represents a negative short, extend it with '1' otherwise with '0'
				byte extendedByte = ((parameterData[2] & 0x80) == 0x80) ? (byte)0xff : (byte)0x00;

				// Example: { 0x00, 0x00, 0x80 } is extended with 0xFF, which gives -8388608.
				return BitConverter.ToInt32(new byte[4] { parameterData[0], parameterData[1], parameterData[2], extendedByte }, 0);
			}

			if (parameterData.Length == 4)
			{
                return BitConverter.ToInt32(parameterData, 0);
			}

			throw new ArgumentException("Invalid length of parameterData array.", "parameterData");
		}

		/// <summary>
		/// Converts to UInt value.
		/// </summary>
		/// <param name="parameterData">The parameter data.</param>
		/// <returns><see cref="System.UInt32"/></returns>
		public static uint ConvertToUInt(byte[] parameterData)
		{
			if (parameterData == null)
			{
				throw new ArgumentNullException("parameterData");
			}

			if (parameterData.Length == 1)
			{
				return parameterData[0];
			}

			if (parameterData.Length == 2)
			{
				return BitConverter.ToUInt16(parameterData, 0);
			}

			if (parameterData.Length == 3)
			{
				return BitConverter.ToUInt32(new byte[4] { parameterData[0], parameterData[1], parameterData[2], 0x00}, 0);
			}

			if (parameterData.Length == 4)
			{
				return BitConverter.ToUInt32(parameterData, 0);
			}

			throw new ArgumentException("Invalid length of parameterData array.", "parameterData");
		}
	}
}
