using System.Diagnostics.Contracts;
using System.Linq;
using System.Text.RegularExpressions;

namespace Galvira.VisionML.Banking
{
    class AlgorithmPayeeNameFromEnvelopeWindow: TextRecogAlgorithm
    {
        protected override TextRecogMatch[] OnProcessDocument( TextRecogDocument aDocument )
        {
            // Lines in the top sixth are skipped and the line must start in the left quarter, e.g.
            // 1200x1800 gives limits 300 and 300.
            int nMaxHeight = aDocument.Height / 6;
            int nMaxWidth = aDocument.Width / 4;

            TextRecogLine aCandidateLine = null;
            TextRecogMatch aNameMatch = null;

            /* 
            We need to extract the Name of the payee from the payment slip.  In most cases, we can take the first line of text that's not part of the payment 
            information and assume that it contains the name.
            This is a bit narrow as the first line might contain another heading.  For future expansion, we could look at the font size and try to locate the 
            line that is presented in the largest font (or larger than the others).  We could also look for words like Name in the text, but that's probably
            too government-centric
            */
            foreach( TextRecogLine aLine in aDocument.AllLines )
            {
                if( aLine.Top <= nMaxHeight )
                {
                    continue;
                }
                else if( aLine.Left >= nMaxWidth)
                {
                    continue;
                }
                else if( aCandidateLine == null || aLine.Top < aCandidateLine.Top )
                {
                    aCandidateLine = aLine;
                }
            }


            if( aCandidateLine != null )
            {
                // Only the chosen line is tried; if the regex fails there, no other line is
                // considered.
                aNameMatch = _ExtractCompanyName( aCandidateLine, 10 );
            }


            if( aNameMatch != null )
            {
                return new TextRecogMatch[] { aNameMatch };
            }
            
            return null;
        }
        
        // ---
        
        protected override TextRecogMatch[] OnProcessLine( TextRecogDocument aDocument, TextRecogLine aLine )
        {
            return null;
        }

        // ---
        
        private TextRecogMatch _ExtractCompanyName( TextRecogLine aLine, int nConfidence )
        {
            TextRecogMatch aMatch = null;

            if( aLine != null )
            {
                string sLine = aLine.Text;
                
                Match aCompanyMatch = PaymentRegexHelper.CompanyNameRegex.Match( sLine );
                if( aCompanyMatch.Success)
                {
                    aMatch = new TextRecogMatch( aLine, nConfidence, aCompanyMatch.Value, null );
                }
            }
            return aMatch;
        }
    } // class
} // ns
