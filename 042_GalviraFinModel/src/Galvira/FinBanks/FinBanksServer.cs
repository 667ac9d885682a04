using System;
using Galvira.FinTS;

namespace Galvira.FinBanks
{
/// <summary>
/// A FinBanks server information object.
/// </summary>
public class FinBanksServer
{
// Members:
private FinBanksServerFlags m_nFlags;
private FinBanksRdhVersionSet m_nRdhVersionSet;
private int m_nVersion;
private string m_sTcpCommAddress;
private string m_sHttpCommAddress;
private string m_sUserLabel;
private string m_sCustLabel;
private string m_sAdvice;
private string m_sUseBankCode;
private DateTime m_tValidFrom;

// Properties:
public FinBanksServerFlags Flags
{
	set	{ m_nFlags = value; }
	get	{ return m_nFlags; }
}

public FinBanksRdhVersionSet RdhVersionSet
{
	get	{ return m_nRdhVersionSet; }
	set	{ m_nRdhVersionSet = value; }
}

/// <summary>
/// Three-digit numeric version of the FinTS protocol. FinTS 3.0 is
/// represented by "300".
/// </summary>
public int Version
{
	set
	{
		// Three-digit range; for example, 300 stands for FinTS 3.0.
		if (value < 0 || value > 999)
			throw new System.ArgumentOutOfRangeException();
		m_nVersion = value;
	}
	get	{ return m_nVersion; }
}

/// <summary>
/// Sockets address for the server
/// e.g. "fints01.example.com:443" or "fints02.example.com".
/// Provide this address as is, including any port extension.
/// </summary>
public string TcpCommAddress
{
	set	{ m_sTcpCommAddress = value; }
	get	{ return m_sTcpCommAddress; }
}

/// <summary>
/// HTTP(S) address for the server 
/// e.g. "https://fints03.example.com/fints3" or
/// "https://fints03.example.com:888/fints3".
/// Provide this address as is, including any port extension.
/// </summary>
public string HttpCommAddress
{
	set	{ m_sHttpCommAddress = value; }
	get	{ return m_sHttpCommAddress; }
}

/// <summary>
/// An arbitrary, unique, human-readable string which uniquely identifies
/// the menu hierarchy of the PIN/TAN procedures at the bank.
/// </summary>
public string UserLabel
{
	set	{ m_sUserLabel = value; }
	get	{ return m_sUserLabel; }
}

/// <summary>
/// Prefix label for use with an AnonymousTan customer ID.
/// </summary>
public string CustLabel
{
	set	{ m_sCustLabel = value; }
	get	{ return m_sCustLabel; }
}

/// <summary>
/// Optional instruction to the user for the use of this server.
/// </summary>
public string Advice
{
	set	{ m_sAdvice = value; }
	get	{ return m_sAdvice; }
}

public string UseBankCode
{
	set	{ m_sUseBankCode = value; }
	get	{ return m_sUseBankCode; }
}

public DateTime ValidFrom
{
	set	{ m_tValidFrom = value; }
	get	{ return m_tValidFrom; }
}
} // end of class FinBanksServer
} // end of namespace Galvira.FinBanks
