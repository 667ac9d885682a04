using System;
using System.Collections.Generic;
using System.Linq;
using Galvira.Swift;
using Galvira.Json;

namespace Galvira.FinTS
{
	/// <summary>
	/// Information about the account from the HIUPD segment.
	/// </summary>
	public class FinAcctInfo
	{
		/// <summary>
		/// Constructor.  Parameter aHIUPD is the HIUPD segment.
		/// </summary>
		public FinAcctInfo(FinSegment aHIUPD)
		{
			if (aHIUPD == null)
				throw new System.ArgumentNullException();
			if (aHIUPD.Type != "HIUPD" || aHIUPD.Version < 3 || aHIUPD.Version > 6)
				throw new System.ArgumentOutOfRangeException();
			m_aHIUPD = aHIUPD;

			// Versions 3 to 6 shift the fields: version 6 inserts the IBAN at element 3, version 5
			// the account type at 4, and version 3/4 carries neither, so the account type stays 0
			// there.
			int nVersion = aHIUPD.Version;
			int nAllowedSegmentsFirstDEG;
			if (nVersion >= 6)
			{
                m_sIBAN = m_aHIUPD.GetStringElement(3, 1);
                m_sCustID = m_aHIUPD.GetStringElement(4, 1);
                m_nAcctType = m_aHIUPD.GetIntegerElement(5, 1);
                m_sCurrencyCode = m_aHIUPD.GetStringElement(6, 1);
                m_sAcctHolderName1 = m_aHIUPD.GetStringElement(7, 1);
                m_sAcctHolderName2 = m_aHIUPD.GetStringElement(8, 1);
                m_sAcctName = m_aHIUPD.GetStringElement(9, 1);
                // The allowed-order list starts after the fixed fields: element 11 for version 6,
                // 10 for version 5, 9 below that.
                nAllowedSegmentsFirstDEG = 11;
                // Element 1010 is read directly rather than after the order list, so it does not
                // depend on how many orders precede it.
                m_sDiscretionaryData = m_aHIUPD.GetStringElement(1010, 1);
			}
			else if (nVersion == 5)
			{
                m_sCustID = m_aHIUPD.GetStringElement(3, 1);
                m_nAcctType = m_aHIUPD.GetIntegerElement(4, 1);
                m_sCurrencyCode = m_aHIUPD.GetStringElement(5, 1);
                m_sAcctHolderName1 = m_aHIUPD.GetStringElement(6, 1);
                m_sAcctHolderName2 = m_aHIUPD.GetStringElement(7, 1);
                m_sAcctName = m_aHIUPD.GetStringElement(8, 1);
                nAllowedSegmentsFirstDEG = 10;
			}
			else
			{
                m_sCustID = m_aHIUPD.GetStringElement(3, 1);
                m_sCurrencyCode = m_aHIUPD.GetStringElement(4, 1);
                m_sAcctHolderName1 = m_aHIUPD.GetStringElement(5, 1);
                m_sAcctHolderName2 = m_aHIUPD.GetStringElement(6, 1);
                m_sAcctName = m_aHIUPD.GetStringElement(7, 1);
                nAllowedSegmentsFirstDEG = 9;
			}

			m_vAllowedSegmentTypes = new Dictionary<string, FinAcctOrderInfo>();
			{
				int nDEG = nAllowedSegmentsFirstDEG;
				// Read consecutive elements until one has no segment type; a duplicate type
				// overwrites the earlier entry, so the dictionary keeps the last one.
				for (; ;)
				{
					string sSegmentType = m_aHIUPD.GetStringElement(nDEG, 1);
					if (sSegmentType == null)
						break;

					FinAcctOrderInfo aFinAcctOrderInfo = new FinAcctOrderInfo(m_aHIUPD, nDEG);
					m_vAllowedSegmentTypes[sSegmentType] = aFinAcctOrderInfo;
					nDEG++;
				}
			}

            // Account data is read after the fields above so currency, holder name and IBAN can be
            // copied into it; from version 4 on a different account layout flag is passed.
            m_aAcct = m_aHIUPD.GetAccount(2, nVersion >= 4);
            if (m_aAcct != null)
            {
                m_aAcct.Currency = m_sCurrencyCode;
                m_aAcct.HolderName = AcctHolderName;
                m_aAcct.IBAN = m_sIBAN;
                // SetFromUPD receives this object before the customer id is normalized and the
                // account type is guessed.
                m_aAcct.SetFromUPD(this);
            }

            // An empty customer id or "0" is treated as absent.
            if (string.IsNullOrEmpty(m_sCustID) || m_sCustID == "0")
				m_sCustID = null;

			// Guess the account type if supplied type is nonsense.
			if (m_nAcctType == 0 || m_nAcctType >= 90)
				m_nAcctType = _GuessAcctType(m_nAcctType);

			// Handle discretionary data.
			try
			{
				string sDD = m_sDiscretionaryData;
				// Only data that starts with "{" is parsed as JSON; any failure during parsing is
				// swallowed so the account is still usable.
				if (sDD != null && sDD.StartsWith("{"))
				{
					JsonObject aJson = JsonObject.Parse(sDD);
					string sBIC = aJson.GetIfNotEmpty("BIC");
					if (!string.IsNullOrEmpty(sBIC))
						m_aAcct.SetBIC(sBIC);
					// The "umsltzt" entry wins; the HKCAZ entry under "Inventory" is only a
					// fallback.
					m_sBookmark = aJson.GetIfNotEmpty("umsltzt");
					if (string.IsNullOrEmpty(m_sBookmark))
					{
						var aInvJson = aJson["Inventory"] as JsonObject;
						if (aInvJson != null)
							m_sBookmark = aInvJson.GetIfNotEmpty("HKCAZ");
					}
				}
			}
			catch
			{
				// For now we keep low-profile and do not abort.
			}
		}

