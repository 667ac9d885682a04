/*
 * When a line starts with the payee header text, reports the line found directly below it as a
 * single match, using the base class's header matcher.
 */
using System.Diagnostics.Contracts;

namespace Galvira.VisionML.Banking
{
    class AlgorithmPayeeNameFromRemittSlip: AlgorithmRemittSlip
    {
        protected override TextRecogMatch[] OnProcessLine( TextRecogDocument aDocument, TextRecogLine aLine )
        {
            TextRecogMatch aMatch = MatchFieldHeader( aDocument, aLine, "Angaben zum Zahlungsempfänger" );
            if( aMatch != null )
            {
                return new TextRecogMatch[] { aMatch };
            }
            return null;
        }
    } // class
} // ns
