/*
 * Builds a Payments drop-down menu whose commands act on the one payment template selected in a
 * view grid. The constructor creates the items once, with localized or order-type texts and
 * payment icons, and splits them into three groups with separators. Each time the drop-down opens,
 * the grid selection is read and cached, and items are enabled according to that selection and to
 * which kinds of accounts the model holds. The click handlers then pass the cached selection to
 * the matching Payments method, so they rely on the opening handler having run first.
 */
using System;

using System.Windows.Forms;

using Galvira.SuperWallet;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingForms;


namespace Galvira.Banking
{
    //========================================================================================

    class PaymentsMenu
    {
        /// <summary>
        /// Supplies the Model checked when the menu opens and receives every command the items
        /// trigger.
        /// </summary>
        private Payments                m_aPayments;
        /// <summary>
        /// Queried for its single selection each time the drop-down opens.
        /// </summary>
        private ViewGridBase            m_aViewGrid;
        /// <summary>
        /// Cached selection shared by all click handlers. It is null when the grid has no single
        /// IPaymtTemplate selected, and then every item is disabled.
        /// </summary>
        private IPaymtTemplate          m_aSelectedPayment;
        private ToolStripMenuItem       m_aPayeeMenuItem;
        private ToolStripMenuItem       m_aPaymentsMenuItem;
        /// <summary>
        /// Its caption can be rewritten on each opening, so the text set in the constructor is only
        /// the starting one.
        /// </summary>
        private ToolStripMenuItem       m_aStmtEntryMenuItem;
        private ToolStripMenuItem       m_aPaymtExpenseMenuItem;
        private ToolStripMenuItem       m_aPaymtIncomeMenuItem;
        private ToolStripMenuItem       m_aStoExpenseMenuItem;
        private ToolStripMenuItem       m_aStoIncomeMenuItem;
        private ToolStripMenuItem       m_aRemittMenuItem;
        private ToolStripMenuItem       m_aSetupStandingOrderMenuItem;
        private ToolStripMenuItem       m_aDirDebMenuItem;
        private ToolStripMenuItem       m_aSetupStandingDirDebMenuItem;
        private ToolStripMenuItem       m_aIntRemittMenuItem;

