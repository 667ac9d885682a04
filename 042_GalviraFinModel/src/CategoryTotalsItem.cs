/*
 * Represents one row of a category totals table: a heading, category, payment, VAT or profit row.
 * The row keeps a single signed decimal whose sign is the debit flag, and Amount and Debit are
 * derived from it. Code inside the assembly fills the row through internal setters. The table
 * reads each cell with GetTableValue by column tag, then passes the value to FormatTableValue and
 * GetTableValueColor. Label feeds Caption, ListPrimaryText and ToString, and CompareTo orders rows
 * by item type and then by the sort order in the view settings.
 */
using System;

namespace Galvira.FinModel
{
	public class CategoryTotalsItem : MonetaryObject, ICategoryTreeCellContent
	{
		private CategoryTotalsItemType m_nItemType;
		/// <summary>
		/// Signed row value; a negative number means a debit.
		/// </summary>
		private decimal m_nDecValue;
		private Category m_aCategory;
		/// <summary>
		/// Only meaningful for Paymt rows, where it supplies the label, the date and the bucket.
		/// </summary>
		private MonetaryObject m_aPaymt;
		/// <summary>
		/// ToString indents the label by four spaces per level.
		/// </summary>
		private int m_nIndentCount;
		private int m_nCount;
		private decimal m_nPercent;
		private decimal m_nBudget;
		private decimal m_nGauge;
		private ModelChevronType m_nExpanderType;

		public CategoryTotalsItem(Model aModel, CategoryTotalsItemType nItemType)
			: base(aModel)
		{
			m_nItemType = nItemType;
		}
		public CategoryTotalsItemType ItemType
		{
			get {
				return m_nItemType;
				}
		}
		public Category Category
		{
			get {
				return m_aCategory;
				}
			internal set {
				m_aCategory = value;
				}
		}
		public MonetaryObject Paymt
		{
			get {
				return m_aPaymt;
				}
			internal set {
				m_aPaymt = value;
				}
		}
		public int IndentCount
		{
			get {
				return m_nIndentCount;
				}
			internal set {
				m_nIndentCount = value;
				}
		}
		public int Count
		{
			get {
				return m_nCount;
				}
			internal set {
				m_nCount = value;
				}
		}
		public decimal Percent
		{
			get {
				return m_nPercent;
				}
			internal set {
				m_nPercent = value;
				}
		}
		public decimal Budget
		{
			get {
				return m_nBudget;
				}
			internal set {
				m_nBudget = value;
				}
		}
		public decimal Gauge
		{
			get {
				return m_nGauge;
				}
			internal set {
				m_nGauge = value;
				}
		}
		public ModelChevronType ExpanderType
		{
			get {
				return m_nExpanderType;
				}
			internal set {
				m_nExpanderType = value;
				}
		}
		public string Label
		{
			get {
				string sLabel = null;

				switch (m_nItemType) {
					case CategoryTotalsItemType.IncomeHeading:		sLabel = Txt.Get("CategoryTotalsItem_Incomes");			break;
					case CategoryTotalsItemType.ExpenseHeading:		sLabel = Txt.Get("CategoryTotalsItem_Expenses");		break;
					case CategoryTotalsItemType.Profit:				sLabel = Txt.Get("CategoryTotalsItem_Profit");			break;
					// A category heading without a category shows the all-categories text instead
					// of a name.
					case CategoryTotalsItemType.CategoryHeading:	sLabel = m_aCategory?.Name ?? Txt.Get("CategoryTotalsItem_AllCategories");	break;
					case CategoryTotalsItemType.PaymtHeading:		sLabel = Txt.Get("CategoryTotalsItem_PaymtHeading");	break;
					case CategoryTotalsItemType.Income:
					// Income and expense rows get a null label when no category is set, as do item
					// types not listed here.
					case CategoryTotalsItemType.Expense:			sLabel = m_aCategory?.Name;					break;
					case CategoryTotalsItemType.Paymt:				sLabel = m_aPaymt?.ListPrimaryText;					break;
					case CategoryTotalsItemType.IncomeVat:			sLabel = Txt.Get("CategoryTotalsItem_IncomeVat");	break;
					case CategoryTotalsItemType.ExpenseVat:			sLabel = Txt.Get("CategoryTotalsItem_ExpenseVat");	break;
					}

				return sLabel;
				}
		}
		public CategoryTotalsBucket Bucket
		{
			get {
				switch (ItemType) {
					case CategoryTotalsItemType.Income:
						return CategoryTotalsBucket.Income;
					case CategoryTotalsItemType.Expense:
						return CategoryTotalsBucket.Expense;
					case CategoryTotalsItemType.Paymt:
						CategoryTotalsBucket nBucket;
						// Only the out bucket is used and the returned name is dropped. The bucket
						// is Exclude when the payment's category is unknown or excluded from
						// totals.
						CategoryTotalsSegment.DeterminePaymtCategoryFullName(Paymt, out nBucket);
						return nBucket;
					default:
						return CategoryTotalsBucket.Exclude;
					}
				}
		}

