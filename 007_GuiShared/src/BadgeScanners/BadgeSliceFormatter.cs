using System;
using System.Linq;
using System.Text;

namespace GuiShared.BadgeScanners
{
	[Serializable]
	public class BadgeSliceFormatter
	{
		public string FreeText;

		public int StartBit;
		public int BitCount;
		
		public bool IsHexFormat;
		public bool IsHexLowerCase;
		public int FixedDigits;

		/// <summary>
		/// Entry n holds the low n bits set; index 0 is an empty mask. Indexes must stay within 0
		/// to 7.
		/// </summary>
		public static readonly byte[] BIT_MASK_RIGHT_SHIFT_LOOKUP = { 0, 0b1, 0b11, 0b111, 0b1111, 0b1_1111, 0b11_1111, 0b111_1111 };

		/// <summary>
		/// Left for the JSON deserializer.
		/// </summary>
		private BadgeSliceFormatter() { }

		public BadgeSliceFormatter(string text)
		{
			FreeText = text;
		}

		public BadgeSliceFormatter(int startBit, int bitCount, bool isHexFormat, bool isHexLowerCase, int numFixedDigits)
		{
			FreeText = null;
			
			StartBit = startBit;
			BitCount = bitCount;
			
			IsHexFormat = isHexFormat;
			IsHexLowerCase = isHexLowerCase;
			FixedDigits = numFixedDigits;
		}
		
		public string GetSliceString(byte[] bytes)
		{
			// A free-text slice is emitted literally and ignores the badge bits.
			if (FreeText != null)
				return FreeText;

			return FormatSlice(bytes, StartBit, BitCount, IsHexFormat, IsHexLowerCase, FixedDigits);
		}

		//NOTE: for dotnet, decimal can accept up to a 12 byte/96 bit decimal
		private static string FormatSlice(byte[] byteArray, int startBit, int numBits, bool isHexFormat, bool isHexLowerCase, int fixedDigits)
		{
			var totalBits = (byteArray?.Length ?? 0) * 8;

			// -1 means "to the end of the data". Example: 32 bits with StartBit 8 gives 24 bits.
			if (numBits == -1)
			{
				numBits = totalBits - startBit;
				if (numBits < 0)
					numBits = 0;
			}

			if (byteArray == null || startBit < 0 || numBits < 0)
				return null;
			
			// A start beyond the data gives an empty slice, formatted as "0", rather than null.
			if (startBit > totalBits)
			{
				startBit = 0;
				numBits = 0;
			}

			if (startBit + numBits > totalBits)
			{
				numBits = totalBits - startBit;
			}

			// 12 bytes is the 96-bit limit of decimal; longer slices can only be formatted as hex.
			
			//The startBit is the bit index within the first (most significant) byte which the first bit of the slice is found
			int startBitWithinByte = startBit & 7;

			//Grab just the bytes we will be using
			int numBytes = numBits >> 3;
			if ((numBits & 7) != 0)
				numBytes++;

			if (!isHexFormat && numBytes > 12)
				return null;
			var scratchBytes = new byte[Math.Max(12, numBytes)];
			
			//Convert to pre-pad byte array representing the slice's bytes
			int i = numBytes - 1;
			int srcByteRidx = i + (startBit >> 3);//start from here and go down, copying bytes to scratchBytes
			int rightShiftCarry;
			byte rightMask = BIT_MASK_RIGHT_SHIFT_LOOKUP[startBitWithinByte];

			// The carry supplies the bits shifted in from the next lower byte when the slice is
			// not byte-aligned.
			if (startBitWithinByte != 0 && srcByteRidx < byteArray.Length - 1)
			{
				rightShiftCarry = byteArray[srcByteRidx + 1] & rightMask;
			}
			else
			{
				rightShiftCarry = 0;
			}

			for (int j = i; j >= 0; j--)
			{
				scratchBytes[j] = (byte)((byteArray[srcByteRidx] >> startBitWithinByte) | 
				                         (rightShiftCarry << (8 - startBitWithinByte)));
				
				rightShiftCarry = byteArray[srcByteRidx] & rightMask;

				srcByteRidx--;
			}

			//Extremely hacky
			var numBitsLastByte = (numBits & 7);
			if (numBitsLastByte > 0)
			{
				scratchBytes[numBytes - 1] &= BIT_MASK_RIGHT_SHIFT_LOOKUP[numBitsLastByte];
			}

			string sliceString;
			if (isHexFormat)
			{
				sliceString = string.Join("", scratchBytes.Take(numBytes).Reverse().Select(b => b.ToString(isHexLowerCase ? "x2" : "X2")));
				// Leading zeros are trimmed, with "0" kept for a zero value, so padding comes only
				// from FixedDigits.
				sliceString = sliceString.TrimStart('0');
				if (String.IsNullOrEmpty(sliceString))
					sliceString = "0";
			}
			else
			{
				//Convert to decimal
				int lo = (scratchBytes[0]) + (scratchBytes[1] << 8) + (scratchBytes[2] << 16) + (scratchBytes[3] << 24);
				int mid = (scratchBytes[4]) + (scratchBytes[5] << 8) + (scratchBytes[6] << 16) + (scratchBytes[7] << 24);
				int hi = (scratchBytes[8]) + (scratchBytes[9] << 8) + (scratchBytes[10] << 16) + (scratchBytes[11] << 24);
				var dec = new decimal(lo, mid, hi, false, 0);
				sliceString = dec.ToString();
			}

			if (fixedDigits == 0)
				return sliceString;

			// FixedDigits left-pads short values and keeps the rightmost digits of long ones.
			// Example: 5 digits of "1234567" gives "34567".
			if (fixedDigits > sliceString.Length)
			{
				return sliceString.PadLeft(fixedDigits, '0');
			}
			
			return sliceString.Substring(sliceString.Length - fixedDigits);
		}

		public string LogInfo()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append($"{nameof(StartBit)}: {StartBit}; ");
			stringBuilder.Append($"{nameof(BitCount)}: {BitCount}; ");
			stringBuilder.Append($"{nameof(IsHexFormat)}: {IsHexFormat}; ");
			return stringBuilder.ToString();
		}
	}
}
