using Galvira;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// The Context Menu Item to set the VAT percentage of all selected Categories to the corresponding value.
	/// </summary>
	public class ContextMenuItemCategoriesVatRate : ContextMenuItem
	{
		private ModelRegionVatRate	m_aVatRate;

		public ContextMenuItemCategoriesVatRate(IFormHost aOwnerFormHost, ModelRegionVatRate aVatRate)
			: base("ContextMenuItemCategoriesVatRate" + aVatRate.VatRateID, aOwnerFormHost)
		{
			Name = aVatRate.Caption;

			m_aVatRate = aVatRate;
		}

		public ModelRegionVatRate VatRate
		{
			get { return m_aVatRate; }
		}

		public override void OnRefreshEnabledState(ModelObjectList vSelectedItems)
		{
			SetEnabled(ContextMenuCategories.AreAllPlainCategories(vSelectedItems));
		}

		public override void OnActivated(ModelObjectList vSelectedItems)
		{
			if (vSelectedItems != null)
				vSelectedItems.ForEach(aObject => ((Category)aObject).VatPercent = m_aVatRate.VatPercent);
		}
	}
}
