/*
 * Encodes and decodes tag-length-value records. Each record is a two-character tag, a two-byte
 * little-endian length and then the payload. A record is built by Append calls, which grow the
 * buffer and advance the length. It is then emitted with Write or ToBytes, or fed to an HMAC in
 * the same byte layout. Parsing starts from Read on a stream; Extract calls then move a separate
 * read offset inside the stored length. Nested records go in with AppendTLV and come out with
 * ExtractTLV until it returns null, and ReRead rewinds so the payload can be parsed again.
 */
using System;
using System.IO;
using System.Text;

namespace Galvira.Crypto
{
	internal class CryKeyFileTLV
	{
	#region Privates
	   private string	m_sTag;
	   private byte[]	m_vbBuffer;
	   /// <summary>
	   /// Counts the valid payload bytes; the buffer may be larger because _EnsureCapacity
	   /// over-allocates, and only these bytes are written, hashed or read.
	   /// </summary>
	   private int		m_nLength;
	   /// <summary>
	   /// Next byte for Extract calls; _EnsureData keeps reads within m_nLength.
	   /// </summary>
	   private int		m_nReadOffset;
	#endregion	// Privates
	
	#region Constructor
      // Creates a TLV with the specified data:
		public CryKeyFileTLV( string sTag, byte[] vbData )
		{
		   m_sTag = sTag;
			// The caller's array is kept by reference rather than copied.
			m_vbBuffer = vbData;
			m_nLength = vbData.Length;
		}
		
		// Creates an empty TLV:
		public CryKeyFileTLV( string sTag, int nInitialCapacity )
		{
		   m_sTag = sTag;
			// Length stays zero; the capacity only saves regrowth.
			m_vbBuffer = new byte[nInitialCapacity];
		}
		
		// Loads a TLV object from the specified stream.	Returns null at end-of-stream:
		public static CryKeyFileTLV Read( Stream aStream )
		{
		   byte[] vb = _Read( aStream, 4 );
		   if ( vb == null )
		      return null;	// End of stream
		   
		   string sTag = new string( new char[2] { (char) vb[0], (char) vb[1] } );
		   // Low byte first: header bytes 0x10, 0x01 give 16 + 256 = 272.
		   int nLength = vb[2] + ( vb[3] << 8 );
		   
		   // A zero length yields an empty array without touching the stream.
		   vb = _Read( aStream, nLength );
		   
		   return new CryKeyFileTLV( sTag, vb );
		}

		// Writes the TLV to the specifed stream:
		public void Write( Stream aStream )
		{
		   byte[] vb = _BuildHeader();		   
		   aStream.Write( vb, 0, 4 );
		   
		   aStream.Write( m_vbBuffer, 0, m_nLength );
		}
		
		public byte[] ToBytes()
		{
			byte[] vbHeader = _BuildHeader();
			byte[] vb = new byte[ vbHeader.Length + m_nLength ];
			
			Buffer.BlockCopy( vbHeader, 0, vb, 0, vbHeader.Length );
			Buffer.BlockCopy( m_vbBuffer, 0, vb, vbHeader.Length, m_nLength );
			
			return vb;
		}
		
		public void Hash( CryHMAC aHMAC )
		{
			// Feeds the same four header bytes as _BuildHeader and then the payload, so the HMAC
			// covers exactly what ToBytes produces.
			aHMAC.HashByte( (byte) m_sTag[0] );
			aHMAC.HashByte( (byte) m_sTag[1] );
			
			aHMAC.HashByte( (byte) ( m_nLength & 0xff ) );
			aHMAC.HashByte( (byte) ( m_nLength >> 8 ) );

			aHMAC.HashCore( m_vbBuffer, 0, m_nLength );
		}
	#endregion	// Constructor
	
	#region Properties
		public string Tag
		{
			get
			{
			   return m_sTag;
			}
		}
		
		public int Length
		{
			get
			{
			   return m_nLength;
			}
		}
	#endregion	// Properties
	
	#region Parsing
		public void ReRead()
		{
		   m_nReadOffset = 0;
		}
	
	   public void SkipBytes( int n )
	   {
	      _EnsureData( n );
	      
	      m_nReadOffset += n;
	   }
	   
		public void AppendString( string s, int nFieldLength )
		{
			_EnsureCapacity( nFieldLength );

			for ( int i = 0; i < nFieldLength; i++ )
			{
				// A null string or positions past its end pad with spaces, longer strings are cut
				// to the field, and each char keeps only its low eight bits.
				byte b = s == null || i >= s.Length ? (byte) 32 : (byte) s[i];
				
				m_vbBuffer[m_nLength ++] = b;
			}
		}
		
		public string ExtractString( int nFieldLength )
		{
			_EnsureData( nFieldLength );
			
			char[]	vch = new char[nFieldLength];

			for ( int i = 0; i < nFieldLength; i++ )
				vch[i] = (char) m_vbBuffer[m_nReadOffset ++];
				
			string s = new string( vch );
			// Strips the padding AppendString adds; an all-blank field comes back as null.
			s = s.TrimEnd( new char[] { ' ', '\0' } );
			
			if ( s.Length <= 0 )
			   s = null;
			
			return s;
		}
		
		public void AppendByte( byte b )
		{
			_EnsureCapacity( 1 );
			
			m_vbBuffer[m_nLength ++] = b;
		}
		
		public byte ExtractByte()
		{
			_EnsureData( 1 );
		
			return m_vbBuffer[m_nReadOffset ++];
		}
		
