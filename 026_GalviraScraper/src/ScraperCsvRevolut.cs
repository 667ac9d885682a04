/*
 * Converts a bank CSV export, in an English or a German column layout, into SEPA statement
 * entries. ReadCsvHeader must run first. It scans lines until the first cell matches a known
 * booking-date title, which picks the language, then reads the account currency from the balance
 * column title and builds the currency-suffixed amount and balance column names. ReadCsvValues
 * turns each data row into one entry using that language index and those names. ResetCsv clears
 * all per-file state, including the latest balance seen, between files.
 */
using System;
using System.Threading;
using System.Globalization;
using Galvira.Csv;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/****************************************************************************/

	public class ScraperCsvRevolut : ScraperCsvConverter
	{
		/************************************************************************/

		public ScraperCsvRevolut()
			: base(NAME, SUFFIX)
		{

		}

		/************************************************************************/

		protected override void ResetCsv()
		{
			m_sBalanceValue	= null;
			// With the date back at MinValue, the first row that has a parsed booking date can set
			// the balance.
			m_tBalanceDate	= DateTime.MinValue;
			m_sCurrency		= null;
			m_sColDebitValue = null;
			m_sColCreditValue = null;
			m_sColBalance = null;
			m_nHeaderIdx = int.MinValue;
		}

		/************************************************************************/

		protected override ScraperResult ReadCsvHeader ( SepaStatement aStmt, CsvFile aCsvFile )
		{
			bool	bHeader		= false;
			m_sCurrency			= null;

			// Find the header
			while ( ! bHeader )
			{
				// Get the line
				CsvValues aLine	= aCsvFile.ReadLine ( );
				if ( aLine == null )
				{
					break;
				}

				// Test it
				string	sFirst	= ScraperUtil.Trim ( aLine [ 0 ] );
				// The German layout is tried before the English one, and the first layout whose
				// booking-date title equals the trimmed first cell wins.
				for ( int i = 0; i < m_aHeaders.Length; i++ )
				{
					if ( sFirst == m_aHeaders[i].BookingDate )
					{
						m_nHeaderIdx = i;
						break;
					}
				}
				// m_nHeaderIdx is reset in ResetCsv, so a header language found for one file is
				// not kept for later files on the same instance.
				if ( m_nHeaderIdx != int.MinValue )
				{
					// Found it
					aCsvFile.SetHeader ( aLine );

					// Find the currency

					for ( int i = aLine.ActualValues - 1; i >= 0; i-- )
					{
						string	s	= ScraperUtil.Trim( aLine [ i ] );
						// Scans right to left for a cell starting with the balance prefix, e.g.
						// "Balance (EUR)". nStart is the index after '(' and nEnd the index of
						// ')', which gives "EUR".
						if (s.StartsWith(m_aHeaders[m_nHeaderIdx].Balance))
						{
							int	nStart	= s.IndexOf ( '(' ) + 1;
							int	nEnd	= s.IndexOf ( ')' );
							m_sCurrency	= s.Substring ( nStart, nEnd - nStart );
							break;
						}
					}
					break;
				}
			}

			// Check for valid currency code

			if (SepaUtil.IsValidCurrencyCode(m_sCurrency))
			{
				// Column names are rebuilt from the prefixes and the currency, e.g. "Paid Out (" +
				// "EUR" + ")" gives "Paid Out (EUR)", so that rows can be read by column name.
				m_sColDebitValue = m_aHeaders[m_nHeaderIdx].DebitValue + m_sCurrency + ")";
				m_sColCreditValue = m_aHeaders[m_nHeaderIdx].CreditValue + m_sCurrency + ")";
				m_sColBalance = m_aHeaders[m_nHeaderIdx].Balance + m_sCurrency + ")";
				bHeader = true;
			}
			else
			{
				m_sCurrency = null;
			}

			// Give up ?

			if ( ! bHeader )
			{
				return ScraperResult.Failure;
			}

			return ScraperResult.Success;
		}

		/************************************************************************/

		protected override ScraperResult ReadCsvValues ( SepaStatement aStmt, CsvValues aCsv )
		{

			// Get the CSV columns 

			string	sDate				= aCsv [ m_aHeaders[m_nHeaderIdx].BookingDate ];
			string	sDescription		= aCsv [ m_aHeaders[m_nHeaderIdx].Description ];
			string	sValueDebit			= aCsv [ m_sColDebitValue ];
			string	sValueCredit		= aCsv [ m_sColCreditValue ];
			string	sExchOut			= aCsv [ m_aHeaders[m_nHeaderIdx].ExchangeOut ];
			string	sExchIn				= aCsv [ m_aHeaders[m_nHeaderIdx].ExchangeIn ];
			string	sExchRate			= aCsv [ m_aHeaders[m_nHeaderIdx].ExchangeRate ];
			string	sBalance			= aCsv [ m_sColBalance ];
			string	sCategory			= aCsv [ m_aHeaders[m_nHeaderIdx].Category ];
			string	sNotes				= aCsv [ m_aHeaders[m_nHeaderIdx].Notes ];
			string	sReference			= aCsv [ m_aHeaders[m_nHeaderIdx].Reference ];

			string	sRemittanceInfo		= null;;

			// Check for empty lines or ambiguous values

			if ( ( string.IsNullOrEmpty ( sDate ) )
				|| ! ( string.IsNullOrEmpty ( sValueDebit ) ^
					 string.IsNullOrEmpty ( sValueCredit ) )
			   )
			{
				// Reached when the date is empty, or when debit and credit are both filled or both
				// empty, since the XOR admits exactly one. The raw line is placed in the result
				// for diagnosis.
				return new ScraperResult	(
											ScraperResultCode.InvalidCsvData,
											null,
											aCsv.ToString ( )
											);
			}

			// Parse the values 

			SepaTransactionDetails	aDetails	= new SepaTransactionDetails ( );
			SepaStatementEntry		aEntry		= SepaStatementEntry.CreateEntry ( aDetails );

			DateTime dateBooking;

			// The first attempt is day-month-year parsing by ScraperUtil, and a thrown exception
			// is treated like a MinValue result.
			try
			{
				dateBooking = ScraperUtil.ParseDate(sDate, "DMY");
			}
			catch (Exception)
			{
				dateBooking = DateTime.MinValue;
			}

			if (dateBooking == DateTime.MinValue)
			{
				// Fallback for written month names: e.g. "5. Januar. 2020" becomes "5. Jan. 2020",
				// which is then parsed with the current culture and after that with de-DE. If all
				// three attempts fail, the entry keeps MinValue as its booking date.
				sDate = _TrimMonthName(sDate);

				// try with the current culture
				if (!DateTime.TryParse(sDate, Thread.CurrentThread.CurrentCulture, DateTimeStyles.AllowInnerWhite, out dateBooking))
				{
					dateBooking = DateTime.MinValue;
				}
			}

			if (dateBooking == DateTime.MinValue)
			{
				// try with German culture
				if (!DateTime.TryParse(sDate, CultureInfo.CreateSpecificCulture("de-DE"), DateTimeStyles.AllowInnerWhite, out dateBooking))
				{
					dateBooking = DateTime.MinValue;
				}
			}

			aEntry.BookingDate = dateBooking;

			// Credit wins when it is filled; the earlier check guarantees that otherwise the debit
			// column holds the value. The currency always comes from the header, not from the row.
			if (!string.IsNullOrEmpty(sValueCredit))
			{
				aEntry.Amount.Amount = ScraperUtil.ParseValue ( sValueCredit );
				aEntry.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.Credit;
			}
			else
			{
				aEntry.Amount.Amount = ScraperUtil.ParseValue ( sValueDebit );
				aEntry.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.Debit;
			}
			aEntry.Amount.Currency = m_sCurrency;

			// Exchanged amount

			if (!string.IsNullOrEmpty(sExchOut))
			{
				// Split() breaks on whitespace. Only a two-token value such as "USD 10.00" is
				// used, with the first token as currency and the second as amount, and it takes
				// the entry's credit/debit direction.
				string [ ] vsToks = sExchOut.Split ( );
				if (vsToks.Length == 2 )
				{
					aDetails.InstructedAmount.Amount = ScraperUtil.ParseValue ( vsToks [ 1 ] );
					aDetails.InstructedAmount.Currency = vsToks [ 0 ];
					aDetails.InstructedAmount.CreditDebitIndicator =
						aEntry.Amount.CreditDebitIndicator;
				}
			}

			// Get the textual information

			if ( aEntry.Amount.IsDebit )
			{
				// 'beneficiary' name => 'final' recipient: not to be confused with the account owner, who is also called 'beneficiary' (ultimately)
				string sBeneficiary = null;

				// Get the payee

				if ( ! string.IsNullOrEmpty ( sDescription ) &&
					 sDescription.StartsWith ( "An " ) )
				{
					// For debits the payee comes from a description starting with "An " or,
					// failing that, a reference starting with "To ". The prefix is cut off and the
					// source field cleared, so its text is not repeated in the remittance
					// information.
					sBeneficiary = sDescription.Substring ( 3 );
					sDescription = null;
				}
				else if ( ! string.IsNullOrEmpty ( sReference ) &&
						  sReference.StartsWith ( "To " ) )
				{
					sBeneficiary = sReference.Substring ( 3 );
					sReference = null;
				}

				// Set the payee

				aDetails.Creditor.Name = sBeneficiary;
			}

			// Build the remittance information

			sRemittanceInfo				= sDescription;
			// Null parts concatenate as empty strings, so missing fields leave blank lines. The
			// joined text is passed to ScraperUtil.Trim with a limit of 140.
			sRemittanceInfo				+= Environment.NewLine + sReference;		// Information
			sRemittanceInfo				+= Environment.NewLine + sNotes;			// Notes provided by user
			sRemittanceInfo				+= Environment.NewLine + sExchRate;			// exchange rate
			aDetails.RemittanceInformation = ScraperUtil.Trim ( sRemittanceInfo, 140 );

			// Add the statement entry

			aStmt.Entries.InsertEntry ( aEntry, true );

			// Check for new balance

			if ( dateBooking > m_tBalanceDate )
			{
				// Only a strictly later booking date replaces the stored balance, so among rows
				// sharing the latest date the first one read supplies m_sBalanceValue. Rows whose
				// date stayed MinValue never do.
				m_tBalanceDate		= dateBooking;
				m_sBalanceValue	= sBalance;
			}

			return ScraperResult.Success;
		}

		/************************************************************************/

		private string _TrimMonthName(string sDate, int nMaxLen = 3)
		{
			// Treats the text between the first and the last dot as the month. With fewer than two
			// dots nEnd is not greater than nStart, and the date is returned unchanged. Replace
			// swaps every occurrence of the untrimmed month text for the shortened one with one
			// leading space.
			int nStart = sDate.IndexOf('.');
			int nEnd = sDate.LastIndexOf('.');
			if (nEnd > nStart)
			{
				string sMonth = sDate.Substring(nStart + 1, nEnd - nStart - 1);
				string sTrimmed = sMonth.Trim();
				if (sTrimmed.Length > nMaxLen)
				{
					sTrimmed = sTrimmed.Substring(0, nMaxLen);
					sDate = sDate.Replace(sMonth, " " + sTrimmed);
				}
			}
			return sDate;
		}

		/************************************************************************/

		protected override ScraperResult ReadCsvFinish(SepaStatement aStmt)
		{
			// Nothing is left to finish here: the balance captured while reading rows stays in
			// m_sBalanceValue.
			return ScraperResult.Success;
		}

		/************************************************************************/

		private static string NAME				= Txt.Get ( "ScraperCsvRevolut_Name" );
		private static string SUFFIX			= "csv";

		/// <summary>
		/// Arguments bind by position to the Header constructor. Here the second title,
		/// "Reference", becomes the Description column, and the last, "Description", becomes the
		/// Reference column.
		/// </summary>
		private static readonly Header aHeaderEn = new Header(
			"Completed Date",
			"Reference",
			"Paid Out (",
			"Paid In (",
			"Exchange Out",
			"Exchange In",
			"Balance (",
			"Exchange Rate",
			"Category",
			"Notes",
			"Description");

		private static readonly Header aHeaderDe = new Header(
			"Abschlussdatum",
			"Beschreibung",
			"Ausgezahlt (",
			"Eingezahlt (",
			"Umtausch aus",
			"Umtausch in",
			"Kontostand (",
			"Wechselkurs",
			"Kategorie",
			"Anmerkungen",
			"Referenz");

		/// <summary>
		/// The array order decides which layout ReadCsvHeader tries first, and the matching index
		/// is kept in m_nHeaderIdx.
		/// </summary>
		private static Header[] m_aHeaders = { aHeaderDe, aHeaderEn};

		private string m_sBalanceValue;
		private DateTime m_tBalanceDate;
		private string m_sCurrency;
		private string m_sColDebitValue;
		private string m_sColCreditValue;
		private string m_sColBalance;
		/// <summary>
		/// int.MinValue marks that no header layout has been detected yet.
		/// </summary>
		private int m_nHeaderIdx = int.MinValue;
	}

	/****************************************************************************/

	internal class Header
	{
		public string BookingDate;
		public string Description;
		public string DebitValue;
		public string CreditValue;
		public string ExchangeOut;
		public string ExchangeIn;
		public string Balance;
		public string ExchangeRate;
		public string Category;
		public string Notes;
		public string Reference;

		/// <summary>
		/// Holds one language's column titles. The debit, credit and balance titles are prefixes
		/// ending in "(", which are completed with the currency code and ")".
		/// </summary>
		public Header(string sBookingDate, string sDescription, string sDebitValue, string sCreditValue, string sExchangeOut, string sExchangeIn, string sBalance, string sExchangeRate, string sCategory, string sNotes, string sReference
			)
		{
			BookingDate = sBookingDate;
			Description = sDescription;
			DebitValue = sDebitValue;
			CreditValue = sCreditValue;
			ExchangeOut = sExchangeOut;
			ExchangeIn = sExchangeIn;
			Balance = sBalance;
			ExchangeRate = sExchangeRate;
			Category = sCategory;
			Notes = sNotes;
			Reference = sReference;
		}
	}
}
