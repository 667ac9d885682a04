/*
 * Edits one invoice in a form. OnFormCreate builds the components and wires their change events,
 * and OnFormFillIn copies an Invoice into them. OnFormReadOut writes them back inside a
 * BeginUpdate/EndUpdate pair, and OnFormAddObject adds a new invoice to the model. The dunning
 * section exists only for accounts receivable, so its component fields are otherwise null and
 * every later use checks for that. Changes to dates, amounts, currency and dunning inputs all lead
 * to _UpdateDunning, which recomputes the charge and interest held in two fields and then calls
 * _UpdateAmountOpen to show the remaining amount under the amount paid field.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.World;

namespace Galvira.BankingForms
{

    /// <summary>
    /// The form for entering information about an invoice.
    /// </summary>
	public sealed class InvoicePanel : BankingPanelImpl
	{
        /// <summary>
        /// The type or direction of this invoice: outgoing or incoming.
        /// </summary>
         private InvoiceType m_nInvoiceType;

        /// <summary>
        /// Items hold InvoiceStateConverter codes as their objects; fill-in and read-out exchange
        /// those codes with the invoice, and the change handler compares the selected code with
        /// "PAID".
        /// </summary>
        private FormSelectorComponent m_aInvoiceStateSelector;
		/// <summary>
		/// Besides the amount paid, its Balance line is where _UpdateAmountOpen shows how much is
		/// still open or overpaid.
		/// </summary>
		private FormCalcPadComponent m_aAmountPaidCalcPad;
		private PayeeComponent m_aPayerSelector;
		private FormTextComponent m_aCustomerNumberTextBox;
		private FormTextComponent m_aInvoiceNumberTextBox;
		private FormDateComponent m_aInvoiceDatePicker;
		private FormCalcPadComponent m_aInvoiceAmountCalcPad;
		private FormDateComponent m_aDueDateSelector;
		/// <summary>
		/// This selector and the dunning fields below it are created only for AccountsReceivable
		/// invoices and stay null for any other type, so each use of them is guarded.
		/// </summary>
		private FormDateComponent m_aDunningDateSelector;
		private FormSelectorComponent m_aDunningLevelSelector;
		private FormCalcPadComponent m_aDunningChargeCalcPad;
		private FormComponent m_aDunningInterestInfo;
		private FormCalcPadComponent m_aDunningInterestPercentCalcPad;
		private CategoryComponent m_aCategorySelector;
		private FormTextComponent m_aNotesTextBox;

        /// <summary>
        /// Last results of _UpdateDunning. Both are reset to zero at its start and stay zero below
        /// FirstDunning or without a dunning section. They feed the total in _UpdateAmountOpen and
        /// the PAID preset.
        /// </summary>
        private decimal m_nDunningCharge;
        private decimal m_nDunningInterestAmount;


        /// <summary>
        /// Only stores the invoice type; OnFormCreate later reads it to decide whether to build the
        /// dunning section.
        /// </summary>
        internal InvoicePanel(
            Model   aModel,
            InvoiceType nInvoiceType)
            :
            base(aModel)
        {
            m_nInvoiceType = nInvoiceType;

            FormTitle = Txt.Get("InvoicePanel_Caption");
        }

        protected override void OnFormCreate()
        {
            AddHeader(InvoiceTypeConverter.ToDisplayString(m_nInvoiceType));

            m_aInvoiceStateSelector = AddSelectorComponent(Txt.Get("InvoicePanel_InvoiceState"));
            m_aInvoiceStateSelector.Mandatory = true;
            // Each item shows a display string and carries the state's code, which is what
            // SelectedObject reads and writes.
            __AddInvoiceState(Galvira.FinModel.InvoiceState.Open);
            __AddInvoiceState(Galvira.FinModel.InvoiceState.Paid);
            __AddInvoiceState(Galvira.FinModel.InvoiceState.Reversed);
            __AddInvoiceState(Galvira.FinModel.InvoiceState.Uncollectable);
            m_aInvoiceStateSelector.SelectedIndexChanged += InvoiceStateSelector_SelectedIndexChanged;

            // Not mandatory, so an invoice can be saved without any amount paid.
            m_aAmountPaidCalcPad = AddCalcPadComponent(Txt.Get("InvoicePanel_AmountPaid"));
            m_aAmountPaidCalcPad.AmountChanged += AmountPaidCalcPad_AmountChanged;

            AddHeader(Txt.Get("InvoicePanel_InvoiceHeading"));

            m_aPayerSelector = AddPayeeComponent(Txt.Get("InvoicePanel_PayerName"));
            m_aPayerSelector.Mandatory = true;
            m_aPayerSelector.Payees = Model.Payees.GetPayees(PayeeTypes.Payee | PayeeTypes.Payee, null);
            m_aPayerSelector.Options = PayeeComponentOptions.AllowCreatePayee;
            // Picking a payee fills the name, customer number and, if present, the category.
            m_aPayerSelector.PayeeSelected += PayerSelector_PayeeSelected;

            m_aCustomerNumberTextBox = AddTextComponent(Txt.Get("InvoicePanel_CustomerNumber"));

            // The Random accessory opens the reference generator through
            // InvoiceNumberTextBox_AccessoryClick, which writes the generated number back here.
            m_aInvoiceNumberTextBox = AddTextComponent(
                Txt.Get("InvoicePanel_InvoiceNumber"),
                FormTextInputMode.Default,
                FormAccessory.Random);
            m_aInvoiceNumberTextBox.Mandatory = true;
            m_aInvoiceNumberTextBox.AccessoryClick += InvoiceNumberTextBox_AccessoryClick;


            m_aInvoiceDatePicker = AddDatePickerComponent(Txt.Get("InvoicePanel_InvoiceDate"));
            m_aInvoiceDatePicker.Mandatory = true;
            m_aInvoiceDatePicker.DateChanged += InvoiceDatePicker_DateChanged;

            m_aInvoiceAmountCalcPad = AddCalcPadComponent(Txt.Get("InvoicePanel_InvoiceAmount"));
            m_aInvoiceAmountCalcPad.Mandatory = true;
            m_aInvoiceAmountCalcPad.NonZero = true;
            // The chosen prefix is the invoice currency. It is saved as CurrencyCode and sets the
            // decimals and formatting of the interest and open amount texts.
            m_aInvoiceAmountCalcPad.PrefixChoices = WorldInfo.GetCurrencyCodes(WorldCurrencyTypes.Active);
            m_aInvoiceAmountCalcPad.AmountChanged += InvoiceAmountCalcPad_AmountChanged;
            // A currency change reruns _UpdateDunning, because interest rounding and the formatted
            // amounts depend on the currency.
            m_aInvoiceAmountCalcPad.PrefixChoiceChanged += InvoiceAmountCalcPad_PrefixChoiceChanged;

            m_aDueDateSelector = AddDatePickerComponent(Txt.Get("InvoicePanel_DueDate"));
            m_aDueDateSelector.DateChanged += DueDateSelector_DateChanged;
            
            // Only receivable invoices get dunning components. For other types the fields stay
            // null, and _UpdateDunning then just refreshes the open amount.
            if (m_nInvoiceType == InvoiceType.AccountsReceivable)
            {
                AddHeader(Txt.Get("InvoicePanel_DunningHeading"));

                m_aDunningDateSelector = AddDatePickerComponent(Txt.Get("InvoicePanel_DunningDate"));
                m_aDunningDateSelector.DateChanged += DunningDateSelector_DateChanged;

                m_aDunningLevelSelector = AddSelectorComponent(Txt.Get("InvoicePanel_DunningLevel"));
                m_aDunningLevelSelector.SelectedIndexChanged += DunningLevelSelector_SelectedIndexChanged;
                // The order follows the enum from DemandNote to Collection. The level comparisons in
                // _UpdateDunning and the date handler depend on that enum order.
                __AddDunningLevel(InvoiceDunningLevel.DemandNote);
                __AddDunningLevel(InvoiceDunningLevel.FirstDunning);
                __AddDunningLevel(InvoiceDunningLevel.SecondDunning);
                __AddDunningLevel(InvoiceDunningLevel.LastDunning);
                __AddDunningLevel(InvoiceDunningLevel.LegalDunning);

                m_aDunningChargeCalcPad = AddCalcPadComponent(Txt.Get("InvoicePanel_DunningCharge"));
                // Charge, interest info and interest percent start hidden; _UpdateDunning shows
                // them once the level is FirstDunning or higher.
                m_aDunningChargeCalcPad.Visible = false;
                m_aDunningChargeCalcPad.AmountChanged += DunningChargeCalcPad_AmountChanged;

                m_aDunningInterestInfo = AddSmallText(Txt.Get("InvoicePanel_DunningInterestInfo"));
                m_aDunningInterestInfo.Visible = false;

                m_aDunningInterestPercentCalcPad = AddCalcPadComponent(Txt.Get("InvoicePanel_DunningInterestPercent"));
                // The percent pad shows a percent sign instead of a currency, and its Balance line
                // later holds the computed interest text.
                m_aDunningInterestPercentCalcPad.CurrencySymbol = "%";
                m_aDunningInterestPercentCalcPad.Balance = string.Empty;
                m_aDunningInterestPercentCalcPad.Visible = false;
                m_aDunningInterestPercentCalcPad.AmountChanged += DunningInterestPercentCalcPad_AmountChanged;
            }

            // AddCategorySection can return null. A divider then takes its place, and every
            // category use checks for null.
            m_aCategorySelector = AddCategorySection();
            if (m_aCategorySelector == null)
            {
                AddDivider();
            }

            m_aNotesTextBox = AddTextComponent(Txt.Get("InvoicePanel_Notes"), FormTextInputMode.Text);


            // Local helpers add one selector item each, pairing the converter's display string
            // with its code.
            void __AddInvoiceState(InvoiceState nState)
            {
                m_aInvoiceStateSelector.AddItem(
                    InvoiceStateConverter.ToDisplayString(nState),
                    InvoiceStateConverter.ToCode(nState));
            }

            void __AddDunningLevel(InvoiceDunningLevel nLevel)
            {
                m_aDunningLevelSelector.AddItem(
                    InvoiceDunningLevelConverter.ToDisplayString(nLevel),
                    InvoiceDunningLevelConverter.ToCode(nLevel));
            }
        }

        protected override void OnFormFillIn(
            object  aObject)
        {
            Invoice aInvoice = (Invoice)aObject;

            // The state and dunning date handlers check FormFillingIn, so loading the stored state
            // or dunning date neither overwrites the amount paid nor advances the level.
            m_aInvoiceStateSelector.SelectedObject = aInvoice.InvoiceStateCode;
            m_aAmountPaidCalcPad.Amount = aInvoice.AmountPaid;
            m_aPayerSelector.Text = aInvoice.Name;
            m_aCustomerNumberTextBox.Text = aInvoice.CustomerNumber;
            m_aInvoiceNumberTextBox.Text = aInvoice.InvoiceNumber;
            m_aInvoiceDatePicker.Date = aInvoice.InvoiceDate;
            m_aInvoiceAmountCalcPad.PrefixChoice = aInvoice.CurrencyCode;
            m_aInvoiceAmountCalcPad.Amount = aInvoice.Amount;
            m_aDueDateSelector.Date = aInvoice.DueDate;
            if (m_aDunningDateSelector != null)
            {
                m_aDunningDateSelector.Date = aInvoice.DunningDate;
            }
            if (m_aDunningLevelSelector != null)
            {
                m_aDunningLevelSelector.SelectedObject = aInvoice.DunningLevelCode;
            }
            if (m_aDunningChargeCalcPad != null)
            {
                m_aDunningChargeCalcPad.Amount = aInvoice.DunningCharge;
            }
            if (m_aDunningInterestPercentCalcPad != null)
            {
                m_aDunningInterestPercentCalcPad.Amount = aInvoice.DunningInterestPercent;
            }
            if (m_aCategorySelector != null)
            {
                m_aCategorySelector.Text = aInvoice.UserCategory;
            }
            m_aNotesTextBox.Text = aInvoice.Notes;

            // With no Parent the payer field gets the default focus; otherwise the state selector
            // does.
            if (aInvoice.Parent == null)
            {
                SetDefaultComponent(m_aPayerSelector);
            }
            else
            {
                SetDefaultComponent(m_aInvoiceStateSelector);
            }
        }

        protected override void OnFormReadOut(
            object  aObject)
        {
            Invoice aInvoice = (Invoice)aObject;

            // All writes sit between BeginUpdate and EndUpdate. Dunning values are written only
            // when their components exist, so other invoice types keep their stored dunning data.
            aInvoice.BeginUpdate();

            aInvoice.InvoiceStateCode = (string)m_aInvoiceStateSelector.SelectedObject;
            aInvoice.AmountPaid = m_aAmountPaidCalcPad.Amount;
            aInvoice.Name = m_aPayerSelector.Text;
            aInvoice.CustomerNumber = m_aCustomerNumberTextBox.Text;
            aInvoice.InvoiceNumber = m_aInvoiceNumberTextBox.Text;
            aInvoice.InvoiceDate = m_aInvoiceDatePicker.Date;
            aInvoice.CurrencyCode = m_aInvoiceAmountCalcPad.PrefixChoice;
            aInvoice.Amount = m_aInvoiceAmountCalcPad.Amount;
            aInvoice.DueDate = m_aDueDateSelector.Date;
            if (m_aDunningDateSelector != null)
            {
                aInvoice.DunningDate = m_aDunningDateSelector.Date;
            }
            if (m_aDunningLevelSelector != null)
            {
                aInvoice.DunningLevelCode = (string)m_aDunningLevelSelector.SelectedObject;
            }
            if (m_aDunningChargeCalcPad != null)
            {
                aInvoice.DunningCharge = m_aDunningChargeCalcPad.Amount;
            }
            if (m_aDunningInterestPercentCalcPad != null)
            {
                aInvoice.DunningInterestPercent = m_aDunningInterestPercentCalcPad.Amount;
            }
            // Without a category section UserCategory is set to null.
            aInvoice.UserCategory = m_aCategorySelector?.Text;
            aInvoice.Notes = m_aNotesTextBox.Text;

            aInvoice.EndUpdate();
        }

        protected override void OnFormAddObject(
            object  aObject)
        {
            Invoice aInvoice = (Invoice)aObject;

            Model.Invoices.Add(aInvoice);
        }

        private void InvoiceStateSelector_SelectedIndexChanged(
            object  sender,
            EventArgs e)
        {
            // Skipped while filling in, so loading an invoice keeps its stored amount paid.
            if (FormFillingIn)
            {
                return;
            }

            // Choosing PAID presets the amount paid to the full total. For example, an amount of
            // 100 with a charge of 5 and interest of 1.20 gives 106.20.
            if (((string)m_aInvoiceStateSelector.SelectedObject) == "PAID")
            {
                m_aAmountPaidCalcPad.Amount = m_aInvoiceAmountCalcPad.Amount + m_nDunningCharge + m_nDunningInterestAmount;
            }
        }

        private void AmountPaidCalcPad_AmountChanged(object sender, EventArgs e)
        {
            _UpdateAmountOpen();
        }

        private void PayerSelector_PayeeSelected(object sender, PayeeEventArgs e)
        {
            Payee   aPayee = e.Payee;
            // A null payee in the event leaves all fields unchanged.
            if (aPayee != null)
            {
                m_aPayerSelector.Text = aPayee.Name;
                m_aCustomerNumberTextBox.Text = aPayee.CustomerNumber;
                if (m_aCategorySelector != null)
                {
                    m_aCategorySelector.Text = aPayee.UserCategory;
                }
            }
        }

        private void InvoiceNumberTextBox_AccessoryClick(object sender, EventArgs e)
        {
            // The generator form edits a ReferenceObject built from the invoice list and the
            // current number. On submit, ReferenceGeneratorPanel_FormSubmitted copies the
            // generated reference into the text box.
            ReferenceObject aReference = new ReferenceObject(Model.Invoices, m_aInvoiceNumberTextBox.Text);
            ReferenceGeneratorPanel aPanel = new ReferenceGeneratorPanel(
                Txt.Get("InvoicePanel_ReferenceGeneratorHeading"),
                Txt.Get("InvoicePanel_ReferenceGeneratorBodyText"));
            aPanel.FormSubmitted += ReferenceGeneratorPanel_FormSubmitted;
            ShowForm(aPanel, aReference, FormMode.Default);
        }

        private void ReferenceGeneratorPanel_FormSubmitted(object sender, FormPanelEventArgs e)
        {
            ReferenceObject aReference = (ReferenceObject)e.FormObject;

            m_aInvoiceNumberTextBox.Text = aReference.Reference.Reference;
        }

        /// <summary>
        /// This and the next three handlers only forward to _UpdateDunning, since the invoice date,
        /// amount, currency and due date all feed the interest and total.
        /// </summary>
        private void InvoiceDatePicker_DateChanged(object sender, System.EventArgs e)
        {
            _UpdateDunning();
        }

        private void InvoiceAmountCalcPad_AmountChanged(object sender, EventArgs e)
        {
           _UpdateDunning();
        }

        private void InvoiceAmountCalcPad_PrefixChoiceChanged(object sender, EventArgs e)
        {
            _UpdateDunning();
        }

        private void DueDateSelector_DateChanged(object sender, EventArgs e)
        {
            _UpdateDunning();
        }

        private void DunningDateSelector_DateChanged(object sender, EventArgs e)
        {
            // Recomputes first, so the interest uses the new dunning date, then adjusts the level.
            _UpdateDunning();

            if (!FormFillingIn && m_aDunningLevelSelector != null)
            {
                // A cleared date (MinValue) also clears the level selection.
                if (m_aDunningDateSelector.Date == DateTime.MinValue)
                {
                    m_aDunningLevelSelector.Text = null;
                }
                else if (m_aDunningDateSelector.Date >= DateTime.Today)
                {
                    // Editor wants to progress to the next dunning level.
                    // Figure out what it's supposed to be.

                    InvoiceDunningLevel nLevel = ((Invoice)FormObject).DunningLevel;

                    // The next level comes from the invoice's saved level, not the selector.
                    // Repeated date changes therefore pick the same level, one step past what was
                    // saved, e.g. a saved FirstDunning gives SecondDunning, and LegalDunning is
                    // never exceeded.
                    if (nLevel < InvoiceDunningLevel.LegalDunning)
                    {
                        nLevel = nLevel + 1;
                        m_aDunningLevelSelector.SelectedObject = InvoiceDunningLevelConverter.ToCode(nLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Level changes rerun the computation, which also shows or hides the charge and interest
        /// inputs.
        /// </summary>
        private void DunningLevelSelector_SelectedIndexChanged(
            object  sender,
            EventArgs e)
        {
            _UpdateDunning();
        }

        private void DunningChargeCalcPad_AmountChanged(object sender, EventArgs e)
        {
            _UpdateDunning();
        }

        private void DunningInterestPercentCalcPad_AmountChanged(object sender, EventArgs e)
        {
            _UpdateDunning();
        }

        private void _UpdateDunning()
        {
            // Both results are reset first, so the early return or a level below FirstDunning
            // leaves them at zero for _UpdateAmountOpen.
            m_nDunningCharge = 0.0m;
            m_nDunningInterestAmount = 0.0m;

            if (m_aDunningLevelSelector == null)
            {
                _UpdateAmountOpen();
                return;
            }

            InvoiceDunningLevel nDunningLevel = InvoiceDunningLevelConverter.FromCode((string)m_aDunningLevelSelector.SelectedObject);

            string sCurrencyCode = m_aInvoiceAmountCalcPad.PrefixChoice;

            // A DemandNote carries no charge or interest. Only First and higher levels add to the
            // amount owed.
            if (nDunningLevel >= InvoiceDunningLevel.FirstDunning)
            {
                m_aDunningChargeCalcPad.Visible = true;
                m_aDunningInterestInfo.Visible = true;
                m_aDunningInterestPercentCalcPad.Visible = true;

                // The currency's decimal places are passed to the interest computation.
                int nCurrencyDecimals = WorldInfo.GetCurrencyDecimals(sCurrencyCode);

                m_nDunningCharge = m_aDunningChargeCalcPad.Amount;

                // Interest runs from the default date, derived from the invoice and due dates, to
                // the dunning date, on the invoice amount alone without the charge.
                DateTime dtInDefault = Invoice.DetermineInDefaultDate(
                    m_aInvoiceDatePicker.Date,
                    m_aDueDateSelector.Date);

                m_nDunningInterestAmount = Invoice.ComputeInterestAmount(
                    dtInDefault,
                    m_aDunningDateSelector.Date,
                    m_aInvoiceAmountCalcPad.Amount,
                    m_aDunningInterestPercentCalcPad.Amount,
                    nCurrencyDecimals);

                string sInterestInfo = null;
                // Interest text is built only for a positive amount; otherwise Balance is set to
                // null.
                if (m_nDunningInterestAmount > decimal.Zero)
                {
                    sInterestInfo = Txt.Format(
                        "InvoicePanel_DunningInterestAmount",
                        dtInDefault.ToShortDateString(),
                        ModelAmount.FormatCurrency(m_nDunningInterestAmount, sCurrencyCode));
                }
                m_aDunningInterestPercentCalcPad.Balance = sInterestInfo;

            }
            else
            {
                // Hiding keeps the entered charge and percent, which read-out still saves, but
                // they no longer count in the open amount.
                m_aDunningChargeCalcPad.Visible = false;
                m_aDunningInterestInfo.Visible = false;
                m_aDunningInterestPercentCalcPad.Visible = false;
            }

            _UpdateAmountOpen();

        }

        /// <summary>
        /// The total is the invoice amount plus dunning charge and interest, and the open amount is
        /// the total minus the amount paid. For example, a total of 106.20 with 100 paid leaves
        /// 6.20, shown with the positive text, while 110 paid gives -3.80, shown as 3.80 with the
        /// negative text. A total of zero or less blanks the line and returns 0.
        /// </summary>
        private decimal _UpdateAmountOpen()
        {
            decimal nAmountTotal = m_aInvoiceAmountCalcPad.Amount + m_nDunningCharge + m_nDunningInterestAmount;

            decimal nAmountOpen = 0.0m;

            if (nAmountTotal > decimal.Zero)
            {
                nAmountOpen = nAmountTotal - m_aAmountPaidCalcPad.Amount;

                // The absolute value is formatted because the sign is expressed by choosing the
                // negative or positive text.
                string sAmount = ModelAmount.FormatCurrency(
                    Math.Abs(nAmountOpen),
                    m_aInvoiceAmountCalcPad.PrefixChoice);

                if (nAmountOpen < decimal.Zero)
                {
                    m_aAmountPaidCalcPad.Balance = Txt.Format(
                        "InvoicePanel_AmountOpenNegative",
                        sAmount);
                }
                else if (nAmountOpen == decimal.Zero)
                {
                    m_aAmountPaidCalcPad.Balance = Txt.Get("InvoicePanel_AmountOpenZero");
                }
                else
                {
                    m_aAmountPaidCalcPad.Balance = Txt.Format(
                        "InvoicePanel_AmountOpenPositive",
                        sAmount);
                }
            }
            else
            {
                m_aAmountPaidCalcPad.Balance = string.Empty;
            }

            return nAmountOpen;
        }

    }
}
