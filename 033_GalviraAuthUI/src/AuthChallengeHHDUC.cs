using System;
using Galvira.Crypto;

namespace Galvira.AuthUI
{
	/// <summary>
	/// Flicker-code challenge: parses the length-prefixed challenge string and builds the optical
	/// transmission block and matrix-code payload.
	/// </summary>
	public class AuthChallengeHHDUC
	{
		/// <summary>
		/// Versions starting with "1.4" use a three-digit length field and hex start-code header;
		/// anything else uses the two-digit layout. Any parse failure returns null instead of
		/// throwing.
		/// </summary>
		public static AuthChallengeHHDUC FromString(string sChallengeHHDUC, string sVersion)
		{
			if (sChallengeHHDUC == null) throw new ArgumentNullException();
			if (sChallengeHHDUC.Length < 4) throw new ArgumentException();

			try
			{
				return new AuthChallengeHHDUC(sChallengeHHDUC, (sVersion != null) && sVersion.StartsWith("1.4"));
			}
			catch
			{
			}

			return null;
		}

		private AuthChallengeHHDUC(string sChallengeHHDUC, bool fHHD140)
		{
			m_sChallengeHHDUC = sChallengeHHDUC;
			m_fHHD140 = fHHD140;
			_Parse(sChallengeHHDUC);
		}

		public string ChallengeHHDUC
		{
			get { return m_sChallengeHHDUC; }
		}

		public AuthChallengeHHDUCSequencer CreateSequencer()
		{
			return new AuthChallengeHHDUCSequencer(this);
		}

		/// <summary>
		/// Returns null when no start code was parsed. Layout: length byte, each element with its
		/// own length byte, then one byte with the Luhn nibble high and the parity nibble low.
		/// </summary>
		public byte[] CreateTransmissionBlock()
		{
			if(m_sStartCode == null) return null;

			//	Assemble transmission block
			byte[] vbBlock = new byte[256];
			int nOffset = 1; //	Save one byte for block length
			byte[] vbStartCode = _EncodeZKA(m_sStartCode);
			byte[] vbDE1 = _EncodeZKA(m_sDE1);
			byte[] vbDE2 = _EncodeZKA(m_sDE2);
			byte[] vbDE3 = _EncodeZKA(m_sDE3);
			int nLuhn = 0;
			byte b = 0;

			nLuhn += _Append(vbStartCode, vbBlock, true, ref nOffset);
			nLuhn += _Append(vbDE1, vbBlock, false, ref nOffset);
			nLuhn += _Append(vbDE2, vbBlock, false, ref nOffset);
			nLuhn += _Append(vbDE3, vbBlock, false, ref nOffset);

			//	Backpatch the length byte
			byte nBlockLength = (byte)nOffset;
			// The stored length excludes the trailing check byte, since nOffset is read before it
			// is appended.
			vbBlock[0] = nBlockLength;

			//	Compute Luhn correction nibble and parity nibble
			nLuhn = 10 - (nLuhn % 10);

			if (nLuhn == 10)
			{
				nLuhn = 0;
			}

			byte nParity = 0;

			// Parity XORs every nibble of the block including the length byte, but not the check
			// byte itself.
			for (int i = 0; i < nOffset; i++)
			{
				b = vbBlock[i];
				nParity ^= (byte)((b & 0x0F) ^ ((b >> 4) & 0x0F));
			}

			vbBlock[nOffset++] = (byte)((nLuhn << 4) + nParity);

			//	Create and return the block at exactly the right length
			byte[] vbResult = new byte[nOffset];
			System.Buffer.BlockCopy(vbBlock, 0, vbResult, 0, nOffset);
			return vbResult;
		}

