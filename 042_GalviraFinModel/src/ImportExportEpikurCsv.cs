/*
 * Imports payments from a CSV export with a header row by overriding two hooks of the CSV importer
 * base class. BeginReadPaymtsCsv reads the header and accepts the file only if all four invoice
 * columns are present. CsvToPaymt then fills one AcctPaymt per row, returning Error instead of OK
 * when a required value is missing.
 */
using System;
using Galvira.Csv;

namespace Galvira.FinModel
{
	public class ImportExportEpikurCsv : ImportExportCsv
	{
		public ImportExportEpikurCsv()
		{
			Supports = ImportExportSupports.ImportPaymts;
			FilterIdentifier = "de.epikur.paymt.csv";
			FilterName = "Epikur CSV";
		}

		protected override bool BeginReadPaymtsCsv(CsvFile aCsvFile)
		{
			// Ja, eine Kopfzeile.
			aCsvFile.ReadHeader();
			// Identifier-Spalten gültig?
			if (aCsvFile.IndexOf("Rechnungsnummer")<0 || aCsvFile.IndexOf("Empfänger")<0 || aCsvFile.IndexOf("Rechnungsdatum")<0 || aCsvFile.IndexOf("Rechnungsbetrag")<0)
				return false; // Diese Spalten müssen vorhanden sein.
			return true;
		}

		protected override ImportExportErrorCode CsvToPaymt(CsvValues aCsv, AcctPaymt aPaymt)
		{
			// Werte in Puffer holen
			String bd = Model.Trim(aCsv["Empfänger"]);
			// An empty date defaults to the current date, while a date that parses to NullDate
			// rejects the row.
			String cd = Model.Trim(aCsv["Rechnungsdatum"]);
			String cn = Model.Trim(aCsv["Rechnungsnummer"]);
			// Wichtige Werte prüfen
			if (bd==null || cn==null)
				return ImportExportErrorCode.Error;
			// Prüfe und dekodiere einige Werte.
			Swift.SwiftDate cdate = String.IsNullOrEmpty(cd) ? Swift.SwiftDate.Now : ParseDate(cd, "DMY");
			String ac = Model.Trim(aCsv["Rechnungsbetrag"]);
			// Wichtige Werte prüfen.
			if (cdate==Swift.SwiftDate.NullDate || String.IsNullOrEmpty(ac))
				return ImportExportErrorCode.Error; // Pflichtfeld.
				// Von AcctPaymt-Objekt annehmen
				aPaymt.ScheduledDate = cdate;
			aPaymt.PayeePayerName = bd;
			aPaymt.SetPaymtPurpose(cn);
			decimal a = ParseValue(ac, false);
			// The sign becomes the Debit flag and Amount stays non-negative: a parsed -12.50 gives
			// Amount 12.50 with Debit true, and 12.50 gives Debit false.
			if (a < 0)
			{
				aPaymt.Amount = -a;
				aPaymt.Debit = true;
			} else
			{
				aPaymt.Amount = a;
				aPaymt.Debit = false;
			}
			// Erfolg
			return ImportExportErrorCode.OK;
		}
	}
}
