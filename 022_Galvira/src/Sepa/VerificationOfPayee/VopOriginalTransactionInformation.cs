/*
 * Translates between VOP results and SEPA per-transaction status entries. The setter checks which
 * optional details fit a status. It then writes the status code into TransactionStatus and appends
 * one reason entry carrying a close-match name or a not-applicable reason. The getters read that
 * status back and take details only from the first reason entry. GetVopTransactionResult combines
 * them into one VopTransactionResult and falls back to the optional credit transfer transaction
 * for fields the status entry leaves empty.
 */
using System;

namespace Galvira.Sepa.VerificationOfPayee {
  /// <summary>
  /// Extensions for VOP-specific annotations with SEPA transaction information and status information.
  /// </summary>
  public static class VopOriginalTransactionInformation {
    public static VopTransactionResult GetVopTransactionResult(this SepaOriginalTransactionInformation aTxInfAndSts, SepaCreditTransferTransactionInformation aOrgnlTxnInf = null)
    {
      if (aTxInfAndSts == null) {
        throw new ArgumentNullException();
      }
      VopStatusCode nStatusCode = aTxInfAndSts.GetVopStatusCode();
      // The end-to-end id from the status entry wins. The original transaction's id is used only
      // when that id is null, and the result stays null if no original transaction was passed.
      var aTxnRslt = new VopTransactionResult(nStatusCode, aTxInfAndSts.OriginalEndToEndId ?? aOrgnlTxnInf?.EndToEndId) {
        NotApplicableReasonCode = aTxInfAndSts.GetVopNotApplicableReasonCode(),
        NotApplicableReasonText = aTxInfAndSts.GetVopNotApplicableReasonText(),
        CorrectCreditorName = aTxInfAndSts.GetVopCloseMatchName(),
        OriginalCreditorName = aTxInfAndSts.Creditor.Name,
        OriginalCreditorAccountIBAN = aTxInfAndSts.CreditorAccountIBAN,
        OriginalAmount = aTxInfAndSts.Amount
      };
      // A field is filled from the original transaction only when it looks unset: a null or empty
      // name, an IBAN whose IsNull is true, or an amount of exactly 0, so a status entry reporting
      // 0 is also replaced.
      if (aOrgnlTxnInf != null) {
        if (string.IsNullOrEmpty(aTxnRslt.OriginalCreditorName)) {
          aTxnRslt.OriginalCreditorName = aOrgnlTxnInf.Creditor.Name;
        }
        if (aTxnRslt.OriginalCreditorAccountIBAN.IsNull) {
          aTxnRslt.OriginalCreditorAccountIBAN = aOrgnlTxnInf.CreditorAccountIBAN;
        }
        if (aTxnRslt.OriginalAmount == 0) {
          aTxnRslt.OriginalAmount = aOrgnlTxnInf.Amount;
        }
      }
      return aTxnRslt;
    }

    public static VopStatusCode GetVopStatusCode(this SepaOriginalTransactionInformation aTxInfAndSts) {
      if (aTxInfAndSts == null) {
        throw new ArgumentNullException();
      }
      // An ArgumentException from the conversion, such as for a status string that is not a VOP
      // code, becomes Undefined, so callers compare against named codes without catching.
      try {
        return VopStatusCodeExtensions.FromString(aTxInfAndSts.TransactionStatus);
      } catch (ArgumentException) {
        return VopStatusCode.Undefined;
      }
    }

    public static string GetVopCloseMatchName(this SepaOriginalTransactionInformation aTxInfAndSts)
    {
      if (aTxInfAndSts == null) {
        throw new ArgumentNullException();
      }
      if (aTxInfAndSts.GetVopStatusCode() != VopStatusCode.CloseMatch) {
        return null;
      }
      if (aTxInfAndSts.StatusReasonInformations.Count == 0) {
        // No further reason information given
        return null;
      }
      // Only the first reason entry is consulted; SetVopStatusCode appends the name as a new
      // entry, which is read here only when it is the first one.
      return aTxInfAndSts.StatusReasonInformations[0].GetVopCloseMatchName();
    }

    public static VopNotApplicableReasonCode GetVopNotApplicableReasonCode(this SepaOriginalTransactionInformation aTxInfAndSts)
    {
      if (aTxInfAndSts == null) {
        throw new ArgumentNullException();
      }
      if (aTxInfAndSts.GetVopStatusCode() != VopStatusCode.NotApplicable) {
        return VopNotApplicableReasonCode.Undefined;
      }
      if (aTxInfAndSts.StatusReasonInformations.Count == 0) {
        // No further reason information given
        return VopNotApplicableReasonCode.Undefined;
      }
      return aTxInfAndSts.StatusReasonInformations[0].GetVopNotApplicableReasonCode();
    }

