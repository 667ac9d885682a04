/*
 * Menu item that creates a new account group from the chosen accounts. It is enabled only when
 * none of them is already grouped, and it opens an AcctGroupPanel in new mode for a fresh
 * AcctGroup.
 */
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    /// <summary>
    /// HOMEPAGE ACCOUNT ITEM CONTEXT MENU
    /// </summary>
    public class ContextMenuItemHomeGroupAdd : ContextMenuItemGenericBase<AcctChoice>
    {
        public const string MENUITEMID = "ContextMenuItemHomeGroupAdd";

        public ContextMenuItemHomeGroupAdd(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.IconName = "ToolGroupAdd";
            this.Name = Txt.Get("ContextMenuItemHomeGroupAdd_Title");
            this.OpensDialog = true;
        }

        protected override bool OnGetEnabledState(AcctChoice aObject)
        {
            foreach (Acct acct in aObject.GetAccts())
            {
                // A nonzero GroupOID marks an account already in a group. One such account
                // disables the item. An empty choice leaves it enabled, because the loop finds
                // nothing.
                if (acct.GroupOID != 0)
                    return false;
            }

            return true;
        }

        protected override void OnActivated(AcctChoice aObject)
        {
            AcctGroup group = new AcctGroup(ModelSession.Singleton.Model);
            // The panel receives the same accounts the enabled check looked at, so the new group
            // is prefilled with them.
            AcctGroupPanel panel = new AcctGroupPanel(group.Model, aObject.GetAccts());

            this.OwnerFormHost.ShowForm(panel, group, FormMode.New);
        }
    }
}
