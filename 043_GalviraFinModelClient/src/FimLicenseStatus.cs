/*
 * Lists license status values numbered 0 through 10, with NULL as the zero default.
 */
namespace Galvira.FinModelClient
{
    public enum FimLicenseStatus
    {
        NULL = 0,
        REFUND = 1,
        CHARGEBACK = 2,
        FRAUD = 3,
        TEMPORARY = 4,
        CANCELLED = 5,
        OTHER = 6,
        UNKNOWN = 7,
        GRACE = 8,
        VALID = 9,
        PROVISIONAL = 10
    }
}
