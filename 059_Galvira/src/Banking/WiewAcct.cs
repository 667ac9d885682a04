/*
 * Shows an account statement's entries in a grid with a status line, an optional balance chart and
 * a toolbar button for choosing a statement filter. The button's menu is rebuilt from the saved
 * and preset filters each time it opens. Its caption follows the view's current filter when the
 * filter panel opens or closes. Each grid refill rebuilds the status values, the chart and the
 * rows from the statement view.
 */
using System.Collections;
using System.Windows.Controls;
using Galvira.BankingViews;
using Galvira.Charting;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.Windows;
using System;
using Galvira.Forms;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace Galvira.Banking
{
	//-------------------------------------------------
	//	Class WiewAcct
	//-------------------------------------------------
	//	AccountStatement View (Account Statement Entry Grid + Filters + Status...)
	//-------------------------------------------------

	internal class WiewAcct : WiewGridBase
	{
		/// <summary>
		/// The base class supplies ModelObjectView for ViewID.Acct, which is cast to AcctStmtView.
		/// The filter collection is read from that view's model for the filter menu.
		/// </summary>
		public WiewAcct(MainForm aMainForm)
		: base(aMainForm, ViewID.Acct)
		{
			m_aStmtView = (AcctStmtView)ModelObjectView;
			m_vFilters = m_aStmtView.Model.Filters;
		}


		//..............................................................
		// Event Handling

		protected override void OnInitializeComponent()
		{
			GridInitialize(ViewSettings.AcctStmtViewGridLines, true, true, null);

			AddSearchBox();

			//
			// the WPF implementation of the filter selection box
			//
			m_aFilterMenu = new ContextMenu();

			m_aFilterButtonCaption = new TextBlock();
			m_aFilterButtonCaption.TextWrapping = System.Windows.TextWrapping.NoWrap;
			m_aFilterButtonCaption.TextTrimming = System.Windows.TextTrimming.CharacterEllipsis;
			m_aFilterButtonCaption.TextAlignment = System.Windows.TextAlignment.Left;
			m_aFilterButtonCaption.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			m_aFilterButtonCaption.VerticalAlignment = System.Windows.VerticalAlignment.Center;

			m_aFilterButton = new ShinyMenuButton();
			m_aFilterButton.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
			m_aFilterButton.MinWidth = 200;
			m_aFilterButton.MinHeight = 24;
			m_aFilterButton.ContextMenu = m_aFilterMenu;
			m_aFilterButton.MenuOpening += FilterButton_MenuOpening;
			m_aFilterButton.Content = m_aFilterButtonCaption;

			m_aFilterDisableMenuItem = new MenuItem();
			m_aFilterDisableMenuItem.Header = Txt.Get("ViewAcct_FilterDisableMenuItem");
			m_aFilterDisableMenuItem.Click += FilterDisableMenuItem_Click;

			m_aFilterCreateMenuItem = new MenuItem();
			m_aFilterCreateMenuItem.Header = Txt.Get("ViewAcct_FilterCreateMenuItem");
			m_aFilterCreateMenuItem.Click += FilterCreateMenuItem_Click;

			_UpdateFilterButton();
			_UpdateFilterMenu();

			LeftToolBar.AddElement(m_aFilterButton, 8, System.Windows.VerticalAlignment.Stretch);

			//
			// chart stuff
			//

			m_aChartElement = AddChartElement();

			AddChartToggleButton("BalanceChartEnabled", true);
		}

		/// <summary>
		/// Clears the view, filter and chart references before the base disposes.
		/// OnFilterPanelClosed checks m_aStmtView for null, so a close arriving after this does
		/// nothing.
		/// </summary>
		public override void Dispose()
		{
			m_aStmtView = null;
			m_vFilters = null;
			m_aChartElement = null;

			base.Dispose();
		}

		protected override void OnFilterPanelOpened()
		{
			_UpdateFilterButton();
		}

		protected override void OnFilterPanelClosed()
		{
			if (m_aStmtView == null)
				return;

			_UpdateFilterButton();
		}

		protected override ModelObject[] OnRefillGrid()
		{
			SetPrimaryStatus(m_aStmtView.StatusLabel, m_aStmtView.StatusValueDisplayString, m_aStmtView.StatusValue);

			SetSecondaryStatus(m_aStmtView.OpeningBalanceLabel, m_aStmtView.OpeningBalanceValueDisplayString, m_aStmtView.OpeningBalanceValue);

			// chart
			//
			if (IsChartShown)
			{
				// While the chart is shown, every refill builds a new balance chart and renderer
				// from the statement view. When the chart is hidden, the renderer is set to null.
				var vChart = (new BankingCharts()).CreateBalanceChart(m_aStmtView);
				var vRenderer = new ChartLineRenderer(vChart);
				//
				m_aChartElement.Renderer = vRenderer;
			}
			else
			{
				m_aChartElement.Renderer = null;
			}

			// grid objects
			//
			return m_aStmtView.GetObjects();
		}

		protected override void OnClick(WiewGridBaseClickContext aContext)
		{
			var vAcctStmtEntry = (AcctStmtEntry)aContext.Object;
			// A click on the FlagIcon column advances the entry's flag. The base click handling
			// still runs afterwards for every click.
			if (vAcctStmtEntry != null && aContext.ColumnTag == "FlagIcon")
			{
					vAcctStmtEntry.NextFlag();
			}

			base.OnClick(aContext);
		}

		protected override bool OnKeyPress(char chKeyChar)
		{
			const int nFlagKeyOffset = 48; // AsciiKeyCodes.Num0
			// Digit keys map to flag indexes by subtracting the code of '0'. For example, '3' (51)
			// gives 3, which sets flag 3 on every selected entry. '8', '9' and non-digits give
			// results outside 0 to 7 and go to the base handler.
			var nFlagIndex = ((int)chKeyChar) - nFlagKeyOffset;
			if (nFlagIndex >= 0 && nFlagIndex < 8)
			{
				var eFlag = (AcctStmtEntryFlag)nFlagIndex;

				FinModel.Util.SetFlag(GridGetSelection(), eFlag);
				return true;
			}
			return base.OnKeyPress(chKeyChar);
		}

		protected override void OnShowObject(Payments aPayments, ModelObject aModelObject)
		{
			var vAcctStmtEntry = (AcctStmtEntry)aModelObject;
			// The entry is marked as read before the payment form shows it.
			vAcctStmtEntry.ReadStatus = true;
			aPayments.ShowPaymt(vAcctStmtEntry);
		}

		//--------------------------------------------------------------
		// Private Members...
		//--------------------------------------------------------------

		// WPF implementation of toolbar filter selection
		//
		private void FilterButton_MenuOpening(object sender, EventArgs e)
		{
			_UpdateFilterMenu();
		}

		private void FilterDisableMenuItem_Click(object sender, EventArgs e)
		{
			CloseFilterPanel();
		}

		private void FilterCreateMenuItem_Click(object sender, EventArgs e)
		{
			m_aStmtView.Filter = new AcctStmtFilter(this.Model);
			OpenFilterPanel(false);
		}

		private void FilterMenuItem_Click(object aSender, EventArgs e)
		{
			AcctStmtFilter vFilter = (AcctStmtFilter)((MenuItem)aSender).Tag;
			// The view receives the result of Clone(), not the filter object held in the menu
			// item's Tag.
			m_aStmtView.Filter = vFilter.Clone();

			OpenFilterPanel(true);
		}

		private void _UpdateFilterButton()
		{
			AcctStmtFilter aFilter = m_aStmtView.Filter;

			// The caption shows the active filter's name, or the prompt text when no filter is
			// set.
			m_aFilterButtonCaption.Text = (aFilter != null)?
				aFilter.FilterName: Txt.Get("ViewAcct_FilterChoose")
			;
		}

		private void _UpdateFilterMenu()
		{
			void __AddFilters(IEnumerable vFilters)
			{
				foreach (AcctStmtFilter aFilter in vFilters)
				{
					var vMenuItem = new MenuItem();
					vMenuItem.Header = aFilter.FilterName;
					vMenuItem.Tag = aFilter;
					vMenuItem.Click += FilterMenuItem_Click;

					m_aFilterMenu.Items.Add(vMenuItem);
				}
			};

			//
			// Add Filters from our DB.
			//

			m_aFilterMenu.Items.Clear();

			// Saved filters come first, followed by a separator only when at least one saved
			// filter exists, so an empty list leaves no leading separator. Presets follow.
			if (m_vFilters != null && m_vFilters.Count > 0)
			{
				__AddFilters(m_vFilters);
				m_aFilterMenu.Items.Add(new Separator());
			}

			//
			// Add PresetFilters.
			//

			var vPresetFilters = m_vFilters.PresetFilters;
			if (vPresetFilters != null && vPresetFilters.Length > 0)
			{
				__AddFilters(vPresetFilters);
			}

			//
			// Update the "Filter Off" command state
			//

			m_aFilterDisableMenuItem.IsEnabled = (m_aStmtView.Filter != null);
		}

		private AcctStmtView	m_aStmtView;
		private AcctStmtFilters	m_vFilters;

		private ShinyMenuButton		m_aFilterButton;
		private TextBlock			m_aFilterButtonCaption;
		private ContextMenu			m_aFilterMenu;
		private MenuItem			m_aFilterDisableMenuItem;
		private MenuItem			m_aFilterCreateMenuItem;

		private ChartElement		m_aChartElement;
	}
}
