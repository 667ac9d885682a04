/*
 * Collects banks, servers and strings in memory and writes them in the format FinBanksFile reads.
 * Strings and servers are deduplicated and given 16-bit IDs counting up from 1, with 0 meaning
 * absent, and records store those IDs instead of the data. Adding a bank encodes it at once,
 * registering its strings and server as a side effect. Write then emits the preamble, every string
 * record, every server record and finally every bank record, each led by a header word combining
 * tag and total length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galvira.FinTS.Banks
{
	public class FinBanksFileBuilder
	{
		public int Count
		{
			get
			{
				return m_vBanks.Count;
			}
		}
		public int CountStrings
		{
			get
			{
				return m_vStrings.Count;
			}
		}
		public int CountServers
		{
			get
			{
				return m_vServers.Count;
			}
		}

		public void SaveAs( string sFilename )
		{
			if( sFilename == null )
			{
				throw new ArgumentNullException();
			}
			if( sFilename == "" )
			{
				throw new ArgumentException();
			}

			using( FileStream fsFile = File.Create(sFilename) )
			{
				Write( fsFile );
			}
		}

		public void Write( Stream aStream )
		{
			if( aStream == null )
			{
				throw new ArgumentNullException();
			}

			// Reused for every record header: 4 bytes for strings and servers (header word plus
			// ID), 6 for banks (header word plus bank code).
			byte[] vHeader = new byte[6];
			byte[] vPreamble = Encoding.ASCII.GetBytes( FinBanksFile.FILEPREAMBLE );
			aStream.Write( vPreamble, 0, vPreamble.Length );

			// Write strings in string table:
			foreach( KeyValuePair<ushort,string> l in m_vStrings )
			{
				ushort wStringID = l.Key;
				byte[] vStringData = FinUtil.GermanEncoding.GetBytes( l.Value );
				ushort nLength = (ushort) vStringData.Length;

				// The header word is the tag plus the whole record length; a 3-byte string gives
				// tag + 7, that is 2 header bytes, 2 ID bytes and 3 data bytes.
				FinBanksFileChunk.EncodeWord( (ushort)((ushort)FinBanksRecordTag.String + nLength + 4), vHeader, 0 );
				FinBanksFileChunk.EncodeWord( wStringID, vHeader, 2 );

				aStream.Write( vHeader, 0, 2+2 );
				aStream.Write( vStringData, 0, nLength );
			}

			foreach( KeyValuePair<ushort,FinBanksFileChunk> l in m_vServers )
			{
				ushort wServerID = l.Key;
				ushort nLength = (ushort) l.Value.Gauge;

				FinBanksFileChunk.EncodeWord( (ushort)((ushort)FinBanksRecordTag.Server + nLength + 4), vHeader, 0 );
				FinBanksFileChunk.EncodeWord( wServerID, vHeader, 2 );

				aStream.Write( vHeader, 0, 2+2 );
				aStream.Write( l.Value.GetBytes(), 0, nLength );
			}

			// Write all bank codes:
			foreach( KeyValuePair<string,FinBanksFileChunk> l in m_vBanks )
			{
				// AddBank only rejects null and duplicate codes, so a code that is not a number
				// fails here rather than when it was added.
				uint dwBankCode = uint.Parse( l.Key );
				ushort nLength = (ushort) l.Value.Gauge;

				// A bank's 12-byte payload plus the 2-byte header word and the 4-byte code gives a
				// length of 18.
				FinBanksFileChunk.EncodeWord( (ushort)((ushort)FinBanksRecordTag.Bank + nLength + 6), vHeader, 0 );
				FinBanksFileChunk.EncodeBankCode( dwBankCode, vHeader, 2 );

				aStream.Write( vHeader, 0, 2+4 );
				aStream.Write( l.Value.GetBytes(), 0, nLength );
			}
		}

		public ushort AddString( string sString )
		{
			if( string.IsNullOrEmpty(sString) )
			{
				// Null and empty strings share ID 0, which FinBanksFile resolves back to null.
				return 0;
			}

			ushort wStringID;
			// Linear search by value, so equal strings get the same ID and are written once.
			foreach( KeyValuePair<ushort,string> l in m_vStrings )
			{
				if( l.Value == sString )
				{
					wStringID = l.Key;
					return wStringID;
				}
			}

			wStringID = ++m_nMaxStringID;
			m_vStrings.Add( wStringID, sString );

			return wStringID;
		}

		public ushort AddServer( FinBanksServer aServer )
		{
			if( aServer == null )
			{
				return 0;
			}

			// Encoding first registers the server's strings, so identical servers produce
			// identical bytes and are found by the comparison below.
			FinBanksFileChunk aServerChunk = _EncodeServer( aServer );

			ushort wServerID;
			foreach( KeyValuePair<ushort,FinBanksFileChunk> l in m_vServers )
			{
				if( FinUtil.CompareBytes(aServerChunk.GetBytes(),l.Value.GetBytes()) )
				{
					wServerID = l.Key;
					return wServerID;
				}
			}

			wServerID = ++m_nMaxServerID;
			m_vServers.Add( wServerID, aServerChunk );

			return wServerID;
		}

		public void AddBank( FinBanksInfo aBank )
		{
			if( aBank == null )
			{
				throw new ArgumentNullException();
			}

			if( aBank.BankCode == null )
			{
				throw new ArgumentException();
			}

			if( m_vBanks.ContainsKey(aBank.BankCode) )
			{
				throw new InvalidOperationException();
			}

			m_vBanks.Add( aBank.BankCode, _EncodeBank(aBank) );
		}

		#region Implementation

		private FinBanksFileChunk _EncodeServer( FinBanksServer aServer )
		{
			// 2 bytes Server Flags
			// 2 bytes Server Version
			// 2 bytes Rdh Version Set
			// 2 bytes TCP Comm Server Address
			// 2 bytes HTTP Comm Server Address
			// 2 bytes User label
			// 2 bytes Customer label
			// 2 bytes Server Advice
			// 2 bytes Use Bank Code for BIC/BLZ
			FinBanksFileChunk aWriteChunk = new FinBanksFileChunk( FinBanksRecordTag.Server, 2+2+2+2+2+2+2+2+2 );
			// Capacity is exactly nine words, so a tenth AppendWord would throw and the finished
			// chunk's Gauge equals its capacity.
			aWriteChunk.AppendWord( (ushort) aServer.Flags );
			aWriteChunk.AppendWord( (ushort) aServer.Version );
			aWriteChunk.AppendWord( (ushort) aServer.RdhVersionSet );
			aWriteChunk.AppendWord( AddString(aServer.TcpCommAddress) );
			aWriteChunk.AppendWord( AddString(aServer.HttpCommAddress) );
			aWriteChunk.AppendWord( AddString(aServer.UserLabel) );
			aWriteChunk.AppendWord( AddString(aServer.CustLabel) );
			aWriteChunk.AppendWord( AddString(aServer.Advice) );
			aWriteChunk.AppendWord( AddString(aServer.UseBankCode) );
			return aWriteChunk;
		}

		private FinBanksFileChunk _EncodeBank( FinBanksInfo aBank )
		{
			// 2 bytes Bank Name
			// 2 bytes Server Address
			// 2 bytes BIC
			// 2 bytes Icon Name
			// 2 bytes EBICS Host ID
			// 2 bytes EBICS Host URL
			FinBanksFileChunk aWriteChunk = new FinBanksFileChunk( FinBanksRecordTag.Bank, 2+2+2+2+2+2 );
			// The bank code is not part of this payload; Write puts it in the record header, where
			// FinBanksFile reads it as the first four bytes.
			aWriteChunk.AppendWord( AddString(aBank.BankName) );
			aWriteChunk.AppendWord( AddServer(aBank.Server) );
			aWriteChunk.AppendWord( AddString(aBank.BIC) );
			aWriteChunk.AppendWord( AddString(aBank.IconName) );
			aWriteChunk.AppendWord( AddString(aBank.EbicsHostID) );
			aWriteChunk.AppendWord( AddString(aBank.EbicsHostURL) );
			return aWriteChunk;
		}

		#endregion

		private ushort m_nMaxStringID = 0;
		private Dictionary<ushort,string> m_vStrings = new Dictionary<ushort,string>();

		private ushort m_nMaxServerID = 0;
		private Dictionary<ushort,FinBanksFileChunk> m_vServers = new Dictionary<ushort,FinBanksFileChunk>();

		private Dictionary<string,FinBanksFileChunk> m_vBanks = new Dictionary<string,FinBanksFileChunk>();
	}
}
