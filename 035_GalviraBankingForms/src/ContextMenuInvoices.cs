/*
 * Builds the invoices context menu: edit and delete, a divider, a category item unless
 * ModelOEM.NoCategories is set, the invoice state submenu, then due date.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// INVOICES PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuInvoices : ContextMenu
    {
        const string MENUID = "ContextMenuInvoices";

        public ContextMenuInvoices(IBankingFormHost aOwnerFormHost) : base(MENUID, aOwnerFormHost)
        {
            this.AddMenuItem(new ContextMenuItemInvoicesEdit(aOwnerFormHost));
            this.AddMenuItem(new ContextMenuItemInvoicesDelete(aOwnerFormHost));

            this.AddDivider();

            if (ModelOEM.NoCategories == false)
                this.AddMenuItem(new ContextMenuItemCategory(aOwnerFormHost));

            // Added with Add rather than AddMenuItem because ContextMenuInvoicesState is itself a
            // ContextMenu that holds its own items.
            this.Add(new ContextMenuInvoicesState(aOwnerFormHost));

            this.AddMenuItem(new ContextMenuItemInvoicesDueDate(aOwnerFormHost));
        }
    }
}
