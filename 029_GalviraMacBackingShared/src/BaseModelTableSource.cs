using System;
using System.ComponentModel;
using System.Linq;
using AppKit;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.AppBase;

namespace Galvira.MacBackingShared
{
	/// <summary>
	/// Base for table data sources. It owns the link to the view, the table and the context menu,
	/// while subclasses supply the rows and the per-cell values.
	/// </summary>
	public abstract class BaseModelTableSource : IContextMenuTableActions
	{
		public abstract void ReloadCache();
		public abstract object GetValue(ModelTableView tableView, string sIdentifer, int fRow);
		public abstract ModelObject GetObject(int nRow);
		public abstract ModelObject[] GetAllObjects();
		public abstract int GetRowCount();
		public abstract string GetStatusValueColumnTag();
		public abstract void DoubleClick(ModelTableView sortableTableView);
		public abstract void SpaceBarPressed(ModelTableView sortableTableView);

		public BaseModelTableSource(IModelObjectView aModelObjectView)
		{
			m_aIModelObjectView = aModelObjectView;
		}

		public Payments Payments
		{
			// Comes from the shared main window controller, not from this source's view.
			get { return BankingMainWindowController.Shared.Payments; }
		}

		/// <summary>
		/// Returns the table layout of the IModelObjectView that's associated with this data source
		/// </summary>
		public TableLayout TableLayout
		{
			get { return m_aIModelObjectView.TableLayout; }
		}

		public ModelTableView Table
		{
			get { return m_aTable; }
			set { m_aTable = value; }
		}

		/// <summary>
		/// Returns the IModelObjectView that's associated with this data source
		/// </summary>
		public IModelObjectView TableView
		{
			get { return m_aIModelObjectView; }
		}

		public void ResetColumns()
		{
			m_aTable.ResetColumns();
		}

		public void ResetSorting()
		{
			m_aTable.ResetSortOrder();
		}

		public void ChooseColumns()
		{
			TableColumnsPanel aPanel = new TableColumnsPanel();
			BankingMainWindowController.Shared.ShowForm(aPanel, m_aIModelObjectView.TableLayout, FormMode.Open);
			BankingMainWindowController.Shared.ReloadMainView();
		}

		/// <summary>
		/// Number of text lines to render in a row in a StatusDetailView
		/// </summary>
		/// <returns></returns>
		public virtual int RowHeightInTextLines() { return 1; }

		public virtual string GetTableSortedColumnIdentifer()
		{
			return m_aIModelObjectView.SortColumn;
		}

		public virtual TableScrollPosition GetScrollPosition()
		{
			return m_aIModelObjectView.DefaultScrollPosition;
		}

		public virtual bool CanUserResizeColumn(string sColumnIdentifier) { return true; }

		/// <summary>
		/// Only columns whose display style includes SavedWidth can be resized by the window.
		/// Unknown identifiers return false.
		/// </summary>
		public virtual bool CanWindowResizeColumn(string sColumnIdentifier)
		{
			TableColumn aColumn = m_aIModelObjectView.TableLayout.FindColumn(sColumnIdentifier);
			if (aColumn != null && (aColumn.DisplayStyle & TableColumnDisplayStyle.SavedWidth) != 0)
			{
				// This column supports the "saved width" display style, and can therefore be resized on OS X
				return true;
			}
			return false;
		}

		public virtual AppKit.NSColor GetRowColor(NSTableView aTableView, nint nRow)
		{
			// Row 0 takes the even colour, row 1 the odd colour, and so on. A negative row gives a
			// non-zero remainder and therefore takes the odd colour.
			return (0 != nRow % 2) ? m_aOddColor : m_aEvenColor;
		}

		private AppKit.NSColor m_aEvenColor = AppTheme.Singleton.ShinyColorBackground;
		private AppKit.NSColor m_aOddColor = AppTheme.Singleton.ShinyColorAlternateRow;

		/// <summary>
		/// Creates the context menu for this view.
		/// </summary>
		public virtual NSMenu CreateMenu()
		{
			// Both menus are rebuilt on every call. The selection lambda reads m_aTable when it
			// runs, so it always sees the table currently assigned.
			m_aModelContextMenu = ContextMenuFactory.CreateModelContextMenu(TableView.ViewID, BankingMainWindowController.Shared, this);
			if (m_aModelContextMenu == null)
			{
				return null;
			}
			m_aMacContextMenu = new ModelContextMenuMac(m_aModelContextMenu, () => { return m_aTable.GetSelectedModelObjects(); });

			//Listen for execution events
			m_aModelContextMenu.Activated += ModelContextMenu_Activated;
			m_aModelContextMenu.SelectObjects += ModelContextMenu_SelectObjects;

			return m_aMacContextMenu.Menu;
		}

		/// <summary>
		/// Returns the context menu configured for the current state 
		/// </summary>
		public virtual NSMenu RefreshContextMenu(ModelTableView aTable)
		{
			ModelObjectList aSelectedObjects = aTable.GetSelectedModelObjects();
			m_aModelContextMenu.RefreshEnabledState(aSelectedObjects);
			return m_aMacContextMenu.Menu;
		}

