using System;
using System.Collections.Generic;

namespace Galvira.Sepa {
	/// <summary>
	/// "Umsatzartenschlüssel" (ungefähre Entsprechung zu Bank Transaction Code) einer deutschen Bank.
	/// </summary>
	/// <remarks>
	/// Deutsche Banken versehen bei ihren Entry-Transaktionen
	/// die SEPA Bank Transaction Codes mit den zusätzlichen Informationen im proprietären
	/// Bank Transaction Code. Die einzelnen Informationen sind durch + separiert.
	/// </remarks>
	public class SepaGermanBankTransactionCode {
		#region static interface
		/// <summary>
		/// Den AddtlInfoInd der deutschen Bank parsen.
		/// </summary>
		/// <param name="sBkTxCd">Der AddtlInfoInd der deutschen Bank (z.B. "NMSC+166+001");</param>
		/// <returns>Die geparste Instanz.</returns>
		public static SepaGermanBankTransactionCode Parse(string sBkTxCd) {
			// Strict parsing: the first invalid part throws, and parts before it are already set.
			SepaGermanBankTransactionCode	aBTC = new SepaGermanBankTransactionCode();
			aBTC._Parse(sBkTxCd, false);
			return aBTC;
		}//Parse()

		/// <summary>
		/// Den AddtlInfoInd der deutschen Bank tolerant  parsen.
		/// </summary>
		/// <param name="sBkTxCd">Der AddtlInfoInd der deutschen Bank (z.B. "NMSC+166+001");</param>
		/// <returns>Die geparste Instanz.</returns>
		public static SepaGermanBankTransactionCode TryParse(string sBkTxCd) {
			// Tolerant parsing: an invalid part is left null and later parts are still read.
			SepaGermanBankTransactionCode	aBTC = new SepaGermanBankTransactionCode();
			aBTC._Parse(sBkTxCd, true);
			return aBTC;
		}//TryParse()
		#endregion

		/// <summary>
		/// 4-Buchstaben-Transaktionscode der Bank (ungefähre Entsprechung zu "Geschäftsvorfallcode")
		/// </summary>
		public string SwiftTransactionCode {
			get { return m_sSwiftTxCode; }
			set {
				string	sSwiftTxCode = SepaUtil.NullTrim(value);
				// Null or all-blank input clears the value; anything else must be exactly 4
				// characters.
				if (sSwiftTxCode != null && sSwiftTxCode.Length != 4) {
					throw new ArgumentException("SwiftTransactionCode");
				}
				m_sSwiftTxCode = sSwiftTxCode;
			}
		}//SwiftTransactionCode

		/// <summary>
		/// 3-Zahlen-Buchungstext-Schlüssel (GV-Code) z.B. genutzt in MT940
		/// Normalerweise ableitbar aus dem CdtDbtInd.
		/// </summary>
		public string GVCode {
			get { return m_sGVCode; }
			set {
				string	sGVCode = SepaUtil.NullTrim(value);
				if (sGVCode != null) {
					// Padding comes before the check, so "5" becomes "005", while "1234" stays 4
					// long and fails.
					sGVCode = sGVCode.PadLeft(3, '0');
					if (sGVCode.Length != 3 || !SepaUtil.IsNumeric(sGVCode)) {
						throw new ArgumentException("GVCode");
					}
				}
				m_sGVCode = sGVCode;
			}
		}//GVCode

		/// <summary>
		/// Primanota-Nummer (höchstens 10 Zeichen)
		/// </summary>
		public string PrimaNotaNo {
			get { return m_sPrimaNotaNo; }
			set {
				string	sPrimaNotaNo = SepaUtil.NullTrim(value);
				if (sPrimaNotaNo != null) {
					if (sPrimaNotaNo.Length > 10) {
						throw new ArgumentException("PrimaNotaNo");
					}
				}
				m_sPrimaNotaNo = sPrimaNotaNo;
			}
		}//PrimaNotaNo

		/// <summary>
		/// Die Textschlüsselergänzung.
		/// </summary>
		/// <remarks>
		/// Muss 3-stellig gepadded werden (führende Nullen).
		/// </remarks>
		public string TextKeyExtension {
			get { return m_sTextKeyExt; }
			set {
				string	sTextKeyExt = SepaUtil.NullTrim(value);
				if (sTextKeyExt != null) {
					// Unlike GVCode this is not padded here; "5" is rejected and must be passed as
					// "005".
					if (sTextKeyExt.Length != 3 || !SepaUtil.IsNumeric(sTextKeyExt)) {
						throw new ArgumentException("TextKeyExtension");
					}
				}
				m_sTextKeyExt = sTextKeyExt;
			}
		}//TextKeyExtension

