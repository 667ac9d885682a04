using System;

namespace Galvira.FinModel
{
/// <summary>
/// This class describes a country identified by its country code (ISO-3166
/// alpha-2 or alpha-3 code).
/// </summary>
public sealed class AcctCountryInfo : IComparable
{
// Members:
private string m_sCode;
private string m_sName;
private string m_sCurrencyCode;

// Constructors:
public AcctCountryInfo(string sCode, string sName, string sCurrencyCode)
{
	m_sCode = sCode;
	m_sName = sName;
	m_sCurrencyCode = sCurrencyCode;
}

internal AcctCountryInfo(string sCode)
{
	m_sCode = sCode;
}

// Properties:

/// <summary>
/// Gets the country code (ISO-3166 alpha-2 or alpha-3).
/// </summary>
public string Code { get { return m_sCode; } }

/// <summary>
/// Gets the country name (e.g. "United States of America").
/// </summary>
public string Name { get { return m_sName; } }

/// <summary>
/// Gets the currency code (ISO-4217 alpha-3)
/// e.g. "USD" for US Dollars.
/// </summary>
public string CurrencyCode { get { return m_sCurrencyCode; } }

public override string ToString()
{
	// Null when the object was built from a code only.
	return m_sName;
}

// IComparable:
int IComparable.CompareTo(object aObj)
{
	if (aObj is AcctCountryInfo)
		return m_sCode.CompareTo(((AcctCountryInfo)aObj).m_sCode);
	return m_sCode.CompareTo(aObj.ToString());
}
}	// end of AcctCountryInfo
}	// end of namespace Galvira.FinModel
