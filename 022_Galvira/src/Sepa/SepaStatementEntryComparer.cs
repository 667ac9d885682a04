using System;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.Sepa
{
	#region Class SepaStatementEntryComparer

	/// <summary>
	/// Comparer class to sort <c>SepaStatementEntry</c> objects by booking date and status code.
	/// </summary>

	public class SepaStatementEntryComparer : IComparer, IComparer<SepaStatementEntry>
	{
		#region [Interface] IComparer Members

		public int Compare(object x, object y)
		{
			// A non-null argument that is not a SepaStatementEntry throws InvalidCastException;
			// nulls pass through to the typed overload.
			SepaStatementEntry aThis = (SepaStatementEntry)x;
			SepaStatementEntry aThat = (SepaStatementEntry)y;

			return Compare(aThis, aThat);
		}

		#endregion
		#region [Interface] IComparer<SepaStatementEntry> Members

		public int Compare(SepaStatementEntry aThis, SepaStatementEntry aThat)
		{
			// Falls back from booking date to value date; an entry with neither sorts after all
			// dated entries.
			DateTime __GetCompareDate(SepaStatementEntry aEntry)
			{
				DateTime dt = aEntry.BookingDate;
				if (dt == DateTime.MinValue)
					dt = aEntry.ValueDate;

				if (dt == DateTime.MinValue)
					dt = DateTime.MaxValue;   // invalid dates are moved to the end for resolved stati,
											  // because we don't know when they were created.

				return dt;
			}


			// Null entries sort before any entry, and two nulls are equal.
			if (aThis == null)
			{
				if (aThat != null)
					return -1;

				return 0;
			}

			if (aThat == null)
				return 1;


			DateTime dtThis = __GetCompareDate(aThis);
			DateTime dtThat = __GetCompareDate(aThat);

			// Ties on date are broken by status code; equal date and code return 0, leaving order
			// to the sort algorithm.
			int iDateOrder = dtThis.CompareTo(dtThat);
			if (iDateOrder != 0)
				return iDateOrder;

			// else order by status code
			
			return aThis.StatusCode.CompareTo(aThat.StatusCode);
		}

		#endregion
	}

	#endregion
}
