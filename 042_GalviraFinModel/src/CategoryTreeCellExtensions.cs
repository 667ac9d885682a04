using System;

namespace Galvira.FinModel
{
    //======================================================================================================================

    public static class CategoryTreeCellExtensions
    {
        /// <summary>
        /// Return an accessibility description string of any category tree cell combining the caption and the visual
        /// cues that are part of the row as reported by an ICategoryTreeCellContent.
        /// </summary>
        
        public static string BuildAccessibilityText(this ICategoryTreeCellContent aCategoryTreeCellContent)
        {
            string sCaption = aCategoryTreeCellContent.Label;
            // An empty label is returned unchanged, without level or expansion text.
            if (!String.IsNullOrEmpty(sCaption))
            {
                // The level is shown starting at 1, while IndentCount starts at 0 for top-level
                // categories.
                sCaption = Txt.Format("CategoryTreeCellContent_Level", aCategoryTreeCellContent.IndentCount + 1) + " " + sCaption;
                
                // A None chevron adds no state text.
                switch (aCategoryTreeCellContent.ExpanderType)
                {
                case ModelChevronType.Collapse: // already triggered, now showing
                    sCaption = sCaption + " " + Txt.Get("CategoryTreeCellContent_Expanded");
                    break;
                case ModelChevronType.Expand: // not yet triggered, would show
                    sCaption = sCaption + " " + Txt.Get("CategoryTreeCellContent_Collapsed");
                    break;
                }
            }
            return sCaption;
        }
        
    }

    //======================================================================================================================
}
