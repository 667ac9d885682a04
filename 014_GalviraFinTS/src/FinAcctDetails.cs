using System;
using System.Collections.Generic;

namespace Galvira.FinTS
{
	/* ***********************************************************************/
	/// <summary>
	/// The account settings information, such as opening date, interest rates,
	/// and account identification.
	/// </summary>
	/* *******************************************************************/

	public class FinAcctDetails
	{
		/* *******************************************************************/
		// Constructor (for protocol implementation)
		/* *******************************************************************/

		public FinAcctDetails(FinSegment aHIKIF)
		{
			if (aHIKIF == null)
				throw new ArgumentNullException(nameof(aHIKIF));
			if (aHIKIF.Type != "HIKIF")
				throw new ArgumentException();
			// Versions above 7 are rejected because their element layout is unknown to this
			// parser.
			if (aHIKIF.Version > 7)
				throw new NotSupportedException();

			List<FinAcctDetailsInterestRate> v = new List<FinAcctDetailsInterestRate>();
			// Elements are read in sequence, and nDEG advances after each, so every branch must
			// consume exactly the elements of its version.
			int nDEG = 2;

			// account details

			if (aHIKIF.Version >= 3)
				m_aAcct = aHIKIF.GetIntlAccount(nDEG++, 1);
			else
				m_aAcct = aHIKIF.GetAccount(nDEG++, true);

			// A missing or non-numeric account type leaves 0.
			int.TryParse(aHIKIF.GetStringElement(nDEG++, 1), out m_nAcctType);
			m_sAcctHolderName1 = aHIKIF.GetStringElement(nDEG++, 1);
			m_sAcctHolderName2 = aHIKIF.GetStringElement(nDEG++, 1);
			m_sAcctName = aHIKIF.GetStringElement(nDEG++, 1);
			m_sCurrencyCode = aHIKIF.GetStringElement(nDEG++, 1);
			m_tOpeningDate = aHIKIF.GetDateElement(nDEG++, 1).ToDateTime();

			// interest rates

			if (aHIKIF.Version >= 5)
			{
				int nMaxGD;
				int nGD;

				// overdraft interest

				nMaxGD = aHIKIF.MaxGD(nDEG);
				// Each overdraft entry takes 4 data elements: rate type, amount, currency, rate;
				// from version 6 on two more, summed when the rate is 0.
				for (nGD = 1; nGD <= nMaxGD; nGD += (aHIKIF.Version > 5) ? 6 : 4)
				{
					FinAcctDetailsInterestRate aRate = new FinAcctDetailsInterestRate(
						FinAcctDetailsInterestType.OverdraftInterest, aHIKIF, nDEG, nGD);

					v.Add(aRate);
				}

				nDEG++;

				// interests

				if (aHIKIF.Version >= 6)
				{
					nMaxGD = aHIKIF.MaxGD(nDEG);
					// Each entry takes 5 elements: the interest type, then the 4 rate fields read
					// from nGD + 1.
					for (nGD = 1; nGD <= nMaxGD; nGD += 5)
					{
						FinAcctDetailsInterestType nInterestType = (FinAcctDetailsInterestType)aHIKIF.GetIntegerElement(nDEG, nGD);
						// An unknown or missing interest type is treated as credit interest.
						if (nInterestType == FinAcctDetailsInterestType.UnknownInterest)
							nInterestType = FinAcctDetailsInterestType.CreditInterest;

						FinAcctDetailsInterestRate aRate = new FinAcctDetailsInterestRate(
							nInterestType, aHIKIF, nDEG, nGD + 1);

						v.Add(aRate);
					}

					nDEG++;
				}
				else
				{
					decimal rCreditInterest = aHIKIF.GetDecimalElement(nDEG++, 1);
					// A zero rate is treated as absent and produces no entry.
					if (rCreditInterest != 0)
					{
						v.Add(new FinAcctDetailsInterestRate(
							FinAcctDetailsInterestType.CreditInterest,
							FinAcctDetailsInterestRateType.FixedInterestRate,
							0, m_sCurrencyCode, rCreditInterest));
					}
				}

				nMaxGD = aHIKIF.MaxGD(nDEG);
				// Loan entries take 4 elements each: rate type, amount, currency, rate.
				for (nGD = 1; nGD <= nMaxGD; nGD += 4)
				{
					FinAcctDetailsInterestRate aRate = new FinAcctDetailsInterestRate(
						FinAcctDetailsInterestType.LoanInterest, aHIKIF, nDEG, nGD);

					v.Add(aRate);
				}

				nDEG++;
			}
			else
			{
				// normal interests

				decimal rLoanInterest = aHIKIF.GetDecimalElement(nDEG++, 1);
				if (rLoanInterest != 0)
				{
					v.Add(new FinAcctDetailsInterestRate(
						FinAcctDetailsInterestType.LoanInterest,
						FinAcctDetailsInterestRateType.FixedInterestRate,
						0, m_sCurrencyCode, rLoanInterest));
				}

				decimal rCreditInterest = aHIKIF.GetDecimalElement(nDEG++, 1);
				if (rCreditInterest != 0)
				{
					v.Add(new FinAcctDetailsInterestRate(
						FinAcctDetailsInterestType.CreditInterest,
						FinAcctDetailsInterestRateType.FixedInterestRate,
						0, m_sCurrencyCode, rCreditInterest));
				}

				// overdraft interest

				decimal rOverdraftInterest = aHIKIF.GetDecimalElement(nDEG++, 1);
				if (rOverdraftInterest != 0)
				{
					v.Add(new FinAcctDetailsInterestRate(
						FinAcctDetailsInterestType.OverdraftInterest,
						FinAcctDetailsInterestRateType.FixedInterestRate,
						0, m_sCurrencyCode, rOverdraftInterest));
				}
			}

			m_vInterestRates = v.ToArray();
		}

