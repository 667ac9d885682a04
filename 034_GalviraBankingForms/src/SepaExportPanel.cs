/*
 * Builds and runs a form that collects SEPA export settings for an account payment and writes them
 * to a file. The work runs in this order: OnFormCreate builds the components, OnFormFillIn fills
 * them from the payment, OnFormValidate checks the input, and OnFormSubmit copies the values back
 * and hands a save callback to the file component. The flags set in the constructor decide whether
 * the direct-debit and container sections are built. Fields for a section that was not built stay
 * null, and later methods test them before use. The schedule date drives the suggested file name,
 * and the container type drives whether the service-center ID field is enabled.
 */
using System;
using System.Windows;

using Galvira.AppBase;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Form panel for exporting one payment, or a batch master and its slaves, into a SEPA XML
    /// file.
    /// </summary>
    public sealed class SepaExportPanel : BankingPanelImpl
    {
        #region Lifecycle

        /// <summary>
        /// The scheme type fixes the date limits and the direct-debit flag, and ModelOEM.Business
        /// fixes the container flag. Both flags are read only at construction, so they decide which
        /// components OnFormCreate adds.
        /// </summary>
        internal SepaExportPanel(Model aModel, PaymtSchemeType nSchemeType) 
            : base(aModel)
        {
            m_nSchemeType = nSchemeType;
            m_aLimits = new PaymtLimits(nSchemeType);
            m_fIsDirDeb = nSchemeType.IsDirectDebit();
            m_fWithSRZ = ModelOEM.Business;
        }

        #endregion

        #region Public

        protected override void OnFormCreate()
        {
            FormTitle = Txt.Get("SepaExportPanel_FormTitle");
            AddHeader(Txt.Get("SepaExportPanel_Heading"));
            AddSmallText(Txt.Get("SepaExportPanel_BodyText"));

            m_aMessageInfoSelector = AddSelectorComponent(Txt.Get("SepaExportPanel_MessageInfoLabel"));
            m_aMessageInfoSelector.SetObjects(FinModel.SepaPainInfo.GetAllPainInfos(m_nSchemeType));
            m_aMessageInfoSelector.Mandatory = true;
            m_aMessageInfoSelector.ItemSelected += MessageInfoComboBox_SelectedIndexChanged;
            m_aMessageInfoDescLabel = AddStaticComponent(String.Empty, String.Empty);

            m_aOrderHeader = AddHeader(Txt.Get("SepaExportPanel_OrderHeader"));
            m_aInitiatorNameTextBox = AddTextComponent(Txt.Get("SepaExportPanel_InitiatorNameLabel"));

            // The batch-booking descriptions are loaded as plain strings, so a selected index is
            // cast straight to SepaTriState. Their order must therefore match the enum's values.
            m_aBatchBookingSelector = AddSelectorComponent(Txt.Get("SepaExportPanel_BatchBookingLabel"));
            m_aBatchBookingSelector.Mandatory = true;
            m_aBatchBookingSelector.SetStrings(FinModel.SepaBatchBookingConverter.GetAllDescriptions());

            m_aPmtInfIdTextBox = AddTextComponent(Txt.Get("SepaExportPanel_ReferenceLabel"));

            m_aScheduleDatePicker = AddDatePickerComponent(Txt.Get("SepaExportPanel_ScheduleDateLabel"));
            m_aScheduleDatePicker.Mandatory = true;
            m_aScheduleDatePicker.DateChanged += ScheduleDatePicker_DateChanged;

            // The creditor ID and sequence type exist only for direct-debit schemes, and the other
            // methods check m_fIsDirDeb before touching them.
            if (m_fIsDirDeb)
            {
                AddHeader(Txt.Get("SepaExportPanel_DirDebHeader"));

                m_aCreditorIdTextBox = AddTextComponent(Txt.Get("SepaExportPanel_CreditorIdLabel"));
                m_aCreditorIdTextBox.Mandatory = true;

                m_aSequenceTypeSelector = AddSelectorComponent(Txt.Get("SepaExportPanel_SequenceTypeLabel"));
                m_aSequenceTypeSelector.Mandatory = true;

                string[] aCodeStrings = FinModel.SepaSequenceTypeConverter.GetAllCodes(false);
                string[] aDescriptionStrings = FinModel.SepaSequenceTypeConverter.GetAllDescriptions(false);
                m_aSequenceTypeSelector.SetItems(aDescriptionStrings, aCodeStrings);

                m_aCreditorIdTextBox.LostFocus += CreditorIdTextBox_LostFocus;
            }

            // Both container components stay null unless m_fWithSRZ is set. _GetContainerType and
            // _EnableServiceCenter depend on that null.
            if (m_fWithSRZ)
            {
                AddHeader(Txt.Get("SepaExportPanel_ContainerSubHeader"));

                m_aContainerTypeComboBox = AddSelectorComponent(Txt.Get("SepaExportPanel_ContainerTypeLabel"));
                m_aContainerTypeComboBox.Mandatory = true;
                m_aContainerTypeComboBox.SetItems(
                    OnlineContactEbicsContainerTypeConverter.GetAllDescriptions(),
                    OnlineContactEbicsContainerTypeConverter.GetAllObjects());
                m_aContainerTypeComboBox.ItemSelected += ContainerTypeComboBox_SelectedIndexChanged;

                m_aContainerSrzIDTextBox = AddTextComponent(Txt.Get("SepaExportPanel_ContainerSrzIDLabel"));
                m_aContainerSrzIDTextBox.Mandatory = true;
            }

            AddDivider();

            m_aFileSaveComp = AddFileSaveComponent(Txt.Get("SepaExportPanel_FileNameLabel"));
            m_aFileSaveComp.DefaultFileNameExtension = ".xml";
            m_aFileSaveComp.Mandatory = true;

            m_aMarkAsSentCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("SepaExportPanel_MarkAsSentCheckBox"));
        }

        protected override void OnFormFillIn(Object aObject)
        {
            AcctPaymt aPaymt = (AcctPaymt) aObject;

            m_aMessageInfoSelector.SelectedIndex = 0;

            var nOrderType = aPaymt.DeriveOrderType();
            if (nOrderType != OutboxOrderType.None)
                m_aOrderHeader.Label = OutboxOrderTypeConverter.GetOrderTypeText(nOrderType);

            // The initiator name falls back from the payment's own value to the account's
            // originator name and then to the account holder name, taking the first non-null
            // value.
            m_aInitiatorNameTextBox.Text = aPaymt.InitiatorName ??
                aPaymt.Acct.AcctOriginatorName ?? aPaymt.Acct.AcctHolderName;

            // This is the reverse of the cast in OnFormReadOut: the enum value is used as the
            // selector index.
            m_aBatchBookingSelector.SelectedIndex = (int) aPaymt.BatchBooking;

            m_aPmtInfIdTextBox.Text = aPaymt.PmtInfId;

            // The stored date is clamped into the picker's range before it is assigned. For
            // example, a payment scheduled before MinScheduleDate opens on MinScheduleDate
            // instead.
            m_aScheduleDatePicker.SetDateRange(m_aLimits.MinScheduleDate, m_aLimits.MaxScheduleDate);
            DateTime aScheduleDate = aPaymt.ScheduledDate.ToDateTime();
            if (aScheduleDate < m_aScheduleDatePicker.MinDate)
                aScheduleDate = m_aScheduleDatePicker.MinDate;
            if (aScheduleDate > m_aScheduleDatePicker.MaxDate)
                aScheduleDate = m_aScheduleDatePicker.MaxDate;
            m_aScheduleDatePicker.Date = aScheduleDate;

            if (m_fIsDirDeb)
            {
                m_aCreditorIdTextBox.Text = aPaymt.CreditorId ?? aPaymt.Acct.CreditorID;

                m_aSequenceTypeSelector.SelectedObject = aPaymt.SequenceType;
            }

            // Testing the combo box for null is the same as testing m_fWithSRZ, because it is
            // created only under that flag. Plain is preselected, so the SRZ ID field starts
            // disabled.
            if (m_aContainerTypeComboBox != null)
            {
                m_aContainerTypeComboBox.SelectedObject = OnlineContactEbicsContainerType.Plain;

                _EnableServiceCenter();
            }

            // Called after the date is set so that the suggested name reflects the clamped
            // schedule date.
            _UpdateFileName();
        }

        protected override String OnFormValidate(Object aObject)
        {
            string strPmtInfId = m_aPmtInfIdTextBox.Text;
            // A null reference skips the check; any other text must pass
            // SepaUtil.CheckIdentification.
            if (strPmtInfId != null)
            {
                if (false == SepaUtil.CheckIdentification(strPmtInfId))
                {
                    m_aPmtInfIdTextBox.Select();
                    return Txt.Get("SepaExportPanel_ReferenceError");
                }
            }

            if (m_fIsDirDeb)
            {
                // Convert user input to normal format and check whether the result is a valid creditor ID.
                if (false == SepaCreditorID.IsValid(SepaCreditorID.Capture(m_aCreditorIdTextBox.Text)))
                {
                    // Focus moves to the offending field before the message is returned, so the
                    // user lands on it.
                    m_aCreditorIdTextBox.Select();
                    return Txt.Get("SepaExportPanel_BadCreditorID");
                }
            }

            if (m_aContainerSrzIDTextBox != null)
            {
                string strSrzId = Model.Trim(m_aContainerSrzIDTextBox.Text);
                // The SRZ ID is required only for the Container type. After trimming, it must be
                // non-null and at most 35 characters, so 35 passes and 36 fails.
                if (_GetContainerType() == OnlineContactEbicsContainerType.Container)
                {
                    if ((strSrzId == null) || (strSrzId.Length > 35))
                        return Txt.Get("SepaExportPanel_InvalidSrzID");
                }
            }

            // A null return means the input is valid; any string is shown as the error.
            return null; // OK
        }

        protected override void OnFormReadOut(Object aObject)
        {
            AcctPaymt aPaymt = (AcctPaymt) aObject;
            // The picker date is converted once before the update bracket, because it is used in
            // either branch below.
            SwiftDate aScheduledDate = new SwiftDate(m_aScheduleDatePicker.Date);

            // BeginUpdate and EndUpdate bracket all the property changes so they are applied as
            // one update to the payment.
            aPaymt.BeginUpdate();
            aPaymt.InitiatorName = m_aInitiatorNameTextBox.Text;
            aPaymt.BatchBooking = (SepaTriState) m_aBatchBookingSelector.SelectedIndex;
            aPaymt.PmtInfId = m_aPmtInfIdTextBox.Text;

            if (m_fIsDirDeb)
            {
                aPaymt.CreditorId = SepaCreditorID.Capture(m_aCreditorIdTextBox.Text);
                aPaymt.SequenceType = (String)(m_aSequenceTypeSelector.SelectedObject);

                // The captured creditor ID is also written back to the account. The next fill-in
                // of a payment without its own creditor ID then falls back to this value.
                aPaymt.Acct.CreditorID = aPaymt.CreditorId;
            }

            // A batch master does not set its own date here; the date is handed to
            // UpdateBatchSlaves for the whole batch. A single payment sets ScheduledDate directly.
            if (aPaymt.IsBatchMaster)
                aPaymt.GetBatch<AcctPaymt>().UpdateBatchSlaves(aScheduledDate);
            else
                aPaymt.ScheduledDate = aScheduledDate;

            aPaymt.EndUpdate();
        }

        protected override void OnFormSubmit(Object aObject, Boolean fAddObject, Action fnCloseForm)
        {
            // The form values are read into the payment first, so the export callback works on the
            // edited payment.
            FormReadOut(fAddObject);

            AcctPaymt aMasterPaymt = (AcctPaymt) aObject;
            // The file component receives the export callback together with the close action, so
            // the export runs with the path the user chose.
            m_aFileSaveComp.SaveFile((string sFilePath) => _ExportToPath(aMasterPaymt, sFilePath), fnCloseForm);
        }

        public override String FormSubmitButtonText
        { 
            get { return Txt.Get("SepaExportPanel_ExportButton"); } 
        }

        #endregion

        #region Event Handling

        private void MessageInfoComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SepaPainInfo aSepaPainInfo = (SepaPainInfo) m_aMessageInfoSelector.SelectedObject;
            m_aMessageInfoDescLabel.Text = aSepaPainInfo.SpecificationName;
        }

        private void ScheduleDatePicker_DateChanged(object sender, EventArgs e)
        {
            _UpdateFileName();
        }

        private void CreditorIdTextBox_LostFocus(object sender, EventArgs e)
        {
            // The normalized form replaces the text only when Capture returns non-null. Input that
            // cannot be parsed stays as typed, for validation to reject.
            string strNormalizedCreditorId = SepaCreditorID.Capture(m_aCreditorIdTextBox.Text);
            if (strNormalizedCreditorId != null)
                m_aCreditorIdTextBox.Text = strNormalizedCreditorId;
        }

        private void ContainerTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            _EnableServiceCenter();
        }

        #endregion

        #region Private

        private void _UpdateFileName()
        {
            // Reads the date from the picker rather than from the payment, so the name follows
            // unsaved edits.
            AcctPaymt aPaymt = (AcctPaymt) FormObject;
            DateTime dtScheduled = m_aScheduleDatePicker.Date;

            // "xxx" stands in when the scheme has no three-letter abbreviation, so the name never
            // has an empty segment.
            string sPmtTLA = aPaymt.SchemeType.GetPaymentSchemeTLA();
            if (String.IsNullOrEmpty(sPmtTLA))
                sPmtTLA = "xxx";

            // The suggested name has the form yyyy-MM-dd_TLA_IBAN. The file component adds the
            // .xml extension set in OnFormCreate as its default.
            m_aFileSaveComp.Text = dtScheduled.ToString("yyyy-MM-dd") + "_" + sPmtTLA + "_" + aPaymt.Acct.IBAN;
        }

        private void _EnableServiceCenter()
        {
            if (m_aContainerSrzIDTextBox != null)
            {
                OnlineContactEbicsContainerType nSrzContainerType = _GetContainerType();
                // The ID field can be edited only while Container is selected, which matches the
                // rule in OnFormValidate.
                m_aContainerSrzIDTextBox.Enabled = (nSrzContainerType ==
                                                    OnlineContactEbicsContainerType.Container);
            }
        }

        /// <summary>
        /// Returns true only when ExportSepaFile returns true without throwing. An exception is
        /// logged and treated as a failure, and every failure shows an alert.
        /// </summary>
        private Boolean _ExportToPath(AcctPaymt aMasterPaymt, string sFilePath)
        {
            Boolean fOkay = false;

            FinModel.SepaPainInfo aSepaPainInfo = (FinModel.SepaPainInfo) m_aMessageInfoSelector.SelectedObject;
            OnlineContactEbicsContainerType nContainerType = _GetContainerType();
            // When the container section was never built, srzId is null and the container type is
            // Plain.
            string srzId = m_aContainerSrzIDTextBox?.Text;

            try
            {
                fOkay = Model.ExportSepaFile(aMasterPaymt, sFilePath,
                                             aSepaPainInfo.MessageInfo, nContainerType, srzId);
            }
            catch (Exception ex)
            {
                App.Singleton.Logging.Exception(ex, "ExportSepaFile");
            }

            if (fOkay)
            {
                // When the user ticked the checkbox, the master payment's state is set to
                // AllPaymtsForExport, but only after a successful export.
                if (m_aMarkAsSentCheckBox.Checked)
                    aMasterPaymt.State = AcctPaymtState.AllPaymtsForExport;
            }
            else
            {
                // Show user error message.
                ShowAlert(null, Txt.Get("SepaExportPanel_ExportFailed"), null);
            }

            return fOkay;
        }

        private OnlineContactEbicsContainerType _GetContainerType()
        {
            // Returns Plain when the combo box does not exist or has no selection. Otherwise the
            // selected object is unboxed to the enum.
            object aSelectedObj = m_aContainerTypeComboBox?.SelectedObject;
            if (aSelectedObj == null)
                return OnlineContactEbicsContainerType.Plain;

            return (OnlineContactEbicsContainerType) aSelectedObj;
        }

        private PaymtSchemeType m_nSchemeType;
        /// <summary>
        /// Supplies the minimum and maximum schedule dates for the chosen scheme, which the picker
        /// uses as its range.
        /// </summary>
        private PaymtLimits m_aLimits; 
        private Boolean m_fIsDirDeb;
        private Boolean m_fWithSRZ;

        private FormSelectorComponent m_aMessageInfoSelector;
        private FormStaticComponent m_aMessageInfoDescLabel;

        private FormComponent m_aOrderHeader;
        private FormTextComponent m_aInitiatorNameTextBox;
        private FormSelectorComponent m_aBatchBookingSelector;
        private FormTextComponent m_aPmtInfIdTextBox;

        private FormDateComponent m_aScheduleDatePicker;
        /// <summary>
        /// Null unless the scheme is a direct debit, as is the sequence-type selector.
        /// </summary>
        private FormTextComponent m_aCreditorIdTextBox;
        private FormSelectorComponent m_aSequenceTypeSelector;

        private FormSelectorComponent m_aContainerTypeComboBox;
        private FormTextComponent m_aContainerSrzIDTextBox;

        private FormFileSaveComponent m_aFileSaveComp;
        private FormCheckBoxComponent m_aMarkAsSentCheckBox;

        #endregion
    }
}
