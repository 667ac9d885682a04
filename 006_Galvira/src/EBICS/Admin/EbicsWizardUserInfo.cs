using System;
using System.Windows.Forms;

namespace Galvira.EBICS.Admin {

  #region Class EbicsWizardUserInfo

  /// <summary>
  /// Provides the user with the ability to enter the customer and the bank
  /// system id by which they are identifed at the bank server.
  /// </summary>
  class EbicsWizardUserInfo : EbicsWizardPanel {

    #region Constructor

    //--------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <b>EbicsWizardUserInfo</b> class.
    /// </summary>
    //--------------------------------------------------------------------------
    public EbicsWizardUserInfo () {
      AddHeading  (Txt.Get ("EbicsWizardUserInfo_Heading"));
      AddBodyText (Txt.Get ("EbicsWizardUserInfo_Info"));
      m_aUserIDComboBox                    = AddComboBox (Txt.Get ("EbicsWizardUserInfo_UserIDLabel"), ComboBoxStyle.DropDown);
      m_aUserIDComboBox.MaxLength          = NAME_MAXLENGTH;
      m_aUserIDComboBox.KeyPress          += new KeyPressEventHandler (UserIDTextBox_KeyPress);
      m_aUserIDComboBox.TextChanged       += new EventHandler         (UserIDTextBox_TextChanged);
      m_aPartnerIDComboBox                 = AddComboBox (Txt.Get ("EbicsWizardUserInfo_PartnerIDLabel"), ComboBoxStyle.DropDown);
      m_aPartnerIDComboBox.MaxLength       = NAME_MAXLENGTH;
      m_aPartnerIDComboBox.KeyPress       += new KeyPressEventHandler (PartnerIDTextBox_KeyPress);
      m_aPartnerIDComboBox.TextChanged    += new EventHandler         (PartnerIDTextBox_TextChanged);
    }
    #endregion

