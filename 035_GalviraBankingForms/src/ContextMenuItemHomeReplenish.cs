/*
 * Menu item that opens the replenish panel. _GetReplenishAccts keeps online accounts of selected
 * types, and the item is enabled when any remain. Unless Banking.InProgress reports true,
 * activation passes them to ReplenishPanel.ShowForm.
 */
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// HOMEPAGE ACCOUNT ITEM CONTEXT MENU
    /// </summary>
    public class ContextMenuItemHomeReplenish : ContextMenuItemGenericBase<AcctChoice>
    {
        public const string MENUITEMID = "ContextMenuItemHomeReplenish";

        public ContextMenuItemHomeReplenish(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.IconName = "ToolReplenish";
            this.Name = Txt.Get("ContextMenuItemHomeReplenish_Title"); 
            this.OpensDialog = true;
        }

        protected override bool OnGetEnabledState(AcctChoice aObject)
        {
            Acct[] accts = _GetReplenishAccts(aObject);

            // Both a null result (null choice) and an empty array disable the item.
            return accts != null && accts.Length > 0;
        }

        protected override void OnActivated(AcctChoice aObject)
        {
            if (Banking.InProgress(this.OwnerFormHost))
                return;

            Acct[] accts = _GetReplenishAccts(aObject);

            // The accounts are filtered again at activation. The panel opens only when the result
            // is neither null nor empty.
            if (accts != null && accts.Length > 0)
            {
                ReplenishPanel.ShowForm((IBankingFormHost)this.OwnerFormHost, accts);
            }
        }

        static Acct[] _GetReplenishAccts(AcctChoice aChoice)
        {
            // A null choice returns null rather than an empty array, which is why both callers
            // check for null and for length.
            if (aChoice == null)
                return null;

            System.Collections.Generic.List<Acct> accts = new System.Collections.Generic.List<Acct>();

            foreach (Acct acct in aChoice.GetAccts())
            {
                // AcctType is tested as bit flags: masking with the five listed types is nonzero
                // when the account has any of them, and the account must also be online. For
                // example, an online savings account passes, but an offline giro account or an
                // online account with none of these bits does not.
                if ((acct.AcctType & (AcctType.Giro | AcctType.Savings | AcctType.TimeDeposit | AcctType.CreditCard | AcctType.Virtual)) != 0 && acct.IsOnlineAccount)
                {
                    accts.Add(acct);
                }
            }

            return accts.ToArray();
        }
    }
}
