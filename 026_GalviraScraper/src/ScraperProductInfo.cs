using System;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/// <summary>
	/// ScraperProductInfo stores information about products that belong
	/// to a Scraper. It may be either a bank account or a credit card product.
	/// </summary>
	public class ScraperProductInfo: IComparable
	{
		// Product info (alphabetically sorting)

		/// <summary>
		/// The Scraper object of the product.
		/// </summary>
		public IScraper Scraper
		{ get { return m_aScraper; } }

		/// <summary>
		/// The Scraper class name of the product.
		/// </summary>
		public string ScraperClassName
		{ get { return m_sScraperClassName; } }

		/// <summary>
		/// The Scraper display name of the product.
		/// </summary>
		public string ScraperDisplayName
		{ get { return m_sScraperDisplayName; } }

		/// <summary>
		/// The product type, currently either ScraperProductType.Account or ScraperProductType.CreditCard.
		/// </summary>
		public ScraperProductType ProductType
		{ get { return m_nProductType; } }

		/// <summary>
		/// The display name of the product.
		/// </summary>
		public string ProductName
		{ get { return m_sProductName; } }

		/// <summary>
		/// The filename of the product icon of the product.
		/// </summary>
		public string IconName
		{ get { return m_sIconName; } }

		/// <summary>
		/// A code that identifies the account number type. Can either be ScraperAccountNumberType.IBAN or ScraperAccountNumberType.PAN.
		/// </summary>
		public ScraperAccountNumberType AccountNumberType
		{ get { return m_nAcctNoType; } }

		/// <summary>
		/// The internet URL where a corresponding account can be logged in, i.e. the bank or credit card website URL.
		/// </summary>
		public string LoginUrl
		{ get { return m_sLoginUrl; } }

		/// <summary>
		/// The country code in which the product is distributed, i.e. the Scraper usually supports country / product specific subsidiaries of the banks.
		/// </summary>
		public string CountryCode
		{ get { return m_sCountryCode; } }

		/// <summary>
		/// For IBANs, bank product groups may already be identified by their bank code, though additional information is required to compute a match.
		/// </summary>
		public string[] BankCodes
		{ get { return m_vsBankCodes; } }

		/// <summary>
		/// True if a SepaIBAN is associated with the product.
		/// </summary>
		public bool MatchIBAN(SepaIBAN tIBAN)
		{
			// 1. Test IBANs
			if (tIBAN.IsNull) return false;

			string sCountryCode = tIBAN.CountryCode;
			string sBankCode = tIBAN.BankCode;

			// 1.1. Try the quick way: matching from country code and bank code
			if (!String.IsNullOrEmpty(m_sCountryCode) && m_vsBankCodes != null)
			{
				// A quick match needs both the country code and the bank code. The matcher
				// function is consulted only after this fails.
				if (sCountryCode == m_sCountryCode && Array.IndexOf(m_vsBankCodes, sBankCode) >= 0)
					return true;
			}

			// 1.2. Try specific IBAN matching methods.
			return m_fnMatchIBAN != null && m_fnMatchIBAN(tIBAN);
		}

		/// <summary>
		/// For CreditCard numbers, bank product groups may already be identified by the credit card number range(s).
		/// </summary>
		public ScraperCardNumberRanges CardNumberRanges
		{ get { return m_vCardNumberRanges; } }

		/// <summary>
		/// True if the credit card number is associated with the product.
		/// </summary>
		public bool MatchCardNumber(string sCreditCardNo)
		{
			if (m_vCardNumberRanges == null) return false;

			return m_vCardNumberRanges.ContainsCard(sCreditCardNo);
		}

		public int CompareTo(Object aThatObject)
		{
			ScraperProductInfo aInfo = aThatObject as ScraperProductInfo;
			// Products sort by product name. Any object that is not a ScraperProductInfo is
			// compared as null.
			return m_sProductName.CompareTo(aInfo != null ? aInfo.m_sProductName : null);
		}

		private ScraperProductInfo(IScraper aScraper, ScraperProductType nProductType, ScraperAccountNumberType nAccountNumberType, string sProductName, string sIconName, string sLoginUrl, string sCountryCode)
		{
			if (aScraper == null) throw new ArgumentNullException(nameof(aScraper));
			// NaN is treated as an unset value and rejected.
			if (nProductType == ScraperProductType.NaN) throw new ArgumentException(nameof(nProductType));
			if (nAccountNumberType == ScraperAccountNumberType.NaN) throw new ArgumentException(nameof(nAccountNumberType));
			if (String.IsNullOrEmpty(sProductName)) throw new ArgumentNullException(nameof(sProductName));
			if (String.IsNullOrEmpty(sIconName)) throw new ArgumentNullException(nameof(sIconName));
			if (!String.IsNullOrEmpty(sCountryCode))
			{
				// The country code is optional, but if one is given it must be valid.
				if (!SepaUtil.IsValidCountryCode(sCountryCode)) throw new ArgumentException(nameof(sCountryCode));
			}

			m_aScraper = aScraper;
			m_sScraperClassName = aScraper.ClassName;
			m_sScraperDisplayName = aScraper.Name;
			m_nProductType = nProductType;
			m_nAcctNoType = nAccountNumberType;
			m_sProductName = sProductName;
			m_sIconName = sIconName;
			m_sLoginUrl = sLoginUrl;
			m_sCountryCode = sCountryCode;
		}

		/// <summary>
		/// This creates an IBAN product that matches through a callback only, with no bank code
		/// list.
		/// </summary>
		internal ScraperProductInfo(IScraper aScraper, ScraperProductType nProductType, string sProductName, string sIconName, string sLoginUrl, string sCountryCode, Func<SepaIBAN, bool> fnMatchIBAN):
			this(aScraper, nProductType, ScraperAccountNumberType.IBAN, sProductName, sIconName, sLoginUrl, sCountryCode)
		{
			if (fnMatchIBAN == null) throw new ArgumentNullException(nameof(fnMatchIBAN));

			m_fnMatchIBAN = fnMatchIBAN;
		}

		internal ScraperProductInfo(IScraper aScraper, ScraperProductType nProductType, ScraperAccountNumberType nAccountNumberType, string sProductName, string sIconName, string sLoginUrl, string sCountryCode, string[] vsAccountNumberRanges):
			this(aScraper, nProductType, nAccountNumberType, sProductName, sIconName, sLoginUrl, sCountryCode)
		{
			// An IBAN product built from bank codes needs a country code, because MatchIBAN's
			// quick path compares both.
			if (nAccountNumberType == ScraperAccountNumberType.IBAN && string.IsNullOrEmpty(sCountryCode)) throw new ArgumentNullException("sCountryCode");
			if (vsAccountNumberRanges == null) throw new ArgumentNullException("vsAccountNumberRanges");
			if (vsAccountNumberRanges.Length == 0) throw new ArgumentException("vsAccountNumberRanges");
			// Range strings are bank codes for IBAN products and card ranges for PAN products.
			// Other types keep neither.
			switch (nAccountNumberType)
			{
			case ScraperAccountNumberType.IBAN:
				m_vsBankCodes = vsAccountNumberRanges;
				break;
			case ScraperAccountNumberType.PAN:
				m_vCardNumberRanges = new ScraperCardNumberRanges(vsAccountNumberRanges);
				break;
			}
		}

		// IBAN

		private Func<SepaIBAN, bool> m_fnMatchIBAN;

		// PAN

		private ScraperCardNumberRanges m_vCardNumberRanges;

		// Product info (alphabetically sorting)

		private IScraper m_aScraper;
		private string m_sScraperClassName;
		private string m_sScraperDisplayName;
		private ScraperProductType m_nProductType;
		private ScraperAccountNumberType m_nAcctNoType;
		private string m_sProductName;
		private string m_sIconName;
		private string m_sLoginUrl;
		private string m_sCountryCode;
		private string[] m_vsBankCodes;

	} // class ScraperProductInfo

}//namespace
