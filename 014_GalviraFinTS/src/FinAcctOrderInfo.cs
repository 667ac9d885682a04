using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Information about an order from the HIUPD allowed segments.
	/// </summary>
    public class FinAcctOrderInfo
	{
        //! Construction is internal to FinLib.
        internal FinAcctOrderInfo(FinSegment aHIUPD, int nFirstAllowedSegmentDEG)
		{
			// Acquire info from properties.
			m_sSegmentType = aHIUPD.GetStringElement(nFirstAllowedSegmentDEG, 1);
			// Element part 5 is skipped; part 4 is read as an amount and part 6 holds the limit
			// period in days.
			m_nSignaturesRequired = aHIUPD.GetIntegerElement(nFirstAllowedSegmentDEG, 2);
			m_sLimitType = aHIUPD.GetStringElement(nFirstAllowedSegmentDEG, 3);
			m_tLimitAmount = aHIUPD.GetAmount(nFirstAllowedSegmentDEG, 4);
			m_nLimitDays = aHIUPD.GetIntegerElement(nFirstAllowedSegmentDEG, 6);
		}

		/// <summary>
		/// Segment type (e.g. "HKXXX").
		/// </summary>
		public string SegmentType
		{
			get { return m_sSegmentType; }
		}

		/// <summary>
		/// Number of signatures required.
		/// </summary>
		public int SignaturesRequired
		{
			get { return m_nSignaturesRequired; }
		}

		/// <summary>
		/// Limit type character.
		/// </summary>
		public string LimitType
		{
			get { return m_sLimitType; }
		}

		/// <summary>
		/// Upper limit amount.
		/// </summary>
		public SwiftAmt LimitAmount
		{
			get { return m_tLimitAmount; }
		}

		/// <summary>
		/// The count of days for the limit period.
		/// </summary>
		public int LimitDays
		{
			get { return m_nLimitDays; }
		}

		private readonly string m_sSegmentType;
		private readonly int m_nSignaturesRequired;
		private readonly string m_sLimitType;
		private readonly SwiftAmt m_tLimitAmount;
		private readonly int m_nLimitDays;
	}
}
