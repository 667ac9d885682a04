/*
 * Registers the card scraper for one bank. It claims an account when the account's German bank
 * code equals BANKCODE, and it exposes the bank's identifiers and localized names as shared
 * constants. For each account it supplies a new contact object, which in turn creates sessions.
 */
using Galvira.FinTS;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/****************************************************************************/

	public class ScraperHanseaticBankNew : Scraper
	{
		/************************************************************************/

		internal const string BANKCODE			= "20120700";
		internal const string BIC				= "HSTBDEHHXXX";
		internal const string INTERNET			= "https://meine.hanseaticbank.de/de/register/sign-in";

		internal static readonly string NAME	= Txt.Get ( "ScraperHanseaticBankNew_Name" );
		internal static readonly string PRODUCTNAME	= Txt.Get ( "ScraperHanseaticBankNew_DisplayName" );
		internal static readonly string CARDNAME		= Txt.Get ( "ScraperHanseaticBankNew_Cardname" );

		/************************************************************************/

		public ScraperHanseaticBankNew()
			:	base ( NAME, PRODUCTNAME, "Visa", 100 )
		{
		}

		/************************************************************************/

		public override bool OnCanScrape(SepaAccount aAcct)
		{
			if ( aAcct == null )
			{
				return false;
			}

			// A null account was already rejected above, and matching is an exact string
			// comparison of the bank code.
			return ( ( aAcct.GermanBankCode == BANKCODE ) ? true : false );
		}

		/************************************************************************/

		public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
		{
			// The account argument is not consulted, so every account gets an identical new
			// contact.
			return new ScraperContactHanseaticBankNew ( );
		}

		/************************************************************************/
	}
}
