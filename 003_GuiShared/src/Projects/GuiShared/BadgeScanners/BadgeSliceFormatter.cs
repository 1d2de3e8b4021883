using System;
using System.Linq;
using System.Text;

namespace GuiShared.BadgeScanners
{
	[Serializable]
	public class BadgeSliceFormatter
	{
		private BadgeSliceFormatter()
		{
			// Empty parameterless constructor for serialization assist
		}

		public BadgeSliceFormatter( string text )
		{
			FreeText = text;
		}

		public BadgeSliceFormatter( int startBit, int bitCount, bool isHexFormat, bool isHexLowerCase, int numFixedDigits )
		{
			FreeText = null;
			StartBit = startBit;
			BitCount = bitCount;
			IsHexFormat = isHexFormat;
			IsHexLowerCase = isHexLowerCase;
			FixedDigits = numFixedDigits;
		}

		public string FreeText;
		public int StartBit;
		public int BitCount;
		public bool IsHexFormat;
		public bool IsHexLowerCase;
		public int FixedDigits;

		// Bitmask lookups for the right aligned value for each number of bits taken in
		public static readonly byte[] BIT_MASK_RIGHT_SHIFT_LOOKUP = new byte[]
		{
			(byte)0b00000000,
			(byte)0b00000001,
			(byte)0b00000011,
			(byte)0b00000111,
			(byte)0b00001111,
			(byte)0b00011111,
			(byte)0b00111111,
			(byte)0b01111111
		};

		public string GetSliceString( byte[] bytes )
		{
			// A non-null FreeText makes the slice a literal, and the bytes are ignored.
			if( FreeText != null )
			{
				return FreeText;
			}
			else
			{
				return FormatSlice( bytes, StartBit, BitCount, IsHexFormat, IsHexLowerCase, FixedDigits );
			}
		}

		private static string FormatSlice( byte[] byteArray, int startBit, int numBits, bool isHexFormat, bool isHexLowerCase, int fixedDigits )
		{
			int totalBitsAvailable = ( byteArray?.Length ?? 0 ) * 8;
			// -1 means take every bit from StartBit to the end; for example, 4 bytes with StartBit
			// 10 gives 22 bits.
			if( numBits == -1 )
			{
				//take the remainder
				numBits = totalBitsAvailable - startBit;
				if( numBits < 0 )
				{
					numBits = 0;
				}
			}

			// Validation
			if( byteArray == null ||
				startBit < 0 ||
				numBits < 0 )
			{
				return null;
			}

			// Cap to max bits if too big
			if( startBit > totalBitsAvailable )
			{
				startBit = 0;
				numBits = 0;
			}
			if( startBit + numBits > totalBitsAvailable )
			{
				numBits = totalBitsAvailable - startBit;
			}

			// Index storage
			byte[] outputIndex = new byte[12];

			// Starting indexes
			int innerBit = startBit % 8;
			int currentByte = startBit / 8;

			byte legacyBitMask = BIT_MASK_RIGHT_SHIFT_LOOKUP[innerBit];

			// Full bytes set
			int maxIndex = ( numBits >> 3 ) + ( ( numBits % 8 ) > 0 ? 1 : 0 );
			int maxInputIndex = maxIndex - 1 + currentByte;

			int previousBytesRightBits;
			// Seeds the carry from the byte after the slice. With StartBit 4 and 8 bits, the
			// output is (b0 >> 4) | ((b1 & 0x0F) << 4), which is bits 4-11.
			if( innerBit != 0 && maxInputIndex < byteArray.Length - 1 )
			{
				// Seed the first rollover so we have something to work with
				previousBytesRightBits = byteArray[maxInputIndex + 1] & legacyBitMask;
			}
			else
			{
				previousBytesRightBits = 0;
			}

			// Perform the aligned byte copies (left to Right) (right to left in hardware terms)
			for( int outputIndexIdx = maxIndex - 1; outputIndexIdx >= 0; outputIndexIdx-- )
			{
				// Shift the new value to align the right and grab the right bits from the previous value
				outputIndex[outputIndexIdx] = (byte)( ( byteArray[maxInputIndex] >> innerBit ) | ( previousBytesRightBits << ( 8 - innerBit ) ) );
				// The low innerBit bits of this byte become the top bits of the next lower output
				// byte.
				previousBytesRightBits = ( byteArray[maxInputIndex] & legacyBitMask );

				maxInputIndex--;
			}

			// Ensure the first byte does not have any extraneous bits past the desired value
			int bitsOnLastByte = ( numBits & 7 );
			if( bitsOnLastByte > 0 )
			{
				outputIndex[( numBits >> 3 ) + ( ( numBits % 8 ) > 0 ? 1 : 0 ) - 1] &= BIT_MASK_RIGHT_SHIFT_LOOKUP[bitsOnLastByte];
			}
			// Done constructing the bytes

			string returnValue;
			if( isHexFormat )
			{
				// Output bytes are stored least significant first, so they are reversed before
				// printing. An all-zero value trims to empty and becomes "0".
				returnValue = string.Join( "", outputIndex.Take( maxIndex ).Reverse().Select( b => b.ToString( isHexLowerCase ? "x2" : "X2" ) ) );
				returnValue = returnValue.TrimStart( '0' );
				if( string.IsNullOrEmpty( returnValue ) )
				{
					returnValue = "0";
				}
			}
			else // If decimal format
			{
				// A byte shifted into bit 24 can make the int negative; decimal reads each part as
				// its raw 32 bits.
				int dataLow = outputIndex[0] +
								( outputIndex[1] << 8 ) +
								( outputIndex[2] << 16 ) +
								( outputIndex[3] << 24 );

				//maximum of 79,228,162,514,264,337,593,543,950,335 handled by decimal
				int dataMid = outputIndex[4] +
							( outputIndex[5] << 8 ) +
							( outputIndex[6] << 16 ) +
							( outputIndex[7] << 24 );
				int dataHigh = outputIndex[8] +
							( outputIndex[9] << 8 ) +
							( outputIndex[10] << 16 ) +
							( outputIndex[11] << 24 );
				decimal dataAsDecimal = new decimal( dataLow, dataMid, dataHigh, false, 0 );
				returnValue = dataAsDecimal.ToString();
			}

			// Apply any padding needed, cutting off the front of the string if needed
			if( fixedDigits == 0 )
			{
				return returnValue;
			}
			else if( fixedDigits > returnValue.Length )
			{
				return returnValue.PadLeft( fixedDigits, '0' );
			}
			else // Truncate the string
			{
				return returnValue.Substring( returnValue.Length - fixedDigits );
			}
		}

		public string LogInfo()
		{
			var s = new StringBuilder();
			s.Append( $"{nameof( StartBit )}: {StartBit}; " );
			s.Append( $"{nameof( BitCount )}: {BitCount}; " );
			s.Append( $"{nameof( IsHexFormat )}: {IsHexFormat}; " );
			return s.ToString();
		}
	}
}
