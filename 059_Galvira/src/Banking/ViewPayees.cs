/*
 * Shows payees in a sorted grid fed by a PayeesView, with a toolbar search box, a context menu and
 * keyboard shortcuts that pass viewing, editing, creating and deleting to MainForm.Payments. The
 * constructor builds the view from the main form's model. OnGridActivate subscribes to the view's
 * Changed event and hands the view to the base grid, and OnGridDeactivate unsubscribes again. Each
 * Changed event calls RefreshView. A search term is written into the view's PayeeFilter, and
 * OnRefillGrid reads it back to flag the search box while taking the rows from the view.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using SW = System.Windows;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Printing;
using Galvira.Util;

namespace Galvira.Banking
{
    internal sealed class ViewPayees : ViewGridBase
    {
        /// <summary>
        /// Loaded once for the whole type by the static constructor and returned for every row by
        /// OnCellGetIcon, so all instances share this one bitmap.
        /// </summary>
        private static Bitmap g_aPayeeImage;

        static ViewPayees()
        {
            // The icon is requested at 24 by 24 pixels and turned into a bitmap before the first
            // instance is built.
            g_aPayeeImage = Resources.LoadIcon(
                "Galvira.Icons.Avatar.ico", 24, 24).ToBitmap();
        }

        internal ViewPayees(MainForm aMainForm)
            : base(aMainForm, ViewID.Payees, false)
        {
            m_aPayeesView = new PayeesView(aMainForm.Model);
        }

        #region IDisposable

        protected override void Dispose(bool fDisposing)
        {
            // The view is released only on an explicit Dispose, not from a finalizer. Nulling it
            // makes a repeated Dispose call skip it.
            if (fDisposing && m_aPayeesView != null)
            {
                m_aPayeesView.Dispose();
                m_aPayeesView = null;
            }

            base.Dispose(fDisposing);
        }

        #endregion

        #region ViewGridBase

        protected override void OnInitializeComponent(int nViewWidth, int nViewHeight)
        {
            this.GridInitialize(2, true /*fSorted*/, null);

            m_aEditPayeeMenuItem = this.ContextMenuAddMenuItem(Txt.Get("ViewPayees_Edit"));
            m_aEditPayeeMenuItem.Click += new EventHandler(EditPayeeMenuItem_Click);

            m_aDeletePayeesMenuItem = this.ContextMenuAddMenuItem(Txt.Get("ViewPayees_Delete"));
            m_aDeletePayeesMenuItem.Click += new EventHandler(DeletePayeesMenuItem_Click);

            this.ContextMenuAddSeparator();
            this.ContextMenuAddPaymentsMenu();
            ContextMenuAddCategorySelectionItem(PseudoCategories.NoCategories);
            this.ContextMenuAddStandardItems(false);

            ViewToolBar aToolBar = this.AddToolBar();
            this.AddToolNew();
            this.AddToolPrint();

            m_aSearchBox = new MainSearchBox("FilterSearch.ico",
                Txt.Get("ViewPayees_FilterAccessibleName"), 24);
            m_aSearchBox.Size = new Size(240, 24);
            aToolBar.AddTool(m_aSearchBox, 16);
            m_aSearchBox.Search += SearchBox_Search;
        }

        protected override IModelObjectView OnGridActivate()
        {
            // Because the handler is attached here and removed in OnGridDeactivate, view changes
            // refresh this grid only between those two calls.
            m_aPayeesView.Changed += this.PayeesView_Changed;

            return m_aPayeesView;
        }

        protected override void OnGridDeactivate()
        {
            m_aPayeesView.Changed -= this.PayeesView_Changed;
        }

        protected override ModelObject[] OnRefillGrid()
        {
            // A null or empty filter clears the search box's active flag, and any other term, e.g.
            // "ab", sets it, so the box always matches the filter used for the rows below.
            m_aSearchBox.SearchActive = !String.IsNullOrEmpty(m_aPayeesView.PayeeFilter);

            ModelObject[] aObjects = m_aPayeesView.GetObjects();

            return aObjects;
        }

        protected override Image OnCellGetIcon(
            object aIconValue, Color tTintColor)
        {
            // The icon value and tint are ignored, so every row shows the same avatar.
            return g_aPayeeImage;
        }

        protected override void OnCellFormatting(
            DataGridViewCellFormattingEventArgs e, TableColumn tc,
            ModelObject aModelObject, bool fSelected)
        {
            string sTag = tc.Tag;
            // Only the icon column is restyled: padding is removed and content centred so the
            // 24-pixel icon sits in the middle of the cell. All other columns keep their style.
            if (sTag == "Icon")
            {
                e.CellStyle.Padding = new Padding();
                e.CellStyle.Alignment =
                    DataGridViewContentAlignment.MiddleCenter;
            }
        }

        protected override void OnDoubleClick(
            ModelObject aObject, string sColumnTag)
        {
            // A null object casts to null, and _ShowPayee then does nothing. An object of another
            // type would throw on the cast.
            this._ShowPayee((Payee) aObject);
        }

        protected override bool OnKeyDownEnter(ModelObject aObject)
        {
            this._ShowPayee((Payee) aObject);

            return true;
        }

        protected override bool OnKeyDownF2(ModelObject aObject)
        {
            this._EditPayee((Payee) aObject);

            return true;
        }

        protected override bool OnKeyDownDelete(ModelObjectList vSelection)
        {
            this._DeletePayees(vSelection);

            return true;
        }

        protected override bool OnKeyPress(char chKeyChar)
        {
            // A typed character selects the payee the view matches to it. False is returned when
            // nothing matches, so the key is not reported as handled.
            Payee aPayee = m_aPayeesView.FindPayee(chKeyChar);
            if (aPayee != null)
            {
                this.GridSetSelection(aPayee.OID);

                return true;
            }

            return false;
        }

        protected override bool OnContextMenuOpening(ModelObjectList vSelection)
        {
            int nSelectionDbCount = vSelection.Count;

            // Edit is enabled only for exactly one selected row, and delete for one or more. With
            // nothing selected, both are disabled.
            m_aEditPayeeMenuItem.Enabled = (nSelectionDbCount == 1);
            m_aDeletePayeesMenuItem.Enabled = (nSelectionDbCount > 0);

            return false;
        }

        protected override void OnNew()
        {
            // A new object of payee type is opened in the same show mode used for existing rows.
            var aPayee = new Payee(this.Model, PayeeTypes.Payee);

            this.MainForm.Payments.ShowPayee(aPayee, FormMode.Show);
        }

        #endregion

        #region Events

        private void PayeesView_Changed(object sender, EventArgs e)
        {
            this.RefreshView();
        }

        private void SearchBox_Search(object sender, MainSearchEventArgs e)
        {
            // The term is only stored on the view, and OnRefillGrid reads it back on the next
            // refill.
            m_aPayeesView.PayeeFilter = e.SearchTerm;
        }

        private void EditPayeeMenuItem_Click(object sender, EventArgs e)
        {
            Payee aPayee = this.GridGetSingleSelection() as Payee;
            if (aPayee != null)
            {
                this._EditPayee(aPayee);
            }
        }

        private void DeletePayeesMenuItem_Click(object sender, EventArgs e)
        {
            ModelObjectList vSelection = this.GridGetSelection();
            // The menu path returns early on a null or empty selection, whereas the Delete key
            // passes its selection straight through.
            if (vSelection == null || vSelection.Count == 0)
            {
                return;
            }

            this._DeletePayees(vSelection);
        }

        private void _EditPayee(Payee aPayee)
        {
            if (aPayee != null)
            {
                // The grid's current cell moves to the payee before the form opens, so the
                // highlighted row is the one being edited.
                this.GridSetCurrentCell(aPayee.OID);

                this.MainForm.Payments.ShowPayee(aPayee, FormMode.Edit);
            }
        }

        private void _ShowPayee(Payee aPayee)
        {
            if (aPayee != null)
            {
                this.GridSetCurrentCell(aPayee.OID);

                this.MainForm.Payments.ShowPayee(aPayee, FormMode.Show);
            }
        }

        private void _DeletePayees(ModelObjectList aSelection)
        {
            this.MainForm.Payments.DeletePayees(aSelection, null);
        }

        #endregion

        #region Data Members

        /// <summary>
        /// Created in the constructor and disposed and nulled in Dispose. Its filter and objects
        /// drive every refill.
        /// </summary>
        private PayeesView m_aPayeesView;
        private ToolStripMenuItem m_aEditPayeeMenuItem;
        private ToolStripMenuItem m_aDeletePayeesMenuItem;

        private MainSearchBox m_aSearchBox;

        #endregion
    }
}
