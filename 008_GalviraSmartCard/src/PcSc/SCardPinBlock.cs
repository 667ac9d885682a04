/*
 * Holds the layout of a PIN block and packs it into single configuration bytes. Each method throws
 * NotSupportedException for values too large for its bit field.
 */
using System;

namespace Galvira.SmartCard.PcSc
{
	public class SCardPinBlock
	{
		public SCardPinAttributes	Attributes;
		public int					PINBlockLength;
		public int					NbCharMin;
		public int					NbCharMax;
		public int					PINBitOffset;
		public int					NbCharBitLength;
		public int					NbCharBitOffset;

		internal byte GetPinFormatString()
		{
			byte	PinFormatString;

			// A whole-byte offset sets bit 0x80 and stores the byte count in bits 3 to 6, so
			// PINBitOffset 16 gives byte offset 2 and 0x80 | 0x10 = 0x90. Otherwise the bit offset
			// itself, up to 15, goes in bits 3 to 6 with 0x80 clear, so 4 gives 0x20.
			if((PINBitOffset & 7) == 0)
			{
				int nByteOffset = PINBitOffset >> 3;
				if (nByteOffset > 15)
				{
					throw new NotSupportedException("SCardPinBlock.PINBitOffset");
				}
				PinFormatString = (byte) (0x80 | (nByteOffset << 3));
			}

			else
			{
				if (PINBitOffset > 15)
				{
					throw new NotSupportedException("SCardPinBlock.PINBitOffset");
				}
				PinFormatString = (byte) (PINBitOffset << 3);
			}

			if ((Attributes & SCardPinAttributes.RightJustified) != 0)
			{
				PinFormatString |= 0x04;
			}

			// BCD is tested first, so when both BCD and Ascii are set the result carries 0x01;
			// with neither set, the method throws.
			if ((Attributes & SCardPinAttributes.BCD) != 0)
			{
				PinFormatString |= 0x01;
			}
			else if ((Attributes & SCardPinAttributes.Ascii) != 0)
			{
				PinFormatString |= 0x02;
			}
			else
			{
				throw new NotSupportedException("SCardPinBlock.Attributes");
			}

			return PinFormatString;
		}

		internal byte GetPinBlockString()
		{
			if (NbCharBitLength > 15)
			{
				throw new NotSupportedException("SCardPinBlock.NbCharBitLength");
			}
			if (PINBlockLength > 15)
			{
				throw new NotSupportedException("SCardPinBlock.PINBlockLength");
			}
			// Packs two nibbles: NbCharBitLength 4 and PINBlockLength 8 give 0x48.
			return (byte) ((NbCharBitLength << 4) | PINBlockLength);
		}

		internal byte GetPinLengthFormat()
		{
			if (NbCharBitOffset > 15)
			{
				throw new NotSupportedException("SCardPinBlock.NbCharBitOffset");
			}
			return (byte)NbCharBitOffset;
		}
	}
}
