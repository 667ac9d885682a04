/*
 * Shows a direct-debit mandate in a form. OnFormCreate lays out the components once, OnFormFillIn
 * copies a Mandate's values into them and hides sections that have no data, and OnFormReadOut
 * writes back the creditor name and category. Almost every field is disabled, so the mandatory
 * name and the category are the user's only inputs. Fill-in and read-out both cast their object to
 * Mandate, so the host must pass one.
 */
using Foundation;
using AppKit;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
    public sealed class MandatePanel : BankingPanelImpl
    {
        /// <summary>
        /// Holds the mandate's CreditorName; together with m_aCategoryComp it is the only component
        /// read back into the mandate.
        /// </summary>
        FormTextComponent m_aUserNameTextComp;
        FormStaticComponent m_aPayeeNameStaticComp;
        FormStaticComponent m_aPurposeStaticComp;

        FormTextComponent m_aMandateIdTextComp;
        FormTextComponent m_aCreditorIdTextComp;
        FormTextComponent m_aAcctIBANTextComp;
        FormTextComponent m_aAcctNameTextComp;

        /// <summary>
        /// Headings are kept as fields so OnFormFillIn can hide them together with their rows.
        /// </summary>
        FormComponent m_aPeriodHeading;
        FormTextComponent m_aMonthPeriodTextComp;
        FormTextComponent m_aMonthAverageTextComp;

        FormComponent m_aEntriesHeading;
        FormTextComponent m_aTotalCountTextComp;
        FormTextComponent m_aLastAmountTextComp;
        FormTextComponent m_aLastCollectionDateTextComp;

        CategoryComponent m_aCategoryComp;


        internal MandatePanel(Model aModel) : base(aModel) 
		{
		}


        // --- Remaining book-keeping ---

        protected override void OnFormCreate()
        {
            // Components are added in display order, and each display-only field is disabled right
            // after it is added.
            AddHeader(Txt.Get("MandatePanel_CreditorHeading"));
            m_aUserNameTextComp = AddTextComponent(Txt.Get("MandatePanel_NameLabel"), FormTextInputMode.Words);
			m_aUserNameTextComp.Mandatory = true;
			// Static components start empty and receive the statement payee name and purpose in
			// OnFormFillIn.
			m_aPayeeNameStaticComp = AddStaticComponent("");
            m_aPurposeStaticComp = AddStaticComponent("");

            AddHeader(Txt.Get("MandatePanel_DetailsHeading"));
            m_aMandateIdTextComp = AddTextComponent(Txt.Get("MandatePanel_MandateIdLabel"));
            m_aMandateIdTextComp.Enabled = false;
            m_aCreditorIdTextComp = AddTextComponent(Txt.Get("MandatePanel_CreditorIdLabel"));
            m_aCreditorIdTextComp.Enabled = false;
            m_aAcctIBANTextComp = AddTextComponent(Txt.Get("MandatePanel_AcctLabel"));
            m_aAcctIBANTextComp.Enabled = false;
            m_aAcctNameTextComp = AddTextComponent("");
            m_aAcctNameTextComp.Enabled = false;

            m_aPeriodHeading = AddHeader(Txt.Get("MandatePanel_PeriodHeading"));
            m_aMonthPeriodTextComp = AddTextComponent(Txt.Get("MandatePanel_MonthPeriodLabel"));
            m_aMonthPeriodTextComp.Enabled = false;
            m_aMonthAverageTextComp = AddTextComponent(Txt.Get("MandatePanel_MonthAverageLabel"));
            m_aMonthAverageTextComp.Enabled = false;

            m_aEntriesHeading = AddHeader(Txt.Get("MandatePanel_EntriesHeading"));
            m_aTotalCountTextComp = AddTextComponent(Txt.Get("MandatePanel_TotalCountLabel"));
            m_aTotalCountTextComp.Enabled = false;
            m_aLastAmountTextComp = AddTextComponent(Txt.Get("MandatePanel_LastAmountLabel"));
            m_aLastAmountTextComp.Enabled = false;
            m_aLastCollectionDateTextComp = AddTextComponent(Txt.Get("MandatePanel_LastCollectionDateLabel"));
            m_aLastCollectionDateTextComp.Enabled = false;

            // Stored for fill-in and read-out, which both skip it when null.
            m_aCategoryComp = AddCategorySection();
        }



        protected override void OnFormFillIn(object aObject)
        {
            // Throws InvalidCastException if the host passes anything other than a Mandate.
            Mandate aMandate = (Mandate)aObject;

            FormTitle = aMandate.Caption;

            m_aUserNameTextComp.Text = aMandate.CreditorName;
            m_aPayeeNameStaticComp.Text = aMandate.StmtPayeeName;
            m_aPurposeStaticComp.Text = aMandate.StmtPurpose;

            if (m_aCategoryComp != null)
            {
                m_aCategoryComp.Text = aMandate.UserCategory;
            }

            m_aMandateIdTextComp.Text = aMandate.MandateId;
            m_aCreditorIdTextComp.Text = SepaCreditorID.Format(aMandate.CreditorId);

            // A MonthPeriod of zero means there is no period data, so the heading and both rows
            // are hidden rather than left blank.
            if (aMandate.MonthPeriod != 0)
            {
                m_aMonthPeriodTextComp.Text = aMandate.MonthPeriodDescription;
                m_aMonthAverageTextComp.Text = ModelAmount.FormatCurrency(aMandate.MonthAverage, aMandate.CurrencyCode);
            }
            else
            {
                m_aPeriodHeading.Visible = false;
                m_aMonthPeriodTextComp.Visible = false;
                m_aMonthAverageTextComp.Visible = false;
            }

            // LastAcct and the last-collection values are read only when TotalCount is above zero.
            // With zero collections the entries section is hidden and the account fields are
            // cleared, though those two stay visible.
            if (aMandate.TotalCount > 0)
            {
                Acct aOwnAcct = aMandate.LastAcct;
                m_aAcctIBANTextComp.Text = SepaIBAN.Format(aOwnAcct.IBAN);
                m_aAcctNameTextComp.Text = aOwnAcct.AcctName;
                m_aTotalCountTextComp.Text = aMandate.TotalCount.ToString();
                m_aLastAmountTextComp.Text = ModelAmount.FormatCurrency(aMandate.LastAmount, aMandate.CurrencyCode);
                m_aLastCollectionDateTextComp.Text = aMandate.LastCollectionDate.ToShortDateString();
            }
            else
            {
                // No collections for this mandate yet
                m_aAcctIBANTextComp.Text = null;
                m_aAcctNameTextComp.Text = null;
                m_aEntriesHeading.Visible = false;
                m_aTotalCountTextComp.Visible = false;
                m_aLastAmountTextComp.Visible = false;
                m_aLastCollectionDateTextComp.Visible = false;
            }
        }



        protected override void OnFormReadOut(object aObject)
        {
            Mandate aMandate = (Mandate)aObject;

            // The writes are bracketed by BeginUpdate and EndUpdate; only CreditorName and
            // UserCategory change, since every other field is disabled.
            aMandate.BeginUpdate();
            aMandate.CreditorName = m_aUserNameTextComp.Text;

            if (m_aCategoryComp != null)
            {
                aMandate.UserCategory = m_aCategoryComp.Text;
            }
            aMandate.EndUpdate();
        }
    }
}
