/*
 * Builds a form that collects SEPA export settings for an account payment, writes them back into
 * that payment and then exports it to an XML file. The batch format given to the constructor picks
 * credit-transfer or direct-debit limits and decides whether the creditor ID, local instrument and
 * sequence type fields are created. OnFormFillIn, OnFormValidate and OnFormReadOut test the same
 * format before touching those fields. On submit the form is read back into the payment, and
 * _ExportToPath is handed to the file-save component. The schedule date also drives the suggested
 * file name through _UpdateFileName.
 */
using System;
using Galvira.AppBase;
using Galvira.AppTheme;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.World;

namespace Galvira.BankingForms
{
   /// <summary> Panel for exporting SEPA files. </summary>
   /// <remarks> Instances can in fact export both SCT (Pain.001) and SDD (Pain.008). The BatchFormat parameter
   /// passed to the constructor controls whether it exports SCT or SDD. </remarks>
   public sealed class SepaExportPanel : BankingPanelImpl
   {
      /// <summary>
      /// Tested against Pain008 in every form step; for Pain001 the creditor ID, local instrument
      /// and sequence type fields are never created and stay null.
      /// </summary>
      BatchFormat m_nBatchFormat;      // Ctor
      /// <summary>
      /// Supplies the allowed schedule date range that OnFormFillIn puts on the date picker.
      /// </summary>
      PaymtLimits m_aLimits;
      FormSelectorComponent m_aMessageInfoSelector;
      FormStaticComponent m_aMessageInfoDescLabel;
      FormTextComponent m_aInitiatorNameTextBox;
      FormSelectorComponent m_aBatchBookingSelector;
      FormTextComponent m_aPmtInfIdTextBox;
      FormDateComponent m_aScheduleDatePicker;
      FormTextComponent m_aCreditorIdTextBox;
      FormSelectorComponent m_aLocalInstrSelector;
      FormSelectorComponent m_aSequenceTypeSelector;
      FormFileSaveComponent m_aFileSaveComp;
      FormCheckBoxComponent m_aMarkAsSentCheckBox;

      /// <summary> Ctor. </summary>
      internal SepaExportPanel (Model aModel, BatchFormat nBatchFormat) : base(aModel)
      {
         m_nBatchFormat = nBatchFormat;

         switch (nBatchFormat)
         {
            // Both formats use PaymtClass.Local limits; only the SEPA payment type differs.
            case BatchFormat.Pain001: m_aLimits = new PaymtLimits(PaymtType.SepaCreditTransfer, PaymtClass.Local); break;
            case BatchFormat.Pain008: m_aLimits = new PaymtLimits(PaymtType.SepaDirectDebit, PaymtClass.Local); break;
         }
      }

      protected override void OnFormCreate()
      {
         FormTitle = Txt.Get("SepaExportPanel_FormTitle");

         AddHeader(Txt.Get("SepaExportPanel_Heading"));
         AddSmallText(Txt.Get("SepaExportPanel_BodyText"));

         m_aMessageInfoSelector = AddSelectorComponent(Txt.Get("SepaExportPanel_MessageInfoLabel"));
         // The message variants offered depend on the batch format; the selected item is read back
         // as a SepaPainInfo here and in _ExportToPath.
         m_aMessageInfoSelector.SetObjects(SepaPainInfo.GetAllPainInfos(m_nBatchFormat));
         m_aMessageInfoSelector.Mandatory = true;
         m_aMessageInfoSelector.ItemSelected += MessageInfoComboBox_SelectedIndexChanged;

         // Starts empty and is filled with the description of the selected message variant by the
         // selection handler.
         m_aMessageInfoDescLabel = AddStaticComponent(String.Empty, String.Empty);

         AddHeader(Txt.Get("SepaExportPanel_OrderHeader"));
         m_aInitiatorNameTextBox = AddTextComponent(Txt.Get("SepaExportPanel_InitiatorNameLabel"));

         m_aBatchBookingSelector = AddSelectorComponent(Txt.Get("SepaExportPanel_BatchBookingLabel"));
         m_aBatchBookingSelector.Mandatory = true;
         // The list position doubles as the SepaTriState value: fill-in casts the enum to int for
         // SelectedIndex, and read-out casts the index back through sbyte, so the description
         // order must follow the enum values.
         m_aBatchBookingSelector.SetStrings(SepaBatchBookingConverter.GetAllDescriptions());

         m_aPmtInfIdTextBox = AddTextComponent(Txt.Get("SepaExportPanel_ReferenceLabel"));  // ISO name is [PmtInfId 2-0]

         m_aScheduleDatePicker = AddDatePickerComponent(Txt.Get("SepaExportPanel_ScheduleDateLabel"));  // ISO name is [ReqdColltnDt 2-24]
         m_aScheduleDatePicker.Mandatory = true;
         // Any date change rebuilds the suggested file name, which contains the date.
         m_aScheduleDatePicker.DateChanged += ScheduleDatePicker_DateChanged;

         if (m_nBatchFormat == BatchFormat.Pain008)
         {
            AddHeader(Txt.Get("SepaExportPanel_DirDebHeader"));

            m_aCreditorIdTextBox = AddTextComponent(Txt.Get("SepaExportPanel_CreditorIdLabel"));
            m_aCreditorIdTextBox.Mandatory = true;

            m_aLocalInstrSelector = AddSelectorComponent(Txt.Get("SepaExportPanel_LocalInstrLabel"));
            m_aLocalInstrSelector.Mandatory = true;

            string[] lcodes = SepaLocalInstrumentCodeConverter.GetAllCodes();
            string[] ldescs = SepaLocalInstrumentCodeConverter.GetAllDescriptions();
            // Descriptions are shown while the codes are the values, so SelectedObject yields the
            // code string that OnFormReadOut stores on the payment.
            m_aLocalInstrSelector.SetItems(ldescs, lcodes);

            m_aSequenceTypeSelector = AddSelectorComponent(Txt.Get("SepaExportPanel_SequenceTypeLabel"));
            m_aSequenceTypeSelector.Mandatory = true;
            
            string[] scodes = SepaSequenceTypeConverter.GetAllCodes(false);
            string[] sdescs = SepaSequenceTypeConverter.GetAllDescriptions(false);
            m_aSequenceTypeSelector.SetItems(sdescs, scodes);

            // Replaces typed text with its captured form when the creditor ID is recognised.
            m_aCreditorIdTextBox.LostFocus += CreditorIdTextBox_LostFocus;
         }

         AddDivider();

         m_aFileSaveComp = AddFileSaveComponent(Txt.Get("SepaExportPanel_FileNameLabel"));
         m_aFileSaveComp.DefaultFileNameExtension = ".xml";
         m_aFileSaveComp.Mandatory = true;

         // Only read after a successful export, to decide whether the payment becomes SentOut.
         m_aMarkAsSentCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("SepaExportPanel_MarkAsSentCheckBox"));
      }

