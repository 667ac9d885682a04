using System;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Scraper;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Panel for entering a Shiny Remitt order
	/// </summary>
	public class ShinyRemittPanel : BankingPanelImpl
	{
		// Private member variables

		private Payee m_aInitialPayee;
		private PaymtLimits m_aLimits;
		private Acct[] m_vOrderAccts;

		private AcctSelectorComponent m_aAcctSelectorComp;
		private PayeeComponent m_aPayeeComp;
		private IbanComponent m_aIbanComp;
		private FormCalcPadComponent m_aCalcPadComp;
		private FormTextComponent m_aPurposeTextComp;

		#region Public Construction

		/// <summary>
		/// Creates a Shiny Remitt transfer panel
		/// </summary>
		/// <param name="aModel">A finance model object</param>
		/// <param name="aInitialPayee">Initial payee for payment (temporary)</param>
		public ShinyRemittPanel(Model aModel, Payee aInitialPayee = null) : base(aModel)
		{
			m_aInitialPayee = aInitialPayee;
			// Only accounts that OrderShinyRemitt accepts as ordering accounts are offered; this
			// list is fixed for the panel's lifetime.
			m_vOrderAccts = OrderShinyRemitt.GetOrderAccts(aModel.Accts);
		}

		#endregion

		#region Overrides

		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("ShinyRemittPanel_Title");

			// Create the components

			m_aAcctSelectorComp = AddAcctSelectorComponent(null);
			m_aAcctSelectorComp.Accts = m_vOrderAccts;
			m_aAcctSelectorComp.Mandatory = true;
			// The handler ignores changes made while the form is filling in, so OnFormFillIn
			// refreshes balance and limits itself.
			m_aAcctSelectorComp.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;
			m_aAcctSelectorComp.Name = Txt.Get("ShinyRemittPanel_PayerAccount");

			AddHeader(Txt.Get("ShinyRemittPanel_PayeeHeader"));

			if (App.Singleton.IsDesktop) {
				m_aPayeeComp = AddPayeeComponent(Txt.Get("ShinyRemittPanel_PayeeLabel"));
			} else {
				m_aPayeeComp = AddPayeeComponent(null);
			}

			m_aPayeeComp.Payees = Model.Payees.GetPayees(PayeeTypes.Payee, null);
			m_aPayeeComp.Options = PayeeComponentOptions.AllowCreatePayee;
			m_aPayeeComp.Mandatory = true;
			// The payee name is capped at 70 characters and the purpose at 140.
			m_aPayeeComp.MaxLength = 70;
			m_aPayeeComp.PayeeSelected += PayeeComp_PayeeSelected;

			m_aIbanComp = AddIbanComponent(Txt.Get("ShinyRemittPanel_IbanLabel"));
			m_aIbanComp.Mandatory = true;
			m_aIbanComp.OnlySEPA = true;
			m_aIbanComp.TextChanged += IbanComp_TextChanged;

			AddHeader(Txt.Get("ShinyRemittPanel_AmountHeader"));

			m_aCalcPadComp = AddCalcPadComponent(Txt.Get("ShinyRemittPanel_OrderAmount"));
			m_aCalcPadComp.Mandatory = true;
			// A zero amount is rejected by the component, in addition to the limit check in
			// OnFormValidate.
			m_aCalcPadComp.NonZero = true;
			m_aCalcPadComp.Big = true;
			m_aCalcPadComp.Decimals = 2;
			m_aCalcPadComp.CurrencySymbol = "€";

			AddHeader(Txt.Get("ShinyRemittPanel_PaymtPurposeSubHeader"));

			m_aPurposeTextComp = AddTextComponent(Txt.Get("ShinyRemittPanel_PurposeLabel"), FormTextInputMode.AnyText);
			m_aPurposeTextComp.MaxLength = 140;
			m_aPurposeTextComp.LostFocus += Purpose_LostFocus;

			// Specify the default component

			SetDefaultComponent(m_aPayeeComp);
		}

		protected override void OnFormFillIn(object aObject)
		{
			OrderShinyRemitt aOrder = (OrderShinyRemitt)aObject;

			// Select the account default for this order
			Acct aDefAcct = Model.Accts.ChooseDefaultOrderAcct(OutboxOrderType.SepaSingRemitt, aOrder.OrderingCustAcct);
			m_aAcctSelectorComp.SelectedAcct = aDefAcct;

			m_aPayeeComp.Text = aOrder.PayeeName;
			m_aIbanComp.Text = aOrder.PayeeIBAN.IBAN;
			m_aCalcPadComp.Amount = aOrder.Amount;
			m_aPurposeTextComp.Text = aOrder.Purpose;

			// Select the initial payee, if specified
			if (m_aInitialPayee != null) {
				m_aPayeeComp.SelectPayee(m_aInitialPayee);
				// The initial payee is applied only on the first fill-in; clearing it keeps a
				// later fill-in from overwriting what the user entered.
				m_aInitialPayee = null;
			}

			// Balance and limits are set explicitly here because the account change event is
			// ignored during fill-in.
			_SetBalanceText();
			_UpdatePaymtLimits();
		}

		/// <summary>
		/// Checks run in order payee name, IBAN, amount, purpose, and only the first failure is
		/// reported. With no limits set (no account selected yet), nothing is checked and null
		/// means valid.
		/// </summary>
		protected override string OnFormValidate(object aObject)
		{
			string sMessage = null;
			if (m_aLimits != null) {
				if (!m_aLimits.ValidatePayeeName(m_aPayeeComp.Text, m_aPayeeComp.Mandatory)) {
					sMessage = m_aLimits.ErrorText;
				} else if (!m_aLimits.ValidateIBAN(m_aIbanComp.Text, m_aIbanComp.Mandatory)) {
					sMessage = m_aLimits.ErrorText;
				} else {
					decimal aAmount = m_aCalcPadComp.Amount;
					// Two decimals, matching the amount pad's Decimals setting.
					if (!m_aLimits.ValidateAmount(aAmount, 2)) {
						sMessage = m_aLimits.ErrorText;
					} else if (!m_aLimits.ValidatePurpose(m_aPurposeTextComp.Text)) {
						sMessage = m_aLimits.ErrorText;
					}
				}
			}
			return sMessage;
		}

		protected override void OnFormReadOut(object aObject)
		{
			OrderShinyRemitt aOrder = (OrderShinyRemitt)aObject;
			aOrder.OrderingCustAcct = m_aAcctSelectorComp.SelectedAcct;
			aOrder.Amount = m_aCalcPadComp.Amount;
			aOrder.PayeeName = m_aPayeeComp.Text;
			aOrder.PayeeIBAN = new SepaIBAN(m_aIbanComp.Text);
			aOrder.Purpose = m_aPurposeTextComp.Text;
		}

		#endregion

		#region Event Handling

		private void AcctSelectorComp_SelectedAcctChanged(object sender, EventArgs e)
		{
			if (!FormFillingIn) {
				_SetBalanceText();
				_UpdatePaymtLimits();
			}
		}

		private void PayeeComp_PayeeSelected(object sender, PayeeEventArgs e)
		{
			Payee aPayee = e.Payee;
			if (aPayee != null) {
				_SelectPayee(aPayee);
			}
		}

		private void IbanComp_TextChanged(object sender, EventArgs e)
		{
			// The IBAN can turn the order into a transfer to an own LANRAVO account, which changes
			// which limits apply.
			_UpdatePaymtLimits();
		}

		private void Purpose_LostFocus(object sender, EventArgs e)
		{
			// Reformat the purpose text according to the payment limits
			if (m_aLimits != null) {
				// Needs limits; before any account is selected the text is left as typed.
				var lines = m_aLimits.FormatPurpose(m_aPurposeTextComp.Text);
				m_aPurposeTextComp.Text = lines.ToString();
			}
		}

		#endregion

		#region Private Methods

		private void _SetBalanceText()
		{
			Acct aAcct = m_aAcctSelectorComp.SelectedAcct;
			if (aAcct != null) {
				m_aCalcPadComp.Balance = Txt.Get("ShinyRemittPanel_Balance") + " " + ModelAmount.FormatCurrency(aAcct.AvailableBalance(), aAcct.CurrencyCode);
			} else {
				m_aCalcPadComp.Balance = null;
			}
		}

		/// <summary>
		/// Picks the limits that apply: the selected account's own limits for this order type. If
		/// it does not support the type but the IBAN matches an own LANRAVO account, the order type
		/// derived for that account pair is used. Otherwise generic limits without an account
		/// apply. With no account selected, the previous limits stay in place.
		/// </summary>
		private void _UpdatePaymtLimits()
		{
			Acct aAcct = m_aAcctSelectorComp.SelectedAcct;
			if (aAcct == null) {
				return;
			}

			// Is the payee a LANRAVO account?
			Acct aPayeeAcct = null;
			string sIBAN = m_aIbanComp.Text;
			if (SepaIBAN.IsValid(sIBAN)) {
				aPayeeAcct = Model.Accts.FindAcct(sIBAN, null, null, AcctTypes.Hbci);
			}

			if (aAcct.SupportsOrder(OutboxOrderType.SepaSingRemitt)) {
				m_aLimits = new PaymtLimits(aAcct, OutboxOrderType.SepaSingRemitt);
			} else if (aPayeeAcct != null) {
				OutboxOrderType vRealOrderType = OrderReclass.GetRealOrderType(m_aAcctSelectorComp.SelectedAcct, aPayeeAcct);
				// No derived type for this account pair, so the SepaSingRemitt limits of the selected
				// account are used.
				if (vRealOrderType == OutboxOrderType.None) {
					m_aLimits = new PaymtLimits(aAcct, OutboxOrderType.SepaSingRemitt);
				} else {
					m_aLimits = new PaymtLimits(aAcct, vRealOrderType);
				}
			} else {
				m_aLimits = new PaymtLimits(null, OutboxOrderType.SepaSingRemitt);
			}
		}

		private void _SelectPayee(Payee aPayee)
		{
			// Filling-in mode keeps the account change handler from running on each field set
			// below; limits are recomputed once at the end.
			FormBeginFillingIn();

			m_aPayeeComp.Text = aPayee.Name;
			m_aIbanComp.Text = aPayee.IBAN;
			m_aCalcPadComp.Amount = aPayee.Amount;
			// Customer number and purpose are joined with a space, then trimmed, so a missing
			// customer number leaves no leading space.
			m_aPurposeTextComp.Text = Util.ReplacePlaceholders(Model.Trim(aPayee.CustomerNumber + " " + aPayee.PurposeText));

			// Transfer between own accounts: take the amount of the most recent reclass
			if (aPayee.PayeeType == PayeeTypes.Acct) {
				Acct aSourceAcct = m_aAcctSelectorComp.SelectedAcct;
				Acct aDestAcct = null;
				if (!string.IsNullOrEmpty(m_aIbanComp.Text)) {
					aDestAcct = Model.Accts.FindAcct(m_aIbanComp.Text, null, null, AcctTypes.Hbci);
				}
				AcctStmtEntry aTransfer = _FindMostRecentReclass(aSourceAcct, aDestAcct);
				if (aTransfer != null) {
					// Replaces the payee's stored amount only when a matching earlier transfer
					// exists.
					m_aCalcPadComp.Amount = aTransfer.Amount;
				}
			}

			// Without an IBAN focus the IBAN; with an amount focus the purpose text
			if (string.IsNullOrEmpty(m_aIbanComp.Text)) {
				m_aIbanComp.Select();
			} else if (m_aCalcPadComp.Amount != 0M) {
				m_aPurposeTextComp.Select();
			}

			FormEndFillingIn();
			// Must follow FormEndFillingIn so the limits reflect the payee's IBAN.
			_UpdatePaymtLimits();
		}

		/// <summary>
		/// Walks the destination statement from its last entry backwards and returns the
		/// source-side entry of the first credit cross entry that has its counterpart in the source
		/// statement. Returns null if either account or statement is missing or no match exists.
		/// </summary>
		private AcctStmtEntry _FindMostRecentReclass(Acct aSourceAcct, Acct aDestAcct)
		{
			AcctStmtEntry aFound = null;
			AcctStmt aSourceAcctStmt = aSourceAcct?.Stmt;
			AcctStmt aDestAcctStmt = aDestAcct?.Stmt;
			if (aSourceAcctStmt != null && aDestAcctStmt != null) {
				for (var i = aDestAcctStmt.Count - 1; i >= 0; i--) {
					AcctStmtEntry aDestEntry = aDestAcctStmt.AcctStmtEntryAt(i);
					if (aDestEntry.CrossEntry && !aDestEntry.Debit) {
						aFound = (AcctStmtEntry)aSourceAcctStmt.FindObject(aDestEntry.CrossEntryOID);
						if (aFound != null) {
							break;
						}
					}
				}
			}
			return aFound;
		}

		#endregion
	}
}
