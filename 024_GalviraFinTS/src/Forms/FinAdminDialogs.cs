using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Resources;
using System.Runtime;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Serialization;

using Galvira.FinTS;
using Galvira.FinTS.Forms;

using Galvira.SmartCard;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// Wizard panel to select the HBCI/FinTS version (and the HBCI security profile)
	/// </summary>
	public class FinWizardSelectVersion : FinWizardPanel
	{

		#region Constructors

		/// <summary>
		/// Control positions are absolute pixels inside the panel. The SCA block and the profile
		/// block share the same rows (168 onward), which works because OnPanelActivate never shows
		/// both.
		/// </summary>
		public FinWizardSelectVersion()
			: base("HBCI/FinTS-Version und Sicherheitsprofil",
				   "Wählen Sie die gewünschte HBCI/FinTS-Version und (wenn erforderlich) das HBCI Sicherheitsprofil. " +
				   "Übernehmen Sie im Zweifelsfall die Voreinstellung!")
		{
			m_aVersionLabel = new Label();
			m_aVersionSubLabel = new Label();
			m_aVersionComboBox = new ComboBox();
			m_aScaLabel = new Label();
			m_aScaSubLabel = new Label();
			m_aScaCheckBox = new CheckBox();
			m_aProfileLabel = new Label();
			m_aProfileSubLabel = new Label();
			m_aProfileComboBox = new ComboBox();

			m_aVersionLabel.Font = FinUI.SubHeadingTextFont;
			m_aVersionLabel.ForeColor = FinUI.SubHeadingTextColor;
			m_aVersionLabel.Bounds = new Rectangle(48, 80, 404, 24);
			m_aVersionLabel.Text= "HBCI/FinTS-Version des Banksystems";

			m_aVersionSubLabel.Font = FinUI.FormFont;
			m_aVersionSubLabel.ForeColor = FinUI.BodyTextColor;
			m_aVersionSubLabel.Bounds = new Rectangle(48, 80+24, 404, 32);
			m_aVersionSubLabel.Text =
				"Wählen Sie die HBCI- oder FinTS-Version des Banksystems Ihres Kreditinstituts.";

			m_aVersionComboBox.Font = FinUI.FormFont;
			m_aVersionComboBox.ForeColor = FinUI.ControlForeColor;
			m_aVersionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			m_aVersionComboBox.Bounds = new Rectangle(48, 80+56, 404, 20);
			m_aVersionComboBox.Items.AddRange(new object[] {
																"FinTS 3.0",
																"HBCI 2.2",
																"HBCI 2.1",
																"HBCI 2.0.1"});

			m_aScaLabel.Font = FinUI.SubHeadingTextFont;
			m_aScaLabel.ForeColor = FinUI.SubHeadingTextColor;
			m_aScaLabel.Bounds = new Rectangle(48, 168, 404, 24);
			m_aScaLabel.Text = "Starke Kundenauthentifizierung";

			m_aScaSubLabel.Font = FinUI.FormFont;
			m_aScaSubLabel.ForeColor = FinUI.BodyTextColor;
			m_aScaSubLabel.Bounds = new Rectangle(48, 168 + 24, 404, 32);
			m_aScaSubLabel.Text =
				"Wählen Sie, ob eine starke Kundenauthentifizierung mit TAN gemäß LANRAVO2 erforderlich ist.";

			m_aScaCheckBox.Font = FinUI.FormFont;
			m_aScaCheckBox.ForeColor = FinUI.ControlForeColor;
			m_aScaCheckBox.Text = "Starke Kundenauthentifizierung erforderlich";
			m_aScaCheckBox.Bounds = new Rectangle(48, 168 + 56, 404, 20);

			m_aProfileLabel.Font = FinUI.SubHeadingTextFont;
			m_aProfileLabel.ForeColor = FinUI.SubHeadingTextColor;
			m_aProfileLabel.Bounds = new Rectangle(48, 80 + 88, 404, 24);
			m_aProfileLabel.Text = "HBCI Sicherheitsprofil";

			m_aProfileSubLabel.Font = FinUI.FormFont;
			m_aProfileSubLabel.ForeColor = FinUI.BodyTextColor;
			m_aProfileSubLabel.Bounds = new Rectangle(48, 80 + 112, 404, 32);
			m_aProfileSubLabel.Text = 
				"Wählen Sie (falls erforderlich) das gewünschte HBCI Sicherheitsprofil.";
     
			m_aProfileComboBox.Font = FinUI.FormFont;
			m_aProfileComboBox.ForeColor = FinUI.ControlForeColor;
			m_aProfileComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			m_aProfileComboBox.Bounds = new Rectangle(48, 80 + 144, 404, 20);

			m_aVersionLabel.Parent = this;
			m_aVersionSubLabel.Parent = this;
			m_aVersionComboBox.Parent = this;
			m_aScaLabel.Parent = this;
			m_aScaSubLabel.Parent = this;
			m_aScaCheckBox.Parent = this;
			m_aProfileLabel.Parent = this;
			m_aProfileSubLabel.Parent = this;
			m_aProfileComboBox.Parent = this;

			// Hooked up last, so the initial filling of the controls above cannot call the handler
			// before the panel is wired to its wizard.
			m_aVersionComboBox.SelectedIndexChanged += new EventHandler(this.VersionComboBox_SelectedIndexChanged);
		}

		#endregion

		#region Implementation of FinWizardPanel

		/// <summary>
		/// Fill the panel with data
		/// </summary>
		internal override void OnPanelActivate(FinWizardForm aWiz)
		{
			FinWizardNewContactForm aWizard = (FinWizardNewContactForm) aWiz;

			// get initial FinTS version
			m_nInitialFinTSVersion = aWizard.Contact.FinTSVersion;

			// fill in FinTS/HBCI version
			int nVersion; if (aWizard.Contact.HaveFinTSVersion) nVersion = aWizard.Contact.FinTSVersion;
						  else nVersion = aWizard.SuggestFinTSVersion();
			_FillInVersion(nVersion);

			// Without security media (media type None) only the SCA choice makes sense. With a
			// medium, the security profile list is shown instead and the SCA setting on the
			// contact is left untouched.
			if (aWizard.SecMediaType == FinSecurityMediaType.None) {
				m_aProfileLabel.Visible = false;
				m_aProfileSubLabel.Visible = false;
				m_aProfileComboBox.Visible = false;
				m_aScaLabel.Visible = true;
				m_aScaSubLabel.Visible = true;
				m_aScaCheckBox.Visible = true;
				m_aScaCheckBox.Checked = aWizard.Contact.RequestSCA;
			}
			else {
				m_aScaLabel.Visible = false;
				m_aScaSubLabel.Visible = false;
				m_aScaCheckBox.Visible = false;
				m_aProfileLabel.Visible = true;
				m_aProfileSubLabel.Visible = true;
				m_aProfileComboBox.Visible = true;
				_FillInSecProcs(aWizard, nVersion);
			}

			m_aVersionComboBox.Select();
			aWizard.NextEnabled = true;
		}

		/// <summary>
		/// Update contact data object with user's selection
		/// </summary>
		internal override bool OnPanelNext(FinWizardForm aWiz)
		{
			FinWizardNewContactForm aWizard = (FinWizardNewContactForm) aWiz;

			int nFinTSVersion = _ReadOutVersion();
			// Comparing against the version read on activation, not against the stored contact,
			// means a user who flips the dropdown away and back sees no change, so the bank keys
			// are kept.
			if (nFinTSVersion != m_nInitialFinTSVersion) {

				// FinTS/HBCI version changed ...
				aWizard.Contact.FinTSVersion = nFinTSVersion;
				// Bank keys belong to one protocol version, so they are dropped whenever the
				// version changes and have to be fetched again later in the wizard.
				aWizard.Contact.DeleteBankKeys();
				aWizard.ContactChanged = true;
			}

			// Only one of the checkbox and the profile combo box is visible. OnPanelActivate
			// decides which by the security media type, so at most one of these two blocks runs.
			if (m_aScaCheckBox.Visible) {
				// 1.1 Strong Customer Authentication
				aWizard.Contact.StrongCustomerAuthentication = m_aScaCheckBox.Checked ?
					FinContactSCA.RequestSCA : FinContactSCA.NoSCA;
			}

			if (m_aProfileComboBox.Visible) {
				// 1.2 Contact::SecurityProc
				FinSecurityProfile aProfile = _ReadOutSecProc();
				// A null profile keeps the wizard on this page. This happens when the list is
				// empty, since _FillInSecProcs only selects an item if at least one exists.
				if (aProfile == null) return false;
				aWizard.Contact.SecurityProcCode = aProfile.SecurityProcCode;
				aWizard.Contact.SecurityProcVersion = aProfile.SecurityProcVersion;

				// Choosing a profile resets the customer system status to 1 and drops the bank
				// keys, even when the same profile is chosen again, because the profile always
				// counts as a change here.
				aWizard.Contact.CustSysStat = 1;
				aWizard.Contact.DeleteBankKeys();
				aWizard.ContactChanged = true;
			}

			return true;
		}

		#endregion

		#region Implementation

		/// <summary>
		/// User has selected another format within the FinTS/HBCI version dropdown
		/// </summary>
		private void VersionComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			FinWizardNewContactForm aWizard = (FinWizardNewContactForm) WizardForm;
			// Without a security medium the profile combo box is hidden, so it is not refilled.
			if (aWizard.SecMediaType != FinSecurityMediaType.None) {
				_FillInSecProcs(aWizard, _ReadOutVersion());
			}
		}

		/// <summary>
		/// Fill in the version the version selection widget
		/// </summary>
		private void _FillInVersion(int nVersion) 
		{
			int nVersionIndex = 0;
			// Unknown version numbers fall back to index 0 (FinTS 3.0). The cases must stay in
			// step with the item order added in the constructor and with _ReadOutVersion.
			switch (nVersion) {
			case 300:
				nVersionIndex = 0;
				break;
			case 220:
				nVersionIndex = 1;
				break;
			case 210:
				nVersionIndex = 2;
				break;
			case 201:
				nVersionIndex = 3;
				break;
			}
			m_aVersionComboBox.SelectedIndex = nVersionIndex;
		}

		/// <summary>
		/// Get the version from the version selection widget
		/// </summary>
		private int _ReadOutVersion() 
		{
			int nVersion = 300;
			// The reverse of _FillInVersion: index 1 gives 220, for example. With no selection
			// (index -1) the result is 300.
			switch (m_aVersionComboBox.SelectedIndex) {
			case 0:
				nVersion = 300;
				break;
			case 1:
				nVersion = 220;
				break;
			case 2:
				nVersion = 210;
				break;
			case 3:
				nVersion = 201;
				break;
			}
			return nVersion;
		}

		/// <summary>
		/// Fill the list of security procedures
		/// </summary>
		private void _FillInSecProcs(FinWizardNewContactForm aNewWiz,
									 int nFinTSVersion)
		{
			// empty combo box
			m_aProfileComboBox.Items.Clear();

			// Every HBCI version below 300 offers only the single profile RDH version 1, so there
			// is nothing to look up.
			if (nFinTSVersion < 300) {
				m_aProfileComboBox.Items.Add(new FinSecurityProfile("RDH", 1));
				m_aProfileComboBox.SelectedIndex = 0;
				return;
			}

			FinSecurityProfile[] aProfiles;
			// In expert mode, or without server info, the list is built from the fixed set 0x73FF
			// instead of the set the server reports, so more profiles can be offered than the bank
			// advises.
			if (aNewWiz.ExpertMode || aNewWiz.ServerInfo == null) {
				aProfiles = FinAdminUtil.GetProfiles(aNewWiz.SecMedia,
													 aNewWiz.Contact,
													 (FinBanksRdhVersionSet) 0x73FF);
			}
			else {
				aProfiles = FinAdminUtil.GetProfiles(aNewWiz.SecMedia,
													 aNewWiz.Contact,
													 aNewWiz.ServerInfo.RdhVersionSet);
			}

			m_aProfileComboBox.Items.AddRange(aProfiles);
			// The advised profile is taken from the server's own set. Its first entry is
			// preselected only if the combo box holds an item that compares equal to it. Otherwise
			// SelectedIndex stays -1 and the fallback below picks the first item.
			if (aNewWiz.ServerInfo != null &&
				aNewWiz.ServerInfo.RdhVersionSet != FinBanksRdhVersionSet.None) {
				FinSecurityProfile[] aAdvisedProfiles;
				aAdvisedProfiles = FinAdminUtil.GetProfiles(aNewWiz.SecMedia,
															aNewWiz.Contact,
															aNewWiz.ServerInfo.RdhVersionSet);
				if (aAdvisedProfiles != null && aAdvisedProfiles.Length > 0) {
					// select the first profile advised
					m_aProfileComboBox.SelectedItem = aAdvisedProfiles[0];
				}
			}

			if (m_aProfileComboBox.SelectedIndex < 0 &&
				m_aProfileComboBox.Items.Count > 0) {
				m_aProfileComboBox.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Get the security profile from the profile selection widget
		/// </summary>
		private FinSecurityProfile _ReadOutSecProc() 
		{
			return m_aProfileComboBox.SelectedItem as FinSecurityProfile;
		}

		#endregion

		/// <summary>
		/// Label displaying "HBCI/FinTS-Version des Banksystems"
		/// </summary>
		Label m_aVersionLabel;

		/// <summary>
		/// Label displaying "Wählen Sie die HBCI- oder FinTS-..."
		/// </summary>
		Label m_aVersionSubLabel;

		/// <summary>
		///  combo box for selection of HBCI/FinTS version
		/// </summary>
		ComboBox m_aVersionComboBox;

		/// <summary>
		/// Label displaying "Starke Kundenauthentifizierung"
		/// </summary>
		Label m_aScaLabel;

		/// <summary>
		/// Label displaying "Wählen Sie, ob eine starke ..."
		/// </summary>
		Label m_aScaSubLabel;

		/// <summary>
		/// Checkbox that allows selectiong strong customer authentication
		/// </summary>
		CheckBox m_aScaCheckBox;

		/// <summary>
		/// Label displaying "HBCI Sicherheitsprofil"
		/// </summary>
		Label m_aProfileLabel;

		/// <summary>
		/// Label displaying "Wählen Sie (falls erforderlich) das gewünschte ..."
		/// </summary>
		Label m_aProfileSubLabel;

		/// <summary>
		/// combo box for selection of HBCI security profile
		/// </summary>
		ComboBox m_aProfileComboBox;

		/// <summary>
		/// FinTS version before user input
		/// </summary>
		private int m_nInitialFinTSVersion;

	}


	/// <summary>
	/// Window for verification of the security media
	/// </summary>
	public class FinWizardVerifySmartCard : FinWizardPanel
	{

		#region Constructors

		/// <summary>
		/// The PIN box and the Transport-PIN button share one row. The checkbox below them chooses
		/// between typing the PIN and entering it at the reader.
		/// </summary>
		public FinWizardVerifySmartCard()
			: base("Chipkarte verifizieren", 
				   "Die PIN Ihrer Chipkarte ist erforderlich.")
		{
			m_aPinLabel = new Label();
			m_aPinBodyTextLabel = new Label();
			m_aPinTextBox = new TextBox();
			m_aTransportPinButton = new Button();
			m_aPinSecureEntryCheckBox = new CheckBox();

			m_aPinLabel.Font = FinUI.SubHeadingTextFont;
			m_aPinLabel.ForeColor = FinUI.SubHeadingTextColor;
			m_aPinLabel.Bounds = new Rectangle(48,80,404,24);
			m_aPinLabel.Text = "Chipkarten-PIN";

			m_aPinBodyTextLabel.Font = FinUI.FormFont;
			m_aPinBodyTextLabel.ForeColor = FinUI.BodyTextColor;
			m_aPinBodyTextLabel.Bounds = new Rectangle(48,80+24,404,56);
			m_aPinBodyTextLabel.Text = "Geben Sie die PIN der Chipkarte ein. Falls für Ihre Chipkarte noch keine PIN vergeben wurde, dann geben Sie die gewünschte PIN ein. Ist Ihre Chipkarte noch mit einer Transport-PIN gesichert, klicken Sie auf [Transport-PIN].";

			m_aPinTextBox.Font = FinUI.FormFont;
			m_aPinTextBox.ForeColor = FinUI.ControlForeColor;
			m_aPinTextBox.MaxLength = 256;
			m_aPinTextBox.UseSystemPasswordChar = true;
			m_aPinTextBox.Bounds = new Rectangle(48,80+80,252,20);
			m_aPinTextBox.KeyPress += new KeyPressEventHandler(this.PinTextBox_KeyPress);

			m_aTransportPinButton.Font = FinUI.FormFont;
			m_aTransportPinButton.ForeColor = FinUI.ControlForeColor;
			m_aTransportPinButton.FlatStyle = FlatStyle.System;
			m_aTransportPinButton.Bounds = new Rectangle(332,80+79,120,22);
			m_aTransportPinButton.Text = "Transport-PIN";
			m_aTransportPinButton.Click += new EventHandler(this.TransportPinButton_Click);

			m_aPinSecureEntryCheckBox.Font = FinUI.FormFont;
			m_aPinSecureEntryCheckBox.ForeColor = FinUI.ControlForeColor;
			m_aPinSecureEntryCheckBox.FlatStyle = FlatStyle.System;
			m_aPinSecureEntryCheckBox.Text = "PIN am Chipkartenleser eingeben?";
			m_aPinSecureEntryCheckBox.Bounds = new Rectangle(48,80+108,404,20);
			m_aPinSecureEntryCheckBox.CheckedChanged += new EventHandler(this.PinSecureEntryCheckBox_CheckedChanged);

			m_aPinLabel.Parent = this;
			m_aPinBodyTextLabel.Parent = this;
			m_aPinTextBox.Parent = this;
			m_aTransportPinButton.Parent = this;
			m_aPinSecureEntryCheckBox.Parent = this;
		}

		#endregion

		#region Implementation of FinWizardPanel

		/// <summary>
		/// Fill the panel with data
		/// </summary>
		internal override void OnPanelActivate(FinWizardForm aWiz)
		{
			FinWizardNewContactForm aWizard = (FinWizardNewContactForm) aWiz;

			// initialize form members
			if (aWizard.SecMedia != null) {
				aWizard.SecMedia.Release();
				aWizard.SecMedia = null;
			}
			aWizard.Contact = null;
			aWizard.ContactIndex = 0;
			aWizard.ContactChanged = false;
			aWizard.NextEnabled = true;

			// manage PIN text box
			_EnablePinTextBox();
			_SetPinEntryFocus();
		}

		/// <summary>
		/// Initialize FinReader using the information provided by this panel
		/// </summary>
		internal override bool OnPanelNext(FinWizardForm aWiz)
		{
			// Stays null when the PIN is typed at the card reader. That null later turns secure
			// PIN entry on for the wizard.
			string sPin = null; // set when we get here the first time

			if (m_aPinTextBox.Enabled) {
				// user has entered a PIN
				sPin = m_aPinTextBox.Text;
				// The text box is cleared before the card is touched, so the PIN does not stay in
				// the control whichever way this method leaves.
				m_aPinTextBox.Text = null; // consume PIN

				// An empty PIN is allowed on purpose, but only after an explicit OK. The default
				// button is Cancel, so pressing Enter does not accept it.
				if (sPin == "" &&
					MessageBox.Show("Sie haben keine PIN eingegeben! Klicken Sie auf [OK] um mit einer leeren PIN fortzufahren, klicken Sie auf [Abbrechen] um eine PIN einzugeben.",
									aWiz.Text, MessageBoxButtons.OKCancel,
									MessageBoxIcon.Warning,
									MessageBoxDefaultButton.Button2) !=
					DialogResult.OK) {
					_SetPinEntryFocus();
					return false;
				}
			}

			IFinSecurityMedia aCard = null;

			try {
				aCard = _SelectSmartCard();
				if (aCard == null) {
					// user cancelled
					_SetPinEntryFocus();
					return false;
				}

				// sPin is passed by reference into the verify step. Whatever value it holds
				// afterwards decides EnableSecurePinEntry below.
				if (!_VerifySmartCard(aCard, ref sPin)) {
					// invalid PIN maybe or still transport PIN
					aCard.Release();
					aCard = null;
					_SetPinEntryFocus();
					return false;
				}
			}
			catch {
				MessageBox.Show(@"Beim Zugriff auf die Chipkarte ist ein Fehler aufgetreten. Bitte prüfen Sie den korrekten Sitz der Chipkarte. Lassen Sie die Chipkarte bis zum Abschluss der Einrichtung im Chipkartenleser. Möglicherweise wird die Chipkartenvariante von diesem Programm nicht unterstützt.",
								aWiz.Text, MessageBoxButtons.OK,
								MessageBoxIcon.Error);
				if (aCard != null) {
					aCard.Release();
					aCard = null;
					_SetPinEntryFocus();
				}
				return false;
			}

			((FinWizardNewContactForm) aWiz).EnableSecurePinEntry =
				(sPin == null || FinUtil.IsDigits(sPin));


			// The wizard takes over the verified card. It is released only by the next
			// OnPanelActivate or by whoever owns the wizard.
			aWiz.SecMedia = aCard;
			return true;
		}

		#endregion

		#region Implementation

		/// <summary>
		/// User has entered a Char in the PIN entry text box, it is handled
		/// in the case it's a RETURN
		/// </summary>
		private void PinTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter in the PIN box triggers the wizard's Next. Marking the key as handled keeps
			// the single-line box from beeping.
			if (e.KeyChar == '\r') {
				WizardForm.Next();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Button that allows changing the transport PIN of a SECCOS card
		/// </summary>
		private void TransportPinButton_Click(object sender, EventArgs e)
		{
			IFinSecurityMedia aCard = null;

			try {
				// first select the appropriate card
				aCard = _SelectSmartCard();
				if (aCard == null) return;

				// A transport PIN can be changed only on a FinSecurityMediaZKA card. Other card
				// types are rejected before any PIN command is sent.
				if (!(aCard is FinSecurityMediaZKA)) {
					MessageBox.Show(@"Die eingelegte Chipkarte ist keine SECCOS Chipkarte. Eine Änderung der Transport-PIN ist nur bei SECCOS Chipkarten möglich.",
									WizardForm.Text, MessageBoxButtons.OK,
									MessageBoxIcon.Warning);
					return;
				}

				// Initiate the PIN change process
				FinAuthenticateResult nRet = aCard.ChangePassphraseSecure();

				if (nRet == FinAuthenticateResult.Success) {
					MessageBox.Show("Die Transport-PIN wurde erfolgreich geändert!",
									WizardForm.Text, MessageBoxButtons.OK,
									MessageBoxIcon.Information);
				}
				else {
					MessageBox.Show(FinUtil.GetAuthenticateResultMessage(nRet, FinSecurityMediaType.SmartCard),
									WizardForm.Text, MessageBoxButtons.OK,
									MessageBoxIcon.Error);
				}
			}
			catch {
				MessageBox.Show(@"Beim Zugriff auf die Chipkarte ist ein Fehler aufgetreten. Bitte prüfen Sie den korrekten Sitz der Chipkarte. Lassen Sie die Chipkarte bis zum Abschluss der Einrichtung im Chipkartenleser. Möglicherweise wird die Chipkartenvariante von diesem Programm nicht unterstützt.",
								WizardForm.Text, MessageBoxButtons.OK,
								MessageBoxIcon.Error);
			}
			finally {
				// clean up
				if (aCard != null) { aCard.Release(); aCard = null; }
			}
		}

		/// <summary>
		/// Checkbox that allows selecting whether to enter the PIN via keyboard
		/// or via the card reader
		/// </summary>
		private void PinSecureEntryCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// enable or disable the PIN text box
			_EnablePinTextBox();
			_SetPinEntryFocus();
		}

		/// <summary>
		/// Create a card verification object
		/// </summary>
		private IFinSecurityMedia _SelectSmartCard()
		{
			string sReaderName;
			FinWizardNewContactForm aWizard = (FinWizardNewContactForm) WizardForm;

			IFinSecurityMedia aCard =
				FinSecurityMediaSmartCardFactory.SelectSmartCard(
					aWizard.CardApp, aWizard.CardReaderName, out sReaderName);
			if (aCard == null) {
				// no card found
				MessageBox.Show("Es wurde keine unterstützte HBCI Chipkarte gefunden. Bitte stellen Sie sicher, dass die einzurichtende Chipkarte eingelegt ist und der Chipkartentyp unterstützt wird.",
								WizardForm.Text, MessageBoxButtons.OK,
								MessageBoxIcon.Warning);
			}

			return aCard;
		}

		/// <summary>
		/// Use the specifies card verification object to initialize the card for use
		/// </summary>
		private bool _VerifySmartCard(IFinSecurityMedia aCard, ref string sPin)
		{
			FinAuthenticateResult nRet = FinAuthenticateResult.NoSecurityMedia;

			// With entry at the reader, two results switch back to keyboard entry and return at
			// once. The user then types a PIN and presses Next again.
			if (m_aPinSecureEntryCheckBox.Checked) {
				// authenticate with secure PIN entry
				nRet = aCard.AuthenticateSecure();
				// A card without a PIN cannot be given its first PIN at the reader, so the
				// checkbox is cleared and the user is asked to type the PIN that should be set.
				if (nRet == FinAuthenticateResult.NoPassphrase) {
					// card seems to have no PIN
					m_aPinSecureEntryCheckBox.Checked = false;
					MessageBox.Show("Für Ihre Chipkarte wurde noch keine PIN vergeben. Bitte geben Sie die gewünschte PIN in das Eingabefeld ein und klicken Sie dann auf [Weiter].",
									WizardForm.Text, MessageBoxButtons.OK,
									MessageBoxIcon.Warning);
					return false;
				}
				else if (nRet == FinAuthenticateResult.AuthenticateSecureNotSupported) {
                    // PIN entry at the card reader is not possible
                    m_aPinSecureEntryCheckBox.Checked = false;
                    MessageBox.Show("Eine PIN-Eingabe am Chipkartenleser ist leider nicht möglich. Bitte geben Sie die PIN in das Eingabefeld ein und klicken Sie dann auf [Weiter].",
                                    WizardForm.Text, MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                    return false;
				}
			}
			else {
				// The first argument is null and the second carries the PIN typed in the text box.
				// The PIN may be empty if the user confirmed that.
				nRet = aCard.Authenticate(null, sPin);
			}

			if (nRet != FinAuthenticateResult.Success) {
				// When the card has no PIN yet, the typed PIN becomes the card's new PIN after
				// confirmation. The result of the initialization then goes through the common
				// success check below.
				if (nRet == FinAuthenticateResult.NoPassphrase) {
					// card seems not to have a PIN
					if (MessageBox.Show("Für Ihre Chipkarte wurde noch keine PIN vergeben. Klicken Sie auf [OK] um die Chipkarte jetzt mit der PIN \"" + sPin + "\" zu initialisieren.",
										WizardForm.Text, MessageBoxButtons.OKCancel,
										MessageBoxIcon.Warning) != DialogResult.OK) {
						return false;
					}

					// initialize card with PIN entered
					nRet = aCard.InitPassphrase(null, sPin);
				}

				else if (nRet == FinAuthenticateResult.MustChangePassphrase) {
					MessageBox.Show("Die PIN muss vor der ersten Verwendung geändert werden. Klicken Sie auf [Transport-PIN] um die PIN zu ändern.",
									WizardForm.Text, MessageBoxButtons.OK,
									MessageBoxIcon.Warning);
					return false;
				}

                else if (nRet == (FinAuthenticateResult) 0x6985) {
                    // card reader refuses PIN entry via the keyboard
					MessageBox.Show("Bei Secoder 2 Chipkartenlesern muss die PIN am Chipkartenleser eingegeben werden.",
									WizardForm.Text, MessageBoxButtons.OK,
									MessageBoxIcon.Warning);
					m_aPinSecureEntryCheckBox.Checked = true;
					return false;
				}
			}

			// Any result not handled above, including a failed PIN initialization, is shown with
			// the generic message for smart cards.
			if (nRet != FinAuthenticateResult.Success) {
				MessageBox.Show(FinUtil.GetAuthenticateResultMessage(nRet, FinSecurityMediaType.SmartCard),
								WizardForm.Text, MessageBoxButtons.OK,
								MessageBoxIcon.Error);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Enable or disable the PIN entry field according to PIN secure entry setting
		/// </summary>
		private bool _EnablePinTextBox()
		{
			// With secure entry checked, the text box is disabled and emptied, so a PIN typed
			// earlier is never sent along with entry at the reader.
			bool bEnable = !m_aPinSecureEntryCheckBox.Checked;

			m_aPinTextBox.Enabled = bEnable;
			if (!bEnable) m_aPinTextBox.Text = null;

			return bEnable;
		}

		/// <summary>
		/// Set the focus to the edit box that is currently enabled
		/// </summary>
		private void _SetPinEntryFocus()
		{
			// Clearing the text here also wipes a wrong PIN after a failed attempt. Focus goes to
			// the text box, or to the checkbox when entry is at the reader.
			if (m_aPinTextBox.Enabled) {
				m_aPinTextBox.Text = null;
				m_aPinTextBox.Select();
			}
			else {
				WizardForm.SelectNextButton();
				m_aPinSecureEntryCheckBox.Select();
			}
		}

		#endregion

		/// <summary>
		/// Label displaying "Chipkarten-PIN"
		/// </summary>
		Label m_aPinLabel;

		/// <summary>
		/// Body text for PIN text editing panel
		/// </summary>
		Label m_aPinBodyTextLabel;

		/// <summary>
		/// Text box for PIN entry
		/// </summary>
		TextBox m_aPinTextBox;

		/// <summary>
		/// Button for changing the transport PIN
		/// </summary>
		Button m_aTransportPinButton;

		/// <summary>
		/// Checkbox controlling whether to enter PIN with keyboard or at card reader
		/// </summary>
		CheckBox m_aPinSecureEntryCheckBox;

	}

	
	/// <summary>
	/// The welcome page when changing the HBCI security profile
	/// </summary>
	class FinWizardWelcomeProfileChange : FinWizardPanel
	{

		#region Constructors

		/// <summary>
		/// Asks for the password of the current security medium before the profile is switched.
		/// </summary>
		public FinWizardWelcomeProfileChange()
			: base("Wechsel des Sicherheitsprofils",
				   "Mit dem Wechsel des Sicherheitsprofils werden eine neue Schlüsseldatei erstellt und neue Kundenschlüssel übermittelt. Ihre bisherigen Kundenschlüssel werden gesperrt.")
		{
			m_aPasswordLabel = new Label();
			m_aPasswordBodyText = new Label();
			m_aPasswordTextBox = new TextBox();

			m_aPasswordLabel.Font = FinUI.SubHeadingTextFont;
			m_aPasswordLabel.ForeColor = FinUI.SubHeadingTextColor;
			m_aPasswordLabel.Bounds = new Rectangle(48,80,404,24);
			m_aPasswordLabel.Text = "Passwort";
			m_aPasswordBodyText.Font = FinUI.FormFont;
			m_aPasswordBodyText.ForeColor = FinUI.BodyTextColor;
			m_aPasswordBodyText.Bounds = new Rectangle(48,80+24,404,48);
			m_aPasswordBodyText.Text = "Geben Sie das Passwort für Ihr bisheriges Sicherheitsmedium  ein. Dieses Passwort wird auch für die neue Schlüsseldatei verwendet werden.";
			m_aPasswordTextBox.Font = FinUI.FormFont;
			m_aPasswordTextBox.ForeColor = FinUI.ControlForeColor;
			m_aPasswordTextBox.MaxLength = 256;
			// The password is masked with an explicit character rather than the system password
			// character used on the PIN page.
			m_aPasswordTextBox.PasswordChar = '●';
			m_aPasswordTextBox.Bounds = new Rectangle(48,80+80,404,21);
			m_aPasswordTextBox.KeyPress += new KeyPressEventHandler(this.PasswordTextBox_KeyPress);

			m_aPasswordLabel.Parent = this;
			m_aPasswordBodyText.Parent = this;
			m_aPasswordTextBox.Parent = this;
		}

		#endregion

		#region Implementation of FinWizardPanel

		/// <summary>
		/// Fill the panel with data
		/// </summary>
		internal override void OnPanelActivate(FinWizardForm aWiz)
		{
			m_aPasswordTextBox.Select();
		}

		internal override bool OnPanelNext(FinWizardForm aWiz)
		{
			FinWizardProfileChangeForm aWizard =
				(FinWizardProfileChangeForm) aWiz;

			string sPassphrase = m_aPasswordTextBox.Text;

			// verify passphrase
			FinAuthenticateResult nRet =
				aWizard.OldContact.Authenticate(sPassphrase);
			if (nRet != FinAuthenticateResult.Success) {
				MessageBox.Show(FinUtil.GetAuthenticateResultMessage(
									nRet, aWizard.OldContact.SecurityMediaType),
								aWiz.Text, MessageBoxButtons.OK,
								MessageBoxIcon.Error);
				// Selecting the rejected password lets the user type over it directly.
				m_aPasswordTextBox.SelectAll();
				m_aPasswordTextBox.Select();
				return false;
			}

			// Kept on the wizard only after it has been checked, so later steps can open the new
			// key file with it.
			aWizard.Passphrase = sPassphrase;

            return true;
		}
		#endregion

		#region Implementation

		/// <summary>
		/// User has entered a Char in the Password entry text box, it is handled
		/// in the case it's a RETURN
		/// </summary>
		private void PasswordTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter in the password box triggers the wizard's Next, in the same way as on the PIN
			// page.
			if (e.KeyChar == '\r') {
				WizardForm.Next();
				e.Handled = true;
			}
		}

		#endregion

		/// <summary>
		/// Label displaying "Passwort"
		/// </summary>
		Label m_aPasswordLabel;

		/// <summary>
		/// Body text for passwort entry
		/// </summary>
		Label m_aPasswordBodyText;

		/// <summary>
		/// Text edit box for passwort entry
		/// </summary>
		TextBox m_aPasswordTextBox;

	}


	/// <summary>
	/// Some flags indicating the status of a particular document handled by
	/// a FinWizard
	/// </summary>
	[Flags]
		public enum FinDocketState : int
	{
		/// <summary>
		/// The value with no flag set, as required for a Flags enum.
		/// </summary>
		Null				= 0x0,

		Ready				= 0x1,
		Running				= 0x2,
		Cancelled			= 0x4,
		Finished			= 0x8,

		/// <summary>
		/// Kept well apart from the low state bits so that it can be combined with any of them.
		/// </summary>
		Closed				= 0x1000,

		/// <summary>
		/// Shorthand for the states Running, Cancelled and Finished. Ready, Closed and Null are not
		/// part of it.
		/// </summary>
		Visible = Running | Cancelled | Finished
	}


	/// <summary>
	/// Some constants for states of the HBCI/FinTS Wizard, internal use only
	/// </summary>
	internal enum FinWizardState : int
	{
		/// <summary>
		/// Wizard is in a defined state
		/// </summary>
		Null				= 0,

		/// <summary>
		/// Initial status: enter PIN or passphrase and detect security mode
		/// </summary>
		SelectSecurityMedia	= 1,

        /// <summary>
        /// Select the smart card
        /// </summary>
        SelectSmartCard = 2,

        /// <summary>
        /// Verify the smart card PIN
        /// </summary>
        VerifySmartCard = 3,

        /// <summary>
        /// Select the key file
        /// </summary>
        SelectKeyFile = 4,

        /// <summary>
        /// Enter the passphrase
        /// </summary>
        Passphrase = 5,

		/// <summary>
		/// List a number of contact identifiers to select one of them
		/// </summary>
		SelectContactIndex	= 6,

		/// <summary>
		/// Set up a new FInTS/HBCI contact
		/// </summary>
		SelectBankCode		= 7,

		/// <summary>
		/// Set up a new FInTS/HBCI contact
		/// </summary>
		SelectUser			= 8,

		/// <summary>
		/// Set up a new FInTS/HBCI contact
		/// </summary>
		SelectCommAddress	= 9,

		/// <summary>
		/// Set up a new FInTS/HBCI contact
		/// </summary>
		SelectVersion		= 10,

		/// <summary>
		/// Synchronize public bank keys
		/// </summary>
		InitBankKeys = 11,

		/// <summary>
		/// Initialize user keys
		/// </summary>
		InitUserKeys = 12,

		/// <summary>
		/// Last
		/// </summary>
		Finish	= 13

	}


	/// <summary>
	/// Some constants for states of the HBCI/FinTS Wizard, internal use only
	/// </summary>
	internal enum FinWizardProfileChangeState : int
	{
		/// <summary>
		/// Wizard is in a defined state
		/// </summary>
		Null				= 0,

		/// <summary>
		/// Initial status: Ask user to confirm key renewal
		/// </summary>
		WelcomeProfileChange,

		/// <summary>
		/// Select the new key file
		/// </summary>
		SelectNewKeyFile,

		/// <summary>
		/// Synchronize public bank keys
		/// </summary>
		InitBankKeys,
		
		/// <summary>
		/// Initialize user keys
		/// </summary>
		ChangeUserKeys,

		/// <summary>
		/// Last
		/// </summary>
		FinishProfileChange

	}


	/// <summary>
	/// Determines the style of the tanbeamer
	/// </summary>
	public enum FinTanBeamerStyle : int
	{
		/// <summary>
		/// Barcode is rendered horizontally
		/// </summary>
		Horizontal = 0,

		/// <summary>
		/// Barcode is rendered vertically, suited for left-handed user
		/// </summary>
		VerticalLeftHanded = 1,

		/// <summary>
		/// Barcode is rendered vertically, suited for right-handed user
		/// </summary>
		VerticalRightHanded = 2,

        /// <summary>
        /// Barcode is rendered in optimized style for the CVG-3 camera module
        /// </summary>
        Tangram = 3

    }


	/// <summary>
	/// Provide a public interface for showing the Verification of Payee 
	/// confirmation dialog.
    /// </summary>
    public interface IFinVerificationOfPayeeForm
    {
        /// <summary>
        /// Returns whether the user confirms the order after payee verification. The meaning of the
        /// result is up to the implementing form.
        /// </summary>
        bool ConfirmVerificationOfPayee(FinContact aContact, FinOrder aOrder,
			                            Galvira.Sepa.VerificationOfPayee.VopOption nVopOption,
                                        Galvira.Sepa.VerificationOfPayee.VopResult aVopResult);

    }

}
