using System;


namespace Galvira.SmartCard
{
	/// <summary>
	/// PIN block parameters for direct PIN verification and modification
	/// </summary>
	public class SCardPinBlock
	{
		/// <summary>
		/// Block attributes
		/// </summary>
		public SCardPinAttributes Attributes;

		/// <summary>
		/// Block total length
		/// </summary>
		public int PINBlockLength;

		/// <summary>
		/// Min num chars
		/// </summary>
		public int NbCharMin;

		/// <summary>
		/// Max num chars
		/// </summary>
		public int NbCharMax;

		/// <summary>
		/// Start PIN bit offset in PIN block
		/// </summary>
		public int PINBitOffset;

		/// <summary>
		/// Length in bits of a single character in block
		/// </summary>
		public int NbCharBitLength;

		/// <summary>
		/// Bit offset of a single character in block
		/// </summary>
		public int NbCharBitOffset;


		/// <summary>
		/// Generate a byte containing PIN attributes
		/// </summary>
		internal byte GetPinFormatString()
		{
			// Layout: bit 7 is set for a whole-byte offset, bits 3 to 6 hold the offset in bytes
			// or bits, bit 2 is right justification, and bits 0 and 1 are the encoding. Example:
			// PINBitOffset 8 with BCD gives 0x89, and offset 5 with BCD gives 0x29.
			byte bFormat;

			//
			// Format
			//

			if ((PINBitOffset & 7) == 0)
			{
				//
				// Byte-oriented offset
				//

				int nByteOffset = PINBitOffset >> 3;

				// Byte offsets run from 0 to 15, so a PINBitOffset that is a multiple of 8 may be
				// at most 120.
				if (nByteOffset > 15)
					throw new NotSupportedException("SCardPinBlock.PINBitOffset");

				bFormat = (byte) (0x80 + (nByteOffset << 3));
			}
			else
			{
				//
				// Bit-oriented offset
				//

				if (PINBitOffset > 15)
					throw new NotSupportedException("SCardPinBlock.PINBitOffset");

				bFormat = (byte) (PINBitOffset << 3);
			}

			//
			// Justification
			//

			if ((Attributes & SCardPinAttributes.RightJustified) != 0)
				bFormat |= 0x04;

			//
			// Format string
			//

			if ((Attributes & SCardPinAttributes.BCD) != 0)
				bFormat |= 0x01;
			else if ((Attributes & SCardPinAttributes.Ascii) != 0)
				bFormat |= 0x02;
			else
				throw new NotSupportedException("SCardPinBlock.Attributes");

			//
			// Done
			//

			return bFormat;
		}


		/// <summary>
		/// Generate a byte containing PIN block lengths
		/// </summary>
		internal byte GetPinBlockString()
		{
			//
			// Bad parameter check
			//

			if (NbCharBitLength > 15)
				throw new NotSupportedException("SCardPinBlock.NbCharBitLength");

			if (PINBlockLength > 15)
				throw new NotSupportedException("SCardPinBlock.PINBlockLength");

			//
			// Build byte
			//

			byte bBlockString = (byte) ((NbCharBitLength << 4) | PINBlockLength);
			return bBlockString;
		}


		/// <summary>
		/// Generate a byte containing PIN length info
		/// </summary>
		internal byte GetPinLengthFormat()
		{
			//
			// Bad parameter check
			//

			if (NbCharBitOffset > 15)
				throw new NotSupportedException("SCardPinBlock.NbCharBitOffset");

			//
			// Build byte
			//

			return (byte) NbCharBitOffset;
		}
	}
}
