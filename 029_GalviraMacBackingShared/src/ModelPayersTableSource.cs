/*
 * Supplies a payers table with its rows and cells from an array of Payer objects that ReloadCache
 * fetches from the PayersView. The row count and every row lookup read that one array, so they
 * agree only while the same cache is in place. Category and category-icon cells are newly built
 * buttons whose handlers select their row and open the category chooser for that single payer.
 * Other icon columns come from TableCellHelpers, and every remaining column falls back to the
 * payer's own table value. Double-click and the space bar both open the first selected payer in a
 * read-only payer form.
 */
using System;
using AppKit;
using Foundation;
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.Elements;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.SuperFinModalFiles;

namespace Galvira.MacBackingShared
{
    class ModelPayersTableSource : BaseModelTableSource, IContextMenuTableActions
    {
        PayersView m_aPayersView;
        /// <summary>
        /// Cached payers, filled by ReloadCache and indexed directly by row number in GetObject,
        /// GetValue and GetRowCount.
        /// </summary>
        Payer[]? m_vPayers;

        public ModelPayersTableSource (PayersView aPayersView) : base(aPayersView) 
        {
            m_aPayersView = aPayersView;
            // Fills the cache so the row count and row lookups have data from the start;
            // ReloadCache must run again before they reflect later changes to the view's payers.
            ReloadCache();
        }

        public override int RowHeightInTextLines()
        {
            // Each row is sized for two lines of text.
            return 2;
        }

        public override void ReloadCache()
        {
            m_vPayers = m_aPayersView.GetObjects();
        }

        public override ModelObject GetObject(int nRow)
        {
            // A row index outside the cached array throws IndexOutOfRangeException.
            return m_vPayers[nRow];
        }

        public override ModelObject?[] GetAllObjects()
        {
            return m_vPayers;
        }

        public override Object GetValue(ModelTableView tableView, string? sColumnIdentifier, int fRow)
        {
            Payer aPayer = m_vPayers[fRow];

            if (sColumnIdentifier == "Category")
            {
                // A payer with no user category gets a button showing an empty string.
                string sCategory = String.Empty;
                if (aPayer.UserCategory != null)
                {
                    sCategory = aPayer.UserCategory;
                }
                CategoryTableCellControl aButton = TableCellHelpers.GetTableCategoryButton(sCategory);
                // Each call builds a new button whose handler captures this row and payer;
                // selecting the row first keeps the table's selection on the payer whose category
                // is about to change.
                aButton.Clicked += delegate (object? sender, EventArgs e)
                {
                    tableView.SelectRow(fRow, false);

                    SelectCategory(aButton, new ModelObjectList { aPayer });
                };
                return aButton;
            }

            if (sColumnIdentifier == "CategoryIcon")
            {
                NSButton aCatgoryIconButton = TableCellHelpers.GetCategoryIconButton(aPayer.GetUserCategoryIconName(), aPayer.GetUserCategoryToolTip());
                aCatgoryIconButton.Activated += delegate (object? sender, EventArgs e)
                {
                    tableView.SelectRow(fRow, false);

                    SelectCategory(aCatgoryIconButton, new ModelObjectList { aPayer });
                };
                return aCatgoryIconButton;
            }

            if (TableCellHelpers.IsIcon(sColumnIdentifier))
            {
                return TableCellHelpers.GetIcon(sColumnIdentifier, aPayer);
            }

            // Any column not handled above asks the payer itself for its display value.
            return ((ModelObject)aPayer).GetTableValue(sColumnIdentifier);
        }

        public override int GetRowCount()
        {
            return m_vPayers.Length;
        }

        public override String? GetStatusValueColumnTag()
        {
            // Null: this table has no status value column.
            return null;
        }

        public void ShowPayer(Payer? aPayer)
        {
            // Nothing opens when no row is selected or the first selected object is not a Payer.
            if (aPayer == null)
            {
                return;
            }
            PayerPanel.ShowForm(Payments.FormHost, aPayer, FormMode.Read, null);
        }

        public override void DoubleClick(ModelTableView aTable)
        {
            // Double-click and the space bar share this path through ShowPayer.
            Payer? aPayer = aTable.GetFirstSelectedObject() as Payer;
            ShowPayer(aPayer);
        }

        public override void SpaceBarPressed(ModelTableView aTable)
        {
            Payer? aPayer = aTable.GetFirstSelectedObject() as Payer;
            ShowPayer(aPayer);
        }
    }
}
