using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Text;

namespace GuiShared.BadgeScanners
{
	/// <summary>
	/// Defines a configurable badge scan format.
	/// Allows for slashing the bits scanned into separate smaller number strings and combining those back together
	/// Allows for bit shifting, byte swapping, and bit reversing of the input data
	/// Allows for inputing and outputing as hex or decimal
	/// Allows for entirely ignoring an invalid bit count
	/// </summary>
	[Serializable]
	public class BadgeFormatter
	{
		// Apply bit swapping to the bits when on. ie. first becomes last, last becomes first
		public bool ReverseBytes;
		// Apply bit shifting to the bits when on. ie. <000001><000011><000010> becomes <000000><100001><100110>
		public bool ReverseBits;
		// Applied before ReverseBits and ReverseBytes
		public bool InvertBits;
		// Enforce that the accepted scans match the right number of bits
		public bool EnforceBitCount;
		public int ExpectedBitCount;
		public List<BadgeSliceFormatter> Slices;
		/// <summary>
		/// Returns null when an enforced bit count does not match or any slice is invalid. With
		/// applyHardwareOptions, InvertBits and ReverseBits write into the caller's array;
		/// ReverseBytes works on a new copy instead.
		/// </summary>
		public string GetFormattedBadge( byte[] bytes, int bitCount, bool applyHardwareOptions = false )
		{
			if( EnforceBitCount && bitCount != ExpectedBitCount )
			{
				return null;
			}

			if( applyHardwareOptions )
			{
				if( InvertBits )
				{
					for( int i = 0; i < bytes.Length; i++ )
					{
						bytes[i] = (byte)~bytes[i];
					}

					// Apply a detour bit mask to clean up the end bits to make up for awkward bit lengths
					if( ( bitCount & 7 ) != 0 )
					{
						// Worked number: bitCount 26 gives 26 & 7 = 2 and mask 0b00000011, so only
						// the 2 real bits of the last byte survive and the inverted padding stays
						// zero.
						byte bitMask = BadgeSliceFormatter.BIT_MASK_RIGHT_SHIFT_LOOKUP[bitCount & 7];
						bytes[bytes.Length - 1] &= bitMask;
					}
				}

				// ReverseBytes takes precedence, so ReverseBits is ignored when both are set.
				if( ReverseBytes )
				{
					bytes = bytes.Reverse().ToArray();
				}
				else if( ReverseBits )
				{
					// Copy bytes into newBytes. Perform bit reversal. Then copy newBytes into bytes
					byte[] newBytes = new byte[bytes.Length];
					// With bitCount 26, shift is 6. The 26 bits move up into positions 6-31 across
					// byte boundaries, so the full reversal below brings them back to positions
					// 0-25. This only lines up when bytes.Length is bitCount rounded up to whole
					// bytes.
					int shift = ( 8 - bitCount ) & 7;

					// Formatter for the last byte
					byte lastByteMask = (byte)~BadgeSliceFormatter.BIT_MASK_RIGHT_SHIFT_LOOKUP[( 8 - shift ) & 7];

					int carryBits = 0;
					for( int i = 0; i < bytes.Length; i++ )
					{
						// Shift the bits, accounting for boundaries between bytes
						newBytes[i] = (byte)( ( bytes[i] << shift ) | ( carryBits >> ( 8 - shift ) ) );
						carryBits = bytes[i] & lastByteMask;
					}

					// Data Bit Reversal Lookup
					for( int i = 0; i < bytes.Length; i++ )
					{
						int v = newBytes[i];
						// Reverses the 8 bits of v, so bit 0 becomes bit 7; for example 0x01
						// becomes 0x80.
						newBytes[i] = (byte)( ( ( ( v * 2050 ) & 139536 ) | ( ( v * 32800 ) & 558144 ) ) * 65793 >> 16 );
					}

					// Order Reversal
					int j = bytes.Length - 1;
					// Reversing the byte order on top of the per-byte reversal reverses the whole
					// bit string.
					for( int i = 0; i < bytes.Length; i++ )
					{
						bytes[i] = newBytes[j--];
					}
				}
			}

			// Slices read the transformed bytes and are joined in list order.
			var slices = Slices.Select( s => s.GetSliceString( bytes ) ).ToArray();

			// If any of the bit numbers were invalid return null
			if( slices.Any( s => s == null ) )
			{
				return null;
			}

			return string.Join( "", slices );
		}

		public string LogInfo()
		{
			var s = new StringBuilder();
			s.Append( $"{nameof( ReverseBytes )}: {ReverseBytes}; " );
			s.Append( $"{nameof( ReverseBits )}: {ReverseBits}; " );
			s.Append( $"{nameof( InvertBits )}: {InvertBits}; " );
			s.Append( $"{nameof( EnforceBitCount )}: {EnforceBitCount}; " );
			s.Append( $"{nameof( ExpectedBitCount )}: {ExpectedBitCount}; " );
			s.Append( string.Join( ",", Slices.Select( slice => slice.LogInfo() ) ) );
			return s.ToString();
		}
	}
	
	/// <summary>
	/// Serialization helper for the BadgeFormatter
	/// </summary>
	public static class BadgeFormatterSerialization
	{
		public static string SerializeToString( BadgeFormatter item )
		{
			return JsonConvert.SerializeObject( item );
		}

		public static BadgeFormatter DeserializeFromString( string serializedString )
		{
			return JsonConvert.DeserializeObject<BadgeFormatter>( serializedString );
		}
	}
}
