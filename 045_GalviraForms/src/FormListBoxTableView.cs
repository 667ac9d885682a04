/*
 * Shows the items of a FormListBoxComponentImpl in a single-column AppKit table and reports key,
 * selection, check and drag-reorder actions back to that component. FormListBoxTableSource answers
 * the table's data-source and delegate calls from the component's Items and forwards row height,
 * row view, selection and row-added callbacks to this view's Delegate_ methods. Row heights come
 * from FormListBoxComponentItemView.GetSizeForItem and are floored at MINHEIGHTITEM.
 * CalculateTableHeight sums these heights for the visible rows. Dragging puts the dragged row
 * indexes on the pasteboard under one custom type, and a drop calls the component's Move with an
 * adjusted target index.
 */
using System;
using System.Linq;
using Foundation;
using CoreGraphics;

using AppKit;

using Galvira.AppBase;
using Galvira.Mac;

namespace Galvira.Forms
{
	public class FormListBoxTableView : NSTableView
	{
		/// <summary>
		/// Raised from PerformKeyEquivalent for Space or Return while this table is first
		/// responder; DeleteKeyPressed is raised for Forward Delete.
		/// </summary>
		public EventHandler SpaceBarPressed;
		public EventHandler DeleteKeyPressed;

		private FormListBoxComponentImpl m_aFormComponentListBox;
		/// <summary>
		/// Vertical gap between rows, set as the IntercellSpacing height and counted again by
		/// CalculateTableHeight.
		/// </summary>
		private const int PADDING = 8;

		/// <summary>
		/// Floor for a single row's height in points; DEFAULTMIN is the floor for the whole height
		/// returned by CalculateTableHeight.
		/// </summary>
		public const int MINHEIGHTITEM = 18;
		public const int DEFAULTMIN = 44;


		public FormListBoxTableView(FormListBoxComponentImpl aFormComponentImpl)
		{
			m_aFormComponentListBox = aFormComponentImpl;

			var aTableViewColumn = new NSTableColumn("LISTBOX");
			aTableViewColumn.ResizingMask = NSTableColumnResizing.Autoresizing | NSTableColumnResizing.UserResizing;
			this.AddColumn(aTableViewColumn);

			this.AllowsMultipleSelection = false;
			this.AllowsEmptySelection = false;
			this.HeaderView = null;
			this.FocusRingType = NSFocusRingType.None;
			this.SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.Regular;
			this.GridStyleMask = NSTableViewGridStyle.None;
			this.IntercellSpacing = new CGSize(0f, PADDING);
			this.AutoresizesSubviews = true;
			this.AutoresizingMask = NSViewResizingMask.WidthSizable;

			// The source keeps the same component reference and calls back into this view for row
			// heights and row views.
			this.Source = new FormListBoxTableSource(aFormComponentImpl);
		}

