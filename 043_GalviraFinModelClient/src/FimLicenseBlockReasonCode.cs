/*
 * Maps text block-reason codes to the FimLicenseBlockReason enum, keeping a null code apart from
 * an unrecognised one so callers can tell an absent reason from an unexpected value.
 */
namespace Galvira.FinModelClient {

    public static class FimLicenseBlockReasonCode {
        private const string REFUND = "REFUND";
        private const string CHARGEBACK = "CHARGEBACK";
        private const string FRAUD = "FRAUD";
        private const string TEMPORARY = "TEMPORARY";
        private const string CANCELLED = "CANCELLED";
        private const string OTHER = "OTHER";

        /// <summary>
        /// Matching is exact and case-sensitive, so "refund" or " REFUND" gives UNKNOWN, while null
        /// gives NULL.
        /// </summary>
        public static FimLicenseBlockReason GetValue(string sCode) {
            switch (sCode) {
                case REFUND: return FimLicenseBlockReason.REFUND;
                case CHARGEBACK: return FimLicenseBlockReason.CHARGEBACK;
                case FRAUD: return FimLicenseBlockReason.FRAUD;
                case TEMPORARY: return FimLicenseBlockReason.TEMPORARY;
                case CANCELLED: return FimLicenseBlockReason.CANCELLED;
                case OTHER: return FimLicenseBlockReason.OTHER;
                case null: return FimLicenseBlockReason.NULL;
                default: return FimLicenseBlockReason.UNKNOWN;
            }//switch
        }//GetValue

    }//class
}//ns

namespace Galvira.FinModelClient {

    /// <summary>
    /// NULL is 0, so an unassigned field of this type reads as NULL rather than as a real reason.
    /// </summary>
    public enum FimLicenseBlockReason {
        NULL = 0,
        REFUND = 1,
        CHARGEBACK = 2,
        FRAUD = 3,  // Fraud
        TEMPORARY = 4,  // Temporarily blocked
        CANCELLED = 5,  // Cancelled
        OTHER = 6,  // Other reason
        UNKNOWN = 7
    }//enum
}//ns