    #region implementation
    //-------------------------------------------------------------------------
    /// <summary>
    /// Called before displaying the panel.
    /// </summary>
    /// <param name="aWizard">The <see cref="EbicsWizard"/> object used to host the panel.</param>
    //-------------------------------------------------------------------------
    protected override void OnPanelEnter (EbicsWizard aWizard) {
      // Both lists are rebuilt on every entry, so IDs stored in a previously chosen medium do not
      // stay in the lists.
      m_aUserIDComboBox.Items   .Clear ();
      m_aPartnerIDComboBox.Items.Clear ();
      // Only media that keep a stored contact can offer IDs; any other medium leaves both lists
      // empty.
      var aSecMediaStoredContact = aWizard.SecurityMedium as IEbicsSecurityMediumStoredContact;
      EbicsContact aStoredContact = aSecMediaStoredContact == null
        ? null : aSecMediaStoredContact.StoredContact;
      if (aStoredContact != null) {
        // Add available user IDs and Partner IDs to list data box contents
        if (aStoredContact.UserID != null) {
          m_aUserIDComboBox.Items.Add (aStoredContact.UserID);
        }
        if (aStoredContact.PartnerID != null) {
          m_aPartnerIDComboBox.Items.Add (aStoredContact.PartnerID);
        }
      }
      // Display either the stored IDs or the IDs passed in via the command line
      m_aUserIDComboBox.Text    = aWizard.Contact.UserID;
      m_aPartnerIDComboBox.Text = aWizard.Contact.PartnerID;
      // If no IDs passed in, display first available stored ID, otherwise leave blank and
      // let user choose which to show
      if ((m_aUserIDComboBox.Text == "") && (m_aUserIDComboBox.Items.Count == 1)) {
        m_aUserIDComboBox.SelectedIndex = 0;
      }
      if ((m_aPartnerIDComboBox.Text == "") && (m_aPartnerIDComboBox.Items.Count == 1)) {
        m_aPartnerIDComboBox.SelectedIndex = 0;
      }
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Called when the panel is activated.
    /// </summary>
    /// <param name="aWizard">The <see cref="EbicsWizard"/> object used to host the panel.</param>
    //-------------------------------------------------------------------------
    protected override void OnPanelActivate (EbicsWizard aWizard) {
      _UpdateNextButton ();
      m_aUserIDComboBox.SelectAll ();
      m_aUserIDComboBox.Select ();
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Called when the wizard continues to the next panel.
    /// </summary>
    /// <param name="aWizard">The <see cref="EbicsWizard"/> object used to host the panel.</param>
    /// <returns>True if the wizard can continue; otherwise false to stay on the panel.</returns>
    //-------------------------------------------------------------------------
    protected override bool OnPanelNext (EbicsWizard aWizard) {
      string strUserID = m_aUserIDComboBox.Text.Trim ();
      // The length is checked again after trimming, because text set from code or by pasting is
      // not bound by the combo box limit in the same way as typed text.
      if (strUserID == string.Empty || strUserID.Length > NAME_MAXLENGTH) {
        MsgBox.ShowError ("EbicsWizardUserInfo_BadUserID");
        m_aUserIDComboBox.Select ();
        return false;
      }
      string strPartnerID = m_aPartnerIDComboBox.Text.Trim ();
      if (strPartnerID == string.Empty || strPartnerID.Length > NAME_MAXLENGTH) {
        MsgBox.ShowError ("EbicsWizardUserInfo_BadPartnerID");
        m_aPartnerIDComboBox.Select ();
        return false;
      }
      // Update contact user id
      aWizard.Contact.BeginUpdate ();
      aWizard.Contact.UserID    = strUserID;
      aWizard.Contact.PartnerID = strPartnerID;
      aWizard.Contact.EndUpdate ();
      return true;
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Event callback for the <see cref="Control.KeyPress">UserIDTextBox.KeyPress</see> event.
    /// </summary>
    //-------------------------------------------------------------------------
    private void UserIDTextBox_KeyPress (object sender, KeyPressEventArgs e) {
      // Enter in the user ID moves on to the partner ID with its text selected, and Enter there
      // submits the panel.
      if (e.KeyChar == '\r') {
        m_aPartnerIDComboBox.SelectAll ();
        m_aPartnerIDComboBox.Select ();
        e.Handled = true;
      }
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Event callback for the <see cref="Control.TextChanged">UserIDTextBox.TextChanged</see> event.
    /// </summary>
    //-------------------------------------------------------------------------
    private void UserIDTextBox_TextChanged (object sender, EventArgs e) {
      _UpdateNextButton ();
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Event callback for the <see cref="Control.KeyPress">PartnerIDTextBox.KeyPress</see> event.
    /// </summary>
    //-------------------------------------------------------------------------
    private void PartnerIDTextBox_KeyPress (object sender, KeyPressEventArgs e) {
      if (e.KeyChar == '\r') {
        Wizard.Next ();
        e.Handled = true;
      }
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Event callback for the <see cref="Control.TextChanged">PartnerIDTextBox.TextChanged</see> event.
    /// </summary>
    //-------------------------------------------------------------------------
    private void PartnerIDTextBox_TextChanged (object sender, EventArgs e) {
      _UpdateNextButton ();
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Determine which buttons should be enable in the button bar.
    /// </summary>
    //-------------------------------------------------------------------------
    private void _UpdateNextButton () {
      // Next is enabled only while both IDs contain text other than white space; the length limit
      // is checked only in OnPanelNext.
      Wizard.NextEnabled = m_aUserIDComboBox   .Text.Trim () != string.Empty &&
                           m_aPartnerIDComboBox.Text.Trim () != string.Empty;
    }
    #endregion
    /// <summary>
    /// The longest user or partner ID accepted, 35 characters, enforced as the box limit and again
    /// after trimming.
    /// </summary>
    private const int NAME_MAXLENGTH = 35;
    private ComboBox m_aUserIDComboBox;
    private ComboBox m_aPartnerIDComboBox;
  }
  #endregion Class EbicsWizardUserInfo
}
