using System;
using System.Text;

namespace Galvira.FinTS.Banks
{
	/// <summary>
	/// Reads and writes data from/into byte arrays in big-endian byte order on struct boundaries.
	/// </summary>
	internal class FinBanksFileChunk
	{
		/// <summary>
		/// Self-allocating chunk builder (constructor-assignment style).
		/// </summary>
		/// <param name="nTag">
		/// Chunk type (identifying data type of this chunk).
		/// </param>
		/// <param name="nCapacity">
		/// Chunk capacity (allocation buffer size).
		/// </param>
		public FinBanksFileChunk( FinBanksRecordTag nTag, int nCapacity )
		{
			// Allocate build buffer:
			m_nTag = nTag;
			// A builder chunk owns its buffer, and reading starts at 0.
			m_vbBuffer = new byte[ nCapacity ];
			m_nStartOffset = m_nOffset = 0;
			m_nEndOffset = nCapacity;
		}

		/// <summary>
		/// Predefined chunk loader (constructor-assignment style).
		/// </summary>
		/// <param name="nTag">
		/// Chunk type (identifying data type of this chunk).
		/// </param>
		/// <param name="vbBuffer">
		/// Data buffer holding the chunk location.
		/// </param>
		/// <param name="nOffset">
		/// Offset in the data buffer of the data chunk.
		/// </param>
		/// <param name="nLength">
		/// Length in the data buffer of the data chunk.
		/// </param>
		public FinBanksFileChunk( FinBanksRecordTag nTag, byte[] vbBuffer, int nOffset, int nLength )
		{
			m_nTag = nTag;
			m_vbBuffer = vbBuffer;
			// A loader chunk views part of a shared buffer and does not copy it.
			m_nStartOffset = m_nOffset = nOffset;
			m_nEndOffset = nOffset + nLength;
		}

		/// <summary>
		/// This leaves the bounds at zero until InitChunk sets them. It is used for the reusable
		/// enumeration chunk.
		/// </summary>
		internal FinBanksFileChunk( byte[] vbBuffer )
		{
			m_vbBuffer = vbBuffer;
		}

		internal void InitChunk( FinBanksRecordTag nTag, int nOffset, int nLength )
		{
			m_nTag = nTag;
			m_nStartOffset = m_nOffset = nOffset;
			m_nEndOffset = nOffset + nLength;
		}

		public FinBanksRecordTag Tag
		{
			get
			{
				return m_nTag;
			}
		}

		public int Length
		{
			get
			{
				return m_nEndOffset - m_nStartOffset;
			}
		}

		/// <summary>
		/// Gauge is the number of bytes read or written since the chunk start.
		/// </summary>
		public int Gauge
		{
			get
			{
				System.Diagnostics.Debug.Assert( m_nOffset >= m_nStartOffset );
				return m_nOffset - m_nStartOffset;
			}
		}

		internal void ResetGauge()
		{
			System.Diagnostics.Debug.Assert( m_nStartOffset <= m_nOffset && m_nOffset <= m_nEndOffset );
			m_nOffset = m_nStartOffset;
		}

		public byte[] GetBytes()
		{
			// A full builder buffer starting at 0 is returned without copying. Other chunks copy
			// the whole range from start to end.
			if( m_nStartOffset == 0 && m_nOffset == m_nEndOffset )
			{
				// Fast path: build buffer complete:
				return m_vbBuffer;
			}

			byte[] vbWord = new byte[ m_nEndOffset - m_nStartOffset ];
			Buffer.BlockCopy( m_vbBuffer,
				/*From*/m_nStartOffset,
				/*To*/vbWord,
				/*Offset*/0, 
				/*Length*/m_nEndOffset - m_nStartOffset /*In bytes*/ );
			return vbWord;
		}

		internal void ExtractSkip(int nByteCount)
		{
			// There is no bounds check here. Later extracts past the end give zero.
			m_nOffset += nByteCount;
		}

		public ushort ExtractWord()
		{
			System.Diagnostics.Debug.Assert( m_nOffset >= m_nStartOffset );
			ushort w = 0x0000;
			// Reads past the end give 0 but still move the offset, so a short record reads as ID
			// 0, meaning none.
			if( m_nOffset + 0x02 <= m_nEndOffset )
			{
				w = DecodeWord( m_vbBuffer, m_nOffset );
			}
			m_nOffset += 0x02;
			return w;
		}

