using Galvira;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// The Context Menu Item to delete the user's selection of Categories.
	/// 
	/// The <see cref="ContextMenuItemCategoriesDelete"/> is a cached context menu item!
	/// </summary>
	public class ContextMenuItemCategoriesDelete : ContextMenuItemDelete
	{
		public const string MENUITEMID	= "ContextMenuItemCategoriesDelete";

		public ContextMenuItemCategoriesDelete(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
		}

		protected override void OnDelete(Payments aPayments, ModelObjectList vSelectedItems)
		{
			// Every selected item must be a Category for the typed array conversion.
			aPayments.DeleteCategories(vSelectedItems.ToTypedArray<Category>(), null);
		}
	}
}
