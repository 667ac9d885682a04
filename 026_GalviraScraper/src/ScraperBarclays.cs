/*
 * Passes a list of credit card products that all share one INTERNET login address. Each product
 * differs only in display name, group label and one or two issuer codes. OnCreateScraperContact
 * does not read the account, so this class does not tell the products apart after they are passed
 * in the constructor.
 */
using System;

using Galvira.Sepa;
using Galvira.Interweb;

namespace Galvira.Scraper
{
	/**
	 * <summary>
	 * Scraper for Barclays.
	 * </summary>
	 */
	public class ScraperBarclays : Galvira.Scraper.Scraper
	{
		#region Attribute fields

		internal static readonly string NAME = Txt.Get("ScraperBarclays_Name");

		#endregion Attribute fields

		// Constants
		//
		internal	const string BANKCODE		= "99490638";

		internal	const string INTERNET		= "https://banking.easybank.de";

		private const string ISSUERCODE		= "490638"; // Barclaycard New Visa, and unknown products

		/// <summary>
		/// Like the other codes, these values are passed to AddCreditCardProduct without change.
		/// </summary>
		private const string ISSUERCODE_GOLD_VISA = "?????1"; // Barclaycard Gold-Visa
		private const string ISSUERCODE_PLATINUM_VISA = "415423"; // Barclaycard Platinum Visa
		private const string ISSUERCODE_PLATINUM_MASTERCARD = "548081"; // Platinum Mastercard
		
		private const string ISSUERCODE_STUDENTS_VISA = "?????2"; // Barclaycard Studenten Visa
		private const string ISSUERCODE_STUDENTS_MASTERCARD = "?????3"; // Barclaycard Studenten Mastercard
		
		private const string ISSUERCODE_EUROWINGS_CLASSICVISA = "429590"; // Premium Classic Visa (Eurowings)
		private const string ISSUERCODE_EUROWINGS_PREMIUM = "490693"; // EW Premium Visa (Eurowings)
		
		private const string ISSUERCODE_UNKNOWN_MASTERCARD = "540609"; // Unknown generic Barclaycard Mastercard
		private const string ISSUERCODE_UNKNOWN_MASTERCARD2 = "542555";  // Unknown generic Barclaycard Mastercard

		// Constructor
		//

		/**
		 * <summary>Construct the static object of this class.</summary>
		 */
		public ScraperBarclays() : base (NAME, SCRAPERPRIORITY_NORMAL)
		{
			// All products use the same INTERNET address. Two products can share a group label,
			// and one product can carry several issuer codes, as the last call shows.
			AddCreditCardProduct(Txt.Get("ScraperContactBarclays_ProductName_NewVisa"), "EasyBank",
				INTERNET, ISSUERCODE);
			AddCreditCardProduct(Txt.Get("ScraperContactBarclays_ProductName_GoldVisa"), "EasyBank",
				INTERNET, ISSUERCODE_GOLD_VISA);
			AddCreditCardProduct(Txt.Get("ScraperContactBarclays_ProductName_PlatinumVisa"), "EasyBank",
				INTERNET, ISSUERCODE_PLATINUM_VISA);
			AddCreditCardProduct(Txt.Get("ScraperContactBarclays_ProductName_PlatinumMasterCard"), "EasyBank",
				INTERNET, ISSUERCODE_PLATINUM_MASTERCARD);
			
			AddCreditCardProduct(Txt.Get("ScraperContactBarclays_ProductName_StudentsVisa"), "Barclaycard",
				INTERNET, ISSUERCODE_STUDENTS_VISA);
			AddCreditCardProduct(Txt.Get("ScraperContactBarclays_ProductName_StudentsMasterCard"), "Barclaycard",
				INTERNET, ISSUERCODE_STUDENTS_MASTERCARD);
			
			AddCreditCardProduct(Txt.Get("ScraperContactBarclays_ProductName_EurowingsClassic"), "Eurowings",
				INTERNET, ISSUERCODE_EUROWINGS_CLASSICVISA);
			AddCreditCardProduct(Txt.Get("ScraperContactBarclays_ProductName_EurowingsPremium"), "Eurowings",
				INTERNET, ISSUERCODE_EUROWINGS_PREMIUM);
			
			// Both codes share a single product name and group label.
			AddCreditCardProduct(Txt.Get("ScraperContactBarclays_ProductName_MasterCard"), "Barclaycard",
			                                INTERNET, ISSUERCODE_UNKNOWN_MASTERCARD, 
			                                ISSUERCODE_UNKNOWN_MASTERCARD2);
		}

		#region Overriden Methods
		
		/**
		 * <summary>Create a ScraperContact by matching the data in a SepaAccount.</summary>
		 */
		public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
		{
			// aAcct is not read, so even a null account yields a new contact.
			return new ScraperContactBarclays();
		}

		#endregion Overriden Methods
	}
}
