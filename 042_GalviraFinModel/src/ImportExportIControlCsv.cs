/*
 * Imports statement entries from a CSV whose header uses lower-case column names such as tx_date
 * and amount, mapping each row onto an AcctStmtEntry with the signed amount split into a magnitude
 * and a debit flag.
 */
using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// App4 iControl CSV
	/// </summary>
	public class ImportExportIControlCsv : ImportExportCsv
	{
		public ImportExportIControlCsv()
		{
			Supports = ImportExportSupports.ImportStmt;
			
			FilterIdentifier = "mobi.app4.icontrol.stmt.csv";
			FilterName = "iControl CSV";
		}

		protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
		{
			// e.g. 26.01.2017;
			string sTx_date = Model.Trim(aCsv["tx_date"]);
			// e.g. 01.02.2017;
			string sValudate = Model.Trim(aCsv["valudate"]);
			// e.g. 1000;
			string sAmount = Model.Trim(aCsv["amount"]);

			// Entry date and amount are required; value date is optional and falls back to the
			// entry date on the next lines.
			if (sTx_date == null || sAmount == null)
			{
				return ImportExportErrorCode.Error;
			}

			SwiftDate nEntryDate = ParseDate(sTx_date, "DMY"); // 26.01.2017
			SwiftDate nValueDate = sValudate != null ? ParseDate(sValudate, "DMY") : nEntryDate; // 01.02.2017

			aStmtEntry.EntryDate = nEntryDate;
			aStmtEntry.ValueDate = nValueDate;

			decimal nAmount = ParseValue(sAmount, false);
			// Negative amounts are stored as positive with Debit set, so -1000 gives Amount 1000
			// and Debit true.
			if (nAmount < 0)
			{
				aStmtEntry.Amount = -nAmount;
				aStmtEntry.Debit = true;
			}
			else
			{
				aStmtEntry.Amount = nAmount;
				aStmtEntry.Debit = false;
			}

			// Geschäftsvorfallcode
			// e.g. 044;
			string sGVCode = Model.Trim(aCsv["gvcode"]);

			// Model.ParseInt turns a code such as 044 into the integer GVC; the two name columns
			// that follow are joined with no separator.
			aStmtEntry.GVC = Model.ParseInt(sGVCode);
			// e.g. Some name
			// Some addition
			aStmtEntry.PayeePayerName = Model.Trim(aCsv["othername1"]) + Model.Trim(aCsv["othername2"]);
			// e.g. 123456789;
			aStmtEntry.PayeePayerAcctNo = Model.Trim(aCsv["othernumber"]);
			// e.g. 12345678;
			aStmtEntry.PayeePayerBankCode = Model.Trim(aCsv["otherblz"]);

			// e.g. SEPA-Überweisung
			aStmtEntry.EntryText = Model.Trim(aCsv["tx_type"]);

			// e.g. 3841;
			aStmtEntry.Primanota = Model.Trim(aCsv["primanota"]);
			// The free-text comment column goes to Notes, kept apart from the payment purpose
			// taken from description.
			aStmtEntry.Notes = Model.Trim(aCsv["comment"]);

			// e.g. Einmaliger Überweisungsauftrag;
			aStmtEntry.SetPaymtPurpose(Model.Trim(aCsv["description"]));
			// e.g. Zahlungseingang;
			aStmtEntry.UserCategory = Model.Trim(aCsv["category_name"]);

			return ImportExportErrorCode.OK;
		}
	}
}
