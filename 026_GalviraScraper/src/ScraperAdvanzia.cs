/*
 * Supplies the per-site URLs, OpenID Connect realm paths, client ids, login text and locales for a
 * group of card and deposit websites, and decides which site an account belongs to. The
 * constructor passes five credit card products, keyed by six-digit issuer prefixes, and one bank
 * account product, keyed by country and bank code. OnCreateScraperContact picks a domain for an
 * account. For a card account, the first six digits of its number choose one of the card domains.
 * For other accounts, an IBAN with the deposit country and bank code chooses the deposit domain.
 * Most static getters take that domain string, test it against the same domain constants and
 * return the advanzia.com values for anything unmatched.
 */
using System;
using Galvira.Sepa;
using Galvira.Csv;
using Galvira.Json;
using Galvira.Crypto;
using Galvira.Interweb;

namespace Galvira.Scraper
{
	/**
	 * <summary>
	 * Scraper for Advanzia.
	 * </summary>
	 */
	public class ScraperAdvanzia : Galvira.Scraper.Scraper
	{
		// Attribute fields
		//
		internal static readonly string NAME			   	= Galvira.Scraper.Txt.Get("ScraperAdvanzia_Name");
		internal static readonly string PRODUCTNAME			= Galvira.Scraper.Txt.Get("ScraperAdvanzia_ProductName");
		/// <summary>
		/// The deposit product name is read from a text key and used twice: once when the product
		/// is passed in the constructor, and once when a matched contact is tagged. Both places
		/// therefore show the same text.
		/// </summary>
		internal static readonly string TAGESGELD_PRODUCTNAME = Txt.Get("ScraperContactAdvanziaTagesgeld_ProductName");

		// Constants
		//
		internal const string TAGESGELD_COUNTRYCODE = "LU";
		/// <summary>
		/// Together with TAGESGELD_COUNTRYCODE, this identifies a deposit account by its IBAN in
		/// OnCreateScraperContact. The comparison is an exact string match against
		/// SepaIBAN.BankCode.
		/// </summary>
		internal const string TAGESGELD_BANKCODE	= "344";

		/// <summary>
		/// Issuer codes are six-digit card number prefixes. _GetIssuerCode cuts exactly six
		/// characters from the account number, and the switch in OnCreateScraperContact matches
		/// that against these constants, so each must stay six digits long.
		/// </summary>
		private const string ISSUERCODE_GEBUEHRENFREI	   = "540187";
		private const string ISSUERCODE_NEW_WORLD        = "540198";
		private const string ISSUERCODE_EUROPAY          = "513143";
		private	const string ISSUERCODE_FCC_NATIONAL_BANK = "528681";
		private const string ISSUERCODE_FREE			= "524747";
		private const string ISSUERCODE_TARJETAYOU	    = "512046";
		private const string ISSUERCODE_CARTAYOU	    = "534605";

		// Domain strings
		//
		internal const string GEBUHRENFREI_DOMAIN		= "gebuhrenfrei.com";
		internal const string ADVANZIA_DOMAIN			= "advanzia.com";
		internal const string ADVANZIA_KONTO_DOMAIN		= "advanziakonto.com";
		internal const string FREE_DOMAIN				= "free.at";
		internal const string TARJETAYOU_DOMAIN		    = "tarjetayou.es";
		internal const string CARTAYOU_DOMAIN			= "cartayou.it";

		/// <summary>
		/// GetClientId returns the b2b id only in its fallback branch, which is where advanzia.com
		/// lands. Each listed consumer domain gets the plain web client id.
		/// </summary>
		internal const string ADVANZIA_CLIENT_ID		= "advanzia-web-client";
		internal const string ADVANZIA_B2B_CLIENT_ID	= "advanzia-web-b2b-client";

