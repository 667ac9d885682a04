/*
 * Builds chart objects for the banking views from model data: a column chart of income and expense
 * per category-totals segment, one bar chart per segment sharing a common scale, a daily
 * account-balance chart and daily portfolio-value charts. Each public method reads theme colours
 * through GetAppThemeColor, sizes a chart by segment or day count, fills values, captions and
 * labels, and returns it. Day-based charts pick label granularity from their length with
 * _ChooseScaleUnits and _GetLabel, so only boundary days get a label. Balances and portfolio
 * values are converted into the requested currency before summing. The class holds no fields, and
 * every call builds a new chart.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using Galvira.Charting;

using Galvira.AppBase;
using Galvira.BankingViews;
using Galvira.FinModel;
using Galvira.World;


namespace Galvira.BankingForms
{
	public sealed class BankingCharts
	{
		#region Theme

		/// <summary>
		/// Reads the colour from the app theme singleton and copies its red, green, blue and alpha
		/// channels into a chart colour; the cast requires the singleton to be an AppTheme.
		/// </summary>
		public ChartColor GetAppThemeColor( AppThemeColors nColor )
		{
			AppThemeColor color = ((AppTheme) AppTheme.Singleton).GetAppThemeColor( nColor );
			return new ChartColor( color.R, color.G, color.B, color.A );
		}

		#endregion

		#region Category Totals Charts

		/// <summary>
		/// Builds one column per segment of the whole category totals range, with row 0 holding
		/// income and row 1 the negated expense total. Columns whose full date span lies inside the
		/// current selection get the selection colours, and the first and last such columns become
		/// the chart selection: with monthly segments January to December and a selection from the
		/// start of March to the end of May, indices 2 to 4 are selected.
		/// </summary>
		public CategoryTotalsChart CreateCategoryTotalsChart( CategoryTotals aCategoryTotals,
                                                              CategoryTotalsSelection aCurrentSelection )
		{
            CategoryTotalsHelper.GetStartDate( CategoryTotalsRange.YTD, DateTime.Today );

			ChartColor vLabelColor = GetAppThemeColor( AppThemeColors.LightText );
			ChartColor vScaleColor = GetAppThemeColor( AppThemeColors.SoftText );
			ChartColor vPosValueColor = GetAppThemeColor( AppThemeColors.MedGreen );
			ChartColor vNegValueColor = GetAppThemeColor( AppThemeColors.MedRed );
			ChartColor vSelectionBackColor = GetAppThemeColor( AppThemeColors.SelectionBackground );
			ChartColor vSelectionLabelColor = GetAppThemeColor( AppThemeColors.SoftGreen );

			// MinValue to MaxValue asks for every segment, so column i matches segment i in the
			// loop below.
			CategoryTotalsSegment[] vSegs = aCategoryTotals.GetSegments( DateTime.MinValue, DateTime.MaxValue );

			CategoryTotalsChart vChart = new CategoryTotalsChart( vSegs );
			// Rows 0 and 1 are income and expense; SetValue in the loop writes into the same row
			// indices.
			vChart.Rows[0].ValueColor = vPosValueColor;
			vChart.Rows[1].ValueColor = vNegValueColor;

			vChart.LabelColor = vLabelColor;
			vChart.ScaleColor = vScaleColor;

            int nSelStartIndex = -1, nSelEndIndex = -1;
			for( int i = 0; i < vSegs.Length; ++i )
			{
				CategoryTotalsSegment vSeg = vSegs[i];

				DateTime tStartDate = vSeg.StartDate, tEndDate = vSeg.EndDate;

                vChart.SetValue( 0, i, vSeg.IncomeTotal, ChartColor.Empty );
				vChart.SetValue( 1, i, -vSeg.ExpenseTotal, ChartColor.Empty );

				ChartColumn vColumn = vChart.Columns[i];

				string sLabel = null;
				// Label style follows the segment period: month-based periods get the uppercased
				// month abbreviation, and a January segment adds the two-digit year so year
				// boundaries stay visible. A period not listed here leaves the label null.
				switch( aCategoryTotals.SegmentPeriod )
				{
					case CategoryTotalsRange.YTD:
					case CategoryTotalsRange.Custom:
					case CategoryTotalsRange.Month:
						sLabel = _GetMonthLabel( tStartDate );
						if( tStartDate.Month == 1 )
						{
							// add year
							sLabel += " " + tStartDate.ToString( "yy" );
						}
						break;
					case CategoryTotalsRange.Quarter:
						sLabel = _GetQuarterString( tStartDate );
						break;
					case CategoryTotalsRange.Year:
						sLabel = _GetYearLabel( tStartDate );
						break;
				}
				vColumn.Label = sLabel;
				// A segment counts as selected only when it lies wholly inside the selection, so
				// partly overlapping segments stay unmarked. The first hit fixes the start index
				// and every later hit moves the end index.
				if ( tStartDate >= aCurrentSelection.StartDate &&
				     tEndDate <= aCurrentSelection.EndDate )
				{
					vColumn.LabelColor = vSelectionLabelColor;
					vColumn.BackgroundColor = vSelectionBackColor;
					if (nSelStartIndex < 0) {
						nSelStartIndex = i;
					}
					nSelEndIndex = i;
				}
            }

			// Both indices stay -1 when no column matched, and the chart is then left without a
			// selection.
			if (nSelStartIndex > -1 && nSelEndIndex > -1 && nSelEndIndex >= nSelStartIndex) {
				vChart.SetSelection( nSelStartIndex, nSelEndIndex );
			}

			return vChart;
		}

		#endregion

		#region Segmented Category Totals Charts

		/// <summary>
		/// Creates one bar chart per segment between the totals' min start and max end dates and
		/// returns them, plus, through aScaleChart, a chart carrying only the shared value scale.
		/// Bar values depend on the selected item's type; with no item, each chart shows the
		/// segment's income and negated expense totals. nMin and nMax start at zero and are widened
		/// by every bar, so the common scale always includes zero and all charts use the same
		/// range.
		/// </summary>
		public BankingChartsBarChart[] CreateSegmentedCategoryTotalsCharts( out Chart aScaleChart,
		                                                                    CategoryTotals vTotals,
		                                                                    CategoryTotalsItem aSelectedItem )
		{
			ChartColor vLabelColor = GetAppThemeColor( AppThemeColors.LightText );
			ChartColor vScaleColor = GetAppThemeColor( AppThemeColors.NeutralText );
			ChartColor vNegValueColor = GetAppThemeColor( AppThemeColors.MedRed );
			ChartColor vPosValueColor = GetAppThemeColor( AppThemeColors.MedGreen );

			CategoryTotalsSegment[] vSegments = vTotals.GetSegments( vTotals.MinStartDate, vTotals.MaxEndDate );
			int nColumnCount = vSegments.Length;
			BankingChartsBarChart[] vChartArray = new BankingChartsBarChart[nColumnCount];

			// Determine highlighted column
			int nHighlightIndex = 2;
			if( aSelectedItem != null )
			{
				switch( aSelectedItem.ItemType )
				{
					case CategoryTotalsItemType.GroupIncomeProfit:
						nHighlightIndex = 1;
						break;

					case CategoryTotalsItemType.IncomeCategory:
					case CategoryTotalsItemType.ExpenseCategory:
					case CategoryTotalsItemType.Category:
						if( aSelectedItem.Category.Bucket != CategoryTotalsBucket.Any )
							nHighlightIndex = 1;
						break;
				}
			}

			// Create charts
			decimal nMin = decimal.Zero;
			decimal nMax = decimal.Zero;
			for( int i = 0; i < nColumnCount; ++i )
			{
				CategoryTotalsSegment vSegment = vSegments[i];
				BankingChartsBarChart vChart = new BankingChartsBarChart( vSegment.StartDate, vTotals.SegmentMonths, i,
				                                                          nHighlightIndex );
				vChart.LabelColor = vLabelColor;
				vChart.ScaleColor = vScaleColor;
                vChartArray[i] = vChart;

				// decimal.MinValue marks a missing value: a bar and its tooltip line are produced
				// only for values other than this marker. Item types not listed in the switch keep
				// both markers, so that chart gets no bars.
				decimal nIncome = decimal.MinValue, nExpense = decimal.MinValue;
				if( aSelectedItem != null )
				{
					switch( aSelectedItem.ItemType )
					{
						case CategoryTotalsItemType.GroupIncomeProfit:
							// The group shows one combined figure, income plus expense total; a
							// result of zero or more fills the income slot and a negative one the
							// expense slot, so only one bar appears.
							decimal value = vSegment.IncomeTotal + vSegment.ExpenseTotal;
							if ( value >= decimal.Zero ) {
								nIncome = value;
							} else {
								nExpense = value;
							}
							break;

						case CategoryTotalsItemType.IncomeCategory:
						case CategoryTotalsItemType.ExpenseCategory:
						case CategoryTotalsItemType.Category:
							// A category in the Any bucket looks up both its income and its
							// expense value, giving two bars; a single-bucket category gives one.
							if( aSelectedItem.Category.Bucket == CategoryTotalsBucket.Income
							    || aSelectedItem.Category.Bucket == CategoryTotalsBucket.Any )
							{
								int nRowIndex;
								nIncome = vSegment.GetIncomeValue( out nRowIndex, aSelectedItem.Category.FullName, true );
							}
							if( aSelectedItem.Category.Bucket == CategoryTotalsBucket.Expenses
							    || aSelectedItem.Category.Bucket == CategoryTotalsBucket.Any )
							{
								int nRowIndex;
								nExpense = vSegment.GetExpenseValue( out nRowIndex, aSelectedItem.Category.FullName, true );
							}
							break;

						case CategoryTotalsItemType.Income:
						case CategoryTotalsItemType.Expense:
							nIncome = vSegment.IncomeTotal;
							nExpense = vSegment.ExpenseTotal;
							break;

						case CategoryTotalsItemType.IncomeVat:
						case CategoryTotalsItemType.ExpenseVat:
							nIncome = vSegment.IncomeVatTotal;
							nExpense = vSegment.ExpenseVatTotal;
							break;
					}
				}
				else
				{
					nIncome = vSegment.IncomeTotal;
					nExpense = vSegment.ExpenseTotal;
				}

				if( nIncome != decimal.MinValue )
				{
					if( nIncome < nMin )
						nMin = nIncome;
					if( nIncome > nMax )
						nMax = nIncome;
					vChart.AddBar( nIncome, vPosValueColor );
				}
				if( nExpense != decimal.MinValue )
				{
					// The expense value is negated before plotting and before widening the scale,
					// so the range tracks the plotted bar: an expense value of -300 plots as 300
					// and raises nMax to at least 300.
					decimal r = -nExpense;
					if( r < nMin )
						nMin = r;
					if( r > nMax )
						nMax = r;
					vChart.AddBar( r, vNegValueColor );
				}

				// The tooltip starts null; C# string concatenation treats null as empty, so the
				// first += yields just the formatted text.
				string sToolTip = null;
				if( aSelectedItem != null && aSelectedItem.ItemType == CategoryTotalsItemType.GroupIncomeProfit )
				{
					if( nIncome != decimal.MinValue )
						sToolTip +=
							Txt.Format( "BankingCharts_TotalsProfitTooltip", FormatCurrency( nIncome ) );
					else if( nExpense != decimal.MinValue )
						sToolTip +=
							Txt.Format( "BankingCharts_TotalsDeficitTooltip", FormatCurrency( nExpense ) );
				}
				else
				{
					if( nIncome != decimal.MinValue )
					{
						sToolTip += Txt.Format( "BankingCharts_TotalsIncomeTooltip",
						                        FormatCurrency( nIncome, true ) );
					}
					if( nExpense != decimal.MinValue )
					{
						if( !string.IsNullOrEmpty( sToolTip ) )
							sToolTip += Environment.NewLine;
						sToolTip += Txt.Format( "BankingCharts_TotalsExpenseTooltip", FormatCurrency( nExpense, true ) );
					}
					// The total line appears only when both values exist and adds them unchanged:
					// income 500 and expense -200 give a total shown as +300.
					if( nExpense != decimal.MinValue && nIncome != decimal.MinValue )
					{
						sToolTip += Environment.NewLine;
						sToolTip += Txt.Format( "BankingCharts_TotalsTotalTooltip", FormatCurrency( nIncome + nExpense, true ) );
					}
				}
				vChart.ToolTip = sToolTip;
			}

			// This chart has zero columns and only draws the shared scale; it and every bar chart
			// get the same nMin and nMax, which are final only after all segments have been read.
			aScaleChart = new Chart( 0, 1, true );

			aScaleChart.ScaleColor = vScaleColor;
            aScaleChart.SetScaleValues( nMin, nMax );

			foreach( BankingChartsBarChart aChart in vChartArray )
				aChart.SetScaleValues( nMin, nMax );

            return vChartArray;
		}

		#endregion

        #region Balance Chart

        /// <summary>
        /// Plots one column per day with the combined balance of the view's selected accounts in
        /// the view currency. The range comes from the active filter, with open ends filled from
        /// the view's data range, or otherwise from the configured history and future day counts
        /// around today. Returns null when a bound is still open.
        /// </summary>
        public Chart CreateBalanceChart( AcctStmtView aAcctStmtView )
		{
			Acct[] vAccts = aAcctStmtView.SelectedAccts;
			string sCurrency = aAcctStmtView.CurrencyCode;

			DateTime tStartDate = DateTime.MinValue, tEndDate = DateTime.MaxValue;

			DateTime tToday = DateTime.Today;
			if ( aAcctStmtView.FilterOn )
			{
				tStartDate = aAcctStmtView.Filter.MinDate;
				tEndDate = aAcctStmtView.Filter.MaxDate;

				DateTime tMinDate, tMaxDate;
				aAcctStmtView.GetDateRange( out tMinDate, out tMaxDate );

				if ( tStartDate == DateTime.MinValue )
					tStartDate = tMinDate;
				// An end of MinValue is treated as open just like MaxValue; afterwards the end is
				// clamped so it is never before the start.
				if ( tEndDate == DateTime.MinValue || tEndDate == DateTime.MaxValue )
					tEndDate = tMaxDate;
				if ( tEndDate < tStartDate )
					tEndDate = tStartDate;
			}
			else
			{
				int nFutureDays = ViewSettings.BalanceChartFutureDays;
				int nHistoryDays = ViewSettings.BalanceChartHistoryDays;
				tStartDate = tToday.AddDays( -nHistoryDays );
				tEndDate = tToday.AddDays( nFutureDays );
			}

			// Either bound can still be open here when the view's data range returns one; no chart
			// is built for such a range and null is returned instead.
			if ( tStartDate == DateTime.MinValue || tEndDate == DateTime.MaxValue )
				return null;

            // A single-day range is widened one day back so the chart has two columns: start and
            // end on the same day give nTotalDays 2.
            if (tStartDate == tEndDate) {
                tStartDate = tStartDate.AddDays(-1);
            }

			// Both ends are inclusive: a range from the 1st to the 10th of a month gives 10
			// columns.
			int nTotalDays = (tEndDate - tStartDate).Days + 1;
			Chart vChart = new Chart( nTotalDays, 1, ViewSettings.BalanceChartZeroBased );

			ChartColor vLabelColor = GetAppThemeColor( AppThemeColors.LightText );
			ChartColor vScaleColor = GetAppThemeColor( AppThemeColors.SoftText );
			ChartColor vPosValueColor = GetAppThemeColor( AppThemeColors.MedGreen );
			ChartColor vNegValueColor = GetAppThemeColor( AppThemeColors.MedRed );
			// Future days use the same colours at half alpha; integer division turns alpha 255
			// into 127.
			ChartColor vPosValueColorFuture = vPosValueColor.WithAlpha( (byte) (vPosValueColor.Alpha / 2) );
			ChartColor vNegValueColorFuture = vNegValueColor.WithAlpha( (byte) (vNegValueColor.Alpha / 2) );

			vChart.LabelColor = vLabelColor;
			vChart.ScaleColor = vScaleColor;
			vChart.PositiveValueColor = vPosValueColor;
			vChart.NegativeValueColor = vNegValueColor;

			ScaleUnits nScaleUnits = _ChooseScaleUnits( nTotalDays );
			var tDate = tStartDate;

			for ( int i = 0; i < nTotalDays; ++i )
			{
				// Each day queries every account's balance for that date again.
				decimal nBalance = _GetChartBalance( vAccts, sCurrency, tToday, tDate );

				ChartColor vValueColor;
				if ( tDate > tToday )
					vValueColor = nBalance < decimal.Zero ? vNegValueColorFuture : vPosValueColorFuture;
				else
					vValueColor = nBalance < decimal.Zero ? vNegValueColor : vPosValueColor;

				ChartValue vChartValue = vChart.GetValue( i );
				vChartValue.Value = nBalance;
				vChartValue.Color = vValueColor;
				// Only today's column is marked.
				vChartValue.Mark = tDate == tToday;
				vChartValue.Caption = _GetCaption( nBalance, sCurrency, tDate );
				vChart.Columns[i].Label = _GetLabel( tDate, nScaleUnits );
				tDate = tDate.AddDays( 1 );
			}

			return vChart;
		}

		/// <summary>
		/// Maps months 1-3 to Q1 through 10-12 to Q4: August gives (8 - 1) / 3 + 1 = 3, so Q3.
		/// </summary>
		private string _GetQuarterString( DateTime tDate )
		{
			int nQuarter = (tDate.Month - 1) / 3 + 1;
			return string.Format( "Q{0:D}", nQuarter );
		}

		#endregion

		#region Portfolio Chart

		/// <summary>
		/// Plots the summed portfolio value of the accounts for the configured number of days
		/// ending today; tDate starts at today minus (nTotalDays - 1), so with 30 days the first
		/// column is 29 days ago and the last is today. The series is green when the last value is
		/// at least the first and red otherwise.
		/// </summary>
		public Chart CreatePortfolioChart( Acct[] vAccts, string sCurrency )
		{
			int nTotalDays = ViewSettings.PortfolioChartHistoryDays;
			bool fZeroBased = ViewSettings.PortfolioChartZeroBased;
			Chart vChart = new Chart( nTotalDays, 1, fZeroBased );

			DateTime tToday = DateTime.Today;
			DateTime tDate = tToday.AddDays( 1 - nTotalDays );

			ChartColor vLabelColor = GetAppThemeColor( AppThemeColors.LightText );
			ChartColor vScaleColor = GetAppThemeColor( AppThemeColors.SoftText );

			vChart.LabelColor = vLabelColor;
			vChart.ScaleColor = vScaleColor;

			decimal nFirstValue = 0;
			decimal nLastValue = 0;

			ScaleUnits nScaleUnits = _ChooseScaleUnits( nTotalDays );

			for( int i = 0; i < nTotalDays; ++i )
			{
				decimal nValue = _GetPortfolioValue( vAccts, sCurrency, tDate );
				if( i == 0 )
					nFirstValue = nValue;
				if( i == nTotalDays - 1 )
					nLastValue = nValue;

				ChartValue vChartValue = vChart.GetValue( i );
				vChartValue.Value = nValue;
				vChartValue.Caption = _GetCaption( nValue, sCurrency, tDate );
                vChart.Columns[i].Label = _GetLabel( tDate, nScaleUnits );

				tDate = tDate.AddDays( 1 );
			}

			if (nLastValue >= nFirstValue) {
				vChart.ValueColor = GetAppThemeColor( AppThemeColors.MedGreen );
			} else {
				vChart.ValueColor = GetAppThemeColor( AppThemeColors.MedRed );
			}

			return vChart;
		}

		/// <summary>
		/// Same procedure as the account overload, but sums the given portfolio items directly
		/// instead of collecting them from accounts.
		/// </summary>
		public Chart CreatePortfolioChart( AcctPortfItem[] vPortfItems, string sCurrency )
		{
			int nTotalDays = ViewSettings.PortfolioChartHistoryDays;
			bool fZeroBased = ViewSettings.PortfolioChartZeroBased;
			Chart vChart = new Chart( nTotalDays, 1, fZeroBased );

			DateTime tToday = DateTime.Today;
			DateTime tDate = tToday.AddDays( 1 - nTotalDays );

			ChartColor vLabelColor = GetAppThemeColor( AppThemeColors.LightText );
			ChartColor vScaleColor = GetAppThemeColor( AppThemeColors.SoftText );

			vChart.LabelColor = vLabelColor;
			vChart.ScaleColor = vScaleColor;

			decimal nFirstValue = 0;
			decimal nLastValue = 0;

			ScaleUnits nScaleUnits = _ChooseScaleUnits( nTotalDays );

			for( int i = 0; i < nTotalDays; ++i )
			{
				decimal nValue = _GetPortfolioValue( vPortfItems, sCurrency, tDate );
				if( i == 0 )
					nFirstValue = nValue;
				if( i == nTotalDays - 1 )
					nLastValue = nValue;

				ChartValue vChartValue = vChart.GetValue( i );
				vChartValue.Value = nValue;
				vChartValue.Caption = _GetCaption( nValue, sCurrency, tDate );
                vChart.Columns[i].Label = _GetLabel( tDate, nScaleUnits );

				tDate = tDate.AddDays( 1 );
			}

			if( nLastValue >= nFirstValue )
			{
				vChart.ValueColor = GetAppThemeColor( AppThemeColors.MedGreen );
			}
			else
			{
				vChart.ValueColor = GetAppThemeColor( AppThemeColors.MedRed );
			}

			return vChart;
		}

		/// <summary>
		/// Sums one date's balance over all accounts, converting each amount into sCurrency when
		/// the account's currency differs; an empty account array gives 0.
		/// </summary>
		private decimal _GetChartBalance( Acct[] vAccts, string sCurrency, DateTime tToday, DateTime tDate )
		{
			decimal nBalance = 0;

			foreach( Acct vAcct in vAccts )
			{
				// Future dates use the projected balance, otherwise the booked balance.
				decimal nAmount = (tDate > tToday) ? vAcct.FutureBalance( tDate ) : vAcct.EntryBalance( tDate );

				if( vAcct.CurrencyCode != sCurrency )
					nAmount = vAcct.Model.ExchangeRates.Convert( vAcct.CurrencyCode, sCurrency, nAmount );
				nBalance += nAmount;
			}

			return nBalance;
		}

		/// <summary>
		/// Computes nTotalDays daily balances with one statement walk per account instead of a
		/// query per day: per-date changes are gathered in a dictionary and then summed
		/// cumulatively from tStartDate. Each account's opening amount is booked on tStartDate, and
		/// each statement entry's value in sCurrency on its entry date.
		/// </summary>
		private decimal[] _GetChartBalances( Acct[] vAccts, string sCurrency, DateTime tToday, DateTime tStartDate, int nTotalDays )
		{
			DateTime tEndDate = tStartDate.AddDays( nTotalDays );
			var vDailyTotals = new Dictionary<DateTime, decimal>();
			void __AddToDailyTotal(DateTime tDate, decimal nValue) {
				decimal nDailyTotal;
				if (!vDailyTotals.TryGetValue(tDate, out nDailyTotal)) {
					nDailyTotal = 0;
				}
				nDailyTotal += nValue;
				vDailyTotals[tDate] = nDailyTotal;
			}
			foreach( Acct vAcct in vAccts )
			{
				AcctStmt vStmts = vAcct.Stmt;
				// When FindFirst returns Count there is no entry to read a pre-entry balance from,
				// so the account's statement balance value serves as its opening amount.
				int nFirstEntry = vStmts.FindFirst( tStartDate );
				if (nFirstEntry == vStmts.Count) {
					__AddToDailyTotal(tStartDate, vAcct.StmtBalanceValue);
				} else {
					var vEntry = vStmts.AcctStmtEntryAt(nFirstEntry);
					var nPreBalance = vAcct.Model.ExchangeRates.Convert(vAcct.CurrencyCode, sCurrency, vEntry.PreEntryBalance);
					__AddToDailyTotal(tStartDate, nPreBalance);
				}
				// The walk stops at the first entry dated after tEndDate, so entries behind it in
				// statement order are not read.
				while (nFirstEntry < vStmts.Count) {
					var vEntry = vStmts.AcctStmtEntryAt(nFirstEntry++);
					var tEntryDate = vEntry.EntryDate.ToDateTime();
					if (tEntryDate > tEndDate) {
						break;
					}
					__AddToDailyTotal(tEntryDate, vEntry.DecValueInCurrency(sCurrency));
				}
				var vPaymts = vAcct.Paymts;
			}
			decimal nBalance = 0;
			decimal[] vReturnValues = new decimal[ nTotalDays ];
			// Running sum: each day adds that day's booked change to the previous balance, so days
			// without entries repeat the last balance. An opening 100 on day 0 and +20 on day 2
			// give 100, 100, 120.
			for( int i = 0; i < nTotalDays; ++i )
			{
				decimal nDailyBalance;
				if (vDailyTotals.TryGetValue(tStartDate, out nDailyBalance)) {
					nBalance += nDailyBalance;
				}
				vReturnValues[i] = nBalance;
				tStartDate = tStartDate.AddDays( 1 );
			}

			return vReturnValues;
		}

		/// <summary>
		/// Adds up the portfolio values of all accounts that have a portfolio; accounts without one
		/// contribute nothing.
		/// </summary>
		private static decimal _GetPortfolioValue( Acct[] vAccts, string sCurrency, DateTime tDate )
		{
			decimal nValue = 0;

			foreach( Acct vAcct in vAccts )
			{
				AcctPortf vPortf = vAcct.Portf;
				if( vPortf != null )
				{
					nValue += _GetPortfolioValue( vPortf.GetPortfItems(), sCurrency, tDate );
				}
			}

			return nValue;
		}

		private static decimal _GetPortfolioValue( AcctPortfItem[] vPortfItem, string sCurrency, DateTime tDate )
		{
			decimal nValue = 0;

			foreach( AcctPortfItem vItem in vPortfItem )
			{
				nValue += _GetStockValue( vItem, sCurrency, tDate );
			}

			return nValue;
		}

		/// <summary>
		/// Values an item at the split-adjusted price for tDate when its stock instrument has
		/// prices, converting into sCurrency if needed. Without an instrument or prices it falls
		/// back to the item's current value in sCurrency, which is the same for every date, so such
		/// items add a flat amount to the chart.
		/// </summary>
		private static decimal _GetStockValue( AcctPortfItem aPortfItem, string sCurrency, DateTime tDate )
		{
			decimal nValue = 0;

			StockInstrument vStock = aPortfItem.GetStockInstrument( false );
			if( vStock != null && vStock.Prices.Count > 0 )
			{
				decimal nPrice = vStock.Prices.GetSplitAdjustedPrice( tDate );
				nValue = aPortfItem.ComputeValue( nPrice );
				if( aPortfItem.ValueCurrentCurrency != sCurrency )
					nValue = aPortfItem.Model.ExchangeRates.Convert( aPortfItem.ValueCurrentCurrency, sCurrency,
					                                                 nValue );
			}
			else
			{
				nValue = aPortfItem.ValueCurrentInCurrency( sCurrency );
			}

			return nValue;
		}

		#endregion

		private enum ScaleUnits
		{
			Weeks,
			Months,
			Years
		}

		/// <summary>
		/// Picks label granularity from the day count: over 365 days labels years, 32 to 365 days
		/// months, and 31 or fewer weeks. A 90-day chart therefore labels the first day of each
		/// month.
		/// </summary>
		private static ScaleUnits _ChooseScaleUnits( int nTotalDays )
		{
			ScaleUnits vUnits;
			if( nTotalDays > 365 )
			{
				vUnits = ScaleUnits.Years;
			}
			else if( nTotalDays > 31 )
			{
				vUnits = ScaleUnits.Months;
			}
			else
			{
				vUnits = ScaleUnits.Weeks;
			}

			return vUnits;
		}

		/// <summary>
		/// Returns a label only for a day that starts a unit (a Monday, the first of a month, the
		/// first day of a year) and null for all other days, so most columns stay unlabelled.
		/// </summary>
		private static string _GetLabel( DateTime tDate, ScaleUnits nScaleUnits )
		{
			string sLabel = null;
			switch( nScaleUnits )
			{
				case ScaleUnits.Weeks:
					if( tDate.DayOfWeek == DayOfWeek.Monday )
						sLabel = _GetDayLabel( tDate );
					break;
				case ScaleUnits.Months:
					if( tDate.Day == 1 )
						sLabel = _GetMonthLabel( tDate );
					break;
				case ScaleUnits.Years:
					if( tDate.DayOfYear == 1 )
						sLabel = _GetYearLabel( tDate );
					break;
			}

			return sLabel;
		}

		private static string _GetDayLabel( DateTime tDate )
		{
			return tDate.ToShortDateString();
		}

		private static string _GetMonthLabel( DateTime tDate )
		{
			return tDate.ToString( "MMM", CultureInfo.CurrentUICulture ).ToUpper();
		}

		private static string _GetYearLabel( DateTime tDate )
		{
			return tDate.ToString( "yyyy" );
		}

		/// <summary>
		/// The caption has two lines: the amount formatted in sCurrency, then the abbreviated
		/// weekday and the short date.
		/// </summary>
		private static string _GetCaption( decimal nValue, string sCurrency, DateTime tDate )
		{
			return ModelAmount.FormatCurrency( nValue, sCurrency ) + Environment.NewLine 
			+ tDate.ToString( "ddd", CultureInfo.CurrentUICulture ) + " " + tDate.ToShortDateString();
		}

		/// <summary>
		/// Formats in the world default currency, not a caller-given one; the plus sign is added
		/// only for strictly positive amounts when requested, so zero and negatives stay unchanged.
		/// </summary>
		internal static string FormatCurrency( decimal nAmount, bool fWithPlusSign = false )
		{
			string sText = ModelAmount.FormatCurrency( nAmount, WorldInfo.DefaultCurrencyCode );
			if( fWithPlusSign && nAmount > decimal.Zero )
				sText = "+" + sText;
			return sText;
		}
	}
}
