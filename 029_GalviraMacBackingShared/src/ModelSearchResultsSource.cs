/*
 * Serves payment search results from a SearchView to a model table. The constructor reads the
 * view's objects straight into the cached array, and ReloadCache repeats that read; row lookups,
 * counts and cell values all index that array. GetValue turns Category and CategoryIcon columns
 * into buttons that select the row and open the category picker, sends icon columns to a helper,
 * and otherwise returns the payment's table value. No column defaults to ascending sort, and
 * double-click or space shows the first selected payment.
 */
using AppKit;
using Foundation;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.FinModel.Xml;

namespace Galvira.MacBackingShared
{
    internal class ModelSearchResultsSource : BaseModelTableSource, IContextMenuTableActions
    {
        private Paymt[] m_vSearchResult;
        private SearchView m_aSearchView;

        public ModelSearchResultsSource(SearchView aSearchView)
            : base(aSearchView)
        {
            m_aSearchView = aSearchView;
            // Performs the same read as ReloadCache, inline, so the table has rows before its
            // first query.
            m_vSearchResult = aSearchView.GetObjects();
        }

        public override int RowHeightInTextLines()
        {
            return 2;
        }

        public override void ReloadCache()
        {
            m_vSearchResult = m_aSearchView.GetObjects();
        }

        public override bool CanUserResizeColumn(string sColumnIdentifier)
        {
            return sColumnIdentifier != "Icon";
        }

        public override bool IsColumnDefaultAscending(string sColumnIdentifier)
        {
            // Returns false for every identifier, so no column starts out sorted ascending.
            return false;
        }

        public override object GetValue(ModelTableView tableView, string sIdentifer, int fRow)
        {
            Paymt aPaymt = m_vSearchResult[fRow];
            if (sIdentifer == "Category")
            {
                // The raw category value is cast to string and formatted for the grid label.
                string sCategory = Categories.FormatCategoryForGrid((string)aPaymt.GetTableValue(sIdentifer));
                CategoryTableCellControl aButton = TableCellHelpers.GetTableCategoryButton(sCategory);
                aButton.Clicked += (sender, e) =>
                {
                    tableView.SelectRow(fRow, false);
                    SelectCategory(aButton, new ModelObjectList { aPaymt });
                };
                return aButton;

            }
            else if(TableCellHelpers.IsIcon(sIdentifer) == true)
            {
                // The icon test runs before the CategoryIcon branch here, so the helper's answer
                // for that identifier decides which path it takes.
                return TableCellHelpers.GetIcon(sIdentifer, aPaymt);
            }
            else if (sIdentifer == "CategoryIcon")
            {
                string sUserCategoryIconName = aPaymt.GetUserCategoryIconName();
                NSButton aCatgoryIconButton = TableCellHelpers.GetCategoryIconButton(sUserCategoryIconName, aPaymt.GetUserCategoryToolTip());
                aCatgoryIconButton.Activated += (sender, e) =>
                {
                    // Selection goes through the base class's Table property, not the tableView
                    // argument used in the Category branch.
                    Table.SelectRow(fRow, false);
                    SelectCategory(aCatgoryIconButton, new ModelObjectList { aPaymt });
                };
                return aCatgoryIconButton;
            }

            // Every column not handled above gets the payment's raw table value.
            return aPaymt.GetTableValue(sIdentifer);
        }

        public override ModelObject GetObject(int nRow)
        {
            return m_vSearchResult[nRow];
        }
        
        public override ModelObject[] GetAllObjects()
        {
            return m_vSearchResult;
        }

        public override int GetRowCount()
        {
            return m_vSearchResult.Length;
        }

        public override string GetStatusValueColumnTag()
        {
            return "Value";
        }

        public override void DoubleClick(ModelTableView sortableTableView)
        {
            ShowFormForSelectedRow(sortableTableView);
        }

        public override void SpaceBarPressed(ModelTableView aTable)
        {
            ShowFormForSelectedRow(aTable);
        }

        void ShowFormForSelectedRow(ModelTableView aTable)
        {
            // The as-cast yields null when the first selected object is not a Paymt; that null is
            // passed to ShowPaymt unchanged.
            Paymt aPaymt = aTable.GetFirstSelectedObject() as Paymt;
            Payments.ShowPaymt(aPaymt);
        }
    }
}
