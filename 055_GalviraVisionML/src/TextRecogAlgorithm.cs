using System.Collections.Generic;
using System.Diagnostics.Contracts;


namespace Galvira.VisionML
{
    /// <summary>
    /// Basic algorithm interface requiring only a content field like text or a barcode
    /// </summary>
    public abstract class TextRecogAlgorithm
    {
        private TextRecogMatchList m_aMatchList;

        /// <summary>
        /// Processes an entire document at once.
        /// <para>Outstanded match instances get added to the <see cref="Matches"/> list.</para>
        /// WARNING: This method is called <b>before any line processing</b> and only when <see cref="TextRecogDocument"/> has been recognized prior.
        /// </summary>
        /// <param name="aDocument">Document to be processed</param>
        /// <returns>
        /// Found matches will be added and returned as an array.
        /// </returns>
        /// <remarks>
        /// Override to implement a rule to be evaluated upon a complete document.
        /// </remarks>
        protected abstract TextRecogMatch[] OnProcessDocument( TextRecogDocument aDocument);

        // ---
        
        /// <summary>
        /// Processes a single line.
        /// <para>Outstanded match instances get added to the <see cref="Matches"/> list.</para>
        /// WARNING: This method is called <b>after document processing</b> and only whn <see cref="TextRecogDocument"/> has been recognized prior.
        /// </summary>
        /// <param name="aDocument">Parent document of the line to be processed</param>
        /// <param name="aLine">The line to be processed</param>
        /// <returns>
        /// Found matches will be added and returned as an array.
        /// </returns>
        /// <remarks>
        /// Override to implement a rule to be evaluated upon a single line.
        /// </remarks>
        protected abstract TextRecogMatch[] OnProcessLine(TextRecogDocument aDocument, TextRecogLine aLine);
        
        // ---
        
        /// <summary>
        /// Constructor
        /// </summary>
        public TextRecogAlgorithm()
        {
            m_aMatchList = new TextRecogMatchList();
        }
        
        // ---
        
        /// <summary>
        /// List of matches as a result of the analysis 
        /// </summary>
        public TextRecogMatchList Matches { get { return m_aMatchList; } }
        
        // ---
        
        public virtual void ProcessDocument( TextRecogDocument aDocument )
        {
            // A null document adds nothing and never reaches OnProcessDocument.
            if( aDocument == null ) { return; }
            
            TextRecogMatch[] vMatches = OnProcessDocument( aDocument );
            AddMatches( vMatches );
        }

        // ---
        
        public virtual void ProcessLine( TextRecogDocument aDocument, TextRecogLine aLine )
        {
            // Only the line is checked; aDocument may be null when passed on to OnProcessLine.
            if( aLine == null ) { return; }
            
            TextRecogMatch[] vMatches = OnProcessLine( aDocument, aLine );
            AddMatches( vMatches );
        }
        
        // ---
        
        protected virtual void AddMatches( TextRecogMatch[] vMatches )
        {
            // Null entries in the returned array are skipped, so overrides may return sparse
            // arrays.
            if( vMatches == null || vMatches.Length < 1 ) { return; }
            
            foreach( TextRecogMatch aMatch in vMatches )
            {
                if( aMatch != null )
                {
                    // Matches accumulate across calls until Clear, deduplicated and ordered by
                    // InsertMatch.
                    m_aMatchList.InsertMatch( aMatch );
                }
            }
        }

        // ---
        
        public virtual void Clear()
        {
            m_aMatchList.ClearMatches();
        } // Clear()
        
    } // class
} // ns
