/*
 * Holds the identification of one bank account for FinTS orders: account number, subaccount
 * characteristic, country and bank code, currency, IBAN, BIC and holder name. Part of it
 * round-trips through XML via the FinPersist base. Public setters check lengths and formats. Once
 * SetFromUPD links the account to a FinAcctInfo, every public setter and Clear throw
 * InvalidOperationException, so a UPD-bound account is read-only from outside. Internal SetIBAN
 * and SetBIC skip that lock so protocol code can still fill in IBAN and BIC, and Clone returns an
 * unlocked copy for callers that need to change values.
 */
using System;
using System.Xml;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/* ***********************************************************************/
	/// <summary>
	/// Contains all information about a customer's account relevant to FinTS.
	/// </summary>
	/* ***********************************************************************/

	public class FinAcct : FinPersist
	{
		/* *******************************************************************/
		// Constructor
		/* *******************************************************************/

		public FinAcct()
		: base("Acct")
		{
			// The default constructor writes the fields directly, so no setter validation runs
			// here, and AcctNo and BankCode stay null until set.
			m_sCountryCode = "280"; // ISO Country Code for Germany
			m_sCurrency = "EUR";
		}

		public FinAcct(string sAcctNo, string sBankCode)
		: this(sAcctNo, "280", sBankCode) // use ISO Country Code for Germany
		{
		}

		public FinAcct(string sAcctNo, string sCountryCode, string sBankCode)
		: base("Acct")
		{
			// Values go through the public setters, so a bad country code or an account number
			// over 34 characters throws here. The UPD lock cannot fire because m_aFromUPD is still
			// null.
			AcctNo = sAcctNo;
			CountryCode = sCountryCode;
			BankCode = sBankCode;
			// Currency is assigned to the field after the setters have run; HolderName, IBAN and
			// BIC stay null.
			m_sCurrency = "EUR";
		}

		/* *******************************************************************/

		public void Clear()
		{
			// Clear is refused on a UPD-bound account, which also makes ReadXml throw for such an
			// account because it calls Clear first.
			if (m_aFromUPD != null)
				throw new InvalidOperationException();

			m_sAcctNo = null;
			m_sSubAcctCharacteristic = null;
			m_sCountryCode = null;
			m_sBankCode = null;
			m_sCurrency = null;
			m_sIBAN = null;
			m_sBIC = null;
			m_sHolderName = null;
		}

		public FinAcct Clone()
		{
			// MemberwiseClone copies every field reference; the strings are immutable, so the copy
			// and the original cannot change each other's values.
			var aMemberwiseClone = (FinAcct)this.MemberwiseClone();
			// Nulling the link lifts the setter lock on the copy only; the original stays bound.
			aMemberwiseClone.m_aFromUPD = null; // break the connection
			return aMemberwiseClone;
		}

		/* *******************************************************************/
		/// <summary>
		/// The user's account as returned by the bank's User Parameter Data (UPD).
		/// </summary>
		/* *******************************************************************/

		public FinAcctInfo FromUPD
		{
			get
			{
				return m_aFromUPD;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// According to old FinTS conventions for single-currency accounts,
		/// this is the main account number.
		/// </summary>
		/* *******************************************************************/

		public string AcctNo
		{
			get
			{
				return m_sAcctNo;
			}
			set
			{
				if (m_aFromUPD != null)
					throw new InvalidOperationException();

				// Null passes and clears the value, while a 35-character string throws
				// ArgumentOutOfRangeException.
				if (value != null && value.Length > 34) // Max34Text
					throw new System.ArgumentOutOfRangeException();

				m_sAcctNo = value;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Additional info required to uniquely identify the subaccount,
		/// if there is a conflict with another account.
		/// </summary>
		/* *******************************************************************/

		public string SubAcctCharacteristic
		{
			get
			{
				return m_sSubAcctCharacteristic;
			}
			set
			{
				if (m_aFromUPD != null)
					throw new InvalidOperationException();

				if (value != null && value.Length > 30) // Max30Text
					throw new System.ArgumentOutOfRangeException();

				m_sSubAcctCharacteristic = value;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// According to the ISO Country Code (ISO3166-1).
		/// </summary>
		/* *******************************************************************/

		public string CountryCode
		{
			get
			{
				return m_sCountryCode;
			}
			set
			{
				if (m_aFromUPD != null)
					throw new InvalidOperationException();

				// Accepts null or exactly three characters that FinUtil.IsDigits accepts; "280"
				// passes, while a two-letter code such as "DE" throws.
				if (value != null
				&& !(value.Length == 3 && FinUtil.IsDigits(value)))
					throw new System.ArgumentOutOfRangeException();

				m_sCountryCode = value;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// German "BLZ" (bank code).
		/// </summary>
		/* *******************************************************************/

		public string BankCode
		{
			get
			{
				return m_sBankCode;
			}
			set
			{
				if (m_aFromUPD != null)
					throw new InvalidOperationException();

				if (value != null && value.Length > 30) // Max30Text
					throw new System.ArgumentOutOfRangeException();

				m_sBankCode = value;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// The currency denomination of the account.
		/// </summary>
		/* *******************************************************************/

		public string Currency
		{
			get
			{
				return m_sCurrency;
			}
			set
			{
				if (m_aFromUPD != null)
					throw new InvalidOperationException();

				// Same shape as CountryCode but uses FinUtil.IsUpperOrDigits, so "EUR" passes and
				// "eur" or "EURO" throw; this setter throws ArgumentException rather than
				// ArgumentOutOfRangeException.
				if (value != null
				&& !(value.Length == 3 && FinUtil.IsUpperOrDigits(value)))
					throw new System.ArgumentException();

				m_sCurrency = value;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// IBAN corresponding to the account.
		/// </summary>
		/* *******************************************************************/

		public string IBAN
		{
			get
			{
				return m_sIBAN;
			}
			set
			{
				// IBAN, BIC and HolderName have no format or length check, only the UPD lock.
				if (m_aFromUPD != null)
					throw new InvalidOperationException();

				m_sIBAN = value;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// BIC code corresponding to the bank of the account.
		/// </summary>
		/* *******************************************************************/

		public string BIC
		{
			get
			{
				return m_sBIC;
			}
			set
			{
				if (m_aFromUPD != null)
					throw new InvalidOperationException();

				m_sBIC = value;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Name of holder of the account.
		/// </summary>
		/* *******************************************************************/

		public string HolderName
		{
			get
			{
				return m_sHolderName;
			}
			set
			{
				if (m_aFromUPD != null)
					throw new InvalidOperationException();

				m_sHolderName = value;
			}
		}

		/* *******************************************************************/
		// Implementation
		/* *******************************************************************/

		public override void WriteXml(XmlWriter aXmlWriter)
		{
			if (aXmlWriter == null)
				throw new System.ArgumentNullException();

			// The element order here must match ReadXml, which reads IBAN, BIC, AcctNo,
			// SubAcctCharacteristic and then BankID in sequence. Currency and HolderName are not
			// written, so they do not survive a round trip.
			WriteXmlElement(aXmlWriter, "IBAN", m_sIBAN);
			WriteXmlElement(aXmlWriter, "BIC", m_sBIC);

			WriteXmlElement(aXmlWriter, "AcctNo", m_sAcctNo);
			WriteXmlElement(aXmlWriter, "SubAcctCharacteristic", m_sSubAcctCharacteristic);

			// The BankID wrapper is emitted only when at least one of its two children has a
			// value; ReadXml checks IsStartElement("BankID") to handle its absence.
			if (m_sCountryCode != null || m_sBankCode != null)
			{
				aXmlWriter.WriteStartElement("BankID");
				WriteXmlElement(aXmlWriter, "CountryCode", m_sCountryCode);
				WriteXmlElement(aXmlWriter, "BankCode", m_sBankCode);
				aXmlWriter.WriteEndElement();
			}
		}

		public override void ReadXml(XmlReader aXmlReader)
		{
			if (aXmlReader == null)
				throw new System.ArgumentNullException();

			// Clear resets every field, including Currency, so after reading Currency is null
			// rather than the constructor default.
			Clear();

			// Assigning through the properties applies the setter validation to the XML contents
			// again.
			IBAN = ReadXmlElement(aXmlReader, "IBAN");
			BIC = ReadXmlElement(aXmlReader, "BIC");

			AcctNo = ReadXmlElement(aXmlReader, "AcctNo");
			SubAcctCharacteristic = ReadXmlElement(aXmlReader, "SubAcctCharacteristic");

			if (aXmlReader.IsStartElement("BankID"))
			{
				aXmlReader.ReadStartElement();
				CountryCode = ReadXmlElement(aXmlReader, "CountryCode");
				BankCode = ReadXmlElement(aXmlReader, "BankCode");
				aXmlReader.ReadEndElement();
			}
		}

		/* *******************************************************************/
		// Internal
		/* *******************************************************************/

		internal void SetFromUPD(FinAcctInfo aFromUPD)
		{
			// Passing null removes the lock again.
			m_aFromUPD = aFromUPD;
		}

		internal void SetIBAN(string sIBAN)
		{
			// A null argument keeps the existing value instead of clearing it, and neither method
			// checks the UPD lock.
			if (sIBAN != null)
				m_sIBAN = sIBAN;
		}

		internal void SetBIC(string sBIC)
		{
			if (sBIC != null)
				m_sBIC = sBIC;
		}

		/* *******************************************************************/
		// Private
		/* *******************************************************************/

		private FinAcctInfo m_aFromUPD;
		private string m_sAcctNo;
		private string m_sSubAcctCharacteristic;
		private string m_sCountryCode;
		private string m_sBankCode;
		private string m_sCurrency;
		private string m_sIBAN;
		private string m_sBIC;
		private string m_sHolderName;
	} // FinAcct
} // Galvira.FinTS
