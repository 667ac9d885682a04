    /*
     * Lets the user reorder, group, flag and delete the model's accounts and account groups
     * through one flat list in which each group header row is followed by its accounts.
     * _FillListView builds m_vRowList from the model. The buttons, the context menu and the
     * reorderer then edit the rows, and _ApplyAcctChanges writes the row order back as group and
     * account positions, group membership and account flags. Toggles, moves and new groups write
     * back at once, and Done writes back again through _ReadOutList. Selection is held both in the
     * ListBox and in each row's IsSelected flag, and m_fChangeSelection silences the selection
     * handler while code rebuilds or reorders the rows.
     */
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using Galvira.FinModel;
    using Galvira.Forms;
    using Galvira.BankingForms;
    using Galvira.AppBase;
    using ContextMenu = System.Windows.Controls.ContextMenu;

namespace Galvira.Banking
{
    /// <summary>
    /// Interaction logic for AcctsListEditWindow.xaml
    /// </summary>
    /// 
    public partial class AcctsListEditWindow : Window
    {
        private MainForm            m_aMainForm;
        private Model               m_aModel;
        /// <summary>
        /// Taken from the main form; group forms and all deletions go through it.
        /// </summary>
        private Payments            m_aPayments;
        private ContextMenu         m_aContextMenu;
        private MenuItem            m_aAddGroupContextMenuItem;
        private MenuItem            m_aEditGroupContextMenuItem;
        private MenuItem            m_aDeleteGoupContextMenuItem;
        /// <summary>
        /// Gate for _ListView_SelectionChanged. It is set false while code clears, refills or
        /// reorders rows, so those changes are not treated as user selection.
        /// </summary>
        private bool                m_fChangeSelection;
        /// <summary>
        /// Drag reordering of the list box; its callback writes the new order to the model and
        /// refreshes the buttons.
        /// </summary>
        private AcctListReorderer   m_aListboxReorderer;

        /// <summary>
        /// Rows whose group or account _ReadOutList deletes through Payments when Done is pressed;
        /// the list is cleared afterwards.
        /// </summary>
        private ObservableCollection<AcctChoiceListRow> m_vDeletedRowList { get; set; }

        /// <summary>
        /// Rows in display order. This order is what _ApplyAcctChanges turns into positions and
        /// group membership, so it is the authority over the model's order.
        /// </summary>
        public ObservableCollection<AcctChoiceListRow> m_vRowList { get; set; }

        /// <summary>
        /// Static, so one set of icon elements serves every window. A WPF element can have only one
        /// parent at a time, which is why these are detached when a window closes.
        /// </summary>
        private static UIElement g_aFlagRefreshOff;
        private static UIElement g_aFlagRefreshOn;
        private static UIElement g_aFlagBalanceOff;
        private static UIElement g_aFlagBalanceOn;
        private static UIElement g_aFlagVisibilityOff;
        private static UIElement g_aFlagVisibilityOn;
        private static UIElement g_aFlagTotalsOff;
        private static UIElement g_aFlagTotalsOn;

        /// <summary>
        /// Static constructor for loading icons for toggle buttons
        /// </summary>
        ///
        static AcctsListEditWindow()
        {
            // All eight icons share this size and the theme's secondary text colour.
            const int nFlagIconSize = 18;
            // Wraps the named icon source in a fixed-size Image usable as button content.
            UIElement __LoadIcon(String sIconName)
            {
                ImageSource aIconSource = FormImageSources.Singleton.GetIconSource(sIconName, nFlagIconSize,
                                            AppTheme.Singleton.ShinyColorTextSecondary);
                return new Image()
                {
                    Source = aIconSource,
                    Width = nFlagIconSize,
                    Height = nFlagIconSize,
                };
            }
            
            g_aFlagRefreshOff = __LoadIcon("ToolRundrufOff");
            g_aFlagRefreshOn = __LoadIcon("ToolRundrufOn");
            g_aFlagBalanceOff = __LoadIcon("ToolBalanceOff");
            g_aFlagBalanceOn = __LoadIcon("ToolBalanceOn");
            g_aFlagVisibilityOff = __LoadIcon("ToolVisibilityOff");
            g_aFlagVisibilityOn = __LoadIcon("ToolVisibilityOn");
            g_aFlagTotalsOff = __LoadIcon("ToolTotalsOff");
            g_aFlagTotalsOn = __LoadIcon("ToolTotalsOn");
        }

        //--------------------------------------------------------------------------------------------------------------------------
        #region Window
        
