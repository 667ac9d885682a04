using System;
using System.Windows.Forms;
using Galvira.Win32;

namespace Galvira.EBICS.Admin {

  #region Class EbicsWizardKeyFilePassword

  /// <summary>
  /// Provides the user with the ability to enter a password that is used to
  /// encrypt and decrypt the private key data stored in a key file.
  /// </summary>
  class EbicsWizardKeyFilePassword : EbicsWizardPanel {

    #region Constructor

    //--------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <b>EbicsWizardKeyFilePassword</b> class.
    /// </summary>
    //--------------------------------------------------------------------------
    public EbicsWizardKeyFilePassword () {
      // The wizard cannot step back to this panel once it has been left.
      NeverComeBack = true;
      AddHeading   (Txt.Get ("EbicsWizardKeyFilePassword_Heading"));
      AddBodyText  (Txt.Get ("EbicsWizardKeyFilePassword_Info"));
      m_aPasswordTextBox                  = AddTextBox (Txt.Get ("EbicsWizardKeyFilePassword_PasswordLabel"));
      m_aPasswordTextBox.MaxLength        = 256;
      m_aPasswordTextBox.UseSystemPasswordChar = true;
      m_aPasswordTextBox.KeyPress        += new KeyPressEventHandler (PasswordTextBox_KeyPress);
      m_aPasswordTextBox.TextChanged     += new EventHandler         (PasswordTextBox_TextChanged);
      AddSpace     (8);
      m_aRepeatInfoLabel                  = AddBodyText (Txt.Get ("EbicsWizardKeyFilePassword_RepeatBodyText"));
      m_aRepeatTextBox                    = AddTextBox  (Txt.Get ("EbicsWizardKeyFilePassword_RepeatLabel"));
      m_aRepeatTextBox.MaxLength          = 256;
      m_aRepeatTextBox.UseSystemPasswordChar = true;
      m_aRepeatTextBox.KeyPress          += new KeyPressEventHandler (RepeatTextBox_KeyPress);
      m_aRepeatTextBox.TextChanged       += new EventHandler         (RepeatTextBox_TextChanged);
    }
    #endregion

    #region implementation
    //-------------------------------------------------------------------------
    /// <summary>
    /// Called when the panel is activated.
    /// </summary>
    /// <param name="aWizard">The <see cref="EbicsWizard"/> object used to host the panel.</param>
    //-------------------------------------------------------------------------
    protected override void OnPanelActivate (EbicsWizard aWizard) {
      // Read on every activation, since the choice between creating and opening a key file is made
      // outside this panel and can change between visits.
      m_fCreate = aWizard.CreateKeyFile;
      _UpdateRepeat     ();
      _UpdateNextButton ();
      m_aPasswordTextBox.Select ();
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Called when the wizard continues to the next panel.
    /// </summary>
    /// <param name="aWizard">The <see cref="EbicsWizard"/> object used to host the panel.</param>
    /// <returns>True if the wizard can continue; otherwise false to stay on the panel.</returns>
    //-------------------------------------------------------------------------
    protected override bool OnPanelNext (EbicsWizard aWizard) {
      // Both texts are read before the boxes are cleared, so the entered passwords do not stay in
      // the controls whichever branch is taken below.
      string  pwd = m_aPasswordTextBox.Text;
      string rpwd = m_aRepeatTextBox.Text;
      m_aPasswordTextBox.Text = null;
      m_aRepeatTextBox.Text   = null;
      // The repeat is compared only when a new key file is created; when an existing file is
      // opened the repeat box is hidden and emptied, so its text plays no part.
      if (m_fCreate && pwd != rpwd) {
        MsgBox.ShowError ("EbicsWizardKeyFilePassword_RepeatMismatch");
        m_aPasswordTextBox.Select ();
        return false;
      } else if (pwd == string.Empty && MsgBox.ShowWarning ("EbicsWizardKeyFilePassword_EmptyPassword") == false) {
        m_aPasswordTextBox.Select ();
        return false;
      } else if (!aWizard.OpenKeyFile (pwd)) {
        m_aPasswordTextBox.Select ();
        return false;
      } else {
        return true;
      }
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Event callback for the <see cref="Control.KeyPress">Password.KeyPress</see> event.
    /// </summary>
    //-------------------------------------------------------------------------
    private void PasswordTextBox_KeyPress (object sender, KeyPressEventArgs e) {
      // Enter moves to the repeat box when creating, and submits the panel straight away when
      // opening, because no repeat is asked for then.
      if (e.KeyChar == '\r') {
        if (m_fCreate)
          m_aRepeatTextBox.Select ();
        else
          Wizard.Next ();
        e.Handled = true;
      }
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Event callback for the <see cref="Control.TextChanged">Password.TextChanged</see> event.
    /// </summary>
    //-------------------------------------------------------------------------
    private void PasswordTextBox_TextChanged (object sender, EventArgs e) {
      _UpdateNextButton ();
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Event callback for the <see cref="Control.KeyPress">Repeat.KeyPress</see> event.
    /// </summary>
    //-------------------------------------------------------------------------
    private void RepeatTextBox_KeyPress (object sender, KeyPressEventArgs e) {
      // Enter in the repeat box submits only when both lengths match, the same rule that enables
      // the Next button; otherwise the key press goes through unhandled.
      if (e.KeyChar == '\r' && _EqualPasswordLength ()) {
        Wizard.Next ();
        e.Handled = true;
      }
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Event callback for the <see cref="Control.TextChanged">Repeat.TextChanged</see> event.
    /// </summary>
    //-------------------------------------------------------------------------
    private void RepeatTextBox_TextChanged (object sender, EventArgs e) {
      _UpdateNextButton ();
    }
    //--------------------------------------------------------------------------
    /// <summary>
    /// Update the repeat label and textbox.
    /// </summary>
    //--------------------------------------------------------------------------
    private void _UpdateRepeat () {
      if (m_fCreate) {
        m_aRepeatInfoLabel.Visible = true;
        m_aRepeatTextBox  .Visible = true;
      } else {
        m_aRepeatInfoLabel.Visible = false;
        m_aRepeatTextBox  .Visible = false;
        // Clearing the hidden box keeps its length at zero, so a leftover text cannot affect the
        // length check.
        m_aRepeatTextBox  .Text    = null;
      }
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Determine which buttons should be enable in the button bar.
    /// </summary>
    //-------------------------------------------------------------------------
    private void _UpdateNextButton () {
      bool fNext = true;
      // Only the length is compared while typing; the exact comparison happens in OnPanelNext, so
      // equal lengths with different characters still enable Next and then fail there.
      if (m_fCreate)
        fNext = _EqualPasswordLength ();
      Wizard.NextEnabled = fNext;
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Determine if both passwords have the same length.
    /// </summary>
    //-------------------------------------------------------------------------
    private bool _EqualPasswordLength () {
      return m_aPasswordTextBox.TextLength == m_aRepeatTextBox.TextLength;
    }
    #endregion
    private ThemeTextBox m_aPasswordTextBox;
    private Label        m_aRepeatInfoLabel;
    private ThemeTextBox m_aRepeatTextBox;
    private bool         m_fCreate;
  }
  #endregion Class EbicsWizardKeyFilePassword
}
