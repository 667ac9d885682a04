/*
 * Builds an account-and-group settings pane with four parts: a wrapping description label, a
 * scroll view holding an account table, a strip of toolbar buttons above the table, and two text
 * buttons for adding a group and running automatic grouping. The nested table, data source and
 * delegate turn the model's account choices into rows. They also handle drag-and-drop reordering
 * and pass selection changes up to the view. The view's selection handler then recomputes which
 * buttons are enabled and records whether any selected account carries the Hidden, DontSync or
 * BalanceBaseOff flag. The three toggle buttons use those recorded values to set or clear a flag
 * on every selected account. Most edits end in _Reload, which rebuilds the row list from the model
 * and restores the previous selection.
 */
using System;
using System.Collections.Generic;

using CoreGraphics;

using Foundation;
using AppKit;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.BankingForms;

using Galvira.Mac;

namespace Galvira.MacBackingShared
{
    /// <summary>
    /// Lays itself out in code. _Layout is rerun from the constructor, from Layout and after a live
    /// resize, so every frame is recomputed from the current Frame rather than kept from
    /// construction.
    /// </summary>
    public class AcctsGroupsView : Galvira.Forms.View
    {
        /// <summary>
        /// Builds every subview and wires the events before the first _Layout call. All six toolbar
        /// buttons start disabled and the three flag buttons start with their off images, so
        /// nothing in the toolbar acts until a selection change enables it. The two text buttons
        /// are enabled from the start.
        /// </summary>
        public AcctsGroupsView(Galvira.FinModel.Model aModel, CoreGraphics.CGRect aFrame):
            base(aFrame)
        {
            m_aModel = aModel;

            this.AutoresizesSubviews = true;
            this.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

            // The label is set to wrap by word over several lines so that SizeThatFits in _Layout
            // can return a multi-line height.
            m_aLabelDesc = Galvira.Forms.ElementFactory.CreateMultiLineLabel(Txt.Get("AcctsGroupsView_AcctsBodyText"));
            m_aLabelDesc.LineBreakMode = NSLineBreakMode.ByWordWrapping;
            m_aLabelDesc.Cell.Wraps = true;
            m_aLabelDesc.Alignment = NSTextAlignment.Left;
            m_aLabelDesc.Cell.UsesSingleLineMode = false;
            m_aLabelDesc.UsesSingleLineMode = false;
            m_aLabelDesc.Cell.Scrollable = false;
            this.AddSubview(m_aLabelDesc);

            // The table gets the inner width between the two horizontal margins and a placeholder
            // height of 100. The scroll view it is handed to gets its visible size in _Layout.
            m_aAccountTable = new AccountTable(new CGRect(0, 0, (Frame.Width - (MARGINX + MARGINX)), 100));
            m_aAccountTable.BackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBackground;

            m_aScrollView = new Galvira.Mac.ScrollView();
            m_aScrollView.HasVerticalScroller = true;
            m_aScrollView.HasHorizontalScroller = false;
            m_aScrollView.DocumentView = m_aAccountTable;
            m_aScrollView.AutohidesScrollers = false;
            m_aScrollView.BorderType = NSBorderType.BezelBorder;
            m_aScrollView.AutoresizesSubviews = true;
            m_aScrollView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            m_aScrollView.DrawsBackground = false;
            m_aScrollView.BackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBackground;
            this.AddSubview(m_aScrollView);

            m_aButtonMoveUpAccount = _CreateButton(Galvira.Forms.FormIconsSourceCollection.Singleton.GetImage("FormImages.bin", "ChevronUp", AppThemeImplBase<NSColor>.Singleton.ShinyColorBrandingAccent), Txt.Get("AcctsGroupsView_UpButton"));
            // The up button's size stands in for every icon button when computing the toolbar
            // height and the button spacing, because _CreateButton always creates a 32x32 frame.
            CGSize aButtonSize = m_aButtonMoveUpAccount.Frame.Size;

            // Toolbar height is one button plus PADDING, and the buttons sit at y = PADDING/2,
            // which leaves equal space on both sides. With 32-point buttons and PADDING 8, the
            // strip is 40 high and each button starts at 4.
            m_aTableToolBar = new Galvira.Forms.View(new CoreGraphics.CGRect(0, 0, Bounds.Width - (MARGINX + MARGINX), (aButtonSize.Height + PADDING)));
            m_aTableToolBar.AutoresizingMask = NSViewResizingMask.WidthSizable;
            m_aTableToolBar.BackgroundColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBackground;
            m_aTableToolBar.BorderColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorDivider;
            m_aTableToolBar.AutoresizesSubviews = true;
            m_aTableToolBar.Border = true;
            this.AddSubview(m_aTableToolBar);

            // Left-side buttons are placed in a row with a gap of two PADDINGs between them: up at
            // x=8, down at 8+32+16=56, delete at 104.
            nfloat fXPos = PADDING;
            m_aButtonMoveUpAccount.SetFrameOrigin(new CGPoint(fXPos, PADDING / 2));
            m_aButtonMoveUpAccount.Activated += OnMoveUp;
            m_aButtonMoveUpAccount.Enabled = false;
            m_aButtonMoveUpAccount.AutoresizesSubviews = true;
            // MaxXMargin makes the right margin flexible, so these buttons stay pinned to the
            // toolbar's left edge when it widens.
            m_aButtonMoveUpAccount.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MaxYMargin;
            m_aTableToolBar.AddSubview(m_aButtonMoveUpAccount);

            fXPos += aButtonSize.Width + PADDING + PADDING;
            m_aButtonMoveDownAccount = _CreateButton(Galvira.Forms.FormIconsSourceCollection.Singleton.GetImage("FormImages.bin", "ChevronDown", AppThemeImplBase<NSColor>.Singleton.ShinyColorBrandingAccent), Txt.Get("AcctsGroupsView_DownButton"));
            m_aButtonMoveDownAccount.SetFrameOrigin(new CGPoint(fXPos, PADDING / 2));
            m_aButtonMoveDownAccount.Activated += OnMoveDown;
            m_aButtonMoveDownAccount.Enabled = false;
            m_aButtonMoveDownAccount.AutoresizesSubviews = true;
            m_aButtonMoveDownAccount.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MaxYMargin;
            m_aTableToolBar.AddSubview(m_aButtonMoveDownAccount);

            fXPos += aButtonSize.Width + PADDING + PADDING;
            m_aButtonDeleteAccount = _CreateButton(Galvira.Forms.FormIconsSourceCollection.Singleton.GetImage("FormImages.bin", "FormDelete", AppThemeImplBase<NSColor>.Singleton.ShinyColorBrandingAccent), Txt.Get("AcctsGroupsView_Delete"));
            m_aButtonDeleteAccount.SetFrameOrigin(new CGPoint(fXPos, PADDING / 2));
            m_aButtonDeleteAccount.Activated += OnDeleteAccount;
            m_aButtonDeleteAccount.Enabled = false;
            m_aButtonDeleteAccount.AutoresizesSubviews = true;
            m_aButtonDeleteAccount.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MaxYMargin;
            m_aTableToolBar.AddSubview(m_aButtonDeleteAccount);

            // The three flag buttons are sized to PROPERTYWIDTH so each matches the table column
            // of the same width. Their x positions are set in _Layout, not here.
            NSImage avImageSyncOff = GetImage("ToolRundrufOff", null);

            m_aButtonSyncAccount = _CreateButton(avImageSyncOff, Txt.Get("AcctsGroupsView_SelectionRefreshoff"));
            m_aButtonSyncAccount.SetFrameSize(new CGSize(AccountTable.PROPERTYWIDTH, m_aButtonSyncAccount.Frame.Height));
            m_aButtonSyncAccount.Activated += OnToggleSyncAccount;
            m_aButtonSyncAccount.Enabled = false;
            m_aButtonSyncAccount.AutoresizesSubviews = true;
            // MinXMargin anchors the flag buttons to the right edge while the toolbar resizes,
            // until _Layout repositions them.
            m_aButtonSyncAccount.AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxYMargin;
            m_aTableToolBar.AddSubview(m_aButtonSyncAccount);

            NSImage avImageBalanceOff = GetImage("ToolBalanceOff", null);

            m_aButtonAddToBalanceAccount = _CreateButton(avImageBalanceOff, Txt.Get("AcctsGroupsView_SelectionBalanceoff"));
            m_aButtonAddToBalanceAccount.SetFrameSize(new CGSize(AccountTable.PROPERTYWIDTH, m_aButtonSyncAccount.Frame.Height));
            m_aButtonAddToBalanceAccount.Activated += OnToggleAddToBalanceAccount;
            m_aButtonAddToBalanceAccount.Enabled = false;
            m_aButtonAddToBalanceAccount.AutoresizesSubviews = true;
            m_aButtonAddToBalanceAccount.AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxYMargin;
            m_aTableToolBar.AddSubview(m_aButtonAddToBalanceAccount);

            NSImage avImageVisibleOff = GetImage("ToolVisibilityOff", null);

            m_aButtonVisibleAccount = _CreateButton(avImageVisibleOff, Txt.Get("AcctsGroupsView_SelectionVisibilityoff"));
            m_aButtonVisibleAccount.SetFrameSize(new CGSize(AccountTable.PROPERTYWIDTH, m_aButtonSyncAccount.Frame.Height));
            m_aButtonVisibleAccount.Activated += OnToggleVisibleAccount;
            m_aButtonVisibleAccount.Enabled = false;
            m_aButtonVisibleAccount.AutoresizesSubviews = true;
            m_aButtonVisibleAccount.AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxYMargin;
            m_aTableToolBar.AddSubview(m_aButtonVisibleAccount);

            m_aButtonNewGroup = Galvira.Forms.ElementFactory.CreateTextButton(Txt.Get("AcctsGroupsView_AddGroup"));
            m_aButtonNewGroup.Activated += OnGroupAdd;
            m_aButtonNewGroup.Enabled = true;
            m_aButtonNewGroup.AutoresizesSubviews = true;
            m_aButtonNewGroup.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MaxYMargin;
            this.AddSubview(m_aButtonNewGroup);

            m_aButtonGroupStandard = Galvira.Forms.ElementFactory.CreateTextButton(Txt.Get("AcctsGroupsView_ResetGroupStandard"));
            m_aButtonGroupStandard.Activated += OnAutoGroup;
            m_aButtonGroupStandard.Enabled = true;
            m_aButtonGroupStandard.AutoresizesSubviews = true;
            m_aButtonGroupStandard.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MaxYMargin;
            this.AddSubview(m_aButtonGroupStandard);

            // Table events route back into this view. Selection changes update the buttons, and
            // the context-menu actions reuse the same handlers as the toolbar delete button and
            // the add-group button.
            m_aAccountTable.SelectionChanged += OnAccountTable_SelecionChanged;
            m_aAccountTable.DeleteSelected += OnDeleteAccount;
            m_aAccountTable.ShowProperties += OnShowAccountOptions;
            m_aAccountTable.NewGroup += OnGroupAdd;

            // Positions all subviews for the frame the view was created with.
            _Layout();
        }

