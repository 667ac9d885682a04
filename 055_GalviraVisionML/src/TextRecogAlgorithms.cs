/*
 * Holds a list of algorithms and runs them over a document in a fixed order: first every
 * algorithm's document pass, then every algorithm on each line in turn. Results stay in each
 * algorithm's own Matches list, and IsEmpty and Clear act across all of them.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace Galvira.VisionML
{
    public class TextRecogAlgorithms
    {
        private List<TextRecogAlgorithm> m_vAlgorithms;
        
        // ---
        
        public TextRecogAlgorithms()
        {
            m_vAlgorithms = new List<TextRecogAlgorithm>();
        }
        
        // ---
        
        public void AddAlgorithm( TextRecogAlgorithm aTextRecogAlgorithm )
        {
            // Null algorithms are never stored, so the loops below need no null checks.
            if( aTextRecogAlgorithm == null ) { return; }
            
            m_vAlgorithms.Add( aTextRecogAlgorithm ); 
        }
        
        // ---
        
        public bool IsEmpty
        {
            get
            {
                foreach( TextRecogAlgorithm aAlgorithm in m_vAlgorithms )
                {
                    if( !aAlgorithm.Matches.IsEmpty )
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // ---
        
        public void Clear()
        {
            foreach( TextRecogAlgorithm aAlgortim in m_vAlgorithms )
            {
                aAlgortim.Clear();
            }
        }
        
        // ---
        
        public void ProcessDocument( TextRecogDocument aDocument )
        {
            // All document passes finish before any line pass starts, matching the order that
            // TextRecogAlgorithm describes. Matches from earlier calls remain unless Clear is
            // called between documents.
            foreach( TextRecogAlgorithm aAlgorithm in m_vAlgorithms )
            {
                aAlgorithm.ProcessDocument( aDocument );
            }

            foreach( TextRecogLine aLine in aDocument.AllLines )
            {
                foreach( TextRecogAlgorithm aAlgorithm in m_vAlgorithms )
                {
                    aAlgorithm.ProcessLine( aDocument, aLine );
                }
            }
        }
    } // class
} // ns