    public static string GetVopNotApplicableReasonText(this SepaOriginalTransactionInformation aTxInfAndSts)
    {
      if (aTxInfAndSts == null) {
        throw new ArgumentNullException();
      }
      if (aTxInfAndSts.GetVopStatusCode() != VopStatusCode.NotApplicable) {
        return null;
      }
      if (aTxInfAndSts.StatusReasonInformations.Count == 0) {
        // No further reason information given
        return null;
      }
      var aReason = aTxInfAndSts.StatusReasonInformations[0];
      // Text is returned only for TransactionNotSupported. For example, status NotApplicable with
      // TimeOutByDebtorAgent and text "x" passes SetVopStatusCode's checks and is stored, yet
      // reads back here as null.
      if (VopStatusReasonInformation.GetVopNotApplicableReasonCode(aReason) == VopNotApplicableReasonCode.TransactionNotSupported) {
        return VopStatusReasonInformation.GetVopNotApplicableReasonText(aReason);
      } else {
        return null;
      }
    }

    public static void SetVopStatusCode(this SepaOriginalTransactionInformation aTxInfAndSts, VopStatusCode nStatusCode)
    {
      // Shorthand with no close-match name or reason, which passes the detail checks of the full
      // overload; a null entry still throws ArgumentNullException there.
      aTxInfAndSts.SetVopStatusCode(nStatusCode, null, VopNotApplicableReasonCode.Undefined, null);
    }

    public static void SetVopStatusCode(this SepaOriginalTransactionInformation aTxInfAndSts, VopStatusCode nStatusCode, string sCloseMatchName, VopNotApplicableReasonCode nNotApplicableReasonCode, string sNotApplicableReasonText)
    {
      if (aTxInfAndSts == null) {
        throw new ArgumentNullException();
      }
      // All checks run before TransactionStatus is assigned, so a rejected call leaves the entry
      // unchanged.
      if (nStatusCode != VopStatusCode.CloseMatch && !string.IsNullOrEmpty(sCloseMatchName)) {
        throw new ArgumentException("A sCloseMatchName may only be provided with status CloseMatch");
      }
      if (sCloseMatchName != null && sCloseMatchName.Length > 209) {
        throw new ArgumentException($"The {nameof(sCloseMatchName)} must not be longer than {209} chars.");
      }
      if (nStatusCode != VopStatusCode.NotApplicable && nNotApplicableReasonCode != VopNotApplicableReasonCode.Undefined) {
        throw new ArgumentException("A nNotApplicableReasonCode may only be provided with status NotApplicable");
      }
      // The text needs a reason code, and a reason code needs NotApplicable, so text is accepted
      // only with that status.
      if (nNotApplicableReasonCode == VopNotApplicableReasonCode.Undefined && !string.IsNullOrEmpty(sNotApplicableReasonText)) {
        throw new ArgumentException("A sNotApplicableReasonText may only be provided with a VopNotApplicableReasonCode");
      }
      // The limit is 35 * 3 = 105 characters, so a 106-character text throws.
      if (sNotApplicableReasonText != null && sNotApplicableReasonText.Length > 35 * 3) {
        throw new ArgumentException($"The {nameof(sNotApplicableReasonText)} must not be longer than {35 * 3} chars.");
      }
      aTxInfAndSts.TransactionStatus = VopStatusCodeExtensions.ToString(nStatusCode);
      switch (nStatusCode) {
        case VopStatusCode.CloseMatch:
          if (!string.IsNullOrEmpty(sCloseMatchName)) {
            var aReason = new SepaStatusReasonInformation();
            aReason.SetVopCloseMatchName(sCloseMatchName);
            aTxInfAndSts.StatusReasonInformations.Add(aReason);
          }
          break;
        case VopStatusCode.NotApplicable:
          if (nNotApplicableReasonCode != VopNotApplicableReasonCode.Undefined) {
            var aReason = new SepaStatusReasonInformation();
            aReason.SetVopReasonCode(nNotApplicableReasonCode, sNotApplicableReasonText);
            aTxInfAndSts.StatusReasonInformations.Add(aReason);
          }
          break;
      }
    }
  }
}
