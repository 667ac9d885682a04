/*
 * Menu item, also bound to the Plus shortcut key, that expands the account group found in the
 * selection through ContextMenuHome.GetGroup.
 */
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// HOMEPAGE GROUP ITEM CONTEXT MENU
    /// </summary>
    public class ContextMenuItemHomeGroupExpand : ContextMenuItem
    {
        public const string MENUITEMID = "HomeGroupExpand";

        public ContextMenuItemHomeGroupExpand(IFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.Name = Txt.Get("ContextMenuItemHomeGroupExpand_Title"); 
            this.ShortcutKeys = CommandShortcutKey.Plus;
        }

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            AcctGroup group = ContextMenuHome.GetGroup(vSelectedItems);
            
            // Enabled only when a group is found and it reports IsCollapsed. An expanded group or
            // a selection without a group disables it.
            this.SetEnabled(group != null && group.IsCollapsed);
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            AcctGroup group = ContextMenuHome.GetGroup(vSelectedItems);

            // Activation tests only that a group was found before calling Expand. The IsCollapsed
            // test lives in the enabled check alone.
            if (group != null)
                group.Expand();
        }
    }
}
