using System;

using AppKit;
using CoreGraphics;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Mac;
using Foundation;

namespace Galvira.BankingForms
{
	#region PayeeAutoCompletePopover

	/// <summary>
	/// Popover that lists payees to choose from while typing.
	/// </summary>
	public sealed class PayeeAutoCompletePopover : NSViewController
	{
		#region PayeePopover

		/// <summary>
		/// Popover that never takes first responder, so typing stays in the field that opened it.
		/// </summary>
		public class PayeePopover : NSPopover
		{
			public PayeePopover() : base()
			{

			}

			public new PayeeAutoCompletePopover ContentViewController
			{
				// The cast fails if any other kind of controller is assigned through the base
				// property.
				get { return (PayeeAutoCompletePopover)base.ContentViewController; }
				set { base.ContentViewController = value; }
			}

			/// <summary>
			/// Don't want this to be first responder, ever.
			/// </summary>
			public override bool AcceptsFirstResponder()
			{
				return false;
			}

		}

		#endregion
		#region TableSource

		/// <summary>
		/// Data source providing the payees for the table.
		/// </summary>
		public sealed class TableSource : NSTableViewDataSource
		{
			private PayeeWrapper[] m_vPayee;

			/// <summary>
			/// Default constructor.
			/// </summary>
			public TableSource(PayeeWrapper[] vPayee) : base()
			{
				m_vPayee = vPayee;
			}


			#region For all tables

			#region NSTableViewDataSource Overrides

			/// <summary>
			/// Callback from the framework, Framework requests data for cell given specific the data row index.
			/// </summary>
			/// <param name="tableView"></param>
			/// <param name="tableColumn"></param>
			/// <param name="row"></param>
			/// <returns></returns>
			public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
			{
				// The row index comes from the table and is assumed to be within range of the
				// payee array.
				return NSObject.FromObject(m_vPayee[row]);
			}

			public PayeeWrapper GetPayee(int row)
			{
				return m_vPayee[row];
			}

			public int GetRow(PayeeWrapper aPayee)
			{
				// A wrapper with no payee never matches a row. -1 means "not found".
				if (aPayee.Payee == null)
				{
					return -1;
				}
				for (int i = 0; i < m_vPayee.Length; i++)
				{
					if (m_vPayee[i].Payee != null)
					{
						// Rows are matched by OID and not by reference, so a new wrapper for the
						// same payee still finds its row.
						if (m_vPayee[i].Payee.OID == aPayee.Payee.OID)
						{
							return i;
						}
					}
				}
				return -1;
			}

			/// <summary>
			/// Callback from the framework, returns number of payee rows.
			/// </summary>
			/// <param name="tableView"></param>
			/// <returns></returns>
			public override nint GetRowCount(NSTableView tableView)
			{
				return m_vPayee.Length;
			}

			#endregion

			#endregion
		}

		#endregion
		#region PayeeTable

		public sealed class PayeeTable : NSTableView
		{
			public PayeeTable(PayeeWrapper[] vPayee)
			{
				NSTableColumn column1 = new NSTableColumn("MAIN");
				column1.ResizingMask |= NSTableColumnResizing.Autoresizing;
				this.AddColumn(column1);

				// The data source must be a TableSource. GetSelectedPayee and the delegate cast to
				// it.
				this.DataSource = new TableSource(vPayee);

				TableDelegate aTableDelegate = new TableDelegate();
				this.Delegate = aTableDelegate;

				this.AllowsMultipleSelection = false;
				// we want to know when the selection changes
				aTableDelegate.SelectionChanged += this.OnSelectionChanged;
			}

			/// <summary>
			/// Action performed when selction changed in the table view.
			/// </summary>
			/// <param name="obj"></param>
			/// <param name="e"></param>
			private void OnSelectionChanged(object obj, EventArgs e)
			{
				if (this.UserSelected != null)
				{
					this.UserSelected(this, EventArgs.Empty);
				}
			}

