/*
 * Drives a TAN device through Secoder command APDUs and turns its responses into events. A
 * subclass supplies CheckPresence and TransmitSecoderAPDU and calls ReceiveAPDU when the device
 * answers. Only one command can be outstanding: TransmitHHDUC, FinalizeHHDUC and SecoderInfo throw
 * while m_nCommand is set, and set it only after a successful send. ReceiveAPDU clears it and
 * routes the response to the matching parser, which raises ReceiveTAN, ReceiveFinalize,
 * ReceiveSecoderInfo or ReceiveError; AbortHHDUC clears it without a response.
 */
using System;
using System.Text;

namespace Galvira.FinTS.HHD
{
	public abstract class FinHHD : IDisposable
	{
		public FinHHD()
		{
		}

		/// <summary>
		/// Dropping all handlers means responses arriving after disposal raise no events.
		/// </summary>
		public virtual void Dispose()
		{
			ReceiveTAN = null;
			ReceiveFinalize = null;
			ReceiveSecoderInfo = null;
			ReceiveError = null;
		}


		public abstract bool IsSupported
		{
			get;
		}

		public abstract string DeviceName
		{
			get;
		}

		public FinHHDState State
		{
			get
			{
				// A pending command reports Busy without asking the device whether it is present.
				if( m_nCommand != HHDCommand.None )
				{
					return FinHHDState.Busy;
				}

				if( !CheckPresence() )
				{
					return FinHHDState.Null;
				}

				return FinHHDState.Ready;
			}
		}

		protected abstract bool CheckPresence();

		protected abstract FinHHDError TransmitSecoderAPDU( byte[] vbSecoderAPDU );


		public FinHHDError TransmitHHDUC( FinChallengeHHDUC aChallenge )
		{
			byte[] vbChallenge = aChallenge.CreateTransmissionBlock();
			return TransmitHHDUC( vbChallenge, false );
		}

		public FinHHDError TransmitHHDUC( byte[] vbChallenge, bool fChallengeWithAMS )
		{
			if( m_nCommand != HHDCommand.None )
			{
				throw new InvalidOperationException();
			}

			// The data field holds an 8-byte block at offsets 7 to 14 followed by the challenge.
			// For a 20-byte challenge iSgmData is 28, the APDU is 5 + 2 + 28 + 2 = 37 bytes, Lc
			// reads 00 00 1C, the challenge fills offsets 15 to 34 and Le takes 35 and 36.
			const int iSessionKeyLength = 8; 

			int iChallengeLength = vbChallenge.Length;
			int iSgmData = iSessionKeyLength + iChallengeLength;

			int tApdu = 5 + 2 + iSgmData + 2;
			byte[] vbSecoderAPDU = new byte[tApdu];

			// CLA
			vbSecoderAPDU[0] = (byte) 0xFF;
			// INS
			vbSecoderAPDU[1] = (byte) 0x91;
			// P1, P2
			vbSecoderAPDU[2] = (byte) 0x06;
			vbSecoderAPDU[3] = (byte) 0x00;

			// Lc
			vbSecoderAPDU[4] = 0x00;
			// Lc uses the three-byte extended form, a zero byte followed by the length big-endian;
			// every APDU built here uses that form.
			vbSecoderAPDU[5] = (byte) (iSgmData >> 8);
			vbSecoderAPDU[6] = (byte) (iSgmData & 0xFF);

			vbSecoderAPDU[7] = 0x00;
			vbSecoderAPDU[8] = 0x00;
			vbSecoderAPDU[9] = 0x00;
			vbSecoderAPDU[10] = 0x00;
			vbSecoderAPDU[11] = (byte) (fChallengeWithAMS ? 0x41 : 0x01);
			vbSecoderAPDU[12] = 0x00;
			// The last two bytes of the 8-byte block hold the challenge length on its own,
			// big-endian.
			vbSecoderAPDU[13] = (byte) ((iChallengeLength >> 8) & 0xFF);
			vbSecoderAPDU[14] = (byte) (iChallengeLength & 0xFF);
			Buffer.BlockCopy( vbChallenge, 0, vbSecoderAPDU, 15, iChallengeLength );

			// Le
			vbSecoderAPDU[tApdu - 2] = 0x00;
			vbSecoderAPDU[tApdu - 1] = 0x00;

			FinHHDError nError = TransmitSecoderAPDU( vbSecoderAPDU );
			// If the send fails, no command is marked pending, so the caller may retry at once and
			// no response is awaited.
			if( nError == FinHHDError.Success )
			{
				m_nCommand = HHDCommand.TransmitHHDUC;
			}
			return nError;
		}