		// Default 
		internal const string TAGESGELD_INTERNET      = "https://mein.advanziakonto.com/";
		/// <summary>
		/// Each base ends in a slash because GetInternetUrl and GetIdUrl append the relative path
		/// directly. For example, GEBUHRENFREI_INTERNET plus GEBUHRENFREI_SELECT_CONTEXT forms a
		/// full address with exactly one slash between host and path.
		/// </summary>
		internal const string GEBUHRENFREI_INTERNET   = "https://mein.gebuhrenfrei.com/";
		internal const string ADVANZIA_INTERNET       = "https://mein.advanzia.com/";
		internal const string FREE_INTERNET			  = "https://mein.free.at/";
		internal const string TARJETAYOU_INTERNET     = "https://mi.tarjetayou.es/";
		internal const string CARTAYOU_INTERNET       = "https://my.cartayou.it/";
		/// <summary>
		/// A parallel set of "id." hosts, one per site, chosen by GetIdUrl in the same way
		/// GetInternetUrl chooses the hosts above.
		/// </summary>
		internal const string TAGESGELD_INTERNET_ID   = "https://id.advanziakonto.com/";
		internal const string GEBUHRENFREI_INTERNET_ID= "https://id.gebuhrenfrei.com/";
		internal const string ADVANZIA_INTERNET_ID    = "https://id.advanzia.com/";
		internal const string FREE_INTERNET_ID        = "https://id.free.at/";
		internal const string TARJETAYOU_INTERNET_ID  = "https://id.tarjetayou.es/";
		internal const string CARTAYOU_INTERNET_ID    = "https://id.cartayou.it/";
		/// <summary>
		/// Holds the same value as GEBUHRENFREI_INTERNET.
		/// </summary>
		internal const string DEFAULT_INTERNET        = "https://mein.gebuhrenfrei.com/";

		// URL paths
		//
		internal const string GEBUHRENFREI_SELECT_CONTEXT			 = "b2c/de/select-context";
		/// <summary>
		/// The first segment separates the b2b site from the b2c sites, and the second carries the
		/// site's locale; the deposit site uses "de-LU". GetSelectContextPath maps a domain to one
		/// of these.
		/// </summary>
		internal const string ADVANZIA_SELECT_CONTEXT			    = "b2b/de/select-context";
		internal const string FREE_SELECT_CONTEXT					= "b2c/at/select-context";
		internal const string TARJETAYOU_SELECT_CONTEXT				= "b2c/es/select-context";
		internal const string CARTAYOU_SELECT_CONTEXT				= "b2c/it/select-context";
		internal const string ADVANZIA_KONTO_SELECT_CONTEXT			= "b2c/de-LU/select-context";

		// Advanzia account
		internal const string SERVICE_AGREEMENTS   	= "api/access-control/client-api/v3/accessgroups/user-context/service-agreements?from=0&size=7";
		/// <summary>
		/// These paths are relative and take a site base in front. SERVICE_AGREEMENTS fixes paging
		/// at from=0 and size=7, so one request asks for at most seven agreements.
		/// </summary>
		internal const string USER_CONTEXT          = "api/access-control/client-api/v3/accessgroups/user-context";
		internal const string PROFILE				= "api/user-manager/client-api/v2/users/me/profile";
		internal const string USERS					= "api/user-manager/client-api/v2/users/me";
		internal const string USER_PROFILE			= "api/general-integration-service/client-api/v2/user-profile/me";
		/// <summary>
		/// The query values already contain "%20" for spaces. Encoding the whole string again would
		/// turn them into "%2520".
		/// </summary>
		internal const string PRODUCTS      		= "api/arrangement-manager/client-api/v2/productsummary/context/arrangements?privilege=view" +
													  "&businessFunction=Product%20Summary&resourceName=Product%20Summary";
		/// <summary>
		/// A composite format string: {0} is the arrangement id, {1} the offset and {2} the page
		/// size, sorted newest booking date first. For example, string.Format(TRANSACTIONS, id, 0,
		/// 50) asks for the first 50 entries and then (…, 50, 50) for the next 50.
		/// </summary>
		internal const string TRANSACTIONS  		= "api/transaction-manager/client-api/v2/transactions?arrangementsIds={0}" +
													  "&from={1}&size={2}&orderBy=bookingDate&direction=DESC";
		
