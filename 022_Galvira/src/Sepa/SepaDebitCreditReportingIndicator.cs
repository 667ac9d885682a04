namespace Galvira.Sepa
{
    /// <summary>ISO 20022 SEPA: Debit Credit Reporting Indicator.</summary>
    public enum SepaDebitCreditReportingIndicator
    {
        /// <summary>
        /// Marks that no reporting indicator is set.
        /// </summary>
        Undefined = 0,

        /// <summary>requested by the Creditor.</summary>
        Creditor /* CRDT */,

        /// <summary>requested by the Debtor.</summary>
        Debtor /* DBIT */,

        /// <summary>requested by both the Creditor and the Debtor.</summary>
        Both /* BOTH */,
    }
}
