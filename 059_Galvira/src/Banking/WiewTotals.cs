using System;
using System.Windows;
using System.Windows.Controls;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.AppBase;
using Galvira.Charting;
using Galvira.Windows;

namespace Galvira.Banking {
/// <summary>
/// Grid of category totals with a bar chart above it. The chart follows the selected row, and
/// picking a range on the chart reselects the date range.
/// </summary>
internal class WiewTotals : WiewGridBase {

	  //------------------------------------------------------------------------------------

	  public WiewTotals(MainForm aMainForm)
	    : base(aMainForm, ViewID.Totals) {
		// The cast throws if the base class supplies anything other than a CategoryTotalsView for
		// ViewID.Totals.
		m_aTotalsView = (CategoryTotalsView)ModelObjectView;
		m_aBankingChartsFactory = new BankingCharts();
	}

	  //------------------------------------------------------------------------------------

	protected override void OnInitializeComponent() {
		Style aTotalsRowStyle = (Style)FindResource("WiewTotalsRowStyle");
		GridInitialize(1, false, true, aTotalsRowStyle);  // init grid to style it

		LeftToolBar.AddToolButton(m_aTotalsView.GetChooseAcctsButton(this.MainForm), ViewToolBarButtonStyle.CaptionOnly, ICONSIZE);
		LeftToolBar.AddToolButton(m_aTotalsView.GetPrevRangeButton(this.MainForm), ViewToolBarButtonStyle.IconOnly, 4);
		m_aMonthRangeButton = WiewToolBar.CreateToolMenuButton(
			this, ViewToolBarButtonStyle.CaptionOnly, m_aTotalsView.GetTotalsRangeMenu(this.MainForm), 
			() => m_aTotalsView);
		m_aMonthRangeButton.MinWidth = 160;
		LeftToolBar.AddElement(m_aMonthRangeButton, 4, VerticalAlignment.Stretch);

		LeftToolBar.AddToolButton(m_aTotalsView.GetNextRangeButton(this.MainForm), ViewToolBarButtonStyle.IconOnly, 8);

		m_aTotalsView.Calculate();

		SetChart(_CreateChartPanel());
		ShowChart(true);
		AddChartToggleButton("Totals_ChartEnabled", true);
	}

	  //------------
	  // Reloading-
	  //------------

	protected override ModelObject[] OnRefillGrid() {
		// While a range is being picked on the chart, the refill leaves the chart data as it is so
		// the user's bar selection survives. Otherwise the chart is rebuilt from the current
		// totals.
		_UpdateCharts(!m_fInBarSelectionChangedEvent);  // filters data and chart
		m_aMonthRangeButton.Content = m_aTotalsView.CurrentSelection.Title;
		SetPrimaryStatus(m_aTotalsView.StatusLabel, m_aTotalsView.StatusValueDisplayString, m_aTotalsView.StatusValue);
		return m_aTotalsView.GetObjects();
	}

	  //------------------------------------------------------------------------------------

	  // NAVIGATION

	  //------------------------------------------------------------------------------------

	  /// <summary>
	  /// Because these are totals rows, no call to scroll to the "newest" row will work, so do nothing
	  /// </summary>
	protected override void OnScrollToNewest() {
	}

	  //------------------------------------------------------------------------------------

	  // EVENT HANDLERS

	  //------------------------------------------------------------------------------------

	protected override void OnSelectionChanged() {
		// SelectedItem must be set before _UpdateCharts, because the chart is built from it.
		CategoryTotalsItem aCTI = (CategoryTotalsItem)GridGetSingleSelection();

		// sync chart with new row selection, causing chart to redraw
		m_aTotalsView.SelectedItem = aCTI;
		_UpdateCharts(true);
		
		base.OnSelectionChanged();
	}

	  //------------------------------------------------------------------------------------

	protected override void OnSetSelection(ModelObjectList aSelection) {
		// this is here to re-establish the row selection when the chart is changed while a row is selected
		if (aSelection != null && aSelection.Count == 1 && this.GridData != null) {
			// Only a single-item selection with grid data present is restored. Any other selection
			// is ignored and base is not called. If no row matches, nothing is selected.
			CategoryTotalsItem aCTI = (CategoryTotalsItem)aSelection[0];
			foreach (CategoryTotalsItem aRowCTI in this.GridData) {
				// multiple calcs may contain a rows for the same category/account/position (namely, canceling Income/Expense)
				// so we'll look for a category & account & position match 
				if (aCTI.ItemType == aRowCTI.ItemType && aCTI.Category == aRowCTI.Category && aCTI.Paymt == aRowCTI.Paymt) {
					// Selecting the row and then making it the current cell keeps the grid's
					// selection and focus on the same row.
					base.OnSetSelection(new ModelObjectList(aRowCTI));
					base.GridSetCurrentCell(aRowCTI, null);
					break;
				}
			}
		}
	}