		public decimal PercentBudgetUsed
		{
			get {
				// A zero or negative budget gives 0 rather than dividing. Example: DecValue 45 and
				// Budget 50 give 0.9.
				if ( Budget > decimal.Zero ) {
					return DecValue / Budget;
					}
				return decimal.Zero;
				}
		}

		public CategoryTotalsBudgetRating BudgetRating
		{
			get {
				if ( Budget == decimal.Zero ) {
					return CategoryTotalsBudgetRating.Neutral;
					}

				// With a negative budget this is 0, so income rates Overshoot and every other type
				// rates Undershoot.
				decimal nPercent = this.PercentBudgetUsed;
				CategoryTotalsBudgetRating nRating = CategoryTotalsBudgetRating.Neutral;

				// For income, reaching the budget is good: 1.0 or more is Undershoot, above 0.9 is
				// Acceptable, and anything lower is Overshoot. Every non-income type takes the
				// branch below.
				if ( ItemType == CategoryTotalsItemType.Income ) {
					if ( nPercent >= decimal.One ) {
						nRating = CategoryTotalsBudgetRating.Undershoot;
						}
					else if ( nPercent > 0.9M ) {
						nRating = CategoryTotalsBudgetRating.Acceptable;
						}
					else {
						nRating = CategoryTotalsBudgetRating.Overshoot;
						}
					}
				else {	// Expense:
					// For expenses, 0.9 itself is Undershoot and 0.92 (46 of 50) is Acceptable.
					// Only a ratio above 1.0 is Overshoot, so exactly 1.0 counts as Acceptable.
					if ( nPercent > decimal.One ) {
						nRating = CategoryTotalsBudgetRating.Overshoot;
						}
					else if ( nPercent > 0.9M ) {
						nRating = CategoryTotalsBudgetRating.Acceptable;
						}
					else {
						nRating = CategoryTotalsBudgetRating.Undershoot;
						}
					}

				return nRating;
				}
		}

		public DateTime Date
		{
			get {
				IAnalysableObject aAnalysable = m_aPaymt as IAnalysableObject;
				// Rows without an analysable payment, which includes every non-payment row, get
				// DateTime.MinValue, so they sort first by date.
				return aAnalysable == null ? DateTime.MinValue : aAnalysable.GetAnalysisDate(DateTime.MinValue);
				}
		}

		public bool IsHeader
		{
			get {
				// CategoryHeading is not counted as a header, so it is not emphasized.
				return (ItemType == CategoryTotalsItemType.Profit)		||
						(ItemType == CategoryTotalsItemType.PaymtHeading)	||
						(ItemType == CategoryTotalsItemType.ExpenseHeading)	||
						(ItemType == CategoryTotalsItemType.IncomeHeading);
				}
		}
		#region Overrides of Monetary

		public override decimal Amount
		{
			get {
				return m_nDecValue >= decimal.Zero ? m_nDecValue : -m_nDecValue;
				}
			set {
				// The sign of the current value is kept. Example: DecValue -5 with Amount set to 8
				// gives -8. When the current value is 0, the result is always positive.
				bool fDebit = m_nDecValue < decimal.Zero;
				if ( fDebit ) {
					m_nDecValue = -value;
					}
				else {
					m_nDecValue = value;
					}
				}
		}
		
		public override bool Debit
		{
			get {
				return m_nDecValue < decimal.Zero;
				}
			set {
				// Re-signs the magnitude. When the value is 0, Debit still reads false after it is
				// set to true.
				decimal nValue = this.Amount;
				m_nDecValue = value ? -nValue : nValue;
				}
		}

		public override decimal DecValue
		{
			get {
				return m_nDecValue;
				}
			set {
				m_nDecValue = value;
				}
		}
		
		public override string CurrencyCode
		{
			get {
				// Always the default currency; assignments are ignored.
				return World.WorldInfo.DefaultCurrencyCode;
				}
			set {
				; // Do nothing.
				}
		}

		public override string Caption
		{
			get {
				return Label;
				}
		}

		public override string IconName
		{
			get {
				switch (m_nItemType) {
					case CategoryTotalsItemType.Income:
					case CategoryTotalsItemType.Expense:
						return this.Category?.EffectiveIconName;
					case CategoryTotalsItemType.IncomeVat:
					case CategoryTotalsItemType.ExpenseVat:
						return "vat";
					default:
						return null;
					}
				}
		}

		public override string ListPrimaryText
		{
			get {
				return Label;
				}
		}

		public override bool IsEmphasized
		{
			get {
				return this.IsHeader;
				}
		}

		public override bool IsGhost
		{
			get {
				switch (m_nItemType) {
					case CategoryTotalsItemType.IncomeVat:
					case CategoryTotalsItemType.ExpenseVat:
						return true;
					default:
						return false;
					}
				}
		}

