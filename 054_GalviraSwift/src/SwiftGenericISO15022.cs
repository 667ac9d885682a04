/*
 * Pairs a message type number with a top-level field sequence that Read fills from a reader until
 * end of text or end of stream.
 */
using System;

namespace Galvira.Swift
{
    public class SwiftGenericISO15022
    {
        private SwiftFieldSequence m_aSequence = new SwiftFieldSequence();
        private int m_nMT;

        public SwiftGenericISO15022(int nMT) { m_nMT = nMT; }

        public SwiftFieldSequence Sequence { get { return (m_aSequence); } }
        public int MessageType { get { return (m_nMT); } }

        public static SwiftGenericISO15022 Read(int nMT, SwiftReader aSwiftReader)
        {
            if (aSwiftReader == null)
                throw (new ArgumentNullException());

            SwiftGenericISO15022 aSwiftGenericISO15022 = new SwiftGenericISO15022(nMT);
            // The returned bool is ignored, so empty input yields an empty sequence.
            aSwiftGenericISO15022.Sequence.Read(aSwiftReader);

            return aSwiftGenericISO15022;
        }
    }
}
