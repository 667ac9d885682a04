using System;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Image library keys and attributes for card images.
    /// </summary>
    public static class ImageLibraryCard
    {
        /// <summary>
        /// Card images are coloured and 48 by 48 pixels, unlike the 24 pixel libraries.
        /// </summary>
        public const string FILENAME = "BankingCardImages.bin";
        public const Boolean MONOCHROME = false;
        public const int ICONWIDTH = 48;
        public const int ICONHEIGHT = 48;

        // keys for card images
        public const string BANKACCT = "BankAcct";
        public const string CASHACCT = "CashAcct";
        public const string CREDITCARDACCT = "CreditCardAcct";
        public const string CRYPTOACCT = "CryptoAcct";
    }
}