      protected override void OnFormFillIn(object aObject)
      {
         AcctPaymt aPaymt = (AcctPaymt) aObject;
         // Preselects the first message variant, so the export always has one to use.
         m_aMessageInfoSelector.SelectedIndex = 0;
         // The first non-null value wins: the payment's own initiator name, then the account
         // originator name, then the account holder name.
         m_aInitiatorNameTextBox.Text = aPaymt.InitiatorName ?? aPaymt.Acct.AcctOriginatorName ?? aPaymt.Acct.AcctHolderName;
         m_aBatchBookingSelector.SelectedIndex = (int) aPaymt.BatchBooking;
         m_aPmtInfIdTextBox.Text = aPaymt.PmtInfId;
         
         // The range must be set first because the clamping below reads MinDate and MaxDate back
         // from the picker.
         m_aScheduleDatePicker.SetDateRange(m_aLimits.MinScheduleDate, m_aLimits.MaxScheduleDate);

         // A stored date outside the range is moved to the nearest bound, e.g. a date before
         // MinDate is shown as MinDate.
         DateTime tSchedDate = aPaymt.ScheduledDate.ToDateTime();
         if (tSchedDate < m_aScheduleDatePicker.MinDate)
            tSchedDate = m_aScheduleDatePicker.MinDate;
         if (tSchedDate > m_aScheduleDatePicker.MaxDate)
            tSchedDate = m_aScheduleDatePicker.MaxDate;
         m_aScheduleDatePicker.Date = tSchedDate;
         
         if (m_nBatchFormat == BatchFormat.Pain008)
         {
            // Falls back to the creditor ID kept on the account when the payment has none.
            m_aCreditorIdTextBox.Text = aPaymt.CreditorId ?? aPaymt.Acct.CreditorID;
            m_aLocalInstrSelector.SelectedObject = aPaymt.LocalInstrumentCode;
            m_aSequenceTypeSelector.SelectedObject = aPaymt.SequenceType;
         }

         // Runs after the date is set, so the suggested name uses the clamped date.
         _UpdateFileName();
      }

      protected override String OnFormValidate (object aObject)
      {
         String sPmtInfId = m_aPmtInfIdTextBox.Text;
         if (sPmtInfId != null)  // Not mandatory
         {
            // A reference longer than 35 characters or containing characters outside the SEPA
            // charset is rejected.
            if (sPmtInfId.Length > 35 || !SepaUtil.CheckCharset(sPmtInfId))
            {
               // Focuses the faulty field; returning at the first error means only one message is
               // shown at a time.
               m_aPmtInfIdTextBox.Select();
               return Txt.Get("SepaExportPanel_ReferenceError");
            }
         }

         if (m_nBatchFormat == BatchFormat.Pain008)
         {
            // The text is normalised with Capture before checking, so the same value that
            // OnFormReadOut stores is what gets validated.
            if (!SepaCreditorID.IsValid(SepaCreditorID.Capture(m_aCreditorIdTextBox.Text)))
            {
               m_aCreditorIdTextBox.Select();
               return Txt.Get("SepaExportPanel_BadCreditorID");
            }
         }

         return null;  // No errors
      }