        /// <summary>
        /// Constructor for account list edit window.
        /// </summary>
        /// 
        /// <param name="aMainForm">MainForm.</param>
        /// <param name="aModel">Financial model.</param>
        ///
        internal AcctsListEditWindow(MainForm aMainForm, Model aModel)
        {
            m_aMainForm = aMainForm;
            m_aModel = aModel;
            m_aPayments = m_aMainForm.Payments;

            m_vRowList = new ObservableCollection<AcctChoiceListRow>();
            m_vDeletedRowList = new ObservableCollection<AcctChoiceListRow>();

            // Creates the named controls used below (buttons, list box, info text), so it must run
            // before any of them is touched.
            InitializeComponent();
          
            Title = Txt.Get("AcctsListEditWindow_Header");
            m_aInfoTextBlock.Text = Txt.Get("AcctsListEditWindow_InfoText");

            // Up button
            ToolTip aUpToolTip = new ToolTip();
            aUpToolTip.Content = Txt.Get("AcctsListEditWindow_UpButtonToolTip");
            m_aUpButton.ToolTip = aUpToolTip;
            m_aUpButton.Click += new RoutedEventHandler(_UpButton_Click);

            // Down button 
            ToolTip aDownToolTip = new ToolTip();
            aDownToolTip.Content = Txt.Get("AcctsListEditWindow_DownButtonToolTip");
            m_aDownButton.ToolTip = aDownToolTip; 
            m_aDownButton.Click += new RoutedEventHandler(_DownButton_Click);

            // Delete button
            ToolTip aDeleteToolTip = new ToolTip();
            aDeleteToolTip.Content = Txt.Get("AcctsListEditWindow_DeleteButtonToolTip");
            m_aDeleteButton.ToolTip = aDeleteToolTip;
            m_aDeleteButton.Click += new RoutedEventHandler(_DeleteButton_Click);

            // Hide button
            m_aHideButton.SetValue(AutomationProperties.NameProperty, Txt.Get("AcctsListEditWindow_HideButtonToolTip"));
            // Each flag button gets its own ToolTip object because _UpdateButtonStates casts the
            // ToolTip back and rewrites its content as the flag state changes.
            ToolTip aNoVisibilityToolTip = new ToolTip();
            aNoVisibilityToolTip.Content = Txt.Get("AcctsListEditWindow_HideButtonToolTip");
            m_aHideButton.ToolTip = aNoVisibilityToolTip;
            m_aHideButton.Click += new RoutedEventHandler(_HideButton_Click);

            // Balance button
            m_aNoBalanceButton.SetValue(AutomationProperties.NameProperty, Txt.Get("AcctsListEditWindow_NoBalanceButtonToolTip"));
            ToolTip aNoBalanceToolTip = new ToolTip();
            aNoBalanceToolTip.Content = Txt.Get("AcctsListEditWindow_NoBalanceButtonToolTip");
            m_aNoBalanceButton.ToolTip = aNoBalanceToolTip;
            m_aNoBalanceButton.Click += new RoutedEventHandler(NoBalanceButton_Click);
            
            // Sync button
            m_aNoSyncButton.SetValue(AutomationProperties.NameProperty, Txt.Get("AcctsListEditWindow_NoSyncButtonToolTip"));
            ToolTip aNoSyncToolTip = new ToolTip();
            aNoSyncToolTip.Content = Txt.Get("AcctsListEditWindow_NoSyncButtonToolTip");
            m_aNoSyncButton.ToolTip = aNoSyncToolTip;
            m_aNoSyncButton.Click += new RoutedEventHandler(_NoSyncButton_Click);

            // Totals button
            m_aNoTotalsButton.SetValue(AutomationProperties.NameProperty, Txt.Get("AcctsListEditWindow_NoTotalsButtonToolTip"));
            ToolTip aNoTotalsToolTip = new ToolTip();
            aNoTotalsToolTip.Content = Txt.Get("AcctsListEditWindow_NoTotalsButtonToolTip");
            m_aNoTotalsButton.ToolTip = aNoTotalsToolTip;
            m_aNoTotalsButton.Click += new RoutedEventHandler(NoTotalsButton_Click);

            // 'Add group' button
            m_aAddGroupButton.Click += new RoutedEventHandler(_NewGroupButton_Click);
            m_aAddGroupButton.Content = Txt.Get("AcctsListEditWindow_AcctAddGroup");

            // 'Sort' button
            m_aSortButton.Click += new RoutedEventHandler(_SortButton_Click);
            m_aSortButton.Content = Txt.Get("AcctsListEditWindow_SortAccounts");
            
            // "Done" button
            m_aOKButton.Content = Txt.Get("Done");
            m_aOKButton.Click += new RoutedEventHandler(_OKButton_Click);

            // The shared flag icons are taken off the buttons when the window closes, so a later
            // window can show them.
            Closed += (s, e) =>
            {
                m_aNoSyncButton.Content = null;
                m_aNoBalanceButton.Content = null;
                m_aHideButton.Content = null;
                m_aNoTotalsButton.Content = null;
            };

            m_fChangeSelection = false; // Don't change selection in _FillListView()
            _PrepareContextMenu();
            m_aListBox.ContextMenu = m_aContextMenu;
            m_aListBox.SelectionChanged += new SelectionChangedEventHandler(_ListView_SelectionChanged);
            m_aListBox.PreviewKeyUp += new KeyEventHandler(_ListView_PreviewKeyUp);
            m_aListBox.ItemTemplateSelector = new AcctChoiceDataTemplateSelector();
            // Rows are built before ItemsSource is set, so the list box binds to the full
            // collection at once.
            _FillListView();

            m_aListBox.ItemsSource = m_vRowList;
            m_vRowList.CollectionChanged += RowList_CollectionChanged;

            AutomationProperties.SetName(m_aListBox, Txt.Get("AcctsListEditWindow_AcctListName"));
            
            
            // From here on, selection changes made by the user run the group-selection logic.
            m_fChangeSelection = true;

            // Called after a drag reorder; the new order goes to the model first, then the buttons
            // reflect the new selection position.
            m_aListboxReorderer = new AcctListReorderer(m_aListBox, () =>
            {
                _ApplyAcctChanges();
                _UpdateButtonStates();
            });

            // Nothing is selected yet, so this disables moving, deleting and the flags and shows
            // the Off icons.
            _UpdateButtonStates();       
        }


        private void RowList_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }


