/*
 * Keeps statement entries sorted by booking date: InsertEntry places each new one by date and
 * refuses null or already present entries.
 */
using System;

namespace Galvira.Sepa
{
	public sealed class SepaStatementEntries : SepaCollection<SepaStatementEntry>
	{
		internal SepaStatementEntries()
		{}

		public void InsertEntry(SepaStatementEntry aEntry, bool fInFront)
		{
			if (aEntry == null)
				throw new ArgumentNullException();

			if (Contains(aEntry))
				throw new InvalidOperationException();

			int nPosition = Count;

			for (int i = 0; i < Count; i++)
			{
				SepaStatementEntry e = this[i];

				// With dates 1,2,2,3 and a new date 2, fInFront gives position 1; otherwise the
				// scan passes both equal dates and gives 3.
				if (aEntry.BookingDate == e.BookingDate & fInFront)
				{
					nPosition = i;
					break;
				}

				if (aEntry.BookingDate < e.BookingDate)
				{
					nPosition = i;
					break;
				}
			}

			Insert(nPosition, aEntry);
		}

	}

}
