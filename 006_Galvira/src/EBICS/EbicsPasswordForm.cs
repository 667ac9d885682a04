using System;
using System.Drawing;
using System.Windows.Forms;

using Galvira.Win32;

namespace Galvira.EBICS
{
  /// <summary>
  /// Implements a form to prompt for a password.
  /// </summary>
  internal class EbicsPasswordForm : Form
  {
    // Form components.
    Label m_aHeadingLabel;

    /// <summary>
    /// A read-only multiline text box is used so a long prompt wraps inside its fixed area.
    /// </summary>
    ThemeTextBox m_aPromptLabel;

    Label m_aContactNameLabel;
    ThemeTextBox m_aContactNameTextBox;

    Label m_aHostLabel;
    ThemeTextBox m_aHostTextBox;

    Label m_aUserLabel;
    ThemeTextBox m_aUserTextBox;

    Label m_aPasswordLabel;
    ThemeTextBox m_aPasswordTextBox;

    Panel m_aPanel;

    Button m_aOKButton;
    Button m_aCancelButton;

    /// <summary>
    /// Holds the dialog result across a cross-thread Invoke, where ShowDialog's return value cannot
    /// be returned directly.
    /// </summary>
    DialogResult m_nResult;

    // GetPassword input parameters.
    IWin32Window m_aOwnerWindow;
    EbicsContact m_aContact;
    EbicsPasswordInfo m_aPasswordInfo;

    /// <summary>
    /// Constructor.
    /// </summary>
    public EbicsPasswordForm() : this(Txt.Get("EbicsPasswordForm_Caption"))
    {
    }

    /// <summary>
    /// Constructor with local title.
    /// </summary>
    public EbicsPasswordForm(string sCaption)
    {
      // Reading Handle forces window creation so that InvokeRequired and Invoke work from other
      // threads.
      InitializeComponent(sCaption);

      // Create window to ensure user interaction is possible.
      IntPtr hWnd = Handle;
    }

    /// <summary>
    /// Prompts for the user password until the specified security
    /// medium accepts it or the user clicks the Cancel button. Returns
    /// null if Cancel was clicked.
    /// </summary>
    public string Authenticate(IWin32Window aOwnerWindow,
      EbicsContact aContact, IEbicsSecurityMedium aSecurityMedium)
    {
      bool bOK = aSecurityMedium.Select(aContact.SecurityMediumID);
      if (!bOK)
      {
        EbicsMessageBox.ShowSecurityError(aOwnerWindow, aContact, aSecurityMedium);
        return null;
      }

      // Authenticate user. Throws if prompt fails.
      EbicsPasswordInfo aPasswordInfo = aSecurityMedium.GetPasswordInfo();
      string sPassword = GetPassword(aOwnerWindow, aContact, aPasswordInfo);
      // A cancelled prompt releases the medium here, yet the caller still holds the reference.
      if (sPassword == null)
      {
        // Valid returncode, no 'MessageBox' required.
        aSecurityMedium.Release();
        return null;
      }

      // Authenticate password.
      bOK = aSecurityMedium.Authenticate(sPassword);
      if (!bOK)
      {
        // The error box reads the medium's last error before the medium is released.
        EbicsMessageBox.ShowSecurityError(aOwnerWindow, aContact, aSecurityMedium);
        aSecurityMedium.Release();
        return null;
      }

      return sPassword;
    }

    /// <summary>
    /// Prompts for password. Form text may be specified by ctor.
    /// </summary>
    public string GetPassword(IWin32Window aOwnerWindow,
      EbicsContact aContact, EbicsPasswordInfo aPasswordInfo)
    {
      if (aContact == null || aPasswordInfo == null)
        throw new ArgumentNullException();

      m_nResult = DialogResult.None;
      m_aOwnerWindow = aOwnerWindow;
      m_aContact = aContact;
      m_aPasswordInfo = aPasswordInfo;

      // Invoke is synchronous, so the result and text box are read only after the dialog has
      // closed.
      if (InvokeRequired)
      {
        // Marshall to destination thread so that bi-directional syncronization used.
        Invoke(new MethodInvoker(Delegate_GetPassword));
      }
      else
      {
        Delegate_GetPassword();
      }

      // Only an OK result returns the text; closing any other way yields null.
      string sPassword =
        (m_nResult == DialogResult.OK) ? m_aPasswordTextBox.Text : null;

      // Clear password. Don't leave it lying around in accessible control object.
      m_aPasswordTextBox.Text = null;

      // Clear properties to allow objects to be garbage collected.
      m_aOwnerWindow = null;
      m_aContact = null;
      m_aPasswordInfo = null;

      return sPassword;
    }