		public void AppendInt( int i )
		{
			_EnsureCapacity( 2 );
			
			m_vbBuffer[m_nLength ++] = (byte) ( i & 0xFF );
			// Only the low 16 bits are stored: 300 becomes 0x2C, 0x01, and ExtractInt returns 0 to
			// 65535.
			m_vbBuffer[m_nLength ++] = (byte) ( i >> 8 );
		}
		
		public int ExtractInt()
		{
			_EnsureData( 2 );

			int i = m_vbBuffer[m_nReadOffset]
					+ ( m_vbBuffer[m_nReadOffset+1] << 8 );

			m_nReadOffset += 2;

			return i;
		}
		
		public void AppendLong( int i )
		{
			_EnsureCapacity( 4 );

			m_vbBuffer[m_nLength ++] = (byte) ( i & 0xFF );
			i >>= 8;
			m_vbBuffer[m_nLength ++] = (byte) ( i & 0xFF );
			i >>= 8;
			m_vbBuffer[m_nLength ++] = (byte) ( i & 0xFF );
			i >>= 8;
			m_vbBuffer[m_nLength ++] = (byte) ( i & 0xFF );
		}
		
		public int ExtractLong()
		{
			_EnsureData( 4 );

			// The top byte shifted by 24 sets the sign bit, so negative values written by
			// AppendLong come back unchanged.
			int i = m_vbBuffer[m_nReadOffset]
					+ ( m_vbBuffer[m_nReadOffset+1] << 8 )
					+ ( m_vbBuffer[m_nReadOffset+2] << 16 )
					+ ( m_vbBuffer[m_nReadOffset+3] << 24 );

			m_nReadOffset += 4;

			return i;
		}
		
		public void AppendBlock( byte[] vb, int n = -1 )
		{
		   // A negative count means the whole array.
		   if ( n < 0 )
		      n = vb.Length;
		      
		   _EnsureCapacity( n );
			
			Buffer.BlockCopy( vb, 0, m_vbBuffer, m_nLength, n );
			
			m_nLength += n;
		}
		
		public byte[] ExtractBlock( int nBlockLength )
		{
		   _EnsureData( nBlockLength );
		   
			byte[] vb = new byte[nBlockLength];
			Buffer.BlockCopy( m_vbBuffer, m_nReadOffset, vb, 0, nBlockLength );
			m_nReadOffset += nBlockLength;

			return vb;
		}
		
		public void AppendTLV( CryKeyFileTLV aTLV )
		{
		   // The header carries aTLV's own length, giving the layout ExtractTLV decodes.
		   AppendBlock( aTLV._BuildHeader(), -1 );
		   AppendBlock( aTLV.m_vbBuffer, aTLV.m_nLength );
		}
		
		public CryKeyFileTLV ExtractTLV()
		{
		   // Null at the end of the payload ends iteration over nested records.
		   if ( m_nReadOffset == m_nLength )
		      return null;
		      
		   string sTag = ExtractString( 2 );
		   int nLength = ExtractInt();
		   
		   byte[] vb = ExtractBlock( nLength );

         return new CryKeyFileTLV( sTag, vb );
		}

      public override String ToString()
      {
         StringBuilder	sb = new StringBuilder();
         
         sb.Append( m_sTag );
         sb.Append( "-" );
         sb.Append( m_nLength );
         sb.Append( "-" );
         
         sb.Append( CryUtil.HexFromByteArray( m_vbBuffer, 0, m_nLength ) );
         
         return sb.ToString();
      }
	#endregion	// Parsing
	
	#region Implementation
		// static: Reads exactly nLength bytes from a stream:
		static private byte[] _Read( Stream aStream, int nLength )
		{
			byte[] vb = new byte[nLength];
			int	nOffset = 0;
			
			while ( nLength > 0 )
			{
				// Stream.Read may return fewer bytes than asked, so the loop repeats until the
				// count is met.
				int n = aStream.Read( vb, nOffset, nLength );
				
				if ( n == 0 )
				{
					// No data at all means end of stream; a partial record throws.
					if ( nOffset == 0 )
					   return null;	// EOD
					   
					throw new Exception( "CryKeyFileTLV._Read: nLength = " + nLength + "; nOffset = " + nOffset + "; Stream Position = " + aStream.Position );
				}

				nOffset += n;
				nLength -= n;
			}

			return vb;
		}
		
		private byte[] _BuildHeader()
		{
		   return new byte[4] { (byte) m_sTag[0], (byte) m_sTag[1], (byte) ( m_nLength & 0xff ), (byte) ( m_nLength >> 8 ) };
		}

		private void _EnsureCapacity( int nAdditionalLength )
		{
		   if ( m_nLength + nAdditionalLength > m_vbBuffer.Length )
		   {
			   // Allocates the needed size plus 256 spare bytes, so runs of small appends seldom
			   // reallocate.
			   byte[] vbNew = new byte[ m_nLength + nAdditionalLength + 256 ];
			   
			   Buffer.BlockCopy( m_vbBuffer, 0, vbNew, 0, m_nLength );
			
			   m_vbBuffer	= vbNew;
			}
		}
		
		private void _EnsureData( int nLength )
		{
	      // Bounds against m_nLength, not the buffer size, so spare capacity is never read.
	      if ( m_nReadOffset + nLength > m_nLength )
	         throw new Exception();
		}
	#endregion	// Implementation
	}
}
