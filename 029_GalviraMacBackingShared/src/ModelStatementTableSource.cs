/*
 * Drives the account statement table from an AcctStmtView. ReloadCache snapshots the view's
 * entries into a cached array, which is left empty when there is no view, and every row lookup,
 * count and cell reads that array. GetValue builds clickable cells: category picker buttons, a
 * flag button that opens a color-flag menu, a batch chevron, and a split marker whose tooltip is
 * set by hand. Other columns return helper icons or raw values. Space marks the selection read and
 * moves down one row, arrows expand or collapse batch masters, and PerformNumKey maps key codes to
 * flags.
 */
using AppKit;
using Foundation;
using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.FinModel.Xml;
using System;

namespace Galvira.MacBackingShared
{
    internal class ModelStatementTableSource : BaseModelTableSource, IContextMenuTableActions
    {
        AcctStmtView m_aAcctStmtView;
        /// <summary>
        /// Snapshot indexed by row number, both by GetValue and by the arrow handlers through
        /// Table.SelectedRow.
        /// </summary>
        AcctStmtEntry[] m_vAcctStmtEntrysCached;

        public ModelStatementTableSource(AcctStmtView aAcctStmtView)
            : base(aAcctStmtView)
        {
            m_aAcctStmtView = aAcctStmtView;

            ReloadCache();
        }

        public override int RowHeightInTextLines()
        {
            // Row height follows a view setting rather than the fixed two lines used by the other
            // sources.
            return ViewSettings.AcctStmtViewGridLines;
        }

        public override void ReloadCache()
        {
            // With no view, the cache becomes an empty array, so GetRowCount returns 0 instead of
            // throwing.
            if (m_aAcctStmtView == null)
            {
                m_vAcctStmtEntrysCached = new AcctStmtEntry[] {};
                return;
            }

            m_vAcctStmtEntrysCached = m_aAcctStmtView.GetObjects();
        }

        public override bool CanUserResizeColumn(string sColumnIdentifier)
        {
            // The three icon columns cannot be resized by the user; every other identifier,
            // including "Icon", can.
            return sColumnIdentifier != "FlagIcon" && 
                                sColumnIdentifier != "SplitIcon" &&
                                sColumnIdentifier != "CategoryIcon";
        }

        public override ModelObject GetObject(int nRow)
        {
            return m_vAcctStmtEntrysCached[nRow];
        }
        
        public override ModelObject[] GetAllObjects()
        {
            return m_vAcctStmtEntrysCached;
        }

