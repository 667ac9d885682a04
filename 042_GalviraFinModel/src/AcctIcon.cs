using System.Text.RegularExpressions;

using Galvira.Json;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Scraper;

namespace Galvira.FinModel
{
	public static class AcctIcon
	{
		/// <summary>
		/// Returns the symbol name of an icon to represent the given Acct.
		/// The Acct is checked for type, AcctNo, CountryCode, BankCode and BIC to find
		/// a matching product or bank icon name.
		/// If this fails then returns one of the defaults by AcctType.
		/// </summary>
		internal static string GetAcctIconName(Acct aAcct)
		{
			string sCountryCode = aAcct.CountryCode;
			string sBankCode = aAcct.BankCode;

			// Special case: take the BankCode from the Contact.
			if (sBankCode == "50050201")
			{
				OnlineContact aContact = aAcct.Contact;
				if (aContact != null && !string.IsNullOrEmpty(aContact.BankCode))
					sBankCode = aContact.BankCode;
			}

			SepaBIC tBIC = SepaBIC.TryCapture(aAcct.BIC);
			
			string sIconName = null;
			
			// Check for an AcctInfo match based on Acct only.
			if (aAcct.Contact is OnlineContactScraper)
			{
				JsonObject aJsonData = OnlineContactScraper.ConvertAcct(aAcct);
				if (aJsonData != null)
				{
					ScraperProductInfo aProductInfo = ScraperService.GetProductInfo(aJsonData);
					if (aProductInfo != null)
						sIconName = aProductInfo.IconName;
				}
			}
			
			// A scraper product icon takes precedence over every type-based rule.
			if (sIconName == null)
			{
				switch (aAcct.AcctType)
				{
					case AcctTypes.Bank:
					case AcctTypes.Portfolio:
						// Match on AcctProduct details.
						if (SepaUtil.IsValidCountryCode(sCountryCode) && !string.IsNullOrEmpty(sBankCode))
							sIconName = GetBankIconName(sCountryCode, sBankCode);
						if (sIconName == null && !tBIC.IsNull)
							sIconName = GetBankIconName(tBIC);
						// For this bank code, when no bank data gives an icon, the PayPal icon is
						// used.
						if (sIconName == null && sBankCode == "01005000")
							sIconName = "PayPal";
						break;
						
					case AcctTypes.CreditCard:
						// Match on credit card BIN if available, else on
						// CountryCode and BankCode.  BankCode is often not available.
						sIconName = GetCreditCardIconName(_GetCreditCardNo(aAcct), aAcct.AcctName);
						if (sIconName == null && SepaUtil.IsValidCountryCode(sCountryCode) && !string.IsNullOrEmpty(sBankCode))
							sIconName = GetBankIconName(sCountryCode, sBankCode);
						break;
						
					case AcctTypes.PayPal:
						sIconName = "PayPal";
						break;						
						
					case AcctTypes.Crypto:
						// Map cryptocurrency Acct's CurrencyCode to known cryptocurrency types.
						sIconName = GetCryptoIconName(aAcct.CurrencyCode);
						break;
						
					case AcctTypes.Asset:
						// Match on AcctProduct details.
						if (SepaUtil.IsValidCountryCode(sCountryCode) && !string.IsNullOrEmpty(sBankCode))
							sIconName = GetBankIconName(sCountryCode, sBankCode);
						if (sIconName == null && !tBIC.IsNull)
							sIconName = GetBankIconName(tBIC);
						if (sIconName == null && sBankCode == "01005000")
							sIconName = "PayPal";
						break;
						
					case AcctTypes.Cash:
						// We don't do banknote issuers way back to gold or the like so
						// we fall past the switch and simply use the type icon below.
						break;
				}
								
				// Fall back to defunct or renamed banks.
				if (sIconName == null && !string.IsNullOrEmpty (sBankCode))
					sIconName = _GetZombieBankIconName(sBankCode);
				
				// Provide an icon regardless.
				if (sIconName == null)
					sIconName = GetAcctTypeIconName(aAcct.AcctType);
			}

			return sIconName;
		}
		

		/// <summary>
		/// Returns the symbol name of an icon to represent the bank identified by
		/// the given CountryCode and BankCode.
		/// </summary>
		public static string GetBankIconName(string sCountryCode, string sBankCode)
		{
			SepaBankInfo aBankInfo = ModelSession.Singleton.Model.BankInfoService.FindBankInfo(sCountryCode, sBankCode);
			// Null when the bank is unknown or has no icon attribute.
			return aBankInfo?.GetAttribute("IconName");
		}
		
		
		public static string GetBankIconName(SepaBIC tBIC)
		{
			SepaBankInfo[] vBankInfos = ModelSession.Singleton.Model.BankInfoService.FindBankInfos(tBIC);
			// With several banks per BIC, the first match decides.
			return vBankInfos != null && vBankInfos.Length > 0 ? vBankInfos[0].GetAttribute("IconName") : null;
		}
		
		
		public static string GetCreditCardIconName(string sCreditCardNo, string sCreditCardName)
		{
			string sIconName = null;

			// Try to match the credit card number against known scraper products.
			if (SwiftUtil.IsValidCreditCardNo(sCreditCardNo))
			{
				JsonObject aJsonData = new JsonObject();
				// A fixed account type and currency form the minimal record the product lookup
				// takes for a card number.
				aJsonData ["AcctTpCd"] = "CRDC";
				aJsonData ["AcctCcy"] = "EUR";
				aJsonData ["AcctNo"] = sCreditCardNo;
				ScraperProductInfo aProductInfo = ScraperService.GetProductInfo(aJsonData);
				if (aProductInfo != null)
					sIconName = aProductInfo.IconName;
			}

			// Match on credit card BIN.
			if (sIconName == null && !string.IsNullOrEmpty(sCreditCardNo))
				sIconName = GetAcctIconNameFromBIN(sCreditCardNo);
				
			// Match on credit card name.
			if (sIconName == null && !string.IsNullOrEmpty(sCreditCardName))
				sIconName = GetAcctIconNameFromCreditCardName(sCreditCardName);
				
			return sIconName;
		}
		

