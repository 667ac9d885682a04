/////////////////////////////////////////////////////////////////////////////////////////////
//
//            MODULE:     AcctStmtFilterModel.cs
//            CONTENT:    AcctStmtFilter class
//
/////////////////////////////////////////////////////////////////////////////////////////////

/////////////////////////////////////////////////////////////////////////////////////////////
// System Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/////////////////////////////////////////////////////////////////////////////////////////////
// Named Directives

namespace Galvira.FinModel
{
	///////////////////////////////////////////////////////////////////////////

	/// <summary>
	///		Represents a filter for bank statement entries.
	/// </summary>

	public partial class AcctStmtFilter : ModelObject
	{
		// Fields

		private string m_sFilterName;
		/// <summary>
		/// Set only by the preset constructor. While it is true, every property setter returns
		/// without changing anything, so a preset filter is read-only through its public members.
		/// </summary>
		private bool m_fIsPresetFilter;
		private AcctStmtFilterPeriod m_nPeriod;
		/// <summary>
		/// DateTime.MinValue in either stored date means that bound is not set. PeriodText reads
		/// these fields directly, while PassesFilter reads them through the MinDate and MaxDate
		/// getters.
		/// </summary>
		private DateTime m_tMinDate;
		private DateTime m_tMaxDate;
		private AcctStmtFilterAmount m_nAmountFilter;
		/// <summary>
		/// GetAmountRangeText shows a zero in either amount as an open bound. PassesFilter treats
		/// only a zero maximum as unlimited, and compares the minimum as it stands.
		/// </summary>
		private decimal m_nMinAmount;
		private decimal m_nMaxAmount;
		private string m_sSearch;
		/// <summary>
		/// Bit n set means AcctStmtEntryFlag value n is accepted. Flags, Flag and FlagText examine
		/// bits 0 to 7 only.
		/// </summary>
		private int m_nFlagBits;
		/// <summary>
		/// Null means no category filter. The setter turns an empty array into null, and the
		/// reading constructor does the same for a stored count of zero.
		/// </summary>
		private string[] m_vsCategories;
		private AcctStmtEntryTranCode m_nTranCode = AcctStmtEntryTranCode._Undefined;
		private bool m_fUnreadOnly;
		/// <summary>
		/// Derived from m_sSearch by _UpdateSearchAmount, and not written by WriteBin. The value
		/// decimal.MinValue means the search text held no amount.
		/// </summary>
		private decimal m_nSearchAmount = decimal.MinValue;

		// Construction

		public AcctStmtFilter(Model aModel) : base(aModel)
		{
		}

		/// <summary>
		/// Preset constructor. The name comes from the period's description and m_fIsPresetFilter
		/// locks every setter. All other fields keep their initial values.
		/// </summary>
		internal AcctStmtFilter(Model aModel, AcctStmtFilterPeriod nFilterPeriod) : base(aModel)
		{
			/*
			------------------------------------------------------------------------------
			Construct using the specified built-in filter period.
			------------------------------------------------------------------------------
			*/

			// Setup nominal data in accordance with the filter period
			m_sFilterName = AcctStmtFilterPeriodConverter.GetDescription(nFilterPeriod);
			m_fIsPresetFilter = true;
			m_nPeriod = nFilterPeriod;
		}

