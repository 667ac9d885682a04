/*
 * Context menu for category totals holding a single item, created for the same owning form host as
 * the menu.
 */
using Galvira.Forms;

using Galvira.BankingViews;
using Galvira.FinModel;


namespace Galvira.BankingForms
{
	public class ContextMenuCategoryTotals : ContextMenu
	{
		private const string MENUID = "ContextMenuCategoryTotals";

		public ContextMenuCategoryTotals( IBankingFormHost aOwnerFormHost )
			: base( MENUID, aOwnerFormHost )
		{
			AddMenuItem( new ContextMenuItemCategoryTotalsShow( aOwnerFormHost ) );
		}
	}
}
