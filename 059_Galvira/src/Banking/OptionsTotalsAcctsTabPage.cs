/*
 * Lets the user pick which online, checking and savings accounts count in totals, where a checked
 * row means the account is included. OnFillIn rebuilds the list from the model each time the
 * dialog is shown and stores each account in its row's Tag. OnReadOut then writes each row's check
 * state back as the ExcludeFromTotals flag, inside a BeginUpdate and EndUpdate pair on the
 * accounts collection.
 */
using System;
using System.Windows.Forms;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Windows.Forms;

namespace Galvira.Banking
{
/// <summary>
/// Totals Accounts user interface.
/// </summary>
internal class OptionsTotalsAcctsTabPage : OptionsTabPage
{
    private MainForm m_aMainForm;
    private Model m_aModel;
    private ListView m_aAcctsListView;

    /// <summary>
    /// Constructor
    /// </summary>
    public OptionsTotalsAcctsTabPage(MainForm aMainForm, Model aModel)
    {
        m_aMainForm = aMainForm;
        m_aModel = aModel;

        m_aAcctsListView = new ListView();

        // Note - in derived constructor, you must call these.
        this.SuspendLayout();

        // Initalise
        this.Text = Txt.Get("OptionsTotalsAcctsTabPage_Tab");

        this.AddHeading(Txt.Get("OptionsTotalsAcctsTabPage_SubHeader"));
        this.AddBodyText(Txt.Get("OptionsTotalsAcctsTabPage_BodyText"));
        this.AddPadding();

        m_aAcctsListView.Font = Theme.ControlFont;
        m_aAcctsListView.ForeColor = Theme.ControlForeColor;
        m_aAcctsListView.HideSelection = true;
        m_aAcctsListView.MultiSelect = false;
        m_aAcctsListView.FullRowSelect = true;
        m_aAcctsListView.CheckBoxes = true;
        m_aAcctsListView.LabelEdit = false;
        m_aAcctsListView.View = View.Details;
        m_aAcctsListView.BorderStyle = BorderStyle.FixedSingle;
        m_aAcctsListView.Columns.Add(Txt.Get("OptionsTotalsAcctsTabPage_ColAcctName"));
        m_aAcctsListView.Columns.Add(Txt.Get("OptionsTotalsAcctsTabPage_ColIBAN"));
        // The list fills the blank area left below the heading and body text and is anchored on
        // all sides, so it resizes with the page.
        m_aAcctsListView.Bounds = this.BlankBounds;
        m_aAcctsListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        // Setting Parent is what places the list on the page.
        m_aAcctsListView.Parent = this;

        this.ResumeLayout(false);
    }

    /// <summary>
    /// Dialog is about to be displayed. Populate the controls.
    /// </summary>
    protected override void OnFillIn()
    {
        ListViewItem aItem;

        this.m_aAcctsListView.BeginUpdate();
        // Clearing first keeps rows from being duplicated when the page is filled in again.
        this.m_aAcctsListView.Items.Clear();

        foreach(Acct aAcct in m_aModel.Accts.GetAccts(AcctTypes.Online | AcctTypes.Checkings | AcctTypes.Savings, true, true, AcctFlags.None))
        {
            aItem = new ListViewItem();    
            aItem.Tag = aAcct;
            aItem.Text = aAcct.AcctName;
            // Checked is the inverse of the ExcludeFromTotals bit, and all other flag bits are
            // ignored here.
            aItem.Checked = (aAcct.Flags & AcctFlags.ExcludeFromTotals) == AcctFlags.None;  // UTP-267
            aItem.SubItems.Add(aAcct.IBAN);
            this.m_aAcctsListView.Items.Add(aItem);
        }

        this.m_aAcctsListView.EndUpdate();

        // Columns are sized to their contents only after all rows have been added.
        this.m_aAcctsListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
    }

    /// <summary>
    /// Dialog is about to be closed. Store control contents.
    /// </summary>
    protected override void OnReadOut()
    {
        m_aModel.Accts.BeginUpdate();

        foreach (ListViewItem aItem in m_aAcctsListView.Items)
        {
            // The Tag holds the account stored in OnFillIn.
            Acct aAcct = (Acct)aItem.Tag;

            if (aItem.Checked)
            {
                // Only the ExcludeFromTotals bit changes and all other bits are kept; for example,
                // flags of ExcludeFromTotals plus Online become just Online when the row is
                // checked.
                aAcct.Flags &= ~AcctFlags.ExcludeFromTotals;
            }
            else
            {
                aAcct.Flags |= AcctFlags.ExcludeFromTotals;
            }
        }
        m_aModel.Accts.EndUpdate();
    }
}
}
