/*
 * Reads a binary bank directory into memory and answers lookups by bank code, BIC or free text.
 * Read checks the 22-byte preamble and keeps the rest, which Chunks then walks as a sequence of
 * length-prefixed records of three kinds: strings, servers and banks. Bank and server records
 * refer to strings and servers by 16-bit ID, so every resolved field costs another linear scan
 * through _FindTagID. FindBank caches its hits per bank code under a lock, and Read clears that
 * cache, so lookups follow the latest stream read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Galvira.Sepa;

namespace Galvira.FinTS.Banks
{
	public sealed class FinBanksFile
	{
		public void Load( string sFilename )
		{
			if( sFilename == null )
			{
				throw new ArgumentNullException();
			}
			if( sFilename.Length == 0 )
			{
				throw new ArgumentException();
			}

			using( FileStream fsFile = File.OpenRead(sFilename) )
			{
				Read( fsFile );
			}
		}

		public void Read( Stream aStream )
		{
			if( aStream == null )
			{
				throw new ArgumentNullException();
			}

			m_vFileContent = null;
			m_vBanksCache.Clear();

			// A stream that fills the whole buffer is rejected as too large, so the largest
			// accepted file is 255,999 bytes; the loop ends early once Read returns zero.
			const int MaxFileLength = 256000;
			byte[] vFile = new byte[MaxFileLength];
			int read = 0;
			do
			{
				int b = aStream.Read( vFile, read, vFile.Length-read );
				if( b <= 0 )
				{
					break;
				}
				read += b;
			}
			while( read != vFile.Length );
			if( read == vFile.Length )
			{
				throw new ApplicationException("FinBanks file too large!");
			}

			// Check for a valid preamble.
			if( read < FILEPREAMBLELENGTH )
			{
				throw new ApplicationException("FinBanks file too small!");
			}
			string sPreamble = Encoding.ASCII.GetString( vFile, 0, FILEPREAMBLELENGTH );
			if( sPreamble != FILEPREAMBLE )
			{
				throw new ApplicationException("Invalid FinBanks file.");
			}

			int dwContentLength = read - FILEPREAMBLELENGTH;
			byte[] vFileContent = new byte[dwContentLength];

			Buffer.BlockCopy( vFile, FILEPREAMBLELENGTH, vFileContent, 0, dwContentLength );
			m_vFileContent = vFileContent;
		}

		public FinBanksInfo FindBank( string sBankCode )
		{
			// Before any successful Read there is nothing to search, so the result is null rather
			// than an exception.
			if( m_vFileContent == null )
			{
				return null;
			}
			if( !FinUtil.IsValidBankCode(sBankCode) )
			{
				return null;
			}
			FinBanksInfo aFindBank = null;

			lock( m_vBanksCache )
			{
				// Only hits are cached; an unknown code is looked up again by a full scan every
				// time.
				if( !m_vBanksCache.TryGetValue(sBankCode,out aFindBank) )
				{
					int nBankCode = int.Parse( sBankCode );
					// _FindTagID leaves the chunk cursor just past the 4-byte bank code, on the
					// bank-name word that _ExtractBank reads first.
					FinBanksFileChunk aLocator = _FindTagID( FinBanksRecordTag.Bank, nBankCode );
					if( aLocator != null )
					{
						aFindBank = _ExtractBank( aLocator, sBankCode );
						m_vBanksCache.Add( sBankCode, aFindBank );
					}
				}
			}
			return aFindBank;
		}

		public FinBanksInfo[] SearchBanks( SepaBIC tBIC )
		{
			if( tBIC.IsNull )
			{
				return null;
			}

			List<FinBanksInfo> result = new List<FinBanksInfo>();
			string sShortBIC = tBIC.ShortBIC;
			ushort nBicID = 0;

			// The BIC's string ID must be known before any bank can match;
			// FinBanksFileBuilder.Write emits all string records ahead of server and bank records,
			// so one pass is enough for files it writes.
			foreach( FinBanksFileChunk l in Chunks )
			{
				switch( l.Tag )
				{
				case FinBanksRecordTag.String:
					if( nBicID == 0 )
					{
						ushort nStringID = l.ExtractWord();
						string sString = l.ExtractString();
						if( sString == sShortBIC )
						{
							nBicID = nStringID;
						}
					}
					break;
				case FinBanksRecordTag.Bank:
					// Skips the 4-byte bank code, the name word and the server word to reach the
					// BIC word.
					l.ExtractSkip( 8 );
					ushort nBic = l.ExtractWord();
					if( nBicID != 0 && nBic.Equals(nBicID) )
					{
						// Rewinding and rereading the code puts the cursor back on the name word
						// for _ExtractBank.
						l.ResetGauge();
						string nBank = l.ExtractLong().ToString();
						result.Add( _ExtractBank(l,nBank) );
					}
					break;
				}
			}

			return result.ToArray();
		}

		public FinBanksInfo[] SearchBanks( string sSearchText, int nMaxResults )
		{
			if( nMaxResults < 0 )
			{
				throw new ArgumentException();
			}
			if( string.IsNullOrEmpty(sSearchText) )
			{
				return null;
			}
			if( nMaxResults == 0 )
			{
				nMaxResults = int.MaxValue;
			}

			List<FinBanksInfo> result = new List<FinBanksInfo>();
			SortedSet<ushort> vFindString = new SortedSet<ushort>();
			SortedSet<ushort> vExcluded = new SortedSet<ushort>();

			foreach( FinBanksFileChunk l in Chunks )
			{
				switch( l.Tag )
				{
				case FinBanksRecordTag.String:
					ushort nStringID = l.ExtractWord();
					string sString = l.ExtractString();
					// Strings starting with "***" mark banks to hide: a bank whose name ID lands
					// in vExcluded is never returned, even on a bank-code match.
					if( sString.StartsWith("***") )
					{
						vExcluded.Add( nStringID );
					}
					else
					{
						if( _MatchBankName(sString,sSearchText) )
						{
							vFindString.Add( nStringID );
						}
					}
					break;

				case FinBanksRecordTag.Bank:
					string sBankCode = l.ExtractLong().ToString();
					ushort wBankName = l.ExtractWord();
					l.ExtractSkip( 2 /*Server*/ );
					ushort wBIC = l.ExtractWord();
					ushort wIconName = l.ExtractWord();
					if( !vExcluded.Contains(wBankName) )
					{
					// A bank matches if its code starts with the text, ignoring case, or if its
					// name, BIC or icon string matched _MatchBankName; for example "3704" selects
					// every code beginning with those digits.
					if( sBankCode.StartsWith(sSearchText,StringComparison.OrdinalIgnoreCase) ||
						vFindString.Contains(wBankName) ||
						vFindString.Contains(wBIC) ||
						vFindString.Contains(wIconName)
						)
						{
							l.ResetGauge();
							l.ExtractLong(); // BankCode

							result.Add( _ExtractBank(l,sBankCode) );
						}
					}
					break;
				}

				// The limit is checked after every record, so at most nMaxResults banks come back;
				// zero was turned into int.MaxValue above, meaning no limit.
				if( result.Count >= nMaxResults )
				{
					break;
				}
			}

			return result.ToArray();
		}

		public FinBanksServer FindServer( string sBankCode )
		{
			FinBanksInfo aBankInfo = FindBank( sBankCode );
			return aBankInfo != null ? aBankInfo.Server : null;
		}

		/// <summary>
		/// Matches only at a word start: index 0 or right after a space, hyphen, opening
		/// parenthesis or colon. For "Bank Köln-Bonn" and "bonn" the hit at index 10 follows '-',
		/// so it matches; in "Volksbank" the hit for "bank" follows 's', the search resumes one
		/// index later, finds nothing and returns false.
		/// </summary>
		private static bool _MatchBankName( string sBankName, string sSearchText )
		{
			int i;
			for( i = 0; ; i++ )
			{
				i = sBankName.IndexOf( sSearchText, i, StringComparison.CurrentCultureIgnoreCase );
				if( i < 0 )
				{
					return false;
				}
				if( i == 0 )
				{
					return true;
				}
				char c = sBankName[ i-1 ];
				switch( c ) {
				case ' ':
				case '-':
				case '(':
				case ':':
					return true;
				}
			}
		}
		private FinBanksInfo _ExtractBank( FinBanksFileChunk aChunk, string sBankCode )
		{
			// Object-initializer assignments run in source order, so the six words are read in the
			// order _EncodeBank writes them. A zero or missing word yields null for its field,
			// since ExtractWord returns 0 past the chunk end and _FindTagID returns null for ID 0.
			return new FinBanksInfo {
				BankCode = sBankCode,
				BankName = _ExtractString( aChunk.ExtractWord() ),
				Server = _ExtractServerInfo( aChunk.ExtractWord() ),
				BIC = _ExtractString( aChunk.ExtractWord() ),
				IconName = _ExtractString( aChunk.ExtractWord() ),
				EbicsHostID = _ExtractString( aChunk.ExtractWord() ),
				EbicsHostURL = _ExtractString( aChunk.ExtractWord() )
			};
		}
		private FinBanksServer _ExtractServerInfo( ushort nServerID )
		{
			FinBanksServer aServer = null;
			FinBanksFileChunk aLocator = _FindTagID( FinBanksRecordTag.Server, nServerID );
			if( aLocator != null )
			{
				aServer = new FinBanksServer();
				// Nine words in the order _EncodeServer writes them: three plain values, then six
				// string IDs.
				aServer.Flags = (FinBanksServerFlags) aLocator.ExtractWord();
				aServer.Version = aLocator.ExtractWord();
				aServer.RdhVersionSet = (FinBanksRdhVersionSet) aLocator.ExtractWord();
				aServer.TcpCommAddress = _ExtractString( aLocator.ExtractWord() );
				aServer.HttpCommAddress = _ExtractString( aLocator.ExtractWord() );
				aServer.UserLabel = _ExtractString( aLocator.ExtractWord() );
				aServer.CustLabel = _ExtractString( aLocator.ExtractWord() );
				aServer.Advice = _ExtractString( aLocator.ExtractWord() );
				aServer.UseBankCode = _ExtractString( aLocator.ExtractWord() );
			}
			return aServer;
		}
		private string _ExtractString( ushort nStringID )
		{
			FinBanksFileChunk aLocator = _FindTagID( FinBanksRecordTag.String, nStringID );
			return aLocator != null ? aLocator.ExtractString() : null;
		}
		private FinBanksFileChunk _FindTagID( FinBanksRecordTag nTagType, int nID )
		{
			// ID 0 is the builder's marker for an absent string or server, so it never matches a
			// record.
			if( nID == 0 )
			{
				return null;
			}

			foreach( FinBanksFileChunk l in Chunks )
			{
				if( nTagType == l.Tag )
				{
					int nTagID;
					if( nTagType == FinBanksRecordTag.Bank )
					{
						// Bank records are keyed by their 4-byte code, the other kinds by a 2-byte
						// ID; either way the returned chunk's cursor sits just after the key.
						nTagID = (int) l.ExtractLong();
					}
					else
					{
						nTagID = l.ExtractWord();
					}
					if( nTagID == nID )
					{
						return l;
					}
				}
			}
			return null;
		}

		private byte[] m_vFileContent;
		internal IEnumerable<FinBanksFileChunk> Chunks
		{
			get
			{
				// Each enumeration allocates one chunk object and re-initialises it for every
				// record, so a yielded chunk is only valid until the loop advances; nested scans,
				// as in _ExtractBank, get their own object and leave the outer cursor untouched.
				FinBanksFileChunk aChunk = new FinBanksFileChunk(m_vFileContent);

				int nOffset = 0;
				int nFileLength = m_vFileContent.Length;
				while( nOffset < nFileLength )
				{
					ushort wHeader = FinBanksFileChunk.DecodeWord( m_vFileContent, nOffset );
					FinBanksRecordTag nTagType = (FinBanksRecordTag) wHeader;

					// The low 12 bits give the record length including this 2-byte header, and the
					// tag is the header masked with TypeMask; if the low bits are 7, the record
					// spans 7 bytes and its payload is the 5 bytes after the header.
					int nChunkLen = wHeader & 0x0FFF;
					if( nOffset + nChunkLen > nFileLength )
					{
						throw new ApplicationException("FinBanks probably truncated!");
					}
					aChunk.InitChunk( nTagType & FinBanksRecordTag.TypeMask, nOffset+2, nChunkLen-2 );

					yield return aChunk;

					nOffset += nChunkLen;
				}
			}
		}

		/// <summary>
		/// FinBanksFileBuilder.Write emits this same preamble, so files it writes pass the check in
		/// Read.
		/// </summary>
		internal const string FILEPREAMBLE = @"Galvira.FinBanks.003" + "\r\n";
		/// <summary>
		/// The preamble is 20 ASCII name characters plus CRLF, which makes 22 bytes.
		/// </summary>
		internal const int FILEPREAMBLELENGTH = 22;
		/// <summary>
		/// Filled by FindBank under its lock and emptied by Read.
		/// </summary>
		private Dictionary<string,FinBanksInfo> m_vBanksCache = new Dictionary<string,FinBanksInfo>();
	}
}
