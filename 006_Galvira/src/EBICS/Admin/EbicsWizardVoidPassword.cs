using System;
using System.Windows.Forms;
using Galvira.Win32;

namespace Galvira.EBICS.Admin {

  #region Class EbicsWizardVoidPassword

  /// <summary>
  /// Provides the user with a ability to enter a password that is used to
  /// encrypt and decrypt the private key data.
  /// </summary>
  class EbicsWizardVoidPassword : EbicsWizardPanel {

    #region Constructor

    //--------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <b>EbicsWizardVoidPassword</b> class.
    /// </summary>
    //--------------------------------------------------------------------------
    public EbicsWizardVoidPassword () {
      // Unlike the key file panel, the wizard may come back to this panel.
      NeverComeBack = false;
      AddHeading   (Txt.Get ("EbicsWizardVoidPassword_Heading"));
      AddBodyText  (Txt.Get ("EbicsWizardVoidPassword_Info"));
      m_aPasswordTextBox                  = AddTextBox (Txt.Get ("EbicsWizardVoidPassword_PasswordLabel"));
      m_aPasswordTextBox.MaxLength        = 256;
      m_aPasswordTextBox.UseSystemPasswordChar = true;
      m_aPasswordTextBox.KeyPress        += new KeyPressEventHandler (PasswordTextBox_KeyPress);
      m_aPasswordTextBox.TextChanged     += new EventHandler         (PasswordTextBox_TextChanged);
      AddSpace     (8);
      m_aRepeatTextBox                    = AddTextBox (Txt.Get ("EbicsWizardVoidPassword_RepeatLabel"));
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
      // The repeat is always compared here, since a password for this storage type is always being
      // set, never checked against an existing one.
      if (pwd != rpwd) {
        MsgBox.ShowError ("EbicsWizardVoidPassword_RepeatMismatch");
        m_aPasswordTextBox.Select ();
        return false;
      } else if (pwd == string.Empty && MsgBox.ShowWarning ("EbicsWizardVoidPassword_EmptyPassword") == false) {
        m_aPasswordTextBox.Select ();
        return false;
      } else if (!aWizard.SelectVoidSecMedia (pwd)) {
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
      // Enter in the password box always moves to the repeat box, because the repeat is always
      // required here.
      if (e.KeyChar == '\r') {
        m_aRepeatTextBox.Select ();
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
      // Enter submits only when both lengths match, the same rule that enables Next; otherwise the
      // key press goes through unhandled.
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
    /// Update the repeat textbox.
    /// </summary>
    //--------------------------------------------------------------------------
    private void _UpdateRepeat () {
      // The repeat box is always shown on this panel, and there is no separate repeat text label.
      m_aRepeatTextBox.Visible = true;
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Determine which buttons should be enable in the button bar.
    /// </summary>
    //-------------------------------------------------------------------------
    private void _UpdateNextButton () {
      // Only the length is compared while typing, so two empty boxes enable Next; the exact
      // comparison and the empty password warning come in OnPanelNext.
      Wizard.NextEnabled = _EqualPasswordLength ();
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
    private ThemeTextBox m_aRepeatTextBox;
  }
  #endregion Class EbicsWizardVoidPassword
}