		/// <summary>
		/// {0} is the account id and {1} and {2} bound the date range. The page is fixed at 24
		/// statements, newest first, starting from offset 0.
		/// </summary>
		internal const string STATEMENT     		= "api/account-statement/client-api/v2/account/statements?accountId={0}" +
													  "&dateFrom={1}&dateTo={2}&from=0&size=24&orderBy=date&direction=DESC";
		/// <summary>
		/// {0} is the identifier of the statement to download; inline=false is part of the fixed
		/// query.
		/// </summary>
		internal const string DOWNLOAD      		= "api/account-statement/client-api/v2/account/statements/download/{0}?inline=false";
		
		// Internet Banking
		internal const string CUSTOMER_PROFILE_ACCOUNTS = "api/customers/profile/v2/";

		/// <summary>
		/// These login steps are relative paths under the internet banking base: checking
		/// credentials, checking an SMS one-time password, choosing an MFA method, and asking
		/// whether app confirmation was performed.
		/// </summary>
		internal const string INTERNET_VERIFY_CREDENTIALS	 = "api/userlogin/verify-credentials";
		internal const string INTERNET_VERIFY_SMS_OTP	     = "api/userlogin/verify-otp";
		internal const string INTERNET_MFA_CHOICE			 = "api/userlogin/select-mfa";
		internal const string INTERNET_IS_APP_CONFIRMATION_PERFORMED = "api/userlogin/appconfirmation-performed";

		/// <summary>
		/// Unlike the other internet banking paths, this one has no "api/" prefix.
		/// </summary>
		internal const string INTERNET_LOGOUT				     = "Logout";

		/// <summary>
		/// Deposit account details, transactions and statements, all relative to the same base as
		/// the login steps above.
		/// </summary>
		internal const string INTERNET_ACCOUNTS				 = "api/deposit/accounts/details";
		internal const string INTERNET_TRANSACTIONS			 = "api/deposit/transactions";
		internal const string INTERNET_STATEMENTS			 = "api/deposit/statements";

		// Keycloak paths
		internal const string GEBUHRENFREI_AUTH			 = "auth/realms/advanzia-deu/protocol/openid-connect/auth";
		/// <summary>
		/// Each site has an auth, token and logout path inside one OpenID Connect realm.
		/// GetAuthPath, GetTokenPath and GetLogoutPath pick the triple by domain.
		/// </summary>
		internal const string GEBUHRENFREI_TOKEN			= "auth/realms/advanzia-deu/protocol/openid-connect/token";
		internal const string GEBUHRENFREI_LOGOUT		   = "auth/realms/advanzia-deu/protocol/openid-connect/logout";

		/// <summary>
		/// This triple uses the same realm as the GEBUHRENFREI triple, so both domains resolve to
		/// identical paths.
		/// </summary>
		internal const string ADVANZIA_AUTH				= "auth/realms/advanzia-deu/protocol/openid-connect/auth";
		internal const string ADVANZIA_TOKEN				= "auth/realms/advanzia-deu/protocol/openid-connect/token";
		internal const string ADVANZIA_LOGOUT			  = "auth/realms/advanzia-deu/protocol/openid-connect/logout";

		internal const string FREE_AUTH					= "auth/realms/advanzia-aut/protocol/openid-connect/auth";
		internal const string FREE_TOKEN				 = "auth/realms/advanzia-aut/protocol/openid-connect/token";
		internal const string FREE_LOGOUT			    = "auth/realms/advanzia-aut/protocol/openid-connect/logout";

		internal const string TARJETAYOU_AUTH			= "auth/realms/advanzia-esp/protocol/openid-connect/auth";
		internal const string TARJETAYOU_TOKEN			= "auth/realms/advanzia-esp/protocol/openid-connect/token";
		internal const string TARJETAYOU_LOGOUT			= "auth/realms/advanzia-esp/protocol/openid-connect/logout";

