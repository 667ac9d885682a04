/*
 * Context-menu entry for portfolio items that opens the stock-split editor. Both the enabled check
 * and activation ask the item for its stock instrument with fMayCreate set, so the entry is
 * enabled only when that call yields an instrument. Activation then shows a StockSplitsPanel,
 * built on the instrument's model, in edit mode through the owner form host.
 */
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.FinModelClient;


#nullable enable

namespace Galvira.BankingForms
{
	#region ContextMenuItemEditStockSplits
	/********************************************************
	 * ContextMenuItemEditStockSplits object.
	 ********************************************************/
	public class ContextMenuItemEditStockSplits : ContextMenuItemGenericBase<AcctPortfItem>
	{
		public const string		MENUITEMID = "ContextMenuItemEditStockSplits";

		public ContextMenuItemEditStockSplits(IBankingFormHost aOwnerFormHost)
		  : base(MENUITEMID, aOwnerFormHost)
		{
			IconName		=	"StockSplit";
			Name			=	Txt.Get("ContextMenuItemEditStockSplits_Caption");
			OpensDialog		=	true;
		}

		protected override bool OnGetEnabledState(AcctPortfItem aObject)
		{
			return aObject.GetStockInstrument(fMayCreate: true) != null;
		}

		protected override void OnActivated(AcctPortfItem aObject)
		{
			StockInstrument?	oStockInstrument	= aObject.GetStockInstrument(fMayCreate: true);

			// A null instrument makes activation do nothing, so no panel opens.
			if (oStockInstrument != null)
			{
				StockSplitsPanel		oPanel;

				oPanel = new StockSplitsPanel(oStockInstrument.Model);
				OwnerFormHost.ShowForm(oPanel, oStockInstrument, FormMode.Edit);
			}
		}
	}
	#endregion
}