        /// <summary>
        /// The main form is used only to fetch item images and is not kept. The Payments object and
        /// the grid are stored for the opening and click handlers. Item order in the menu follows
        /// the order of the Add calls.
        /// </summary>
        public PaymentsMenu(MainForm aMainForm, Payments aPayments, ViewGridBase aViewGrid)
        {
            m_aPayments = aPayments;
            m_aViewGrid = aViewGrid;
            //
            m_aPaymentsMenuItem = new ToolStripMenuItem();
            m_aPaymentsMenuItem.Text = Txt.Get("PaymentsMenu_PaymentsMenuItem");
            // Enabling is recomputed on every opening rather than once, so a changed selection or
            // account list shows up the next time the menu is shown.
            m_aPaymentsMenuItem.DropDownOpening += PaymentsMenuItem_DropDownOpening;
            //
            m_aPayeeMenuItem = new ToolStripMenuItem();
            m_aPayeeMenuItem.Text = Txt.Get("PaymentsMenu_PayeeMenuItem");
            m_aPayeeMenuItem.Click += PayeeMenuItem_Click;
            m_aPaymentsMenuItem.DropDownItems.Add(m_aPayeeMenuItem);
            //
            m_aStmtEntryMenuItem = new ToolStripMenuItem();
            m_aStmtEntryMenuItem.Text = Txt.Get("PaymentsMenu_StmtEntryMenuItem");
            m_aStmtEntryMenuItem.Click += StmtEntryMenuItem_Click;
            m_aPaymentsMenuItem.DropDownItems.Add(m_aStmtEntryMenuItem);
            //
            m_aPaymentsMenuItem.DropDownItems.Add(new ToolStripSeparator());
            //
            m_aPaymtExpenseMenuItem = new ToolStripMenuItem();
            m_aPaymtExpenseMenuItem.Text = Txt.Get("PaymentsMenu_PaymtExpenseMenuItem");
            m_aPaymtExpenseMenuItem.Click += PaymtExpenseMenuItem_Click;
            m_aPaymentsMenuItem.DropDownItems.Add(m_aPaymtExpenseMenuItem);
            //
            m_aPaymtIncomeMenuItem = new ToolStripMenuItem();
            m_aPaymtIncomeMenuItem.Text = Txt.Get("PaymentsMenu_PaymtIncomeMenuItem");
            m_aPaymtIncomeMenuItem.Click += PaymtIncomeMenuItem_Click;
            m_aPaymentsMenuItem.DropDownItems.Add(m_aPaymtIncomeMenuItem);
            //
            m_aStoExpenseMenuItem = new ToolStripMenuItem();
            m_aStoExpenseMenuItem.Text = Txt.Get("PaymentsMenu_StoExpenseMenuItem");
            m_aStoExpenseMenuItem.Click += StoExpenseMenuItem_Click;
            m_aPaymentsMenuItem.DropDownItems.Add(m_aStoExpenseMenuItem);
            //
            m_aStoIncomeMenuItem = new ToolStripMenuItem();
            m_aStoIncomeMenuItem.Text = Txt.Get("PaymentsMenu_StoIncomeMenuItem");
            m_aStoIncomeMenuItem.Click += StoIncomeMenuItem_Click;
            m_aPaymentsMenuItem.DropDownItems.Add(m_aStoIncomeMenuItem);
            //
            m_aPaymentsMenuItem.DropDownItems.Add(new ToolStripSeparator());
            //
            m_aRemittMenuItem = new ToolStripMenuItem();
            // The five online order items take their captions from OutboxOrderTypeConverter for
            // the matching order type instead of from a resource key.
            m_aRemittMenuItem.Text = OutboxOrderTypeConverter.GetOrderTypeText(OutboxOrderType.SepaRemitt);
            m_aRemittMenuItem.Image = aMainForm.GetPaymtImage(PaymtIcon.Remitt);
            m_aRemittMenuItem.Click += RemittMenuItem_Click;
            m_aPaymentsMenuItem.DropDownItems.Add(m_aRemittMenuItem);
            //
            m_aSetupStandingOrderMenuItem = new ToolStripMenuItem();
            m_aSetupStandingOrderMenuItem.Text = OutboxOrderTypeConverter.GetOrderTypeText(OutboxOrderType.StandingOrderSetup);
            m_aSetupStandingOrderMenuItem.Image = aMainForm.GetPaymtImage(PaymtIcon.StandingOrder);
            m_aSetupStandingOrderMenuItem.Click += SetupStandingOrderMenuItem_Click;
            m_aPaymentsMenuItem.DropDownItems.Add(m_aSetupStandingOrderMenuItem);
            //
            m_aDirDebMenuItem = new ToolStripMenuItem();
            m_aDirDebMenuItem.Text = OutboxOrderTypeConverter.GetOrderTypeText(OutboxOrderType.SepaDirDebOneOff);
            m_aDirDebMenuItem.Image = aMainForm.GetPaymtImage(PaymtIcon.DirDeb);
            m_aDirDebMenuItem.Click += DirDebMenuItem_Click;
            m_aPaymentsMenuItem.DropDownItems.Add(m_aDirDebMenuItem);
            //
            m_aSetupStandingDirDebMenuItem = new ToolStripMenuItem();
            m_aSetupStandingDirDebMenuItem.Text = OutboxOrderTypeConverter.GetOrderTypeText(OutboxOrderType.SepaDirDebSetup);
            m_aSetupStandingDirDebMenuItem.Image = aMainForm.GetPaymtImage(PaymtIcon.StandingDirDeb);
            m_aSetupStandingDirDebMenuItem.Click += SetupStandingDirDebMenuItem_Click;
            m_aPaymentsMenuItem.DropDownItems.Add(m_aSetupStandingDirDebMenuItem);
            //
            m_aIntRemittMenuItem = new ToolStripMenuItem();
            m_aIntRemittMenuItem.Text = OutboxOrderTypeConverter.GetOrderTypeText(OutboxOrderType.IntRemitt);
            m_aIntRemittMenuItem.Image = aMainForm.GetPaymtImage(PaymtIcon.IntRemitt);
            m_aIntRemittMenuItem.Click += IntRemittMenuItem_Click;
            m_aPaymentsMenuItem.DropDownItems.Add(m_aIntRemittMenuItem);
        }

        //-------------------------------------------------------------------------

        public ToolStripMenuItem            PaymentsMenuItem                { get { return m_aPaymentsMenuItem;                 } }