		internal const string CARTAYOU_AUTH				= "auth/realms/advanzia-ita/protocol/openid-connect/auth";
		internal const string CARTAYOU_TOKEN			 = "auth/realms/advanzia-ita/protocol/openid-connect/token";
		internal const string CARTAYOU_LOGOUT			= "auth/realms/advanzia-ita/protocol/openid-connect/logout";

		/// <summary>
		/// The deposit site has its own realm, separate from the country realms used by the card
		/// sites.
		/// </summary>
		internal const string ADVANZIA_KONTO_AUTH		  = "auth/realms/advanzia-deposit/protocol/openid-connect/auth";
		internal const string ADVANZIA_KONTO_TOKEN		  = "auth/realms/advanzia-deposit/protocol/openid-connect/token";
		internal const string ADVANZIA_KONTO_LOGOUT		 = "auth/realms/advanzia-deposit/protocol/openid-connect/logout";

		// Constructor
		//

		/**
		 * <summary>
		 * Construct the static object of this class.  Search engines will construct an instance of 
		 * this object to invoke its instance methods.
		 * </summary>
		 */
		public ScraperAdvanzia() : base (NAME, SCRAPERPRIORITY_NORMAL)
		{
			// The issuer prefixes passed here are the same ones the switch in
			// OnCreateScraperContact maps to domains. Adding a card product therefore means
			// extending both places.
			AddCreditCardProduct(Galvira.Scraper.Txt.Get("ScraperAdvanzia_ProductNameGold"), "Advanzia",
				GEBUHRENFREI_INTERNET, ISSUERCODE_GEBUEHRENFREI);
			// Three prefixes share one product here, and in OnCreateScraperContact they also share
			// the advanzia.com domain.
			AddCreditCardProduct(Galvira.Scraper.Txt.Get("ScraperAdvanzia_ProductName"), "Advanzia",
				ADVANZIA_INTERNET, ISSUERCODE_NEW_WORLD, ISSUERCODE_EUROPAY, ISSUERCODE_FCC_NATIONAL_BANK);
			AddCreditCardProduct(Galvira.Scraper.Txt.Get("ScraperAdvanzia_ProductNameFreeGold"), "Advanzia",
				FREE_INTERNET, ISSUERCODE_FREE);
			AddCreditCardProduct(Galvira.Scraper.Txt.Get("ScraperAdvanzia_ProductNameTarjetaGold"), "Advanzia",
				TARJETAYOU_INTERNET, ISSUERCODE_TARJETAYOU);
			AddCreditCardProduct(Galvira.Scraper.Txt.Get("ScraperAdvanzia_ProductNameCartaGold"), "Advanzia",
				CARTAYOU_INTERNET, ISSUERCODE_CARTAYOU);


			// The deposit product is keyed by country code and bank code instead of issuer
			// prefixes, matching the IBAN test in OnCreateScraperContact.
			AddBankAccountProduct(TAGESGELD_PRODUCTNAME, "Advanzia",
				TAGESGELD_INTERNET, TAGESGELD_COUNTRYCODE, TAGESGELD_BANKCODE);
		}

		#region Static Methods

		/**
		 * <summary>Returns select context path based on the domain.</summary>
		 * <param name="sDomain">Domain of the website to visit.</param>
		 */
		public static string GetSelectContextPath(string sDomain)
		{
			string sRet = null;

			// sDomain must not be null, because Equals is called on it and a null value throws
			// NullReferenceException. The same holds for every domain-based getter here except
			// GetIdentityUrl and the two getters that return a constant path.
			if (sDomain.Equals(GEBUHRENFREI_DOMAIN))
			{
				sRet = GEBUHRENFREI_SELECT_CONTEXT;
			}
			else if (sDomain.Equals(FREE_DOMAIN))
			{
				sRet = FREE_SELECT_CONTEXT;
			}
			else if (sDomain.Equals(TARJETAYOU_DOMAIN))
			{
				sRet = TARJETAYOU_SELECT_CONTEXT;
			}
			else if (sDomain.Equals(CARTAYOU_DOMAIN))
			{
				sRet = CARTAYOU_SELECT_CONTEXT;
			}
			else if (sDomain.Equals(ADVANZIA_KONTO_DOMAIN))
			{
				sRet = ADVANZIA_KONTO_SELECT_CONTEXT;
			}
			else
			{
				// advanzia.com and any unlisted domain get the b2b path.
				sRet = ADVANZIA_SELECT_CONTEXT;
			}

			return sRet;
		}

