/*
 * Emits each client reference that the data miner finds in a line as a match with the highest
 * possible confidence, so it sorts ahead of every match with different text. Document processing
 * produces nothing.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace Galvira.VisionML.Banking
{
    class AlgorithmCreditorReference: TextRecogAlgorithm
    {
        protected override TextRecogMatch[] OnProcessDocument( TextRecogDocument aDocument )
        {
            return null;
        }
        
        // ---
        
        protected override TextRecogMatch[] OnProcessLine( TextRecogDocument aDocument, TextRecogLine aLine )
        {
            string sLine  = aLine.Text;
            var v = new List<TextRecogMatch>();

            foreach( string sRef in DataMine.GrabClientReferences(sLine) ?? new string[] {} )
            {
                TextRecogMatch aTextMatch = new TextRecogMatch( aLine, int.MaxValue, sRef, null );
                v.Add( aTextMatch );
            }

            return v.ToArray();
        }
    }
}