        /// <summary>
        /// The HIUPD segment.
        /// </summary>
        public FinSegment HIUPD
        {
            get { return m_aHIUPD; }
        }

        /// <summary>
        /// Account information.
        /// </summary>
        public FinAcct Acct
        {
            get { return m_aAcct; }
        }

        /// <summary>
        /// Account id.
        /// </summary>
        public string AcctNo
        {
            get { return m_aAcct == null ? null : m_aAcct.AcctNo; }
        }

        /// <summary>
        /// Sub account identifier, usually the chip card sequence number.
        /// </summary>
        public string SubAcctCharacteristic
        {
            get { return m_aAcct == null ? null : m_aAcct.SubAcctCharacteristic; }
        }

        /// <summary>
        /// Bank code, aka BLZ.
        /// </summary>
        public string BankCode
        {
            get { return m_aAcct == null ? null : m_aAcct.BankCode; }
        }

        /// <summary>
        /// Country code.
        /// </summary>
        public string CountryCode
        {
            get { return m_aAcct == null ? null : m_aAcct.CountryCode; }
        }

        /// <summary>
        /// IBAN of the account, if known.
        /// </summary>
        public string IBAN
        {
            get { return m_aAcct == null ? null : m_aAcct.IBAN; }
        }

        /// <summary>
        /// BIC code.
        /// </summary>
        public string BIC
        {
            get { return m_aAcct == null ? null : m_aAcct.BIC; }
        }

        /// <summary>
        /// Customer id.
        /// </summary>
        public string CustID
        {
        get { return m_sCustID; }
        }

        /// <summary>
        /// Discretionary data.
        /// </summary>
        public string DiscretionaryData
        {
            get { return m_sDiscretionaryData; }
        }

        /// <summary>
        /// Bookmark.
        /// </summary>
        public string Bookmark
        {
            get { return m_sBookmark; }
        }

        /// <summary>
        /// Account type.
        /// </summary>
        public int AcctType
        {
            get { return m_nAcctType; }
        }