		/**
		 * <summary>Returns auth path based on the domain.</summary>
		 * <param name="sDomain">Domain the advanzia website to visit.</param>
		 */
		public static string	 GetAuthPath		(string sDomain)
		{
			string sRet = null;

			if (sDomain.Equals(GEBUHRENFREI_DOMAIN))
			{
				sRet = GEBUHRENFREI_AUTH;
			}
			else if (sDomain.Equals(FREE_DOMAIN))
			{
				sRet = FREE_AUTH;
			}
			else if (sDomain.Equals(TARJETAYOU_DOMAIN))
			{
				sRet = TARJETAYOU_AUTH;
			}
			else if (sDomain.Equals(CARTAYOU_DOMAIN))
			{
				sRet = CARTAYOU_AUTH;
			}
			else if (sDomain.Equals(ADVANZIA_KONTO_DOMAIN))
			{
				sRet = ADVANZIA_KONTO_AUTH;
			}
			else
			{
				// advanzia.com lands here, and its value is the same string as GEBUHRENFREI_AUTH.
				sRet = ADVANZIA_AUTH;
			}

			return sRet;
		}

		/**
		 * <summary>Returns token path based on the domain.</summary>
		 * <param name="sDomain">Domain the advanzia website to visit.</param>
		 */
		public static string	 GetTokenPath		(string sDomain)
		{
			string sRet = null;

			if (sDomain.Equals(GEBUHRENFREI_DOMAIN))
			{
				sRet = GEBUHRENFREI_TOKEN;
			}
			else if (sDomain.Equals(FREE_DOMAIN))
			{
				sRet = FREE_TOKEN;
			}
			else if (sDomain.Equals(TARJETAYOU_DOMAIN))
			{
				sRet = TARJETAYOU_TOKEN;
			}
			else if (sDomain.Equals(CARTAYOU_DOMAIN))
			{
				sRet = CARTAYOU_TOKEN;
			}
			else if (sDomain.Equals(ADVANZIA_KONTO_DOMAIN))
			{
				sRet = ADVANZIA_KONTO_TOKEN;
			}
			else
			{
				// Fallback for advanzia.com and unknown domains; it is the same realm as the
				// GEBUHRENFREI token path.
				sRet = ADVANZIA_TOKEN;
			}

			return sRet;
		}

		/**
		 * <summary>Returns logout path based on the domain.</summary>
		 * <param name="sDomain">Domain the advanzia website to visit.</param>
		 */
		public static string	 GetLogoutPath		(string sDomain)
		{
			string sRet = null;

			if (sDomain.Equals(GEBUHRENFREI_DOMAIN))
			{
				sRet = GEBUHRENFREI_LOGOUT;
			}
			else if (sDomain.Equals(FREE_DOMAIN))
			{
				sRet = FREE_LOGOUT;
			}
			else if (sDomain.Equals(TARJETAYOU_DOMAIN))
			{
				sRet = TARJETAYOU_LOGOUT;
			}
			else if (sDomain.Equals(CARTAYOU_DOMAIN))
			{
				sRet = CARTAYOU_LOGOUT;
			}
			else if (sDomain.Equals(ADVANZIA_KONTO_DOMAIN))
			{
				sRet = ADVANZIA_KONTO_LOGOUT;
			}
			else
			{
				// Fallback for advanzia.com and unknown domains; it is the same realm as the
				// GEBUHRENFREI logout path.
				sRet = ADVANZIA_LOGOUT;
			}

			return sRet;
		}