        /// <summary>
        /// Recomputes the layout once more from the final size after a live resize ends.
        /// </summary>
        public override void ViewDidEndLiveResize()
        {
            base.ViewDidEndLiveResize();

            _Layout();
        }

        /// <summary>
        /// Runs the manual layout after the base pass on every layout request, so the manual frames
        /// are set after the base pass.
        /// </summary>
        public override void Layout()
        {
            base.Layout();

            _Layout();
        }

        /// <summary>
        /// Localized subheading text, read again on each access.
        /// </summary>
        public string Title
        {
            get
            {
                return Txt.Get("AcctsGroupsView_AcctsSubHeader");
            }
        }

        /// <summary>
        /// Shows the sort panel for this view's model in Verify mode, 600 wide with a nominal
        /// height of 1. The optional callback is invoked once ShowModal has returned, whatever the
        /// panel's outcome.
        /// </summary>
        public void PresentAutoGroupingOptionsSheet(NSWindow aWindow, Action nActionCompektion = null)
        {
            Galvira.BankingForms.AcctSortPanel groupsPanel = new Galvira.BankingForms.AcctSortPanel(m_aModel);
            Galvira.Forms.FormController.ShowModal(FormMode.Verify, groupsPanel, new CGRect(0, 0, 600, 1),
            null, true, null);
            if (nActionCompektion != null)
            {
                nActionCompektion();
            }
        }

        /// <summary>
        /// Stacks the subviews along the y axis. The two text buttons are centred in a
        /// ShinyToolbar.DEFAULTHEIGHT band at the low-y edge, and the table toolbar starts right
        /// after that band. The scroll view sits on the toolbar and stretches up to two PADDINGs
        /// short of the label. The label hugs the high-y edge, MARGINY inside it.
        /// </summary>
        void _Layout()
        {
            // Label size comes from SizeThatFits with the inner width as the limit. Longer text
            // wraps into more lines, the label grows, and the scroll view below shrinks by the
            // same amount.
            CGSize aLabelSize = m_aLabelDesc.SizeThatFits(new CGSize(Frame.Width - (MARGINX + MARGINX), 0));

            m_aLabelDesc.Frame = new CGRect(MARGINX, Frame.Height - MARGINY - aLabelSize.Height,
                aLabelSize.Width,
                aLabelSize.Height);

            // Both text buttons keep their own size. Each is centred on the middle of the
            // DEFAULTHEIGHT band, and the second starts PADDING after the first one's right edge.
            m_aButtonNewGroup.Frame = new CGRect(new CGPoint(MARGINX, (ShinyToolbar.DEFAULTHEIGHT / 2) - (m_aButtonNewGroup.Frame.Size.Height / 2)), m_aButtonNewGroup.Frame.Size);
            m_aButtonGroupStandard.Frame = new CGRect(new CGPoint(m_aButtonNewGroup.Frame.Right + PADDING, (ShinyToolbar.DEFAULTHEIGHT / 2) - (m_aButtonGroupStandard.Frame.Size.Height / 2)), m_aButtonGroupStandard.Frame.Size);

            nfloat fTableYPos = ShinyToolbar.DEFAULTHEIGHT;
            m_aTableToolBar.SetFrameOrigin(new CGPoint(MARGINX, fTableYPos));

            // Subtracting 1 makes the scroll view overlap the toolbar's last line, so the toolbar
            // border and the scroll view bezel share one line.
            fTableYPos += (m_aTableToolBar.Frame.Height - 1);

            // Height is the space between the toolbar and the label, minus two PADDINGs. For a
            // 500-high view with a 40-high label and fTableYPos of 100: (500 - (16 + 40)) - 8 - 8
            // - 100 = 328.
            m_aScrollView.Frame = new CGRect(MARGINX, fTableYPos, Frame.Width - (MARGINX + MARGINX),
                (Frame.Height - (MARGINY + m_aLabelDesc.Frame.Height)) - PADDING - PADDING - fTableYPos);

            // Width taken by the vertical scroller and border: the scroll view's full width minus
            // the clip area's content width and the clip view's x inset.
            nfloat fScrollBarWidth = m_aScrollView.Frame.Width - m_aScrollView.ContentSize.Width -
              m_aScrollView.ContentView.Frame.X;

            // Starting x of the rightmost column. It is the toolbar width minus the sync column,
            // the scroller width and one intercell gap; TableColumns()[3] is the fourth column
            // added, which is the sync column. With a 600-wide toolbar, a 15-point scroller and
            // 3-point spacing: 600 - 76 - 15 - 3 = 506.
            nfloat fButtonArea = m_aTableToolBar.Frame.Width - m_aAccountTable.TableColumns()[3].Width - fScrollBarWidth - m_aAccountTable.IntercellSpacing.Width;

            // Sync is centred in its column, with offset 0 because its width already equals
            // PROPERTYWIDTH. Each following button steps one column plus spacing to the left. In
            // the example, balance lands at 427 and visible at 348, matching the table's column
            // order Visible, AddToBalance, Sync.
            m_aButtonSyncAccount.SetFrameOrigin(new CGPoint(fButtonArea + ((int)AccountTable.PROPERTYWIDTH - m_aButtonSyncAccount.Frame.Width) / 2, PADDING / 2));
            fButtonArea -= (AccountTable.PROPERTYWIDTH + m_aAccountTable.IntercellSpacing.Width);

            m_aButtonAddToBalanceAccount.SetFrameOrigin(new CGPoint(fButtonArea, PADDING / 2));
            fButtonArea -= (AccountTable.PROPERTYWIDTH + m_aAccountTable.IntercellSpacing.Width);

            m_aButtonVisibleAccount.SetFrameOrigin(new CGPoint(fButtonArea, PADDING / 2));
        }

