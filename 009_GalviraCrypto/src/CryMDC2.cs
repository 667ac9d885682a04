namespace Galvira.Crypto
{
	/// <summary>
	/// Provides an MDC-2 implementation.
	/// </summary>
	/// <remarks>
	/// <b>結果の長さ：</b> 128ビット
	/// </remarks>
	public class CryMDC2 : CryDigest
	{
	#region Privates
		// Constants:
		private const int	DIGESTSIZE = 16;
		private const int	BLOCKSIZE = 8;

		// Variables:
		private CryDES					m_aDES;
		private byte[]					m_vbPlainH;
		private byte[]					m_vbTildeH;
		private byte[]					m_vbPlainK;
		private byte[]					m_vbTildeK;
		private byte[]					m_vbPlainC;
		private byte[]					m_vbTildeC;
		private byte[]					m_vbBuf;
		private int						m_nBufGauge;
		private int						m_nTotalBytes;
		private CryHashPadType			m_nPadType;
	#endregion	// Privates
	
	#region Constructor
		/// <summary>
		/// Initializes an instance that will use CryHashPadType.PadFF16 as the pad type.
		/// </summary>
		public CryMDC2() : base( DIGESTSIZE, BLOCKSIZE )
		{
			m_nPadType = CryHashPadType.PadFF16;
		}

		/// <summary>
		/// Initializes an instance that will use the specified pad type.
		/// </summary>
		/// <param name="nPadType">The specified pad type.</param>
		public CryMDC2( CryHashPadType nPadType ) : base( DIGESTSIZE, BLOCKSIZE )
		{
			m_nPadType = nPadType;
		}
	#endregion	// Constructor
	
	#region Properties
		/// <summary>
		/// Get/Set the pad type used by this instance.
		/// </summary>		
		public CryHashPadType PadType
		{
			get
			{
				return m_nPadType;
			}
			set
			{
				if ( m_nPadType != value )
					m_nPadType = value;
			}
		}
		#endregion	// Properties

		#region CryHash Subclassing
		/// <inheritdoc />
		/// <summary>
		/// Performs initializing setups.
		/// </summary>
		protected override void OnInitialize()
		{
			if ( m_aDES == null )
			{
				m_aDES = new CryDES();

				m_vbPlainH = new byte[BLOCKSIZE];
				m_vbTildeH = new byte[BLOCKSIZE];
				m_vbPlainK = new byte[BLOCKSIZE];
				m_vbTildeK = new byte[BLOCKSIZE];
				m_vbPlainC = new byte[BLOCKSIZE];
				m_vbTildeC = new byte[BLOCKSIZE];
				m_vbBuf = new byte[BLOCKSIZE];
			}

			for ( int i = 0; i < BLOCKSIZE; i++ )
			{
				// Initial chaining values: every byte of the plain half is 0x52 and every byte of
				// the tilde half is 0x25.
				m_vbPlainH[i] = 0x52;
				m_vbTildeH[i] = 0x25;

				m_vbPlainK[i] = 0;
				m_vbTildeK[i] = 0;
				m_vbPlainC[i] = 0;
				m_vbTildeC[i] = 0;
				m_vbBuf[i] = 0;
			}

			m_nBufGauge = 0;
			m_nTotalBytes = 0;
		}
		
		/// <inheritdoc />
		/// <summary>
		/// Pads the remaining data, and finalizes the hash computation and returns the hash value.
		/// </summary>
		protected override byte[] OnHashFinal()
		{
			if ( m_nPadType == CryHashPadType.PadZero || m_nPadType == CryHashPadType.PadZeroWithLeadingBit )
			{
				// Zero padding:
				if ( m_nPadType == CryHashPadType.PadZeroWithLeadingBit )
					HashByte( 0x80 );

				// Pads until the byte count is a multiple of 8. With PadZero, an input already
				// aligned gets no padding at all.
				while ( ( m_nTotalBytes & 0x7 ) != 0 )
					HashByte( 0 );
			}
			else
			{
				// Standard padding:
				byte b = 0;
				// Writes 0xFF bytes until at least 15 bytes have been hashed and the count is 7
				// mod 8. The final count byte then completes the block. Example: 3 input bytes get
				// 12 bytes of 0xFF and then 13, giving 16 bytes in all.
				while ( m_nTotalBytes < 15 || ( m_nTotalBytes & 0x7 ) != 0x7 )
				{
					HashByte( 0xff );
					b ++;
				}

				// The final byte is the number of pad bytes including itself.
				b ++;
				HashByte( b );
			}

			// Fill the hash result:
			byte[] vbResult = new byte[DIGESTSIZE];
			for ( int i = 0; i < 8; i++ )
			{
				vbResult[i] = m_vbPlainH[i];
				vbResult[i + 8] = m_vbTildeH[i];
			}

			return vbResult;
		}

		/// <inheritdoc />
		/// <summary>
		/// Hashes a byte. The result is not finalized.
		/// </summary>
		protected override void OnHashByte( byte b )
		{
			m_vbBuf[m_nBufGauge] = b;
			m_nBufGauge ++;
			m_nTotalBytes ++;

			if ( m_nBufGauge == BLOCKSIZE )
			{
				_Compress();
				m_nBufGauge = 0;
			}
		}
		#endregion	// CryHash Subclassing

		#region Private methods
		private void _Compress()
		{
			for ( int i = 0; i < BLOCKSIZE; i++ )
			{
				m_vbPlainK[i] = m_vbPlainH[i];
				m_vbTildeK[i] = m_vbTildeH[i];
			}

			// Forces bits 6 and 5 of the first key byte to 1 and 0 (plain) or 0 and 1 (tilde), so
			// the two DES keys always differ.
			m_vbPlainK[0] = (byte) ( ( m_vbPlainK[0] & 0x9F ) | 0x40 );
			m_vbTildeK[0] = (byte) ( ( m_vbTildeK[0] & 0x9F ) | 0x20 );

			// Parity bits are set after the bit forcing, so the key byte ends with odd parity
			// whatever was written before.
			CryDES.MakeOddParity( m_vbPlainK );
			CryDES.MakeOddParity( m_vbTildeK );

			m_aDES.Initialize( m_vbPlainK, true );
			m_aDES.CryptBlock( m_vbBuf, 0, m_vbPlainC, 0 );

			m_aDES.Initialize( m_vbTildeK, true );
			m_aDES.CryptBlock( m_vbBuf, 0, m_vbTildeC, 0 );

			// Each output is the DES result XORed with the input block. The right halves are then
			// swapped between the plain and tilde chains.
			for ( int i = 0; i < 8; i++ )
			{
				m_vbPlainC[i] ^= m_vbBuf[i];
				m_vbTildeC[i] ^= m_vbBuf[i];

				if ( i < 4 )
				{
					m_vbPlainH[i] = m_vbPlainC[i];
					m_vbTildeH[i] = m_vbTildeC[i];
				}
				else
				{
					m_vbPlainH[i] = m_vbTildeC[i];
					m_vbTildeH[i] = m_vbPlainC[i];
				}
			}
		}
		#endregion // Private methods
	}
}
