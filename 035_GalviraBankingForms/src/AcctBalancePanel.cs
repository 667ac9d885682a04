/*
 * Builds and runs an edit form for one account's balance, currency and totals inclusion, plus an
 * overdraft or credit-limit section for checking and credit-card accounts. OnFormCreate adds the
 * components in display order and keeps them in fields. OnFormFillIn copies an Acct into them and
 * decides which ones can be edited. OnFormReadOut writes back only the parts that were left
 * enabled, inside a BeginUpdate/EndUpdate bracket. The overdraft components are created only when
 * m_fOverdraft is set, so every use of them is guarded by that flag. _UpdateCurrency keeps symbols
 * and decimal places in step with the selected currency.
 */
using System;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.World;

namespace Galvira.BankingForms
{
    public class AcctBalancePanel : BankingPanelImpl
    {
        /// <summary>
        /// Account type fixed at construction; it drives the currency rules and the overdraft
        /// section.
        /// </summary>
        private AcctTypes m_nAcctType;
        /// <summary>
        /// True when the type has the Checking or CreditCard flag, e.g. Checking gives true; a type
        /// with neither flag gets no overdraft components.
        /// </summary>
        private bool m_fOverdraft;
        private AcctSelectorComponent m_aAcctSelectorComp;
        private FormDateComponent m_aBalDateComp;
        private FormCalcPadComponent m_aBalValueComp;
        private CurrencySelectorComponent m_aCurrencySelectorComp;
        private FormCheckBoxComponent m_aIncludeBalanceCheckBoxComp;
        private FormCalcPadComponent m_aOverdraftLimitCalcPadComp;
        private FormCheckBoxComponent m_aShowOverdraftLimitCheckBox;
        private FormCalcPadComponent m_aAvailableFundsTextComp;
        private FormCheckBoxComponent m_aShowAvailableFundsCheckBox;

        public AcctBalancePanel(Model aModel, AcctTypes nAcctType) : base(aModel)
        {
            m_nAcctType = nAcctType;
            m_fOverdraft = (nAcctType & (AcctTypes.Checking | AcctTypes.CreditCard)) != 0;
        }

