/*
 * Holds the recognized text blocks of one image together with its width and height, and exposes
 * every line of every block as one flat sequence produced on demand. The algorithms iterate that
 * sequence for both document and line passes, and ToString dumps the whole structure for
 * inspection.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Text;

namespace Galvira.VisionML
{
    /// <summary>
    /// The result of a recognition call containing all recognized text blocks
    /// </summary>
    public class TextRecogDocument
    {
        private TextRecogBlock[] m_vBlocks;
        private int m_nWidth;
        private int m_nHeight;
        
        public TextRecogDocument( TextRecogBlock[] vBlocks, int nWidth, int nHeight)
        {
            m_vBlocks = vBlocks;
            m_nWidth = nWidth;
            m_nHeight = nHeight;
        }
        
        // ---
        
        public TextRecogBlock[] Blocks { get { return m_vBlocks; } }
        
        // ---
        
        public int Width { get { return m_nWidth; } }
        
        /// <summary>
        /// Width and Height serve as reference sizes for position rules, such as dividing Height by
        /// 6 to skip the top of the page.
        /// </summary>
        public int Height { get { return m_nHeight; } }
        
        // ---
        
        public IEnumerable<TextRecogLine> AllLines
        {
            // Blocks are visited in array order and lines in each block's own order. The iterator
            // is lazy, so each foreach walks the arrays again from the start.
            get
            {
                foreach( TextRecogBlock aBlock in m_vBlocks )
                {
                    foreach( TextRecogLine aLine in aBlock.Lines )
                    {
                        yield return aLine;
                    }
                }
            }
        }
        
         // --- 
        
        public override string ToString()
        {
            StringBuilder aText = new StringBuilder();
            
            aText.AppendLine( "---- TextRecogDocument BEGIN ----" );
            aText.AppendLine( "Width = " + m_nWidth + " Height = " + m_nHeight );
            if( m_vBlocks != null )
            {
                foreach( TextRecogBlock aBlock in m_vBlocks )
                {
                    aText.Append( aBlock.ToString() );
                }
            }
            aText.AppendLine( "---- TextRecogDocument END ----" );
            
            return aText.ToString();
        } // ToString()
        
    } // class
    
} // ns