        /// <summary>
        /// Reads the selection, adjusts one caption, then sets every item's Enabled flag. The
        /// selection it stores is what the click handlers later act on.
        /// </summary>
        private void PaymentsMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            Model aModel = m_aPayments.Model;
            // The as cast turns a selected row that is not an IPaymtTemplate into null, the same
            // as no selection.
            m_aSelectedPayment = m_aViewGrid.GridGetSingleSelection() as IPaymtTemplate;
            bool haveSelectedPayment = (m_aSelectedPayment != null) ? true : false;
            if (haveSelectedPayment)
            {
                // Uses the counter-entry caption when the payment's account is online. A payment
                // with no account gets the plain caption. With no selection the caption keeps
                // whatever it was last set to, since the item is disabled anyway.
                m_aStmtEntryMenuItem.Text = (m_aSelectedPayment.Acct != null && m_aSelectedPayment.Acct.IsOnlineAccount)
                                            ? Txt.Get("PaymentsMenu_CounterStmtEntryMenuItem")
                                            : Txt.Get("PaymentsMenu_StmtEntryMenuItem");
            }
            m_aPayeeMenuItem.Enabled                = haveSelectedPayment;
            // Statement entries need an offline account of any user purpose. The four account
            // payment and standing order items below need at least one account of any
            // payment-order type, online or not.
            m_aStmtEntryMenuItem.Enabled            = haveSelectedPayment && aModel.HaveOfflineAccts(AcctTypes.AnyUserPurpose);
            m_aPaymtExpenseMenuItem.Enabled         = haveSelectedPayment && aModel.HaveAccts(AcctTypes.AnyPaymtOrder);
            m_aPaymtIncomeMenuItem.Enabled          = haveSelectedPayment && aModel.HaveAccts(AcctTypes.AnyPaymtOrder);
            m_aStoExpenseMenuItem.Enabled           = haveSelectedPayment && aModel.HaveAccts(AcctTypes.AnyPaymtOrder);
            m_aStoIncomeMenuItem.Enabled            = haveSelectedPayment && aModel.HaveAccts(AcctTypes.AnyPaymtOrder);
            // Online orders need an online account. Remittance, direct debit and international
            // remittance check the SEPA remittance account types, while the two standing setups
            // check any payment-order type. Example: with a selection and only an online account
            // that matches AnyPaymtOrder but not SepaRemittAccts, the two setup items are enabled
            // and the other three are not.
            bool haveOnlinePmtAcct_Payment          = haveSelectedPayment && aModel.HaveOnlineAccts(AcctTypes.SepaRemittAccts);
            bool haveOnlinePmtAcct_Standing         = haveSelectedPayment && aModel.HaveOnlineAccts(AcctTypes.AnyPaymtOrder);
            m_aRemittMenuItem.Enabled               = haveOnlinePmtAcct_Payment;
            m_aSetupStandingOrderMenuItem.Enabled   = haveOnlinePmtAcct_Standing;
            m_aDirDebMenuItem.Enabled               = haveOnlinePmtAcct_Payment;
            m_aSetupStandingDirDebMenuItem.Enabled  = haveOnlinePmtAcct_Standing;
            m_aIntRemittMenuItem.Enabled            = haveOnlinePmtAcct_Payment;
        }

        /// <summary>
        /// Wraps the selected template in a new Payee marked as directly entered and opens it for
        /// editing.
        /// </summary>
        private void PayeeMenuItem_Click            (object sender, EventArgs e)    { Payee aPayee = new Payee(m_aSelectedPayment,PayeeTypes.DirectEntered); m_aPayments.ShowPayee(aPayee, FormMode.Edit); }
        private void StmtEntryMenuItem_Click         (object sender, EventArgs e)    { m_aPayments.NewStmtEntry(m_aSelectedPayment); }
        /// <summary>
        /// Both account payment items pass PaymtClass.None and differ only in the expense flag.
        /// </summary>
        private void PaymtExpenseMenuItem_Click     (object sender, EventArgs e)    { m_aPayments.NewAcctPaymt(m_aSelectedPayment, PaymtClass.None, true  /*Expense*/); }
        private void PaymtIncomeMenuItem_Click      (object sender, EventArgs e)    { m_aPayments.NewAcctPaymt(m_aSelectedPayment, PaymtClass.None, false /*Income */); }
        /// <summary>
        /// Same pairing for standing orders: identical arguments apart from the expense flag.
        /// </summary>
        private void StoExpenseMenuItem_Click       (object sender, EventArgs e)    { m_aPayments.NewAcctSto(m_aSelectedPayment, PaymtClass.None, true  /*Expense*/); }
        private void StoIncomeMenuItem_Click        (object sender, EventArgs e)    { m_aPayments.NewAcctSto(m_aSelectedPayment, PaymtClass.None, false /*Income */); }
        /// <summary>
        /// The remaining handlers hand the cached template straight to the Payments method for
        /// their order type.
        /// </summary>
        private void RemittMenuItem_Click           (object sender, EventArgs e)    { m_aPayments.NewSepaRemitt(m_aSelectedPayment); }
        private void SetupStandingOrderMenuItem_Click(object sender, EventArgs e)   { m_aPayments.SetupStandingOrder(m_aSelectedPayment); }
        private void DirDebMenuItem_Click           (object sender, EventArgs e)    { m_aPayments.NewSepaDirDeb(m_aSelectedPayment); }
        private void SetupStandingDirDebMenuItem_Click  (object sender, EventArgs e){ m_aPayments.SetupStandingDirDeb(m_aSelectedPayment); }
        private void IntRemittMenuItem_Click        (object sender, EventArgs e)    { m_aPayments.NewIntRemitt(m_aSelectedPayment); }
    }
}
