/*
 * Drives a macOS table of home-screen rows (account choices, groups, an all-accounts row and model
 * notifications) backed by a keyed dictionary whose enumeration position is the row index.
 * HomeTableView owns setup, selection helpers, keyboard and mouse handling and the context menu,
 * and it raises selection events. HomeTableViewDataSource maps rows to objects and handles row
 * drag-and-drop, which reorders accounts or groups in the model. HomeTableViewDelegate builds a
 * cell and a height for each row and paints selection itself: rows are highlighted from
 * ModelSession's highlight state, and contiguous highlighted runs get rounded corners at their
 * ends. Refresh reloads the table and reselects highlighted choices with events suppressed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using AppKit;
using CoreGraphics;
using Foundation;

 
using Galvira.AppBase;
using Galvira.AppTheme.Mac;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.FinModel;
using Galvira.Forms.Mac;
using Galvira.Mac;


namespace Galvira.MacBackingShared
{
	/// <summary>
	/// Single-column table whose selection, drag and menu behaviour are layered on AppKit's
	/// NSTableView; the data source and delegate it creates share the same HomeView.
	/// </summary>
	public class HomeTableView : NSTableView, IDisposable
	{
		public HomeTableView(IntPtr handle) : base(handle)
		{
		}

		/// <summary>
		/// Wires a data source over the given dictionary and a delegate before configuring the one
		/// column, so both exist before the table first asks for rows.
		/// </summary>
		public HomeTableView(HomeView aHomeView, Dictionary<string, object> vModelViewObjects)
		{
			m_aHomeView = aHomeView;

			DataSource = new HomeTableViewDataSource(aHomeView, vModelViewObjects);
			Delegate = new HomeTableViewDelegate(aHomeView);

			m_aMainColumn = new NSTableColumn("Account");
			m_aMainColumn.ResizingMask = NSTableColumnResizing.Autoresizing;
			AddColumn(m_aMainColumn);
			BackgroundColor = NSColor.Clear;
			FocusRingType = NSFocusRingType.None;
			this.HeaderView.Hidden=true;
			// Hiding the header alone leaves its space reserved, so its height is also forced to
			// zero.
			this.HeaderView.SetFrameSize(new CGSize(this.HeaderView.Frame.Width, 0));
			this.AutoresizesSubviews = true;
			this.AutoresizingMask = NSViewResizingMask.WidthSizable;
			this.IntercellSpacing = new CoreGraphics.CGSize(0, 0);


			// CreateMenu also creates the right-click choice list and model menu that
			// _GetMenuEvent relies on, so it must run before any right-click.
			Menu = CreateMenu();

			MenuForEventProvider = _GetMenuEvent;

			this.AllowsMultipleSelection = true;

			// The same pasteboard type string is written in WriteRows and read in ValidateDrop and
			// AcceptDrop; all three must match for row drags to work.
			this.RegisterForDraggedTypes(new string[] {"HomeTableView"}); //kTABLEVIEW_DRAGTYPE


			if (MacVersion.IsBigSurOrHigher())
				Style = NSTableViewStyle.FullWidth;
		}



		/// <summary>
		/// Clears the menu provider first so no right-click can reach _GetMenuEvent while the data
		/// source and delegate are being disposed.
		/// </summary>
		public void Dispose()
		{
			MenuForEventProvider = null;

            if (DataSource != null)
            {
				DataSource.Dispose();
                DataSource = null;
            }


			if (Delegate != null)
			{
				Delegate.Dispose();
				Delegate = null;
			}


			m_aMainColumn = null;
			m_aMenu = null;
            
			m_aHomeView = null;
		}

		public HomeTableViewDataSource DataSource
		{
			get { return (HomeTableViewDataSource)base.DataSource; }
			set { base.DataSource = value; }
		}


		/// <summary>
		/// Returns the objects of every selected row in index order, or null when nothing is
		/// selected or the dictionary's count differs from the table's RowCount, which guards
		/// against reading rows the table has not reloaded yet.
		/// </summary>
		public object[] GetSelectedObjects()
		{
			if (this.SelectedRowCount < 1)
				return null;

			if (this.SelectedRow < 0)
				return null;


			if (this.DataSource.ModelViewObjects.Count != this.RowCount)
				return null;

			var vSelectedRows = this.SelectedRows.ToArray();
			var vObjects = new object[vSelectedRows.Length];

			for (int i=0; i<vSelectedRows.Length; i++)
			{
				var row = vSelectedRows[i];
				vObjects[i] = this.DataSource.GetObject((int)row);
			}

			return vObjects;
		}

		/// <summary>
		/// Replaces the current selection (extend is false) with the rows holding the given
		/// objects; objects not found (row -1) are skipped, and a null or empty array clears the
		/// selection.
		/// </summary>
		public void SelectObjects(object[] vObjects)
		{
			if (vObjects == null || vObjects.Length < 1)
			{
				DeselectAll(this);
				return;
			}

			NSMutableIndexSet vIndexSet = new NSMutableIndexSet();
			foreach (var o in vObjects)
			{
				int row = this.DataSource.GetRow(o);
				if (row >= 0)
					vIndexSet.Add((nuint)row);
			}
				

			this.SelectRows(vIndexSet, false);
		}

		/// <summary>
		/// Returns the dictionary key of SelectedRow, or null when there is no selection.
		/// </summary>
		public string GetSelectedID()
		{
			if (this.SelectedRowCount < 1)
				return null;

			if (this.SelectedRow < 0)
				return null;


			return this.DataSource.GetID((int)SelectedRow);
		}

		/// <summary>
		/// ClickedRow is -1 when the click was not on a row, which yields null here.
		/// </summary>
		public object GetClickedObject()
		{
			if (this.ClickedRow < 0)
				return null;

			return this.DataSource.GetObject((int)this.ClickedRow);
		}

		/// <summary>
		/// With more than one row selected, arrow keys grow the selection at its edge instead of
		/// the default behaviour; with a single row or none, everything goes to the base
		/// implementation.
		/// </summary>
		public override bool PerformKeyEquivalent(NSEvent key)
		{
			bool vHaveMultiSelection = (this.SelectedRowCount > 1);
			// Whether Command is held decides the extend flag passed to SelectRow: with it the new
			// row is added, without it the selection collapses to that row.
			bool vShift = key.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask);

			if (vHaveMultiSelection)
			{
				// Shifting up and down of rows
				int nRowFirstSelected = (int)this.SelectedRows.FirstIndex;
				int nRowLastSelected = (int)this.SelectedRows.LastIndex;

				if (key.Type == NSEventType.KeyDown)
				{
					switch (key.KeyCode)
					{
						// Key code 125 is down arrow; for a selection of rows 2..4 in a 10-row
						// table it selects row 5. On the last row the key falls through to the
						// base class.
						case 125:  // down arrow
							if (nRowLastSelected < this.RowCount - 1)
							{
								this.SelectRow(nRowLastSelected + 1, vShift);
								return true;
							}
							break;
						// Key code 126 is up arrow; the key is reported handled even when the
						// first selected row is 0 and nothing moves.
						case 126:  // up arrow
							if (nRowFirstSelected > 0)
								this.SelectRow(nRowFirstSelected - 1, vShift);
							return true;
					}
				}
			}
				
			return base.PerformKeyEquivalent(key);
		}

		/// <summary>
		/// Snapshots the selection before and after the base click handling; an unchanged,
		/// non-empty selection means the click landed on an already selected row, which AppKit does
		/// not report as a selection change.
		/// </summary>
		public override void MouseDown(NSEvent theEvent)
		{
			var vIndexSetBeforeMouseDown = (this.SelectedRowCount>0) ? this.SelectedRows : null;

			base.MouseDown(theEvent);

			var vIndexSetAfterMouseDown = (this.SelectedRowCount > 0) ? this.SelectedRows : null;
			if (vIndexSetBeforeMouseDown != null && vIndexSetAfterMouseDown!=null && vIndexSetAfterMouseDown.IsEqual(vIndexSetBeforeMouseDown))
				_CheckRaiseSameRowSelection(theEvent);
		}

		#region Event Handling

		internal MenuForEventDelegate MenuForEventProvider
		{
			set { m_aMenuForEventProvider = value; }
		}

		public NSTableColumn MainColumn
		{
			get { return m_aMainColumn; }
		}

		/// <summary>
		/// Builds the context menu for a right-click: a click inside the selection acts on the
		/// session's selected choice, a click elsewhere acts on that row's object if it is an
		/// AcctChoice, and the model menu's enabled state is refreshed for that list.
		/// </summary>
		private NSMenu _GetMenuEvent(NSEvent aEvent)
		{
			m_aRightClickAcctChoices.Clear();

			CGPoint aPoint = this.ConvertPointFromView(aEvent.LocationInWindow, null);
			nint nRow = this.GetRow(aPoint);

			// A click below the last row gives -1 and returns m_aMenu instead of the context menu.
			if (nRow < 0)
				return m_aMenu;

			bool vUseSelection = false;
			var vIndexSet = this.SelectedRows;
			if (vIndexSet != null)
			{
				foreach (nint aIndex in vIndexSet)
				{
					
					CGRect aRectForRow = this.RectForRow(aIndex);
					if (aRectForRow.Contains(aPoint))
					{
						vUseSelection = true;
						break;
					}
				}
			}

			if (vUseSelection)
				m_aRightClickAcctChoices.Add(ModelSession.Singleton.SelectedAcctChoice);
			else
			{
				var o = DataSource.GetObject((int)nRow);

				if (o is AcctChoice)
					m_aRightClickAcctChoices.Add((AcctChoice)o);
			}

			m_aModelMenu.RefreshEnabledState(m_aRightClickAcctChoices);

			return m_aMacContextMenu.Menu;
		}

		/// <summary>
		/// The base menu is computed first but replaced whenever a provider is set, so the provider
		/// has the final say.
		/// </summary>
		public override NSMenu MenuForEvent(NSEvent aEvent)
		{
			NSMenu aMenu = null;

			aMenu = base.MenuForEvent(aEvent);
			if (m_aMenuForEventProvider != null)
				aMenu = m_aMenuForEventProvider(aEvent);

			return aMenu;
		}
		#endregion

		/// <summary>
		/// The Mac menu reads m_aRightClickAcctChoices through a lambda, so it always sees the list
		/// as last filled by _GetMenuEvent.
		/// </summary>
		private NSMenu CreateMenu()
		{
			m_aRightClickAcctChoices = new ModelObjectList();
			m_aModelMenu = new ContextMenuHome(BankingMainWindowController.Shared);
			m_aMacContextMenu = new ModelContextMenuMac(m_aModelMenu, () => { return m_aRightClickAcctChoices; });
			m_aModelMenu.Activated += ContextMenu_Activated;
			return m_aMacContextMenu.Menu;
		}

		/// <summary>
		/// Only the account-list item is handled here; other items are handled elsewhere or
		/// ignored.
		/// </summary>
		private void ContextMenu_Activated(object sender, ContextMenu.ActivatedArgs e)
		{
			var vMenuItem = e.MenuItem;
			var vModelObjects = e.SelectedObjects;

			if (vMenuItem.ID == "ContextMenuItemHomeAccountList")
				BankingMainWindowController.Shared.ShowAcctsGroupsView();

		}

		/// <summary>
		/// m_fPreventChangedFiring suppresses this event while Refresh reselects rows
		/// programmatically.
		/// </summary>
		internal void OnSelectedAccountChanged()
		{
			if (SelectedAccountChange != null && !m_fPreventChangedFiring)
				SelectedAccountChange(this, EventArgs.Empty);
		}

		internal void OnSelectedAccountToggle(AcctChoice aChoice)
		{
			if (SelectedAccountToogleChange != null && !m_fPreventChangedFiring)
				SelectedAccountToogleChange(this, aChoice);
		}

		public event EventHandler SelectedAccountChange;
		public event EventHandler<AcctChoice> SelectedAccountToogleChange;


		/// <summary>
		/// Reloads rows, then selects every choice ModelSession reports as highlighted, with
		/// selection events suppressed so listeners are not told of a change they caused.
		/// </summary>
		public void Refresh()
		{
			m_fPreventChangedFiring = true;

			ReloadData();

			//load model choice here
			List<AcctChoice> vHighLightedChoices = new List<AcctChoice>();

			var vModelChoices = m_aHomeView.GetObjects();

			foreach (var itm in vModelChoices)
			{
				if (ModelSession.Singleton.IsHighlight(itm))
					vHighLightedChoices.Add(itm);
			}

			var vObjects = vHighLightedChoices.ToArray();
			SelectObjects(vObjects);

			m_fPreventChangedFiring = false;
		}


		#region Non-ModelObject Cells

		/// <summary>
		/// Handles a click on an already selected row: with Command held it raises the toggle event
		/// for that choice; otherwise it raises the changed event only when that choice is the sole
		/// selected object.
		/// </summary>
		private void _CheckRaiseSameRowSelection(NSEvent theEvent)
		{
			//Second click on the selected row triggers this call

			var aPointDoc = theEvent.LocationInWindow;
			var aPointView = this.ConvertPointFromView(aPointDoc, null);
			// A 1x1 rectangle at the click point yields the range of rows under it; its Location
			// is the clicked row.
			var vRange = this.RowsInRect(new CGRect(aPointView, new CGSize(1, 1)));

			if (vRange.Location < 0)
				return;

			var aChoice = this.DataSource.GetObject((int)vRange.Location) as AcctChoice;
			if (aChoice == null)
				return;

			if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask))
				OnSelectedAccountToggle(aChoice);
			else
			{
				var vSelectedObjects = this.GetSelectedObjects();
				if (vSelectedObjects != null && vSelectedObjects.Length == 1 && vSelectedObjects[0] == aChoice)
					OnSelectedAccountChanged();
			}
		}
		#endregion


		#region Private Members

		private NSTableColumn m_aMainColumn = null;
		private NSMenu m_aMenu = null;
		private ContextMenuHome m_aModelMenu;
		private ModelContextMenuMac m_aMacContextMenu;

		private HomeView m_aHomeView;

		/// <summary>
		/// True only during Refresh; both event-raising methods check it.
		/// </summary>
		bool m_fPreventChangedFiring = false;

		MenuForEventDelegate m_aMenuForEventProvider;

		ModelObjectList m_aRightClickAcctChoices;
		#endregion
	}

	/// <summary>
	/// Maps table rows to dictionary entries by enumeration position: row n is the nth key and the
	/// nth value.
	/// </summary>
	public class HomeTableViewDataSource : NSTableViewDataSource, IDisposable
	{
		public HomeTableViewDataSource(HomeView aHomeView, Dictionary<string, object> vModelViewObjects)
		{
			m_aHomeView = aHomeView;
			m_vModelViewObjects = vModelViewObjects;
			m_vEditingChoices = new AcctChoices(m_aHomeView.Model);

		}

		/// <summary>
		/// Disposes the HomeView it was given and clears the shared dictionary in place, which
		/// empties it for any other holder of the same instance.
		/// </summary>
		public void Dispose()
		{
			if (m_aHomeView != null)
			{
				m_aHomeView.Dispose();
				m_aHomeView = null;
			}

			if (m_vModelViewObjects!=null)
			{
				m_vModelViewObjects.Clear();
				m_vModelViewObjects = null;
			}

			m_vEditingChoices = null;
		}


		/// <summary>
		/// Linear search for a key's position; returns -1 for null, blank or absent IDs.
		/// </summary>
		public int FindIndex(string sID)
		{
			if (string.IsNullOrWhiteSpace(sID))
				return -1;

			int nRow = 0;
			foreach (string aID in m_vModelViewObjects.Keys)
			{
				if (aID == sID)
					return nRow;

				nRow++;
			}

			return -1;
		}

	

		public void SetModelViewObjects(Dictionary<string, object> vModelViewObjects)
		{
			m_vModelViewObjects = vModelViewObjects;
		}

		public Dictionary<string, object> ModelViewObjects
		{ 
			get { return m_vModelViewObjects; }
		}



		/// <summary>
		/// Reads the dragged row index back from the pasteboard and moves it; dropping below the
		/// source shifts the target up by one because the source row is removed first, so dragging
		/// row 2 to drop row 5 gives a target of 4.
		/// </summary>
		public override bool AcceptDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
		{
			var indexSet = (NSIndexSet)NSKeyedUnarchiver.UnarchiveObject(info.DraggingPasteboard.GetDataForType("HomeTableView"));
			int rowFrom = (int)indexSet.FirstIndex;
			Debug.Assert(indexSet.Count == 1);
			nint rowTo = row;
			if (rowFrom < row)
			{
				rowTo -= 1; // to compensate for the draging row
			}

			MoveSource((int)rowFrom, (int)rowTo);

			return true;
		}

		/// <summary>
		/// Account moves go through a freshly built AcctChoices so the position is computed against
		/// the model's current order; anything else is treated as a group move.
		/// </summary>
		private void MoveSource(int nTableRowIndexFrom, int nTableRowIndexTo)
		{
			var vFromChoice = (AcctChoice)GetObject(nTableRowIndexFrom);
			var vToChoice = (AcctChoice)GetObject(nTableRowIndexTo);



			if (vFromChoice.ChoiceType == AcctChoiceType.Acct)
			{
				m_vEditingChoices = new AcctChoices(m_aHomeView.Model);
				int nToPosition = m_vEditingChoices.PositionOf(vToChoice);
				_MoveAcct((Acct)vFromChoice, nToPosition);
			}
			else
			{
				_MoveGroup((AcctGroup)vFromChoice, vToChoice);
			}
		}


		/// <summary>
		/// The target position is the destination group's position, or the group of the destination
		/// account; an account with no group leaves it null, and null &gt; -1 is false, so no move
		/// happens.
		/// </summary>
		private void _MoveGroup(AcctGroup aGroupFrom, AcctChoice aAcctChoiceDestination)
		{
			int? vTo = null;
			if (aAcctChoiceDestination.ChoiceType == AcctChoiceType.Group)
				vTo = ((AcctGroup)aAcctChoiceDestination).Position;

			if (aAcctChoiceDestination.ChoiceType == AcctChoiceType.Acct)
			{
				AcctGroup aGroup = ((Acct)aAcctChoiceDestination).Group;
				vTo = aGroup?.Position;
			}

			if (vTo > -1)
				ModelSession.Singleton.Model.Groups.MoveGroup(aGroupFrom, (int)vTo);
		}

		private void _MoveAcct(Acct aAcct, int nToPosition)
		{
			m_vEditingChoices.MoveAcctChoice(aAcct, nToPosition);
		}

		/// <summary>
		/// Rejects drops onto a row and drops that would land where the row already is, using the
		/// same off-by-one adjustment as AcceptDrop.
		/// </summary>
		public override NSDragOperation ValidateDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
		{
			if (dropOperation == NSTableViewDropOperation.On)
				return NSDragOperation.None;

			// Do no allow drops redundant drops

			var indexSet = (NSIndexSet)NSKeyedUnarchiver.UnarchiveObject(info.DraggingPasteboard.GetDataForType("HomeTableView"));
			int indexFrom = (int)indexSet.FirstIndex;
			nint indexTo = row;
			if (indexFrom < row)
			{
				indexTo -= 1; // to compensate for the draging row
			}

			if (indexFrom == indexTo)
				return NSDragOperation.None;

			// The object at the adjusted target row must be an AcctChoice and not the AllAccts
			// row.
			var choiceFrom = m_vModelViewObjects.Values.ElementAt((int)indexTo); // vice versa

			if (choiceFrom is AllAccts)
				return NSDragOperation.None;

			if (!(choiceFrom is AcctChoice))
				return NSDragOperation.None;


			// The object at the source row must be an account or a group, and then passes the
			// group or account-specific check.
			var choiceTo = m_vModelViewObjects.Values.ElementAt((int)indexFrom);
			if (!(choiceTo is Acct) && !(choiceTo is AcctGroup))
				return NSDragOperation.None;

			if (choiceTo is AcctGroup)
			{
				if (!_CanMoveGroup((int)indexFrom, (int)indexTo))
					return NSDragOperation.None;
			}
			else if (choiceTo is Acct)
			{
				if (!m_vEditingChoices.CanDragAcctChoice((Acct)choiceTo))
					return NSDragOperation.None;
			}
	
			return NSDragOperation.Move;
		}


		/// <summary>
		/// A group may only move to a spot that does not split another group: moving down onto an
		/// expanded group with accounts is refused, and moving onto an account is allowed only
		/// going down and only onto the last account of a different group.
		/// </summary>
		private bool _CanMoveGroup(int nTableRowIndexFrom, int nTableRowIndexTo)
		{
			if (nTableRowIndexFrom == nTableRowIndexTo)
				return false;

			bool vGoingUp = (nTableRowIndexTo < nTableRowIndexFrom);

			var vFromChoice = (AcctChoice)m_vModelViewObjects.Values.ElementAt(nTableRowIndexFrom);
			var vToChoice = (AcctChoice)m_vModelViewObjects.Values.ElementAt(nTableRowIndexTo);

			if (vFromChoice.ChoiceType != AcctChoiceType.Group)
				return false;

			if (vToChoice == vFromChoice)
				return false;

			if (vToChoice.ChoiceType == AcctChoiceType.Group)
			{
				var aGroup = (AcctGroup)vToChoice;
				var vAccts = aGroup.GetAccts();
				if (!vGoingUp && (vAccts.Length > 0) && !aGroup.IsCollapsed)
					return false;
			}

			if (vToChoice.ChoiceType == AcctChoiceType.Acct)
			{
				if (vGoingUp)
					return false;

				var aAcct = (Acct)vToChoice;
				var vGroup = aAcct.Group;

				if (vGroup == null)
					return false;

				if (vGroup == vFromChoice)
					return false;

				// Example: group B holds accounts b1, b2; dragging group A down onto b1 is
				// refused, onto b2 is allowed, since only then does A land after all of B.
				var vAccts = vGroup.GetAccts();
				if (vAccts.Length > 0)
				{
					if (vAccts[vAccts.Length - 1] != aAcct)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Archives the dragged row indexes onto the pasteboard under the table's private type;
		/// ValidateDrop and AcceptDrop read only the first index.
		/// </summary>
		public override bool WriteRows(NSTableView tableView, NSIndexSet rowIndexes, NSPasteboard pboard)
		{
			var dragData = NSKeyedArchiver.ArchivedDataWithRootObject(rowIndexes);
			pboard.DeclareTypes(new string[] { "HomeTableView" }, this);
			pboard.SetDataForType(dragData, "HomeTableView");
			return true;

		}


		public override nint GetRowCount(NSTableView tableView)
		{
			return m_vModelViewObjects.Count;
		}

		/// <summary>
		/// Wraps the model object so the column can carry it; cells are built by the delegate, not
		/// from this value.
		/// </summary>
		public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			var o = this.GetObject((int)row);

			return NSObject.FromObject(o); //Model objects are exposed to Tableview column

		}


		public object GetObject(int row)
		{
			var vObject = this.m_vModelViewObjects.Values.ElementAt(row);
			return vObject;
		}

		/// <summary>
		/// Searches a snapshot of the values by equality and returns -1 when absent.
		/// </summary>
		public int GetRow(object aObject)
		{
			return Array.IndexOf(m_vModelViewObjects.Values.ToArray(), aObject);
		}



		public string GetID(int row)
		{
			var vID = this.m_vModelViewObjects.Keys.ElementAt(row);
			return vID;
		}

		private HomeView m_aHomeView;
		private Dictionary<string, object> m_vModelViewObjects;
		private AcctChoices m_vEditingChoices;
	}

	/// <summary>
	/// Supplies a cell view and height per row and paints selection highlighting itself instead of
	/// using AppKit's selection style.
	/// </summary>
	public class HomeTableViewDelegate : NSTableViewDelegate
	{
		public HomeTableViewDelegate(HomeView aHomeView)
		{
			m_aHomeView = aHomeView;
		}

		public void Dispose()
		{
			if (m_aHomeView != null)
			{
				m_aHomeView.Dispose();
				m_aHomeView = null;
			}

		}



		/// <summary>
		/// Only AcctChoice rows can be selected; notification rows and any other objects cannot.
		/// </summary>
		public override bool ShouldSelectRow(NSTableView tableView, nint row)
		{
			var vObject = ((HomeTableViewDataSource)tableView.DataSource).GetObject((int)row);

			if (vObject is AcctChoice)
				return true;

			return false;
		} 

		/// <summary>
		/// Heights depend on the row type: accounts by summary-item count and table width, groups
		/// by summary-item count, the uncategorized row as a group with none, notifications by
		/// width and whether another notification follows; anything else gets 1.
		/// </summary>
		public override nfloat GetRowHeight(NSTableView tableView, nint row)
		{
			//Support variable row drawn height
			//https://stackoverflow.com/questions/3157444/how-do-i-perform-variable-row-heights-with-nstableview

			var vObject = ((HomeTableViewDataSource)tableView.DataSource).GetObject((int)row);

			if (vObject is AcctChoice)
			{
				var aChoice = (AcctChoice)vObject;
				var model = aChoice.Model;

				var aGroups = model.Groups;

				int nGroupChoices = (aGroups == null) ? 0 : aGroups.Count;

				var vSummaryItems = aChoice.GetSummaryItems();
				int nSummaryItems = (vSummaryItems==null) ? 0 : vSummaryItems.Count;

				// The summary list is cleared after its count is taken.
				if (vSummaryItems != null)
				{
					vSummaryItems.Clear(); 
					vSummaryItems = null;
				}

				switch (aChoice.ChoiceType)
				{
					case AcctChoiceType.Acct:
						return HomeAcctCell.CalculateHeight(nSummaryItems, (float)tableView.Frame.Width);

					case AcctChoiceType.Uncategorized:
						return HomeGroupCell.CalculateHeight(0);

					case AcctChoiceType.Group:
						return HomeGroupCell.CalculateHeight(nSummaryItems);

					default:
						return 1;
				}

			}

			if (vObject is ModelNotification)
			{
				var aNotice = (ModelNotification)vObject;

				bool fIsLastOfNotification = true;

				// A notification followed by another notification is not the last of its run,
				// which changes its height and bottom margin.
				nint rowCount = tableView.DataSource.GetRowCount(tableView);
				if (rowCount - 1 > row)
				{
					var nextObject = ((HomeTableViewDataSource)tableView.DataSource).GetObject((int)row + 1);
					fIsLastOfNotification = !(nextObject is ModelNotification);
				}

				return ModelNotificationCell.GetCellHeight(tableView.Frame.Width, aNotice, fIsLastOfNotification);
			}

			return 1;
		}
		/// <summary>
		/// Builds a new view for each request rather than reusing views.
		/// </summary>
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			//Make sure a NSTableCellView is not exposed in a hap. It messes with the standard behavior on the selection color.
			var vObject = ((HomeTableViewDataSource)tableView.DataSource).GetObject((int)row);

			if (vObject is AcctChoice)
			{
				var aChoice = (AcctChoice)vObject;
				return _GetView(aChoice, tableView, tableColumn);
			}


			if (vObject is ModelNotification)
			{
				nfloat width = tableColumn.Width;

				var aNotice = (ModelNotification)vObject;

				bool fIsLastOfNotification = true;

				var rowCount = tableView.DataSource.GetRowCount(tableView);
				if (rowCount - 1 > row)
				{
					var nextObject = ((HomeTableViewDataSource)tableView.DataSource).GetObject((int)row + 1);
					fIsLastOfNotification = !(nextObject is ModelNotification);
				}

				var vHeight = ModelNotificationCell.GetCellHeight(width, aNotice, fIsLastOfNotification);

				// Consecutive notifications drop the bottom margin so a run of them reads as one
				// block; Layout reapplies the changed margin.
				var cell = new ModelNotificationCell(aNotice, new CGRect(0, 0, width, vHeight));
				if (!fIsLastOfNotification)
				{
					cell.MarginBottom = 0;
					cell.Layout();
				}
				return cell;
			}


			return new NSView();
		}

		/// <summary>
		/// Picks the cell class from ChoiceType and casts to the matching model type; an unmatched
		/// type gets an empty view.
		/// </summary>
		private NSView _GetView(AcctChoice aAcctChoice, NSTableView tableView, NSTableColumn tableColumn)
		{
			var vWidth = tableColumn.Width;


			if (aAcctChoice == null)
				return new NSView();

			if (aAcctChoice.ChoiceType == AcctChoiceType.Acct)
			{
				Acct aAcct = (Acct)aAcctChoice;
				return new HomeAcctCell(m_aHomeView, aAcct, vWidth);
			}

			if (aAcctChoice.ChoiceType == AcctChoiceType.Group)
			{
				AcctGroup aAcctGroup = (AcctGroup)aAcctChoice;
				return new HomeGroupCell(m_aHomeView, aAcctGroup, vWidth);
			}

			if (aAcctChoice.ChoiceType == AcctChoiceType.Uncategorized)
			{
				AllAccts aAllAccts = (AllAccts)aAcctChoice;
				return new HomeAllAcountsCell(m_aHomeView, aAllAccts, vWidth);
			}


			return new NSView();
		}

		/// <summary>
		/// Each newly added row has its height recomputed, AppKit highlighting turned off and
		/// highlight corners applied, since cells draw their own selection background.
		/// </summary>
		public override void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row)
		{
			//select row color

			//https://stackoverflow.com/questions/13877139/select-color-of-nstableview-row

			//turn off all other styles since we know there is an NSView that subviews table
			tableView.NoteHeightOfRowsWithIndexesChanged(new NSIndexSet((int)row));

			rowView.SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.None;

			Dictionary<AcctChoice, Corners> vCorners = GetAcctCorners();

			_RefreshRow(rowView, vCorners);
		}

		/// <summary>
		/// The sender is cast to HomeTableView, so this delegate works only with that table.
		/// </summary>
		public override void SelectionDidChange(NSNotification notification)
		{
			var tableView = (HomeTableView)notification.Object;

			tableView.OnSelectedAccountChanged();

			_RefreshSelectionColor(tableView);
		}

		/// <summary>
		/// Recomputes corners once and restyles every row view among the table's subviews, then
		/// redraws the visible area.
		/// </summary>
		private void _RefreshSelectionColor(NSTableView atableView)
		{
			//for subviews clear
			Dictionary<AcctChoice, Corners> vCorners = GetAcctCorners();

			for (int i = 0; i < atableView.Subviews.Length; i++)
			{
				NSTableRowView vRowView = atableView.Subviews[i] as NSTableRowView;
				_RefreshRow(vRowView, vCorners);
			}

			atableView.SetNeedsDisplayInRect(atableView.VisibleRect());
		}

		/// <summary>
		/// The row's last subview is taken as its cell; HomeBaseCell cells follow ModelSession's
		/// highlight state, while RoundedEdgeView cells follow the row's own Selected flag.
		/// </summary>
		private void _RefreshRow(NSTableRowView aTableRowView, Dictionary<AcctChoice, Corners> vCorners)
		{
			if (aTableRowView == null)
				return;

			if (aTableRowView.Subviews.Length < 1)
				return;

			var vCell = aTableRowView.Subviews[aTableRowView.Subviews.Length - 1] as HomeBaseCell;

			if (vCell != null)
			{
				var vChoice = vCell.GetChoice();
				if (vChoice != null)
				{
					bool vIsHilight = ModelSession.Singleton.IsHighlight(vChoice);

					vCell.ResetCorners();
					vCell.BackgroundColorPaddingBottom = 0;
					vCell.BackgroundColorPaddingTop = 0;

					// A highlighted cell gets radius-4 corners only at the ends of its run, plus 4
					// points of background padding on the rounded side; a highlighted cell missing
					// from vCorners keeps square corners.
					if (vIsHilight)
					{
						if (vCorners.ContainsKey(vChoice))
						{
							Corners vChoiceCorner = vCorners[vChoice];
							vCell.SetCornerRadius(vChoiceCorner, 4);

							if ((vChoiceCorner & (Corners.BottomLeft | Corners.BottomRight)) != 0)
								vCell.BackgroundColorPaddingBottom = 4;

							if ((vChoiceCorner & (Corners.TopLeft | Corners.TopRight)) != 0)
								vCell.BackgroundColorPaddingTop = 4;

						}
						vCell.BackgroundFillColor = AppThemeMac.Singleton.ShinyColorMacNavigationSelection;
					}
					else
					{
						vCell.BackgroundFillColor = NSColor.Clear;
					}
				}
			}
			else
			{
				var vRounded = aTableRowView.Subviews[aTableRowView.Subviews.Length - 1] as RoundedEdgeView;
				if (vRounded != null)
					vRounded.BackgroundFillColor = aTableRowView.Selected ? AppThemeMac.Singleton.ShinyColorMacNavigationSelection : NSColor.Clear;
			}

			aTableRowView.SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.None;
		}

		/// <summary>
		/// Walks HomeView's choices in order and, for each highlighted one, records top corners if
		/// the previous choice is not highlighted and bottom corners if the next is not.
		/// </summary>
		private Dictionary<AcctChoice, Corners> GetAcctCorners()
		{
			//Build State of all cells
			AcctChoice[] vAcctChoices = m_aHomeView.GetObjects();

			var vCorners = new Dictionary<AcctChoice, Corners>();
			bool vPriorIsHilight = false;

			for (int i = 0; i < vAcctChoices.Length; i++)
			{
				AcctChoice vAcctChoice = vAcctChoices[i];
				AcctChoice vNextAcctChoice = (i + 1 < vAcctChoices.Length) ? vAcctChoices[i + 1] : null;

				bool vNextIsHilight = (vNextAcctChoice != null) ? ModelSession.Singleton.IsHighlight(vNextAcctChoice) : false;
				bool vIsHilight = ModelSession.Singleton.IsHighlight(vAcctChoice);

				var vAcctToCorner = Corners.None;
				if (vIsHilight)
				{
					// Example: highlighted A, B then plain C gives A the top corners and B the
					// bottom corners; a lone highlighted choice gets all four.
					if (!vPriorIsHilight)
						vAcctToCorner = vAcctToCorner | Corners.TopLeft | Corners.TopRight;
					if (!vNextIsHilight)
						vAcctToCorner = vAcctToCorner | Corners.BottomLeft | Corners.BottomRight;

					vCorners.Add(vAcctChoice, vAcctToCorner);
				}

				vPriorIsHilight = vIsHilight;
			}
			return vCorners;
		}

		private HomeView m_aHomeView;
	}
}
