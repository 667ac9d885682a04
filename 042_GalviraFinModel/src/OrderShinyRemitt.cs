/*
 * Sends one outgoing euro payment to an IBAN, optionally prefilled from a payment template. When
 * the payee IBAN belongs to one of the user's own bank accounts, the payment is routed as an
 * internal transfer through OrderReclass. Otherwise, or when that transfer cannot be submitted, it
 * falls back to a SEPA credit transfer, sent as an instant payment when requested and supported.
 * CanSubmitOrder follows the same decision path as SubmitOrder, and subclasses can react to the
 * fallback payment through OnSubmitPaymt.
 */
using System;
using System.Collections.Generic;

using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// A simple single remittance with a near-zero threshhold for automatic instant paymts and fungible accts.
	/// </summary>
	public class OrderShinyRemitt : ISubmitOrder
	{
		public OrderShinyRemitt()
		{
		}

		/// <summary>
		/// Copies the account, payee, IBAN, amount and purpose from the template. Placeholders in
		/// the purpose are replaced once, here, not again at submission.
		/// </summary>
		public OrderShinyRemitt(IPaymtTemplate aTemplate)
		{
			// If there's ever an internal fungible acct, we want to keep looking for a new one.
			// But for now, we'll parlay the default from the template.  So far, BC entries are not fungible.
			m_aOrderingCustAcct = aTemplate.Acct;

			m_sPayeeName = aTemplate.Name;
			m_tPayeeIBAN = SepaIBAN.TryCapture(aTemplate.IBAN);

			m_nAmount = aTemplate.Amount;
			m_sPurpose = Util.ReplacePlaceholders(aTemplate.PaymtPurpose.ToString());
		}

		/// <summary>
		/// An account qualifies if it supports single remittance or either reclassification type.
		/// Unlike OrderReclass.SupportsReclass, no destination account is required.
		/// </summary>
		public static Acct[] GetOrderAccts(Accts vModelAccts)
		{
			List<Acct> vList = new List<Acct>();
			foreach (Acct aAcct in vModelAccts.GetAccts(AcctTypes.Bank, true, false, AcctFlags.Hide))
			{
				bool fSingRemitt = aAcct.SupportsOrder(OutboxOrderType.SepaSingRemitt);
				bool fReclass = aAcct.SupportsOrder(OutboxOrderType.SepaInstPaymtReclassification) || aAcct.SupportsOrder(OutboxOrderType.SepaReclassification);
				if (fReclass || fSingRemitt)
					vList.Add(aAcct);
			}

			return vList.ToArray();
		}

		/// <summary>
		/// Keeps the current account if it qualifies. Otherwise it returns the first qualifying
		/// account, or null when there is none.
		/// </summary>
		public static Acct ChooseDefaultOrderAcct(Accts vModelAccts, Acct aCurrentAcct)
		{
			Acct[] aAccts = GetOrderAccts(vModelAccts);
			if (Array.IndexOf(aAccts, aCurrentAcct) < 0)
			{
				if (aAccts.Length == 0)
					return null;
				return aAccts[0];
			}

			return aCurrentAcct;
		}

		private Acct m_aOrderingCustAcct;
		private bool m_fReadOnly;
		private bool m_fPriorityOrder;
		private bool m_fInstPaymt;
		private string m_sPayeeName;
		private SepaIBAN m_tPayeeIBAN;
		private decimal m_nAmount;
		private string m_sPurpose;

		public bool ReadOnly { get { return m_fReadOnly; } set { m_fReadOnly = value; } }
		public bool PriorityOrder { get { return m_fPriorityOrder; } set { m_fPriorityOrder = value; } }
		/// <summary>
		/// Requests an instant payment; it can be switched on and off.
		/// </summary>
		public bool InstPaymt { get { return m_fInstPaymt; } set { m_fInstPaymt = value; } }
		public Acct OrderingCustAcct { get { return m_aOrderingCustAcct; } set { m_aOrderingCustAcct = value; } }
		public string PayeeName { get { return m_sPayeeName; } set { m_sPayeeName = value; } }
		public SepaIBAN PayeeIBAN { get { return m_tPayeeIBAN; } set { m_tPayeeIBAN = value; } }
		public decimal Amount { get { return m_nAmount; } set { m_nAmount = value; } }
		public string Purpose { get { return m_sPurpose; } set { m_sPurpose = value; } }


		/// <summary>
		/// Checks run in this order and the first failure is returned. A null result means the
		/// order is complete. A zero or negative amount is rejected.
		/// </summary>
		public string ValidateOrder(OutboxOrderType nOrderType)
		{
			if (m_aOrderingCustAcct == null)
				return Txt.Get("OrderShinyRemitt_ErrorNoOrderingCustAcct");
			if (string.IsNullOrEmpty(m_sPayeeName))
				return Txt.Get("OrderShinyRemitt_ErrorNoPayeeName");
			if (m_tPayeeIBAN.IsNull)
				return Txt.Get("OrderShinyRemitt_ErrorNoPayeeIBAN");
			if (m_nAmount <= decimal.Zero)
				return Txt.Get("OrderShinyRemitt_ErrorNoAmount");

			return null;	// All OK
		}

		public bool CanSaveOrder(OutboxOrderType nOrderType)
		{
			return false;
		}

		public void SaveOrder(OutboxOrderType nOrderType)
		{
		}

		/// <summary>
		/// Runs the same field checks as ValidateOrder, then tries the same routes as SubmitOrder:
		/// an internal transfer when the IBAN is one of the user's own euro bank accounts, then
		/// instant payment, then single remittance.
		/// </summary>
		public bool CanSubmitOrder(OutboxOrderType nOrderType)
		{
			if (m_aOrderingCustAcct == null || string.IsNullOrEmpty(m_sPayeeName) || m_tPayeeIBAN.IsNull || m_nAmount <= decimal.Zero)
				return false;

			OutboxOrderType nOutgoingOrderType = OutboxOrderType.None;
			Acct aMaybeReclassAcct = m_aOrderingCustAcct.Model.Accts.FindAcct(m_tPayeeIBAN.IBAN, "EUR",
					null, AcctTypes.Bank);
			if (aMaybeReclassAcct != null)
			{
				nOutgoingOrderType = OrderReclass.GetRealOrderType(m_aOrderingCustAcct, aMaybeReclassAcct);
				if (nOutgoingOrderType != OutboxOrderType.None)
				{
					if (m_aOrderingCustAcct.SupportsOrder(nOutgoingOrderType))
						return true;
				}
			}

			// If an instant payment is requested but not supported, the check falls back to single
			// remittance instead of failing.
			if (m_fInstPaymt && m_aOrderingCustAcct.SupportsOrder(OutboxOrderType.SepaInstPaymt))
			{
				return true;
			}
			else
			{
				return m_aOrderingCustAcct.SupportsOrder(OutboxOrderType.SepaSingRemitt);
			}
		}

		/// <summary>
		/// Only one route produces the order. The internal transfer is tried first, and the plain
		/// credit transfer is built only if that produced no order.
		/// </summary>
		public OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
		{
			Model aModel = aOutbox.Model;
			OutboxOrder aOutboxOrder = null;

			// The lookup is limited to bank accounts in euros, matching the fixed currency of both
			// routes.
			Acct aMaybeReclassAcct = aModel.Accts.FindAcct(m_tPayeeIBAN.IBAN, "EUR",
					null, AcctTypes.Bank);
			if (aMaybeReclassAcct != null)
			{
				OrderReclass aReclassOrder = new OrderReclass();
				aReclassOrder.SourceAcct = m_aOrderingCustAcct;
				aReclassOrder.DestinationAcct = aMaybeReclassAcct;
				aReclassOrder.PayeeName = m_sPayeeName;
				aReclassOrder.Amount = m_nAmount;
				aReclassOrder.Purpose = m_sPurpose;
				// OrderReclass works out its own order type, so nOrderType passes through without
				// affecting the transfer that gets created.
				if (aReclassOrder.CanSubmitOrder(nOrderType))
					aOutboxOrder = aReclassOrder.SubmitOrder(aOutbox, nOrderType);
			}

			// This path is also reached when the IBAN is a user's account but the transfer could
			// not be submitted.
			if (aOutboxOrder == null)
			{
				// Instant payment is used only when it is requested and the account supports it.
				// Otherwise a standard SEPA credit transfer is sent.
				bool fInstPaymt = m_fInstPaymt && m_aOrderingCustAcct.SupportsOrder(OutboxOrderType.SepaInstPaymt);
				AcctPaymt aPaymt = new AcctPaymt(aModel, fInstPaymt ? PaymtSchemeType.SepaInstantCreditTransfer : PaymtSchemeType.SepaCreditTransfer);
				aPaymt.Acct = m_aOrderingCustAcct;
				aPaymt.CurrencyCode = "EUR";
				aPaymt.Amount = m_nAmount;
				aPaymt.PayeePayerName = m_sPayeeName;
				aPaymt.PayeePayerAcctNo = m_tPayeeIBAN.IBAN;
				aPaymt.PayeePayerCountryCode = m_tPayeeIBAN.CountryCode;
				aPaymt.PaymtPurpose = new SwiftTextLines(m_sPurpose);
				aPaymt.EndToEndId = aPaymt.PaymentReference;
				if (fInstPaymt)
				{
					if (aPaymt.CanSubmitOrder(OutboxOrderType.SepaInstPaymt))
						aOutboxOrder = aPaymt.SubmitOrder(aOutbox, OutboxOrderType.SepaInstPaymt);
				}
				else
				{
					if (aPaymt.CanSubmitOrder(OutboxOrderType.SepaSingRemitt))
						aOutboxOrder = aPaymt.SubmitOrder(aOutbox, OutboxOrderType.SepaSingRemitt);
				}
				// The hook runs only for this fallback payment after a successful submission,
				// never for the internal-transfer route.
				if (aOutboxOrder != null)
					OnSubmitPaymt(aPaymt);
			}

			// The priority flag is applied to whichever order was created, whichever route
			// produced it.
			if (aOutboxOrder != null)
				aOutboxOrder.PriorityOrder = m_fPriorityOrder;

			return aOutboxOrder;
		}

		/// <summary>
		/// Called with the payment this order submitted.
		/// </summary>
		protected virtual void OnSubmitPaymt(AcctPaymt aPaymt)
		{
		}
	}
}
