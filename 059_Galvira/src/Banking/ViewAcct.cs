/*
 * Shows one scrollable grid of account statement entries, supplied by an AcctStmtView built over
 * the model, and turns user actions on those entries into model changes or calls to the Payments
 * object. OnInitializeComponent builds the context menu, a two-row status area, a category popup,
 * a filter panel and a toolbar with filter controls. OnGridActivate hands the statement view to
 * the base grid and subscribes to its Changed event, so every change calls RefreshView;
 * OnRefillGrid then updates the status texts and returns the rows. Flag, read and pin changes run
 * in two passes: BeginUpdate and the change on every entry, then EndUpdate on every entry. The
 * filter button lists the saved filters held by the model; picking one, creating one or disabling
 * the filter changes the statement view's active filter, the panel's visibility and the layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Galvira.Windows.Forms;
using Galvira.FinModel;
using Galvira.Printing;
using Galvira.Forms;
using Galvira.Forms.Pages;
using Galvira.Telvolix;
using Galvira.BankingForms;

namespace Galvira.Banking
	{
	/// <summary>
	/// ViewAcct
	/// </summary>
	//======================================================================================
	internal sealed class ViewAcct: ViewGridBase
		{
		//==================================================================================
		// Constructors.
		//==================================================================================

		//----------------------------------------------------------------------------------
		internal ViewAcct
		(
		MainForm	aMainForm
		):
		base
			(
			aMainForm,
			ViewID.ViewAcct,
			true
			)
		{
		// Payments opens, edits, creates and reconciles entries for this view, and m_vFilters is
		// the model's saved filter collection, which the filter menu lists and the delete button
		// removes from.
		m_aPayments		= aMainForm.Payments;
		m_vFilters		= aMainForm.Model.Filters;
		// This view owns the statement view: it is created here and disposed in Dispose. It
		// supplies the rows, the status and opening balance texts, the active filter and the
		// report.
		m_aStmtView		= new AcctStmtView(aMainForm.Model);
		}

		//==================================================================================
		// Protected methods.
		//==================================================================================

		//----------------------------------------------------------------------------------
		protected override void Dispose
		(
		bool				fDisposing
		)
		//----------------------------------------------------------------------------------
		{
		// Only explicit disposal releases the statement view, and nulling the field means a second
		// Dispose call skips it.
		if (fDisposing && m_aStmtView != null)
			{
			m_aStmtView.Dispose();
			m_aStmtView = null;
			}

		// The base class is disposed after this class has released its own statement view.
		base.Dispose(fDisposing);
		}

		//----------------------------------------------------------------------------------
		protected override void OnInitializeComponent
		(
		int					nViewWidth,
		int					nViewHeight
		)
		//----------------------------------------------------------------------------------
		{
		GridInitialize(ViewSettings.DefaultGridLines, true, "Value");

		//------------------------------------------------------------------------------
		// Context menu
		//------------------------------------------------------------------------------
		m_aFlagRedMenuItem	= _CreateFlagMenuItem(AcctStmtEntryFlag.Flag1);
		// Each flag item keeps its flag value in Tag, and FlagMenuItem_Click reads it back. The
		// items are built before the menu because they become drop-down children of the flag entry
		// added further down.
		m_aFlagBlueMenuItem	= _CreateFlagMenuItem(AcctStmtEntryFlag.Flag2);
		m_aFlagYellowMenuItem = _CreateFlagMenuItem(AcctStmtEntryFlag.Flag3);
		m_aFlagGreenMenuItem = _CreateFlagMenuItem(AcctStmtEntryFlag.Flag4);
		m_aFlagGrayMenuItem	= _CreateFlagMenuItem(AcctStmtEntryFlag.Flag5);
		m_aFlagPurpleMenuItem = _CreateFlagMenuItem(AcctStmtEntryFlag.Flag6);
		m_aFlagOKMenuItem	= _CreateFlagMenuItem(AcctStmtEntryFlag.Flag0);
		m_aFlagNoneMenuItem	= _CreateFlagMenuItem(AcctStmtEntryFlag.None);

		// The order of these calls sets the order of the context menu. Separators split it into
		// edit and delete, split, the batch items, read state and flags, and then the payments,
		// category and standard items.
		m_aEditMenuItem		= ContextMenuAddMenuItem(Txt.Get("ViewAcct_EditMenuItem"));
		m_aDeleteMenuItem	= ContextMenuAddMenuItem(Txt.Get("ViewAcct_DeleteMenuItem"));
		this.ContextMenuAddSeparator();
		m_aSplitMenuItem	= ContextMenuAddMenuItem(Txt.Get("ViewAcct_SplitMenuItem"));
		this.ContextMenuAddSeparator();
		m_aBatchMasterMenuItem	  = ContextMenuAddMenuItem(Txt.Get("ViewAcct_BatchMasterMenuItem"));
		m_aBatchReconcileMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewAcct_BatchReconcileMenuItem"));
		m_aBatchUndoMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewAcct_BatchUndoMenuItem"));
		this.ContextMenuAddSeparator();
		m_aMarkAsReadMenuItem	  = ContextMenuAddMenuItem(Txt.Get("ViewAcct_MarkAsRead"));
		m_aMarkAsUnreadMenuItem	  = ContextMenuAddMenuItem(Txt.Get("ViewAcct_MarkAsUnread"));
		m_aFlagMenuItem		= ContextMenuAddMenuItem(Txt.Get("ViewAcct_FlagMenuItem"));
		// Six flag items come first, then a separator, then the Flag0 item and the None item.
		m_aFlagMenuItem.DropDownItems.Add(m_aFlagRedMenuItem);
		m_aFlagMenuItem.DropDownItems.Add(m_aFlagBlueMenuItem);
		m_aFlagMenuItem.DropDownItems.Add(m_aFlagYellowMenuItem);
		m_aFlagMenuItem.DropDownItems.Add(m_aFlagGreenMenuItem);
		m_aFlagMenuItem.DropDownItems.Add(m_aFlagGrayMenuItem);
		m_aFlagMenuItem.DropDownItems.Add(m_aFlagPurpleMenuItem);
		m_aFlagMenuItem.DropDownItems.Add(new ToolStripSeparator());
		m_aFlagMenuItem.DropDownItems.Add(m_aFlagOKMenuItem);
		m_aFlagMenuItem.DropDownItems.Add(m_aFlagNoneMenuItem);
		this.ContextMenuAddSeparator();
		this.ContextMenuAddPaymentsMenu();
		this.ContextMenuAddCategorySelectionItem(PseudoCategories.SubTotal);
		m_aPinCategoryMenuItem = ContextMenuAddMenuItem(Txt.Get("ViewAcct_PinCategoryMenuItem"));
		// The standard items are added last, so they sit at the bottom of the context menu.
		ContextMenuAddStandardItems(fShowAll:false);

		//------------------------------------------------------------------------------
		// Status panel
		//------------------------------------------------------------------------------
		m_aUpperStatusLabel	= new Label();
		m_aUpperStatusValue	= new TextBox();
		m_aStatusLabel		= new Label();
		m_aStatusValue		= new TextBox();

		// The upper label and value pair start hidden. _UpdateStatus shows them only when the
		// statement view provides an opening balance label. The lower pair is always visible.
		m_aUpperStatusLabel.Font		= Theme.LabelBoldFont;
		m_aUpperStatusLabel.ForeColor	= MainForm.ShinyTheme.ShinyColorTextSecondary;
		m_aUpperStatusLabel.TextAlign	= ContentAlignment.MiddleRight;
		m_aUpperStatusLabel.Visible		= false;
		m_aUpperStatusValue.Font		= Theme.ControlBoldFont;
		m_aUpperStatusValue.ForeColor	= MainForm.ShinyTheme.ShinyColorTextPrimary;
		m_aUpperStatusValue.BackColor	= MainForm.ShinyTheme.ShinyColorBackground;
		m_aUpperStatusValue.BorderStyle	= BorderStyle.None;
		// Status values are borderless read-only text boxes whose text and colour are set in
		// _UpdateStatus. Their bounds are set in OnLayout.
		m_aUpperStatusValue.ReadOnly	= true;
		m_aUpperStatusValue.TextAlign	= HorizontalAlignment.Right;
		m_aUpperStatusValue.Visible		= false;

		m_aStatusLabel.Font			= Theme.LabelBoldFont;
		m_aStatusLabel.ForeColor	= MainForm.ShinyTheme.ShinyColorTextSecondary;
		m_aStatusLabel.TextAlign	= ContentAlignment.MiddleRight;
		m_aStatusValue.Font			= Theme.ControlBoldFont;
		m_aStatusValue.ForeColor	= MainForm.ShinyTheme.ShinyColorTextPrimary;
		m_aStatusValue.BackColor	= MainForm.ShinyTheme.ShinyColorBackground;
		m_aStatusValue.BorderStyle	= BorderStyle.None;
		m_aStatusValue.ReadOnly		= true;
		m_aStatusValue.TextAlign	= HorizontalAlignment.Right;

		//------------------------------------------------------------------------------
		// Category popup box - Show all transfer categories
		//------------------------------------------------------------------------------
		m_aCategoryPopup = new CategoryPopup(Model, PseudoCategories.ContraAccount);
		// One popup instance serves every category click. OnClick refills it with the clicked
		// entry's categories before each Show, and CategoryPopup_CategorySelected reads the choice
		// back.
		m_aCategoryPopup.CategorySelected += new EventHandler(CategoryPopup_CategorySelected);

		m_aFilterPanel = new FilterPanel(Model);
		// The filter panel stays hidden until a filter is switched on. Its Visible flag decides in
		// OnLayout where the status rows go.
		m_aFilterPanel.Visible = false;

		//------------------------------------------------------------------------------
		// Controls
		//------------------------------------------------------------------------------
		m_aUpperStatusLabel.Parent	= this;
		// These controls only get a parent here. Their positions come from OnLayout.
		m_aUpperStatusValue.Parent	= this;
		m_aStatusLabel.Parent		= this;
		m_aStatusValue.Parent		= this;
		m_aFilterPanel.Parent		= this;

		//------------------------------------------------------------------------------
		// View Tool Bar
		//------------------------------------------------------------------------------
		ViewToolBar aToolBar = AddToolBar();
		// The reload tool is given the statement view's send and receive command for the main
		// form's online banking.
		AddToolNew();
		AddToolReload(m_aStmtView.GetSendReceiveCommand(MainForm.OnlineBanking));
		AddToolPrint();

		// The disable and create items are created once. _UpdateFilterMenu clears the menu and
		// adds them again each time it opens.
		m_aFilterDisableMenuItem = new ToolStripMenuItem();
		m_aFilterDisableMenuItem.Text = Txt.Get("ViewAcct_FilterDisableMenuItem");
		m_aFilterCreateMenuItem = new ToolStripMenuItem();
		m_aFilterCreateMenuItem.Text = Txt.Get("ViewAcct_FilterCreateMenuItem");
		m_aFilterMenu = new ContextMenuStrip();

		// The filter button shows its text and opens m_aFilterMenu above-right.
		// _UpdateFilterButtonText later rewrites its text and colours to show the active filter.
		m_aFilterButton = MainForm.CreateThemedMenuButton();
		m_aFilterButton.Text			= Txt.Get("ViewAcct_Filter");
		m_aFilterButton.DropDown		= m_aFilterMenu;
		m_aFilterButton.DropDownDirection = ToolStripDropDownDirection.AboveRight;
		m_aFilterButton.Size			= new Size(172, 24);
		aToolBar.AddTool(m_aFilterButton, ViewToolBarPos.Left);

		// The enabled state of the save and delete buttons is set only in _UpdateFilterButtonText.
		m_aFilterSaveButton = MainForm.CreateThemedButton();
		m_aFilterSaveButton.Image = MainForm.LoadSmallImage("FilterSave.ico");
		m_aFilterSaveButton.AccessibleName = Txt.Get("ViewAcct_FilterSaveButton");
		m_aFilterSaveButton.Size	= new Size(24, 24);
		aToolBar.AddTool(m_aFilterSaveButton, ViewToolBarPos.Left);

		m_aFilterDeleteButton = MainForm.CreateThemedButton();
		m_aFilterDeleteButton.Image = MainForm.LoadSmallImage("FilterDelete.ico");
		m_aFilterDeleteButton.AccessibleName = Txt.Get("ViewAcct_FilterDeleteButton");
		m_aFilterDeleteButton.Size	= new Size(24, 24);
		aToolBar.AddTool(m_aFilterDeleteButton, ViewToolBarPos.Right);

		//------------------------------------------------------------------------------
		// Event handlers
		//------------------------------------------------------------------------------
		m_aEditMenuItem		.Click += new EventHandler(EditMenuItem_Click);
		// Two Opening handlers are wired below. The one on the button can cancel opening and
		// create a filter instead. The one on the menu sets whether the disable item is enabled.
		m_aDeleteMenuItem	.Click += new EventHandler(DeleteMenuItem_Click);
		m_aSplitMenuItem	.Click += new EventHandler(SplitMenuItem_Click);
		m_aBatchMasterMenuItem	 .Click += new EventHandler(BatchMasterMenuItem_Click);
		m_aBatchReconcileMenuItem.Click += new EventHandler(BatchReconcileMenuItem_Click);
		m_aBatchUndoMenuItem.Click += new EventHandler(BatchUndoMenuItem_Click);
		m_aMarkAsReadMenuItem	.Click += new EventHandler(MarkAsReadMenuItem_Click);
		m_aMarkAsUnreadMenuItem	.Click += new EventHandler(MarkAsUnreadMenuItem_Click);
		m_aPinCategoryMenuItem	.Click += new EventHandler(PinCategoryMenuItem_Click);
		m_aFilterButton.Opening += new EventHandler<CancelEventArgs>(FilterButton_Opening);
		m_aFilterMenu.Opening += new CancelEventHandler(FilterMenu_Opening);
		m_aFilterDisableMenuItem.Click += new EventHandler(FilterDisableMenuItem_Click);
		m_aFilterCreateMenuItem.Click += new EventHandler(FilterCreateMenuItem_Click);
		m_aFilterSaveButton.Click += new EventHandler(FilterSaveButton_Click);
		m_aFilterDeleteButton.Click += new EventHandler(FilterDeleteButton_Click);
		}

		//----------------------------------------------------------------------------------
		protected override IModelObjectView OnGridActivate()
		//----------------------------------------------------------------------------------
		{
		// The panel and filter button are rebuilt from the statement view's own filter state,
		// because the view can be reactivated while a filter is still on.
		m_aFilterPanel.SetFilter(m_aStmtView.Filter);
		m_aFilterPanel.Visible = m_aStmtView.FilterOn;
		_UpdateFilterButtonText();
		this.PerformLayout();

		// The handler is added on activation and removed in OnGridDeactivate, so a deactivated
		// view does not refresh. Removing it with a new delegate works because delegates with the
		// same target and method compare equal.
		m_aStmtView.Changed += new EventHandler(StmtView_Changed);

		return m_aStmtView;
		}

		//----------------------------------------------------------------------------------
		protected override void OnGridDeactivate()
		//----------------------------------------------------------------------------------
		{
		// This must match the subscription in OnGridActivate, or the statement view would keep
		// calling RefreshView on this view.
		m_aStmtView.Changed -= new EventHandler(StmtView_Changed);
		}

		//----------------------------------------------------------------------------------
		protected override ModelObject[] OnRefillGrid()
		//----------------------------------------------------------------------------------
		{
		// Status texts are updated before the rows are fetched, so the totals shown come from the
		// same refill as the grid content.
		_UpdateStatus();

		// The returned array is passed on unchanged to the base grid as the new row set.
		ModelObject[] aArray = m_aStmtView.GetObjects();
		
		return aArray;
		}

		//----------------------------------------------------------------------------------
		private void _UpdateStatus()
		//----------------------------------------------------------------------------------
		{
		// A null opening balance label means no opening balance row: both upper controls are
		// hidden and cleared.
		if (m_aStmtView.OpeningBalanceLabel != null)
			{
			m_aUpperStatusLabel.Text			= m_aStmtView.OpeningBalanceLabel;
			m_aUpperStatusLabel.Visible			= true;
			m_aUpperStatusValue.Text			= m_aStmtView.OpeningBalanceValueDisplayString;
			// A negative opening balance is drawn in the theme's minus colour, and zero or
			// positive in the primary text colour.
			m_aUpperStatusValue.ForeColor		= 
				(m_aStmtView.OpeningBalanceValue < 0) ? MainForm.ShinyTheme.ShinyColorTextMinusAmount
													: MainForm.ShinyTheme.ShinyColorTextPrimary;
			m_aUpperStatusValue.Visible			= true;
			}
		else
			{
			m_aUpperStatusLabel.Visible			= false;
			m_aUpperStatusLabel.Text			= null;
			m_aUpperStatusValue.Visible			= false;
			m_aUpperStatusValue.Text			= null;
			}

		// The lower status row is filled on every refill, whatever the opening balance state.
		m_aStatusLabel.Text					= m_aStmtView.StatusLabel;
		m_aStatusValue.Text					= m_aStmtView.StatusValueDisplayString;
		m_aStatusValue.ForeColor			=
			(m_aStmtView.StatusValue < 0)	? MainForm.ShinyTheme.ShinyColorTextMinusAmount
											: MainForm.ShinyTheme.ShinyColorTextPrimary;
		// A relayout is needed because showing or hiding the upper row moves the bottom edge of
		// the grid.
		this.PerformLayout();
		}

		//----------------------------------------------------------------------------------
		protected override void OnCellFormatting
		(
		DataGridViewCellFormattingEventArgs	e,
		TableColumn							aColumn,
		ModelObject							aModelObject,
		bool								fSelected
		)
		//----------------------------------------------------------------------------------
		{
		// Only the two icon columns get custom formatting. Every other column returns at once and
		// keeps its default formatting.
		string sColumnID = aColumn.Tag;
		if (sColumnID != "FlagIcon" && sColumnID != "CategoryIcon")
			return;

		if (sColumnID == "FlagIcon")
			{
			// The flag column's cell value arrives as the flag enum and is replaced by its image.
			// FormattingApplied tells the grid that the value needs no further formatting.
			AcctStmtEntryFlag nFlag = (AcctStmtEntryFlag)e.Value;
			e.Value					= FlagComboBox.GetImage(nFlag);
			e.FormattingApplied		= true;
			return;
			}

		if (sColumnID == "CategoryIcon")
			{
			string sCategoryName	= (string)e.Value;
			// The category icon is drawn on the selection fore colour for selected rows and on the
			// branding accent colour otherwise, so it stays visible against the row highlight.
			Color aIconBackColor	= fSelected	? e.CellStyle.SelectionForeColor
												: MainForm.ShinyTheme.ShinyColorBrandingAccent;
			e.Value					= CategoryIconResource.GetCategoryImage(sCategoryName, aIconBackColor);
			e.FormattingApplied		= true;
			}
		}

		//----------------------------------------------------------------------------------
		protected override void OnLayout
		(
		int							nWidth,
		int							nHeight
		)
		//----------------------------------------------------------------------------------
		{
		// Worked example for an 800 by 600 view with the filter panel hidden: the grid is 752
		// wide, the status label 616 wide at x 24, and the value 120 wide at x 656, so it ends 24
		// px from the right edge. The status row is at y 568. With the upper row shown, that row
		// is at y 552 and the grid height is 552 - 16 - 24 = 512.
		int nGridWidth	= nWidth - 48;
		// The filter panel always gets the bottom strip at its own height. nStatusTop is the top
		// of that strip even while the panel is hidden.
		int nStatusTop	= nHeight - m_aFilterPanel.Height;
		m_aFilterPanel.Bounds = new Rectangle(0, nStatusTop, nWidth, m_aFilterPanel.Height);

		int nStatusTextTop;
		int nStatusLabelLeft			= 24;
		// 48 is the left and right margins of 24 each, 120 is the value width and 16 is the gap
		// between label and value.
		int nStatusLabelWidth			= nWidth - 48 - 120 - 16;
		int nStatusValueLeft			= 24 + nStatusLabelWidth + 16;
		if (m_aFilterPanel.Visible)
			{
			// With the panel visible, the status row sits 32 px above the panel's top edge.
			// Otherwise it sits 32 px above the bottom of the view.
			nStatusTextTop				= nStatusTop - 16 - 16;
			}
		else
			{
			nStatusTextTop				= nHeight - 16 - 16;
			}

		m_aStatusLabel.Bounds			= new Rectangle(nStatusLabelLeft,	nStatusTextTop, nStatusLabelWidth,	16);		
		m_aStatusValue.Bounds			= new Rectangle(nStatusValueLeft,	nStatusTextTop, 120,				16);

		if (m_aUpperStatusLabel.Visible)
			{
			// The upper row is stacked 16 px above the lower one. nStatusTop then holds the upper
			// row's top, so the grid ends above it.
			nStatusTextTop -= 16;
			m_aUpperStatusLabel.Bounds	= new Rectangle(nStatusLabelLeft, nStatusTextTop, nStatusLabelWidth, 16);		
			m_aUpperStatusValue.Bounds	= new Rectangle(nStatusValueLeft, nStatusTextTop, 120,				16);
			}

		// The grid keeps a 24 px margin at the top and a 16 px gap above the topmost status row.
		GridSetBounds(24, 24, nGridWidth, nStatusTextTop - 16 - 24);
		}

		//----------------------------------------------------------------------------------
		protected override void OnClick
		(
		ModelObject			aObject,
		string				sColumnTag
		)
		//----------------------------------------------------------------------------------
		{
		// A click that does not hit an entry row gives null and is ignored.
		AcctStmtEntry aStmtEntry = (AcctStmtEntry)aObject;
		if (aStmtEntry == null)
			return;

		if (sColumnTag == "FlagIcon")
			{
			// A single click on the flag icon moves the entry to its next flag in the entry's own
			// order.
			_NextFlag(aStmtEntry);
			}
		else if (sColumnTag == "Category" || sColumnTag == "CategoryIcon")
			{
			Control aParent;
			// GridGetCellBounds returns both the cell rectangle and the control it belongs to, and
			// the popup is anchored to that control, 8 px in from the cell's left edge and 4 px up
			// from its bottom.
			Rectangle aBounds	= GridGetCellBounds(aObject, sColumnTag, out aParent);
			// The popup is refilled from this entry's automatic and suggested categories before it
			// is shown.
			m_aCategoryPopup.ReFill(aStmtEntry.AutoCategory, aStmtEntry.SuggestedCategory);
			m_aCategoryPopup.Show(aParent, new Point(aBounds.X + 8, aBounds.Bottom - 4), ToolStripDropDownDirection.BelowRight);
			}
		}

		//----------------------------------------------------------------------------------
		protected override void OnDoubleClick
		(
		ModelObject				aObject,
		string					sColumnTag
		)
		//----------------------------------------------------------------------------------
		{
		// Double-click on the flag column cycles the flag like a single click does. Anywhere else
		// it opens the entry, which also marks it read.
		if (sColumnTag == "FlagIcon")
			_NextFlag((AcctStmtEntry)aObject);
		else
			_ShowSelectedEntry((AcctStmtEntry)aObject);
		}

		//----------------------------------------------------------------------------------
		protected override bool OnKeyDownEnter
		(
		ModelObject				aObject
		)
		//----------------------------------------------------------------------------------
		{
		AcctStmtEntry aEntry = (AcctStmtEntry)aObject;
		// BeginInvoke runs the show call after the current key event has been handled. Returning
		// true reports the key as handled.
		BeginInvoke(new Action(() => _ShowSelectedEntry(aEntry)));
		return true;
		}

		//----------------------------------------------------------------------------------
		protected override bool OnKeyDownF2
		(
		ModelObject				aObject
		)
		//----------------------------------------------------------------------------------
		{
		AcctStmtEntry aEntry = (AcctStmtEntry)aObject;
		// F2 follows the same deferred pattern but opens the entry for editing.
		BeginInvoke(new Action(() => _EditSelectedEntry(aEntry)));
		return true;
		}

		//----------------------------------------------------------------------------------
		protected override bool OnKeyDownDelete
		(
		ModelObjectList			vSelection
		)
		//----------------------------------------------------------------------------------
		{
		// The Delete key goes through the same confirmation and split checks as the context menu's
		// delete item.
		_DeleteSelectedEntries(vSelection);
		return true;
		}
		
		//----------------------------------------------------------------------------------
		protected override bool OnKeyPress
		(
		char					chKeyChar
		)
		//----------------------------------------------------------------------------------
		{
		// Only the space key is handled here. Returning false for any other key or for an empty
		// selection leaves the key to the base class.
		if (chKeyChar != ' ')
			return false;

		ModelObjectList vSelection = GridGetSelection();
		if (vSelection == null || vSelection.Count == 0)
			return false;

		if (chKeyChar == ' ')
			{
			// Space marks every selected entry as read, using the default true. With exactly one
			// row selected the cursor then moves to the next row, so repeated presses walk down
			// the list marking entries read.
			_SetReadStatus(vSelection);
			if (vSelection.Count == 1)
				{
				GridNextRow();
				}
			}
		return true;
		}

		//----------------------------------------------------------------------------------
		protected override bool OnContextMenuOpening
		(
		ModelObjectList			vSelection
		)
		//----------------------------------------------------------------------------------
		{
		// Every item is disabled first and then enabled case by case, so with no selection all of
		// them stay disabled.
		int nSelectedCount = (vSelection == null) ? 0 : vSelection.Count;

		m_aEditMenuItem		.Enabled = false;
		m_aDeleteMenuItem	.Enabled = false;
		m_aSplitMenuItem	.Enabled = false;
		m_aBatchMasterMenuItem	 .Enabled = false;
		m_aBatchReconcileMenuItem.Enabled = false;
		m_aBatchUndoMenuItem.Enabled = false;
		m_aMarkAsReadMenuItem	.Enabled = false;
		m_aMarkAsUnreadMenuItem	.Enabled = false;
		m_aPinCategoryMenuItem	.Enabled = false;

		if (nSelectedCount > 0)
			{
			// Delete is enabled for a complete split, or for any selection that holds no split
			// slave. For example, selecting only part of a split disables it.
			bool fCompleteSplit		= AcctStmt.IsCompleteSplit(vSelection);
			bool fContainsSlaveOnly	= AcctStmt.ContainsSplitSlave(vSelection);
			m_aEditMenuItem.Enabled	= (nSelectedCount == 1);
			m_aDeleteMenuItem.Enabled	= (fCompleteSplit || !fContainsSlaveOnly);

			// The split and batch checks look only at the first selected entry.
			AcctStmtEntry aStmtEntry = (AcctStmtEntry)vSelection[0];
			AcctStmtEntrySplit nSplit = aStmtEntry.Split;
			m_aSplitMenuItem.Enabled	= (nSelectedCount == 1 && nSplit == AcctStmtEntrySplit.None);
			// Batch undo and batch master need a Batch entry and either a single selected row or a
			// selection that forms a whole split.
			m_aBatchUndoMenuItem.Enabled = (nSplit == AcctStmtEntrySplit.Batch && (fCompleteSplit || nSelectedCount == 1));
			m_aBatchMasterMenuItem.Enabled = (nSplit == AcctStmtEntrySplit.Batch && (fCompleteSplit || nSelectedCount == 1));
			// Reconcile is offered only for one unsplit entry whose account has payments. Among
			// those there must be at least one pending, scheduled or unbooked batch payment with
			// the entry's currency code and amount.
			if (nSelectedCount == 1 && aStmtEntry.Acct.Paymts != null && aStmtEntry.Split == AcctStmtEntrySplit.None)
				{
				AcctPaymt[] aBatchPaymts = aStmtEntry.Acct.Paymts.GetPendingBatchPaymts(AcctPaymtState.Pending | AcctPaymtState.Scheduled | AcctPaymtState.Unbooked, aStmtEntry.CurrencyCode, aStmtEntry.DecValue);
				if (aBatchPaymts != null && aBatchPaymts.Length > 0)
					{
					m_aBatchReconcileMenuItem.Enabled = true;
					}
				}

			// Mark-as-read is enabled if any selected entry is unread, and mark-as-unread if any
			// is read, so a mixed selection enables both.
			m_aMarkAsReadMenuItem.Enabled			= _ContainsReadStatus(vSelection, false);
			m_aMarkAsUnreadMenuItem.Enabled		= _ContainsReadStatus(vSelection, true);
			// Pinning is enabled if at least one selected entry reports a pinable category.
			m_aPinCategoryMenuItem.Enabled = _ContainsPinableCategory(vSelection);
			}

		return false;
		}

		//==================================================================================
		// Private methods.
		//==================================================================================

		//----------------------------------------------------------------------------------
		protected override bool Newable
		//----------------------------------------------------------------------------------
		{
		get
			{
			// New entries can be created only when the statement view reports offline accounts.
			return this.m_aStmtView.HaveOfflineAccts;
			}
		}

		//----------------------------------------------------------------------------------
		protected override void OnNew()
		//----------------------------------------------------------------------------------
		{
		// NewStmtEntry can return null, and then no payment form is opened.
		AcctStmtEntry aStmtEntry = m_aStmtView.NewStmtEntry();
		if (aStmtEntry != null)
			m_aPayments.NewPaymt(aStmtEntry);
		}

		//----------------------------------------------------------------------------------
		private void CategoryPopup_CategorySelected
		(
		object 			sender,
		EventArgs 		e
		)
		//----------------------------------------------------------------------------------
		{
		Category aSelectedCategory = m_aCategoryPopup.SelectedCategory;
		// The popup's choice is passed on by its full name to the base class's SelectCategory,
		// together with true.
		SelectCategory(aSelectedCategory.FullName, true);
		}

		//----------------------------------------------------------------------------------
		private void EditMenuItem_Click
		(
		object 			sender, 
		EventArgs 		e
		)
		//----------------------------------------------------------------------------------
		{
		// Editing works only on a single selection. GridGetSingleSelection gives null otherwise,
		// and nothing happens.
		AcctStmtEntry aStmtEntry = (AcctStmtEntry)GridGetSingleSelection();
		if (aStmtEntry != null)
			_EditSelectedEntry(aStmtEntry);
		}

		//----------------------------------------------------------------------------------
		private void DeleteMenuItem_Click
		(
		object 			sender, 
		EventArgs 		e
		)
		//----------------------------------------------------------------------------------
		{
		ModelObjectList vSelection = GridGetSelection();
		if (vSelection != null && vSelection.Count > 0)
			_DeleteSelectedEntries(vSelection);
		}

		//----------------------------------------------------------------------------------
		private void SplitMenuItem_Click
		(
		object 			sender, 
		EventArgs 		e
		)
		//----------------------------------------------------------------------------------
		{
		AcctStmtEntry aStmtEntry = (AcctStmtEntry)GridGetSingleSelection();
		// The same single, unsplit condition that enabled the menu item is checked again before
		// the split editor is opened.
		if (aStmtEntry != null && aStmtEntry.Split == AcctStmtEntrySplit.None)
			_SplitEdit(aStmtEntry);
		}

		//----------------------------------------------------------------------------------
		private void BatchMasterMenuItem_Click
		(
		object 			sender,
		EventArgs 		e
		)
		//----------------------------------------------------------------------------------
		{
		AcctStmtEntry aSplitMaster = _GetSelectedSplitMaster();
		// The menu item was enabled for any Batch entry, but only a resolved split master whose
		// Split is BatchMaster is opened here.
		if (aSplitMaster != null && aSplitMaster.Split == AcctStmtEntrySplit.BatchMaster)
			{
			m_aPayments.ShowPaymt(aSplitMaster);
			}
		}

		//----------------------------------------------------------------------------------
		private void BatchReconcileMenuItem_Click
		(
		object 			sender, 
		EventArgs 		e
		)
		//----------------------------------------------------------------------------------
		{
		AcctStmtEntry aStmtEntry = (AcctStmtEntry)GridGetSingleSelection();
		// Reconcile is run only for a single unsplit entry, matching the condition used when the
		// menu was enabled.
		if (aStmtEntry != null && aStmtEntry.Split == AcctStmtEntrySplit.None)
			{
			m_aPayments.ReconcilePaymt(aStmtEntry);
			}
		}

		//----------------------------------------------------------------------------------
		private void BatchUndoMenuItem_Click
		(
		object 			sender, 
		EventArgs 		e
		)
		//----------------------------------------------------------------------------------
		{
		AcctStmtEntry aSplitMaster = _GetSelectedSplitMaster();
		// A null master, from an empty or mixed selection, is ignored without a warning.
		if (aSplitMaster != null)
			_BatchUndo(aSplitMaster);
		}

		//----------------------------------------------------------------------------------
		private void MarkAsReadMenuItem_Click
		(
		object 			sender, 
		EventArgs 		e
		)
		//----------------------------------------------------------------------------------
		{
		ModelObjectList	vLabelled	= GridGetSelection();
		// The whole current selection is marked read, including entries already read.
		_SetReadStatus(vLabelled, true);
		}

		//----------------------------------------------------------------------------------
		private void MarkAsUnreadMenuItem_Click
		(
		object 			sender, 
		EventArgs 		e
		)
		//----------------------------------------------------------------------------------
		{
		ModelObjectList vLabelled	= GridGetSelection();
		// Same as mark-as-read, with false passed as the new read status.
		_SetReadStatus(vLabelled, false);
		}

		//----------------------------------------------------------------------------------
		private void PinCategoryMenuItem_Click
		(
		object			sender, 
		EventArgs		e
		)
		//----------------------------------------------------------------------------------
		{
		ModelObjectList	vLabelled = GridGetSelection();
		// _PinCategory is called for every selected entry, including ones without a pinable
		// category.
		_PinCategory(vLabelled);
		}

		//----------------------------------------------------------------------------------
		private void FlagMenuItem_Click
		(
		object			sender, 
		EventArgs		e
		)
		//----------------------------------------------------------------------------------
		{
		// The flag comes from the clicked item's Tag, which _CreateFlagMenuItem set to an
		// AcctStmtEntryFlag.
		ToolStripMenuItem aMenuItem	= (ToolStripMenuItem)sender;
		ModelObjectList vLabelled	= GridGetSelection();
		if (vLabelled.Count > 0)
			_SetFlag(vLabelled, (AcctStmtEntryFlag)aMenuItem.Tag);
		}

		//----------------------------------------------------------------------------------
		private void StmtView_Changed
		(
		object					sender,
		EventArgs				e
		)
		//----------------------------------------------------------------------------------
		{
		// Called through the statement view's Changed event while the view is active.
		RefreshView();
		}

		//----------------------------------------------------------------------------------
		private void _ShowSelectedEntry
		(
		AcctStmtEntry			aEntry
		)
		//----------------------------------------------------------------------------------
		{
		// Opening an entry marks it read first, so the grid shows it as read when it refreshes.
		if (aEntry == null)
			return;
		_SetReadStatus(aEntry);
		m_aPayments.ShowPaymt(aEntry);
		}

		//----------------------------------------------------------------------------------
		private void _EditSelectedEntry
		(
		AcctStmtEntry			aEntry
		)
		//----------------------------------------------------------------------------------
		{
		// Editing marks the entry read first as well, then hands it to Payments for editing.
		if (aEntry == null)
			return;
		_SetReadStatus(aEntry);
		m_aPayments.EditPaymt(aEntry);
		}

		//----------------------------------------------------------------------------------
		private void _DeleteSelectedEntries
		(
		ModelObjectList			vStmtEntries
		)
		//----------------------------------------------------------------------------------
		{
		// The message depends on the case. A complete split asks for confirmation to delete the
		// split. A selection with only part of a split shows an error and deletes nothing.
		// Otherwise a single entry or several entries get their own warning, and ShowWarning's
		// result decides.
		bool fCompleteSplit = AcctStmt.IsCompleteSplit(vStmtEntries);
		bool fContainsSlaveOnly = AcctStmt.ContainsSplitSlave(vStmtEntries);

		bool fDeleteConfirmed;
		if (fCompleteSplit)
			{
			fDeleteConfirmed = 
				Txt.ShowWarning("ViewAcct_DeleteSplit");
			}
		else if (fContainsSlaveOnly)
			{
			Txt.ShowError("ViewAcct_DeletePartialSplit");
			fDeleteConfirmed = false;
			}
		else if (vStmtEntries.Count == 1)
			{
			fDeleteConfirmed =
				Txt.ShowWarning("ViewAcct_DeleteEntry");
			}
		else
			{
			fDeleteConfirmed =
				Txt.ShowWarning("ViewAcct_DeleteEntries");
			}
			
		if (!fDeleteConfirmed)
			return;

		// A selection can hold entries from several accounts, so they are grouped by statement and
		// each statement removes only its own entries. For example, three entries of account A and
		// one of account B cause two RemoveStmtEntries calls. Accounts without a statement are
		// skipped.
		foreach (Acct aAcct in Model.Accts)
			{
			AcctStmt aStmt = aAcct.Stmt;
			if (aStmt != null)
				{
				ModelObjectList vStmtEntriesOfAcct = new ModelObjectList();
				foreach (AcctStmtEntry aStmtEntry in vStmtEntries)
					{
					if (aStmtEntry.Stmt == aStmt)
						vStmtEntriesOfAcct.Add(aStmtEntry);
					}

				if (vStmtEntriesOfAcct.Count > 0)
					{
					aStmt.RemoveStmtEntries(vStmtEntriesOfAcct);
					}
				}
			}
		}

		//----------------------------------------------------------------------------------
		private AcctStmtEntry _GetSelectedSplitMaster()
		//----------------------------------------------------------------------------------
		{
		// A master is found only for a single row or for a selection forming a complete split. It
		// is always worked out from the first selected entry, and null is returned otherwise.
		AcctStmtEntry aSplitMaster = null;
		ModelObjectList vSelection = GridGetSelection();
		if (vSelection != null && vSelection.Count > 0)
			{
			if (vSelection.Count == 1 || AcctStmt.IsCompleteSplit(vSelection))
				{
				aSplitMaster = AcctStmtView.GetSplitMaster((AcctStmtEntry)vSelection[0]);
				}
			}

		return aSplitMaster;
		}

		//----------------------------------------------------------------------------------
		private void _SplitEdit
		(
		AcctStmtEntry			aSplitMaster
		)
		//----------------------------------------------------------------------------------
		{
		m_aPayments.EditSplit(aSplitMaster);
		}

		//----------------------------------------------------------------------------------
		private void _BatchUndo
		(
		AcctStmtEntry			aBatchMaster
		)
		//----------------------------------------------------------------------------------
		{
		bool fUndoConfirmed = 
			Txt.ShowWarning("ViewAcct_BatchUndoWarning");

		if (fUndoConfirmed)
			{
			// After the split is removed from its statement, the grid selection is set to the
			// former master's OID.
			aBatchMaster.Stmt.SplitDelete(aBatchMaster);
			GridSetSelection(aBatchMaster.OID);
			}
		}

		//----------------------------------------------------------------------------------
		private ToolStripMenuItem _CreateFlagMenuItem
		(
		AcctStmtEntryFlag        nFlag
		)
		//----------------------------------------------------------------------------------
		{
		ToolStripMenuItem aMenuItem = new ToolStripMenuItem();
		// Text, image and Tag all come from the flag value. Every item shares the one click
		// handler.
		aMenuItem.Text				= AcctStmtEntryFlagConverter.GetDescription(nFlag);
		aMenuItem.Tag				= nFlag;
		aMenuItem.Image				= FlagComboBox.GetImage(nFlag);
		aMenuItem.Click				+= new EventHandler(FlagMenuItem_Click);
		return aMenuItem;
		}

		//----------------------------------------------------------------------------------
		private void _SetFlag
		(
		ModelObjectList			aSelection,
		AcctStmtEntryFlag		nFlag
		)
		//----------------------------------------------------------------------------------
		{
		// The first pass calls BeginUpdate and sets the flag and read state on every entry.
		// EndUpdate runs in the second pass only after all entries have changed. Setting any flag,
		// None included, also marks the entry read.
		foreach (AcctStmtEntry aStmtEntry in aSelection)
			{
			aStmtEntry.BeginUpdate();
			aStmtEntry.Flag = nFlag;
			aStmtEntry.ReadStatus = true;
			}
		foreach (AcctStmtEntry aStmtEntry in aSelection)
			{
			aStmtEntry.EndUpdate();
			}
		}
	
		//----------------------------------------------------------------------------------
		private void _NextFlag
		(
		AcctStmtEntry			aStmtEntry
		)
		//----------------------------------------------------------------------------------
		{
		// The order in which flags are cycled belongs to the entry's NextFlag, not to this view.
		aStmtEntry.NextFlag();
		}
		
		//----------------------------------------------------------------------------------
		private void _SetReadStatus
		(
		ModelObjectList			vSelection,
		bool					fReadStatus = true
		)
		//----------------------------------------------------------------------------------
		{
		// The default of true is what the space key and the mark-as-read item rely on. Both passes
		// follow the same BeginUpdate and EndUpdate pattern as _SetFlag.
		foreach (AcctStmtEntry aStmtEntry in vSelection)
			{
			aStmtEntry.BeginUpdate();
			aStmtEntry.ReadStatus = fReadStatus;
			}
		foreach (AcctStmtEntry aStmtEntry in vSelection)
			{
			aStmtEntry.EndUpdate();
			}
		}

		//----------------------------------------------------------------------------------
		private void _SetReadStatus
		(
		AcctStmtEntry			aEntry
		)
		//----------------------------------------------------------------------------------
		{
		// The single-entry overload sets the read state directly, without BeginUpdate and
		// EndUpdate.
		aEntry.ReadStatus = true;
		}
	
		//----------------------------------------------------------------------------------
		private bool _ContainsReadStatus
		(
		ModelObjectList			vSelection,
		bool					fReadStatus
		)
		//----------------------------------------------------------------------------------
		{
		// Returns true at the first entry whose read state matches, and false for an empty
		// selection.
		foreach (AcctStmtEntry aStmtEntry in vSelection)
			{
			if (aStmtEntry.ReadStatus == fReadStatus)
				return true;
			}
		return false;
		}

		//----------------------------------------------------------------------------------
		private void _PinCategory
		(
		ModelObjectList			vSelection
		)
		//----------------------------------------------------------------------------------
		{
		// Pinning uses the same two-pass BeginUpdate and EndUpdate pattern, so every entry is
		// pinned before any EndUpdate runs.
		foreach (AcctStmtEntry aStmtEntry in vSelection)
			{
			aStmtEntry.BeginUpdate();
			aStmtEntry.PinCategory();
			}
		foreach (AcctStmtEntry aStmtEntry in vSelection)
			{
			aStmtEntry.EndUpdate();
			}
		}

		//----------------------------------------------------------------------------------
		private bool _ContainsPinableCategory
		(
		ModelObjectList			vSelection
		)
		//----------------------------------------------------------------------------------
		{
		foreach (AcctStmtEntry aStmtEntry in vSelection)
			{
			// True as soon as one entry has a pinable category. An empty selection gives false.
			if (aStmtEntry.IsPinableCategory)
				return true;
			}
		return false;
		}

		//----------------------------------------------------------------------------------
		private void FilterButton_Opening
		(
		object 							aSender,
		CancelEventArgs					e
		)
		//----------------------------------------------------------------------------------
		{
		// With no filter active and no saved filters, there is nothing useful to show in the menu.
		// The click instead creates a new filter and cancels the drop-down.
		if (!m_aStmtView.FilterOn)
			{
			if (m_vFilters == null || m_vFilters.Count == 0)
				{
				FilterCreateMenuItem_Click(aSender, EventArgs.Empty);
				e.Cancel = true;
				return;
				}
			}
		// The menu is rebuilt on each opening, so it always lists the current saved filters.
		_UpdateFilterMenu();
		}

		//----------------------------------------------------------------------------------
		private void FilterMenu_Opening
		(
		object 							sender,
		CancelEventArgs					e
		)
		//----------------------------------------------------------------------------------
		{
		// Disable is enabled only while a filter is active.
		m_aFilterDisableMenuItem.Enabled = m_aStmtView.FilterOn;
		}

		//----------------------------------------------------------------------------------
		private void FilterDisableMenuItem_Click
		(
		object 							sender,
		EventArgs						e
		)
		//----------------------------------------------------------------------------------
		{
		_FilterOff();
		}

		//----------------------------------------------------------------------------------
		private void FilterCreateMenuItem_Click
		(
		object 							sender,
		EventArgs						e
		)
		//----------------------------------------------------------------------------------
		{
		// A fresh filter over the model becomes the active one. The panel is pointed at it before
		// _FilterOn makes the panel visible.
		m_aStmtView.Filter = new AcctStmtFilter(Model);
		m_aFilterPanel.SetFilter(m_aStmtView.Filter);
		_FilterOn();
		}
		
		//--------------------------------------------------------------------------------------
		private void FilterMenuItem_Click
		(
		object 					aSender,
		EventArgs				e
		)
		//--------------------------------------------------------------------------------------
		{
		ToolStripMenuItem aMenuItem	= (ToolStripMenuItem)aSender;
		AcctStmtFilter aFilter = (AcctStmtFilter)aMenuItem.Tag;
		// The active filter is set to the result of aFilter.Clone(), not to the instance held in
		// the saved collection.
		m_aStmtView.Filter = aFilter.Clone();
		m_aFilterPanel.SetFilter(m_aStmtView.Filter);
		_FilterOn();
		}
		
		//--------------------------------------------------------------------------------------
		private void FilterSaveButton_Click
		(
		object 					sender,
		EventArgs				e
		)
		//--------------------------------------------------------------------------------------
		{
		AcctStmtFilter aFilter			= m_aStmtView.Filter;

		//--------------------------------------
		// Edit name
		//--------------------------------------
		FilterSavePanel aFilterSavePanel = new FilterSavePanel(Model);

		// The active filter is opened in FilterSavePanel in New mode. The button text is refreshed
		// afterwards so that the name and the delete button's state match what was saved.
		MainForm.ShowForm(aFilterSavePanel, aFilter, FormMode.New);
		_UpdateFilterButtonText();
		}
		
		//--------------------------------------------------------------------------------------
		private void FilterDeleteButton_Click
		(
		object 					sender,
		EventArgs				e
		)
		//--------------------------------------------------------------------------------------
		{
		AcctStmtFilter aFilter = m_aStmtView.Filter;
		string sFilterName = aFilter.FilterName;
		// Delete acts only when the active filter's name is found in the saved collection. An
		// unsaved filter returns without any prompt.
		AcctStmtFilter aOldFilter = m_vFilters.FindFilter(sFilterName);
		if (aOldFilter == null)
			return;

		bool fDeleteConfirmed = 
			Txt.ShowWarning("ViewAcct_ConfirmDeleteFilter", sFilterName);

		if (fDeleteConfirmed)
			{
			// The filter is turned off before it is removed. Afterwards a blank filter replaces
			// it, so the panel no longer shows the deleted filter.
			_FilterOff();

			m_vFilters.Remove(aOldFilter);
			m_aStmtView.Filter = new AcctStmtFilter(Model);
			m_aFilterPanel.SetFilter(m_aStmtView.Filter);
			}
		}
		
		//--------------------------------------------------------------------------------------
		private void _FilterOn()
		//--------------------------------------------------------------------------------------
		{
		// The four steps go together: the flag in the statement view, the panel's visibility, the
		// button text, and a relayout because the status rows move with the panel.
		m_aStmtView.FilterOn = true;
		m_aFilterPanel.Visible = true;
		_UpdateFilterButtonText();
		this.PerformLayout();
		}

		//--------------------------------------------------------------------------------------
		private void _FilterOff()
		//--------------------------------------------------------------------------------------
		{
		// This mirrors _FilterOn. With the panel hidden, OnLayout puts the status rows back at the
		// bottom of the view.
		m_aStmtView.FilterOn = false;
		m_aFilterPanel.Visible = false;
		_UpdateFilterButtonText();
		this.PerformLayout();
		}

		//--------------------------------------------------------------------------------------
		private void _UpdateFilterButtonText()
		//--------------------------------------------------------------------------------------
		{
		if (m_aStmtView.FilterOn)
			{
			string sFilterName = m_aStmtView.Filter.FilterName;
			// The button reads the filter label, a colon and the active filter's name.
			m_aFilterButton.Text = Txt.Get("ViewAcct_Filter") + ": " + sFilterName;

			// The checked theme colours are applied only when the theme defines them. An empty
			// colour leaves the current one in place.
			if (!Theme.ButtonCheckedBackColor.IsEmpty)
				m_aFilterButton.BackColor = Theme.ButtonCheckedBackColor;
			if (!Theme.ButtonCheckedForeColor.IsEmpty)
				m_aFilterButton.ForeColor = Theme.ButtonCheckedForeColor;
			if (!Theme.ButtonCheckedBorderColor.IsEmpty)
				m_aFilterButton.BorderColor = Theme.ButtonCheckedBorderColor;

			m_aFilterSaveButton.Enabled = true;
			// Save is always available while a filter is active. Delete only when a saved filter
			// with the same name exists.
			m_aFilterDeleteButton.Enabled = m_vFilters.FindFilter(sFilterName) != null;
			}
		else
			{
			m_aFilterButton.Text = Txt.Get("ViewAcct_Filter");
			m_aFilterButton.BackColor = Theme.ButtonBackColor;
			m_aFilterButton.ForeColor = Theme.ButtonForeColor;
			m_aFilterButton.BorderColor = Theme.ButtonBorderColor;

			m_aFilterSaveButton.Enabled = false;
			m_aFilterDeleteButton.Enabled = false;
			}
		}

		//--------------------------------------------------------------------------------------
		private void _UpdateFilterMenu()
		//--------------------------------------------------------------------------------------
		{
		// Clear and rebuild each time. The disable and create items are reused, while a new item,
		// with its filter in Tag, is created for every saved filter.
		m_aFilterMenu.Items.Clear();
		m_aFilterMenu.Items.Add(m_aFilterDisableMenuItem);
		m_aFilterMenu.Items.Add(m_aFilterCreateMenuItem);
		if (m_vFilters != null && m_vFilters.Count > 0)
			{
			m_aFilterMenu.Items.Add(new ToolStripSeparator());
			foreach (AcctStmtFilter aFilter in m_vFilters)
				{
				ToolStripMenuItem aMenuItem	= new ToolStripMenuItem();;
				aMenuItem.Text	= aFilter.FilterName;
				aMenuItem.Tag	= aFilter;
				aMenuItem.Click	+= new EventHandler(FilterMenuItem_Click);
				m_aFilterMenu.Items.Add(aMenuItem);
				}
			}
		}

		//----------------------------------------------------------------------------------
		protected override ReportDocument OnCreateReport
		(
		bool					fSelectionOnly
		)
		//----------------------------------------------------------------------------------
		{
		// null is passed unless only the selection is to be printed, in which case the grid's
		// selected row indices are passed.
		int[] anArray			= null;
		if (fSelectionOnly)
			{
			anArray				= GridGetSelectedIndices();
			}
		return m_aStmtView.CreateReport(anArray);
		}

		//==================================================================================
		// Private Fields.
		//==================================================================================

		private ToolStripMenuItem			m_aEditMenuItem;
		private ToolStripMenuItem			m_aDeleteMenuItem;
		private ToolStripMenuItem			m_aSplitMenuItem;
		private ToolStripMenuItem			m_aBatchMasterMenuItem;
		private ToolStripMenuItem			m_aBatchReconcileMenuItem;
		private ToolStripMenuItem			m_aBatchUndoMenuItem;
		private ToolStripMenuItem			m_aMarkAsReadMenuItem;
		private ToolStripMenuItem			m_aMarkAsUnreadMenuItem;
		private ToolStripMenuItem			m_aFlagMenuItem;
		private ToolStripMenuItem			m_aFlagRedMenuItem;
		private ToolStripMenuItem			m_aFlagBlueMenuItem;
		private ToolStripMenuItem			m_aFlagYellowMenuItem;
		private ToolStripMenuItem			m_aFlagGreenMenuItem;
		private ToolStripMenuItem			m_aFlagGrayMenuItem;
		private ToolStripMenuItem			m_aFlagPurpleMenuItem;
		private ToolStripMenuItem			m_aFlagOKMenuItem;
		private ToolStripMenuItem			m_aFlagNoneMenuItem;
		private ToolStripMenuItem			m_aPinCategoryMenuItem;
		/// <summary>
		/// The upper label and value pair shows the opening balance. The lower pair shows the
		/// statement view's status label and value.
		/// </summary>
		private Label						m_aUpperStatusLabel;
		private TextBox						m_aUpperStatusValue;
		private Label						m_aStatusLabel;
		private TextBox						m_aStatusValue;
		/// <summary>
		/// The single category popup reused for every category click.
		/// </summary>
		private CategoryPopup				m_aCategoryPopup;
		private FilterPanel					m_aFilterPanel;
		private Galvira.Telvolix.TelvolixMenuButton	m_aFilterButton;
		private ContextMenuStrip			m_aFilterMenu;
		private ToolStripMenuItem			m_aFilterDisableMenuItem;
		private ToolStripMenuItem			m_aFilterCreateMenuItem;
		private Galvira.Telvolix.TelvolixButton	m_aFilterSaveButton;
		private Galvira.Telvolix.TelvolixButton	m_aFilterDeleteButton;
		/// <summary>
		/// m_aPayments and m_vFilters are taken from the main form in the constructor. m_aStmtView
		/// is created there and disposed in Dispose.
		/// </summary>
		private Payments					m_aPayments;
		private AcctStmtFilters				m_vFilters;
		private AcctStmtView				m_aStmtView;
		}
	}
