/*
 * Holds a signed balance, where a negative value means debit, together with currency, date and
 * time, and converts to and from SepaBalance. ToString renders the D/C flag, the YYMMDD date, the
 * currency and the magnitude in SWIFT amount style.
 */
using System;
using System.Text;

using Galvira.Sepa;

namespace Galvira.Swift
{
	public class SwiftBalance
	{
		private decimal m_dcValue;
		private string m_sCurrency;
		private SwiftDate m_tDate;
		private SwiftTime m_tTime;

		public SwiftBalance()
		{
		}

		public SwiftBalance(decimal dcValue, string sCurrency, SwiftDate tDate)
		{
			if (sCurrency != null && !SepaUtil.IsValidCurrencyCode(sCurrency))
				throw new ArgumentException();

			m_dcValue = dcValue;
			m_sCurrency = sCurrency;
			m_tDate = tDate;
		}
		
		public static SwiftBalance Create(SepaBalance aSepaBalance)
		{
			// A null input gives null. When the SEPA balance includes a credit line, that amount
			// is subtracted, so the stored value excludes it.
			SwiftBalance aBalance =  aSepaBalance == null ? null : new SwiftBalance(aSepaBalance.Amount.Value, aSepaBalance.Amount.Currency, new SwiftDate(aSepaBalance.Date));
			
			if (aSepaBalance != null && aSepaBalance.CreditLineIncluded)
			{
				decimal c = aSepaBalance.CreditLineAmount.Amount;
				aBalance.DecValue -= c;
			}
         
			return aBalance;
		}

		public SepaBalance Convert()
		{
			// The sign becomes the credit/debit indicator and the magnitude becomes the amount;
			// the time is not carried over.
			SepaBalance aBalance = new SepaBalance()
			{
				Amount = { Amount = this.Amount, CreditDebitIndicator = (IsDebit ? SepaCreditDebitIndicator.Debit : SepaCreditDebitIndicator.Credit), Currency = this.Currency },
				Date = this.Date.ToDateTime()
			};

         return aBalance;
      }

		public decimal DecValue
		{
			get { return m_dcValue; }
			set { m_dcValue = value; }
		}

		public decimal Amount
		{
			// Magnitude only; the sign is exposed through IsDebit and DebitCreditFlag.
			get { return m_dcValue < 0 ? -m_dcValue : m_dcValue; }
		}

		public bool IsDebit
		{
			get { return m_dcValue < 0; }
		}

		public char DebitCreditFlag
		{
			get { return IsDebit ? 'D' : 'C'; }
		}

		public string Currency
		{
			// An unset currency reads as "XXX". The constructor checks against known currency
			// codes, while this setter only requires three alphanumerics.
			get { return m_sCurrency == null ? "XXX" : m_sCurrency; }
			set 
			{
				if (value != null && (value.Length != 3 || !SwiftCharset.IsAlphaNumeric(value)))
					throw new ArgumentException();

				m_sCurrency = value;
			}
		}

		public SwiftDate Date
		{
			get { return m_tDate; }
			set	{ m_tDate = value; }
		}

		public SwiftTime Time
		{
			get { return m_tTime; }
			set { m_tTime = value; }
		}

		public void Add(decimal dcValue)
		{
			m_dcValue += dcValue;
		}

		public void Sub(decimal dcValue)
		{
			m_dcValue -= dcValue;
		}

		public override string ToString()
		{
			StringBuilder aBuilder = new StringBuilder(25);

			aBuilder.Append(this.DebitCreditFlag);
			aBuilder.Append(m_tDate.ToString(SwiftDateFormat.SwiftDateYYMMDD));
			aBuilder.Append(m_sCurrency == null ? "XXX" : m_sCurrency);
			// For -150.25 in EUR the result is "D", the six-digit date, then "EUR150,25".
			aBuilder.Append(SwiftAmt.Format(Amount));

			return aBuilder.ToString();
		}

		public SwiftBalance Clone()
		{
			SwiftBalance aBalance = new SwiftBalance();

			aBalance.m_dcValue = m_dcValue;
			aBalance.m_sCurrency = m_sCurrency;
			aBalance.m_tDate = m_tDate;
			aBalance.m_tTime = m_tTime;

			return aBalance;
		}
	}
}
