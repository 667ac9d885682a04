/*
 * Registers an OAuth2 bank contact with portfolio support and decoupled login polling, and
 * persists one set of CLI credentials: a refresh token plus three strings named D, X and Y. The
 * nested CliCredentialState holds these values immutably and converts to and from a versioned JSON
 * object through ToJson and Parse, which OnSave and OnLoad use. SetCliCredentials replaces the
 * whole state at once and ClearCliCredentials drops it. TryGetCliCredentials hands out all four
 * values or none.
 */
using System;
using Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactScalableCapital : ScraperContact
	{
		/// <summary>
		/// Parse rejects any stored state whose version differs from this value, so raising it
		/// discards previously saved credentials on the next load.
		/// </summary>
		private const int CLI_CREDENTIAL_STATE_VERSION = 1;
		private CliCredentialState m_aCliCredentialState;

		public ScraperContactScalableCapital() : base(ScraperScalableCapital.SCRAPERNAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.OAuth2, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsPortfolio | ScraperCapabilities.SupportsLoginDecoupledPolling)
		{
            this.ProductName = ScraperScalableCapital.PRODUCTNAME_GENERIC;
			this.BankCode    = "12070070";
			this.LoginURL    = "https://de.scalable.capital";
		}

		public override void OnLoad(JsonObject js)
		{
			// A missing or non-object entry becomes null through the as cast, and Parse turns that
			// into a null state.
			m_aCliCredentialState = CliCredentialState.Parse(js["m_aCliCredentialState"] as JsonObject);
		}

		public override void OnSave(JsonObject js)
		{
			if (m_aCliCredentialState != null)
			{
				js["m_aCliCredentialState"] = m_aCliCredentialState.ToJson();
			}
		}

		internal bool TryGetCliCredentials(out string sRefreshToken, out string sD, out string sX, out string sY)
		{
			// The field is read once, so all four outputs come from a single state object.
			CliCredentialState aState = m_aCliCredentialState;
			if (aState == null)
			{
				sRefreshToken = null;
				sD = null;
				sX = null;
				sY = null;
				return false;
			}
			sRefreshToken = aState.RefreshToken;
			sD = aState.D;
			sX = aState.X;
			sY = aState.Y;
			return true;
		}

		internal void SetCliCredentials(string sRefreshToken, string sD, string sX, string sY)
		{
			// All four parts are required; an incomplete set throws and keeps the previous state
			// unchanged.
			if (string.IsNullOrEmpty(sRefreshToken) || string.IsNullOrEmpty(sD) ||
				string.IsNullOrEmpty(sX) || string.IsNullOrEmpty(sY))
			{
				throw new ArgumentException("Incomplete Scalable CLI credential state.");
			}
			m_aCliCredentialState = new CliCredentialState(sRefreshToken, sD, sX, sY);
			SetDirty();
		}

		internal void ClearCliCredentials()
		{
			// Clearing an already empty state doesn't call SetDirty.
			if (m_aCliCredentialState != null)
			{
				m_aCliCredentialState = null;
				SetDirty();
			}
		}
		
		public override JsonObject Profile
		{
			get
			{
				JsonObject js = new JsonObject();
				js["AdviceText"] = Txt.Get("ScraperContactScalableCapital_AdviceText");	    
				return js;	      
			}
		}

		public override string BuildOAuthUrl(string sRedirectionEndpoint)
		{
                return "https://secure.scalable.capital/authorize";
        }

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionScalableCapital();
		}

		private sealed class CliCredentialState
		{
			internal CliCredentialState(string sRefreshToken, string sD, string sX, string sY)
			{
				RefreshToken = sRefreshToken;
				D = sD;
				X = sX;
				Y = sY;
			}

			internal string RefreshToken { get; }
			internal string D { get; }
			internal string X { get; }
			internal string Y { get; }

			internal JsonObject ToJson()
			{
				JsonObject js = new JsonObject();
				js["version"] = CLI_CREDENTIAL_STATE_VERSION;
				js["refreshToken"] = RefreshToken;
				js["dpopD"] = D;
				js["dpopX"] = X;
				js["dpopY"] = Y;
				return js;
			}

			internal static CliCredentialState Parse(JsonObject js)
			{
				// Example: a stored object with version 1 and four non-empty strings yields a
				// state, while version 2 or an empty dpopX yields null. Half-written data
				// therefore never produces a partial credential set.
				if (js == null || js.GetIfNotNaN<int>("version", 0) != CLI_CREDENTIAL_STATE_VERSION)
				{
					return null;
				}
				string sRefreshToken = js.GetIfNotEmpty("refreshToken");
				string sD = js.GetIfNotEmpty("dpopD");
				string sX = js.GetIfNotEmpty("dpopX");
				string sY = js.GetIfNotEmpty("dpopY");
				if (string.IsNullOrEmpty(sRefreshToken) || string.IsNullOrEmpty(sD) ||
					string.IsNullOrEmpty(sX) || string.IsNullOrEmpty(sY))
				{
					return null;
				}
				return new CliCredentialState(sRefreshToken, sD, sX, sY);
			}
		}
	}
}