		/**
		 * <summary>Returns client id of the advanzia website to visit.</summary>
		 * <param name="sDomain">Domain the advanzia website to visit.</param>
		 */
		public static string	 GetClientId		(string sDomain)
		{
			string sRet = null;

			// Every listed domain, including the deposit domain, returns ADVANZIA_CLIENT_ID. Only
			// the else branch returns the b2b id.
			if (sDomain.Equals(GEBUHRENFREI_DOMAIN))
			{
				sRet = ADVANZIA_CLIENT_ID;
			}
			else if (sDomain.Equals(FREE_DOMAIN))
			{
				sRet = ADVANZIA_CLIENT_ID;
			}
			else if (sDomain.Equals(TARJETAYOU_DOMAIN))
			{
				sRet = ADVANZIA_CLIENT_ID;
			}
			else if (sDomain.Equals(CARTAYOU_DOMAIN))
			{
				sRet = ADVANZIA_CLIENT_ID;
			}
			else if (sDomain.Equals(ADVANZIA_KONTO_DOMAIN))
			{
				sRet = ADVANZIA_CLIENT_ID;
			}
			else
			{
				sRet = ADVANZIA_B2B_CLIENT_ID;
			}

			return sRet;
		}

		/**
		 * <summary>Returns language specific login Value text of the advanzia website to visit.</summary>
		 * <param name="sDomain">Domain the advanzia website to visit.</param>
		 */
		public static string	 GetLoginValue		(string sDomain)
		{
			string sRet = null;

			// The deposit domain and advanzia.com have no branch of their own and get the German
			// text from the else branch.
			if (sDomain.Equals(GEBUHRENFREI_DOMAIN))
			{
				sRet = "Anmelden";
			}
			else if (sDomain.Equals(FREE_DOMAIN))
			{
				sRet = "Anmelden";
			}
			else if (sDomain.Equals(TARJETAYOU_DOMAIN))
			{
				sRet = "Iniciar sesión";
			}
			else if (sDomain.Equals(CARTAYOU_DOMAIN))
			{
				sRet = "Accedi";
			}
			else
			{
				sRet = "Anmelden";
			}

		return sRet;
		}

		/**
		 * <summary>Returns language of the advanzia website to visit.</summary>
		 * <param name="sDomain">Domain the advanzia website to visit.</param>
		 */
		public static string	 GetUiLocales		(string sDomain)
		{
			string sRet = null;

			if (sDomain.Equals(GEBUHRENFREI_DOMAIN))
			{
				sRet = "de";
			}
			else if (sDomain.Equals(FREE_DOMAIN))
			{
				// The Austrian domain yields "at", the same segment its select-context path uses.
				// Other domains yield "de", "es" or "it".
				sRet = "at";
			}
			else if (sDomain.Equals(TARJETAYOU_DOMAIN))
			{
				sRet = "es";
			}
			else if (sDomain.Equals(CARTAYOU_DOMAIN))
			{
				sRet = "it";
			}
			else
			{
				sRet = "de";
			}

			return sRet;
		}

		/**
		 * <summary>Returns internet banking url for deposits and profile info respectively based on the domain.</summary>
		 * <param name="sDomain">Domain the advanzia website to visit.</param>
		 * <param name="sUrl">Name of the path to take.</param>
		 */
		public static string	 GetInternetUrl	    (string sDomain, string sUrl)
		{
			string sRet = null;

			if (sDomain.Equals(GEBUHRENFREI_DOMAIN))
			{
				sRet = GEBUHRENFREI_INTERNET;
			}
			else if (sDomain.Equals(FREE_DOMAIN))
			{
				sRet = FREE_INTERNET;
			}
			else if (sDomain.Equals(TARJETAYOU_DOMAIN))
			{
				sRet = TARJETAYOU_INTERNET;
			}
			else if (sDomain.Equals(CARTAYOU_DOMAIN))
			{
				sRet = CARTAYOU_INTERNET;
			}
			else if (sDomain.Equals(ADVANZIA_KONTO_DOMAIN))
			{
				// The deposit domain maps to TAGESGELD_INTERNET, whose name does not follow the
				// domain constant's name.
				sRet = TAGESGELD_INTERNET;
			}
			else
			{
				sRet = ADVANZIA_INTERNET;
			}

			// sUrl is appended unchanged. For example, FREE_DOMAIN with USERS returns
			// FREE_INTERNET followed directly by USERS.
			return sRet + sUrl;
		}

