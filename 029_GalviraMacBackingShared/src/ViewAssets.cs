/*
 * Shows account assets as a table fed by ModelAssetTableSource, with no header and a toolbar
 * holding print, sync and context buttons. The status line shows the model view's total in its
 * balance color, set at construction and again after every base refresh.
 */
using Foundation;
using AppKit;
using CoreGraphics;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Forms.MacPlugin;
using Galvira.Forms.MacPlugin.Legacy;
using Galvira.BankingForms;
using Galvira.BankingViews;

namespace Galvira.MacBackingShared
{
    public class ViewAssets : ViewBase
	{
        /// <summary>
        /// Keeps the table source that is handed to AddModelTableView.
        /// </summary>
        private BaseModelTableSource m_aAssetsSource;

        public ViewAssets( AcctAssetsView aAcctAssetsView, CGRect aFrame ) : base(aFrame, ViewID.Assets, aAcctAssetsView)
		{
			DenyDisposeModelObjectView = true;

            m_aAssetsSource = new ModelAssetTableSource(aAcctAssetsView);
            AddModelTableView(m_aAssetsSource);

            AddToolBar();

			_RefreshTotalAmount();
        }
        
		protected override void OnRefresh()
		{
			base.OnRefresh();
			_RefreshTotalAmount();
		}

		protected override void OnAddToolBar(ShinyToolbar aToolBar)
		{
			AddPrintButton(aToolBar);
			AddSyncButton(aToolBar);
			AddContextButton(aToolBar);
		}

		private void _RefreshTotalAmount()
		{
			SetPrimaryStatusText(ModelObjectView.StatusLabel, ModelObjectView.StatusValueDisplayString, BankingTheme.GetBalanceColor(ModelObjectView.StatusValue, false));
		}
    }
}
