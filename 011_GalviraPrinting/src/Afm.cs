using System;
using System.Resources;

namespace Galvira.Printing
{
    /// <summary>
    /// WE have to make AfmWidth be an IComparable, which means that CompareTo
    /// can only take one argument.  This argument must then be another AfmWidth,
    /// created solely for comparison purposes and used with BinarySearch.
    /// </summary>
    internal struct AfmWidth : IComparable 
    {
        public char Glyph;
        public short Width;

        public AfmWidth(char cGlyph, short nWidth)
        {
            Glyph = cGlyph;
            Width = nWidth;
        }

        public int CompareTo(Object obj)
        {
            // Subtracting two chars cannot overflow, because both widen to int in the range 0 to
            // 65535. The sign gives ascending glyph order, which BinarySearch relies on.
            return Glyph - ((AfmWidth) obj).Glyph;
        }
    }

    /// <summary>
    /// WE have to make AfmKern be an IComparable, which means that CompareTo
    /// can only take one argument.  This argument must then be another AfmKern,
    /// created solely for comparison purposes and used with BinarySearch.
    /// </summary>
    internal struct AfmKern : IComparable 
    {
        public char Glyph1;
        public char Glyph2;
        public short Kern;

        public AfmKern(char cGlyph1, char cGlyph2, short nKern)
        {
            Glyph1 = cGlyph1;
            Glyph2 = cGlyph2;
            Kern = nKern;
        }

        public int CompareTo(Object obj)
        {
            // Kern pairs sort by the first glyph and then by the second, so a pair matches only in
            // the order given. For example, (A,V) and (V,A) are separate entries.
            int nCompare = Glyph1 - ((AfmKern) obj).Glyph1;
            if (nCompare != 0)
                return nCompare;
            else
                return Glyph2 - ((AfmKern) obj).Glyph2;
        }
    }

    /// <summary>
    /// Internal class that holds Adobe Font Metrics for the standard printer fonts.
    /// We don't need the actual .AFM files, just the data in a more compact form,
    /// which is compiled in as width and kerning tables.
    /// </summary>
    internal class Afm 
    {
        private int m_nAscender;
        private int m_nDescender;
        private int m_nFontBBoxTop;
        private int m_nFontBBoxBottom;
        private int m_nWidth;
        private AfmWidth[] m_vWidths;
        private AfmKern[] m_vKerns;

        static Afm g_aHelvetica;
        static Afm g_aHelveticaBold;
        static Afm g_aHelveticaOblique;
        static Afm g_aHelveticaBoldOblique;
        static Afm g_aTimesRoman;
        static Afm g_aTimesBold;
        static Afm g_aTimesItalic;
        static Afm g_aTimesBoldItalic;
        static Afm g_aCourier;
        static Afm g_aCourierBold;

        /// <summary>
        /// Returns the value of the Ascender element of the AFM file.
        /// </summary>
        public int Ascender
        {
            get { return m_nAscender; }
        }

        /// <summary>
        /// Returns the value of the Descender element of the AFM file.
        /// </summary>
        public int Descender
        {
            get { return m_nDescender; }
        }

        /// <summary>
        /// Returns the value of the topmost element of the FontBBox element of the AFM file.
        /// </summary>
        public int FontBBoxTop
        {
            get { return m_nFontBBoxTop; }
        }

        /// <summary>
        /// Returns the value of the bottommost element of the FontBBox element of the AFM file.
        /// </summary>
        public int FontBBoxBottom
        {
            get { return m_nFontBBoxBottom; }
        }

        /// <summary>
        /// Returns the width of the supplied character, or if none exists in the AFM file, 
        /// returns the supplied default width.
        /// </summary>
        public int GetWidth(char cGlyph)
        {
            if (m_vWidths != null)
            {
                // Only the Glyph field takes part in CompareTo, so the 0 width of this probe has
                // no effect on the match. A negative index means the glyph is not in the table.
                int index = Array.BinarySearch(m_vWidths, new AfmWidth(cGlyph,0));
                if (index >= 0)
                    return m_vWidths[index].Width;
            }
            // This is the fallback for a glyph missing from the table, and the only result for
            // fonts built without a width table.
            return m_nWidth;
        }