		public override string FormatTableValue(TableColumnInfo tci, object aValue)
			{
			string sText;
			switch ( tci.Tag ) {
				case "TotalsCount" :
					// Counts of zero or less are blank. The "%" format multiplies by 100, so 0.125
					// shows as "12.50 %", and a zero percentage shows blank.
					sText = aValue == null || (int)aValue <= 0 ? string.Empty : ((int)aValue).ToString("D");
					break;
				case "TotalsPercent" :
					sText = aValue == null || (decimal)aValue == decimal.Zero ? string.Empty : ((decimal)aValue).ToString("#0.00 %");
					break;
				case "BudgetPercent" :
					sText = aValue == null || (decimal)aValue == decimal.Zero ? string.Empty : ((decimal)aValue).ToString("#0.00 %");
					break;
				default :
					sText = base.FormatTableValue(tci, aValue);
					break;
				}
			return sText;
			}

		public override TableTextColor GetTableValueColor(TableColumnInfo tci, object aValue)
			{
			// Payment rows use the secondary color in every column.
			if ( this.ItemType == CategoryTotalsItemType.Paymt )
				return TableTextColor.Secondary;

			// Income and expense category rows fall through to the base color. Income-side rows
			// are green when non-negative, while expense-side rows are the reverse, so a
			// non-negative expense total shows red.
			if ( tci.Tag == "TotalsAmount" && aValue != null ) {
				decimal nValue = (decimal)aValue;
				switch ( this.ItemType ) {
					case CategoryTotalsItemType.Income :
					case CategoryTotalsItemType.Expense :
					default :
						; // Do nothing...
						break;
					case CategoryTotalsItemType.IncomeHeading:
					case CategoryTotalsItemType.Profit:
					case CategoryTotalsItemType.IncomeVat:
						return nValue >= decimal.Zero ? TableTextColor.PositiveGreen : TableTextColor.NegativeRed;
					case CategoryTotalsItemType.ExpenseHeading :
					case CategoryTotalsItemType.ExpenseVat:
						return nValue >= decimal.Zero ? TableTextColor.NegativeRed : TableTextColor.PositiveGreen;
					}
				}

			return base.GetTableValueColor(tci, aValue);
			}

		public override object GetTableValue(string sColumnTag)
		{
			object aValue = null;

			switch ( sColumnTag ) {
				case "CategoryTree":
					// The tree column receives the item itself, used as its
					// ICategoryTreeCellContent.
					aValue = this;
					break;
				case "TotalsDate":
					aValue = Date;
					break;
				case "TotalsCount":
					aValue = Count;
					break;
				case "TotalsAmount":
					// Zero totals, and budgets that are not positive, return null so that the cell
					// stays empty.
					aValue = DecValue != decimal.Zero ? DecValue : (decimal?)null;
					break;
				case "TotalsPercent":
					aValue = Percent;
					break;
				case "BudgetAmount":
					aValue = Budget > decimal.Zero ? Budget : (decimal?)null;
					break;
				case "BudgetPercent":
					aValue = this.PercentBudgetUsed;
					break;
				case "BudgetRating":
					aValue = this.BudgetRating;
					break;
				default :
					aValue = base.GetTableValue(sColumnTag);
					break;
				}

			return aValue; 
			}

		#endregion
		#region Overrides of Object

		public override string ToString()
		{
			// Example: IndentCount 2 prefixes eight spaces.
			return new string(' ', IndentCount * 4) + Label;
			}

		#endregion

		#region IComparable members

		/// <summary>
		/// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows or
		/// occurs in the same position in the sort order as the other object.
		/// </summary>
		/// <remarks>
		/// We compare ItemType first, so that the various types are separated.
		/// Then, when comparing items of the same type, we apply sensible sort orders depending on type.
		/// </remarks>
		public override int CompareTo(object aObject)
			{
			// A non-null object of another type throws InvalidCastException here, and null becomes
			// a null aOther.
			CategoryTotalsItem aOther = (CategoryTotalsItem)aObject;

			if ( (object)this == (object)aOther )
				return 0;
			if ( this == null )
				return -1;
			// A null comparand sorts before this row.
			if ( aOther == null )
				return 1;

			// Sort by important ItemType first:
			int nValue = this.ItemType - aOther.ItemType;
			// The difference of the enum values orders rows by the declared order of
			// CategoryTotalsItemType.
			if ( nValue == 0 ) {
				// Same type - sort depending on type:
				CategoryTotalsSortOrder nSortOrder = this.ItemType == CategoryTotalsItemType.Paymt ? ViewSettings.TotalsBookingSortOrder : ViewSettings.TotalsCategorySortOrder;
				// Payment rows follow the booking sort order from the view settings, and all other
				// rows follow the category sort order.
				switch ( nSortOrder ) {
					case CategoryTotalsSortOrder.Caption:

						nValue = this.Caption.CompareTo(aOther.Caption);
						break;
					case CategoryTotalsSortOrder.DecValue:
						// Negated so that larger values come first; Caption and Date sort
						// ascending.
						nValue = -this.DecValue.CompareTo(aOther.DecValue);
						break;
					case CategoryTotalsSortOrder.Date:
						nValue = this.Date.CompareTo(aOther.Date);
						break;
					}
				}

			// If items compare same, go by object sort order:
			if ( nValue == 0 )
				{
				// Ties, and sort orders not handled above, fall back to the base ordering.
				nValue = base.CompareTo(aObject);
				}

			return nValue;
			}

		#endregion
		}
	}
