/*
 * Builds a standalone SEPA order that rejects an incoming direct debit recorded as an account
 * statement entry. The order takes its account, amount, currency and debit details from that
 * entry; only the reject reason is set separately. SubmitOrder creates the outbox order and posts
 * it, and the base class asks for the display text and the XML body through the two overrides. The
 * CanReject extension decides whether a statement entry has the data this order reads.
 */
using System.Xml;

using Galvira.FinTS;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// Standalone order to reject incoming debit.
	/// </summary>
	/// <seealso cref="OrderSepaMultRemitt"/>
	public class OrderRejectDebit : OrderBase
	{
		/// <summary>
		/// Reject reason codes that callers can assign to RejectReason. The chosen value is written
		/// verbatim into the Reason element.
		/// </summary>
		public const string REASON_NOMANDATE = "MD01";
		public const string REASON_APPEAL = "MD06";

		/// <summary>
		/// The ordering account is taken from the statement entry, so the rejection is always sent
		/// from the account that was debited.
		/// </summary>
		public OrderRejectDebit(AcctStmtEntry aStmtEntry) : base(OutboxOrderType.SepaRejectDebit)
		{
			OrderingCustAcct = aStmtEntry.Acct;
			m_aStmtEntry = aStmtEntry;
			// The reason stays null until a caller sets RejectReason, and it is written to the XML
			// as it is.
			m_sRejectReason = null;
		}

		private AcctStmtEntry m_aStmtEntry;
		private string m_sRejectReason;

		public AcctStmtEntry StmtEntry { get { return m_aStmtEntry; } }
		public string RejectReason { get { return m_sRejectReason; } set { m_sRejectReason = value; } }

		/// <summary>
		/// Amount and currency are copied from the statement entry onto the order before it is
		/// posted, so the posted order carries the debited values.
		/// </summary>
		public override OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
		{
			OutboxOrder aOrder = this.CreateOrder(aOutbox, nOrderType);
			aOrder.CurrencyCode = m_aStmtEntry.CurrencyCode;
			aOrder.OrderAmount = m_aStmtEntry.Amount;
			aOutbox.PostOrder(aOrder);
			return aOrder;
		}

		protected override string CreateOrderText()
		{
			return m_aStmtEntry.CreateOrderText(OutboxOrderType.SepaRejectDebit);
		}

		/// <summary>
		/// The XML body is a direct-debit indication element rebuilt from the entry's indication
		/// date and time, amount, creditor account, creditor name and order id, followed by a
		/// Reason element.
		/// </summary>
		protected override void CreateOrderXml(XmlWriter aXmlWriter, OutboxOrderType nOrderType)
		{
			FinSepaDirectDebitIndication aXmlDirDebInd = new FinSepaDirectDebitIndication();
			aXmlDirDebInd.SetEntryDateTime(m_aStmtEntry.DirDebIndEntryDate, m_aStmtEntry.DirDebIndEntryTime);
			aXmlDirDebInd.Amount = new SwiftAmt(m_aStmtEntry.Amount, m_aStmtEntry.CurrencyCode);

			FinAcct aXmlCreditorAcct = new FinAcct();
			aXmlCreditorAcct.IBAN = m_aStmtEntry.IBAN;
			aXmlCreditorAcct.BIC = m_aStmtEntry.BIC;
			aXmlDirDebInd.CreditorAcct = aXmlCreditorAcct;
			aXmlDirDebInd.CreditorName = m_aStmtEntry.PayeePayerName;
			aXmlDirDebInd.OrderID = m_aStmtEntry.DirDebIndOrderID;

			aXmlWriter.WriteStartElement(aXmlDirDebInd.RootTag);
			aXmlDirDebInd.WriteXml(aXmlWriter);
			aXmlWriter.WriteEndElement();

			// This element is written after the indication element has been closed, so Reason is
			// its sibling, not its child.
			aXmlWriter.WriteElementString("Reason", m_sRejectReason);
		}
	}

	public static class OrderRejectDebitExtensions
	{
		/// <summary>
		/// These are the conditions under which the order can be built from this entry.
		/// </summary>
		public static bool CanReject(this AcctStmtEntry aStmtEntry)
		{
			// The entry must be a debit outside a batch and must carry an indication order id and
			// entry date. CreateOrderXml reads these fields.
			if (!aStmtEntry.Debit ||!aStmtEntry.IsNotInBatch || string.IsNullOrEmpty(aStmtEntry.DirDebIndOrderID) || aStmtEntry.DirDebIndEntryDate.IsNull)
				return false;
			return true;
		}
	}
}
