/*
 * Orders statement entries by value date, then by batch, then by object id, in either sort
 * direction. Both Compare methods call the same private comparison and negate its result when
 * descending is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.FinModel
{
   public class AcctStmtValueDateComparer : IComparer, IComparer<AcctStmtEntry>
   {
      #region Construction

      public AcctStmtValueDateComparer(bool fDescending)
      {
         m_fDescending = fDescending;
      }

      #endregion
      #region Non-Public Members

      private bool m_fDescending;

      #endregion
      #region Implementation of IComparer

      int IComparer.Compare(object x, object y)
      {
         int iResult = _Compare((AcctStmtEntry)x, (AcctStmtEntry)y);
         if (!m_fDescending)
         {
            return (iResult);
         }
         else
         {
            return (-iResult);
         }
      }

      #endregion
      #region Implementation of IComparer<AcctStmtEntry>

      int IComparer<AcctStmtEntry>.Compare(AcctStmtEntry x, AcctStmtEntry y)
      {
         int iResult = _Compare(x, y);
         if (!m_fDescending)
         {
            return (iResult);
         }
         else
         {
            return (-iResult);
         }
      }

      #endregion

      /// <summary>
      /// Entries with no value date sort after dated ones in ascending order. Ties in date go to
      /// BatchOID when both entries have one (-1 means none), and any remaining tie goes to OID.
      /// </summary>
      private int _Compare(AcctStmtEntry x, AcctStmtEntry y)
      {
         if (x == y)
         {
            return 0;
         }
         if (x == null)
         {
            return -1;
         }
         if (y == null)
         {
            return 1;
         }

         int iResult;

         Swift.SwiftDate nDate1 = x.ValueDate;
         Swift.SwiftDate nDate2 = y.ValueDate;
         if (nDate1.IsNull)
         {
            iResult = nDate2.IsNull ? 0 : 1;
         }
         else
         {
            if (nDate2.IsNull)
            {
               iResult = -1;
            }
            else
            {
               iResult = nDate1.CompareTo(nDate2);
            }
         }
         if ((iResult == 0)  &&  (x.BatchOID != -1)  &&  (y.BatchOID != -1))
         {
            iResult = x.BatchOID - y.BatchOID;
            if (iResult == 0)
            {
               // Within one batch the master gets a value that, after the outer negation in
               // descending order, still puts it first in both directions; if both entries are
               // masters, the check on y wins.
               if (x.IsBatchMaster)
               {
                  iResult = m_fDescending ? 1 : -1;
               }
               if (y.IsBatchMaster)
               {
                  iResult = m_fDescending ? -1 : 1;
               }
            }
         }
         if (iResult == 0)
         {
            iResult = x.OID - y.OID;
         }
         return iResult;
      }

   }
}
