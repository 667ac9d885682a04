using System;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;
using Galvira.World;
using AppKit;
using Foundation;
using Galvira.FormsImpl;

namespace Galvira.BankingForms
{
	// ---------------------------------------------------------------------

	public class ReclassPanel : BankingPanelImpl
	{
		private FormCalcPadComponent m_aCalcPadComp;

		private FormTextComponent m_aPurposeTextComp;

		private AcctSelectorComponent m_aAcctSelectorComp;

		private AcctSelectorComponent m_aDestAcctSelectorComp;

		private Acct[] m_vOrderAccts;
		private PaymtLimits m_aLimits;

		// ----------------------------------------

		public ReclassPanel(Model aModel)
			: base(aModel)
		{
			// Starts with source-less reclass limits, so validation has a limit object before any
			// account is selected.
			m_aLimits = new PaymtLimits(null, OutboxOrderType.Reclass);
			// Only these accounts are offered as sources; the source selector's Accts is set to
			// this array in OnFormCreate.
			m_vOrderAccts = OrderReclass.GetReclassAccts(aModel.Accts);
		}

		// ----------------------------------------
		// Form content

		protected override void OnFormCreate()
		{
			FormTitle = OutboxOrderTypeConverter.GetOrderTypeText(OutboxOrderType.Reclass);

			AddHeader(Txt.Get("ReclassPanel_SourceAcctHeader"));

			m_aAcctSelectorComp = AddAcctSelectorComponent();
			// Accts must be set before any selection, because SelectedAcct drops any account not
			// found in this array.
			m_aAcctSelectorComp.Accts = m_vOrderAccts;

			m_aAcctSelectorComp.Mandatory = true;
			m_aAcctSelectorComp.SelectedAcctChanged += new EventHandler(AcctSelectorComp_SelectedAcctChanged);
			m_aAcctSelectorComp.Name = Txt.Get("ReclassPanel_SourceAcctHeader");

			// ----------------------------------------

			AddHeader(Txt.Get("ReclassPanel_DestAcctHeader"));

			m_aDestAcctSelectorComp = AddAcctSelectorComponent();

			m_aDestAcctSelectorComp.Mandatory = true;
			m_aDestAcctSelectorComp.SelectedAcctChanged += new EventHandler(DestAcctSelectorComp_SelectedAcctChanged);
			m_aDestAcctSelectorComp.Name = Txt.Get("ReclassPanel_DestAcctHeader");

			// ----------------------------------------

			AddHeader(Txt.Get("ReclassPanel_AmountHeader"));

			m_aCalcPadComp = AddCalcPadComponent(String.Empty);

			m_aCalcPadComp.Mandatory = true;
			m_aCalcPadComp.NonZero = true;
			m_aCalcPadComp.Big = true;
			m_aCalcPadComp.Name = Txt.Get("ReclassPanel_AmountHeader");

			// ----------------------------------------

			AddHeader(Txt.Get("ReclassPanel_PurposeHeader"));

			m_aPurposeTextComp = AddTextComponent(String.Empty, FormTextInputMode.UnstructLineSepa, FormAccessory.None);
			// The 140-character cap is this form's own limit, separate from the purpose formatting
			// done on focus loss.
			m_aPurposeTextComp.MaxLength = 140; // Our current limit. Not a Swift length limit.
			m_aPurposeTextComp.LostFocus += new EventHandler(Purpose_LostFocus);
			m_aPurposeTextComp.Name = Txt.Get("ReclassPanel_PurposeHeader");

			// Set the CalcPad as the default component that shows up on our single input panel
			SetDefaultComponent(m_aCalcPadComp);
		}

		// ----------------------------------------
		// Form iniate

		protected override void OnFormFillIn(Object aObject)
		{
			OrderReclass aOrder = (OrderReclass) aObject;

			// Select the source account
			m_aAcctSelectorComp.SelectedAcct = aOrder.SourceAcct;
			
			// Select the destination account (if it was already filled in by the user)
			if (aOrder.DestinationAcct != null)
			{
				// The selector takes this only if it is in its current Accts list. Setting the
				// source above has already filled that list through
				// AcctSelectorComp_SelectedAcctChanged.
				m_aDestAcctSelectorComp.SelectedAcct = aOrder.DestinationAcct;
			}

			// Update limits
			_UpdatePaymtLimits();

			// Fill in the amount
			m_aCalcPadComp.Amount = aOrder.Amount;
			// The currency symbol comes from the order's currency code, not from the source
			// account's.
			m_aCalcPadComp.CurrencySymbol = WorldInfo.GetCurrencySymbol(aOrder.CurrencyCode);

			// Set balance
			_SetBalanceText();

			// Fill in the purpose
			m_aPurposeTextComp.Text = aOrder.Purpose.ToString();
		}

