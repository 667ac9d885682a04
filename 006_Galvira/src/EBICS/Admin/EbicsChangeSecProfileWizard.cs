using System;
using System.Drawing;
using System.Windows.Forms;
using Galvira.Util;
using Galvira.Windows.Forms;


namespace Galvira.EBICS.Admin
{
	#region Wizard Form

	/// <summary>
	/// This class provides a step-by-step wizard to change the security profile of a user.
	/// </summary>
	internal class EbicsChangeSecProfileWizardForm : WizardForm
	{
		/// <summary>
		/// An enumeration of panel numbers.
		/// </summary>
		internal enum EbicsWizardPanelNumbers
		{
			/// <summary>
			/// None.
			/// </summary>
			None,

			/// <summary>
			/// The welcome page of the wizard.
			/// </summary>
			Start,

			/// <summary>
			/// The key file page of the wizard.
			/// </summary>
			ChangeSecProfileKeyFile,

			/// <summary>
			/// The key file password page of the wizard.
			/// </summary>
			ChangeSecProfileKeyFilePassword,

			/// <summary>
			/// The Host Info page of the wizard.
			/// </summary>
			ChangeSecProfileHostInfo,

			/// <summary>
			/// The User Info page of the wizard.
			/// </summary>
			ChangeSecProfileUserInfo,

			/// <summary>
			/// The Version Info page of the wizard.
			/// </summary>
			ChangeSecProfileVersionInfo,

			/// <summary>
			/// The Change User Keys page of the wizard.
			/// </summary>
			ChangeSecProfileChangeUserKeys,

			/// <summary>
			/// The Init Bank Keys page of the wizard.
			/// </summary>
			ChangeSecProfileInitBankKeys,

			/// <summary>
			/// The Finish page of the wizard.
			/// </summary>
			Finish,
		}


		/// <summary>
		/// Initializes a new instance of <see cref="EbicsChangeSecProfileWizardForm"/>.
		/// </summary>
		/// <param name="aCaptionIcon">The icon to display in the caption of the wizard.</param>
		/// <param name="sCaptionText">The text to display in the caption of the wizard.</param>
		public EbicsChangeSecProfileWizardForm(Icon aCaptionIcon, string sCaptionText) : 
			base(sCaptionText)
		{
			// The caption icon comes from the caller; this form doesn't load it from resources.
			Icon = aCaptionIcon;
		}


		/// <summary>
		/// Gets the panel number of the next panel to enter.
		/// </summary>
		/// <param name="nPanelNumber">The panel number of the current panel.</param>
		/// <returns>the number of the next panel to enter.</returns>
		protected override int OnGetNextPanelNumber(int nPanelNumber)
		{
			// Context must be an EbicsWizard; any other type throws InvalidCastException.
			EbicsWizard aWizard = (EbicsWizard)Context;
			EbicsWizardPanelNumbers nNext = EbicsWizardPanelNumbers.None;

			switch ((EbicsWizardPanelNumbers)nPanelNumber)
			{
				// Start has no linear successor; its links call SwitchToPanel directly, so None
				// disables plain Next here.
				case EbicsWizardPanelNumbers.Start:
					nNext = EbicsWizardPanelNumbers.None;
					break;

				case EbicsWizardPanelNumbers.ChangeSecProfileKeyFile:
					nNext = EbicsWizardPanelNumbers.ChangeSecProfileKeyFilePassword;
					break;

				// The host and user info panels are skipped; after the password comes the version
				// info.
				case EbicsWizardPanelNumbers.ChangeSecProfileKeyFilePassword:
					nNext = EbicsWizardPanelNumbers.ChangeSecProfileVersionInfo;
					break;

				case EbicsWizardPanelNumbers.ChangeSecProfileVersionInfo:
					nNext = EbicsWizardPanelNumbers.ChangeSecProfileChangeUserKeys;
					break;

				case EbicsWizardPanelNumbers.ChangeSecProfileChangeUserKeys:
					nNext = EbicsWizardPanelNumbers.ChangeSecProfileInitBankKeys;
					break;

				case EbicsWizardPanelNumbers.ChangeSecProfileInitBankKeys:
					nNext = EbicsWizardPanelNumbers.Finish;
					break;

				case EbicsWizardPanelNumbers.Finish:
					nNext = EbicsWizardPanelNumbers.None;
					break;
			}
			return (int)nNext;
		}


