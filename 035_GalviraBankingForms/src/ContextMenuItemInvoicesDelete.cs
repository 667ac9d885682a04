/*
 * Delete item for invoices. The ContextMenuItemDelete base calls OnDelete with a Payments object
 * and the selection, and this override hands the selection to DeleteInvoices as an Invoice array.
 */
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// INVOICES PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemInvoicesDelete : ContextMenuItemDelete
    {
        public const string MENUITEMID = "ContextMenuItemInvoicesDelete";

        public ContextMenuItemInvoicesDelete(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
        }

        protected override void OnDelete(Payments aPayments, ModelObjectList vSelectedItems)
        {
            aPayments.DeleteInvoices(vSelectedItems.ToTypedArray<Invoice>());
        }
    }
}
