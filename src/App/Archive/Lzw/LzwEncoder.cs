namespace App.Archive.Lzw
{
	/// <summary>
	/// Class that will compress a byte array using LZW
	/// </summary>
	internal class LzwEncoder
	{
		static short bitsPerCode;	//How many bits do we want (usually 12)?
		static short hashShift;		

		static short maxValue;
		static short maxCode;

		static short tableSize;	// Should be a prime and 20% larger than maxValue

		static short[] codeValues = null;
		static ushort[] prefixCodes = null;
		static byte[] appendChars = null;
		static byte[] decodeStack = null;

		static int outputBitCount = 0;
		static uint outputBitBuffer = 0;

		static LzwEncoder() 
		{

			bitsPerCode = 12;
			tableSize = 5021;


			hashShift = (short) (bitsPerCode - 8);

			maxValue = (short) ((1 << bitsPerCode) - 1);
			maxCode = (short) (maxValue - 1);
		}


		/// <summary>
		/// Compresses a byte array using Lempel-Ziv-Welch compression
		/// </summary>
		/// <param name="input">The byte array to be compressed</param>
		/// <param name="output">The compressed byte array</param>
		/// <param name="inputLength">The original byte array's length</param>
		/// <returns>Length of the compressed byte array</returns>
		public static int Encode(byte[] input, byte[] output, 
			int inputLength)
		{
			// input must hold at least one byte, since input[0] is read unconditionally. Each code
			// takes 12 bits. State is static, so calls must not overlap.
			ushort nextCode, character, stringCode, index;
			int outputLength;
			int position;

			outputLength = 0;

			// Some state variables for OutputCode; make sure that these are
			//  reinitialized here!
			decodeStack = new byte[4000];
			codeValues = new short[tableSize];
			prefixCodes = new ushort[tableSize];
			appendChars = new byte[tableSize];
			outputBitCount = 0;
			outputBitBuffer = 0;


			// Codes 0-255 stand for single bytes, so the first table entry is 256.
			nextCode = 256;	// First entry symbol value.

			// Init link values to 0xffff (1111 1111 1111 1111)
			for(position=0; position<tableSize; position++)
				codeValues[position] = -1;

			// ENCODE the sucker
			position = 1;
			stringCode = input[0];

			for(position=1; position<inputLength; position++)
			{
				character = input[position];
				// Does the new char exist in the map (is it addressable)?
				index = (ushort) FindMatch(stringCode, character);

				if(codeValues[index] != -1)
					stringCode = (ushort) codeValues[index];
				else 
				{	// Unused slot
					// Once 4094 is used, the table stops growing, but codes are still emitted from
					// the entries already made.
					if(nextCode <= maxCode)
					{
						codeValues[index] = (short) nextCode++;
						prefixCodes[index] = stringCode;
						appendChars[index] = (byte) character;
					}

					// Puts 'stringCode' in the output stream.  Any full bytes
					//  are written to the output array.
					outputLength = OutputCode(output, stringCode, outputLength);

					// The byte that broke the match starts the next string.
					stringCode = character;
				}
			}

			outputLength = OutputCode(output, stringCode, outputLength);

			// Final code: maxValue (= 4095 if bitsPerCode = 12)

			outputLength = OutputCode(output, (ushort) maxValue, outputLength);

			// When an odd number of codes came before, this zero code pushes out the end marker's
			// last 4 bits. With an even count it adds one spare byte, which the decoder never
			// reads because it stops at 4095.
			outputLength = OutputCode(output, 0, outputLength);

            

			return(outputLength);
		}


		// Returns the table address for the prefix/character pair.  The
		//	address either holds -1 (available), or the desired combination of
		//	appendChars & prefixCodes.
		static int FindMatch(ushort prefix, ushort character)
		{
			int hashIndex, offset;

			// Example: prefix 65 and byte 66 give 66 << 4 = 1056, and 1056 XOR 65 = 1121. The
			// result never exceeds 4095, which lies inside the 5021 slots.
			hashIndex = character << hashShift ^ prefix;

			// Probe step. Since 5021 is prime, any step from 1 to 5020 visits every slot. The
			// table holds at most 3839 entries, so a free slot is always found.
			if(hashIndex == 0)
				offset = 1;
			else
				offset = tableSize - hashIndex;

			// Follow the hash rule, which is simple decrement by 
			//  offset (wrap-around case checked).  
			//
			// Stops when:
			// a)  The slot is available, or
			// b)  Both the desired prefix and character match

			while(true)
			{
				
				if(codeValues[hashIndex] == -1)
					return(hashIndex);

				if(prefixCodes[hashIndex] == prefix && 
					appendChars[hashIndex] == character)
					return(hashIndex);
				
				hashIndex -= offset;

				// Wrap-around case
				if(hashIndex < 0)
					hashIndex += tableSize;
			}
		}	// End FindMatch

		// Puts 'code' in the output stream.  Any full bytes
		//  are written to the output array.
		static int OutputCode(byte[] output, ushort code, int outputLength) 
		{

			// Bits are kept top-aligned: a new code goes right below those still pending. For
			// example, with 4 bits pending it is shifted by 32 - 12 - 4 = 16.
			outputBitBuffer |= ((uint) code) << (32-bitsPerCode - outputBitCount);
			outputBitCount += bitsPerCode;

			// At most 16 bits are pending here, so one or two bytes go out and 0 or 4 bits stay
			// behind.
			while(outputBitCount >= 8)
			{
				output[outputLength++] = (byte) (outputBitBuffer >> 24);
				outputBitBuffer <<= 8;
				outputBitCount -= 8;
			}

			return (outputLength);
		}


	}	//End LzwEncoder
}