		public FinHHDError FinalizeHHDUC( bool fOK )
		{
			if( m_nCommand != HHDCommand.None )
			{
				throw new InvalidOperationException();
			}

			// The 8 data bytes are offsets 7 to 14. Offsets 13 and 14 are zero, and Le is at 15
			// and 16, for 17 bytes in all.
			const int iSessionDataLength = 8;

			const int iLenSessionData = iSessionDataLength;

			int tApdu = 5 + 2 + iLenSessionData + 2;
			byte[] vbSecoderAPDU = new byte[tApdu];

			// CLA
			vbSecoderAPDU[0] = (byte) 0xFF;
			// INS
			vbSecoderAPDU[1] = (byte) 0x91;
			// P1, P2
			vbSecoderAPDU[2] = (byte) 0x07;
			vbSecoderAPDU[3] = (byte) 0x00;

			// Lc
			vbSecoderAPDU[4] = 0x00;
			vbSecoderAPDU[5] = (byte) ((iLenSessionData >> 8) & 0xFF);
			vbSecoderAPDU[6] = (byte) (iLenSessionData & 0xFF);

			vbSecoderAPDU[7] = (byte) 0x00;
			vbSecoderAPDU[8] = (byte) 0x00;
			vbSecoderAPDU[9] = (byte) 0x00;
			vbSecoderAPDU[10] = (byte) 0x00;
			// 0x00: continue with current process, 0x01: cancel process
			vbSecoderAPDU[11] = (byte) (fOK ? 0x00 : 0x01);
			vbSecoderAPDU[12] = (byte) 0x00;
			vbSecoderAPDU[13] = (byte) 0x00;
			vbSecoderAPDU[14] = (byte) 0x00;

			// Le
			vbSecoderAPDU[15] = (byte) 0x00;
			vbSecoderAPDU[16] = (byte) 0x00;

			FinHHDError nError = TransmitSecoderAPDU( vbSecoderAPDU );
			if( nError == FinHHDError.Success )
			{
				m_nCommand = HHDCommand.FinalizeHHDUC;
			}
			return nError;
		}

		public FinHHDError SecoderInfo()
		{
			if( m_nCommand != HHDCommand.None )
			{
				throw new InvalidOperationException();
			}

			byte[] vbSecoderAPDU = BuildSecoderInfoAPDU();

			FinHHDError nError = TransmitSecoderAPDU( vbSecoderAPDU );
			if( nError == FinHHDError.Success )
			{
				m_nCommand = HHDCommand.SecoderInfo;
			}
			return nError;
		}

		/// <summary>
		/// Needed when no response will arrive; otherwise State stays Busy and every new command
		/// throws.
		/// </summary>
		public void AbortHHDUC()
		{
			m_nCommand = HHDCommand.None;
		}


		/// <summary>
		/// nSW is only used for CardError, whose text is formatted with it; the other errors map to
		/// fixed Txt entries, and unknown values to a default text.
		/// </summary>
		public static string GetErrorText( FinHHDError nError, int nSW )
		{
			switch( nError )
			{
			case FinHHDError.Success:
				return Txt.Get("FinHHD_FinHHDError_Success");
			case FinHHDError.Cancelled:
				return Txt.Get("FinHHD_FinHHDError_Cancelled");
			case FinHHDError.NotSupported:
				return Txt.Get("FinHHD_FinHHDError_NotSupported");
			case FinHHDError.NotConnected:
				return Txt.Get("FinHHD_FinHHDError_NotConnected");
			case FinHHDError.Failure:
				return Txt.Get("FinHHD_FinHHDError_Failure");
			case FinHHDError.BluetoothBondingNeeded:
				return Txt.Get("FinHHD_FinHHDError_BluetoothBondingNeeded");
			case FinHHDError.IncompatibleHHD:
				return Txt.Get("FinHHD_FinHHDError_IncompatibleHHD");
			case FinHHDError.ProtocolError:
				return Txt.Get("FinHHD_FinHHDError_ProtocolError");
			case FinHHDError.CardError:
				return Txt.Format("FinHHD_FinHHDError_CardError", nSW);
			default:
				return Txt.Get( "FinHHD_FinHHDError_Default" );
			}
		}

		private enum HHDCommand
		{
			None,
			TransmitHHDUC,
			FinalizeHHDUC,
			SecoderInfo,
		}
		private HHDCommand m_nCommand;