        /// <summary>
        /// Account type class.
        /// </summary>
        public FinAcctTypeClass AcctTypeClass
        {
            // The class is the tens digit of the type, e.g. type 31 gives class 3.
            get { return (FinAcctTypeClass)(m_nAcctType / 10); }
        }

        /// <summary>
        /// Account currency code.
        /// </summary>
        public string AcctCcy
        {
            get { return m_aAcct == null ? null : m_aAcct.Currency; }
        }

        /// <summary>
        /// Account holder name, concatenated from both holder name elements with blank as needed.
        /// </summary>
		public string AcctHolderName
		{
			get
			{
				string s1 = m_sAcctHolderName1;
				// The blank is added only when both parts are present and the first is shorter
				// than 27 characters, e.g. "Anna" and "Muster" give "Anna Muster"; a first part of
				// 27 characters is joined without a blank.
				if (!string.IsNullOrEmpty(s1) && !string.IsNullOrEmpty(m_sAcctHolderName2)
					&& s1.Length < 27)
				{
					s1 += " ";
				}

				return s1 + m_sAcctHolderName2;
			}
		}

        /// <summary>
        /// First account holder name. External clients should use AcctHolderName instead.
        /// </summary>
        public string AcctHolderName1
        {
            get { return m_sAcctHolderName1; }
        }

        /// <summary>
        /// Second account holder name. External clients should use AcctHolderName instead.
        /// </summary>
        public string AcctHolderName2
        {
            get { return m_sAcctHolderName2; }
        }

        /// <summary>
        /// Account name.
        /// </summary>
        public string AcctName
        {
            get { return m_sAcctName; }
        }

        /// <summary>
        /// Allowed segment types for this account. If null or empty, all segments types are allowed.
        /// Types are of the form "HKXXX".
        /// </summary>
        public string[] AllowedSegmentTypes
        {
            // Returns a new array each call; an empty array means no restrictions.
            get { return m_vAllowedSegmentTypes.Keys.ToArray(); }
        }


        /// <summary>
        /// Get the order info for the specified allowed order.
        /// </summary>
        public FinAcctOrderInfo GetAllowedSegmentInfo(string sSegmentType)
        {
			if (sSegmentType == null)
				throw new System.ArgumentNullException();

			FinAcctOrderInfo aFinAcctOrderInfo;
            m_vAllowedSegmentTypes.TryGetValue(sSegmentType, out aFinAcctOrderInfo);
			return aFinAcctOrderInfo;
        }

        /// <summary>
        /// Check whether a segment type (e.g. "HKIDN") is allowed in this account. Returns true if
        /// no restrictions are present. Segment version, if any, should not be included.
        /// </summary>
        /// <param name="sSegmentType">the segment type</param>
        public bool IsAllowed(string sSegmentType)
        {
			if (sSegmentType == null)
				throw new System.ArgumentNullException();

			// An empty list means the bank sent no restrictions, so every type is allowed.
			if (m_vAllowedSegmentTypes.Count == 0)
				return true; // No restrictions.
			
			FinAcctOrderInfo aFinAcctOrderInfo;
            return m_vAllowedSegmentTypes.TryGetValue(sSegmentType, out aFinAcctOrderInfo);
        }

		internal bool IsAnyAllowed()
		{
			return (m_vAllowedSegmentTypes.Count > 0);
		}

        internal bool IsAnonymousAcct
		{
			get { return (AcctNo == null || BankCode == null); }
		}