        /// <summary>
        /// Move handlers only delegate to the table, whose CanSelectedRowMoveUp/Down checks decide
        /// whether anything moves.
        /// </summary>
        void OnMoveDown(object sender, EventArgs e)
        {
            m_aAccountTable.MoveSelectedDown();
        }

        void OnMoveUp(object sender, EventArgs e)
        {
            m_aAccountTable.MoveSelectedUp();
        }

        /// <summary>
        /// Shared by the toolbar delete button and the table's context-menu DeleteSelected event.
        /// </summary>
        void OnDeleteAccount(object sender, EventArgs e)
        {
            _DeleteSelected();
        }

        /// <summary>
        /// Clears Hidden on every selected account if any of them is hidden, otherwise sets it on
        /// all. With three selected accounts of which one is hidden, m_fSelectionVisibility is
        /// true, so Hidden is cleared on all three. The value comes from the last
        /// OnAccountTable_SelecionChanged pass, so that pass must have run for the current
        /// selection.
        /// </summary>
        void OnToggleVisibleAccount(object sender, EventArgs e)
        {
            List<Acct> vSelectedAccts = m_aAccountTable.GetSelectedAccts();

            if (vSelectedAccts == null)
            {
                return;
            }

            _SetAcctFlags(vSelectedAccts, Galvira.FinModel.AcctFlags.Hidden, !m_fSelectionVisibility);
            _Reload();
        }

        /// <summary>
        /// Same rule for DontSync: if any selected account has it, a click clears it on all of
        /// them; otherwise it sets it on all of them.
        /// </summary>
        void OnToggleSyncAccount(object sender, EventArgs e)
        {
            List<Acct> vSelectedAccts = m_aAccountTable.GetSelectedAccts();

            if (vSelectedAccts == null)
            {
                return;
            }

            _SetAcctFlags(vSelectedAccts, Galvira.FinModel.AcctFlags.DontSync, !m_fSelectionSync);
            _Reload();
        }

        /// <summary>
        /// Same rule for BalanceBaseOff, decided by m_fSelectionBalance.
        /// </summary>
        void OnToggleAddToBalanceAccount(object sender, EventArgs e)
        {
            List<Acct> vSelectedAccts = m_aAccountTable.GetSelectedAccts();

            if (vSelectedAccts == null)
            {
                return;
            }

            _SetAcctFlags(vSelectedAccts, Galvira.FinModel.AcctFlags.BalanceBaseOff, !m_fSelectionBalance);
            _Reload();
        }

        /// <summary>
        /// Sets or clears the given flag bits on each account inside one BeginUpdate/EndUpdate pair
        /// on the model's account collection, then reloads the table. A null or empty list changes
        /// nothing and skips the reload.
        /// </summary>
        void _SetAcctFlags(List<Acct> vAccts, Galvira.FinModel.AcctFlags nFlags, bool fSet)
        {
            if ((vAccts == null) || (vAccts.Count == 0))
            {
                return;
            }

            m_aModel.Accts.BeginUpdate();
            foreach (Galvira.FinModel.Acct aAcct in vAccts)
            {
                if (fSet)
                {
                    aAcct.Flags |= nFlags;
                }
                else
                {
                    // Clearing uses AND with the complement, so the account's other flag bits stay
                    // as they were.
                    aAcct.Flags &= ~nFlags;
                }
            }
            m_aModel.Accts.EndUpdate();

            _Reload();
        }

        /// <summary>
        /// Reloads after the sort panel call returns, so the rows reflect any regrouping the panel
        /// made.
        /// </summary>
        void OnAutoGroup(object sender, EventArgs e)
        {
            PresentAutoGroupingOptionsSheet(Window, () =>
            {
                _Reload();
            });
        }

        /// <summary>
        /// Reads the selection before the group dialog opens. A non-null Parent after ShowGroup in
        /// Insert mode is taken as the sign that the group was added, and only then are the
        /// selected accounts moved into it by setting their GroupOID. Group rows in the selection
        /// are ignored, because GetSelectedAccts filters out everything that is not an account.
        /// </summary>
        void OnGroupAdd(object sender, EventArgs e)
        {
            List<Acct> vSelectedAccts = m_aAccountTable.GetSelectedAccts();
            Galvira.FinModel.AcctGroup aGroup = new Galvira.FinModel.AcctGroup(m_aModel);

            Payments.ShowGroup(aGroup, Galvira.Forms.FormMode.Insert);
            if (aGroup.Parent != null)
            {
                Galvira.FinModel.Accts aModelAccts = m_aModel.Accts;
                aModelAccts.BeginUpdate();
                foreach (Acct aAcct in vSelectedAccts)
                {
                    aAcct.GroupOID = aGroup.OID;
                }
                aModelAccts.EndUpdate();
            }
            _Reload();
        }

        /// <summary>
        /// View-based NSTableView that owns its data source and delegate, offers a right-click menu
        /// and supports dragging rows. It re-raises delegate and menu actions as its own events for
        /// AcctsGroupsView to handle.
        /// </summary>
        public class AccountTable : NSTableView
        {
            /// <summary>
            /// These values are used only through ToString() as column identifiers. The numbers do
            /// not match the order the columns are added, and Checkbox gets no column.
            /// </summary>
            public enum TableColumn
            {
                Checkbox = 0,
                Name = 1,
                Visible = 2,
                Sync = 3,
                AddToBalance = 4
            };

            /// <summary>
            /// Columns are added as Name, Visible, AddToBalance, Sync, so TableColumns()[3] is the
            /// sync column that _Layout measures. Only the name column autoresizes; the three flag
            /// columns are set to PROPERTYWIDTH. Column resizing and reordering are switched off,
            /// so the toolbar buttons placed in _Layout keep lining up with the columns.
            /// </summary>
            public AccountTable(CGRect aFrame) : base(aFrame)
            {
                NSTableColumn aColName = new NSTableColumn(TableColumn.Name.ToString());
                aColName.HeaderCell.Title = Txt.Get("AcctsGroupsView_ColAcctName");
                aColName.ResizingMask = NSTableColumnResizing.Autoresizing | NSTableColumnResizing.UserResizingMask;
                aColName.HeaderCell.Alignment = NSTextAlignment.Center;
                AddColumn(aColName);

                NSTableColumn aColVisname = new NSTableColumn(TableColumn.Visible.ToString());
                aColVisname.Width = AccountTable.PROPERTYWIDTH;
                aColVisname.HeaderCell.Title = Txt.Get("AcctsGroupsView_ColVisible");
                aColVisname.HeaderCell.Alignment = NSTextAlignment.Center;
                aColVisname.ResizingMask = NSTableColumnResizing.UserResizingMask;
                AddColumn(aColVisname);

                NSTableColumn aColBalance = new NSTableColumn(TableColumn.AddToBalance.ToString());
                aColBalance.Width = AccountTable.PROPERTYWIDTH;
                aColBalance.HeaderCell.Title = Txt.Get("AcctsGroupsView_ColAddToBalance");
                aColBalance.HeaderCell.Alignment = NSTextAlignment.Center;
                aColBalance.ResizingMask = NSTableColumnResizing.UserResizingMask;
                AddColumn(aColBalance);

                NSTableColumn aColSync = new NSTableColumn(TableColumn.Sync.ToString());
                aColSync.Width = AccountTable.PROPERTYWIDTH;
                aColSync.HeaderCell.Title = Txt.Get("AcctsGroupsView_ColSync");
                aColSync.HeaderCell.Alignment = NSTextAlignment.Center;
                aColSync.ResizingMask = NSTableColumnResizing.UserResizingMask;
                AddColumn(aColSync);

                TableSource aDataSource = new TableSource();
                DataSource = aDataSource;
                TableDelegate aDelegate = new TableDelegate();
                Delegate = aDelegate;
                AllowsMultipleSelection = true;
                // With highlight style None the table draws no selection of its own;
                // TableDelegate._RefreshSelectionColor paints the selected rows instead.
                SelectionHighlightStyle = NSTableViewSelectionHighlightStyle.None;
                AllowsColumnReordering = false;
                AllowsColumnResizing = false;

                aDelegate.SelectionChanged += OnSelectionChanged;

                // Accepts drags of the "AccountsTable" pasteboard type, which
                // TableSource.WriteRows writes.
                RegisterForDraggedTypes(new string[] { "AccountsTable" });

                // CreateMenu also fills the menu item fields that _GetMenuEvent enables and
                // disables.
                m_aMenu = CreateMenu();

                MenuForEventProvider = _GetMenuEvent;
            }

