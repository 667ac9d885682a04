/*
 * Menu item that starts a send/receive for the online accounts among the chosen ones.
 * _GetOnlineAccts filters the accounts, the enabled state needs at least one result, and
 * activation sorts them and passes them to Banking.SendReceive.
 */
using System;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// HOMEPAGE ACCOUNT ITEM CONTEXT MENU
    /// </summary>
    public class ContextMenuItemHomeRefresh : ContextMenuItemGenericBase<AcctChoice>
    {
        public const string MENUITEMID = "ContextMenuItemHomeRefresh";

        public ContextMenuItemHomeRefresh(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.IconName = "ToolAcctRefresh";
            this.Name = Txt.Get("ContextMenuItemHomeRefresh_Title"); 
        }

        protected override bool OnGetEnabledState(AcctChoice aObject)
        {
            // Enabled when at least one chosen account is online. For example, two offline
            // accounts alone disable the item.
            return _GetOnlineAccts(aObject).Length > 0;
        }

        protected override void OnActivated(AcctChoice aObject)
        {
            if (Banking.InProgress(this.OwnerFormHost))
                return;

            // The accounts are filtered again at activation. If none remain, SendReceive is not
            // called.
            Acct[] accts = _GetOnlineAccts(aObject);

            if (accts.Length > 0)
            {
                // Array.Sort uses the Acct default comparison, so the accounts are passed in that
                // order rather than in selection order.
                Array.Sort(accts);

                Banking.SendReceive((IBankingFormHost)this.OwnerFormHost, accts);
            }
        }

        /// <summary>
        /// Returns a new array, never null and possibly empty, with the accounts that report
        /// IsOnlineAccount in the choice's order. For example, three accounts with one offline give
        /// two elements.
        /// </summary>
        static Acct[] _GetOnlineAccts(AcctChoice aChoice)
        {
            System.Collections.Generic.List<Acct> accts = new System.Collections.Generic.List<Acct>();

            foreach (Acct acct in aChoice.GetAccts())
            {
                if (acct.IsOnlineAccount)
                {
                    accts.Add(acct);
                }
            }

            return accts.ToArray();
        }
    }
}
