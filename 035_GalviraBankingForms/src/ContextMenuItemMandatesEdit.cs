/*
 * Edit item for mandates. The ContextMenuItemEdit base calls OnEdit with a Payments object and one
 * model object, which is cast to Mandate and opened through ShowMandate in FormMode.Edit.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// MANDATES PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemMandatesEdit : ContextMenuItemEdit
    {
        public const string MENUITEMID = "ContextMenuItemMandatesEdit";

        public ContextMenuItemMandatesEdit(IBankingFormHost aFormHost) : base(MENUITEMID, aFormHost)
        {
        }

        protected override void OnEdit(Payments aPayments, ModelObject aObject)
        {
            aPayments.ShowMandate((Mandate)aObject, FormMode.Edit);
        }
    }
}
