using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	/// <summary>
	/// Totals for one date period: incomes and expenses grouped by category full name, with sums,
	/// VAT sums and counts.
	/// </summary>
	public class CategoryTotalsSegment : IComparable<CategoryTotalsSegment>
		{
		private DateTime						m_tStartDate;
		private DateTime						m_tEndDate;
		private Dictionary<string, List<MonetaryObject>> m_vIncomes;
		private Dictionary<string, List<MonetaryObject>> m_vExpenses;
		private decimal							m_nIncomeTotal;
		private decimal							m_nIncomeVatTotal;
		private int								m_nIncomeCount;
		private decimal							m_nExpenseTotal;
		private int								m_nExpenseCount;
		private decimal							m_nExpenseVatTotal;

		public CategoryTotalsSegment(DateTime tStartDate, DateTime tEndDate)
			{
			// Only the date part is kept, so segments compare by whole day.
			m_tStartDate				= tStartDate.Date;
			m_tEndDate					= tEndDate.Date;
			m_vIncomes					= new Dictionary<string, List<MonetaryObject>>();
			m_vExpenses					= new Dictionary<string, List<MonetaryObject>>();
			}

		public DateTime StartDate
		{
			get { return m_tStartDate; }
			}

		public DateTime EndDate
		{
			get { return m_tEndDate; }
			}

		/// <summary>
		/// Return the total income amount for the period.
		/// </summary>
		public decimal IncomeTotal
		{
			get { return m_nIncomeTotal; }
			}

		/// <summary>
		/// Return the total income VAT amount for the period.
		/// </summary>
		public decimal IncomeVatTotal
		{
			get { return m_nIncomeVatTotal; }
			}

		/// <summary>
		/// Return the total number of incomes in the period.
		/// </summary>
		public int IncomeCount
		{
			get { return m_nIncomeCount; }
			}

		/// <summary>
		/// Return the total expense amount for the period.
		/// </summary>
		public decimal ExpenseTotal
		{
			get { return m_nExpenseTotal; }
			}

		/// <summary>
		/// Return the total expense VAT amount for the period.
		/// </summary>
		public decimal ExpenseVatTotal
		{
			get { return m_nExpenseVatTotal; }
			}

		/// <summary>
		/// Return the total number of expenses in the period.
		/// </summary>
		public int ExpenseCount
		{
			get { return m_nExpenseCount; }
			}

		/// <summary>
		/// Returns the total income value for given category in the period.
		/// </summary>
		public decimal GetIncomeValue(out int nIncomeCount, string sCategoryFullName, bool fIncludeChilds = true)
		{
			// Empty name means all categories: the segment totals when children are included,
			// otherwise nothing, since no payment is keyed by an empty name.
			if ( string.IsNullOrEmpty(sCategoryFullName) ) {
				nIncomeCount = fIncludeChilds ? this.IncomeCount : 0;
				return fIncludeChilds ? this.IncomeTotal : decimal.Zero;
				}

			decimal nValue = default;
			nIncomeCount = 0;
			foreach ( KeyValuePair<string, List<MonetaryObject>> kvp in m_vIncomes ) {
				string sThisFullName = kvp.Key;
				// Parent entries hold empty lists, so a parent counts only the payments of its own
				// and its children's keys, never twice.
				if ( (sThisFullName == sCategoryFullName) ||
					 (fIncludeChilds && Category.BelongsTo(sCategoryFullName, sThisFullName)) )
					{
					foreach ( MonetaryObject aPaymt in kvp.Value )
						{
						nValue += CategoryTotals.GetAnalysisValue(aPaymt);
						}
					nIncomeCount += kvp.Value.Count;
					}
				}
			return nValue;
			}

		/// <summary>
		/// Returns the total expense value for given category in the period.
		/// </summary>
		public decimal GetExpenseValue(out int nExpenseCount, string sCategoryFullName, bool fIncludeChilds = true)
		{
			if ( string.IsNullOrEmpty(sCategoryFullName) ) {
				nExpenseCount = fIncludeChilds ? this.ExpenseCount : 0;
				return fIncludeChilds ? this.ExpenseTotal : decimal.Zero;
				}

			decimal nValue = default;
			nExpenseCount = 0;
			foreach ( KeyValuePair<string, List<MonetaryObject>> kvp in m_vExpenses ) {
				string sThisFullName = kvp.Key;
				if ( (sThisFullName == sCategoryFullName) ||
					 (fIncludeChilds && Category.BelongsTo(sCategoryFullName, sThisFullName)) )
					{
					foreach ( MonetaryObject aPaymt in kvp.Value )
						{
						nValue += CategoryTotals.GetAnalysisValue(aPaymt);
						}
					nExpenseCount += kvp.Value.Count;
					}
				}
			return nValue;
			}

		/// <summary>
		/// Returns all income payments for given category in the period.
		/// </summary>
		public MonetaryObject[] GetIncomePaymts(string sCategoryFullName)
		{
			List<MonetaryObject> l = null;
			// Returns null, not an empty array, for unknown or empty names; parent keys added only
			// as ancestors give an empty array.
			if ( !string.IsNullOrEmpty(sCategoryFullName) && m_vIncomes.TryGetValue(sCategoryFullName, out l) ) {
				return l.ToArray();
				}
			return null;
			}

		/// <summary>
		/// Returns all expense payments for given category in the period.
		/// </summary>
		public MonetaryObject[] GetExpensePaymts(string sCategoryFullName)
			{
			List<MonetaryObject> l = null;
			if ( !string.IsNullOrEmpty(sCategoryFullName) && m_vExpenses.TryGetValue(sCategoryFullName, out l) ) {
				return l.ToArray();
				}
			return null;
			}

		/// <summary>
		/// Get flat list of all (sub-)category names for which incomes where collected in this segment.
		/// </summary>
		public IReadOnlyCollection<string> GetIncomeCategoryNames()
		{
			// Includes ancestor names added without payments of their own.
			return m_vIncomes.Keys;
			}

		/// <summary>
		/// Get flat list of all (sub-)category names for which expenses where collected in this segment.
		/// </summary>
		public IReadOnlyCollection<string> GetExpenseCategoryNames()
		{
			return m_vExpenses.Keys;
			}

		/// <summary>
		/// Add a payment to this segment.
		/// </summary>
		public void AddPaymt(MonetaryObject aPaymt)
		{
			CategoryTotalsBucket nBucket;
			string sCategoryFullName = DeterminePaymtCategoryFullName(aPaymt, out nBucket);
			if ( sCategoryFullName == null ) {
				return;		// Exclude from totals.
				}

			List<MonetaryObject> l = null;
			decimal nValue = CategoryTotals.GetAnalysisValue(aPaymt);
			decimal nVat   = CategoryTotals.GetVatValue(aPaymt);
			if ( nBucket == CategoryTotalsBucket.Income ) {
				// Zero-value payments still add their VAT to the totals but are neither counted
				// nor listed.
				m_nIncomeTotal	 += nValue;
				m_nIncomeVatTotal += nVat;
				if ( nValue != decimal.Zero ) {
					m_nIncomeCount += 1;
					l = _AddCategoryList(m_vIncomes, sCategoryFullName);
					}
				}
			else if ( nBucket == CategoryTotalsBucket.Expense ) {
				m_nExpenseTotal	  += nValue;
				m_nExpenseVatTotal += nVat;
				if ( nValue != decimal.Zero ) {
					m_nExpenseCount += 1;
					l = _AddCategoryList(m_vExpenses, sCategoryFullName);
					}
				}
			if ( (nValue != decimal.Zero) && (l != null) ) {
				l.Add(aPaymt);
				}
			}

		/// <summary>
		/// Determines for a given payment the category fullname for totals calculation.
		/// </summary>
		/// <param name="aPaymt">Payment to analyse</param>
		/// <param name="nBucket">Bucket in which payment shall be placed (expense or income)</param>
		/// <returns>Fullname of category to be used for given payment. May return <c>null</c> to skip payment.</returns>
		public static string DeterminePaymtCategoryFullName(MonetaryObject aPaymt, out CategoryTotalsBucket nBucket)
			{
			// Every payment passed here must implement ICategorizableObject, or the cast throws.
			string sCategoryFullName = ((ICategorizableObject)aPaymt).UserCategory;
			Category aCategory = null;
			decimal  nPaymtValue = aPaymt.DecValue;
			if ( sCategoryFullName == null ) {
				// Any payment without a specific reqular category:
				if ( nPaymtValue == decimal.Zero ) {
					nBucket = CategoryTotalsBucket.Exclude;
					return null;
					}
				sCategoryFullName = Categories.NeedCategoryName;
				}
			else {
				aCategory = aPaymt.Model.Categories.FindCategory(sCategoryFullName);
				// Unknown categories and those marked to exclude from totals are skipped.
				if ( aCategory == null || aCategory.ExcludeTotals ) {
					nBucket = CategoryTotalsBucket.Exclude;
					return null;
					}
				// Uses the category's own full name so payments keyed by differing names for the
				// same category share one entry.
				sCategoryFullName = aCategory.FullName;
				}
			nBucket = aCategory != null ? aCategory.Bucket : CategoryTotalsBucket.Auto;
			if ( nBucket == CategoryTotalsBucket.Auto ) {
				// Auto bucket goes by sign: negative values are expenses, zero and positive are
				// incomes.
				nBucket = nPaymtValue < decimal.Zero ? CategoryTotalsBucket.Expense : CategoryTotalsBucket.Income;
				}

			return sCategoryFullName;
			}

		/// <inheritdoc />
		public int CompareTo(CategoryTotalsSegment aOther)
			{
			// Segments sort by start date only; aOther must not be null.
			return m_tStartDate.CompareTo(aOther.m_tStartDate);
			}

		private static List<MonetaryObject> _AddCategoryList(Dictionary<string, List<MonetaryObject>> vCategoryDictionary, string sCategoryFullName)
			{
			// Add sub-category list of inc/exps for given category:
			List<MonetaryObject> l;
			if ( !vCategoryDictionary.TryGetValue(sCategoryFullName, out l) ) {
				l = new List<MonetaryObject>();
				vCategoryDictionary[sCategoryFullName] = l;
				}
			// Also add all ancestors, so that queries with child categories will work:
			for ( string sParentFullName = Category.GetParentFullName(sCategoryFullName); sParentFullName != null; sParentFullName = Category.GetParentFullName(sParentFullName) ) {
				if ( !vCategoryDictionary.ContainsKey(sParentFullName) ) {
					vCategoryDictionary[sParentFullName] = new List<MonetaryObject>();
					}
				}
			return l;
			}
		}
	}