	  //------------------------------------------------------------------------------------

	protected override void OnShowObject(Payments aPayments, ModelObject aModelObject) {
		// Payment rows open only statement entries and never fall back to the category. Category
		// rows open unless they are the need-category placeholder.
		CategoryTotalsItem aCTI = (CategoryTotalsItem)aModelObject;
		if (aCTI.Paymt != null) {
			if (aCTI.Paymt is AcctStmtEntry aStmtEntry) {
				aPayments.ShowStmtEntry(aStmtEntry, FormMode.Show, null);
			}
		} else if (aCTI.Category != null && aCTI.Category.FullName != Categories.NeedCategoryName) {
			aPayments.ShowCategory(aCTI.Category, FormMode.Show);
		}
	}

	  //------------------------------------------------------------------------------------

	  /// <summary>
	  /// User has clicked on control somewhere. Check for the special click on the category tree
	  /// control's expand/collapse button. If found, handle the visible state change and return
	  /// true to avoid the spurious selection change that would happen on the default handler when the
	  /// control area is clicked.
	  /// </summary>
	protected override bool OnMouseButtonDown(WiewGridBaseClickContext aContext) {
		if (aContext.ColumnTag == "CategoryTree") {
			CategoryTotalsItem obj = (CategoryTotalsItem)aContext.Object;
			if (obj.ItemType == CategoryTotalsItemType.Income || obj.ItemType == CategoryTotalsItemType.Expense) {
				// check position of mouse click
				Category aCategory = obj.Category;
				CategoryTreeCellContent aCellContent = new CategoryTreeCellContent(aCategory);
				double dblMouseLeft = aContext.EventArgs.GetPosition(aContext.Cell).X;
				// The X position is measured relative to the clicked cell and truncated to whole
				// pixels for the chevron hit test.
				if (ModelObjectDataGridCategoryTreeColumn.HitChevron((int)dblMouseLeft, aCellContent)) {
					// Returning true after toggling skips the base handler and its selection
					// change. The row is made current first so it stays under the cursor.
					GridSetCurrentItem(aContext.Object);
					m_aTotalsView.ToggleExpanded(obj.Bucket, aCategory);
					return true;
				}
			}
		}
		return base.OnMouseButtonDown(aContext);
	}

	  //------------------------------------------------------------------------------------

	protected override bool OnKeyPress(char chKeyChar) {
		// '+' and '-' act only with a single selected row. Other keys, and '+' or '-' with no row
		// selected, fall through to base.
		CategoryTotalsItem aSelectedCalc = (CategoryTotalsItem)GridGetSingleSelection();
		if (aSelectedCalc != null) {
			switch (chKeyChar) {
				case '+':
					m_aTotalsView.Expand(aSelectedCalc.Bucket, aSelectedCalc.Category);
					return true;
				case '-':
					m_aTotalsView.Collapse(aSelectedCalc.Bucket, aSelectedCalc.Category);
					return true;
			}
		}
		return base.OnKeyPress(chKeyChar);
	}

	  //------------------------------------------------------------------------------------

	private void BarChartControl_BarSelectionChanged(
		  object aSender, System.Windows.Controls.SelectionChangedEventArgs e) {

		(DateTime dtStartDate, DateTime dtEndDate) = m_aBarChartControl.SelectionDateRange;
		// A start date of DateTime.MinValue means the chart has no range selected, so the current
		// range is kept.
		if (dtStartDate != DateTime.MinValue) {
			// !! this will cause _UpdateCharts to be called again and that would cause
			// the chart to rebuild from scratch, so we set m_fInBarSelectionChangedEvent
			// to leave the chart alone.
			m_fInBarSelectionChangedEvent = true;
			m_aTotalsView.SelectRange(dtStartDate, dtEndDate, e);
			m_fInBarSelectionChangedEvent = false;
		}
	}

	  //------------------------------------------------------------------------------------

	private void Accts_Changed(object sender, System.EventArgs e) {
		// totals view filters by selected accounts, so perform calc
		m_aTotalsView.Calculate();
	}

	  //------------------------------------------------------------------------------------