		/// <summary>
		/// Acts only on key-down events while this table is the window's first responder, so other
		/// controls keep these keys. Any exception is caught and reported as not handled.
		/// </summary>
		public override Boolean PerformKeyEquivalent(NSEvent theEvent)
		{
			try
			{
				if (theEvent.Type != NSEventType.KeyDown)
					return false;

				if (this.Window.FirstResponder != this)
					return false;

				switch (theEvent.KeyCode)
				{
					case (UInt16)NSKey.Space:
					case (UInt16)NSKey.Return:
						this.OnSpaceBarPressed();
						return true;
					case (UInt16)NSKey.ForwardDelete:
						this.OnDeleteKeyPressed();
						return true;
				}
				return false;

			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// The type name must match the one that WriteRows declares and the drop handlers read;
		/// registering an empty list turns off drop acceptance.
		/// </summary>
		public void SetAllowDragging(bool fAllow)
		{
			if (fAllow)
				this.RegisterForDraggedTypes(new string[] { "FormListBoxComponentView" });
			else
				this.RegisterForDraggedTypes(new string[] { });
        }

        /// <summary>
        /// On High Sierra or later with MaxVisibleItems of 0, the height is what SizeThatFits
        /// reports for the current width. Otherwise the loop sums up to MaxVisibleItems rows, each
        /// at least MINHEIGHTITEM, plus row spacing, and raises the total to DEFAULTMIN: one
        /// 10-point row becomes 18, which then becomes 44. With null Items the result is DEFAULTMIN
        /// on older systems and 0 on newer ones.
        /// </summary>
        public nfloat CalculateTableHeight()
        {
            if (MacVersion.IsHighSierraOrHigher() == true)
            {
                nfloat nHeight = 0;

                if (m_aFormComponentListBox.Items != null)
                {
                    if (m_aFormComponentListBox.MaxVisibleItems == 0)
                    {
                        CGSize aSize = this.SizeThatFits(new CGSize(this.Frame.Width, 0));
                        
                        return aSize.Height;
                    }

                    // Add heightest possible
                    if (m_aFormComponentListBox.Items != null)
                    {
                        for (int i = 0; i < Math.Min(RowCount, m_aFormComponentListBox.MaxVisibleItems); i++)
                        {
                            if (i != 0) nHeight += this.IntercellSpacing.Height;
                            nfloat height = this.Delegate_Height(i);
                            if (height < FormListBoxTableView.MINHEIGHTITEM)
                                height = FormListBoxTableView.MINHEIGHTITEM;
                            nHeight += height;
                            if (i != m_aFormComponentListBox.Items.Length - 1)
                                nHeight += this.IntercellSpacing.Height;
                        }
                    }

                    return (nHeight > FormListBoxTableView.DEFAULTMIN ? nHeight : FormListBoxTableView.DEFAULTMIN);
                }
            }
            else
            {
                // On older systems the row count comes from Items rather than RowCount; it is
                // capped by MaxVisibleItems only when that value is non-zero.
                nfloat nHeight = 0;
                if (m_aFormComponentListBox.Items != null)
                {
                    int numberOfItems = 0;

                    if (m_aFormComponentListBox.MaxVisibleItems == 0)
                        numberOfItems = m_aFormComponentListBox.Items.Length;
                    else
                        numberOfItems = Math.Min(m_aFormComponentListBox.Items.Length, m_aFormComponentListBox.MaxVisibleItems);

                    for (int i = 0; i < numberOfItems; i++)
                    {
                        if (i != 0) nHeight += this.IntercellSpacing.Height;
                        nfloat height = this.Delegate_Height(i);
                        if (height < FormListBoxTableView.MINHEIGHTITEM)
                            height = FormListBoxTableView.MINHEIGHTITEM;
                        nHeight += height;
                        if (i != RowCount - 1)
                            nHeight += this.IntercellSpacing.Height;
                    }

                }
                return (nHeight > FormListBoxTableView.DEFAULTMIN ? nHeight : FormListBoxTableView.DEFAULTMIN);
            }

            return 0;
        }
        /// <summary>
        /// Return item height
        /// </summary>
        public nfloat Delegate_Height(System.nint nRow)
        {
            IFormSelectorItem aItem = m_aFormComponentListBox.Items[(int)nRow];

            NSImage aImage = m_aFormComponentListBox.Form.GetImage(aItem.IconName);
            string sPrimaryText = aItem.PrimaryText ?? string.Empty;
            string sSecondaryText = aItem.SecondaryText ?? string.Empty;
            string sValueText = aItem.ValueText ?? string.Empty;

            CGSize aSize = FormListBoxComponentItemView.GetSizeForItem(this.Frame.Width, aImage, sSecondaryText);
            if (aSize.Height < FormListBoxTableView.MINHEIGHTITEM)
            {
                return FormListBoxTableView.MINHEIGHTITEM;
            }
            return aSize.Height;
        }

		/// <summary>
		/// Builds a new item view on each request, sized with the same GetSizeForItem call as
		/// Delegate_Height so the row height and the view height agree. In multi-selection mode the
		/// view takes its checked state from the component and reports changes through
		/// ItemView_CheckedChanged.
		/// </summary>
		public NSView Delegate_View(System.nint nRow)
		{
			IFormSelectorItem aItem = m_aFormComponentListBox.Items[(int)nRow];

			NSImage aImage = m_aFormComponentListBox.Form.GetImage(aItem.IconName);
			CGSize aItemsize = FormListBoxComponentItemView.GetSizeForItem(this.Frame.Width, aImage, aItem.SecondaryText);

			FormListBoxComponentItemView aItemview = new FormListBoxComponentItemView(aItemsize);
			aItemview.AutoresizingMask = NSViewResizingMask.WidthSizable;
			aItemview.SetItem(aItem, aImage);
			if (m_aFormComponentListBox.Flags.HasFlag(FormSelectorComponentFlags.WithMultiSelection))
			{
				aItemview.CheckedChanged += this.ItemView_CheckedChanged;
				aItemview.HasMultiSelection = true;
				aItemview.Checked = m_aFormComponentListBox.HasChecked(aItem);
			}

			return aItemview;
		}
		public void Delegate_DidAddRowView(NSTableRowView rowView)
		{
			this._RefreshSelection();
		}
		/// <summary>
		/// For a non-negative selected row, only an item with the Selectable flag updates the
		/// component's SelectedIndex; the highlight is repainted either way.
		/// </summary>
		public void Delegate_SelectionDidChange()
		{
            if (this.SelectedRow < 0)
                return;

            nint nRow = this.SelectedRow;

            // Change?
            if (m_aFormComponentListBox.Items[nRow].Flags.HasFlag(FormSelectorItemFlags.Selectable))
            {
                m_aFormComponentListBox.SelectedIndex = (int)nRow;
            }

			this._RefreshSelection();
		}

		private void OnSpaceBarPressed()
		{
			if (this.SpaceBarPressed != null)
				this.SpaceBarPressed(this, EventArgs.Empty);
		}
		private void OnDeleteKeyPressed()
		{
			if (this.DeleteKeyPressed != null)
				this.DeleteKeyPressed(this, EventArgs.Empty);
		}
		/// <summary>
		/// Replaces the system highlight with the theme's selected background on row views that
		/// already exist and a clear background on the others. Passing false to GetRowView skips
		/// rows that have no view yet instead of creating them.
		/// </summary>
		private void _RefreshSelection()
		{
			for (nint i = 0; i < this.RowCount; i++)
			{
				NSTableRowView rowView = this.GetRowView(i, false);
				if (rowView != null)
				{
					if (rowView.Selected)
						rowView.BackgroundColor = ((AppThemeImplBase<NSColor>)AppThemeImplBase<NSColor>.Singleton).ShinyColorBackgroundSelected;
					else
						rowView.BackgroundColor = NSColor.Clear;

					rowView.SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.None;
					this.SetNeedsDisplayInRect(rowView.VisibleRect());
				}
			}
		}
		/// <summary>
		/// Stores the new checked state in the component, then reloads the table so row views and
		/// heights reflect it.
		/// </summary>
		private void ItemView_CheckedChanged(object sender, EventArgs e)
		{
			FormListBoxComponentItemView itemView = (FormListBoxComponentItemView)sender;
			m_aFormComponentListBox.SetChecked(itemView.Item, itemView.Checked);

			this._RefreshTable();
		}
		/// <summary>
		/// SelectedIndex is read before ReloadData and reselected afterwards only if it lies within
		/// the new row count, for example index 2 with 3 rows. An index of -1, or one at or past
		/// the row count, stays unselected. The form is then laid out again.
		/// </summary>
		private void _RefreshTable()
		{
			nint nSelectedRow = m_aFormComponentListBox.SelectedIndex;
			this.InvalidateIntrinsicContentSize();
			this.ReloadData();
			nint nRowCount = this.RowCount;
			if (nSelectedRow < nRowCount && nSelectedRow > -1)
				this.SelectRow(nSelectedRow, false);

			m_aFormComponentListBox.Form.Layout();
		}
	}

	/// <summary>
	/// Casts the table view it receives to FormListBoxTableView, so it works only with that view.
	/// </summary>
	internal class FormListBoxTableSource : NSTableViewSource
	{
		private FormListBoxComponentImpl m_aFormComponentListBox;
		public FormListBoxTableSource(FormListBoxComponentImpl aFormListBoxComponentImpl)
		{
			m_aFormComponentListBox = aFormListBoxComponentImpl;
		}
		public override nint GetRowCount(NSTableView tableView)
		{
			return m_aFormComponentListBox.Items == null ? 0 : m_aFormComponentListBox.Items.Length;
		}
		public override nfloat GetRowHeight(NSTableView tableView, nint row)
		{
			return ((FormListBoxTableView)tableView).Delegate_Height((int)row);
		}
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			return ((FormListBoxTableView)tableView).Delegate_View((int)row);
		}
		public override void SelectionDidChange(NSNotification notification)
		{
			FormListBoxTableView tableView = notification.Object as FormListBoxTableView;
			if (tableView != null)
				tableView.Delegate_SelectionDidChange();
		}
		public override void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row)
		{
			((FormListBoxTableView)tableView).Delegate_DidAddRowView(rowView);
		}
		private IFormSelectorItem[] Items
		{ get { return m_aFormComponentListBox.Items; } }