		/**
		 * <summary>Returns id url based on the domain.</summary>
		 * <param name="sDomain">Domain the advanzia website to access.</param>
		 * <param name="sUrl">Name of the path to access.</param>
		 */
		public static string	 GetIdUrl	    (string sDomain, string sUrl)
		{
			string sRet = null;

			if (sDomain.Equals(GEBUHRENFREI_DOMAIN))
			{
			sRet = GEBUHRENFREI_INTERNET_ID;
			}
			else if (sDomain.Equals(FREE_DOMAIN))
			{
			sRet = FREE_INTERNET_ID;
			}
			else if (sDomain.Equals(TARJETAYOU_DOMAIN))
			{
			sRet = TARJETAYOU_INTERNET_ID;
			}
			else if (sDomain.Equals(CARTAYOU_DOMAIN))
			{
			sRet = CARTAYOU_INTERNET_ID;
			}
			else if (sDomain.Equals(ADVANZIA_KONTO_DOMAIN))
			{
			sRet = TAGESGELD_INTERNET_ID;
			}
			else
			{
			sRet = ADVANZIA_INTERNET_ID;
			}

			// For example, TARJETAYOU_DOMAIN with "x" returns TARJETAYOU_INTERNET_ID followed by
			// "x".
			return sRet + sUrl;
		}
		/**
		 * <summary>Returns old internet banking url for deposits and profile info respectively based on the domain.</summary>
		 * <param name="sDomain">Domain the advanzia website to visit.</param>
		 * <param name="sUrl">Name of the path to take.</param>
		 */
		public static string	 GetInternetUrlOld	(string sDomain, string sUrl)
		{
			string sRet = null;

			if (sDomain.Equals(GEBUHRENFREI_DOMAIN))
			{
				// The host is built from sDomain itself rather than from a constant, so any domain
				// string produces a URL. Only the gebuhrenfrei domain gets the "retail-app-de"
				// segment; every other domain gets "retail-app-b2b-de".
				sRet = "https://mein." + sDomain + "/retail-app-de/" + sUrl;
			}
			else
			{
				
				sRet = "https://mein." + sDomain + "/retail-app-b2b-de/" + sUrl;
			}

			return sRet;
		}


		/**
		 * <summary>Returns identity url.</summary>
		 * <param name="sDomain">Domain the advanzia website to visit.</param>
		 */
		public static string	 GetIdentityUrl(string sDomain, string sUrl)
		{
			// sDomain is not read, so every domain gets the same fixed identity host followed by
			// sUrl.
			return "https://identity.omc.advanzia.com/" + sUrl;
		}

		/**
		 * <summary>Returns service agreements url based on the domain.</summary>
		 * <param name="sDomain">Domain the advanzia website to visit.</param>
		 */
		public static string	 GetServiceAgreementsUrl(string sDomain)
		{
			// Returns the same relative path for every domain; a base URL has to be put in front
			// before it can be requested.
			return SERVICE_AGREEMENTS;
		}

		/**
		 * <summary>Returns user context url based on the domain.</summary>
		 * <param name="sDomain">Domain the advanzia website to visit.</param>
		 */
		public static string	 GetUserContextUrl(string sDomain)
		{
			// Like GetServiceAgreementsUrl, this ignores sDomain and returns a relative path.
			return USER_CONTEXT;
		}

		/// <summary>
		/// Lists three of the six domains as literals; free.at, tarjetayou.es and cartayou.it are
		/// not in it.
		/// </summary>
		public static string[] ADVANZIA_DOMAINS = new string[] {"advanzia.com", "gebuhrenfrei.com","advanziakonto.com"};

		#endregion Static Methods

		#region Overriden Methods

