using Galvira.Win32;

namespace Galvira.EBICS.Admin {
  #region EbicsWizardPanel

  /// <summary>
  /// The root class that defines the shared behaviors for EBICS related panels
  /// that use the WizardPanelEx class.
  /// </summary>
  //----------------------------------------------------------------------------
  internal abstract class EbicsWizardPanel : WizardPanelEx<EbicsWizard> {
    //--------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <b>EbicsWizardPanel</b> class.
    /// </summary>
    //--------------------------------------------------------------------------
    protected EbicsWizardPanel () {
    }
  }
  #endregion EbicsWizardPanel
}
