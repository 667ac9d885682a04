/*
 * Delete item for payers. The ContextMenuItemDelete base calls OnDelete with a Payments object and
 * the selection, and this override passes the list unchanged to DeletePayers.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// PAYERS PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemPayersDelete : ContextMenuItemDelete
    {
        public const string MENUITEMID = "ContextMenuItemPayersDelete";

        public ContextMenuItemPayersDelete(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
        }

        protected override void OnDelete(Payments aPayments, ModelObjectList vSelectedItems)
        {
            aPayments.DeletePayers(vSelectedItems);
        }
    }
}