		protected void ReceiveAPDU( int nSW, byte[] vbResponseAPDU )
		{
			// The command is cleared before dispatch, so an event handler may start the next
			// command straight away; a response with nothing pending is ignored.
			HHDCommand nCommand = m_nCommand;
			m_nCommand = HHDCommand.None;

			switch( nCommand )
			{
			case HHDCommand.TransmitHHDUC:
				_ReceiveTan( nSW, vbResponseAPDU );
				break;
			case HHDCommand.FinalizeHHDUC:
				_ReceiveFinalize( nSW, vbResponseAPDU );
				break;
			case HHDCommand.SecoderInfo:
				_ReceiveSecoderInfo( nSW, vbResponseAPDU );
				break;
			}
		}

		/// <summary>
		/// Ten bytes: the four header bytes, extended Lc of 1, a single zero data byte, then Le.
		/// </summary>
		protected byte[] BuildSecoderInfoAPDU()
		{
			const int iLenSecoderInfo = 1;

			int tApdu = 5 + 2 + iLenSecoderInfo + 2;
			byte[] vbSecoderAPDU = new byte[tApdu];

			// CLA
			vbSecoderAPDU[0] = (byte) 0xFF;
			// INS
			vbSecoderAPDU[1] = (byte) 0x91;
			// P1, P2
			vbSecoderAPDU[2] = (byte) 0x00;
			vbSecoderAPDU[3] = (byte) 0x00;

			// Lc
			vbSecoderAPDU[4] = 0x00;
			vbSecoderAPDU[5] = (byte) ((iLenSecoderInfo >> 8) & 0xFF);
			vbSecoderAPDU[6] = (byte) (iLenSecoderInfo & 0xFF);

			vbSecoderAPDU[7] = (byte) 0x00;

			// Le
			vbSecoderAPDU[8] = (byte) 0x00;
			vbSecoderAPDU[9] = (byte) 0x00;

			return vbSecoderAPDU;
		}

		protected FinHHDSecoderInfo ParseSecoderInfoAPDU( byte[] vbResponseAPDU )
		{
			const byte TagVendorInfo = 0x81;

			StringBuilder sbVendor = new StringBuilder();

			int nOffset = 0;
			// The response is a list of one-byte tag, one-byte length entries. Parsing stops at
			// the first 0x81 entry, whose bytes become the vendor name; other entries are skipped,
			// so for 80 01 07 81 03 41 42 43 the name is "ABC". A length running past the end
			// returns null, and a response without 0x81 gives an empty name.
			while( vbResponseAPDU.Length >= nOffset + 2 )
			{
				byte nTag = vbResponseAPDU[nOffset++];
				byte nLen = vbResponseAPDU[nOffset++];
				if( vbResponseAPDU.Length < nOffset + nLen )
				{
					return null;
				}

				if( nTag == TagVendorInfo )
				{
					while( nLen > 0 )
					{
						sbVendor.Append( _DecodeZKA(vbResponseAPDU[nOffset++]) );
						nLen--;
					}
					break;
				}
				else
				{
					nOffset += nLen;
				}
			}

			return new FinHHDSecoderInfo( sbVendor.ToString() );
		}

		public event EventHandler<FinHHDTanEventArgs> ReceiveTAN;
		public event EventHandler<FinHHDFinalizeEventArgs> ReceiveFinalize;
		public event EventHandler<FinHHDSecoderInfoEventArgs> ReceiveSecoderInfo;
		public event EventHandler<FinHHDErrorEventArgs> ReceiveError;

		protected void OnReceiveTAN( FinHHDTanEventArgs aEventArgs )
		{
			if( ReceiveTAN != null )
			{
				ReceiveTAN( this, aEventArgs );
			}
		}

		protected void OnReceiveFinalize( FinHHDFinalizeEventArgs aEventArgs )
		{
			if( ReceiveFinalize != null )
			{
				ReceiveFinalize( this, aEventArgs );
			}
		}

		protected void OnReceiveSecoderInfo( FinHHDSecoderInfoEventArgs aEventArgs )
		{
			if( ReceiveSecoderInfo != null )
			{
				ReceiveSecoderInfo( this, aEventArgs );
			}
		}

		protected void OnReceiveError( FinHHDErrorEventArgs aEventArgs )
		{
			if( ReceiveError != null )
			{
				ReceiveError( this, aEventArgs );
			}
		}

