using Galvira;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// The Context Menu Item to show the dialog for the user to edit the selected Category.
	/// 
	/// The <see cref="ContextMenuItemCategoriesEdit"/> is a cached context menu item!
	/// </summary>
	public class ContextMenuItemCategoriesEdit : ContextMenuItemEdit
	{
		public const string MENUITEMID	= "ContextMenuItemCategoriesEdit";

		public ContextMenuItemCategoriesEdit(IBankingFormHost aOwnerFormHost)
			: base(MENUITEMID, aOwnerFormHost)
		{
		}

		/// <summary>
		/// Pseudo categories cannot be edited; only PseudoCategories.None enables the item.
		/// </summary>
		protected override bool OnEnableEdit(ModelObject aObject)
		{
			// Do not allow the special pseudo categories to be edited!
			return (((Category)aObject).PseudoCategory == PseudoCategories.None);
		}

		protected override void OnEdit(Payments aPayments, ModelObject aObject)
		{
			aPayments.ShowCategory((Category)aObject, FormMode.Details);
		}
	}
}
