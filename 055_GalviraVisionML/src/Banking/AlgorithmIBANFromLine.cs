/*
 * Finds IBANs in each recognized line and turns each one into a match whose text is the
 * SEPA-formatted IBAN, while the value keeps the string as found. Only per-line processing
 * contributes. Every match carries confidence zero, so among themselves these matches keep the
 * order in which they were found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using Galvira.Sepa;

namespace Galvira.VisionML.Banking
{
    class AlgorithmIBANFromLine: TextRecogAlgorithm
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
            if( String.IsNullOrEmpty( sLine ) )
            {
                return null;
            }
            
            // A null result from GrabIBANs counts as no IBANs.
            foreach( string sIban in DataMine.GrabIBANs(sLine) ?? new string[] {} ) 
            {
                TextRecogMatch aTextMatch = _CreateTextMatch( aLine, sIban);
                vMatchList.Add( aTextMatch );
            }
            
            return vMatchList.ToArray();
        }

        // ---

        private TextRecogMatch _CreateTextMatch( TextRecogLine aLine, string sIban)
        {
            string sFormatedText = SepaIBAN.Format(sIban);
            
            
            return new TextRecogMatch( aLine, 0, sFormatedText, sIban );
        } // _CreateTextMatch()
        
    } // class
}
