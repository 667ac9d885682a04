/*
 * Orders payers with nulls first, then by name ignoring case, then by IBAN, and finally by the
 * difference of their OIDs.
 */
namespace Galvira.FinModel
{
    using System;
    using System.Collections;

    public class PayerNameComparer : IComparer
    {

        public int Compare(object x, object y)
        {
            if (x == null)
            {
                if (y != null)
                    return -1;
                return 0;
            }
            else
            {
                if (y == null)
                    return 1;
            }


            // Non-null arguments that are not Payer throw InvalidCastException.
            Payer payerX = (Payer)x;
            Payer payerY = (Payer)y;

            int nResult = String.Compare(payerX.Name, payerY.Name, true);
            if (nResult == 0)
            {
                nResult = string.Compare(payerX.IBAN, payerY.IBAN);
                if (nResult == 0)
                    nResult = payerX.OID - payerY.OID;
            }

            return nResult;
        }
    }
}
