/*
 * Base for remittance-slip algorithms that work only line by line: document processing yields
 * nothing, and subclasses call MatchFieldHeader from their OnProcessLine to report the line below
 * a header.
 */
using System;
using System.Diagnostics.Contracts;

namespace Galvira.VisionML.Banking
{
    abstract class AlgorithmRemittSlip: TextRecogAlgorithm
    {
        protected override TextRecogMatch[] OnProcessDocument( TextRecogDocument aDocument )
        {
            return null;
        }
        
        // --
        
        protected TextRecogMatch MatchFieldHeader( TextRecogDocument aDocument, TextRecogLine aLine, string sHeader)
        {
            // Case-insensitive prefix test under the invariant culture, so "VERWENDUNGSZWECK: 123"
            // matches the header "Verwendungszweck".
            if( !aLine.Text.StartsWith( sHeader, StringComparison.InvariantCultureIgnoreCase)) { return null; }

            TextRecogElement[] vNeighbours = AlgorithmRegexWithNeighboursFromLine.FindAdjacentNeighbours( aDocument, aLine);
            TextRecogElement aNeighbour = vNeighbours[ 1 ];

            if( aNeighbour != null )
            {
                // Confidence 20 with null text and value, so the match takes the neighbour line's
                // text for both.
                return new TextRecogMatch( aNeighbour, 20, null, null );
            }
            return null;
        }
    } // class
} // ns
