/*
 * Declares the contract for a view that shows a list of model objects, plus the three-state enum
 * for its filter panel. Callers read counts, status and badge values, get commands bound to a form
 * host, and drive filtering, quick search and sorting. They also build printable reports, save or
 * restore session state, and subscribe to events that announce changes.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingForms;
using Galvira.Printing;

namespace Galvira.BankingViews {

    /// <summary>
    /// None is zero, so a default value of this enum is None, not Closed.
    /// </summary>
    public enum ModelObjectFilterPanelState {
        None = 0,
        Closed = 1,
        Open = 2
    }

    public interface IModelObjectView {
        /// <summary>
        /// Both events carry plain EventArgs, so listeners must read the view's properties to learn
        /// what changed.
        /// </summary>
        event EventHandler<EventArgs> Changed;
        event EventHandler<EventArgs> ScrollToNewest;

        #region IModelObjectView Properties

        Model Model { get; }
        ViewID ViewID { get; }
        int Count { get; }
        string EmptyText { get; }
        string FilterText { get; }
        string StatusLabel { get; }
        decimal StatusValue { get; }
        string StatusCurrency { get; }
        string StatusValueDisplayString { get; }
        string BadgeText { get; }
        int UnreadCount { get; }

        #endregion



        #region IModelObjectView Action Methods

        CommandInfo GetNewButton (IBankingFormHost aFormHost);
        Command GetSendReceiveCommand (IBankingFormHost aFormHost);
        void SendReceive (IBankingFormHost aFormHost);

        Command GetFilterCommand (IFormHost aFormHost);
        ModelObjectFilterPanelState FilterPanelState { get; }
        object FilterPanelObject { get; }
        bool FilterCollapsed { get; set; }
        FormPanel CreateFilterPanel ();
        void ClearFilter ();

        Command GetCheckAllCommand (IBankingFormHost aFormHost);
        Command GetExpandAllCommand (IBankingFormHost aFormHost);
        void CheckAll (IBankingFormHost aFormHost);



        #endregion



        #region Search and Sort

        string QuickSearchText { get; }
        void QuickSearch (string sQuickSearchText, bool fImmediately);
        TableLayout TableLayout { get; }
        string SortColumn { get; }
        TableSortOrder SortOrder { get; }
        /// <summary>
        /// Column and order are set in one call but read back through two properties.
        /// </summary>
        void SetSortOrder (string sSortColumn, TableSortOrder nSortOrder);
        TableScrollPosition DefaultScrollPosition { get; }

        #endregion



        #region Printing and State

        ReportDocument CreateReport (int [] vnObjectIndices);

        ReportDocument CreateReportForObjectList (ModelObjectList aObjectList);

        void SaveSessionState ();
        void LoadSessionState ();

        #endregion
    }

}
