/*
 * Sets up an internal transfer between two of the user's own bank accounts as a pair of linked
 * payments: a debit on the source account and a matching income entry on the destination account.
 * Static helpers list the accounts that can send a transfer, the accounts that can receive one,
 * and the default choices for each. GetRealOrderType is the single place that chooses the order
 * type; ValidateOrder, CanSubmitOrder and SubmitOrder all call it and ignore the type they are
 * given. SubmitOrder builds both payments, gives them a shared end-to-end id, submits only the
 * source payment, and ties the income payment to the resulting outbox order.
 */
using System;
using System.Collections.Generic;
using Galvira.FinTS;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// Model-level reclass order between two accts.
	/// Creates a disbursement paymt for the source acct and an income paymt for the destination acct.
	/// </summary>
	public class OrderReclass : ISubmitOrder
	{
		#region Application-Level Convenience Functions

		/// <summary>
		/// An account qualifies as a source only if it supports at least one of the three
		/// transfer-capable order types and GetDestinationAccts finds at least one other account to
		/// receive the money.
		/// </summary>
		public static bool SupportsReclass(Acct aAcct)
		{
			// SEPA reclass still requires single remit on source, because OtherPartyAcctIBAN is used to determine destination acct.
			if (!(aAcct.SupportsOrder(OutboxOrderType.SepaSingRemitt)
				|| aAcct.SupportsOrder(OutboxOrderType.SepaInstPaymtReclassification) || aAcct.SupportsOrder(OutboxOrderType.SepaReclassification)))
				return false;

			// The null check is only defensive, because GetDestinationAccts always returns an
			// array, which may be empty.
			Acct[] aDestinationAccts = GetDestinationAccts(aAcct);
			if (aDestinationAccts == null || aDestinationAccts.Length == 0)
				return false;

			return true;
		}

		/// <summary>
		/// Returns None when either account is missing or the source has no Contact. The checks run
		/// in priority order. First, a reclassification type is used if the destination IBAN is in
		/// the source's reclass list. Next, a reclassification type is used when both accounts
		/// share a contact and the source has no reclass list at all. Otherwise the result falls
		/// back to single remittance, then reclassification. Example: the source lists two IBANs,
		/// the destination is not one of them, and the source supports SepaSingRemitt. The result
		/// is SepaSingRemitt, because the second block needs the list to be null.
		/// </summary>
		public static OutboxOrderType GetRealOrderType(Acct aSourceAcct, Acct aDestAcct)
		{
			if (aSourceAcct == null || aDestAcct == null || aSourceAcct.Contact == null)
				return OutboxOrderType.None;

			// Within each block, instant reclassification is preferred over the standard
			// reclassification type.
			if (aSourceAcct.ReclassAcctsIBAN != null)
			{
				if (Array.IndexOf(aSourceAcct.ReclassAcctsIBAN, aDestAcct.IBAN) >= 0)
				{
					// We should choose the reclass type that matches the target acct, so we don't have to specify otherPartyAcctIBAN in the order.
					if (aSourceAcct.SupportsOrder(OutboxOrderType.SepaInstPaymtReclassification))
						return OutboxOrderType.SepaInstPaymtReclassification;
					if (aSourceAcct.SupportsOrder(OutboxOrderType.SepaReclassification))
						return OutboxOrderType.SepaReclassification;
				}
			}
			// Contacts are compared by reference, against either the destination's Contact or its
			// OrderContact.
			if (aSourceAcct.OrderContact == aDestAcct.Contact || aSourceAcct.OrderContact == aDestAcct.OrderContact)
			{
				if (aSourceAcct.ReclassAcctsIBAN == null)
				{
					if (aSourceAcct.SupportsOrder(OutboxOrderType.SepaInstPaymtReclassification))
						return OutboxOrderType.SepaInstPaymtReclassification;
					if (aSourceAcct.SupportsOrder(OutboxOrderType.SepaReclassification))
						return OutboxOrderType.SepaReclassification;
				}
			}
			// Reached when no reclassification rule applied, or when the source supports neither
			// reclassification type.
			if (aSourceAcct.SupportsOrder(OutboxOrderType.SepaSingRemitt))
				return OutboxOrderType.SepaSingRemitt;
			if (aSourceAcct.SupportsOrder(OutboxOrderType.SepaReclassification))
				return OutboxOrderType.SepaReclassification;

			return OutboxOrderType.None;
		}

		/// <summary>
		/// Filters the model's bank accounts down to those for which SupportsReclass holds, keeping
		/// the order in which GetAccts returns them.
		/// </summary>
		public static Acct[] GetReclassAccts(Accts vModelAccts)
		{
			List<Acct> vList = new List<Acct>(vModelAccts.Count);
			foreach (Acct aAcct in vModelAccts.GetAccts(AcctTypes.Bank, true, false, AcctFlags.Hide))
			{
				if (SupportsReclass(aAcct))
					vList.Add(aAcct);
			}

			return vList.ToArray();
		}

		/// <summary>
		/// Keeps the caller's current account if it is still eligible. Otherwise it returns the
		/// first eligible account, or null when none is eligible. Example: the eligible accounts
		/// are [A, B] and the current account is C, so the result is A.
		/// </summary>
		public static Acct ChooseDefaultReclassAcct(Accts vModelAccts, Acct aCurrentAcct)
		{
			Acct[] aAccts = GetReclassAccts(vModelAccts);
			if (Array.IndexOf(aAccts, aCurrentAcct) < 0)
			{
				if (aAccts.Length == 0)
					return null;
				return aAccts[0];
			}

			return aCurrentAcct;
		}

		/// <summary>
		/// Returns every other bank account with a valid SEPA IBAN that is not a surrogate. The
		/// result is empty, not null, when nothing qualifies.
		/// </summary>
		public static Acct[] GetDestinationAccts(Acct aSourceAcct)
		{
			List<Acct> vList = new List<Acct>();
			foreach (Acct aAcct in aSourceAcct.Model.Accts.GetAccts(AcctTypes.Bank, true, true, AcctFlags.Hide))
			{
				if (aAcct == aSourceAcct)
					continue;

				// Exclude "fake" accounts 100.00 / 0.00
				if (!SepaIBAN.IsValid(aAcct.IBAN))
					continue;

				// Surrogate accounts are left out as destinations, even when their IBAN is valid.
				if (aAcct.IsSurrogateAccount)
					continue;

				vList.Add(aAcct);
			}

			return vList.ToArray();
		}

		/// <summary>
		/// The choice runs in order. The account whose IBAN equals the source's RefAcctIBAN wins
		/// first. Next comes the caller's current destination, if it is still in the list. Then the
		/// first candidate is used, and null is returned when the list is empty.
		/// </summary>
		public static Acct ChooseDefaultDestinationAcct(Acct aSourceAcct, Acct aCurrentDestinationAcct)
		{
			Acct[] aAccts = GetDestinationAccts(aSourceAcct);

			// IBANs are compared as exact strings, so a differently formatted IBAN will not match
			// here.
			if (aSourceAcct.RefAcctIBAN != null)
			{
				foreach (Acct aAcct in aAccts)
				{
					if (aSourceAcct.RefAcctIBAN == aAcct.IBAN)
						return aAcct;
				}
			}

			// A current destination that is no longer a valid candidate, such as the source
			// account itself, is skipped here.
			foreach (Acct aAcct in aAccts)
			{
				if (aCurrentDestinationAcct == aAcct)
					return aAcct;
			}

			if (aAccts.Length == 0)
				return null;

			return aAccts[0];
		}

		#endregion

		/// <summary>
		/// Every transfer starts in euros with a default purpose text. CurrencyCode has no setter,
		/// so the currency cannot be changed afterwards.
		/// </summary>
		public OrderReclass()
		{
			m_sCurrencyCode = "EUR";
			m_sPurpose = Txt.Get("Reclass_DefaultPurpose");
		}

		private Acct m_aSourceAcct, m_aDestinationAcct;
		private string m_sPayeeName, m_sCurrencyCode;
		private decimal m_dAmount;
		private string m_sPurpose;

		public Acct SourceAcct { get { return m_aSourceAcct; } set { m_aSourceAcct = value; } }
		public Acct DestinationAcct { get { return m_aDestinationAcct; } set { m_aDestinationAcct = value; } }
		public string PayeeName { get { return m_sPayeeName; } set { m_sPayeeName = value; } }
		/// <summary>
		/// This value is copied onto both generated payments.
		/// </summary>
		public string CurrencyCode { get { return m_sCurrencyCode; } }
		public decimal Amount { get { return m_dAmount; } set { m_dAmount = value; } }
		public string Purpose { get { return m_sPurpose; } set { m_sPurpose = value; } }

		/// <summary>
		/// The nOrderType argument is overwritten, so validation always runs against the type
		/// GetRealOrderType chooses. Missing accounts give the not-supported message before any
		/// account field is read.
		/// </summary>
		public string ValidateOrder(OutboxOrderType nOrderType)
		{
			nOrderType = GetRealOrderType(m_aSourceAcct, m_aDestinationAcct);
			if (nOrderType == OutboxOrderType.None)
				return Txt.Get("OrderReclass_ReclassNotSupported");

			// Every non-None type that GetRealOrderType can return is listed here, so a source
			// account without a valid SEPA IBAN always fails.
			switch (nOrderType)
			{
				case OutboxOrderType.SepaSingRemitt:
				case OutboxOrderType.SepaReclassification:
				case OutboxOrderType.SepaInstPaymt:
				case OutboxOrderType.SepaInstPaymtReclassification:
					if (!SepaIBAN.IsValid(m_aSourceAcct.IBAN))
						return Txt.Get("OrderReclass_NoSepaOrderAcct");
					break;
			}

			// The destination holder name is required because the source payment falls back to it
			// as the payee name when PayeeName is not set.
			if (string.IsNullOrEmpty(m_aDestinationAcct.AcctHolderName))
				return Txt.Get("OrderReclass_NoDestinationAcctHolderName");

			return null;	// All OK
		}

		/// <summary>
		/// Saving is not offered, so SaveOrder is never reached through this check.
		/// </summary>
		public bool CanSaveOrder(OutboxOrderType nOrderType)
		{
			return false;
		}

		public void SaveOrder(OutboxOrderType nOrderType)
		{
		}

		/// <summary>
		/// A None argument is rejected before the real type is computed, even though the argument
		/// is otherwise ignored.
		/// </summary>
		public bool CanSubmitOrder(OutboxOrderType nOrderType)
		{
			if (nOrderType == OutboxOrderType.None)
				return false;
			if (m_aSourceAcct == null || m_aDestinationAcct == null)
				return false;

			// If the real type is None, the result depends on what SupportsOrder returns for None.
			nOrderType = GetRealOrderType(m_aSourceAcct, m_aDestinationAcct);
			return m_aSourceAcct.SupportsOrder(nOrderType);
		}

		/// <summary>
		/// Both payments are built from the current field values, so the accounts, amount and
		/// purpose must be set before this call.
		/// </summary>
		public OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
		{
			// Reclass is so "special" that we always calculate order type, and ignore what app wants.
			nOrderType = GetRealOrderType(m_aSourceAcct, m_aDestinationAcct);
			// The source payment is built first because the destination payment copies its
			// EndToEndId.
			AcctPaymt aSourcePaymt = _GetSourcePaymt(aOutbox.Model, nOrderType);
			AcctPaymt aDestinationPaymt = _GetDestinationPaymt(aOutbox.Model, nOrderType, aSourcePaymt);

			// So we can track reclass income on destination acct, right away.
			aSourcePaymt.ScheduledDate = aDestinationPaymt.ScheduledDate = SwiftDate.Now;
			// The income payment is added to the destination account before the source order is
			// submitted, whatever the submission returns.
			if (m_aDestinationAcct.Paymts != null)
				m_aDestinationAcct.Paymts.Add(aDestinationPaymt);

			// Submission and the follow-up writes to the order happen between BeginUpdate and
			// EndUpdate, so the outbox sees them as one update.
			aOutbox.BeginUpdate();
			OutboxOrder aOnlineOutboxOrder = aSourcePaymt.SubmitOrder(aOutbox, nOrderType);

			// The PymtId is important for matching, in case there are multiple identical reversing income paymts.
			if (aOnlineOutboxOrder != null)
			{
				// Storing the order's OID on the income payment links the two, so matching works
				// even when several income payments are otherwise identical.
				aDestinationPaymt.OutboxOID = aOnlineOutboxOrder.OID;

				// So that updated acct identifiers can be tracked in case of future reclass retry.
				aOnlineOutboxOrder.RemittedAcctOID = aDestinationPaymt.Acct.OID;
				aOnlineOutboxOrder.RemittedAcctIBAN = aDestinationPaymt.Acct.IBAN;
			}
			aOutbox.EndUpdate();

			return aOnlineOutboxOrder;
		}

		/// <summary>
		/// Creates the debit order on the source acct.
		/// </summary>
		private AcctPaymt _GetSourcePaymt(Model aModel, OutboxOrderType nOrderType)
		{
			// Returns null when either account is missing. SubmitOrder relies on both accounts
			// being set.
			if (m_aSourceAcct == null || m_aDestinationAcct == null)
				return null;

			// The payment scheme is derived from the real order type, and it decides below which
			// kind of account identifiers are written.
			PaymtSchemeType nSchemeType = OutboxOrderTypeConverter.GetPaymtSchemeType(nOrderType);

			AcctPaymt aPaymt = new AcctPaymt(aModel, nSchemeType);
			aPaymt.Acct = m_aSourceAcct;
			aPaymt.Amount = m_dAmount;
			aPaymt.CurrencyCode = m_sCurrencyCode;
			// An explicit PayeeName takes precedence. Otherwise the destination account holder's
			// name is used.
			aPaymt.PayeePayerName = m_sPayeeName ?? m_aDestinationAcct.AcctHolderName;
			aPaymt.EndToEndId = aPaymt.PaymentReference; // So we can easily correlate source/income paymt for reclass account statement analysis and PaymtMatch.
			string sPartnerPayeePayerAcctNo = null, sPartnerPayeePayerBankCode = null;
			// Only the DTAUS credit-transfer scheme uses the national account number and bank
			// code. Every other scheme gets the destination's IBAN and BIC.
			if (nSchemeType == PaymtSchemeType.DtausCreditTransfer)
			{
				sPartnerPayeePayerAcctNo = m_aDestinationAcct.AcctNo;
				sPartnerPayeePayerBankCode = m_aDestinationAcct.BankCode;
			}
			else
			{
				sPartnerPayeePayerAcctNo = m_aDestinationAcct.IBAN;
				sPartnerPayeePayerBankCode = m_aDestinationAcct.BIC;
			}
			aPaymt.PayeePayerAcctNo = sPartnerPayeePayerAcctNo;
			aPaymt.PayeePayerBankCode = sPartnerPayeePayerBankCode;
			aPaymt.PayeePayerCountryCode = m_aDestinationAcct.CountryCode;
			aPaymt.PaymtPurpose = new SwiftTextLines(m_sPurpose);

			return aPaymt;
		}

		/// <summary>
		/// Creates the income (credit) order.
		/// </summary>
		private AcctPaymt _GetDestinationPaymt(Model aModel, OutboxOrderType nOrderType, AcctPaymt aSourcePaymt)
		{
			// Same guard as the source payment. The aSourcePaymt argument is also read below, so
			// it must not be null.
			if (m_aSourceAcct == null || m_aDestinationAcct == null)
				return null;

			// It's a credit paymt, but with special SchemeType sauce :-)
			AcctPaymt aPaymt = new AcctPaymt(aModel, PaymtSchemeType.UserIncome);
			// The income payment mirrors the source payment: same amount, currency and purpose,
			// with the source account holder as payer.
			aPaymt.Acct = m_aDestinationAcct;
			aPaymt.Amount = m_dAmount;
			aPaymt.CurrencyCode = m_sCurrencyCode;
			aPaymt.PayeePayerName = m_aSourceAcct.AcctHolderName;
			// The shared end-to-end id lets statement analysis pair the debit with this income
			// entry.
			aPaymt.EndToEndId = aSourcePaymt.EndToEndId;

			// Payer account identifiers are filled only for SEPA order types. For any other type
			// they stay unset, while the country code is still copied.
			switch (nOrderType)
			{
				case OutboxOrderType.SepaSingRemitt:
				case OutboxOrderType.SepaReclassification:
				case OutboxOrderType.SepaInstPaymt:
				case OutboxOrderType.SepaInstPaymtReclassification:
					aPaymt.PayeePayerAcctNo = m_aSourceAcct.IBAN;
					aPaymt.PayeePayerBankCode = m_aSourceAcct.BIC;
					break;
			}

			aPaymt.PayeePayerCountryCode = m_aSourceAcct.CountryCode;

			aPaymt.PaymtPurpose = new SwiftTextLines(m_sPurpose);

			return aPaymt;
		}
	}
}
