/*
 * Reads and writes a SEPA number-of-transactions-per-status entry's DetailedStatus as a
 * VopStatusCode, turning an unrecognized status into Undefined instead of an exception.
 */
using System;

namespace Galvira.Sepa.VerificationOfPayee {
  /// <summary>
  /// Extensions for VOP-specific annotations with SEPA number of transactions per status.
  /// </summary>
  public static class VopNumberOfTransactionsPerStatus
  {
    public static VopStatusCode GetVopStatusCode(this SepaNumberOfTransactionsPerStatus aNbOfTxsPerSts)
    {
      if (aNbOfTxsPerSts == null) {
        throw new ArgumentNullException();
      }
      try {
        // An ArgumentException from the conversion is caught, so a DetailedStatus that is not a
        // VOP code reads as Undefined.
        return VopStatusCodeExtensions.FromString(aNbOfTxsPerSts.DetailedStatus);
      } catch (ArgumentException) {
        return VopStatusCode.Undefined;
      }
    }

    public static void SetVopStatusCode(this SepaNumberOfTransactionsPerStatus aNbOfTxsPerSts, VopStatusCode nStatusCode)
    {
      if (aNbOfTxsPerSts == null) {
        throw new ArgumentNullException();
      }
      // Unlike the JSON setters, the converted value is assigned even for Undefined.
      aNbOfTxsPerSts.DetailedStatus = VopStatusCodeExtensions.ToString(nStatusCode);
    }
  }
}
