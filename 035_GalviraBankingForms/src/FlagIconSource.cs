/*
 * An icon source that turns names made of "Flag" plus a tag name into flag images through
 * AcctStmtEntryFlagConverter and FlagColor. Any other name, or an empty one, yields null. Template
 * requests return the same images, and the source reports itself as not monochrome.
 */
using System;

using AppKit;

using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    public class FlagIconSource : IFormIconsSource
    {
        public bool IsMonoChromeLib
        {
            get
            {
                return false;
            }
        }
        public NSImage GetImage(string sIcon)
        {
            if(string.IsNullOrEmpty(sIcon))
            {
                return null;
            }
            else if(sIcon.StartsWith("Flag"))
            {
                // Cut off "Flag" prefix.
                var nFlag = AcctStmtEntryFlagConverter.FromTagName(sIcon.Substring("Flag".Length, sIcon.Length - "Flag".Length));
                return FlagColor.GetFlag(nFlag, true);
            }
            return null;
        }

        public NSImage GetTemplate(string sIcon)
        {
            return GetImage(sIcon);
        }

        public static string ID = "FlagIconSource";
    }
}
