/*
 * Reads payee address lists from a delimited text export into Payee objects, and supports payee
 * import only. BeginReadPayeeCsv walks the fixed preamble line by line: it checks the title line,
 * skips one line, and takes the separator from the third line. It then scans until the line whose
 * first field is "Adresses" and reads the column header after it. CsvToPayee maps each data row to
 * one payee by column name, joining the paired name, address and purpose columns.
 */
using System;
using Galvira.Csv;

namespace Galvira.FinModel
{
	public class ImportExportEfix : ImportExportCsv
	{
		public ImportExportEfix()
		{
			Supports = ImportExportSupports.ImportPayees;

			FilterIdentifier = "de.hvb.efin.addressdata.asc";
			FilterName       = "eFIX/eFIN Adressdaten ASC";
			FilterSuffix     = "asc";
		}

		protected override bool BeginReadPayeeCsv(CsvFile aCsvFile)
		{
			// Separator used when the file's separator line does not hold exactly one character.
			bool nFindHeader = true;
			char nComma = '|';

			CsvValues aCsv = aCsvFile.ReadLine();
			if (aCsv == null)
			{
				throw new Exception(Txt.Get("ImportExportEfix_ErrorEmptyFile"));
			}
			if (Model.Trim(aCsv[0]) != "eFIX AdressDatenexport")
			{
				throw new Exception(Txt.Get("ImportExportEfix_ErrorNoHeader"));
			}

			aCsv = aCsvFile.ReadLine();
			if (aCsv == null)
			{
				throw new Exception(Txt.Get("ImportExportEfix_ErrorNoHeader"));
			}
			aCsv = aCsvFile.ReadLine(); // Separators, single line
			if (aCsv == null)
			{
				throw new Exception(Txt.Get("ImportExportEfix_ErrorNoSeparationChar"));
			}
			// A separator already set on the file is kept; otherwise a one-character first field,
			// such as "|", becomes the separator for the rest of the file.
			if (aCsvFile.Comma == 0)
			{
				if (!String.IsNullOrEmpty(aCsv[0]) && aCsv[0].Length == 1)
					aCsvFile.Comma = aCsv[0][0];
				else
					aCsvFile.Comma = nComma;
			}

			while (nFindHeader)
			{
				aCsv = aCsvFile.ReadLine();
				if (aCsv == null)
				{
					throw new Exception(Txt.Get("ImportExportEfix_ErrorNoData"));
				}
				if (aCsv[0] == "Adresses")
				{
					aCsvFile.ReadHeader();
					nFindHeader = false;
				}
			}
			// Both NAME1 and IBAN must be present in the header for a true result.
			if (aCsvFile.IndexOf("NAME1") < 0 || aCsvFile.IndexOf("IBAN") < 0)
			{
				return false;
			}
			return true;
		}

		protected override ImportExportErrorCode CsvToPayee(CsvValues aCsv, Payee aPayee)
		{
			// Both name parts are joined with a space and passed with a length of 70; a row whose
			// combined name comes back null or empty is reported as Error.
			string sPayeeName = Model.Trim(aCsv["NAME1"] + " " + aCsv["NAME2"], 70);
			if (String.IsNullOrEmpty(sPayeeName))
			{
				return ImportExportErrorCode.Error;
			}
			string sCountryCode = aCsv["COUNTRYCODE"];
			string sStreetName = aCsv["STREET"];
			string sTownName = Model.Trim(aCsv["POSTALCODE"] + " " + aCsv["CITY"]);
			string sEMail = aCsv["EMAIL"];
			string sBankCode = aCsv["BANKCODE"];
			string sAcctNo = aCsv["ACCOUNTNUMBER"];
			string sIBAN = aCsv["IBAN"];
			string sBIC = aCsv["BIC"];
			string sBankName = Model.Trim(aCsv["BANKNAME"], 70);
			string sBankStreetName = aCsv["BANKSTREET"];
			string sBankTownName = Model.Trim(aCsv["BANKPOSTALCODE"] + " " + aCsv["BANKCITY"]);
			string sPurposeText = Model.Trim(aCsv["PURPOSE1"] + " " + aCsv["PURPOSE2"], 140);
			aPayee.Name = sPayeeName;
			aPayee.AcctNo = sAcctNo;
			aPayee.BankCode = sBankCode;
			aPayee.IBAN = sIBAN;
			aPayee.BIC = sBIC;
			aPayee.StreetName = sStreetName;
			aPayee.TownName = sTownName;
			aPayee.CountryCode = sCountryCode;
			aPayee.EMail = sEMail;
			aPayee.BankName = sBankName;
			aPayee.BankStreetName = sBankStreetName;
			aPayee.BankTownName = sBankTownName;
			aPayee.PurposeText = sPurposeText;
			return ImportExportErrorCode.OK;
		}
	} // ImportExportEfix
}
