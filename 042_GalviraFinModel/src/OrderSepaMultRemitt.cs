/*
 * Provides static helpers for the master payment of a multiple-payment batch: SEPA collective
 * credit transfers, instant payments, direct debits and ISO 20022 international remittances.
 * ValidateOrder checks that the requested type fits the master payment and collects readable error
 * messages. CreateOrderText builds a short plain-text summary of the batch. CreateReport lays out
 * a document covering the ordering account, batch totals, order settings, the optional
 * direct-debit section, the individual payments and the outbox status. All three work only from
 * the master payment and the batch it returns.
 */
using System.Collections.Generic;
using System.Text;

using Galvira.FinTS;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// PaymtBatch extensions for submitting SEPA multiple credit transfer orders.
	/// NOTE: Right now we are not using this helper class for GBIC.
	/// GBIC orders are a little different, and are created completely within GBicApiMessageHandler until they are posted to Outbox.
	/// </summary>
	/// <seealso cref="OrderRejectDebit"/>
	/// <seealso cref="OrderSepaMultRemitt"/>
	public static class OrderSepaMultRemitt
	{
		/// <summary>
		/// Returns true only when the type is supported, matches the master payment's derived type,
		/// and no error messages were collected. Errors are appended to the caller's collection
		/// when one is given.
		/// </summary>
		public static bool ValidateOrder(AcctPaymt aMasterPaymt, OutboxOrderType nOrderType,
			ICollection<string> vsErrors = null)
		{
			// An unsupported type or a type mismatch returns false at once, without adding any
			// message to vsErrors.
			switch (nOrderType)
			{
				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.SepaMultInstPaymt:
				case OutboxOrderType.SepaMultDirDeb:
				case OutboxOrderType.SepaMultDirDebB2B:
				case OutboxOrderType.MultIntRemittIso20022:
					break;
				default:
					return false;
			}

			// The requested type must be exactly the type derived from the master payment. For
			// example, a direct-debit batch validated as SepaMultRemitt fails here.
			if(nOrderType != aMasterPaymt.DeriveOrderType())
				return false;

			new PaymtLimits(aMasterPaymt.Acct, nOrderType);

			// With no collection supplied, a local list still lets the final Count test decide the
			// result.
			if (vsErrors == null)
				vsErrors = new List<string>();

			// The IBAN check is skipped for international ISO 20022 remittances. The currency
			// check below applies to every type.
			if(nOrderType != OutboxOrderType.MultIntRemittIso20022)
			{
				if(!SepaIBAN.IsValid(aMasterPaymt.Acct.IBAN))
					vsErrors.Add(Txt.Get("OrderSepaMultRemitt_ErrorOwnerIBAN"));
			}

			if (!SepaUtil.IsValidCurrencyCode(aMasterPaymt.Acct.CurrencyCode))
				vsErrors.Add(Txt.Get("OrderSepaMultRemitt_ErrorOwnerAcctCurrency"));

			// An empty PmtInfId is accepted, and only a non-empty one has to pass the
			// identification check.
			string sPmtInfId = aMasterPaymt.PmtInfId;
			if(!string.IsNullOrEmpty(sPmtInfId) && !SepaUtil.CheckIdentification(sPmtInfId))
				vsErrors.Add(Txt.Get("OrderSepaMultRemitt_ErrorPmtInfId"));

			// Only direct-debit batches need a valid creditor id.
			switch (nOrderType)
			{
				case OutboxOrderType.SepaMultDirDeb:
				case OutboxOrderType.SepaMultDirDebB2B:
					if(!SepaCreditorID.IsValid(aMasterPaymt.CreditorId))
						vsErrors.Add(Txt.Get("OrderSepaMultRemitt_ErrorCreditorID"));
					break;
				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.MultIntRemittIso20022:
				case OutboxOrderType.SepaMultInstPaymt:
					break;
				default:
					vsErrors.Add(Txt.Get("OrderSepaMultRemitt_InvalidOrderType"));
					break;
			}

			// The count covers the whole collection, so messages already in a caller's list also
			// make the result false.
			return vsErrors.Count == 0;
		}

		/// <summary>
		/// Writes one line each for the batch count and the PmtInfId, plus a schedule line only
		/// when a date is set. Lines end with CRLF. Example: 3 payments without a date give two
		/// lines, the count label followed by ": 3", then the PmtInfId label followed by its value.
		/// </summary>
		public static string CreateOrderText(AcctPaymt aMasterPaymt)
		{
			StringBuilder aText = new StringBuilder(1000);

			aText.Append(Txt.Get("OrderSepaMultRemitt_Count"));
			aText.Append(": ");
			aText.Append(aMasterPaymt.BatchSlaveCount);
			aText.Append(Model.CRLF);

			aText.Append(Txt.Get("OrderSepaMultRemitt_PmtInfId"));
			aText.Append(": ");
			aText.Append(aMasterPaymt.PmtInfId);
			aText.Append(Model.CRLF);

			if(!aMasterPaymt.ScheduledDate.IsNull)
			{
				aText.Append(Txt.Get("OrderSepaMultRemitt_ScheduleDate"));
				aText.Append(": ");
				aText.Append(aMasterPaymt.ScheduledDateString);
				aText.Append(Model.CRLF);
			}

			return aText.ToString();
		}

		/// <summary>
		/// Sections are added in a fixed order. The split list appears only when the batch has
		/// entries, and the outbox info always comes last.
		/// </summary>
		public static ModelDocument CreateReport(AcctPaymt aMasterPaymt)
		{
			PaymtBatch<Paymt> aPaymtBatch = aMasterPaymt.GetBatch<Paymt>();

			PaymtSchemeType nSchemeType = aMasterPaymt.SchemeType;

			string sReportTitle = OutboxOrderTypeConverter.GetOrderTypeText(aMasterPaymt.DeriveOrderType());
			ModelDocument aReport = new ModelDocument(aMasterPaymt.Model, sReportTitle);
			aReport.HeaderText = sReportTitle;

			aReport.AddSubHeader(Txt.Get("OrderBase_OrderingCustAcct"));
			aReport.AddDictionaryEntry(Txt.Get("OrderBase_AcctName"), aMasterPaymt.Acct.AcctName);
			aReport.AddDictionaryEntry(Txt.Get("OrderBase_AcctIBAN"), SepaIBAN.Format(aMasterPaymt.Acct.IBAN));
			aReport.AddDictionaryEntry(Txt.Get("OrderBase_AcctBIC"), aMasterPaymt.Acct.BIC);

			aReport.AddSubHeader(Txt.Get("OrderSepaMultRemitt_SummarySubHeader"));
			// The count is reported as 0 when the master payment has no batch.
			aReport.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_Count"), (aPaymtBatch != null ? aPaymtBatch.Count : 0).ToString());
			aReport.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_TotalAmount"),
				ModelAmount.FormatCurrency(aMasterPaymt.Amount, aMasterPaymt.CurrencyCode));

			aReport.AddSubHeader(Txt.Get("OrderSepaMultRemitt_MultOrderSubHeader"));
			aReport.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_ScheduleDate"), aMasterPaymt.ScheduledDateString);
			// The initiator shown is the first non-null of the payment's initiator name, the
			// account originator name and the account holder name.
			aReport.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_InitiatorName"),
				aMasterPaymt.InitiatorName ?? aMasterPaymt.Acct.AcctOriginatorName ?? aMasterPaymt.Acct.AcctHolderName);
			// Batch booking is not shown for GBIC foreign credit transfers.
			if (nSchemeType != PaymtSchemeType.GbicForeignCreditTransfer)
				aReport.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_BtchBookg"), SepaBatchBookingConverter.GetDescription(aMasterPaymt.BatchBooking));
			aReport.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_PmtInfId"), aMasterPaymt.PmtInfId);

			// The creditor id and sequence type are shown only when the master payment is not a
			// debit.
			if (!aMasterPaymt.Debit)
			{
				aReport.AddSubHeader(Txt.Get("OrderSepaMultRemitt_DirDebSubHeader"));
				aReport.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_CreditorID"), SepaCreditorID.Format(aMasterPaymt.CreditorId));
				aReport.AddDictionaryEntry(Txt.Get("OrderSepaMultRemitt_SequenceType"), SepaSequenceTypeConverter.GetDescription(aMasterPaymt.SequenceType));
			}

			// Split lines are added only for a non-empty batch.
			if (aPaymtBatch != null && aPaymtBatch.Count > 0)
			{
				aReport.AddSubHeader(Txt.Get("OrderSepaMultRemitt_ReportSplitsHeader"));
				Paymt.AppendPaymtListReport(aReport, aPaymtBatch);
			}

			Paymt.AddReportOutboxInfo(aReport, aMasterPaymt.OutboxOrder);

			return aReport;
		}
	}
}
