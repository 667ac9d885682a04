/*
 * Builds the context menu for the category list and supplies its edit and delete items, which hand
 * the actual work to Payments. The menu constructor fixes the item order: edit, delete, a divider,
 * new, then two further entries, with the VAT one only when the model's NoVAT flag is off. Edit is
 * enabled only for one selected category whose PseudoCategory is None. Delete takes its enabling
 * and its in-progress guard from ContextMenuItemDelete.
 */
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	public class ContextMenuCategories : ContextMenu
	{
		// ----------------------------------------------------------
		// Private constants
		// ----------------------------------------------------------
		
		private const string MENUID = "ContextMenuCategories";

		// ----------------------------------------------------------
		// Public methods
		// ----------------------------------------------------------

		public ContextMenuCategories(IBankingFormHost aOwnerFormHost)
			: base(MENUID, aOwnerFormHost)
		{
			AddMenuItem(new ContextMenuItemCategoriesEdit(aOwnerFormHost));
			AddMenuItem(new ContextMenuItemCategoriesDelete(aOwnerFormHost));
			AddDivider();
			AddMenuItem(new ContextMenuItemCategoriesNew(aOwnerFormHost));
			Add(new ContextMenuCategoriesBucket(aOwnerFormHost));
			// When ModelOEM.NoVAT is set, the VAT rate entry is left out and the menu ends with
			// the bucket entry.
			if (!ModelOEM.NoVAT)
			{
				Add(new ContextMenuCategoriesVatRate(aOwnerFormHost));
			}
		}

		// ----------------------------------------------------------
		// Internal methods
		// ----------------------------------------------------------

		internal static bool AreAllPlainCategories(ModelObjectList vSelectedItems)
		{
			bool bAllPlainCategories = true;

			// A null or empty selection counts as false, so an empty list never reports all plain.
			if (vSelectedItems == null || vSelectedItems.Count == 0)
			{
				bAllPlainCategories = false;
			}
			else
			{
				foreach (Category cat in vSelectedItems)
				{
					if (!cat.IsPlainCategory)
					{
						bAllPlainCategories = false;
						// One non-plain category settles the answer, so the rest need no check.
						break;
					}
				}
			}

			return bAllPlainCategories;
		}
	}

	public class ContextMenuItemCategoriesDelete : ContextMenuItemDelete
	{
		public const string MENUITEMID = "ContextMenuItemCategoriesDelete";

		public ContextMenuItemCategoriesDelete(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
		}

		protected override void OnDelete(Payments aPayments, 
			ModelObjectList vSelectedItems)
		{
			// The whole selection is converted to a Category array and removed in one call, with
			// null passed as the second argument.
			aPayments.DeleteCategories(vSelectedItems.ToTypedArray<Category>(), null);
		}
	}

	public class ContextMenuItemCategoriesEdit : ContextMenuItemEdit
	{
		public const string MENUITEMID = "ContextMenuItemCategoriesEdit";

		public ContextMenuItemCategoriesEdit(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
		}

		protected override bool OnEnableEdit(ModelObject aObject)
		{
			return (((Category)aObject).PseudoCategory == PseudoCategories.None);
		}

		protected override void OnEdit(Payments aPayments, ModelObject aObject)
		{
			aPayments.ShowCategory((Category)aObject);
		}
	}
}