		private void _ReceiveTan( int nSW, byte[] vbResponseAPDU )
		{
			// Any status word from 0x9000 to 0x9FFF counts as success, here and in the other two
			// parsers.
			if( nSW >= 0x9000 &&
				nSW <= 0x9FFF )
			{
				if( vbResponseAPDU.Length < 2 )
				{
					OnReceiveError( new FinHHDErrorEventArgs(FinHHDError.IncompatibleHHD) );
					return;
				}
				// Byte 0 counts the packed-digit bytes that follow, two decimal digits each, high
				// nibble first. A low nibble of 10 or more is filler and dropped, so length 3 with
				// 12 34 5F gives "12345".
				int nLength = vbResponseAPDU[0];
				if( vbResponseAPDU.Length < 1 + nLength )
				{
					OnReceiveError( new FinHHDErrorEventArgs(FinHHDError.IncompatibleHHD) );
					return;
				}
				StringBuilder sb = new StringBuilder(2 * nLength);
				for( int i = 0; i < nLength; i++ )
				{
					byte b = vbResponseAPDU[ 1 + i ];
					// Get first 4 binary bits ...
					int nNibble = (b & 0xF0) >> 4;
					// Convert to ASCII:
					char c1 = (char) (nNibble + '0');
					// Get second 4 binary bits ...
					nNibble = (b & 0x0F);
					char c2;
					// Convert to ASCII:
					if( nNibble >= 10 )
					{
						c2 = '\0';
					}
					else
					{
						c2 = (char) (nNibble + '0');
					}
					sb.Append( c1 );
					if( c2 != '\0' )
					{
						sb.Append( c2 );
					}
				}
				m_nCommand = HHDCommand.None;
				OnReceiveTAN( new FinHHDTanEventArgs(sb.ToString()) );
			}
			else if( nSW == 0x6F01 )
			{
				// Status 0x6F01 is reported as Cancelled rather than as a card error.
				OnReceiveError( new FinHHDErrorEventArgs(FinHHDError.Cancelled) );
			}
			else
			{
				OnReceiveError( new FinHHDErrorEventArgs(FinHHDError.CardError,nSW) );
			}
		}

		private void _ReceiveFinalize( int nSW, byte[] vbResponseAPDU )
		{
			if( nSW >= 0x9000 && nSW <= 0x9FFF )
			{
				int iOut = 0;
				if( vbResponseAPDU.Length >= 2 )
				{
					// Out is the first two response bytes read big-endian, or 0 when fewer than
					// two arrive.
					iOut = ( (int) (vbResponseAPDU[0]) << 8 ) + (int) (vbResponseAPDU[1]);
				}
				OnReceiveFinalize( new FinHHDFinalizeEventArgs(iOut) );
			}
			else
			{
				OnReceiveError( new FinHHDErrorEventArgs(FinHHDError.CardError,nSW) );
			}
		}

		private void _ReceiveSecoderInfo( int nSW, byte[] vbResponseAPDU )
		{
			if( nSW >= 0x9000 &&
				nSW <= 0x9FFF )
			{
				FinHHDSecoderInfo aSecoderInfo = ParseSecoderInfoAPDU( vbResponseAPDU );
				if( aSecoderInfo != null )
				{
					OnReceiveSecoderInfo( new FinHHDSecoderInfoEventArgs(aSecoderInfo) );
				}
				else
				{
					OnReceiveError( new FinHHDErrorEventArgs(FinHHDError.Failure) );
				}
			}
			else
			{
				OnReceiveError( new FinHHDErrorEventArgs(FinHHDError.CardError,nSW) );
			}
		}

		/// <summary>
		/// Bytes 0x24, 0x5B to 0x5E and 0x7B to 0x7E become €, Ä, Ö, Ü, £, ä, ö, ü and ß; every
		/// other byte, including the other listed ones, becomes the character with the same code.
		/// </summary>
		private static char _DecodeZKA( byte b )
		{
			switch( b ) {
			case 0x23:
				return '#';
			case 0x24:
				return '€';
			case 0x40:
				return '@';
			case 0x5B:
				return 'Ä';
			case 0x5C:
				return 'Ö';
			case 0x5D:
				return 'Ü';
			case 0x5E:
				return '£';
			case 0x60:
				return '`';
			case 0x7B:
				return 'ä';
			case 0x7C:
				return 'ö';
			case 0x7D:
				return 'ü';
			case 0x7E:
				return 'ß';
			default:
				return (char) b;
			}
		}
		/// <summary>
		/// Two uppercase hex digits per byte; a null or empty array both give "(null)" because sHex
		/// is then never assigned.
		/// </summary>
		private string _ToHex( byte[] vb )
		{
			string sHex = null;
			if( vb != null ) {
				for( int i = 0; i < vb.Length; i++ ) {
					sHex += vb[ i ].ToString( "X2" );
				}
			}
			return sHex ?? "(null)";
		}
	}
}
