/*
 * Maps a view identifier to its model context menu and appends the shared table commands to it.
 * Each listed view gets its own menu class, built with the main window as owner. A view not in the
 * switch yields null, which callers must handle. Table items are added only when table actions are
 * supplied and the view is not Home, and the category totals view skips CSV export. Access keys
 * are assigned last so they cover every item, including the appended ones.
 */
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    public static class ContextMenuFactory
    {
        public static ContextMenu CreateModelContextMenu(
            ViewID nViewID, IMainWindow aMainWindow,
            IContextMenuTableActions aTableActions)
        {
            ContextMenu aMenu = null;

            switch (nViewID)
            {
                case ViewID.Home:
                    aMenu = new ContextMenuHome(aMainWindow);
                    break;
                case ViewID.AcctStmt:
                    aMenu = new ContextMenuAcctStmt(aMainWindow);
                    break;
                case ViewID.AcctPaymts:
                    aMenu = new ContextMenuAcctPaymts(aMainWindow);
                    break;
                case ViewID.AcctStos:
                    aMenu = new ContextMenuAcctStos(aMainWindow);
                    break;
                case ViewID.AcctPayChecks:
                    aMenu = new ContextMenuAcctPayChecks(aMainWindow);
                    break;
                case ViewID.AcctPortf:
                    aMenu = new ContextMenuAcctPortf(aMainWindow);
                    break;
                case ViewID.AcctAssets:
                    aMenu = new ContextMenuAcctAssets(aMainWindow);
                    break;
                case ViewID.AcctFiles:
                    aMenu = new ContextMenuAcctFiles(aMainWindow);
                    break;
                case ViewID.Accts:
                    aMenu = new ContextMenuAccts(aMainWindow);
                    break;
                case ViewID.Categories:
                    aMenu = new ContextMenuCategories(aMainWindow);
                    break;
                case ViewID.CategoryTotals:
                    aMenu = new ContextMenuCategoryTotals(aMainWindow);
                    break;
                case ViewID.Payees:
                    aMenu = new ContextMenuPayees(aMainWindow);
                    break;
                case ViewID.Payers:
                    aMenu = new ContextMenuPayers(aMainWindow);
                    break;
                case ViewID.SepaMandates:
                    aMenu = new ContextMenuMandates(aMainWindow);
                    break;
                case ViewID.ExchangeRates:
                    aMenu = new ContextMenuExchangeRates(aMainWindow);
                    break;
                case ViewID.Invoices:
                    aMenu = new ContextMenuInvoices(aMainWindow);
                    break;
                case ViewID.SearchResult:
                    aMenu = new ContextMenuSearchResult(aMainWindow);
                    break;
                case ViewID.Outbox:
                    aMenu = new ContextMenuOutbox(aMainWindow);
                    break;
                case ViewID.Contacts:
                    aMenu = new ContextMenuContacts(aMainWindow);
                    break;
            }

            // Home never gets table commands, and a null aTableActions or a null menu skips the
            // whole block. For example, Accts with actions gets export, column and sorting items,
            // while Home with actions gets none.
            if (nViewID != ViewID.Home &&
                aTableActions != null &&
                aMenu != null)
            {
                // CategoryTotals still receives the column and sorting items below; only the CSV
                // export and its divider are left out.
                if (nViewID != ViewID.CategoryTotals)
                {
                    aMenu.AddDivider();
                    aMenu.AddMenuItem(new ContextMenuItemTableExportCSV(
                        aMainWindow, aTableActions));
                }

                // This divider separates the column and sorting group from either the view's own
                // items or the export item.
                aMenu.AddDivider();
                aMenu.AddMenuItem(new ContextMenuItemTableChooseColumns(
                    aMainWindow, aTableActions));
                aMenu.AddMenuItem(new ContextMenuItemTableResetColumns(
                    aMainWindow, aTableActions));
                aMenu.AddMenuItem(new ContextMenuItemTableResetSorting(
                    aMainWindow, aTableActions));
            }

            // Runs after all items are in place so the captions added by the table block also get
            // access keys. The null-conditional lets an unmatched view return null without an
            // exception.
            aMenu?.AssignCaptionAccessKeys(true);

            return aMenu;
        }
    }
}
