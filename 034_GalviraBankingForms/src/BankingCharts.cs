/*
 * Builds theme-coloured chart models for the banking views from category totals, account balances
 * and portfolio holdings. Each Create method reads its colours through GetAppThemeColor, walks its
 * segments or days in order, fills values, colours and column labels, and returns the chart for
 * drawing. The day-based charts share _ChooseScaleUnits and _GetLabel, so only a sparse set of
 * columns (Mondays, first of month, first of year) gets a label, and _GetCaption gives each day
 * its amount and date text. Segmented totals return one bar chart per segment plus a separate
 * scale chart, all given one common min/max so bars compare across segments.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

using Galvira.FinModel;
using Galvira.Charting;
using Galvira.AppBase;
using Galvira.World;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Holds no state; every method works only from its arguments, the theme singleton,
	/// ViewSettings and the current date.
	/// </summary>
	public sealed class BankingCharts
	{
		/// <summary>
		/// The theme is reached through a static singleton cast to AppBase.AppTheme; its R, G, B
		/// and A channels are copied into the chart library's colour type.
		/// </summary>
		public ChartColor GetAppThemeColor(AppThemeColors nColor)
		{
			AppThemeColor aColor = ((AppBase.AppTheme)AppThemeImplBase<System.Windows.Media.Color>.Singleton).GetAppThemeColor(nColor);
			return new ChartColor(aColor.R, aColor.G, aColor.B, aColor.A);
		}

		/// <summary>
		/// The '+' is added only when requested and the amount is strictly positive; zero and
		/// negative amounts keep the formatter's own output.
		/// </summary>
		internal static string FormatAmount(decimal nAmount, bool fWithPlusSign = false)
		{
			string sAmount = ModelAmount.FormatCurrency(nAmount, WorldInfo.DefaultCurrencyCode);
			if (fWithPlusSign && (nAmount > 0M))
				sAmount = '+' + sAmount;
			return sAmount;
		}

		#region Category Totals

		/// <summary>
		/// Builds a two-row column chart with one column per segment: row 0 holds the income total
		/// and row 1 the negated expense total. Columns whose date range lies wholly inside the
		/// current selection get inverted label colours, and that run of columns becomes the
		/// chart's selection.
		/// </summary>
		public CategoryTotalsChart CreateCategoryTotalsChart(CategoryTotals aCategoryTotals, CategoryTotalsSelection aCurrentSelection)
		{
			DateTime tToday = DateTime.Today;
			DateTime tForecastDate = CategoryTotalsHelper.GetStartDate(CategoryTotalsRange.MonthRange, tToday);

			ChartColor aColorLabel = this.GetAppThemeColor(AppThemeColors.ShinyColorTextSecondary);
			ChartColor aColorScale = this.GetAppThemeColor(AppThemeColors.ShinyColorAlternateRow);
			ChartColor aColorProfit = this.GetAppThemeColor(AppThemeColors.ShinyColorBrandingAccent);
			ChartColor aColorDeficit = this.GetAppThemeColor(AppThemeColors.ShinyColorTextMinusAmount);
			ChartColor aColorSelectColor = this.GetAppThemeColor(AppThemeColors.ShinyColorBackgroundSelected);
			ChartColor aColorSelectForeground = this.GetAppThemeColor(AppThemeColors.ShinyColorInverseText);

			// Passing DateTime.MinValue and DateTime.MaxValue requests every segment the totals
			// hold.
			CategoryTotalsSegment[] vSegments = aCategoryTotals.GetSegments(DateTime.MinValue, DateTime.MaxValue);
			int nSegmentCount = vSegments.Length;

			var aChart = new CategoryTotalsChart(vSegments);

			aChart.Rows[0].ValueColor = aColorProfit;
			aChart.Rows[1].ValueColor = aColorDeficit;
			aChart.LabelColor = aColorLabel;
			aChart.ScaleColor = aColorScale;

			int nSelectedIndex = -1, nSelectedCount = -1;
			for (int i = 0; i < nSegmentCount; i++)
			{
				CategoryTotalsSegment aSegment = vSegments[i];
				DateTime tSegStartDate = aSegment.StartDate;
				DateTime tSegEndDate = aSegment.EndDate;

				aChart.SetValue(0, i, aSegment.IncomeTotal, ChartColor.Empty);
				aChart.SetValue(1, i, -aSegment.ExpenseTotal, ChartColor.Empty);

				ChartColumn Column = aChart.Columns[i];

				string sLabel = null;
				// Month-type periods get the upper-case month abbreviation, with a two-digit year
				// appended only on January so year boundaries stand out; quarters get "Q1" to "Q4"
				// and years the four-digit year. Any other period leaves the label null.
				switch (aCategoryTotals.SegmentPeriod)
				{
					case CategoryTotalsRange.All:
					case CategoryTotalsRange.Month:
					case CategoryTotalsRange.MonthRange:
						sLabel = _GetMonthLabel(tSegStartDate);
						if (tSegStartDate.Month == 1)
							sLabel += ' ' + tSegStartDate.ToString("yy");
						break;
					case CategoryTotalsRange.Quarter:
						sLabel = _GetQuarterString(tSegStartDate);
						break;
					case CategoryTotalsRange.Year:
						sLabel = _GetYearLabel(tSegStartDate);
						break;
				}
				Column.Label = sLabel;

				// A segment counts only if both its start and end fall inside the selection.
				// nSelectedIndex keeps the first match, while nSelectedCount is overwritten on
				// every match and ends as the last matching index, so SetSelection receives a
				// first and a last column.
				if ((tSegStartDate >= aCurrentSelection.StartDate) && (tSegEndDate <= aCurrentSelection.EndDate))
				{
					Column.LabelColor = aColorSelectForeground;
					Column.LabelBackgroundColor = aColorSelectColor;
					if (nSelectedIndex < 0)
						nSelectedIndex = i;
					nSelectedCount = i;
				}
			}

			// If we found a selection, mark it so that the chart is drawn
			// with a setection.
			if ((nSelectedIndex > -1) && (nSelectedCount > -1) && (nSelectedCount >= nSelectedIndex))
				aChart.SetSelection(nSelectedIndex, nSelectedCount);

			return aChart;
		}

		#endregion

		#region Segmented Category Totals

		/// <summary>
		/// The bars shown depend on aSelectedItem's type; a bar slot left at decimal.MinValue means
		/// "no bar", and such a slot is neither drawn, counted in the scale, nor listed in the
		/// tooltip. The out chart has no columns and exists only to draw the shared scale.
		/// </summary>
		public BankingChartsBarChart[] CreateSegmentedCategoryTotalsCharts(out Chart aScaleChart, CategoryTotals vTotals, CategoryTotalsItem aSelectedItem)
		{
			ChartColor aColorLabel = this.GetAppThemeColor(AppThemeColors.ShinyColorTextSecondary);
			ChartColor aColorScale = this.GetAppThemeColor(AppThemeColors.ShinyColorTextTertiary);
			ChartColor aColorProfit = this.GetAppThemeColor(AppThemeColors.ShinyColorBrandingAccent);
			ChartColor aColorDeficit = this.GetAppThemeColor(AppThemeColors.ShinyColorTextMinusAmount);

			CategoryTotalsSegment[] vSegments = vTotals.GetSegments(vTotals.MinStartDate, vTotals.MaxEndDate);
			int nSegmentCount = vSegments.Length;

			BankingChartsBarChart[] avCharts = new BankingChartsBarChart[nSegmentCount];

			// Each chart is created with this many rows, and AddBar fills them in order below.
			int nBarCount = 2;
			if (aSelectedItem != null)
			{
				switch (aSelectedItem.ItemType)
				{
					case CategoryTotalsItemType.Profit:
						// show a single bar with the net result
						nBarCount = 1;
						break;
					case CategoryTotalsItemType.Expense:
						// show one bar (an Income bar for the income category, or an Expense bar for the
						// Expense categories, or a Net bar for "Net Situation")
						if (aSelectedItem.Category.Bucket != CategoryTotalsBucket.Auto)
							nBarCount = 1;
						break;
				}
			}

			// Both ends start at zero, so the shared range always includes zero; drawn bars of 500
			// and -300 give a range of -300 to 500.
			decimal nScaleMinValue = decimal.Zero;
			decimal nScaleMaxValue = decimal.Zero;
			for (int i = 0; i < nSegmentCount; i++)
			{
				CategoryTotalsSegment Segment = vSegments[i];
				var aBarChart = new BankingChartsBarChart(Segment.StartDate, vTotals.SegmentMonths, i, nBarCount);
				aBarChart.LabelColor = aColorLabel;
				aBarChart.ScaleColor = aColorScale;
				avCharts[i] = aBarChart;

				decimal nBar1 = decimal.MinValue;
				decimal nBar2 = decimal.MinValue;
				if (aSelectedItem != null)
				{
					switch (aSelectedItem.ItemType)
					{
						case CategoryTotalsItemType.Profit:
							// A non-negative net goes to bar 1, drawn in the profit colour; a
							// negative net goes to bar 2, drawn in the deficit colour.
							decimal nNet = Segment.IncomeTotal + Segment.ExpenseTotal;
							if (nNet >= 0)
								nBar1 = nNet;
							else
								nBar2 = nNet;
							break;
						case CategoryTotalsItemType.Expense:
							// An Auto bucket fills both bars, an Income bucket only the first and
							// an Expense bucket only the second; both lookups include child
							// categories.
							if ((aSelectedItem.Category.Bucket == CategoryTotalsBucket.Income) || (aSelectedItem.Category.Bucket == CategoryTotalsBucket.Auto))
								nBar1 = Segment.GetIncomeValue(out _, aSelectedItem.Category.FullName, fIncludeChilds: true);
							if ((aSelectedItem.Category.Bucket == CategoryTotalsBucket.Expense) || (aSelectedItem.Category.Bucket == CategoryTotalsBucket.Auto))
								nBar2 = Segment.GetExpenseValue(out _, aSelectedItem.Category.FullName, fIncludeChilds: true);
							break;
						case CategoryTotalsItemType.Income:
						case CategoryTotalsItemType.CategoryHeading:
							nBar1 = Segment.IncomeTotal;
							nBar2 = Segment.ExpenseTotal;
							break;
						case CategoryTotalsItemType.IncomeVat:
						case CategoryTotalsItemType.ExpenseVat:
							nBar1 = Segment.IncomeVatTotal;
							nBar2 = Segment.ExpenseVatTotal;
							break;
					}
				}
				else
				{
					nBar1 = Segment.IncomeTotal;
					nBar2 = Segment.ExpenseTotal;
				}

				// Each present bar widens the shared min/max before it is added; bar 2 is negated
				// first, so the scale tracks the value actually drawn.
				if (nBar1 != decimal.MinValue)
				{
					if (nBar1 < nScaleMinValue)
						nScaleMinValue = nBar1;
					if (nBar1 > nScaleMaxValue)
						nScaleMaxValue = nBar1;
					aBarChart.AddBar(nBar1, aColorProfit);
				}

				if (nBar2 != decimal.MinValue)
				{
					decimal nNegativeExpenseValue = -nBar2;
					if (nNegativeExpenseValue < nScaleMinValue)
						nScaleMinValue = nNegativeExpenseValue;
					if (nNegativeExpenseValue > nScaleMaxValue)
						nScaleMaxValue = nNegativeExpenseValue;
					aBarChart.AddBar(nNegativeExpenseValue, aColorDeficit);
				}

				// The tooltip starts as null and is built with +=, which C# treats as appending to
				// an empty string. Profit items get a single profit or deficit line; other items
				// get income, expense and, only when both bars exist, a total line, all from the
				// un-negated bar values.
				string sToolTip = null;
				if ((aSelectedItem != null) && (aSelectedItem.ItemType == CategoryTotalsItemType.Profit))
				{
					if (nBar1 != decimal.MinValue)
						sToolTip += Txt.Format("BankingCharts_TotalsProfitTooltip", new object[] { FormatAmount(nBar1) });
					else if (nBar2 != decimal.MinValue)
						sToolTip += Txt.Format("BankingCharts_TotalsDeficitTooltip", new object[] { FormatAmount(nBar2) });
				}
				else
				{
					if (nBar1 != decimal.MinValue)
						sToolTip += Txt.Format("BankingCharts_TotalsIncomeTooltip", new object[] { FormatAmount(nBar1, fWithPlusSign: true) });
					if (nBar2 != decimal.MinValue)
					{
						if (!string.IsNullOrEmpty(sToolTip))	// if this is the second entry, we need a line break first
							sToolTip += Environment.NewLine;
						sToolTip += Txt.Format("BankingCharts_TotalsExpenseTooltip", new object[] { FormatAmount(nBar2, fWithPlusSign: true) });
					}
					if ((nBar2 != decimal.MinValue) && (nBar1 != decimal.MinValue))
					{
						sToolTip += Environment.NewLine;
						// The total is the plain sum of the two bar values; values of 1000 and
						// -400 show as +600.
						sToolTip += Txt.Format("BankingCharts_TotalsTotalTooltip", new object[] { FormatAmount(nBar1 + nBar2, fWithPlusSign: true) });
					}
				}

				aBarChart.ToolTip = sToolTip;
			}

			// Zero columns, one row, zero-based: only its scale is ever drawn.
			aScaleChart = new Chart(0, 1, zeroBased: true);	// create an empty chart that we will use to draw the right-side scale
			aScaleChart.ScaleColor = aColorScale;
			aScaleChart.SetScaleValues(nScaleMinValue, nScaleMaxValue);

			// Scale values are applied only after every segment has been seen, so each chart uses
			// the full range.
			for (int i = 0; i < nSegmentCount; i++)
				avCharts[i].SetScaleValues(nScaleMinValue, nScaleMaxValue);

			return avCharts;
		}

		#endregion

		#region Balance

		/// <summary>
		/// Builds a one-row daily balance chart, returning null when no finite date window can be
		/// found. A filtered view uses the filter's range, replacing open ends with the range the
		/// statements cover; an unfiltered view spans the history and future day counts from
		/// ViewSettings around today.
		/// </summary>
		public Chart CreateBalanceChart(BankingViews.AcctStmtView aAcctStmtView)
		{
			Acct[] vAccts = aAcctStmtView.SelectedAccts;
			string sCurrency = aAcctStmtView.CurrencyCode;

			DateTime tMinDate = DateTime.MinValue, tMaxDate = DateTime.MaxValue;
			DateTime tToday = DateTime.Today;
			if (aAcctStmtView.FilterOn)
			{	// Always show the full range of date for which we have statements (rather than just 
				// the statement matched by the filter). But if the filter includes a date range, make
				// that range be the minimum chart.
				tMinDate = aAcctStmtView.Filter.MinDate;
				tMaxDate = aAcctStmtView.Filter.MaxDate;
				aAcctStmtView.GetDateRange(out DateTime tStatementMinDate, out DateTime tStatementMaxDate);	// gets the dates we actually have statements over
				if (tMinDate == DateTime.MinValue)
					tMinDate = tStatementMinDate;
				// An end date of either MinValue or MaxValue is treated as open; a range that ends
				// up reversed collapses to its start day.
				if (tMaxDate == DateTime.MinValue || tMaxDate == DateTime.MaxValue)
					tMaxDate = tStatementMaxDate;
				if (tMaxDate < tMinDate)
					tMaxDate = tMinDate;
			}
			else
			{	// Otherwise, use the settings in the View menu, which indicate how many past days and
				// future days should be show.
				int nFutureDays = ViewSettings.BalanceChartFutureDays, nHistoryDays = ViewSettings.BalanceChartHistoryDays;
				tMinDate = tToday.AddDays(-nHistoryDays);
				tMaxDate = tToday.AddDays(nFutureDays);
			}

			// If either end is still open, there is no finite window to chart.
			if (tMinDate == DateTime.MinValue || tMaxDate == DateTime.MaxValue)
				return null;

			if (tMinDate == tMaxDate)	// avoid a div by zero error
				tMinDate = tMinDate.AddDays(-1);

			// Both ends are inclusive: a minimum and maximum nine days apart give 10 columns.
			int nTotalDays = (tMaxDate - tMinDate).Days + 1;
			Chart aChart = new Chart(nTotalDays, 1, ViewSettings.BalanceChartZeroBased);

			ChartColor aColorLabel = this.GetAppThemeColor(AppThemeColors.ShinyColorTextSecondary);
			ChartColor aColorScale = this.GetAppThemeColor(AppThemeColors.ShinyColorAlternateRow);
			ChartColor aColorBlue = this.GetAppThemeColor(AppThemeColors.ShinyColorBrandingAccent);
			ChartColor aColorRed = this.GetAppThemeColor(AppThemeColors.ShinyColorTextMinusAmount);
			// Future days use half-alpha variants of the same colours; an alpha of 255 becomes
			// 127.
			ChartColor aColorBlueLight = aColorBlue.WithAlpha((byte)(aColorBlue.Alpha / 2));
			ChartColor aColorRedLight = aColorRed.WithAlpha((byte)(aColorRed.Alpha / 2));

			aChart.LabelColor = aColorLabel;
			aChart.ScaleColor = aColorScale;
			aChart.PositiveValueColor = aColorBlue;
			aChart.NegativeValueColor = aColorRed;

			ScaleUnits nScaleUnits = _ChooseScaleUnits(nTotalDays);

			DateTime tDate = tMinDate;
			for (int i = 0; i < nTotalDays; i++)
			{
				// The balance is recomputed for each day across all accounts, so the cost grows
				// with days times accounts.
				decimal nValue = _GetChartBalance(vAccts, sCurrency, tToday, tDate);

				ChartColor aColor;
				if (tDate > tToday)
					aColor = (nValue < 0 ? aColorRedLight : aColorBlueLight);
				else
					aColor = (nValue < 0 ? aColorRed : aColorBlue);

				ChartValue aValue = aChart.GetValue(i);
				aValue.Value = nValue;
				aValue.Color = aColor;
				// Only today's column is marked.
				aValue.Mark = (tDate == tToday);
				aValue.Caption = _GetCaption(nValue, sCurrency, tDate);

				aChart.Columns[i].Label = _GetLabel(tDate, nScaleUnits);

				tDate = tDate.AddDays(1); 
			}

			return aChart;
		}

		#endregion

		#region Portfolio

		/// <summary>
		/// Covers PortfolioChartHistoryDays days ending today: with 30 days the first column is
		/// today minus 29 and the last is today. The line colour compares the first and last
		/// values, using the accent colour when the end is at least the start and the minus-amount
		/// colour otherwise.
		/// </summary>
		public Chart CreatePortfolioChart(Acct[] vAccts, string sCurrency)
		{
			int nTotalDays = ViewSettings.PortfolioChartHistoryDays;
			bool fZeroBased = ViewSettings.PortfolioChartZeroBased;
			Chart aChart = new Chart(nTotalDays, 1, fZeroBased);

			DateTime tToday = DateTime.Today;
			DateTime tDate = tToday.AddDays(1 - nTotalDays);

			aChart.LabelColor = this.GetAppThemeColor(AppThemeColors.ShinyColorTextSecondary);
			aChart.ScaleColor = this.GetAppThemeColor(AppThemeColors.ShinyColorAlternateRow);

			decimal nStartValue = decimal.Zero, nEndValue = decimal.Zero;

			ScaleUnits nScaleUnits = _ChooseScaleUnits(nTotalDays);
			for (int i = 0; i < nTotalDays; i++)
			{
				decimal nValue = _GetPortfolioValue(vAccts, sCurrency, tDate);
				if (i == 0)
					nStartValue = nValue;
				if (i == nTotalDays - 1)
					nEndValue = nValue;

				ChartValue aValue = aChart.GetValue(i);
				aValue.Value = nValue;
				aValue.Caption = _GetCaption(nValue, sCurrency, tDate);

				aChart.Columns[i].Label = _GetLabel(tDate, nScaleUnits);

				tDate = tDate.AddDays(1); 
			}

			if (nEndValue >= nStartValue)
				aChart.ValueColor = this.GetAppThemeColor(AppThemeColors.ShinyColorBrandingAccent);
			else
				aChart.ValueColor = this.GetAppThemeColor(AppThemeColors.ShinyColorTextMinusAmount);

			return aChart;
		}

		/// <summary>
		/// Same chart as the account overload, but valued over a given set of portfolio items
		/// instead of every holding of the accounts.
		/// </summary>
		public Chart CreatePortfolioChart(AcctPortfItem[] vPortfItems, string sCurrency)
		{
			int nTotalDays = ViewSettings.PortfolioChartHistoryDays;
			bool fZeroBased = ViewSettings.PortfolioChartZeroBased;
			Chart aChart = new Chart(nTotalDays, 1, fZeroBased);

			DateTime tToday = DateTime.Today;
			DateTime tDate = tToday.AddDays(1 - nTotalDays);

			aChart.LabelColor = this.GetAppThemeColor(AppThemeColors.ShinyColorTextSecondary);
			aChart.ScaleColor = this.GetAppThemeColor(AppThemeColors.ShinyColorAlternateRow);

			decimal nStartValue = decimal.Zero, nEndValue = decimal.Zero;

			ScaleUnits nScaleUnits = _ChooseScaleUnits(nTotalDays);
			for (int i = 0; i < nTotalDays; i++)
			{
				decimal nValue = _GetPortfolioValue(vPortfItems, sCurrency, tDate);
				if (i == 0)
					nStartValue = nValue;
				if (i == nTotalDays - 1)
					nEndValue = nValue;

				ChartValue aValue = aChart.GetValue(i);
				aValue.Value = nValue;
				aValue.Caption = _GetCaption(nValue, sCurrency, tDate);

				aChart.Columns[i].Label = _GetLabel(tDate, nScaleUnits);

				tDate = tDate.AddDays(1); 
			}

			if (nEndValue >= nStartValue)
				aChart.ValueColor = this.GetAppThemeColor(AppThemeColors.ShinyColorBrandingAccent);
			else
				aChart.ValueColor = this.GetAppThemeColor(AppThemeColors.ShinyColorTextMinusAmount);

			return aChart;
		}
		#endregion

		#region Options

		/// <summary>
		/// Decides which columns of a day-based chart get labels, based on the length of the
		/// window.
		/// </summary>
		private enum ScaleUnits
		{
			Weeks,
			Months,
			Years
		}

		#endregion

		#region Computing chart values

		/// <summary>
		/// Dates after today use each account's future balance and other dates its entry balance;
		/// amounts in another currency are converted before summing. An empty account array gives
		/// zero.
		/// </summary>
		private decimal _GetChartBalance(Acct[] vAccts, string sCurrency, DateTime tToday, DateTime tDate)
		{
			decimal nValue = decimal.Zero;
			foreach (Acct aAcct in vAccts)
			{
				decimal nAcctValue;
				if (tDate > tToday)
					nAcctValue = aAcct.FutureBalance(tDate);
				else
					nAcctValue = aAcct.EntryBalance(tDate);
				if (aAcct.CurrencyCode != sCurrency)
					nAcctValue = aAcct.Model.ExchangeRates.Convert(aAcct.CurrencyCode, sCurrency, nAcctValue);
				nValue += nAcctValue;
			}
			return nValue;
		}

		/// <summary>
		/// Builds running daily balances from per-day deltas kept in a dictionary. Each account
		/// seeds the start date with the converted balance before its first entry found from
		/// tStartDate (or with its statement balance when FindFirst returns Count), then adds each
		/// later entry's value in the target currency until an entry passes tEndDate. The final
		/// loop sums the deltas day by day: a seed of 100 and +20 on day 3 give 100, 100, 120.
		/// </summary>
		private decimal[] _GetChartBalances(Acct[] vAccts, string sCurrency, DateTime tToday, DateTime tStartDate, int nTotalDays)
		{
			DateTime tEndDate = tStartDate.AddDays(nTotalDays);

			Dictionary<DateTime, decimal> vDailyTotals = new Dictionary<DateTime, decimal>();
			void __AddToDailyTotal(DateTime tDate, decimal nValue)
			{
				vDailyTotals.TryGetValue(tDate, out decimal nCurrentDayValue);
				nCurrentDayValue += nValue;
				vDailyTotals[tDate] = nCurrentDayValue;
			}
			foreach (Acct aAcct in vAccts)
			{
				AcctStmt aStmt = aAcct.Stmt;

				int nFirstIndex = aStmt.FindFirst(tStartDate);
				if (nFirstIndex == aStmt.Count)
				{	// all transactions are in the past
					__AddToDailyTotal(tStartDate, aAcct.StmtBalanceValue);
				}
				else
				{
					AcctStmtEntry aEntry = aStmt.AcctStmtEntryAt(nFirstIndex);

					decimal nValue = aAcct.Model.ExchangeRates.Convert(aAcct.CurrencyCode, sCurrency, aEntry.PreEntryBalance);
					__AddToDailyTotal(tStartDate, nValue);

					while (nFirstIndex < aStmt.Count)
					{
						aEntry = aStmt.AcctStmtEntryAt(nFirstIndex++);
						DateTime tDate = aEntry.EntryDate.ToDateTime();
						if (tDate > tEndDate)
							break;
						__AddToDailyTotal(tDate, aEntry.DecValueInCurrency(sCurrency));
					}
				}

				AcctPaymts aPaymts = aAcct.Paymts;
			}

			decimal nBalance = 0M;

			decimal[] avValues = new decimal[nTotalDays];
			for (int i = 0; i < nTotalDays; i++)
			{
				// NOTE: Main cost of this function probably occurs here with this TryGetValue lookup.
				if (vDailyTotals.TryGetValue(tStartDate, out decimal nDailyTotal))
					nBalance += nDailyTotal;

				avValues[i] = nBalance;
				tStartDate = tStartDate.AddDays(1);
			}
			return avValues;
		}

		/// <summary>
		/// Accounts without a portfolio contribute nothing.
		/// </summary>
		private static decimal _GetPortfolioValue(Acct[] vAccts, string sCurrency, DateTime tDate)
		{
			decimal nValue = decimal.Zero;
			foreach (Acct aAcct in vAccts)
			{
				AcctPortf Portf = aAcct.Portf;
				if (Portf != null)
					nValue += _GetPortfolioValue(Portf.GetPortfItems(), sCurrency, tDate);
			}
			return nValue;
		}

		private static decimal _GetPortfolioValue(AcctPortfItem[] vPortfItem, string sCurrency, DateTime tDate)
		{
			decimal nValue = decimal.Zero;

			foreach (AcctPortfItem aPortfItem in vPortfItem)
				nValue += _GetStockValue(aPortfItem, sCurrency, tDate);

			return nValue;
		}

		/// <summary>
		/// When a stock instrument already exists and has prices, the holding is valued at the
		/// split-adjusted price for tDate and converted when its currency differs; otherwise the
		/// item's current value is used, which is the same on every day of the chart.
		/// </summary>
		private static decimal _GetStockValue(AcctPortfItem aPortfItem, string sCurrency, DateTime tDate)
		{
			decimal nValue = decimal.Zero;

			StockInstrument aStock = aPortfItem.GetStockInstrument(fCreate: false);
			if ((aStock != null) && (aStock.Prices.Count > 0))
			{
				decimal nPrice = aStock.Prices.GetSplitAdjustedPrice(tDate);
				nValue = aPortfItem.ComputeValue(nPrice);
				if (aPortfItem.ValueCurrentCurrency != sCurrency)
					nValue = aPortfItem.Model.ExchangeRates.Convert(aPortfItem.ValueCurrentCurrency, sCurrency, nValue);
			}
			else
				nValue = aPortfItem.ValueCurrentInCurrency(sCurrency);

			return nValue;
		}

		#endregion

		#region Chart labels

		/// <summary>
		/// More than 365 days gives Years, 32 to 365 gives Months, and 31 or fewer gives Weeks; 90
		/// days gives Months.
		/// </summary>
		private static ScaleUnits _ChooseScaleUnits(int nTotalDays)
		{
			ScaleUnits nScaleUnits;
			if (nTotalDays > 365)
				nScaleUnits = ScaleUnits.Years;
			else if (nTotalDays > 31)
				nScaleUnits = ScaleUnits.Months;
			else
				nScaleUnits = ScaleUnits.Weeks;
			return nScaleUnits;
		}

		/// <summary>
		/// Returns null for most days, so only Mondays, the first of a month or the first day of a
		/// year carry a label, according to the unit.
		/// </summary>
		private static string _GetLabel(DateTime tDate, ScaleUnits nScaleUnits)
		{
			string sLabel = null;
			switch (nScaleUnits)
			{
				case ScaleUnits.Weeks:
					if (tDate.DayOfWeek == DayOfWeek.Monday)
						sLabel = _GetDayLabel(tDate);
					break;
				case ScaleUnits.Months:
					if (tDate.Day == 1)
						sLabel = _GetMonthLabel(tDate);
					break;
				case ScaleUnits.Years:
					if (tDate.DayOfYear == 1)
						sLabel = _GetYearLabel(tDate);
					break;
			}
			return sLabel;
		}

		private static string _GetDayLabel(DateTime tDate)
		{
			return tDate.ToShortDateString();
		}

		/// <summary>
		/// Upper-case month abbreviation in the UI culture.
		/// </summary>
		private static string _GetMonthLabel(DateTime tDate)
		{
			return tDate.ToString("MMM", CultureInfo.CurrentUICulture).ToUpper();
		}

		/// <summary>
		/// Months 1 to 3 map to Q1; month 8 gives (7 / 3) + 1 = 3, so "Q3".
		/// </summary>
		private string _GetQuarterString(DateTime tDate)
		{
			int nQuarter = ((tDate.Month - 1) / 3) + 1;
			return string.Format("Q{0:D}", nQuarter);
		}

		private static string _GetYearLabel(DateTime tDate)
		{
			return tDate.ToString("yyyy");
		}

		/// <summary>
		/// Two lines: the amount in the given currency, then the weekday abbreviation and short
		/// date.
		/// </summary>
		private static string _GetCaption(decimal nValue, string sCurrency, DateTime tDate)
		{
			return ModelAmount.FormatCurrency(nValue, sCurrency) + Environment.NewLine +
				tDate.ToString("ddd", CultureInfo.CurrentUICulture) + ' ' + tDate.ToShortDateString();
		}

		#endregion
	}
}
