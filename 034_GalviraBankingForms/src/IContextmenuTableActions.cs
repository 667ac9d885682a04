using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingViews;


namespace Galvira.BankingForms
{
    /// <summary>
    /// Context menu actions for table view in context menu:
    /// </summary>
    public interface IContextMenuTableActions
    {
        TableLayout TableLayout { get; }
        IModelObjectView TableView { get; }
        void ResetColumns();
        void ResetSorting();
        void ChooseColumns();
    }
}
