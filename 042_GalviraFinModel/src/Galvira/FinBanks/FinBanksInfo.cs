using System;

namespace Galvira.FinBanks
{
/// <summary>
/// A FinBanks bank information object.
/// </summary>
public class FinBanksInfo
{
// Members:
private FinBanksInfoSource m_nSource;
private string m_sBankCode;
private string m_sBIC;
private string m_sBankName;
private FinBanksServer m_aServer;

// Constructors:
public FinBanksInfo(string sBankCode)
{
	if (sBankCode == null)
		throw new ArgumentNullException();
	if (sBankCode == "")
		throw new ArgumentException();

	m_sBankCode = sBankCode;
}

// Properties:

/// <summary>
/// The FinBanksInfoSource flag describing the information source.
/// </summary>
public FinBanksInfoSource Source
{
	get	{ return m_nSource; }
	// Setters are internal so that only this library fills in lookup results.
	internal set { m_nSource = value; }
}

/// <summary>
/// The bank code.
/// </summary>
public string BankCode { get { return m_sBankCode; } }

/// <summary>
/// The BIC (Bank Identifier Code).
/// </summary>
public string BIC
{
	get	{ return m_sBIC; }
	internal set { m_sBIC = value; }
}

/// <summary>
/// The bank name.
/// </summary>
public string BankName
{
	get	{ return m_sBankName; }
	internal set { m_sBankName = value; }
}

/// <summary>
/// The server information.
/// </summary>
public FinBanksServer Server
{
	get	{ return m_aServer; }
	internal set { m_aServer = value; }
}
} // end of class FinBanksInfo
} // end of namespace Galvira.FinBanks
