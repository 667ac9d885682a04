namespace Galvira.FinModel
{
	/// <summary>
	/// CategoryTotalsRange extensions:
	/// </summary>
	public static class CategoryTotalsRangeConverter
	{
		/// <summary>
		/// Converts a range to its stored code; None maps to null so FromCode can return it back to
		/// None.
		/// </summary>
		public static string ToCode(CategoryTotalsRange nRange)
		{
			switch ( nRange ) {
				case CategoryTotalsRange.None :			return null;
				case CategoryTotalsRange.Month :		return "Month";
				case CategoryTotalsRange._Week :		return "Week";
				case CategoryTotalsRange.Quarter :		return "Quarter";
				case CategoryTotalsRange.Year :			return "Year";
				case CategoryTotalsRange.All :			return "All";
				case CategoryTotalsRange.MonthRange :	return "MonthRange";
				// Unknown ranges are stored as "Month", matching the fallback in FromCode.
				default :								return "Month";
				}
			}

		public static CategoryTotalsRange FromCode(string sRange)
		{

			switch ( sRange ) {
				// Any unknown or empty code reads as Month; only null reads as None.
				default:			return CategoryTotalsRange.Month;
				case "Week":		return CategoryTotalsRange._Week;
				case "Quarter":		return CategoryTotalsRange.Quarter;
				case "Year":		return CategoryTotalsRange.Year;
				case "All":			return CategoryTotalsRange.All;
				case "MonthRange":	return CategoryTotalsRange.MonthRange;
				case null:			return CategoryTotalsRange.None;
				}
			}

		/// <summary>
		/// Get a localized description for given CategoryTotal range.
		/// </summary>
		public static string GetDescription(CategoryTotalsRange nRange)
		{
			switch ( nRange ) {
				case CategoryTotalsRange.All :			return Txt.Get("CategoryTotalsRange_All");
				case CategoryTotalsRange.Quarter:		return Txt.Get("CategoryTotalsRange_Quarter");
				case CategoryTotalsRange.Year :			return Txt.Get("CategoryTotalsRange_Year");
				case CategoryTotalsRange.MonthRange :	return Txt.Get("CategoryTotalsRange_MonthRange");
				// Week, None and unknown values all share the Month text.
				default :								return Txt.Get("CategoryTotalsRange_Month");
				}
			}

		/// <summary>
		/// Get a localized description for given CategoryTotal range to be used as a time range for budgeting.
		/// </summary>
		public static string GetBudgetTimeDescription(CategoryTotalsRange nBudgetTime)
			{
			switch ( nBudgetTime ) {
				case CategoryTotalsRange.All :			return Txt.Get("CategoryTotalsRange_BudgetTimeAll");
				case CategoryTotalsRange.Quarter:		return Txt.Get("CategoryTotalsRange_BudgetTimeQuarter");
				case CategoryTotalsRange.Year :			return Txt.Get("CategoryTotalsRange_BudgetTimeYear");
				// Ranges that are not budget times, such as Week or MonthRange, fall back to the
				// month text.
				default :								return Txt.Get("CategoryTotalsRange_BudgetTimeMonth");
				}
			}

		/// <summary>
		/// Get an array of all available CategoryTotalsRange values to be used as a time range for budgeting.
		/// </summary>
		public static CategoryTotalsRange[] GetAllBudgetTimeValues()
		{
			// Order here sets the order of the codes and descriptions below, so the three arrays
			// stay index-aligned.
			return new CategoryTotalsRange[] {
				CategoryTotalsRange.Month,
				CategoryTotalsRange.Quarter,
				CategoryTotalsRange.Year,
				CategoryTotalsRange.All
				};
			}

		/// <summary>
		/// Get an array of all available CategoryTotalsRange codes to be used as a time range for budgeting.
		/// </summary>
		public static string[] GetAllBudgetTimeCodes()
		{
			CategoryTotalsRange[] vRanges = GetAllBudgetTimeValues();
			string[] vStrings = new string[vRanges.Length];
			for ( int i = 0; i < vRanges.Length; i++ )
				{
				vStrings[i] = ToCode(vRanges[i]);
				}
			return vStrings;
			}

		/// <summary>
		/// Get an array of all available CategoryTotalsRange descriptions to be used as a time range for budgeting.
		/// </summary>
		public static string[] GetAllBudgetTimeDescriptions()
		{
			CategoryTotalsRange[] vRanges = GetAllBudgetTimeValues();
			string[] vStrings = new string[vRanges.Length];
			for ( int i = 0; i < vRanges.Length; i++ )
				{
				vStrings[i] = GetBudgetTimeDescription(vRanges[i]);
				}
			return vStrings;
			}
		}
	}