        /// <summary>
        /// Rebuilds every row from the model, dropping the current rows and so any row-only state
        /// such as IsSelected.
        /// </summary>
        private void _FillListView()
        {
            //
            // Group headers are added first; each account then follows the group that it belongs to.
            //
            Accts aAccts = m_aModel.Accts;

            m_vRowList.Clear();

            // Add group headers
            foreach (AcctGroup aGroup in aAccts.Model.Groups)
            {
                AcctChoiceListRow aRow = new AcctChoiceListRow(aGroup);
                m_vRowList.Add(aRow);
            }
            
            // Add accounts
            for (int xAcct = aAccts.Count-1; xAcct >= 0; xAcct--)
            {
                AcctChoiceListRow aRow = new AcctChoiceListRow(aAccts.AcctAt(xAcct));
                _InsertRowInList(aRow); // After each group header
            }
        }


        /// <summary>
        /// Used both when filling and when moving rows into a new group; callers set aRow.GroupOID
        /// first.
        /// </summary>
        private void _InsertRowInList(AcctChoiceListRow aRow)
        {
            // Insert this row after its group, or at index 0 if its group is not found
            int xRow;
            for (xRow = m_vRowList.Count-1; xRow >= 0; xRow--)
            {
                if (m_vRowList[xRow].IsGroupHeader && 
                    m_vRowList[xRow].GroupOID == aRow.GroupOID)
                {
                    // An account row shows its icon only when its header does not, and
                    // _SetGroupFlag keeps to the same rule.
                    aRow.ShowIcon = m_vRowList[xRow].ShowIcon == false;
                    m_vRowList.Insert(xRow + 1, aRow);
                    break;
                }
            }
            // xRow is -1 only when no header row carries this GroupOID, so the row goes to the
            // top, outside every group.
            if (xRow < 0)
            {
                aRow.ShowIcon = true;
                m_vRowList.Insert(0, aRow);
            }
        }


        private void _UpButton_Click(object Sender, EventArgs Args)
        {
            // _MoveItem ends by clearing the list box selection, so the rows still flagged
            // IsSelected are selected again here.
            _MoveItem(-1);
            _UpdateListViewSelection();
        }


        private void _DownButton_Click(object Sender, EventArgs Args)
        {
            _MoveItem(+1);
            _UpdateListViewSelection();
        }


        /// <summary>
        /// Deletes the selected groups and accounts at once through Payments, then rebuilds the
        /// list from the model.
        /// </summary>
        private void _DeleteButton_Click(object Sender, EventArgs Args)
        {
            foreach (AcctChoiceListRow aRow in m_aListBox.SelectedItems)
            {
                // The selection is copied into IsDeleted flags because unbinding the list below
                // drops its items and with them the selection.
                aRow.IsDeleted = true;
            }
            m_aListBox.ItemsSource = null;

            List<Acct> vAccts = new List<Acct>();
            
            // The flag is reset on each deleted row, and groups are deleted one by one while
            // accounts are gathered for a single DeleteAccts call.
            for (int xRow = m_vRowList.Count - 1; xRow >= 0; xRow--)
            {
                AcctChoiceListRow aRow = m_vRowList[xRow];
                if (aRow.IsDeleted)
                {
                    aRow.IsDeleted = false;

                    if (aRow.IsGroupHeader)
                    {
                        AcctGroup aGroup = (AcctGroup)aRow.Choice;
                        m_aMainForm.Payments.DeleteAcctGroup(aGroup);
                    }
                    else
                    {
                        vAccts.Add((Acct)aRow.Choice);
                    }
                }
            }
            m_aMainForm.Payments.DeleteAccts(vAccts.ToArray());
            // The rows are rebuilt from the model so deleted entries vanish and accounts of a
            // deleted group are placed wherever the model now puts them.
            _FillListView();
            m_aListBox.ItemsSource = m_vRowList;
        }


        /// <summary>
        /// The first selected row decides the new value for the whole selection. With one row set
        /// and one clear, and the set row first, both end up clear. Like the other toggles, this
        /// one writes to the model at once.
        /// </summary>
        private void _NoSyncButton_Click(object Sender, EventArgs Args)
        {
            bool fFirst = true;
            bool fNoRefresh = false;
            foreach (AcctChoiceListRow aRow in m_aListBox.SelectedItems)
            {
                if (fFirst)
                {
                    fFirst = false;
                    fNoRefresh = !aRow.NoRefresh;
                }
                aRow.NoRefresh = fNoRefresh;
            }
            _UpdateButtonStates();
            _ApplyAcctChanges();
        }

        /// <summary>
        /// Same first-row rule as the sync toggle. On an account row ExcludeFromTotals maps to
        /// AcctFlags.ExcludeFromTotals, and on a group header row it maps to the group's
        /// ExcludeFromTotals.
        /// </summary>
        private void NoBalanceButton_Click(object Sender, EventArgs Args)
        {
            bool fFirst = true;
            bool fExcludeFromTotals = false;
            foreach (AcctChoiceListRow aRow in m_aListBox.SelectedItems)
            {
                if (fFirst)
                {
                    fFirst = false;
                    fExcludeFromTotals = !aRow.ExcludeFromTotals;
                }
                aRow.ExcludeFromTotals = fExcludeFromTotals;
            }
            _UpdateButtonStates();
            _ApplyAcctChanges();
        }

