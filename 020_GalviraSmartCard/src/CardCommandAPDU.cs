/*
 * Holds one command APDU and converts it to and from its byte form. The constructors fix the
 * header bytes and Le, while the data lives in a MemoryStream that SetData replaces and AppendData
 * extends. GenerateBytes reads the current data length on each call to choose short or extended
 * length fields. ParseBytes does the reverse, telling the case from the total length and the first
 * length byte and passing the pieces to the constructors.
 */
using System;
using System.IO;
using System.Text;

namespace Galvira.SmartCard
{
	/// <summary>
	/// A command APDU (ISO/IEC 7816-4): CLA INS P1 P2, optional data with Lc, optional Le (0
	/// meaning the most the card gives, 256 or 65536). Lengths over 255 data bytes or Le over 256,
	/// or AlwaysExtended, give the extended length fields.
	/// </summary>
	public class CardCommandAPDU
	{
		/// <summary>
		/// Marks a command without an Le field; it is the only negative Le the constructor accepts.
		/// </summary>
		private const int NO_LE = -1;

		private readonly byte m_bCLA;
		private readonly byte m_bINS;
		private readonly byte m_bP1;
		private readonly byte m_bP2;
		private readonly MemoryStream m_aData = new MemoryStream();
		/// <summary>
		/// Holds NO_LE or 0 to 65536; 256 written in short form becomes byte 00, and 65536 in
		/// extended form becomes 00 00, because the byte casts keep only the low bits.
		/// </summary>
		private readonly int m_nLe;

		//---------------------------------------------------------------------

		public CardCommandAPDU(int nCLA, int nINS, int nP1, int nP2)
			: this(nCLA, nINS, nP1, nP2, null, NO_LE)
		{
		}

		public CardCommandAPDU(int nCLA, int nINS, int nP1, int nP2, int nLe)
			: this(nCLA, nINS, nP1, nP2, null, nLe)
		{
		}

		public CardCommandAPDU(int nCLA, int nINS, int nP1, int nP2, byte[] vbData)
			: this(nCLA, nINS, nP1, nP2, vbData, NO_LE)
		{
		}