        /// <summary>
        /// See the .AFM file specifications to understand what this does.  Brief summary:
        /// The print engine will look at both characters being printed and change 
        /// the spacing between them depending on how they're related (the pair kern).
        /// </summary>
        public int GetKern(char cGlyph1, char cGlyph2)
        {
            if (m_vKerns != null)
            {
                // The 0 kern of this probe is ignored, because only the glyph pair is compared. If
                // duplicate pairs exist, BinarySearch may return any one of them.
                int index = Array.BinarySearch(m_vKerns, new AfmKern(cGlyph1, cGlyph2, 0));
                if (index >= 0)
                    return m_vKerns[index].Kern;
            }
            // An unlisted pair, or a font with no kern table, gets no spacing adjustment.
            return 0;
        }


        /// <summary>
        /// Constructor for any font that supplies the data we need to understand 
        /// how to print at the character level.
        /// </summary>
        public Afm(int nAscender, int nDescender, int nFontBBoxTop, int nFontBBoxBottom,
            AfmWidth[] vWidths, AfmKern[] vKerns)
        {
            m_nAscender = nAscender;
            m_nDescender = nDescender;
            m_nFontBBoxTop = nFontBBoxTop;
            m_nFontBBoxBottom = nFontBBoxBottom;
            m_vWidths = vWidths;
            m_vKerns = vKerns;
            // Both tables must be sorted before any lookup, because GetWidth and GetKern use
            // Array.BinarySearch, which only finds entries in ascending order by the CompareTo
            // order of each struct. A null table throws here, so this constructor needs both
            // tables present.
            Array.Sort(m_vWidths);
            Array.Sort(m_vKerns);
            // Must run after the sort. The default width is taken from the space glyph, so a glyph
            // missing from the table measures as wide as a space. If the table has no space,
            // m_nWidth is still 0 when GetWidth falls back, and missing glyphs then measure 0.
            m_nWidth = GetWidth(' ');
        }

        /// <summary>
        /// For fonts without a Width table or Kerning Pairs, we just map every character
        /// to a default character width.
        /// (This should really only be used for "Courier" fonts, which are monospaced and so
        /// will always return the same value.)
        /// </summary>
        public Afm(int nAscender, int nDescender, int nFontBBoxTop, int nFontBBoxBottom,
            int nWidth)
        {
            m_nAscender = nAscender;
            m_nDescender = nDescender;
            m_nFontBBoxTop = nFontBBoxTop;
            m_nFontBBoxBottom = nFontBBoxBottom;
            // The width and kern arrays stay null here, so GetWidth always returns nWidth and
            // GetKern always returns 0.
            m_nWidth = nWidth;
        }


        /// <summary>
        /// Returns the Afm object that represents the character metrics of the named font.
        /// </summary>
        static public Afm GetAfm(string sFontName)
        {
            Afm aFm = null;
            // Names must match exactly and are case-sensitive. An unknown name returns null, and
            // so does a null name, since a switch on a null string matches no case. Callers must
            // check for null.
            switch (sFontName)
            {
                case "Helvetica":
                    aFm = Helvetica;
                    break;
                case "Helvetica-Bold":
                    aFm = HelveticaBold;
                    break;
                case "Helvetica-Oblique":
                    aFm = HelveticaOblique;
                    break;
                case "Helvetica-BoldOblique":
                    aFm = HelveticaBoldOblique;
                    break;
                case "Times-Roman":
                    aFm = TimesRoman;
                    break;
                case "Times-Bold":
                    aFm = TimesBold;
                    break;
                case "Times-Italic":
                    aFm = TimesItalic;
                    break;
                case "Times-BoldItalic":
                    aFm = TimesBoldItalic;
                    break;
                case "Courier":
                // The oblique style shares the upright metrics, because slanting does not change
                // the advance widths of a monospaced font.
                case "Courier-Oblique":
                    aFm = Courier;
                    break;
                case "Courier-Bold":
                // The bold oblique style shares the bold metrics for the same reason.
                case "Courier-BoldOblique":
                    aFm = CourierBold;
                    break;
            }
            return aFm;
        }