	private FrameworkElement _CreateChartPanel() {
		// Header row: category or screen icon followed by the chart title.
		StackPanel aChartStackPanel = new StackPanel();
		aChartStackPanel.Orientation = Orientation.Horizontal;
		aChartStackPanel.Margin = new Thickness(0, 0, 0, 16);

		m_aSelectionImage = new Image();
		m_aSelectionImage.HorizontalAlignment = HorizontalAlignment.Center;
		m_aSelectionImage.VerticalAlignment = VerticalAlignment.Center;
		m_aSelectionImage.Width = ICONSIZE;
		m_aSelectionImage.Height = ICONSIZE;
		m_aSelectionImage.Stretch = System.Windows.Media.Stretch.Uniform;
		aChartStackPanel.Children.Add(m_aSelectionImage);

		m_aSelectionText = new TextBlock();
		m_aSelectionText.Margin = new Thickness(8, 0, 0, 0);
		m_aSelectionText.VerticalAlignment = VerticalAlignment.Center;
		AppTheme.Singleton.SetFont(m_aSelectionText, AppThemeFonts.PanelHeader);
		aChartStackPanel.Children.Add(m_aSelectionText);

		// Fixed-width scale column on the left, with the bars taking the remaining width.
		Grid aChartGrid = new Grid();
		ColumnDefinition aScaleColumn = new ColumnDefinition();
		aScaleColumn.Width = new GridLength(SCALEWIDTH);
		ColumnDefinition aBarColumn = new ColumnDefinition();
		aBarColumn.Width = new GridLength(1, GridUnitType.Star);
		aChartGrid.ColumnDefinitions.Add(aScaleColumn);
		aChartGrid.ColumnDefinitions.Add(aBarColumn);

		m_aScaleElement = new ChartElement();
		m_aScaleElement.Width = SCALEWIDTH;
		// 4 * 24 = 96 pixels high, with the scale pinned to the top.
		m_aScaleElement.Height = 4*ICONSIZE;
		m_aScaleElement.VerticalAlignment = VerticalAlignment.Top;
		Grid.SetColumn(m_aScaleElement, 0);

		m_aBarChartControl = new BarChartControl();
		Grid.SetColumn(m_aBarChartControl, 1);

		aChartGrid.Children.Add(m_aScaleElement);
		aChartGrid.Children.Add(m_aBarChartControl);

		// attach event to our builtin bar chart object
		m_aBarChartControl.BarSelectionChanged += BarChartControl_BarSelectionChanged;

		// add stack panel wrapper
		return new StackPanel() { 
			Margin = new Thickness(16, 0, 16, 0), 
			Orientation = Orientation.Vertical, 
			HorizontalAlignment = HorizontalAlignment.Stretch,
			Children = { aChartStackPanel, aChartGrid }
		};
	}

	  //------------------------------------------------------------------------------------

	private void _UpdateCharts(bool fRebuildChart) {

		// With the chart hidden, renderer and bar data are dropped instead of being updated.
		if (IsChartShown) {
			// update chart title
			m_aSelectionText.Text = m_aTotalsView.ChartHeaderText;

			// update chart icon
			Forms.IFormImageSource aImageSource;
			if (m_aTotalsView.ChartHeaderIconIsCategoryIcon) {
				// category icon
				aImageSource = BankingUI.CategoryImageLibrary;
			} else {
				// screen icon
				aImageSource = FormImageSources.Singleton;
			}
			m_aSelectionImage.Source = aImageSource.GetIconSource(m_aTotalsView.ChartHeaderIconName,
					ICONSIZE, AppTheme.Singleton.ShinyColorTextSecondary);
		
			// RefreshSelection below runs even when no rebuild happens, so the visible range
			// always follows CurrentSelection.
			if (fRebuildChart) {
				// update chart data (should happen only when selection in grid changes)
				BankingChartsBarChart[] aChartData = m_aBankingChartsFactory.CreateSegmentedCategoryTotalsCharts(
					out Chart aScaleChart, m_aTotalsView.CategoryTotals, m_aTotalsView.SelectedItem);
				m_aScaleElement.Renderer = new ChartBarYAxisRenderer(aScaleChart);
				m_aBarChartControl.BarCharts = aChartData;
			}

			// update scroll to selected date range
			m_aBarChartControl.RefreshSelection(m_aTotalsView.CurrentSelection.StartDate, m_aTotalsView.CurrentSelection.EndDate);
		} else {
			// chart not showing
			m_aScaleElement.Renderer = null;
			m_aBarChartControl.BarCharts = null;
		}
	}

	  //------------------------------------------------------------------------------------

	const int     ICONSIZE = 24;
	/// <summary>
	/// Used for both the grid column and the scale element, so the two widths stay equal.
	/// </summary>
	const double  SCALEWIDTH = 48;

	  //------------------------------------------------------------------------------------

	CategoryTotalsView  m_aTotalsView;
	BankingCharts       m_aBankingChartsFactory;
	Image               m_aSelectionImage;
	TextBlock           m_aSelectionText;
	ChartElement        m_aScaleElement;
	BarChartControl     m_aBarChartControl;
	ShinyMenuButton     m_aMonthRangeButton;
	/// <summary>
	/// True only during SelectRange from a chart bar selection. It tells OnRefillGrid not to
	/// rebuild the chart.
	/// </summary>
	bool                m_fInBarSelectionChangedEvent;

}
}
