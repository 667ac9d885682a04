using Galvira.Win32;

namespace Galvira.EBICS.Admin
{
	// Implements mapping between international country code and country name.
	internal class EbicsCountry
	{
		private string m_sCountryCode;							// the international country code
		private string m_sCountryName;							// the country name

		// Constructs the object.
		public EbicsCountry(string sCountryCode)
		{
			m_sCountryCode = sCountryCode;
			// The name comes from a text resource keyed by the code, e.g. "EbicsCountry_DE".
			m_sCountryName = Txt.Get("EbicsCountry_" + sCountryCode);
		}

		// Returns all EbicsContries.
		public static EbicsCountry[] GetAllEbicsCountries()
		{
			// A new array and new objects on each call, so callers may change or hold the result.
			return new EbicsCountry[] {
				new EbicsCountry("DE"),
				new EbicsCountry("AT"),
				new EbicsCountry("CH"),
				new EbicsCountry("FR"),
			};
		}
		
		// Returns the international country code.
		public string CountryCode
		{
			get
			{
				return m_sCountryCode;
			}
		}

		// Returns the international country name.
		public string CountryName
		{
			get
			{
				return m_sCountryName;
			}
		}

		// Returns the country name composed with the international country code.
		public override string ToString()
		{
			// For example "name (DE)".
			return m_sCountryName + " (" + m_sCountryCode + ")";
		}
	}
}
