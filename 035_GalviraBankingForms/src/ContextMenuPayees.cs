/*
 * Builds the payees context menu: edit and delete, a divider, the payment submenu, and two
 * optional items switched by ModelOEM flags.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// PAYEES PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuPayees : ContextMenu
    {
        const string MENUID = "ContextMenuPayees";

        public ContextMenuPayees(IBankingFormHost aOwnerFormHost) : base(MENUID, aOwnerFormHost)
        {
            this.AddMenuItem(new ContextMenuItemPayeesEdit(aOwnerFormHost));
            this.AddMenuItem(new ContextMenuItemPayeesDelete(aOwnerFormHost));

            this.AddDivider();

            this.Add(new ContextMenuPayment(aOwnerFormHost));

            // The category item is added only when NoCategories is false.
            if (ModelOEM.NoCategories == false)
                this.AddMenuItem(new ContextMenuItemCategory(aOwnerFormHost));

            // The add-mandate item is added only when NoPayers is false, since it creates a Payer.
            if (ModelOEM.NoPayers == false)
                this.AddMenuItem(new ContextMenuItemPayeesAddMandate(aOwnerFormHost));
        }
    }
}
