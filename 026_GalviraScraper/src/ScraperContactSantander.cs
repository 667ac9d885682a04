/*
 * Registers a contact that covers bank and credit-card accounts, with user/password login,
 * documents and decoupled login polling, and keeps a login transaction value across runs. The
 * class has no access modifier, so it is internal to its assembly. OnLoad loads the value and
 * OnSave writes it only when it is non-empty. It is updated through SantanderLoginTransaction,
 * whose setter calls SetDirty only on an actual change.
 */
using Galvira.Json;

namespace Galvira.Scraper
{
	class ScraperContactSantander : ScraperContact
	{
		public ScraperContactSantander()
			: base(
				ScraperSantander.NAME,
				ScraperAccountServiceTypes.Bank | ScraperAccountServiceTypes.CreditCard,
				ScraperAuthentication.UserPassword,
				ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments | ScraperCapabilities.SupportsLoginDecoupledPolling
			)
		{
			this.ProductName = ScraperSantander.PRODUCTNAME;
			this.BankCode = "31010833";
			this.LoginURL = "https://meine.santander.de/olb";
		}

		public override void OnLoad(JsonObject js)
		{
			m_sSantanderLoginTransaction = js.GetIfNotEmpty("m_sSantanderLoginTransaction");
		}

		public override void OnSave(JsonObject js)
		{
			// A null or empty transaction value writes no entry at all.
			js.SetIfNotEmpty("m_sSantanderLoginTransaction", m_sSantanderLoginTransaction);
		}

		public override JsonObject Profile
		{
			get
			{
				JsonObject js = new JsonObject();
				js["UserIDLabel"] = Txt.Get("ScraperContactSantander_UserIDLabel");
				js["PasswordLabel"] = Txt.Get("ScraperContactSantander_PasswordLabel");
				return js;
			}
		}

		public string SantanderLoginTransaction
		{
			get { return m_sSantanderLoginTransaction; }
			set
			{
				if (value != m_sSantanderLoginTransaction)
				{
					m_sSantanderLoginTransaction = value;
					SetDirty();
				}
			}
		}
		
		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionSantander();
		}

		private string m_sSantanderLoginTransaction;
	}
}