        protected override void OnFormCreate()
        {
            this.FormTitle = Txt.Get("AcctBalancePanel_FormTitle");
            m_aAcctSelectorComp = AddAcctSelectorComponent(null);
            m_aAcctSelectorComp.Enabled = false;
            AddHeader(Txt.Get("AcctBalancePanel_Header"));
            AddSmallText(Txt.Get("AcctBalancePanel_BalanceInfo")); 
            m_aBalDateComp = AddDatePickerComponent(Txt.Get("AcctBalancePanel_DateLabel"));
            m_aBalDateComp.Mandatory = true;
            m_aBalValueComp = AddDebitCreditCalcPadComponent(Txt.Get("AcctBalancePanel_AmountLabel"));
            m_aBalValueComp.Mandatory = true;
            m_aCurrencySelectorComp = AddCurrencySelectorComponent(Txt.Get("AcctBalancePanel_CurrencyLabel"));
            // Currency may be left empty only for cash accounts.
            m_aCurrencySelectorComp.Mandatory = m_nAcctType != AcctTypes.Cash;
            // Each currency change reformats every amount field straight away.
            m_aCurrencySelectorComp.SelectedCurrencyChanged += (a, e) =>
            {
                _UpdateCurrency();
            };
            // The checkbox has an empty label; checked means the account counts in totals.
            m_aIncludeBalanceCheckBoxComp = AddCheckBoxComponent(String.Empty, Txt.Get("AcctBalancePanel_IncludeBalanceCheckBox"));
            // Checking and credit-card accounts share this section and differ only in their header
            // and limit label.
            if (m_fOverdraft)
            {
                if (m_nAcctType == AcctTypes.Checking)
                {
                    AddHeader(Txt.Get("AcctBalancePanel_OverdraftHeader"));
                }
                else
                {
                    AddHeader(Txt.Get("AcctBalancePanel_CreditHeader"));
                }
                AddSmallText(Txt.Get("AcctBalancePanel_OverdraftInfo")); 
                if (m_nAcctType == AcctTypes.Checking)
                {
                    m_aOverdraftLimitCalcPadComp = AddCalcPadComponent(Txt.Get("AcctBalancePanel_OverdraftLimit"));
                }
                else
                {
                    m_aOverdraftLimitCalcPadComp = AddCalcPadComponent(Txt.Get("AcctBalancePanel_CreditLimit"));
                }
                m_aOverdraftLimitCalcPadComp.Mandatory = true;
                m_aShowOverdraftLimitCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("AcctBalancePanel_ShowOverdraftLimit"));
                m_aAvailableFundsTextComp = AddDebitCreditCalcPadComponent(Txt.Get("AcctBalancePanel_AvailableFunds"));
                m_aAvailableFundsTextComp.Mandatory = true;
                // Available funds is shown for reference only; OnFormReadOut never reads it back.
                m_aAvailableFundsTextComp.Enabled = false;
                m_aShowAvailableFundsCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("AcctBalancePanel_ShowAvailableFunds"));
            }
            // Applies the formatting for whatever currency is selected at creation; with none
            // selected, the fallback in _UpdateCurrency applies.
            _UpdateCurrency();
        }

        protected override void OnFormFillIn(Object aObject)
        {
            Acct vAcct = aObject as Acct;
            m_aAcctSelectorComp.SelectedAcct = vAcct;
            // Statement-balance accounts show the statement balance, with the date editable only
            // while the statement is empty; other accounts show the book balance with both fields
            // locked.
            if ((vAcct.AcctType & StmtAcctTypes) != 0)
            {
                m_aBalDateComp.Date = vAcct.StmtBalanceDate;
                m_aBalDateComp.Enabled = vAcct.Stmt.IsEmpty;
                _SetValue(m_aBalValueComp, vAcct, vAcct.StmtBalanceValue);
                m_aBalValueComp.Enabled = true;
            }
            else
            {
                m_aBalDateComp.Date = vAcct.BookBalanceDate;
                m_aBalDateComp.Enabled = false;
                _SetValue(m_aBalValueComp, vAcct, vAcct.BookBalanceValue);
                m_aBalValueComp.Enabled = false;
            }
            // The choice of currencies is limited to the kinds allowed for this panel's account
            // type.
            m_aCurrencySelectorComp.Currencies = WorldInfo.GetCurrencies(AcctType.GetCurrencyTypes(m_nAcctType));
            m_aCurrencySelectorComp.SelectedCurrencyCode = vAcct.CurrencyCode;
            // The currency can be changed only while there is no statement or it has no entries.
            m_aCurrencySelectorComp.Enabled = (vAcct.Stmt == null) || vAcct.Stmt.IsEmpty;
            // For hidden accounts the checkbox is disabled, so OnFormReadOut leaves
            // ExcludeFromTotals untouched.
            m_aIncludeBalanceCheckBoxComp.Enabled = !vAcct.IsHidden;
            m_aIncludeBalanceCheckBoxComp.Checked = !vAcct.ExcludeFromTotals;
            if (m_fOverdraft)
            {
                m_aOverdraftLimitCalcPadComp.Amount = vAcct.OverdraftLimit;
                // The limit uses the account's own decimal places rather than those of the
                // selected currency.
                m_aOverdraftLimitCalcPadComp.Decimals = vAcct.CurrencyDecimals;
                m_aShowOverdraftLimitCheckBox.Checked = (vAcct.BalanceFlags & AcctBalanceFlags.OverdraftLimitVisible) != 0;
                _SetValue(m_aAvailableFundsTextComp, vAcct, vAcct.AvailableFunds);
                m_aShowAvailableFundsCheckBox.Checked = (vAcct.BalanceFlags & AcctBalanceFlags.AvailableFundsVisible) != 0;
            }
        }

        protected override void OnFormReadOut(Object aObject)
        {
            Acct vAcct = aObject as Acct;
            // All changes below happen between BeginUpdate and EndUpdate, so they are applied as
            // one update.
            vAcct.BeginUpdate();
            if ((vAcct.AcctType & StmtAcctTypes) != 0)
            {
                decimal nValue = vAcct.StmtBalanceValue;
                DateTime tDate = vAcct.StmtBalanceDate;
                // The value always comes from the form; the date below is taken only if the picker
                // was editable.
                nValue = m_aBalValueComp.Value;
                // The picker is enabled only for an empty statement, so otherwise the account's
                // existing statement date is kept.
                if (m_aBalDateComp.Enabled)
                {
                    tDate = m_aBalDateComp.Date;
                }
                vAcct.SetStmtBalance(nValue, tDate, true);
            }
            // Each write-back checks the same Enabled state that OnFormFillIn set, so locked
            // fields never overwrite the account.
            if (m_aCurrencySelectorComp.Enabled)
            {
                vAcct.CurrencyCode = m_aCurrencySelectorComp.SelectedCurrencyCode;
            }
            if (m_aIncludeBalanceCheckBoxComp.Enabled)
            {
                if (m_aIncludeBalanceCheckBoxComp.Checked)
                {
                    vAcct.ExcludeFromTotals = false;
                }
                else
                {
                    vAcct.ExcludeFromTotals = true;
                }
            }
            if (m_fOverdraft)
            {
                vAcct.OverdraftLimit = m_aOverdraftLimitCalcPadComp.Amount;
                // The two visibility flags are set or cleared one by one, so other BalanceFlags
                // bits are left unchanged.
                if (m_aShowOverdraftLimitCheckBox.Checked)
                {
                    vAcct.BalanceFlags |= AcctBalanceFlags.OverdraftLimitVisible;
                }
                else
                {
                    vAcct.BalanceFlags &= ~AcctBalanceFlags.OverdraftLimitVisible;
                }
                if (m_aShowAvailableFundsCheckBox.Checked)
                {
                    vAcct.BalanceFlags |= AcctBalanceFlags.AvailableFundsVisible;
                }
                else
                {
                    vAcct.BalanceFlags &= ~AcctBalanceFlags.AvailableFundsVisible;
                }
            }
            vAcct.EndUpdate();
        }

        /// <summary>
        /// Splits a signed amount into a magnitude and a debit flag, e.g. -120.50 gives Amount
        /// 120.50 with Debit true, while 0 or a positive value gives Debit false.
        /// </summary>
        private static void _SetValue(FormCalcPadComponent aCalcPadComp, Acct aAcct, decimal nValue)
        {
            bool fDebit = false;
            if (nValue < 0)
            {
                nValue = -nValue;
                fDebit = true;
            }
            aCalcPadComp.Amount = nValue;
            aCalcPadComp.Debit = fDebit;
            aCalcPadComp.Decimals = aAcct.CurrencyDecimals;
        }

        /// <summary>
        /// Reads the selected currency; when none is selected the symbol is null and 2 decimals are
        /// used, e.g. a currency with 0 decimals makes every amount field show whole units.
        /// </summary>
        private void _UpdateCurrency()
        {
            WorldCurrencyInfo vCurrency = m_aCurrencySelectorComp.SelectedCurrency;
            string sCurrency = vCurrency?.SymbolOrCode;
            int nDecimals = vCurrency?.Decimals ?? 2;
            m_aBalValueComp.CurrencySymbol = sCurrency;
            m_aBalValueComp.Decimals = nDecimals;
            if (m_fOverdraft)
            {
                m_aOverdraftLimitCalcPadComp.CurrencySymbol = sCurrency;
                m_aOverdraftLimitCalcPadComp.Decimals = nDecimals;
                m_aAvailableFundsTextComp.CurrencySymbol = sCurrency;
                m_aAvailableFundsTextComp.Decimals = nDecimals;
            }
        }
    }
}
