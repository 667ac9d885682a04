using System;
using System.Collections.Generic;
using System.IO;

namespace Galvira.EBICS
{
    public class EbicsProtocolEntries : System.Collections.ObjectModel.Collection<EbicsProtocolEntry>
    {
        /// <summary>
        /// Select protocol entries by Order ID.
        /// </summary>
        /// <param name="sOrderID">
        /// EBICS transaction ID (EBICS 2.4 Parameter OrderID)
        /// </param>
        public EbicsProtocolEntry[] Select(string sOrderID)
        {
            if (sOrderID == null)
            {
                throw new ArgumentNullException("sOrderID");
            }
            List <EbicsProtocolEntry> aEntries = new List<EbicsProtocolEntry>();
            foreach (EbicsProtocolEntry aEntry in this)
            {
                // Order IDs are compared exactly and case-sensitively.
                if (aEntry.OrderID == sOrderID)
                {
                    aEntries.Add(aEntry);
                }
            }
            // Returns an empty array, not null, when nothing matches.
            return aEntries.ToArray();
        }

        /// <summary>
        /// Reads a set of protocol entries from specified text reader.
        /// </summary>
        public void Read(TextReader aTextReader)
        {
            if (aTextReader == null)
            {
                throw new ArgumentNullException();
            }
            // The parser adds entries to this collection; existing entries are kept.
            EbicsProtocolTextParser aParser = new EbicsProtocolTextParser(this);
            aParser.Parse(aTextReader);
        }

        /// <summary>
        /// Writes a set of protocol entries to the specified text writer.
        /// </summary>
        public void Write(TextWriter aTextWriter)
        {
            if (aTextWriter == null)
            {
                throw new ArgumentNullException();
            }
            foreach (EbicsProtocolEntry aEntry in this)
            {
                // Each entry's text is written as it is, with no separator added.
                aTextWriter.Write(aEntry.Text);
            }
        }

    }
}
