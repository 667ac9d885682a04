using System;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Image library keys and attributes for category images.
    /// </summary>
    public static class ImageLibraryCategory
    {
        public const string FILENAME = "BankingCategoryImages.bin";
        public const Boolean MONOCHROME = true;
        public const int ICONWIDTH = 24;
        public const int ICONHEIGHT = 24;
        /// <summary>
        /// Key used for categories that have no image of their own.
        /// </summary>
        public const string CATEGORYDEFAULT = "default";
    }
}