            /// <summary>
            /// Width of each flag column and of each matching toolbar button.
            /// </summary>
            public const int PROPERTYWIDTH = 76;

            /// <summary>
            /// Optional callback that supplies the context menu. When it is set, its result
            /// replaces whatever the base class returned.
            /// </summary>
            Mac.MenuForEventDelegate m_aMenuForEventProvider;
            internal Mac.MenuForEventDelegate MenuForEventProvider
            {
                set
                {
                    m_aMenuForEventProvider = value;
                }
            }

            NSMenu m_aMenu;
            NSMenuItem m_aMenuItemNewGroup;
            NSMenuItem m_aMenuItemDelete;
            NSMenuItem m_aMenuItemSettings;

            /// <summary>
            /// Enables menu items from the current selection just before the menu appears. Settings
            /// needs exactly one selected row, and delete needs at least one. New group needs every
            /// selected row to be an account with no group yet. With nothing selected, new group
            /// and settings are disabled.
            /// </summary>
            NSMenu _GetMenuEvent(NSEvent aEvent)
            {
                m_aMenuItemNewGroup.Enabled = false;
                m_aMenuItemSettings.Enabled = false;
                if (SelectedRowCount > 0)
                {
                    List<AcctChoice> vChoices = GetSelectedAcctChoices();
                    m_aMenuItemSettings.Enabled = (vChoices.Count == 1);
                    m_aMenuItemDelete.Enabled = (vChoices.Count > 0);

                    // no groups in selection
                    bool fCanAddGroup = true;
                    foreach (AcctChoice aChoice in vChoices)
                    {
                        Acct aAcct = (aChoice as Acct);
                        if (aAcct == null)
                        {
                            fCanAddGroup = false;
                            break;
                        }
                        if (aAcct.Group != null)
                        {
                            fCanAddGroup = false;
                            break;
                        }
                    }
                    m_aMenuItemNewGroup.Enabled = fCanAddGroup;
                }
                return m_aMenu;
            }

            /// <summary>
            /// Makes a right-click act on the row under the pointer before the menu opens. A click
            /// outside any row clears the selection, and a shift-click adds the row. A click on an
            /// unselected row selects only that row. A click on a row already selected keeps the
            /// whole selection, so the menu applies to all of it.
            /// </summary>
            void _PrepareRightClick(NSEvent aEvent)
            {
                if (aEvent == null)
                {
                    return;
                }

                // The event location is in window coordinates; converting from null, meaning the
                // window, gives table coordinates for GetRow.
                CGPoint aPoint = ConvertPointFromView(aEvent.LocationInWindow, null);
                nint nRow = GetRow(aPoint);

                // Rows outside 0..RowCount-1 mean the click hit empty space below or around the
                // rows.
                if ((nRow < 0) || (nRow >= RowCount))
                {
                    DeselectAll(this);
                    return;
                }

                bool fExtendSelection = AllowsMultipleSelection & ((aEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) != 0);
                if (fExtendSelection)
                {
                    SelectRow(nRow, fExtendSelection);
                }
                else if (!SelectedRows.Contains((nuint)(uint)nRow))
                {
                    SelectRow(nRow, fExtendSelection);
                }
            }

            /// <summary>
            /// Selection is adjusted first, so both the base menu and the provider see the clicked
            /// row as selected.
            /// </summary>
            public override NSMenu MenuForEvent(NSEvent aEvent)
            {
                NSMenu aMenu = null;

                _PrepareRightClick(aEvent);

                aMenu = base.MenuForEvent(aEvent);

                if (m_aMenuForEventProvider != null)
                {
                    aMenu = m_aMenuForEventProvider(aEvent);
                }
                return aMenu;
            }

            /// <summary>
            /// AutoEnablesItems is off, so AppKit keeps the Enabled values set in _GetMenuEvent
            /// instead of recomputing them.
            /// </summary>
            NSMenu CreateMenu()
            {
                m_aMenu = new NSMenu();
                m_aMenu.AutoEnablesItems = false;

                m_aMenuItemDelete = new NSMenuItem(Txt.Get("AcctsGroupsView_ContextMenuDelete"), OnDelete);

                m_aMenuItemSettings = new NSMenuItem(Txt.Get("AcctsGroupsView_ContextMenuSettings"), OnSettingsShow);
                m_aMenuItemNewGroup = new NSMenuItem(Txt.Get("AcctsGroupsView_ContextMenuAddGroup"), OnNewGroup);
                m_aMenu.AddItem(m_aMenuItemSettings);

                m_aMenu.AddItem(m_aMenuItemNewGroup);

                m_aMenu.AddItem(NSMenuItem.SeparatorItem);
                m_aMenu.AddItem(m_aMenuItemDelete);

                return m_aMenu;
            }

            /// <summary>
            /// Menu actions only re-raise the matching public event; the work happens in the
            /// AcctsGroupsView handlers subscribed in its constructor.
            /// </summary>
            void OnDelete(object sender, EventArgs args)
            {
                if (DeleteSelected != null)
                {
                    DeleteSelected(this, EventArgs.Empty);
                }
            }

            void OnSettingsShow(object sender, EventArgs args)
            {
                if (ShowProperties != null)
                {
                    ShowProperties(this, EventArgs.Empty);
                }
            }

            void OnNewGroup(object sender, EventArgs args)
            {
                if (NewGroup != null)
                {
                    NewGroup(this, EventArgs.Empty);
                }
            }

