namespace Galvira.Sepa
{
    /// <summary>Galvira SEPA exception code.</summary>
    public enum SepaExceptionCode
    {
        /// <summary>
        /// Unspecified exception. Should not be used, except in the case of a third-party exception that cannot be assigned to any other exception code. 
        /// Galvira always tries to assign its exceptions to more specific exception codes.
        /// </summary>
        Unknown = 0,

        /// <summary>Invalid IBAN.</summary>
        InvalidIBAN,
        /// <summary>Invalid BIC.</summary>
        InvalidBIC,

        /// <summary>Control Sum mismatch.</summary>
        CtrlSum,
        /// <summary>Number-of-transactions mismatch.</summary>
        NbOfTxs,

        /// <summary>An element has an unexpected value.</summary>
        InvalidElement,
    }
}
