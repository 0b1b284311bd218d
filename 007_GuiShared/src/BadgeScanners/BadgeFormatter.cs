/*
 * Turns raw badge reader bytes into a badge string. GetFormattedBadge can reject reads of the
 * wrong bit length and can apply hardware corrections: inversion first, then either byte reversal
 * or full bit reversal. It then asks each BadgeSliceFormatter in Slices for its piece and joins
 * the pieces in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GuiShared.BadgeScanners
{
	[Serializable]
	public class BadgeFormatter
	{
		public bool ReverseBytes;
		public bool ReverseBits;
		public bool InvertBits;

		public bool EnforceBitCount;
		public int ExpectedBitCount;

		public List<BadgeSliceFormatter> Slices;

		/// <summary>
		/// InvertBits and ReverseBits modify the caller's array in place, while ReverseBytes works
		/// on a copy. A null result means either a bit-count mismatch or a slice that could not be
		/// formatted.
		/// </summary>
		public string GetFormattedBadge(byte[] bytes, int bitCount, bool applyHardwareOptions = false)
		{
			if (EnforceBitCount && bitCount != ExpectedBitCount)
				return null;

			if (applyHardwareOptions)
			{
				if (InvertBits)
				{
					//Flip all the bits
					for (int i = 0; i < bytes.Length; i++)
					{
						bytes[i] = (byte)~bytes[i];
					}

					//Reset any unused bits
					if ((bitCount & 7) != 0)
					{
						var lastByteMask = BadgeSliceFormatter.BIT_MASK_RIGHT_SHIFT_LOOKUP[bitCount & 7];
						// Inversion also sets the padding bits of the partial last byte, so only
						// its low bitCount & 7 bits are kept; 26 bits keeps the low 2.
						bytes[bytes.Length - 1] &= lastByteMask;
					}
				}

				if (ReverseBytes)
				{
					//Easy, just reverse the order of the bytes
					bytes = bytes.Reverse().ToArray();
				}
				else if (ReverseBits)
				{
					//Harder, we need to create a new set of bytes as they are bit reversed

					var newBytes = new byte[bytes.Length];
					// The whole array is shifted left by the number of padding bits, carrying
					// between bytes, so after the full reversal below the padding sits at the top
					// of the last byte. For 26 bits, (8 - 26) & 7 = 6, and the mask keeps each
					// byte's top 6 bits as the carry; whole bytes give an offset of 0.
					int bitOffset = (8 - bitCount) & 7;
					byte bitMask = (byte)~BadgeSliceFormatter.BIT_MASK_RIGHT_SHIFT_LOOKUP[8 - bitOffset & 7];
					int carriedBits = 0;

					for (int i = 0; i < bytes.Length; i++)
					{
						newBytes[i] = (byte)((bytes[i] << bitOffset) | (carriedBits >> (8 - bitOffset)));
						carriedBits = bytes[i] & bitMask;
					}

					//Reverse the bits using magic bit fiddling logic
					for (int i = 0; i < bytes.Length; i++)
					{
						var o = newBytes[i];
						// Reverses the bits of one byte by multiply-and-mask arithmetic, so 0x01
						// becomes 0x80.
						newBytes[i] = (byte)((((o * 0x802 & 0x22110) | (o * 0x8020 & 0x88440)) * 0x10101) >> 16);
					}

					//Assemble the result
					int j = bytes.Length - 1;
					for (int i = 0; i < bytes.Length; i++)
					{
						bytes[i] = newBytes[j--];
					}
				}
			}

			var badgeSlices = Slices.Select(s => s.GetSliceString(bytes)).ToArray();

			if (badgeSlices.Any(s => s == null))
				return null;
			
			return string.Join("", badgeSlices);
		}

		public string LogInfo()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append($"{nameof(ReverseBytes)}: {ReverseBytes}; ");
			stringBuilder.Append($"{nameof(ReverseBits)}: {ReverseBits}; ");
			stringBuilder.Append($"{nameof(InvertBits)}: {InvertBits}; ");
			stringBuilder.Append($"{nameof(EnforceBitCount)}: {EnforceBitCount}; ");
			stringBuilder.Append($"{nameof(ExpectedBitCount)}: {ExpectedBitCount}; ");
			stringBuilder.Append(String.Join(",", Slices.Select(s => s.LogInfo())));
			return stringBuilder.ToString();
		}
	}
}