            void OnSelectionChanged(object obj, EventArgs e)
            {
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Rebuilds the row list only; callers still need ReloadData for the table to show it.
            /// </summary>
            public void ReloadSource()
            {
                DataSource.ReloadSource();
            }

            /// <summary>
            /// Null unless exactly one row is selected and that row is an account.
            /// </summary>
            public Acct GetSelectedAcct()
            {
                return GetSelectedAcctChoice() as Acct;
            }

            /// <summary>
            /// Never returns null: an empty list comes back when nothing is selected. Rows whose
            /// choice is not an account, such as groups, are skipped.
            /// </summary>
            public List<Acct> GetSelectedAccts()
            {
                List<Acct> aSelectedAccts = new List<Acct>();

                if (SelectedRowCount < 1)
                {
                    return aSelectedAccts;
                }

                foreach (nuint nuRow in SelectedRows)
                {
                    int nRow = (int)nuRow;
                    Acct aAcct = DataSource.GetAcctChoice(nRow) as Acct;
                    if (aAcct != null)
                    {
                        aSelectedAccts.Add(aAcct);
                    }
                }
                return aSelectedAccts;
            }

            /// <summary>
            /// Unlike GetSelectedAccts, this keeps the choice of every selected row, groups
            /// included, in the order of SelectedRows.
            /// </summary>
            public List<AcctChoice> GetSelectedAcctChoices()
            {
                List<AcctChoice> aSelectedChoices = new List<AcctChoice>();

                if (SelectedRowCount < 1)
                {
                    return aSelectedChoices;
                }

                foreach (nuint nuRow in SelectedRows)
                {
                    int nRow = (int)nuRow;
                    AcctChoice aChoice = DataSource.GetAcctChoice(nRow);
                    aSelectedChoices.Add(aChoice);
                }
                return aSelectedChoices;
            }

            /// <summary>
            /// Maps each choice back to its current row with PositionOf, and drops choices that
            /// give a negative row. The selection is replaced, not extended, so an empty list
            /// leaves no row selected.
            /// </summary>
            public void SelectAcctChoices(List<AcctChoice> vChoices)
            {
                NSMutableIndexSet aSelectSet = new NSMutableIndexSet();

                foreach (AcctChoice aChoice in vChoices)
                {
                    int nRow = DataSource.RowForAcctChoice(aChoice);
                    if (nRow >= 0)
                    {
                        aSelectSet.Add(new NSIndexSet((nuint)nRow));
                    }
                }
                SelectRows(aSelectSet, false);
            }

            /// <summary>
            /// Needs a single selected row; with zero or several rows selected it returns null.
            /// </summary>
            public AcctChoice GetSelectedAcctChoice()
            {
                if (SelectedRowCount != 1)
                {
                    return null;
                }
                return DataSource.GetAcctChoice((int)SelectedRow);
            }

            /// <summary>
            /// An account moves one row up, to SelectedRow - 1; for example, an account on row 5
            /// calls MoveSource(5, 4). A group moves to the row of the nearest group above it.
            /// Afterwards the row list is rebuilt, the table reloaded, and the same choice selected
            /// again at its new row.
            /// </summary>
            public void MoveSelectedUp()
            {
                if (!CanSelectedRowMoveUp())
                {
                    return;
                }

                int nGroupIndex = -1;

                AcctChoice aChoice = GetSelectedAcctChoice();

                if (aChoice.ChoiceType == AcctChoiceType.Acct)
                {
                    nGroupIndex = (int)SelectedRow - 1;
                }

                if (aChoice.ChoiceType == AcctChoiceType.Group)
                {
                    AcctGroup aGroup = (AcctGroup)aChoice;
                    if (aGroup.Position == 0)
                        return;

                    // The out parameter gives the row of the closest group above, and that row
                    // becomes the move target, not the group's Position.
                    Galvira.FinModel.AcctGroup aPrevious = DataSource.GetPreviousGroup(aGroup, out nGroupIndex);
                }

                DataSource.MoveSource((int)SelectedRow, nGroupIndex);
                DataSource.ReloadSource();
                ReloadData();
                int nIndex = DataSource.RowForAcctChoice(aChoice);
                SelectRow(nIndex, false);
            }

            /// <summary>
            /// SelectedRow is -1 with no selection and 0 for the first row, so both fail the &lt; 1
            /// test. A multi-row selection fails too, because GetSelectedAcctChoice then returns
            /// null. A group already at Position 0 cannot go higher.
            /// </summary>
            public bool CanSelectedRowMoveUp()
            {
                if (SelectedRow < 1)
                {
                    return false;
                }

                AcctChoice aChoice = GetSelectedAcctChoice();
                if (aChoice == null)
                {
                    return false;
                }

                if (aChoice.ChoiceType == AcctChoiceType.Group)
                {
                    AcctGroup aGroup = (AcctGroup)aChoice;
                    if (aGroup.Position == 0)
                        return false;
                }
                return true;
            }

            /// <summary>
            /// Mirror of MoveSelectedUp: an account targets SelectedRow + 1, and a group targets
            /// the row of the next group below it.
            /// </summary>
            public void MoveSelectedDown()
            {
                if (!CanSelectedRowMoveDown())
                {
                    return;
                }

                int nGroupIndex = -1;

                AcctChoice aChoice = GetSelectedAcctChoice();

                if (aChoice.ChoiceType == AcctChoiceType.Acct)
                {
                    nGroupIndex = (int)SelectedRow + 1;
                }

                if (aChoice.ChoiceType == AcctChoiceType.Group)
                {
                    AcctGroup aGroup = (AcctGroup)aChoice;
                    Galvira.FinModel.AcctGroup aNext = DataSource.GetNextGroup(aGroup, out nGroupIndex);
                }

                DataSource.MoveSource((int)SelectedRow, nGroupIndex);
                DataSource.ReloadSource();
                ReloadData();
                int nIndex = DataSource.RowForAcctChoice(aChoice);
                SelectRow(nIndex, false);
            }

            /// <summary>
            /// Rejects no selection, the last row and a multi-row selection. A group can move down
            /// only while another group row follows it, so the last group stays put even when
            /// accounts follow it.
            /// </summary>
            public bool CanSelectedRowMoveDown()
            {
                if (SelectedRow < 0)
                {
                    return false;
                }

                if (SelectedRow >= (RowCount - 1))
                {
                    return false;
                }

                AcctChoice aChoice = GetSelectedAcctChoice();
                if (aChoice == null)
                {
                    return false;
                }

                if (aChoice.ChoiceType == AcctChoiceType.Group)
                {
                    AcctGroup aGroup = (AcctGroup)aChoice;

                    int nIndex;
                    DataSource.GetNextGroup(aGroup, out nIndex);

                    if (nIndex == -1)
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Hides the base property to return the concrete TableSource, so callers can reach its
            /// row helpers. The cast relies on the source set in the constructor.
            /// </summary>
            public new TableSource DataSource
            {
                get { return (TableSource)base.DataSource; }
                set { base.DataSource = value; }
            }

            /// <summary>
            /// Raised from the delegate's selection change and from the context-menu items, always
            /// with this table as sender.
            /// </summary>
            public event EventHandler SelectionChanged;
            public event EventHandler DeleteSelected;
            public event EventHandler NewGroup;
            public event EventHandler ShowProperties;
        }

        /// <summary>
        /// Holds the flat list of account choices shown as rows, and turns row indexes into model
        /// moves for the toolbar buttons and drag-and-drop. It reads the model from
        /// ModelSession.Singleton, not from the view's m_aModel. The list is rebuilt only when
        /// ReloadSource is called, so row indexes follow the model only after that call.
        /// </summary>
        public class TableSource : NSTableViewDataSource
        {
            FinModel.AcctChoices m_vAcctChoices;

            public TableSource()
            {
                ReloadSource();
            }

            /// <summary>
            /// Only the first dragged index is used. A drop position counts rows with the dragged
            /// row still in place, so a downward drag needs one subtracted. Dragging row 2 to just
            /// above row 5 moves it to row 4, while dragging row 5 above row 2 keeps 2.
            /// </summary>
            public override bool AcceptDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
            {
                NSIndexSet vIndexes = (NSIndexSet)NSKeyedUnarchiver.UnarchiveObject(info.DraggingPasteboard.GetDataForType("AccountsTable"));

                int nDragIndex = (int)vIndexes.FirstIndex;
                nint nDropIndex = row;

                if (nDragIndex < row)
                {
                    nDropIndex -= 1;
                }

                // The move goes to the model through MoveSource; the row list is then rebuilt and
                // the table reloaded so the new order shows.
                MoveSource(nDragIndex, (int)nDropIndex);

                ReloadSource();
                tableView.ReloadData();

                return true;
            }

            /// <summary>
            /// Creates a new choice list from the session model on every call, replacing the
            /// previous one.
            /// </summary>
            public void ReloadSource()
            {
                m_vAcctChoices = new FinModel.AcctChoices(FinModel.ModelSession.Singleton.Model);
            }

            /// <summary>
            /// Row index of a choice in the current list, used to restore the selection after
            /// reloads; callers treat a negative result as not found.
            /// </summary>
            public int RowForAcctChoice(AcctChoice aChoice)
            {
                return m_vAcctChoices.PositionOf(aChoice);
            }

            /// <summary>
            /// Walks backwards from the row just above the group and returns the first group row it
            /// meets. nGroupIndex gets that row, or -1 with a null result when no group lies above.
            /// </summary>
            public AcctGroup GetPreviousGroup(AcctGroup aGroup, out int nGroupIndex)
            {
                for (int nIndex = RowForAcctChoice(aGroup) - 1; nIndex >= 0; nIndex--)
                {
                    AcctChoice aPrevious = m_vAcctChoices.GetAcctChoice(nIndex);
                    if (aPrevious.ChoiceType == AcctChoiceType.Group)
                    {
                        nGroupIndex = nIndex;
                        return (AcctGroup)aPrevious;
                    }
                }

                nGroupIndex = -1;
                return null;
            }

            /// <summary>
            /// Forward counterpart: scans the rows after the group, up to Count - 1, for the next
            /// group row.
            /// </summary>
            public AcctGroup GetNextGroup(AcctGroup aGroup, out int nGroupIndex)
            {
                for (int nIndex = RowForAcctChoice(aGroup) + 1; nIndex < m_vAcctChoices.Count; nIndex++)
                {
                    AcctChoice aNext = m_vAcctChoices.GetAcctChoice(nIndex);
                    if (aNext.ChoiceType == AcctChoiceType.Group)
                    {
                        nGroupIndex = nIndex;
                        return (AcctGroup)aNext;
                    }
                }

                nGroupIndex = -1;
                return null;
            }

            /// <summary>
            /// Dispatches by the type of the row being moved; a choice that is neither account nor
            /// group stays where it is.
            /// </summary>
            public void MoveSource(int nTableRowIndexFrom, int nTableRowIndexTo)
            {
                AcctChoice aChoiceFrom = m_vAcctChoices.GetAcctChoice(nTableRowIndexFrom);
                if (aChoiceFrom.ChoiceType == AcctChoiceType.Acct)
                {
                    _MoveAcct((Acct)aChoiceFrom, nTableRowIndexTo);
                }

                if (aChoiceFrom.ChoiceType == AcctChoiceType.Group)
                {
                    _MoveGroup((AcctGroup)aChoiceFrom, nTableRowIndexTo);
                }
            }

            /// <summary>
            /// Groups move by group position, not by row. The target row resolves to a position:
            /// the group on that row, or the group of the account on that row. Dropping on an
            /// ungrouped account leaves the position at -1, and nothing moves.
            /// </summary>
            void _MoveGroup(AcctGroup aGroupFrom, int nToPosition)
            {
                AcctChoice aChoiceTo = m_vAcctChoices.GetAcctChoice(nToPosition);

                int nTargetGroupPosition = -1;

                if (aChoiceTo.ChoiceType == AcctChoiceType.Group)
                {
                    nTargetGroupPosition = (aChoiceTo as AcctGroup).Position;
                }

                if (aChoiceTo.ChoiceType == AcctChoiceType.Acct)
                {
                    FinModel.AcctGroup aToGroup = (aChoiceTo as Acct).Group;
                    nTargetGroupPosition = aToGroup == null ? nTargetGroupPosition : aToGroup.Position;
                }

                if (nTargetGroupPosition > -1)
                {
                    FinModel.ModelSession.Singleton.Model.Groups.MoveGroup(aGroupFrom, nTargetGroupPosition);
                }
            }

            /// <summary>
            /// Account moves go straight to the choice list's MoveAcctChoice with the target row
            /// index.
            /// </summary>
            void _MoveAcct(Acct aAcct, int nToPosition)
            {
                m_vAcctChoices.MoveAcctChoice(aAcct, nToPosition);
            }

            /// <summary>
            /// Decides whether a group may be dropped at a row. For example, a group on row 7
            /// dragged down onto row 9, the last account of another group, is allowed. It is
            /// refused on row 8 when that row is not the last account of its group. It is also
            /// refused on a group row below whose group still has accounts.
            /// </summary>
            bool _CanMoveGroup(int nTableRowIndexFrom, int nTableRowIndexTo)
            {
                if (nTableRowIndexFrom == nTableRowIndexTo)
                {
                    return false;
                }

                bool fMovingUp = nTableRowIndexTo < nTableRowIndexFrom;

                AcctChoice aChoiceFrom = m_vAcctChoices.GetAcctChoice(nTableRowIndexFrom);
                AcctChoice aChoiceTo = m_vAcctChoices.GetAcctChoice(nTableRowIndexTo);

                if (aChoiceFrom.ChoiceType != AcctChoiceType.Group)
                {
                    return false;
                }

                if (aChoiceTo == aChoiceFrom)
                {
                    return false;
                }

                // if we're over a group we can always move it up
                if (aChoiceTo.ChoiceType == AcctChoiceType.Group)
                {
                    AcctGroup aGroupTo = (AcctGroup)aChoiceTo;
                    Acct[] vAccts = _GetAllAccts(aGroupTo);

                    if (!fMovingUp && (vAccts.Length > 0))
                    {
                        return false;
                    }
                }

                // if we're over an account we can only move the group down, and only if we're over the last account in a group
                if (aChoiceTo.ChoiceType == AcctChoiceType.Acct)
                {
                    if (fMovingUp)
                    {
                        return false;
                    }

                    Acct aAcct = (Acct)aChoiceTo;
                    AcctGroup aGroup = aAcct.Group;

                    if ((aGroup == null) || (aGroup == aChoiceFrom))
                    {
                        return false;
                    }

                    Acct[] vAccts = _GetAllAccts(aGroup);

                    if (Array.IndexOf(vAccts, aAcct) != vAccts.Length - 1)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Collects every account whose GroupOID matches the group from the list GetAccts
            /// returns for AcctTypes.All. The list is sorted by the accounts' default ordering, so
            /// its last element is what _CanMoveGroup treats as the group's final account. A null
            /// group gives an empty array.
            /// </summary>
            Acct[] _GetAllAccts(AcctGroup aGroup)
            {
                List<Acct> vAccts = new List<Acct>();

                if (aGroup == null)
                {
                    return vAccts.ToArray();
                }

                foreach (Acct aAcct in aGroup.Model.Accts.GetAccts(AcctTypes.All, true, true, AcctFlags.None))
                {
                    if (aAcct.GroupOID == aGroup.OID)
                    {
                        vAccts.Add(aAcct);
                    }
                }
                vAccts.Sort();
                return vAccts.ToArray();
            }

            /// <summary>
            /// Only drops between rows (Above) are allowed, with the same downward index correction
            /// as AcceptDrop. An account may go to any other row. A group must also pass
            /// _CanMoveGroup. A drop back onto the row's own position is refused.
            /// </summary>
            public override NSDragOperation ValidateDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation)
            {
                if (dropOperation != NSTableViewDropOperation.Above)
                {
                    return NSDragOperation.None;
                }

                NSIndexSet vIndexes = (NSIndexSet)NSKeyedUnarchiver.UnarchiveObject(info.DraggingPasteboard.GetDataForType("AccountsTable"));

                int nTableRowIndexFrom = (int)vIndexes.FirstIndex;
                nint nTableRowIndexTo = row;

                if (nTableRowIndexFrom < row)
                {
                    nTableRowIndexTo -= 1;
                }

                AcctChoice aChoiceTo = m_vAcctChoices.GetAcctChoice((int)nTableRowIndexTo);

                if ((aChoiceTo == null) && (!(aChoiceTo is AllAccts)))
                {
                    return NSDragOperation.None;
                }

                AcctChoice aChoiceFrom = m_vAcctChoices.GetAcctChoice(nTableRowIndexFrom);

                if ((aChoiceFrom.ChoiceType != AcctChoiceType.Acct) &&
                    (aChoiceFrom.ChoiceType != AcctChoiceType.Group))
                {
                    return NSDragOperation.None;
                }

                if ((aChoiceFrom.ChoiceType == AcctChoiceType.Group) && !_CanMoveGroup(nTableRowIndexFrom, (int)nTableRowIndexTo))
                {
                    return NSDragOperation.None;
                }

                if (nTableRowIndexFrom == nTableRowIndexTo)
                {
                    return NSDragOperation.None;
                }

                return NSDragOperation.Move;
            }

            /// <summary>
            /// Puts the dragged row indexes on the pasteboard as archived NSIndexSet data under
            /// "AccountsTable", which ValidateDrop and AcceptDrop unarchive.
            /// </summary>
            public override bool WriteRows(NSTableView tableView, NSIndexSet rowIndexes, NSPasteboard pboard)
            {
                NSData vListData = NSKeyedArchiver.ArchivedDataWithRootObject(rowIndexes);
                pboard.DeclareTypes(new string[] { "AccountsTable" }, this);
                pboard.SetDataForType(vListData, "AccountsTable");

                return true;
            }

            /// <summary>
            /// Wraps the row's choice in an NSObject; the visible cell content is built by
            /// TableDelegate.GetViewForItem.
            /// </summary>
            public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                return (NSObject.FromObject(m_vAcctChoices.GetAcctChoice((int)row)));
            }

            public AcctChoice GetAcctChoice(int row)
            {
                return m_vAcctChoices.GetAcctChoice(row);
            }

            /// <summary>
            /// Reports zero rows while no list has been built.
            /// </summary>
            public override nint GetRowCount(NSTableView tableView)
            {
                if (m_vAcctChoices == null)
                {
                    return 0;
                }

                return (nint)m_vAcctChoices.Count;
            }
        }

        /// <summary>
        /// Builds a view for each cell and keeps every row at the account header height. It paints
        /// selection backgrounds by hand and forwards selection changes to AccountTable.
        /// </summary>
        public class TableDelegate : NSTableViewDelegate
        {
            /// <summary>
            /// Indent for accounts that belong to a group, so they sit nested under the group row.
            /// </summary>
            const float ACCTINDENT = 24;

            NSColor m_aIconColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary;
            /// <summary>
            /// Colour for flag icons whose state is off.
            /// </summary>
            NSColor m_aIconDisabledColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary.ThemeDisabled();
            nfloat m_fRowHeight = AcctHeaderView.HEIGHT;

            public event EventHandler SelectionChanged;

            public override nfloat GetRowHeight(NSTableView tableView, nint row)
            {
                return m_fRowHeight;
            }

            /// <summary>
            /// Chooses the cell view by column identifier and by the row's choice type.
            /// </summary>
            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                AcctChoice aChoice = ((TableSource)tableView.DataSource).GetAcctChoice((int)row);

                if (tableColumn.Identifier == AccountTable.TableColumn.Name.ToString())
                {
                    if (aChoice.ChoiceType == AcctChoiceType.Acct)
                    {
                        Acct aAcct = (Acct)aChoice;

                        NSView aContainer = new NSView(new CGRect(0, 0, AcctHeaderView.HEIGHT, tableColumn.Width));
                        aContainer.AutoresizingMask = NSViewResizingMask.WidthSizable;
                        aContainer.AutoresizesSubviews = true;

                        // Grouped accounts are shifted right by ACCTINDENT, and the header is
                        // narrowed by the same amount to stay inside the column. In a 300-wide
                        // column, a grouped account gets a 276-wide header starting at x=24.
                        float fIndent = aAcct.Group == null ? 0 : ACCTINDENT;

                        AcctHeaderView aHeader = new AcctHeaderView((Acct)aChoice, tableColumn.Width - fIndent);
                        aHeader.SetFrameOrigin(new CGPoint(fIndent, 0));
                        aHeader.AutoresizingMask = NSViewResizingMask.WidthSizable;
                        aHeader.AutoresizesSubviews = true;

                        aContainer.AddSubview(aHeader);

                        return aContainer;
                    }

                    if (aChoice.ChoiceType == AcctChoiceType.Group)
                    {
                        return new AcctGroupHeaderView((AcctGroup)aChoice, tableColumn.Width);
                    }
                }

                if (tableColumn.Identifier == AccountTable.TableColumn.Visible.ToString())
                {
                    // Flag cells on group rows and other non-account rows are empty views.
                    if (aChoice.ChoiceType != AcctChoiceType.Acct)
                    {
                        return new NSView();
                    }

                    // Visible column: the off icon in the disabled colour when Hidden is set, and
                    // the on icon otherwise.
                    bool fHidden = (((Acct)aChoice).Flags & AcctFlags.Hidden) != AcctFlags.None;
                    NSImage aImage = fHidden ? GetImage("ToolVisibilityOff", m_aIconDisabledColor) : GetImage("ToolVisibilityOn", m_aIconColor);
                    string sToolTip = fHidden ? Txt.Get("AcctsGroupsView_StateVisibilityoff") : Txt.Get("AcctsGroupsView_StateVisibility");
                    return _CreateImageView(tableColumn.Width, aImage, sToolTip);
                }

                if (tableColumn.Identifier == AccountTable.TableColumn.AddToBalance.ToString())
                {
                    if (aChoice.ChoiceType != AcctChoiceType.Acct)
                    {
                        return new NSView();
                    }

                    // The balance and sync flags are inverted: the icon shows on when
                    // BalanceBaseOff (or DontSync, below) is clear.
                    bool fBalancebase = (((Acct)aChoice).Flags & AcctFlags.BalanceBaseOff) == AcctFlags.None;
                    NSImage aImage = fBalancebase ? GetImage("ToolBalanceOn", m_aIconColor) : GetImage("ToolBalanceOff", m_aIconDisabledColor);
                    string sToolTip = fBalancebase ? Txt.Get("AcctsGroupsView_StateBalance") : Txt.Get("AcctsGroupsView_StateBalanceoff");
                    return _CreateImageView(tableColumn.Width, aImage, sToolTip);
                }

                if (tableColumn.Identifier == AccountTable.TableColumn.Sync.ToString())
                {
                    if (aChoice.ChoiceType != AcctChoiceType.Acct)
                    {
                        return new NSView();
                    }

                    bool fPeriodic = (((Acct)aChoice).Flags & AcctFlags.DontSync) == AcctFlags.None;
                    NSImage aImage = fPeriodic ? GetImage("ToolRundrufOn", m_aIconColor) : GetImage("ToolRundrufOff", m_aIconDisabledColor);
                    string sToolTip = fPeriodic ? Txt.Get("AcctsGroupsView_StateRefresh") : Txt.Get("AcctsGroupsView_StateRefreshoff");
                    return _CreateImageView(tableColumn.Width, aImage, sToolTip);
                }

                // Any column and row pair not handled above, such as a Name cell for a choice that
                // is neither account nor group, shows the choice's ListSecondaryText.
                return _CreateTextView(tableColumn.Width, aChoice.ListSecondaryText);
            }

            NSView _CreateTextView(nfloat nWidth, string sValue)
            {
                NSView aContainer = new NSView(new CGRect(0, 0, m_fRowHeight, nWidth));

                NSTextField aTextField = Galvira.Forms.ElementFactory.CreateLabel(sValue ?? string.Empty, false);
                aTextField.TextColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorTextPrimary;
                aTextField.Alignment = NSTextAlignment.Center;
                // A 16-high label centred on the row and shifted by one point along y. For a row
                // height of 40 it starts at 40/2 - 8 + 1 = 13.
                aTextField.Frame = new CGRect(0, (m_fRowHeight / 2) - (16 / 2) + 1, nWidth, 16);
                aContainer.AddSubview(aTextField);

                return aContainer;
            }

            NSImageView _CreateImageView(nfloat nWidth, NSImage aImage, string sToolTip)
            {
                // The image is drawn at its own size, centred in a view as wide as the column; a
                // null tooltip becomes an empty string.
                NSImageView aImageView = new NSImageView(new CGRect(0, 0, nWidth, aImage.Size.Height))
                { 
                    Image = aImage,
                    ImageScaling = NSImageScale.None,
                    LayerContentsPlacement = NSViewLayerContentsPlacement.Center,
                    ToolTip = sToolTip == null ? string.Empty : sToolTip 
                };

                return aImageView;
            }

            /// <summary>
            /// Newly added row views get their background right away, so rows scrolled into view
            /// show the correct selection colour.
            /// </summary>
            public override void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row)
            {
                _RefreshSelectionColor(tableView);
            }

            public override void SelectionDidChange(NSNotification notification)
            {
                // After repainting, the selection change is passed on to
                // AccountTable.OnSelectionChanged, which re-raises it to the view.
                NSTableView aTableView = notification.Object as NSTableView;

                _RefreshSelectionColor(aTableView);

                if (SelectionChanged != null)
                {
                    SelectionChanged(aTableView, EventArgs.Empty);
                }
            }

            /// <summary>
            /// The table draws no selection highlight, so each row view among the table's current
            /// subviews gets the selected background colour or clear. The visible area is then
            /// marked for redraw.
            /// </summary>
            void _RefreshSelectionColor(NSTableView atableView)
            {
                for (int i = 0; i < atableView.Subviews.Length; i++)
                {
                    NSTableRowView aRow = atableView.Subviews[i] as NSTableRowView;
                    if (aRow != null)
                    {
                        aRow.BackgroundColor = aRow.Selected ? AppThemeImplBase<NSColor>.Singleton.ShinyColorBackgroundSelected : NSColor.Clear;
                    }
                }

                atableView.SetNeedsDisplayInRect(atableView.VisibleRect());
            }
        }

