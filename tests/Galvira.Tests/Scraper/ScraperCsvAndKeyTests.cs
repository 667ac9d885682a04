using System;
using System.Linq;
using System.Text;
using Galvira.Json;
using Galvira.Scraper;
using Galvira.Sepa;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace Galvira.Tests
{
	public class ScraperCsvAndKeyTests
	{
		const string N26_HEADER = "\"Booking Date\";\"Value Date\";\"Partner Name\";\"Partner Iban\";\"Type\";\"Payment Reference\";\"Account Name\";\"Amount (EUR)\";\"Original Amount\";\"Original Currency\";\"Exchange Rate\"";

		static SepaStatement _Convert(IScraperCsvConverter aConverter, string sCsv, out ScraperResult aResult)
		{
			byte[] vb = Encoding.UTF8.GetBytes(sCsv);
			SepaStatement aStmt;
			aResult = aConverter.Convert(out aStmt, vb, 0, vb.Length);
			return aStmt;
		}

		/// <summary>
		/// An N26 CSV export (semicolons, the CsvFile default the converter reads) becomes a statement: each row one entry holding its transaction
		/// details (partner as creditor or debtor by the amount's sign, reference, foreign amount).
		/// </summary>
		[Fact]
		public void N26CsvBecomesStatementEntries()
		{
			string sCsv = "Kontoauszug N26\r\n" + N26_HEADER + "\r\n"
				+ "\"2024-03-05\";\"2024-03-06\";\"Stadtwerke Musterstadt\";\"DE89370400440532013000\";\"Lastschrift\";\"Strom Maerz\";\"Hauptkonto\";\"-49.90\";\"\";\"\";\"\"\r\n"
				+ "\"2024-03-02\";\"2024-03-02\";\"Erika Mustermann\";\"\";\"Gutschrift\";\"Miete\";\"Hauptkonto\";\"1020.00\";\"1100.00\";\"USD\";\"1.08\"\r\n";

			ScraperResult aResult;
			SepaStatement aStmt = _Convert(new ScraperCsvN26(), sCsv, out aResult);
			Assert.True(aResult.IsSuccess, aResult.DisplayText);

			// entries are kept in booking date order
			Assert.Equal(new[] { new DateTime(2024, 3, 2), new DateTime(2024, 3, 5) }, aStmt.Entries.Select(e => e.BookingDate));
			SepaStatementEntry aCredit = aStmt.Entries[0], aDebit = aStmt.Entries[1];

			Assert.Equal(-49.90m, aDebit.Amount.Value);
			Assert.Equal(new DateTime(2024, 3, 6), aDebit.ValueDate);
			SepaTransactionDetails aTx = aDebit.TransactionDetails.Single();
			Assert.Equal("Stadtwerke Musterstadt", aTx.Creditor.Name);
			Assert.Equal("DE89370400440532013000", aTx.CreditorAccount.IBAN.IBAN);
			Assert.Equal("Strom Maerz", aTx.RemittanceInformation);

			Assert.Equal(1020.00m, aCredit.Amount.Value);
			aTx = aCredit.TransactionDetails.Single();
			Assert.Equal("Erika Mustermann", aTx.Debtor.Name);
			Assert.Equal(1100.00m, aTx.InstructedAmount.Amount);
			Assert.Equal("USD", aTx.InstructedAmount.Currency);
		}

		/// <summary>A file without the N26 header row is refused as invalid CSV data, without a statement.</summary>
		[Fact]
		public void N26CsvWithoutHeaderIsInvalid()
		{
			ScraperResult aResult;
			_Convert(new ScraperCsvN26(), "Datum;Betrag\r\n05.03.2024;-49,90\r\n", out aResult);
			Assert.Equal(ScraperResultCode.InvalidCsvData, aResult.Code);
		}

		/// <summary>
		/// A Barclays card CSV whose header gives a negative balance ("EUR -1.234,56") keeps the
		/// minus sign in the statement's booked balance.
		/// </summary>
		[Fact]
		public void BarclaysCsvKeepsNegativeBalance()
		{
			string sCsv = "Aktueller Saldo;EUR -1.234,56\r\n"
				+ "Kreditrahmen;EUR 2.000,00\r\n"
				+ "Buchung/ Valuta;Belegdatum;Beschreibung;Karte;Karteninhaber;Betrag(EUR)\r\n"
				+ "05.03.2024;04.03.2024;Tankstelle Musterstadt;1234;Erika Mustermann;-49,90\r\n";

			ScraperResult aResult;
			SepaStatement aStmt = _Convert(new ScraperCsvBarclays(), sCsv, out aResult);
			Assert.True(aResult.IsSuccess, aResult.DisplayText);

			SepaBalance aBooked = aStmt.Balances.Single(b => b.Type == SepaBalanceType.InterimBooked);
			Assert.Equal(-1234.56m, aBooked.Value);
			Assert.Equal("EUR", aBooked.Amount.Currency);
		}

		/// <summary>
		/// One Revolut converter reads the same export (a title line before the header row) twice:
		/// the second import finds the header again and gives the same entries.
		/// </summary>
		[Fact]
		public void RevolutCsvConvertsTheSameFileTwice()
		{
			string sCsv = "Kontoauszug Revolut\r\n"
				+ "Abschlussdatum;Beschreibung;Ausgezahlt (EUR);Eingezahlt (EUR);Umtausch aus;Umtausch in;Kontostand (EUR);Wechselkurs;Kategorie;Anmerkungen;Referenz\r\n"
				+ "05.03.2024;An Stadtwerke Musterstadt;49,90;;;;950,10;;Wohnen;;Strom Maerz\r\n";

			var aConverter = new ScraperCsvRevolut();
			for (int i = 0; i < 2; i++)
			{
				ScraperResult aResult;
				SepaStatement aStmt = _Convert(aConverter, sCsv, out aResult);
				Assert.True(aResult.IsSuccess, "import " + (i + 1) + ": " + aResult.DisplayText);
				SepaStatementEntry aEntry = aStmt.Entries.Single();
				Assert.Equal(new DateTime(2024, 3, 5), aEntry.BookingDate);
				Assert.Equal(-49.90m, aEntry.Amount.Value);
				Assert.Equal("Stadtwerke Musterstadt", aEntry.TransactionDetails[0].Creditor.Name);
			}
		}

		/// <summary>
		/// A product's BIN range, given with six digits as documented, matches a 16-digit card
		/// number by its leading digits; a full-length range still compares whole numbers.
		/// </summary>
		[Fact]
		public void CardNumberRangeMatchesBinOfFullCardNumber()
		{
			var aRanges = new ScraperCardNumberRanges("523242-523243", "5232620160001000-5232620167999999");
			Assert.True(aRanges.ContainsCard("5232421234567890"));
			Assert.True(aRanges.ContainsCard("5232620160005555"));
			Assert.False(aRanges.ContainsCard("5232441234567890"));
		}

		/// <summary>
		/// An attribute that follows a valueless one (as "checked") is still found in the tag.
		/// </summary>
		[Fact]
		public void RangeReadsAttributeAfterValuelessAttribute()
		{
			var aPage = new ScraperRange("<form action=\"/send\"><input type=\"checkbox\" checked name=\"agb\" value=\"ja\"></form>");
			Assert.Equal("ja", aPage.ScrapeInputValue("agb"));
		}

		/// <summary>
		/// An unquoted relative link keeps its slashes, and the attribute after it is still found;
		/// a closing "/" of the tag is not part of the value.
		/// </summary>
		[Fact]
		public void RangeReadsUnquotedValueWithSlashes()
		{
			var aPage = new ScraperRange("<p><a href=konto/umsaetze.html id=umsatz>Ums\u00e4tze</a><input name=agb value=ja/></p>");
			Assert.Equal("konto/umsaetze.html", aPage.ScrapeLink("umsatz"));
			Assert.Equal("umsatz", aPage.ScrapeAttribute("a", "id"));
			Assert.Equal("ja", aPage.ScrapeInputValue("agb"));
		}

		/// <summary>
		/// Scraping "b" elements does not take a "br" tag inside one for a nested "b", so each
		/// element ends at its own end tag.
		/// </summary>
		[Fact]
		public void RangeTagNameDoesNotMatchLongerTagNames()
		{
			var aPage = new ScraperRange("<p><b>Saldo<br>1.234,56 EUR</b> am <b>05.03.2024</b></p>");
			Assert.Equal(new[] { "Saldo 1.234,56 EUR", "05.03.2024" }, aPage.ScrapeAllElements("b").Select(r => r.HtmlText));
		}

		/// <summary>
		/// The bunq contact keeps its RSA keys between runs: a stored PKCS#8 client key and X.509
		/// server key are loaded and saved again unchanged, and the loaded keys still work as a pair.
		/// </summary>
		[Fact]
		public void BunqContactKeepsItsKeys()
		{
			var aGen = new RsaKeyPairGenerator();
			aGen.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
			AsymmetricCipherKeyPair aClient = aGen.GenerateKeyPair();
			AsymmetricCipherKeyPair aServer = aGen.GenerateKeyPair();
			string sClient = Convert.ToBase64String(PrivateKeyInfoFactory.CreatePrivateKeyInfo(aClient.Private).GetDerEncoded());
			string sServer = Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(aServer.Public).GetDerEncoded());

			var jsStored = new JsonObject();
			jsStored["m_sApiKey"] = "key-1";
			jsStored["m_aClientRSA"] = sClient;
			jsStored["m_aServerRSA"] = sServer;

			var aContact = new ScraperContactBunq();
			aContact.Load(jsStored);
			JsonObject jsSaved = aContact.Save();

			Assert.Equal(sClient, jsSaved.GetIfNotEmpty("m_aClientRSA"));
			Assert.Equal(sServer, jsSaved.GetIfNotEmpty("m_aServerRSA"));

			// the private key loaded from the store signs what its public half (as BouncyCastle holds it) verifies
			var aLoaded = new ScraperContactBunq();
			aLoaded.Load(jsSaved);
			var aRsa = (System.Security.Cryptography.RSACryptoServiceProvider)typeof(ScraperContactBunq)
				.GetProperty("ClientKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.GetValue(aLoaded);
			byte[] vbData = Encoding.UTF8.GetBytes("bunq request body");
			byte[] vbSig = aRsa.SignData(vbData, "SHA256");
			ISigner aVerifier = SignerUtilities.GetSigner("SHA256withRSA");
			aVerifier.Init(false, aClient.Public);
			aVerifier.BlockUpdate(vbData, 0, vbData.Length);
			Assert.True(aVerifier.VerifySignature(vbSig));
		}
	}
}
