/*
 * Imports statement entries from a CSV that begins with a free-form preamble before the column
 * header. BeginReadStmtCsv scans that preamble for a balance line and a period line and makes the
 * row starting with "Buchung" the header. It stores a closing balance in m_aBalance when amount,
 * currency and date were all found. CsvToStmtEntry then maps each row, and GetFinalClosingBalance
 * returns the stored balance, which reflects only the most recent BeginReadStmtCsv call.
 */
using System;
using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// Provides import/export service for the transaction lists exported by the webpage of ING DiBa.
	/// </summary>
	public class ImportExportINGDiBa : ImportExportCsv
	{
		/// <summary>
		/// Null unless the last preamble scan found an amount, a currency and a period end date;
		/// shared with GetFinalClosingBalance.
		/// </summary>
		SwiftBalance m_aBalance;
		
		public ImportExportINGDiBa()
		{
			Supports = ImportExportSupports.ImportStmt;
			
			FilterIdentifier = "de.ing.stmt.csv";
			FilterName = "ING DiBa Umsatzdaten CSV";
		}

		protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
		{
			// Reset first so a balance from an earlier file is never returned for this one.
			m_aBalance = null;
			string sAmount = null;
			string sCurrency = null;
			string sDate = null;
			bool bSearching = true;

			while (bSearching)
			{
				CsvValues aCsv = aCsvFile.ReadLine();
				if (aCsv == null)
				{
					// Reaching the end before a "Buchung" row means the file is not accepted.
					return false;
				}
				string sField0 = Model.Trim(aCsv[0]);

				switch (sField0)
				{
					case "Kontosaldo":
					case "Saldo":
						sAmount = Model.Trim(aCsv[1]);
						sCurrency = Model.Trim(aCsv[2]);
						break;

					case "Buchung":
						aCsvFile.SetHeader(aCsv);
						bSearching = false;
						break;

					case "Zeitraum":
						string sZeitraum = Model.Trim(aCsv[1]); // e.g. 01.01.2017 - 31.01.2017
						if (sZeitraum != null && sZeitraum.Length >= 10)
						{
							// The last ten characters are the period's end date: "01.01.2017 -
							// 31.01.2017" yields "31.01.2017", which becomes the balance date.
							sDate = sZeitraum.Substring(sZeitraum.Length - 10);
						}
						break;

					default:
						if(sField0 != null && sField0.StartsWith("Zeitraum:") && sField0.Length >= 10)
						{
							sDate = sField0.Substring(sField0.Length - 10); // e.g. Zeitraum: 01.01.2017 - 31.01.2017
						}
						break;
				}
			}

			if (sAmount != null && sCurrency != null && sDate != null)
			{
				decimal nAmount = ParseValue(sAmount, false);
				SwiftDate nDate = ParseDate(sDate, "DMY");
				m_aBalance = new SwiftBalance(nAmount, sCurrency, nDate);
			}

			return true;
		}

		protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
		{
			// e.g. 26.01.2017
			string sBuchung = aCsv["Buchung"];
			// e.g. 26.01.2017
			string sValuta = aCsv["Valuta"];
			string sWaehrung = Model.Trim(aCsv["Währung"]);
			// Rows missing the booking date, value date or currency return Continue; unparseable
			// dates or a missing amount below return Error.
			if (String.IsNullOrEmpty(sBuchung) || String.IsNullOrEmpty(sValuta) || String.IsNullOrEmpty(sWaehrung))
			{
				return ImportExportErrorCode.Continue;
			}

			SwiftDate nEntryDate = ParseDate(sBuchung, "DMY"); // 09.03.2018
			SwiftDate nValueDate = ParseDate(sValuta, "DMY"); // 09.03.2018

			string sAuftraggeberEmpfänger = Model.Trim(aCsv["Auftraggeber/Empfänger"]);
			// e.g. Lastschrift
			string sBuchungstext = Model.Trim(aCsv["Buchungstext"]);
			string sVerwendungszweck = Model.Trim(aCsv["Verwendungszweck"]);

			if (nEntryDate == SwiftDate.NullDate || nValueDate == SwiftDate.NullDate)
			{
				return ImportExportErrorCode.Error;
			}

			aStmtEntry.EntryDate = nEntryDate;
			aStmtEntry.ValueDate = nValueDate;
			aStmtEntry.PayeePayerName = sAuftraggeberEmpfänger;
			aStmtEntry.EntryText = sBuchungstext;
			aStmtEntry.SetPaymtPurpose(sVerwendungszweck);

			string sBetrag = aCsv["Betrag"]; // e.g. -300,00
			if (String.IsNullOrEmpty(sBetrag))
			{
				return ImportExportErrorCode.Error;
			}
			decimal nBetrag = ParseValue(sBetrag, false);

			// A value of -300.00 is stored as Amount 300.00 with Debit true.
			aStmtEntry.Amount = Math.Abs(nBetrag);
			aStmtEntry.Debit = nBetrag < 0;
			aStmtEntry.CurrencyCode = sWaehrung;

			return ImportExportErrorCode.OK;
		}

		protected override SwiftBalance GetFinalClosingBalance()
		{
			// This instance is created from the "Kontosaldo"
			return m_aBalance;
		}
	}
}
