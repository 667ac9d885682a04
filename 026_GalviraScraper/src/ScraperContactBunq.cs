/*
 * Describes a bank contact that authenticates by API key, and keeps the credentials and key
 * material its sessions need between runs. OnLoad and OnSave mirror each other over the same JSON
 * property names, with keys stored as Base64 text. The internal setters call SetDirty only when a
 * value actually changes, so assigning an unchanged value triggers nothing.
 */
using System;
using System.Security.Cryptography;
using Bunq.Sdk.Security;
using Galvira.Csv;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	public class ScraperContactBunq : ScraperContact
	{
		public ScraperContactBunq() : base(ScraperBunq.SCRAPERNAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.APIKey, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement)
		{
			this.ProductName = ScraperBunq.PRODUCTNAME;
			this.LoginURL    = "https://web.bunq.com/";
			this.BankCode    = "BUNQ";
		}

		public override void OnLoad(JsonObject js)
		{
			m_sApiKey = js.GetIfNotEmpty("m_sApiKey");
			m_sInstallationToken = js.GetIfNotEmpty("m_sInstallationToken");
			
			// Key1: Client
			string sClientKey = js.GetIfNotEmpty("m_aClientRSA");
			// The entry is decoded only when it is present, so a contact saved without a key keeps
			// a null RSA field instead of failing.
			if (sClientKey != null)
			{
				// The client key is stored in PKCS#8 form including its private part, matching
				// what OnSave writes.
				m_aClientRSA = RsaKeyUtils.DecodePrivateKeyInfo(Convert.FromBase64String(sClientKey));
			}
			
			// Key2: Server
			string sServerKey = js.GetIfNotEmpty("m_aServerRSA");
			if (sServerKey != null)
			{
				// Only the public half of the server key is stored, in X.509 form.
				m_aServerRSA = RsaKeyUtils.DecodePublicKey(Convert.FromBase64String(sServerKey));
			}

			// Last Login, if any exists
			double dtLastLogin = js.GetIfNotNaN<double>("m_dtLastLogin", 0);
			if (!double.IsNaN(dtLastLogin))
			{
				m_dtLastLogin = JsonDate.SetTime(dtLastLogin);
			}
		}

		public override void OnSave(JsonObject js)
		{
			js.SetIfNotEmpty("m_sApiKey", m_sApiKey);
			js.SetIfNotEmpty("m_sInstallationToken", m_sInstallationToken);

			if (m_aClientRSA != null)
			{
				// ExportParameters(true) includes the private parameters, so OnLoad can restore
				// the full client key pair.
				byte[] sClient64 = RsaKeyUtils.PrivateKeyToPkcs8(m_aClientRSA.ExportParameters(true));
				js["m_aClientRSA"] = Convert.ToBase64String(sClient64);
			}

			if (m_aServerRSA != null)
			{
				byte[] sServer64 = RsaKeyUtils.PublicKeyToX509(m_aServerRSA.ExportParameters(false));
				js["m_aServerRSA"] = Convert.ToBase64String(sServer64);
			}

			// A DateTime that was never assigned stays at MinValue and is not written, so no
			// last-login entry appears until a login time is set.
			if (m_dtLastLogin > DateTime.MinValue)
			{
				js["m_dtLastLogin"] = JsonDate.GetTime(m_dtLastLogin);
			}
		}

		public override JsonObject Profile
		{
			get
			{
				JsonObject js = new JsonObject();
				js["AdviceText"]  = Txt.Get("ScraperContactBunq_AdviceText");
				js["APIKeyLabel"] = Txt.Get("ScraperContactBunq_APIKeyLabel");
				return js;
			}
		}

		internal string ApiKey
		{
			get { return m_sApiKey; }
			set
			{
				if (value != m_sApiKey)
				{
					m_sApiKey = value;
					SetDirty();
				}
			}
		}

		internal string InstallationToken
		{
			get { return m_sInstallationToken; }
			set
			{
				if (value != m_sInstallationToken)
				{
					m_sInstallationToken = value;
					SetDirty();
				}
			}
		}

		internal RSA ClientKey
		{
			get { return m_aClientRSA; }
			set
			{
				// RSA objects are compared by reference here, so assigning the same key object
				// again doesn't call SetDirty.
				if (value != m_aClientRSA)
				{
					m_aClientRSA = value;
					SetDirty();
				}
			}
		}

		internal RSA ServerKey
		{
			get { return m_aServerRSA; }
			set
			{
				if (value != m_aServerRSA)
				{
					m_aServerRSA = value;
					SetDirty();
				}
			}
		}

		internal DateTime LastLogin
		{
			get { return m_dtLastLogin; }
			set
			{
				if (value != m_dtLastLogin)
				{
					m_dtLastLogin = value;
					SetDirty();
				}
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionBunq();
		}

		private string m_sApiKey = null;
		private string m_sInstallationToken = null;
		private RSA m_aClientRSA;
		private RSA m_aServerRSA;
		private DateTime m_dtLastLogin;
	}
}
