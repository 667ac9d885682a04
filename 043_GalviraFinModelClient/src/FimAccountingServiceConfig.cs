using System;
using Galvira.Crypto;
using Galvira.Json;
using Galvira.AppBase;
using Galvira.FinModel;

/////////////////////////////////////////////////////////////////////////

namespace Galvira.FinModelClient {

	/// <summary>Contains data used to communicate with a finance model accounting server.</summary>
	public class FimAccountingServiceConfig {
		/// <summary>
		/// The PEM public key of the token signer; every API token must carry an RS256 signature
		/// that verifies against it or it is rejected.
		/// </summary>
		private const string PUBLICRSAKEY = "-----BEGIN RSA PUBLIC KEY-----\r\n" +
			"MIIBCgKCAQEAtWKzsjmZplSwIGDn++yucuNFIjqXlPzhDGZNixblr/Gu8XPZZfAT\r\n" +
			"BkaN1QA6CzYIabMv2DiSAJiLO8l45u9cGwND0Me0v8zWw92ngufz/AIqVJlQdmzA\r\n" +
			"MvRriU3fVt6RVp9oeu/zAUR6nAYAIRjFLCd3dDhOLqEV4wbVFv+BotUoVY9e1rZe\r\n" +
			"bNub9dZPpVv1iAvSNX0puC+gl3qIY5y3SFuKzH2HdFN0tKmKqR4RG23FkQ8G5vvB\r\n" +
			"NxyG7H6deKLQ1mbus0P8qih5GawgLgt82PtijUDEHTvkXakO/+L/8z+ChMDmaXLF\r\n" +
			"qz3ZPoQvSvLPg52cRKaI76ZvWxYuvy3PTwIDAQAB\r\n" +
			"-----END RSA PUBLIC KEY-----\r\n";

		/// <summary>
		/// The two token keys go to shared app settings while the enabled flag goes to local model
		/// settings, so they are read and written from different stores.
		/// </summary>
		private const string KEY_ACCOUNTING_API_TOKEN = "FimAccounting_ApiToken";
		private const string KEY_ACCOUNTING_USER_TOKEN = "FimAccounting_UserToken";
		private const string SETTING_ENABLED = "FimAccounting_Enabled";

		/// <summary>See <see cref="ApiToken"/>.</summary>
		private string m_sApiToken;
		/// <summary>See <see cref="UserToken"/>.</summary>
		private string m_sUserToken;
		/// <summary>See <see cref="Enabled"/>.</summary>
		private bool m_fEnabled;	// default false

		/// <summary>To avoid repeated JWT parsing of the token.</summary>
		private JsonJwt m_aJwtToken;

		/// <summary>Initialises a new instance.</summary>
		public FimAccountingServiceConfig() {
		}

		/// <summary>Loads the settings from app settings.</summary>
		public void LoadSettings(Model aModel) {
			// access
			IAppSettings aAppSettings = aModel.Settings;
			IAppSettings aLocalSettings = aModel.LocalModelSettings;

			m_sApiToken = aAppSettings.GetValue(KEY_ACCOUNTING_API_TOKEN);
			m_sUserToken = aAppSettings.GetValue(KEY_ACCOUNTING_USER_TOKEN);
			m_fEnabled = aLocalSettings.GetBoolValue(SETTING_ENABLED);

			// A stored token that no longer parses, verifies or is expired is dropped here, so
			// ApiToken is null whenever no parsed token backs it.
			m_aJwtToken = _ParseApiToken(m_sApiToken);
			if (m_aJwtToken == null) {
				m_sApiToken = null;
			}
		}


		/// <summary>Saves the settings to app settings.</summary>
		public void SaveSettings(Model aModel) {
			IAppSettings aAppSettings = aModel.Settings;
			IAppSettings aLocalSettings = aModel.LocalModelSettings;

			aAppSettings.SetValue(KEY_ACCOUNTING_API_TOKEN, m_sApiToken);
			aAppSettings.SetValue(KEY_ACCOUNTING_USER_TOKEN, m_sUserToken);
			aLocalSettings.SetBoolValue(SETTING_ENABLED, m_fEnabled);
		}

		/// <summary>Clears all settings.</summary>
		public void Clear() {
			ClearApiToken();
			m_sUserToken = null;
			m_fEnabled = false;
		}

		/// <summary>Gets or sets the user token.</summary>
		public string UserToken {
			get { return m_sUserToken; }
			set { m_sUserToken = value;	}
		}

		/// <summary>Gets or sets whether the accounting service is enabled.</summary>
		public bool Enabled {
			get { return m_fEnabled; }
			set { m_fEnabled = value; }
		}


		/// <summary>Gets or sets the JWT token for API access.</summary>
		public string ApiToken {
			get { return m_sApiToken; }
			// Setting the raw token always clears the parsed token, so a caller must assign
			// m_aJwtToken afterwards, as LoadApiToken does.
			private set {
				m_sApiToken = value;
				m_aJwtToken = null;
			}
		}


		/// <summary>Sets the specified API token.</summary>
		public bool LoadApiToken(string sApiToken) {
			// The token is parsed and checked before anything is stored; on failure the current
			// token stays unchanged and false is returned.
			JsonJwt aJwtToken = _ParseApiToken(sApiToken);
			if (aJwtToken != null) {
				ApiToken = sApiToken;
				m_aJwtToken = aJwtToken;
				return true;
			} else {
				return false;
			}
		}

		/// <summary>Clears the API token.</summary>
		public void ClearApiToken() {
			ApiToken = null;
		}


		/// <summary>Tells whether the config is valid.
		/// <para>It is valid if a user token is set, an API token has been loaded and the current time
		/// is within the validity range specified in the token.</para>
		///  </summary>
		public bool IsValid {
			get {
				// Expiry is checked again on each read, since a token that was valid when it was
				// loaded can expire later.
				return !string.IsNullOrEmpty(m_sUserToken) && m_aJwtToken != null && m_aJwtToken.IsNowValid();
			}
		}

		/// <summary>Gets the schema, host and path for the service endpoints.</summary>
		public string BaseUrl {
			get { return m_aJwtToken?.Subject; }
		}


		/// <summary>Gets the endpoint providing the token.</summary>
		public string Issuer {
			get { return m_aJwtToken?.Issuer; }
		}


		/// <summary>Gets the expiration time of the token.
		/// Do not use for time computing.</summary>
		public DateTime ExpiresAt {
			// DateTime.MinValue stands for "no token"; it is not a real expiry time.
			get { return (m_aJwtToken != null) ? m_aJwtToken.Expiration : DateTime.MinValue; }
		}



		/// <summary>Parses the specified API token an determines whether it is valid.</summary>
		private static JsonJwt _ParseApiToken(string sApiToken) {
			if (string.IsNullOrEmpty(sApiToken)) { return null; }

			JsonJwt aJwt = null;
			try {
				aJwt = JsonJwt.ParseToken(sApiToken);
			} catch {
				return null;
			}

			// the public key of the token signer
			CryRSA aRsa;
			aRsa = CryUtil.PemDecodeRsaPublicKey(PUBLICRSAKEY);

			if (!aJwt.VerifyRS256(aRsa)) {
				return null;
			}

			if (!aJwt.IsNowValid()) {
				return null;
			}

			// sub(ject) is a domain base-URL
			if (!Uri.TryCreate(aJwt.Subject, UriKind.Absolute, out Uri uri)) {
				return null;
			}

			// aud(ience) has to match the product
			if (aJwt.Audience != "BankingZV") {
				return null;
			}

			return aJwt;
		}
	}


}