        /// <summary>
        /// Same first-row rule. _ApplyAcctChanges writes ExcludeFromCategoryTotals only for account
        /// rows, as AcctFlags.ExcludeFromCategoryTotals; NoRefresh is likewise written only for
        /// accounts.
        /// </summary>
        private void NoTotalsButton_Click(object Sender, EventArgs Args)
        {
            bool fFirst = true;
            bool fExcludeFromCategoryTotals = false;
            foreach (AcctChoiceListRow aRow in m_aListBox.SelectedItems)
            {
                if (fFirst)
                {
                    fFirst = false;
                    fExcludeFromCategoryTotals = !aRow.ExcludeFromCategoryTotals;
                }
                aRow.ExcludeFromCategoryTotals = fExcludeFromCategoryTotals;
            }
            _UpdateButtonStates();
            _ApplyAcctChanges();
        }

        /// <summary>
        /// Same first-row rule. For accounts, IsHidden maps to AcctFlags.Hide; for group
        /// headers, it maps to AnonymousGroup.
        /// </summary>
        private void _HideButton_Click(object Sender, EventArgs Args)
        {
            bool fFirst = true;
            bool fIsHidden = false;
            foreach (AcctChoiceListRow aRow in m_aListBox.SelectedItems)
            {
                if (fFirst)
                {
                    fFirst = false;
                    fIsHidden = !aRow.IsHidden;
                }
                aRow.IsHidden = fIsHidden;
            }
            _UpdateButtonStates();
            _ApplyAcctChanges();
        }


        /// <summary>
        /// Also run by the context menu's add-group item. Selected rows are moved under the new
        /// group.
        /// </summary>
        private void _NewGroupButton_Click(object Sender, EventArgs Args)
        {
            AcctGroup aGroup = new AcctGroup(m_aModel);                        
            if (aGroup != null)
            {
                // The group form is shown for the new group; the list only changes when
                // aGroup.Parent is set after the form returns.
                m_aPayments.ShowGroup(aGroup, FormMode.New);
            }
            if (aGroup.Parent != null)
            {              
                // Move selected accounts to new group (they must already be in the collection and in the list,
                // but we want to move them after the group header)
                //
                foreach (AcctChoiceListRow aRow in m_aListBox.SelectedItems)
                {
                    // Tagging the selected rows with the new OID lets the walk below find them and
                    // move them under the new header.
                    aRow.GroupOID = aGroup.OID;
                }
                m_fChangeSelection = false;
                AcctChoiceListRow aGroupRow = new AcctChoiceListRow(aGroup);
                // The header is appended, so the new group comes last in the list and gets the
                // highest group position.
                m_vRowList.Add(aGroupRow);

                // Move the accounts of the group to after the group header
                for (int xRow = m_vRowList.Count - 1; xRow >= 0; xRow--)
                {
                    AcctChoiceListRow aWalkRow = m_vRowList[xRow];
                    if (aWalkRow.GroupOID == aGroup.OID && !aWalkRow.IsGroupHeader)
                    {
                        m_vRowList.Remove(aWalkRow);
                        _InsertRowInList(aWalkRow);
                        m_aListBox.ScrollIntoView(aWalkRow);
                    }
                }
                m_fChangeSelection = true;

                // Positions and membership now follow the new list order.
                _ApplyAcctChanges();
            }
        }

        
        private void _SortButton_Click(object Sender, EventArgs Args)
        {
            AcctSortPanel aPanel = new AcctSortPanel(m_aModel);
            FormHost aHost = new FormHost(this);
            aHost.ShowForm(aPanel, null, FormMode.Edit);
            
            // The list is rebuilt from the model after the panel's form returns, so it shows
            // whatever order the model now holds.
            _FillListView();
        }


        /// <summary>
        /// Writes the rows to the model and applies pending deletions. Setting DialogResult then
        /// closes the window shown as a dialog and reports true.
        /// </summary>
        private void _OKButton_Click(object Sender, RoutedEventArgs Args)
        {
            _ReadOutList();
            DialogResult = true;
        }

        #endregion
        //--------------------------------------------------------------------------------------------------------------------------
        #region List functions


        /// <summary>
        /// Selection in the account list has changed.
        /// </summary>
        /// 
        private void _ListView_SelectionChanged(object Sender, SelectionChangedEventArgs Args)
        {           
            // Ignored while code is rebuilding or moving rows.
            if (!m_fChangeSelection)
                return;

            ListBox aList = Sender as ListBox;
            if (aList == null)
                return;

            // Selecting a group header selects its accounts, and deselecting a header deselects
            // them. nSelectedGroupOID and fChangeGroupHeaderState carry that state down the list,
            // which works because accounts follow their header.
            int nSelectedGroupOID = -1;
            bool fChangeGroupHeaderState = false;

            foreach (AcctChoiceListRow aRow in aList.Items.SourceCollection)
            {
                if (Args.AddedItems.Contains(aRow))
                {
                    aRow.IsSelected = true;
                }
                else if (Args.RemovedItems.Contains(aRow))
                {
                    aRow.IsSelected = false;
                    // A deselected header makes the rows of its group below it, and the header
                    // itself, be set to not selected.
                    if (aRow.IsGroupHeader)
                    {
                        fChangeGroupHeaderState = false;
                        nSelectedGroupOID = aRow.GroupOID;
                    }
                }
                // A header that is currently selected makes the rows below it with the same
                // GroupOID be set to selected. Example: header OID 5 selected, so each following
                // account row with GroupOID 5 gets IsSelected true.
                if (aRow.IsGroupHeader && m_aListBox.SelectedItems.Contains(aRow))
                {
                    fChangeGroupHeaderState = true;
                    nSelectedGroupOID = aRow.GroupOID;
                }
                if (aRow.GroupOID == nSelectedGroupOID)
                {
                    aRow.IsSelected = fChangeGroupHeaderState;
                }
            }
            // The IsSelected flags set above are pushed into the list box, then the buttons follow
            // the new selection.
            _UpdateListViewSelection();
            _UpdateButtonStates();
        }


