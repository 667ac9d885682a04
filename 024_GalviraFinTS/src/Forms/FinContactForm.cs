/*
 * Shows one FinContact in a modal three-tab dialog, lets the user edit it, and writes the edits
 * back only when OK passes validation. ShowDialog(FinContact) stores the contact, fills the
 * TAN-method list, and copies fields into the controls. _SelectProtocol and _SetFinTSVersion then
 * enable or disable controls according to the contact's kind: PIN/TAN, key file, smart card or
 * stored key. m_aContact is shared by ShowDialog, the event handlers and _ReadOut, so it must be
 * set before any of them runs. OK calls _ReadOut, which stops at the first invalid field and
 * leaves the dialog open. Otherwise it copies the values back into the same object, while Cancel
 * never touches it.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Galvira.FinTS.Forms
{
	public class FinContactForm : Form
	{
		public FinContactForm()
			: this(null)
		{
		}

		/// <summary>
		/// A null or empty caption falls back to the default title, so both constructors reach the
		/// same layout code.
		/// </summary>
		public FinContactForm(string sCaption)
		{
			if ((sCaption == null) || (sCaption == ""))
			{
				sCaption = "FinTS Bankzugang";
			}
			_InitializeComponent(sCaption);
		}

		#region Properties

		/// <summary>
		/// Read only by ShowDialog(FinContact), so set it before that call to keep the accounts tab
		/// hidden even when the contact has UPD data.
		/// </summary>
		public bool HideAccounts
		{
			get { return m_fHideAccounts; }
			set { m_fHideAccounts = value; }
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Builds every control in code with fixed pixel offsets inside SuspendLayout/ResumeLayout,
		/// and wires handlers last so none fires during setup. The column math gives TEXTBOX_HOFF =
		/// 16+144+16 = 176, TEXTBOX_WIDTH = 464-176-16 = 272 and TABS_INWIDTH = 432, and each row
		/// moves LINE_Y down 24. The key-file box is 32 narrower and ends at 416, leaving 8 pixels
		/// before the 24-wide browse button at 424. MinimumSize copies Size after ClientSize is
		/// set, so the form cannot shrink below its start size. OK carries no DialogResult, so only
		/// OKButton_Click can close with OK.
		/// </summary>
		private void _InitializeComponent(string sCaption)
		{
			m_aTabControl = new TabControl();
			m_aContactTabPage = new TabPage();
			m_aExtrasTabPage = new TabPage();
			m_aAcctsTabPage = new TabPage();
			m_aContactNameLabel = new Label();
			m_aContactNameTextBox = new TextBox();
			m_aUserSubHeader = new Label();
			m_aBankCodeLabel = new Label();
			m_aBankCodeTextBox = new TextBox();
			m_aUserLabel = new Label();
			m_aUserTextBox = new TextBox();
			m_aCustIDLabel = new Label();
			m_aCustIDTextBox = new TextBox();
			m_aOnlineSubHeader = new Label();
			m_aProtocolLabel = new Label();
			m_aProtocolComboBox = new ComboBox();
			m_aVersionLabel = new Label();
			m_aVersionComboBox = new ComboBox();
			m_aScaCheckBox = new CheckBox();
			m_aInternetLabel = new Label();
			m_aInternetTextBox = new TextBox();
			m_aTanProcLabel = new Label();
			m_aTanProcComboBox = new ComboBox();
			m_aKeyFileLabel = new Label();
			m_aKeyFileTextBox = new TextBox();
			m_aBrowseKeyFileButton = new Button();
			m_aCardSubHeader = new Label();
			m_aSecurePinCheckBox = new CheckBox();
			m_aAcctsListView = new ListView();
			m_aOKButton = new Button();
			m_aCancelButton = new Button();

			m_aTabControl.SuspendLayout();
			m_aContactTabPage.SuspendLayout();
			m_aExtrasTabPage.SuspendLayout();
			m_aAcctsTabPage.SuspendLayout();
			SuspendLayout();

			AutoScaleMode = AutoScaleMode.Dpi;
			AutoScaleDimensions = new SizeF(96, 96);

			int TABS_WIDTH = 464;
			int TABS_HEIGHT = 320;

			int LABEL_HOFF = 16;
			int LABEL_WIDTH = 144;
			int TEXTBOX_HOFF = LABEL_HOFF + LABEL_WIDTH + 16;
			int TEXTBOX_WIDTH = TABS_WIDTH - TEXTBOX_HOFF - 16;
			int TABS_INWIDTH = TABS_WIDTH - 2 * 16;

			base.Font = FinUI.FormFont;
			base.ForeColor = FinUI.FormTextColor;
			base.BackColor = FinUI.CommandPanelColor;

			FormBorderStyle = FormBorderStyle.Sizable;
			ControlBox = false;
			ShowInTaskbar = false;
			base.Text = sCaption;
			SizeGripStyle = SizeGripStyle.Hide;
			ClientSize = new Size(488, 384);
			MinimumSize = Size;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = m_aOKButton;
			CancelButton = m_aCancelButton;

			m_aTabControl.Bounds = new Rectangle(8, 8, 472, 336);
			m_aTabControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right;
			m_aTabControl.Parent = this;

			m_aContactTabPage.Text = "Eigenschaften";
			m_aContactTabPage.BackColor = FinUI.FormFillColor;
			m_aContactTabPage.Bounds = new Rectangle(0, 0, TABS_WIDTH, TABS_HEIGHT);
			m_aContactTabPage.Parent = m_aTabControl;

			m_aExtrasTabPage.Text = "Extras";
			m_aExtrasTabPage.BackColor = FinUI.FormFillColor;
			m_aExtrasTabPage.Bounds = new Rectangle(0, 0, TABS_WIDTH, TABS_HEIGHT);
			m_aExtrasTabPage.Parent = m_aTabControl;

			m_aAcctsTabPage.Text = "Konten";
			m_aAcctsTabPage.BackColor = FinUI.FormFillColor;
			m_aAcctsTabPage.Bounds = new Rectangle(0, 0, TABS_WIDTH, TABS_HEIGHT);
			m_aAcctsTabPage.Parent = m_aTabControl;

			int LINE_Y = 16;

			m_aContactNameLabel.Font = FinUI.FormFont;
			m_aContactNameLabel.ForeColor = FinUI.LabelColor;
			m_aContactNameLabel.Text = "Bezeichnung:";
			m_aContactNameLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aContactNameLabel.Bounds = new Rectangle(LABEL_HOFF, LINE_Y, LABEL_WIDTH, 21);

			m_aContactNameTextBox.Font = FinUI.FormFont;
			m_aContactNameTextBox.ForeColor = FinUI.ControlForeColor;
			m_aContactNameTextBox.MaxLength = 256;
			m_aContactNameTextBox.Bounds = new Rectangle(TEXTBOX_HOFF, LINE_Y, TEXTBOX_WIDTH, 21);
			m_aContactNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			LINE_Y += 3 * 8;

			m_aUserSubHeader.Font = FinUI.SubHeadingTextFont;
			m_aUserSubHeader.ForeColor = FinUI.SubHeadingTextColor;
			m_aUserSubHeader.Text = "Benutzerdaten";
			m_aUserSubHeader.TextAlign = ContentAlignment.MiddleLeft;
			m_aUserSubHeader.Bounds = new Rectangle(LABEL_HOFF, LINE_Y, TABS_INWIDTH, 20);

			LINE_Y += 3 * 8;

			m_aBankCodeLabel.Font = FinUI.FormFont;
			m_aBankCodeLabel.ForeColor = FinUI.LabelColor;
			m_aBankCodeLabel.Text = "Bankleitzahl:";
			m_aBankCodeLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aBankCodeLabel.Bounds = new Rectangle(LABEL_HOFF, LINE_Y, LABEL_WIDTH, 21);

			m_aBankCodeTextBox.Font = FinUI.FormFont;
			m_aBankCodeTextBox.ForeColor = FinUI.ControlForeColor;
			m_aBankCodeTextBox.MaxLength = 8;
			m_aBankCodeTextBox.Bounds = new Rectangle(TEXTBOX_HOFF, LINE_Y, TEXTBOX_WIDTH, 21);
			m_aBankCodeTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			LINE_Y += 3 * 8;

			m_aUserLabel.Font = FinUI.FormFont;
			m_aUserLabel.ForeColor = FinUI.LabelColor;
			m_aUserLabel.Text = "Benutzerkennung:";
			m_aUserLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aUserLabel.Bounds = new Rectangle(LABEL_HOFF, LINE_Y, LABEL_WIDTH, 21);

			m_aUserTextBox.Font = FinUI.FormFont;
			m_aUserTextBox.ForeColor = FinUI.ControlForeColor;
			m_aUserTextBox.MaxLength = 30;
			m_aUserTextBox.Bounds = new Rectangle(TEXTBOX_HOFF, LINE_Y, TEXTBOX_WIDTH, 21);
			m_aUserTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			LINE_Y += 3 * 8;

			m_aCustIDLabel.Font = FinUI.FormFont;
			m_aCustIDLabel.ForeColor = FinUI.LabelColor;
			m_aCustIDLabel.Text = "Kunden-ID:";
			m_aCustIDLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aCustIDLabel.Bounds = new Rectangle(LABEL_HOFF, LINE_Y, LABEL_WIDTH, 21);

			m_aCustIDTextBox.Font = FinUI.FormFont;
			m_aCustIDTextBox.ForeColor = FinUI.ControlForeColor;
			m_aCustIDTextBox.MaxLength = 30;
			m_aCustIDTextBox.Bounds = new Rectangle(TEXTBOX_HOFF, LINE_Y, TEXTBOX_WIDTH, 21);
			m_aCustIDTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			LINE_Y += 3 * 8;

			m_aOnlineSubHeader.Font = FinUI.SubHeadingTextFont;
			m_aOnlineSubHeader.ForeColor = FinUI.SubHeadingTextColor;
			m_aOnlineSubHeader.Text = "";
			m_aOnlineSubHeader.TextAlign = ContentAlignment.MiddleLeft;
			m_aOnlineSubHeader.Bounds = new Rectangle(LABEL_HOFF, LINE_Y, TABS_INWIDTH, 20);

			LINE_Y += 3 * 8;

			m_aProtocolLabel.Font = FinUI.FormFont;
			m_aProtocolLabel.ForeColor = FinUI.LabelColor;
			m_aProtocolLabel.Text = "Sicherheitsprofil:";
			m_aProtocolLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aProtocolLabel.Bounds = new Rectangle(LABEL_HOFF, LINE_Y, LABEL_WIDTH, 21);

			m_aProtocolComboBox.Font = FinUI.FormFont;
			m_aProtocolComboBox.ForeColor = FinUI.ControlForeColor;
			m_aProtocolComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			m_aProtocolComboBox.Bounds = new Rectangle(TEXTBOX_HOFF, LINE_Y, TEXTBOX_WIDTH, 21);
			m_aProtocolComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			LINE_Y += 3 * 8;

			m_aVersionLabel.Font = FinUI.FormFont;
			m_aVersionLabel.ForeColor = FinUI.LabelColor;
			m_aVersionLabel.Text = "Version:";
			m_aVersionLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aVersionLabel.Bounds = new Rectangle(LABEL_HOFF, LINE_Y, LABEL_WIDTH, 21);

			m_aVersionComboBox.Font = FinUI.FormFont;
			m_aVersionComboBox.ForeColor = FinUI.ControlForeColor;
			m_aVersionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			m_aVersionComboBox.Bounds = new Rectangle(TEXTBOX_HOFF, LINE_Y, TEXTBOX_WIDTH, 21);
			m_aVersionComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			m_aVersionComboBox.Items.Add("HBCI 2.0.1");
			m_aVersionComboBox.Items.Add("HBCI 2.1");
			m_aVersionComboBox.Items.Add("HBCI 2.2");
			m_aVersionComboBox.Items.Add("FinTS 3.0");

			LINE_Y += 3 * 8;

			m_aScaCheckBox.Font = FinUI.FormFont;
			m_aScaCheckBox.ForeColor = FinUI.ControlForeColor;
			m_aScaCheckBox.Text = "Starke Kundenauthentifizierung (SCA)";
			m_aScaCheckBox.FlatStyle = FlatStyle.System;
			m_aScaCheckBox.ThreeState = true;
			m_aScaCheckBox.Bounds = new Rectangle(TEXTBOX_HOFF, LINE_Y, TEXTBOX_WIDTH, 24);
			m_aScaCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			LINE_Y += 3 * 8;

			m_aInternetLabel.Font = FinUI.FormFont;
			m_aInternetLabel.ForeColor = FinUI.LabelColor;
			m_aInternetLabel.Text = "Internetadresse:";
			m_aInternetLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aInternetLabel.Bounds = new Rectangle(LABEL_HOFF, LINE_Y, LABEL_WIDTH, 21);

			m_aInternetTextBox.Font = FinUI.FormFont;
			m_aInternetTextBox.ForeColor = FinUI.ControlForeColor;
			m_aInternetTextBox.MaxLength = 256;
			m_aInternetTextBox.Bounds = new Rectangle(TEXTBOX_HOFF, LINE_Y, TEXTBOX_WIDTH, 21);
			m_aInternetTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			LINE_Y += 3 * 8;

			m_aTanProcLabel.Font = FinUI.FormFont;
			m_aTanProcLabel.ForeColor = FinUI.LabelColor;
			m_aTanProcLabel.Text = "TAN-Verfahren:";
			m_aTanProcLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aTanProcLabel.Bounds = new Rectangle(LABEL_HOFF, LINE_Y, LABEL_WIDTH, 21);

			m_aTanProcComboBox.Font = FinUI.FormFont;
			m_aTanProcComboBox.ForeColor = FinUI.ControlForeColor;
			m_aTanProcComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			m_aTanProcComboBox.Bounds = new Rectangle(TEXTBOX_HOFF, LINE_Y, TEXTBOX_WIDTH, 21);
			m_aTanProcComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			LINE_Y += 3 * 8;

			m_aKeyFileLabel.Font = FinUI.FormFont;
			m_aKeyFileLabel.ForeColor = FinUI.LabelColor;
			m_aKeyFileLabel.Text = "Schlüsseldatei:";
			m_aKeyFileLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aKeyFileLabel.Bounds = new Rectangle(LABEL_HOFF, LINE_Y, LABEL_WIDTH, 21);

			m_aKeyFileTextBox.Font = FinUI.FormFont;
			m_aKeyFileTextBox.ForeColor = FinUI.ControlForeColor;
			m_aKeyFileTextBox.MaxLength = 260;
			m_aKeyFileTextBox.Bounds = new Rectangle(TEXTBOX_HOFF, LINE_Y, TEXTBOX_WIDTH - 32, 21);
			m_aKeyFileTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			m_aBrowseKeyFileButton.ForeColor = FinUI.ControlForeColor;
			m_aBrowseKeyFileButton.FlatStyle = FlatStyle.System;
			m_aBrowseKeyFileButton.Text = "...";
			m_aBrowseKeyFileButton.Bounds = new Rectangle(TEXTBOX_HOFF + TEXTBOX_WIDTH - 24, LINE_Y, 24, 21);
			m_aBrowseKeyFileButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;

			LINE_Y = 16;

			m_aCardSubHeader.Font = FinUI.SubHeadingTextFont;
			m_aCardSubHeader.ForeColor = FinUI.SubHeadingTextColor;
			m_aCardSubHeader.Text = "Chipkartenunterstützung";
			m_aCardSubHeader.TextAlign = ContentAlignment.MiddleLeft;
			m_aCardSubHeader.Bounds = new Rectangle(LABEL_HOFF, LINE_Y, TABS_INWIDTH, 20);

			LINE_Y += 3 * 8;

			m_aSecurePinCheckBox.Font = FinUI.FormFont;
			m_aSecurePinCheckBox.ForeColor = FinUI.ControlForeColor;
			m_aSecurePinCheckBox.Text = "Sichere PIN-Eingabe";
			m_aSecurePinCheckBox.FlatStyle = FlatStyle.System;
			m_aSecurePinCheckBox.Bounds = new Rectangle(TEXTBOX_HOFF, LINE_Y, TEXTBOX_WIDTH, 24);
			m_aSecurePinCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			m_aAcctsListView.Font = FinUI.FormFont;
			m_aAcctsListView.ForeColor = FinUI.ControlForeColor;
			m_aAcctsListView.BorderStyle = BorderStyle.None;
			m_aAcctsListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			m_aAcctsListView.FullRowSelect = true;
			m_aAcctsListView.MultiSelect = false;
			m_aAcctsListView.Sorting = SortOrder.Ascending;
			m_aAcctsListView.View = View.Details;
			m_aAcctsListView.Dock = DockStyle.Fill;
			m_aAcctsListView.Columns.Add("Kontonummer", 96, HorizontalAlignment.Left);
			m_aAcctsListView.Columns.Add("BLZ", 64, HorizontalAlignment.Left);
			m_aAcctsListView.Columns.Add("Kunden-ID", 96, HorizontalAlignment.Left);
			m_aAcctsListView.Columns.Add("IBAN", 160, HorizontalAlignment.Left);
			m_aAcctsListView.Columns.Add("BIC", 96, HorizontalAlignment.Left);
			m_aAcctsListView.Columns.Add("Kontobezeichnung", 128, HorizontalAlignment.Left);
			m_aAcctsListView.Columns.Add("Kontoinhaber", 176, HorizontalAlignment.Left);

			m_aOKButton.Font = FinUI.FormFont;
			m_aOKButton.ForeColor = FinUI.ControlForeColor;
			m_aOKButton.FlatStyle = FlatStyle.System;
			m_aOKButton.Text = "OK";
			m_aOKButton.Bounds = new Rectangle(296, 352, 88, 24);
			m_aOKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			m_aCancelButton.Font = FinUI.FormFont;
			m_aCancelButton.ForeColor = FinUI.ControlForeColor;
			m_aCancelButton.FlatStyle = FlatStyle.System;
			m_aCancelButton.DialogResult = DialogResult.Cancel;
			m_aCancelButton.Text = "Abbrechen";
			m_aCancelButton.Bounds = new Rectangle(392, 352, 88, 24);
			m_aCancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			m_aContactNameLabel.Parent = m_aContactTabPage;
			m_aContactNameTextBox.Parent = m_aContactTabPage;
			m_aUserSubHeader.Parent = m_aContactTabPage;
			m_aBankCodeLabel.Parent = m_aContactTabPage;
			m_aBankCodeTextBox.Parent = m_aContactTabPage;
			m_aUserLabel.Parent = m_aContactTabPage;
			m_aUserTextBox.Parent = m_aContactTabPage;
			m_aCustIDLabel.Parent = m_aContactTabPage;
			m_aCustIDTextBox.Parent = m_aContactTabPage;
			m_aOnlineSubHeader.Parent = m_aContactTabPage;
			m_aProtocolLabel.Parent = m_aContactTabPage;
			m_aProtocolComboBox.Parent = m_aContactTabPage;
			m_aVersionLabel.Parent = m_aContactTabPage;
			m_aVersionComboBox.Parent = m_aContactTabPage;
			m_aScaCheckBox.Parent = m_aContactTabPage;
			m_aTanProcLabel.Parent = m_aContactTabPage;
			m_aTanProcComboBox.Parent = m_aContactTabPage;
			m_aInternetLabel.Parent = m_aContactTabPage;
			m_aInternetTextBox.Parent = m_aContactTabPage;
			m_aKeyFileLabel.Parent = m_aContactTabPage;
			m_aKeyFileTextBox.Parent = m_aContactTabPage;
			m_aBrowseKeyFileButton.Parent = m_aContactTabPage;

			m_aCardSubHeader.Parent = m_aExtrasTabPage;
			m_aSecurePinCheckBox.Parent = m_aExtrasTabPage;

			m_aAcctsListView.Parent = m_aAcctsTabPage;

			m_aOKButton.Parent = this;
			m_aCancelButton.Parent = this;

			m_aTabControl.ResumeLayout(false);
			m_aContactTabPage.ResumeLayout(false);
			m_aExtrasTabPage.ResumeLayout(false);
			m_aAcctsTabPage.ResumeLayout(false);

			ResumeLayout(false);

			m_aVersionComboBox.SelectedIndexChanged += VersionComboBox_SelectedIndexChanged;
			m_aBrowseKeyFileButton.Click += BrowseKeyFileButton_Click;
			m_aOKButton.Click += OKButton_Click;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Fills the controls from aContact, then runs the dialog modally.
		/// </summary>
		public DialogResult ShowDialog(FinContact aContact)
		{
			// Stored first because _ResetTanProcs, and the version handler fired by
			// _SetFinTSVersion, both read m_aContact.
			m_aContact = aContact;

			// Must run before _SelectProtocol, whose _SetTanProc call searches these items.
			_ResetTanProcs();

			m_aContactNameTextBox.Text = aContact.ContactName;
			m_aBankCodeTextBox.Text = aContact.BankCode;
			m_aUserTextBox.Text = aContact.UserID;
			m_aCustIDTextBox.Text = aContact.DefaultCustID;
			m_aInternetTextBox.Text = aContact.CommAddress;

			// The shared box holds the TAN medium for PIN/TAN contacts and the security media ID
			// otherwise. For stored-key contacts, _SelectProtocol then overwrites it with
			// placeholder text.
			if (aContact.IsPinTan)
			{
				m_aKeyFileTextBox.Text = aContact.TanMediaName;
			}
			else
			{
				m_aKeyFileTextBox.Text = aContact.SecurityMediaID;
			}

			_SelectProtocol(aContact);
			_SetFinTSVersion(aContact.FinTSVersion);

			// Only smart-card contacts can edit secure PIN entry. For all others the box is
			// disabled, so _ReadOut leaves the stored flag alone.
			if (aContact.SecurityMediaType == FinSecurityMediaType.SmartCard)
			{
				m_aSecurePinCheckBox.Enabled = true;
				m_aSecurePinCheckBox.Checked = aContact.EnableSecurePinEntry;
			}
			else
			{
				m_aSecurePinCheckBox.Enabled = false;
				m_aSecurePinCheckBox.Checked = false;
			}

			// Clearing Parent removes the tab, and the else branch re-attaches it.
			if (m_fHideAccounts || aContact.UPD == null)
			{
				m_aAcctsTabPage.Parent = null;
			}
			else
			{
				foreach (FinAcctInfo aAcctInfo in aContact.UPD)
				{
					ListViewItem aAcctItem = new ListViewItem();

					aAcctItem.Text = aAcctInfo.AcctNo;
					aAcctItem.Font = FinUI.FormBoldFont;
					aAcctItem.UseItemStyleForSubItems = false;
					aAcctItem.SubItems.Add(aAcctInfo.BankCode);
					aAcctItem.SubItems.Add(aAcctInfo.CustID);
					aAcctItem.SubItems.Add(aAcctInfo.IBAN);
					aAcctItem.SubItems.Add(aAcctInfo.BIC);
					aAcctItem.SubItems.Add(aAcctInfo.AcctName);
					aAcctItem.SubItems.Add(aAcctInfo.AcctHolderName);

					m_aAcctsListView.Items.Add(aAcctItem);
				}

				m_aAcctsTabPage.Parent = m_aTabControl;
			}

			// The dialog always opens on the first tab.
			m_aTabControl.SelectedIndex = 0;

			// Returns OK only after _ReadOut has succeeded and written back. Cancel or Esc returns
			// Cancel.
			return ShowDialog();
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// SCA can only be chosen for PIN/TAN contacts from FinTS 3.0 up. Dropping below that
		/// clears and disables the checkbox, so _ReadOut saves SCA as Default. For other contacts
		/// this handler changes nothing.
		/// </summary>
		private void VersionComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_aContact.IsPinTan)
			{
				if (_GetFinTSVersion() >= 300)
				{
					m_aScaCheckBox.Enabled = true;
				}
				else
				{
					m_aScaCheckBox.CheckState = CheckState.Unchecked;
					m_aScaCheckBox.Enabled = false;
				}
			}
		}

		private void BrowseKeyFileButton_Click(object sender, EventArgs e)
		{
			// A null result keeps the current path.
			string s = FinAdmin.BrowseForKeyFile(m_aKeyFileTextBox.Text, false);
			if (s != null)
			{
				m_aKeyFileTextBox.Text = s;
			}
		}

		private void OKButton_Click(object sender, EventArgs e)
		{
			// On failure no DialogResult is set, so the dialog stays open with focus on the
			// offending field.
			if (_ReadOut())
			{
				DialogResult = DialogResult.OK;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Sets the sub-heading, the SCA state and which fields are editable, based on IsPinTan and
		/// SecurityMediaType.
		/// </summary>
		private void _SelectProtocol(FinContact aContact)
		{
			string aProtocolHeader = "FinTS";

			if (aContact.IsPinTan)
			{
				if (aContact.FinTSVersion >= 300)
				{
					aProtocolHeader = "FinTS PIN/TAN";

					// The tri-state checkbox maps SCA three ways. Any value other than Enabled or
					// Disabled shows as indeterminate, which _ReadOut saves back as Default.
					switch (aContact.StrongCustomerAuthentication)
					{
						case FinContactSCA.RequestSCA:
							m_aScaCheckBox.CheckState = CheckState.Checked;
							break;
						case FinContactSCA.NoSCA:
							m_aScaCheckBox.CheckState = CheckState.Unchecked;
							break;
						default:
							m_aScaCheckBox.CheckState = CheckState.Indeterminate;
							break;
					}

					m_aScaCheckBox.Enabled = true;
				}
				else
				{
					aProtocolHeader = "HBCI+ PIN/TAN";

					m_aScaCheckBox.CheckState = CheckState.Unchecked;
					m_aScaCheckBox.Enabled = false;
				}

				m_aTanProcComboBox.Enabled = true;
				_SetTanProc(aContact.SecurityFunction);

				// The profile combo stays disabled for PIN/TAN contacts, so _ReadOut never changes
				// their security procedure codes.
				m_aProtocolComboBox.Enabled = false;

				m_aKeyFileLabel.Text = "TAN-Medium:";
				m_aKeyFileTextBox.Enabled = true;
				m_aBrowseKeyFileButton.Enabled = false;
			}
			else
			{
				m_aScaCheckBox.CheckState = CheckState.Unchecked;
				m_aScaCheckBox.Enabled = false;

				m_aTanProcComboBox.Enabled = false;
				// Clearing the selection makes _GetTanProc return 0 for non-PIN/TAN contacts.
				m_aTanProcComboBox.SelectedIndex = -1;

				switch (aContact.SecurityMediaType)
				{
					case FinSecurityMediaType.KeyFile:
						aProtocolHeader = "HBCI Schlüsseldatei";

						m_aProtocolComboBox.Enabled = true;

						m_aKeyFileLabel.Text = "Schlüsseldatei:";
						m_aKeyFileTextBox.Enabled = true;
						m_aBrowseKeyFileButton.Enabled = true;
						break;

					case FinSecurityMediaType.SmartCard:
						aProtocolHeader = "HBCI Chipkarte";

						m_aProtocolComboBox.Enabled = true;

						m_aKeyFileLabel.Text = "Chipkarte-ID:";
						m_aKeyFileTextBox.Enabled = false;
						m_aBrowseKeyFileButton.Enabled = false;
						break;

					case FinSecurityMediaType.Void:
						aProtocolHeader = "HBCI RSA-Schlüssel";

						m_aProtocolComboBox.Enabled = true;

						m_aKeyFileLabel.Text = "Schlüssel:";
						m_aKeyFileTextBox.Text = "In Zugangsdaten gespeichert";
						m_aKeyFileTextBox.Enabled = false;
						m_aBrowseKeyFileButton.Enabled = false;
						break;
				}
			}

			// m_vProfiles lines up index for index with the combo items, and IndexOf finds the
			// contact's profile because _DetermineAvailableProfiles always includes it.
			m_vProfiles = _DetermineAvailableProfiles(aContact);
			m_aProtocolComboBox.DataSource = m_vProfiles;
			m_aProtocolComboBox.SelectedIndex = Array.IndexOf(m_vProfiles, aContact.SecurityProfile);

			m_aOnlineSubHeader.Text = aProtocolHeader;
		}

		/// <summary>
		/// Maps a stored version to a combo row, for example 0x00DC selects index 2, "HBCI 2.2".
		/// Unknown values select nothing, which _GetFinTSVersion reads back as 0.
		/// </summary>
		private void _SetFinTSVersion(int nFinTSVersion)
		{
			switch (nFinTSVersion)
			{
				case 0x00C9:
					m_aVersionComboBox.SelectedIndex = 0;
					break;

				case 0x00D2:
					m_aVersionComboBox.SelectedIndex = 1;
					break;

				case 0x00DC:
					m_aVersionComboBox.SelectedIndex = 2;
					break;

				case 0x012C:
					m_aVersionComboBox.SelectedIndex = 3;
					break;

				default:
					m_aVersionComboBox.SelectedIndex = -1;
					break;
			}
		}

		/// <summary>
		/// Inverse of _SetFinTSVersion. Only index 3 returns 0x012C (300), so it is the only row
		/// that passes the "&gt;= 300" checks.
		/// </summary>
		private int _GetFinTSVersion()
		{
			switch (m_aVersionComboBox.SelectedIndex)
			{
				case 0:
					return 0x00C9;
				case 1:
					return 0x00D2;
				case 2:
					return 0x00DC;
				case 3:
					return 0x012C;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Selects the first item whose SecurityFunction matches, or nothing if none matches.
		/// </summary>
		private void _SetTanProc(int nSecFunc)
		{
			for (int i = 0; i < m_aTanProcComboBox.Items.Count; ++i)
			{
				FinTanProcInfo aTanProcInfo = (FinTanProcInfo)m_aTanProcComboBox.Items[i];

				if (aTanProcInfo.SecurityFunction == nSecFunc)
				{
					m_aTanProcComboBox.SelectedIndex = i;
					return;
				}
			}

			m_aTanProcComboBox.SelectedIndex = -1;
		}

		private int _GetTanProc()
		{
			// Nothing is selected for non-PIN/TAN contacts or an unmatched function, giving 0.
			FinTanProcInfo aTanProcInfo = (FinTanProcInfo)m_aTanProcComboBox.SelectedItem;
			if (aTanProcInfo == null)
				return 0;

			return aTanProcInfo.SecurityFunction;
		}

		private void _ResetTanProcs()
		{
			// The list stays empty when the contact has no BPD or is not PIN/TAN.
			m_aTanProcComboBox.Items.Clear();

			if ((m_aContact.BPD != null) && m_aContact.IsPinTan)
			{
				FinTanProcInfo[] vTanProcInfos = FinTanProcInfo.GetAllowedTanProcs(m_aContact);
				if (vTanProcInfos != null)
				{
					m_aTanProcComboBox.Items.AddRange(vTanProcInfos);
				}
			}
		}

		/// <summary>
		/// Validates in order: name, bank code, user ID, customer ID, address, then key file. It
		/// writes to m_aContact only after every check passes, so a false return leaves the contact
		/// untouched.
		/// </summary>
		private bool _ReadOut()
		{
			string sContactName = m_aContactNameTextBox.Text.Trim();
			string sBankCode = m_aBankCodeTextBox.Text.Trim();
			string sUserID = m_aUserTextBox.Text.Trim();
			string sCustID = m_aCustIDTextBox.Text.Trim();
			string sInternet = m_aInternetTextBox.Text.Trim();
			string sKeyFile = m_aKeyFileTextBox.Text.Trim();

			if (sContactName == "")
			{
				MessageBox.Show("Bitte geben Sie eine Bezeichnung für diesen Bankzugang ein.", Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				m_aContactNameTextBox.Select();
				return false;
			}

			// A name such as "Giro/Privat" is rejected.
			if (sContactName.IndexOfAny(g_vchInvalidChars) >= 0)
			{
				MessageBox.Show("Die eingegebene Bezeichnung enthält nicht erlaubte Sonderzeichen. Bitte geben Sie eine Bezeichnung möglichst ohne Sonderzeichen ein.", Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				m_aContactNameTextBox.SelectAll();
				m_aContactNameTextBox.Select();
				return false;
			}

			// Needs exactly eight digits, so "1234567" and "1234567X" both fail.
			if ((sBankCode.Length != 8) || !FinUtil.IsDigits(sBankCode))
			{
				MessageBox.Show("Die angegebene Bankleitzahl ist ungültig. Bitte geben Sie eine Bankleitzahl mit genau acht Ziffern ein.", Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				m_aBankCodeTextBox.SelectAll();
				m_aBankCodeTextBox.Select();
				return false;
			}

			if (sUserID == "")
			{
				MessageBox.Show("Bitte geben Sie eine Benutzerkennung, bzw. Anmeldekontonummer für diesen Bankzugang ein.", Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				m_aUserTextBox.Select();
				return false;
			}

			if (sUserID.Length > 30)
			{
				MessageBox.Show("Die Benutzerkennung kann nicht länger als 30 Zeichen sein. Bitte geben Sie eine kürzere Benutzerkennung ein.", Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				m_aUserTextBox.SelectAll();
				m_aUserTextBox.Select();
				return false;
			}

			if (sCustID.Length > 30)
			{
				MessageBox.Show("Die Kunden-ID kann nicht länger als 30 Zeichen sein. Bitte geben Sie eine kürzere Kunden-ID ein.", Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				m_aCustIDTextBox.SelectAll();
				m_aCustIDTextBox.Select();
				return false;
			}

			// The service itself is not editable here, and the address is checked against the
			// contact's current one. No message is shown at this point.
			FinCommService nCommService = m_aContact.CommService;

			if (!FinAdmin.ValidateCommAddress(nCommService, sInternet))
			{
				m_aInternetTextBox.SelectAll();
				m_aInternetTextBox.Select();
				return false;
			}

			// The box is enabled only for key-file and PIN/TAN contacts, and only key files get
			// these checks.
			if (m_aKeyFileTextBox.Enabled)
			{
				if (m_aContact.SecurityMediaType == FinSecurityMediaType.KeyFile)
				{
					if (sKeyFile == "")
					{
						MessageBox.Show("Bitte wählen Sie die Schlüsseldatei für diesen Bankzugang.", Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						m_aKeyFileTextBox.SelectAll();
						m_aKeyFileTextBox.Select();
						return false;
					}

					char[] vchFullPathInvalidChars = Path.GetInvalidPathChars();
					if (sKeyFile.IndexOfAny(vchFullPathInvalidChars) >= 0)
					{
						MessageBox.Show("In der Pfadangabe zur Schlüsseldatei sind ungültige Sonderzeichen enthalten. Bitte geben Sie einen gültigen Dateinamen ein.", Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						m_aKeyFileTextBox.SelectAll();
						m_aKeyFileTextBox.Select();
						return false;
					}

					try
					{
						// A missing or unreadable file can still be accepted. The default button
						// is Cancel, so pressing Enter rejects it.
						if (File.Exists(sKeyFile) == false)
						{
							DialogResult nResult = MessageBox.Show("Die gewählte Schlüsseldatei existiert nicht. Wollen Sie die Pfadangabe für die Schlüsseldatei dennoch übernehmen?", Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
							if (nResult != DialogResult.OK)
							{
								m_aKeyFileTextBox.SelectAll();
								m_aKeyFileTextBox.Select();
								return false;
							}
						}
					}
					catch
					{
						DialogResult nResult = MessageBox.Show("Auf die gewählte Schlüsseldatei kann nicht zugegriffen werden. Wollen Sie die Pfadangabe für die Schlüsseldatei dennoch übernehmen?", Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
						if (nResult != DialogResult.OK)
						{
							m_aKeyFileTextBox.SelectAll();
							m_aKeyFileTextBox.Select();
							return false;
						}
					}
				}
			}

			// Read before any field of m_aContact is written.
			int nSecurityFunction = _GetTanProc();

			m_aContact.ContactName = sContactName;
			m_aContact.BankCode = sBankCode;
			m_aContact.UserID = sUserID;
			// An empty customer ID is stored as null.
			m_aContact.DefaultCustID = (sCustID == "") ? null : sCustID;
			m_aContact.FinTSVersion = _GetFinTSVersion();

			// A disabled checkbox always means Default, whatever state it displays.
			if (m_aScaCheckBox.Enabled)
			{
				switch (m_aScaCheckBox.CheckState)
				{
					case CheckState.Unchecked:
						m_aContact.StrongCustomerAuthentication = FinContactSCA.NoSCA;
						break;

					case CheckState.Checked:
						m_aContact.StrongCustomerAuthentication = FinContactSCA.RequestSCA;
						break;

					default:
						m_aContact.StrongCustomerAuthentication = FinContactSCA.Default;
						break;
				}
			}
			else
			{
				m_aContact.StrongCustomerAuthentication = FinContactSCA.Default;
			}

			if (m_aContact.SecurityFunction != nSecurityFunction)
			{
				m_aContact.SecurityFunction = nSecurityFunction;
			}
			m_aContact.SetCommService(nCommService, sInternet);

			// The filter function "MIM" is set only for Https, and cleared for every other
			// service.
			if (nCommService == FinCommService.Https)
				m_aContact.SetFilterFunction("MIM");
			else
				m_aContact.SetFilterFunction(null);

			if (m_aKeyFileTextBox.Enabled)
			{
				if (m_aContact.SecurityMediaType == FinSecurityMediaType.KeyFile)
				{
					m_aContact.SecurityMediaID = sKeyFile;
				}
				else if (m_aContact.IsPinTan)
				{
					// An empty TAN medium is stored as null.
					m_aContact.TanMediaName = (sKeyFile == "") ? null : sKeyFile;
				}
			}
			
			if (m_aProtocolComboBox.Enabled)
			{
				int nSelectedProfile = m_aProtocolComboBox.SelectedIndex;
				// A profile that is out of range or unselected keeps the contact's current codes.
				if ((nSelectedProfile >= 0) && (nSelectedProfile < m_vProfiles.Length))
				{
					m_aContact.SecurityProcCode = m_vProfiles[nSelectedProfile].SecurityProcCode;
					m_aContact.SecurityProcVersion = m_vProfiles[nSelectedProfile].SecurityProcVersion;
				}
			}

			if (m_aSecurePinCheckBox.Enabled)
			{
				m_aContact.EnableSecurePinEntry = m_aSecurePinCheckBox.Checked;
			}

			return true;
		}

		/// <summary>
		/// Intersects the BPD and media profile lists when both exist, using LINQ Intersect, which
		/// keeps BPD order and drops duplicates. When only one list exists it is used alone. The
		/// contact's own profile is appended if missing. For example, BPD {A,B,C}, media {B,C,D}
		/// and current A give {B,C,A}.
		/// </summary>
		private FinSecurityProfile[] _DetermineAvailableProfiles(FinContact aContact)
		{
			FinSecurityProfile[] vBpdProfiles = aContact.BPD?.SecurityMethodParam?.SecurityProfiles;
			FinSecurityProfile[] vKeyFileProfiles = aContact.SecurityMedia?.SecurityProfiles;
			List<FinSecurityProfile> vProfiles;

			if (vBpdProfiles != null && vKeyFileProfiles != null)
			{
				vProfiles = new List<FinSecurityProfile>(vBpdProfiles.Intersect(vKeyFileProfiles)); 
			}
			else if (vBpdProfiles != null)
			{
				vProfiles = new List<FinSecurityProfile>(vBpdProfiles);
			}
			else if (vKeyFileProfiles != null)
			{
				vProfiles = new List<FinSecurityProfile>(vKeyFileProfiles);
			}
			else
			{
				vProfiles = new List<FinSecurityProfile>();
			}

			if (vProfiles.Contains(aContact.SecurityProfile) == false)
			{
				vProfiles.Add(aContact.SecurityProfile);
			}

			return vProfiles.ToArray();
		}

		#endregion

		#region Fields

		/// <summary>
		/// Characters rejected in the contact name.
		/// </summary>
		private static readonly char[] g_vchInvalidChars = new char[]
		{
			'\"', '<', '>', '|', '\\', '/', ';', ':', '*', '?'
		};

		/// <summary>
		/// Set by ShowDialog(FinContact) and then read and written by the handlers and _ReadOut.
		/// </summary>
		private FinContact m_aContact;
		/// <summary>
		/// Same order as the protocol combo items, so a selected index is used directly as an array
		/// index.
		/// </summary>
		private FinSecurityProfile[] m_vProfiles;
		private bool m_fHideAccounts;

		private TabControl m_aTabControl;

		private TabPage m_aContactTabPage;
		private TabPage m_aExtrasTabPage;
		private TabPage m_aAcctsTabPage;

		private Label m_aContactNameLabel;
		private TextBox m_aContactNameTextBox;

		private Label m_aUserSubHeader;
		private Label m_aBankCodeLabel;
		private TextBox m_aBankCodeTextBox;
		private Label m_aUserLabel;
		private TextBox m_aUserTextBox;
		private Label m_aCustIDLabel;
		private TextBox m_aCustIDTextBox;

		private Label m_aOnlineSubHeader;
		private Label m_aProtocolLabel;
		private ComboBox m_aProtocolComboBox;
		private Label m_aVersionLabel;
		private ComboBox m_aVersionComboBox;
		private CheckBox m_aScaCheckBox;
		private Label m_aInternetLabel;
		private TextBox m_aInternetTextBox;
		private Label m_aTanProcLabel;
		private ComboBox m_aTanProcComboBox;
		private Label m_aKeyFileLabel;
		private TextBox m_aKeyFileTextBox;
		private Button m_aBrowseKeyFileButton;

		private Label m_aCardSubHeader;
		private CheckBox m_aSecurePinCheckBox;

		private ListView m_aAcctsListView;

		private Button m_aOKButton;
		private Button m_aCancelButton;

		#endregion
	}
}
