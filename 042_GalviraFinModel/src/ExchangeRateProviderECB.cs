using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Galvira.AppBase;
using Galvira.Interweb;
using Galvira.World;

namespace Galvira.FinModel
{
	/// <summary>
	/// The euro foreign exchange reference rates as the European Central Bank publishes them each
	/// working day (an XML gesmes envelope whose Cube of the day holds one Cube a currency with its
	/// rate for one euro). The address is the app setting ExchangeRatesURL (the manifest's value
	/// when none is stored), else the bank's own. A failed download throws, and the script reports it.
	/// </summary>
	public class ExchangeRateProviderECB : IExchangeRateProvider
	{
		public const string NAME = "ECB";
		public const string SETTING_URL = "ExchangeRatesURL";

		private const string URL = "https://www.ecb.europa.eu/stats/eurofxref/eurofxref-daily.xml";
		private const string XMLNS_EUROFXREF = "http://www.ecb.int/vocabulary/2002-08-01/eurofxref";


		// IExchangeRateProvider
		//---------------------------------------------------------------------

		public string Name => NAME;

		public bool SupportsCurrency(string sCurrencyCode)
		{
			// The currencies that the reference rates quote are those the currency table marks ECB.
			WorldCurrencyInfo aCurrency = WorldInfo.FindCurrency(sCurrencyCode);
			return aCurrency != null && aCurrency.CurrencyType.HasFlag(WorldCurrencyTypes.ECB);
		}

		public ExchangeRate[] Download(OnlineScript aScript, Model aModel)
		{
			string sUrl = App.Singleton.Settings.GetValue(SETTING_URL);
			if (String.IsNullOrEmpty(sUrl))
				sUrl = URL;

			XmlDocument aXml;
			using (HttpClient aHttpClient = new HttpClient())
				aXml = aHttpClient.HttpGetXml(sUrl);

			XmlNamespaceManager aNamespaces = new XmlNamespaceManager(aXml.NameTable);
			aNamespaces.AddNamespace("e", XMLNS_EUROFXREF);
			XmlElement aDayCube = (XmlElement)aXml.SelectSingleNode("//e:Cube[@time]", aNamespaces);
			if (aDayCube == null)
				throw new XmlException(Txt.Get("ExchangeRateProviderECB_NoRates"));

			DateTime tQuoteDate = DateTime.ParseExact(aDayCube.GetAttribute("time"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
			List<ExchangeRate> vRates = new List<ExchangeRate>();
			foreach (XmlElement aCube in aDayCube.SelectNodes("e:Cube[@currency]", aNamespaces))
			{
				decimal nRate = Decimal.Parse(aCube.GetAttribute("rate"), NumberStyles.Float, CultureInfo.InvariantCulture);
				vRates.Add(new ExchangeRate(aModel, ExchangeRate.BASECURRENCY, aCube.GetAttribute("currency"), tQuoteDate, nRate));
			}
			return vRates.ToArray();
		}
	}
}
