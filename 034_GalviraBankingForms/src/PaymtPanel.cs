using System;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Swift;

namespace Galvira.BankingForms
{
  /// <summary>
  /// A form panel used to display details of registered or outbox payment orders (AcctPaymt objects).
  /// </summary>
  internal sealed class PaymtPanel : PaymtSchemaPanelBase
  {
    #region Internal constructors

    /// <summary>
    /// Construct a form panel for registered paymt orders.
    /// </summary>
    public PaymtPanel(AcctPaymt aPaymt, Payments aCreatorPayments)
      :
      base(aPaymt)
    {
      m_aCreatorPayments = aCreatorPayments;
    }

    /// <summary>
    /// Construct a form panel for outbox paymt orders.
    /// </summary>
    public PaymtPanel(Model aModel, bool fNewOrder, OutboxOrderType nOrderType)
      :
      base(aModel, nOrderType)
    {
      m_fNewOrder = fNewOrder;
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// A form panel is notified during the form creation process using this method.
    /// </summary>
    protected override void OnFormCreate()
    {
      // New orders and the SepaCreditTransfer and SepaDirectDebitCore schemes get no banner or status notices, so
      // every later use checks the fields for null.
      if (!m_fNewOrder && (SchemeType != PaymtSchemeType.SepaCreditTransfer && SchemeType != PaymtSchemeType.SepaDirectDebitCore))
      {
        m_aBanner = AddBannerComponent();
        m_aOutboxStatusNotification = AddNotificationComponent();
        // Both notices start hidden; OnFormFillIn shows them only when the payment has something
        // to report.
        m_aOutboxStatusNotification.Visible = false;
        m_aVopStatusNotification = AddNotificationComponent();
        m_aVopStatusNotification.Visible = false;
      }

      AddPaymtSchemaFields();

      switch (SchemeType)
      {
        case PaymtSchemeType.SepaCreditTransfer:
        case PaymtSchemeType.SepaDirectDebitCore:
        case PaymtSchemeType.SepaInstantCreditTransfer:
          {
            AddHeader(Txt.Get("PaymtPanel_ScheduleDateHeading"));

            m_aScheduledDateDateComponent = AddDatePickerComponent(Txt.Get("PaymtPanel_ScheduleDateLabel"));
            m_aScheduledDateDateComponent.Mandatory = false;
          }

          break;

        // For DtausCreditTransfer the scheduled date appears only when the developer setting is on;
        // otherwise the field stays null and validation and readout skip it.
        case PaymtSchemeType.DtausCreditTransfer:
          {
            if (DeveloperSettings.SupportStandingInstPaymt)
            {
              AddHeader(Txt.Get("PaymtPanel_ScheduleDateHeading"));

              m_aScheduledDateDateComponent = AddDatePickerComponent(Txt.Get("PaymtPanel_ScheduleDateLabel"));
              m_aScheduledDateDateComponent.Mandatory = false;
            }
          }

          break;
      }

      AddPaymtExtraFields();

      // Cancelling is offered only on registered orders (no order type) and when the ModelOEM flags
      // allow orders; visibility is then set per payment during fill-in.
      if (OrderType == OutboxOrderType.None && !ModelOEM.NoOrders && !ModelOEM.PayCheck)
      {
        m_aCancelToolbarComponent = AddToolbarComponent(FormButtonKind.Cancel);
        m_aCancelToolbarComponent.Caption = Txt.Get("PaymtPanel_CancelButton");
        m_aCancelToolbarComponent.Click += CancelToolbarComponent_Click;
      }
    }

    /// <summary>
    /// This method is called during the screen update process, taking the modified field values in the
    /// application object and re-rendering them onto the screen, using components from the form component page.
    /// </summary>
    /// <param name="aObject">The model catalog entry from which display information is taken.</param>
    protected override void OnFormFillIn(object aObject)
    {
      AcctPaymt aPaymt = (AcctPaymt)aObject;

      if (m_aBanner != null)
      {
        m_aBanner.IconName = aPaymt.IconName;
        m_aBanner.Title = aPaymt.Caption;
        m_aBanner.Text = aPaymt.StateDescription;
      }

      if (m_aOutboxStatusNotification != null)
      {
        string sStateDescription = aPaymt.OutboxStateDescription;

        if (!string.IsNullOrEmpty(sStateDescription))
        {
          m_aOutboxStatusNotification.NotificationStyle = aPaymt.OutboxIconOverlay.GetStatusMessageStyle();
          m_aOutboxStatusNotification.IconName = aPaymt.OutboxIconName;

          m_aOutboxStatusNotification.PrimaryText = Txt.Get("PaymtPanel_OutboxStatusHeader");
          m_aOutboxStatusNotification.SecondaryText = sStateDescription;

          m_aOutboxStatusNotification.Visible = true;
        }
        else
        {
          m_aOutboxStatusNotification.Visible = false;
        }
      }

      if (m_aVopStatusNotification != null)
      {
        ModelIcon aVopIcon = aPaymt.VopIcon;

        // A null icon name means there is no VoP status, so the notice is hidden.
        if (aVopIcon.IconName != null)
        {
          m_aVopStatusNotification.NotificationStyle = aVopIcon.IconOverlay.GetStatusMessageStyle();
          m_aVopStatusNotification.IconName = aVopIcon.IconOverlay.GetStatusIconName();

          m_aVopStatusNotification.PrimaryText = Txt.Get("PaymtPanel_VopStatusHeader");
          m_aVopStatusNotification.SecondaryText = aVopIcon.IconText;

          m_aVopStatusNotification.Visible = true;
        }
        else
        {
          m_aVopStatusNotification.Visible = false;
        }
      }

      // The base fill-in runs after the notices are set and before the title is cleared.
      base.OnFormFillIn(aObject);

      if (m_aBanner != null)
      {
        // When a banner is shown it carries the caption, so the form title is cleared to avoid
        // showing it twice.
        FormTitle = null;
      }

      if (m_aScheduledDateDateComponent != null)
      {
        m_aScheduledDateDateComponent.Date = aPaymt.ScheduledDate.ToDateTime();
        // The scheduled date is editable only for single payments; for batch payments it is shown
        // but left unvalidated and unsaved.
        m_aScheduledDateDateComponent.Enabled = (aPaymt.BatchPaymtType == BatchPaymtTypes.Null);
      }

      if (m_aCancelToolbarComponent != null)
      {
        // The cancel button shows only for postdated payments, because CancelPostdatedOrder is the
        // only action behind it.
        m_aCancelToolbarComponent.Visible = (aPaymt.State == AcctPaymtState.PostdatedRemitt);
      }
    }

    protected override void UpdateLimits()
    {
      base.UpdateLimits();
    }

    /// <summary>
    /// Validate the content of this form panel's page of components.
    /// </summary>
    protected override string OnFormValidate(object aObject)
    {
      string sWarning = base.OnFormValidate(aObject);

      // Scheduled-date validation runs only if the base checks passed, so only the first warning
      // is reported.
      if (sWarning == null)
      {
        if (m_aScheduledDateDateComponent != null && m_aScheduledDateDateComponent.Enabled)
        {
          DateTime tDate = m_aScheduledDateDateComponent.Date;

          sWarning = Limits.ValidateSepaScheduleDate(tDate);

          if (sWarning != null)
          {
            // The field label is put in front of the warning so the user can see which field it
            // refers to.
            sWarning = m_aScheduledDateDateComponent.Label + ": " + sWarning;
          }
        }
      }

      return (sWarning);
    }

    /// <summary>
    /// Read the core data of this form panel's page of components.
    /// </summary>
    protected override void OnFormReadOut(object aObject)
    {
      base.OnFormReadOut(aObject);

      // Read the date only if it is present and enabled, matching the check in OnFormValidate.
      if (m_aScheduledDateDateComponent != null && m_aScheduledDateDateComponent.Enabled)
      {
        DateTime   tDate = m_aScheduledDateDateComponent.Date;
        SwiftDate  aDate = new SwiftDate(tDate);

        ((AcctPaymt)aObject).SetScheduledDate(aDate);
      }
    }

    protected override void OnFormAddObject(object aObject)
    {
      AcctPaymt aPaymt = (AcctPaymt)aObject;

      // A payment with no parent is added to its account's payment list; one that already has a
      // parent is left as is.
      if (aPaymt.Parent == null)
      {
        aPaymt.Acct.Paymts.Add(aPaymt);
      }
    }

    /// <summary>
    /// A form panel is notified during the form destruction process using this method.
    /// </summary>
    protected override void OnFormDestroy()
    {
      m_aCreatorPayments = null;

      m_aBanner = null;
      m_aOutboxStatusNotification = null;
      m_aVopStatusNotification = null;
      m_aScheduledDateDateComponent = null;
      m_aCancelToolbarComponent = null;

      base.OnFormDestroy();
    }

    private void CancelToolbarComponent_Click(object sender, EventArgs e)
    {
      // The form is cancelled before the order, so the panel's pending edits are dropped and not
      // saved over the cancelled order.
      FormCancel();

      AcctPaymt aPaymt = (AcctPaymt)FormObject;

      // m_aCreatorPayments is set only by the registered-order constructor; the button is likewise
      // limited to its panels (OrderType None).
      m_aCreatorPayments.CancelPostdatedOrder(aPaymt);
    }

    #endregion

    #region Private data

    private Payments            m_aCreatorPayments = null;
    private bool                m_fNewOrder = false;

    private FormBannerComponent       m_aBanner = null;
    private FormNotificationComponent m_aOutboxStatusNotification = null;
    private FormNotificationComponent m_aVopStatusNotification = null;
    private FormDateComponent         m_aScheduledDateDateComponent = null;
    FormToolbarComponent              m_aCancelToolbarComponent = null;

    #endregion
  }
}
