using System;
using System.Windows.Forms;
using Galvira.SmartCard;
using Galvira.Win32;

namespace Galvira.EBICS.Admin {
  #region EbicsWizardSmartCard

  /// <summary>
  /// Provides the user with a ability to select the smart card reader and
  /// to enter the card pin that is
  /// is used to access the private key data on the smart card.
  /// </summary>
  //----------------------------------------------------------------------------
  internal class EbicsWizardSmartCard : EbicsWizardPanel {
    //--------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <b>EbicsWizardSmartCard</b> class.
    /// </summary>
    //--------------------------------------------------------------------------
    public EbicsWizardSmartCard () {
      AddHeading  (Txt.Get ("EbicsWizardSmartCard_Heading"));
      AddBodyText (Txt.Get ("EbicsWizardSmartCard_Info"));
      AddSubHeading(Txt.Get ("EbicsWizardSmartCard_PinLabel"));
      AddBodyText (Txt.Get ("EbicsWizardSmartCard_PinBodyText"));
      m_aPinTextBox                   = AddTextBox (null);
      m_aPinTextBox.MaxLength         = 256;
      m_aPinTextBox.UseSystemPasswordChar = true;
      m_aPinTextBox.KeyPress         += new KeyPressEventHandler (PinTextBox_KeyPress);
      AddSpace        (8);
      AddSubHeading (Txt.Get ("EbicsWizardSmartCard_ReaderLabel"));
      AddBodyText (Txt.Get ("EbicsWizardSmartCard_ReaderBodyText"));
      m_aReaderListBox                = new ListBox ();
      m_aReaderListBox.Font           = Theme.ControlFont;
      m_aReaderListBox.ForeColor      = Theme.ControlForeColor;
      m_aReaderListBox.BorderStyle    = BorderStyle.None;
      m_aReaderListBox.IntegralHeight = true;
      m_aReaderListBox.SelectionMode  = SelectionMode.None;
      m_aReaderListBox.Sorted         = true;
      AddControl (null, m_aReaderListBox, 80);
    }
    //--------------------------------------------------------------------------
    /// <summary>
    /// Called when the panel is activated.
    /// </summary>
    /// <param name="aWizard">The <see cref="EbicsWizard"/> object used to host the panel.</param>
    //--------------------------------------------------------------------------
    protected override void OnPanelActivate (EbicsWizard aWizard) {
      // The context is reset before the reader list is built, so each visit starts without a
      // previously opened card.
      aWizard.ResetContext ();
      int nReaders = _FillReaderList ();
      // With no reader found, Next stays disabled and the panel cannot be passed until it is
      // activated again.
      Wizard.NextEnabled = nReaders > 0;
      m_aPinTextBox.SelectAll ();
      m_aPinTextBox.Select ();
    }
    //--------------------------------------------------------------------------
    /// <summary>
    /// Called when the wizard continues to the next panel.
    /// </summary>
    /// <param name="aWizard">The <see cref="EbicsWizard"/> object used to host the panel.</param>
    /// <returns>True if the wizard can continue; otherwise false to stay on the panel.</returns>
    //--------------------------------------------------------------------------
    protected override bool OnPanelNext (EbicsWizard aWizard) {
      // A PIN that is empty or only white space is passed on as null rather than as an empty
      // string.
      string strPin = m_aPinTextBox.Text.Trim ();
      if (string.IsNullOrEmpty (strPin))
        strPin = null;
      // The box is cleared before the card is accessed, so the PIN does not stay in the control
      // whichever way the attempt ends.
      m_aPinTextBox.Text = null;
      try {
        // Detection runs again here rather than using the listed readers, so a card inserted after
        // activation is still found; null means no card was found.
        string strReader = EbicsSecurityMediumSeccos.Detect ();
        if (strReader == null) {
          MsgBox.ShowInfo ("EbicsWizardSmartCard_NoCardInfo");
          m_aPinTextBox.Select ();
          return false;
        }
        else if (!aWizard.OpenSmartCard (Wizard, strReader, strPin)) {
          m_aPinTextBox.Select ();
          return false;
        }
      }
      catch (Exception) {
        MsgBox.ShowError ("EbicsWizardSmartCard_Exception");
        m_aPinTextBox.Select ();
        return false;
      }
      return true;
    }
    //--------------------------------------------------------------------------
    /// <summary>
    /// Event callback for the <see cref="Control.KeyPress">Control.KeyPress</see> event.
    /// </summary>
    //--------------------------------------------------------------------------
    private void PinTextBox_KeyPress (object sender, KeyPressEventArgs e) {
      if (e.KeyChar == '\r') {
        Wizard.Next ();
        e.Handled = true;
      }
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Fill the list box with smart card reader names.
    /// </summary>
    /// <returns>The number of smart card readers.</returns>
    //-------------------------------------------------------------------------
    private int _FillReaderList () {
      m_aReaderListBox.Items.Clear ();
      var aMgr = _GetCardResourceManager ();
      if (aMgr == null) {
        MsgBox.ShowError ("EbicsWizardSmartCard_NoPcScError");
        return 0;
      }
      int nReaders = 0;
      try {
        // An exception while listing leaves the count at zero, which is then reported as no
        // readers rather than as a failure.
        nReaders = aMgr.ListReaders (m_aReaderListBox.Items);
      } catch { }
      // The context is released and the manager disposed right after listing, so no card resource
      // context stays open while the panel is shown.
      aMgr.ReleaseContext ();
      aMgr.Dispose ();
      aMgr = null;
      if (nReaders == 0)
        MsgBox.ShowError ("EbicsWizardSmartCard_NoReadersError");
      return nReaders;
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// Get an instance of <see cref="SCardResourceManager">SCardResourceManager</see>
    /// to access the smart card readers.
    /// </summary>
    /// <returns>
    /// <see cref="SCardResourceManager">SCardResourceManager</see>
    /// object or null on failure.
    /// </returns>
    //-------------------------------------------------------------------------
    private SCardResourceManager _GetCardResourceManager () {
      // Tracing for the card manager follows the level of the EBICS trace switch.
      SCardResourceManager.TraceSwitch.Level = EbicsTrace.TraceSwitch.Level;
      var aMgr = new SCardResourceManager ();
      try {
        // The context is opened with user scope; a false result and an exception are both turned
        // into a null return, which the caller reports as missing card services.
        bool fSuccess = aMgr.EstablishContext (SCardContextScope.User);
        if (!fSuccess) {
          aMgr.Dispose ();
          aMgr = null;
        }
      } catch {
        aMgr.Dispose ();
        aMgr = null;
      }
      return aMgr;
    }
    //--------------------------------------------------------------------------
    private ListBox   m_aReaderListBox;
    private ThemeTextBox m_aPinTextBox;
  }
  #endregion EbicsWizardSmartCard
}
