/*
 * Converts dunning levels both ways: to localized display text through Txt, to short string codes,
 * and from those codes back to levels. ToDisplayString and ToCode return null for a level that has
 * no case, such as None. FromCode returns None for a null or unknown code, so None round-trips
 * through a null code, and each of the five named levels round-trips through its own code.
 */
using System;

using Galvira.AppBase;

namespace Galvira.FinModel
{
    public static class InvoiceDunningLevelConverter
    {
        #region Consts
        /// <summary>
        /// Codes used by Invoice.DunningLevelCode; changing one makes strings stored with the old
        /// code read back as None.
        /// </summary>
        private const string CODE_DEMANDNOTE                    = "D0";
        private const string CODE_FIRSTDUNNING                  = "D1";
        private const string CODE_SECONDDUNNING                 = "D2";
        private const string CODE_LASTDUNNING                   = "DL";
        private const string CODE_LEGALDUNNING                  = "DX";
        #endregion

        #region Attribute

        /// <summary>
        /// Returns null for None or for any value with no case, so callers that display the text
        /// must accept null.
        /// </summary>
        public static string ToDisplayString(InvoiceDunningLevel nDunningLevel)
        {
            string sText = null;

            switch (nDunningLevel)
            {
                case InvoiceDunningLevel.DemandNote:
                    sText = Txt.Get(@"InvoiceDunningLevel_DemandNote");
                    break;

                case InvoiceDunningLevel.FirstDunning:
                    sText = Txt.Get(@"InvoiceDunningLevel_FirstDunning");
                    break;

                case InvoiceDunningLevel.SecondDunning:
                    sText = Txt.Get(@"InvoiceDunningLevel_SecondDunning");
                    break;

                case InvoiceDunningLevel.LastDunning:
                    sText = Txt.Get(@"InvoiceDunningLevel_LastDunning");
                    break;

                case InvoiceDunningLevel.LegalDunning:
                    sText = Txt.Get(@"InvoiceDunningLevel_LegalDunning");
                    break;
            }

            return sText;
        }

        public static string ToCode(InvoiceDunningLevel nDunningLevel)
        {
            string sCode = null;

            switch (nDunningLevel)
            {
                case InvoiceDunningLevel.DemandNote:
                    sCode = CODE_DEMANDNOTE;
                    break;

                case InvoiceDunningLevel.FirstDunning:
                    sCode = CODE_FIRSTDUNNING;
                    break;

                case InvoiceDunningLevel.SecondDunning:
                    sCode = CODE_SECONDDUNNING;
                    break;

                case InvoiceDunningLevel.LastDunning:
                    sCode = CODE_LASTDUNNING;
                    break;

                case InvoiceDunningLevel.LegalDunning:
                    sCode = CODE_LEGALDUNNING;
                    break;
            }

            return sCode;
        }

        /// <summary>
        /// A null code matches no case in a string switch, so it falls through to None along with
        /// any unknown code.
        /// </summary>
        public static InvoiceDunningLevel FromCode(string sCode)
        {
            InvoiceDunningLevel nDunningLevel = InvoiceDunningLevel.None;

            switch (sCode)
            {
                case CODE_DEMANDNOTE:
                    nDunningLevel = InvoiceDunningLevel.DemandNote;
                    break;

                case CODE_FIRSTDUNNING:
                    nDunningLevel = InvoiceDunningLevel.FirstDunning;
                    break;

                case CODE_SECONDDUNNING:
                    nDunningLevel = InvoiceDunningLevel.SecondDunning;
                    break;

                case CODE_LASTDUNNING:
                    nDunningLevel = InvoiceDunningLevel.LastDunning;
                    break;

                case CODE_LEGALDUNNING:
                    nDunningLevel = InvoiceDunningLevel.LegalDunning;
                    break;
            }

            return nDunningLevel;
        }
        #endregion
    }
}