        /// <summary>
        /// Returns an 18 px tool icon tinted with the given colour, falling back to the theme's
        /// branding accent when none is passed.
        /// </summary>
        public static NSImage GetImage(string sIcon, NSColor aColor = null)
        {
            if (aColor == null)
            {
                aColor = AppThemeImplBase<NSColor>.Singleton.ShinyColorBrandingAccent;
            }

            NSImage aImage = BankingForms.FinModelImages.GetToolImage18px(Galvira.Forms.FormIconsSourceCollection.Singleton, sIcon, aColor);
            return aImage;
        }

        /// <summary>
        /// Model passed to the constructor, used for the sort panel, flag batches and new groups.
        /// </summary>
        Galvira.FinModel.Model m_aModel;

        private const float BUTTONCOLWIDTH = 200;
        /// <summary>
        /// Spacing unit for the toolbar height, the button gaps and the space between the scroll
        /// view and the label.
        /// </summary>
        const float PADDING = 8;
        const float HEIGHTSCROLLER = 250;
        const float MARGINX = 24; // left/right margin
        /// <summary>
        /// Gap between the view's high-y edge and the label.
        /// </summary>
        const float MARGINY = 16;
        const float HEADINGHEIGHT = 22;

        NSTextField m_aLabelDesc;

        NSScrollView m_aScrollView;
        AccountTable m_aAccountTable;