        /// <summary>
        /// Final write-back on Done. Row order and flags go to the model first, then the rows
        /// queued in m_vDeletedRowList are deleted inside one account update bracket.
        /// </summary>
        private void _ReadOutList()
        {
            _ApplyAcctChanges();
            
            m_aModel.Accts.BeginUpdate();
            List<Acct> vDeletedAccts = new List<Acct>();
            foreach (AcctChoiceListRow aRow in m_vDeletedRowList)
            {
                if (aRow.IsGroupHeader)
                {
                    AcctGroup aGroup = (AcctGroup)aRow.Choice;
                    m_aMainForm.Payments.DeleteAcctGroup(aGroup);
                }
                else
                {
                    vDeletedAccts.Add((Acct)aRow.Choice);
                }
            }
            // Accounts are deleted in a single call; groups were deleted one by one above.
            m_aMainForm.Payments.DeleteAccts(vDeletedAccts.ToArray());
            m_vDeletedRowList.Clear();

            m_aModel.Accts.EndUpdate();
        }


        /// <summary>
        /// Writes the list order into the model. Group positions count only header rows and account
        /// positions count only account rows, and each account joins the nearest header above it.
        /// Example: G1, A, B, G2, C gives G1=0, G2=1, A=0, B=1, C=2, with A and B in G1 and C in
        /// G2.
        /// </summary>
        private void _ApplyAcctChanges()
        {
            int nAcctPos = 0;
            int nGroupPos = 0;
            // Both collections are put into update mode and ended in reverse order, so all changes
            // land together.
            m_aModel.Accts.BeginUpdate();
            m_aModel.Groups.BeginUpdate();
            AcctGroup aGroup = null;

            foreach (AcctChoiceListRow aRow in m_vRowList)
            {
                if (aRow.IsGroupHeader)
                {
                    aGroup = (AcctGroup)aRow.Choice;
                    aGroup.Position = nGroupPos++;
                    aGroup.ExcludeFromTotals = aRow.ExcludeFromTotals;
                    aGroup.AnonymousGroup = aRow.IsHidden;
                }
                else
                {
                    // Rows above the first header get group 0. The row's own GroupOID is updated
                    // too, so later moves and lookups agree with the model.
                    aRow.GroupOID = (aGroup == null) ? 0 : aGroup.OID;
                    Acct aAcct = (Acct)aRow.Choice;
                    // Each account is bracketed by BeginUpdate/EndUpdate so its position, four
                    // flags and group change as one update.
                    aAcct.BeginUpdate();
                    aAcct.Position = nAcctPos++;
                    aAcct.Flags = _SetFlag(aAcct.Flags, AcctFlags.Hide, aRow.IsHidden);
                    aAcct.Flags = _SetFlag(aAcct.Flags, AcctFlags.ExcludeFromTotals, aRow.ExcludeFromTotals);
                    aAcct.Flags = _SetFlag(aAcct.Flags, AcctFlags.ExcludeFromCategoryTotals, aRow.ExcludeFromCategoryTotals);
                    aAcct.Flags = _SetFlag(aAcct.Flags, AcctFlags.ExcludeFromGeneralSendRecv, aRow.NoRefresh);
                    aAcct.GroupOID = (aGroup == null) ? 0 : aGroup.OID;
                    aAcct.EndUpdate();
                }
            }

            m_aModel.Groups.EndUpdate();            
            m_aModel.Accts.EndUpdate();
        }


