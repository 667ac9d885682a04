using System;
using Galvira.EBICS;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Panel where EBICS contact is checked and created (if successful).
	/// </summary>
	class NewEbicsFinishPanel : BankingPanelImpl
	{
		private enum IniAttempt
		{
			None		= 0,
			Successful	= 1,
			Failed		= 2
		}

		private FormActionButtonComponent	m_aIniButton;
		private FormActionButtonComponent	m_aIniLetterButton;

		private EbicsContact				m_aEbicsContact;
		private OnlineContactEbics			m_aContact;
		private OnlineInitializeScript		m_aIniScript;
		private IniAttempt					m_nIniAttempt;
		
		public NewEbicsFinishPanel(Model aModel) : base(aModel)
		{
		}

		/// <summary>
		/// Defines the panel contents.
		/// </summary>
		protected override void OnFormCreate()
		{
			AddHeader(Txt.Get("NewEbicsFinishPanel_Heading"));
			
			AddSmallText(Txt.Get("NewEbicsFinishPanel_BodyText"));

			m_aIniButton = AddActionButtonComponent();
			m_aIniButton.Style				= FormMessageStyle.Info;
			m_aIniButton.IconName			= "ActionBullet";
			m_aIniButton.PrimaryText		= Txt.Get("NewEbicsFinishPanel_IniButton");
			m_aIniButton.Click				+= IniButton_Click;

			m_aIniLetterButton = AddActionButtonComponent();
			m_aIniLetterButton.Style			= FormMessageStyle.Info;
			m_aIniLetterButton.IconName			= "ActionBullet";
			m_aIniLetterButton.PrimaryText		= Txt.Get("NewEbicsFinishPanel_IniLetterButton");
			m_aIniLetterButton.SecondaryText	= Txt.Get("NewEbicsFinishPanel_IniLetterBodyText");
			m_aIniLetterButton.Click			+= IniLetterButton_Click;
		}

		/// <summary>
		/// Sets up panel component values using the supplied object.
		/// </summary>
		protected override void OnFormFillIn(object aObject)
		{
			NewWizard	aWizard = (NewWizard)aObject;
			// Clearing the history keeps the user from going back to earlier pages once the
			// contact object is built here.
			aWizard.ClearPanelHistory();

			m_aEbicsContact = aWizard.EbicsContact;
			// A fresh contact is built on every fill-in and replaces NewContact in the wizard,
			// which drops any contact from a previous visit.
			m_aContact		= Model.Contacts.FactoryEBICS.NewContact(m_aEbicsContact);
			aWizard.NewContact = m_aContact;

			_UpdateActionButtons();
		}

		/// <summary>
		/// Callback to indicate whether the current panel component state is considered acceptable.
		/// </summary>
		protected override bool OnFormAcceptable()
		{
			// The page is accepted only once user keys exist and the last INI attempt did not
			// fail; no attempt at all is acceptable if keys already exist.
			return m_aEbicsContact != null && m_aEbicsContact.HaveUserKeys && m_nIniAttempt != IniAttempt.Failed;
		}

		/// <summary>
		/// Form wizard button (Left side)
		/// </summary>
		public override FormWizardButton FormWizardLeftButton
		{
			get
			{
				// After a successful INI the contact has been added, so the back button is removed
				// to stop the wizard returning to earlier steps.
				if (m_nIniAttempt != IniAttempt.Successful)
				{
					return base.FormWizardLeftButton;
				}
				return FormWizardButton.Null;
			}
		}

		/// <summary>
		/// Called when a button has been clicked.
		/// </summary>
		private void IniButton_Click(object sender,EventArgs e)
		{
			// A non-null script means an INI run is in progress, so repeat clicks are ignored
			// until _IniFinished clears it.
			if (m_aIniScript == null)
			{
				m_aIniScript = new OnlineInitializeScript(Model,m_aContact);
				// The script is stored before revalidating and updating the buttons so the INI
				// button is already disabled while the script runs.
				FormRevalidateComponents();
				_UpdateActionButtons();
				Banking.RunScript(m_aIniScript,this,_IniFinished);
			}
		}

		/// <summary>
		/// Called when a button has been clicked.
		/// </summary>
		private void IniLetterButton_Click(object sender,EventArgs e)
		{
			Banking.ShowIniLetter(this,m_aContact);
		}

		/// <summary>
		/// Called when the INI script is finished.
		/// </summary>
		private void _IniFinished()
		{
			// Process result

			if (m_aIniScript != null)
			{
				// The outcome is recorded and the script cleared before the contact is added, so
				// the buttons reflect the finished state.
				m_nIniAttempt = m_aIniScript.Success ? IniAttempt.Successful : IniAttempt.Failed;
				m_aIniScript = null;

				if (m_nIniAttempt == IniAttempt.Successful)
				{
					// Create contact

					NewWizard aWizard = (NewWizard)FormObject;
					// The contact is added to the model only after a successful INI.
					aWizard.AddNewContact();
				}
			}

			FormRevalidateComponents();
			_UpdateActionButtons();
		}

		/// <summary>
		/// Updates the text and icons of the action buttons depending on the state.
		/// </summary>
		private void _UpdateActionButtons()
		{
			// The first branch only covers the untouched state; when keys already exist and no
			// attempt was made, the buttons keep their previous look.
			if (m_aEbicsContact.HaveUserKeys == false && m_nIniAttempt == IniAttempt.None)
			{
				m_aIniButton.Style				= FormMessageStyle.Info;
				m_aIniButton.IconName			= "ActionBullet";
				m_aIniButton.PrimaryText		= Txt.Get("NewEbicsFinishPanel_IniButton");
				m_aIniButton.SecondaryText		= Txt.Get("NewEbicsFinishPanel_IniButtonStatusNew");
				m_aIniLetterButton.Visible		= false;
			}

			else
			{
				switch (m_nIniAttempt)
				{
					case IniAttempt.Successful:
					{
						m_aIniButton.Style				= FormMessageStyle.Success;
						m_aIniButton.IconName			= "ActionSuccess";
						m_aIniButton.PrimaryText		= Txt.Get("NewEbicsFinishPanel_IniButtonSuccess");
						m_aIniButton.SecondaryText		= Txt.Get("NewEbicsFinishPanel_IniButtonStatusSuccess");
						NewWizard aWizard				= (NewWizard)FormObject;
						// The wizard is asked to sync the new contact after it closes.
						aWizard.PostAction				= NewWizardPostAction.SyncNewContact;
						m_aIniLetterButton.Visible		= true;
						break;
					}

					case IniAttempt.Failed:
					{
						m_aIniButton.Style				= FormMessageStyle.Error;
						m_aIniButton.IconName			= "ActionFail";
						m_aIniButton.PrimaryText		= Txt.Get("NewEbicsFinishPanel_IniButtonFailed");
						m_aIniButton.SecondaryText		= Txt.Get("NewEbicsFinishPanel_IniButtonStatusFailed");
						m_aIniLetterButton.Visible		= m_aContact.CanCreateIniLetter;
						break;
					}
				}
			}

			m_aIniButton.Enabled		= m_aIniScript == null && m_nIniAttempt != IniAttempt.Successful;
			m_aIniLetterButton.Enabled	= m_aContact.CanCreateIniLetter;
		}
	}
}
