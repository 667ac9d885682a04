/*
 * Menu item that hides one account through Payments.HideAcct, using a Payments object built on the
 * owner host.
 */
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// HOMEPAGE ACCOUNT ITEM CONTEXT MENU
    /// </summary>
    public class ContextMenuItemHomeHide : ContextMenuItemGenericBase<Acct>
    {
        public const string MENUITEMID = "ContextMenuItemHomeHide";

        public ContextMenuItemHomeHide(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.Name = Txt.Get("ContextMenuItemHomeHide_Title");
        }

        protected override void OnActivated(Acct aObject)
        {
            // Returns at once when Banking.InProgress reports true, so the account stays as it is.
            if (Banking.InProgress(this.OwnerFormHost))
                return;

            // The cast holds because the constructor only accepts an IBankingFormHost.
            Payments payments = new Payments((IBankingFormHost)this.OwnerFormHost);

            payments.HideAcct(aObject);
        }
    }
}
