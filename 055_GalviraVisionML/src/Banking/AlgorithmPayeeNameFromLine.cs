/*
 * Checks each recognized line against the shared company-name pattern and reports the matched part
 * of the line as a payee-name candidate with confidence zero. Document processing contributes
 * nothing. The helper returns null for a null line or a failed match; the line method then returns
 * null as well, which the base class ignores.
 */
using System.Diagnostics.Contracts;
using System.Text.RegularExpressions;

namespace Galvira.VisionML.Banking
{
    class AlgorithmPayeeNameFromLine: TextRecogAlgorithm
    {
        protected override TextRecogMatch[] OnProcessDocument( TextRecogDocument aDocument )
        {
            return null;
        }
        
        // ---
        
        protected override TextRecogMatch[] OnProcessLine( TextRecogDocument aDocument, TextRecogLine aLine )
        {
            TextRecogMatch aNameMatch = _ExtractCompanyName( aLine, 0 );
            if( aNameMatch != null )
            {
                return new TextRecogMatch[] { aNameMatch };
            }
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