		/// <summary>
		/// Copies the selector, amount and purpose values back into the order without validating;
		/// OnFormValidate does the checks.
		/// </summary>
		protected override void OnFormReadOut(Object aObject)
		{
			OrderReclass aOrder = (OrderReclass) aObject;

			aOrder.SourceAcct = m_aAcctSelectorComp.SelectedAcct;
			aOrder.DestinationAcct = m_aDestAcctSelectorComp.SelectedAcct;
			aOrder.Amount = m_aCalcPadComp.Amount;
			aOrder.Purpose = m_aPurposeTextComp.Text;
		}

		protected override String OnFormValidate(Object aObject)
		{
			String sError = null;

			Decimal nAmount = m_aCalcPadComp.Amount;
			// The 2 is passed with the amount to ValidateAmount; amount and purpose are checked
			// against the limits for the currently selected account pair.
			if (!m_aLimits.ValidateAmount(nAmount, 2))
			{
				sError = m_aLimits.ErrorText;
			}
			else if (!m_aLimits.ValidatePurpose(m_aPurposeTextComp.Text))
			{
				sError = m_aLimits.ErrorText;
			}

			return sError;
		}

		// ----------------------------------------
		// Events

		private void AcctSelectorComp_SelectedAcctChanged(object sender, System.EventArgs e)
		{
			Acct aSourceAcct = m_aAcctSelectorComp.SelectedAcct;
			Acct aDestAcct = m_aDestAcctSelectorComp.SelectedAcct;

			if (aSourceAcct != null)
			{
				// There is a selected source account, so calc the dest accts
				Acct[] vDestinationAccts = OrderReclass.GetDestinationAccts(aSourceAcct);
				// Replacing the list clears a destination that is not among the new accounts and
				// raises SelectedAcctChanged for it.
				m_aDestAcctSelectorComp.Accts = vDestinationAccts;

				// If the current dest acct is not among the new dest accts,
				// apply a default selection
				aDestAcct = OrderReclass.ChooseDefaultDestinationAcct(aSourceAcct, aDestAcct);
				// A null result leaves the destination as the list change left it, possibly empty.
				if (aDestAcct != null)
				{
					m_aDestAcctSelectorComp.SelectedAcct = aDestAcct;
				}

				// Update limits
				_UpdatePaymtLimits();

				// Update balance
				_SetBalanceText();
			}
		}

		/// <summary>
		/// Changing the destination can change the real order type, so the limits are rebuilt and
		/// every component is checked again against them.
		/// </summary>
		private void DestAcctSelectorComp_SelectedAcctChanged(object sender, System.EventArgs e)
		{
			// Update limits
			_UpdatePaymtLimits();

			// Revalidate the components
			FormRevalidateComponents();
		}

		private void Purpose_LostFocus(object sender, System.EventArgs e)
		{
			// The purpose is reformatted into lines by the current limits; these limits depend on
			// the selected accounts.
			SwiftTextLines aLines = m_aLimits.FormatPurpose(m_aPurposeTextComp.Text);
			m_aPurposeTextComp.Text = aLines.ToString();
		}

		// ----------------------------------------
		// Privates

		private void _SetBalanceText()
		{
			Acct aCurrAcct = m_aAcctSelectorComp.SelectedAcct;
			if (aCurrAcct != null)
			{
				// Copied from TransferPanel
				m_aCalcPadComp.Balance = Txt.Get("ReclassPanel_BalanceLabel") + " " + ModelAmount.FormatCurrency(aCurrAcct.AvailableBalance(), aCurrAcct.CurrencyCode);
			}
			else
			{
				m_aCalcPadComp.Balance = null;
			}
		}

		// Set the limits based on the currently selected source and dest accts
		private void _UpdatePaymtLimits()
		{
			// Determine the actual order type (we need to know whether it is a debit or credit reclass order)
			OutboxOrderType nOrderType = OrderReclass.GetRealOrderType(
				m_aAcctSelectorComp.SelectedAcct, 
				m_aDestAcctSelectorComp.SelectedAcct);

			// None means one of the two accounts is still unset; the generic reclass limits then
			// apply without a source account.
			if (nOrderType == OutboxOrderType.None)
			{
				// If the real order type could not be determined (because one of the two accts was not
				// yet filled in), we will set the order type to 'reclass' for now
				m_aLimits = new PaymtLimits(null, OutboxOrderType.Reclass);
			}
			else
			{
				// All info is available. The real order type is known.
				m_aLimits = new PaymtLimits(m_aAcctSelectorComp.SelectedAcct, nOrderType);
			}
		}
	}
	// end of class ReclassPanel
}
