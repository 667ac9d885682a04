/*
 * Runs a fixed set of child algorithms as one and merges their matches into a single list. After
 * each child processes the document or line, the combiner reads that child's whole accumulated
 * Matches list and inserts it again. TextRecogMatchList then drops duplicate texts and keeps
 * higher confidences first. Because child lists grow across lines, matches from earlier lines are
 * re-read on every later line and deduplicated again.
 */
using System.Diagnostics.Contracts;

namespace Galvira.VisionML.Banking
{
    class AlgorithmCombine: TextRecogAlgorithm
    {
        private TextRecogAlgorithm[] m_vTextRecogAlgorithm;
        
        // ---
        
        public AlgorithmCombine( params TextRecogAlgorithm[] vAlgorithms )
        {
            // A null params array becomes empty, so the loops need no null check on the array;
            // null entries inside it are skipped one by one.
            m_vTextRecogAlgorithm = vAlgorithms ?? new TextRecogAlgorithm[] {};
        }
        
        // ---
        
        public override void Clear()
        {
            foreach( TextRecogAlgorithm aAlgorithm in m_vTextRecogAlgorithm )
            {
                if( aAlgorithm == null ) { continue; }
                aAlgorithm.Clear();
            }
            
            // Children are cleared before the combiner's own list, so the next run starts without
            // stale results at either level.
            base.Clear();
        }
        
        // ---
        
        protected override TextRecogMatch[] OnProcessDocument( TextRecogDocument aDocument )
        {
            TextRecogMatchList aMatchList = new TextRecogMatchList();
            
            foreach( TextRecogAlgorithm aAlgorithm in m_vTextRecogAlgorithm )
            {
                if( aAlgorithm == null ) { continue; }
                
                aAlgorithm.ProcessDocument( aDocument );
                // This is the child's full accumulated list, not just the result of the call
                // above.
                TextRecogMatch[] aMatches = aAlgorithm.Matches.FieldMatches;
                _AddMatches( aMatchList, aMatches );
            }
            
            return aMatchList.FieldMatches;
        }
        
        // ---
        
        protected override TextRecogMatch[] OnProcessLine( TextRecogDocument aDocument, TextRecogLine aLine )
        {
            TextRecogMatchList aMatchList = new TextRecogMatchList();
            
            foreach( TextRecogAlgorithm aAlgorithm in m_vTextRecogAlgorithm )
            {
                if( aAlgorithm == null ) { continue; }
                
                aAlgorithm.ProcessLine( aDocument, aLine );
                TextRecogMatch[] aMatches = aAlgorithm.Matches.FieldMatches;
                _AddMatches( aMatchList, aMatches );
            }
            
            return aMatchList.FieldMatches;
        }
        
        // ---
        
        protected void _AddMatches( TextRecogMatchList aMatchList, TextRecogMatch[] vMatches )
        {
            if( vMatches == null || vMatches.Length < 1 ) { return; }

            foreach( TextRecogMatch aMatch in vMatches )
            {
                aMatchList.InsertMatch( aMatch );
            }
        }
        
    } // class
} // ns