		/**
		 * <summary>Create a ScraperContact by matching the data in a SepaAccount.</summary>
		 */
		public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
		{
			// A null account yields no contact at all, instead of an empty one.
			if (aAcct == null)
			   return null;

			// A non-null result means a card account whose number starts with at least six digits.
			string sIssuerCode = _GetIssuerCode(aAcct);

			// Non-card accounts still get a contact. Domain and product name are set only for the
			// deposit IBAN; otherwise they keep ScraperContactAdvanzia's own initial values.
			if (sIssuerCode == null)
			{
				ScraperContactAdvanzia contactRet = new ScraperContactAdvanzia();

				// IsNull is tested first, so the short-circuit skips the code comparisons for an
				// account without an IBAN. Because the constant is on the left, a null CountryCode
				// or BankCode gives false instead of throwing.
				SepaIBAN iban = aAcct.IBAN;
				if (!iban.IsNull &&
					TAGESGELD_COUNTRYCODE.Equals(iban.CountryCode) &&
					TAGESGELD_BANKCODE.Equals(iban.BankCode)
					)
				{
					contactRet.Domain = ADVANZIA_KONTO_DOMAIN;
					contactRet.ProductName = TAGESGELD_PRODUCTNAME;
				}

				return contactRet;
			}

			ScraperContactAdvanzia contactRetu = new ScraperContactAdvanzia();
			
			// A six-digit prefix that matches no case leaves the new contact's fields unset, and
			// the contact is still returned. For example, an OtherId of "540187" followed by more
			// digits gives the gebuhrenfrei domain.
			switch (sIssuerCode)
			{	
				case ISSUERCODE_GEBUEHRENFREI:
					contactRetu.Domain = GEBUHRENFREI_DOMAIN;
					contactRetu.ProductName = Txt.Get("ScraperAdvanzia_DisplayName_MasterCardGold");
					break;
				// These three prefixes fall through to the same domain and display name.
				case ISSUERCODE_NEW_WORLD:
				case ISSUERCODE_EUROPAY:
				case ISSUERCODE_FCC_NATIONAL_BANK:
					contactRetu.Domain = ADVANZIA_DOMAIN;
					contactRetu.ProductName = Txt.Get("ScraperAdvanzia_DisplayName_MasterCard");
					break;
				case ISSUERCODE_FREE:
					contactRetu.Domain = FREE_DOMAIN;
					contactRetu.ProductName = Txt.Get("ScraperAdvanzia_DisplayName_MasterCardFreeGold");
					break;
				case ISSUERCODE_TARJETAYOU:
					contactRetu.Domain = TARJETAYOU_DOMAIN;
					contactRetu.ProductName = Txt.Get("ScraperAdvanzia_DisplayName_MasterCardTarjetaGold");
					break;
				case ISSUERCODE_CARTAYOU:
					contactRetu.Domain = CARTAYOU_DOMAIN;
					contactRetu.ProductName = Txt.Get("ScraperAdvanzia_DisplayName_MasterCardCartaGold");
					break;
			}
			return contactRetu;
		}

		#endregion Overriden Methods

		#region Private Methods

		// Given a credit card account (via the OtherId number), get the issuer code.
		private static string _GetIssuerCode(SepaAccount aAcct)
		{
			// Only accounts with TypeCode "CRDC" are treated as cards; string != compares values,
			// so this is an exact match.
			if (aAcct.TypeCode != "CRDC")
			   return null;

			// The card number is read from OtherId, not from the IBAN.
			string sIssuerCode = aAcct.OtherId;
			if (string.IsNullOrEmpty(sIssuerCode))
			   return null;

			// The length test comes before Substring so that Substring cannot throw for short
			// values. Any value SepaUtil.IsNumeric rejects also yields null.
			if (sIssuerCode.Length < 6 || !SepaUtil.IsNumeric(sIssuerCode))
				return null;
			// For example, "4906381234" returns "490638", while "12345" was already rejected above
			// for being too short.
			return sIssuerCode.Substring(0, 6);
		}
	 
		#endregion Private Methods
	}
}