		/// <summary>
		/// Creates a wizard panel.
		/// </summary>
		/// <param name="nPanelNumber">The number of the panel to create.</param>
		/// <returns>The <see cref="WizardPanel"/> instance that was created.</returns>
		protected override WizardPanel OnCreateWizardPanel(int nPanelNumber)
		{
			WizardPanel aWizardPanel = null;

			// Each panel gets a new instance; the wizard is expected to request each number only
			// when it needs the panel.
			switch ((EbicsWizardPanelNumbers)nPanelNumber)
			{
				case EbicsWizardPanelNumbers.Start:
					aWizardPanel = new EbicsChangeSecProfileWizardStart();
					break;

				case EbicsWizardPanelNumbers.ChangeSecProfileKeyFile:
					aWizardPanel = new EbicsChangeSecProfileWizardKeyFile();
					break;

				case EbicsWizardPanelNumbers.ChangeSecProfileKeyFilePassword:
					aWizardPanel = new EbicsWizardKeyFilePassword();
					break;

				case EbicsWizardPanelNumbers.ChangeSecProfileVersionInfo:
					aWizardPanel = new EbicsWizardVersionInfo();
					break;

				case EbicsWizardPanelNumbers.ChangeSecProfileChangeUserKeys:
					aWizardPanel = new EbicsChangeSecProfileWizardChangeUserKeys();
					break;

				case EbicsWizardPanelNumbers.ChangeSecProfileInitBankKeys:
					aWizardPanel = new EbicsWizardInitBankKeys();
					break;

				case EbicsWizardPanelNumbers.Finish:
					aWizardPanel = new EbicsChangeSecProfileWizardFinish();
					break;

				// Panels with no class here, such as HostInfo and UserInfo, produce null.
				default:
					return null;
			}
			return aWizardPanel;
		}
	}

	#endregion


	#region Wizard Panels


	/// <summary>
	/// This class encapsulates the Key File wizard panel.
	/// </summary>
	internal class EbicsChangeSecProfileWizardKeyFile : WizardPanel
	{
		#region Fields

		private TextBox m_aKeyFileTextBox;
		
		#endregion


		#region Public Methods

		/// <summary>
		/// Initializes a new instance of <see cref="EbicsChangeSecProfileWizardKeyFile"/>.
		/// </summary>
		public EbicsChangeSecProfileWizardKeyFile() :
			base(Txt.Get("EbicsChangeSecProfileWizardKeyFile_Heading"),
				Txt.Get("EbicsChangeSecProfileWizardKeyFile_Info"))
		{
			m_aKeyFileTextBox = new TextBox();

			AddHeading(Txt.Get("EbicsChangeSecProfileWizardKeyFile_FileNameLabel"), 32);

			m_aKeyFileTextBox.Font = Theme.ControlFont;
			m_aKeyFileTextBox.ForeColor = Theme.ControlForeColor;
			// 260 characters matches the classic Windows MAX_PATH limit.
			m_aKeyFileTextBox.MaxLength = 260;
			m_aKeyFileTextBox.KeyPress += KeyFileTextBox_KeyPress;
			m_aKeyFileTextBox.TextChanged += KeyFileTextBox_TextChanged;
			AddControl(m_aKeyFileTextBox, 32, 24);

			AddSpace(8);

			// ToBitmap dereferences the loaded icon, so a missing bullet resource throws here
			// during construction.
			AddCommandLink((Image)Resources.LoadIcon("Galvira.Admin.Bullet.ico", 24, 24).ToBitmap(),
				Txt.Get("EbicsChangeSecProfileWizardKeyFile_CreateKeyFileHeading"),
				Txt.Get("EbicsChangeSecProfileWizardKeyFile_CreateKeyFileBodyText"),
				CreateKeyFile_Click);

			// Typed entry is disabled; the file name arrives from the wizard context or the
			// create-key-file dialog.
			m_aKeyFileTextBox.Enabled = false;
		}


		/// <summary>
		/// Called just before the new panel shown.
		/// </summary>
		/// <param name="aContext">The context that is associated with the wizard.</param>
		protected internal override void OnPanelEnter(object aContext)
		{
			EbicsWizard aWizard = (EbicsWizard)aContext;

			// The stored security medium ID is shown as the file name, and an existing value
			// passes the Next check straight away.
			m_aKeyFileTextBox.Text = aWizard.Contact.SecurityMediumID;
		}


