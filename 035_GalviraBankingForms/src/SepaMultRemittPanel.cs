/*
 * Builds the form shown before a multiple SEPA remittance. It summarises a batch master payment
 * with its account, slave count and total amount, and lets the user set order-level fields. Those
 * fields are written back into the master and spread to its batch slaves. The order type sets the
 * title, whether the schedule date is mandatory and whether the direct-debit section exists. The
 * panel flags decide whether local instrument and sequence type selectors are created, so later
 * methods null-check those selectors. m_aLimits is rebuilt from the master's account on fill-in
 * and supplies the date range, the allowed local instrument codes and the final date check.
 */
using System;
using Galvira.Forms;
using Galvira.AppBase;
using Galvira.AppTheme;
using Galvira.FinModel;
using Galvira.FinModelClient;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.BankingForms
{
   /// <summary> The panel that is displayed before any multiple SEPA remittance operation is performed. </summary>
   public class SepaMultRemittPanel : BankingPanelImpl
   {
      /// <summary>
      /// Set once in the constructor; SepaDirDebTrf adds the direct-debit section and makes the
      /// schedule date mandatory.
      /// </summary>
      OutboxOrderType m_nOrderType;       // Ctor
      SepaMultRemittPanelFlags m_nPanelFlags;
      /// <summary>
      /// Replaced in OnFormFillIn by the limits of the master's account; used for the date range,
      /// the local instrument list and date validation.
      /// </summary>
      PaymtLimits m_aLimits;

      AcctSelectorComponent m_aAcctSelectorComp;
      FormTextComponent m_aCountText;
      FormStaticComponent m_aSingleOrderWarning;
      FormTextComponent m_aTotalAmountText;
      FormDateComponent m_aScheduleDate;
      FormTextComponent m_aInitiatorNameText;
      FormSelectorComponent m_aBatchBookingSelector;
      FormTextComponent m_aPmtInfIdTextCtrl;
      FormTextComponent m_aCreditorIdTextCtrl;
      FormSelectorComponent m_aLocalInstrumentSpinnerCtrl;
      FormSelectorComponent m_aSequenceTypeSpinnerCtrl;

      public SepaMultRemittPanel (Model aModel, OutboxOrderType nOrderType,
                                  SepaMultRemittPanelFlags nPanelFlags) : base(aModel)
      {
         m_nOrderType = nOrderType;
         m_nPanelFlags = nPanelFlags;
         m_aLimits = new PaymtLimits((Acct) null, nOrderType);  // Dummy account has no limits
      }

      protected override void OnFormCreate ()
      {
         // Form controls are added in the order displayed from top to bottom.

         FormTitle = OutboxOrderTypeConverter.GetOrderTypeText(m_nOrderType);

         m_aAcctSelectorComp = AddAcctSelectorComponent(null);
         m_aAcctSelectorComp.Mandatory = true;
         // Shown only to identify the account; the user cannot change it here.
         m_aAcctSelectorComp.Enabled = false;
         
         AddHeader(Txt.Get("SepaMultRemittPanel_SummarySectionTitle"));

         m_aCountText = AddTextComponent(Txt.Get("SepaMultRemittPanel_CountLabel"));
         // Count and total are read-only summary values.
         m_aCountText.Enabled = false;
         m_aSingleOrderWarning = AddStaticComponent(String.Empty, Txt.Get("SepaMultRemittPanel_SingleOrderWarning"));
         // Its visibility is set in OnFormFillIn: shown only when the batch holds a single
         // payment.
         m_aSingleOrderWarning.IconName = "status_warn";

         m_aTotalAmountText = AddTextComponent(Txt.Get("SepaMultRemittPanel_AmountLabel"));
         m_aTotalAmountText.Enabled = false;

         AddHeader(Txt.Get("SepaMultRemittPanel_OrderSectionTitle"));

         m_aScheduleDate = AddDatePickerComponent(Txt.Get("SepaMultRemittPanel_ScheduleLabel"));
         // Required only for direct-debit orders.
         m_aScheduleDate.Mandatory = m_nOrderType == OutboxOrderType.SepaDirDebTrf;

         m_aInitiatorNameText = AddTextComponent(Txt.Get("SepaMultRemittPanel_InitiatorNameLabel"));

         m_aBatchBookingSelector = AddSelectorComponent(Txt.Get("SepaMultRemittPanel_BatchBookingLabel"));
         m_aBatchBookingSelector.Mandatory = true;
         // The list position doubles as the SepaTriState value, cast each way in fill-in and
         // read-out.
         m_aBatchBookingSelector.SetStrings(SepaBatchBookingConverter.GetAllDescriptions());

         m_aPmtInfIdTextCtrl = AddTextComponent(Txt.Get("SepaMultRemittPanel_ReferenceLabel"));

         if (m_nOrderType == OutboxOrderType.SepaDirDebTrf)
         {
            AddHeader(Txt.Get("SepaMultRemittPanel_DirDebHeader"));

            m_aCreditorIdTextCtrl = AddTextComponent(Txt.Get("SepaMultRemittPanel_CreditorIDLabel"));
            m_aCreditorIdTextCtrl.Mandatory = true;
            m_aCreditorIdTextCtrl.LostFocus += CreditorIdTextCtrl_LostFocus;
            
            // Without the flag the selector stays null, fill-in and read-out skip it, and the
            // master keeps its existing value.
            if (m_nPanelFlags.HasFlag(SepaMultRemittPanelFlags.EditLocalInstrument))
            {
               // Items are not set here but in OnFormFillIn, because the allowed codes come from
               // the account's limits.
               m_aLocalInstrumentSpinnerCtrl = AddSelectorComponent(Txt.Get("SepaMultRemittPanel_LocalInstrumentLabel"));
               m_aLocalInstrumentSpinnerCtrl.Mandatory = true;
            }
            
            if (m_nPanelFlags.HasFlag(SepaMultRemittPanelFlags.EditSequenceType))
            {
               m_aSequenceTypeSpinnerCtrl = AddSelectorComponent(Txt.Get("SepaMultRemittPanel_SequenceTypeLabel"));
               // The sequence type list is fixed and does not depend on the account.
               m_aSequenceTypeSpinnerCtrl.SetItems(SepaSequenceTypeConverter.GetAllDescriptions(false), SepaSequenceTypeConverter.GetAllCodes(false));
               m_aSequenceTypeSpinnerCtrl.Mandatory = true;  // Cannot select null, only choose value from list
            }
         }

         SetDefaultComponent(m_aPmtInfIdTextCtrl);
      }

      protected override void OnFormFillIn(Object aObject)
      {
         AcctPaymt aMasterPaymt = (AcctPaymt) aObject;
         int nCount = aMasterPaymt.BatchSlaveCount;
         m_aAcctSelectorComp.SelectedAcct = aMasterPaymt.Acct;
         // Rebuilt for this account so the date range and local instrument codes match it.
         m_aLimits = new PaymtLimits(aMasterPaymt.Acct, m_nOrderType);
         m_aCountText.Text = nCount.ToString();
         m_aSingleOrderWarning.Visible = nCount == 1;
         // Cannot merely add the entries of this batch because paymts in different currencies will not be comparable
         m_aTotalAmountText.Text = ModelAmount.FormatCurrency(aMasterPaymt.Amount, aMasterPaymt.CurrencyCode);

         // Only local payments get a constrained date range; other payments show their stored date
         // unchanged.
         if (aMasterPaymt.IsLocal)
         {
            // Constrain the date selection in the UI so that it works mostly on the first try.
            m_aScheduleDate.SetDateRange(m_aLimits.MinScheduleDate, m_aLimits.MaxScheduleDate);
            m_aScheduleDate.SetSafeDate(aMasterPaymt.ScheduledDate.ToDateTime());
         }
         else
         {
            m_aScheduleDate.Date = aMasterPaymt.ScheduledDate.ToDateTime();
         }
         
         m_aInitiatorNameText.Text = aMasterPaymt.InitiatorName ?? aMasterPaymt.Acct.AcctOriginatorName ?? aMasterPaymt.Acct.AcctHolderName;
         m_aBatchBookingSelector.SelectedIndex = (int) aMasterPaymt.BatchBooking;
         m_aPmtInfIdTextCtrl.Text = aMasterPaymt.PmtInfId;

         if (m_nOrderType == OutboxOrderType.SepaDirDebTrf)
         {
            // Falls back to the account's creditor ID and shows it in formatted form.
            String sCreditorID = aMasterPaymt.CreditorId ?? aMasterPaymt.Acct?.CreditorID;
            m_aCreditorIdTextCtrl.Text = SepaCreditorID.Format(sCreditorID);
            if (m_aLocalInstrumentSpinnerCtrl != null)
            {
               // Items must be filled before the selection is set; "CORE" is preselected when the
               // master has no code.
               _FillLclInstrmItems();
               m_aLocalInstrumentSpinnerCtrl.SelectedObject = aMasterPaymt.LocalInstrumentCode ?? "CORE";
            }
            if (m_aSequenceTypeSpinnerCtrl != null)
            {
               // "OOFF" is preselected when the master has no sequence type.
               m_aSequenceTypeSpinnerCtrl.SelectedObject = aMasterPaymt.SequenceType ?? "OOFF";
            }
         }
      }

      protected override String OnFormValidate(Object aObject)
      {
         String sMessage = null;

         // Trimmed the same way as in OnFormReadOut, so the validated and the stored references
         // match.
         String sPmtInfId = Model.Trim(m_aPmtInfIdTextCtrl.Text);
         if (sPmtInfId != null && (sPmtInfId.Length > 35 || !SepaUtil.CheckCharset(sPmtInfId)))
         {
            sMessage = Txt.Get("SepaMultRemittPanel_BadReference");
         }
         else if (m_aCreditorIdTextCtrl != null && !SepaCreditorID.IsValid(SepaCreditorID.Capture(m_aCreditorIdTextCtrl.Text)))
         {
            // Reached only when the creditor ID field exists, i.e. for direct-debit orders.
            sMessage = Txt.Get("SepaMultRemittPanel_BadCreditorId");
         }
         else
         {
            // The date check runs only when the earlier checks pass, and its result becomes the
            // return value.
            sMessage = m_aLimits.ValidateSepaScheduleDate(m_aScheduleDate.Date);
         }

         return sMessage;
      }

      protected override void OnFormReadOut(Object aObject)
      {
         AcctPaymt aMaster = (AcctPaymt) aObject;
         SwiftDate aScheduledDate = new SwiftDate(m_aScheduleDate.Date);
         aMaster.BeginUpdate();

         aMaster.InitiatorName = m_aInitiatorNameText.Text;
         // Reverses the enum-to-index mapping used in OnFormFillIn.
         aMaster.BatchBooking = (SepaTriState) (sbyte) m_aBatchBookingSelector.SelectedIndex;
         aMaster.PmtInfId = Model.Trim(m_aPmtInfIdTextCtrl.Text);

         if (m_nOrderType == OutboxOrderType.SepaDirDebTrf)
         {
            aMaster.CreditorId = SepaCreditorID.Capture(m_aCreditorIdTextCtrl.Text);
            if (m_aLocalInstrumentSpinnerCtrl != null)
            {
               aMaster.LocalInstrumentCode = (string)m_aLocalInstrumentSpinnerCtrl.SelectedObject;
            }
            if (m_aSequenceTypeSpinnerCtrl != null)
            {
               aMaster.SequenceType = (string)m_aSequenceTypeSpinnerCtrl.SelectedObject;
            }
            // OnFormFillIn falls back to Acct.CreditorID, so the next batch on this account starts
            // with this value.
            aMaster.Acct.CreditorID = aMaster.CreditorId;  // Propagate to account level
         }
         
         if (aMaster.IsBatchMaster)
         {
            aMaster.Parent.BeginUpdate();

            // The date is set before the slaves are updated, and the flags from UpdateBatchSlaves
            // feed UpdateBatchPaymtPurpose, so this order is required.
            aMaster.SetScheduledDate(aScheduledDate);
            int nEffectiveFlags = aMaster.UpdateBatchSlaves();
            aMaster.UpdateBatchPaymtPurpose(nEffectiveFlags);

            aMaster.Parent.EndUpdate();
         }
         else  // Normal, non-batch paymt
         {
            aMaster.ScheduledDate = aScheduledDate;
         }

         aMaster.EndUpdate();
      }

      void CreditorIdTextCtrl_LostFocus(object sender, EventArgs e)
      {
         // Validation and read-out capture the text again, so this formatting only affects the
         // display.
         String sCreditorID = SepaCreditorID.Capture(m_aCreditorIdTextCtrl.Text);
         if (sCreditorID != null)
         {
            m_aCreditorIdTextCtrl.Text = SepaCreditorID.Format(sCreditorID);
         }
      }

      /// <summary>
      /// Builds parallel text and code arrays from the account's allowed local instrument codes, so
      /// the selector offers only codes these limits permit.
      /// </summary>
      void _FillLclInstrmItems()
      {
         var aTexts = new System.Collections.Generic.List<string>();
         var aValues = new System.Collections.Generic.List<string>();

         foreach (String sCode in m_aLimits.LocalInstrumentCodes)
         {
            aTexts.Add(SepaLocalInstrumentCodeConverter.GetDescription(sCode));
            aValues.Add(sCode);
         }
         
         m_aLocalInstrumentSpinnerCtrl.SetItems(aTexts.ToArray(), aValues.ToArray());
      }
   }
}
