using System;
using System.Collections.Generic;
using System.Linq;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Stubs.ExchangeRates;
using Xunit;

namespace Galvira.Tests
{
	/// <summary>
	/// The exchange-rates script (OnlineScript.CreateExchangeRatesScript, as the banking forms run it)
	/// on a wallet the console opened, on the console's unattended docket, with the rates address
	/// setting pointed at the reference rates stand-in (stubs/ExchangeRates).
	/// </summary>
	public class ExchangeRatesTests : IDisposable
	{
		private readonly ExchangeRatesServer m_aServer = new ExchangeRatesServer();
		private readonly FinModelTestConsole m_aConsole = FinModelTestConsole.Open(FinModelTestConsole.NewFolder());

		public void Dispose()
		{
			App.Singleton.Settings.DeleteValue(ExchangeRateProviderECB.SETTING_URL);
			m_aConsole.Close();
			m_aConsole.Dispose();
			m_aServer.Dispose();
		}

		private Model Model => m_aConsole.Model;

		private OnlineScript _RunExchangeRatesScript(string sUrl)
		{
			App.Singleton.Settings.SetValue(ExchangeRateProviderECB.SETTING_URL, sUrl);
			OnlineScript aScript = OnlineScript.CreateExchangeRatesScript(Model);
			new OnlineDocketUnattended().RunScript(aScript, null);
			aScript.AwaitScript();
			return aScript;
		}

		[Fact]
		public void ExchangeRatesScriptPutsTheQuotedRatesIntoTheWallet()
		{
			m_aServer.SetRates(new DateTime(2026, 3, 13), new Dictionary<string, decimal> { { "USD", 1.0823m }, { "CHF", 0.9412m } });

			OnlineScript aScript = _RunExchangeRatesScript(m_aServer.Url);

			Assert.True(aScript.WorstDocketIcon < OnlineDocketIcon.Error);
			ExchangeRate[] vRates = Model.ExchangeRates.GetExchangeRates();
			Assert.Equal(new[] { "CHF", "USD" }, vRates.Select(r => r.TargetCurrencyCode).OrderBy(s => s).ToArray());
			Assert.Equal(1.0823m, Model.ExchangeRates.FindRate("USD").QuoteRate);
			Assert.Equal(new DateTime(2026, 3, 13), Model.ExchangeRates.FindRate("CHF").QuoteDateTime);
			Assert.Equal(100m * 0.9412m / 1.0823m, Model.ExchangeRates.Convert("USD", "CHF", 100m));
			// The send/receive run asks the provider only for the currencies that the reference rates quote
			Assert.NotEmpty(ExchangeRateProviders.FindProviders(new[] { "EUR", "USD" }));
			Assert.Empty(ExchangeRateProviders.FindProviders(new[] { "EUR", "XAU" }));
		}

		[Fact]
		public void UnreachableRatesAddressEndsInADocketError()
		{
			string sUrl = m_aServer.Url;
			m_aServer.Dispose();

			OnlineScript aScript = _RunExchangeRatesScript(sUrl);

			Assert.Equal(OnlineDocketIcon.Fatal, aScript.WorstDocketIcon);
			Assert.Empty(Model.ExchangeRates.GetExchangeRates());
		}
	}
}
