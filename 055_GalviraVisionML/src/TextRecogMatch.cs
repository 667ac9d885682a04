/*
 * Describes one candidate result: the element it came from, a confidence used for ordering, a
 * display text and a value. Equality and hash code depend on the text alone, so two matches with
 * the same text count as the same result whatever their element, confidence or value.
 */
using System;
using System.Diagnostics.Contracts;

namespace Galvira.VisionML
{
    public class TextRecogMatch
    {
        private TextRecogElement m_aMatchElement;
        private int m_nMatchConfidence;
        private string m_sMatchText;
        private object m_aMatchValue;
        
        public TextRecogMatch( TextRecogElement aMatchElement, int nMatchConfidence = 0, string sMatchText = null, object aMatchValue = null )
        {
            m_aMatchElement = aMatchElement;
            m_nMatchConfidence = nMatchConfidence;
            // Null text falls back to the element's text, and a null value falls back to the
            // resulting text; new TextRecogMatch(line) therefore has both text and value equal to
            // line.Text.
            m_sMatchText = sMatchText ?? aMatchElement.Text;
            m_aMatchValue = aMatchValue ?? m_sMatchText;
        }

        // ---
        
        public TextRecogElement MatchElement { get { return m_aMatchElement; } }
        
        // ---
        
        public int MatchConfidence { get { return m_nMatchConfidence; } }
        
        // ---
        
        public string MatchText { get { return m_sMatchText; } }
        
        // ---

        public object MatchValue { get { return m_aMatchValue; } }

        // ---

        public override int GetHashCode()
        {
            int nHash = 0;
            
            if( MatchText != null )
            {
                nHash ^= MatchText.GetHashCode();
            }
            
            return nHash;
        } // GetHashCode()


        public override bool Equals( Object obj )
        {
            var aMatch = obj as TextRecogMatch;
            if( aMatch == null ) { return false; }
            
            return MatchText == aMatch.MatchText;
        } // Equals()
    }
    
}