        /// <summary>
        /// Returns 0 when there is no account data. The checks run in a fixed order and the first
        /// match wins: missing currency, sub-account code, sub-account text, account name, allowed
        /// orders, numeric account number, then Giro.
        /// </summary>
        private int _GuessAcctType(int nAcctType)
		{
			if (m_aAcct == null)
				return 0;

			// Check for known sub-account strings.
			string sSub = m_aAcct.SubAcctCharacteristic;
			// An account without a currency code is taken as a depot before any other check.
			if (m_sCurrencyCode == null)
				return (int)FinAcctType.Depot;

			// Matches six-character sub-account values whose first three characters are upper-case
			// ASCII, e.g. "ABC310" gives Savings. "7XX" is matched literally, not as a pattern.
			if (sSub != null && sSub.Length == 6 &&	FinUtil.IsUpperAscii(sSub.Substring(0, 3)))
			{
				switch (sSub.Substring(3))
				{
					case "100":
						return (int)FinAcctType.Giro;
					case "200":
						return (int)FinAcctType.FixedTermDeposit;
					case "310":
						return (int)FinAcctType.Savings;
					case "350":
					case "355":
						return (int)FinAcctType.LifeInsurance;
					case "400":
						return (int)FinAcctType.Depot;
					case "7XX":
						return (int)FinAcctType.CreditCard;
				}
			}

			switch (sSub)
			{
				case "Girokonto":
				case "Tagesgeldkonto":
				case "Tagesgeld PLUS":
				case "Verrechnungskonto":
					return (int)FinAcctType.Giro;
				case "Anlagekonten":
					return (int)FinAcctType.Savings;
				case "Depot":
					return (int)FinAcctType.Depot;
				case "Visa-Karte":
					return (int)FinAcctType.CreditCard;
			}

			// The name comparison is case-insensitive and ignores culture.
			if (string.Compare(m_sAcctName, "depot", StringComparison.InvariantCultureIgnoreCase) == 0)
				return (int)FinAcctType.Depot;
			if (string.Compare(m_sAcctName, "KREDITKARTENKONTO", StringComparison.InvariantCultureIgnoreCase) == 0)
				return (int)FinAcctType.CreditCard;

			// Movement queries (HKKAZ or HKCAZ) mark a Giro account. Because IsAllowed returns
			// true when no restrictions exist, an empty order list also counts as Giro.
			bool fIsGiro = IsAllowed("HKKAZ") || IsAllowed("HKCAZ");
			if (!fIsGiro)
			{
				if (IsAllowed("HKWPD"))
					return (int)FinAcctType.Depot;
				if (IsAllowed("DKFDA"))
					return (int)FinAcctType.FundDepot;
				if (IsAllowed("HKFGB"))
					return (int)FinAcctType.Savings;
				if (IsAllowed("DKKKU"))
					return (int)FinAcctType.CreditCard;

				if (IsAllowed("DKBUM"))
					return (int)FinAcctType.OnlineBrokerage;

				if (IsAllowed("DKVVU"))
					return (int)FinAcctType.InsuranceAccount;
			}

			// An all-digit account number of 11 to 19 characters is taken as a credit card, even
			// for accounts with movement queries. A missing AcctNo is skipped.
			if (m_aAcct.AcctNo != null && m_aAcct.AcctNo.Length > 10 && m_aAcct.AcctNo.Length <= 19
				&& FinUtil.IsDigits(m_aAcct.AcctNo))
			{
				return (int)FinAcctType.CreditCard;
			}

			if (fIsGiro)
				return (int)FinAcctType.Giro;

			// Only a missing type (0) defaults to Giro; a type of 90 or above with no other
			// evidence is kept.
			if (nAcctType == 0)
				return (int)FinAcctType.Giro; // Most banks don't seem to return type for giro accounts

			return nAcctType;
		}

		private FinSegment m_aHIUPD;
		private FinAcct m_aAcct;
		private readonly string m_sIBAN;
		private readonly string m_sCustID;
		private readonly int m_nAcctType;
		private readonly string m_sDiscretionaryData;
		private readonly string m_sCurrencyCode;
		private readonly string m_sAcctHolderName1;
		private readonly string m_sAcctHolderName2;
		private readonly string m_sAcctName;
		private Dictionary<string, FinAcctOrderInfo> m_vAllowedSegmentTypes;
		private readonly string m_sBookmark;
	}
}
