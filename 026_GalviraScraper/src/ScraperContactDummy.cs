/*
 * Registers a test-system bank contact that can also make payments, and carries an optional
 * starting account into each session it creates. In memory the account is a SepaAccount. OnSave
 * and OnLoad convert it to and from JSON through ScraperJson.ConvertAccount, and both skip the
 * entry when there is no account.
 */
using Galvira.Sepa;
using Galvira.Json;
using Galvira.Csv;

namespace Galvira.Scraper
{
	public class ScraperContactDummy : ScraperContact
	{
		public ScraperContactDummy() : base(ScraperDummy.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsPayments | ScraperCapabilities.IsTestSystem)
		{
			this.ProductName = ScraperDummy.DISPLAYNAME;
		}

		public override void OnLoad(JsonObject js)
		{
			// A missing m_aInitAcct entry leaves the current account untouched rather than
			// clearing it.
			if (js.HasOwnProperty("m_aInitAcct"))
			{
				m_aInitAcct = ScraperJson.ConvertAccount((JsonObject)js["m_aInitAcct"]);
			}
		}

		public override void OnSave(JsonObject js)
		{
			if (m_aInitAcct != null)
			{
				js["m_aInitAcct"] = ScraperJson.ConvertAccount(m_aInitAcct);
			}
		}

		public override JsonObject Profile
		{
			get
			{
				JsonObject js = new JsonObject();
				js["AdviceText"] = Txt.Get("ScraperContactDummy_AdviceText");
				js["UserIDLabel"] = Txt.Get("ScraperContactDummy_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactDummy_PasswordLabel");

				return js;
			}
		}

		public SepaAccount InitAcct
		{
			get { return m_aInitAcct; }
			set { m_aInitAcct = value; }
		}
		
		public override ScraperSession OnCreateSession()
		{
			// Each session receives the same SepaAccount reference, so a contact without an
			// account hands the session null.
			return new ScraperSessionDummy { InitAcct = m_aInitAcct };
		}

		private SepaAccount m_aInitAcct;
	}
}
