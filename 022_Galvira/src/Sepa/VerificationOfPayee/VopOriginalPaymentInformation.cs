using System;

namespace Galvira.Sepa.VerificationOfPayee {
  /// <summary>
  /// Extensions that write VOP results onto SEPA payment information status.
  /// </summary>
  public static class VopOriginalPaymentInformation
  {
    public static void SetVopPaymentInformationStatus(this SepaOriginalPaymentInformation aOrgnlPmtInf, VopGroupStatusCode nStatusCode)
    {
      if (aOrgnlPmtInf == null) {
        throw new ArgumentNullException();
      }
      aOrgnlPmtInf.PaymentInformationStatus = VopGroupStatusCodeExtensions.ToString(nStatusCode);
    }

    public static void SetVopNumberOfTransactionsPerStatus(this SepaOriginalPaymentInformation aOrgnlPmtInf, VopStatusCode nVopStatusCode, int nNumberOfTransactions)
    {
      if (aOrgnlPmtInf == null) {
        throw new ArgumentNullException();
      }
      // Stores the count under the code's string with 0 as the third argument.
      aOrgnlPmtInf.NumberOfTransactionsPerStatus.SetNumberOfTransactionsPerStatus(VopStatusCodeExtensions.ToString(nVopStatusCode), nNumberOfTransactions, 0);
    }

    /// <summary>
    /// Adds the transaction results of the specified <paramref name="aFromPmtInf"/> to this <paramref name="aToPmtInf"/> payment information result object.
    /// </summary>
    public static void VopMerge(this SepaOriginalPaymentInformation aToPmtInf, SepaOriginalPaymentInformation aFromPmtInf)
    {
      // We can just replace the counters
      aToPmtInf.NumberOfTransactionsPerStatus.Clear();
      // The counters in aFromPmtInf are taken as the complete totals, so the old ones are dropped
      // rather than added to.
      aToPmtInf.NumberOfTransactionsPerStatus.AddRange(aFromPmtInf.NumberOfTransactionsPerStatus);

      // We need to replace pendings, but can add the rest
      aToPmtInf.OriginalTransactionInformations.RemoveAll(t => t.GetVopStatusCode() == VopStatusCode.Pending);
      // Pending entries in the target are removed first so that results coming in for the same
      // transactions do not appear twice; final results are only added.
      aToPmtInf.OriginalTransactionInformations.AddRange(aFromPmtInf.OriginalTransactionInformations);
    }
  }
}
