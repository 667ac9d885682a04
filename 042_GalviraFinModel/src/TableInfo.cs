/*
 * Describes the columns of a table and keeps each layout's per-column settings. TableInfo collects
 * the fixed column definitions, held as TableColumnInfo, along with the natural sort column, sort
 * order and scroll position. TableColumn pairs one definition with a TableLayout's mutable width,
 * visibility and display index. It marks that layout dirty when width or visibility changes and
 * hands display index changes to it. Column settings are saved and restored as a comma-separated
 * string through ToString and LoadInitString.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Galvira.FinModel
{
	public sealed class TableColumn
	{
		public TableColumn(TableLayout aTableLayout, TableColumnInfo aColumnInfo, AcctTypes nAcctTypes, int nDisplayIndex)
		{
			m_aParentTable = aTableLayout;
			m_aColumnInfo = aColumnInfo;
			m_sTag = aColumnInfo.Tag;
			m_nWidth = aColumnInfo.DefaultWidth;
			// The column starts visible only when nAcctTypes shares at least one flag with the
			// definition's default visibility account types.
			m_fVisible = ((nAcctTypes & aColumnInfo.DefaultVisibilityAcctTypes) != AcctTypes.None ? true : false);
			m_nDisplayIndex = nDisplayIndex;
		}


		public string Tag
		{
			get
			{
				return m_sTag;
			}
		}

		public TableColumnInfo ColumnInfo
		{
			get
			{
				return m_aColumnInfo;
			}
		}

		public string DisplayName
		{
			get
			{
				return m_aColumnInfo.DisplayName;
			}
		}

		public string HeaderText
		{
			get
			{
			return m_aColumnInfo.HeaderText;
			}
		}

		public string HeaderIconName
		{
			get
			{
				return m_aColumnInfo.HeaderIconName;
			}
		}

		public TableColumnDataType DataType
		{
			get
			{
				return m_aColumnInfo.DataType;
			}
		}

		public TableColumnDisplayStyle DisplayStyle
		{
			get
			{
				return m_aColumnInfo.DisplayStyle;
			}
		}

		public bool IsTextColumn
		{
			get
			{
				return (m_aColumnInfo.DataType == TableColumnDataType.Icon ? false : true);
			}
		}

		public int Width
		{
			get
			{
				// Icon columns cannot be resized: their width always reads as the default and the
				// setter ignores new values.
				if (m_aColumnInfo.InhibitResizeWidth)
				{
					return m_aColumnInfo.DefaultWidth;
				}

				return m_nWidth;
			}
			set
			{
				if (!m_aColumnInfo.InhibitResizeWidth && value != m_nWidth)
				{
					m_nWidth = value;
					m_aParentTable.SetDirty();
				}
			}
		}

		public bool Visible
		{
			get
			{
				return m_fVisible;
			}
			set
			{
				if (value != m_fVisible)
				{
					m_fVisible = value;
					m_aParentTable.SetDirty();
				}
			}
		}

		public int DisplayIndex
		{
			get
			{
				return m_nDisplayIndex;
			}
			set
			{
				if (value != m_nDisplayIndex)
				{
					// The column does not store the new index itself;
					// TableLayout.InternalMoveColumn carries out the move.
					m_aParentTable.InternalMoveColumn(this, value);
				}
			}
		}

		internal void SetDisplayIndex(int nDisplayIndex)
		{
			m_nDisplayIndex = nDisplayIndex;
		}

		internal void LoadInitString(string sInitString, int nDisplayIndex)
		{
			// Fields are read by position: tag, visibility, width, display index; missing trailing
			// fields keep their values and extra fields are ignored. Example: "Amount,0,95,2"
			// gives tag Amount, hidden, width 95 and index 2, overriding nDisplayIndex.
			m_nDisplayIndex = nDisplayIndex;
			char[] vSeparator = new char[] { SEPARATOR };
			string[] vInitString = sInitString.Split(vSeparator);
			int nInitCount = vInitString.Length;
			for (int i = 0; i < nInitCount; i++)
			{
				string sValue = vInitString[i];
				switch (i)
				{
					case 0:
						m_sTag = sValue;
						break;
					case 1:
						// Only the exact text "1" makes the column visible; any other value hides
						// it.
						m_fVisible = (sValue == "1" ? true : false);
						break;
					case 2:
						if (!m_aColumnInfo.InhibitResizeWidth)
						{
							// A non-numeric width becomes 0, because int.TryParse writes 0 to its
							// out argument on failure.
							int.TryParse(sValue, out m_nWidth);
						}
						break;
					case 3:
						int.TryParse(sValue, out m_nDisplayIndex);
						break;
				}
			}
		}

		internal static string GetInitStringTag(string sInitString)
		{
			string sTag = null;
			// The tag is returned only when a comma follows at least one character: "Date,1,80"
			// gives "Date", while "Date" or ",1,80" gives null.
			int nSeparatorPos = sInitString.IndexOf(SEPARATOR);
			if (nSeparatorPos > 0)
			{
				sTag = sInitString.Substring(0, nSeparatorPos);
			}

			return sTag;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(m_sTag);
			sb.Append(SEPARATOR);
			sb.Append(m_fVisible ? "1" : "0");
			sb.Append(SEPARATOR);
			sb.Append(m_nWidth);
			// A negative index is left out, producing three fields, so LoadInitString then keeps
			// the index passed to it.
			if (m_nDisplayIndex >= 0)
			{
				sb.Append(SEPARATOR);
				sb.Append(m_nDisplayIndex);
			}
			return sb.ToString();
		}


		private const char SEPARATOR = ',';

		private TableLayout m_aParentTable;
		private TableColumnInfo m_aColumnInfo;
		private string m_sTag;
		private int m_nWidth;
		private bool m_fVisible;
		private int m_nDisplayIndex;
	}

	public sealed class TableColumnInfo
	{
		internal TableColumnInfo(string sTag, int nDefaultWidth, TableColumnDataType nDataType, TableColumnDisplayStyle nDisplayStyle, AcctTypes nDefaultVisibility)
		{
			m_sTag = sTag;
			m_nDefaultWidth = nDefaultWidth;
			m_nDataType = nDataType;
			m_nDisplayStyle = nDisplayStyle;
			m_nDefaultVisibilityAcctTypes = nDefaultVisibility;
			m_sDisplayName = GetColumnDisplayName(sTag, out m_sHeaderText);
		}


		public static string GetColumnDisplayName(string sColumnTag, out string sHeaderText)
		{
			// Display names are shown in the name popup and context menu, these strings can be translated
			// Header text are shown in the table header and can also be translated but need to be shorter
			// If header text is defined, set sColumnTag to "DisplayName|HeaderText"
			string sDisplayName = Txt.TryGet(sColumnTag) ?? string.Empty;
			int nHeaderTextPos = sDisplayName.IndexOf(DISPLAY_HEADER_TEXT_SEPARATOR);
			if (nHeaderTextPos < 0)
			{
				sHeaderText = sDisplayName;
			}
			else
			{
				sHeaderText = sDisplayName.Substring(nHeaderTextPos + 1);
				sDisplayName = sDisplayName.Substring(0, nHeaderTextPos);
			}

			return sDisplayName;
		}


		/// <summary>
		/// The tag id
		/// </summary>
		public string Tag
		{
			get
			{
				return m_sTag;
			}
		}

		/// <summary>
		/// Display name for the heading and context menu
		/// </summary>
		public string DisplayName
		{
			get
			{
				return m_sDisplayName;
			}
		}

		/// <summary>
		/// Heading text in the table, this is show in the vertical heading if "HeaderIconName" is defined
		/// </summary>
		public string HeaderText
		{
			get
			{
				return m_sHeaderText;
			}
		}

		/// <summary>
		/// Icon for the column header
		/// </summary>
		public string HeaderIconName
		{
			get
			{
				// Only CategoryIcon and FlagIcon have a header icon; every other tag gives null.
				switch (m_sTag)
				{
					case "CategoryIcon":
						return "ToolCategory";
					case "FlagIcon":
						return "ToolFlag";
				}

				return null;
			}
		}

		public int DefaultWidth
		{
			get
			{
				return m_nDefaultWidth;
			}
		}

		public bool InhibitResizeWidth
		{
			get
			{
				// Resizing is locked for exactly the Icon data type, which also makes
				// TableColumn.IsTextColumn false.
				return (m_nDataType == TableColumnDataType.Icon ? true : false);
			}
		}

		public AcctTypes DefaultVisibilityAcctTypes
		{
			get
			{
				return m_nDefaultVisibilityAcctTypes;
			}
		}

		public TableColumnDataType DataType
		{
			get
			{
				return m_nDataType;
			}
		}

		public TableColumnDisplayStyle DisplayStyle
		{
			get
			{
				return m_nDisplayStyle;
			}
		}


		/// <summary>
		/// Get icon text
		/// </summary>
		/// <param name="aObject"></param>
		/// <param name="aValue"></param>
		public string GetIconText(ModelObject aObject, object aValue)
		{
			string sIconText = null;
			// The cast applied to aValue depends on the tag, so callers must pass the value type
			// that column holds; a null value or an unlisted tag yields an empty string.
			if (aValue != null)
			{
				switch (m_sTag)
				{
					case "Chevron":
						sIconText = ModelChevronConverter.GetStateText((ModelChevronType)aValue);
						break;
					case "SplitIcon":
						sIconText = AcctStmtEntrySplitConverter.GetDescription((AcctStmtEntrySplit)aValue);
						break;
					case "FlagIcon":
						sIconText = AcctStmtEntryFlagConverter.GetDescription(aObject.Model, (AcctStmtEntryFlag)aValue);
						break;
					case "CategoryIcon":
						{
							CategoryIcon tCategoryIcon = CategoryIcons.FindIcon((string)aValue);
							// An unknown category name falls back to the raw name stored in the
							// cell.
							sIconText = (tCategoryIcon != null ? tCategoryIcon.CategoryName : (string)aValue);
						}
						break;
					case "Icon":
						// Specialized cell renders implement their own tool text
						sIconText = (string)aObject.GetTableValue("IconText");
						break;
				}
			}
			return sIconText ?? string.Empty;
		}

		private const char DISPLAY_HEADER_TEXT_SEPARATOR = '|';

		private string m_sTag;
		private string m_sDisplayName;
		private string m_sHeaderText;
		private int m_nDefaultWidth;
		private TableColumnDataType m_nDataType;
		private TableColumnDisplayStyle m_nDisplayStyle;
		private AcctTypes m_nDefaultVisibilityAcctTypes;
	}

	/// <summary>
	/// Callers see a read-only list; columns are added only through Add, which writes to the
	/// protected Items list behind the collection.
	/// </summary>
	public class TableInfo : ReadOnlyCollection<TableColumnInfo>
	{
		public TableInfo(string sNaturalSortColumn, TableSortOrder nNaturalSortOrder = TableSortOrder.Ascending, TableScrollPosition nNaturalScrollPosition = TableScrollPosition.Top) : base(new List<TableColumnInfo>())
		{
			m_sNaturalSortColumn = sNaturalSortColumn;
			m_nNaturalSortOrder = nNaturalSortOrder;
			m_nNaturalScrollPosition = nNaturalScrollPosition;
		}

		public string NaturalSortColumn
		{
			get
			{
				return m_sNaturalSortColumn;
			}
		}

		public TableSortOrder NaturalSortOrder
		{
			get
			{
				return m_nNaturalSortOrder;
			}
		}

		public TableScrollPosition NaturalScrollPosition
		{
			get
			{
				return m_nNaturalScrollPosition;
			}
		}

		public bool InhibitSorting
		{
			get
			{
				return m_fInhibitSorting;
			}
			set
			{
				m_fInhibitSorting = value;
			}
		}


		public void Add(string sTag, int nDefaultWidth, TableColumnDataType nType = TableColumnDataType.Text, TableColumnDisplayStyle nStyle = TableColumnDisplayStyle.Plain, AcctTypes nDefaultVisibilityAcctTypes = AcctTypes.None)
		{
			// A Plain style is replaced by a default alignment: Integer and Currency align right,
			// Icon, Date and Timestamp centre, other types stay Plain; an explicit style is kept.
			if (nStyle == TableColumnDisplayStyle.Plain)
			{
				switch (nType)
				{
					case TableColumnDataType.Integer:
					case TableColumnDataType.Currency:
						nStyle = TableColumnDisplayStyle.AlignRight;
						break;
					case TableColumnDataType.Icon:
					case TableColumnDataType.Date:
					case TableColumnDataType.Timestamp:
						nStyle = TableColumnDisplayStyle.AlignCenter;
						break;
				}
			}
			// The flag is read when each column is added, so it affects only columns added after
			// InhibitSorting is set.
			if (m_fInhibitSorting)
			{
				nStyle |= TableColumnDisplayStyle.InhibitSorting;
			}
			TableColumnInfo aTableColumnInfo = new TableColumnInfo(sTag, nDefaultWidth, nType, nStyle, nDefaultVisibilityAcctTypes);
			this.Items.Add(aTableColumnInfo);
		}

		private string m_sNaturalSortColumn;
		private TableSortOrder m_nNaturalSortOrder;
		private TableScrollPosition m_nNaturalScrollPosition;
		private bool m_fInhibitSorting;
	}
}
