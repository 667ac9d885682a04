/*
 * Imports statement entries from a header-based CSV with booking date, value date, purpose and a
 * euro amount column, splitting the signed amount into a positive amount and a debit flag.
 */
using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// Import/export from/to the CSV file format of the Haspa.
	/// </summary>
	public class ImportExportHaspaCsv : ImportExportCsv
	{
		public ImportExportHaspaCsv()
		{
			Supports = ImportExportSupports.ImportStmt;
			
			FilterIdentifier = "de.haspa.stmt.csv";
			FilterName = "HaSpa CSV";
		}

		protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
		{
			aCsvFile.ReadHeader();
			if (aCsvFile.IndexOf("Buchung") < 0 || aCsvFile.IndexOf("Betrag in Euro EUR") < 0)
			{
				return false;
			}
			return true;
		}

		protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
		{
			string sBuchung = Model.Trim(aCsv["Buchung"]);
			string sValuta = Model.Trim(aCsv["Wert"]);
			string sVerwendungszweck = Model.Trim(aCsv["Verwendungszweck"]);
			string sBetrag = Model.Trim(aCsv["Betrag in Euro EUR"]);

			// Booking date, value date and amount are all required; if any one is missing, the row
			// is an Error.
			if (sBuchung == null || sValuta == null || sBetrag == null)
			{
				return ImportExportErrorCode.Error;
			}

			SwiftDate nEntryDate = ParseDate(sBuchung, "DMY"); // 09.03.2018
			SwiftDate nValueDate = ParseDate(sValuta, "DMY"); // 09.03.2018

			decimal nBetrag = ParseValue(sBetrag, false);

			aStmtEntry.EntryDate = nEntryDate;
			aStmtEntry.ValueDate = nValueDate;

			// A parsed value of -12.50 gives Amount 12.50 and Debit true; zero is treated as a
			// credit.
			if (nBetrag < 0)
			{
				aStmtEntry.Amount = -nBetrag;
				aStmtEntry.Debit = true;
			}
			else
			{
				aStmtEntry.Amount = nBetrag;
				aStmtEntry.Debit = false;
			}

			aStmtEntry.SetPaymtPurpose(sVerwendungszweck);

			return ImportExportErrorCode.OK;
		}
	}
}
