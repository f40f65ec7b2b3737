namespace App.Archive.Lzw
{
	/// <summary>
	/// Class that will decompress an LZW compressed byte array
	/// </summary>
	internal class LzwDecoder
	{
		static short bitsPerCode;	//How many bits do we want (usually 12)?
		static short hashShift;		

		static short maxValue;
		static short maxCode;

		static short[] codeValues = null;
		static ushort[] prefixCodes = null;
		static byte[] appendChars = null;
		static byte[] decodeStack = null;

		static short tableSize;	// Should be a prime and 20% larger than maxValue
		
		static int inputBitCount = 0; 
		static uint inputBitBuffer = 0;
		static int inputPosition = 0;

		/// <summary>
		/// Codes are 12 bits: 4095 marks the end of the stream, and 4094 is the last code the table
		/// may hold. These values must match LzwEncoder.
		/// </summary>
		static LzwDecoder() 
		{

			bitsPerCode = 12;
			tableSize = 5021;
			inputBitCount = 0;
			inputBitBuffer = 0;


			hashShift = (short) (bitsPerCode - 8);

			maxValue = (short) ((1 << bitsPerCode) - 1);
			maxCode = (short) (maxValue - 1);
			decodeStack = new byte[4000];

		}



		/// <summary>
		/// State lives in static fields and is reset on each call, so calls must not run at the
		/// same time. output must hold the whole decoded data.
		/// </summary>
		public static int Decode(byte[] input, byte[] output) 
		{
			ushort nextCode, newCode, oldCode, character;
			int outputLength = 0;

			inputBitCount = 0;
			inputBitBuffer = 0;
			inputPosition = 0;

			decodeStack = new byte[4000];
			codeValues = new short[tableSize];
			prefixCodes = new ushort[tableSize];
			appendChars = new byte[tableSize];


			nextCode = 256;
			
			// The first code always stands for a single byte, so it is written as is.
			oldCode = InputCode(input);
			character = oldCode;
			output[outputLength++] = (byte) oldCode;

			while(true) 
			{
				newCode = InputCode(input);
				
				if (newCode == maxValue) 
				{
					break;
				}

				int stackIndex;
				// A code not yet in the table can only be the one being added now: the previous
				// string plus its own first byte. That byte goes in slot 0, since the stack holds
				// the string reversed.
				if(newCode >= nextCode) 
				{
					decodeStack[0] = (byte) character;
					stackIndex = DecodeString(ref decodeStack, oldCode, 1);
				}
				else 
					stackIndex = DecodeString(ref decodeStack, newCode, 0);

				// The top of the stack is the string's first byte; it becomes the appended byte of
				// the next table entry.
				character = decodeStack[stackIndex];

				while(stackIndex >= 0)
					output[outputLength++] = decodeStack[stackIndex--];

				// Stops adding at 4094, the same point as the encoder, so both tables stay in
				// step.
				if(nextCode <= maxCode) 
				{
					prefixCodes[nextCode] = oldCode;
					appendChars[nextCode] = (byte) character;
					nextCode++;
				}

				oldCode = newCode;
			}

			return (outputLength);
		}

		//Used in decompress, writes the string for a code into the buffer in reverse order
		static int DecodeString(ref byte[] buffer, ushort code, int count)
		{
 
			for ( ; code > 255; code = prefixCodes[code])
				buffer[count++] = appendChars[code];

			buffer[count] = (byte) code;

			return (count);
		}


		//Grabs the next 12 bits from the input, and makes them into a short.
		//The buffer is filled ahead of the code, so past the end of the input it takes zeros.
		static ushort InputCode(byte[] input) 
		{
			for(; inputBitCount <= 24; inputBitCount += 8) 
				inputBitBuffer |= ((uint) (inputPosition < input.Length ? input[inputPosition++] : 0)) << 
					(24-inputBitCount);
			
			ushort code = (ushort) (inputBitBuffer >> (32-bitsPerCode));
			inputBitBuffer <<= bitsPerCode;
			inputBitCount -= bitsPerCode;

			return(code);
		}


	} 
}