			public PayeeWrapper GetSelectedPayee()
			{
				if (this.SelectedRowCount < 1)
				{
					return null;
				}
				// With multiple selection turned off, SelectedRow is the only selected row.
				return ((TableSource)DataSource).GetPayee((int)this.SelectedRow);
			}

			/// <summary>
			/// The table never takes focus, so keyboard input stays with the text field that uses
			/// MoveUp and MoveDown.
			/// </summary>
			public override bool AcceptsFirstResponder()
			{
				// Table should never be the first responder
				return false;
			}

			public override bool CanBecomeKeyView { get { return false; } }


			public override void MouseDown(NSEvent theEvent)
			{
				// let it run it's normal programming first
				base.MouseDown(theEvent);
				// notify that user has changed selection
				this.OnSelectionChanged(this, EventArgs.Empty);
			}

			public event EventHandler UserSelected;
		}


		#endregion
		#region TableDelegate

		public class TableDelegate : NSTableViewDelegate
		{
			public override nfloat GetRowHeight(NSTableView tableView, nint row)
			{
				return PartyComponentView.Height;
			}

			public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
			{
				// ask our datasource by supplying the direct indexer
				TableSource aTableSource = (TableSource)tableView.DataSource;
				PayeeWrapper aPayee = aTableSource.GetPayee((int)row);

				// try to reuse an existing view from the queue
				PartyComponentView aResult = tableView.MakeView("PayeeComponentView", this) as PartyComponentView;

				if (aResult == null)
				{
					// haven't used this one yet, lets instantiate it
					aResult = new PartyComponentView(tableColumn.Width);
					aResult.SetPayee(aPayee);

					// we want to re-use this later, so set up its identifier
					aResult.Identifier = "PayeeComponentView";
				}
				else
				{
					// we found a view to reuse also update item.
					aResult.SetPayee(aPayee);
				}
				// send it back to cocoa so that it can be used by the table
				return aResult;
			}

			/// <summary>
			/// Called when the row view has been created.
			/// Need to override the default draw color.
			/// </summary>
			/// <param name="tableView"></param>
			/// <param name="rowView"></param>
			/// <param name="row"></param>
			public override void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row)
			{
				//Disable the table view's own drawing of the selected background.
				rowView.SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.None;
				// Refresh accent colors.
				this._RefreshSelectionColor(tableView);
			}

			public override void SelectionDidChange(NSNotification notification)
			{
				NSTableView aTableView = notification.Object as NSTableView;
				this._RefreshSelectionColor(aTableView);
				//send an event
				if (SelectionChanged != null)
				{
					SelectionChanged(aTableView, EventArgs.Empty);
				}
			}

			private void _RefreshSelectionColor(NSTableView aTableView)
			{
				// Every loaded row is repainted, so the previously selected row is cleared as
				// well. Rows that are not loaded return null and are skipped.
				for (int i = 0; i < aTableView.RowCount; i++)
				{
					NSTableRowView aRowView = aTableView.GetRowView(i, false);
					if (aRowView != null)
					{
						PartyComponentView aSelectableView = null;
						for (int idx = 0; idx < aRowView.Subviews.Length; idx++)
						{
							aSelectableView = aRowView.Subviews[idx] as PartyComponentView;
							// we have a subview, so lets color it
							if (aSelectableView != null)
								break;
						}

						if (aSelectableView != null)
						{
							// paint the cell's background
							aRowView.BackgroundColor = aRowView.Selected ? AppThemeImplBase<NSColor>.Singleton.ShinyColorBackgroundSelected : NSColor.Clear;
							aSelectableView.SetSelected(aRowView.Selected);
						}
					}
				}

				// mark the table view as needing to be redrawn
				aTableView.SetNeedsDisplayInRect(aTableView.VisibleRect());
			}

			public event EventHandler SelectionChanged;
		}

		#endregion
		#region Members

		private const float PADDINGLEFT = 8;
		private const float PADDINGRIGHT = 8;

