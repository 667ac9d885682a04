/*
 * Imports card statement entries from a CSV read as UTF-16 little-endian. Eingangstag becomes the
 * entry date and Belegdatum the transaction date, and the signed Betrag is split into a magnitude
 * and a debit flag.
 */
using System;
using System.Text;
using Galvira.Csv;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
	public class ImportExportHypoCreditCsv : ImportExportCsv
	{
		public ImportExportHypoCreditCsv()
		{
			Supports = ImportExportSupports.ImportStmt;
			FilterIdentifier = "de.hvb.creditcard.csv";
			FilterName = "HypoVereinsbank Kreditkarte CSV";
			ReadEncoding = new UnicodeEncoding(bigEndian: false, byteOrderMark: false);
		}

		protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
		{
			aCsvFile.ReadHeader();
			if (aCsvFile.IndexOf("Eingangstag") < 0 || aCsvFile.IndexOf("Betrag") < 0)
			{
				return false;
			}
			return true;
		}

		protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
		{
			string sEntryDate = Model.Trim(aCsv["Eingangstag"]);
			string sTransactionDate = Model.Trim(aCsv["Belegdatum"]);
			string sPurposeText = Model.Trim(aCsv["Text/Verwendungszweck"]);
			string sValue = Model.Trim(aCsv["Betrag"]);
			string sCurrency = Model.Trim(aCsv["Waehrung"]);

			// Rows without an Eingangstag date or an amount return Continue rather than Error.
			if (sEntryDate == null || sValue == null)
			{
				return ImportExportErrorCode.Continue;
			}

			SwiftDate nEntryDate = ParseDate(sEntryDate, "DMY");
			decimal nValue = ParseValue(sValue, false);
			aStmtEntry.EntryDate = nEntryDate;

			if (nValue < 0)
			{
				aStmtEntry.Amount = -nValue;
				aStmtEntry.Debit = true;
			}
			else
			{
				aStmtEntry.Amount = nValue;
				aStmtEntry.Debit = false;
			}

			// Belegdatum is optional; when present it is converted to a DateTime for
			// TransactionDate.
			if (!String.IsNullOrEmpty(sTransactionDate))
			{
				SwiftDate nTransactionDate = ParseDate(sTransactionDate, "DMY");
				aStmtEntry.TransactionDate = nTransactionDate.ToDateTime();
			}

			// The currency is set only when valid; otherwise CurrencyCode keeps whatever value the
			// entry already had, with no default applied.
			if (SepaUtil.IsValidCurrencyCode(sCurrency))
			{
				aStmtEntry.CurrencyCode = sCurrency;
			}

			aStmtEntry.SetPaymtPurpose(sPurposeText);

			return ImportExportErrorCode.OK;
		}
	}
}
