using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	/// <summary>
	/// The exchange rate providers that the exchange-rates script and the send/receive run ask: those
	/// of g_vProviders that the OEM settings name (ModelOEM.ExchangeRateProviders; all when it names
	/// none). The one provider is the ECB's euro reference rates (ExchangeRateProviderECB).
	/// </summary>
	public static class ExchangeRateProviders
	{
		private static readonly IExchangeRateProvider[] g_vProviders = { new ExchangeRateProviderECB() };

		public static IExchangeRateProvider[] AllProviders
		{
			get
			{
				string[] vsNames = ModelOEM.ExchangeRateProviders;
				List<IExchangeRateProvider> vProviders = new List<IExchangeRateProvider>();
				foreach (IExchangeRateProvider aProvider in g_vProviders)
				{
					if (vsNames == null || Array.IndexOf(vsNames, aProvider.Name) >= 0)
						vProviders.Add(aProvider);
				}
				return vProviders.ToArray();
			}
		}

		/// <summary>The providers that support at least one of the currencies.</summary>
		public static IExchangeRateProvider[] FindProviders(string[] vsCurrencyCodes)
		{
			List<IExchangeRateProvider> vProviders = new List<IExchangeRateProvider>();
			foreach (IExchangeRateProvider aProvider in AllProviders)
			{
				foreach (string sCurrencyCode in vsCurrencyCodes)
				{
					if (aProvider.SupportsCurrency(sCurrencyCode))
					{
						vProviders.Add(aProvider);
						break;
					}
				}
			}
			return vProviders.ToArray();
		}
	}
}