        public override object GetValue(ModelTableView aTableView, string sColumnIdentifier, int fRow)
        {
            // Reads through GetObject, which indexes the same cached array.
            AcctStmtEntry aStmtEntry = (AcctStmtEntry)GetObject(fRow);
            // The icon test runs first here, so if the helper claims CategoryIcon, FlagIcon or
            // SplitIcon, the branches below are skipped for it.
            if (TableCellHelpers.IsIcon(sColumnIdentifier) == true)
            {
                return TableCellHelpers.GetIcon(sColumnIdentifier, aStmtEntry);
            }

            if (sColumnIdentifier == "CategoryIcon")
            {
                string sUserCategoryIconName = aStmtEntry.GetUserCategoryIconName();
                NSButton aCatgoryIconButton = TableCellHelpers.GetCategoryIconButton(sUserCategoryIconName, aStmtEntry.GetUserCategoryToolTip());
                aCatgoryIconButton.Activated += (sender, e) =>
                {
                    aTableView.SelectRow(fRow, false);
                    SelectCategory(aCatgoryIconButton, new ModelObjectList { aStmtEntry });
                };
                return aCatgoryIconButton;
            }
            else if (sColumnIdentifier == "FlagIcon")
            {
                NSImage aImage = FlagColor.GetFlag(aStmtEntry.Flag, false);
                NSButton aFlagIconButton = TableCellHelpers.GetImageButton(aImage, null);
                // Falls back to an empty tooltip when the converter returns null.
                aFlagIconButton.ToolTip = AcctStmtEntryFlagConverter.GetDescription(aStmtEntry.Model, aStmtEntry.Flag) ?? string.Empty;
                // A click opens the flag menu for this entry alone; unlike the category buttons,
                // it does not select the row first.
                aFlagIconButton.Activated += (e, o) =>
                {
                    ShowSelectColorFlagPopover(aFlagIconButton, aStmtEntry);
                };
                return aFlagIconButton;
            }
            else if (sColumnIdentifier == "Category")
            {
                string sCategory = Categories.FormatCategoryForGrid((string)aStmtEntry.GetTableValue(sColumnIdentifier));
                CategoryTableCellControl aButton = TableCellHelpers.GetTableCategoryButton(sCategory);
                // The tooltip shows the entry's UserCategory, while the label shows the
                // grid-formatted text.
                aButton.ToolTip = aStmtEntry.UserCategory; 
                aButton.Clicked += (sender, e) =>
                {
                    aTableView.SelectRow(fRow, false);
                    SelectCategory(aButton, new ModelObjectList { aStmtEntry });
                };
                return aButton;
                
            }
            else if (sColumnIdentifier == "Chevron")
            {
                // Keeps the enum's default when the table value is null; otherwise the value is
                // cast to ModelChevronType.
                ModelChevronType nChevronType = default(ModelChevronType);
                object oTableValue = aStmtEntry.GetTableValue(sColumnIdentifier);
                if (oTableValue != null)
                {
                    nChevronType = (ModelChevronType)oTableValue;
                }
                NSButton aChevronButton = TableCellHelpers.GetChevronButton(nChevronType);
                // The button's look comes from the table value, but whether it is returned depends
                // on the entry's ChevronType property not being None.
                if (aChevronButton != null && aStmtEntry.ChevronType != ModelChevronType.None)
                {
                    aChevronButton.Activated += (sender, e) =>
                    {
                        // No IsBatchMaster test here: any entry that got a chevron toggles its
                        // expansion, selecting its row first when needed.
                        if (aStmtEntry != null)
                        {
                            if (aStmtEntry.IsBatchExpanded)
                            {
                                if (aTableView.SelectedRow != fRow)
                                {
                                    aTableView.SelectRow(fRow, false);
                                }
                                aStmtEntry.Expand(false);
                                return;
                            }
                            else
                            {
                                if (aTableView.SelectedRow != fRow)
                                {
                                    aTableView.SelectRow(fRow, false);
                                }
                                aStmtEntry.Expand(true);
                            }
                        }
                    };
                    return aChevronButton;
                }

            }
            else if (sColumnIdentifier == "SplitIcon")
            {
                // Entries that are not part of a split get no cell content at all.
                if (aStmtEntry.Split == AcctStmtEntrySplit.None)
                {
                    return null;
                }

                // The view supplies rendering flags for this entry's place among its split
                // siblings, and the dash view is drawn from them.
                AcctStmtEntrySplit nSplitSiblingAltRendering = (m_aAcctStmtView.GetSplitRenderingFlags(aStmtEntry));
                NSView aSplitControl = TableCellHelpers.GetSplitDashView(aStmtEntry, nSplitSiblingAltRendering); 
                // we need to bind tooltip manually
                object oTableValue = aStmtEntry.GetTableValue(sColumnIdentifier);
                // FindColumn's result is used without a null check, so the SplitIcon column must
                // exist in the table layout.
                TableColumnInfo aTableColumnInfo = this.TableView.TableLayout.FindColumn(sColumnIdentifier).ColumnInfo;
                // The tooltip is formatted with the column's info when the entry has a value; a
                // null value leaves the tooltip empty.
                string tooltip = oTableValue != null ? aStmtEntry.FormatTableValue(aTableColumnInfo, oTableValue) : null; 
                aSplitControl.ToolTip = tooltip ?? string.Empty;
                
                return aSplitControl;
            }

            return aStmtEntry.GetTableValue(sColumnIdentifier);
        }

        public override int GetRowCount()
        {
            return m_vAcctStmtEntrysCached.Length;
        }

        public override string GetStatusValueColumnTag()
        {
            return "Value";
        }

        public override void DoubleClick(ModelTableView aTableView)
        {
            // The as-cast gives null when the first selected object is not a Paymt, and ShowPaymt
            // receives that null.
            Paymt aPaymt = aTableView.GetFirstSelectedObject() as Paymt;
            Payments.ShowPaymt(aPaymt);
        }

        public override void SpaceBarPressed(ModelTableView aTable)
        {
            // Every selected entry is marked read first; then, with exactly one row selected,
            // selection moves down a row.
            _SelectedItemsMarkAsRead(aTable);
            if (aTable.SelectedRowCount == 1)
            {
                nint nSelectedRow = aTable.SelectedRow;
                // Advances only when not on the last row: with 10 rows, a selection at row 8 moves
                // to 9, and a selection at 9 stays put.
                if (nSelectedRow >= 0 && nSelectedRow < (aTable.RowCount - 1))
                {
                    aTable.SelectRow(nSelectedRow + 1, false);
                }
            }
        }

