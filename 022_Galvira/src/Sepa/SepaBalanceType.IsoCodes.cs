namespace Galvira.Sepa
{
    /// <summary>ISO 20022: Balance Type.</summary>
    public enum SepaBalanceType
    {
        Undefined = 0,

        /// <summary>
        /// Each comment names the ISO code written for that value.
        /// </summary>
        Expected /* XPCD */,
        OpeningAvailable /* OPAV */,
        InterimAvailable /* ITAV */,
        ClosingAvailable /* CLAV */,
        ForwardAvailable /* FWAV */,
        ClosingBooked /* CLBD */,
        InterimBooked /* ITBD */,
        OpeningBooked /* OPBD */,
        PreviouslyClosedBooked /* PRCD */,
        Information /* INFO */,
    }
}
