using System;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Image library keys and attributes for tool images.
    /// </summary>
    public static class ImageLibraryTool
    {
        public const string FILENAME = "BankingToolImages.bin";
        public const Boolean MONOCHROME = true;
        public const int ICONWIDTH = 24;
        public const int ICONHEIGHT = 24;
    }
}
