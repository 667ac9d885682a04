/*
 * Edit item for payers. It does not use the supplied Payments object; it casts the model object to
 * Payer and opens it directly in PayerPanel in FormMode.Edit.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// PAYERS PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemPayersEdit : ContextMenuItemEdit
    {
        public const string MENUITEMID = "ContextMenuItemPayersEdit";

        public ContextMenuItemPayersEdit(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
        }

        protected override void OnEdit(Payments aPayments, ModelObject aObject)
        {
            PayerPanel.ShowForm((IBankingFormHost)this.OwnerFormHost, (Payer)aObject, FormMode.Edit);
        }
    }
}
