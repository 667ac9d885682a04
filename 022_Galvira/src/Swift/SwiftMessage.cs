/*
 * Holds one SWIFT message as the block sequence that Read fills, and exposes values cut out of
 * blocks 1, 2 and 4 at fixed positions. Each getter looks its block up by its number as a string.
 * A missing or empty block yields a neutral value (NullBIC, 0 or null). LogicalTerminalID and
 * MessageType turn any failure while cutting or parsing into a SwiftException with MalformedBlock.
 */
using System;
using System.IO;

namespace Galvira.Swift
{
    /// <summary>
    /// SWIFT-Nachricht
    /// </summary>
    public class SwiftMessage
    {
        /// <summary>
        /// Blöcke
        /// </summary>
        public SwiftBlockSequence Blocks
        {
            get
            {
                return m_aBlockSequence;
            }
        }

        /// <summary>
        /// Adresse der Kommunikationseinheit.
        /// </summary>
        public Galvira.Sepa.SepaBIC LogicalTerminalID
        {
            get
            {
                Galvira.Sepa.SepaBIC sepaBIC = Galvira.Sepa.SepaBIC.NullBIC;

                var aBlock1 = m_aBlockSequence["1"];
                if (aBlock1 != null)
                {
                    string sFieldValue = aBlock1.Value;
                    if (sFieldValue != null && sFieldValue != "")
                    {
                        try
                        {
                            // The twelve characters from index 3 are parsed as a BIC address; a
                            // value shorter than 15 characters makes Substring throw, which the
                            // catch reports as MalformedBlock.
                            sepaBIC = Galvira.Sepa.SepaBIC.ParseAddress(sFieldValue.Substring(3, 12));
                        }
                        catch
                        {
                            throw new SwiftException(SwiftExceptionCode.MalformedBlock);
                        }
                    }
                }
                return sepaBIC;
            }
        }

        /// <summary>
        /// Nachrichtentyp.
        /// </summary>
        public int MessageType
        {
            get
            {
                int nMessageType = 0;

                var aBlock2 = m_aBlockSequence["2"];
                if (aBlock2 != null)
                {
                    string sFieldValue = aBlock2.Value;
                    if (sFieldValue != null && sFieldValue != "")
                    {
                        try
                        {
                            // Index 0 is skipped and the next three characters are the numeric
                            // type, so a value whose characters 1 to 3 are "942" yields 942.
                            nMessageType = int.Parse(sFieldValue.Substring(1, 3));
                        }
                        catch
                        {
                            throw new SwiftException(SwiftExceptionCode.MalformedBlock);
                        }
                    }
                }
                return nMessageType;
            }
        }

        /// <summary>
        /// Nachrichtenfelder
        /// </summary>
        public string TextBlock
        {
            get
            {
                string sTextBlock = null;

                var aBlock4 = m_aBlockSequence["4"];
                if (aBlock4 != null)
                {
                    sTextBlock = aBlock4.Value;

                    // An empty text block is reported as null, the same as a missing block.
                    if (sTextBlock == "")
                    {
                        sTextBlock = null;
                    }
                }

                return sTextBlock;
            }
        }

        /// <summary>
        /// Clears the earlier blocks first so none of a previous message remain, then returns
        /// whatever SwiftBlockSequence.Read returns; a negative nMaxBytes is rejected before
        /// anything is cleared.
        /// </summary>
        public int Read(System.IO.Stream aInputStream, int nMaxBytes)
        {
            if (aInputStream == null)
            {
                throw new ArgumentNullException();
            }
            if (nMaxBytes < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            m_aBlockSequence.Clear();
            return m_aBlockSequence.Read(aInputStream, nMaxBytes);
        }

        private SwiftBlockSequence m_aBlockSequence = new SwiftBlockSequence();
    }
}
