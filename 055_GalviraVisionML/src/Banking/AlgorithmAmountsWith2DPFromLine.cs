/*
 * Turns each amount with two decimal places found in a recognized line into a match. The match
 * text is formatted for display and the match is ranked by the amount itself, so larger amounts
 * sort ahead of smaller ones in the match list. Document processing yields nothing, so all results
 * come from the per-line calls that the base class stores.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace Galvira.VisionML.Banking
{
    class AlgorithmAmountsWith2DPFromLine: TextRecogAlgorithm
    {
        protected override TextRecogMatch[] OnProcessDocument( TextRecogDocument aDocument )
        {
            return null;
        }
        
        // ---
        
        protected override TextRecogMatch[] OnProcessLine( TextRecogDocument aDocument, TextRecogLine aLine )
        {
            List<TextRecogMatch> vMatchList = new List<TextRecogMatch>();

            string sLine = aLine.Text;
            // Null or empty text returns null, which the base class's AddMatches ignores.
            if( String.IsNullOrEmpty( sLine ) )
            {
                return null;
            }

            // A null result from the data miner counts as no amounts, so an empty array is
            // returned rather than null.
            foreach( decimal nAmount in DataMine.GetAmountsWith2DP(sLine) ?? new decimal[]{} ) 
            {
                TextRecogMatch aTextMatch = _CreateTextMatch( aLine, nAmount);
                vMatchList.Add( aTextMatch );
            }
            
            return vMatchList.ToArray();
        }

        // ---

        private static TextRecogMatch _CreateTextMatch( TextRecogLine aLine, decimal nAmount)
        {
            // The raw decimal is passed on as the match value, so MatchValue keeps the number
            // while MatchText holds the formatted string.
            string sFormatedText = VisionUtil.FormatAmountGerman(nAmount);
            // Cents as confidence: 12.34 becomes 1234; values beyond the int range are capped
            // at about 21.47 million.
            int nConfidence = (int) Math.Max( int.MinValue, Math.Min( int.MaxValue, nAmount * 100 ) );
            
            return new TextRecogMatch( aLine, nConfidence, sFormatedText, nAmount );
        } // _CreateTextMatch()
        
    } // class
} // ns