        /// <summary>
        /// Moves the selected rows one step (nDirection -1 up, +1 down). A selected group jumps
        /// over the whole neighbouring group. Plain rows take the group of the row that lands above
        /// them.
        /// </summary>
        private void _MoveItem(int nDirection)
        {
            int nMove = nDirection;
            int nSelectedGroupOID = -1;
            int nGroupOID = -1;
            int nInsertPos;

            // Existing comment aside, the list box is also unbound so it does not track the
            // intermediate removes and inserts.
            m_fChangeSelection = false; // Don't change selection while moving list items
            bool fFirst = true;
            int nChangedIndex = 0;

            m_aListBox.ItemsSource = null;

            // If a group is selected, only select the group header item. 
            // Unselect any accounts it may contain and its subgroups, if any.
            //
            foreach (AcctChoiceListRow aRow in m_vRowList)
            {
                // If the first selected row in list order is a group header, rows that are
                // selected but belong to another group lose IsSelected, so only that group moves.
                if (aRow.IsSelected)
                {
                    if (fFirst)
                    {
                        fFirst = false;
                        if (aRow.IsGroupHeader)
                        {
                            nSelectedGroupOID = aRow.GroupOID;
                        }
                    }
                    else if (nSelectedGroupOID > 0 && aRow.GroupOID != nSelectedGroupOID)
                    {
                        aRow.IsSelected = false;
                    }
                }
            }

            // If moving to a group: no group is selected, the group header shall not be moved;
            // instead, the accounts shall be moved into the group.
            //
            fFirst = true;
            // Walks against the direction of movement, so a row moves into a slot already visited
            // and is not moved twice. Starting one row in (Count-2 down, 1 up) skips the row that
            // cannot move and keeps nCurrIndex + nDirection inside the list.
            for (int nCurrIndex = (nDirection > 0) ? (m_vRowList.Count - 2) : 1;
                        nCurrIndex >= 0 && nCurrIndex < m_vRowList.Count;
                        nCurrIndex -= nDirection)
            {                
                if (m_vRowList[nCurrIndex].IsSelected)
                {
                    if (fFirst)
                    {
                        fFirst = false;

                        if (nSelectedGroupOID > 0)
                        {
                            // For a group, the first selected row met (the lowest when moving
                            // down, the header when moving up) looks at its outer neighbour to
                            // find the group to jump over.
                            int nFindGroupIndex = nCurrIndex + nDirection;
                            nGroupOID = m_vRowList[nFindGroupIndex].GroupOID;
                            if (nGroupOID == 0)
                            {   
                                // Never move groups inside a group
                                nMove = 0;
                                // The neighbour has GroupOID 0, so the first row is skipped and
                                // later selected rows move by 0; the whole selection stays in
                                // place.
                                continue;
                            }
                            else
                            {
                                // Find first account that doesn't belong to group when going up or
                                // the next group when going down.
                                //
                                for (int nFindAcctIndex = nFindGroupIndex; nFindAcctIndex >= 0 && nFindAcctIndex < m_vRowList.Count; nFindAcctIndex += nDirection)
                                {
                                    if (m_vRowList[nFindAcctIndex].GroupOID != nGroupOID)
                                    {
                                        // nMove reaches the far edge of the neighbouring group.
                                        // Example: G1, a, G2, b, X(0) moving down: a at 1 finds X
                                        // at 4, so nMove = 3 - 1 = 2, and the list becomes G2, b,
                                        // G1, a, X.
                                        nMove = (nFindAcctIndex - nDirection) - nCurrIndex;
                                        break;
                                    }
                                    else if (nFindAcctIndex == 0 || nFindAcctIndex == (m_vRowList.Count-1))
                                    {
                                        // The neighbouring group runs to the end of the list, so
                                        // the move goes all the way there. Example: G1, a, G2, b,
                                        // c moving down gives nMove = 4 - 1 = 3, and the result is
                                        // G2, b, c, G1, a.
                                        nMove = (nFindAcctIndex) - nCurrIndex;
                                        break;
                                    }
                                }
                            }
                        }                       
                    }                   
                    // Every later selected row moves by the same nMove, which keeps the group's
                    // rows together.
                    _MoveListViewItem(nCurrIndex, nMove);
                    nInsertPos = nCurrIndex + nMove;
                    
                    // Only plain row moves change membership; a moved group keeps its own OIDs.
                    if (nSelectedGroupOID <= 0)
                    {
                        if (nInsertPos <= 0)
                        {
                            // A row moved to the top has no row above it, so it leaves any group
                            // and shows its icon.
                            m_vRowList[nInsertPos].GroupOID = 0;
                            m_vRowList[nInsertPos].ShowIcon = true;
                        }
                        else
                        {
                            // The row joins the group of the row above. Directly under a header it
                            // takes the header's OID and the opposite ShowIcon; under an account
                            // it copies that account's ShowIcon.
                            m_vRowList[nInsertPos].GroupOID = m_vRowList[nInsertPos - 1].GroupOID;
                            var bShowIcon = m_vRowList[nInsertPos - 1].ShowIcon;
                            m_vRowList[nInsertPos].ShowIcon = m_vRowList[nInsertPos - 1].IsGroupHeader ? !bShowIcon :  bShowIcon;
                        }
                    }

                    // Ends as the index of the last row moved, which is scrolled into view below.
                    nChangedIndex = nInsertPos;
                }
            }
            // The click handlers reselect the rows from their IsSelected flags after this method
            // returns.
            _ClearListViewSelection();
            m_aListBox.ItemsSource = m_vRowList;
            m_aListBox.ScrollIntoView(m_vRowList[nChangedIndex]);
            m_fChangeSelection = true;

            _ApplyAcctChanges();
        }


        /// <summary>
        /// Only the list box selection is dropped; the rows' IsSelected flags are left as they are.
        /// </summary>
        private void _ClearListViewSelection()
        {
            foreach (AcctChoiceListRow aRow in m_aListBox.SelectedItems)
            {
                m_aListBox.SelectedItems.Remove(aRow);
            }
        }


        /// <summary>
        /// Moves one row by nMove places. The target index is computed before removal and clamped
        /// to the end of the shortened list.
        /// </summary>
        private void _MoveListViewItem(int nFromIndex, int nMove)
        {
            if (nMove == 0)
                return;

            AcctChoiceListRow aRow = m_vRowList[nFromIndex];
            int nToIndex = nFromIndex + nMove;
            m_vRowList.RemoveAt(nFromIndex);

            // Example: 5 rows, moving index 4 by +3 gives 7, which becomes 4 after the removal, so
            // the row is appended.
            if (nToIndex > m_vRowList.Count)
            {
                nToIndex = m_vRowList.Count;
            }
            m_vRowList.Insert(nToIndex, aRow);
        }


