using System;

namespace Galvira.Swift
{

/// <summary>ISIN Code value class</summary>
public struct SwiftISIN
	{
	/// <summary>Length of an ISIN Code</summary>
	public const int LENGTH = 12; // Length of :35B: ISIN Code

	/// <summary>Null ISIN code object</summary>
	public static readonly SwiftISIN NullISIN = new SwiftISIN();

	/// <summary>Initialize a new ISIN code from an ISIN Code string</summary>
	/// <param name="sISIN">Must specify a valid ISIN Code string</param>
	/// <exception cref="System.ArgumentNullException"><paramref name="sISIN"/> is null</exception>
	/// <exception cref="System.ArgumentException"><paramref name="sISIN"/> is an invalid ISIN Code</exception>
	public SwiftISIN(string sISIN)
		{
		// The constructor throws on bad input, while Parse returns NullISIN instead.
		if (sISIN == null)
			throw new ArgumentNullException();
		if (!IsValid(sISIN))
			throw new ArgumentException();
		m_sISIN = sISIN;
		m_nKind = SwiftISINKind.ISIN;
		}

	/// <summary>Parse an input string as an ISIN Code or German WKN and check it</summary>
	/// <param name="sInput">
	/// ISIN Code or German Wertpapierkennnummer WKN to check.</param>
	/// <returns>Instance of <c>SwiftISIN</c>.</returns>
	/// <remarks>
	/// <para>Note: Kind of ISIN Code (ISIN, German WKN as ISIN Code) is available in
	/// <c><see cref="SwiftISIN.Kind"/></c>.</para>
	/// </remarks>
	public static SwiftISIN Parse(string sInput)
		{
		// Null, invalid, or unrecognised input gives NullISIN, so callers test IsNull rather than
		// catch exceptions.
		SwiftISIN aResult = SwiftISIN.NullISIN;
		if (sInput != null)
			{
			string sInputTrimmed = sInput.Trim();
			if (sInputTrimmed.StartsWith("ISIN "))
				sInputTrimmed = sInputTrimmed.Substring(5);
			// The full ISIN form is tried first. The prefixes below are stripped only when the
			// input is not already a valid ISIN.
			if (IsValid(sInputTrimmed))
				{
				aResult.m_sISIN = sInputTrimmed;
				aResult.m_nKind = SwiftISINKind.ISIN;
				}
			else
				{
				// "/DE/" and "WKN " are both 4 characters long, so one Substring covers both.
				if (sInputTrimmed.StartsWith("/DE/") || 
					sInputTrimmed.StartsWith("WKN "))
					sInputTrimmed = sInputTrimmed.Substring(4);
				else if (sInputTrimmed.StartsWith("WKNR "))
					sInputTrimmed = sInputTrimmed.Substring(5);
				if (IsGermanWKN(sInputTrimmed))
					{
					// "DE" + "000" + 6-character WKN gives 11 characters. AppendLuhn adds the
					// check digit to reach the 12 of LENGTH. GermanWKN reverses this by taking
					// characters 5 to 10.
					aResult.m_sISIN = SwiftUtil.AppendLuhn("DE" + "000" + sInputTrimmed);
					aResult.m_nKind = SwiftISINKind.GermanWKN;
					}
				}
			}
		return aResult;
		}

	/// <summary>Return true if a null ISIN</summary>
	public bool IsNull
		{ 
		get
			{
			// A default-constructed struct has a null code, so default(SwiftISIN) equals NullISIN.
			return m_sISIN == null;
			}
		}

	/// <summary>Return ISIN Code string</summary>
	public string ISIN
		{
		get
			{
			return m_sISIN;
			}
		}

	/// <summary>Return kind of ISIN Code (decoration)</summary>
	public SwiftISINKind Kind
		{
		get
			{
			return m_nKind;
			}
		}

	/// <summary>Return country code</summary>
	public string CountryCode
		{
		get
			{
			if (m_sISIN == null)
				return null;
			return m_sISIN.Substring(0, 2);
			}
		}

	/// <summary>Return NSIN</summary>
	public string NSIN
		{
		get
			{
			if (m_sISIN == null)
				return null;
			// The 9 characters between the 2-letter country code and the final check digit.
			return m_sISIN.Substring(2, 9);
			}
		}

	/// <summary>Return German WKN derived from the ISIN Code (Germany only)</summary>
	public string GermanWKN
		{
		get
			{
			if (m_sISIN != null && m_sISIN.Substring(0, 2) == "DE" )
				return m_sISIN.Substring(5, 6);
			return null;
			}
		}

	/// <summary>Return true if sWKN is a valid WKN (German Wertpapierkennnummer)</summary>
	public static bool IsGermanWKN(string sWKN)
		{
		// Only length and charset are checked. A WKN has no check digit of its own.
		return sWKN != null && sWKN.Length == 6 && 
			SwiftCharset.IsAlphaNumeric(sWKN);
		}

	/// <summary>Return true if sISIN is a valid ISIN code</summary>
	public static bool IsValid(string sISIN)
		{
		if (sISIN == null)
			return false;
		if (sISIN.Length != LENGTH)
			return false;
		if (!SwiftCharset.IsAlpha(sISIN.Substring(0, 2)))
			return false;
		if (!SwiftCharset.IsAlphaNumeric(sISIN.Substring(2, 9)))
			return false;
		// The last character must be a digit because it is the check digit verified next.
		if (!SwiftCharset.IsNumeric(sISIN[11]))
			return false;
		return SwiftUtil.LuhnCheck(sISIN);
		}

	/// <summary>Construct a string representation of the ISIN object</summary>
	/// <remarks>
	/// Corresponds to <c><see cref="SwiftISIN.ISIN"/></c>.
	/// </remarks>
	public override string ToString()
		{
		return m_sISIN == null ? string.Empty : m_sISIN;
		}

	private string m_sISIN;
	private SwiftISINKind m_nKind;
	} // End struct SwiftISIN

}
