using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
  /// <summary>
  /// A custom OEM panel, used to explain the paymt icons that occur on each
  /// paymt details view panel.
  /// </summary>
  public class PaymtIconHelpPanel : BankingPanelImpl
  {
    #region Internal constructors

    /// <summary>
    /// Constructs an icon help panel of the specified view ID.
    /// </summary>
    internal PaymtIconHelpPanel(Model aModel, ViewID nViewID, string[] vsIconNames)
      :
      base(aModel)
    {
      // The view ID selects both the panel heading and the help text for each icon.
      m_nViewID = nViewID;
      m_vsIconNames = vsIconNames;
    }

    #endregion

    #region Protected methods

    ///  A form panel is notified during the form creation process using this method.
    protected override void OnFormCreate()
    {
      FormTitle = Txt.Get("PaymtIconHelpPanel_FormTitle");
      AddHeader(Txt.Format("PaymtIconHelpPanel_Header", ViewName.GetViewDisplayName(m_nViewID)));
      AddSmallText(ViewName.GetViewHelpText(m_nViewID));

      // The icon help rows appear in the order of the given names; a null array throws here.
      foreach (string sIconName in m_vsIconNames)
      {
        // The static component has no label; each row shows its icon next to the help text for
        // that icon in this view.
        FormStaticComponent aIconHelp = AddStaticComponent(null, ModelIconName.GetPaymtIconHelpText(m_nViewID, sIconName));
        aIconHelp.IconName = sIconName;
        aIconHelp.TextSize = FormTextSize.Small;
      }

      AddSmallText(Txt.Get("PaymtIconHelpPanel_FooterText"));
    }

    /// <summary>
    /// This method is called during the screen update process, taking the modified field values in the
    /// application object and re-rendering them onto the screen, using components from the form component page.
    /// </summary>
    /// <param name="aObject">The model catalog entry from which display information is taken.</param>
    protected override void OnFormFillIn(object aObject)
    {
    }

    #endregion

    #region Private data

    private ViewID  m_nViewID;
    private string[] m_vsIconNames;

    #endregion
  }
}
