/*
 * Orders AcctCurrencyInfo objects for sorting: codes listed in PRIMARYCURRENCIES come first, in
 * that array's order, while ties and all other currencies fall back to a case-insensitive
 * comparison of Name; a null sorts before any object.
 */
namespace Galvira.FinModel
{
    /// <summary>
    /// Sorts primary currencies to the top (alphabetical), then all others, also alphabetical.
    /// </summary>
    public sealed class AcctCurrencyComparer : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {
            if (x == null)
            {
                if (y != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            if (y == null)
            {
                return 1;
            }
            // Compare
            int nCompare = 0;
            // Arguments must be AcctCurrencyInfo, since any other non-null type throws
            // InvalidCastException at these casts.
            AcctCurrencyInfo aX = ((AcctCurrencyInfo)x);
            AcctCurrencyInfo aY = ((AcctCurrencyInfo)y);
            //
            int nPrimaryX = System.Array.IndexOf(PRIMARYCURRENCIES, aX.Code);
            int nPrimaryY = System.Array.IndexOf(PRIMARYCURRENCIES, aY.Code);
            if ((nPrimaryX >= 0) && (nPrimaryY >= 0))
            {
                // The difference of array positions keeps the list order, e.g. EUR (0) against USD
                // (2) gives -2, so EUR sorts first.
                nCompare = (nPrimaryX - nPrimaryY);
            }
            else if (nPrimaryX >= 0)
            {
                nCompare = -1;
            }
            else if (nPrimaryY >= 0)
            {
                nCompare = 1;
            }
            // Alphabetical
            if (nCompare == 0)
            {
                // Also reached when both codes are the same primary, so only the name can separate
                // them.
                nCompare = string.Compare(aX.Name, aY.Name, true);
            }
            // Return
            return nCompare;
        }

        /* PRIVATE */

        private static string[] PRIMARYCURRENCIES = new string[] { "EUR", "CHF", "USD", "GBP", "JPY" };
    }
}
