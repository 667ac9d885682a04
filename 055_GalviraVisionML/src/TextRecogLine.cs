using System.Diagnostics.Contracts;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Galvira.VisionML
{
    /// <summary>
    /// A <i>base generic</i> container of recognized text with the following properties
    ///     <list type="bullet">
    ///         <item>belongs to a <see cref="TextRecogBlock"/></item>
    ///         <item>contains one or more <see cref="TextRecogElement"/> elements</item>
    ///         <item>anticipated to be related horizontally</item>
    ///         <item>usually has a profile that is different from but spans the entire vertical span (Top -> Bottom) of it's <see cref="TextRecogElement"/> elements</item>
    ///     </list>
    /// </summary>
    /// <remarks>
    /// A line is typically a sentence.
    /// </remarks>
    public class TextRecogLine: TextRecogElement
    {
        /// <summary>
        /// May be null; FirstElement returns null then, but callers reading Elements.Length must
        /// check for null themselves.
        /// </summary>
        private TextRecogElement[] m_vElements;
        
        public TextRecogLine( PointF[] tCorners, string sText, TextRecogElement[] vElements): base( tCorners, sText)
        {
            m_vElements = vElements;
        }
        
        // ---
        
        public TextRecogElement[] Elements { get { return m_vElements; } }
        
        public TextRecogElement FirstElement { get
            {
                TextRecogElement aBlock = null;
                if( m_vElements != null && m_vElements.Length != 0 )
                {
                    aBlock = m_vElements[ 0 ];
                }
                return aBlock;
            } }
        
        // ---
        
        public override string ToString()
        {
            StringBuilder aText = new StringBuilder();
            bool bFirst = true;
            
            // Debug format: bounding corners, then each element text quoted and comma-separated,
            // ending with a line break.
            aText.Append( "[ " + TopLeft + "-" + BottomRight + " " );
            
            if( m_vElements != null )
            {
                foreach( TextRecogElement aElement in m_vElements )
                {
                    if( !bFirst )
                    {
                        aText.Append( ", " );
                    }
                    aText.Append( "\"" );
                    aText.Append( aElement.Text );
                    aText.Append( "\"" );
                    bFirst = false;
                }
            }
            aText.AppendLine( "]" );
            
            return aText.ToString();
        } // ToString()
        
    } // class
} // ns