		/// <summary>
		/// Reads a filter written by WriteBin, in the same order.
		/// </summary>
		internal AcctStmtFilter(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
		{
			m_sFilterName = aBinData.ReadString();
			m_nPeriod = (AcctStmtFilterPeriod) aBinData.ReadByte();
			m_tMinDate = aBinData.ReadDateTime();
			m_tMaxDate = aBinData.ReadDateTime();
			m_nAmountFilter = (AcctStmtFilterAmount) aBinData.ReadByte();
			m_nMinAmount = aBinData.ReadDecimal();
			m_nMaxAmount = aBinData.ReadDecimal();
			m_sSearch = aBinData.ReadString();
			m_nFlagBits = aBinData.ReadInt32();

			int nCountCategories = aBinData.ReadInt32();
			// A count of zero gives null rather than an empty array. Any other count allocates
			// exactly that many slots, which the loop below fills in stored order.
			m_vsCategories = ((nCountCategories > 0) ? new string[nCountCategories] : null);
			for (int i1 = 0; i1 < nCountCategories; ++i1)
			{
				string sCategory = aBinData.ReadString();
				// Reverses the mapping used in WriteBin, where an empty category name is written
				// as a single space.
				m_vsCategories[i1] = ((sCategory == " ") ? String.Empty : sCategory);
			}

			m_nTranCode = (AcctStmtEntryTranCode) aBinData.ReadByte();
			m_fUnreadOnly = aBinData.ReadBool();
			// Consumes the reserved value written by WriteBin so that the read position stays in
			// step with the stored layout.
			aBinData.ReadBool();	// Reserved
		}

		// Operations

		////////////////////////////////////////////////////////////////////////
		// Interface ModelObject
		
		internal override void WriteBin(PersistBinData aBinData)
		{
			// Call base class
			base.WriteBin(aBinData);

			// Write all nominal data
			aBinData.WriteString(m_sFilterName);
			aBinData.WriteByte((byte) m_nPeriod);
			aBinData.WriteDateTime(m_tMinDate);
			aBinData.WriteDateTime(m_tMaxDate);
			aBinData.WriteByte((byte) m_nAmountFilter);
			aBinData.WriteDecimal(m_nMinAmount);
			aBinData.WriteDecimal(m_nMaxAmount);
			aBinData.WriteString(m_sSearch);
			aBinData.WriteInt32(m_nFlagBits);

			// A null category array is written as a count of zero, which the reading constructor
			// turns back into null.
			int nCountCategories = ((m_vsCategories != null) ? m_vsCategories.Length : 0);
			aBinData.WriteInt32(nCountCategories);

			for (int i1 = 0; i1 < nCountCategories; ++i1)
			{
				string sCategory = m_vsCategories[i1];
				// Empty names are stored as a single space, and the reading constructor maps a
				// single space back to String.Empty.
				aBinData.WriteString((sCategory == String.Empty) ? " " : sCategory);
			}

			aBinData.WriteByte((byte) m_nTranCode);
			aBinData.WriteBool(m_fUnreadOnly);
			// Placeholder that keeps the layout at a fixed shape; the reading constructor reads it
			// and discards it.
			aBinData.WriteBool(false);	// Reserved
		}

		/// <summary>
		/// The copy is built with the public constructor, so its m_fIsPresetFilter is false and its
		/// setters accept changes even when this filter is a preset.
		/// </summary>
		public AcctStmtFilter Clone()
		{
			/*
			------------------------------------------------------------------------------
			Clone the object.
			------------------------------------------------------------------------------
			*/

			AcctStmtFilter aNewFilter = new AcctStmtFilter(this.Model);

			// Copy the data
			aNewFilter.m_sFilterName = m_sFilterName;
			aNewFilter.m_nPeriod = m_nPeriod;
			aNewFilter.m_tMinDate = m_tMinDate;
			aNewFilter.m_tMaxDate = m_tMaxDate;
			aNewFilter.m_nAmountFilter = m_nAmountFilter;
			aNewFilter.m_nMinAmount = m_nMinAmount;
			aNewFilter.m_nMaxAmount = m_nMaxAmount;
			aNewFilter.m_sSearch = m_sSearch;
			aNewFilter.m_nSearchAmount = m_nSearchAmount;
			aNewFilter.m_nFlagBits = m_nFlagBits;

			if (m_vsCategories != null)
			{
				// Array.Clone gives the copy its own array, so replacing an element in one
				// filter's array does not affect the other.
				aNewFilter.m_vsCategories = (string[]) m_vsCategories.Clone();
			}

			aNewFilter.m_nTranCode = m_nTranCode;
			aNewFilter.m_fUnreadOnly = m_fUnreadOnly;

			return aNewFilter;
		}

		////////////////////////////////////////////////////////////////////////
		// Converter

		public string SaveToString()
		{
			/*
			------------------------------------------------------------------------------
			Save the object to a string.
			------------------------------------------------------------------------------
			*/

			PersistBinData aBinData = new PersistBinData();

			// WriteBin must run between OpenWrite and Close. The Base64 text then covers only the
			// Gauge bytes that start at Offset in the buffer.
			aBinData.OpenWrite();
			WriteBin(aBinData);
			aBinData.Close();

			return System.Convert.ToBase64String(aBinData.Bytes, aBinData.Offset, aBinData.Gauge);
		}

		public static AcctStmtFilter LoadFromString(Model aModel, string sData)
		{
			/*
			------------------------------------------------------------------------------
			Load the object from a string.
			------------------------------------------------------------------------------
			*/

			byte[] vBytes = System.Convert.FromBase64String(sData);
			// Convert.FromBase64String throws FormatException when sData is not valid Base64. The
			// whole decoded buffer is handed to the reading constructor, which consumes it in
			// WriteBin order.
			int nByteCount = vBytes.Length;

			PersistBinData aBinData = new PersistBinData(vBytes, 0, nByteCount);
			aBinData.OpenRead();
			
			AcctStmtFilter aNewFilter = new AcctStmtFilter(aModel, aBinData);

			aBinData.Close();
			return aNewFilter;
		}

		// Properties

		public string FilterName
		{
			get
			{
				// Falls back to a localized default caption when no name is stored. m_sFilterName
				// itself stays null, so CompareTo, which reads the field, sees null there.
				if (m_sFilterName == null)
				{
					return Txt.Get("AcctStmtFilter_Caption");
				}
				else
				{
					return m_sFilterName;
				}
			}
			set
			{
				string s1 = Galvira.FinModel.Model.Trim(value);

				if (!m_fIsPresetFilter)
				{
					if (s1 != m_sFilterName)
					{
						m_sFilterName = s1;
						// This setter passes true as the second SetDirty argument, while every
						// other setter in this class passes false.
						SetDirty("FilterName", true);
					}
				}
			}
		}

		public bool IsPresetFilter
		{
			get
			{
				return m_fIsPresetFilter;
			}
		}

		// Period

		public AcctStmtFilterPeriod Period
		{
			get
			{
				return m_nPeriod;
			}
			set
			{
				if (!m_fIsPresetFilter)
				{
					if (value != m_nPeriod)
					{
						m_nPeriod = value;
						SetDirty("Period", false);
					}
				}
			}
		}

		public string PeriodText
		{
			get
			{
				string sText = null;

				// The text stays null for any period value that no case below handles.
				switch (m_nPeriod)
				{
					case AcctStmtFilterPeriod.Null:
						sText = Txt.Get("AcctStmtFilter_PeriodNull");
						break;

					case AcctStmtFilterPeriod.Specified:
					case AcctStmtFilterPeriod.LastMonth:
					case AcctStmtFilterPeriod.LastQuarter:
					case AcctStmtFilterPeriod.LastYear:
					{
						// Specified and the Last periods show the stored m_tMinDate and
						// m_tMaxDate, not the MinDate and MaxDate getters. With both dates unset,
						// the text is the same as for Null.
						if (m_tMinDate != DateTime.MinValue && m_tMaxDate != DateTime.MinValue)
						{
							sText = Txt.Format("AcctStmtFilter_PeriodSpecified", new object[]
							{
								m_tMinDate.ToShortDateString(),
								m_tMaxDate.ToShortDateString()
							});
						}
						else if (m_tMinDate != DateTime.MinValue && m_tMaxDate == DateTime.MinValue)
						{
							sText = Txt.Format("AcctStmtFilter_PeriodSpecifiedFrom", new object[]
							{
								m_tMinDate.ToShortDateString()
							});
						}
						else if (m_tMinDate == DateTime.MinValue && m_tMaxDate != DateTime.MinValue)
						{
							sText = Txt.Format("AcctStmtFilter_PeriodSpecifiedTo", new object[]
							{
								m_tMaxDate.ToShortDateString()
							});
						}
						else
						{
							sText = Txt.Get("AcctStmtFilter_PeriodNull");
						}

						break;
					}

					// The month, quarter and year for the relative periods come from
					// AcctStmtFilterPeriodConverter, given only the period value. The stored dates
					// are not used in these cases.
					case AcctStmtFilterPeriod.CurrentMonth:
					case AcctStmtFilterPeriod.PreviousMonth:
						sText = AcctStmtFilterPeriodConverter.GetMonthName(m_nPeriod)
							+ " " + AcctStmtFilterPeriodConverter.GetYear(m_nPeriod).ToString();
						break;

					case AcctStmtFilterPeriod.CurrentYear:
					case AcctStmtFilterPeriod.PreviousYear:
						sText = Txt.Format("AcctStmtFilter_PeriodYear", new object[]
						{
							AcctStmtFilterPeriodConverter.GetYear(m_nPeriod)
						});
						break;

					case AcctStmtFilterPeriod.CurrentQuarter:
					case AcctStmtFilterPeriod.PreviousQuarter:
						sText = Txt.Format("AcctStmtFilter_PeriodQuarter", new object[]
						{
							AcctStmtFilterPeriodConverter.GetQuarter(m_nPeriod),
							AcctStmtFilterPeriodConverter.GetYear(m_nPeriod)
						});
						break;
				}

				return sText;
			}
		}

		public DateTime MinDate
		{
			get
			{
				// The effective start date comes from the converter, which is given both the
				// period and the stored date. PassesFilter, Equals and GetHashCode all use this
				// value rather than m_tMinDate.
				return AcctStmtFilterPeriodConverter.GetMinDate(m_nPeriod, m_tMinDate);
			}
			set
			{
				DateTime tValue = value;

				// The time of day is dropped so that date bounds compare by day only.
				// DateTime.MinValue is left as it is, so it keeps meaning that no bound is set.
				if (tValue > DateTime.MinValue)
				{
					tValue = tValue.Date;
				}

				if (!m_fIsPresetFilter)
				{
					if (tValue != m_tMinDate)
					{
						m_tMinDate = tValue;
						SetDirty("MinDate", false);
					}
				}
			}
		}

		public DateTime MaxDate
		{
			get
			{
				// Follows the same rule as MinDate: the converter derives the value from the
				// period and the stored end date.
				return AcctStmtFilterPeriodConverter.GetMaxDate(m_nPeriod, m_tMaxDate);
			}
			set
			{
				DateTime tValue = value;

				if (tValue > DateTime.MinValue)
				{
					tValue = tValue.Date;
				}

				if (!m_fIsPresetFilter)
				{
					if (tValue != m_tMaxDate)
					{
						m_tMaxDate = tValue;
						SetDirty("MaxDate", false);
					}
				}
			}
		}

		// Amount

		public AcctStmtFilterAmount AmountFilter
		{
			get
			{
				return m_nAmountFilter;
			}
			set
			{
				if (!m_fIsPresetFilter)
				{
					if (value != m_nAmountFilter)
					{
						m_nAmountFilter = value;
						SetDirty("AmountFilter", false);
					}
				}
			}
		}

		public string AmountText
		{
			get
			{
				string sText = null;

				// The text stays null for an amount filter value outside the four cases. Credit,
				// Debit and Both each append the range text for the stored amounts.
				switch (m_nAmountFilter)
				{
					case AcctStmtFilterAmount.IgnoreAmount:
						sText = Txt.Get("AcctStmtFilter_AmountIgnore");
						break;

					case AcctStmtFilterAmount.IncludeCredit:
						sText = Txt.Get("AcctStmtFilter_AmountCredit") + " "
							+ AcctStmtFilterAmountConverter.GetAmountRangeText(m_nMinAmount, m_nMaxAmount);
						break;

					case AcctStmtFilterAmount.IncludeDebit:
						sText = Txt.Get("AcctStmtFilter_AmountDebit") + " "
							+ AcctStmtFilterAmountConverter.GetAmountRangeText(m_nMinAmount, m_nMaxAmount);
						break;

					case AcctStmtFilterAmount.IncludeBoth:
						sText = Txt.Get("AcctStmtFilter_AmountBoth") + " "
							+ AcctStmtFilterAmountConverter.GetAmountRangeText(m_nMinAmount, m_nMaxAmount);
						break;
				}

				return sText;
			}
		}

		public decimal MinAmount
		{
			get
			{
				// Under IgnoreAmount the getters report zero whatever is stored, so Equals and
				// GetHashCode disregard leftover amounts. PassesFilter reads the fields, but only
				// when the amount filter is active.
				if (m_nAmountFilter == AcctStmtFilterAmount.IgnoreAmount)
				{
					return 0.0M;
				}
				else
				{
					return m_nMinAmount;
				}
			}
			set
			{
				if (!m_fIsPresetFilter)
				{
					if (value != m_nMinAmount)
					{
						m_nMinAmount = value;
						SetDirty("MinAmount", false);
					}
				}
			}
		}

		public decimal MaxAmount
		{
			get
			{
				if (m_nAmountFilter == AcctStmtFilterAmount.IgnoreAmount)
				{
					return 0.0M;
				}
				else
				{
					return m_nMaxAmount;
				}
			}
			set
			{
				if (!m_fIsPresetFilter)
				{
					if (value != m_nMaxAmount)
					{
						m_nMaxAmount = value;
						SetDirty("MaxAmount", false);
					}
				}
			}
		}

		// Search

		public string Search
		{
			get
			{
				return m_sSearch;
			}
			set
			{
				string s1 = Galvira.FinModel.Model.Trim(value);

				if (!m_fIsPresetFilter)
				{
					if (s1 != m_sSearch)
					{
						m_sSearch = s1;
						// The amount is recomputed only when the trimmed text differs from the
						// stored text. PassesFilter's amount match then follows the new text.
						_UpdateSearchAmount();
						SetDirty("Search", false);
					}
				}
			}
		}

		// Flags

		public AcctStmtEntryFlag[] Flags
		{
			get
			{
				// With no bits set the getter returns null, not an empty array.
				if (m_nFlagBits == 0)
				{
					return null;
				}

				List<AcctStmtEntryFlag> aList = new List<AcctStmtEntryFlag>(8);

				for (int i1 = 0; i1 < 8; ++i1)
				{
					// Bits are scanned from 0 upward, so the array lists flags in ascending order.
					// Bits above 7 in m_nFlagBits are not reported.
					if (((1 << i1) & m_nFlagBits) != 0)
					{
						aList.Add((AcctStmtEntryFlag) i1);
					}
				}

				return aList.ToArray();
			}
			set
			{
				int nBits = 0;

				if (value != null)
				{
					foreach (AcctStmtEntryFlag nFlag in value)
					{
						// Flag value n sets bit n; for example, flags 1 and 3 give 2 + 8 = 10. A
						// null array clears all bits. Assigning through FlagBits keeps the preset
						// and dirty checks.
						nBits |= 1 << (int) nFlag;
					}
				}

				this.FlagBits = nBits;
			}
		}

		public AcctStmtEntryFlag Flag
		{
			get
			{
				if (m_nFlagBits == 0)
				{
					return AcctStmtEntryFlag._Undefined;
				}

				// Only the flag for the lowest set bit is returned. For example, bits 10 (flags 1
				// and 3) yield flag 1.
				for (int i1 = 0; i1 < 8; ++i1)
				{
					if (((1 << i1) & m_nFlagBits) != 0)
					{
						return (AcctStmtEntryFlag) i1;
					}
				}

				return AcctStmtEntryFlag._Undefined;
			}
			set
			{
				int nBits = 0;

				// _Undefined clears the filter. Any other value replaces all bits with that single
				// bit.
				if (value != AcctStmtEntryFlag._Undefined)
				{
					nBits = 1 << (int) value;
				}

				this.FlagBits = nBits;
			}
		}

		public int FlagBits
		{
			get
			{
				return m_nFlagBits;
			}
			set
			{
				if (!m_fIsPresetFilter)
				{
					if (value != m_nFlagBits)
					{
						m_nFlagBits = value;
						SetDirty("FlagBits", false);
					}
				}
			}
		}

		public string FlagText
		{
			get
			{
				if (m_nFlagBits == 0)
				{
					return Txt.Get("AcctStmtFilter_FlagsIgnore");
				}
				else
				{
					StringBuilder aStrBuild = new StringBuilder();

					// Descriptions are joined with "; " in ascending bit order, using the same bit
					// scan as the Flags getter.
					for (int i1 = 0; i1 < 8; ++i1)
					{
						if (((1 << i1) & m_nFlagBits) != 0)
						{
							AcctStmtEntryFlag nFlag = (AcctStmtEntryFlag) i1;

							if (aStrBuild.Length > 0)
							{
								aStrBuild.Append("; ");
							}

							aStrBuild.Append(AcctStmtEntryFlagConverter.GetDescription(this.Model, nFlag));
						}
					}

					return aStrBuild.ToString();
				}
			}
		}

		// User category filtering

		public string[] Categories
		{
			get
			{
				return m_vsCategories;
			}
			set
			{
				// Use null rather than a zero-length array
				string[] vsCategories = ((value != null && value.Length == 0) ? null : value);

				if (!m_fIsPresetFilter)
				{
					// A new array with the same contents differs by reference, so equal-length
					// arrays are compared element by element, and an unchanged list returns
					// without calling SetDirty.
					if (vsCategories != m_vsCategories)
					{
						if (vsCategories != null && m_vsCategories != null)
						{
							if (vsCategories.Length == m_vsCategories.Length)
							{
								bool fDifferent = false;

								for (int i1 = 0; i1 < vsCategories.Length; ++i1)
								{
									if (vsCategories[i1] != m_vsCategories[i1])
									{
										fDifferent = true;
										break;
									}
								}

								if (!fDifferent)
								{
									return;
								}
							}
						}

						// Stores the caller's array itself, not a copy.
						m_vsCategories = vsCategories;
						SetDirty("Categories", false);
					}
				}
			}
		}

		public void SetCategoryBranch(string sParentFullName)
		{
			Model aModel = this.Model;

			/*
			------------------------------------------------------------------------------
			Set the filter to match all categories in the specified parent branch.
			The name passed must be the full name of the parent category.
			No filter is applied if the name is null or blank.
			------------------------------------------------------------------------------
			*/

			// Check if just setting to null
			if (String.IsNullOrEmpty(sParentFullName))
			{
				this.Categories = null;
				return;
			}

			// Collect the parent category first
			List<string> aList = new List<string>();
			// FindCategory locates the parent in the model's list. The loop expects the parent's
			// descendants to follow it directly and stops at the first entry that does not belong
			// to it.
			CategoryList aCategories = aModel.Categories.GetCategories(PseudoCategories.None, null, false);
			// The parent is added even when FindCategory does not find it, which gives a
			// one-element filter.
			aList.Add(sParentFullName);

			// Add any child categories
			int i1 = aCategories.FindCategory(sParentFullName);

			if (i1 >= 0)
			{
				// For example, given categories A, its children A1 and A2, then B, with A as the
				// parent, the list becomes A, A1, A2 and stops at B.
				while (++i1 < aCategories.Count)
				{
					Category aNextCategory = aCategories[i1];

					if (!Category.BelongsTo(sParentFullName, aNextCategory.FullName))
					{
						break;
					}

					aList.Add(aNextCategory.FullName);
				}
			}

			// Finally assign resulting array
			this.Categories = aList.ToArray();
		}

		public string CategoriesText
		{
			get
			{
				string sCategory;

				if (m_vsCategories == null)
				{
					return Txt.Get("AcctStmtFilter_CategoriesIgnore");
				}
				else if (m_vsCategories.Length == 0)
				{
					// An empty array has its own text, separate from the null case above.
					return Txt.Get("AcctStmtFilter_CategoriesKiller");
				}
				else if (m_vsCategories.Length > 1 && _IsCompleteBranch())
				{
					//
					// Complete branch selected
					//		Special case: the first element represents a parent under which
					//		all other categories were selected. Return the parent with all children.
					//

					sCategory = m_vsCategories[0];
					// The first element is the parent and is shown as the whole branch. Because
					// the test above needs more than one element, a single category falls through
					// to the plain list below.
					return Txt.Format("AcctStmtFilter_CategoriesBranch", new object[]
					{
						Galvira.FinModel.Categories.FormatCategoryForGrid(sCategory)
					});
				}
				else
				{
					//
					// No specific parent category
					//		Just use filtered categories as is.
					//

					StringBuilder aStrBuild = new StringBuilder();

					for (int i1 = 0; i1 < m_vsCategories.Length; ++i1)
					{
						string sCategoryName = m_vsCategories[i1];

						if (sCategoryName == null)
						{
							// A null entry is shown under the need-category name, then formatted
							// like any other name.
							sCategoryName = Galvira.FinModel.Categories.NeedCategoryName;
						}

						if (aStrBuild.Length > 0)
						{
							aStrBuild.Append("; ");
						}

						aStrBuild.Append(Galvira.FinModel.Categories.FormatCategoryForGrid(sCategoryName));
					}

					return aStrBuild.ToString();
				}
			}
		}

		// Transaction type

		public AcctStmtEntryTranCode TransactionType
		{
			get
			{
				return m_nTranCode;
			}
			set
			{
				if (!m_fIsPresetFilter)
				{
					if (value != m_nTranCode)
					{
						m_nTranCode = value;
						SetDirty("TransactionType", false);
					}
				}
			}
		}

		public string TransactionTypeText
		{
			get
			{
				if (m_nTranCode == AcctStmtEntryTranCode._Undefined)
				{
					return Txt.Get("AcctStmtFilter_TransactionTypeIgnore");
				}
				else
				{
					return AcctStmtEntryHelper.GetTransactionText(m_nTranCode);
				}
			}
		}

		// Unread only

		public bool UnreadOnly
		{
			get
			{
				return m_fUnreadOnly;
			}
			set
			{
				if (!m_fIsPresetFilter)
				{
					if (value != m_fUnreadOnly)
					{
						m_fUnreadOnly = value;
						SetDirty("UnreadOnly", false);
					}
				}
			}
		}

		public string UnreadOnlyText
		{
			get
			{
				if (!m_fUnreadOnly)
				{
					return Txt.Get("AcctStmtFilter_UnreadOnlyIgnore");
				}
				else
				{
					return Txt.Get("AcctStmtFilter_UnreadOnly");
				}
			}
		}

		// Multi filter check

		public bool CompletePeriod
		{
			get
			{
				// True when every criterion except the period and its dates is inactive.
				// IsNullFilter adds a test that the period is Null.
				return (
					m_nAmountFilter == AcctStmtFilterAmount.IgnoreAmount
					&& m_sSearch == null
					&& m_nFlagBits == 0
					&& m_vsCategories == null
					&& m_nTranCode == AcctStmtEntryTranCode._Undefined
					&& !m_fUnreadOnly);
			}
		}

		public bool IsNullFilter
		{
			get
			{
				return (
					m_nPeriod == AcctStmtFilterPeriod.Null
					&& m_nAmountFilter == AcctStmtFilterAmount.IgnoreAmount
					&& m_sSearch == null
					&& m_nFlagBits == 0
					&& m_vsCategories == null
					&& m_nTranCode == AcctStmtEntryTranCode._Undefined
					&& !m_fUnreadOnly);
			}
		}

		// Apply filter

		public bool PassesFilter(AcctStmtEntry aEntry)
		{
			/*
			------------------------------------------------------------------------------
			Check if the specified bank statement entry passes the filter.
			------------------------------------------------------------------------------
			*/

			// Period filter
			if (m_nPeriod != AcctStmtFilterPeriod.Null)
			{
				// MinDate and MaxDate here are the getters' values from the period converter, not
				// the stored fields.
				DateTime tEntryDate = aEntry.Date;
				DateTime tMinDate = this.MinDate;
				DateTime tMaxDate = this.MaxDate;

				// Both bounds are inclusive: an entry dated exactly at tMinDate or tMaxDate
				// passes.
				if (tMinDate != DateTime.MinValue && tEntryDate < tMinDate)
				{
					return false;
				}

				if (tMaxDate != DateTime.MinValue && tEntryDate > tMaxDate)
				{
					return false;
				}
			}

			// Amount filter
			if (m_nAmountFilter != AcctStmtFilterAmount.IgnoreAmount)
			{
				// A debit entry needs the IncludeDebit bit in m_nAmountFilter, and a credit entry
				// the IncludeCredit bit. The amount must then be at least m_nMinAmount and, unless
				// m_nMaxAmount is zero, at most m_nMaxAmount. For example, with min 10 and max 0,
				// 5 fails and 500 passes.
				bool fEntryDebit = aEntry.Debit;
				decimal fEntryAmount = aEntry.Amount;

				if (fEntryDebit)
				{
					if ((m_nAmountFilter & AcctStmtFilterAmount.IncludeDebit) != 0)
					{
						if (fEntryAmount < m_nMinAmount
								|| (m_nMaxAmount != 0.0M && fEntryAmount > m_nMaxAmount))
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					if ((m_nAmountFilter & AcctStmtFilterAmount.IncludeCredit) != 0)
					{
						if (fEntryAmount < m_nMinAmount
								|| (m_nMaxAmount != 0.0M && fEntryAmount > m_nMaxAmount))
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
			}

			// An entry passes if its text matches the lower-cased search, or if its Amount equals
			// m_nSearchAmount, the non-negative amount parsed from the search text.
			if (m_sSearch != null)
			{
				// Search filter
				if (!aEntry.MatchSearchText(m_sSearch.ToLowerInvariant()))
				{
					// Specified an amount?
					if (aEntry.Amount != m_nSearchAmount)
					{
						// No; no further options available
						return false;
					}
				}
			}

			// Flag filter
			if (m_nFlagBits != 0 && ((1 << (int) aEntry.Flag) & m_nFlagBits) == 0)
			{
				// Reached when bit n for the entry's flag value n is clear in m_nFlagBits.
				return false;
			}

			// User category filter
			if (m_vsCategories != null)
			{
				string sEntryCategory = aEntry.UserCategory;

				// Array.IndexOf looks for an exact string match. Sub-categories pass only when
				// they are listed themselves, as SetCategoryBranch arranges.
				if (Array.IndexOf(m_vsCategories, sEntryCategory) < 0)
				{
					return false;
				}
			}

			// Transaction type filter
			if (m_nTranCode != AcctStmtEntryTranCode._Undefined && aEntry.TransactionCode != m_nTranCode)
			{
				return false;
			}

			// Unread filter
			if (m_fUnreadOnly && aEntry.ReadStatus)
			{
				// With UnreadOnly set, only entries whose ReadStatus is false get through.
				return false;
			}

			// This entry passed all filters
			return true;
		}

		// Overridables

		////////////////////////////////////////////////////////////////////////
		// Interface: ModelObject

		public override string Caption
		{
			get
			{
				return this.FilterName;
			}
		}

		public override string ListPrimaryText
		{
			get
			{
				return this.FilterName;
			}
		}

		public override string ListSecondaryText
		{
			get
			{
				// PeriodText is null only for a period value outside its switch. In that case the
				// amount text is tried next, then the flag text.
				return (this.PeriodText ?? this.AmountText ?? this.FlagText);
			}
		}

		////////////////////////////////////////////////////////////////////////
		// Object

		public override int CompareTo(object aObject)
		{
			// Throws InvalidCastException when aObject is not an AcctStmtFilter. Names compare
			// case-insensitively, and the base comparison breaks ties.
			AcctStmtFilter aOtherFilter = (AcctStmtFilter) aObject;

			// Compare by filter name
			int nCompare = String.Compare(m_sFilterName, aOtherFilter.FilterName, StringComparison.OrdinalIgnoreCase);

			if (nCompare == 0)
			{
				// Names equal; compare by base class
				nCompare = base.CompareTo(aObject);
			}

			return nCompare;
		}

		public override bool Equals(object aObject)
		{
			AcctStmtFilter aOtherFilter = aObject as AcctStmtFilter;

			if (aOtherFilter == null)
			{
				return false;
			}

			// Compares through the getters, so amounts hidden by IgnoreAmount and the
			// period-derived dates are compared as reported, not as stored. Categories are
			// compared element by element.
			return (
				this.FilterName == aOtherFilter.FilterName
				&& this.Period == aOtherFilter.Period
				&& this.MinDate == aOtherFilter.MinDate
				&& this.MaxDate == aOtherFilter.MaxDate
				&& this.AmountFilter == aOtherFilter.AmountFilter
				&& this.MinAmount == aOtherFilter.MinAmount
				&& this.MaxAmount == aOtherFilter.MaxAmount
				&& this.Search == aOtherFilter.Search
				&& this.FlagBits == aOtherFilter.FlagBits
				&& this._EqualCategories(aOtherFilter.m_vsCategories)
				&& m_nTranCode == aOtherFilter.m_nTranCode
				&& this.UnreadOnly == aOtherFilter.UnreadOnly);
		}

		public override int GetHashCode()
		{
			// Null strings hash to zero instead of throwing.
			int __GetHashCode(string s)
			{
				if (s == null)
				{
					return 0;
				}
				else
				{
					return s.GetHashCode();
				}
			}

			// Categories are left out of the hash. Filters that are equal still get equal hashes,
			// because the hash uses the same property values that Equals compares.
			return (__GetHashCode(this.FilterName) ^ (int) m_nPeriod
				^ this.MinDate.GetHashCode() ^ this.MaxDate.GetHashCode()
				^ (int) m_nAmountFilter
				^ this.MinAmount.GetHashCode() ^ this.MaxAmount.GetHashCode()
				^ __GetHashCode(m_sSearch) ^ m_nFlagBits
				^ (int) m_nTranCode ^ (m_fUnreadOnly ? 1 : 0));
		}

		// Privates

		private void _UpdateSearchAmount()
		{
			/*
			------------------------------------------------------------------------------
			The search text was just modified. Parse for a decimal amount that will
			be used as an additional search condition.
			------------------------------------------------------------------------------
			*/

			m_nSearchAmount = ModelAmount.ParseAmount(m_sSearch);

			// Make positive
			if (m_nSearchAmount != decimal.MinValue && m_nSearchAmount < 0.0M)
			{
				// Negative parsed amounts are flipped, so search text that parses to -25 and text
				// that parses to 25 both give 25.
				m_nSearchAmount = -m_nSearchAmount;
			}
		}

		/// <summary>
		/// The structural comparer treats two nulls as equal and compares arrays element by element
		/// in order, so the same categories in a different order count as different.
		/// </summary>
		private bool _EqualCategories(string[] vsOtherCategories)
		{
			/*
			------------------------------------------------------------------------------
			Check if two categories arrays are equal.
			------------------------------------------------------------------------------
			*/

			return StructuralComparisons.StructuralEqualityComparer.Equals(m_vsCategories, vsOtherCategories);
		}

		/// <summary>
		/// Example: with model categories A, A1, A2, B in that order, the filter A, A1, A2 is a
		/// complete branch. The filter A, A1 is not, because A2 follows it and also belongs to A.
		/// </summary>
		private bool _IsCompleteBranch()
		{
			/*
			------------------------------------------------------------------------------
			Check if all categories in the array represent a complete branch,
			with the first element representing the parent.
			------------------------------------------------------------------------------
			*/

			if (m_vsCategories == null)
			{
				return false;
			}

			if (m_vsCategories.Length == 0)
			{
				return false;
			}

			Model aModel = this.Model;
			CategoryList aCategories = aModel.Categories.GetCategories(PseudoCategories.None, null, false);

			// We use the first array element as the parent category
			string sParentCategory = m_vsCategories[0];

			int iParentPos = aCategories.FindCategory(sParentCategory);
			
			if (iParentPos < 0)
			{
				return false;
			}

			// The filter's children must occupy exactly the next Length minus one positions after
			// the parent in the model's list.
			int iPositionAfterArray = iParentPos + m_vsCategories.Length;

			if (iPositionAfterArray > aCategories.Count)
			{
				return false;
			}

			// Check if all subsequent elements are children of the parent category
			for (int i1 = 1; i1 < m_vsCategories.Length; ++i1)
			{
				string sArrayCategory = m_vsCategories[i1];

				if (!Category.BelongsTo(sParentCategory, sArrayCategory))
				{
					return false;
				}

				// Compare the array element with the corresponding element in the category arry
				if (Category.CompareFullNames(aCategories[iParentPos + i1].FullName, sArrayCategory) != 0)
				{
					return false;
				}
			}

			// Check if there is another element after the filtered array that is also a child
			if (iPositionAfterArray < aCategories.Count)
			{
				// Another child of the parent right after that range means the filter covers only
				// part of the branch.
				if (Category.BelongsTo(sParentCategory, aCategories[iPositionAfterArray].FullName))
				{
					return false;
				}
			}

			return true;
		}
	}
}
