/*
 * Builds the mandates context menu: edit, a divider, hide and show, another divider, the payment
 * submenu, and a category item unless ModelOEM.NoCategories is set.
 */
using Galvira.AppBase;
using Galvira.AppTheme;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// MANDATES PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuMandates : ContextMenu
    {
        const string MENUID = "ContextMenuMandates";

        public ContextMenuMandates(IBankingFormHost aOwnerFormHost) : base(MENUID, aOwnerFormHost)
        {
            this.AddMenuItem(new ContextMenuItemMandatesEdit(aOwnerFormHost));

            this.AddDivider();

            // Hide and show sit side by side, and their enabled checks decide which one applies to
            // the selection.
            this.AddMenuItem(new ContextMenuItemMandatesHide(aOwnerFormHost));
            this.AddMenuItem(new ContextMenuItemMandatesShow(aOwnerFormHost));
            
            this.AddDivider();

            // Added with Add because ContextMenuPayment is inserted as a whole submenu.
            this.Add(new ContextMenuPayment(aOwnerFormHost));

            if (ModelOEM.NoCategories == false)
                this.AddMenuItem(new ContextMenuItemCategory(aOwnerFormHost));
        }
    }
}