        /// <summary>
        /// Makes the list box selection match the rows' IsSelected flags; the last selected row
        /// becomes the current item.
        /// </summary>
        private void _UpdateListViewSelection()
        {
            foreach (AcctChoiceListRow aRow in m_vRowList)
            {
                if (aRow.IsSelected)
                {
                    m_aListBox.SelectedItems.Add(aRow);
                    m_aListBox.Items.MoveCurrentTo(aRow);
                }
                else
                {
                    m_aListBox.SelectedItems.Remove(aRow);
                }
            }
        }

        
        /// <summary>
        /// Returns the lowest and highest list indices whose row has IsSelected set, or -1 for both
        /// when none is set.
        /// </summary>
        private void _GetSelectedIndex(out int nMinIndex, out int nMaxIndex)
        {
            nMinIndex = -1;
            nMaxIndex = -1;

            for (int xRow = 0; xRow < m_aListBox.Items.Count; xRow++)
            {
                if (((AcctChoiceListRow)m_aListBox.Items[xRow]).IsSelected)
                {
                    if (nMinIndex < 0)
                    {
                        nMinIndex = xRow;
                    }
                    nMaxIndex = xRow;
                }
            }
        }


        private void _UpdateButtonStates()
        {
            int nIndexFirst, nIndexLast;
            _GetSelectedIndex(out nIndexFirst, out nIndexLast);

            // No selection: all move, delete and flag buttons are disabled and show their Off
            // icons.
            if (nIndexFirst < 0)
            {
                m_aUpButton.IsEnabled = false;
                m_aDownButton.IsEnabled = false;
                m_aDeleteButton.IsEnabled = false;
                m_aNoSyncButton.Content = g_aFlagRefreshOff;
                m_aNoBalanceButton.Content = g_aFlagBalanceOff;
                m_aHideButton.Content = g_aFlagVisibilityOff;
                m_aNoTotalsButton.Content = g_aFlagTotalsOff;
                
                m_aNoSyncButton.IsEnabled = false;
                m_aNoBalanceButton.IsEnabled = false;
                m_aHideButton.IsEnabled = false;
                m_aNoTotalsButton.IsEnabled = false;
                
            }
            else
            {
                // Up is allowed when the top selected row is not at index 0, and Down when the
                // bottom one is not the last row; these are the rows _MoveItem's loop skips.
                m_aUpButton.IsEnabled = nIndexFirst > 0;
                m_aDownButton.IsEnabled = nIndexLast < (m_vRowList.Count - 1);
                m_aDeleteButton.IsEnabled = true;
                m_aNoSyncButton.IsEnabled = true;
                m_aNoBalanceButton.IsEnabled = true;
                m_aHideButton.IsEnabled = true;
                m_aNoTotalsButton.IsEnabled = true;

                // The flag icons, tooltips and automation names follow the topmost selected row.
                // The On icon shows a set flag, and the text names what the next click would do.
                String sTip;
                if (m_vRowList[nIndexFirst].IsHidden)
                {
                    m_aHideButton.Content = g_aFlagVisibilityOn;
                    sTip = Txt.Get("AcctsListEditWindow_ShowButtonToolTip");
                }
                else
                {
                    m_aHideButton.Content = g_aFlagVisibilityOff;
                    sTip = Txt.Get("AcctsListEditWindow_HideButtonToolTip");
                }
                m_aHideButton.SetValue(AutomationProperties.NameProperty, sTip);
                ((ToolTip)m_aHideButton.ToolTip).Content = sTip;

                if (m_vRowList[nIndexFirst].ExcludeFromTotals)
                {
                    m_aNoBalanceButton.Content = g_aFlagBalanceOn;
                    sTip = Txt.Get("AcctsListEditWindow_AddBalanceButtonToolTip");
                }
                else
                {
                    m_aNoBalanceButton.Content = g_aFlagBalanceOff;
                    sTip = Txt.Get("AcctsListEditWindow_NoBalanceButtonToolTip");
                }
                m_aNoBalanceButton.SetValue(AutomationProperties.NameProperty, sTip);
                ((ToolTip)m_aNoBalanceButton.ToolTip).Content = sTip;

                if (m_vRowList[nIndexFirst].NoRefresh)
                {
                    m_aNoSyncButton.Content = g_aFlagRefreshOn;
                    sTip = Txt.Get("AcctsListEditWindow_SyncButtonToolTip");
                }
                else
                {
                    m_aNoSyncButton.Content = g_aFlagRefreshOff;
                    sTip = Txt.Get("AcctsListEditWindow_NoSyncButtonToolTip");
                }
                m_aNoSyncButton.SetValue(AutomationProperties.NameProperty, sTip);
                ((ToolTip)m_aNoSyncButton.ToolTip).Content = sTip;

                if (m_vRowList[nIndexFirst].ExcludeFromCategoryTotals)
                {
                    m_aNoTotalsButton.Content = g_aFlagTotalsOn;
                    sTip = Txt.Get("AcctsListEditWindow_TotalsButtonToolTip");
                }
                else
                {
                    m_aNoTotalsButton.Content = g_aFlagTotalsOff;
                    sTip = Txt.Get("AcctsListEditWindow_NoTotalsButtonToolTip");
                }
                m_aNoTotalsButton.SetValue(AutomationProperties.NameProperty, sTip);
                ((ToolTip)m_aNoTotalsButton.ToolTip).Content = sTip;
            }
        }