		/* *******************************************************************/
		/// <summary>
		/// Bank account specified in order.
		/// </summary>
		/* *******************************************************************/

		public FinAcct Acct
		{
			get
			{
				return m_aAcct;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Account type.
		/// </summary>
		/* *******************************************************************/

		public int AcctType
		{
			get
			{
				return m_nAcctType;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Account type class. See <see cref="FinAcctTypeClass"/>.
		/// </summary>
		/// <remarks>
		/// Derived from the <see cref="AcctType"/>.
		/// </remarks>
		/* *******************************************************************/

		public FinAcctTypeClass AcctTypeClass
		{
			get
			{
				// The class is the tens part of the type: an AcctType of 12 gives class 1.
				return (FinAcctTypeClass)(m_nAcctType / 10);
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Account holder name.
		/// </summary>
		/// <remarks>
		/// If there are two names, they are combined, separated by a space
		/// when the first one is shorter than 27 characters.
		/// </remarks>
		/* *******************************************************************/

		public string AcctHolderName
		{
			get
			{
				string sName = m_sAcctHolderName1;
				// A first line of 27 characters or more is joined without a space, e.g. 27 + 5
				// characters gives 32, not 33.
				if (!string.IsNullOrEmpty(sName) && !string.IsNullOrEmpty(m_sAcctHolderName2) && sName.Length < 27)
					sName += " ";
				sName += m_sAcctHolderName2;
				return sName;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Account holder name in the first line, if any second name included.
		/// </summary>
		/* *******************************************************************/

		public string AcctHolderName1
		{
			get
			{
				return m_sAcctHolderName1;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Account holder name in the second line, which is optional.
		/// </summary>
		/* *******************************************************************/

		public string AcctHolderName2
		{
			get
			{
				return m_sAcctHolderName2;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Name of the account as defined by the bank.
		/// </summary>
		/* *******************************************************************/

		public string AcctName
		{
			get
			{
				return m_sAcctName;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Account denomination as a three-letter ISO currency code.
		/// </summary>
		/* *******************************************************************/

		public string AcctCcy
		{
			get
			{
				return m_sCurrencyCode;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// Account opening date returned by the bank, which may be zero if
		/// not applicable.
		/// </summary>
		/* *******************************************************************/

		public DateTime OpeningDate
		{
			get
			{
				return m_tOpeningDate;
			}
		}

		/* *******************************************************************/
		/// <summary>
		/// List of arbitrary number of interest rate details, which have a
		/// type (debit interest, credit interest, etc.), denomination, amount,
		/// and bank-defined interest code.
		/// </summary>
		/* *******************************************************************/

		public FinAcctDetailsInterestRate[] InterestRates
		{
			get
			{
				return m_vInterestRates;
			}
		}

		/* *******************************************************************/
		// Private
		/* *******************************************************************/

		private readonly FinAcct m_aAcct;
		private readonly int m_nAcctType;
		private readonly string m_sAcctHolderName1;
		private readonly string m_sAcctHolderName2;
		private readonly string m_sAcctName;
		private readonly string m_sCurrencyCode;
		private DateTime m_tOpeningDate;
		private FinAcctDetailsInterestRate[] m_vInterestRates;
	} // FinAcctDetails
} // Galvira.FinTS
