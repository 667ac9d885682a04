/*
 * Imports statement entries from a header-based CSV transaction list, mapping named columns onto
 * AcctStmtEntry fields; it supports statement import only.
 */
using Galvira.Csv;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// Provides import/export service for the transaction lists exported by the Finanzblick program.
	/// </summary>
	internal class ImportExportFinanzblickCsv : ImportExportCsv
	{
		/// <summary>
		/// Header names looked up through CsvValues; BeginReadStmtCsv requires the booking-date and
		/// amount columns to be present.
		/// </summary>
		const string COL_BOOKINGDATE	= "Buchungsdatum";
		const string COL_RECEIVINGPARTY	= "Empfaenger";
		const string COL_PURPOSE		= "Verwendungszweck";
		const string COL_ENTRYTEXT		= "Buchungstext";
		const string COL_VALUE			= "Betrag";
		const string COL_IBAN			= "IBAN";
		const string COL_BIC			= "BIC";
		const string COL_CATEGORY		= "Kategorie";
		const string COL_NOTES			= "Notiz";
		const string COL_KEYWORDS		= "Schlagworte";
		
		public ImportExportFinanzblickCsv()
		{
			Supports = ImportExportSupports.ImportStmt;
			
			FilterIdentifier = "de.buhl.finanzblick.stmt.csv";
			FilterName = "Finanzblick CSV";
		}

		protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
		{
			aCsvFile.ReadHeader();
			if (aCsvFile.IndexOf(COL_BOOKINGDATE) < 0 || aCsvFile.IndexOf(COL_VALUE) < 0)
			{
				return false;
			}
			return true;
		}

		protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
		{
			string sBuchungsdatum = Model.Trim(aCsv[COL_BOOKINGDATE]);
			string sBetrag = Model.Trim(aCsv[COL_VALUE]);

			// A row lacking a booking date or amount is reported as Error rather than skipped.
			if (sBuchungsdatum == null || sBetrag == null)
			{
				return ImportExportErrorCode.Error;
			}

			SwiftDate nEntryDate = ParseDate(sBuchungsdatum, "DMY"); // 09.03.2018
			aStmtEntry.EntryDate = nEntryDate;
			
			decimal nBetrag = ParseValue(sBetrag, false);
			aStmtEntry.DecValue = nBetrag;
			// Currency is always set to EUR, since none of the columns read here holds a currency.
			aStmtEntry.CurrencyCode = "EUR";

			string sEmpfaenger = Model.Trim(aCsv[COL_RECEIVINGPARTY]);
			// The literal "Unbekannt" is stored as no name at all.
			if (sEmpfaenger == "Unbekannt")
			{
				sEmpfaenger = null;
			}
   			aStmtEntry.PayeePayerName = sEmpfaenger;
			// The IBAN column fills the account-number field and the BIC column fills the
			// bank-code field.
			aStmtEntry.PayeePayerAcctNo = Model.Trim(aCsv[COL_IBAN]);
			aStmtEntry.PayeePayerBankCode = Model.Trim(aCsv[COL_BIC]);

			aStmtEntry.EntryText = Model.Trim(aCsv[COL_ENTRYTEXT]);
			aStmtEntry.SetPaymtPurpose(Model.Trim(aCsv[COL_PURPOSE]));

			aStmtEntry.UserCategory = Model.Trim(aCsv[COL_CATEGORY]);
			aStmtEntry.Notes = Model.Trim(aCsv[COL_NOTES]);

			return ImportExportErrorCode.OK;
		}
	}
}
