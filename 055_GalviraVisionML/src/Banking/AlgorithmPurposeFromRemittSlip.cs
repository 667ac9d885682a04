/*
 * Looks for any of three purpose or customer-reference headers at the start of a line and reports
 * the line below it once for each header that matches, using the base class's header matcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace Galvira.VisionML.Banking
{
    class AlgorithmPurposeFromRemittSlip: AlgorithmRemittSlip
    {
        protected override TextRecogMatch[] OnProcessLine( TextRecogDocument aDocument, TextRecogLine aLine )
        {
            List<TextRecogMatch> vMatchList = new List<TextRecogMatch>();
            // The local function shares the caller's document, line and list, so each header check
            // takes a single call.
            void _AddMatch( string sHeader )
            {
                TextRecogMatch aMatch = MatchFieldHeader( aDocument, aLine, sHeader );
                if( aMatch != null )
                {
                    vMatchList.Add( aMatch );
                }
            }
            _AddMatch( "Verwendungszweck" );
            _AddMatch( "Kunden-Referenznummer" );
            _AddMatch( "Kundenreferenznummer" );

            // Returns null rather than an empty array when no header matched.
            if( vMatchList.Count <= 0 ) { return null; }
            return vMatchList.ToArray();
        }
    } // class
} // ns
