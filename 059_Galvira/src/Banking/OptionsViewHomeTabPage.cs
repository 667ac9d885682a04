/*
 * Shows the model's accounts as an editable, sortable list on an options tab. The user can reorder
 * accounts, toggle their visibility, rename them, and open balance, details, settings or delete
 * actions through buttons, a context menu or keys. OnFillIn copies the model's accounts into list
 * rows, and each row keeps its Acct in Tag. OnReadOut writes the row order back as Acct.Index and
 * the checked state back as the Hidden flag. Buttons, menu items and keys share private routines
 * that act on a single selected row, call into the main form and then refresh that row. _Enable is
 * rerun whenever the selection changes, so the buttons always match it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Printing;
using Galvira.SuperWallet;
using Galvira.Windows.Forms;

namespace Galvira.Banking
{
    class OptionsViewHomeTabPage : OptionsTabPage
    {
        #region Member variables

        /// <summary>
        /// Owner of the balance, details, settings and delete dialogs; every account action goes
        /// through it.
        /// </summary>
        MainForm m_aMainForm;
        /// <summary>
        /// Its Accts collection is read to build the rows in OnFillIn and written back in
        /// OnReadOut.
        /// </summary>
        Model m_aModel;

        /// <summary>
        /// One row per account: the Tag holds the Acct, the check mark means "not hidden", and the
        /// editable label is the account name.
        /// </summary>
        ListView m_aAcctsListView;
        Button m_aMoveUpButton;
        Button m_aMoveDownButton;
        Button m_aBalanceButton;
        Button m_aDetailsButton;
        Button m_aSettingsButton;
        Button m_aDeleteButton;

        /// <summary>
        /// Attached to the list; its items get their enabled state in ContextMenu_Opening, not in
        /// _Enable.
        /// </summary>
        ContextMenuStrip m_aContextMenu;
        ToolStripMenuItem m_aBalanceMenuItem;
        ToolStripMenuItem m_aDetailsMenuItem;
        ToolStripMenuItem m_aSettingsMenuItem;
        ToolStripMenuItem m_aDeleteMenuItem;

        #endregion
        #region Constructors

        /// <summary>
        /// Assigned to this.Name in the constructor.
        /// </summary>
        public static string NAME = "OptionsViewHomeTabPage";

        public OptionsViewHomeTabPage(MainForm aMainForm, Model aModel)
        {
            m_aMainForm = aMainForm;
            m_aModel = aModel;

            // Layout stays suspended while bounds and anchors are set, so no control triggers
            // layout one at a time; ResumeLayout(false) ends it once every control is parented.
            this.SuspendLayout();

            // Components
            m_aAcctsListView = new ListView();
            m_aMoveUpButton = new Button();
            m_aMoveDownButton = new Button();
            m_aBalanceButton = new Button();
            m_aDetailsButton = new Button();
            m_aSettingsButton = new Button();
            m_aDeleteButton = new Button();

            m_aContextMenu = new ContextMenuStrip();
            m_aBalanceMenuItem = new ToolStripMenuItem();
            m_aDetailsMenuItem = new ToolStripMenuItem();
            m_aSettingsMenuItem = new ToolStripMenuItem();
            m_aDeleteMenuItem = new ToolStripMenuItem();

            m_aBalanceMenuItem.Text        = Txt.Get("OptionsViewHomeTabPage_Balance");
            m_aDetailsMenuItem.Text        = Txt.Get("OptionsViewHomeTabPage_Details");
            m_aSettingsMenuItem.Text       = Txt.Get("OptionsViewHomeTabPage_Settings");
            m_aDeleteMenuItem.Text         = Txt.Get("Delete");

            m_aContextMenu.Items.Add(m_aBalanceMenuItem);
            m_aContextMenu.Items.Add(m_aDetailsMenuItem);
            m_aContextMenu.Items.Add(m_aSettingsMenuItem);
            m_aContextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            m_aContextMenu.Items.Add(m_aDeleteMenuItem);

            this.Text = Txt.Get("OptionsViewHomeTabPage_Tab");
            this.Name = NAME;
            this.AddHeading(Txt.Get("OptionsViewHomeTabPage_AcctsSubHeader"));
            this.AddBodyText(Txt.Get("OptionsViewHomeTabPage_AcctsBodyText"));
            this.AddPadding();

            // Read after the heading, body text and padding are added; the list and buttons are
            // placed inside this rectangle.
            Rectangle rect = this.BlankBounds;
            int h = rect.Height;

            // m_aAcctsListView
            m_aAcctsListView.Font = Galvira.Windows.Forms.Theme.ControlFont;
            m_aAcctsListView.BackColor = MainForm.ShinyTheme.ShinyColorBackground;
            m_aAcctsListView.ForeColor = MainForm.ShinyTheme.ShinyColorTextPrimary;
            m_aAcctsListView.HideSelection = false;
            m_aAcctsListView.MultiSelect = true;
            m_aAcctsListView.FullRowSelect = true;
            m_aAcctsListView.CheckBoxes = true;
            m_aAcctsListView.LabelEdit = true;
            m_aAcctsListView.ContextMenuStrip = m_aContextMenu;
            m_aAcctsListView.View = View.Details;
            m_aAcctsListView.BorderStyle = BorderStyle.FixedSingle;
            m_aAcctsListView.Columns.Add(Txt.Get("OptionsViewHomeTabPage_ColAcctName"));
            m_aAcctsListView.Columns.Add(Txt.Get("OptionsViewHomeTabPage_ColIBAN"));
            m_aAcctsListView.Columns.Add(Txt.Get("OptionsViewHomeTabPage_ColAcctHolder"));
            // The list is 328 wide from the left edge and uses the full height; the buttons sit at
            // x=360, 88 wide, in a column to its right. With all four anchors the list stretches
            // when the page is resized.
            m_aAcctsListView.Bounds = new Rectangle(rect.Left, rect.Top, 328, h);
            m_aAcctsListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            ListViewHelper.InstallSorter(m_aAcctsListView);

            // The move buttons stack downward from the top, 32 apart (24 high plus an 8 gap).
            int y = rect.Top;

            // m_aMoveUpButton
            m_aMoveUpButton.FlatStyle = FlatStyle.System;
            m_aMoveUpButton.Text = Txt.Get("OptionsViewHomeTabPage_MoveUpButton");
            // Every button starts disabled; _Enable, called from OnFillIn and on selection change,
            // sets the real state.
            m_aMoveUpButton.Enabled = false;
            m_aMoveUpButton.Bounds = new Rectangle(360, y, 88, 24);
            m_aMoveUpButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            y += 32;

            // m_aMoveDownButton
            m_aMoveDownButton.FlatStyle = FlatStyle.System;
            m_aMoveDownButton.Text = Txt.Get("OptionsViewHomeTabPage_MoveDownButton");
            m_aMoveDownButton.Enabled = false;
            m_aMoveDownButton.Bounds = new Rectangle(360, y, 88, 24);
            m_aMoveDownButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            // The four bottom buttons need three steps of 32 plus one 24-high button, so they
            // start 120 above the bottom and the last ends flush with it. With top 0 and h 300,
            // they sit at 180, 212, 244 and 276, and Delete ends at 300.
            y = rect.Top + h - 96 - 24;

            // m_aBalanceButton
            m_aBalanceButton.FlatStyle = FlatStyle.System;
            m_aBalanceButton.Text = Txt.Get("OptionsViewHomeTabPage_BalanceButton");
            m_aBalanceButton.Enabled = false;
            m_aBalanceButton.Bounds = new Rectangle(360, y, 88, 24);
            m_aBalanceButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            y += 32;

            // m_aDetailsButton
            m_aDetailsButton.FlatStyle = FlatStyle.System;
            m_aDetailsButton.Text = Txt.Get("OptionsViewHomeTabPage_DetailsButton");
            m_aDetailsButton.Enabled = false;
            m_aDetailsButton.Bounds = new Rectangle(360, y, 88, 24);
            m_aDetailsButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            y += 32;

            // m_aSettingsButton
            m_aSettingsButton.FlatStyle = FlatStyle.System;
            m_aSettingsButton.Text = Txt.Get("OptionsViewHomeTabPage_SettingsButton");
            m_aSettingsButton.Enabled = false;
            m_aSettingsButton.Bounds = new Rectangle(360, y, 88, 24);
            m_aSettingsButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            y += 32;

            // m_aDeleteButton
            m_aDeleteButton.FlatStyle = FlatStyle.System;
            m_aDeleteButton.Text = Txt.Get("Delete");
            m_aDeleteButton.Enabled = false;
            m_aDeleteButton.Bounds = new Rectangle(360, y, 88, 24);
            m_aDeleteButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            // Put all the windows at the right z-order
            m_aAcctsListView.Parent = this;
            m_aMoveUpButton.Parent = this;
            m_aMoveDownButton.Parent = this;
            m_aBalanceButton.Parent = this;
            m_aDetailsButton.Parent = this;
            m_aSettingsButton.Parent = this;
            m_aDeleteButton.Parent = this;

            this.ResumeLayout(false);

            // Event handling
            m_aAcctsListView.SelectedIndexChanged += new EventHandler(AcctsListView_SelectedIndexChanged);
            m_aAcctsListView.ItemActivate += new EventHandler(AcctsListView_ItemActivate);
            m_aAcctsListView.AfterLabelEdit += new LabelEditEventHandler(AcctsListView_AfterLabelEdit);
            m_aAcctsListView.KeyDown += new KeyEventHandler(AcctsListView_KeyDown);
            m_aMoveUpButton.Click += new EventHandler(MoveUpButton_Click);
            m_aMoveDownButton.Click += new EventHandler(MoveDownButton_Click);
            m_aBalanceButton.Click += new EventHandler(BalanceButton_Click);
            m_aDetailsButton.Click += new EventHandler(DetailsButton_Click);
            m_aSettingsButton.Click += new EventHandler(SettingsButton_Click);
            m_aDeleteButton.Click += new EventHandler(DeleteButton_Click);
            m_aContextMenu.Opening  += new CancelEventHandler(ContextMenu_Opening);
            m_aBalanceMenuItem.Click  += new EventHandler(BalanceMenuItem_Click);
            m_aDetailsMenuItem.Click  += new EventHandler(DetailsMenuItem_Click);
            m_aSettingsMenuItem.Click += new EventHandler(SettingsMenuItem_Click);
            m_aDeleteMenuItem.Click   += new EventHandler(DeleteMenuItem_Click);
        }
        #endregion
        #region Implementation of transfer

        /// <summary>
        /// Rebuilds every row from the model in the order the model enumerates them, which also
        /// drops any selection. BeginUpdate/EndUpdate avoid a repaint per row, columns are sized to
        /// content afterwards, and _Enable then disables the selection-dependent buttons. Row order
        /// and check marks that have not yet been read out are replaced by the model's state.
        /// </summary>
        protected override void OnFillIn()
        {
            m_aAcctsListView.BeginUpdate();
            m_aAcctsListView.Items.Clear();
            foreach (Acct aAcct in m_aModel.Accts)
            {
                ListViewItem lvi = new ListViewItem();
                _UpdateListViewItem(lvi, aAcct);
                m_aAcctsListView.Items.Add(lvi);
            }
            m_aAcctsListView.EndUpdate();
            m_aAcctsListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);

            _Enable();
        }
        /// <summary>
        /// Row position becomes Acct.Index, so moves and any sort shown in the list decide the
        /// saved order. A checked row clears Hidden and an unchecked one sets it. All changes sit
        /// inside one BeginUpdate/EndUpdate on the account collection.
        /// </summary>
        protected override void OnReadOut()
        {
            m_aModel.Accts.BeginUpdate();
            foreach (ListViewItem lvi in m_aAcctsListView.Items)
            {
                Acct aAcct = (Acct)lvi.Tag;
                
                // An account moved from the third row to the first gets Index 0.
                aAcct.Index = lvi.Index;

                if (lvi.Checked)
                {
                    aAcct.Flags &= ~AcctFlags.Hidden;
                }
                else
                {
                    aAcct.Flags |= AcctFlags.Hidden;
                }
            }
            m_aModel.Accts.EndUpdate();
        }
        #endregion

        /////////////////////////////////////////////////////////////////////////////////////////
        #region Event handling

        private void AcctsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            _Enable();
        }
        /// <summary>
        /// With exactly one row selected, flips its checkbox before opening details. With several
        /// selected, only the details routine runs, and it does nothing unless one row is selected.
        /// </summary>
        private void AcctsListView_ItemActivate(object sender, EventArgs e)
        {
            if (m_aAcctsListView.SelectedIndices.Count == 1)
            {
                ListViewItem lvi = m_aAcctsListView.SelectedItems[0];
                lvi.Checked = !lvi.Checked;
            }
            _DetailsSelectedAcct();
        }
        /// <summary>
        /// An already cancelled edit is left alone. A null label, which WinForms passes when the
        /// text was not changed, or an out-of-range item cancels the edit. Otherwise the new name
        /// goes to the account inside BeginUpdate/EndUpdate, and the row keeps the typed text.
        /// </summary>
        private void AcctsListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (e.CancelEdit)
            {
                return;
            }
            if (e.Item < 0 || e.Item >= m_aAcctsListView.Items.Count || e.Label == null)
            {
                e.CancelEdit = true;
                return;
            }

            Acct aAcct = (Acct) m_aAcctsListView.Items[e.Item].Tag;
            aAcct.BeginUpdate();
            aAcct.AcctName = e.Label;
            aAcct.EndUpdate();
        }
        /// <summary>
        /// Delete removes the selected accounts, F2 opens details, F7 balance and F12 settings.
        /// Handled stops further processing of these keys; other keys pass through untouched.
        /// </summary>
        private void AcctsListView_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Delete:
                    _DeleteSelectedAccts();
                    e.Handled = true;
                    break;
                case Keys.F2:
                    _DetailsSelectedAcct();
                    e.Handled = true;
                    break;
                case Keys.F7:
                    _BalanceSelectedAcct();
                    e.Handled = true;
                    break;
                case Keys.F12:
                    _SettingsSelectedAcct();
                    e.Handled = true;
                    break;
            }
        }
        /// <summary>
        /// Acts only on a single selection that is not already first. The sorter and Sorting are
        /// cleared first, because a sorting ListView would put the reinserted row back at its
        /// sorted place. Row 2 becomes row 1, and the row is reselected because removing it dropped
        /// the selection.
        /// </summary>
        private void MoveUpButton_Click(object sender, EventArgs e)
        {
            int index = _GetSelectedAcctIndex();
            if (index > 0)
            {
                m_aAcctsListView.ListViewItemSorter = null;
                m_aAcctsListView.Sorting = SortOrder.None;
                ListViewItem lvi = m_aAcctsListView.Items[index];
                lvi.Remove();
                m_aAcctsListView.Items.Insert(index - 1, lvi);
                _SelectListViewItem(lvi);
            }
        }
        private void MoveDownButton_Click(object sender, EventArgs e)
        {
            int index = _GetSelectedAcctIndex();
            // The row must not be last: with 5 rows, row 3 (index) moves to 4, but row 4 stays
            // put.
            if (index >= 0  &&  index < m_aAcctsListView.Items.Count - 1)
            {
                m_aAcctsListView.ListViewItemSorter = null;
                m_aAcctsListView.Sorting = SortOrder.None;
                ListViewItem lvi = m_aAcctsListView.Items[index];
                lvi.Remove();
                m_aAcctsListView.Items.Insert(index + 1, lvi);
                _SelectListViewItem(lvi);
            }
        }
        private void BalanceButton_Click(object sender, EventArgs e)
        {
            _BalanceSelectedAcct();
        }
        private void DetailsButton_Click(object sender, EventArgs e)
        {
            _DetailsSelectedAcct();
        }
        private void SettingsButton_Click(object sender, EventArgs e)
        {
            _SettingsSelectedAcct();
        }
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            _DeleteSelectedAccts();
        }
        /// <summary>
        /// Balance and details need exactly one selected account, and delete needs any selection.
        /// </summary>
        private void ContextMenu_Opening(object sender, CancelEventArgs e)
        {
            Acct aAcct = _GetSelectedAcct();
            m_aBalanceMenuItem.Enabled  = aAcct!=null;
            m_aDetailsMenuItem.Enabled  = aAcct!=null;
            // Settings also needs the account type's integer value to share at least one bit with
            // the mask 61.
            m_aSettingsMenuItem.Enabled = aAcct!=null  &&  ((int)aAcct.AcctType & 61)!=0;
            m_aDeleteMenuItem.Enabled   = m_aAcctsListView.SelectedIndices.Count > 0;
        }
        private void BalanceMenuItem_Click(object sender, EventArgs e)
        {
            _BalanceSelectedAcct();
        }
        private void DetailsMenuItem_Click(object sender, EventArgs e)
        {
            _DetailsSelectedAcct();
        }
        private void SettingsMenuItem_Click(object sender, EventArgs e)
        {
            _SettingsSelectedAcct();
        }
        private void DeleteMenuItem_Click(object sender, EventArgs e)
        {
            _DeleteSelectedAccts();
        }

        #endregion

        /////////////////////////////////////////////////////////////////////////////////////////
        #region Private routines

        private void _UpdateListViewItem(ListViewItem lvi, Acct aAcct)
        {
            // Sub-items are cleared first so that refreshing an existing row does not append extra
            // columns; IBAN and holder are then added in column order.
            lvi.SubItems.Clear();
            lvi.Text = aAcct.AcctName;
            lvi.Checked = ( (aAcct.Flags & AcctFlags.Hidden) == 0 );
            lvi.Tag = aAcct;

            lvi.SubItems.Add(aAcct.IBAN);
            lvi.SubItems.Add(aAcct.AcctHolderName);
        }
        /// <summary>
        /// Selects, focuses and scrolls to the row, refreshes the buttons and gives the list
        /// keyboard focus, so the move buttons can be pressed again at once.
        /// </summary>
        private void _SelectListViewItem(ListViewItem lvi)
        {
            lvi.Selected = true;
            lvi.Focused = true;
            lvi.EnsureVisible();
            _Enable();
            m_aAcctsListView.Select();
        }
        /// <summary>
        /// The move buttons need a single selection that is not at the matching end. With 4 rows
        /// and row 0 selected, Up is off and Down is on; with row 3 selected it is the reverse.
        /// Balance, details and settings need exactly one row, and delete needs at least one.
        /// </summary>
        private void _Enable()
        {
            int iIndex = _GetSelectedAcctIndex();
            if (iIndex >= 0)
            {
                m_aMoveUpButton.Enabled   = iIndex > 0;
                m_aMoveDownButton.Enabled = iIndex < m_aAcctsListView.Items.Count - 1;
            }
            else
            {
                m_aMoveUpButton.Enabled   = false;
                m_aMoveDownButton.Enabled = false;
            }

            Acct aAcct = _GetSelectedAcct();
            bool bIsAcctSelected = aAcct != null;

            m_aBalanceButton.Enabled  = bIsAcctSelected;
            m_aDetailsButton.Enabled  = bIsAcctSelected;
            m_aSettingsButton.Enabled = bIsAcctSelected;
            m_aDeleteButton.Enabled   = m_aAcctsListView.SelectedIndices.Count > 0;
        }
        /// <summary>
        /// Returns -1 for no selection or for several selected rows, so callers treat both the
        /// same.
        /// </summary>
        private int _GetSelectedAcctIndex()
        {
            if (m_aAcctsListView.SelectedIndices.Count == 1)
            {
                return m_aAcctsListView.SelectedIndices[0];
            }
            return -1;
        }
        /// <summary>
        /// Returns null unless exactly one row is selected.
        /// </summary>
        private Acct _GetSelectedAcct()
        {
            Acct aAcct = null;
            if (m_aAcctsListView.SelectedIndices.Count == 1)
            {
                ListViewItem lvi = m_aAcctsListView.SelectedItems[0];
                aAcct = (Acct) lvi.Tag;
            }
            return aAcct;
        }
        private void _BalanceSelectedAcct()
        {
            if (m_aAcctsListView.SelectedIndices.Count == 1)
            {
                ListViewItem lvi = m_aAcctsListView.SelectedItems[0];
                Acct aAcct = (Acct) lvi.Tag;

                // The row is refreshed only when the balance dialog reports true.
                if (m_aMainForm.EditAcctBalance(aAcct))
                {
                    this._UpdateListViewItem(lvi, aAcct);
                }
            }
        }
        private void _DetailsSelectedAcct()
        {
            if (m_aAcctsListView.SelectedIndices.Count == 1)
            {
                ListViewItem lvi = m_aAcctsListView.SelectedItems[0];
                Acct aAcct = (Acct) lvi.Tag;

                // Opens the details in read-only mode, then refreshes the row whatever the dialog
                // did.
                m_aMainForm.EditAcctDetails(aAcct, Galvira.Forms.FormMode.ReadOnly);

                this._UpdateListViewItem(lvi, aAcct);
            }
        }
        private void _SettingsSelectedAcct()
        {
            if (m_aAcctsListView.SelectedIndices.Count == 1)
            {
                ListViewItem lvi = m_aAcctsListView.SelectedItems[0];
                Acct aAcct = (Acct) lvi.Tag;

                // The row is refreshed after the dialog regardless of its outcome.
                m_aMainForm.EditAcctSettings(aAcct);

                this._UpdateListViewItem(lvi, aAcct);
            }
        }
        /// <summary>
        /// Collects the Acct of every selected row. One account goes to DeleteAcct and several to
        /// DeleteAccts; with none, result stays Abort and nothing happens. Only an OK result
        /// rebuilds the whole list from the model through OnFillIn.
        /// </summary>
        private void _DeleteSelectedAccts()
        {
            ArrayList aAccts = new ArrayList();
            foreach (ListViewItem lvi in m_aAcctsListView.SelectedItems)
            {
                aAccts.Add(lvi.Tag);
            }

            DialogResult result = DialogResult.Abort;
            if (aAccts.Count == 1)
            {
                Acct aAcct = (Acct) aAccts[0];
                result = m_aMainForm.DeleteAcct(aAcct, false);
            }
            else if (aAccts.Count > 1)
            {
                result = m_aMainForm.DeleteAccts(aAccts, false);
            }

            // Update list
            if (result == DialogResult.OK)
            {
                this.OnFillIn();
            }
        }
        #endregion
    }
}
