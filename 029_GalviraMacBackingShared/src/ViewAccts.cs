/*
 * Shows the accounts list as a header, a table fed by ModelAcctsTableSource, and a toolbar with
 * print, sync and context buttons. The status line carries the model view's total, colored by its
 * balance, and is set at construction and again after each base refresh.
 */
using Foundation;
using AppKit;
using Galvira.Forms;
using Galvira.Forms.MacPlugin;
using Galvira.Forms.MacPlugin.Legacy;
using CoreGraphics;
using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BankingForms;

namespace Galvira.MacBackingShared
{
	public sealed class ViewAccts : ViewBase
	{
		public ViewAccts(AcctsView aAcctsView, CGRect aFrame) : base(aFrame, ViewID.Accts, aAcctsView)
		{
			AddHeaderView(ViewID.Accts, null);

			AddModelTableView(new ModelAcctsTableSource(aAcctsView));

			AddToolBar();

			_RefreshTotalAmount();
		}

		protected override void OnAddToolBar(ShinyToolbar aToolBar)
		{
			AddPrintButton(aToolBar);
			AddSyncButton(aToolBar);
			AddContextButton(aToolBar);
		}

		protected override void OnRefresh()
		{
			base.OnRefresh();
			_RefreshTotalAmount();
		}

		private void _RefreshTotalAmount()
		{
			SetPrimaryStatusText(ModelObjectView.StatusLabel, ModelObjectView.StatusValueDisplayString, BankingTheme.GetBalanceColor(ModelObjectView.StatusValue, false));
		}
	}
}
