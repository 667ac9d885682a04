using Galvira.World;

namespace Galvira.FinModel
  {
  /// <summary>
  /// Represent a notification to user for overdue invoices.
  /// </summary>
  public class InvoiceNotification : ModelNotification
    {
    /// <summary>
    /// Constructor.
    /// </summary>
    private InvoiceNotification(
      int nOpenCount, decimal nOpenAmount, int nInDefaultCount, decimal nInDefaultAmount) : base(
      NOTIFICATIONID,
      ViewID.Invoices,
      ModelNotificationSeverity.None,
      _GetTitleText(nOpenCount),
      _GetBodyText(nInDefaultCount, nInDefaultAmount),
      nOpenAmount)
      {
      }

    /// <summary>
    /// Generate notifications there are invoices in default.
    /// </summary>
    public static void ProduceNotifications(Model aModel)
      {
      Invoices aInvoices = aModel.Invoices;

      // With no invoices collection, any existing notification is left in place.
      if (aInvoices != null)
        {
        int     nInDefaultCount  = aInvoices.InDefaultCount;
        decimal nInDefaultAmount = aInvoices.InDefaultAmount;
        int     nOpenCount       = aInvoices.OpenCount;
        decimal nOpenAmount      = aInvoices.OpenAmount;

        // The notification appears whenever any invoices are open, even if none are in default;
        // the body then uses the "None" text.
        if (nOpenCount > 0)
          {
          InvoiceNotification aNotification = new InvoiceNotification(nOpenCount, nOpenAmount, nInDefaultCount, nInDefaultAmount);
          aModel.Notifications.PresentNotification(aNotification);
          }
        else
          {
          aModel.Notifications.RemoveNotification(NOTIFICATIONID);
          }
        }
      }

    /// <summary>
    /// Return the notification title text for currect number of open invoices.
    /// </summary>
    private static string _GetTitleText(int nInDefaultCount)
      {
      // Receives the open count from the constructor, despite the parameter name.
      if (nInDefaultCount == 1)
        return Txt.Get("InvoiceNotification_SubjectSingle");

      return Txt.Format("InvoiceNotification_SubjectMulti", nInDefaultCount);
      }

    /// <summary>
    /// Return body text appropriate for specified notification parameters.
    /// </summary>
    static private string _GetBodyText(int nInDefaultCount, decimal nInDefaultAmount)
      {
      string sBodyText;
      if (nInDefaultCount == 0)
        sBodyText = Txt.Get("InvoiceNotification_None");
      else if (nInDefaultCount == 1)
        sBodyText = Txt.Format("InvoiceNotification_Single", ModelAmount.FormatCurrency(nInDefaultAmount, WorldInfo.DefaultCurrencyCode));
      else
        sBodyText = Txt.Format("InvoiceNotification_Multi", nInDefaultCount, ModelAmount.FormatCurrency(nInDefaultAmount, WorldInfo.DefaultCurrencyCode));

      return sBodyText;
      }

    /// <summary>
    /// Constant containing the ID for this notitication 
    /// </summary>
    public const string NOTIFICATIONID = "InvoiceNotification";
    }
  }