		/// <summary>
		/// Den ungefähr äquivalenten SEPA BankTransactionCode in Erfahrung bringen.
		/// </summary>
		/// <param name="aBkTxCd">Der BankTransactionCode, der dabei gesetzt wird.</param>
		/// <param name="nCdtDbtInd">Der Haben-Soll-Indikator des Geldbuchungswerts. Nötig z.B. für GVCode
		///		bzw. SwiftTransactionCode falls nicht gesetzt.</param>
		/// <param name="sPurpCd">ISO-Purpose-Code falls bekannt (optional; kann null sein). Genutzt um GVCode abzuleiten.</param>
		public void SetupBankTransactionCode(
			SepaCreditDebitIndicator	nCdtDbtInd,
			string						sPurpCd,
			SepaBankTransactionCode		aBkTxCd
		) {
			if (aBkTxCd == null) {
				throw new ArgumentNullException("aBkTxCd");
			}
			string	sGVCode = this.m_sGVCode;
			if (sGVCode == null) {
				// Without a GV code, a missing SWIFT code is treated as NMSC, which maps to "835".
				sGVCode = DeriveGVCodeFromSwiftTransactionCode(m_sSwiftTxCode ?? "NMSC", nCdtDbtInd);
			}
			SepaBTC	aBTC = SepaBTC.FindBTC(sGVCode, nCdtDbtInd, sPurpCd);
			if (aBTC != null) {
				aBkTxCd.DomainCode = aBTC.DomainCode;
				aBkTxCd.FamilyCode = aBTC.FamilyCode;
				aBkTxCd.SubFamilyCode = aBTC.SubFamilyCode;
			} else {
				// Fallback
				aBkTxCd.DomainCode = "PMNT";
				aBkTxCd.FamilyCode = "OTHR";
				aBkTxCd.SubFamilyCode = "OTHR";
			}
			// The proprietary code is written only when some part is set; otherwise both
			// proprietary fields are reset to null.
			if (this.IsEmpty()) {
				aBkTxCd.ProprietaryCode = null;
				aBkTxCd.ProprietaryIssuer = null;
			} else {
				aBkTxCd.ProprietaryCode = ToString();
				aBkTxCd.ProprietaryIssuer = "DK";
			}
		}//SetupBankTransactionCode()

		/// <summary>
		/// Den typischerweise gesetzten GV-Code aus dem Swift-Transaktions-Code ableiten.
		/// </summary>
		public static string DeriveGVCodeFromSwiftTransactionCode(string sSwiftTxCode, SepaCreditDebitIndicator nCdtDbtInd) {
			bool	fIsDebit;
			switch (nCdtDbtInd) {
			case SepaCreditDebitIndicator.Credit:	fIsDebit = false;	break;
			case SepaCreditDebitIndicator.Debit:    fIsDebit = true;	break;
			default:
				// Indicators other than Credit or Debit cannot be mapped and throw.
				throw new ArgumentException();
			}
			switch (sSwiftTxCode) {
			case "NTRF":	return(fIsDebit ? "116" : "166");
			case "NDDT":	return(fIsDebit ? "105" : "171");
			case "NCHK":	return(fIsDebit ? "101" : "170");
			case "NSTO":	return(fIsDebit ? "117" : "152");
			// These codes give the same GV code for credit and debit.
			case "NRTI":	return("899");
			case "NCHG":	return("808");
			default:		return("835");
			}
		}//DeriveGVCodeFromSwiftTransactionCode()

		/// <summary>
		/// Ist der Instanz gemäß nichts gesetzt?
		/// </summary>
		public bool IsEmpty() {
			return string.IsNullOrEmpty(m_sSwiftTxCode)
				&& string.IsNullOrEmpty(m_sGVCode)
				&& string.IsNullOrEmpty(m_sPrimaNotaNo)
				&& string.IsNullOrEmpty(m_sTextKeyExt);
		}//IsEmpty()

		/// <summary>
		/// Die Instanz leeren.
		/// </summary>
		public void Clear() {
			m_sSwiftTxCode = null;
			m_sGVCode      = null;
			m_sPrimaNotaNo = null;
			m_sTextKeyExt  = null;
		}//Clear()

		/// <summary>
		/// In den 'AddtlInfoInd'-String serialisieren.
		/// </summary>
		public override string ToString() {
			List<string>	aParts = new List<string>();
			aParts.Add(m_sSwiftTxCode ?? string.Empty);
			aParts.Add(m_sGVCode ?? string.Empty);
			aParts.Add(m_sPrimaNotaNo ?? string.Empty);
			aParts.Add(m_sTextKeyExt ?? string.Empty);
			// Trailing empty parts are dropped, so "NMSC", "166" and nothing else give "NMSC+166";
			// empty parts in the middle stay, as in "NMSC++12".
			return string.Join("+", aParts).TrimEnd('+');
		}//ToString()

		#region private members
		private void _Parse(string sBkTxCd, bool fIgnoreExceptions) {
			if (!string.IsNullOrEmpty(sBkTxCd)) {
				string[]	sParts = sBkTxCd.Split(new char[] { '+' });
				// Parts beyond the fourth are ignored.
				for (int n = 0; n < sParts.Length; ++n) {
					string	sValue = SepaUtil.NullTrim(sParts[n]);
					try {
						switch (n) {
						case 0:		SwiftTransactionCode = sValue;	break;
						case 1:		GVCode = sValue;				break;
						case 2:		PrimaNotaNo = sValue;			break;
						case 3:		TextKeyExtension = sValue;		break;
						}
					} catch (Exception e) {
						if (!fIgnoreExceptions) {
							// "throw e" resets the stack trace to this line.
							throw e;
						}
					}
				}//for (parts)
			}
		}//_Parse()

		private string			m_sSwiftTxCode;
		private string			m_sGVCode;
		private string			m_sPrimaNotaNo;
		private string			m_sTextKeyExt;
		#endregion
	}//class SepaGermanBankTransactionCode

}//namespace Galvira.Sepa
