/*
 * Edit item for payees. It does not use the supplied Payments object; it casts the model object to
 * Payee and opens it directly in PayeePanel in FormMode.Edit.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// PAYEES PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemPayeesEdit : ContextMenuItemEdit
    {
        public const string MENUITEMID = "ContextMenuItemPayeesEdit";

        public ContextMenuItemPayeesEdit(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
        }

        protected override void OnEdit(Payments aPayments, ModelObject aObject)
        {
            PayeePanel.ShowForm((IBankingFormHost)this.OwnerFormHost, (Payee)aObject, FormMode.Edit);
        }
    }
}
