/*
 * Base class for text components that pick a payee. It holds the payee list, the payee type used
 * for new payees and the options, and each setter raises its change event only when the value
 * differs. FilteredPayees is recomputed on every read from the current text, and every text change
 * raises FilteredPayeesChanged so listeners can refresh. Subclasses implement SelectPayee.
 * NewPayee opens the payee panel and raises PayeeSelected from its callback. A static helper
 * builds a payee from clipboard text by mining an IBAN, the largest two-decimal amount, a company
 * name and a purpose made from client and invoice numbers.
 */
using System;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;
using Galvira.VisionML.Banking;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Carries the chosen payee for PayeeSelected.
    /// </summary>
    public class PayeeEventArgs : EventArgs
    {
        private Payee m_aPayee;

        public PayeeEventArgs(Payee aPayee)
        {
            m_aPayee = aPayee;
        }

        public Payee Payee
        {
            get
            {
                return m_aPayee;
            }
        }
    }

    public abstract class PayeeComponent : FormTextBaseComponent
    {
        // Implementation.

        protected PayeeComponent(FormPanelImpl aParentFormPanel)
            : base(aParentFormPanel)
        {
        }

        public Payee[] Payees
        {
            get
            {
                return m_vPayees;
            }
            set
            {
                // This is a reference comparison, so assigning the same array instance raises
                // nothing even if its contents changed.
                if (value != m_vPayees)
                {
                    m_vPayees = value;

                    // The filtered list depends on the payees, so both events fire.
                    OnPayeesChanged(EventArgs.Empty);
                    OnFilteredPayeesChanged(EventArgs.Empty);
                }
            }
        }

        public PayeeTypes PayeeType
        {
            get
            {
                return m_nPayeeType;
            }
            set
            {
                if (value != m_nPayeeType)
                {
                    m_nPayeeType = value;
                    OnPayeeTypeChanged(EventArgs.Empty);
                }
            }
        }

        public PayeeComponentOptions Options
        {
            get
            {
                return m_nOptions;
            }
            set
            {
                if (value != m_nOptions)
                {
                    m_nOptions = value;
                    OnOptionsChanged(EventArgs.Empty);
                }
            }
        }

        public Payee[] FilteredPayees
        {
            get
            {
                // Stays null when no payees are set, whatever the text.
                Payee[] aFilteredPayees = null;

                if (m_vPayees != null)
                {
                    String sText = Model.Trim(Text);
                    if (sText == null)
                    {
                        // When Model.Trim yields null for the text, the whole list is returned
                        // unfiltered.
                        aFilteredPayees = m_vPayees;
                    }
                    else
                    {
                        // The type mask has every bit set except HasPresetTemplates. unchecked
                        // permits the cast of the complemented value.
                        aFilteredPayees = Galvira.FinModel.Payees.FilterPayees(m_vPayees, unchecked((PayeeTypes)~PayeeTypes.HasPresetTemplates), sText);
                    }
                }
                return aFilteredPayees;
            }
        }

        public static Payee GetClipboardPayee()
        {
            String sText = App.Singleton.Clipboard.GetText();

            // Empty or whitespace-only clipboard text yields no payee.
            if (String.IsNullOrWhiteSpace(sText))
                return null;

            if (sText.Length > 30000)
            {
                // Large text, not an invoice.
                return null;
            }

            PaymtGrab aPaymtGrab = _ExtractPaymtGrab(sText);

            if (aPaymtGrab == null)
                return null;

            // The grabbed payee is created with NoType rather than with a component's PayeeType,
            // since this method is static.
            Payee aPayee = new Payee(ModelSession.Singleton.Model, aPaymtGrab, PayeeTypes.NoType);
            return aPayee;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // The base handling runs first, so listeners see the new text when they read
            // FilteredPayees.
            OnFilteredPayeesChanged(e);
        }

        public abstract void SelectPayee(Payee aPayee);

        public event EventHandler<PayeeEventArgs> PayeeSelected;

        protected virtual void OnPayeeSelected(PayeeEventArgs e)
        {
            if (PayeeSelected != null)
                PayeeSelected(this, e);
        }

        public event EventHandler PayeesChanged;

        protected virtual void OnPayeesChanged(EventArgs e)
        {
            if (PayeesChanged != null)
                PayeesChanged(this, e);
        }

        public event EventHandler PayeeTypeChanged;

        protected virtual void OnPayeeTypeChanged(EventArgs e)
        {
            if (PayeeTypeChanged != null)
                PayeeTypeChanged(this, e);
        }

        public event EventHandler OptionsChanged;

        protected virtual void OnOptionsChanged(EventArgs e)
        {
            if (OptionsChanged != null)
                OptionsChanged(this, e);
        }

        public event EventHandler FilteredPayeesChanged;

        protected virtual void OnFilteredPayeesChanged(EventArgs e)
        {
            if (FilteredPayeesChanged != null)
                FilteredPayeesChanged(this, e);
        }

        protected void NewPayee()
        {
            // This assumes the hosting form is a BankingPanel. The new payee takes this
            // component's PayeeType.
            BankingPanel aBankingPanel = (BankingPanel)Form;
            Payee aPayee = new Payee(aBankingPanel.Model, PayeeType);

            // The callback raises PayeeSelected with the same payee object that was handed to
            // ShowForm. When it runs is decided by PayeePanel.ShowForm.
            PayeePanel.ShowForm(aBankingPanel, aPayee, FormMode.New, () =>
            {
                OnPayeeSelected(new PayeeEventArgs(aPayee));
            });
        }

        private static PaymtGrab _ExtractPaymtGrab(String sText)
        {
            if (String.IsNullOrEmpty(sText))
                return null;
            PaymtGrab aPaymtGrab = new PaymtGrab(PaymtGrabSource.OsClipboard);

            // Only the first IBAN is used. Text without any IBAN returns null, so it never becomes
            // a payee.
            String[] asIBANs = DataMine.GrabIBANs(sText);
            if (asIBANs != null && asIBANs.Length > 0)
                aPaymtGrab.IBAN = asIBANs[0];
            if (String.IsNullOrEmpty(aPaymtGrab.IBAN))
                return null;

            // Sometimes Data Mining with OCR might produce invalid amounts with high precision numbers.
            // We only consider amounts with 2 decimal places.
            decimal[] anAmounts = DataMine.GetAmountsWith2DP(sText);
            // decimal.MinValue marks that no amount was found, and the largest amount is kept. For
            // example, amounts 12.50 and 99.00 give 99.00. With no amounts, Amount is left unset.
            decimal nMaxAmount = decimal.MinValue;
            if (anAmounts == null)
                anAmounts = new decimal[0];
            foreach (decimal nAmount in anAmounts)
            {
                if (nMaxAmount < nAmount)
                    nMaxAmount = nAmount;
            }
            if (nMaxAmount != decimal.MinValue)
                aPaymtGrab.Amount = nMaxAmount;

            String[] asNames = DataMine.GetCompanyNames(sText);
            if (asNames != null && asNames.Length > 0)
                aPaymtGrab.Name = asNames[0];

            // The purpose is built as "Kd <client number>", followed after a space by "Rg
            // <reference>". The first client reference is preferred over an invoice number. For
            // example, client number 4711 and invoice number A-15 with no references give "Kd 4711
            // Rg A-15".
            String sPoS = String.Empty;

            String sClientNumber = DataMine.GrabClientNumber(sText);
            if (!String.IsNullOrEmpty(sClientNumber))
                sPoS += "Kd " + sClientNumber;

            String[] asClientReferences = DataMine.GrabClientReferences(sText);
            if (asClientReferences != null && asClientReferences.Length > 0)
            {
                if (!String.IsNullOrEmpty(sPoS))
                    sPoS += " ";
                sPoS += "Rg " + asClientReferences[0];
            }
            else
            {
                String sInvoiceNumber = DataMine.GrabInvoiceNumber(sText);
                if (!String.IsNullOrEmpty(sInvoiceNumber))
                {
                    if (!String.IsNullOrEmpty(sPoS))
                        sPoS += " ";
                    sPoS += "Rg " + sInvoiceNumber;
                }
            }

            if (!String.IsNullOrEmpty(sPoS))
                aPaymtGrab.PaymtPurpose = new SwiftTextLines(sPoS);

            return aPaymtGrab;
        }

        private Payee[] m_vPayees;
        /// <summary>
        /// New components default to payees with outgoing credit transfer templates, and NewPayee
        /// uses this type.
        /// </summary>
        private PayeeTypes m_nPayeeType = PayeeTypes.HasCreditTransferOutTemplates;
        private PayeeComponentOptions m_nOptions;
    }
}
