/*
 * Menu item that starts a new mandate for one payee. It builds a Payer from the session model and
 * the chosen payee, then opens it in PayerPanel in FormMode.New.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// PAYEES PAGE CONTEXT MENU
    /// </summary>
    public class ContextMenuItemPayeesAddMandate : ContextMenuItemGenericBase<Payee>
    {
        public const string MENUITEMID = "ContextMenuItemPayeesAddMandate";

        public ContextMenuItemPayeesAddMandate(IBankingFormHost aFormHost) : base(MENUITEMID, aFormHost)
        {
            this.Name = Txt.Get("ContextMenuItemPayeeAddMandate_Title"); 
            this.OpensDialog = true;
        }

        protected override void OnActivated(Payee aObject)
        {
            Payer payer = new Payer(ModelSession.Singleton.Model, aObject);

            PayerPanel.ShowForm((IBankingFormHost)this.OwnerFormHost, payer, FormMode.New);
        }
    }
}
