using System.Diagnostics.Contracts;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Galvira.VisionML
{
    /// <summary>
    /// A <i>base generic</i> container of recognized text with the following properties
    ///     <list type="bullet">
    ///         <item>belongs to a <see cref="TextRecogDocument"/></item>
    ///         <item>can contain zero or more <see cref="TextRecogLine"/> elements</item>
    ///         <item>has a bounding box defined by four points</item>
    ///         <item>typically represents a logical group such as a paragraph</item>
    ///     </list>
    /// </summary>
    /// <remarks>
    /// Paragraphs are likely to be split up by device-specific engines like Tesseract,
    /// so some merging might be required depending on the application.
    /// </remarks>
    public class TextRecogBlock: TextRecogElement
    {
        /// <summary>
        /// May be null; FirstLine and ToString handle that, but TextRecogDocument.AllLines does
        /// not.
        /// </summary>
        private TextRecogLine[] m_vLines;
        
        public TextRecogBlock( PointF[] tCorners, string sText, TextRecogLine[] vLines): base( tCorners, sText)
        {
            m_vLines = vLines;
        }
        
        // ---
        
        public TextRecogLine[] Lines { get { return m_vLines; } }
        
        public TextRecogLine FirstLine { get
            {
                TextRecogLine aBlock = null;
                // Returns null for a null or empty line array instead of throwing.
                if( m_vLines != null && m_vLines.Length != 0 )
                {
                    aBlock = m_vLines[ 0 ];
                }
                return aBlock;
            } }
        
        // --- 
        
        public override string ToString()
        {
            StringBuilder aText = new StringBuilder();
            
            aText.AppendLine( "[[[" );
            if( m_vLines != null )
            {
                foreach( TextRecogLine aLine in m_vLines )
                {
                    aText.Append( aLine.ToString() );
                }
            }
            aText.AppendLine( "]]]" );
            
            return aText.ToString();
        } // ToString()
        
    } // class
} // ns
