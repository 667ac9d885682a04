using System;
using System.Text;

using Galvira.Sepa;

namespace Galvira.Swift
{
	public class SwiftAcct
	{
		// Try to represent any kind of IBAN/BBAN combination as used by SWIFT.  (those in Tag 25)

		private string m_sIBAN;
		private string m_sBIC;
		private string m_sBankCode;
		private string m_sAcctNo;
		private string m_sCurrency;

		public SwiftAcct()
		{
		}

		public SwiftAcct(string sAcctId)
		{
			if (sAcctId == null)
				throw new ArgumentNullException(nameof(sAcctId));

			if (sAcctId.Length == 0)
				throw new ArgumentException();

			_ParseAcctId(sAcctId);
		}

		public SwiftAcct(SepaAccount aAcct)
		{
			// Convert sepa acct to SWIFT acct

			m_sIBAN      = aAcct.IBAN.IBAN;
			m_sBIC       = aAcct.Servicer.BIC.BIC;
			m_sBankCode  = aAcct.GermanBankCode;
			m_sAcctNo    = aAcct.GermanAcctNo;
			m_sCurrency  = aAcct.Currency;
		}

		public override string ToString()
		{
			StringBuilder aBuilder = new StringBuilder(24);

			if (m_sAcctNo != null)
			{
				if (m_sBankCode != null)
				{
					aBuilder.Append(m_sBankCode);
					aBuilder.Append('/');
				}
				else if (m_sBIC != null)
				{
					aBuilder.Append(m_sBIC);
					aBuilder.Append('/');
				}

				aBuilder.Append(m_sAcctNo);

				// EUR is the implied currency and is never appended. Any other currency follows
				// the account number with no separator.
				if (m_sCurrency != null && m_sCurrency != "EUR")
					aBuilder.Append(m_sCurrency);
			}
			else if (m_sIBAN != null)
				aBuilder.Append(m_sIBAN);
			else
				aBuilder.Append("0000000000");

			return aBuilder.ToString();
		}

		public string IBAN
		{
			get { return m_sIBAN; }
			set { m_sIBAN = value; }
		}

		public string BIC
		{
			get { return m_sBIC; }
			set { m_sBIC = value; }
		}

		public string BankCode
		{
			get { return m_sBankCode; }
			set { m_sBankCode = value; }
		}

		public string AccountNumber
		{
			get { return m_sAcctNo; }
			set { m_sAcctNo = value; }
		}

		public string Currency
		{
			get { return m_sCurrency; }
			set { m_sCurrency = value; }
		}

		// -------------------------- Private Methods ----

