namespace Galvira.Sepa
{
    /// <summary>German IBAN result.</summary>
    public enum SepaGermanIBANResult
    {
        /// <summary>OK: exact matching bank code.</summary>
        OK,

        /// <summary>inExact matching bank code.</summary>
        BestGuess,

        /// <summary>Unknown bank code.</summary>
        UnknownBankCode,

        /// <summary>Impossible German acct+code combination, no match at all.</summary>
        Invalid,
    }
}
