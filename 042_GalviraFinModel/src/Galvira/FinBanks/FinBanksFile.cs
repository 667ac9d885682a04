using System.Collections.Generic;
using Galvira.FinTS;

namespace Galvira.FinBanks
{
/// <summary>
/// Read information about FinTS banks and servers from the FinBanks.dat file.
/// </summary>
public class FinBanksFile
{
// Members:
private List<FinBanksInfo> m_vBanksCache = new List<FinBanksInfo>();
/// <summary>
/// Cache of decoded strings keyed by string ID, filled lazily by _GetString and cleared on every
/// Read.
/// </summary>
private Dictionary<int,string> m_vStrings = new Dictionary<int,string>();
/// <summary>
/// Cache of decoded server records keyed by server ID; a null entry is stored when an ID is not
/// found, so the file is not searched for it again.
/// </summary>
private Dictionary<int,FinBanksServer> m_vServers = new Dictionary<int,FinBanksServer>();
private byte[] m_vFileContent;
private int m_nFileVersion;

// Static data:
private static readonly System.DateTime BASEDATE = new System.DateTime(2000, 1, 1);
/// <summary>
/// Code page 1252 is used only for string records; bank codes, preambles and BICs are decoded as
/// ASCII.
/// </summary>
private static System.Text.Encoding g_aEncoding = System.Text.Encoding.GetEncoding(
	1252); // Windows Latin-1

const string PREAMBLE_V1 = "Galvira.FinBanks.dat\r\n";
const string PREAMBLE_V2 = "Galvira.FinBanks.002\r\n";
/// <summary>
/// Both preambles are 20 characters plus the trailing "\r\n", giving 22 bytes; keep this in step with
/// the constants above.
/// </summary>
const int PREAMBLE_LENGTH = 22;

// Methods:

/// <summary>
/// Loads the FinBanks.dat file from disk.
/// </summary>
public void Load(string sFilename)
{
	if (sFilename == null)
		throw new System.ArgumentNullException();
	if (sFilename == "")
		throw new System.ArgumentException();

	using (System.IO.Stream aStream = System.IO.File.OpenRead(sFilename))
	{
		this.Read(aStream);
	}
}

/// <summary>
/// Loads the FinBanks.dat file from a stream.
/// </summary>
public void Read(System.IO.Stream aStream)
{
	if (aStream == null)
		throw new System.ArgumentNullException();

	// Discard any previously cached data:
	m_vBanksCache.Clear();
	m_vStrings.Clear();
	m_vServers.Clear();
	m_vFileContent = null;
	m_nFileVersion = 0;

	// Read in FinBanks data:
	byte[] vbFile = new byte[256 * 1000];
	int nFileLength = 0;
	// Reads until the stream ends or the buffer fills; a stream may return fewer bytes than asked
	// for, so one Read call is not enough.
	do
	{
		int nRead = aStream.Read(vbFile,
			nFileLength, vbFile.Length - nFileLength);
		if (nRead <= 0)
			break;
		nFileLength += nRead;
	} while (nFileLength != vbFile.Length);
	// A completely full buffer is treated as too large, even when the file is exactly 256000 bytes
	// long, because the loop cannot tell whether more data follows.
	if (nFileLength == vbFile.Length)
		throw new System.ApplicationException("FinBanks file too large!");
	if (nFileLength < PREAMBLE_LENGTH)
		throw new System.ApplicationException("FinBanks file too small!");

	// Verify preamble:
	string sPreamble = System.Text.Encoding.ASCII.GetString(
		vbFile, 0, PREAMBLE_LENGTH);
	switch (sPreamble)
	{
	case PREAMBLE_V1:	m_nFileVersion = 1; break;
	case PREAMBLE_V2:	m_nFileVersion = 2; break;
	default:
		throw new System.ApplicationException("Invalid FinBanks file.");
	}

	// Strip preamble:
	int nSize = (nFileLength - PREAMBLE_LENGTH);
	// Record offsets used by all later lookups are relative to this copy, which starts after the
	// preamble.
	m_vFileContent = new byte[nSize];
	System.Buffer.BlockCopy(vbFile, PREAMBLE_LENGTH,
		m_vFileContent, 0, nSize);
}

/// <summary>
/// Read all available banks information from the FinBanks.dat file.
/// </summary>
public FinBanksInfo[] GetAllBanks(bool fNameOnly)
{
	// This is only an initial capacity; the list grows as needed.
	List<FinBanksInfo> vList = new List<FinBanksInfo>(4 * 1000);
	int i = 0;
	// Every record begins with a 16-bit big-endian tag: the top 4 bits give the record type and
	// the low 12 bits give the full record length in bytes, header included. A record of length 0
	// would stop this loop from advancing.
	while (i < m_vFileContent.Length)
	{
		int nTag = _DecodeWord(m_vFileContent, i);
		int nLength = (nTag & 0xfff);
		if ((nTag & 0xf000) == (int)FinBanksRecordTag.Bank)
		{
			FinBanksInfo aInfo = _ExtractBankInfo(i, nLength, fNameOnly);
			vList.Add(aInfo);
		}
		i += nLength;
	}
	return vList.ToArray();
}

/// <summary>
/// Read information about the bank matching the given bank code from the
/// FinBanks.dat file.
/// </summary>
public FinBanksInfo FindBank(string sBankCode)
{
	if (sBankCode == null || sBankCode == "")
		return null;
	// Returns null when nothing has been loaded yet; GetAllBanks has no such check.
	if (m_vFileContent == null)
		return null;

	// Search through banks cache:
	foreach (FinBanksInfo aInfo in m_vBanksCache)
	{
		if (aInfo.BankCode == sBankCode)
			return aInfo;
	}

	// Find desired bank...
	FinBanksInfo aBanksInfo = _ExtractBankByBankCode(sBankCode);
	if (aBanksInfo != null)
		m_vBanksCache.Add(aBanksInfo);

	return aBanksInfo;
}

/// <summary>
/// Read bank information about the bank matching the given BIC (Bank
/// Identifier Code) from the FinBanks.dat file.
/// </summary>
public FinBanksInfo FindBankByBIC(string sBIC)
{
	if (sBIC == null || sBIC == "")
		return null;
	if (m_vFileContent == null)
		return null;

	// Pad desired BIC with 'X' to 11 chars as used in database:
	sBIC = sBIC.PadRight(11, 'X');

	// Search through banks cache:
	foreach (FinBanksInfo aInfo in m_vBanksCache)
	{
		string sInfoBIC = aInfo.BIC;
		if (sInfoBIC != null && sInfoBIC.PadRight(11, 'X') == sBIC)
			return aInfo;
	}

	// Find desired bank...
	FinBanksInfo aBanksInfo = _ExtractBankByBIC(sBIC);
	if (aBanksInfo != null)
		m_vBanksCache.Add(aBanksInfo);

	return aBanksInfo;
}

/// <summary>
/// Read information about the server the given bank code from the
/// FinBanks.dat file.
/// </summary>
public FinBanksServer FindServer(string sBankCode)
{
	FinBanksInfo aBanksInfo = this.FindBank(sBankCode);
	if (aBanksInfo == null)
		return null;
	return aBanksInfo.Server;
}

// Extracting banks data:
private FinBanksInfo _ExtractBankByBankCode(string sBankCode)
{
	FinBanksInfo aInfo = null;

	// Throws when the bank code is not a decimal integer, for example when it contains letters or
	// is too long for an int.
	int nBankCode = int.Parse(sBankCode);
	int nOffset, nLength;
	if (_FindTagID(FinBanksRecordTag.Bank, nBankCode, out nOffset, out nLength))
		aInfo = _ExtractBankInfo(nOffset, nLength);
	return aInfo;
}

private FinBanksInfo _ExtractBankByBIC(string sBIC)
{
	// Pad desired BIC with 'X' to 11 chars as used in database:
	sBIC = sBIC.PadRight(11, 'X');

	int i = 0;
	while (i < m_vFileContent.Length)
	{
		int nTag = _DecodeWord(m_vFileContent, i);
		int nLength = (nTag & 0xfff);
		// Bank record layout: tag(2), bank code(4, big-endian), name string ID(2), server ID(2),
		// then an optional ASCII BIC that fills the rest of the record from offset 10.
		if ((nTag & 0xf000) == (int)FinBanksRecordTag.Bank && nLength > 10)
		{
			string sRecBIC = System.Text.Encoding.ASCII.GetString(
				m_vFileContent, i + 10, nLength - 10);
			if (sBIC == sRecBIC.PadRight(11, 'X'))
				return _ExtractBankInfo(i, nLength);
		}
		i += nLength;
	}
	return null;
}

private FinBanksInfo _ExtractBankInfo(int nOffset, int nLength,
	bool fNameOnly = false)
{
	FinBanksInfo aInfo = new FinBanksInfo(
		_DecodeBankCode(m_vFileContent, nOffset + 2).ToString());
	aInfo.Source = FinBanksInfoSource.FinBanksFile;
	aInfo.BankName = _GetString(_DecodeWord(m_vFileContent, nOffset + 6));
	// With fNameOnly set, Server and BIC are left null, which avoids the server and string lookups
	// that each scan the file.
	if (!fNameOnly)
	{
		aInfo.Server = _GetServerInfo(_DecodeWord(m_vFileContent, nOffset + 8));
		if (nLength > 10)
		{
			aInfo.BIC = System.Text.Encoding.ASCII.GetString(
				m_vFileContent, nOffset + 10, nLength - 10);
		}
	}
	return aInfo;
}

private FinBanksServer _GetServerInfo(int nServerID)
{
	// An ID of 0 means "none"; lookups for 0 return null.
	if (nServerID == 0)
		return null;

	FinBanksServer aServer = null;
	if (!m_vServers.TryGetValue(nServerID, out aServer))
	{
		aServer = _ExtractServerInfo(nServerID);
		m_vServers[nServerID] = aServer;
	}
	return aServer;
}

private FinBanksServer _ExtractServerInfo(int nServerID)
{
	FinBanksServer aInfo = null;

	int nOffset, nLength;
	if (_FindTagID(FinBanksRecordTag.Server, nServerID, out nOffset, out nLength))
	{
		aInfo = new FinBanksServer();
		// Skips the 2-byte tag and the 2-byte server ID.
		nOffset += 4;
		aInfo.Flags = (FinBanksServerFlags)_DecodeWord(m_vFileContent, nOffset);
		nOffset += sizeof(short);
		aInfo.Version = _DecodeWord(m_vFileContent, nOffset);
		nOffset += sizeof(short);
		aInfo.RdhVersionSet = (FinBanksRdhVersionSet)_DecodeWord(
			m_vFileContent, nOffset);
		nOffset += sizeof(short);
		int nStringID = _DecodeWord(m_vFileContent, nOffset);
		aInfo.TcpCommAddress = _GetString(nStringID);
		nOffset += sizeof(short);
		nStringID = _DecodeWord(m_vFileContent, nOffset);
		aInfo.HttpCommAddress = _GetString(nStringID);
		nOffset += sizeof(short);
		nStringID = _DecodeWord(m_vFileContent, nOffset);
		aInfo.UserLabel = _GetString(nStringID);
		nOffset += sizeof(short);
		nStringID = _DecodeWord(m_vFileContent, nOffset);
		aInfo.CustLabel = _GetString(nStringID);
		nOffset += sizeof(short);
		nStringID = _DecodeWord(m_vFileContent, nOffset);
		aInfo.Advice = _GetString(nStringID);
		nOffset += sizeof(short);
		nStringID = _DecodeWord(m_vFileContent, nOffset);
		aInfo.UseBankCode = _GetString(nStringID);
		nOffset += sizeof(short);
		// Only version 2 files store a ValidFrom word. It is a day count from 2000-01-01, so a
		// value of 366 gives 2001-01-02. Version 1 files always get the base date.
		if (m_nFileVersion > 1)
		{
			int nValue = _DecodeWord(m_vFileContent, nOffset);
			aInfo.ValidFrom = BASEDATE.AddDays(nValue);
			nOffset += sizeof(short);
		}
		else
		{
			aInfo.ValidFrom = BASEDATE;
		}
	}
	return aInfo;
}

private string _GetString(int nStringID)
{
	if (nStringID == 0)
		return null;

	string sString = null;
	if (!m_vStrings.TryGetValue(nStringID, out sString))
	{
		sString = _ExtractString(nStringID);
		m_vStrings[nStringID] = sString;
	}
	return sString;
}

private string _ExtractString(int nStringID)
{
	int nOffset, nLength;
	if (_FindTagID(FinBanksRecordTag.String, nStringID, out nOffset, out nLength))
	{
		// The string text follows the 2-byte tag and the 2-byte string ID.
		return g_aEncoding.GetString(m_vFileContent, nOffset + 4, nLength - 4);
	}
	return null;
}

private bool _FindTagID(FinBanksRecordTag nTagType, int nID,
	out int nOffset, out int nLength)
{
	int i = 0;
	while (i < m_vFileContent.Length)
	{
		int nTag = _DecodeWord(m_vFileContent, i);
		int nTagLength = (nTag & 0xfff);
		if ((nTag & 0xf000) == (int)nTagType)
		{
			// Bank records are keyed by a 4-byte code, while all other record types use a 2-byte
			// ID.
			int nTagID = (nTagType == FinBanksRecordTag.Bank ? 
				_DecodeBankCode(m_vFileContent, i + 2):
				_DecodeWord(m_vFileContent, i + 2));
			if (nTagID == nID)
			{
				nOffset = i;
				nLength = nTagLength;
				return true;
			}
		}
		i += nTagLength;
	}
	nOffset = 0;
	nLength = 0;
	return false;
}

// Static methods:
private static int _DecodeWord(byte[] vb, int nOffset)
{
	// Big-endian: the bytes 0x12 and 0x34 give 0x1234.
	return (vb[nOffset] << 8) + vb[nOffset + 1];
}

private static int _DecodeBankCode(byte[] vb, int nOffset)
{
	return (vb[nOffset] << 24) + (vb[nOffset + 1] << 16) +
		(vb[nOffset + 2] << 8) + vb[nOffset + 3];
}
} // end of class FinBanksFile
} // end of namespace Galvira.FinBanks
