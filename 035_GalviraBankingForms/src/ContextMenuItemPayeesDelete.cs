/*
 * Delete item for payees. The ContextMenuItemDelete base calls OnDelete with a Payments object and
 * the selection, and this override hands the selection to DeletePayees as a Payee array.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// PAYEES PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemPayeesDelete : ContextMenuItemDelete
    {
        public const string MENUITEMID = "ContextMenuItemPayeesDelete";

        public ContextMenuItemPayeesDelete(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
        }

        protected override void OnDelete(Payments aPayments, ModelObjectList vSelectedItems)
        {
            aPayments.DeletePayees(vSelectedItems.ToTypedArray<Payee>());
        }
    }
}