		/// <summary>
		/// Called when the panel has been activated.
		/// </summary>
		/// <param name="aContext">The context that is associated with the wizard.</param>
		protected internal override void OnPanelActivate(object aContext)
		{
			EbicsWizard aWizard = (EbicsWizard)aContext;

			// The context is reset each time this panel is activated, so returning here discards
			// state collected in later steps.
			aWizard.ResetContext();

			_UpdateNextButton();

			m_aKeyFileTextBox.SelectAll();
			m_aKeyFileTextBox.Select();
		}


		/// <summary>
		/// Called when the Next button is clicked.
		/// </summary>
		/// <param name="aContext">The context that is associated with the wizard.</param>
		/// <returns>True if the wizard should go to the next panel, false if it should stay on the current panel.</returns>
		protected internal override bool OnPanelNext(object aContext)
		{
			EbicsWizard aWizard = (EbicsWizard)aContext;
			string sKeyFileName = m_aKeyFileTextBox.Text.Trim();

			// This repeats the check behind NextEnabled, because Next can also be reached by
			// pressing Enter.
			if (sKeyFileName == string.Empty)
			{
				Txt.ShowInfo("EbicsChangeSecProfileWizardKeyFile_FileNameRequired");

				m_aKeyFileTextBox.Select();
				return false;
			}

			// The false argument is also passed to BrowseForKeyFile by the browse handler, which
			// lets an existing file be chosen rather than a new one be created.
			bool bCanGoNext = aWizard.SelectKeyFile(sKeyFileName, false);

			if (!bCanGoNext)
			{
				m_aKeyFileTextBox.SelectAll();
				m_aKeyFileTextBox.Select();
			}
			return bCanGoNext;
		}

		#endregion


		#region Event Handlers

		private void KeyFileTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter advances the wizard; marking it handled stops the default beep in a
			// single-line box.
			if (e.KeyChar == '\r')
			{
				Wizard.Next();
				e.Handled = true;
			}
		}

		private void KeyFileTextBox_TextChanged(object sender, EventArgs e)
		{
			_UpdateNextButton();
		}

		private void KeyFileBrowseButton_Click(object sender, EventArgs e) 
		{
			// Null means the dialog was cancelled, and the current text is kept.
			string sNewFileName = EbicsAdmin.BrowseForKeyFile(Wizard.Text, 
				m_aKeyFileTextBox.Text.Trim(), false);

			if (sNewFileName != null)
			{
				m_aKeyFileTextBox.Text = sNewFileName;
				m_aKeyFileTextBox.SelectAll();
				m_aKeyFileTextBox.Select();
			}
		}

		private void CreateKeyFile_Click(object sender, EventArgs e)
		{
			// True requests a new key file to be created.
			string sNewFileName = EbicsAdmin.BrowseForKeyFile(Wizard.Text, 
				m_aKeyFileTextBox.Text.Trim(), true);

			if (sNewFileName != null)
			{
				m_aKeyFileTextBox.Text = sNewFileName;
			}

			// The text is reselected even after a cancel, so focus returns to the box.
			m_aKeyFileTextBox.SelectAll();
			m_aKeyFileTextBox.Select();
		}

		#endregion


		#region Private Methods

		private void _UpdateNextButton()
		{
			// Whitespace alone counts as empty, which keeps the button in line with the check in
			// OnPanelNext.
			Wizard.NextEnabled = (m_aKeyFileTextBox.Text.Trim() != string.Empty);
		}