		/// <summary>
		/// Assumes CreateTransmissionBlock did not return null; a challenge without start code
		/// throws here.
		/// </summary>
		public string CreateBQR()
		{
			byte[] vbBlock = CreateTransmissionBlock();

			int nPacketLength = 3 + vbBlock.Length + 2;
			byte[] vbPacket = new byte[nPacketLength]; //	Data + CRC

			//	Fill out the prefix
			vbPacket[0] = (byte)'D';
			vbPacket[1] = (byte)'K';
			vbPacket[2] = (byte)'N';

			System.Buffer.BlockCopy(vbBlock, 0, vbPacket, 3, vbBlock.Length);

			//	Fill out the postfix
			int nCRC = CryCRC.ComputeChecksum(vbPacket, 0, 3 + vbBlock.Length);
			vbPacket[nPacketLength - 2] = (byte)(nCRC >> 8);
			vbPacket[nPacketLength - 1] = (byte)(nCRC);

			//	XOR everything from the third byte on
			for (int i = 2; i < nPacketLength; i++)
			{
				char chXOR = ((i & 1) == 0) ? 'D' : 'K';
				vbPacket[i] ^= (byte)chXOR;
			}

			//	Convert to returnable string
			char[] achFinPacket = new char[nPacketLength];

			for (int i = 0; i < nPacketLength; i++)
			{
				achFinPacket[i] = (char)vbPacket[i];
			}

			return new String(achFinPacket);
		}


		private void _Parse(string sChallengeHHDUC)
		{
			int nOffset = 0;
			m_nControlByte = -1;

			//	Verify length of string
			int nLCSize = m_fHHD140 ? 3 : 2;

			// The length field counts everything after itself, e.g. "05" followed by five
			// characters.
			if (Int32.Parse(sChallengeHHDUC.Substring(nOffset, nLCSize)) + nLCSize != sChallengeHHDUC.Length)
			{
				throw new ArgumentException("LC");
			}

			nOffset += nLCSize;

			//	Determine type of Data Element parsing
			if (m_fHHD140)
			{
				//	Parse start code with special first length byte
				int nStartCodeLength = _FromHexDigit(sChallengeHHDUC[nOffset]) * 16 + _FromHexDigit(sChallengeHHDUC[nOffset + 1]);
				nOffset += 2;

				//	Check for control byte following length
				if ((nStartCodeLength & 0x80) != 0)
				{
					nStartCodeLength &= 0x7F;
					m_nControlByte = _FromHexDigit(sChallengeHHDUC[nOffset]) * 16 + _FromHexDigit(sChallengeHHDUC[nOffset + 1]);
					nOffset += 2;
				}

				m_sStartCode = sChallengeHHDUC.Substring(nOffset, nStartCodeLength);
				nOffset += nStartCodeLength;
			}
			else
			{
				//	Parse start code with version 1.3 parser
				m_sStartCode = _ParseDE(sChallengeHHDUC, ref nOffset);
			}

			//	Parse other data elements
			m_sDE1 = _ParseDE(sChallengeHHDUC, ref nOffset);
			m_sDE2 = _ParseDE(sChallengeHHDUC, ref nOffset);
			m_sDE3 = _ParseDE(sChallengeHHDUC, ref nOffset);
		}

		/// <summary>
		/// Maps text to the single-byte character set for the device; the listed umlauts and
		/// currency signs take the positions of brackets and similar ASCII characters, and other
		/// characters are truncated to their low byte.
		/// </summary>
		private static byte[] _EncodeZKA(string sText)
		{
			if (sText == null) return null;

			byte[] vbResult = new byte[sText.Length];

			for (int i = 0; i < sText.Length; i++)
			{
				char ch = sText[i];
				byte b;

				switch (ch)
				{
				case '#':			b = (byte)0x23; break;	//	allowed result 2: no conversion
				case '€':			b = (byte)0x24; break;	//	allowed result 1: "€" to "$"
				case '@':			b = (byte)0x40; break;	//	allowed result 2: no conversion
				case 'Ä':			b = (byte)0x5b; break;
				case 'Ö':			b = (byte)0x5c; break;
				case 'Ü':			b = (byte)0x5d; break;
				case '£':			b = (byte)0x5e; break;	//	allowed result 1: "£" to "^"
				case '`':			b = (byte)0x60; break;	//	allowed result 2: no conversion
				case 'ä':			b = (byte)0x7b; break;
				case 'ö':			b = (byte)0x7c; break;
				case 'ü':			b = (byte)0x7d; break;
				case 'ß':			b = (byte)0x7e; break;
				default:			b = (byte)ch; break;	//	no modifications
				}

				vbResult[i] = b;
			}

			return vbResult;
		}

