/*
 * Orders statement entries by BookingDate, with null entries sorted before all non-null ones and
 * two nulls counting as equal. The non-generic Compare casts both arguments to SepaStatementEntry,
 * so any other object type throws InvalidCastException before the generic overload runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Sort helper
    /// </summary>
    internal class ScraperStatementEntryComparer : IComparer, IComparer<SepaStatementEntry>
    {
        //--------------------------------------- IComparer --------------------------------------

        public int Compare(object x, object y)
        {
            SepaStatementEntry eX = (SepaStatementEntry)x;
            SepaStatementEntry eY = (SepaStatementEntry)y;
            return Compare(eX, eY);
        }
        
        //--------------------------------------- IComparer<T> --------------------------------------

        public int Compare(SepaStatementEntry x, SepaStatementEntry y)
        {
            // Null handling comes first, so BookingDate is only read when both entries exist.
            if (x == null)
            {
                if (y != null)
                    return -1;
                else
                    return 0;
            }
            else if (y == null)
                return 1;
            else
                return x.BookingDate.CompareTo(y.BookingDate);
        }
    }
}