    /// <summary>
    /// Creates form and all controls.
    /// </summary>
    private void InitializeComponent(string sCaption)
    {
      // Create form and controls.
      m_aHeadingLabel = new Label();
      m_aPromptLabel = new ThemeTextBox();
      m_aContactNameLabel = new Label();
      m_aContactNameTextBox = new ThemeTextBox();
      m_aHostLabel = new Label();
      m_aHostTextBox = new ThemeTextBox();
      m_aUserLabel = new Label();
      m_aUserTextBox = new ThemeTextBox();
      m_aPasswordLabel = new Label();
      m_aPasswordTextBox = new ThemeTextBox();
      m_aPanel = new Panel();
      m_aOKButton = new Button();
      m_aCancelButton = new Button();

      // Set form properties.
      m_aPanel.SuspendLayout();
      SuspendLayout();

      AutoScaleMode = AutoScaleMode.Dpi;
      AutoScaleDimensions = new SizeF(96, 96);

      var nClientSize = new System.Drawing.Size(520, 320);

      Font = Theme.FormFont;
      ForeColor = Theme.FormTextColor;
      BackColor = Theme.FormFillColor;

      FormBorderStyle = FormBorderStyle.Sizable;

      ControlBox = false;
      ShowInTaskbar = false;

      Text = sCaption;
      SizeGripStyle = SizeGripStyle.Hide;
      ClientSize = nClientSize;
      MinimumSize = new System.Drawing.Size(320, Height);

      StartPosition = FormStartPosition.CenterParent;

      AcceptButton = m_aOKButton;
      CancelButton = m_aCancelButton;

      // Set label properties.
      m_aHeadingLabel.Font = Theme.HeadingTextFont;
      m_aHeadingLabel.ForeColor = Theme.HeadingTextColor;
      m_aHeadingLabel.FlatStyle = FlatStyle.System;
      m_aHeadingLabel.Bounds = new Rectangle(16, 16, nClientSize.Width - 32, 24);
      m_aHeadingLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

      m_aPromptLabel.ReadOnly = true;
      m_aPromptLabel.Multiline = true;
      m_aPromptLabel.WordWrap = true;
      m_aPromptLabel.Bounds = new Rectangle(12, 48, nClientSize.Width - 24, 48);
      m_aPromptLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

      m_aContactNameLabel.Font = Theme.LabelFont;
      m_aContactNameLabel.ForeColor = Theme.LabelColor;
      m_aContactNameLabel.Text = Txt.Get("EbicsPasswordForm_ContactNameLabel");
      m_aContactNameLabel.TextAlign = ContentAlignment.MiddleRight;
      m_aContactNameLabel.Bounds = new Rectangle(16, 108, 160, 21);
      m_aContactNameLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

      m_aContactNameTextBox.SetAccessibleName(m_aContactNameLabel.Text);
      m_aContactNameTextBox.ReadOnly = true;
      m_aContactNameTextBox.Bounds = new Rectangle(192, 108, nClientSize.Width - 208, 21);
      m_aContactNameTextBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

      m_aHostLabel.Font = Theme.LabelFont;
      m_aHostLabel.ForeColor = Theme.LabelColor;
      m_aHostLabel.TextAlign = ContentAlignment.MiddleRight;
      m_aHostLabel.Text = Txt.Get("EbicsPasswordForm_HostLabel");
      m_aHostLabel.Bounds = new Rectangle(16, 140, 160, 21);
      m_aHostLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

      m_aHostTextBox.SetAccessibleName(m_aHostLabel.Text);
      m_aHostTextBox.ReadOnly = true;
      m_aHostTextBox.Bounds = new Rectangle(192, 140, nClientSize.Width - 208, 21);
      m_aHostTextBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

      m_aUserLabel.Font = Theme.LabelFont;
      m_aUserLabel.ForeColor = Theme.LabelColor;
      m_aUserLabel.Text = Txt.Get("EbicsPasswordForm_UserLabel");
      m_aUserLabel.TextAlign = ContentAlignment.MiddleRight;
      m_aUserLabel.Bounds = new Rectangle(16, 172, 160, 21);
      m_aUserLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

      m_aUserTextBox.SetAccessibleName(m_aUserLabel.Text);
      m_aUserTextBox.ReadOnly = true;
      m_aUserTextBox.Bounds = new Rectangle(192, 172, nClientSize.Width - 208, 21);
      m_aUserTextBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

      m_aPasswordLabel.Font = Theme.LabelFont;
      m_aPasswordLabel.ForeColor = Theme.LabelColor;
      m_aPasswordLabel.TextAlign = ContentAlignment.MiddleRight;
      m_aPasswordLabel.Bounds = new Rectangle(16, 212, 160, 21);
      m_aPasswordLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

      m_aPasswordTextBox.UseSystemPasswordChar = true;
      m_aPasswordTextBox.Bounds = new Rectangle(192, 212, nClientSize.Width - 208, 21);
      m_aPasswordTextBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

      m_aPanel.BackColor = Theme.CommandAreaFillColor;
      m_aPanel.Bounds = new Rectangle(0, nClientSize.Height - 56, nClientSize.Width, 56);
      m_aPanel.Dock = DockStyle.Bottom;

      m_aOKButton.Font = Theme.ControlFont;
      m_aOKButton.FlatStyle = FlatStyle.System;
      m_aOKButton.DialogResult = DialogResult.None;
      m_aOKButton.Text = Txt.Get("OK");
      m_aOKButton.Bounds = new Rectangle(nClientSize.Width - 208, 16, 88, 24);
      m_aOKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

      m_aCancelButton.Font = Theme.ControlFont;
      m_aCancelButton.FlatStyle = FlatStyle.System;
      m_aCancelButton.DialogResult = DialogResult.Cancel;
      m_aCancelButton.Text = Txt.Get("Cancel");
      m_aCancelButton.Bounds = new Rectangle(nClientSize.Width - 104, 16, 88, 24);
      m_aCancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

      // Add controls to form.
      m_aHeadingLabel.Parent = this;
      m_aPromptLabel.Parent = this;

      m_aContactNameLabel.Parent = this;
      m_aContactNameTextBox.Parent = this;

      m_aHostLabel.Parent = this;
      m_aHostTextBox.Parent = this;

      m_aUserLabel.Parent = this;
      m_aUserTextBox.Parent = this;

      m_aPasswordLabel.Parent = this;
      m_aPasswordTextBox.Parent = this;

      m_aPanel.Parent = this;

      m_aOKButton.Parent = m_aPanel;
      m_aCancelButton.Parent = m_aPanel;

      // Conclude form layout
      m_aPanel.ResumeLayout(false);
      ResumeLayout(false);

      // Wire up event handlers.
      m_aPasswordTextBox.TextChanged += new EventHandler(PasswordTextBox_TextChanged);

      m_aOKButton.Click += new EventHandler(OKButton_Click);
    }

