using Galvira;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// The Context Menu Item to create a new Transaction Category.
	/// 
	/// The <see cref="ContextMenuItemCategoriesNew"/> is a cached context menu item!
	/// </summary>
	public class ContextMenuItemCategoriesNew : ContextMenuItem
	{
		public const string MENUITEMID = "ContextMenuItemCategoriesNew";

		public ContextMenuItemCategoriesNew(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
			IconName			= "ToolCategoryAdd";
			CaptionAccessText	= Txt.Get("ContextMenuItemCategoriesNew_Caption");
			OpensDialog			= true;
		}

		/// <summary>
		/// A null parent, from an empty or multi-selection, still enables the item and creates a
		/// top-level category.
		/// </summary>
		public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
		{
			Category aParentCategory = _GetParentCategory(vSelectedItems);

			// You can enable this menu only if selection is empty (new top level category) or has exactly
			// one parent category that is plain (might have no parent category):
			SetEnabled(aParentCategory == null || aParentCategory.IsPlainCategory);
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			Category aParentCategory = _GetParentCategory(vSelectedItems);
			// A null parent creates a top-level category; a null result skips the dialog.
			Category aNewCategory	 = ModelSession.Singleton.Model.Categories.CreateNewCategory(aParentCategory);

			if (aNewCategory != null)
			{
				Payments aPayments = new Payments((IBankingFormHost)OwnerFormHost);
				// The new category opens in Duplicate mode.
				aPayments.ShowCategory(aNewCategory, FormMode.Duplicate);
			}
		}

		private static Category _GetParentCategory(ModelObjectList vSelectedItems)
		{
			Category aParentCategory = null;
			// Only a single selection counts as the parent, and it is cast straight to Category.
			if (vSelectedItems != null && vSelectedItems.Count == 1)
				aParentCategory = (Category)vSelectedItems[0];

			return aParentCategory;
		}
	}
}
