/*
 * Menu item that deletes the account group found in the selection through
 * Payments.DeleteAcctGroup. Both the enabled check and activation locate the group with
 * ContextMenuHome.GetGroup.
 */
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// HOMEPAGE GROUP ITEM CONTEXT MENU
    /// </summary>
    public class ContextMenuItemHomeGroupBreak : ContextMenuItem
    {
        public const string MENUITEMID = "ContextMenuItemHomeGroupBreak";

        public ContextMenuItemHomeGroupBreak(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.IconName = "ToolGroupDelete";
            this.Name = Txt.Get("ContextMenuItemHomeGroupBreak_Title"); 
        }

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            // Enabled exactly when GetGroup finds a group in the selection. Banking progress is
            // not considered here.
            this.SetEnabled(ContextMenuHome.GetGroup(vSelectedItems) != null);
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            AcctGroup group = ContextMenuHome.GetGroup(vSelectedItems);

            // The group is looked up again at activation rather than reused from the refresh.
            // Deletion is skipped when no group is found or Banking.InProgress reports true.
            if (group != null && !Banking.InProgress(this.OwnerFormHost))
            {
                Payments payments = new Payments((IBankingFormHost)this.OwnerFormHost);

                payments.DeleteAcctGroup(group);
            }
        }
    }
}
