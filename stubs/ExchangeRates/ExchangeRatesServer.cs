// Stand-in for the European Central Bank's euro foreign exchange reference rates (tests only; the bank's
// server can't be called here): an HTTP server on 127.0.0.1 that answers GET Url with the rates it is
// given, written as the bank's daily XML - a gesmes envelope whose Cube of the quote date (time) holds one
// Cube a currency with its rate for one euro.
namespace Galvira.Stubs.ExchangeRates
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using System.Xml;

	//----------------------------------------------------------------------------------------
	public sealed class ExchangeRatesServer : IDisposable
	{
		private const string XMLNS_GESMES = "http://www.gesmes.org/xml/2002-08-01";
		private const string XMLNS_EUROFXREF = "http://www.ecb.int/vocabulary/2002-08-01/eurofxref";

		private readonly object m_aLock = new object();
		private readonly LoopbackHttpServer m_aServer;
		private readonly SortedDictionary<string, decimal> m_vRates = new SortedDictionary<string, decimal>(StringComparer.Ordinal);
		private DateTime m_tQuoteDate = DateTime.Today;

		/// <summary>Listens on a free port of 127.0.0.1; Url is the address of the daily rates.</summary>
		public ExchangeRatesServer()
		{
			m_aServer = new LoopbackHttpServer(_Answer);
			Url = m_aServer.BaseUrl + "/stats/eurofxref/eurofxref-daily.xml";
		}

		public string Url { get; private set; }

		/// <summary>Quotes the currencies (code, units for one euro) on the date, replacing the earlier quotes.</summary>
		public void SetRates(DateTime tQuoteDate, IDictionary<string, decimal> vRates)
		{
			lock (m_aLock)
			{
				m_tQuoteDate = tQuoteDate.Date;
				m_vRates.Clear();
				foreach (var aRate in vRates)
					m_vRates[aRate.Key] = aRate.Value;
			}
		}

		private LoopbackHttpResponse _Answer(LoopbackHttpRequest aRequest)
		{
			if (aRequest.Method != "GET" || Url != m_aServer.BaseUrl + aRequest.Path)
				return LoopbackHttpResponse.Text(404, "text/plain", "not found");

			var aSettings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, IndentChars = "\t" };
			var aBuffer = new MemoryStream();
			using (XmlWriter aXml = XmlWriter.Create(aBuffer, aSettings))
			{
				aXml.WriteStartDocument();
				aXml.WriteStartElement("gesmes", "Envelope", XMLNS_GESMES);
				aXml.WriteAttributeString("xmlns", "", null, XMLNS_EUROFXREF);
				aXml.WriteElementString("gesmes", "subject", XMLNS_GESMES, "Reference rates");
				aXml.WriteStartElement("gesmes", "Sender", XMLNS_GESMES);
				aXml.WriteElementString("gesmes", "name", XMLNS_GESMES, "European Central Bank");
				aXml.WriteEndElement();
				aXml.WriteStartElement("Cube", XMLNS_EUROFXREF);
				lock (m_aLock)
				{
					aXml.WriteStartElement("Cube", XMLNS_EUROFXREF);
					aXml.WriteAttributeString("time", m_tQuoteDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
					foreach (var aRate in m_vRates)
					{
						aXml.WriteStartElement("Cube", XMLNS_EUROFXREF);
						aXml.WriteAttributeString("currency", aRate.Key);
						aXml.WriteAttributeString("rate", aRate.Value.ToString(CultureInfo.InvariantCulture));
						aXml.WriteEndElement();
					}
					aXml.WriteEndElement();
				}
				aXml.WriteEndElement();
				aXml.WriteEndElement();
				aXml.WriteEndDocument();
			}
			return new LoopbackHttpResponse { ContentType = "text/xml", Body = aBuffer.ToArray() };
		}

		public void Dispose()
		{
			m_aServer.Dispose();
		}
	}
}