		private const float PADDINGTOP = 8;
		private const float PADDINGBOTTOM = 8;

		private const float HEIGHT = 300f;

		private readonly PayeeTable m_aTable;
		private readonly NSPopover m_aPopover;
		private float m_fWidth = 300;
		private bool m_fDisableSelection;
		private NSScrollView m_aScroller;
		#endregion

		#region Constructors

		public PayeeAutoCompletePopover(PayeeWrapper[] vPayee, NSPopover aPopover)
			: base()
		{
			// set width of view, popup size is set in parent popup.
			this.m_fWidth = (float)aPopover.ContentSize.Width;

			// store a ref to parent popup
			this.m_aPopover = aPopover;

			// create plain view
			this.View = new NSView();


			this.View.Frame = new CGRect(0, 0, aPopover.ContentSize.Width, aPopover.ContentSize.Height);
			this.View.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			this.View.AutoresizesSubviews = true;


			// styling the list
			this.m_aTable = new PayeeTable(vPayee);
			this.m_aTable.BackgroundColor = NSColor.Clear; // change to clear for popover
			if (MacVersion.IsBigSurOrHigher())
			{
				// The inset table style is set only on systems that support it.
				this.m_aTable.Style = NSTableViewStyle.Inset;
			}
			this.m_aTable.AutoresizingMask = NSViewResizingMask.WidthSizable;
			this.m_aTable.AutoresizesSubviews = true;
			// remove header
			this.m_aTable.HeaderView = new NSTableHeaderView(new CGRect(0, 0, 0, 0)) { Hidden = true };

			// add a scroller for all the items
			this.m_aScroller = new ScrollView();
			this.m_aScroller.HasVerticalScroller = true;
			this.m_aScroller.AutohidesScrollers = true;
			this.m_aScroller.DocumentView = this.m_aTable;
			this.m_aScroller.DrawsBackground = false; // use subview background, might look better.

			this.m_aScroller.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			this.m_aScroller.AutoresizesSubviews = true;

			this.View.AddSubview(this.m_aScroller);

			// add targets
			this.m_aTable.UserSelected += this.OnSelectionChanged;

			// add action to listen to a double click
			this.m_aTable.DoubleClick += this.Table_DoubleClick;

			// The first layout is done here so the frames are valid before the popover appears.
			this._Layout();
		}
		public override bool AcceptsFirstResponder()
		{
			return false;
		}
		#endregion

		#region NSViewController Overrides

		/// <summary>
		/// Called when view resize.
		/// </summary>
		public override void ViewDidLayout()
		{
			// call base
			base.ViewDidLayout();
			// do custom layout
			this._Layout();
		}

		#endregion

		#region Helpers

		private void _Layout()
		{
			//get size
			nfloat width = View.Frame.Width;
			// With the 300-point height, the scroller is 300 - 8 - 8 = 284 points tall and starts
			// 8 points up.
			nfloat height = View.Frame.Height - PADDINGTOP - PADDINGBOTTOM;
			// set the position in the screen, so that popover animates correctly.
			this.m_aScroller.Frame = new CGRect(0, PADDINGBOTTOM, width, height);

			// set full size
			this.m_aTable.Frame = new CGRect(0, 0, this.m_aScroller.Frame.Width, this.m_aTable.Frame.Height);
		}


		#endregion

		#region Public Access

		public override void ViewDidAppear()
		{
			base.ViewDidAppear();

			// recalc tableview height
			this.m_aTable.CalcSize();
		}

