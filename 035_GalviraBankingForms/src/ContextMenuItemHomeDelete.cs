/*
 * Menu item that deletes one account through a Payments object built on the owner host.
 */
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// HOMEPAGE ACCOUNT ITEM CONTEXT MENU
    /// </summary>
    public class ContextMenuItemHomeDelete : ContextMenuItemGenericBase<Acct>
    {
        public const string MENUITEMID = "ContextMenuItemHomeDelete";

        public ContextMenuItemHomeDelete(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.Name = Txt.Get("ContextMenuItemHomeDelete_Title");
        }

        protected override void OnActivated(Acct aObject)
        {
            // Returns before anything is built when Banking.InProgress reports true for the host,
            // so no deletion is attempted in that case.
            if (Banking.InProgress(this.OwnerFormHost))
                return;

            // The cast holds because the constructor only accepts an IBankingFormHost.
            Payments payments = new Payments((IBankingFormHost)this.OwnerFormHost);

            payments.DeleteAcct(aObject);
        }
    }
}
