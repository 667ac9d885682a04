using System;


namespace Galvira.World
{
/// <summary>
/// Represents information about a country.
/// </summary>
/// <remarks>
/// Use WorldCountryList methods to get specific WorldCountryInfo instances.
/// </remarks>
/// <seealso cref="WorldCountryList"/>
public sealed class WorldCountryInfo : IComparable<WorldCountryInfo>
	{
	private string m_sCode;
	private string m_sName;
	private string m_sCurrencyCode;
	/// <summary>
	/// Two dashes can never equal a two-letter code, so entries carrying it act as list separators
	/// rather than countries.
	/// </summary>
	public const string COUNTRYCODE_SEPARATOR = "--";


	/// <summary>
	/// Initializes a new instance of the <see cref="WorldCountryInfo"/> class.
	/// </summary>
	public WorldCountryInfo( string sCode, string sName, string sCurrencyCode )
		{
		m_sCode = sCode;
		m_sName = sName;
		m_sCurrencyCode = sCurrencyCode;
		}


	/// <summary>
	/// Initializes a new instance of the <see cref="WorldCountryInfo"/> class with just the code.
	/// </summary>
	internal WorldCountryInfo( string sCode )
		{
		// Name and CurrencyCode stay null here, so ToString returns null for such entries.
		m_sCode = sCode;
		}


	/// <summary>
	/// Gets the 2 letter ISO code (standard ISO 3166.1) of the country.
	/// </summary>
	public string Code
		{
		get
			{
			return m_sCode;
			}
		}


	/// <summary>
	/// Gets or sets the name of the country.
	/// </summary>
	public string Name
		{
		get
			{
			return m_sName;
			}
		internal set
			{
			m_sName = value;
			}
		}


	/// <summary>
	/// Gets the 3 letter ISO currency code (standard ISO 4217) the primarily used currency of the country.
	/// </summary>
	public string CurrencyCode
		{
		get
			{
			return m_sCurrencyCode;
			}
		}

	/// <summary>
	/// Gets a string that identifies the image that was defined in the Resources for this item.
	/// </summary>
	/// It typically is the ISO 2 letter country code in lower case (except for Kosovo because it's not
	/// listed in ISO 3166 atm).
	public string IconName
		{
		get
			{
			// Invariant lowering keeps the icon name the same in every culture; a null code yields
			// null.
			return m_sCode?.ToLowerInvariant();
			}
		}


	/// <summary>
	/// Gets a value indicating whether this is a separator entry.
	/// </summary>
	public bool IsSeparator
		{
		get
			{
			return m_sCode == COUNTRYCODE_SEPARATOR;
			}
		}


	/// <summary>
	/// Returns the display name of this country.
	/// </summary>
	public override string ToString()
		{
		return m_sName;
		}


	/// <summary>
	/// Compare two country entries lexically by their code so that they can be sorted.
	/// </summary>
	public int CompareTo( object aObj )
		{
		// Throws InvalidCastException for any argument that is not a WorldCountryInfo.
		return CompareTo( (WorldCountryInfo)aObj );
		}


	/// <summary>
	/// Compare two country entries lexically by their code so that they can be sorted.
	/// </summary>
	public int CompareTo( WorldCountryInfo aOtherCountry )
		{
		// Ordinal order does not depend on culture and puts null first. The separator "--" sorts
		// before letter codes because '-' (0x2D) is below 'A' (0x41). The argument must not be
		// null.
		return string.CompareOrdinal( m_sCode, aOtherCountry.m_sCode );
		}
	}
}
