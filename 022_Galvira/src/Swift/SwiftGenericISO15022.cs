/*
 * Pairs a message type number with a top-level unnamed field sequence. Read fills that sequence
 * from the reader until end of text or end of stream; the number is stored unchecked, and empty
 * input yields a message with no fields.
 */
using System;

namespace Galvira.Swift
{
    public class SwiftGenericISO15022
    {
        int m_nMT;
        SwiftFieldSequence m_aSequence = new SwiftFieldSequence();

        public SwiftGenericISO15022(int nMT)
        {
            m_nMT = nMT;
        }

        public SwiftFieldSequence Sequence
        {
            get
            {
                return m_aSequence;
            }
        }

        public int MessageType
        {
            get
            {
                return m_nMT;
            }
        }

        public static SwiftGenericISO15022 Read(int nMT, SwiftReader aSwiftReader)
        {
            if (aSwiftReader == null)
                throw new ArgumentNullException();

            SwiftGenericISO15022 aMessage = new SwiftGenericISO15022(nMT);

            aMessage.Sequence.Read(aSwiftReader);

            return aMessage;
        }
    }
}
