using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
  /// <summary>
  /// Factory class function for generating context menus.
  /// </summary>
  public static class ContextMenuFactory
  {
    /// <summary>
    /// Create the context menu for a specified model view
    /// </summary>
    /// <param name="nViewID">Model view to create menu for.</param>
    /// <param name="aMainWindow">MainWindow sends commands to submenu items.</param>
    /// <param name="aTableActions">Column setting commands.</param>
    /// <returns></returns>
    public static ContextMenu CreateModelContextMenu(ViewID nViewID, IMainWindow aMainWindow, IContextMenuTableActions aTableActions)
    {
      // Remains null for view IDs without a case, and the method then returns null.
      ContextMenu vContextMenu = null;

      // create context menu for a specific model data presentation view
      switch (nViewID)
      {
        case ViewID.ViewHome:
          vContextMenu = new ContextMenuHome(aMainWindow);
          break;
        case ViewID.ViewAcctStmt:
          vContextMenu = new ContextMenuAcctStmt(aMainWindow);
          break;
        case ViewID.ViewAcctPaymts:
          vContextMenu = new ContextMenuAcctPaymts(aMainWindow);
          break;
        case ViewID.ViewAcctStos:
          vContextMenu = new ContextMenuAcctStos(aMainWindow);
          break;
        case ViewID.ViewAcctPayChecks:
          vContextMenu = new ContextMenuAcctPayChecks(aMainWindow);
          break;
        case ViewID.ViewAcctPortf:
          vContextMenu = new ContextMenuAcctPortf(aMainWindow);
          break;
        case ViewID.ViewAcctPortfPos:
          vContextMenu = new ContextMenuAcctPortfTxns(aMainWindow);
          break;
        case ViewID.ViewAcctAssets:
          vContextMenu = new ContextMenuAcctAssets(aMainWindow);
          break;
        case ViewID.ViewAcctFiles:
          vContextMenu = new ContextMenuAcctFiles(aMainWindow);
          break;
        case ViewID.ViewAccts:
          vContextMenu = new ContextMenuAccts(aMainWindow);
          break;
        case ViewID.ViewCategories:
          vContextMenu = new ContextMenuCategories(aMainWindow);
          break;
        case ViewID.ViewCategoryTotals:
          vContextMenu = new ContextMenuCategoryTotals(aMainWindow);
          break;
        case ViewID.ViewPayees:
          vContextMenu = new ContextMenuPayees(aMainWindow);
          break;
        case ViewID.ViewPayers:
          vContextMenu = new ContextMenuPayers(aMainWindow);
          break;
        case ViewID.ViewMandates:
          vContextMenu = new ContextMenuMandates(aMainWindow);
          break;
        case ViewID.ViewExchangeRates:
          vContextMenu = new ContextMenuExchangeRates(aMainWindow);
          break;
        case ViewID.ViewInvoices:
          vContextMenu = new ContextMenuInvoices(aMainWindow);
          break;
        case ViewID.ViewSearch:
          vContextMenu = new ContextMenuSearchResult(aMainWindow);
          break;
        case ViewID.ViewOutbox:
          vContextMenu = new ContextMenuOutbox(aMainWindow);
          break;
        case ViewID.ViewContacts:
          vContextMenu = new ContextMenuContacts(aMainWindow);
          break;
      }

      // add table column show/hide setting menu items
      if (nViewID != ViewID.ViewHome && aTableActions != null && vContextMenu != null)
      {
        // Category totals get no CSV export item, but they still get the column and sorting items.
        if (nViewID != ViewID.ViewCategoryTotals) // not permitted
        {
          vContextMenu.AddDivider();
          vContextMenu.AddMenuItem(new ContextMenuItemTableExportCSV(aMainWindow, aTableActions));
        }
        vContextMenu.AddDivider();
        vContextMenu.AddMenuItem(new ContextMenuItemTableChooseColumns(aMainWindow, aTableActions));
        vContextMenu.AddMenuItem(new ContextMenuItemTableResetColumns(aMainWindow, aTableActions));
        vContextMenu.AddMenuItem(new ContextMenuItemTableResetSorting(aMainWindow, aTableActions));
      }

      // assign individual context menu item access keys by summing up all item captions
      if (vContextMenu != null)
      {
        // Access keys are assigned last, so items added for table actions are included when keys
        // are reset.
        vContextMenu.AssignCaptionAccessKeys(true); // reset existing access keys
      }

      return vContextMenu;
    }
  }

}