		public CardCommandAPDU(int nCLA, int nINS, int nP1, int nP2, byte[] vbData, int nLe)
		{
			if (nLe < NO_LE || nLe > 65536)
			{
				throw new ArgumentOutOfRangeException(nameof(nLe));
			}
			// The casts keep only the low 8 bits, so 0x1A4 becomes 0xA4.
			m_bCLA = (byte)nCLA;
			m_bINS = (byte)nINS;
			m_bP1 = (byte)nP1;
			m_bP2 = (byte)nP2;
			m_nLe = nLe;
			if (vbData != null)
			{
				AppendData(vbData);
			}
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// Use the extended length fields even where short ones would do.
		/// </summary>
		public bool AlwaysExtended { get; set; }

		/// <summary>Replaces the command data.</summary>
		public void SetData(byte[] vbData)
		{
			// Shrinking to zero also moves the write position back to 0, so the new bytes start
			// the data.
			m_aData.SetLength(0);
			AppendData(vbData);
		}

		public void SetData(byte[] vbData, int nOffset, int nLength)
		{
			m_aData.SetLength(0);
			AppendData(vbData, nOffset, nLength);
		}

		public void AppendData(byte[] vbData)
		{
			if (vbData == null)
			{
				throw new ArgumentNullException();
			}
			AppendData(vbData, 0, vbData.Length);
		}

		public void AppendData(byte[] vbData, int nOffset, int nLength)
		{
			if (vbData == null)
			{
				throw new ArgumentNullException();
			}
			// Bytes pile up in the order of the calls.
			m_aData.Write(vbData, nOffset, nLength);
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// A command from its bytes (cases 1 to 4, short or extended lengths).
		/// </summary>
		public static CardCommandAPDU ParseBytes(byte[] vbAPDU)
		{
			if (vbAPDU == null) throw new ArgumentNullException(nameof(vbAPDU));
			if (vbAPDU.Length < 4) throw new ArgumentException("APDU too short", nameof(vbAPDU));

			// n counts the bytes after CLA INS P1 P2.
			int n = vbAPDU.Length - 4;
			if (n == 0)
				return new CardCommandAPDU(vbAPDU[0], vbAPDU[1], vbAPDU[2], vbAPDU[3]);
			if (n == 1)
				return new CardCommandAPDU(vbAPDU[0], vbAPDU[1], vbAPDU[2], vbAPDU[3], vbAPDU[4] == 0 ? 256 : vbAPDU[4]);

			// With two or more bytes after the header, a first byte of 00 is taken as the start of
			// an extended field.
			bool fExtended = vbAPDU[4] == 0;
			if (fExtended && n == 3)
			{
				// For example, 00 01 00 gives Le 256, and 00 00 00 gives 65536.
				int nLe = (vbAPDU[5] << 8) | vbAPDU[6];
				return new CardCommandAPDU(vbAPDU[0], vbAPDU[1], vbAPDU[2], vbAPDU[3], nLe == 0 ? 65536 : nLe);
			}

			// Short form: 05 followed by 5 data bytes starting at index 5; extended: 00 01 2C
			// gives Lc 300 with data from index 7.
			int nLc = fExtended ? ((vbAPDU[5] << 8) | vbAPDU[6]) : vbAPDU[4];
			int nData = fExtended ? 7 : 5;
			// Stops an Lc that claims more bytes than the APDU holds.
			if (nData + nLc > vbAPDU.Length) throw new ArgumentException("Lc beyond the APDU", nameof(vbAPDU));
			byte[] vbData = new byte[nLc];
			Array.Copy(vbAPDU, nData, vbData, 0, nLc);

			// Bytes left after the data form Le: the last byte in short form, the last two in
			// extended form.
			int nRest = vbAPDU.Length - nData - nLc;
			if (nRest == 0)
				return new CardCommandAPDU(vbAPDU[0], vbAPDU[1], vbAPDU[2], vbAPDU[3], vbData);
			int nLeAfterData = fExtended ? ((vbAPDU[vbAPDU.Length - 2] << 8) | vbAPDU[vbAPDU.Length - 1]) : vbAPDU[vbAPDU.Length - 1];
			if (nLeAfterData == 0) nLeAfterData = fExtended ? 65536 : 256;
			return new CardCommandAPDU(vbAPDU[0], vbAPDU[1], vbAPDU[2], vbAPDU[3], vbData, nLeAfterData);
		}

		public byte[] GenerateBytes()
		{
			int nLc = (int)m_aData.Length;
			// Decided once, so Lc and Le are always both short or both extended; Lc 10 with Le 300
			// makes both extended.
			bool fExtended = AlwaysExtended || nLc > 255 || m_nLe > 256;

			var aAPDU = new MemoryStream();
			aAPDU.WriteByte(m_bCLA);
			aAPDU.WriteByte(m_bINS);
			aAPDU.WriteByte(m_bP1);
			aAPDU.WriteByte(m_bP2);

			if (nLc > 0)
			{
				if (fExtended)
				{
					// Extended Lc is 00 and then two bytes, so 300 is written as 00 01 2C.
					aAPDU.WriteByte(0);
					aAPDU.WriteByte((byte)(nLc >> 8));
				}
				aAPDU.WriteByte((byte)nLc);
				m_aData.WriteTo(aAPDU);
			}

			if (m_nLe != NO_LE)
			{
				if (fExtended)
				{
					// Without data the extended Le starts with a zero byte.
					if (nLc == 0)
					{
						aAPDU.WriteByte(0);
					}
					// With data present, the 00 in front of Lc already marks the extended form, so
					// Le takes just two bytes.
					aAPDU.WriteByte((byte)(m_nLe >> 8));
				}
				aAPDU.WriteByte((byte)m_nLe);
			}

			return aAPDU.ToArray();
		}

		public override string ToString()
		{
			// Shows the bytes as GenerateBytes builds them now, so the text follows later data
			// changes and AlwaysExtended.
			return "C-APDU " + CardHex.FromByteArray(GenerateBytes());
		}
	}
}