		private void _ParseAcctId(string sAcctId)
		{
			m_sIBAN = null;
			m_sBIC = null;
			m_sBankCode = null;
			m_sAcctNo = null;
			m_sCurrency = null;

			sAcctId = sAcctId.Trim();

			// Sonderfall 'AT': 

			if (sAcctId.StartsWith("//AT"))
			{
				// This branch expects the form "//AT<bank>/<acct>/<ccy>", the currency part being
				// optional. With no slash after the prefix, indexing v throws IndexOutOfRangeException.
				string[] v = sAcctId.Substring(4).Split('/');

				m_sBankCode = v[0];
				m_sAcctNo = v[1];
				m_sCurrency = v.Length > 2 ? v[2] : null;

				m_sIBAN = new SepaIBAN("AT", m_sBankCode, m_sAcctNo).IBAN;
				return;
			}

			// Step 1: Split off BIC or BankCode

			int i = sAcctId.IndexOf('/');

			if (i >= 0)
			{
				string sBic = sAcctId.Substring(0, i);

				if (SepaBIC.IsValid(sBic))
				{
					m_sBIC = sBic;
					sAcctId = sAcctId.Substring(i + 1);
				}
				else if (!SepaIBAN.IsValid(sBic))
				{
					// doesn't look like BIC, so it may be the conventional BankCode
					m_sBankCode = sBic;
					sAcctId = sAcctId.Substring(i + 1);
				}
			}

			// Step 2: Split off Currency, if at end:

			i = sAcctId.IndexOf('/');

			if (i >= 0)
			{
				string sCurrency = sAcctId.Substring(i + 1);
				// Everything after the next slash is taken as a currency. It is only kept if
				// valid, but it is stripped from the account either way.
				sAcctId = sAcctId.Substring(0, i).Trim();

				if (SepaUtil.IsValidCurrencyCode(sCurrency))
					m_sCurrency = sCurrency;
			}

			// Step 3: Hack off wrongly appended currency from AcctId:

			string sLastThree = null;
			// Needs more than 3 characters, so a bare three-letter code is never taken as all of
			// the account.
			if (sAcctId.Length > 3)
			{
				sLastThree = sAcctId.Substring(sAcctId.Length - 3);
				if (SepaUtil.IsValidCurrencyCode(sLastThree))
				{
					sAcctId = sAcctId.Substring(0, sAcctId.Length - 3).Trim();
					m_sCurrency = sLastThree;
				}
			}

			// Step4: Remaining AcctId might be an IBAN.

			if (SepaIBAN.IsValid(sAcctId))
			{
				m_sIBAN = sAcctId;
				return;
			}

			// Step 5: Remaining is home account no with conventional bank code
			// Must detect quite a few different undocumented formats:

			if (m_sBankCode != null && m_sBankCode.Length == 8 && SwiftCharset.IsNumeric(m_sBankCode))
			{
				// care for poorly formatted account nos

				int nLen = sAcctId.Length;

				// With an 8-digit bank code: 11 characters keeps the first 9, 12 drops the first
				// 3, and 13 drops a "000" prefix or else a trailing Bundesbank country code.
				if (nLen == 11)
					sAcctId = sAcctId.Substring(0, 9);
				else if (nLen == 12)
					sAcctId = sAcctId.Substring(3);
				else if (nLen == 13)
				{
					if (sAcctId.StartsWith("000"))
						sAcctId = sAcctId.Substring(3);
					else
					{
						// sLastThree was already checked as an ISO code in step 3 and found
						// invalid. Here the same digits are looked up as a Bundesbank country
						// code, and on no match the currency becomes null.
						m_sCurrency = _GetCurrencyCodeFromBundesbankLanderverzeichnis(sLastThree);

						if (m_sCurrency != null)
							sAcctId = sAcctId.Substring(0, sAcctId.Length - 3);
					}
				}
			}

			m_sAcctNo = sAcctId;
		}

		private static void _TestParseAcctId()
		{
		}

		private static string _GetCurrencyCodeFromBundesbankLanderverzeichnis(string sBundesbankCountryCode)
		{
			// Bundesbank Landerverzeichnis für Kontonummern gültig für den Auslandszahlungsverkehr mit der Deutschen Bundesbank

			for (int i = 0; i < g_vsBundesbankLanderverzeichnis.Length; i += 2)
				if (sBundesbankCountryCode == g_vsBundesbankLanderverzeichnis[i + 1])
					return g_vsBundesbankLanderverzeichnis[i];

			return null;
		}

		/// <summary>
		/// The entries are even/odd pairs, so the lookup walks in steps of 2 and an odd length
		/// would overrun.
		/// </summary>
		private static string[] g_vsBundesbankLanderverzeichnis = // array of pairs alternating ISO currencycode and Bundesbank Countrycode
		{
			"EUR", "888",	"USD", "400",	"JPY", "732",	"BGN", "068",	"CZK", "061",	"DKK", "008",	"EEK", "053",	"GBP", "006",	"HUF", "064",	"LTL", "055",	"LVL", "054",	"PLN", "060",
			"RON", "066", 	"SEK", "030",	"CHF", "039",	"NOK", "028",	"HRK", "092",	"RUB", "075",	"TRY", "052",	"AUD", "800",	"BRL", "508",	"CAD", "404",	"CNY", "720",	"HKD", "740",
			"IDR", "700",	"INR", "664",	"KRW", "728",	"MXN", "412",	"MYR", "701",	"NZD", "804",	"PHP", "708",	"SGD", "706",	"THB", "680",	"ZAR", "388",
		};

		internal static bool al(string sAcctId, string sIBAN, string sBIC, string sBankCode, string sAcctNo, string sCurrency)
		{
			SwiftAcct aAcct = new SwiftAcct(sAcctId);
			return (sIBAN == aAcct.m_sIBAN && sBIC == aAcct.m_sBIC && sBankCode == aAcct.m_sBankCode && sAcctNo == aAcct.m_sAcctNo && sCurrency == aAcct.m_sCurrency);
		}
	}
}