        NSButton m_aButtonMoveUpAccount;
        NSButton m_aButtonMoveDownAccount;
        NSButton m_aButtonDeleteAccount;
        NSButton m_aButtonVisibleAccount;
        NSButton m_aButtonSyncAccount;
        NSButton m_aButtonAddToBalanceAccount;
        /// <summary>
        /// Each is true when at least one selected account has Hidden, DontSync or BalanceBaseOff,
        /// in that order. They are recomputed on every selection change and read by the toggle
        /// handlers to choose between clearing and setting.
        /// </summary>
        bool m_fSelectionVisibility;
        bool m_fSelectionSync;
        bool m_fSelectionBalance;

        NSButton m_aButtonNewGroup;
        NSButton m_aButtonGroupStandard;
        Galvira.Forms.View m_aTableToolBar;

        /// <summary>
        /// Created on first use once the view has a window, then reused; before that the property
        /// returns null.
        /// </summary>
        BankingForms.Payments m_aPayments;
        Galvira.BankingForms.Payments Payments
        {
            get
            {
                if ((m_aPayments == null) && (Window != null))
                {
                    m_aPayments = new Galvira.BankingForms.Payments(new BankingForms.BankingFormHost(Window));
                }
                return m_aPayments;
            }
        }

        /// <summary>
        /// Makes a borderless 32x32 push button that shows only its image, resized to 18x18;
        /// multi-clicks are ignored.
        /// </summary>
        NSButton _CreateButton(NSImage aImage, string sToolTip)
        {
            NSButton aButton = new NSButton(new CGRect(0, 0, 32, 32));
            aButton.SetButtonType(NSButtonType.MomentaryPushIn);
            aButton.ImagePosition = NSCellImagePosition.ImageOnly;
            aButton.BezelStyle = NSBezelStyle.RoundRect;
            aButton.ImageScaling = NSImageScale.None;
            aButton.Bordered = false;
            aButton.ToolTip = sToolTip;
            aButton.IgnoresMultiClick = true;
            aButton.Image = Galvira.Mac.Image.Resize(aImage, new CGSize(18, 18));
            return aButton;
        }