		/// <summary>
		/// Set the new selectable payees.
		/// </summary>
		/// <param name="vPayees"></param>
		public void SetPayees(PayeeWrapper[] vPayees)
		{
			// Replacing the data source clears the row set. The selection index is not remapped.
			this.m_aTable.DataSource = new PayeeAutoCompletePopover.TableSource(vPayees);
			this.m_aTable.ReloadData();
		}
		public void SetPayee(PayeeWrapper aPayee)
		{
			// The flag suppresses PayeeChanged, so a programmatic selection does not report itself
			// as a user choice.
			this.m_fDisableSelection = true;
			int index = ((PayeeAutoCompletePopover.TableSource)this.m_aTable.DataSource).GetRow(aPayee);
			if (index < 0)
			{
				this.m_fDisableSelection = false;
				return;
			}
			// A payee that cannot be found leaves the current selection as it is.
			this.m_aTable.SelectRow(index, false);
			this.m_fDisableSelection = false;
		}

		public void MoveUp()
		{
			// The flag is set before the early return and cleared again when that return is taken.
			this.m_fDisableSelection = true;
			// An empty table has no row to select, so the move stops here.
			if (this.m_aTable.RowCount < 1)
			{
				this.m_fDisableSelection = false;
				return;
			}
			nint aIndex = 0;
			// With no selection (-1) or the first row selected, the move goes to row 0.
			if (this.m_aTable.SelectedRow > 0)
			{
				aIndex = this.m_aTable.SelectedRow - 1;
			}
			this.m_aTable.SelectRow(aIndex, false);
			this.m_aTable.ScrollRowToVisible(aIndex);
			this.m_fDisableSelection = false;
		}

		public void MoveDown()
		{
			this.m_fDisableSelection = true;
			if (this.m_aTable.RowCount < 1)
			{
				this.m_fDisableSelection = false;
				return;
			}
			nint aIndex = 0;
			if (this.m_aTable.SelectedRow > -1)
			{
				aIndex = this.m_aTable.SelectedRow ;
			}
			// The last row is kept at the end. With no selection (-1), -1 + 1 selects row 0.
			if (this.m_aTable.SelectedRow < this.m_aTable.RowCount - 1)
			{
				aIndex = this.m_aTable.SelectedRow + 1;
			}

			this.m_aTable.SelectRow(aIndex, false);
			this.m_aTable.ScrollRowToVisible(aIndex);
			this.m_fDisableSelection = false;

		}
		public void Enter()
		{
			// Enter raises PayeeChanged directly, so the current selection is confirmed even when
			// it was made with the arrow keys.
			this.OnSelectionChanged(this, EventArgs.Empty);
			this.m_aPopover.Close();
			
		}

		public PayeeWrapper GetSelectedPayee()
		{
			return m_aTable.GetSelectedPayee();
		}

		#endregion

		#region Global

		internal static PayeePopover CreatePopover(NSView aPositionView, PayeeWrapper[] vPayee)
		{
			PayeePopover aPopover = new PayeePopover();
			// The popover has the width of the position view and a fixed height of 300.
			aPopover.ContentSize = new CGSize(aPositionView.Frame.Width, HEIGHT);
			PayeeAutoCompletePopover aFeeAutoCompletePopover = new PayeeAutoCompletePopover(vPayee, aPopover);

			// Semitransient lets clicks in the window that opened the popover leave it open, while
			// other interaction closes it.
			aPopover.Behavior = NSPopoverBehavior.Semitransient;
			aPopover.ContentViewController = aFeeAutoCompletePopover;
			return aPopover;
		}

		#endregion




		/// <summary>
		/// Event to subscribe to in order to catch when the selected value changes.
		/// </summary>
		public event EventHandler PayeeChanged;

		/// <summary>
		/// Event to subscribe to in order to catch when the selected value changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSelectionChanged(object sender, EventArgs e)
		{
			// Changes made by SetPayee, MoveUp and MoveDown do not reach subscribers.
			if (this.m_fDisableSelection)
			{
				return;
			}
			if (this.PayeeChanged != null)
			{
				this.PayeeChanged(this, EventArgs.Empty);
			}
		}
		private void Table_DoubleClick(object sender, EventArgs e)
		{
			// A double click only closes the popover. The click before it has already raised
			// PayeeChanged through MouseDown.
			this.m_aPopover.Close();
		}
	}

	#endregion
}