    /// <summary>
    /// Event handler invoked when text of password input control changes.
    /// </summary>
    private void PasswordTextBox_TextChanged(object sender, EventArgs e)
    {
      // Re-evaluates the OK button on every keystroke, so it reflects the length and digit rules
      // live.
      _AcceptAble();
    }

    /// <summary>
    /// Event handler invoked on user request to accept password entry.
    /// </summary>
    private void OKButton_Click(object sender, EventArgs e)
    {
      // Checks again on click because Enter triggers the accept button even while it looks
      // disabled.
      if (_AcceptAble())
        DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Sets UI-control values and performs Form.ShowDialog synchronously.
    /// </summary>
    private void Delegate_GetPassword()
    {
      m_aHeadingLabel.Text = m_aPasswordInfo.Heading;

      m_aPromptLabel.Text = m_aPasswordInfo.Prompt;

      m_aContactNameTextBox.Text = m_aContact.ContactName;
      m_aUserTextBox.Text = m_aContact.UserID;
      m_aHostTextBox.Text = m_aContact.HostID;

      m_aPasswordLabel.Text = m_aPasswordInfo.PasswordLabel + ":";
      m_aPasswordTextBox.Text = null;
      // Limits typing to the maximum, so the maximum check in _AcceptAble only matters for other
      // ways of setting the text.
      m_aPasswordTextBox.MaxLength = m_aPasswordInfo.MaxLength;

      _AcceptAble();

      m_aPasswordTextBox.SelectAll();
      m_aPasswordTextBox.Select();

      // With an owner the dialog is modal to it; without one it gets a taskbar button so the user
      // can find it.
      if (m_aOwnerWindow != null)
      {
        // No taskbar button for an owned dialog.
        ShowInTaskbar = false;

        m_nResult = ShowDialog(m_aOwnerWindow);
      }
      else
      {
        // Let the prompt be in the Windows taskbar.
        ShowInTaskbar = true;

        // call ShowDialog() to use Win32 model dialog.
        m_nResult = ShowDialog();
      }

      // Make sure the window handle exists.
      IntPtr hWnd = Handle;
    }

    /// <summary>
    /// Validates form's OK-button allowance.
    /// </summary>
    private bool _AcceptAble()
    {
      // The button is enabled only when the length lies within MinLength to MaxLength inclusive
      // and, if required, all characters are digits.
      bool bAcceptAble = true;

      int nLength = m_aPasswordTextBox.TextLength;
      if (nLength < m_aPasswordInfo.MinLength || nLength > m_aPasswordInfo.MaxLength)
      {
        bAcceptAble = false;
      }

      if (m_aPasswordInfo.DigitsOnly && !EbicsUtil.IsDigits(m_aPasswordTextBox.Text))
      {
        bAcceptAble = false;
      }

      m_aOKButton.Enabled = bAcceptAble;
      return bAcceptAble;
    }
  }
}
