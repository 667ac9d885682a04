/*
 * Base for the per-protocol contact edit panels. Its static helpers pick a concrete panel from the
 * contact's protocol and hand it to the form host, while the instance part supplies shared name,
 * password and sync components plus fill-in, read-out and validation for them. Subclasses call the
 * Add helpers from their own form creation, and since any of them may be skipped, each shared step
 * null-checks its component first. Read-out resets download state on the contact's accounts,
 * stores the PIN and reports a name change before firing the contacts changed event.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Linq;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	public abstract class ContactPanel : BankingPanelImpl
	{
		public static void ShowContact(IBankingFormHost aFormHost, OnlineContact aContact,
			FormMode nFormMode = FormMode.ShowModal)
		{
			if (aContact == null)
			{
				return;
			}

			// CreatePanels returns null for an unsupported protocol, and then nothing is shown;
			// one panel opens as a form, and several would open as a settings view.
			BankingPanel[] aPanels = CreatePanels(aContact, aFormHost);
			if (aPanels != null)
			{
				if (aPanels.Length == 1)
				{
					aFormHost.ShowForm(aPanels[0], aContact, nFormMode);
				}
				else if (aPanels.Length > 1)
				{
					aFormHost.ShowSettings(aPanels, Txt.Get("Payments_ContactSettingsTitle"), aContact);
				}
			}
		}


		public static BankingPanel[] CreatePanels(OnlineContact aContact, IBankingFormHost aParentBankingFormHost)
		{
			ContactPanel aPanel = null;
			switch (aContact.Protocol)
			{
				case OnlineContactProtocol.FinTS:
				{
					// A FinTS panel takes the media type from the contact, which fixes its layout
					// for the panel's lifetime.
					aPanel = new ContactFinTSPanel(aContact.Model, aContact.SecurityMediaType, aParentBankingFormHost);
					break;
				}
				case OnlineContactProtocol.PayPal:
				{
					aPanel = new ContactPayPalPanel(aContact.Model, aParentBankingFormHost);
					break;
				}
				case OnlineContactProtocol.ScreenScraping:
				{
					aPanel = new ContactScraperPanel(aContact.Model, aParentBankingFormHost);
					break;
				}
				case OnlineContactProtocol.EBICS:
				{
					// An EBICS contact must be an OnlineContactEbics, since this cast throws
					// otherwise.
					OnlineContactEbics aContactEbics = (OnlineContactEbics)aContact;
					aPanel = new ContactEbicsPanel(aContact.Model, aContactEbics.EbicsContact.SecurityMediumType, aParentBankingFormHost);
					break;
				}
				case OnlineContactProtocol.SpoolerFolder:
				{
					aPanel = new ContactSpoolerFolderPanel(aContact.Model, aParentBankingFormHost);
					break;
				}
				default:
				{
					// An unknown protocol yields null, which ShowContact treats as nothing to
					// show.
					return null;
				}
			}

			return new BankingPanel[] { aPanel };
		}


		// =================
		#region Construction

		public ContactPanel(Model aModel, IBankingFormHost aParentBankingFormHost)
			: base(aModel)
		{
			m_aParentBankingFormHost = aParentBankingFormHost;

			//--------------------------------
			FormIconName = "PrefsBanking";
		}

		#endregion // Construction

		// ===============================
		#region UI

		/// <summary>Adds a visible text field for the protocol contact name.</summary>
		protected void AddContactNameComponent()
		{
			m_aContactNameTextComp = AddTextComponent(Txt.Get("ContactPanel_ContactNameLabel"),
				FormTextInputMode.Default, FormAccessory.None);
			m_aContactNameTextComp.Mandatory = true;
		}


		/// <summary>Adds the visible text field for the contact password.</summary>
		protected void AddContactPasswordComponent()
		{
			m_aPasswordHeaderComp = AddHeader(Txt.Get("ContactPanel_PasswordHeader"));
			// Without a model password, the info text asks for one and the password box added
			// below is disabled.
			if (Model.HasPassword)
			{
				m_aPasswordInfoComp = AddStaticComponent(string.Empty, Txt.Get("ContactPanel_PasswordBodyText"));
				m_aPasswordInfoComp.IconName = "ToolSecurity";
			}
			else
			{
				m_aPasswordInfoComp = AddStaticComponent(string.Empty, Txt.Get("ContactPanel_PasswordRequired"));
				m_aPasswordInfoComp.IconName = "status_info";
			}
			AddContactPasswordTextBox();
		}


		/// <summary>Adds the visible text field for the contact password.</summary>
		protected void AddContactPasswordTextBox()
		{
			m_aPasswordComp = AddPasswordComponent(Txt.Get("ContactPanel_PasswordLabel"));
			m_aPasswordComp.Enabled = Model.HasPassword;
		}


		/// <summary>Shows or hides the contact password components.</summary>
		protected void ShowContactPasswordComponent(bool fVisible)
		{
			// Each component may be absent, so a panel that never added them can still call this.
			if (m_aPasswordHeaderComp != null)
			{
				m_aPasswordHeaderComp.Visible = fVisible;
			}
			if (m_aPasswordInfoComp != null)
			{
				m_aPasswordInfoComp.Visible = fVisible;
			}
			if (m_aPasswordComp != null)
			{
				m_aPasswordComp.Visible = fVisible;
			}
		}


		protected void AddInlineToolsHeader()
		{
		}


		/// <summary>Tool for synchronizing protocol accounts with the server.</summary>
		protected void AddSyncTool()
		{
			m_aSyncTool = AddToolbarComponent(FormButtonKind.ToolSync);				

			m_aSyncTool.Caption = Txt.Get("ContactPanel_SyncTool");

			// A click cancels the form first, discarding unsaved edits, and then syncs the contact
			// bound to the form.
			m_aSyncTool.Click += (a, e) =>
			{
				FormCancel();

				OnlineContact aContact = (OnlineContact)FormObject;
				Banking.SyncContact(m_aParentBankingFormHost, aContact, false /*fSelectNewest*/, null);
			};
		}


		protected void AddChangePasswordTool()
		{
		}
			

		protected void AddInitTool()
		{
		}


		protected void AddIniLetterTool()
		{
		}


		protected void AddExportKeysTool()
		{
		}


		// ===============================
		protected override void OnFormFillIn(object aObject)
		{
			OnlineContact aContact = (OnlineContact)aObject;

			//
			base.FormTitle = aContact.Caption;

			//
			if (m_aContactNameTextComp != null)
			{
				m_aContactNameTextComp.Text = aContact.ContactName;
			}
			if (m_aPasswordHeaderComp != null)
			{
				// The header and the password field both take the contact's PIN label.
				m_aPasswordHeaderComp.Label = aContact.PinLabel;
			}
			if (m_aPasswordComp != null)
			{
				m_aPasswordComp.Text = aContact.GetStoredPin();
				m_aPasswordComp.Label = aContact.PinLabel;
			}

			// Sync stays enabled for TanList and for any type not listed here, but KeyFile, None
			// and SmartCard contacts still in New status cannot sync.
			switch (aContact.SecurityMediaType)
			{
				case OnlineContactSecurityMediaType.TanList:
				{
					if (m_aSyncTool != null)
					{
						m_aSyncTool.Enabled = true;
					}
					break;
				}

				case OnlineContactSecurityMediaType.KeyFile:
				case OnlineContactSecurityMediaType.None:
				{
					if (m_aSyncTool != null)
					{
						// KeyFile and None contacts can sync only once they are past the
						// New status.
						m_aSyncTool.Enabled = (aContact.Status != OnlineContactStatus.New);
					}
					break;
				}

				case OnlineContactSecurityMediaType.SmartCard:
				{
					if (m_aSyncTool != null)
					{
						m_aSyncTool.Enabled = (aContact.Status != OnlineContactStatus.New);
					}
					break;
				}

				default:
				{
					if (m_aSyncTool != null)
					{
						m_aSyncTool.Enabled = true; // also for e.g. ebics, which is not in this list
					}
					break;
				}
			}
		}


		protected override void OnFormReadOut(object aObject)
		{
			OnlineContact aContact = (OnlineContact)aObject;

			//-----------------------------------------------------------
			// Reset software-local data on accts
			Acct[] aAccts = aContact.Accts;
			// Each account of the contact loses its last download date and token, so the next
			// download starts without them; the changes are batched between BeginUpdate and
			// EndUpdate.
			if (aAccts != null && aAccts.Length > 0)
			{
				Model.Accts.BeginUpdate();
				foreach (Acct aAcct in aContact.Accts)
				{
					aAcct.BeginUpdate();
					aAcct.LastDownloadDate = DateTime.MinValue;
					aAcct.LastDownloadToken = null;
					aAcct.LastDownloadDate = DateTime.MinValue;
					aAcct.EndUpdate();
				}
				Model.Accts.EndUpdate();
			}

			//-----------------------------------------------------------
			// Update from valid UI components
			if (m_aPasswordComp != null)
			{
				aContact.StorePin(m_aPasswordComp.Text);
			}

			//-----------------------------------------------------------
			if (m_aContactNameTextComp != null)
			{
				// The old name is kept so the name-change notification fires only when the name
				// actually differs.
				string sOldName = aContact.ContactName;
				aContact.ContactName = m_aContactNameTextComp.Text;
				if (sOldName != aContact.ContactName)
				{
					// Notify to online services list
					Model.Contacts.NotifyChangeContactName(aContact, sOldName);
				}
			}

			//-----------------------------------------------------------
			aContact.Model.Contacts.FireChanged(); // to make sure
		}


		protected override string OnFormValidate(object aObject)
		{
			OnlineContact aContact = (OnlineContact)aObject;

			// Default to no error
			string sError = null;

			//-----------------------------------------------------------
			if (m_aContactNameTextComp != null)
			{
				string sNewName = m_aContactNameTextComp.Text;
				// The name format is checked before the duplicate lookup, and a contact found
				// under the new name counts as a duplicate only if it is a different object, so
				// saving an unchanged name passes.
				sError = OnlineContact.CheckContactName(sNewName);
				if (sError == null)
				{
					// Duplicate check
					OnlineContact aAnother = Model.Contacts.FindContact(sNewName);
					if (aAnother != null && !ReferenceEquals(aAnother, aContact))
					{
						sError = Txt.Get("ContactPanel_ErrorDupeContact");
					}
				}
			}

			//-----------------------------------------------------------
			return sError;
		}

		#endregion // UI

		// ===============
		#region Variables

		// Dependencies
		IBankingFormHost m_aParentBankingFormHost;


		// UI
		FormTextComponent m_aContactNameTextComp;

		FormComponent m_aPasswordHeaderComp;
		FormStaticComponent m_aPasswordInfoComp;
		FormPasswordComponent m_aPasswordComp;

		FormToolbarComponent m_aSyncTool;

		#endregion // Variables
	}
}
