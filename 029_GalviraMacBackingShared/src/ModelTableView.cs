/*
 * Displays rows supplied by a BaseModelTableSource as an NSTableView and passes keyboard,
 * double-click and context-menu actions on to that source. The constructor installs a
 * ModelTableViewSource data source and a ModelTableViewDelegate, builds the columns from the
 * source's TableLayout and takes the context menu from the source. The row count and cell values
 * are read from the source by row index. The selection helpers turn selected row indices into
 * objects through the source, and GetRowForObject turns objects back into rows; ReloadCache uses
 * both to keep the selection across a reload. Column width, visibility and order are written back
 * into the TableLayout by SaveColumnConfig, except while AutoResizeColumns holds
 * m_fDenySaveColumn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvira.FinModel;
using Galvira.AppBase;
using Foundation;
using AppKit;
using CoreGraphics;
using Galvira.Mac;
using Galvira.Forms;
using Galvira.Printing;

namespace Galvira.MacBackingShared
{
    ////--------------------------------------------------------------------
    /// <summary>
    /// Handles view of list of objects. Display of provided object list calling provided
    /// callbacks for formatting of the actual fields to display.
    /// </summary>
    public sealed class ModelTableView : NSTableView
    {
        /// <summary>
        /// Minimum width, before font scaling, that _FormatColumn gives to columns the window may
        /// autoresize.
        /// </summary>
        private const float g_nMINCOLAUTORESIZE     = 40;
        /// <summary>
        /// Height of one text line, before font scaling; the constructor multiplies it by the
        /// source's RowHeightInTextLines to get the row height.
        /// </summary>
        private const float g_nLINEHEIGHT           = 16;
        private const float g_nMINROWHEIGHT         = 20;   // No rows can be lower than this
        /// <summary>
        /// Model given to the constructor; Print reads its table page format from it, and Remove
        /// sets it to null, after which the Model property returns null.
        /// </summary>
        private Model                               m_aModel;
        private BaseModelTableSource            m_aModelTableSource; // The shared table source that does the work.
        /// <summary>
        /// MenuForEvent calls this to get the context menu. CreateMenu sets it to _GetMenuEvent,
        /// which returns the menu built by the source until another provider is assigned.
        /// </summary>
        private MenuForEventDelegate?           m_aMenuForEventProvider;
        /// <summary>
        /// Raised by RaiseSelectionChanged with this table as sender; Remove clears every
        /// subscriber.
        /// </summary>
        public  EventHandler?                   SelectionChanged;

        /// <summary>
        /// True only while AutoResizeColumns runs SizeToFit, so that any SaveColumnConfig call made
        /// during fitting returns without writing to the layout.
        /// </summary>
        private bool                                m_fDenySaveColumn;

        /// <summary>
        /// These three properties scale the base constants through the app theme's
        /// ScaleToFontScale. They are computed on each read and not cached.
        /// </summary>
        float MinColAutoresize     => (float)((AppTheme)AppThemeImplBase<NSColor>.Singleton).ScaleToFontScale(g_nMINCOLAUTORESIZE);
        float LineHeight           => (float)((AppTheme)AppThemeImplBase<NSColor>.Singleton).ScaleToFontScale(g_nLINEHEIGHT);
        float MinRowHeight         => (float)((AppTheme)AppThemeImplBase<NSColor>.Singleton).ScaleToFontScale(g_nMINROWHEIGHT);

        ////--------------------------------------------------------------------
        /// <summary>
        /// Creates the Model Table View.
        /// </summary>
        internal ModelTableView(IntPtr ptr) : base(ptr)
        {
        }

        /// <summary>
        /// The two null checks run first. Both fields must then be set before CreateColumns and
        /// CreateMenu, because those methods read m_aModelTableSource.
        /// </summary>
        internal ModelTableView(CGRect aFrame, BaseModelTableSource aSource, Model aModel) : base(aFrame)
        {
            if (aSource == null)
            {
                throw new ArgumentNullException("aSource is null");
            }

            if (aModel == null)
            {
                throw new ArgumentNullException("aModel is null");
            }

            m_aModel = aModel;
            m_aModelTableSource = aSource;

            // The data source wraps the same BaseModelTableSource object that is stored in
            // m_aModelTableSource. The delegate is created without any reference to it.
            DataSource      = new ModelTableViewSource(aSource);
            Delegate        = new ModelTableViewDelegate();
            // Row height is the number of text lines times the line height, raised to at least the
            // minimum. Unscaled, 2 lines give 2 × 16 = 32, while 1 line gives 16, which is lifted
            // to 20.
            RowHeight       = (nfloat)Math.Max(aSource.RowHeightInTextLines() * LineHeight, MinRowHeight);
            IntercellSpacing = new CGSize(4, 8);
            CreateColumns();
            CreateMenu();

            this.FocusRingType = NSFocusRingType.None;
            this.AutoresizesSubviews = true;
            this.AutoresizingMask = NSViewResizingMask.WidthSizable;

            AllowsMultipleSelection = true;

            // With LastColumnOnly, a change in the table's width is applied only to the last
            // column.
            ColumnAutoresizingStyle = NSTableViewColumnAutoresizingStyle.LastColumnOnly;
            BackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBackground;

            // Fits the columns to the view without saving the new widths into the layout.
            AutoResizeColumns();
            // Remove unsubscribes this handler again.
            DoubleClick += Handle_DoubleClick;
        }

        /// <summary>
        /// Runs on the main thread. It drops the data source, delegate, model, menu provider and
        /// event subscribers, then takes the view out of its superview. m_aModelTableSource is
        /// kept.
        /// </summary>
        internal void Remove()
        {
            NSThread.Current.InvokeOnMainThread(() =>
            {
                Delegate = null;
                DataSource = null;
                m_aModel = null;
                m_aMenuForEventProvider = null;
                SelectionChanged = null;
                DoubleClick  -= Handle_DoubleClick;
                RemoveFromSuperview();
            });
        }

        /// <summary>
        /// SizeToFit is wrapped in the m_fDenySaveColumn flag, so width changes made while fitting
        /// are not written back to the saved layout.
        /// </summary>
        public void AutoResizeColumns(bool fHasVerticalScroller = false)
        {
            m_fDenySaveColumn = true;
            SizeToFit();
            m_fDenySaveColumn = false;
        }

        /// <summary>
        /// A key on the main keyboard row, pressed with none of the listed modifiers, is first
        /// offered to the source's PerformNumKey. If the source declines it, or for any other key,
        /// the event goes to the base class.
        /// </summary>
        public override void KeyDown(NSEvent theEvent)
        {
            if (theEvent.Type == NSEventType.KeyDown)
            {
                if (!(theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask) ||
                      theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask) ||
                      theEvent.ModifierFlags.HasFlag(NSEventModifierMask.AlternateKeyMask) ||
                      theEvent.ModifierFlags.HasFlag(NSEventModifierMask.HelpKeyMask)      ||
                      theEvent.ModifierFlags.HasFlag(NSEventModifierMask.FunctionKeyMask)  ||
                      theEvent.ModifierFlags.HasFlag(NSEventModifierMask.NumericPadKeyMask)))
                {
                    // Only number row keys here (no numeric pad, cmd etc)
                    var keyCode = theEvent.KeyCode;
                    const ushort num1Key  = 18;       // Key '1' -> 0x12
                    const ushort num0Key  = 29;       // Key '0' -> 0x1D

                    // The bounds are macOS virtual key codes, and the raw KeyCode is passed on as
                    // it is, not converted to a digit value.
                    if (keyCode >= num1Key && keyCode <= num0Key)
                    {
                        // Returning here consumes the key, so base.KeyDown is skipped.
                        if (m_aModelTableSource.PerformNumKey(theEvent.KeyCode))
                        {
                            return;
                        }
                    }
                }
            }

            base.KeyDown(theEvent);
        }

        /// <summary>
        /// Acts only when this table is the first responder. The order of checks is: menu key
        /// equivalents, then Cmd-A, then the + and - characters, then fixed keys by virtual key
        /// code. Returns true when the key is consumed. Any exception is swallowed and the key is
        /// reported as not handled.
        /// </summary>
        public override bool PerformKeyEquivalent(NSEvent theEvent)
        {
            try
            {
                if (theEvent.Type == NSEventType.KeyDown)
                {
                    // Key equivalents are offered to views other than the one with focus, so this
                    // check keeps the table from taking keys meant for another view.
                    if (this.Window.FirstResponder != this) { return false; }

                    // Shortcuts in the table's own menu are tried before the key mapping below.
                    if (this.Menu != null && this.Menu.PerformKeyEquivalent(theEvent)) { return true; }

                    if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask)) // Using Command key
                    {
                        // Virtual key code 0 is the A key.
                        if (theEvent.KeyCode == 0) // Cmd-A - select all
                        {
                            this.SelectAll(this);
                            return true;
                        }

                        // Any other Command combination is left for other responders.
                        return false; // Not a combination we want to handle.
                    }

                    // + and - are matched by character rather than by key code. The source's
                    // return value decides whether the event is consumed.
                    if (!string.IsNullOrWhiteSpace(theEvent.Characters))
                    {
                        if (theEvent.Characters[0].Equals('+')) { return m_aModelTableSource.PlusPressed(); }
                        if (theEvent.Characters[0].Equals('-')) { return m_aModelTableSource.MinusPressed(); }
                    }

                    // Space, Delete/Backspace and Enter are always consumed. The arrow keys are
                    // consumed only when the source returns true.
                    switch (theEvent.KeyCode)
                    {
                        case 49:    // Space Key
                            m_aModelTableSource.SpaceBarPressed(this);
                            return true;

                        case 51:    // Back Space (51) and Del (117) Keys
                        case 117:
                            m_aModelTableSource.DeleteKeyPressed(this);
                            return true;

                        case 36:    // Enter Key
                            // Enter triggers the same source action as a double-click.
                            m_aModelTableSource.DoubleClick(this);
                            return true;

                        case 124:    // Right Arrow
                            return m_aModelTableSource.RightArrowPressed();

                        case 123:    // Left Arrow
                            return m_aModelTableSource.LeftArrowPressed();

                        default:
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached for events that are not KeyDown and after a swallowed exception.
            return false;
        }

        ////--------------------------------------------------------------------
        /// <summary>
        /// Sets the menu for event delegate.
        /// </summary>
        internal MenuForEventDelegate? MenuForEventProvider { set => m_aMenuForEventProvider = value; }

        ////--------------------------------------------------------------------
        /// <summary>
        /// Return the Model Object list.
        /// </summary>
        public  Model      Model             => m_aModel;

        /// <summary>
        /// The same source object that the data source wraps.
        /// </summary>
        internal BaseModelTableSource ModelTableSource  => m_aModelTableSource;

        ////--------------------------------------------------------------------
        /// <summary>
        /// Menues for the event.
        /// </summary>
        public override NSMenu? MenuForEvent(NSEvent aEvent)
        {
            // The selection is adjusted to the clicked row before the menu is requested, so the
            // menu acts on that row. If no provider is set, the base class menu is used.
            NSMenu? aMenu = null;
            _PrepareRightClick(aEvent);
            if (m_aMenuForEventProvider != null) //Check Menu provider delegate
            {
                aMenu = m_aMenuForEventProvider(aEvent);
            }
            else
            {
                aMenu = base.MenuForEvent(aEvent);
            }

            return aMenu;
        }

        ////--------------------------------------------------------------------
        /// <summary>
        /// Gets the first selected object.
        /// </summary>
        public object? GetFirstSelectedObject()
        {
            // SelectedRows enumerates in ascending index order, so this returns the object of the
            // lowest selected row.
            if (SelectedRowCount < (nint)1) { return null; }

            foreach (var rowIndex in SelectedRows)
            {
                return m_aModelTableSource.GetObject((int)rowIndex);
            }
            return null;
        }

        ////--------------------------------------------------------------------
        /// <summary>
        /// return the current items of the doc.
        /// </summary>
        public ModelObject[] GetItems()
        {
            return m_aModelTableSource.GetAllObjects();
        }

        ////--------------------------------------------------------------------
        /// <summary>
        /// Get the index of the row that is currently scrolled to.
        /// </summary>
        public nint GetScrolledToRow()
        {
            // The visible rect's origin lies in the topmost visible row; GetRow returns -1 when no
            // row is there.
            CGRect visibleRect = VisibleRect();

            return GetRow(visibleRect.Location);
        }

        ////--------------------------------------------------------------------
        /// <summary>
        /// Gets the selected items.
        /// </summary>
        public object?[] GetSelectedObjects()
        {
            // Returns an empty array when nothing is selected. Otherwise there is one slot per
            // selected row, in ascending row order; a slot is null when the source returns null
            // for that row.
            if (SelectedRowCount < (nint)1) { return Array.Empty<object>(); }

            var aSelectedItems = new object?[SelectedRows.Count];
            int iOut = 0;
            foreach (int index in SelectedRows)
            {
                aSelectedItems[iOut] = m_aModelTableSource.GetObject(index);
                iOut++;
            }

            return aSelectedItems;
        }

        ////--------------------------------------------------------------------
        /// <summary>
        /// Gets the selected items as a ModelObjectList
        /// </summary>
        public ModelObjectList GetSelectedModelObjects()
        {
            // Unlike GetSelectedObjects, null objects are skipped, so the list can be shorter than
            // the selection.
            if (SelectedRowCount < (nint)1) { return new ModelObjectList(); }

            var aList = new ModelObjectList();
            foreach (int iRowIndex in SelectedRows)
            {
                var aSelectedItem = m_aModelTableSource.GetObject(iRowIndex);
                if (aSelectedItem != null)
                {
                    aList.Add(aSelectedItem);
                }
            }

            return aList;
        }

        ////--------------------------------------------------------------------
        /// <summary>
        /// Resets the vertical scroll.
        /// </summary>
        public void ResetScroll()
        {
            // Set the scroll position on the NSScrollView containing the NSTableView
            if (this.ModelTableSource.GetScrollPosition() == TableScrollPosition.Bottom)
            {
                // Bottom scrolls the last row into view; any other position falls back to the
                // first row.
                ScrollRowToVisible(RowCount - 1);
            }
            else // default to Top
            {
                ScrollRowToVisible(0);
            }
        }


        ////--------------------------------------------------------------------
        /// <summary>
        /// Prepares for right click.
        /// </summary>
        private void _PrepareRightClick(NSEvent aEvent)
        {
            // The event location is in window coordinates; passing a null view converts it into
            // this table's coordinates.
            if(aEvent == null) { return; }

            CGPoint ptTable = ConvertPointFromView(aEvent.LocationInWindow, null);
            var     iRow    = GetRow(ptTable);

            // A click on no row clears the selection, so the menu opens with nothing selected.
            if ((iRow < 0) || (iRow >= RowCount))
            {
                DeselectAll(this);
                return;
            }

            // Shift-click adds the clicked row when multiple selection is on. Otherwise a click on
            // an unselected row replaces the selection, and a click on a row that is already
            // selected keeps the whole selection, so the menu acts on all of it.
            var fExtendingSelection = AllowsMultipleSelection && ((long)aEvent.ModifierFlags & (long)NSEventModifierMask.ShiftKeyMask) != 0;

            if (fExtendingSelection)
            {
                SelectRow(iRow, fExtendingSelection);
            }
            else if (!SelectedRows.Contains((nuint)iRow))
            {
                SelectRow(iRow, fExtendingSelection);
            }
        }

        ////--------------------------------------------------------------------
        /// <summary>
        /// Creates the columns.
        /// </summary>
        private void CreateColumns()
        {
            // All existing columns are removed first, so the table is rebuilt wholly from the
            // layout.
            if (TableColumns() != null)
            {
                foreach (var col in TableColumns())
                {
                    RemoveColumn(col);
                }
            }

            var vLayout = m_aModelTableSource.TableLayout;
            // If the view's table info inhibits sorting, no column gets a sort descriptor; hot
            // columns never get one either.
            var fHideHeaders = TableInfos.GetTableInfo(vLayout.ViewID).InhibitSorting;

            foreach (var cl in vLayout)
            {
                var fHotColumn  = (cl.DisplayStyle & DisplayStyle.HotColumn) != 0;
                var fSort       = !fHideHeaders && !fHotColumn;

                Column aNSColumn = CreateNSColumn(cl);
                // The tag serves both as the column identifier and as the sort key.
                _FormatColumn(cl.Tag, aNSColumn, fSort);
                AddColumn(aNSColumn);
            }
        }
        /// <summary>
        /// Builds one Column from a layout entry: header font, title, tooltip, optional icon,
        /// alignment, visibility and width. The layout entry is stored on the column.
        /// </summary>
        private static Column CreateNSColumn(TableColumn aColumnLayout)
        {
            Column aNSColumn = new(aColumnLayout.Tag);
            aNSColumn.HeaderCell.Font = AppThemeImplBase<NSColor>.Singleton.GetFont(AppThemeFonts.TableHeader);
            aNSColumn.TableColumn = aColumnLayout;
            aNSColumn.HeaderCell.Title = aColumnLayout.HeaderText ?? string.Empty;
            aNSColumn.HeaderToolTip = aColumnLayout.DisplayName ?? string.Empty;
            aNSColumn.DisplayName = aColumnLayout.DisplayName ?? string.Empty;

            if (!string.IsNullOrEmpty(aColumnLayout.HeaderIconName))
            {
                // The header icon is tinted black. If tinting gives null, the header shows only
                // its title.
                NSImage tintedImage = Galvira.Mac.Image.TintImage(

                    FormIconsSourceCollection.Singleton.GetImage18px(aColumnLayout.HeaderIconName), NSColor.Black);

                if (tintedImage != null)
                {
                    aNSColumn.HeaderCell.Enabled = true;
                    aNSColumn.HeaderCell.Image = tintedImage;
                }
            }

            // When both flags are set, center alignment wins over right alignment.
            if((aColumnLayout.ColumnInfo.DisplayStyle & DisplayStyle.CenterText) != 0 )
            {
                aNSColumn.HeaderCell.Alignment = NSTextAlignment.Center;
            }
            else if ((aColumnLayout.ColumnInfo.DisplayStyle & DisplayStyle.RightToLeftText) != 0)
            {
                aNSColumn.HeaderCell.Alignment = NSTextAlignment.Right;
            }
            else
            {
                aNSColumn.HeaderCell.Alignment = NSTextAlignment.Left;
            }

            aNSColumn.Hidden = !aColumnLayout.Visible;
            aNSColumn.Width = aColumnLayout.Width;
            return aNSColumn;
        }

        /// <summary>
        /// Builds columns from a new TableLayout for the same view ID and account types.
        /// ShowColumnChooser offers these as the defaults, and the live layout is not changed.
        /// </summary>
        internal List<Column> DefaultColumns()
        {
            var newList = new List<Column>();

            var layout = m_aModelTableSource.TableLayout;

            var newTableLayout = new TableLayout(layout.ViewID, layout.AcctTypes);

            var fHideHeaders = TableInfos.GetTableInfo(layout.ViewID).InhibitSorting;

            foreach (var cltag in newTableLayout)
            {
                var fHotColumn = (cltag.DisplayStyle & DisplayStyle.HotColumn) != 0;
                var fSort = !fHideHeaders && !fHotColumn;

                var aColumn = CreateNSColumn(cltag);

                _FormatColumn(aColumn.Identifier, aColumn, fSort);

                newList.Add(aColumn);
            }

            return (newList);
        }

        /// <summary>
        /// Both resizing flags are cleared first, then each is set again only if the source allows
        /// it. Columns the window may autoresize also get the scaled minimum width.
        /// </summary>
        private void _FormatColumn(string sColumnIdentifer, NSTableColumn aColumn, bool fAllowSorting)
        {
            if(fAllowSorting)
            {
                var fSortableAsc = m_aModelTableSource.IsColumnDefaultAscending(sColumnIdentifer);
                // The sort key is the column identifier, and the source decides whether the first
                // sort on the column is ascending.
                aColumn.SortDescriptorPrototype = new NSSortDescriptor(sColumnIdentifer, fSortableAsc);
            }

            aColumn.ResizingMask &= ~NSTableColumnResizing.UserResizingMask; 
            aColumn.ResizingMask &= ~NSTableColumnResizing.Autoresizing;

            if(m_aModelTableSource.CanUserResizeColumn(sColumnIdentifer))
            {
                aColumn.ResizingMask |= NSTableColumnResizing.UserResizingMask;
            }

            if(m_aModelTableSource.CanWindowResizeColumn(sColumnIdentifer))
            {
                aColumn.ResizingMask |= NSTableColumnResizing.Autoresizing;
                aColumn.MinWidth = MinColAutoresize;
            }
        }

        ////--------------------------------------------------------------------
        /// <summary>
        /// Sets the menu for the view.
        /// </summary>
        private NSMenu? _GetMenuEvent(NSEvent aEvent)
        {
            return Menu;
        }

        private void CreateMenu()
        {
            Menu = m_aModelTableSource.CreateMenu();  //- hook "this" to handle right-click   

            MenuForEventProvider = _GetMenuEvent; //- this returns the menu on right click
        }
        /// <summary>
        /// Writes the width, visibility and position of each given column back into the layout,
        /// matched by tag, between BeginUpdate and EndUpdate. Tags that the layout does not contain
        /// are skipped. Does nothing while m_fDenySaveColumn is set.
        /// </summary>
        public void SaveColumnConfig(NSTableColumn[] vColumns)
        {
            if (m_fDenySaveColumn)
            {
                return;
            }

            var layout = m_aModelTableSource.TableLayout;

            layout.BeginUpdate();

            for (int iIn = 0; iIn < vColumns.Length; iIn++)
            {
                // Entries are expected to be Column instances, like those CreateNSColumn makes.
                var aColIn = vColumns[iIn] as Column;

                string sColTag = aColIn.Identifier;

                var aColOut = layout.FindColumn(sColTag);
                if (aColOut != null)
                {
                    aColOut.Width = (int)aColIn.Width;
                    aColOut.Visible = !aColIn.Hidden;
                    // The display index comes from the position in the given array, not from the
                    // column's current place in the view.
                    aColOut.DisplayIndex = iIn;
                }
            }

            layout.EndUpdate();
        }

        /// <summary>
        /// When chosen, this item opens the column chooser, with the action template image.
        /// </summary>
        public NSMenuItem GetResetColumnsMenuItem()
        {
            var item = new NSMenuItem(Txt.Get("SortableTable_ResetMenuItem"), (o, e) =>
            {
                ShowColumnChooser();
            })
            {
                Image = NSImage.ImageNamed(NSImageName.ActionTemplate)
            };

            return item;
        }
        public NSMenuItem GetColumnChooserMenuItem()
        {
            var item = new NSMenuItem(Txt.Get("SortableTable_ColumnsMenuItem"), (o, e) =>
            {
                ShowColumnChooser();
            })
            {
                Image = NSImage.ImageNamed(NSImageName.ActionTemplate)
            };

            return item;
        }

        /// <summary>
        /// Hands the current columns and the defaults to the chooser sheet. A non-null result is
        /// saved into the layout, and the main view is reloaded so it is rebuilt from that layout.
        /// A null result leaves the layout unchanged.
        /// </summary>
        public void ShowColumnChooser()
        {
            var columnList = new List<Column>();

            foreach (Column col in TableColumns())
            {
                columnList.Add(col);
            }

            var newArray = ColumnChooserSheet.ShowColumnChooser(columnList.ToArray(), DefaultColumns().ToArray(), Window);

            if (newArray is not null)
            {
                SaveColumnConfig(newArray);
                BankingMainWindowController.Shared.ReloadMainView();
            }
        }
        public NSMenuItem GetColumnResetMenuItem()
        {
            var item = new NSMenuItem(Txt.Get("SortableTable_ResetMenuItem"), (o, e) =>
            {
                ResetColumns();
            });

            return item;
        }

        /// <summary>
        /// Resets the layout and clears the sort order, then reloads the main view so the table is
        /// rebuilt from the reset layout.
        /// </summary>
        public void ResetColumns()
        {
            m_aModelTableSource.TableLayout.Reset();

            m_aModelTableSource.TableView.SetSortOrder(null, TableSortOrder.None);

            BankingMainWindowController.Shared.ReloadMainView();
        }

        public void ResetSortOrder()
        {
            m_aModelTableSource.TableView.SetSortOrder(null, TableSortOrder.None);
            BankingMainWindowController.Shared.ReloadMainView();
        }

        /// <summary>
        /// The selected objects are captured before the reload, because row indices can change.
        /// Afterwards they are selected again by object. If none of them is found, the view scrolls
        /// to the source's default position instead.
        /// </summary>
        public void ReloadCache()
        {
            if (this == null || m_aModelTableSource == null) { return; }

            object?[] items = GetSelectedObjects();

            m_aModelTableSource.ReloadCache();

            ReloadData();

            if (!SelectRowsForObjects(items, false))
            {
                ResetScroll();
            }
        }

        ////--------------------------------------------------------------------
        /// <summary>
        /// Selects the rows for objects.
        /// </summary>
        public bool SelectRowsForObjects(object[] vObjects, bool fExtendingSelection)
        {
            // Each non-null object is mapped to its row through the source, and objects without a
            // row (a negative result) are skipped. Returns true only if at least one row was
            // selected; the first selected index is then scrolled into view.
            var vIndexSet = new NSMutableIndexSet();

            foreach (var item in vObjects)
            {
                if (item != null)
                {
                    var row = m_aModelTableSource.GetRowForObject(item);

                    if (row >= 0)
                    {
                        vIndexSet.Add((nuint)row);
                    }
                }
            }

            if (vIndexSet.Count > (nint)0)
            {
                SelectRows(vIndexSet, fExtendingSelection);
                ScrollRowToVisible((nint)vIndexSet.FirstIndex);

                return true;
            }

            return false;
        }

        public override void SelectRows(NSIndexSet indexes, bool byExtendingSelection)
        {
            base.SelectRows(indexes, byExtendingSelection);
        }

        ////--------------------------------------------------------------------
        /// <summary>
        /// Scrolls to row for object.
        /// </summary>
        public void ScrollToRowForObject(object aObject)
        {
            // Null objects and objects that have no row are ignored.
            if (aObject == null) { return; }

            var row = m_aModelTableSource.GetRowForObject(aObject);

            if (row < 0) { return; }

            ScrollRowToVisible(row);
        }

        public void Print(bool fSelectedOnly = false)
        {
            // Builds the report from the selected model objects, or passes null when fSelectedOnly
            // is false. The page format comes from the model.
            var selectedItems = fSelectedOnly ? GetSelectedModelObjects() : null;

            ReportDocument pPrintDoc = m_aModelTableSource.TableView.CreateReportForObjectList(selectedItems);

            var pPageFormat = m_aModel.GetTablePageFormat();

            ReportPrinterMac.PrintDocument(pPrintDoc, pPageFormat, Window);
        }

        public string GetSelectionText()
        {
            // Returns null when zero or one row is selected. If the source names a status value
            // column, that column's values are summed over the selected rows; for example, three
            // rows holding 10, 2.5 and null give a total of 12.5. With no such column, only the
            // selection count is formatted.
            nint iSelected = SelectedRowCount;

            if (iSelected <= 1)
            {
                return null;
            }

            var tag = m_aModelTableSource.GetStatusValueColumnTag();

            if (tag == null)
            {
                return Txt.Format("ModelTableView_SelectionLabel", new object[] { iSelected });
            }
            else
            {
                decimal dValue;

                dValue = default(decimal);

                foreach (var row in SelectedRows.ToArray())
                {
                    object o = m_aModelTableSource.GetValue(this, tag, (int)row);

                    if (o != null)
                    {
                        // Each non-null value must be a boxed decimal, or the cast throws
                        // InvalidCastException.
                        dValue += (decimal)o;
                    }
                }

                return Txt.Format("ModelTableView_StatusLabel", new object[] { iSelected, dValue });
            }

        }

        /// <summary>
        /// Exports only the selected rows. Each selected object must be a ModelObject, or the cast
        /// throws; the layout then writes the CSV file.
        /// </summary>
        public void CSVExport(string sFileName, bool fSOnlyVisibleColumns = false)
        {
            var allObjects = GetSelectedObjects();

            ModelObject[] objs = new ModelObject[allObjects.Length];

            for (int i = 0; i < allObjects.Length; i++)
            {
                objs[i] = (ModelObject)allObjects[i];
            }

            m_aModelTableSource.TableLayout.CsvExport(sFileName, fSOnlyVisibleColumns, objs);
        }

        /// <summary>
        /// Raises SelectionChanged with this table as sender and empty event arguments.
        /// </summary>
        internal void RaiseSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Handle_DoubleClick(object? sender, EventArgs e)
        {
            m_aModelTableSource?.DoubleClick(this);
        }
    }
}
