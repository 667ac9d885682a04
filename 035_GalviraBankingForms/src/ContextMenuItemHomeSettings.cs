/*
 * Menu item that shows the settings panels for the chosen accounts. BankingPanelFactory decides
 * which panels apply, and the item is enabled only when it returns at least one.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// HOMEPAGE ACCOUNT ITEM CONTEXT MENU
    /// </summary>
    public class ContextMenuItemHomeSettings : ContextMenuItemGenericBase<AcctChoice>
    {
        public const string MENUITEMID = "ContextMenuItemHomeSettings";

        /// <summary>
        /// Accepts a plain IFormHost, because nothing here casts the host to IBankingFormHost.
        /// </summary>
        public ContextMenuItemHomeSettings(IFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.Name = Txt.Get("ContextMenuItemHomeSettings_Title"); 
            this.OpensDialog = true;
        }

        protected override bool OnGetEnabledState(AcctChoice aObject)
        {
            BankingPanelImpl[] panels = BankingPanelFactory.GetAcctSettingsPanels(aObject);
            
            // A null or empty panel array disables the item.
            return panels != null && panels.Length > 0;
        }

        protected override void OnActivated(AcctChoice aObject)
        {
            // Activation does nothing while Banking.InProgress reports true. Otherwise the factory
            // receives the whole choice.
            if (Banking.InProgress(this.OwnerFormHost))
                return;

            BankingPanelFactory.ShowAcctSettings(this.OwnerFormHost, aObject);
        }
    }
}