		protected virtual void OnContextMenu_Activated(ContextMenuItem aMenuItem, ModelObjectList vSelectedObjects)
		{
			// Only the category item is handled here; subclasses override this method to handle
			// other items.
			if (aMenuItem.ID == "ContextMenuItemCategory")
			{
				// use window contentView as position target to prevent popup from being off screen when table is short
				var aPositionView = Table.Window.ContentView;
				SelectCategory(aPositionView, vSelectedObjects);
			}
		}

		#region IModelTableViewDefinition

		public virtual bool IsColumnDefaultAscending(string sColumnIdentifier) { return false; }


		/// <summary>
		/// Returns the row on which we can find an object.
		/// </summary>
		public virtual int GetRowForObject(object obj)
		{
			// A null object gives -1. Any other object must be a ModelObject or the cast throws.
			if (obj == null)
			{
				return -1;
			}
			return ((ModelObject)obj).RowNumber;
		}

		#endregion

		#region IModelTableViewDataSource

		/// <summary>
		/// Subclasses can add additional custom view formatting. Default does nothing.
		/// </summary>
		public virtual AppKit.NSView CustomViewFormatting(AppKit.NSView aView, NSTableColumn tableColumn, object aObjectValue, int nRow)
		{
			return aView;
		}



		/// <summary>
		/// Column was clicked. Note that this will only be called if the column can be sorted, so
		/// skip the test. Sort the data and redraw. 
		/// </summary>
		public virtual void SortSource(string sColumnIdentifier, bool fAscending)
		{
			m_aIModelObjectView.SetSortOrder(sColumnIdentifier, fAscending ? TableSortOrder.Ascending : TableSortOrder.Descending);
		}

		#region Keyboard behaviour
		public virtual void DeleteKeyPressed(ModelTableView sortableTableView)
		{
			// Nothing is deleted while Banking.InProgress reports true.
			if (BankingForms.Banking.InProgress(BankingMainWindowController.Shared))
			{
				return;
			}

			// Context menu might have options for deleting certain objects
			if (m_aModelContextMenu != null)
			{
				// The Delete key acts only through the menu item bound to the Delete shortcut. It
				// re-checks that item against the current selection, so the key follows the same
				// enabling rules as the menu. With no such item, the key does nothing.
				ContextMenuItem aDeleteItem = m_aModelContextMenu.FindShortcutKey(CommandShortcutKey.Delete) as ContextMenuItem;
				if (aDeleteItem != null)
				{
					ModelObjectList aSelectedObjects = sortableTableView.GetSelectedModelObjects();
					aDeleteItem.RefreshEnabledState(aSelectedObjects);
					if (aDeleteItem.IsEnabled)
					{
						aDeleteItem.Execute(aSelectedObjects);
					}
				}
			}
		}

		internal virtual bool PerformNumKey(UInt16 keyCode)
		{
			return false;
		}

		public virtual bool RightArrowPressed() { return false; }

		public virtual bool LeftArrowPressed() { return false; }

		public virtual bool PlusPressed() { return false; }

		public virtual bool MinusPressed() { return false; }

		#endregion
		#endregion

		/// <summary>
		/// Opens a popup editor for choosing category
		/// </summary>
		protected void SelectCategory(NSView aSourceView, ModelObjectList aObjects)
		{
			// An empty selection does nothing. With several objects, null is passed so no category
			// is preselected, and the chosen category is then applied to all of them.
			if (aObjects.Count < 1)
			{
				return;
			}

			// Prepare popover 
			ICategorizableObject aCategorizable = null;
			if (aObjects.Count == 1)
			{
				aCategorizable = aObjects[0] as ICategorizableObject;
			}
			CategoryTreeViewController aCategoryTreeViewController = CategoryTreeViewController.CreateSingleSelection(aCategorizable, TableView.ViewID);
			aCategoryTreeViewController.CategoryTable.Selected += delegate
			{
				// Single selection mode
				Category aCategory = aCategoryTreeViewController.CategoryTable.SelectedCategory;
				Galvira.FinModel.Util.SelectCategory(aObjects, aCategory);
			};

			//Show it
			aCategoryTreeViewController.ShowPopover(aSourceView);
		}

		#region Private Methods


		private void ModelContextMenu_Activated(object sender, ContextMenu.ActivatedArgs e)
		{
			var aMenuItem = e.MenuItem;
			var vSelectedObjects = e.SelectedObjects;
			OnContextMenu_Activated(aMenuItem, vSelectedObjects);
		}

		/// <summary>
		/// Here we want to select the given rows in the NSTableView. Because this request
		/// may have come from the outside world we need to make sure the tableview has the 
		/// objects before we ask it to move to them and highlight them.
		/// </summary>
		private void _SelectRows(ModelObjectList vList)
		{
			if (vList != null)
			{
				// The cache is reloaded first so that the rows exist before they are selected. The
				// view then scrolls to the first object, so the list must not be empty.
				m_aTable.ReloadCache();
				m_aTable.SelectRowsForObjects(vList.ToArray(), false);
				m_aTable.ScrollToRowForObject(vList[0]);
			}
		}

		private void ModelContextMenu_SelectObjects(object sender, ContextMenu.ActivatedArgs e)
		{
			var aSelectedObjects = e.SelectedObjects;
			if (aSelectedObjects != null)
			{
				_SelectRows(aSelectedObjects);
			}
		}

		#endregion

		private IModelObjectView m_aIModelObjectView;
		private ModelTableView m_aTable;
		private ContextMenu m_aModelContextMenu;
		private ModelContextMenuMac m_aMacContextMenu;

	}
}
