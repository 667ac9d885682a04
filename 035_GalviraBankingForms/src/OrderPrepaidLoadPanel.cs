/*
 * Edits a prepaid phone-load order: the user picks an ordering account, then a provider offered by
 * that account's contact, enters a phone number, and picks one of the provider's fixed amounts.
 * Changing the account rebuilds the provider list from the contact's "Providers" order parameter
 * and keeps the previous provider when its token is still offered. Changing the account or the
 * provider rebuilds the amount list. Fill-in, validation and read-out all work on the same
 * OrderPrepaidLoad object. Read-out does no null or range check of its own, so it depends on the
 * provider, amount index and phone number that validation accepts.
 */
using System;
using System.Collections.Generic;

using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    public class OrderPrepaidLoadPanel : BankingPanelImpl
    {
        public OrderPrepaidLoadPanel(Model aModel, Acct[] vOrderAccts)
            : base(aModel)
        {
            // Kept until OnFormCreate hands these accounts to the account selector.
            m_vOrderAccts = vOrderAccts;
            // The currency is fixed at construction: the code labels the amount selector, and the
            // decimal count drives every amount formatting in fill-in and in _UpdateAmounts.
            m_sCurrencyCode = "EUR";
            m_nCurrencyDecimals = 2;
        }

        // UI.

        protected override void OnFormCreate()
        {
            FormTitle = OutboxOrderTypeConverter.GetOrderTypeText(OutboxOrderType.PrepaidLoad);

            m_aAcctSelectorComp = AddAcctSelectorComponent();
            m_aAcctSelectorComp.Accts = m_vOrderAccts;
            m_aAcctSelectorComp.Mandatory = true;
            // The handler ignores changes raised while FormFillingIn is true, because OnFormFillIn
            // runs the same updates itself in a fixed order.
            m_aAcctSelectorComp.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;

            AddHeader(Txt.Get("OrderPrepaidLoadPanel_ProviderHeader"));

            m_aProviderSelectorComp = AddSelectorComponent(Txt.Get("OrderPrepaidLoadPanel_ProviderLabel"));
            m_aProviderSelectorComp.Mandatory = true;
            m_aProviderSelectorComp.ItemSelected += ProviderSelectorComp_ItemSelected;

            m_aPhoneNumberTextComp = AddTextComponent(
                Txt.Get("OrderPrepaidLoadPanel_PhoneNumberLabel"),
                FormTextInputMode.Numeric
                );
            m_aPhoneNumberTextComp.Mandatory = true;
            // Rewriting the text on focus loss shows the user the packed number that read-out will
            // store.
            m_aPhoneNumberTextComp.LostFocus += PhoneNumberTextComp_LostFocus;

            AddHeader(Txt.Get("OrderPrepaidLoadPanel_AmountHeader"));

            m_aAmountSelectorComp = AddSelectorComponent(m_sCurrencyCode);
            m_aAmountSelectorComp.Mandatory = true;

            // Fill-in and read-out check this field for null, so the category section is treated
            // as optional.
            m_aCategoryComp = AddCategorySection();
        }

        // Interface.

        protected override void OnFormFillIn(Object aObject)
        {
            OrderPrepaidLoad aOrderPrepaidLoad = (OrderPrepaidLoad)aObject;

            // The account must be set first, because _UpdateProviders reads the selected account
            // to find the contact's providers.
            m_aAcctSelectorComp.SelectedAcct = aOrderPrepaidLoad.OrderingCustAcct;
            // Providers must be in place before _UpdateAmounts, which builds the amount list from
            // the selected provider.
            _UpdateProviders(aOrderPrepaidLoad.ProviderToken);
            m_aPhoneNumberTextComp.Text = aOrderPrepaidLoad.PhoneNumber;
            _UpdateAmounts();
            // A zero or negative stored amount leaves whatever _UpdateAmounts selected. A positive
            // one is formatted exactly like the list entries, so the text matches one of them.
            if (aOrderPrepaidLoad.Amount > 0)
                m_aAmountSelectorComp.Text = ModelAmount.FormatAmount(aOrderPrepaidLoad.Amount, m_nCurrencyDecimals);
            if (m_aCategoryComp != null)
                m_aCategoryComp.Text = aOrderPrepaidLoad.Category;
        }

        protected override void OnFormReadOut(Object aObject)
        {
            OrderPrepaidLoad aOrderPrepaidLoad = (OrderPrepaidLoad)aObject;

            aOrderPrepaidLoad.OrderingCustAcct = m_aAcctSelectorComp.SelectedAcct;

            // The cast and the indexing below assume validation has passed. A null provider or an
            // out-of-range index would throw here.
            PrepaidProvider aProvider = (PrepaidProvider)m_aProviderSelectorComp.SelectedObject;
            aOrderPrepaidLoad.ProviderID = aProvider.ProviderID;
            aOrderPrepaidLoad.Provider = aProvider;
            // The number is packed again here because LostFocus may not have run since the last
            // edit.
            String sPhoneNumber = OrderPrepaidLoad.PackPhoneNumber(m_aPhoneNumberTextComp.Text);
            aOrderPrepaidLoad.PhoneNumber = sPhoneNumber;
            aOrderPrepaidLoad.Amount = aProvider.FixedLoadAmounts[m_aAmountSelectorComp.SelectedIndex];
            // This is the same currency code that the constructor sets for display.
            aOrderPrepaidLoad.CurrencyCode = "EUR";

            if (m_aCategoryComp != null)
                aOrderPrepaidLoad.Category = m_aCategoryComp.Text;
        }

        protected override String OnFormValidate(Object aObject)
        {
            // The checks run in a fixed order: provider, then phone number, then amount index,
            // then the provider's own amount rule. The first failure's text is returned.
            String sErrorText = null;

            PrepaidProvider aProvider = (PrepaidProvider)m_aProviderSelectorComp.SelectedObject;

            if (aProvider == null)
            {
                sErrorText = Txt.Get("OrderPrepaidLoadPanel_ErrorProviderRequired");
            }
            else
            {
                if (!OrderPrepaidLoad.ValidatePhoneNumber(m_aPhoneNumberTextComp.Text))
                {
                    sErrorText = Txt.Get("OrderPrepaidLoadPanel_ErrorPhoneNumber");
                }
                else
                {
                    // A selected provider with an empty amount list gives no valid index here, and
                    // is reported like a missing provider.
                    int nAmountIndex = m_aAmountSelectorComp.SelectedIndex;
                    decimal[] vFixedLoadAmounts = aProvider.FixedLoadAmounts;
                    if (vFixedLoadAmounts == null || nAmountIndex < 0 || nAmountIndex >= vFixedLoadAmounts.Length)
                    {
                        sErrorText = Txt.Get("OrderPrepaidLoadPanel_ErrorProviderRequired");
                    }
                    else
                    {
                        decimal nAmount = vFixedLoadAmounts[nAmountIndex];
                        // Whatever text the provider's own amount check returns becomes the
                        // result.
                        sErrorText = aProvider.ValidateAmount(nAmount);
                    }
                }
            }

            // This is null unless one of the checks set an error text.
            return sErrorText;
        }

        // Implementation.

        private void AcctSelectorComp_SelectedAcctChanged(Object sender, EventArgs e)
        {
            if (FormFillingIn == false)
            {
                // The old provider's token is passed on, so the same provider stays selected if
                // the new account's contact also offers it. For example, if token "X" was selected
                // and the new list contains "X", it is selected again.
                String sOldProviderToken = null;
                PrepaidProvider aOldProvider = (PrepaidProvider)m_aProviderSelectorComp.SelectedObject;
                if (aOldProvider != null)
                    sOldProviderToken = aOldProvider.ProviderToken;
                _UpdateProviders(sOldProviderToken);
                _UpdateAmounts();
            }
        }

        private void ProviderSelectorComp_ItemSelected(Object sender, EventArgs e)
        {
            if (FormFillingIn == false)
            {
                _UpdateAmounts();
            }
        }

        private void PhoneNumberTextComp_LostFocus(Object sender, EventArgs e)
        {
            m_aPhoneNumberTextComp.Text = OrderPrepaidLoad.PackPhoneNumber(m_aPhoneNumberTextComp.Text);
        }

        /// <summary>
        /// Rebuilds the provider selector for the selected account. The contact's "Providers"
        /// parameter is split at '\n' into one provider per line. Lines whose PrepaidProvider
        /// construction throws are silently skipped. With no account, no contact or empty text, the
        /// list ends up empty. If several providers share the requested token, the last one wins.
        /// </summary>
        private void _UpdateProviders(String sSelectProviderToken)
        {
            List<PrepaidProvider> aPrepaidProviders = new List<PrepaidProvider>();
            Int32 nFoundIndex = -1;

            Acct aAcct = m_aAcctSelectorComp.SelectedAcct;

            if (aAcct != null)
            {
                OnlineContact aContact = aAcct.Contact;
                if (aContact != null)
                {
                    string text = aContact.GetOrderParameter(OutboxOrderType.PrepaidLoad, "Providers");
                    if (!String.IsNullOrEmpty(text))
                    {
                        var aTexts = text.Split('\n');
                        foreach (var aText in aTexts)
                        {
                            try
                            {
                                PrepaidProvider aPrepaidProvider = new PrepaidProvider(aText);
                                aPrepaidProviders.Add(aPrepaidProvider);

                                if (aPrepaidProvider.ProviderToken == sSelectProviderToken)
                                    nFoundIndex = aPrepaidProviders.Count - 1;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

            m_aProviderSelectorComp.SetObjects(aPrepaidProviders.ToArray());
            // A selection is made here only when a provider matched the requested token.
            if (nFoundIndex >= 0)
                m_aProviderSelectorComp.SelectedIndex = nFoundIndex;
        }

        /// <summary>
        /// Rebuilds the amount list from the selected provider's fixed amounts. The previous amount
        /// text is kept if it is still listed. Otherwise the first amount is selected, and with no
        /// amounts nothing is selected.
        /// </summary>
        private void _UpdateAmounts()
        {
            PrepaidProvider aPrepaidProvider = (PrepaidProvider)m_aProviderSelectorComp.SelectedObject;

            List<String> aAmountStrings = new List<String>();

            // The old text is read before SetStrings replaces the list it came from.
            String sOldAmount = m_aAmountSelectorComp.Text;

            if (aPrepaidProvider != null)
            {
                decimal[] anAmounts = aPrepaidProvider.FixedLoadAmounts;
                if (anAmounts != null)
                {
                    foreach (var nAmount in anAmounts)
                    {
                        aAmountStrings.Add(ModelAmount.FormatAmount(nAmount, m_nCurrencyDecimals));
                    }
                }
            }

            m_aAmountSelectorComp.SetStrings(aAmountStrings.ToArray());

            if (aAmountStrings.Contains(sOldAmount))
            {
                m_aAmountSelectorComp.Text = sOldAmount;
            }
            else if (aAmountStrings.Count > 0)
            {
                m_aAmountSelectorComp.SelectedIndex = 0;
            }
        }

        private Acct[] m_vOrderAccts;

        private AcctSelectorComponent m_aAcctSelectorComp;
        private FormSelectorComponent m_aProviderSelectorComp;
        private FormTextComponent m_aPhoneNumberTextComp;
        private FormSelectorComponent m_aAmountSelectorComp;
        private CategoryComponent m_aCategoryComp;

        private String m_sCurrencyCode;
        private Int32 m_nCurrencyDecimals;
    }
}
