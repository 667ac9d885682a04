using System;

namespace Galvira.FinModel
{
	/// <summary>
	/// One line of an account's summary on the home view: a label with a date and an amount
	/// (decimal.MinValue for none) in a currency (null for none).
	/// </summary>
	public class AcctSummaryItem
	{
		public AcctSummaryItem(Acct aAcct, AcctSummaryFlags nFlags, string sLabel, DateTime tDate, decimal nValue, string sCurrencyCode)
		{
			Acct = aAcct;
			Flags = nFlags;
			Label = sLabel;
			Date = tDate;
			Value = nValue;
			CurrencyCode = sCurrencyCode;
		}

		public Acct Acct { get; }

		public AcctSummaryFlags Flags { get; }

		public string Label { get; }

		public DateTime Date { get; }

		public decimal Value { get; }

		public string CurrencyCode { get; }

		/// <summary>
		/// The item shows a balance (AcctSummaryFlags.Balance).
		/// </summary>
		public bool Balance => (Flags & AcctSummaryFlags.Balance) != 0;

		public override string ToString()
		{
			return Label;
		}
	}
}
