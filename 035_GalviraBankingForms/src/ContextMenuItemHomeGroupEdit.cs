/*
 * Menu item that opens the account group found in the selection in an edit form, through
 * Payments.ShowGroup with FormMode.Edit.
 */
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// HOMEPAGE GROUP ITEM CONTEXT MENU
    /// </summary>
    public class ContextMenuItemHomeGroupEdit : ContextMenuItem
    {
        public const string MENUITEMID = "ContextMenuItemHomeGroupEdit";

        public ContextMenuItemHomeGroupEdit(IBankingFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.IconName = "ToolGroupEdit";
            this.Name = Txt.Get("ContextMenuItemHomeGroupEdit_Title"); 
            this.OpensDialog = true;
        }

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            // Enabled whenever ContextMenuHome.GetGroup finds a group. Banking progress is checked
            // only at activation, so the item can look enabled yet do nothing.
            this.SetEnabled(ContextMenuHome.GetGroup(vSelectedItems) != null);
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            AcctGroup group = ContextMenuHome.GetGroup(vSelectedItems);

            // No form opens when no group is found or when Banking.InProgress reports true. In
            // either case the click has no effect.
            if (group != null && !Banking.InProgress(this.OwnerFormHost))
            {
                Payments payments = new Payments((IBankingFormHost)this.OwnerFormHost);

                payments.ShowGroup(group, FormMode.Edit);
            }
        }
    }
}
