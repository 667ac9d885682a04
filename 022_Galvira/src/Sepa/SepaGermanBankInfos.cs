using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Galvira.Sepa {
	/// <summary>
	/// Bundesbank-Bankenliste
	/// </summary>
	/// <remarks>
	///	Die Bundesbank-Bankenliste ordnet jeder Bankleitzahl den BIC (falls angegeben),
	///		den Namen der Bank und optional eine Regel-ID zu.
	/// </remarks>
	public static class SepaGermanBankInfos {
		/// <summary>
		/// Attributname der Regel-ID, nach der Konto-Nr. und Bankleitzahl zu einem Ergebnis führen.
		/// </summary>
		public const string ATTRNAME_RULEID = "RuleID";

		#region static interface
		/// <summary>
		/// BLZ's aus dem Bundesbankverzeichnis laden.
		/// </summary>
		/// <param name="sFileName">Der Dateiname der Bundesbank-Datei.</param>
		/// <returns>Die geladenen Bankinformationen.</returns>
		public static SepaBankInfos LoadBundesbankTableFile(string sFileName) {
			using (Stream aStream = File.OpenRead(sFileName)) {
				return LoadBundesbankTable(aStream);
			}
		}//LoadBundesbankTableFile()

		/// <summary>
		/// BLZ's aus dem Bundesbankverzeichnis laden.
		/// </summary>
		/// <param name="aStream">Der Stream des Bundesbank-Dokuments.</param>
		/// <returns>Die geladenen Bankinformationen.</returns>
		public static SepaBankInfos LoadBundesbankTable(Stream aStream) {
			// The file is read as ISO-8859-1 so that umlauts in bank names decode correctly.
			using (StreamReader aStreamReader = new StreamReader(aStream, Encoding.GetEncoding("iso-8859-1"))) {
				return LoadBundesbankTable(aStreamReader);
			}
		}//LoadBundesbankTable()

		/// <summary>
		/// BLZ's aus dem Bundesbankverzeichnis laden.
		/// </summary>
		/// <param name="aReader">Der Bundesbank-Text-Reader.</param>
		/// <returns>Die geladenen Bankinformationen.</returns>
		public static SepaBankInfos LoadBundesbankTable(TextReader aReader) {
			List<SepaBankInfo>	aBankInfos  = new List<SepaBankInfo>();
			while (true) {
				string	sLine = aReader.ReadLine();
				if (sLine == null) {
					break;
				}
				// Fixed-width record: a field past the end of a short line yields null instead of
				// throwing.
				string	GetValue(int nOffset, int nLength) {
					if (sLine.Length >= (nOffset + nLength)) {
						return sLine.Substring(nOffset, nLength).Trim();
					} else {
						return null;
					}
				}//GetValue()
				// Offsets are zero-based columns; for example the BIC spans columns 139 to 149.
				string	sBankCode  = GetValue(0, 8);
				string	calcMethod = GetValue(8, 1);
				string	name       = GetValue(9, 58);
				string	fullBIC    = GetValue(139, 11);
				string	feature    = GetValue(158, 1);
				string	ruleID     = GetValue(168, 4);
				// Only records with this marker are kept; all other lines are skipped.
				if (calcMethod == "1") {
					// Records carrying feature "D" are dropped.
					if (feature != "D") {
						// A blank BIC field gives NullBIC, so banks without a BIC are still
						// listed.
						SepaBIC	aBIC = SepaBIC.NullBIC;
						if (!string.IsNullOrEmpty(fullBIC)) {
							aBIC = new SepaBIC(fullBIC);
						}
						SepaBankInfo aBankInfo = new SepaBankInfo("DE", sBankCode, aBIC, name);
						// The rule ID is stored only when present, so a missing attribute means no
						// rule.
						if (!string.IsNullOrEmpty(ruleID)) {
							aBankInfo.SetAttribute(ATTRNAME_RULEID, ruleID);
						}
						aBankInfos.Add(aBankInfo);
					}
				}
			}
			return new SepaBankInfos("DE", aBankInfos);
		}//LoadBundesbankTable()

		#endregion

	}//class SepaGermanBankInfos
}//namespace Galvira.Sepa
