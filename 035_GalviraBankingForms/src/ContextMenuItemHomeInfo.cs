/*
 * Menu item that opens the information dialog for one account through Payments.ShowAcctInfo.
 */
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// HOMEPAGE ACCOUNT ITEM CONTEXT MENU
    /// </summary>
    public class ContextMenuItemHomeInfo : ContextMenuItemGenericBase<Acct>
    {
        public const string MENUITEMID = "ContextMenuItemHomeInfo";

        public ContextMenuItemHomeInfo(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.Name = Txt.Get("ContextMenuItemHomeInfo_Title");
            this.OpensDialog = true;
        }

        protected override void OnActivated(Acct aObject)
        {
            // No Banking.InProgress check is made here, so the dialog opens whatever that check
            // would report.
            Payments payments = new Payments((IBankingFormHost)this.OwnerFormHost);
            
            payments.ShowAcctInfo(aObject);
        }
    }
}
