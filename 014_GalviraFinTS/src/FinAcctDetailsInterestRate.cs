/*
 * Represents one interest entry from an HIKIF account-details segment, either read from a run of
 * consecutive data elements in one segment group or built from plain values. Both constructors set
 * all five read-only properties once and there are no setters, so an instance never changes after
 * creation.
 */
using System;

namespace Galvira.FinTS
{
	/* ***********************************************************************/
	/// <summary>
	/// Parameters used in one interest calculation.
	/// </summary>
	/* ***********************************************************************/

	public class FinAcctDetailsInterestRate
	{
		/* *******************************************************************/
		/// <summary>
		/// Interest type returned by the bank. See <see cref="FinAcctDetailsInterestType"/>.
		/// </summary>
		/* *******************************************************************/

		public FinAcctDetailsInterestType InterestType { get; }

		/* *******************************************************************/
		/// <summary>
		/// Type of <see cref="InterestRate"/>. See <see cref="FinAcctDetailsInterestRateType"/>.
		/// </summary>
		/* *******************************************************************/

		public FinAcctDetailsInterestRateType InterestRateType { get; }

		/* *******************************************************************/
		/// <summary>
		/// Amount on which <see cref="InterestRate"/> is based.
		/// </summary>
		/* *******************************************************************/

		public decimal InterestBearingAmount { get; }

		/* *******************************************************************/
		/// <summary>
		/// Currency denomination of <see cref="InterestBearingAmount"/>.
		/// </summary>
		/* *******************************************************************/

		public string CurrencyCode { get; }

		/* *******************************************************************/
		/// <summary>
		/// Interest rate to be applied by the bank.
		/// </summary>
		/* *******************************************************************/

		public decimal InterestRate { get; }

		/* *******************************************************************/
		// Internal
		/* *******************************************************************/

		internal FinAcctDetailsInterestRate(
			FinAcctDetailsInterestType nInterestType,
			FinSegment aHIKIF,
			int nDEG,
			int nGD)
		{
			this.InterestType = nInterestType;

			// Elements are read relative to nGD: rate type at nGD, bearing amount at nGD+1,
			// currency at nGD+2 and rate at nGD+3, plus two extra elements for overdraft rates in
			// versions above 5.
			FinAcctDetailsInterestRateType nInterestRateType =
				(FinAcctDetailsInterestRateType)aHIKIF.GetIntegerElement(nDEG, nGD);
			// An Unknown rate type is reported as FixedInterestRate.
			if (nInterestRateType == FinAcctDetailsInterestRateType.Unknown)
				nInterestRateType = FinAcctDetailsInterestRateType.FixedInterestRate;

			this.InterestRateType = nInterestRateType;
			this.InterestBearingAmount = aHIKIF.GetDecimalElement(nDEG, nGD + 1);
			this.CurrencyCode = aHIKIF.GetStringElement(nDEG, nGD + 2);

			decimal rInterestRate = aHIKIF.GetDecimalElement(nDEG, nGD + 3);
			// For overdraft entries in segment versions above 5, a zero rate is replaced by the
			// sum of the elements at nGD+4 and nGD+5; for example 0, 2.5 and 1.0 give 3.5. A
			// nonzero rate at nGD+3 is kept as is.
			if (nInterestType == FinAcctDetailsInterestType.OverdraftInterest
			&& aHIKIF.Version > 5 && rInterestRate == 0)
			{
				rInterestRate += aHIKIF.GetDecimalElement(nDEG, nGD + 4);
				rInterestRate += aHIKIF.GetDecimalElement(nDEG, nGD + 5);
			}
			this.InterestRate = rInterestRate;
		}

		/// <summary>
		/// Takes finished values, used by FinAcctDetails for older segment versions that carry one
		/// plain rate per interest kind, with a bearing amount of 0.
		/// </summary>
		internal FinAcctDetailsInterestRate(
			FinAcctDetailsInterestType nInterestType,
			FinAcctDetailsInterestRateType nInterestRateType,
			decimal nInterestBearingAmount,
			string sCurrencyCode,
			decimal nInterestRate)
		{
			this.InterestType = nInterestType;
			this.InterestRateType = nInterestRateType;
			this.InterestBearingAmount = nInterestBearingAmount;
			this.CurrencyCode = sCurrencyCode;
			this.InterestRate = nInterestRate;
		}
	} // FinAcctDetailsInterestRate
} // Galvira.FinTS
