/*
 * Describes the card login for the bank's new portal, which authenticates with user ID and
 * password and supports balances and statements. The constructor copies the bank code, card
 * product name and login address from the scraper class constants. Profile supplies localized
 * field labels, and OnCreateSession hands out a fresh session object that performs the actual
 * login.
 */
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/****************************************************************************/

	public class ScraperContactHanseaticBankNew : ScraperContact
	{
		/************************************************************************/

		public ScraperContactHanseaticBankNew()
			:	base ( ScraperHanseaticBankNew.NAME,
						ScraperAccountServiceTypes.CreditCard,
						ScraperAuthentication.UserPassword,
						ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement )
		{
			BankCode = ScraperHanseaticBankNew.BANKCODE;
			ProductName = ScraperHanseaticBankNew.CARDNAME;
			LoginURL = ScraperHanseaticBankNew.INTERNET;
		}

		/************************************************************************/

		public override JsonObject Profile
		{
			get
			{
				JsonObject js = new JsonObject ( );
				// A new JsonObject is built on every read, so a caller may change the returned
				// labels without affecting later reads.
				js [ "UserIDLabel" ] = Txt.Get ( "ScraperContactHanseaticBankNew_UserIDLabel" );
				js [ "PasswordLabel" ] = Txt.Get ( "ScraperContactHanseaticBankNew_PasswordLabel" );
				return js;
			}
		}

		/************************************************************************/

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionHanseaticBankNew ( );
		}

		/************************************************************************/
	}

	/****************************************************************************/
}