        /// <summary>
        /// One menu serves the whole list; its items act on the list box's SelectedItem.
        /// </summary>
        private void _PrepareContextMenu()
        {
            // Create the ContextMenu to use for all the list view items.
            m_aContextMenu = new ContextMenu();
            m_aContextMenu.Opened += new RoutedEventHandler(_ContextMenu_Opened);

            // Set automation ID for testing
            AutomationProperties.SetName(m_aContextMenu, "ListViewItem_ContextMenu");

            m_aAddGroupContextMenuItem = new MenuItem();
            m_aAddGroupContextMenuItem.Header = Txt.Get("AcctsListEditWindow_AcctAddGroupMenuItem");
            // Adding a group from the menu behaves exactly like the Add group button.
            m_aAddGroupContextMenuItem.Click += new RoutedEventHandler(_NewGroupButton_Click);
            m_aContextMenu.Items.Add(m_aAddGroupContextMenuItem);

            m_aEditGroupContextMenuItem = new MenuItem();
            m_aEditGroupContextMenuItem.Header = Txt.Get("AcctsListEditWindow_AcctEditGroupMenuItem");
            m_aEditGroupContextMenuItem.Click += new RoutedEventHandler(_ContextEditGroupMenuItem_Click);
            m_aContextMenu.Items.Add(m_aEditGroupContextMenuItem);

            m_aDeleteGoupContextMenuItem = new MenuItem();
            m_aDeleteGoupContextMenuItem.Header = Txt.Get("AcctsListEditWindow_AcctDeleteGroupMenuItem");
            m_aDeleteGoupContextMenuItem.Click += new RoutedEventHandler(_ContextDeleteGroupMenuItem_Click);
            m_aContextMenu.Items.Add(m_aDeleteGoupContextMenuItem);
        }


        /// <summary>
        /// Edit and delete are offered only when the selected row has a GroupOID above 0, either as
        /// a group header or as an account inside a group.
        /// </summary>
        private void _ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            AcctChoiceListRow aRow = (AcctChoiceListRow)m_aListBox.SelectedItem;
            bool fState = false;
            if (aRow != null)
            {
                fState = aRow.GroupOID > 0;
            }
            m_aEditGroupContextMenuItem.IsEnabled = fState;
            m_aDeleteGoupContextMenuItem.IsEnabled = fState;
        }


        /// <summary>
        /// Opens the group of the selected row, whether that row is a header or an account, then
        /// copies the group's text and flags back into its header row.
        /// </summary>
        private void _ContextEditGroupMenuItem_Click(object Sender, EventArgs Args)
        {
            AcctChoiceListRow aRow = (AcctChoiceListRow)m_aListBox.SelectedItem;
            int nOID = aRow.GroupOID;
            AcctGroup aGroup = m_aModel.Accts.Model.Groups.FindGroup(nOID);
            if (aGroup == null)
                return;

            // After the form, the header row is refreshed from the group object, so changes made
            // in the form show without a full rebuild.
            m_aPayments.ShowGroup(aGroup, FormMode.View);

            aRow = _FindGroupHeader(nOID);
            if (aRow != null)
            {
                aRow.AcctName = aGroup.ListPrimaryText;
                aRow.AcctInfo = aGroup.Description;
                aRow.ShowIcon = aGroup.ShowFirstAcctIcon;
                // Account rows of the group get the opposite of the header's ShowIcon, the same
                // rule _InsertRowInList uses.
                _SetGroupFlag(nOID, !aRow.ShowIcon);
                aRow.IsHidden = aGroup.AnonymousGroup;
                aRow.ExcludeFromTotals = aGroup.ExcludeFromTotals;
            }
        }


        /// <summary>
        /// Deletes the group of the selected row through Payments, then rebuilds every row from the
        /// model.
        /// </summary>
        private void _ContextDeleteGroupMenuItem_Click(object Sender, EventArgs Args)
        {
            AcctChoiceListRow aRow = (AcctChoiceListRow)m_aListBox.SelectedItem;
            int nOID = aRow.GroupOID;
            AcctGroup aGroup = m_aModel.Accts.Model.Groups.FindGroup(nOID);
            if (aGroup == null)
            {
                return;
            }
            m_aPayments.DeleteAcctGroup(aGroup);
            _FillListView();
        }


        /// <summary>
        /// Sets or clears the mask bits depending on Set. Example: Hide|ExcludeFromTotals with mask
        /// Hide and Set false gives ExcludeFromTotals.
        /// </summary>
        private AcctFlags _SetFlag(AcctFlags Flags, AcctFlags FlagMask, bool Set)
        {
            if (Set)
            {
                Flags |= FlagMask;
            }
            else
            {
                Flags &= ~FlagMask;
            }
            return Flags;
        }


        /// <summary>
        /// Returns the first header row whose GroupOID matches, or null if there is none.
        /// </summary>
        private AcctChoiceListRow _FindGroupHeader(int GroupOID)
        {
            AcctChoiceListRow aRow = null;
            foreach (AcctChoiceListRow aWalkRow in m_vRowList)
            {
                if (aWalkRow.IsGroupHeader && aWalkRow.GroupOID == GroupOID)
                {
                    aRow = aWalkRow;
                    break;
                }
            }
            return aRow;
        }


        /// <summary>
        /// Applies fShowIcon to every account row of the group, wherever it sits in the list.
        /// </summary>
        private void _SetGroupFlag(int GroupOID, bool fShowIcon)
        {
            foreach (AcctChoiceListRow aRow in m_vRowList)
            {
                if (!aRow.IsGroupHeader && aRow.GroupOID == GroupOID)
                {
                    aRow.ShowIcon = fShowIcon;
                }
            }
        }


        /// <summary>
        /// While a row is selected, the Space key-up is marked handled so it goes no further.
        /// </summary>
        private void _ListView_PreviewKeyUp(object Sender, KeyEventArgs Args)
        {           
            if (m_aListBox.SelectedIndex >= 0 && Args.Key == Key.Space)
            {
                Args.Handled = true;
            }
        }
        #endregion
    }
}
