/*
 * Feeds a mandates table from a MandatesView, caching the view's array and reading the sort column
 * from the view. Besides the shared icon cells, it builds two clickable cells per row: a category
 * text button and a category icon button. Each button selects its row and then opens the category
 * picker for that row's mandate through the base SelectCategory. Double-click and space open the
 * first selected mandate in Edit mode.
 */
using AppKit;
using Foundation;
using CoreGraphics;

using Galvira.MacForms;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.AppTheme;

namespace Galvira.MacBackingShared
{
    class ModelMandateTableSource : BaseModelTableSource, IContextMenuTableActions
    {
        #region Private Data

        MandatesView m_aMandatesView;
        /// <summary>
        /// Cached mandates; every row index used by this class refers to this array.
        /// </summary>
        Mandate[] m_vMandate;

        public ModelMandateTableSource(MandatesView aMandatesView) : base (aMandatesView)
        {
            m_aMandatesView = aMandatesView;
            // Fills the cache so the table can query rows immediately.
            ReloadCache();
        }

        #endregion

        #region Overrides

        public override void ReloadCache()
        {
            m_vMandate = m_aMandatesView.GetObjects();
        }
        
        public override string GetTableSortedColumnIdentifer ()
        {
            return m_aMandatesView.SortColumn;
        }

        public override ModelObject GetObject(int nRow)
        {
            return m_vMandate [nRow];
        }

        public override ModelObject [] GetAllObjects()
        {
            return m_vMandate;
        }

        public override object GetValue(ModelTableView tableView, string sColumnIdentifier, int fRow)
        {
            // fRow must be within the cached array.
            var aMandate = m_vMandate [fRow];
            if (TableCellHelpers.IsIcon (sColumnIdentifier)) {
                return TableCellHelpers.GetIcon (sColumnIdentifier, aMandate);
            }

            // A null UserCategory is shown as empty button text.
            if (sColumnIdentifier == "Category") {
                var sCategory = string.Empty;
                if (aMandate.UserCategory != null) {
                    sCategory = aMandate.UserCategory;
                }

                // A new button and click handler are created on every GetValue call. The handler
                // captures this row index and this mandate, so a click acts on the row as it was
                // when the cell was built.
                var aCategoryButton = TableCellHelpers.GetTableCategoryButton (sCategory);
                aCategoryButton.Clicked += delegate {
                    // Selecting the row first makes the table's selection match the single mandate
                    // passed to SelectCategory.
                    tableView.SelectRow(fRow, false);
                    SelectCategory(aCategoryButton, new ModelObjectList (){aMandate});
                };

                return aCategoryButton;
            }
            else if (sColumnIdentifier == "CategoryIcon") {

                // The icon name and tooltip come from the mandate's user category, and activating
                // the button performs the same select-then-pick steps as the text button.
                var sImageName = aMandate.GetUserCategoryIconName ();
                var aCatgoryIconButton = TableCellHelpers.GetCategoryIconButton (sImageName, aMandate.GetUserCategoryToolTip ());
                aCatgoryIconButton.Activated += delegate {
                    tableView.SelectRow(fRow, false);
                    SelectCategory(aCatgoryIconButton, new ModelObjectList (){aMandate});
                };
                return aCatgoryIconButton;
            }
            
            // Any other column uses the mandate's own table value.
            return aMandate.GetTableValue (sColumnIdentifier);
        }
        

        public override int GetRowCount ()
        {
            return m_vMandate.Length;
        }


        public override string GetStatusValueColumnTag ()
        {
            return null;
        }

        #endregion

        #region IContextMenuTableActions

        /// <summary>
        /// Double-click and space open the mandate in Edit mode; a null selection
        /// opens nothing.
        /// </summary>
        public override void DoubleClick (ModelTableView sortableTableView)
        {
            var aSelectedMandate = sortableTableView.GetFirstSelectedObject () as Mandate;
            _ShowMandate(FormMode.Edit, aSelectedMandate);
        }

        public override void SpaceBarPressed(ModelTableView aTable)
        {
            var aSelectedMandate = aTable.GetFirstSelectedObject() as Mandate;
            _ShowMandate(FormMode.Edit, aSelectedMandate);
        }

        void _ShowMandate(FormMode nMode, Mandate aMandate)
        {
            if (aMandate != null) {
                Payments.ShowMandate(aMandate, nMode);
            }
        }

        #endregion
    }

}
