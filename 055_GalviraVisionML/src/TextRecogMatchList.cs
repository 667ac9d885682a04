/*
 * Keeps matches unique by text and sorted by descending confidence. InsertMatch rejects a new
 * match, replaces an existing one with the same text when the new confidence is higher, or inserts
 * it in order. FieldMatches returns a copy, so callers cannot change the list through it.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace Galvira.VisionML
{
    /// <summary>
    /// The datatype of the results from the analysis utilizing the framework for a particular field
    /// </summary>
    public class TextRecogMatchList
    {
        private List<TextRecogMatch> m_vMatches;
        
        public TextRecogMatchList()
        {
            m_vMatches = new List<TextRecogMatch>();
        }
        
        // ---
        
        public TextRecogMatch[] FieldMatches { get { return m_vMatches.ToArray(); } }
        
        // ---
        
        public int FieldMatchCount { get { return m_vMatches.Count; } }

        // ---
        
        public bool IsEmpty { get { return m_vMatches.Count == 0; } }
        
        // ---
        
        public void InsertMatch( TextRecogMatch aMatch )
        {
            if( m_vMatches.Count == 0 )
            {
                m_vMatches.Add( aMatch );
                return;
            }

            // For duplicate text, a higher confidence removes the old entry and falls through to
            // ordered insertion; an equal or lower confidence keeps the old entry and drops the
            // new one.
            for( int nItem = 0; nItem < m_vMatches.Count; nItem++ )
            {
                if( aMatch.MatchText == m_vMatches[ nItem ].MatchText )
                {
                    if( aMatch.MatchConfidence > m_vMatches[ nItem ].MatchConfidence )
                    {
                        m_vMatches.RemoveAt( nItem );
                        break;
                    }
                    return;
                }
            }
            // Inserts before the first entry with lower confidence, so equal confidences keep
            // insertion order. Confidences 30, 20, 20 plus a new 20 become 30, 20, 20, 20 with the
            // new one last.
            for( int nItem = 0; nItem < m_vMatches.Count; nItem++ )
            {
                if( aMatch.MatchConfidence > m_vMatches[ nItem ].MatchConfidence )
                {
                    m_vMatches.Insert( nItem, aMatch );
                    return;
                }
            }
            m_vMatches.Add( aMatch );
        } // InsertMatch()
        
        // ---
        
        public void ClearMatches()
        {
            m_vMatches.Clear();
        } // ClearMatches()
        
    } // class
} // ns
