using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Factory for building account movement queries.
	/// </summary>
	public class FinAcctMvmtsSpecifiedPeriodBuilder : FinOrderBuilder
	{
        /// <summary>
		/// Constructor.
		/// </summary>
		public FinAcctMvmtsSpecifiedPeriodBuilder(FinContact aContact) :
			base(aContact, FinAcctTypeClass.Giro)
		{
			// Versions are listed newest first; Init picks from this order, so keep the newest
			// entry at the top.
			FinOrderSegmentInfo[] aSegVersions = {
				new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 7, 300, true), // FinTS v3.0
				new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 6, 300), // FinTS v3.0
				new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 5, 220), // FinTS v2.2
				new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 4, 210), // FinTS v2.1
				new FinOrderSegmentInfo("HKKAZ", "HIKAZS", 4, 201), // HBCI v2.01
			};
			Init(aSegVersions);
		}

		/// <summary>
		/// Earliest date that can be requested, in months prior to today.
		/// </summary>
		public int AcctMvmtDataCutoff
		{
			get { return GetIntegerParameter(1); }
		}

		/// <summary>
		/// True if the maximum number of entries may be specified.
		/// </summary>
		public bool MaxEntriesAllowed
		{
			get { return GetBoolParameter(2); }
		}

		/// <summary>
		/// True if order allows domestic account statement inquiries across accounts.
		/// Only applicable to FinTS 3.0 and above.
		/// </summary>
		public bool AllAcctAllowed
		{
			// The flag is only read for segment version 5 or higher; below that the parameter is
			// treated as false.
			get { return ((SegmentVersion >= 5) && GetBoolParameter(3)); }
		}

		/// <summary>
		/// Build the account movement query.
		/// </summary>
		/// <param name="aOrderAcct">Account for which data is requested.</param>
		/// <param name="fAllAcct">True to request all accounts.</param>
		/// <param name="aStartDate">Start of date range, or null if not set.
		/// Earliest possible date depends on the account; see AcctMvmtDataCutoff.</param>
		/// <param name="aEndDate">End of date range, or null if not set.</param>
		/// <param name="nMaxNoEntries">Maximum allowed number of accounting lines.</param>
		/// <param name="sScrollRef">Scroll reference (assigned by the bank) to contine
		/// reading the next chunk of data. Set to null for first call.</param>
		public FinAcctMvmtsSpecifiedPeriod Build(FinAcct aOrderAcct, bool fAllAcct,
			SwiftDate aStartDate, SwiftDate aEndDate, int nMaxNoEntries, string sScrollRef)
		{
			FinSegment aSeg = BuildOrderSegment(aOrderAcct);

			// From version 5 element 3 carries the all-accounts flag; older versions carry the
			// account currency in the same place.
			if (SegmentVersion >= 5) // FinTS version 3.0
				aSeg.SetBoolElement(3, 1, fAllAcct);
			else
				aSeg.SetStringElement(3, 1, aOrderAcct.Currency);

			// Null dates, a maximum of 0 or less, and a null scroll reference leave their elements
			// empty, so the bank applies its defaults.
			if (!aStartDate.IsNull)
				aSeg.SetDateElement(4, 1, aStartDate);
			if (!aEndDate.IsNull)
				aSeg.SetDateElement(5, 1, aEndDate);
			if (nMaxNoEntries > 0)
				aSeg.SetIntegerElement(6, 1, nMaxNoEntries);
			if (sScrollRef != null)
				aSeg.SetStringElement(7, 1, sScrollRef);

			return new FinAcctMvmtsSpecifiedPeriod(aSeg, aOrderAcct);
		}

		/// <summary>
		/// Build the account movement query.
		/// </summary>
		/// <param name="aOrderAcct">Account for which data is requested.</param>
		/// <param name="tStartDate">Start of date range.</param>
		/// <param name="tEndDate">End of date range.</param>
		public FinAcctMvmtsSpecifiedPeriod Build(FinAcct aOrderAcct, DateTime tStartDate, DateTime tEndDate)
		{
			if (aOrderAcct == null)
				throw new System.ArgumentNullException();

			// Dates are converted to German time before the date part is taken, so a UTC time late
			// in the day can move to the next calendar day.
			return Build(aOrderAcct, false, new SwiftDate(FinUtil.ConvertToGermanTime(tStartDate)),
				new SwiftDate(FinUtil.ConvertToGermanTime(tEndDate)), 0, null);
		}
    }
}
