/*
 * Edit item for invoices. The ContextMenuItemEdit base calls OnEdit with a Payments object and one
 * model object, which is cast to Invoice and opened through ShowInvoice in FormMode.Edit.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// INVOICES PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemInvoicesEdit : ContextMenuItemEdit
    {
        public const string MENUITEMID = "ContextMenuItemInvoicesEdit";

        public ContextMenuItemInvoicesEdit(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
        }

        protected override void OnEdit(Payments aPayments, ModelObject aObject)
        {
            aPayments.ShowInvoice((Invoice)aObject, FormMode.Edit);
        }
    }
}
