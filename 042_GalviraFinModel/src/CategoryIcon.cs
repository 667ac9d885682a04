/*
 * Maps categories to icon names. Each icon holds a category name and optional keywords.
 * MatchCategoryName scores how well a full category name fits them, so callers can pick the
 * best-scoring icon. DetermineIconName reduces a set of categories to one icon name, and icons
 * compare and sort by category name, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
    public class CategoryIcon : IComparable
    {
        string m_sIconName;
        string m_sCategoryName;
        /// <summary>
        /// Optional extra names the icon also answers to; may be null, in which case only the
        /// category name is scored.
        /// </summary>
        string[] m_vsKeywords;

        public const string ICONNAME_DEFAULT   = "default";
        public const string ICONNAME_EXCLUDE   = "exclude";
        public const string ICONNAME_AUTOMAGIC = "magic";
        public const string ICONNAME_INCOME    = "income";
        public const string ICONNAME_RECLASS   = "reclass";
        public const string ICONNAME_MULTIPLE  = "multiple";
        public const string ICONNAME_VAT       = "vat";

        public CategoryIcon(string sIconName, string sCategoryName, string[] vsKeywords = null)
        {
            m_sIconName = sIconName;
            m_sCategoryName = sCategoryName;
            m_vsKeywords = vsKeywords;
        }

        public string IconName
        {
            get
            {
                return m_sIconName;
            }
        }

        public string CategoryName
        {
            get
            {
                return m_sCategoryName;
            }
        }

        /// <summary>
        /// Returns null for a null sequence, ICONNAME_DEFAULT for an empty one, the shared name
        /// when the categories agree, and ICONNAME_MULTIPLE as soon as two differ; e.g.
        /// "income","income" gives "income" while "income","vat" gives "multiple".
        /// </summary>
        public static string DetermineIconName(IEnumerable<Category> vCategories)
        {
            if (vCategories == null)
                return null;
            string sUnified = null;
            foreach (Category cat in vCategories)
            {
                string sThis = cat.EffectiveIconName;
                if (sUnified == null)
                    sUnified = sThis;
                else if (sUnified != sThis)
                {
                    sUnified = ICONNAME_MULTIPLE;
                    break;
                }
            }
            return (sUnified ?? ICONNAME_DEFAULT);
        }

        /// <summary>
        /// The result is the best score over the category name and each keyword: 2 for an exact
        /// case-insensitive match, 1 when only the name from Category.GetName matches, 0 otherwise.
        /// </summary>
        public int MatchCategoryName(string sFullCategoryName)
        {
            int iMatch = _Match(sFullCategoryName, m_sCategoryName);
            if (m_vsKeywords != null)
            {
                foreach (string sKeyword in m_vsKeywords)
                {
                    int iThis = _Match(sFullCategoryName, sKeyword);
                    if (iThis > iMatch)
                        iMatch = iThis;
                }
            }
            return iMatch;
        }
        
        public override string ToString()
        {
            return m_sCategoryName;
        }

        /// <summary>
        /// Compares against the other object's ToString, so icons and plain strings alike are
        /// compared by category name.
        /// </summary>
        public int CompareTo(object aObject)
        {
            return String.Compare(m_sCategoryName, aObject.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        private static int _Match(string sFullCatName, string sKeyword)
        {
            if (String.Compare(sFullCatName, sKeyword, StringComparison.CurrentCultureIgnoreCase) == 0)
                return 2;
            string sParentCategoryName = Category.GetName(sFullCatName);
            if (sParentCategoryName != sFullCatName && String.Compare(sParentCategoryName, sKeyword, StringComparison.CurrentCultureIgnoreCase) == 0)
                return 1;
            else
                return 0;
        }
    }
}
