/*
 * Delete item for outbox orders. The ContextMenuItemDelete base calls OnDelete with a Payments
 * object and the selection, and this override passes the list unchanged to DeleteOutboxOrders.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// OUTBOX PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemOutboxDelete : ContextMenuItemDelete
    {
        public const string MENUITEMID = "ContextMenuItemOutboxDelete";

        public ContextMenuItemOutboxDelete(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
        }

        protected override void OnDelete(Payments aPayments, ModelObjectList vSelectedItems)
        {
            aPayments.DeleteOutboxOrders(vSelectedItems);
        }
    }
}
