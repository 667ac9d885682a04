using Galvira.World;

namespace Galvira.FinModel
  {
  /// <summary>
  /// Represent a notification to user for pending payments.
  /// </summary>
  public class AcctPaymtsNotification : ModelNotification
    {
    /// <summary>
    /// Constructor.
    /// </summary>
    private AcctPaymtsNotification(
      int nOrderCount, int nOrderAccts, decimal nOrderTotalAmount) : base(
      NOTIFICATIONID,
      ViewID.Payments,
      ModelNotificationSeverity.Warn,
      _GetSubject(nOrderCount),
      _GetBodyText(nOrderCount, nOrderAccts, nOrderTotalAmount),
      nOrderTotalAmount)
      {
      IconName = "PaymtDebit";
      }

    /// <summary>
    /// Generate notifications for all payments and issue order if appropriate.
    /// </summary>
    public static void ProduceNotifications(Model aModel)
      {
      if (ModelOEM.NoOrders || ModelOEM.NoAcctPaymts) return;

      // Advance notice is disabled, so any earlier notification is withdrawn.
      if (ViewSettings.NotifyAdvanceDays <= 0)
        {
        aModel.Notifications.RemoveNotification(NOTIFICATIONID);
        return;
        }

      AcctPaymt[] aOrders = AcctOrdersNotification.GetAllAcctPaymtsForNotification(
        aModel.Accts.GetAccts(AcctTypes.Paymts, true, false, AcctFlags.Hide));

      if (aOrders == null || aOrders.Length == 0)
        {
        aModel.Notifications.RemoveNotification(NOTIFICATIONID);
        return;
        }

      int     nOrderCount       = aOrders.Length;
      int     nOrderAccts       = 0;
      decimal nOrderTotalAmount = 0;
      Acct    aAcct             = null;
      string  sTargetCurrency   = WorldInfo.DefaultCurrencyCode;
      
      foreach (AcctPaymt aOrder in aOrders)
        {
        nOrderTotalAmount += aOrder.DecValueInCurrency(sTargetCurrency);

        // Counts changes of account between consecutive orders. This equals the number of distinct
        // accounts only while orders of one account come together, which
        // GetAllAcctPaymtsForNotification gives by looping account by account.
        if (aOrder.Acct != aAcct) { nOrderAccts++; aAcct = aOrder.Acct; }
        }

      var aNotification = new AcctPaymtsNotification(nOrderCount, nOrderAccts, nOrderTotalAmount);

      aModel.Notifications.PresentNotification(aNotification);
      }

    /// <summary>
    /// Return the notification subject text for the specified number.
    /// </summary>
    static private string _GetSubject(int nCount)
      {
      if (nCount == 1)
        return Txt.Get("AcctPaymtsNotification_SubjectSingle");

      return Txt.Format("AcctPaymtsNotification_SubjectMulti", nCount);
      }

    /// <summary>
    /// Return notification body text for the specified parameters.
    /// </summary>
    private static string _GetBodyText(int nOrderCount, int nOrderAccts, decimal nOrderTotalAmount)
      {
      string sBodyText;
      // One order needs no account count; several orders mention accounts only when more than one
      // is involved.
      if (nOrderCount == 1)
        { sBodyText = Txt.Format("AcctPaymtsNotification_BodyTextSingle", _GetAmountText(nOrderTotalAmount)); }
      else if (nOrderAccts == 1)
        { sBodyText = Txt.Format("AcctPaymtsNotification_BodyTextMulti", nOrderCount, _GetAmountText(nOrderTotalAmount)); }
      else
        { sBodyText = Txt.Format("AcctPaymtsNotification_BodyTextMultiAcct", nOrderCount, nOrderAccts, _GetAmountText(nOrderTotalAmount)); }

      return sBodyText;
      }

    /// <summary>
    /// Return amount text for the specified parameters.
    /// </summary>
    private static string _GetAmountText(decimal nOrderTotalAmount)
      {
      return ModelAmount.FormatCurrency(nOrderTotalAmount, WorldInfo.DefaultCurrencyCode);
      }

    /// <summary>
    /// Constant containing the ID for this notitication 
    /// </summary>
    public const string NOTIFICATIONID = "AcctPaymtsNotification";
    }
  }