		#endregion
	}


	/// <summary>
	/// This class encapsulates the Change User Keys wizard panel.
	/// </summary>
	internal class EbicsChangeSecProfileWizardChangeUserKeys : WizardPanel
	{
		#region Fields

		Image m_aBulletImage;
		Image m_aCheckImage;
		PictureBox m_aSendUserKeysPictureBox;
		LinkLabel m_aSendUserKeysHeadingLabel;
		Label m_aSendUserKeysBodyTextLabel;
		Image m_aWarningBulletImage;
		string m_sSendUserKeysResult;

		#endregion


		#region Public Methods

		/// <summary>
		/// Initializes a new instance of <see cref="EbicsChangeSecProfileWizardChangeUserKeys"/>.
		/// </summary>
		public EbicsChangeSecProfileWizardChangeUserKeys() :
			base(Txt.Get("EbicsChangeSecProfileWizardChangeUserKeys_Heading"),
				Txt.Get("EbicsChangeSecProfileWizardChangeUserKeys_Info"))
		{
			m_aBulletImage = Resources.LoadIcon("Galvira.Admin.Bullet.ico", 24, 24).ToBitmap();
			m_aCheckImage = Resources.LoadIcon("Galvira.Admin.Success.ico", 24, 24).ToBitmap();

			AddCommandLink(m_aBulletImage,
				Txt.Get("EbicsChangeSecProfileWizardChangeUserKeys_SendUserKeysHeading"),
				Txt.Get("EbicsChangeSecProfileWizardChangeUserKeys_SendUserKeysBodyText"),
				SendUserKeys_Click, out m_aSendUserKeysPictureBox, out m_aSendUserKeysHeadingLabel,
				out m_aSendUserKeysBodyTextLabel);

			m_aWarningBulletImage = Resources.LoadIcon("Galvira.Admin.Warning.ico", 24, 24).ToBitmap();

			// NeverComeBack is set because sending user keys changes state on the server, so the
			// user shouldn't step back past this panel.
			NeverComeBack = true;
		}


		/// <summary>
		/// Called when the panel has been activated.
		/// </summary>
		/// <param name="aContext">The context that is associated with the wizard.</param>
		protected internal override void OnPanelActivate(object aContext)
		{
			EbicsWizard aWizard = (EbicsWizard)aContext;

			_UpdateNextButton(aWizard);
		}

		#endregion


		#region Event Handlers

		private void SendUserKeys_Click(object sender, EventArgs e)
		{
			EbicsWizard aWizard = (EbicsWizard)Wizard.Context;

			// A non-null result is an error or warning text; null means the keys were sent without
			// a problem.
			m_sSendUserKeysResult = aWizard.ChangeUserKeys(Wizard);

			_UpdateNextButton(aWizard);
		}

		#endregion


		#region Private Methods

		private void _UpdateNextButton(EbicsWizard aWizard)
		{
			EbicsUserKeysStatus nStatus = aWizard.GetUserKeysStatus();

			// Statuses other than these two leave the controls and the Next button unchanged.
			switch (nStatus)
			{
				case EbicsUserKeysStatus.KeysMissing:
					m_aSendUserKeysPictureBox.Image = m_aBulletImage;
					m_aSendUserKeysBodyTextLabel.Text = Txt.Get(
						"EbicsChangeSecProfileWizardChangeUserKeys_SendUserKeysBodyText");
					m_aSendUserKeysPictureBox.Enabled = true;
					m_aSendUserKeysHeadingLabel.Enabled = true;
					m_aSendUserKeysBodyTextLabel.Enabled = true;

					// Next stays off until the keys exist, so the bank-key step is never reached
					// first.
					Wizard.NextEnabled = false;
					break;

				case EbicsUserKeysStatus.KeysReady:
					// Keys are ready but a message came back; the link stays enabled so sending
					// can be retried.
					if (m_sSendUserKeysResult != null)
					{
						m_aSendUserKeysPictureBox.Image = m_aWarningBulletImage;
						m_aSendUserKeysBodyTextLabel.Text = m_sSendUserKeysResult;
						m_aSendUserKeysPictureBox.Enabled =
							m_aSendUserKeysHeadingLabel.Enabled =
							m_aSendUserKeysBodyTextLabel.Enabled = true;
					}
					else
					{
						m_aSendUserKeysPictureBox.Image = m_aCheckImage;
						m_aSendUserKeysBodyTextLabel.Text = Txt.Get(
							"EbicsChangeSecProfileWizardChangeUserKeys_SendUserKeysDone");
						m_aSendUserKeysPictureBox.Enabled =
							m_aSendUserKeysHeadingLabel.Enabled =
							m_aSendUserKeysBodyTextLabel.Enabled = false;
					}
					// Next is allowed in both ready cases, including one that ended with a
					// warning.
					Wizard.NextEnabled = true;
					break;
			}
		}

		#endregion
	}


	/// <summary>
	/// This class encapsulates the Start wizard panel.
	/// </summary>
	internal class EbicsChangeSecProfileWizardStart : WizardPanel
	{
		#region Fields

		private LinkLabel m_aKeyFileLink;
		private LinkLabel m_aSmartCardLink;

		#endregion


		#region Public Methods

		/// <summary>
		/// Initializes a new instance of <see cref="EbicsChangeSecProfileWizardStart"/>.
		/// </summary>
		public EbicsChangeSecProfileWizardStart() :
			base(Txt.Get("EbicsWizardStartChangeSecProfile_Heading"),
				Txt.Get("EbicsWizardStartChangeSecProfile_Info"))
		{
			Image aImage = Resources.LoadIcon("Galvira.Admin.Bullet.ico", 24, 24).ToBitmap();

			m_aKeyFileLink = AddCommandLink(aImage,
				Txt.Get("EbicsWizardStartChangeSecProfile_KeyFileHeading"),
				Txt.Get("EbicsWizardStartChangeSecProfile_KeyFileBodyText"),
				KeyFile_Click);
			m_aSmartCardLink = AddCommandLink(aImage,
				Txt.Get("EbicsWizardStartChangeSecProfile_SmartCardHeading"),
				Txt.Get("EbicsWizardStartChangeSecProfile_SmartCardBodyText"),
				SmartCard_Click);

			// NeverComeBack keeps Back from returning here after a medium has been picked.
			NeverComeBack = true;
		}


		/// <summary>
		/// Raises the <see cref="WizardPanel.PanelActivate"/> event.
		/// </summary>
		protected internal override void OnPanelActivate(object aContext)
		{
			EbicsWizard aWizard = (EbicsWizard)aContext;

			EbicsSecurityMediumType nSecMedium = aWizard.OriginalContact.SecurityMediumType;

			// The smart card option is offered only when the current medium isn't already a smart
			// card.
			m_aSmartCardLink.Enabled = (nSecMedium != EbicsSecurityMediumType.SmartCard);

			// Only the command links move on from this panel; plain Next is disabled.
			Wizard.NextEnabled = false;

			m_aKeyFileLink.Select();
		}

		#endregion


		#region Event Handlers

		private void KeyFile_Click(object sender, EventArgs e)
		{
			Wizard.SwitchToPanel((int)EbicsChangeSecProfileWizardForm.
				EbicsWizardPanelNumbers.ChangeSecProfileKeyFile);
		}

		private void SmartCard_Click(object sender, EventArgs e)
		{
		}

		#endregion
	}

	/// <summary>
	/// This class encapsulates the Finish wizard panel.
	/// </summary>
	internal class EbicsChangeSecProfileWizardFinish : WizardPanel
	{
		#region Fields

		TextBox m_aContactNameTextBox;

		#endregion


		#region Public Methods

		/// <summary>
		/// Initializes a new instance of <see cref="EbicsChangeSecProfileWizardFinish"/>.
		/// </summary>
		public EbicsChangeSecProfileWizardFinish() :
			base(Txt.Get("EbicsChangeSecProfileWizardFinish_Heading"),
				Txt.Get("EbicsChangeSecProfileWizardFinish_Info"))
		{
			m_aContactNameTextBox = new TextBox();

			// This marks the panel as the last one, so the wizard shows Finish here rather than
			// Next.
			PanelFinish = true;

			AddHeading(Txt.Get("EbicsChangeSecProfileWizardFinish_ContactNameHeading"), 32);
			AddBodyText(Txt.Get("EbicsChangeSecProfileWizardFinish_ContactNameBodyText"), 32, 2);
			AddControl(m_aContactNameTextBox, 32, 24);

			AddSpace(8);

			AddBodyText(Txt.Get("EbicsChangeSecProfileWizardFinish_FinishBodyText"), 32, 2);

			// The contact name box is display-only on this panel.
			m_aContactNameTextBox.Enabled = false;
		}


		/// <summary>
		/// Raises the <see cref="WizardPanel.PanelEnter"/> event.
		/// </summary>
		protected internal override void OnPanelEnter(object aContext)
		{
			EbicsWizard aWizard = (EbicsWizard)aContext;
		}


		/// <summary>
		/// Raises the <see cref="WizardPanel.PanelNext"/> event.
		/// </summary>
		protected internal override bool OnPanelNext(object aContext)
		{
			return true;
		}

		#endregion
	}

	#endregion
}
