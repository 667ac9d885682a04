/*
 * Menu item that opens the details form for one account through Payments.ShowAcctDetails.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// HOMEPAGE ACCOUNT ITEM CONTEXT MENU
    /// </summary>
    public class ContextMenuItemHomeDetails : ContextMenuItemGenericBase<Acct>
    {
        public const string MENUITEMID = "ContextMenuItemHomeDetails";

        public ContextMenuItemHomeDetails(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.Name = Txt.Get("ContextMenuItemHomeDetails_Title");
            this.OpensDialog = true;
        }

        protected override void OnActivated(Acct aObject)
        {
            Payments payments = new Payments((IBankingFormHost)this.OwnerFormHost);

            // The item is not blocked while banking runs; instead the mode is chosen from the
            // session flag: BankingInProgress true gives FormMode.ReadOnly, false gives
            // FormMode.View.
            payments.ShowAcctDetails(
                aObject, 
                ModelSession.Singleton.BankingInProgress ? FormMode.ReadOnly : FormMode.View);
        }
    }
}