		/// <summary>
		/// Returns the icon name of the corresponding cryptocurrency icon of the specified 
		/// CurrencyCode, or null if unknown.
		/// </summary>
		public static string GetCryptoIconName(string sCurrencyCode)
		{
			string sIconName = null;
		
			switch (sCurrencyCode)
			{
				case "ETH": sIconName = "Etherum"; break;
				case "LTC": sIconName = "Litecoin"; break;
				case "XBT": sIconName = "Bitcoin"; break;
				case "XMI": sIconName = "Miota"; break;
				case "XRP": sIconName = "Ripple"; break;
			}
			
			return sIconName;
		}
		
		
		/// <summary>
		/// Returns the default icon name for an account of the given AcctType.
		/// </summary>
		public static string GetAcctTypeIconName(AcctTypes nAcctType)
		{
			string sIconName;
			
			switch (nAcctType)
			{
				case AcctTypes.Bank: sIconName = "BankAcct"; break;
				case AcctTypes.CreditCard: sIconName = "CreditCardAcct"; break;
				case AcctTypes.Cash: sIconName = "CashAcct"; break;
				case AcctTypes.Portfolio: sIconName = "PortfolioAcct"; break;
				case AcctTypes.Asset: sIconName = "AssetAcct"; break;
				case AcctTypes.PayPal: sIconName = "PayPalAcct"; break;
				case AcctTypes.Crypto: sIconName = "CryptoAcct"; break;
				// Unknown types fall back to the bank icon, so the result is never null.
				default: sIconName = "BankAcct"; break;
			}
			
			return sIconName;
		}
		
		
		/// <summary>
		/// Note: We assume any ISO/IEC 7812-1 charge or credit card number.
		/// </summary>
		public static string GetAcctIconNameFromBIN(string sCreditCardNo)
		{
			if (string.IsNullOrEmpty(sCreditCardNo) || sCreditCardNo.Length < 6)
				return null;

			// Only the first six digits count; e.g. "4111111111111111" gives 411111, which is
			// Visa.
			string sCreditCardBIN = sCreditCardNo.Substring(0, 6);  // 6-digit Bank Identification Number

			// Guards int.Parse against non-digit prefixes.
			if (!SepaUtil.IsNumeric(sCreditCardBIN))  // invalid BIN range
				return null;
				
			int nCreditCardBIN = int.Parse(sCreditCardBIN);

			// MasterCard
			if (nCreditCardBIN >= 222100 && nCreditCardBIN <= 272099) return "MasterCard";
			if (nCreditCardBIN >= 510000 && nCreditCardBIN <= 559999) return "MasterCard";

			// Visa
			if (nCreditCardBIN >= 400000 && nCreditCardBIN <= 499999) return "Visa";

			// DinersClub
			if (nCreditCardBIN >= 360000 && nCreditCardBIN <= 369999) return "Diners";
			
			// AmEx
			if (nCreditCardBIN >= 340000 && nCreditCardBIN <= 349999) return "AmExNew";
			if (nCreditCardBIN >= 370000 && nCreditCardBIN <= 379999) return "AmExNew";

			return null;
		}
		
				
		public static string GetAcctIconNameFromCreditCardName(string sCreditCardName)
		{
			if (string.IsNullOrEmpty(sCreditCardName))
				return null;
			
			// Entries come in pairs, pattern then icon name; the first pattern that matches wins.
			string[] vsRegexes =
			{
				// Catch Visa.
				"visa", "Visa",
				
				// Catch Mastercard names.
				"mastercard", "MasterCard"
			};

			return _MatchRegexes(vsRegexes, sCreditCardName);
		}
		
		
		private static string _MatchRegexes(string[] vsRegexes, string sMatch)
		{
			if (sMatch == null) return null;
			
			// Steps by two to take a pattern and its icon name together.
			for (int i = 0; i < vsRegexes.Length; i += 2)
			{
				Regex aRegex = new Regex(vsRegexes[i], RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
				if (aRegex.IsMatch(sMatch))
				{
					// Return name of matching icon or null.
					return vsRegexes[i + 1];
				}
			}
			
			return null;
		}
		
		
		private static string _GetCreditCardNo(Acct aAcct)
		{
			string sCreditCardNo = aAcct?.AcctNo;
			// Only 15 or 16 characters pass as a card number; anything else gives null so BIN
			// matching is skipped.
			if (!string.IsNullOrEmpty(sCreditCardNo) && sCreditCardNo.Length >= 15 && sCreditCardNo.Length <= 16)
				return sCreditCardNo;
			else
				return null;
		}
		
		
		private static string _GetZombieBankIconName(string sBankCode)
		{
			// Some banks are now defunct or were renamed so we support matching them manually here.
			switch (sBankCode)
			{
				case "20090500": return "NetBk";
				case "50324040": return "Moneyou";
				case "72020700": return "Aab";
				case "51230800":
				case "51230801":
				case "51230802":
				case "51230805": return "QuanorioBank";
				case "50522222":
				case "70022200": return "Fidor";
			}
			
			return null;
		}
	}
}
