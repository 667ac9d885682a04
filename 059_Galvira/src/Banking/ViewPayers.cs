/*
 * Lists payers in a sorted grid fed by a PayersView. The constructor builds the view from the main
 * form's model. OnGridActivate subscribes to its Changed event and returns it to the base grid,
 * OnGridDeactivate unsubscribes, and every Changed event calls RefreshView. Search terms go into
 * PayerFilter, which OnRefillGrid reads back to mark the search box active. Payers are Payee
 * objects, and showing, editing, creating and deleting are passed to MainForm.Payments, with
 * deletion going through DeletePayers.
 */
using System;
using System.Windows.Forms;

using SW = System.Windows;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Printing;
using Galvira.Util;

namespace Galvira.Banking
{
    internal sealed class ViewPayers : ViewGridBase
    {
        internal ViewPayers(MainForm aMainForm)
            : base(aMainForm, ViewID.Payers, false)
        {
            m_aPayersView = new PayersView(aMainForm.Model);
        }

        #region IDisposable

        protected override void Dispose(bool fDisposing)
        {
            // Only an explicit Dispose releases the view. Nulling it makes a repeated call skip
            // it.
            if (fDisposing && m_aPayersView != null)
            {
                m_aPayersView.Dispose();
                m_aPayersView = null;
            }

            base.Dispose(fDisposing);
        }

        #endregion

        #region ViewGridBase

        protected override void OnInitializeComponent(int nViewWidth, int nViewHeight)
        {
            this.GridInitialize(1, true /*fSorted*/, null);

            m_aEditPayeeMenuItem = this.ContextMenuAddMenuItem(Txt.Get("ViewPayers_Edit"));
            m_aEditPayeeMenuItem.Click += new EventHandler(EditPayeeMenuItem_Click);

            m_aDeletePayersMenuItem = this.ContextMenuAddMenuItem(Txt.Get("ViewPayers_Delete"));
            m_aDeletePayersMenuItem.Click += new EventHandler(DeletePayersMenuItem_Click);

            this.ContextMenuAddSeparator();
            this.ContextMenuAddPaymentsMenu();
            ContextMenuAddCategorySelectionItem(PseudoCategories.NoCategories);
            this.ContextMenuAddStandardItems(false);

            ViewToolBar aToolBar = this.AddToolBar();
            this.AddToolNew();
            this.AddToolPrint();

            m_aSearchBox = new MainSearchBox("FilterSearch.ico",
                Txt.Get("ViewPayers_FilterAccessibleName"), 24);
            m_aSearchBox.Size = new System.Drawing.Size(240, 24);
            aToolBar.AddTool(m_aSearchBox, 16);
            m_aSearchBox.Search += SearchBox_Search;
        }

        protected override IModelObjectView OnGridActivate()
        {
            // The handler is attached only while the grid is active and removed again in
            // OnGridDeactivate.
            m_aPayersView.Changed += this.PayersView_Changed;

            return m_aPayersView;
        }

        protected override void OnGridDeactivate()
        {
            m_aPayersView.Changed -= this.PayersView_Changed;
        }

        protected override ModelObject[] OnRefillGrid()
        {
            // A null or empty PayerFilter clears the search box's active flag, and any other term
            // sets it.
            m_aSearchBox.SearchActive = !String.IsNullOrEmpty(m_aPayersView.PayerFilter);

            ModelObject[] aObjects = m_aPayersView.GetObjects();

            return aObjects;
        }

        protected override void OnDoubleClick(
            ModelObject aObject, string sColumnTag)
        {
            // A null object casts to null and _ShowPayer ignores it. A non-Payee object would
            // throw on the cast.
            this._ShowPayer((Payee) aObject);
        }

        protected override bool OnKeyDownEnter(ModelObject aObject)
        {
            this._ShowPayer((Payee) aObject);

            return true;
        }

        protected override bool OnKeyDownF2(ModelObject aObject)
        {
            this._EditPayer((Payee) aObject);

            return true;
        }

        protected override bool OnKeyDownDelete(ModelObjectList vSelection)
        {
            this._DeletePayers(vSelection);

            return true;
        }

        protected override bool OnKeyPress(char chKeyChar)
        {
            // The view maps the typed character to a payer. On no match, false is returned and the
            // key counts as unhandled.
            Payee aPayer = m_aPayersView.FindPayer(chKeyChar);
            if (aPayer != null)
            {
                this.GridSetSelection(aPayer.OID);

                return true;
            }

            return false;
        }

        protected override bool OnContextMenuOpening(ModelObjectList vSelection)
        {
            int nSelectionDbCount = vSelection.Count;

            // One selected row enables edit, and one or more enable delete. An empty selection
            // disables both.
            m_aEditPayeeMenuItem.Enabled = (nSelectionDbCount == 1);
            m_aDeletePayersMenuItem.Enabled = (nSelectionDbCount > 0);

            return false;
        }

        protected override void OnNew()
        {
            // The PayeeTypes.Payer argument marks this new Payee as a payer. It opens in show mode
            // like an existing row.
            var aPayer = new Payee(this.Model, PayeeTypes.Payer);

            this.MainForm.Payments.ShowPayee(aPayer, FormMode.Show);
        }

        #endregion

        #region Events

        private void PayersView_Changed(object sender, EventArgs e)
        {
            this.RefreshView();
        }

        private void SearchBox_Search(object sender, MainSearchEventArgs e)
        {
            // Only the view's filter is set here, and it takes effect when OnRefillGrid next runs.
            m_aPayersView.PayerFilter = e.SearchTerm;
        }

        private void EditPayeeMenuItem_Click(object sender, EventArgs e)
        {
            Payee aPayer = this.GridGetSingleSelection() as Payee;
            if (aPayer != null)
            {
                this._EditPayer(aPayer);
            }
        }

        private void DeletePayersMenuItem_Click(object sender, EventArgs e)
        {
            ModelObjectList vSelection = this.GridGetSelection();
            // The menu path stops on a null or empty selection, while the Delete key hands its
            // selection straight to _DeletePayers.
            if (vSelection == null || vSelection.Count == 0)
            {
                return;
            }

            this._DeletePayers(vSelection);
        }

        private void _EditPayer(Payee aPayer)
        {
            if (aPayer != null)
            {
                // The grid's current cell moves to the payer first, so the highlighted row matches
                // the form being opened.
                this.GridSetCurrentCell(aPayer.OID);

                this.MainForm.Payments.ShowPayee(aPayer, FormMode.Edit);
            }
        }

        private void _ShowPayer(Payee aPayer)
        {
            if (aPayer != null)
            {
                this.GridSetCurrentCell(aPayer.OID);

                this.MainForm.Payments.ShowPayee(aPayer, FormMode.Show);
            }
        }

        private void _DeletePayers(ModelObjectList aSelection)
        {
            // Uses DeletePayers rather than DeletePayees, with null as the second argument.
            this.MainForm.Payments.DeletePayers(aSelection, null);
        }

        #endregion

        #region Data Members

        /// <summary>
        /// Built in the constructor, disposed and nulled in Dispose. It supplies the rows and the
        /// filter state for every refill.
        /// </summary>
        private PayersView m_aPayersView;
        private ToolStripMenuItem m_aEditPayeeMenuItem;
        private ToolStripMenuItem m_aDeletePayersMenuItem;

        private MainSearchBox m_aSearchBox;

        #endregion
    }
}
