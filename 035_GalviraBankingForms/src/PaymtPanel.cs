/*
 * Builds the edit form for one account payment on top of the payment-schema base panel, adding an
 * optional scheduled-date picker and a cancel button. The first constructor decides whether the
 * date picker is needed. Fill-in and read-out touch only the components that OnFormCreate actually
 * created. Adding a payment puts it on its account's payment list unless it already has a parent.
 * The cancel button passes the current payment to the Payments object given at construction.
 */
using System;
using Galvira.FinModel;
using Galvira.FinModelClient;
using Galvira.EBICS;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.World;
using Galvira.Forms;
using Galvira.AppTheme;
using Galvira.Scraper;
using Galvira.FinTS;


namespace Galvira.BankingForms
{
    internal sealed class PaymtPanel : PaymtSchemaPanelBase
    {

        private Payments m_aCreatorPayments;

        private bool m_fNeedScheduledDate;
        private FormDateComponent m_aScheduledDateDateComp;
        private FormToolbarComponent m_aCancelToolbarComponent;


        public PaymtPanel(AcctPaymt aPaymt, Payments aCreatorPayments) : base(aPaymt)
        {
            m_aCreatorPayments = aCreatorPayments;

            // Only payments whose batch type is None get a scheduled-date field, and the cast
            // assumes the payment is a Paymt.
            m_fNeedScheduledDate = ((Paymt)aPaymt).BatchPaymtType == BatchPaymtTypes.None;
        }

        /// <summary>
        /// This constructor leaves m_fNeedScheduledDate false and m_aCreatorPayments null, so no
        /// date picker is added.
        /// </summary>
        public PaymtPanel(Model aModel, OutboxOrderType nOrderType) : base(aModel, nOrderType)
        {
        }

        protected override void OnFormCreate()
        {
            AddPaymtSchemaFields();

            if (m_fNeedScheduledDate)
            {
                AddHeader(Txt.Get("PaymtPanel_ScheduleDateHeading"));
                m_aScheduledDateDateComp = AddDatePickerComponent(Txt.Get("PaymtPanel_ScheduleDateLabel"));
                // The scheduled date is optional, so the picker may be left empty.
                m_aScheduledDateDateComp.Mandatory = false;
            }

            AddPaymtExtraFields();

            // The cancel button is created only when no outbox order type is set and both ModelOEM
            // flags are off.
            if ((this.OrderType == OutboxOrderType.None) && !ModelOEM.NoOrders && !ModelOEM.PayCheck)
            {
                m_aCancelToolbarComponent = AddToolbarComponent(FormButtonKind.Destructive);
                m_aCancelToolbarComponent.Caption = Txt.Get("PaymtPanel_CancelButton");
                m_aCancelToolbarComponent.Click += CancelToolbarComponent_Click;
            }
        }

        protected override void OnFormFillIn(Object aObject)
        {
            base.OnFormFillIn(aObject);
            AcctPaymt aPaymt = (AcctPaymt)aObject;

            if (m_aScheduledDateDateComp != null)
            {
                m_aScheduledDateDateComp.Date = aPaymt.ScheduledDate.ToDateTime();
            }
  
            if (m_aCancelToolbarComponent != null)
            {
                // The button shows only for posted payments of class Sing and is hidden for every
                // other payment.
                m_aCancelToolbarComponent.Visible = (aPaymt.State == AcctPaymtState.Posted) && (aPaymt.Class == PaymtClass.Sing);
            }
        }

        protected override void OnFormReadOut(Object aObject)
        {
            base.OnFormReadOut(aObject);

            if (m_aScheduledDateDateComp != null)
            {
                ((AcctPaymt)aObject).SetScheduledDate(new SwiftDate(m_aScheduledDateDateComp.Date));
            }
        }

        protected override void OnFormAddObject(Object aObject)
        {
            AcctPaymt aPaymt = (AcctPaymt)aObject;

            if (aPaymt.Parent == null)
            {
                aPaymt.Acct.Paymts.Add(aPaymt);
            }
        }

        private void CancelToolbarComponent_Click(Object sender, EventArgs e)
        {
            // The form is cancelled before the payment is handed on for cancellation.
            FormCancel();

            AcctPaymt aPaymt = (AcctPaymt)this.FormObject;
            m_aCreatorPayments.CancelPostdatedSingRemitt(aPaymt);
        }

    }
}
