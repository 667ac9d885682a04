namespace Galvira.Sepa
{
    /// <summary>Member of list of permitted code points.</summary>
    public enum SepaQrCodeCharacterSet
    {
        /// <summary>
        /// Numbering starts at 1, so a default of 0 is not a valid member.
        /// </summary>
        UTF8 = 1,
        ISO_8859_1 = 2,
        ISO_8859_2 = 3,
        ISO_8859_4 = 4,
        ISO_8859_5 = 5,
        ISO_8859_7 = 6,
        ISO_8859_10 = 7,
        ISO_8859_15 = 8,
    }
}
