using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Text.RegularExpressions;

namespace Galvira.VisionML.Banking
{
    public class AlgorithmPayeeNameFromFirstLine: TextRecogAlgorithm
    {
        protected override TextRecogMatch[] OnProcessDocument( TextRecogDocument aDocument )
        {
            string sCandidateText = null;
            int nCandidateHeight = int.MaxValue;
            
            TextRecogLine aCandidateLine = null;
            TextRecogMatch aMatch = null;

            /* 
            We need to extract the Name of the payee from the payment slip.  In most cases, we can take the first line of text that's not part of the payment 
            information and assume that it contains the name.
            This is a bit narrow as the first line might contain another heading.  For future expansion, we could look at the font size and try to locate the 
            line that is presented in the largest font (or larget than the others).  We could also look for words like Name in the text, but that's probably
            too government-centric
            */

            foreach( TextRecogLine aLine in aDocument.AllLines )
            {
                string sLine = aLine.Text;
                int nHeight = (int) aLine.TopLeft.Y;
                
                // Needs at least four letters so lines of digits or symbols are not taken as a
                // name; the strict less-than keeps the first of equal heights.
                if( _CountLetters(sLine) >= 4 && nHeight < nCandidateHeight)
                {
                    aCandidateLine = aLine;
                    nCandidateHeight = nHeight;
                    
                    Match aCompanyMatch = PaymentRegexHelper.CompanyNameRegex.Match(sLine);
                    if( aCompanyMatch.Success)
                    {
                        sCandidateText = aCompanyMatch.Value;
                    }
                    else
                    {
                        // Without a regex match the whole line is used as the name.
                        sCandidateText = sLine;
                    }
                }
            }
        
            // We just assume that this is the name of the payee
            if( sCandidateText != null )
            {
                // Confidence -1 ranks this guess below the other name sources when merged.
                aMatch = new TextRecogMatch( aCandidateLine, -1, sCandidateText, null );
                return new TextRecogMatch[] { aMatch };
            }
            return null;
        }
        
        // ---
        
        protected override TextRecogMatch[] OnProcessLine( TextRecogDocument aDocument, TextRecogLine aLine )
        {
            return null;
        }
        
        // ---
        
        private static int _CountLetters( string s )
        {
            int nCount = 0;
            if( s != null )
            {
                foreach( char c in s )
                {
                    if( Char.IsLetter( c ) )
                    {
                        nCount++;
                    }
                }
            }
            return nCount;
        } // _CountLetters()
        
    } // class
} // ns
