/*
 * Provides the shared behaviour of views that list model objects in a virtual-mode DataGridView:
 * column setup, data access, keeping focus, selection and scroll position, sorting, context menus,
 * CSV export, status totals and printing. A subclass calls GridInitialize to create the controls.
 * On activation, OnGridActivate supplies an IModelObjectView whose TableLayout becomes the grid
 * columns. OnRefillGrid supplies the ModelObject array held in m_vGridData, and row i of the grid
 * always shows element i of that array, with cell values pulled on demand. On deactivation, focus,
 * selection and top row are saved by OID into a NameValueCollection, and the next activation
 * restores them from it. A nesting counter around GridBeginUpdate and GridEndUpdate holds back
 * selection-change handling until the outermost update ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Interop;

using Galvira.AppBase;
using Galvira.Util;
using Galvira.Printing;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.Windows.Forms;

namespace Galvira.Banking
{
/// <summary>
/// Base class for all form views based on a DataGridView control.
/// </summary>
internal abstract class ViewGridBase : ViewBase
{
	/// Parameter name for top-most visible Object ID name=value pair (Integer as string).
	/// Not usable for ModelObjectView TableLayouts that do not include OID.
	internal const string PARAMNAME_TOPOID = "TopOID";

	/// Parameter name for selected OIDs name=value pair (Integer list as string, comma-separated).
	/// Not usable for ModelObjectView TableLayouts that do not include OID.
	internal const string PARAMNAME_SELECTEDOIDS = "SelectedOIDs";

	/// Parameter name for focused (current selected) Object ID name=value pair (Integer as string).
	/// Not usable for ModelObjectView TableLayouts that do not include OID.
	internal const string PARAMNAME_FOCUSEDOID = "FocusedOID";

	/// Parameter name for column with the current Object ID name=value pair (String).
	/// Only used when PARAMNAME_FOCUSEDOID is present.
	internal const string PARAMNAME_FOCUSEDCOLUMN = "FocusedColumn";

#region Fields

	/// <summary>
	/// Created by GridInitialize; activation, focus selection and most grid helpers use it without
	/// a null check, so GridInitialize has to run first.
	/// </summary>
	private DataGridView m_aGridView;
	/// <summary>
	/// Created only when GridInitialize gets a status column tag; null otherwise, and that null is
	/// what skips the status layout and the totals.
	/// </summary>
	private StatusStrip m_aStatusStrip;
	/// <summary>
	/// Tag of the column whose decimal values _UpdateStatusStrip sums over the selected rows.
	/// </summary>
	private string m_sStatusValueColumnTag;
	private ToolStripStatusLabel m_aCountStatusLabel;
	private ToolStripStatusLabel m_aTotalStatusLabel;
	/// <summary>
	/// Set only by ContextMenuAddPaymentsMenu; while null, the menu Opening handler leaves it out.
	/// </summary>
	private PaymentsMenu m_aPaymentsMenu;
	private ToolStripMenuItem m_aCategorySelectionMenuItem;
	/// <summary>
	/// Drop-down of the category menu item, refilled for the current selection every time it opens.
	/// </summary>
	private CategoryPopup m_aCategoryPopup;
	/// <summary>
	/// Created with its sibling by _AddExportMenuItem; both are enabled or disabled together from
	/// the selection count.
	/// </summary>
	private ToolStripMenuItem m_aExportCsvMenuItem;
	private ToolStripMenuItem m_aExportAllCsvMenuItem;
	private ToolStripMenuItem m_aColumnSelectMenuItem;
	private ToolStripMenuItem m_aColumnResetMenuItem;
	/// <summary>
	/// Created on the first export and then reused, so later exports start from the state the
	/// dialog kept.
	/// </summary>
	private SaveFileDialog m_aExportCsvFileDialog;
	/// <summary>
	/// The column definitions taken from the model object view on activation; grid column Tags
	/// point back into it.
	/// </summary>
	private TableLayout m_aTableLayout;
	private IModelObjectView m_aModelObjectView;
	/// <summary>
	/// Row data for the virtual grid: grid row index i maps to m_vGridData[i], so every row lookup
	/// and OID lookup depends on this array and the grid RowCount staying in step.
	/// </summary>
	private ModelObject[] m_vGridData;
	/// <summary>
	/// Nesting depth of GridBeginUpdate calls; selection notifications are deferred while it is
	/// above zero.
	/// </summary>
	private int m_nBeginUpdateCount;
	/// <summary>
	/// Records that the selection changed during an update, so GridEndUpdate can report it once the
	/// outermost update ends.
	/// </summary>
	private bool m_fSelectionChanged;

#endregion Fields


#region Inits

	/// <summary>
	/// </summary>
	protected ViewGridBase(MainForm aMainForm, ViewID nViewID, bool fViewAcct) : base(aMainForm, nViewID, fViewAcct)
	{
	}

	/// <summary>
	/// </summary>
	protected override void OnLayout(int nViewWidth, int nViewHeight)
	{
		// Leaves a 24 px margin on each side and 24 px above plus 16 px below, e.g. an 800 x 600
		// view gives a 752 x 560 area for the grid and status strip.
		int w = nViewWidth - 48;
		int h = nViewHeight - 24 - 16;
		GridSetBounds(24, 24, w, h);
	}

	/// <summary>
	/// </summary>
	protected override void OnSelectDefaultControl()
	{
		// Puts keyboard focus on the grid as the view's default control.
		m_aGridView.Select();
	}

#endregion Inits


#region Grid Activation and Scrolling

	/// <summary>
	/// Provides the model object view that supplies layout and data of the grid.
	/// </summary>
	protected abstract IModelObjectView OnGridActivate();

	/// <summary>
	/// Releases the grid data and layout.
	/// </summary>
	protected abstract void OnGridDeactivate();

	/// <summary>
	/// Returns the objects to be shown in the grid.
	/// </summary>
	protected abstract ModelObject[] OnRefillGrid();

	/// <summary>
	/// </summary>
	protected sealed override void OnActivateView(NameValueCollection vViewParameters)
	{
		// Init grid layout and data
		m_aModelObjectView = OnGridActivate();
		// The layout has to be taken before _BuildGridFromTableLayout runs, because that method
		// builds one column for each entry in it.
		m_aTableLayout = m_aModelObjectView.TableLayout;
		// Outer update bracket covering the build, refill and state restore below; selection
		// changes made during the restore are reported once, at GridEndUpdate at the end of this
		// method.
		GridBeginUpdate();
		_BuildGridFromTableLayout();

		// Restore state (focus and scrolling)
		string sFocusedOID = vViewParameters.Get(PARAMNAME_FOCUSEDOID);
		// A saved focus is used only when both the OID and the column name are present; otherwise
		// a bottom-scrolled view puts the current row on the last row, e.g. row 9 of 10.
		string sFocusedColumn = vViewParameters.Get(PARAMNAME_FOCUSEDCOLUMN);
		if (sFocusedOID != null && sFocusedColumn != null)
		{
			GridSetCurrentCell(Model.ParseInt(sFocusedOID), sFocusedColumn);
		}
		else if (m_aModelObjectView.DefaultScrollPosition == TableScrollPosition.Bottom)
		{
			// With no rows there is nothing to focus, so the step is skipped.
			int nRowCount = m_aGridView.RowCount;
			if (nRowCount > 0)
			{
				GridSetCurrentRow(nRowCount - 1);
			}
		}

		// GetValues returns every value stored under the name. Each value is a comma-separated OID
		// list; for example "3,7," splits into "3", "7" and "", and the empty piece is skipped.
		string[] saSelectedOIDs = vViewParameters.GetValues(PARAMNAME_SELECTEDOIDS);
		if (saSelectedOIDs != null)
		{
			m_aGridView.ClearSelection();
			foreach (string sOIDList in saSelectedOIDs)
			{
				if (sOIDList != null)
				{
					string[] saOIDs = sOIDList.Split(',');
					foreach (string sOID in saOIDs)
					{
						if (sOID != "")
						{
							// OIDs whose objects are gone give no row and are ignored; int.Parse
							// throws on text that is not a number.
							DataGridViewRow aRow = GridFindRow(int.Parse(sOID));
							if (aRow != null)
							{
								aRow.Selected = true;
							}
						}
					}
				}
			}
		}

		// The top row is restored last, so the scroll position saved here overrides any scrolling
		// caused by setting the current cell above.
		string sTopOID = vViewParameters.Get(PARAMNAME_TOPOID);
		if (sTopOID != null)
		{
			GridSetTopOID(Model.ParseInt(sTopOID));
		}

		// Closes the bracket opened at 117, which fires a postponed OnSelectionChanged if the
		// selection changed during the restore.
		GridEndUpdate();
	}

	/// <summary>
	/// </summary>
	protected sealed override void OnDeactivateView(NameValueCollection vParameters)
	{
		// Release grid data and layout
		OnGridDeactivate();

		// Cancel edit because it shouldn't influence selection below
		if (m_aGridView.IsCurrentCellInEditMode)
		{
			// An open edit is cancelled first so that it cannot affect the selection and current
			// cell read below.
			m_aGridView.CancelEdit();
		}
		// The selection is read from m_vGridData, which this class still holds after
		// OnGridDeactivate. OnActivateView parses the saved value as comma-separated integers, so
		// the list's ToString has to produce that form.
		ModelObjectList vSelection = GridGetSelection();
		if (vSelection != null)
		{
			if (vSelection.Count > 0)
			{
				vParameters.Set(PARAMNAME_SELECTEDOIDS, vSelection.ToString());
			}
		}

		// An OID of -1 means there is no current cell, and then neither focus parameter is
		// written.
		int nFocusedOID = -1;
		string sFocusedColumn = null;
		GridGetCurrentCell(out nFocusedOID, out sFocusedColumn);
		if (nFocusedOID != -1)
		{
			vParameters.Set(PARAMNAME_FOCUSEDOID, nFocusedOID.ToString());
			vParameters.Set(PARAMNAME_FOCUSEDCOLUMN, sFocusedColumn);
		}

		// GridGetTopOID returns -1 for an empty grid, and then no top parameter is saved.
		int nTopOID = GridGetTopOID();
		if (nTopOID != -1)
		{
			vParameters.Set(PARAMNAME_TOPOID, nTopOID.ToString());
		}

		// Rows are dropped only after all state has been captured; the columns stay until the next
		// activation rebuilds them.
		m_aGridView.Rows.Clear();
	}

#endregion


#region ViewGridBase Methods

	/// <summary>
	/// </summary>
	protected override void OnRefreshView()
	{
		// Refresh display
		GridBeginUpdate();
		// Focus, selection and top row must be read before GridRefresh, because the refresh clears
		// all rows and with them the grid's selection and current cell.
		int nCurrentOID = -1;
		string sCurrentColumnName = null;
		int nCount = m_vGridData != null ? m_vGridData.Length : 0;

		// Get selection and focus info (must be before refresh!)
		ModelObjectList vSelection = GridGetSelection();
		GridGetCurrentCell(out nCurrentOID, out sCurrentColumnName);
		int nTopOID = GridGetTopOID();
		// Replaces m_vGridData, so nNewCount below compares the new object count with the old one.
		GridRefresh();
		int nNewCount = m_vGridData != null ? m_vGridData.Length : 0;

		// More objects than before counts as an addition: the saved state is dropped, and focus
		// goes to the first row, or to the last row for bottom-scrolled views, e.g. 20 to 21 rows
		// with Bottom focuses row 20.
		if (nNewCount > nCount)
		{
			// Added item(s)
			int nIndex = 0;
			if (m_aModelObjectView.DefaultScrollPosition == TableScrollPosition.Bottom)
			{
				nIndex = nNewCount - 1;
			}
			// GridSetCurrentRow also clamps the index to the existing rows.
			if (nIndex >= 0)
			{
				GridSetCurrentRow(nIndex);
			}
		}
		else
		{
			// Restore focus and selection
			GridSetCurrentCell(nCurrentOID, sCurrentColumnName);
			GridSetSelection(vSelection, false);
			GridSetTopOID(nTopOID);
		}

		// Ends the bracket, reporting at most one selection change for the whole refresh.
		GridEndUpdate();
	}

	/// <summary>
	/// </summary>
	public override string BadgeText
	{
		get
		{
			// Read from the model object view, so it has a value only once OnGridActivate has
			// supplied that view.
			return m_aModelObjectView.BadgeText;
		}
	}

	/// <summary>
	/// Initializes the DataGridView and related controls.
	/// </summary>
	/// <param name="nLinesPerRow">Number of text lines of varying multiple lines per row.</param>
	/// <param name="fMultiSelect">Whether to allow multiple rows to be selected.</param>
	/// <param name="sStatusValueColumnTag">Column tag for status strip summarizing.</param>
	protected void GridInitialize(int nLinesPerRow, bool fMultiSelect, string sStatusValueColumnTag)
	{
		// Grid View
		m_aGridView = new DataGridView();

		// Status
		if (sStatusValueColumnTag != null)
		{
			// Status controls exist only when a tag is given; every later status step checks
			// m_aStatusStrip for null.
			m_sStatusValueColumnTag = sStatusValueColumnTag;
			m_aStatusStrip = new StatusStrip();
			m_aCountStatusLabel = new ToolStripStatusLabel();
			m_aTotalStatusLabel = new ToolStripStatusLabel();
		}

		// Theme setup
		m_aGridView.AccessibleName = ViewDisplayName;
		// In virtual mode the cells store no values; GridView_CellValueNeeded supplies them from
		// m_vGridData on demand.
		m_aGridView.VirtualMode = true;
		m_aGridView.Font = Theme.FormFont;
		m_aGridView.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
		m_aGridView.BackgroundColor = MainForm.ShinyTheme.ShinyColorBackground;
		m_aGridView.GridColor = MainForm.ShinyTheme.ShinyColorDivider;
		m_aGridView.BorderStyle = BorderStyle.None;
		m_aGridView.AllowUserToAddRows = false;
		m_aGridView.AllowUserToDeleteRows = false;
		m_aGridView.AllowUserToOrderColumns = true;
		m_aGridView.AllowUserToResizeRows = false;
		m_aGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
		m_aGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
		m_aGridView.CellBorderStyle = DataGridViewCellBorderStyle.None;
		m_aGridView.RowHeadersVisible = false;
		// Whole-row selection is what lets SelectedRows drive GridGetSelection, the status totals
		// and export.
		m_aGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		m_aGridView.MultiSelect = fMultiSelect;
		// Cells use the grid's own colours so the rows blend into the themed background.
		m_aGridView.DefaultCellStyle.BackColor = m_aGridView.BackgroundColor;
		m_aGridView.DefaultCellStyle.ForeColor = m_aGridView.ForeColor;
		m_aGridView.DefaultCellStyle.SelectionBackColor = MainForm.ShinyTheme.ShinyColorBranding;
		m_aGridView.DefaultCellStyle.SelectionForeColor = MainForm.ShinyTheme.ShinyColorBrandingText;
		m_aGridView.DefaultCellStyle.Alignment = DataGridViewContentAlignment.TopLeft;
		// Text wraps only when a row is meant to hold more than one line.
		m_aGridView.DefaultCellStyle.WrapMode = nLinesPerRow > 1 ? DataGridViewTriState.True : DataGridViewTriState.False;

		m_aGridView.AlternatingRowsDefaultCellStyle.BackColor = MainForm.ShinyTheme.ShinyColorAlternateRow;

		// Row height
		int nFontHeight = m_aGridView.Font.Height;
		int nIconHeight = SystemInformation.SmallIconSize.Height;
		// Example: a 15 px font with 2 lines gives max(16, 30) + 4 = 34 px; with 1 line it gives
		// max(16, 15) + 4 = 20 px, so icons always fit.
		m_aGridView.RowTemplate.Height = Math.Max(nIconHeight, nFontHeight * nLinesPerRow) + 4;

		// Column header style
		m_aGridView.EnableHeadersVisualStyles = true;
		m_aGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
		m_aGridView.ColumnHeadersDefaultCellStyle.BackColor = m_aGridView.BackgroundColor;
		m_aGridView.ColumnHeadersDefaultCellStyle.ForeColor = m_aGridView.ForeColor;

		// Context menu setup
		m_aGridView.ContextMenuStrip = new ContextMenuStrip();
		// The Opening handler can cancel the menu and enables the items to match the current
		// selection.
		m_aGridView.ContextMenuStrip.Opening += ContextMenuStrip_Opening;

		// Parenting
		m_aGridView.Parent = this;

		// Status strip
		if (m_aStatusStrip != null)
		{
			m_aStatusStrip.GripStyle = ToolStripGripStyle.Hidden;
			m_aStatusStrip.SizingGrip = false;
			m_aStatusStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
			m_aStatusStrip.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
			m_aStatusStrip.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			m_aStatusStrip.Font = Theme.LabelFont;
			m_aStatusStrip.Padding = new Padding(0);
			m_aStatusStrip.Margin = new Padding(0);
			m_aStatusStrip.AutoSize = false;
			m_aStatusStrip.Dock = DockStyle.None;

			m_aCountStatusLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aCountStatusLabel.BorderSides = ToolStripStatusLabelBorderSides.None;
			m_aCountStatusLabel.Alignment = ToolStripItemAlignment.Right;
			m_aCountStatusLabel.Margin = new Padding(4, 0, 0, 0);
			m_aCountStatusLabel.Padding = new Padding(0);
			m_aCountStatusLabel.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
			m_aCountStatusLabel.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			m_aCountStatusLabel.Font = Theme.LabelFont;

			m_aTotalStatusLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aTotalStatusLabel.BorderSides = ToolStripStatusLabelBorderSides.None;
			m_aTotalStatusLabel.Alignment = ToolStripItemAlignment.Right;
			m_aTotalStatusLabel.Margin = new Padding(4, 0, 0, 0);
			m_aTotalStatusLabel.Padding = new Padding(0);
			m_aTotalStatusLabel.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
			m_aTotalStatusLabel.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
			m_aTotalStatusLabel.Font = Theme.LabelFont;

			// The total label is added before the count label; both are right-aligned.
			m_aStatusStrip.Items.Add(m_aTotalStatusLabel);
			m_aStatusStrip.Items.Add(m_aCountStatusLabel);
			m_aStatusStrip.Parent = this;
		}

		// Event handlers
		m_aGridView.DataError += GridView_DataError;
		m_aGridView.KeyDown += GridView_KeyDown;
		m_aGridView.KeyPress += GridView_KeyPress;
		m_aGridView.CellMouseDown += GridView_CellMouseDown;
		m_aGridView.CellClick += GridView_CellClick;
		m_aGridView.CellDoubleClick += GridView_CellDoubleClick;
		m_aGridView.ColumnDisplayIndexChanged += GridView_ColumnDisplayIndexChanged;
		m_aGridView.ColumnWidthChanged += GridView_ColumnWidthChanged;
		m_aGridView.SelectionChanged += GridView_SelectionChanged;
		m_aGridView.ColumnHeaderMouseClick += GridView_ColumnHeaderMouseClick;
		// CellValueNeeded is the only path by which data reaches the cells in virtual mode.
		m_aGridView.CellValueNeeded += GridView_CellValueNeeded;
		m_aGridView.CellToolTipTextNeeded += GridView_CellToolTipTextNeeded;
		m_aGridView.CellFormatting += GridView_CellFormatting;
	}

	/// <summary>
	/// </summary>
	protected void GridSetBounds(int x, int y, int w, int h)
	{
		// The status strip takes StatusBarFont.Height + 3 from the bottom, e.g. h = 560 with a 13
		// px font gives a 544 px grid and a 16 px strip starting at y + 544.
		int nGridHeight = h;
		int nStatusHeight = 0;
		if (m_aStatusStrip != null)
		{
			nStatusHeight = Theme.StatusBarFont.Height + 3;
			nGridHeight -= nStatusHeight;
		}

		if (m_aGridView != null)
		{
			m_aGridView.Bounds = new System.Drawing.Rectangle(x, y, w, nGridHeight);
		}

		if (m_aStatusStrip != null)
		{
			m_aStatusStrip.Bounds = new System.Drawing.Rectangle(x, y + nGridHeight, w, nStatusHeight);
		}

		// Only the first visible column flagged ExpandGridColumn is stretched to take the
		// remaining width; the break stops after it. The cast relies on every column Tag being a
		// TableColumn, as _CreateGridColumn sets.
		foreach (DataGridViewColumn aColumn in _GetVisibleColumns())
		{
			TableColumn tc = (TableColumn)aColumn.Tag;
			if ((tc.DisplayStyle & TableColumnDisplayStyle.ExpandGridColumn) != 0)
			{
				GridAutoResizeColumn(aColumn);
				break;
			}
		}
	}

	/// <summary>
	/// </summary>
	protected void GridScrollToRow(DataGridViewRow aDataGridViewRow)
	{
		if (aDataGridViewRow == null)
		{
			return;
		}

		// Scrolls only when the row is outside the displayed range, so a visible row does not
		// move.
		int nRowIndex = aDataGridViewRow.Index;
		int nTopRowIndex = m_aGridView.FirstDisplayedScrollingRowIndex;
		int nDisplayedRowCount = m_aGridView.DisplayedRowCount(false);
		int nBottomRowIndex = nTopRowIndex + nDisplayedRowCount;

		// A row above the view becomes the top row.
		if (nRowIndex < nTopRowIndex)
		{
			m_aGridView.FirstDisplayedScrollingRowIndex = nRowIndex;
			return;
		}

		// A row below the view is brought in as the last displayed row, e.g. 10 rows shown from
		// index 5 and target 20 gives a first row of 20 - 10 + 1 = 11; Math.Max keeps it from
		// going negative.
		if (nRowIndex > nBottomRowIndex)
		{
			m_aGridView.FirstDisplayedScrollingRowIndex = Math.Max(0, nRowIndex - nDisplayedRowCount + 1);
		}
	}

#endregion


#region Grid Control Interface

	/// <summary>
	/// </summary>
	internal void GridBeginUpdate()
	{
		// Calls nest; each one has to be paired with GridEndUpdate, or deferred selection
		// notifications never fire.
		m_aGridView.SuspendLayout();
		m_nBeginUpdateCount++;
	}

	/// <summary>
	/// </summary>
	internal void GridEndUpdate()
	{
		// Only the outermost end runs the postponed OnSelectionChanged, so a batch of selection
		// changes is reported once.
		if (--m_nBeginUpdateCount == 0)
		{
			if (m_fSelectionChanged)
			{
				// Postponed
				OnSelectionChanged();
			}
		}
		// Layout resumes at every level, matching the SuspendLayout of each GridBeginUpdate.
		m_aGridView.ResumeLayout();
	}

	/// <summary>
	/// </summary>
	internal DataGridViewElementStates GridGetRowState(int nRowIndex)
	{
		// Selection and display state of a row, read straight from the grid without touching its
		// cells.
		return m_aGridView.Rows.GetRowState(nRowIndex);
	}

	/// <summary>
	/// </summary>
	internal DataGridViewColumn GridGetColumn(int nColumnIndex)
	{
		DataGridViewColumnCollection aColumns = m_aGridView.Columns;
		// Out-of-range indices, such as -1 for the header row, return null instead of throwing.
		DataGridViewColumn aColumn = nColumnIndex >= 0 && nColumnIndex < aColumns.Count ? aColumns[nColumnIndex] : null;
		return aColumn;
	}

	/// <summary>
	/// </summary>
	internal void GridRefresh()
	{
		// The new data is set before RowCount so that CellValueNeeded, triggered as rows appear,
		// reads the new array. If OnRefillGrid returns null, the grid stays empty after Clear.
		m_vGridData = OnRefillGrid();
		m_aGridView.Rows.Clear();

		// Speedup: Setting RowCount AFTER assigning the Data is important!
		if (m_vGridData != null)
		{
			m_aGridView.RowCount = m_vGridData.Length;
		}

		// Update header sort glyphs
		foreach (DataGridViewColumn aColumn in m_aGridView.Columns)
		{
			DataGridViewColumnHeaderCell aHeaderCell = aColumn.HeaderCell;
			// Column names are the TableColumn tags, so the glyph follows the view's sort column;
			// with Unspecified order every glyph is cleared.
			if (aColumn.Name == m_aModelObjectView.SortColumn && m_aModelObjectView.SortOrder != TableSortOrder.Unspecified)
			{
				aHeaderCell.SortGlyphDirection = m_aModelObjectView.SortOrder == TableSortOrder.Ascending ? SortOrder.Ascending : SortOrder.Descending;
			}
			else
			{
				aHeaderCell.SortGlyphDirection = SortOrder.None;
			}
		}

		// Forces a repaint, so visible cells ask for their values again.
		m_aGridView.Invalidate();
	}

	/// <summary>
	/// </summary>
	internal ModelObject GridGetObject(int nRowIndex)
	{
		// Returns null for indices outside the data, e.g. header cells with index -1.
		if (nRowIndex >= 0 && nRowIndex < m_vGridData.Length)
		{
			return m_vGridData[nRowIndex];
		}
		return null;
	}

	/// <summary>
	/// </summary>
	internal DataGridViewRow GridFindRow(int nOID)
	{
		// Linear search by OID; the matching grid row has the same index because of the one-to-one
		// mapping with m_vGridData.
		if (m_vGridData != null)
		{
			int nCount = m_vGridData.Length;
			for (int i = 0; i < nCount; i++)
			{
				if (m_vGridData[i].OID == nOID)
				{
					return m_aGridView.Rows[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// </summary>
	internal int GridGetCurrentOID()
	{
		DataGridViewCell aCell = m_aGridView.CurrentCell;
		if (aCell != null)
		{
			// Returns -1 when there is no current cell.
			return _GetRowOID(aCell.OwningRow);
		}
		return -1;
	}

	/// <summary>
	/// </summary>
	internal DataGridViewColumn GridGetCurrentColumn()
	{
		DataGridViewCell aCell = m_aGridView.CurrentCell;
		if (aCell != null)
		{
			return aCell.OwningColumn;
		}
		return null;
	}

	/// <summary>
	/// </summary>
	internal void GridGetCurrentCell(out int nOID, out string sColumnName)
	{
		// Both outputs default to "none", -1 and null, when the grid has no current cell.
		nOID = -1;
		sColumnName = null;
		DataGridViewCell aCell = m_aGridView.CurrentCell;
		if (aCell != null)
		{
			nOID = _GetRowOID(aCell.OwningRow);
			sColumnName = aCell.OwningColumn.Name;
		}
	}

	/// <summary>
	/// </summary>
	internal void GridSetCurrentCell(int nOID, string sColumnName)
	{
		// An OID of -1 is the "no focus" value from GridGetCurrentCell, so there is nothing to
		// restore.
		if (nOID == -1)
		{
			return;
		}

		DataGridViewRow aRow = GridFindRow(nOID);
		if (aRow != null)
		{
			// Falls back to the first visible column when no column is named or the named column
			// is hidden.
			int nColumn = _GetFirstVisibleColumn();
			if (sColumnName != null)
			{
				DataGridViewColumn aColumn = m_aGridView.Columns[sColumnName];
				if (aColumn.Visible)
				{
					nColumn = aColumn.Index;
				}
			}

			// -1 means no column is visible, and then the current cell is left unchanged.
			if (nColumn >= 0)
			{
				m_aGridView.CurrentCell = aRow.Cells[nColumn];
			}
		}
	}

	/// <summary>
	/// </summary>
	internal void GridSetCurrentRow(int nRowIndex)
	{
		// Clamps the index: with 5 rows, 9 becomes 4 and -3 becomes 0; with no rows it ends at -1
		// and nothing is set.
		if (nRowIndex < 0)
		{
			nRowIndex = 0;
		}
		if (nRowIndex >= m_aGridView.RowCount)
		{
			nRowIndex = m_aGridView.RowCount - 1;
		}

		int nColumn = _GetFirstVisibleColumn();
		if (nRowIndex >= 0 && nColumn >= 0)
		{
			DataGridViewRow aRow = m_aGridView.Rows[nRowIndex];
			m_aGridView.CurrentCell = aRow.Cells[nColumn];
		}
	}

	/// <summary>
	/// </summary>
	internal void GridNextRow()
	{
		// Moves focus one row down in the same column; on the last row, or with no current cell,
		// nothing happens.
		DataGridViewCell aCell = m_aGridView.CurrentCell;
		if (aCell != null)
		{
			int nCurrentIndex = aCell.RowIndex;
			int nNextIndex = nCurrentIndex + 1;
			if (nNextIndex < m_aGridView.RowCount)
			{
				DataGridViewRow aRow = m_aGridView.Rows[nNextIndex];
				m_aGridView.CurrentCell = aRow.Cells[aCell.ColumnIndex];
			}
		}
	}

	/// <summary>
	/// </summary>
	internal ModelObjectList GridGetSelection()
	{
		// Objects come in ascending row order, because the indices are sorted, and not in the
		// order the user selected them.
		int[] naIndices = GridGetSelectedIndices();
		int nCount = naIndices.Length;
		ModelObjectList vSelection = new ModelObjectList(naIndices.Length);

		for (int i = 0; i < nCount; i++)
		{
			ModelObject aObject = m_vGridData[naIndices[i]];
			vSelection.Add(aObject);
		}
		return vSelection;
	}

	/// <summary>
	/// </summary>
	internal int[] GridGetSelectedIndices()
	{
		DataGridViewSelectedRowCollection vSelectedRows = m_aGridView.SelectedRows;
		int nCount = vSelectedRows.Count;
		int[] naSelectedIndices = new int[nCount];

		for (int i = 0; i < nCount; i++)
		{
			naSelectedIndices[i] = vSelectedRows[i].Index;
		}

		// SelectedRows is in no useful order, so the indices are sorted to give callers grid
		// order.
		Array.Sort(naSelectedIndices);
		return naSelectedIndices;
	}

	/// <summary>
	/// </summary>
	internal int GridGetSelectionCount()
	{
		DataGridViewSelectedRowCollection vSelectedRows = m_aGridView.SelectedRows;
		return vSelectedRows.Count;
	}

	/// <summary>
	/// </summary>
	internal ModelObject GridGetSingleSelection()
	{
		// Null unless exactly one row is selected.
		ModelObjectList vSelection = GridGetSelection();
		if (vSelection != null && vSelection.Count == 1)
		{
			return vSelection[0];
		}
		return null;
	}

	/// <summary>
	/// </summary>
	internal void GridSetSelection(ModelObjectList aSelection, bool fSetCurrentCell)
	{
		// The bracket makes the clear and reselect below count as a single selection change.
		GridBeginUpdate();

		// Selection may have been modified during refresh, so first clear, then restore selection before concluding
		m_aGridView.ClearSelection();
		if (aSelection != null)
		{
			foreach (ModelObject aObject in aSelection)
			{
				DataGridViewRow aRow = GridFindRow(aObject.OID);
				if (aRow != null)
				{
					aRow.Selected = true;
				}
			}
		}

		GridEndUpdate();

		// The current cell goes to the last object of the list, and only after the update has
		// ended.
		if (fSetCurrentCell && aSelection != null && aSelection.Count > 0)
		{
			GridSetCurrentCell(aSelection[aSelection.Count - 1].OID, null);
		}
	}

	/// <summary>
	/// </summary>
	internal void GridSetSelection(int nOID)
	{
		// Selects only the row of the given OID, which may select nothing if it is absent, then
		// focuses it in the first visible column.
		GridBeginUpdate();
		m_aGridView.ClearSelection();
		DataGridViewRow aRow = GridFindRow(nOID);
		if (aRow != null)
		{
			aRow.Selected = true;
		}
		GridEndUpdate();
		GridSetCurrentCell(nOID, null);
	}

	/// <summary>
	/// </summary>
	internal int GridGetTopOID()
	{
		// -1 when the grid has no displayed rows, giving the "no top row" OID.
		int nIndex = m_aGridView.FirstDisplayedScrollingRowIndex;
		if (nIndex < 0)
		{
			return -1;
		}
		return _GetRowOID(m_aGridView.Rows[nIndex]);
	}

	/// <summary>
	/// </summary>
	internal void GridSetTopOID(int nOID)
	{
		// An OID with no row leaves the scroll position unchanged.
		DataGridViewRow aRow = GridFindRow(nOID);
		if (aRow != null)
		{
			m_aGridView.FirstDisplayedScrollingRowIndex = aRow.Index;
		}
	}

	/// <summary>
	/// </summary>
	internal void GridAutoResizeColumn(DataGridViewColumn aColumn)
	{
		if (aColumn.Visible)
		{
			// The column takes the width left over by the other visible columns, e.g. 700 px
			// available, 600 px of columns and the column at 100 px gives 700 - 500 - 2 = 198; it
			// is applied only if above MinimumWidth.
			int nVisibleColumns = m_aGridView.Columns.GetColumnsWidth(DataGridViewElementStates.Visible);
			int nAllocWidth = m_aGridView.DisplayRectangle.Width;
			int nNewWidth = nAllocWidth - (nVisibleColumns - aColumn.Width) - 2; // 2 px extra cause horiz scroll bar is shown otherwise!?
			if (nNewWidth > aColumn.MinimumWidth)
			{
				aColumn.Width = nNewWidth;
			}
		}
	}

	/// <summary>
	/// </summary>
	internal System.Drawing.Rectangle GridGetCellBounds(ModelObject aObject, string sColumnTag, out Control aControl)
	{
		// Default if not found, etc : The complete view area
		System.Drawing.Rectangle tCellBounds = m_aGridView.ClientRectangle;
		// If the object or a visible column with that tag is not found, the whole client area is
		// returned. The grid is always reported as the control the rectangle belongs to.
		DataGridViewRow aRow = GridFindRow(aObject.OID);
		if (aRow != null)
		{
			DataGridViewColumn aColumn = m_aGridView.Columns[sColumnTag];
			if (aColumn != null && aColumn.Visible)
			{
				tCellBounds = m_aGridView.GetCellDisplayRectangle(aColumn.Index, aRow.Index, true);
			}
		}
		aControl = m_aGridView;
		return tCellBounds;
	}

	/// <summary>
	/// </summary>
	protected virtual string OnGetCellToolTipText(TableColumn aTableColumn, ModelObject aModelObject)
	{
		// Category columns show the object's automatic-category tooltip instead of the cell text.
		string sColumnTag = aTableColumn.Tag;

		// Show "detail" categorization, in case the column shows a summarization.
		if (sColumnTag == "CategoryIcon" || sColumnTag == "Category")
		{
			ICategorizableObject aCategorizableObject = aModelObject as ICategorizableObject;
			if (aCategorizableObject != null)
			{
				return aCategorizableObject.AutoCategoryToolTip;
			}
		}

		// Other columns show the formatted cell value, or no tooltip when the value is null.
		object aValue = aModelObject.GetTableValue(sColumnTag);
		if (aValue == null)
		{
			return null;
		}

		return aModelObject.FormatTableValue(aTableColumn.ColumnInfo, aValue);
	}

	/// <summary>
	/// </summary>
	protected virtual Image OnCellGetIcon(object aIconValue, Color tTintColor)
	{
		// The icon value is cast to PaymtIcon; subclasses whose icon columns hold other values
		// override this.
		return MainForm.GetPaymtImage((PaymtIcon)aIconValue, tTintColor);
	}

	/// <summary>
	/// </summary>
	protected virtual void OnCellFormatting(DataGridViewCellFormattingEventArgs e, TableColumn tc, ModelObject aModelObject, bool fSelected)
	{
		// Override this if necessary
	}

	/// <summary>
	/// </summary>
	protected virtual void OnSelectionChanged()
	{
		// Without a status strip the default reaction to a selection change does nothing.
		if (m_aStatusStrip != null)
		{
			_UpdateStatusStrip();
		}
	}

	/// <summary>
	/// </summary>
	protected virtual void OnClick(ModelObject aObject, string sColumnTag)
	{
		// Override this if necessary
	}

	/// <summary>
	/// </summary>
	protected virtual void OnDoubleClick(ModelObject aObject, string sColumnTag)
	{
		// Override this if necessary
	}

	/// <summary>
	/// </summary>
	protected virtual bool OnKeyDownEnter(ModelObject aObject)
	{
		// Override this if necessary
		return false;
	}

	/// <summary>
	/// </summary>
	protected virtual bool OnKeyDownF2(ModelObject aObject)
	{
		// Override this if necessary
		return false;
	}

	/// <summary>
	/// </summary>
	protected virtual bool OnKeyDownDelete(ModelObjectList vSelection)
	{
		// Override this if necessary
		return false;
	}

	/// <summary>
	/// </summary>
	protected virtual bool OnKeyPress(char chKeyChar)
	{
		// Override this if necessary
		return false;
	}

	/// <summary>
	/// </summary>
	protected virtual bool OnContextMenuOpening(ModelObjectList vSelection)
	{
		// Override this if necessary
		return m_aGridView.ContextMenuStrip.Items.Count == 0;
	}

#endregion


#region Grid State

	/// <summary>
	/// </summary>
	private void _BuildGridFromTableLayout()
	{
		// Nested inside the activation bracket, so column changes fire no early selection
		// notification.
		GridBeginUpdate();

		// Build Columns
		DataGridViewColumnCollection aColumns = m_aGridView.Columns;
		// One grid column is made per TableColumn, in layout order; the on-screen order comes from
		// DisplayIndex.
		aColumns.Clear();
		foreach (TableColumn tc in m_aTableLayout)
		{
			DataGridViewColumn aColumn = _CreateGridColumn(tc);
			aColumns.Add(aColumn);
		}

		// The data is assigned after the columns exist, since CellValueNeeded looks values up by
		// column name.
		GridEndUpdate();

		// Assign grid data.
		GridRefresh();

		// Sizes may add/remove scrollbar, so do final layout
		PerformLayout();
	}

	/// <summary>
	/// </summary>
	private DataGridViewColumn _CreateGridColumn(TableColumn aTableColumn)
	{
		string sColumnTag = aTableColumn.Tag;
		TableColumnDataType nDataType = aTableColumn.DataType;
		TableColumnDisplayStyle nDisplayStyle = aTableColumn.DisplayStyle;

		// Column
		DataGridViewColumn aColumn;
		// Image columns get an image column type, and the "SplitIcon" column gets its own column
		// class; every other type is text.
		if (nDataType == TableColumnDataType.Image)
		{
			if (sColumnTag == "SplitIcon")
			{
				aColumn = new ViewAcctSplitColumn();
			}
			else
			{
				aColumn = new DataGridViewImageColumn();
			}
		}
		else
		{
			aColumn = new DataGridViewTextBoxColumn();
		}
		// Tag links the grid column back to its TableColumn; the formatting, tooltip, layout and
		// resize handlers cast it back.
		aColumn.Tag = aTableColumn;

		// Header text and ToolTip
		aColumn.Name = sColumnTag;
		aColumn.Visible = aTableColumn.Visible;
		aColumn.ReadOnly = true;
		aColumn.HeaderText = aTableColumn.HeaderText;
		aColumn.ToolTipText = aTableColumn.DisplayName;

		// Appearance
		aColumn.DisplayIndex = aTableColumn.DisplayIndex;
		// Width and DisplayIndex come from the layout, and the change handlers below write user
		// changes back into it.
		aColumn.Width = aTableColumn.Width;
		aColumn.Visible = aTableColumn.Visible;
		// The grid never sorts by itself; header clicks go to _ToggleSort, which sorts through the
		// model object view.
		aColumn.SortMode = DataGridViewColumnSortMode.Programmatic;

		// Data type style
		switch (nDataType)
		{
		case TableColumnDataType.Int:
			aColumn.ValueType = typeof(Int32);
			aColumn.DefaultCellStyle.Format = ("D");
			break;
		case TableColumnDataType.Decimal:
			aColumn.ValueType = typeof(Decimal);
			if (ModelSession.Singleton.SingleAcct != null)
			{
				// Decimal places follow the single account's currency, e.g. CurrencyDecimals 3
				// gives "N3"; without a single account "N2" is used.
				aColumn.DefaultCellStyle.Format = ("N" + ModelSession.Singleton.SingleAcct.CurrencyDecimals);
			}
			else
			{
				aColumn.DefaultCellStyle.Format = ("N2");
			}
			break;
		case TableColumnDataType.Date:
			aColumn.ValueType = typeof(DateTime);
			aColumn.DefaultCellStyle.Format = ("d");
			break;
		case TableColumnDataType.DateTime:
			aColumn.ValueType = typeof(DateTime);
			aColumn.DefaultCellStyle.Format = ("g"); // Culture's short date and time pattern.
			break;
		case TableColumnDataType.Image:
			aColumn.Resizable = DataGridViewTriState.False;
			aColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			aColumn.DefaultCellStyle.NullValue = null;
			aColumn.DefaultCellStyle.Padding = new Padding(0, 2, 0, 0);		// This adds TOP 2: Looks better!
			break;
		default:
			break;
		}

		// Emphasis makes the whole column bold.
		if ((nDisplayStyle & TableColumnDisplayStyle.Emphasis) != 0)
		{
			// Display as bold
			aColumn.DefaultCellStyle.Font = Theme.ControlBoldFont;
		}

		if ((nDisplayStyle & TableColumnDisplayStyle.Centered) != 0)
		{
			// Display centered horizontally
			aColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
			aColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.TopCenter;
		}

		// Checked after Centered, so a column with both flags ends up right-aligned.
		if ((nDisplayStyle & TableColumnDisplayStyle.OppositeAlign) != 0)
		{
			// Display right aligned
			aColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
			aColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.TopRight;
		}

		return aColumn;
	}

#endregion


#region ContextMenu

	/// <summary>
	/// </summary>
	protected void ContextMenuAddPaymentsMenu()
	{
		// Built against this view and added as one menu item; the Opening handler enables it for
		// exactly one selected row.
		m_aPaymentsMenu = new PaymentsMenu(MainForm, MainForm.Payments, this);
		ContextMenuAddItem(m_aPaymentsMenu.PaymentsMenuItem);
	}

	/// <summary>
	/// </summary>
	protected void ContextMenuAddStandardItems(bool fNoSeparator = false)
	{
		// Standard tail of the menu: an optional separator, the two export items, a separator,
		// then the column select and reset items.
		if (!fNoSeparator)
		{
			this.ContextMenuAddSeparator();
		}
		this._AddExportMenuItem();
		this.ContextMenuAddSeparator();
		this._AddColumnSelectionMenuItem();
	}

	/// <summary>
	/// </summary>
	protected ToolStripMenuItem ContextMenuAddMenuItem(string sName)
	{
		// Adds an item, with text only if a name is given, and returns it so the caller can attach
		// handlers.
		ToolStripMenuItem aItem = new ToolStripMenuItem();
		if (sName != null)
		{
			aItem.Text = (sName);
		}
		this.ContextMenuAddItem(aItem);
		return aItem;
	}

	/// <summary>
	/// </summary>
	protected void ContextMenuAddItem(ToolStripItem aItem)
	{
		m_aGridView.ContextMenuStrip.Items.Add(aItem);
	}

	/// <summary>
	/// </summary>
	protected void ContextMenuAddItems(ToolStripItem[] vaItems)
	{
		foreach (ToolStripItem aItem in vaItems)
		{
			ContextMenuAddItem(aItem);
		}
	}

	/// <summary>
	/// </summary>
	protected void ContextMenuAddSeparator()
	{
		ContextMenuAddItem(new ToolStripSeparator());
	}

	/// <summary>
	/// </summary>
	private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
	{
		// GridGetSelection never returns null, so Count is safe to read below.
		ModelObjectList vSelection = GridGetSelection();
		// A true result from OnContextMenuOpening cancels the menu; by default that happens only
		// when the menu has no items.
		e.Cancel = OnContextMenuOpening(vSelection);
		if (!e.Cancel)
		{
			if (m_aPaymentsMenu != null)
			{
				m_aPaymentsMenu.PaymentsMenuItem.Enabled = (vSelection.Count == 1);
			}
			_OnEnableExportMenuItems(vSelection);
			_OnEnableCategorySelectionMenuItem(vSelection);
		}
	}

	/// <summary>
	/// </summary>
	private void _AddExportMenuItem()
	{
		// Both export items work on the selected rows; they differ only in whether hidden columns
		// are included.
		m_aExportCsvMenuItem = new ToolStripMenuItem(Txt.Get("ViewGridBase_ExportCsvMenuItem"));
		m_aExportAllCsvMenuItem = new ToolStripMenuItem(Txt.Get("ViewGridBase_ExportAllCsvMenuItem"));
		m_aExportCsvMenuItem.Click += ExportCsvMenuItem_Click;
		m_aExportAllCsvMenuItem.Click += ExportAllCsvMenuItem_Click;
		ContextMenuAddItem(m_aExportCsvMenuItem);
		ContextMenuAddItem(m_aExportAllCsvMenuItem);
	}

	/// <summary>
	/// </summary>
	private void _OnEnableExportMenuItems(ModelObjectList vSelection)
	{
		// Export needs at least one selected row, the same check _ExportSelectionCsv repeats.
		bool fEnabled = vSelection.Count > 0;
		m_aExportCsvMenuItem.Enabled = fEnabled;
		m_aExportAllCsvMenuItem.Enabled = fEnabled;
	}

	/// <summary>
	/// </summary>
	private void ExportCsvMenuItem_Click(object sender, EventArgs e)
	{
		// True exports only the visible columns; the "all" item passes false to include hidden
		// ones.
		_ExportSelectionCsv(true);
	}

	/// <summary>
	/// </summary>
	private void ExportAllCsvMenuItem_Click(object sender, EventArgs e)
	{
		_ExportSelectionCsv(false);
	}

	/// <summary>
	/// </summary>
	private void _ExportSelectionCsv(bool fVisibleColumnsOnly)
	{
		// Nothing to export without a selection, so no dialog is shown.
		if (m_aGridView.Rows.GetRowCount(DataGridViewElementStates.Selected) == 0)
		{
			return;
		}

		// Init save dialog (first time)
		if (m_aExportCsvFileDialog == null)
		{
			m_aExportCsvFileDialog = new SaveFileDialog();
			m_aExportCsvFileDialog.Filter = Txt.Get("ViewGridBase_CsvFilter");
			m_aExportCsvFileDialog.FilterIndex = 1;
			m_aExportCsvFileDialog.DefaultExt = "csv";
		}

		// Default suggested filename to Account name
		if (ModelSession.Singleton.SingleAcct != null)
		{
			// The account name with characters invalid in file names replaced by '_' is suggested
			// as the file name; with no single account the dialog keeps its previous name.
			string sFileName = FileName.MakeValidFileName(ModelSession.Singleton.SingleAcct.AcctName, '_');
			if (sFileName != null)
			{
				m_aExportCsvFileDialog.FileName = sFileName;
			}
		}

		// Save As-style dialog
		System.Windows.Forms.DialogResult eResult = m_aExportCsvFileDialog.ShowDialog(this);
		// Cancel or any result other than OK ends the export without writing.
		if (eResult != System.Windows.Forms.DialogResult.OK)
		{
			return;
		}

		// Write file
		try
		{
			// The wait cursor is reset in finally, whether the export succeeds or fails.
			Cursor.Current = Cursors.WaitCursor;
			// Rows are exported in grid order, because GridGetSelection sorts them by index.
			ModelObject[] vaSelectedModelObjects = GridGetSelection().ToArray();
			m_aTableLayout.CsvExport(m_aExportCsvFileDialog.FileName, fVisibleColumnsOnly, vaSelectedModelObjects);
		}
		catch (Exception e)
		{
			// A failed export is logged and reported to the user, not rethrown.
			App.Singleton.Logging.Exception(e, "_ExportSelectionCsv");
			Txt.ShowError("ViewGridBase_CsvException");
		}
		finally
		{
			Cursor.Current = Cursors.Default;
		}
	}

	/// <summary>
	/// </summary>
	private void _AddColumnSelectionMenuItem()
	{
		m_aColumnSelectMenuItem = new ToolStripMenuItem(Txt.Get("ViewGridBase_ColumnSelectMenuItem"));
		m_aColumnSelectMenuItem.Click += ColumnSelectMenuItem_Click;
		ContextMenuAddItem(m_aColumnSelectMenuItem);

		m_aColumnResetMenuItem = new ToolStripMenuItem(Txt.Get("ViewGridBase_ColumnResetMenuItem"));
		m_aColumnResetMenuItem.Click += ColumnResetMenuItem_Click;
		ContextMenuAddItem(m_aColumnResetMenuItem);
	}

	/// <summary>
	/// </summary>
	private void ColumnSelectMenuItem_Click(object sender, EventArgs e)
	{
		// The dialog edits m_aTableLayout directly; setting its owner to this control's handle
		// keeps it modal over this view.
		ViewGridBaseColumnsWindow aWindow = new ViewGridBaseColumnsWindow(m_aTableLayout);
		WindowInteropHelper aHelper = new WindowInteropHelper(aWindow);
		aHelper.Owner = Handle;
		bool? fShowResult = aWindow.ShowDialog();
		// ShowDialog returns a nullable bool; only an explicit true rebuilds the view.
		if (fShowResult == true)
		{
			// Deactivating saves focus, selection and scroll by OID; reactivating rebuilds the
			// columns from the edited layout and restores that state.
			NameValueCollection vParameters = DeactivateView();
			ActivateView(vParameters);
		}
	}

	/// <summary>
	/// </summary>
	private void ColumnResetMenuItem_Click(object sender, EventArgs e)
	{
		// State is captured before the reset, so rows are focused and selected again after the
		// columns return to their defaults and sorting is cleared.
		NameValueCollection vParameters = DeactivateView();
		m_aTableLayout.Reset();
		m_aModelObjectView.SetSortOrder(null, TableSortOrder.Unspecified);
		ActivateView(vParameters);
	}

#endregion


#region Category selection

	/// <summary>
	/// </summary>
	protected void SelectCategory(string sNewCategory, bool fMagic)
	{
		// With one row selected, the category is set directly; with several, each object is
		// changed inside a BeginUpdate/EndUpdate pair.
		ModelObjectList vSelection = GridGetSelection();
		if (vSelection.Count == 1)
		{
			ICategorizableObject aCategorizableObject = vSelection[0] as ICategorizableObject;
			if (aCategorizableObject != null)
			{
				aCategorizableObject.UserCategory = sNewCategory;

				// Marked AS READ
				AcctStmtEntry aAcctStmtEntry = aCategorizableObject as AcctStmtEntry;
				if (aAcctStmtEntry != null)
				{
					aAcctStmtEntry.ReadStatus = true;
				}
			}
		}
		else
		{
			// All objects are opened for update first and all closed after, so per-object updates
			// are held until every change has been made.
			foreach (ModelObject aObject in vSelection)
			{
				aObject.BeginUpdate();

				ICategorizableObject aCategorizableObject = aObject as ICategorizableObject;
				if (aCategorizableObject != null)
				{
					aCategorizableObject.UserCategory = sNewCategory;
				}

				// Marked AS READ
				AcctStmtEntry aAcctStmtEntry = aObject as AcctStmtEntry;
				if (aAcctStmtEntry != null)
				{
					aAcctStmtEntry.ReadStatus = true;
				}
			}

			// Closes the update on every object that was opened in the loop above.
			foreach (ModelObject aObject in vSelection)
			{
				aObject.EndUpdate();
			}
		}
	}

	/// <summary>
	/// </summary>
	protected void ContextMenuAddCategorySelectionItem(PseudoCategories nPseudoCats)
	{
		// The popup is built once; CategorySelected applies the chosen category to the selection.
		m_aCategoryPopup = new CategoryPopup(Model, nPseudoCats);
		m_aCategoryPopup.CategorySelected += CategoryPopup_CategorySelected;

		m_aCategorySelectionMenuItem = new ToolStripMenuItem();
		m_aCategorySelectionMenuItem.Text = (Txt.Get("ViewGridBase_CategoryMenuItem"));
		m_aCategorySelectionMenuItem.DropDown = m_aCategoryPopup;
		m_aCategorySelectionMenuItem.DropDownOpening += CategorySelectionMenuItem_DropDownOpening;
		ContextMenuAddItem(m_aCategorySelectionMenuItem);
	}

	/// <summary>
	/// </summary>
	private void CategoryPopup_CategorySelected(object aSender, EventArgs e)
	{
		// The context menu is closed before the category is applied.
		m_aGridView.ContextMenuStrip.Close();
		Category aCategory = m_aCategoryPopup.SelectedCategory;
		if (aCategory != null)
		{
			// The category's full name is what is stored as the user category.
			SelectCategory(aCategory.FullName, false);
		}
	}

	/// <summary>
	/// </summary>
	private void CategorySelectionMenuItem_DropDownOpening(object sender, EventArgs e)
	{
		// Refilled every time it opens: with one categorizable object the popup gets its user and
		// suggested categories, otherwise both are null.
		string sUserCategory = null;
		string sSuggestedCategory = null;
		ICategorizableObject aCategorizableObject = GridGetSingleSelection() as ICategorizableObject;
		if (aCategorizableObject != null)
		{
			sUserCategory = aCategorizableObject.UserCategory;
			sSuggestedCategory = aCategorizableObject.SuggestedCategory;
		}
		m_aCategoryPopup.ReFill(sUserCategory, sSuggestedCategory);
	}

	/// <summary>
	/// </summary>
	private void _OnEnableCategorySelectionMenuItem(ModelObjectList vSelection)
	{
		if (m_aCategorySelectionMenuItem != null)
		{
			// Null when the category item was never added; otherwise enabled for any non-empty
			// selection.
			m_aCategorySelectionMenuItem.Enabled = vSelection.Count > 0;
		}
	}

#endregion


#region Events

	/// <summary>
	/// </summary>
	private void GridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
	{
		// Speedup: Accessing Rows[] and Columns[] use List<> internally, which is very fast (cheap dereferencing).
		int nIndex = e.RowIndex;
		// The value is fetched by column name, which equals the TableColumn tag; rows outside the
		// data get no value.
		if (nIndex >= 0 && nIndex < m_vGridData.Length)
		{
			ModelObject aObject = m_vGridData[nIndex];
			DataGridViewColumn aColumn = m_aGridView.Columns[e.ColumnIndex];
			e.Value = aObject.GetTableValue(aColumn.Name);
		}
	}

	/// <summary>
	/// </summary>
	private void GridView_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
	{
		// Speedup: Accessing Rows[] and Columns[] use List<> internally, which is very fast (cheap dereferencing).
		int nIndex = e.RowIndex;
		if (nIndex >= 0 && nIndex < m_vGridData.Length)
		{
			ModelObject aObject = m_vGridData[nIndex];
			// The column's TableColumn drives the tooltip through the overridable
			// OnGetCellToolTipText.
			DataGridViewColumn aColumn = GridGetColumn(e.ColumnIndex);
			TableColumn aTableColumn = (TableColumn)aColumn.Tag;
			e.ToolTipText = OnGetCellToolTipText(aTableColumn, aObject);
		}
	}

	/// <summary>
	/// </summary>
	private void GridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
	{
		// Do NOT bring up a datagridview.dataerror dialog.
		e.ThrowException = false;
	}

	/// <summary>
	/// </summary>
	private void GridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
	{
		// A right click selects the row under the mouse unless that row is already selected, so
		// the menu acts on it and an existing multi-selection that includes it is kept.
		if (e.Button == MouseButtons.Right)
		{
			// Show ContextMenu only for a valid row.
			if (e.RowIndex < 0 || e.RowIndex >= m_aGridView.RowCount)
			{
				return;
			}

			// Select the clicked row, if nessecary.
			DataGridViewRow aRow = m_aGridView.Rows[e.RowIndex];
			if (!aRow.Selected)
			{
				m_aGridView.ClearSelection();
				aRow.Selected = true;
			}
		}
	}

	/// <summary>
	/// </summary>
	private void GridView_CellClick(object sender, DataGridViewCellEventArgs e)
	{
		// Speedup: Accessing Rows[] and Columns[] use List<> internally, which is very fast (cheap dereferencing).
		int nIndex = e.RowIndex;
		// Clicks on rows outside the data, such as the header row, are ignored; the column name
		// may be null.
		if (nIndex >= 0 && nIndex < m_vGridData.Length)
		{
			ModelObject aObject = m_vGridData[nIndex];
			DataGridViewColumn aColumn = GridGetColumn(e.ColumnIndex);
			string sColumnName = aColumn != null ? aColumn.Name : null;
			OnClick(aObject, sColumnName);
		}
	}

	/// <summary>
	/// </summary>
	private void GridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
	{
		// Same row guard as a single click; header double-clicks do not reach OnDoubleClick.
		if (e.RowIndex < 0 || e.RowIndex >= m_vGridData.Length)
		{
			return;
		}

		ModelObject aObject = m_vGridData[e.RowIndex];
		DataGridViewColumn aColumn = GridGetColumn(e.ColumnIndex);
		string sColumnName = aColumn != null ? aColumn.Name : null;
		OnDoubleClick(aObject, sColumnName);
	}

	/// <summary>
	/// </summary>
	private void GridView_KeyDown(object sender, KeyEventArgs e)
	{
		// Key code and modifiers are combined, so Ctrl+F7 matches only its own case and, for
		// example, Shift+Delete matches none.
		int nSelectionCount = m_aGridView.Rows.GetRowCount(DataGridViewElementStates.Selected);

		switch (e.KeyCode | e.Modifiers)
		{
		case (Keys.Delete):
			if (nSelectionCount > 0)
			{
				e.Handled = OnKeyDownDelete(GridGetSelection());
			}
			break;
		case (Keys.Enter):
			if (nSelectionCount == 1)
			{
				e.Handled = OnKeyDownEnter(GridGetSingleSelection());
			}
			break;
		case (Keys.F2):
			if (nSelectionCount == 1)
			{
				e.Handled = OnKeyDownF2(GridGetSingleSelection());
			}
			break;
		case (Keys.F7 | Keys.Control):
			DataGridViewColumn aCol = GridGetCurrentColumn();
			if (aCol != null)
			{
				_ToggleSort(aCol);
				e.Handled = true;
			}
			break;
		default:
			break;
		}

		// A handled key also suppresses the KeyPress, so the grid's own action for it, such as
		// Enter moving down a row, does not run.
		e.SuppressKeyPress = e.Handled;
	}

	/// <summary>
	/// </summary>
	private void GridView_KeyPress(object sender, KeyPressEventArgs e)
	{
		// The subclass decides whether a typed character is consumed.
		e.Handled = OnKeyPress(e.KeyChar);
	}

	/// <summary>
	/// </summary>
	private void GridView_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
	{
		// A column dragged to a new place writes its DisplayIndex back into the layout, so a
		// rebuild keeps the order.
		TableColumn aTableColumn = (TableColumn)e.Column.Tag;
		if (aTableColumn != null)
		{
			aTableColumn.DisplayIndex = e.Column.DisplayIndex;
		}
	}

	/// <summary>
	/// </summary>
	private void GridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
	{
		// A user width change is written back into the layout, so a rebuild keeps the width.
		TableColumn aTableColumn = (TableColumn)e.Column.Tag;
		if (aTableColumn != null)
		{
			aTableColumn.Width = e.Column.Width;
		}
	}

	/// <summary>
	/// </summary>
	private void GridView_SelectionChanged(object sender, EventArgs e)
	{
		// During an update only the flag is set; GridEndUpdate reports the change once the counter
		// drops to zero.
		if (m_nBeginUpdateCount > 0)
		{
			// Postpone until the update has ended
			m_fSelectionChanged = true;
		}
		else
		{
			OnSelectionChanged();
		}
	}

	/// <summary>
	/// </summary>
	private void GridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
	{
		// Speedup: Accessing Rows[] and Columns[] use List<> internally, which is very fast (cheap dereferencing).
		ModelObject aModelObject = GridGetObject(e.RowIndex);
		// Only rows backed by an object are styled; header and out-of-range indices return null.
		if (aModelObject != null)
		{
			DataGridViewElementStates nRowState = GridGetRowState(e.RowIndex);
			// The row's selection state decides the icon tint and is passed to the subclass hook.
			bool fSelected = (nRowState & DataGridViewElementStates.Selected) != 0;

			DataGridViewColumn aColumn = GridGetColumn(e.ColumnIndex);
			TableColumn aTableColumn = (TableColumn)aColumn.Tag;

			if (aTableColumn.DataType != TableColumnDataType.Image)
			{
				// Negative amounts
				if (aTableColumn.DataType == TableColumnDataType.Decimal)
				{
					if (e.Value != null)
					{
						// Decimal columns are expected to hold decimal values here; negative
						// amounts get the minus colour.
						decimal d = (decimal)e.Value;
						if (d < 0)
						{
							// A ghost or uncategorized style set further down overrides this
							// colour.
							e.CellStyle.ForeColor = MainForm.ShinyTheme.ShinyColorTextMinusAmount;
						}
					}
				}

				if (aModelObject.IsEmphasized)
				{
					e.CellStyle.Font = Galvira.Windows.Forms.Theme.ControlBoldFont;
				}

				if (aModelObject.IsGhost)
				{
					e.CellStyle.ForeColor = MainForm.ShinyTheme.ShinyColorTextTertiary;
					// Selected ghost text is 40% branding text colour blended with 60% branding
					// background, so it looks faded on the highlight.
					e.CellStyle.SelectionForeColor = _GetGhostColor(MainForm.ShinyTheme.ShinyColorBrandingText, MainForm.ShinyTheme.ShinyColorBranding);
				}

				if (aTableColumn.Tag == "Category")
				{
					ICategorizableObject aCategorizableObject = aModelObject as ICategorizableObject;
					// A "Category" column assumes the row object is an ICategorizableObject;
					// without a user category the text is shown faded.
					if (aCategorizableObject.UserCategory == null)
					{
						e.CellStyle.ForeColor = MainForm.ShinyTheme.ShinyColorTextTertiary;
						e.CellStyle.SelectionForeColor = _GetGhostColor(MainForm.ShinyTheme.ShinyColorBrandingText, MainForm.ShinyTheme.ShinyColorBranding);
					}
				}

				// The value is replaced by the model's own formatted text, and FormattingApplied
				// stops the grid from applying the column Format to it.
				e.Value = aModelObject.FormatTableValue(aTableColumn.ColumnInfo, e.Value);
				e.FormattingApplied = true;
			}
			else if (aTableColumn.Tag == "Icon")
			{
				// Icons are tinted to contrast with the row: branding text colour when selected,
				// secondary text colour otherwise, at 40% alpha for ghosts.
				Color tColor = fSelected ? MainForm.ShinyTheme.ShinyColorBrandingText : MainForm.ShinyTheme.ShinyColorTextSecondary;
				if (aModelObject.IsGhost)
				{
					tColor = _GetGhostColor(tColor);
				}
				e.Value = OnCellGetIcon(e.Value, tColor);
				e.FormattingApplied = true;
			}

			// Runs after the defaults, so subclasses can override any style or value set above.
			OnCellFormatting(e, aTableColumn, aModelObject, fSelected);
		}
	}

	/// <summary>
	/// </summary>
	private void GridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
	{
		// Each header click toggles the sort direction of that column.
		DataGridViewColumn aColumn = GridGetColumn(e.ColumnIndex);
		_ToggleSort(aColumn);
	}

#endregion


#region Report Printing

	/// <summary>
	/// </summary>
	internal override bool Printable
	{
		get
		{
			// Every grid view can print its rows.
			return true;
		}
	}

	/// <summary>
	/// </summary>
	protected override bool PrintableSelection
	{
		get
		{
			int nSelectionCount = m_aGridView.Rows.GetRowCount(DataGridViewElementStates.Selected);
			// Printing only the selection is offered when more than one row is selected.
			return nSelectionCount > 1;
		}
	}

	/// <summary>
	/// </summary>
	protected override ReportDocument OnCreateReport(bool fSelectionOnly)
	{
		// Null indices let the model object view report all of its rows.
		int[] naIndices = null;
		if (fSelectionOnly)
		{
			naIndices = GridGetSelectedIndices();
		}
		ReportDocument aReport = m_aModelObjectView.CreateReport(naIndices);
		return aReport;
	}

#endregion


#region Status strip

	/// <summary>
	/// Returns the object ID of the specified row.
	/// The object is expected to the ModelObject at vGridData index array.
	/// </summary>
	private int _GetRowOID(DataGridViewRow aRow)
	{
		if (aRow == null)
		{
			return -1;
		}
		// Relies on the row index equalling the index into m_vGridData.
		ModelObject aObject = m_vGridData[aRow.Index];
		return aObject.OID;
	}

	/// <summary>
	/// </summary>
	private void _UpdateStatusStrip()
	{
		int nSelectionCount = m_aGridView.Rows.GetRowCount(DataGridViewElementStates.Selected);
		// Totals show only for two or more selected rows; with zero or one, both labels are
		// cleared.
		if (nSelectionCount <= 1)
		{
			// Clear totals
			m_aCountStatusLabel.Text = null;
			m_aTotalStatusLabel.Text = null;
		}
		else
		{
			// Total all currency items
			decimal dSum = 0M;
			foreach (DataGridViewRow aRow in m_aGridView.SelectedRows)
			{
				object aValue = m_vGridData[aRow.Index].GetTableValue(m_sStatusValueColumnTag);
				if (aValue != null)
				{
					// Null values are skipped, others must be decimal, e.g. 10.00, -2.50 and null
					// give a total of 7.50 for 3 rows.
					dSum += (decimal)aValue;
				}
			}
			m_aCountStatusLabel.Text = Txt.Format("ViewGridBase_CountStatusLabel", nSelectionCount);
			m_aTotalStatusLabel.Text = Txt.Format("ViewGridBase_TotalStatusLabel", dSum);
		}
	}

#endregion


#region Misc Private

	/// <summary>
	/// </summary>
	private List<DataGridViewColumn> _GetVisibleColumns()
	{
		// Visible columns in collection order, not display order.
		List<DataGridViewColumn> vGridColumns = new List<DataGridViewColumn>();
		foreach (DataGridViewColumn aColumn in m_aGridView.Columns)
		{
			if (aColumn.Visible)
			{
				vGridColumns.Add(aColumn);
			}
		}
		return vGridColumns;
	}

	/// <summary>
	/// Returns the first displayed column.
	/// </summary>
	private int _GetFirstVisibleColumn()
	{
		DataGridViewColumnCollection aColumns = m_aGridView.Columns;
		// GetFirstColumn with the Visible state returns the first visible column in display order,
		// or null when none is visible.
		DataGridViewColumn aColumn = aColumns.GetFirstColumn(DataGridViewElementStates.Visible);
		if (aColumn == null)
		{
			return -1;
		}
		return aColumn.Index;
	}

	/// <summary>
	/// </summary>
	private void _ToggleSort(DataGridViewColumn aCol)
	{
		// Remembers the focused row, or the top row when nothing is focused, so it can be found
		// again after sorting moves it.
		int nFocusedOID = GridGetCurrentOID();	// If no selection / focus
		if (nFocusedOID == -1)
		{
			nFocusedOID = GridGetTopOID();
		}

		// Set glyph in column header
		DataGridViewColumnHeaderCell aHeaderCell = aCol.HeaderCell;
		SortOrder eCurrentOrder = aHeaderCell.SortGlyphDirection;
		// Any direction other than Ascending becomes Ascending, so a column's first click sorts
		// ascending and later clicks alternate.
		SortOrder eNewOrder = eCurrentOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
		aCol.HeaderCell.SortGlyphDirection = eNewOrder;

		// Set sort order of view
		TableSortOrder eViewSortOrder = eNewOrder == SortOrder.Descending ? TableSortOrder.Descending : TableSortOrder.Ascending;
		// The view sorts by column name, which is the TableColumn tag.
		m_aModelObjectView.SetSortOrder(aCol.Name, eViewSortOrder);

		if (nFocusedOID != -1)
		{
			// Try to reestablish current row (the old may have been moved during sorting)
			DataGridViewRow aRow = GridFindRow(nFocusedOID);
			if (aRow != null)
			{
				// The remembered row is looked up again by OID and scrolled into view only if it
				// is outside the displayed range.
				GridScrollToRow(aRow);
			}
		}
	}

	/// <summary>
	/// </summary>
	private static System.Drawing.Color _GetGhostColor(System.Drawing.Color tBaseColor)
	{
		// Keeps the colour but scales alpha to 40%, e.g. alpha 255 becomes 102.
		return System.Drawing.Color.FromArgb((int)(tBaseColor.A * 0.4), tBaseColor);
	}

	/// <summary>
	/// </summary>
	private static System.Drawing.Color _GetGhostColor(System.Drawing.Color tBaseColor, System.Drawing.Color tBackColor)
	{
		// Blends 40% base with 60% background per channel, e.g. base 255 over background 0 gives
		// 102, and the result is opaque.
		return System.Drawing.Color.FromArgb(
			(int)(tBaseColor.R * 0.4 + tBackColor.R * 0.6),
			(int)(tBaseColor.G * 0.4 + tBackColor.G * 0.6),
			(int)(tBaseColor.B * 0.4 + tBackColor.B * 0.6));
	}

#endregion
}
}