		/// <summary>
		/// The source row index is unarchived from the pasteboard. When the source row lies above
		/// the drop gap, the target is reduced by one: dragging row 1 to the gap above row 4 calls
		/// Move(1, 3).
		/// </summary>
		public override bool AcceptDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
		{
			NSIndexSet iset = (NSIndexSet)NSKeyedUnarchiver.UnarchiveObject(info.DraggingPasteboard.GetDataForType("FormListBoxComponentView"));
			int oldIndex = (int)iset.FirstIndex;
			int i = (int)row;
			if (oldIndex < row) i--;

			m_aFormComponentListBox.Move(oldIndex, i);
			return true;
		}
		/// <summary>
		/// Accepts only drops between rows (Above). After the same adjustment as AcceptDrop, a drop
		/// that leaves the row where it is gets rejected: row 2 dropped above row 2 or above row 3
		/// both give index 2.
		/// </summary>
		public override NSDragOperation ValidateDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
		{
			if (dropOperation != NSTableViewDropOperation.Above) return NSDragOperation.None;

			NSIndexSet iset = (NSIndexSet)NSKeyedUnarchiver.UnarchiveObject(info.DraggingPasteboard.GetDataForType("FormListBoxComponentView"));
			int oldIndex = (int)iset.FirstIndex;
			int i = (int)row;
			if (oldIndex < row) i--;
			if (oldIndex == i) return NSDragOperation.None;
			return NSDragOperation.Move;
		}
		/// <summary>
		/// Archives the dragged row indexes under the type that SetAllowDragging registers and the
		/// drop handlers read.
		/// </summary>
		public override bool WriteRows(NSTableView tableView, NSIndexSet rowIndexes, NSPasteboard pboard)
		{
			NSData serialisedData = NSKeyedArchiver.ArchivedDataWithRootObject(rowIndexes);
			pboard.DeclareTypes(new string[] { "FormListBoxComponentView" }, this);
			pboard.SetDataForType(serialisedData, "FormListBoxComponentView");
			return true;
		}
	}
}