      protected override void OnFormReadOut(object aObject)
      {
         AcctPaymt aPaymt = (AcctPaymt) aObject;
         SwiftDate aScheduledDate = new SwiftDate(m_aScheduleDatePicker.Date);
         // All field changes are bracketed by BeginUpdate and EndUpdate on the payment.
         aPaymt.BeginUpdate();

         aPaymt.InitiatorName = m_aInitiatorNameTextBox.Text;
         // Reverses the enum-to-index mapping used in OnFormFillIn.
         aPaymt.BatchBooking = (SepaTriState) (sbyte) m_aBatchBookingSelector.SelectedIndex;
         aPaymt.PmtInfId = m_aPmtInfIdTextBox.Text;

         if (m_nBatchFormat == BatchFormat.Pain008)
         {
            aPaymt.CreditorId = SepaCreditorID.Capture(m_aCreditorIdTextBox.Text);
            aPaymt.LocalInstrumentCode = (String) m_aLocalInstrSelector.SelectedObject;
            aPaymt.SequenceType = (String) m_aSequenceTypeSelector.SelectedObject;
            // OnFormFillIn falls back to Acct.CreditorID, so a later payment on this account
            // without its own creditor ID starts with this value.
            aPaymt.Acct.CreditorID = aPaymt.CreditorId;  // Propagate to account level
         }
         
         // For a batch master the parent is also bracketed; the date is set first, then the slaves
         // are updated, and the flags they return feed UpdateBatchPaymtPurpose, so the order of
         // these calls matters.
         if (aPaymt.IsBatchMaster)
         {
            aPaymt.Parent.BeginUpdate();

            aPaymt.SetScheduledDate(aScheduledDate);
            int nEffectiveFlags = aPaymt.UpdateBatchSlaves();
            aPaymt.UpdateBatchPaymtPurpose(nEffectiveFlags);
            
            aPaymt.Parent.EndUpdate();
         }
         else  // Normal, non-batch paymt
         {
            aPaymt.ScheduledDate = aScheduledDate;
         }

         aPaymt.EndUpdate();
      }

      protected override void OnFormSubmit(Object aObject, bool fAddObject, Action fnCloseForm)
      {
         // Writes the form into the payment before exporting, so the file reflects what the user
         // entered.
         FormReadOut(fAddObject);
         AcctPaymt aMasterPaymt = (AcctPaymt) aObject;

         // SaveFile gets the export callback together with the close action.
         m_aFileSaveComp.SaveFile(sFilePath => _ExportToPath(aMasterPaymt, sFilePath), fnCloseForm);
      }

      public override String FormSubmitButtonText => Txt.Get("SepaExportPanel_ExportButton");

      private void MessageInfoComboBox_SelectedIndexChanged(object sender, EventArgs e)
      {
         SepaPainInfo aPainInfo = (SepaPainInfo) m_aMessageInfoSelector.SelectedObject;
         m_aMessageInfoDescLabel.Text = aPainInfo.ItemDesc;
      }

      private void ScheduleDatePicker_DateChanged(object sender, EventArgs e)
      {
         _UpdateFileName();
      }

      void CreditorIdTextBox_LostFocus(object sender, EventArgs e)
      {
         // If Capture does not recognise the text, the typed text stays as it is, so validation
         // can flag it later.
         String sCreditorID = SepaCreditorID.Capture(m_aCreditorIdTextBox.Text);
         if (sCreditorID != null)
         {
            m_aCreditorIdTextBox.Text = sCreditorID;
         }
      }

      void _UpdateFileName()
      {
         AcctPaymt aPaymt = (AcctPaymt) base.FormObject;

         DateTime aDate = m_aScheduleDatePicker.Date;
         // Local debit payments use "CCT", other local payments "CDD" and non-local ones "AXZ".
         String sType =
            aPaymt.Class == PaymtClass.Local ?
               (aPaymt.Debit ? "CCT" : "CDD") :
               "AXZ";
         // Gives names such as yyyy-MM-dd_CCT_ followed by the IBAN; the component supplies the
         // .xml extension.
         m_aFileSaveComp.Text = aDate.ToString("yyyy-MM-dd") + "_" + sType + "_" + aPaymt.Acct.IBAN;
      }

      bool _ExportToPath(AcctPaymt aMasterPaymt, String sFilePath)
      {
         bool fSuccess = false;

         SepaPainInfo aPainInfo = (SepaPainInfo) m_aMessageInfoSelector.SelectedObject;
         try
         {
            fSuccess = Model.ExportSepaFile(aMasterPaymt, sFilePath, aPainInfo.MessageInfo);
         }
         catch (Exception ex)
         {
            // An exception is logged and treated like a failed export.
            App.Singleton.Logging.Exception(ex, "ExportSepaFile");
         }

         if (fSuccess)
         {
            // The payment becomes SentOut only when the export succeeded and the box is checked.
            if (m_aMarkAsSentCheckBox.Checked)
               aMasterPaymt.State = AcctPaymtState.SentOut;
         }
         else
         {
            // Shown for both a false result and an exception.
            ShowAlert(null, Txt.Get("SepaExportPanel_ExportFailed"), null);
         }
         // Tells SaveFile whether the export worked.
         return fSuccess;
      }
   }
}
