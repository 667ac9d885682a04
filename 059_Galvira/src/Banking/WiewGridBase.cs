/*
 * Shows model objects in a WPF data grid. A derived class calls GridInitialize to build the grid,
 * an optional status bar for the selection, a category popup and context menus, and it supplies
 * rows through OnRefillGrid. Activating the view builds columns from the table layout, fills and
 * stretches the grid, and on first activation moves to the newest object; deactivating writes
 * column widths back to the layout. A refresh refills the data but keeps the selection, the
 * current cell and focus where those objects remain. Grid key and mouse events go to virtual hooks
 * whose defaults open objects, run context-menu commands, mark items read, expand chevrons or open
 * the category popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.FinBanks;
using Galvira.FinModel;
using Galvira.Printing;

using ContextMenu = Galvira.BankingForms.ContextMenu;
using StatusBar = System.Windows.Controls.Primitives.StatusBar;
using DataGridCellsPresenter = System.Windows.Controls.Primitives.DataGridCellsPresenter;

namespace Galvira.Banking
{
	public abstract class WiewGridBase : WiewBase, IContextMenuTableActions, IWiewGridBaseCategoryPopupHost
	{
		/// <summary>
		/// Created in GridInitialize; nearly every other member dereferences it, so GridInitialize
		/// must run before the view is first activated.
		/// </summary>
		ModelObjectDataGrid m_aDataGrid;

		StatusBar m_aStatusBar;
		TextBlock m_aCountStatusLabel;
		TextBlock m_aTotalStatusLabel;

		WiewGridBaseCategoryPopup m_aCategoryPopup;
		/// <summary>
		/// Current item and column saved when the category popup opens, restored by
		/// CategoryPopup_Closed and then cleared.
		/// </summary>
		ModelObject m_aCategoryPopupItem;
		DataGridColumn m_aCategoryPopupColumn;

		ContextMenu m_aModelContextMenu;

		TableLayout m_aTableLayout;

		/// <summary>
		/// Set after the first activation so later activations do not jump back to the newest
		/// object.
		/// </summary>
		bool m_fDidInitialScrollToNewest;

		/// <summary>
		/// Returns the objects to show; called on every activation and refresh, and the grid sorts
		/// them by the view's sort column and order.
		/// </summary>
		protected abstract ModelObject[] OnRefillGrid();

		/// <summary>
		/// Called by the Enter and double-click defaults with a new Payments form built on
		/// MainForm.
		/// </summary>
		protected abstract void OnShowObject(BankingForms.Payments aPayments, ModelObject aModelObject);

		protected WiewGridBase(MainForm aMainForm, ViewID nViewID)
				: base(aMainForm, nViewID)
		{
		}

		/// <summary>
		/// Detaches every grid handler added in GridInitialize, releases the grid's items and
		/// context menu, disposes the owned model context menu, and only then disposes the base.
		/// </summary>
		public override void Dispose()
		{
			if (m_aDataGrid != null)
			{
				// Listeners

				m_aDataGrid.SelectionChanged -= DataGrid_SelectionChanged;
				m_aDataGrid.ColumnReordered -= DataGrid_ColumnReordered;
				m_aDataGrid.PreviewKeyDown -= DataGrid_PreviewKeyDown;
				m_aDataGrid.KeyDown -= DataGrid_KeyDown;
				m_aDataGrid.TextInput -= DataGrid_TextInput;
				m_aDataGrid.PreviewMouseLeftButtonDown -= DataGrid_PreviewMouseLeftButtonDown;
				m_aDataGrid.MouseLeftButtonUp -= DataGrid_MouseLeftButtonUp;
				m_aDataGrid.MouseDoubleClick -= DataGrid_MouseDoubleClick;

				m_aDataGrid.UnselectAll();
				m_aDataGrid.ItemsSource = null;
				m_aDataGrid.ContextMenu = null;

				m_aDataGrid = null;
			}

			if (m_aModelContextMenu != null)
			{
				m_aModelContextMenu.Dispose();
				m_aModelContextMenu = null;
			}

			m_aStatusBar = null;
			m_aCountStatusLabel = null;
			m_aTotalStatusLabel = null;

			m_aCategoryPopup = null;
			m_aCategoryPopupItem = null;
			m_aCategoryPopupColumn = null;

			m_aTableLayout = null;

			base.Dispose();
		}

		/// <summary>
		/// Order matters: columns are built from the layout before data is set, and stretching runs
		/// after both.
		/// </summary>
		protected override void OnActivateView()
		{
			// Build DataGrid

			m_aDataGrid.GridSetup(m_aTableLayout);

			// Fill DataGrid

			_GridRefresh();

			// Stretch DataGrid

			m_aDataGrid.GridResizeStretchColumns();

			// Scroll

			if (!m_fDidInitialScrollToNewest)
			{
				OnScrollToNewest();
				m_fDidInitialScrollToNewest = true;
			}
		}

		/// <summary>
		/// Stores widths in the layout so the next activation's GridSetup and any report use them.
		/// </summary>
		protected override void OnDeactivateView()
		{
			// Save column widths

			_UpdateStoredTableColumnWidths();
		}

		/// <summary>
		/// Captures selection, focus and current cell before the refill replaces the grid data,
		/// then restores them against the new data.
		/// </summary>
		protected override void OnRefreshView()
		{
			// Backup state

			ModelObjectList vSelection = GridGetSelection();
			bool fHadFocus = m_aDataGrid.IsKeyboardFocusWithin;

			ModelObject oObject = (ModelObject)m_aDataGrid.CurrentItem;
			DataGridColumn oColumn = m_aDataGrid.CurrentColumn;

			// Refresh

			_GridRefresh();

			GridSetSelection(vSelection);

			// Move current cell to first remaining selected item, otherwise to newest object

			if (Array.IndexOf(m_aDataGrid.GridData, oObject) < 0)
			{
				ModelObjectList vNewSelection = GridGetSelection();

				if (vNewSelection != null && vNewSelection.Count > 0)
				{
					oObject = vNewSelection[0];
				}
				else
				{
					oObject = _GetNewestObject();
				}
			}

			// Focus is moved only if the grid had it before, so a background refresh does not take
			// focus from another control.
			GridSetCurrentCell(oObject, oColumn, fHadFocus);
		}

		protected override void OnSelectDefaultControl()
		{
			// Null when no current cell exists or its row container is not generated; the fallback
			// then sets the newest object as current.
			DataGridCell oCell = GridGetCurrentCell();

			if (oCell != null)
			{
				oCell.Focus();
			}
			else
			{
				OnScrollToNewest();
			}
		}

		protected override void OnScrollToNewest()
		{
			// Single-argument call, so the column-name overload runs: it keeps the current column
			// or falls back to the first visible one.
			GridSetCurrentCell(_GetNewestObject());
		}

		public void SelectCategory(Category aNewCategory)
		{
			FinModel.Util.SelectCategory(GridGetSelection(), aNewCategory);
		}

		protected void GridInitialize(
				int                    nLinesPerRow,
				bool                   fMultiSelect,
				bool                   fStatusValue,
				System.Windows.Style   aRowStyle = null
			)
		{
			// DataGrid

			m_aTableLayout = ModelObjectView.TableLayout;

			// The category popup is created only when the layout has a Category or CategoryIcon
			// column; otherwise _ShowCategoryPopup does nothing.
			if ((m_aTableLayout.FindColumn("Category") != null) || (m_aTableLayout.FindColumn("CategoryIcon") != null))
			{
				m_aCategoryPopup = new WiewGridBaseCategoryPopup(this, ViewID, CategoryTreeView.ItemStyle.Normal);
				m_aCategoryPopup.Closed += CategoryPopup_Closed;
				AddPopup(m_aCategoryPopup);
			}

			m_aDataGrid = 
				new ModelObjectDataGrid(
						ModelObjectView,
						nLinesPerRow,
						fMultiSelect,
						aRowStyle
					);

			// Status bar

			if (fStatusValue)
			{
				m_aCountStatusLabel = new TextBlock();
				m_aCountStatusLabel.Foreground = new SolidColorBrush(AppThemeImplBase<Color>.Singleton.ShinyColorTextPrimary);
				m_aCountStatusLabel.Margin = new Thickness(4, 0, 0, 0);

				m_aTotalStatusLabel = new TextBlock();
				m_aTotalStatusLabel.Foreground = new SolidColorBrush(AppThemeImplBase<Color>.Singleton.ShinyColorTextPrimary);
				m_aTotalStatusLabel.Margin = new Thickness(4, 0, 0, 0);

				m_aStatusBar = new StatusBar();
				m_aStatusBar.Background = new SolidColorBrush(AppThemeImplBase<Color>.Singleton.ShinyColorBackgroundSelected);
				// Hidden until _UpdateStatusStrip sees two or more selected rows.
				m_aStatusBar.Visibility = System.Windows.Visibility.Collapsed;
				System.Windows.Controls.DockPanel.SetDock(m_aStatusBar, Dock.Bottom);

				m_aStatusBar.Items.Add(m_aCountStatusLabel);
				m_aStatusBar.Items.Add(m_aTotalStatusLabel);
			}

			// Content

			DockPanel aContent = new DockPanel();

			aContent.LastChildFill = true;
			// Added before the grid so LastChildFill gives the grid the space left above the
			// docked status bar.
			if (m_aStatusBar != null) aContent.Children.Add(m_aStatusBar);
			aContent.Children.Add(m_aDataGrid);

			SetContent(aContent);

			// Listeners

			m_aDataGrid.SelectionChanged += DataGrid_SelectionChanged;
			m_aDataGrid.ColumnReordered += DataGrid_ColumnReordered;
			m_aDataGrid.PreviewKeyDown += DataGrid_PreviewKeyDown;
			m_aDataGrid.KeyDown += DataGrid_KeyDown;
			m_aDataGrid.TextInput += DataGrid_TextInput;
			m_aDataGrid.PreviewMouseLeftButtonDown += DataGrid_PreviewMouseLeftButtonDown;
			m_aDataGrid.MouseLeftButtonUp += DataGrid_MouseLeftButtonUp;
			m_aDataGrid.MouseDoubleClick += DataGrid_MouseDoubleClick;

			// ContextMenu

			m_aModelContextMenu = 
					ContextMenuFactory.CreateModelContextMenu(
							ViewID,
							MainForm,
							this
						);

			if (m_aModelContextMenu != null)
			{
				m_aModelContextMenu.Activated += ModelContextMenu_Activated;
				m_aModelContextMenu.SelectObjects += ModelContextMenu_SelectObjects;

				// Both the grid's right-click menu and the toolbar button read the selection
				// through GridGetSelection at use time.
				WiewGridBaseContextMenu oDataGridContextMenu =
						new WiewGridBaseContextMenu(
								this,
								m_aModelContextMenu,
								GridGetSelection
							);

				m_aDataGrid.ContextMenu = oDataGridContextMenu;

				AddContextMenuButton(m_aModelContextMenu, GridGetSelection);
			}
		}

		protected ModelObject[] GridData
		{
			get
			{
				return m_aDataGrid.GridData;
			}
		}

		/// <summary>
		/// Returns null unless exactly one row is selected.
		/// </summary>
		internal ModelObject GridGetSingleSelection()
		{
			ModelObjectList vSelection = GridGetSelection();

			if ((vSelection != null))
			{
				if ((vSelection.Count == 1))
				{
					return vSelection[0];
				}
			}

			return null;
		}

		/// <summary>
		/// Copies the grid's selected items into a new list in selection order, casting each to
		/// ModelObject; an empty list, not null, means nothing is selected.
		/// </summary>
		protected ModelObjectList GridGetSelection()
		{
			var aSelection = m_aDataGrid.SelectedItems;

			int nCount = aSelection.Count;
			ModelObjectList aList = new ModelObjectList(nCount);

			for (int i = 0; i < nCount; i++)
			{
				ModelObject oObject = (ModelObject)aSelection[i];
				aList.Add(oObject);
			}

			return aList;
		}

		/// <summary>
		/// Null or empty clears the selection; anything else goes to the overridable
		/// OnSetSelection.
		/// </summary>
		protected void GridSetSelection(ModelObjectList aSelection)
		{
			if ((aSelection != null) && (aSelection.Count > 0))
			{
				OnSetSelection(aSelection);
			}
			else
			{
				m_aDataGrid.UnselectAll();
			}
		}

		/// <summary>
		/// Finds the visual cell for the current cell, or for row 0 and the first visible column
		/// when no current cell is set. Scrolling the current cell into view first lets its row
		/// container be generated; a row that is still not realised gives null.
		/// </summary>
		protected DataGridCell GridGetCurrentCell()
		{
			DataGridCell oCell = null;

			int nCurRow = -1;
			int nCurCol = -1;

			DataGridCellInfo oCellInfo = m_aDataGrid.CurrentCell;

			if (oCellInfo.IsValid)
			{
				ModelObject vObject = oCellInfo.Item as ModelObject;

				nCurRow = Array.IndexOf(m_aDataGrid.GridData, vObject);
				nCurCol = oCellInfo.Column.DisplayIndex;

				m_aDataGrid.ScrollIntoView(oCellInfo.Item, oCellInfo.Column);
			}
			else if (m_aDataGrid.GridData.Length > 0)
			{
				nCurRow = 0;

				ModelObjectDataGridColumn oColumn = _GetFirstVisibleColumn();

				if (oColumn != null)
				{
					nCurCol = oColumn.DisplayIndex;
				}
			}

			if ((nCurRow >= 0) && (nCurCol >= 0))
			{
				DataGridRow oRow = 
						m_aDataGrid.ItemContainerGenerator.ContainerFromIndex(nCurRow)
								as DataGridRow;

				if (oRow != null)
				{
					// Walk down the visual tree to find a DataGridCellsPresenter

					DataGridCellsPresenter oPresenter = _FindVisualChild<DataGridCellsPresenter>(oRow);

					if (oPresenter != null)
					{
						oCell = oPresenter.ItemContainerGenerator.ContainerFromIndex(nCurCol) as DataGridCell;
					}
				}
			}

			return oCell;
		}

		/// <summary>
		/// A named column is used only if it exists and is visible; otherwise the current column,
		/// and failing that the first visible column, is used.
		/// </summary>
		protected bool GridSetCurrentCell(ModelObject aModelObject, string sColumnName = null)
		{
			if (aModelObject == null) return false;

			ModelObjectDataGridColumn oColumn = (ModelObjectDataGridColumn) m_aDataGrid.CurrentColumn;

			if (!String.IsNullOrEmpty(sColumnName))
			{
				oColumn = _GridFindColumn(sColumnName);
				if ((oColumn != null) && (oColumn.Visibility != Visibility.Visible)) oColumn = null;
			}

			if (oColumn == null)
			{
				oColumn = _GetFirstVisibleColumn();
			}

			return GridSetCurrentCell(aModelObject, oColumn);
		}

		protected void GridSetCurrentItem(ModelObject aModelObject)
		{
			if (aModelObject != null)
			{
				m_aDataGrid.CurrentItem = aModelObject;
			}
		}


		/// <summary>
		/// Returns false only when there is no object to move to; an object missing from the grid
		/// data is replaced by the newest object.
		/// </summary>
		protected bool GridSetCurrentCell(ModelObject aModelObject, DataGridColumn aColumn, bool fSetFocus = true)
		{
			if (aModelObject == null) return false;

			if (Array.IndexOf(m_aDataGrid.GridData, aModelObject) < 0)
			{
				aModelObject = _GetNewestObject();
				if (aModelObject == null) return false;
			}

			// Any exception while setting the current cell or focusing is ignored, and the method
			// still returns true.
			try
			{
				m_aDataGrid.CurrentItem = aModelObject;
				m_aDataGrid.CurrentColumn = aColumn;
				m_aDataGrid.ScrollIntoView(aModelObject, aColumn);
	
				// Make cell focused - not just its row
	
				if (fSetFocus)
				{
					GridFocus();
				}
			}
			catch (Exception)
			{
			}

			return true;
		}

		/// <summary>
		/// Focuses the cell itself so keyboard input goes to it; returns false when the cell is not
		/// available or refuses focus.
		/// </summary>
		protected bool GridFocus()
		{
			bool fIsFocused = false;

			DataGridCell oCell = GridGetCurrentCell();
			if (oCell != null)
			{
				fIsFocused = oCell.Focus();
			}

			return fIsFocused;
		}

		protected virtual void OnSelectionChanged()
		{
			if (m_aStatusBar != null)
			{
				_UpdateStatusStrip();
			}
		}

		/// <summary>
		/// Single mode applies only a one-item list. Other modes clear first and then add each
		/// item, but a list of 1000 or more items leaves the grid with nothing selected.
		/// </summary>
		protected virtual void OnSetSelection(ModelObjectList aSelection)
		{
			switch (m_aDataGrid.SelectionMode)
			{
				case DataGridSelectionMode.Single:
					if (aSelection.Count == 1)
					{
						m_aDataGrid.SelectedItem = aSelection[0];
					}
					break;

				default:
					m_aDataGrid.UnselectAll();
					if (aSelection.Count < 1000)
					{
						foreach (ModelObject oObject in aSelection)
						{
							m_aDataGrid.SelectedItems.Add(oObject);
						}
					}
					break;
			}
		}

		protected virtual bool OnKeyDownEnter(ModelObject aObject)
		{
			OnShowObject(new BankingForms.Payments(MainForm), aObject);
			return true;
		}

		/// <summary>
		/// Runs the context-menu item bound to F2 for this object once its enabled state is
		/// refreshed; returns true whenever such an item exists, so the key is consumed even when
		/// the item is disabled.
		/// </summary>
		protected virtual bool OnKeyDownF2(ModelObject aObject)
		{
			if (m_aModelContextMenu == null) return false;

			ContextMenuItem oMenuItem = m_aModelContextMenu.FindShortcutKey(CommandShortcutKey.F2) as ContextMenuItem;

			if (oMenuItem != null)
			{
				ModelObjectList vSelection = new ModelObjectList(aObject);

				oMenuItem.RefreshEnabledState(vSelection);

				if (oMenuItem.IsEnabled)
				{
					GridSetCurrentCell(aObject);
					oMenuItem.Execute(vSelection);
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same pattern as F2 for the Delete shortcut, applied to the whole selection.
		/// </summary>
		protected virtual bool OnKeyDownDelete(ModelObjectList vSelection)
		{
			if (m_aModelContextMenu == null) return false;

			ContextMenuItem oMenuItem = m_aModelContextMenu.FindShortcutKey(CommandShortcutKey.Delete) as ContextMenuItem;

			if (oMenuItem != null)
			{
				oMenuItem.RefreshEnabledState(vSelection);

				if (oMenuItem.IsEnabled)
				{
					oMenuItem.Execute(vSelection);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Marks the selection read; for a single row that changed, the cursor advances, e.g. from
		/// row 3 to row 4, so repeated Space walks down the list.
		/// </summary>
		protected virtual bool OnKeyDownSpace(ModelObjectList vSelection)
		{
			bool fDidSetReadStatus = FinModel.Util.SetReadStatus(vSelection, true);

			if (fDidSetReadStatus && (vSelection.Count == 1))
			{
				_GridNextRow();
			}

			return fDidSetReadStatus;
		}

		protected virtual bool OnKeyDown(Key nKey, ModifierKeys nModifiers)
		{
			return false;
		}

		protected virtual bool OnKeyPress(char chKeyChar)
		{
			return false;
		}

		/// <summary>
		/// Runs in the preview phase; returning true marks the event handled so the grid does not
		/// start selection or editing, used for chevron clicks that expand or collapse a Paymt.
		/// </summary>
		protected virtual bool OnMouseButtonDown(WiewGridBaseClickContext aContext)
		{
			if (aContext.ColumnTag == "Chevron")
			{
				var oPaymt = aContext.Object as Paymt;

				if (oPaymt != null)
				{
					m_aDataGrid.CurrentItem = oPaymt;

					switch (oPaymt.ChevronType)
					{
						case ModelChevronType.Expand:
							oPaymt.Expand(true);
							break;

						case ModelChevronType.Collapse:
							oPaymt.Expand(false);
							break;
					}

					return true;        // Doesn't start the row edit
				}
			}

			return false;
		}

		/// <summary>
		/// Runs on button release; a click in a Category or CategoryIcon cell opens the category
		/// popup for that row with no placement target.
		/// </summary>
		protected virtual void OnClick(WiewGridBaseClickContext aContext)
		{
			switch (aContext.ColumnTag)
			{
				case "Category":
				case "CategoryIcon":
					_ShowCategoryPopup(null, aContext.Object);
					break;
			}
		}

		protected virtual bool OnDoubleClick(WiewGridBaseClickContext aContext)
		{
			if (aContext.Object != null)
			{
				OnShowObject(new BankingForms.Payments(MainForm), aContext.Object);
				return true;
			}

			return false;
		}

		protected virtual void OnModelContextMenuActivated(ContextMenuItem aMenuItem, ModelObjectList vSelectedObjects)
		{
		}

		#region Private Methods

		void DataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			OnSelectionChanged();

			e.Handled = true;
		}

		void DataGrid_ColumnReordered(object sender, System.Windows.Controls.DataGridColumnEventArgs e)
		{
			var oModelObjectDataGridColumn = e.Column as ModelObjectDataGridColumn;
			TableColumn oColumn = (oModelObjectDataGridColumn != null ? oModelObjectDataGridColumn.TableColumn : null);

			if (oColumn != null)
			{
				oColumn.DisplayIndex = e.Column.DisplayIndex;
			}
		}

		/// <summary>
		/// Enter and Delete are taken in the preview phase, so the grid's own handling of these
		/// keys runs only when the hooks return false.
		/// </summary>
		void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+Tab is always consumed, even if there is no left toolbar to focus.
			if ((e.Key == Key.Tab) && (Keyboard.Modifiers == ModifierKeys.Control))
			{
				if (LeftToolBar != null)
				{
					LeftToolBar.Focus();
				}

				e.Handled = true;
				return;
			}

			// With any modifier held, Enter and Delete are left to the grid.
			if (Keyboard.Modifiers != 0) return;

			int nSelections = m_aDataGrid.SelectedItems.Count;

			switch (e.Key)
			{
				case Key.Return:
					if (nSelections == 1)
					{
						e.Handled = OnKeyDownEnter(GridGetSingleSelection());
					}
					break;

				case Key.Delete:
					if (nSelections > 0)
					{
						e.Handled = OnKeyDownDelete(GridGetSelection());
					}
					break;
			}
		}

		/// <summary>
		/// Keys in the listed cases reach OnKeyDown only through the default branch, so F2, F7,
		/// Space and K never reach it, even when their conditions fail.
		/// </summary>
		void DataGrid_KeyDown(object sender, KeyEventArgs e)
		{
			int nSelections = m_aDataGrid.SelectedItems.Count;

			switch (e.Key)
			{
				case Key.F2:
					if ((Keyboard.Modifiers == 0) && (nSelections == 1))
					{
						e.Handled = OnKeyDownF2(GridGetSingleSelection());
					}
					break;

				case Key.F7:
					if (Keyboard.Modifiers == ModifierKeys.Control)
					{
						ModelObjectDataGridColumn oColumn =
								m_aDataGrid.CurrentColumn as ModelObjectDataGridColumn;

						if (oColumn != null)
						{
							m_aDataGrid.GridToggleSortColumn(oColumn);
							e.Handled = true;
						}
					}
					break;

				case Key.Space:
					if ((Keyboard.Modifiers == 0) && (nSelections > 0))
					{
						e.Handled = OnKeyDownSpace(GridGetSelection());
					}
					break;

				case Key.K:
					// With several rows selected GridGetSingleSelection gives null, so the popup
					// is prepared with no object; it is placed at the current cell.
					if ((Keyboard.Modifiers == ModifierKeys.Control) && (nSelections > 0))
					{
						var oCell = GridGetCurrentCell();
						_ShowCategoryPopup(oCell, GridGetSingleSelection());
						e.Handled = true;
					}
					break;

				default:
					e.Handled = OnKeyDown(e.Key, Keyboard.Modifiers);
					break;
			}
		}

		void DataGrid_TextInput(object sender, TextCompositionEventArgs e)
		{
			var sText = e.Text;
			// Only single-character input is passed on; longer text compositions are ignored.
			if (!string.IsNullOrEmpty(sText) && (sText.Length == 1))
			{
				e.Handled = OnKeyPress(sText[0]);
			}
		}

		void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var oClickContext = _GetCellClickContext(e);

			if (oClickContext != null)
			{
				e.Handled = OnMouseButtonDown(oClickContext);
			}
		}

		void DataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var oClickContext = _GetCellClickContext(e);

			if (oClickContext != null)
			{
				OnClick(oClickContext);
			}
		}

		void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var oClickContext = _GetCellClickContext(e);

			if (oClickContext != null)
			{
				e.Handled = OnDoubleClick(oClickContext);
			}
		}

		private void ModelContextMenu_Activated(object sender, ContextMenu.ActivatedArgs e)
		{
			var oMenuItem = e.MenuItem;
			var vSelectedObjects = e.SelectedObjects;

			OnModelContextMenuActivated(oMenuItem, vSelectedObjects);
		}

		/// <summary>
		/// Lets the context menu change the grid selection, through the same path as refresh
		/// restores.
		/// </summary>
		private void ModelContextMenu_SelectObjects(object sender, ContextMenu.ActivatedArgs e)
		{
			GridSetSelection(e.SelectedObjects);
		}

		/// <summary>
		/// Puts back the current cell saved when the popup opened and refocuses the grid; the grid
		/// checks are there because Dispose sets m_aDataGrid to null.
		/// </summary>
		private void CategoryPopup_Closed(object sender, System.EventArgs e)
		{
			if (m_aDataGrid != null)
			{
				m_aDataGrid.CurrentItem = m_aCategoryPopupItem;
				m_aDataGrid.CurrentColumn = m_aCategoryPopupColumn;
			}

			m_aCategoryPopupItem = null;
			m_aCategoryPopupColumn = null;

			if (m_aDataGrid != null)
			{
				GridFocus();
			}
		}
		#endregion Private Methods

		// IWiewGridBaseCategoryPopupHost

		public TableLayout TableLayout
		{
			get { return m_aTableLayout; }
		}

		public IModelObjectView TableView
		{
			get { return this.ModelObjectView; }
		}


		/// <summary>
		/// Deactivating before the reset stores the widths into the old layout first, so they are
		/// not written over the reset one; activating then rebuilds the grid from it.
		/// </summary>
		public void ResetColumns()
		{
			DeactivateView();

			m_aTableLayout.Reset();

			ModelObjectView.SetSortOrder(null, TableSortOrder.Ascending);

			ActivateView();
		}

		public void ResetSorting()
		{
			ModelObjectView.SetSortOrder(null, TableSortOrder.Ascending);
		}

		public void ChooseColumns()
		{
			var oColumnsWindow = new ViewGridBaseColumnsWindow(m_aTableLayout);
			oColumnsWindow.Owner = this.MainForm;

			// Only a confirmed dialog rebuilds the grid through deactivate and activate.
			if (oColumnsWindow.ShowDialog() == true)
			{
				DeactivateView();
				ActivateView();
			}
		}

		#region Helper Methods

		private void _GridRefresh()
		{
			m_aDataGrid.GridSetData(OnRefillGrid(), ModelObjectView.SortColumn, ModelObjectView.SortOrder);
		}

		/// <summary>
		/// Gives the first row, or the last when the view's default scroll position is Bottom; e.g.
		/// with 5 rows and Bottom, index 4. Returns null when there is no data.
		/// </summary>
		private ModelObject _GetNewestObject()
		{
			if (m_aDataGrid.GridData != null && m_aDataGrid.GridData.Length > 0)
			{
				int i = 0;

				if (ModelObjectView.DefaultScrollPosition == TableScrollPosition.Bottom)
					i = m_aDataGrid.GridData.Length - 1;

				return m_aDataGrid.GridData[i];
			}

			return null;
		}

		void _GridNextRow()
		{
			DataGridCellInfo oCellInfo = m_aDataGrid.CurrentCell;

			if (oCellInfo.IsValid)
			{
				ModelObject vObject = oCellInfo.Item as ModelObject;

				int nRow = Array.IndexOf(m_aDataGrid.GridData, vObject);

				// Nothing moves on the last row or when the current item is not in the data; the
				// new row becomes both current and the only selected item.
				if (nRow >= 0 && nRow < (m_aDataGrid.GridData.Length - 1))
				{
					vObject = m_aDataGrid.GridData[nRow + 1];

					m_aDataGrid.CurrentCell =
							new DataGridCellInfo(vObject, oCellInfo.Column);
					m_aDataGrid.SelectedItem = vObject;
				}
			}
		}

		/// <summary>
		/// Matches on the layout column's tag, not the header; returns null when no column has that
		/// tag.
		/// </summary>
		private ModelObjectDataGridColumn _GridFindColumn(string sColumnName)
		{
			foreach (var c in m_aDataGrid.Columns)
			{
				ModelObjectDataGridColumn oColumn = (ModelObjectDataGridColumn)c;

				if (oColumn.TableColumn.Tag == sColumnName)
				{
					return oColumn;
				}
			}

			return null;
		}

		/// <summary>
		/// Builds a click context only when the clicked element's DataContext is a ModelObject and
		/// a DataGridCell with a ModelObjectDataGridColumn is found above it; clicks elsewhere,
		/// such as on headers, give null.
		/// </summary>
		private WiewGridBaseClickContext _GetCellClickContext(MouseButtonEventArgs e)
		{
			FrameworkElement aOriginalSource = e.OriginalSource as FrameworkElement;
			if (aOriginalSource != null)
			{
				var oObject = aOriginalSource.DataContext as ModelObject;
				if (oObject != null)
				{
					FrameworkElement aParent = (FrameworkElement)VisualTreeHelper.GetParent(aOriginalSource);
					while (aParent != null)
					{
						var oCell = aParent as DataGridCell;
						if (oCell != null)
						{
							var oColumn = oCell.Column as ModelObjectDataGridColumn;
							if (oColumn != null)
							{
								return
									new WiewGridBaseClickContext()
									{
										EventArgs = e,
										Cell = oCell,
										Object = oObject,
										Column = oColumn,
										ColumnTag = oColumn.TableColumn.Tag,
									};
							}
						}

						aParent = (FrameworkElement)VisualTreeHelper.GetParent(aParent);
					}
				}
			}

			return null;
		}


		/// <summary>
		/// Up to one selected row hides the bar and clears both labels. Otherwise it sums the
		/// default-currency values of monetary items and skips other items; e.g. three rows of
		/// 10.00, -2.50 and a non-monetary object show count 3 and total 7.50.
		/// </summary>
		private void _UpdateStatusStrip()
		{
			var oSelection = m_aDataGrid.SelectedItems;

			int nSelections = oSelection.Count;

			if (nSelections <= 1)
			{
				m_aStatusBar.Visibility = System.Windows.Visibility.Collapsed;

				m_aCountStatusLabel.Text = null;
				m_aTotalStatusLabel.Text = null;
			}
			else
			{
				decimal decTotalValue = 0;

				foreach (var item in oSelection)
				{
					MonetaryObject oMonetaryObject = item as MonetaryObject;
					if (oMonetaryObject != null)
					{
						decTotalValue += oMonetaryObject.DecValueInDefaultCurrency;
					}
				}

				m_aStatusBar.Visibility = System.Windows.Visibility.Visible;

				m_aCountStatusLabel.Text = Txt.Format("ViewGridBase_CountStatusLabel", nSelections);
				m_aTotalStatusLabel.Text = Txt.Format("ViewGridBase_TotalStatusLabel", decTotalValue);
			}
		}

		/// <summary>
		/// Skipped when the grid is empty. Only visible, user-resizable columns with absolute
		/// widths are stored, truncated to whole units, e.g. 120.7 becomes 120, with the layout
		/// updates grouped by BeginUpdate and EndUpdate.
		/// </summary>
		private void _UpdateStoredTableColumnWidths()
		{
			if ((m_aDataGrid.GridData != null) && (m_aDataGrid.GridData.Length > 0))
			{
				m_aTableLayout.BeginUpdate();

				foreach (var c in m_aDataGrid.Columns)
				{
					ModelObjectDataGridColumn oColumn = c as ModelObjectDataGridColumn;
					if (oColumn.Visibility == System.Windows.Visibility.Visible)
					{
						if (oColumn.CanUserResize)
						{
							if (oColumn.Width.IsAbsolute)
							{
								int nWidth = (int)oColumn.ActualWidth;
								oColumn.TableColumn.Width = nWidth;
							}
						}
					}
				}

				m_aTableLayout.EndUpdate();
			}
		}

		/// <summary>
		/// Returns the first visible column in the grid's column collection order; null when all
		/// are hidden.
		/// </summary>
		private ModelObjectDataGridColumn _GetFirstVisibleColumn()
		{
			foreach (var c in m_aDataGrid.Columns)
			{
				ModelObjectDataGridColumn oColumn = c as ModelObjectDataGridColumn;
				if (oColumn.Visibility == System.Windows.Visibility.Visible)
				{
					return oColumn;
				}
			}

			return null;
		}

		private void _ShowCategoryPopup(UIElement aPlacementTarget, ModelObject oObject)
		{
			if (m_aCategoryPopup != null)
			{
				// Remember for closed-event and restore later

				m_aCategoryPopupItem = (ModelObject)m_aDataGrid.CurrentItem;
				m_aCategoryPopupColumn = m_aDataGrid.CurrentColumn;

				// The popup is prepared for the given object before it is shown.
				m_aCategoryPopup.Prepare(oObject);

				ShowPopup(aPlacementTarget, true);
			}
		}
		#endregion Helper Methods

		#region Reporting

		protected override bool PrintableSelection
		{
			get { return (m_aDataGrid.SelectedItems.Count > 1); }
		}

		/// <summary>
		/// Widths are stored first so the layout matches the screen. For a selection-only report,
		/// each selected item's row index in the grid data is passed in selection order; null
		/// requests the whole view.
		/// </summary>
		protected override ReportDocument OnCreateReport(bool fSelectionOnly)
		{
			_UpdateStoredTableColumnWidths();

			int[] vIndexes = null;

			if (fSelectionOnly)
			{
				var oSelection = m_aDataGrid.SelectedItems;

				int nCount = oSelection.Count;
				vIndexes = new int[nCount];

				for (int i = 0; i < nCount; i++)
				{
					var item = oSelection[i];
					var oObject = (ModelObject)item;
					int nRow = Array.IndexOf(m_aDataGrid.GridData, oObject);
					vIndexes[i] = nRow;
				}
			}

			return ModelObjectView.CreateReport(vIndexes);
		}
		#endregion Reporting

		/// <summary>
		/// Depth-first search: each child is tested before its descendants, and the first match in
		/// that order is returned.
		/// </summary>
		private static T _FindVisualChild<T>(DependencyObject aDepObj) where T : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(aDepObj); i++)
			{
				DependencyObject aChild = VisualTreeHelper.GetChild(aDepObj, i);
				if (aChild != null && aChild is T)
					return (T)aChild;

				T aFound = _FindVisualChild<T>(aChild);
				if (aFound != null) return aFound;
			}

			return null;
		}
	}
}
