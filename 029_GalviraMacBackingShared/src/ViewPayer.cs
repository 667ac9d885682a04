/*
 * Builds the payers screen from a PayersView: a header, a table fed by ModelPayersTableSource, and
 * a toolbar with print, search and context buttons.
 */
using CoreGraphics;
using AppKit;
using Foundation;

using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.BankingViews;
using Galvira.Forms;

namespace Galvira.MacBackingShared
{
	public class ViewPayer : ViewBase
	{
		public ViewPayer(PayersView aPayeesView, CGRect aFrame) : base(aFrame, ViewID.PayeesView, aPayeesView)
		{
			AddHeaderView(ViewID.PayeesView);
			AddModelTableView(new ModelPayersTableSource(aPayeesView));
			AddToolBar();
		}

		protected override void OnAddToolBar(ShinyToolbar aToolBar)
		{
			AddPrintButton(aToolBar);
			AddSearchBox(aToolBar);
			AddContextButton(aToolBar);
		}
	}
}