        /// <summary>
        /// Disables every toolbar button, then hands the selected rows, groups included, to
        /// Payments.DeleteAcctChoices. The callback reloads and puts focus back on the table. With
        /// no selection, the buttons stay disabled until the next selection change.
        /// </summary>
        void _DeleteSelected()
        {
            List<AcctChoice> vAcctChoices = m_aAccountTable.GetSelectedAcctChoices();

            m_aButtonMoveDownAccount.Enabled = false;
            m_aButtonMoveUpAccount.Enabled = false;
            m_aButtonDeleteAccount.Enabled = false;
            m_aButtonVisibleAccount.Enabled = false;
            m_aButtonSyncAccount.Enabled = false;
            m_aButtonAddToBalanceAccount.Enabled = false;

            if ((vAcctChoices != null) && (vAcctChoices?.Count > 0))
            {
                Payments.DeleteAcctChoices(vAcctChoices.ToArray(), () =>
                {
                    _Reload();
                    m_aAccountTable.BecomeFirstResponder();
                });
            }
        }

        // reload and keep selection
        void _Reload()
        {
            // Buttons are disabled first; the direct selection-changed call at the end enables the
            // right ones again for the restored selection.
            m_aButtonMoveDownAccount.Enabled = false;
            m_aButtonMoveUpAccount.Enabled = false;
            m_aButtonDeleteAccount.Enabled = false;
            m_aButtonSyncAccount.Enabled = false;
            m_aButtonVisibleAccount.Enabled = false;
            m_aButtonAddToBalanceAccount.Enabled = false;

            // The selection is saved as choice objects rather than row numbers, because rows can
            // shift during the rebuild; SelectAcctChoices finds each object's new row.
            List<AcctChoice> vSelection = m_aAccountTable.GetSelectedAcctChoices();

            m_aAccountTable.ReloadSource();
            m_aAccountTable.ReloadData();

            m_aAccountTable.SelectAcctChoices(vSelection);
            OnAccountTable_SelecionChanged(m_aAccountTable, EventArgs.Empty);
        }

        void OnAccountTable_SelecionChanged(object obj, EventArgs args)
        {
            // The sender is always an AccountTable: the table's own SelectionChanged event passes
            // itself, and _Reload passes m_aAccountTable.
            AcctsGroupsView.AccountTable aTable = (AcctsGroupsView.AccountTable)obj;

            Galvira.FinModel.Acct aLastAcct = aTable.GetSelectedAcct();
            Galvira.FinModel.AcctChoice aLastChoice = aTable.GetSelectedAcctChoice();
            bool fAtLeastOne = aTable.RowCount > 0;
            bool fSelectedAcct = aLastAcct != null;

            m_aButtonVisibleAccount.Enabled = false;
            m_aButtonSyncAccount.Enabled = false;
            m_aButtonAddToBalanceAccount.Enabled = false;

            // Delete depends only on the table having rows, not on the selection; _DeleteSelected
            // does nothing with an empty selection.
            m_aButtonDeleteAccount.Enabled = fAtLeastOne;
            m_aButtonVisibleAccount.Enabled = fSelectedAcct;
            m_aButtonSyncAccount.Enabled = fSelectedAcct;
            m_aButtonAddToBalanceAccount.Enabled = fSelectedAcct;

            m_aButtonMoveDownAccount.Enabled = aTable.CanSelectedRowMoveDown();
            m_aButtonMoveUpAccount.Enabled = aTable.CanSelectedRowMoveUp();

            // These three replace the single-account values set above. The flag buttons are
            // enabled whenever the selection contains at least one account, even among several
            // rows or next to groups.
            List<Acct> vSelected = aTable.GetSelectedAccts();
            m_aButtonVisibleAccount.Enabled = vSelected.Count > 0;
            m_aButtonSyncAccount.Enabled = vSelected.Count > 0;
            m_aButtonAddToBalanceAccount.Enabled = vSelected.Count > 0;

            m_fSelectionVisibility = false;
            m_fSelectionSync = false;
            m_fSelectionBalance = false;

            // Each flag is true if any selected account has it; with no accounts selected, all
            // three stay false.
            foreach (Acct aSelectedAcct in vSelected)
            {
                if ((aSelectedAcct.Flags & AcctFlags.Hidden) != AcctFlags.None)
                {
                    m_fSelectionVisibility = true;
                }

                if ((aSelectedAcct.Flags & AcctFlags.DontSync) != AcctFlags.None)
                {
                    m_fSelectionSync = true;
                }

                if ((aSelectedAcct.Flags & AcctFlags.BalanceBaseOff) != AcctFlags.None)
                {
                    m_fSelectionBalance = true;
                }
            }
            // Image and tooltip show the state a click would apply. If any selected account is
            // hidden, the button shows the visible icon, because clicking clears Hidden on all of
            // them.
            m_aButtonVisibleAccount.ToolTip = m_fSelectionVisibility ? Txt.Get("AcctsGroupsView_SelectionVisibility") : Txt.Get("AcctsGroupsView_SelectionVisibilityoff");
            m_aButtonVisibleAccount.Image = m_fSelectionVisibility ? GetImage("ToolVisibilityOn") : GetImage("ToolVisibilityOff");

            m_aButtonSyncAccount.ToolTip = m_fSelectionSync ? Txt.Get("AcctsGroupsView_SelectionRefresh") : Txt.Get("AcctsGroupsView_SelectionRefreshoff");
            m_aButtonSyncAccount.Image = m_fSelectionSync ? GetImage("ToolRundrufOn") : GetImage("ToolRundrufOff");

            m_aButtonAddToBalanceAccount.ToolTip = m_fSelectionBalance ? Txt.Get("AcctsGroupsView_SelectionBalance") : Txt.Get("AcctsGroupsView_SelectionBalanceoff");
            m_aButtonAddToBalanceAccount.Image = m_fSelectionBalance ? GetImage("ToolBalanceOn") : GetImage("ToolBalanceOff");
        }

        /// <summary>
        /// Acts on a single selected row only. Accounts open through
        /// BankingPanelFactory.ShowAcctSettings and groups through Payments.ShowGroup in read-only
        /// mode. The table is reloaded afterwards.
        /// </summary>
        void OnShowAccountOptions(object obj, EventArgs args)
        {
            Galvira.FinModel.AcctChoice aAcctChoice = m_aAccountTable.GetSelectedAcctChoice();
            if (aAcctChoice == null)
            {
                return;
            }

            if (aAcctChoice.ChoiceType == AcctChoiceType.Acct)
            {
                Galvira.BankingForms.BankingPanelFactory.ShowAcctSettings(BankingMainWindowController.Shared, aAcctChoice);
            }

            if (aAcctChoice.ChoiceType == AcctChoiceType.Group)
            {
                Payments.ShowGroup(((Galvira.FinModel.AcctGroup)aAcctChoice), FormMode.ReadOnly);
            }

            _Reload();
        }
    }
}
