/*
 * Shows a modal dialog that asks the user for the values a FinCredential describes, such as an
 * input field and a secret field, for one FinContact, and writes the accepted values back into
 * that credential. Each public method stores its arguments in fields, runs the matching Delegate_
 * method on the form's thread through Invoke when needed, and then clears those fields again. The
 * credential's Options flags decide which rows are visible, which are masked, and when OK is
 * enabled. A challenge in the credential adds a helper window beside the dialog, and for HHDUC
 * challenges a USB device can return the TAN and close the dialog itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Galvira.FinTS;
using Galvira.FinTS.HHD;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Forms
{
	/// <summary>
	/// One instance can serve several requests in a row, because m_aContact, m_aCredential and
	/// m_sPrompt hold values only while a public call runs.
	/// </summary>
	public class FinCredentialForm : Form, IFinCredentialForm
	{
		/// <summary>
		/// The USB button shows the first text while idle and the second after a successful
		/// transmit; an error from the device switches it back to the first.
		/// </summary>
		private const string TXT_CHIPTANBUTTON = @"Senden an USB TAN-Generator";
		private const string TXT_CHIPTANBUSY   = @"Anzeige TAN-Generator beachten!";

		private Label     m_aHeadingLabel;
		private TextBox   m_aPromptTextBox;
		private Label     m_aContactNameLabel;
		private TextBox   m_aContactNameTextBox;
		private Label     m_aBankCodeLabel;
		private TextBox   m_aBankCodeTextBox;
		private Label     m_aUserLabel;
		private TextBox   m_aUserTextBox;
		private Label     m_aInputLabel;
		private TextBox   m_aInputTextBox;
		private Button    m_aChipTanUSBButton;
		private Label     m_aSecretLabel;
		private TextBox   m_aSecretTextBox;
		private CheckBox  m_aSaveCheckBox;
		private Panel     m_aPanel;
		private Button    m_aOKButton;
		private Button    m_aCancelButton;

		/// <summary>
		/// Used as owner for ShowDialog and the prompt window; when null the dialog shows in the
		/// taskbar instead.
		/// </summary>
		private IWin32Window m_aOwnerWindow;
		/// <summary>
		/// Created anew by each GetCredential that carries a challenge, placed and shown in OnLoad,
		/// and disposed in OnClosed.
		/// </summary>
		private Form         m_aTanHelperForm;

		private FinChallengeHHDUC m_aChallengeHHD;
		/// <summary>
		/// Created on the first HHDUC challenge and disposed in OnClosed, so the next challenge
		/// builds a fresh device object and attaches its events again.
		/// </summary>
		private FinHHDUSB         m_aChipTanUSB;

		private Form  m_aPromptWindow;
		private Label m_aPromptLabel;
		private string m_sPrompt;

		private FinContact    m_aContact;
		private FinCredential m_aCredential;
		private DialogResult  m_nResult;

		public FinCredentialForm(IWin32Window aOwnerWindow = null) : this(@"FinTS Sicherheit", aOwnerWindow)
		{
		}

		public FinCredentialForm(string sCaption, IWin32Window aOwnerWindow = null)
		{
			m_aOwnerWindow = aOwnerWindow;

			_InitializeComponent(sCaption);

			// Reading Handle creates the window handle now, so InvokeRequired answers correctly
			// when a public method is later called from a worker thread.
			var p = this.Handle;
		}

		/// <summary>
		/// Blocks until the dialog closes and returns true only for OK; in that case the
		/// credential's input, secret and SaveOptionChecked flag have been updated. Null arguments
		/// throw ArgumentNullException.
		/// </summary>
		public bool GetCredential(FinContact aContact, FinCredential aCredential)
		{
			if ((aContact == null) ||
				(aCredential == null))
			{
				throw new ArgumentNullException();
			}

			// Reset so a result left over from an earlier request cannot count as OK if the dialog
			// never returns one.
			m_nResult = DialogResult.None;

			m_aContact =    aContact;
			m_aCredential = aCredential;

			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(Delegate_GetCredentials));
			}
			else
			{
				Delegate_GetCredentials();
			}

			// Cleared so later event handlers or calls cannot reach this request's objects.
			m_aContact =    null;
			m_aCredential = null;

			return (m_nResult == DialogResult.OK);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Places the helper to the right of the dialog, shifting both left if needed. Example:
			// working area right edge 1280, dialog at X 800 and 540 wide, helper 400 wide; 800 +
			// 540 + 400 = 1740 exceeds 1280, so the dialog moves to 340 and the helper to 880.
			if (m_aTanHelperForm != null)
			{
				int nWidthForm  = this.Width;
				int nWidthHelp  = m_aTanHelperForm.Width;

				Point pt = this.DesktopLocation;
				Point pt2 = new Point(pt.X + nWidthForm, pt.Y);

				Rectangle rcWorked = Screen.GetWorkingArea(this);

				if ((pt2.X + nWidthHelp) > rcWorked.Right)
				{
					this.Left = rcWorked.Right - nWidthHelp - nWidthForm;

					pt2.X = rcWorked.Right - nWidthHelp;
				}

				m_aTanHelperForm.Location = pt2;
				m_aTanHelperForm.Show(this);
			}
		}

		/// <summary>
		/// Both helpers are released on every close, whatever the result.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			if (m_aTanHelperForm != null)
			{
				m_aTanHelperForm.Dispose();
				m_aTanHelperForm = null;
			}

			if (m_aChipTanUSB != null)
			{
				m_aChipTanUSB.Dispose();
				m_aChipTanUSB = null;
			}

			base.OnClosed(e);
		}

		/// <summary>
		/// Lays out the rows top to bottom with a running nTop: 16, 48, 176, 208, 240, 280, 312,
		/// 352, ending at 392, so the client area becomes 520 by 448 with the 56-high button panel.
		/// The USB button shares the input box's bounds and starts hidden. OK has no DialogResult
		/// so OKButton_Click decides; Cancel closes with Cancel.
		/// </summary>
		private void _InitializeComponent(string sCaption)
		{
			m_aHeadingLabel = new Label();
			m_aPromptTextBox = new TextBox();
			m_aContactNameLabel = new Label();
			m_aContactNameTextBox = new TextBox();
			m_aBankCodeLabel = new Label();
			m_aBankCodeTextBox = new TextBox();
			m_aUserLabel = new Label();
			m_aUserTextBox = new TextBox();
			m_aInputLabel = new Label();
			m_aInputTextBox = new TextBox();
			m_aChipTanUSBButton = new Button();
			m_aSecretLabel = new Label();
			m_aSecretTextBox = new TextBox();
			m_aSaveCheckBox = new CheckBox();
			m_aPanel = new Panel();
			m_aOKButton = new Button();
			m_aCancelButton = new Button();

			m_aPanel.SuspendLayout();
			this.SuspendLayout();

			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.AutoScaleDimensions = new SizeF(96F, 96F);

			this.Font = FinUI.FormFont;
			this.ForeColor = FinUI.FormTextColor;
			this.BackColor = FinUI.FormFillColor;

			this.FormBorderStyle = FormBorderStyle.Sizable;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.Text             = sCaption;

			this.SizeGripStyle = SizeGripStyle.Hide;
			this.ClientSize = new Size(520, 800);
			this.MinimumSize = new Size(320, 400);

			this.StartPosition    = FormStartPosition.CenterParent;
			this.AcceptButton     = m_aOKButton;
			this.CancelButton     = m_aCancelButton;

			int	nTop = 16;

			m_aHeadingLabel.Font = FinUI.HeadingTextFont;
			m_aHeadingLabel.ForeColor = FinUI.HeadingTextColor;
			m_aHeadingLabel.Bounds = new Rectangle(16, nTop, 488, 24);
			m_aHeadingLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			nTop += 32;

			m_aPromptTextBox.ReadOnly    = true;
			m_aPromptTextBox.Multiline   = true;
			m_aPromptTextBox.WordWrap    = true;
			m_aPromptTextBox.BorderStyle = BorderStyle.None;
			m_aPromptTextBox.Font       = FinUI.FormFont;
			m_aPromptTextBox.ForeColor  = FinUI.BodyTextColor;
			m_aPromptTextBox.BackColor  = FinUI.FormFillColor;
			m_aPromptTextBox.Bounds = new Rectangle(16, nTop, 488, 120);
			m_aPromptTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			nTop += 128;

			m_aContactNameLabel.Font    = FinUI.FormFont;
			m_aContactNameLabel.ForeColor = FinUI.LabelColor;
			m_aContactNameLabel.Text      = @"Bankzugang:";
			m_aContactNameLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aContactNameLabel.Bounds    = new Rectangle(16, nTop, 128, 21);
			m_aContactNameLabel.Anchor    = AnchorStyles.Bottom | AnchorStyles.Left;
			m_aContactNameTextBox.Font    = FinUI.FormFont;
			m_aContactNameTextBox.ForeColor = FinUI.ControlForeColor;
			m_aContactNameTextBox.ReadOnly  = true;
			m_aContactNameTextBox.Bounds    = new Rectangle(160, nTop, 344, 21);
			m_aContactNameTextBox.Anchor    = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			nTop += 32;

			m_aBankCodeLabel.Font    = FinUI.FormFont;
			m_aBankCodeLabel.ForeColor = FinUI.LabelColor;
			m_aBankCodeLabel.Text      = @"Bankleitzahl:";
			m_aBankCodeLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aBankCodeLabel.Bounds    = new Rectangle(16, nTop, 128, 21);
			m_aBankCodeLabel.Anchor    = AnchorStyles.Bottom | AnchorStyles.Left;
			m_aBankCodeTextBox.Font    = FinUI.FormFont;
			m_aBankCodeTextBox.ForeColor = FinUI.ControlForeColor;
			m_aBankCodeTextBox.ReadOnly  = true;
			m_aBankCodeTextBox.Bounds    = new Rectangle(160, nTop, 344, 21);
			m_aBankCodeTextBox.Anchor    = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			nTop += 32;

			m_aUserLabel.Font    = FinUI.FormFont;
			m_aUserLabel.ForeColor = FinUI.LabelColor;
			m_aUserLabel.Text      = @"Benutzerkennung:";
			m_aUserLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aUserLabel.Bounds    = new Rectangle(16, nTop, 128, 21);
			m_aUserLabel.Anchor    = AnchorStyles.Bottom | AnchorStyles.Left;
			m_aUserTextBox.Font    = FinUI.FormFont;
			m_aUserTextBox.ForeColor = FinUI.ControlForeColor;
			m_aUserTextBox.ReadOnly  = true;
			m_aUserTextBox.Bounds    = new Rectangle(160, nTop, 344, 21);
			m_aUserTextBox.Anchor    = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			nTop += 40;

			m_aInputLabel.Font      = FinUI.FormFont;
			m_aInputLabel.ForeColor = FinUI.LabelColor;
			m_aInputLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aInputLabel.Bounds    = new Rectangle(16, nTop, 128, 21);
			m_aInputLabel.Anchor    = AnchorStyles.Bottom | AnchorStyles.Left;
			m_aInputTextBox.Font      = FinUI.FormFont;
			m_aInputTextBox.ForeColor = FinUI.ControlForeColor;
			m_aInputTextBox.Bounds    = new Rectangle(160, nTop, 344, 21);
			m_aInputTextBox.Anchor    = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			m_aChipTanUSBButton.Font = FinUI.FormFont;
			m_aChipTanUSBButton.FlatStyle = FlatStyle.System;
			m_aChipTanUSBButton.Text = TXT_CHIPTANBUTTON;
			m_aChipTanUSBButton.Bounds = new Rectangle(160, nTop, 344, 21);
			m_aChipTanUSBButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_aChipTanUSBButton.Visible = false;

			nTop += 32;

			m_aSecretLabel.Font      = FinUI.FormFont;
			m_aSecretLabel.ForeColor = FinUI.LabelColor;
			m_aSecretLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aSecretLabel.Bounds    = new Rectangle(16, nTop, 128, 21);
			m_aSecretLabel.Anchor    = AnchorStyles.Bottom | AnchorStyles.Left;
			m_aSecretTextBox.Font      = FinUI.FormFont;
			m_aSecretTextBox.ForeColor = FinUI.ControlForeColor;
			m_aSecretTextBox.Bounds    = new Rectangle(160, nTop, 344, 21);
			m_aSecretTextBox.Anchor    = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			nTop += 40;

			m_aSaveCheckBox.Font     = FinUI.FormFont;
			m_aSaveCheckBox.ForeColor = FinUI.ControlForeColor;
			m_aSaveCheckBox.FlatStyle = FlatStyle.System;
			m_aSaveCheckBox.Bounds    = new Rectangle(160, nTop, 344, 20);
			m_aSaveCheckBox.Anchor    = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			nTop += 40;

			this.ClientSize    = new Size(520, nTop + 56);
			m_aPanel.BackColor = FinUI.CommandPanelColor;
			m_aPanel.Bounds    = new Rectangle(0, nTop, 520, 56);
			m_aPanel.Dock      = DockStyle.Bottom;
			m_aOKButton.Font     = FinUI.FormFont;
			m_aOKButton.FlatStyle  = FlatStyle.System;
			m_aOKButton.DialogResult = DialogResult.None;
			m_aOKButton.Text         = @"OK";
			m_aOKButton.Bounds       = new Rectangle(312, 16, 88, 24);
			m_aOKButton.Anchor       = AnchorStyles.Bottom | AnchorStyles.Right;
			m_aCancelButton.Font     = FinUI.FormFont;
			m_aCancelButton.FlatStyle  = FlatStyle.System;
			m_aCancelButton.DialogResult = DialogResult.Cancel;
			m_aCancelButton.Text         = @"Abbrechen";
			m_aCancelButton.Bounds       = new Rectangle(416, 16, 88, 24);
			m_aCancelButton.Anchor       = AnchorStyles.Bottom | AnchorStyles.Right;

			m_aHeadingLabel.Parent      = this;
			m_aPromptTextBox.Parent     = this;
			m_aContactNameLabel.Parent  = this;
			m_aContactNameTextBox.Parent = this;
			m_aBankCodeLabel.Parent     = this;
			m_aBankCodeTextBox.Parent   = this;
			m_aUserLabel.Parent         = this;
			m_aUserTextBox.Parent       = this;
			m_aInputLabel.Parent        = this;
			m_aInputTextBox.Parent      = this;
			m_aChipTanUSBButton.Parent  = this;
			m_aSecretLabel.Parent       = this;
			m_aSecretTextBox.Parent     = this;
			m_aSaveCheckBox.Parent      = this;
			m_aPanel.Parent             = this;
			m_aOKButton.Parent          = m_aPanel;
			m_aCancelButton.Parent      = m_aPanel;

			m_aPanel.ResumeLayout(false);
			this.ResumeLayout(false);

			m_aInputTextBox.TextChanged += new EventHandler(this.InputTextBox_TextChanged);
			m_aSecretTextBox.TextChanged += new EventHandler(this.SecretTextBox_TextChanged);
			m_aOKButton.Click += new EventHandler(this.OKButton_Click);
		}

		/// <summary>
		/// Any edit rechecks whether OK may be enabled.
		/// </summary>
		private void InputTextBox_TextChanged(object sender, EventArgs e)
		{
			this._AcceptAble();
		}

		private void SecretTextBox_TextChanged(object sender, EventArgs e)
		{
			this._AcceptAble();
		}

		/// <summary>
		/// With RepeatInput both boxes hold the same value typed twice; a mismatch clears both,
		/// refocuses the first and keeps the dialog open, otherwise setting DialogResult ends the
		/// modal loop.
		/// </summary>
		private void OKButton_Click(object sender, System.EventArgs e)
		{
			if ((m_aCredential.Options & FinCredentialFlags.RepeatInput) != 0)
			{
				if (m_aInputTextBox.Text != m_aSecretTextBox.Text)
				{
					MessageBox.Show(@"Die beiden Eingaben stimmen nicht überein! Bitte versuchen Sie es noch einmal und geben Sie in beide Eingabefelder genau das gleiche ein.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);

					m_aInputTextBox.Text = null;
					m_aSecretTextBox.Text = null;

					m_aInputTextBox.Select();

					return;
				}
			}

			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Every check whose flag is set must pass. Example: Input and Secret with minimum 5 and
		/// RepeatInput, entries "12345" and "1234" fail the secret length; equal lengths with
		/// different text still enable OK and are caught in OKButton_Click.
		/// </summary>
		private void _AcceptAble()
		{
			bool bAccepted = true;

			if (bAccepted && ((m_aCredential.Options & FinCredentialFlags.Input) != 0))
			{
				bAccepted = (m_aInputTextBox.TextLength >= m_aCredential.InputMinLength);
			}

			if (bAccepted && ((m_aCredential.Options & FinCredentialFlags.Secret) != 0))
			{
				bAccepted = (m_aSecretTextBox.TextLength >= m_aCredential.SecretMinLength);
			}

			if (bAccepted && ((m_aCredential.Options & FinCredentialFlags.RepeatInput) != 0))
			{
				bAccepted = (m_aInputTextBox.TextLength == m_aSecretTextBox.TextLength);
			}

			m_aOKButton.Enabled = bAccepted;
		}

		/// <summary>
		/// Runs on the form's thread; fills the controls from the credential and contact, shows the
		/// dialog modally, then copies results back.
		/// </summary>
		private void Delegate_GetCredentials()
		{
			m_aHeadingLabel.Text = m_aCredential.Heading;
			m_aPromptTextBox.Text = m_aCredential.Prompt;

			m_aContactNameTextBox.Text = m_aContact.ContactName;
			m_aBankCodeTextBox.Text = m_aContact.BankCode;
			m_aUserTextBox.Text = m_aContact.UserID;

			m_aInputLabel.Text = m_aCredential.InputLabel;
			m_aInputTextBox.Text = m_aCredential.InputValue;
			m_aInputTextBox.MaxLength = m_aCredential.InputMaxLength;

			if ((m_aCredential.Options & FinCredentialFlags.Input) != 0)
			{
				m_aInputLabel.Visible = true;
				m_aInputTextBox.Visible = true;
			}
			else
			{
				m_aInputLabel.Visible = false;
				m_aInputTextBox.Visible = false;
			}

			if ((m_aCredential.Options & FinCredentialFlags.InputMask) != 0)
			{
				m_aInputTextBox.PasswordChar = '●';
			}
			else
			{
				// A zero PasswordChar turns masking off for non-masked fields.
				m_aInputTextBox.PasswordChar = (char)0;
			}

			m_aSecretLabel.Text = m_aCredential.SecretLabel;
			m_aSecretTextBox.Text = m_aCredential.SecretValue;
			m_aSecretTextBox.MaxLength = m_aCredential.SecretMaxLength;

			if ((m_aCredential.Options & FinCredentialFlags.Secret) != 0)
			{
				m_aSecretLabel.Visible = true;
				m_aSecretTextBox.Visible = true;
			}
			else
			{
				m_aSecretLabel.Visible = false;
				m_aSecretTextBox.Visible = false;
			}

			if ((m_aCredential.Options & FinCredentialFlags.SecretMask) != 0)
			{
				m_aSecretTextBox.PasswordChar = '●';
			}
			else
			{
				m_aSecretTextBox.PasswordChar = (char)0;
			}

			m_aSaveCheckBox.Text = m_aCredential.SaveOption;

			if ((m_aCredential.Options & FinCredentialFlags.SaveOptionChecked) != 0)
			{
				m_aSaveCheckBox.Checked = true;
			}
			else
			{
				m_aSaveCheckBox.Checked = false;
			}

			if ((m_aCredential.Options & FinCredentialFlags.SaveOption) != 0)
			{
				m_aSaveCheckBox.Visible = true;
			}
			else
			{
				m_aSaveCheckBox.Visible = false;
			}

			// Checked after all prefilled values are set, so OK starts enabled only when those
			// values already pass.
			this._AcceptAble();

			if ((m_aCredential.Options & FinCredentialFlags.Input) != 0)
			{
				this.ActiveControl = m_aInputTextBox;
			}
			else
			{
				this.ActiveControl = m_aSecretTextBox;
			}

			// An HHDUC challenge takes precedence; the matrix code is used only when no HHDUC
			// challenge is present.
			if (m_aCredential.ChallengeHHDUC != null)
			{
				m_aChallengeHHD = FinChallengeHHDUC.FromString(m_aCredential.ChallengeHHDUC, m_aCredential.VersionHHDUC);

				if (m_aChipTanUSB == null)
				{
					m_aChipTanUSB = new FinHHDUSB();

					m_aChipTanUSB.ReceiveTAN += new EventHandler<FinHHDTanEventArgs>(ChipTanUSB_ReceiveTAN);
					m_aChipTanUSB.ReceiveFinalize += new EventHandler<FinHHDFinalizeEventArgs>(ChipTanUSB_ReceiveFinalize);
					m_aChipTanUSB.ReceiveError += new EventHandler<FinHHDErrorEventArgs>(ChipTanUSB_ReceiveError);
				}

				// The button appears only when the device reports support.
				m_aChipTanUSBButton.Visible = m_aChipTanUSB.IsSupported;
				// Any earlier attachment is removed first, so reusing the form for another
				// challenge leaves the handler attached once.
				m_aChipTanUSBButton.Click -= ChipTanUSBButton_Click;
				m_aChipTanUSBButton.Click += ChipTanUSBButton_Click;

				m_aTanHelperForm = new FinTanBeamerForm() { ChallengeHHDUC = m_aChallengeHHD };
			}
			else
			if (m_aCredential.ChallengeMatrixCode != null)
			{
				FinTanPhotoForm aForm = new FinTanPhotoForm();

				aForm.SetImageData(m_aCredential.ChallengeMatrixCode);

				m_aTanHelperForm = aForm;
			}

			if (m_aOwnerWindow != null)
			{
				this.ShowInTaskbar = false;

				m_nResult = this.ShowDialog(m_aOwnerWindow);
			}
			else
			{
				this.ShowInTaskbar = true;

				m_nResult = this.ShowDialog();
			}

			// Makes sure a handle exists again after the modal loop, so later cross-thread calls
			// still see InvokeRequired correctly.
			var p = this.Handle;

			// Only fields whose flag is set are copied back, trimmed, and their boxes cleared so
			// typed text does not linger in the reused form.
			if (m_nResult == DialogResult.OK)
			{
				if ((m_aCredential.Options & FinCredentialFlags.Input) != 0)
				{
					m_aCredential.InputValue = m_aInputTextBox.Text.Trim();
					m_aInputTextBox.Text = null;
				}

				if ((m_aCredential.Options & FinCredentialFlags.Secret) != 0)
				{
					m_aCredential.SecretValue = m_aSecretTextBox.Text.Trim();
					m_aSecretTextBox.Text = null;
				}

				// When the checkbox is hidden it still holds the initial flag, so the flag stays
				// unchanged.
				if (m_aSaveCheckBox.Checked)
				{
					m_aCredential.Options |= FinCredentialFlags.SaveOptionChecked;
				}
				else
				{
					m_aCredential.Options &= ~FinCredentialFlags.SaveOptionChecked;
				}
			}
		}


		/// <summary>
		/// Shows a small non-modal window with the prompt text; calling again while it is open only
		/// replaces the text.
		/// </summary>
		public void ShowPromptAuthenticateSecure(FinContact aContact, string sPrompt)
		{  
			if ((aContact == null) ||
				(sPrompt == null))
			{
				throw new ArgumentNullException();
			}

			m_aContact = aContact;
			m_sPrompt = sPrompt;

			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(Delegate_ShowPromptAuthenticateSecure));
			}
			else
			{
				Delegate_ShowPromptAuthenticateSecure();
			}

			m_aContact = null;
			m_sPrompt = null;
		}

		public void Delegate_ShowPromptAuthenticateSecure()
		{
			if (m_aPromptWindow == null)
			{
				m_aPromptWindow = new Form();

				m_aPromptLabel = new Label();

				m_aPromptLabel.Dock      = DockStyle.Fill;
				m_aPromptLabel.TextAlign = ContentAlignment.MiddleCenter;
				m_aPromptLabel.Parent    = m_aPromptWindow;

				m_aPromptWindow.FormBorderStyle = FormBorderStyle.FixedDialog;
				m_aPromptWindow.ControlBox = false;
				m_aPromptWindow.ShowInTaskbar = false;
				m_aPromptWindow.MaximizeBox = false;
				m_aPromptWindow.MinimizeBox = false;
				m_aPromptWindow.ClientSize = new System.Drawing.Size(320, 160);

				m_aPromptWindow.AutoScaleMode = AutoScaleMode.Dpi;
				m_aPromptWindow.AutoScaleDimensions = new SizeF(96F, 96F);
				m_aPromptWindow.StartPosition = FormStartPosition.CenterParent;

				// Show returns at once, so the caller keeps running while the window stays up.
				m_aPromptWindow.Show(m_aOwnerWindow);
			}

			m_aPromptLabel.Text = m_sPrompt;
		}


		/// <summary>
		/// Closes and disposes the prompt window if one is shown; otherwise nothing happens.
		/// </summary>
		public void HidePromptAuthenticateSecure(FinContact aContact, FinAuthenticateResult nResult)
		{
			if (aContact == null)
			{
				throw new ArgumentNullException();
			}

			m_aContact = aContact;

			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(Delegate_HidePromptAuthenticateSecure));
			}
			else
			{
				Delegate_HidePromptAuthenticateSecure();
			}

			m_aContact = null;
		}

		public void Delegate_HidePromptAuthenticateSecure()
		{
			if (m_aPromptWindow != null)
			{
				m_aPromptWindow.Hide();
				m_aPromptWindow.Dispose();
				m_aPromptWindow = null;

				m_aPromptLabel.Dispose();
				m_aPromptLabel = null;
			}
		}

		/// <summary>
		/// Sends the stored challenge to the device; on success the button stays disabled until an
		/// error event restores it, other results show their error text, and exceptions are caught
		/// so the dialog stays open.
		/// </summary>
		private void ChipTanUSBButton_Click(object sender, EventArgs e)
		{
			if (m_aChipTanUSB != null)
			{
				try
				{
					FinHHDError nResult = m_aChipTanUSB.TransmitHHDUC(m_aChallengeHHD);

					if (nResult == FinHHDError.Success)
					{
						m_aChipTanUSBButton.Enabled = false;
						m_aChipTanUSBButton.Text = TXT_CHIPTANBUSY;
					}
					else
					{
						MessageBox.Show(this, FinHHD.GetErrorText(nResult, 0));
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Putting the TAN into the secret box rechecks OK through TextChanged; finalizing then
		/// leads to ReceiveFinalize, which closes with OK so the value is copied to SecretValue.
		/// </summary>
		private void ChipTanUSB_ReceiveTAN(object sender, FinHHDTanEventArgs e)
		{
			m_aSecretTextBox.Text = e.Tan;
			m_aChipTanUSB.FinalizeHHDUC(true);
		}

		private void ChipTanUSB_ReceiveFinalize(object sender, FinHHDFinalizeEventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Re-enables the button with its idle text so the user can try the transmit again.
		/// </summary>
		private void ChipTanUSB_ReceiveError(object sender, FinHHDErrorEventArgs e)
		{
			MessageBox.Show(this, e.ErrorText);

			m_aChipTanUSBButton.Enabled = true;
			m_aChipTanUSBButton.Text = TXT_CHIPTANBUTTON;
		}
	}
}
