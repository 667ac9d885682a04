/*
 * Finds a label in a line's first element with a configured regular expression and extracts a
 * number that belongs to it. It looks first at the line's own next element and otherwise at the
 * nearest line to the right or below. A flag set given at construction decides which directions
 * are searched, and an optional resource name turns the number into formatted text through
 * Txt.Format. The remittance-slip algorithms also use FindAdjacentNeighbours, but only its result
 * below.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Text.RegularExpressions;

namespace Galvira.VisionML.Banking
{
    class AlgorithmRegexWithNeighboursFromLine: TextRecogAlgorithm
    {
        /// <summary>
        /// The flags combine with bitwise or; All sets the low eight bits, so HasFlag is true for
        /// both Right and Bottom.
        /// </summary>
        [Flags]
        public enum Directions
        {
            Right = 0x01,
            Bottom = 0x02,
            
            All = 0xFF,
        }
        
        // ---

        private Regex m_aRegLabel;
        /// <summary>
        /// Resource name of a format string whose first placeholder receives the extracted number;
        /// null or empty leaves the number unchanged.
        /// </summary>
        private string m_sRestextFormatName;
        private Directions m_nDirections;
        
        // ---

        public AlgorithmRegexWithNeighboursFromLine( Regex aRegLabel, string sRestextFormatName = null, Directions nDirections = Directions.All)
        {
            m_aRegLabel = aRegLabel;
            m_sRestextFormatName = sRestextFormatName;
            m_nDirections = nDirections;
        }
        
        // ---
        
        protected override TextRecogMatch[] OnProcessDocument( TextRecogDocument aDocument )
        {
            return null;
        }
        
        // ---
        
        protected override TextRecogMatch[] OnProcessLine( TextRecogDocument aDocument, TextRecogLine aLine )
        {
            var vMatchList = new List<TextRecogMatch>();

            TextRecogElement aMainElement = aLine.FirstElement;
            
            TextRecogElement aRightElement = null;
            // The element after the label is the default candidate. If that second element matches
            // the shared number pattern and a third element exists, the third one is taken
            // instead. For elements label, n1, n2 where n1 matches, n2 becomes the candidate.
            // Without the Right flag there is no candidate.
            if( m_nDirections.HasFlag( Directions.Right ) && aLine.Elements.Length > 1 )
            {
                aRightElement = aLine.Elements[ 1 ];
                if( PaymentRegexHelper.NumberRegex.IsMatch( aRightElement.Text ) )
                {
                    if( aLine.Elements.Length > 2 )
                    {
                        aRightElement = aLine.Elements[ 2 ];
                    }
                }
            }

            // Nothing is returned unless the label pattern matches the first element.
            if( m_aRegLabel.Match(aMainElement.Text).Success )
            {
                // e.g. "Verwendungszweck:", in Swizerland sometimes has tail attached that was recognised (=, 5);
                
                string sValue = VisionUtil.ExtractNumber( aRightElement?.Text );
                // A number on the same line wins and skips the neighbour search entirely;
                // ExtractNumber receives null when no right-hand element was chosen.
                if( sValue != null )
                {
                    TextRecogMatch aMatch = _CreateMatch( aRightElement, sValue );
                    vMatchList.Add( aMatch );
                }                
                else
                {
                    // Without a number on the line itself, the nearest lines are searched: index 0
                    // is the right neighbour and index 1 the one below, and either may be null.
                    // These are whole lines, so their full text is passed to ExtractNumber.
                    TextRecogElement[] vNeighbours = FindAdjacentNeighbours( aDocument, aLine );
                    TextRecogElement aNeighbour1 = vNeighbours[0];
                    TextRecogElement aNeighbour2 = vNeighbours[1];

                    // Right and Bottom are checked independently, so with All both neighbours can
                    // each add a match.
                    if( m_nDirections.HasFlag( Directions.Right ) )
				    {
                        sValue = VisionUtil.ExtractNumber( aNeighbour1?.Text );
                        if( sValue != null )
                        {
                            vMatchList.Add( _CreateMatch( aNeighbour1, sValue ) );
                        }
                    }
                    if( m_nDirections.HasFlag( Directions.Bottom ) )
				    {
                        sValue = VisionUtil.ExtractNumber( aNeighbour2?.Text );
                        if( sValue != null )
                        {
                            vMatchList.Add( _CreateMatch( aNeighbour2, sValue ) );
                        }
                    }
                }
                // Returns an empty array when the label matched but no number was found, and null
                // when the label did not match at all.
                return vMatchList.ToArray();
            }
            return null;
        }

        // ---

        /// <summary>
        /// Helper for creating a TextRecogMatch instance.
        /// </summary>
        /// <param name="aElement">The <see cref="TextRecogElement"/> seen as the origin of a match.</param>
        /// <param name="sText">The text seen as the originator of the match. When null, <see cref="TextRecogElement.Text"/> of the provided <see cref="TextRecogElement"/> is used.</param> 
        /// <param name="nConfidence">A confidence value to be associated with the match. Can be rearranged by the caller for convenient ordering.</param> 
        public TextRecogMatch _CreateMatch( TextRecogElement aElement, string sText = null, int nConfidence = 0 )
        {
            if( sText == null )
            {
                sText = aElement.Text;
            }
            string sMatch = sText;
            // For a format resource reading "Ref {0}" and value 123, the match text is "Ref 123".
            // If the resource is not found, Txt.Get returns the name itself, which then serves as
            // the format string.
            if( !String.IsNullOrEmpty( m_sRestextFormatName ) )
            {
                sMatch = Txt.Format( m_sRestextFormatName, sText );
            }
            // Every match this class creates keeps confidence 0, because no caller here passes a
            // value.
            return new TextRecogMatch( aElement, nConfidence, sMatch );
        }
        
        // ---
        
        internal static TextRecogElement[] FindAdjacentNeighbours( TextRecogDocument aDocument, TextRecogLine aOrigin)
        {
            // Scans every line of the document except the origin and compares each line's first
            // element with the origin line's bounding box.
            TextRecogElement aNeighbourRight = null;
            TextRecogElement aNeighbourBottom = null;
            
            foreach( TextRecogLine aLine in aDocument.AllLines )
            {
                // This is a reference comparison, so the origin line never becomes its own
                // neighbour.
                if( aLine == aOrigin ) { continue; }

                TextRecogElement aElement = aLine.FirstElement;
                if( aElement == null ) { continue; }
                                
                /* slanted matching is a little funky:
                    * could break patterm inside the line:
                    * Kundenreferenznummer: 999999999  88798765439
                    * skip obviously bigger font
                */
              
                // next-Line detection
                if( aElement.Top <= aOrigin.Bottom && aElement.Bottom >= aOrigin.Top )
                {
                    // right-handed (most common)
                    if( aElement.Left > aOrigin.Left)
                    {
                        // A right candidate's first element overlaps the origin vertically and
                        // starts right of the origin's Left. For an origin with Top 100 and Bottom
                        // 120, an element with Top 110 and Bottom 130 overlaps. The stored value
                        // is the whole line, so later candidates are compared with that line's
                        // Left; the smallest Left wins, e.g. 300 over 450.
                        if( aNeighbourRight == null || aElement.Left < aNeighbourRight.Left )
                        {
                            aNeighbourRight = aLine;
                        }
                    }
				}

                // Bottom Right detect
                if( aElement.Left <= aOrigin.Right && aElement.Right >= aOrigin.Left )
                {
                    if( aElement.Top > aOrigin.Top )
                    {
                        // A below candidate's first element overlaps the origin horizontally and
                        // has a Top greater than the origin's Top; the smallest Top wins. For an
                        // origin Top of 100, candidates at 140 and 180 leave 140. One line can be
                        // both the right and the below neighbour.
                        if( aNeighbourBottom == null || aElement.Top < aNeighbourBottom.Top )
                        {
                            aNeighbourBottom = aLine;
                        }
                    }
                }
            }

            // The order is fixed, with index 0 right and index 1 below, and callers index into it
            // directly.
            return new TextRecogElement[] { aNeighbourRight, aNeighbourBottom };
        } // FindAdjacentNeighbours()
        
    } // class
} // ns
