using System;

using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>Represents an international remittance.</summary>
	public class FinIntRemitt
	{
		private FinAcct m_aOrderingCustAcct;
		private SwiftTextLines m_aOrderingCustName;
		private FinAcct m_aPayeeAcct;
		private SwiftTextLines m_aPayeeInstName;
		private string m_sPayeeInstCountry;
		private SwiftTextLines m_aPayeeName;
		private string m_sPayeeCountry;
		private FinIntRemittCostBearer m_nCostBearer;
		private FinAcct m_aCostBearerAcct;
		private SwiftAmt m_tAmount;
		private SwiftTextLines m_aPaymtPurpose;
		private string m_sPaymtType;
		private string m_sInstructionCode1;
		private string m_sInstructionCode2;
		private string m_sInstructionCode3;
		private string m_sInstructionCode4;
		private string m_sInstructionAdditionalInfo;
		private string m_sOwnReference;
		private string m_sNameAndPhoneForInquiries;

		/// <summary>Maximum number of lines in <see cref="PaymtPurpose" />. (= 4)</summary>
		public const int MaxTextLines = 4;

		/// <summary>Maximum number of characters in a line of <see cref="PaymtPurpose" />. (= 35)</summary>
		public const int MaxLineLength = 35;

		/// <summary>Maximum number of characters in <see cref="PaymtPurpose" />. (= 140)</summary>
		public const int MaxTextLength = 140;

		/// <summary>Array of alpha-2 country codes of the listed European countries.</summary>
		public static readonly string[] AlphaCountryCodes = new string[]{
			"BE",	// Belgium
			"DK",	// Denmark (not the Faeroe Islands)
			"EE",	// Estonia
			"FI",	// Finland
			"FR",	// France also covers Monaco and the French Overseas Departments of Guadeloupe, Martinique, French Guiana, and Reunion
			"GF",	// French Guiana
			"GI",	// Gibraltar
			"GR",	// Greece covers Greek Islands, but not Cyprus
			"GP",	// Guadeloupe
			"IE",	// Ireland (Eire)
			"IS",	// Iceland (not the Faeroe Islands)
			"IT",	// Italy covers San Marino and the Vatican, but not Campione d'Italia
			"LV",	// Latvia
			"LI",	// Liechtenstein
			"LT",	// Lithuania
			"LU",	// Luxembourg
			"MT",	// Malta
			"MQ",	// Martinique
			"NL",	// The Netherlands (including Aruba)
			"NO",	// Norway (not Svalbard)
			"AT",	// Austria
			"PL",	// Poland
			"PT",	// Portugal (not the Azores and Madeira)
			"RE",	// Reunion
			"SE",	// Sweden
			"SK",	// Slovakia
			"SI",	// Slovenia
			"ES",	// Spain (including the Canary Islands, Ceuta, and Melilla, but not Andorra and Gibraltar)
			"CZ",	// Czech Republic
			"HU",	// Hungary
			"GB",	// United Kingdom (including the Channel Islands and the Isle of Man, but not Gibraltar)
			"CY",	// Cyprus (the whole island)
			"BG",	// Bulgaria
			"RO",	// Romania
			"DE",	// Germany (not Heligoland)
			"CH",	// Switzerland also covers Livigno and Campione d'Italia
			"HR",	// Croatia
			"YT",	// Mayotte (uses the euro)
			"MC",	// Monaco (uses the euro)
			"BL",	// Saint-Barthelemy (uses the euro)
			"MF",	// Saint-Martin (uses the euro)
			"PM",	// Saint-Pierre-et-Miquelon (uses the euro)
			"AD",	// Andorra (uses the euro under the IBAN rules)
			"VA",	// Vatican (uses the euro under the IBAN rules)
		};

		/// <summary>Array of numeric-3 country codes matching <see cref="AlphaCountryCodes" /> by index.</summary>
		public static readonly string[] NumericCountryCodes = new string[]{
			"056",	// Belgium
			"208",	// Denmark (not the Faeroe Islands)
			"233",	// Estonia
			"246",	// Finland
			"250",	// France also covers Monaco and the French Overseas Departments of Guadeloupe, Martinique, French Guiana, and Reunion
			"254",	// French Guiana
			"292",	// Gibraltar
			"300",	// Greece covers Greek Islands, but not Cyprus
			"312",	// Guadeloupe
			"372",	// Ireland (Eire)
			"352",	// Iceland (not the Faeroe Islands)
			"380",	// Italy covers San Marino and the Vatican, but not Campione d'Italia
			"428",	// Latvia
			"438",	// Liechtenstein
			"440",	// Lithuania
			"442",	// Luxembourg
			"470",	// Malta
			"474",	// Martinique
			"528",	// The Netherlands (including Aruba)
			"578",	// Norway (not Svalbard)
			"040",	// Austria
			"616",	// Poland
			"620",	// Portugal (not the Azores and Madeira)
			"638",	// Reunion
			"752",	// Sweden
			"703",	// Slovakia
			"705",	// Slovenia
			"724",	// Spain (including the Canary Islands, Ceuta, and Melilla, but not Andorra and Gibraltar)
			"203",	// Czech Republic
			"348",	// Hungary
			"826",	// United Kingdom (including the Channel Islands and the Isle of Man, but not Gibraltar)
			"196",	// Cyprus (the whole island)
			"100",	// Bulgaria
			"642",	// Romania
			"280",	// Germany (not Heligoland)
			"756",	// Switzerland also covers Livigno and Campione d'Italia
			"191",	// Croatia
			"175",	// Mayotte (uses the euro)
			"492",	// Monaco (uses the euro)
			"652",	// Saint-Barthelemy (uses the euro)
			"663",	// Saint-Martin (uses the euro)
			"666",	// Saint-Pierre-et-Miquelon (uses the euro)
			"020",	// Andorra (uses the euro under the IBAN rules)
			"336",	// Vatican (uses the euro under the IBAN rules)
		};

		/// <summary>Converts an alpha-2 country code to the numeric-3 equivalent.</summary>
		/// <param name="sAlphaCountryCode">Alpha-2 country code (ISO 3166-1).</param>
		/// <returns>Numeric-3 country code, which is <b>null</b> if there is no matching alpha-2 code.</returns>
		public static string GetNumericCountryCode(string sAlphaCountryCode)
		{
			// Null is rejected with an exception, while a well-formed code that is not in the
			// table returns null rather than throwing.
			if(sAlphaCountryCode == null) throw new ArgumentNullException();
			// Only the shape is checked here (two letters per SwiftCharset.IsAlpha); the
			// comparison below is ordinal, so a lower-case "de" passes this check but finds no
			// match.
			if(sAlphaCountryCode.Length != 2 || !SwiftCharset.IsAlpha(sAlphaCountryCode)) throw new ArgumentException();

			string sNumericCountryCode = null;

			// The lookup relies on AlphaCountryCodes and NumericCountryCodes being parallel
			// arrays; inserting or reordering an entry in one without the other maps codes to the
			// wrong country.
			int nNoOfCountries = AlphaCountryCodes.Length;
			for(int i = 0; i < nNoOfCountries; i++) {
				// The first match wins, so a duplicate entry later in the table would never be
				// returned.
				if(AlphaCountryCodes[i] == sAlphaCountryCode) {
					sNumericCountryCode = NumericCountryCodes[i];
					break;
				}
			}

			return sNumericCountryCode;
		}

		/// <summary>Converts an numeric-3 country code to the alpha-2 equivalent.</summary>
		/// <param name="sNumericCountryCode">Numeric-3 country code (ISO 3166-1).</param>
		/// <returns>Alpha-2 country code, which is <b>null</b> if there is no matching numeric-3 code.</returns>
		public static string GetAlphaCountryCode(string sNumericCountryCode)
		{
			// Same contract as GetNumericCountryCode: null throws, a three-digit code not in the
			// table returns null.
			if(sNumericCountryCode == null) throw new ArgumentNullException();
			if(sNumericCountryCode.Length != 3 || !SwiftCharset.IsNumeric(sNumericCountryCode)) throw new ArgumentException();

			string sAlphaCountryCode = null;

			// Reverse lookup over the same parallel arrays, e.g. "280" sits at the same index as
			// "DE" and returns "DE".
			int nNoOfCountries = NumericCountryCodes.Length;
			for(int i = 0; i < nNoOfCountries; i++) {
				if(NumericCountryCodes[i] == sNumericCountryCode) {
					sAlphaCountryCode = AlphaCountryCodes[i];
					break;
				}
			}

			return sAlphaCountryCode;
		}

		/// <summary>Return <b>true</b> if the specified alpha country code is contained in <see cref="AlphaCountryCodes" />.</summary>
		/// <param name="sAlphaCountryCode">Alpha-2 country code (ISO 3166-1).</param>
		public static bool IsEuAlphaCountryCode(string sAlphaCountryCode)
		{
			// Unlike the converters, this performs no argument checks, so null or a malformed code
			// simply returns false.
			int nNoOfCountries = AlphaCountryCodes.Length;
			for(int i = 0; i < nNoOfCountries; i++) {
				if(AlphaCountryCodes[i] == sAlphaCountryCode) {
					return true;
				}
			}

			return false;
		}

		/// <summary>Returns an editable instance of the <see cref="FinIntRemitt" /> class.</summary>
		public FinIntRemitt()
		{
			// The text-line properties start as empty collections so IsValid can read
			// m_aPayeeInstName.Count without a null check; their setters keep that rule by
			// rejecting null.
			m_aOrderingCustName = new SwiftTextLines();
			m_aPayeeInstName = new SwiftTextLines();
			m_aPayeeName = new SwiftTextLines();
			m_aPaymtPurpose = new SwiftTextLines();
		}


		/// <summary>An account by which the customer is marked as an account owner of a bank which provides accounts for banking transactions. This data shall identify the customer and is part of the order.</summary>
		public FinAcct OrderingCustAcct {
			get {
				return m_aOrderingCustAcct;
			}
			set {
				if(value == null) throw new ArgumentNullException();
				m_aOrderingCustAcct = value;
			}
		}

		/// <summary>(Optional) Name, first name of the client (or client of client, if the remittance is for another account). Maximum 4x35</summary>
		public SwiftTextLines OrderingCustName {
			get {
				return m_aOrderingCustName;
			}
			set {
				if(value == null) throw new ArgumentNullException();
				m_aOrderingCustName = value;
			}
		}

		/// <summary>Account of the payee to which an international remittance/payment is made. This is part of the order.</summary>
		public FinAcct PayeeAcct {
			get {
				return m_aPayeeAcct;
			}
			set {
				if(value == null) throw new ArgumentNullException();
				m_aPayeeAcct = value;
			}
		}

		/// <summary>Name, (first) name of the payee to which an international remittance/payment is made. May have up to 4x35 entries.</summary>
		public SwiftTextLines PayeeName {
			get {
				return m_aPayeeName;
			}
			set {
				if(value == null) throw new ArgumentNullException();
				m_aPayeeName = value;
			}
		}

		/// <summary>(Optional) Alpha-2 country code of the payee.<br />
		/// If not set, the country is derived from the BIC or the country code of <see cref="PayeeAcct" />. The remainder of the address details have to be expressed using <see cref="PayeeName" />.</summary>
		public string PayeeCountry {
			get {
				// An explicitly set country always wins; otherwise the value is derived on each
				// read and is not cached, so later changes to PayeeAcct show through.
				return m_sPayeeCountry != null ? m_sPayeeCountry : GuessPayeeCountry();

				// Local function to guess country from other property values
				string GuessPayeeCountry()
				{
					if(m_aPayeeAcct != null) {
						if(m_aPayeeAcct.BIC != null) {
							// The BIC takes priority over the account's country code when both are
							// present.
							return SepaBIC.GetCountryCode(m_aPayeeAcct.BIC);
						}
						else if(m_aPayeeAcct.CountryCode != null) {
							// The account country code is treated as numeric-3 and converted, so a
							// code missing from NumericCountryCodes yields null;
							// GetAlphaCountryCode throws if it is not three digits.
							return FinIntRemitt.GetAlphaCountryCode(m_aPayeeAcct.CountryCode);
						}
					}

					return null;
				}

			}
			set {
				// Null clears the override and brings back the derived value; anything else must
				// be exactly two letters.
				if(value != null) {
					if(value.Length != 2 || !SwiftCharset.IsAlpha(value)) throw new ArgumentException();
				}
				m_sPayeeCountry = value;
			}
		}

		/// <summary>(Optional) Name and (branch) address of the payee financial institution, which is specified under the data element key (BIC/bank code) of the payee account (up to 4x35 entries). This data element may be used if the client has not been assigned with a BIC from his/her bank.</summary>
		public SwiftTextLines PayeeInstName {
			get {
				return m_aPayeeInstName;
			}
			set {
				if(value == null) throw new ArgumentNullException();
				m_aPayeeInstName = value;
			}
		}

		/// <summary>(Optional) Alpha-2 country code of the branch of the payee financial institution.<br />
		/// If not set, the country is derived from the BIC or the country code of <see cref="PayeeAcct" />. The remainder of the address details have to be expressed using <see cref="PayeeInstName" />.</summary>
		public string PayeeInstCountry {
			get {
				// Derived from the same payee account as PayeeCountry, so both report the same
				// country unless one of them is set explicitly.
				return m_sPayeeInstCountry != null ? m_sPayeeInstCountry : GuessPayeeInstCountry();

				// Local function to guess country from other property values
				string GuessPayeeInstCountry()
				{
					if(m_aPayeeAcct != null) {
						if(m_aPayeeAcct.BIC != null) {
							return SepaBIC.GetCountryCode(m_aPayeeAcct.BIC);
						}
						else if(m_aPayeeAcct.CountryCode != null) {
							return FinIntRemitt.GetAlphaCountryCode(m_aPayeeAcct.CountryCode);
						}
					}

					return null;
				}
			}
			set {
				if(value != null) {
					if(value.Length != 2 || !SwiftCharset.IsAlpha(value)) throw new ArgumentException();
				}
				m_sPayeeInstCountry = value;
			}
		}

		/// <summary>Cost bearer.</summary>
		public FinIntRemittCostBearer CostBearer {
			get {
				return m_nCostBearer;
			}
			set {
				m_nCostBearer = value;
			}
		}

		/// <summary>In the case of OUR, the charges bank's account to which the charges are to be posted. Optional if the client only has one account.</summary>
		public FinAcct CostBearerAcct {
			get {
				return m_aCostBearerAcct;
			}
			set {
				m_aCostBearerAcct = value;
			}
		}

		/// <summary>(Optional) Payment type (numeric-2 code).</summary>
		public string PaymtType {
			get {
				return m_sPaymtType;
			}
			set {
				if(value != null) {
					if(value.Length != 2 || !SwiftCharset.IsNumeric(value)) throw new ArgumentException();
				}
				m_sPaymtType = value;
			}
		}

		/// <summary>(Optional) Instruction code 1 01: Cash in the amount of, 02: Via, 03: Information for cross-border credit institution, 04: Beneficiary</summary>
		public string InstructionCode1 {
			get {
				return m_sInstructionCode1;
			}
			set {
				if(value != null) {
					if(value.Length != 2 || !SwiftCharset.IsNumeric(value)) throw new ArgumentException();
				}
				m_sInstructionCode1 = value;
			}
		}

		/// <summary>(Optional) Instruction code 2 01: Cash in the amount of, 02: Via, 03: Information for cross-border credit institution, 04: Beneficiary</summary>
		public string InstructionCode2 {
			get {
				return m_sInstructionCode2;
			}
			set {
				if(value != null) {
					if(value.Length != 2 || !SwiftCharset.IsNumeric(value)) throw new ArgumentException();
				}
				m_sInstructionCode2 = value;
			}
		}

		/// <summary>(Optional) Instruction code 3 01: Cash in the amount of, 02: Via, 03: Information for cross-border credit institution, 04: Beneficiary</summary>
		public string InstructionCode3 {
			get {
				return m_sInstructionCode3;
			}
			set {
				if(value != null) {
					if(value.Length != 2 || !SwiftCharset.IsNumeric(value)) throw new ArgumentException();
				}
				m_sInstructionCode3 = value;
			}
		}

		/// <summary>(Optional) Instruction code 4 01: Cash in the amount of, 02: Via, 03: Information for cross-border credit institution, 04: Beneficiary, 91: Reject!</summary>
		public string InstructionCode4 {
			get {
				return m_sInstructionCode4;
			}
			set {
				if(value != null) {
					if(value.Length != 2 || !SwiftCharset.IsNumeric(value)) throw new ArgumentException();
				}
				m_sInstructionCode4 = value;
			}
		}

		/// <summary>(Optional) Instruction codes (comprising up to 4 numeric-2 codes).</summary>
		public string InstructionCodes {
			get {
				// Concatenating strings treats null as empty, so unset codes drop out, e.g. codes
				// "02", null, null, "91" read back as "0291".
				return m_sInstructionCode1 + m_sInstructionCode2 + m_sInstructionCode3 + m_sInstructionCode4;
			}
			set {
				// All four slots are cleared first, so assigning null or a shorter string never
				// leaves stale codes behind.
				m_sInstructionCode1 = null;
				m_sInstructionCode2 = null;
				m_sInstructionCode3 = null;
				m_sInstructionCode4 = null;

				if(value != null) {
					// Accepts one to four two-digit pairs: length 2, 4, 6 or 8, digits only; an
					// empty string is rejected rather than treated as null.
					if((value.Length % 2) == 1 || value.Length == 0 || value.Length > 8 || !SwiftCharset.IsNumeric(value)) throw new ArgumentException();

					int nIndex = 1;
					for(int i = 0; i < value.Length; i += 2) {
						string sCode = value.Substring(i, 2);

						// Code "91" always goes to slot 4 and does not use up a slot, e.g. "9101"
						// gives code 1 = "01" and code 4 = "91".
						if(sCode == "91") {
							m_sInstructionCode4 = sCode;
						}
						else {
							// Codes other than "91" fill slots 1 to 4 in order; a later ordinary
							// code in slot 4 overwrites an earlier "91", e.g. "91010203" followed
							// by "04" would.
							switch(nIndex++) {
							case 1:
								m_sInstructionCode1 = sCode;
								break;
							case 2:
								m_sInstructionCode2 = sCode;
								break;
							case 3:
								m_sInstructionCode3 = sCode;
								break;
							case 4:
								m_sInstructionCode4 = sCode;
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>(Optional) Instruction additional information (up to 25 characters, for code-word versions).</summary>
		public string InstructionAdditionalInfo {
			get {
				return m_sInstructionAdditionalInfo;
			}
			set {
				// Only the length is checked; the character set is not.
				if(value != null && value.Length > 25) throw new ArgumentException();
				m_sInstructionAdditionalInfo = value;
			}
		}


		/// <summary>(Optional) Own reference (into SWIFT field 20, up to 27 characters).</summary>
		public string OwnReference {
			get {
				return m_sOwnReference;
			}
			set {
				if(value != null && value.Length > 27) throw new ArgumentException();
				m_sOwnReference = value;
			}
		}

		/// <summary>(Optional) Name and telephone number for inquiries (e.g. client representative) (<see cref="MaxLineLength" /> characters). This data element is not included in the payment instruction, but only inside the bank.</summary>
		public string NameAndPhoneForInquiries {
			get {
				return m_sNameAndPhoneForInquiries;
			}
			set {
				// Bounded by the length of a single purpose line.
				if(value != null && value.Length > FinIntRemitt.MaxLineLength) throw new ArgumentException();
				m_sNameAndPhoneForInquiries = value;
			}
		}

		/// <summary>Amount to be transferred.</summary>
		public SwiftAmt Amount {
			get {
				return m_tAmount;
			}
			set {
				m_tAmount = value;
			}
		}

		/// <summary>Purpose of application (SWIFT-Entry, max. <see cref="MaxTextLines" />x<see cref="MaxLineLength" /> characters, exception: code-word version with max. <see cref="MaxLineLength" /> characters).</summary>
		public SwiftTextLines PaymtPurpose {
			get {
				return m_aPaymtPurpose;
			}
			set {
				if(value == null) throw new ArgumentNullException();
				m_aPaymtPurpose = value;
			}
		}


		/// <summary>Returns <b>true</b> if this instance is potentially valid.</summary>
		public bool IsValid {
			get {
				// Check account structures (does not check user specific configuration)
				if(m_aOrderingCustAcct != null && m_aOrderingCustAcct.BankCode != null && m_aOrderingCustAcct.BankCode.Length == 8 && m_aOrderingCustAcct.AcctNo != null && m_aOrderingCustAcct.AcctNo.Length >= 2 && m_aOrderingCustAcct.AcctNo.Length <= 10 && m_aPayeeAcct != null) {
					// Check acct number or IBAN
					if(m_aPayeeAcct.AcctNo != null || m_aPayeeAcct.IBAN != null) {
						// Check that Payee's bank's BIC or code and name and address is provided
						if(m_aPayeeAcct.BankCode != null || m_aPayeeAcct.BIC != null || m_aPayeeInstName.Count > 0) {
							// Amount is read by value, so a default amount with value 0 or a
							// missing currency fails this check.
							if(m_tAmount.Value > 0 && m_tAmount.Currency != null && m_tAmount.Currency.Length == 3) {
								// Payment charges (Kosten)
								if(m_nCostBearer == FinIntRemittCostBearer.OUR || m_nCostBearer == FinIntRemittCostBearer.SHA || m_nCostBearer == FinIntRemittCostBearer.BEN) {
									return true;
								}
							}
						}
					}
				}

				return false;
			}
		}

	}
}
