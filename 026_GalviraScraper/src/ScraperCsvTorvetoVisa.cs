using System;
using Galvira.Csv;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/// <summary>
	/// Converts a TORVETO Visa CSV export. The header block carries the card balance and its date
	/// before the column header row; data rows follow.
	/// </summary>
	public class ScraperCsvTorvetoVisa : ScraperCsvConverter
	{
		private static string NAME = Txt.Get( "ScraperCsvTorvetoVisa_Name" );
		private static string SUFFIX = "csv";

		/// <summary>
		/// Closing balance parsed from the header, kept until ReadCsvFinish adds it; stays null
		/// when the header has no usable balance.
		/// </summary>
		private SepaBalance m_aBalance = null;

		public ScraperCsvTorvetoVisa() : base( NAME, SUFFIX, null )
		{
		}

		protected override void ResetCsv()
		{
			m_aBalance = null;
		}

		/// <summary>
		/// Reads lines until a recognised column header row. "Saldo:" and "Datum:" lines may appear
		/// in any order before it; reaching end of file first fails with InvalidCsvData.
		/// </summary>
		protected override ScraperResult ReadCsvHeader( SepaStatement aStmt, CsvFile aCsvFile )
		{
			string sBalanceValue = null;
			string sBalanceDate = null;

			bool bSearching = true;
			while( bSearching )
			{
				CsvValues aCsvHeader = aCsvFile.ReadLine();
				if( aCsvHeader == null )
				{
					return new ScraperResult( ScraperResultCode.InvalidCsvData, Txt.Get( "ScraperCsvTorvetoVisa_HeaderNotFound" ), (string) null );
				}

				switch( aCsvHeader[0] )
				{
					case "Saldo:":
						sBalanceValue = ScraperUtil.Trim( aCsvHeader[1], Int32.MaxValue );
						break;

					case "Datum:":
						sBalanceDate = ScraperUtil.Trim( aCsvHeader[1], Int32.MaxValue );
						break;

					// Either header variant becomes the column header, so later rows are read by
					// these column names.
					case "Umsatz abgerechnet":
					case "Umsatz abgerechnet und nicht im Saldo enthalten":
						aCsvFile.SetHeader( aCsvHeader );
						bSearching = false;
						break;

					// Ignore empty lines and offline orders:
					case "Noch nicht abgerechnete Umsätze" :
						break;
				}
			}
			
			// Parse balance data:
			if( !String.IsNullOrEmpty( sBalanceValue ) && !String.IsNullOrEmpty( sBalanceDate ) )
			{
				// The balance is only added when both value and date were found; a malformed value
				// yields null and no balance.
				m_aBalance = _ParseBalance( sBalanceValue, sBalanceDate );
			}
			else
			{
				System.Diagnostics.Trace.WriteLine( "ScraperCsvTorvetoVisa: No balance in header!" );
			}

			return ScraperResult.Success;
		}

		/// <summary>
		/// Rows without value date, booking date or amount are skipped as success, so blank and
		/// section lines do not abort the import.
		/// </summary>
		protected override ScraperResult ReadCsvValues( SepaStatement aStmt, CsvValues aCsv )
		{
			string sValueDate = ScraperUtil.Trim( aCsv[ "Wertstellung" ], Int32.MaxValue );
			string sBookingDate = ScraperUtil.Trim( aCsv[ "Belegdatum" ], Int32.MaxValue );
			string sDescription = ScraperUtil.Trim( aCsv[ "Beschreibung" ], Int32.MaxValue );
			string sAmount = ScraperUtil.Trim( aCsv[ "Betrag (EUR)" ], Int32.MaxValue );
			// The original amount is read by position, the sixth column, not by name.
			string sOriginalAmount = ScraperUtil.Trim( aCsv[5], Int32.MaxValue );

			// Skip invalid or empty data lines:
			if( String.IsNullOrEmpty( sValueDate ) || 
				String.IsNullOrEmpty( sBookingDate ) ||
				String.IsNullOrEmpty( sAmount ) )
			{
				return ScraperResult.Success;
			}

			// Skip summary line of offline orders:
			if( System.Text.RegularExpressions.Regex.IsMatch( sDescription, "offene Ums.tze gesamt" ) )
			{
				return ScraperResult.Success;
			}

			// Parse statement entry:
		
			var aTxDetails = new SepaTransactionDetails();
			SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry( aTxDetails );

			DateTime tBookingDate = ScraperUtil.ParseDate( sBookingDate, "DMY" );
			DateTime tValueDate = ScraperUtil.ParseDate( sValueDate, "DMY" );
			decimal dAmount = ScraperUtil.ParseValue( sAmount, ScraperDecimalFormat.German );

			aEntry.BookingDate = tBookingDate;
			aEntry.ValueDate = tValueDate;
			aTxDetails.TransactionDateTime = tBookingDate;

			// In Visa transactions the amount is read from the card balance
			// (negative amount for payment, positive amount for repayment),
			// which corresponds to CDI_DBIT / CDI_CRDT, so we'll just set the
			// amount and let the CDI be calculated from the sign of the value.
			
			aEntry.Amount.SetValue( dAmount );
			aEntry.Amount.Currency = "EUR";

			aTxDetails.RemittanceInformation = ScraperUtil.Trim( sDescription, 140 );
			
			if( !String.IsNullOrEmpty( sOriginalAmount ) )
			{
				try
				{
					// The format contains both value and currency symbol: "42,69 GBP"
					if( System.Text.RegularExpressions.Regex.IsMatch( sOriginalAmount, "^[-0-9.,]+\\s[A-Z]{3}$" ) )
					{
						// For "42,69 GBP" this takes "GBP", and the value is everything before the
						// separating space: "42,69".
						string sCurrency = sOriginalAmount.Substring( sOriginalAmount.Length - 3 );
						decimal dOriginalAmount = ScraperUtil.ParseValue( sOriginalAmount.Substring( 0, sOriginalAmount.Length - 4 ), ScraperDecimalFormat.German );
						// Stored unsigned; the direction comes from the signed EUR amount of the
						// entry.
						aTxDetails.InstructedAmount.Amount = Math.Abs( dOriginalAmount );
						aTxDetails.InstructedAmount.Currency = sCurrency;
					}
				}
				catch
				{
					// ignore conversion error, fields are optional
				}
			}

			aStmt.Entries.InsertEntry( aEntry, true );

			return ScraperResult.Success;
		}

		protected override ScraperResult ReadCsvFinish( SepaStatement aStmt )
		{
			if( m_aBalance != null )
			{
				aStmt.Balances.Add( m_aBalance );
			}
			return ScraperResult.Success;
		}

		/// <summary>
		/// Expects "&lt;value&gt; &lt;currency&gt;", split on whitespace into exactly two parts,
		/// for example "-123.45 EUR" gives -123.45 and "EUR". The value is parsed in US format,
		/// unlike the German format of the rows.
		/// </summary>
		private SepaBalance _ParseBalance( string sBalanceValueAndCurrency, string sBalanceDate )
		{
			string[] aParts = sBalanceValueAndCurrency.Split( (char[]) null );

			if( aParts.Length != 2 )
			{
				System.Diagnostics.Trace.WriteLine( "ScraperCsvTorvetoVisa: Failed to split balance value!" );
				return null;
			}

			string sValueStr = ScraperUtil.Trim( aParts[0], Int32.MaxValue );
			string sCurrency = ScraperUtil.Trim( aParts[1], Int32.MaxValue );

			if( String.IsNullOrEmpty( sValueStr ) || String.IsNullOrEmpty( sCurrency ) )
			{
				System.Diagnostics.Trace.WriteLine( "ScraperCsvTorvetoVisa: Empty balance value or currency!" );
				return null;
			}

			if( sCurrency.Length != 3 )
			{
				System.Diagnostics.Trace.WriteLine( "ScraperCsvTorvetoVisa: Invalid currency code in balance!" );
				return null;
			}

			decimal dValue = ScraperUtil.ParseValue( sValueStr, ScraperDecimalFormat.US );
			DateTime tDate = ScraperUtil.ParseDate( sBalanceDate, "DMY" );

			return new SepaBalance( dValue, sCurrency, tDate, SepaBalanceType.CLBD ); // "closingBalance"
		}
	}
}
