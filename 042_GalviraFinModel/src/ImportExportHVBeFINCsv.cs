/*
 * Imports statement entries from pipe-separated, double-quoted text files read as ISO-8859-1,
 * restricted to the .txt suffix. BeginReadStmtCsv reads the header row and accepts the file only
 * if it has the booking-day and booked-amount columns. CsvToStmtEntry then fills one AcctStmtEntry
 * per row from named columns, including codes such as GVC, its extension, primanota and a SWIFT
 * transaction code.
 */
using System;
using System.Text;
using Galvira.Csv;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// Imports the CSV exports of transaction lists from eFIN.
	/// Note: these CSV files exist for multiple types of applications/modules, so restrict to file extension .txt.
	/// </summary>
	internal class ImportExportHVBeFINCsv : ImportExportCsv
	{
		public ImportExportHVBeFINCsv()
		{
			Supports = ImportExportSupports.ImportStmt;
			
			FilterIdentifier	= "de.hvb.efin.stmt.txt";
			FilterName			= "HVB eFIN TXT";
			FilterSuffix		= "txt";
			// Several column names looked up below contain umlauts, so the header text has to be
			// decoded with this encoding for those lookups to match.
			ReadEncoding = Encoding.GetEncoding("iso-8859-1");
		}

		protected override CsvFile CreateStmtCsv()
		{
			return new CsvFile('|', '\"');
		}

		protected override bool BeginReadStmtCsv(Galvira.Csv.CsvFile aCsvFile)
		{
			aCsvFile.ReadHeader();
			if (aCsvFile.IndexOf("Buchungstag") < 0 || aCsvFile.IndexOf("gebuchter Betrag") < 0)
			{
				return false;
			}
			return true;
		}

		protected override ImportExportErrorCode CsvToStmtEntry(Galvira.Csv.CsvValues aCsv, AcctStmtEntry aStmtEntry)
		{
			string sBuchungstag = Model.Trim(aCsv["Buchungstag"]);
			string sValuta = Model.Trim(aCsv["Valuta"]);
			string sVerwendungszweck = Model.Trim(aCsv["Verwendungszweck"]);

			string sBetrag = Model.Trim(aCsv["gebuchter Betrag"]);
			string sWaehrung = Model.Trim(aCsv["gebuchte Währung"]);

			string sGeschaeftsvorfallcode = Model.Trim(aCsv["Geschäftsvorfallcode"]);
			string sTextkenziffer = Model.Trim(aCsv["Textschlüsselergänzung"]);
			string sBankReferenz = Model.Trim(aCsv["Bankreferenz"]);
			string sBuchungsschlüssel = Model.Trim(aCsv["Buchungsschlüssel"]);

			// Rows without a booking day or amount return Continue rather than Error.
			if (sBuchungstag == null || sBetrag == null)
			{
				return ImportExportErrorCode.Continue;
			}

			aStmtEntry.DecValue = ParseValue(sBetrag, false);
			aStmtEntry.EntryDate = SwiftDate.TryParse(sBuchungstag);
			aStmtEntry.ValueDate = SwiftDate.TryParse(sValuta);

			// An invalid or missing currency falls back to EUR.
			if (SepaUtil.IsValidCurrencyCode(sWaehrung))
			{
				aStmtEntry.CurrencyCode = sWaehrung;
			}
			else
			{
				aStmtEntry.CurrencyCode = "EUR";
			}

			string sGegenInhaber = Model.Trim(aCsv["Name/Firma"]);
			// The literal values "Unbekannt" for the counterparty and "nicht zugeordnet" for the
			// category are stored as null.
			if (sGegenInhaber == "Unbekannt")
			{
				sGegenInhaber = null;
			}
			string sKategorie = Model.Trim(aCsv["Kategorie"]);
			if (sKategorie == "nicht zugeordnet")
			{
				sKategorie = null;
			}

			aStmtEntry.PayeePayerName = sGegenInhaber;
			aStmtEntry.PayeePayerAcctNo = Model.Trim(aCsv["Konto Empfänger"]);
			aStmtEntry.PayeePayerBankCode = Model.Trim(aCsv["BLZ Empfänger"]);
			aStmtEntry.Primanota = Model.Trim(aCsv["Primanota"]);
			// GVC and its extension are parsed as integers from the business-transaction-code and
			// text-key columns.
			aStmtEntry.GVC = Model.ParseInt(sGeschaeftsvorfallcode);
			aStmtEntry.GVCExtension = Model.ParseInt(sTextkenziffer);
			aStmtEntry.SetPaymtPurpose(sVerwendungszweck);
			aStmtEntry.EndToEndId = Model.Trim(aCsv["Referenz"]);
			aStmtEntry.EntryText = Model.Trim(aCsv["Buchungstext"]);
			aStmtEntry.UserCategory = sKategorie;
			aStmtEntry.Notes = Model.Trim(aCsv["weitere Informationen"]);
			aStmtEntry.BankRef = sBankReferenz;

			// Only a three-character posting key is used, prefixed with "N"; for example "051"
			// becomes "N051", and any other length leaves SwiftTranCode unset.
			if (!String.IsNullOrEmpty(sBuchungsschlüssel) && sBuchungsschlüssel.Length == 3)
			{
				aStmtEntry.SwiftTranCode = "N" + sBuchungsschlüssel;
			}

			return ImportExportErrorCode.OK;
		}
	} // ImportExportHVBeFINCsv
}
