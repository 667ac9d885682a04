/*
 * Builds the invoices screen: a header, a table fed by ModelInvoicesTableSource, and a toolbar
 * with print, search, filter and context buttons. It keeps the primary status line showing the
 * view's status label and value, in a colour chosen from that value. The status line is updated at
 * creation and after each refresh.
 */
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.FinModel;

namespace Galvira.MacBackingShared
{
	public class ViewInvoice : ViewBase
	{
		public ViewInvoice(InvoicesView aInvoicesView, CoreGraphics.CGRect aFrame) : base(aFrame, ViewID.InvoicesView, aInvoicesView)
		{
			AddHeaderView(ViewID.InvoicesView);
			AddModelTableView(new ModelInvoicesTableSource(aInvoicesView));
			AddToolBar();

			_RefreshTotalAmount();
		}

		public InvoicesView InvoicesView
		{
			get
			{
				return (InvoicesView)ModelObjectView;
			}
		}

		protected override void OnAddToolBar(ShinyToolbar aToolBar)
		{
			AddPrintButton(aToolBar);
			AddSearchBox(aToolBar);
			AddRightFilterButton(aToolBar);
			AddContextButton(aToolBar);
		}

		protected override void OnRefresh()
		{
			base.OnRefresh();
			_RefreshTotalAmount();
		}

		private void _RefreshTotalAmount()
		{
			SetPrimaryStatusText(InvoicesView.StatusLabel, 
					   InvoicesView.StatusValueDisplayString, 
					   BankingTheme.GetBalanceColor(InvoicesView.StatusValue, false));
		}


	}
}