		/// <summary>
		/// Returns null when fewer than two characters remain, so trailing elements are optional.
		/// Lengths are decimal; a value over 255 makes Byte.Parse throw.
		/// </summary>
		private static string _ParseDE(string sChallengeHHDUC, ref int nOffset)
		{
			string sDE = null;

			if (nOffset + 2 <= sChallengeHHDUC.Length)
			{
				byte nLength = Byte.Parse(sChallengeHHDUC.Substring(nOffset, 2));
				nOffset += 2;

				if(nOffset + nLength > sChallengeHHDUC.Length)
				{
					throw new ArgumentException("FinChallengeHHDUC: Wrong length byte!");
				}

				sDE = sChallengeHHDUC.Substring(nOffset, nLength);
				nOffset += nLength;
			}

			return sDE;
		}

		/// <summary>
		/// Returns this element's Luhn contribution. Digit-only elements are packed as BCD with
		/// type bits zero; others keep ASCII with type bits 0x40 (1.4) or 0x10.
		/// </summary>
		private int _Append(byte[] vbDE, byte[] vbBlock, bool fStartCode, ref int nOffset)
		{
			int nLuhn = 0;

			if (vbDE != null)
			{
				//	Test if we may pack this DE as BCD
				bool fPacked = _MayPackBCD(vbDE);
				int nLengthByte = m_fHHD140 ? 0x40 : 0x10;

				//	Convert BCD digits
				if (fPacked)
				{
					vbDE = _PackBCD(vbDE);
					nLengthByte = 0;
				}

				//	Make the length byte
				int nLength = nLengthByte | vbDE.Length;

				//	Write control byte for start code
				if (fStartCode && m_fHHD140 && (m_nControlByte >= 0))
				{
					vbBlock[nOffset++] = (byte)(nLength | 0x80);
					vbBlock[nOffset++] = (byte)m_nControlByte;
					// The control byte counts toward the Luhn sum, but the length bytes never do.
					nLuhn = _AddLuhn(nLuhn, (byte)m_nControlByte);
				}
				else
				{
					vbBlock[nOffset++] = (byte)nLength;
				}

				//	Write data and add to Luhn
				for (int i = 0; i < vbDE.Length; i++)
				{
					byte b = vbDE[i];
					vbBlock[nOffset++] = b;
					nLuhn = _AddLuhn(nLuhn, b);
				}
			}

			return nLuhn;
		}

		private static byte[] _PackBCD(byte[] vbText)
		{
			int nLength = vbText.Length;

			if (nLength == 0) return vbText; //	Return untouched

			// Two digits per byte, high nibble first; an odd count pads the low nibble of the last
			// byte with F, e.g. "123" gives 0x12 0x3F.
			byte[] vbResult = new byte[(nLength + 1) / 2];

			for (int i = 0; i < nLength; i++)
			{
				byte bProc = (byte)(vbText[i] & 0x0F);

				//	Shift high or low nibble
				if ((i & 1) == 0) bProc <<= 4;

				vbResult[i / 2] |= bProc;
			}

			//	Fill last nibble with padding
			if ((nLength & 1) == 1)
			{
				vbResult[vbResult.Length - 1] |= 0x0F;
			}

			return vbResult;
		}

		private static bool _MayPackBCD(byte[] vbText)
		{
			int nLength = vbText.Length;

			if (nLength == 0) return false;

			for (int i = 0; i < nLength; i++)
			{
				byte b = vbText[i];

				if (b < (byte)'0' || b > (byte)'9')
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// High nibble adds as is, low nibble is doubled and its digits summed, e.g. 0x47 gives 4 +
		/// 1 + 4 = 9.
		/// </summary>
		private static int _AddLuhn(int nLuhn, byte b)
		{
			//	Fold byte to two digits and sum
			byte bFold = (byte)((b & 0x0F) * 2);
			nLuhn += ((b & 0xF0) >> 4) + bFold / 10 + bFold % 10;
			return nLuhn;
		}

		private static int _FromHexDigit(char ch)
		{
			if (ch >= '0' && ch <= '9')
			{
				return ch - '0';
			}
			else if (ch >= 'a' && ch <= 'f')
			{
				return ch - 'a' + 10;
			}
			else if (ch >= 'A' && ch <= 'F')
			{
				return ch - 'A' + 10;
			}

			throw new ArgumentOutOfRangeException();
		}


		private string m_sChallengeHHDUC;
		private bool m_fHHD140;
		private int m_nControlByte;
		private string m_sStartCode;
		private string m_sDE1;
		private string m_sDE2;
		private string m_sDE3;
	}
}
