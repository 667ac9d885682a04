/*
 * Context menu item with the category icon and a localized caption. It keeps the base enabling
 * rule and raises Activated when chosen.
 */
using Galvira.Forms;

namespace Galvira.BankingForms
{
    public class ContextMenuItemCategory : ContextMenuItem
    {
        public const string MENUITEMID = "ContextMenuItemCategory";

        public ContextMenuItemCategory(IFormHost aOwnerFormHost)
            : base(MENUITEMID, aOwnerFormHost)
        {
            IconName = "ToolCategory";
            CaptionAccessText = Txt.Get("ContextMenuItemCategory_Title");
        }
    }
}
