using System;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Linq;

namespace Galvira.VisionML
{
    /// <summary>
    /// A generic container of recognized text with the following properties:
    ///     <list type="bullet">
    ///         <item>belongs to an ordered array with other elements</item>
    ///         <item>has a bounding box defined by four points</item>
    ///     </list>
    /// </summary>
    /// <remarks>
    /// <para>
    /// Z specification is currently not handled.
    /// </para>
    /// </remarks>
    public class TextRecogElement
    {
        /// <summary>
        /// Expected order: upper left, upper right, lower right, lower left; any other length makes
        /// every corner PointF.Empty.
        /// </summary>
        private PointF[] m_tCorners;
        private string m_sText;
        
        /// <param name="tCorners">upper_left, upper_right, lower_right, lower_left</param>
        public TextRecogElement( PointF[] tCorners, string sText)
        {
            m_tCorners = tCorners;
            m_sText = sText;
        }
        
        // ---
        
        /// <summary>
        /// Corners of the bounding box of the text element
        /// </summary>
        public PointF[] Corners { get { return m_tCorners; } }
        
        // ---
        
        // Determined by the smallest horizontal distance to the left side of the image within all corners of the bounding box.
        public float Left { get { return Math.Min( TopLeft.X, BottomLeft.X ); } }
        
        // Determined by the smallest vertical distance to the top side of the image within all corners of the bounding box.
        public float Top { get { return Math.Min( TopLeft.Y, TopRight.Y ); } }
        
        // Determined by the largest horizontal distance to the right side of the image within all corners of the bounding box.
        public float Right { get { return Math.Max( TopRight.X, BottomRight.X ); } }
        
        // Determined by the largest vertical distance to the bottom side of the image within all corners of the bounding box.
        public float Bottom { get { return Math.Max( BottomLeft.Y, BottomRight.Y ); } }
        
         // ---
        
        public PointF TopLeft
        {
            get
            {
                // A missing or malformed corner array yields (0,0) for every corner, so Left, Top,
                // Right and Bottom are all 0.
                if( m_tCorners == null || m_tCorners.Length != 4 ){ return PointF.Empty; }
                return m_tCorners[ 0 ];
            }
        }
        
         // ---
        
        public PointF TopRight
        {
            get
            {
                if( m_tCorners == null || m_tCorners.Length != 4 ){ return PointF.Empty; }
                return m_tCorners[ 1 ];
            }
        }
        
         // ---
        
        public PointF BottomRight
        {
            get
            {
                if( m_tCorners == null || m_tCorners.Length != 4 ){ return PointF.Empty; }
                return m_tCorners[ 2 ];
            }
        }
        
        // ---
        
        public PointF BottomLeft
        {
            get
            {
                if( m_tCorners == null || m_tCorners.Length != 4 ){ return PointF.Empty; }
                return m_tCorners[ 3 ];
            }
        }
        
        // ---
        
        /// <summary>
        /// Text of this element
        /// </summary>
        public string Text { get { return m_sText; } }
        
        // ---
        
        public override string ToString()
        {
            return Text;
        }
    } // class
} // ns
