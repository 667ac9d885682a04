/*
 * Builds the collection of every import/export provision the application offers, for the
 * capability mask passed in. Each provision object is constructed here and handed to AddSupported
 * on a collection created with that mask, so callers get one populated ImportExportCollection per
 * call. Some formats appear several times with different constructor arguments. The collection is
 * also passed to ImportExportCsiFactory partway through the list.
 */
namespace Galvira.FinModel
{
	/// <summary>
	/// Factory for all instances of the import/export provisions.
	/// </summary>
	public static class ImportExportFactory
	{
		public static ImportExportCollection CreateAll(Model aModel, ImportExportSupports nWhat)
		{
			// The mask nWhat is given to the collection rather than checked here, so every
			// provision below is constructed on each call regardless of what was asked for.
			ImportExportCollection aProvisions = new ImportExportCollection(nWhat);

			// Registered twice: once with the default constructor and once with true passed in.
			aProvisions.AddSupported(new ImportExportSupa());
			aProvisions.AddSupported(new ImportExportSupa(true));

			aProvisions.AddSupported(new ImportExportJson());
		
			aProvisions.AddSupported(new ImportExportTabCategories());

			// This is the only provision here that receives state from aModel; it is given the
			// model's settings, and aModel is otherwise unused.
			aProvisions.AddSupported(new ImportExportPDF(aModel.Settings));
			
			// One import and two export provisions of the same class, selected by the Provision
			// value passed in.
			aProvisions.AddSupported(new ImportExportCAMT(ImportExportCAMT.Provision.Import));
			aProvisions.AddSupported(new ImportExportCAMT(ImportExportCAMT.Provision.ExportCamt052v02));
			aProvisions.AddSupported(new ImportExportCAMT(ImportExportCAMT.Provision.ExportCamt052v08));
			
			aProvisions.AddSupported(new ImportExportMT940());
			aProvisions.AddSupported(new ImportExportDTAZV());
			aProvisions.AddSupported(new ImportExportSEPA());

			// The partly filled collection is passed to ImportExportCsiFactory.ReadCsiFiles,
			// between the built-in formats above and the bank-specific ones below.
			ImportExportCsiFactory.ReadCsiFiles(aProvisions);

			// de.commerzbank.csv
			aProvisions.AddSupported(new ImportExportScraper(new Galvira.Scraper.ScraperCsvCommerzbank(), "de.commerzbank.csv"));
			
			// de.ing.stmt.csv
			aProvisions.AddSupported(new ImportExportINGDiBa());
			
			// de.postbank.csv
			aProvisions.AddSupported(new ImportExportScraper(new Galvira.Scraper.ScraperCsvPostbank(), "de.postbank.csv"));

			// de.haspa.stmt.csv
			aProvisions.AddSupported(new ImportExportHaspaCsv());
			
			// de.bankofscotland.csv
			aProvisions.AddSupported(new ImportExportScraper(new Galvira.Scraper.ScraperCsvBankOfScotland(), "de.bankofscotland.csv"));
			aProvisions.AddSupported(new ImportExportKalixaCsv());

			aProvisions.AddSupported(new ImportExportMoneyBookersCsv());

			// de.vwfs.csv
			aProvisions.AddSupported(new ImportExportScraper(new Galvira.Scraper.ScraperCsvVW(), "de.vwfs.csv"));

			// com.bunq.csv
			aProvisions.AddSupported(new ImportExportScraper(new Galvira.Scraper.ScraperCsvBunq(), "com.bunq.csv"));

			// de.torveto.visa.csv
			aProvisions.AddSupported(new ImportExportScraper(new Galvira.Scraper.ScraperCsvTorvetoVisa(), "de.torveto.visa.csv"));
			
			// de.hvb.creditcard.csv
			aProvisions.AddSupported(new ImportExportHypoCreditCsv());

			aProvisions.AddSupported(new ImportExportPaybackVisa());
			
			// de.barclaycard.csv
			aProvisions.AddSupported(new ImportExportScraper(new Galvira.Scraper.ScraperCsvBarclays(), "de.barclaycard.csv"));
			
			aProvisions.AddSupported(new ImportExportPayPalCsv());

			aProvisions.AddSupported(new ImportExportQuickenQIF());
			aProvisions.AddSupported(new ImportExportMeinGeldQIF());
			
			aProvisions.AddSupported(new ImportExportStarMoney());
			aProvisions.AddSupported(new ImportExportStarMoneyMacCsv());

			// Two provisions of the same class, distinguished only by the boolean argument.
			aProvisions.AddSupported(new ImportExportTOnlineBanking(false));
			aProvisions.AddSupported(new ImportExportTOnlineBanking(true));

			aProvisions.AddSupported(new ImportExportQuickenPayees());
			
			aProvisions.AddSupported(new ImportExportMeinGeldPayees());

			aProvisions.AddSupported(new ImportExportVRNetWorldPayees());

			aProvisions.AddSupported(new ImportExportNewOutbankCsv());
			aProvisions.AddSupported(new ImportExportMoneyplex());
			aProvisions.AddSupported(new ImportExportMoneyMoneyCsv());

			// mobi.app4.icontrol.stmt.csv
			aProvisions.AddSupported(new ImportExportIControlCsv());

			// de.hvb.efin.addressdata.asc
			aProvisions.AddSupported(new ImportExportEfix());

			// de.buhl.finanzblick.stmt.csv
			aProvisions.AddSupported(new ImportExportFinanzblickCsv());
			
			// de.hvb.efin.stmt.txt
			aProvisions.AddSupported(new ImportExportHVBeFINCsv());
			
			aProvisions.AddSupported(new ImportExportMT535());
			
			aProvisions.AddSupported(new ImportExportMT536());
			
			aProvisions.AddSupported(new ImportExportMT513());
			
			aProvisions.AddSupported(new ImportExportMT515());
			
			aProvisions.AddSupported(new ImportExportMT571());
			
			// Nothing is cached, so each call builds fresh provision instances.
			return aProvisions;
		}
	}
}
