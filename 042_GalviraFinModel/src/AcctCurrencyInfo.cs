using System;

namespace Galvira.FinModel
{
/// <summary>
/// This class describes a currency identified by its currency code (ISO-4217
/// alpha-3 code).
/// </summary>
public sealed class AcctCurrencyInfo : IComparable
{
// Members:
private string m_sCode;
private string m_sSymbol;
private string m_sName;
private int m_nDecimals;
private AcctCurrencyTypes m_nCurrencyType;

// Constructors:
public AcctCurrencyInfo(string sCode, string sSymbol, string sName,
		int nDecimals, AcctCurrencyTypes nCurrencyType)
{
	m_sCode = sCode;
	m_sSymbol = sSymbol;
	m_sName = sName;
	m_nDecimals = nDecimals;
	m_nCurrencyType = nCurrencyType;
}

internal AcctCurrencyInfo(string sCode)
{
	// Only the code is set; Symbol and Name stay null and Decimals stays 0, so ToString gives "
	// (CODE)".
	m_sCode = sCode;
}

// Properties:

/// <summary>
/// Gets the currency code (ISO-4217 alpha-3)
/// e.g. "USD" for US Dollars.
/// </summary>
public string Code { get { return m_sCode; } }

/// <summary>
/// Get the currency symbol if it can be displayed by the current font;
/// otherwise null.
/// </summary>
public string Symbol { get { return m_sSymbol; } }

/// <summary>
/// Get the currency symbol if it can be displayed by the current font;
/// otherwise the ISO 4217 currency code (Given by 'Code').
/// </summary>
public string SymbolOrCode
{
	get
	{
		if (m_sSymbol != null)
			return m_sSymbol;
		return m_sCode;
	}
}

/// <summary>
/// Gets the currency name
/// e.g. "United States Dollar".
/// </summary>
public string Name { get { return m_sName; } }

/// <summary>
/// Gets the number of digits appearing after the decimal separator
/// e.g. 2 for US Dollars, where the coin amounts stand 2 digits to the right.
/// </summary>
public int Decimals { get { return m_nDecimals; } }

/// <summary>
/// Gets the type of the currency as defined in the AcctCurrencyTypes enum.
/// </summary>
public AcctCurrencyTypes CurrencyType { get { return m_nCurrencyType; } }

public override string ToString()
{
	return m_sName + " (" + m_sCode + ")";
}

// IComparable:
int IComparable.CompareTo(object aObj)
{
	if (aObj is AcctCurrencyInfo)
		return m_sCode.CompareTo(((AcctCurrencyInfo)aObj).m_sCode);
	// Ordering is by code alone; other objects are compared by their ToString text, and a null
	// argument throws.
	return m_sCode.CompareTo(aObj.ToString());
}
}	// end of AcctCurrencyInfo
}	// end of namespace Galvira.FinModel
