/*
 * Menu item, also bound to the Minus shortcut key, that collapses the account group found in the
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
    public class ContextMenuItemHomeGroupCollapse : ContextMenuItem
    {
        public const string MENUITEMID = "HomeGroupCollapse";

        public ContextMenuItemHomeGroupCollapse(IFormHost aOwnerFormHost) : base(MENUITEMID, aOwnerFormHost)
        {
            this.Name = Txt.Get("ContextMenuItemHomeGroupCollapse_Title"); 
            this.ShortcutKeys = CommandShortcutKey.Minus;
        }

        public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
        {
            AcctGroup group = ContextMenuHome.GetGroup(vSelectedItems);
            
            // Enabled only when a group is found and it reports IsCollapsible. A selection without
            // a group, or a group that cannot collapse, disables it.
            this.SetEnabled(group != null && group.IsCollapsible);
        }

        public override void OnActivated(ModelObjectList vSelectedItems)
        {
            AcctGroup group = ContextMenuHome.GetGroup(vSelectedItems);

            // Activation tests only that a group was found before calling Collapse. The
            // IsCollapsible test lives in the enabled check alone.
            if (group != null)
                group.Collapse();
        }
    }
}
