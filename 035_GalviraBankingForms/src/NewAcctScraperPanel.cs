/*
 * Wizard page that sets up a scraper-based contact for a new account. OnFormFillIn builds the
 * scraper contact from the wizard's new account and labels the form from that contact's profile.
 * OnFormReadOut relies on the stored contact: it reads the single text field as a user name or an
 * API key, depending on the authentication kind, and hands the new contact to the wizard for
 * syncing.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Json;
using Galvira.Scraper;
using Galvira.AppBase;

namespace Galvira.BankingForms
{
	internal sealed class NewAcctScraperPanel : BankingPanelImpl
	{

		/// <summary>
		/// Set in OnFormFillIn and read in OnFormReadOut, so fill-in must run first.
		/// </summary>
		private IScraperContact m_aScraperContact;

		private FormComponent m_aHeadingComp;
		private FormComponent m_aAdviceComp;
		/// <summary>
		/// One field serves as either the user ID or the API key; only its label and how its text
		/// is read change with the authentication kind.
		/// </summary>
		private FormTextComponent m_aUsernameTextComp;


		public NewAcctScraperPanel(Model aModel):
			base(aModel)
		{}

		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("NewAcctScraperPanel_FormTitle");

			m_aHeadingComp = AddHeader(string.Empty);
			m_aAdviceComp = AddSmallText(string.Empty);
			m_aUsernameTextComp = AddTextComponent(Txt.Get("NewAcctScraperPanel_UsernameLabel"));
			m_aUsernameTextComp.Mandatory = true;
		}

		protected override void OnFormFillIn(object aObject)
		{
			NewAcctWizard aWizard = (NewAcctWizard)aObject;

			JsonObject aAcctProfile = OnlineContactScraper.ConvertAcct(aWizard.NewAcct);

			// A null contact leaves the default labels, and OnFormReadOut then creates no contact.
			m_aScraperContact = aWizard.ScraperInfo.Scraper.CreateContact(aAcctProfile);

			if (m_aScraperContact != null)
			{
				m_aHeadingComp.Label = m_aScraperContact.ScraperName;
				JsonObject aProfile = m_aScraperContact.Profile;

				if (aProfile != null)
				{
					m_aAdviceComp.Label = (string)aProfile["AdviceText"];

					// Any authentication kind not listed here leaves the field visible with the
					// username label set in OnFormCreate.
					switch (m_aScraperContact.Authentication)
					{
						case ScraperAuthentication.UserPassword:
							m_aUsernameTextComp.Label = (string)aProfile["UserIDLabel"];
							break;

						case ScraperAuthentication.APIKey:
							m_aUsernameTextComp.Label = (string)aProfile["APIKeyLabel"];
							break;

						case ScraperAuthentication.None:
							m_aUsernameTextComp.Visible = false;
							break;
					}
				}
			}
		}

		protected override void OnFormReadOut(Object aObject)
		{
			NewWizard aWizard = (NewWizard)aObject;

			string sUserName = null;
			string sAPIKey = null;

			if (m_aScraperContact == null)
			{
				return;
			}

			// For None, both values stay null. The contact is still created and its API key is set
			// to null.
			switch (m_aScraperContact.Authentication)
			{
				case ScraperAuthentication.UserPassword:
					sUserName = m_aUsernameTextComp.Text;
					break;

				case ScraperAuthentication.APIKey:
					sAPIKey = m_aUsernameTextComp.Text;
					break;
			}

			OnlineContactScraper aScraperContact = aWizard.CreateScraperContact(m_aScraperContact, sUserName);
			aScraperContact.APIKey = sAPIKey;

			aWizard.NewContact = aScraperContact;
			aWizard.PostAction = NewWizardPostAction.SyncNewContact;
		}
	}
}