        public override bool LeftArrowPressed()
        {
            if (Table.SelectedRowCount == 1)
            {
                // Table.SelectedRow indexes the cache directly, so the cache must match the rows
                // shown.
                AcctStmtEntry aStmtEntry = m_vAcctStmtEntrysCached[Table.SelectedRow];
                if (aStmtEntry != null && aStmtEntry.IsBatchMaster && aStmtEntry.IsBatchExpanded)
                {
                    aStmtEntry.Expand(false);
                    return true;
                }
            }

            return base.LeftArrowPressed();
        }

        public override bool RightArrowPressed()
        {
            if (Table.SelectedRowCount == 1)
            {
                AcctStmtEntry aStmtEntry = m_vAcctStmtEntrysCached[Table.SelectedRow];
                if (aStmtEntry != null && aStmtEntry.IsBatchMaster && !aStmtEntry.IsBatchExpanded)
                {
                    aStmtEntry.Expand(true);
                    return true;
                }
            }

            return base.RightArrowPressed();
        }

        private void _SelectedItemsMarkAsRead(ModelTableView aTable)
        {
            // With nothing selected there is nothing to mark.
            if (aTable.SelectedRowCount < 1)
            {
                return;
            }

            var vSelection = aTable.GetSelectedModelObjects();
            _MarkAsRead(vSelection);
        }

        private void _SetFlagEntry(AcctStmtEntry aStmtEntry, AcctStmtEntryFlag nFlag)
        {
            // Flag and read status change inside one update bracket, so choosing a flag from the
            // menu also marks the entry read.
            aStmtEntry.BeginUpdate();
            aStmtEntry.Flag = nFlag;
            aStmtEntry.ReadStatus = true;
            aStmtEntry.EndUpdate();
        }

        internal override bool PerformNumKey(ushort keyCode)
        {
            // -1 is the "no mapping" sentinel: an unlisted key code keeps it and the method
            // returns false, reporting the key unhandled.
            AcctStmtEntryFlag nFlag = unchecked ((AcctStmtEntryFlag)(-1));
            switch (keyCode)
            {
            case 18: nFlag = AcctStmtEntryFlag.YellowFlag; break;
            case 19: nFlag = AcctStmtEntryFlag.GreenFlag; break;
            case 20: nFlag = AcctStmtEntryFlag.RedFlag; break;
            case 21: nFlag = AcctStmtEntryFlag.OrangeFlag; break;
            case 23: nFlag = AcctStmtEntryFlag.BlueFlag; break;
            case 22: nFlag = AcctStmtEntryFlag.PurpleFlag; break;
            case 26: nFlag = AcctStmtEntryFlag.GrayFlag; break;
            case 29: nFlag = AcctStmtEntryFlag.None; break;
            }
            if ((int)nFlag == -1)
            {
                return false;
            }

            // Each selected object is cast to AcctStmtEntry, so the cast throws for any other
            // type, and only Flag is set, without the update bracket or read marking used by the
            // menu path.
            Table.GetSelectedModelObjects().ForEach(delegate (ModelObject aModelObject)
                {
                    ((AcctStmtEntry)aModelObject).Flag = nFlag;
                }
            );

            return true;
        }

        private void _MarkAsRead(ModelObjectList vSelection)
        {
            // Two passes: every entry enters BeginUpdate and gets ReadStatus set before any
            // EndUpdate is called, and the typed foreach casts each element to AcctStmtEntry.
            foreach (AcctStmtEntry aStmtEntry in vSelection)
            {
                aStmtEntry.BeginUpdate();
                aStmtEntry.ReadStatus = true;
            }

            foreach (AcctStmtEntry aStmtEntry in vSelection)
            {
                aStmtEntry.EndUpdate();
            }
        }

        private void ShowSelectColorFlagPopover(NSButton aFlagIconButton, AcctStmtEntry aStmtEntry)
        {
            // A fresh menu is built on each click and primed with just this entry as its
            // selection.
            var aColorFlagMenu = new ColorFlagMenu();
            var vSelection = new ModelObjectList() {aStmtEntry};
            aColorFlagMenu.RefreshSelection(vSelection);
            aColorFlagMenu.FlagChanged += delegate(object obj, AcctStmtEntryFlag nFlag)
                    {
                        // The chosen flag goes through _SetFlagEntry, which also marks the entry
                        // read.
                        _SetFlagEntry(aStmtEntry, nFlag);
                    };
            // The menu pops up at the button's frame origin with the button passed as its view.
            var location = aFlagIconButton.Frame.Location;
            aColorFlagMenu.PopUpMenu(null, location, aFlagIconButton);

        }
    }
}
