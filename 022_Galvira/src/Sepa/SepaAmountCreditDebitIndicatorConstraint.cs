namespace Galvira.Sepa
{
    /// <summary>
    /// States whether an amount may carry a CdtDbtInd element.
    /// </summary>
    public enum SepaAmountCreditDebitIndicatorConstraint
    {
        /// <summary>Not allowed to have a CdtDbtInd element</summary>
        Forbidden,
        /// <summary>May have a CdtDbtInd element</summary>
        Optional,
        /// <summary>Must have a CdtDbtInd element</summary>
        Mandatory,
    }
}