        private static Afm Helvetica
        {
            get 
            {
                // The table is built on first use and then cached. The check is not synchronized,
                // so concurrent first calls may each build an instance and the last assignment
                // wins. Every instance built holds the same values.
                if (g_aHelvetica == null)
                    g_aHelvetica = new Afm(AfmHelvetica.Ascender, AfmHelvetica.Descender, AfmHelvetica.FontBBoxTop, AfmHelvetica.FontBBoxBottom, AfmHelvetica.Widths, AfmHelvetica.Kerns);
                return g_aHelvetica;
            }
        }

        private static Afm HelveticaBold
        {
            get 
            {
                if (g_aHelveticaBold == null)
                    g_aHelveticaBold = new Afm(AfmHelveticaBold.Ascender, AfmHelveticaBold.Descender, AfmHelveticaBold.FontBBoxTop, AfmHelveticaBold.FontBBoxBottom, AfmHelveticaBold.Widths, AfmHelveticaBold.Kerns);
                return g_aHelveticaBold;
            }
        }

        private static Afm HelveticaOblique
        {
            get 
            {
                if (g_aHelveticaOblique == null)
                    g_aHelveticaOblique = new Afm(AfmHelveticaOblique.Ascender, AfmHelveticaOblique.Descender, AfmHelveticaOblique.FontBBoxTop, AfmHelveticaOblique.FontBBoxBottom, AfmHelveticaOblique.Widths, AfmHelveticaOblique.Kerns);
                return g_aHelveticaOblique;
            }
        }

        private static Afm HelveticaBoldOblique
        {
            get 
            {
                if (g_aHelveticaBoldOblique == null)
                    g_aHelveticaBoldOblique = new Afm(AfmHelveticaBoldOblique.Ascender, AfmHelveticaBoldOblique.Descender, AfmHelveticaBoldOblique.FontBBoxTop, AfmHelveticaBoldOblique.FontBBoxBottom, AfmHelveticaBoldOblique.Widths, AfmHelveticaBoldOblique.Kerns);
                return g_aHelveticaBoldOblique;
            }
        }

        private static Afm TimesRoman
        {
            get 
            {
                if (g_aTimesRoman == null)
                    g_aTimesRoman = new Afm(AfmTimesRoman.Ascender, AfmTimesRoman.Descender, AfmTimesRoman.FontBBoxTop, AfmTimesRoman.FontBBoxBottom, AfmTimesRoman.Widths, AfmTimesRoman.Kerns);
                return g_aTimesRoman;
            }
        }

        private static Afm TimesBold
        {
            get 
            {
                if (g_aTimesBold == null)
                    g_aTimesBold = new Afm(AfmTimesBold.Ascender, AfmTimesBold.Descender, AfmTimesBold.FontBBoxTop, AfmTimesBold.FontBBoxBottom, AfmTimesBold.Widths, AfmTimesBold.Kerns);
                return g_aTimesBold;
            }
        }

        private static Afm TimesItalic
        {
            get 
            {
                if (g_aTimesItalic == null)
                    g_aTimesItalic = new Afm(AfmTimesItalic.Ascender, AfmTimesItalic.Descender, AfmTimesItalic.FontBBoxTop, AfmTimesItalic.FontBBoxBottom, AfmTimesItalic.Widths, AfmTimesItalic.Kerns);
                return g_aTimesItalic;
            }
        }

        private static Afm TimesBoldItalic
        {
            get 
            {
                if (g_aTimesBoldItalic == null)
                    g_aTimesBoldItalic = new Afm(AfmTimesBoldItalic.Ascender, AfmTimesBoldItalic.Descender, AfmTimesBoldItalic.FontBBoxTop, AfmTimesBoldItalic.FontBBoxBottom, AfmTimesBoldItalic.Widths, AfmTimesBoldItalic.Kerns);
                return g_aTimesBoldItalic;
            }
        }

        private static Afm Courier
        {
            get 
            {
                if (g_aCourier == null)
                    g_aCourier = new Afm(629, -157, 805, -250, 600);
                return g_aCourier;
            }
        }

        private static Afm CourierBold
        {
            get 
            {
                if (g_aCourierBold == null)
                    g_aCourierBold = new Afm(629, -157, 801, -250, 600);
                return g_aCourierBold;
            }
        }

    }
}
