using System;
using System.Collections.Generic;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinModel
  {
  /// <summary>
  /// Helpers to find orders that are due within the advance notification period.
  /// </summary>
  public static class AcctOrdersNotification
    {
    /// <summary>
    /// Return list of payments found in specified accounts with scheduled
    /// dates prior to the advance notification period. 
    /// </summary>
    public static AcctPaymt[] GetAllAcctPaymtsForNotification(Acct[] vAccts)
      {
      var colPmts = new List<AcctPaymt>();

      if (vAccts != null)
        {
        // The upper bound is inclusive of payments scheduled on or before the business-day target;
        // MinValue includes all earlier or overdue ones.
        DateTime dtMaxScheduled = GetNotifyScheduledDate().ToDateTime();

        foreach (Acct aAcct in vAccts)
          if (aAcct.Paymts != null)
            foreach (AcctPaymt aPaymt in aAcct.Paymts.GetPaymts(AcctPaymtState.Local, BatchPaymtTypes.BatchMaster, DateTime.MinValue, dtMaxScheduled))
              if (BulkOrders.CanSubmitOrder(aPaymt))
                colPmts.Add(aPaymt);
        }

      return colPmts.ToArray();
      }

    /// <summary>
    /// Return list of stos found in specified accounts with scheduled dates
    /// prior to the advance notification period. 
    /// </summary>
    public static AcctSto[] GetAllAcctStosForNotification(Acct[] vAccts)
      {
      var colStos = new List<AcctSto>();

      if (vAccts != null)
        {
        SwiftDate dtMaxScheduled = GetNotifyScheduledDate();

        foreach (Acct aAcct in vAccts)
          if (aAcct.Stos != null)
            foreach (AcctSto aSto in aAcct.Stos.GetStos(AcctStoState.Local))
              if (aSto.CanCreatePaymt())
                if (!aSto.NextScheduledDate.IsNull && aSto.NextScheduledDate <= dtMaxScheduled)
                  colStos.Add(aSto);
        }

      return colStos.ToArray();
      }

    /// <summary>
    /// Return the date we must generate notification orders to be scheduled so
    /// they can be presented to the user and seen in time to make corrections.
    /// Takes relevant business days between today and the advance notification
    /// period.
    /// </summary>
    static public SwiftDate GetNotifyScheduledDate()
      {
      DateTime dtTarget = DateTime.Today;
      int      nDays = ViewSettings.NotifyAdvanceDays;
      int      nCounted = 0;

      // Counts NotifyAdvanceDays business days. Zero or a negative value returns today unchanged.
      while (nCounted < nDays)
        {
        // Skip to next business day after first one
        while (!SepaDateUtil.IsBankBusinessDay(dtTarget))
          dtTarget = dtTarget.AddDays(+1);

        // A step can land on a non-business day; the inner loop moves on from it before the next
        // count, but the final target may still be a weekend or holiday.
        dtTarget = dtTarget.AddDays(+1);
        nCounted++;
        }

      return new SwiftDate(dtTarget);
      }

    }
  }