		public void AppendWord( ushort n )
		{
			System.Diagnostics.Debug.Assert( m_nOffset >= m_nStartOffset );
			// Writes throw instead of growing the buffer, so the capacity must cover every field.
			if( m_nOffset + 0x02 > m_nEndOffset )
			{
				throw new IndexOutOfRangeException();
			}
			EncodeWord( n, m_vbBuffer, m_nOffset );
			m_nOffset += 0x02;
		}

		public uint ExtractLong()
		{
			System.Diagnostics.Debug.Assert( m_nOffset >= m_nStartOffset );
			uint dw = 0x00000000;
			if( m_nOffset + 0x04 <= m_nEndOffset )
			{
				dw = DecodeBankCode( m_vbBuffer, m_nOffset );
			}
			m_nOffset += 0x04;
			return dw;
		}

		public void AppendLong( uint n )
		{
			System.Diagnostics.Debug.Assert( m_nOffset >= m_nStartOffset );
			if( m_nOffset + 0x04 > m_nEndOffset )
			{
				throw new IndexOutOfRangeException();
			}
			EncodeBankCode( n, m_vbBuffer, m_nOffset );
			m_nOffset += 0x04;
		}

		/// <summary>
		/// This reads everything to the chunk end, so a string must be the last field in its
		/// record. At the end it gives null. The result is interned because the same names repeat.
		/// </summary>
		public string ExtractString()
		{
			string s = null;
			if( m_nOffset < m_nEndOffset )
			{
				s = FinUtil.GermanEncoding.GetString( m_vbBuffer, m_nOffset, m_nEndOffset - m_nOffset );
			}
			if( s != null )
			{
				s = string.Intern( s );
			}
			return s;
		}

		/// <summary>
		/// Nothing checks capacity here. Overflow throws from BlockCopy, and the length is cut to
		/// 16 bits.
		/// </summary>
		public void AppendString( string s )
		{
			byte[] vbString = FinUtil.GermanEncoding.GetBytes( s );
			ushort nLength = (ushort) vbString.Length;
			Buffer.BlockCopy(
				/*From*/vbString, 
				/*Offset*/0, 
				/*To*/m_vbBuffer, 
				/*Offset*/m_nOffset, 
				/*Length*/(int) nLength );

			m_nOffset += nLength;
		}

		#region Implementation

		/// <summary>
		/// Values are stored big-endian: 0x1234 becomes 0x12, 0x34.
		/// </summary>
		public static void EncodeWord( ushort n, byte[] vb, int nOffset )
		{
			vb[ nOffset + 0 ] = (byte) ( ( (uint) n >> 0x08 ) );
			vb[ nOffset + 1 ] = (byte) ( ( (uint) n >> 0x00 ) & 0xFF );
		}
		public static ushort DecodeWord(byte[] vb, int nOffset)
		{
			return (ushort) ( ( (ushort) vb[ nOffset + 0 ] << 8 ) + (ushort) vb[ nOffset + 1 ] );
		}
		/// <summary>
		/// This writes 32 bits big-endian. For example, 0x0102030A becomes 01 02 03 0A.
		/// </summary>
		public static void EncodeBankCode( uint nBankCode, byte[] vb, int nOffset )
		{
			vb[ nOffset + 0 ] = (byte) ( ( (uint) nBankCode >> 0x18 ) );
			vb[ nOffset + 1 ] = (byte) ( ( (uint) nBankCode >> 0x10 ) & 0xFF );
			vb[ nOffset + 2 ] = (byte) ( ( (uint) nBankCode >> 0x08 ) & 0xFF );
			vb[ nOffset + 3 ] = (byte) ( ( (uint) nBankCode >> 0x00 ) & 0xFF );
		}
		public static uint DecodeBankCode( byte[] vb, int nOffset )
		{
			return 
				( (uint) vb[ nOffset + 0 ] << 0x18 ) +
				( (uint) vb[ nOffset + 1 ] << 0x10 ) +
				( (uint) vb[ nOffset + 2 ] << 0x08 ) +
				( (uint) vb[ nOffset + 3 ] );
		}

		#endregion

		#region Fields

		private FinBanksRecordTag m_nTag;

		private byte[] m_vbBuffer;
		private int m_nOffset;
		private int m_nStartOffset;	// aka base offset
		private int m_nEndOffset;

		#endregion
	}
}
