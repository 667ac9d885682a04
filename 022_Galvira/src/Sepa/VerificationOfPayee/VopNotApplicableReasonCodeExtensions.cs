/*
 * Converts VopNotApplicableReasonCode values to and from their four-character codes and looks up
 * localized captions and descriptions for them through Txt. Undefined corresponds to null in every
 * method. FromString turns null or an empty string into Undefined. Any other unlisted value or
 * string throws ArgumentException.
 */
using System;

namespace Galvira.Sepa.VerificationOfPayee {
  /// <summary>
  /// Represents the subset of VOP "NOT_APPLICABLE" reason codes.
  /// </summary>
  public static class VopNotApplicableReasonCodeExtensions
  {
    /// <summary>
    /// These constants are both the text ToString writes and the case labels FromString matches, so
    /// changing one changes both directions at once.
    /// </summary>
    public const string AG03 ="AG03";
    public const string AB11 ="AB11";

    public static string ToString(VopNotApplicableReasonCode nCode)
    {
      switch (nCode) {
        case VopNotApplicableReasonCode.Undefined:
          return null;
        case VopNotApplicableReasonCode.TransactionNotSupported:
          return AG03;
        case VopNotApplicableReasonCode.TimeOutByDebtorAgent:
          return AB11;
        default:
          throw new ArgumentException(string.Format("Unknown {0} value {1}!", nameof(VopNotApplicableReasonCode), nCode));
      }
    }

    public static VopNotApplicableReasonCode FromString(string sCode)
    {
      // Matching is exact and case-sensitive, so e.g. "ag03" or " AG03" falls to the default
      // branch and throws.
      switch (sCode) {
        case null:
        case "":
          return VopNotApplicableReasonCode.Undefined;
        case AG03:
          return VopNotApplicableReasonCode.TransactionNotSupported;
        case AB11:
          return VopNotApplicableReasonCode.TimeOutByDebtorAgent;
        default:
          throw new ArgumentException("Unknown code value " + sCode + "!");
      }
    }

    public static string GetDescription(VopNotApplicableReasonCode nCode)
    {
      // Each defined value has its own Txt resource key; Undefined returns null without a lookup.
      switch (nCode) {
        case VopNotApplicableReasonCode.Undefined:
          return null;
        case VopNotApplicableReasonCode.TransactionNotSupported:
          return Txt.Get("VopNotApplicableReasonCode_Description_TransactionNotSupported");
        case VopNotApplicableReasonCode.TimeOutByDebtorAgent:
          return Txt.Get("VopNotApplicableReasonCode_Description_TimeOutByDebtorAgent");
        default:
          throw new ArgumentException(string.Format("Unknown {0} value {1}!", nameof(VopStatusCode), nCode));
      }
    }

    public static string GetCaption(VopNotApplicableReasonCode nCode)
    {
      switch (nCode) {
        case VopNotApplicableReasonCode.Undefined:
          return null;
        case VopNotApplicableReasonCode.TransactionNotSupported:
          return Txt.Get("VopNotApplicableReasonCode_Caption_TransactionNotSupported");
        case VopNotApplicableReasonCode.TimeOutByDebtorAgent:
          return Txt.Get("VopNotApplicableReasonCode_Caption_TimeOutByDebtorAgent");
        default:
          throw new ArgumentException(string.Format("Unknown {0} value {1}!", nameof(VopStatusCode), nCode));
      }
    }
  }
}
