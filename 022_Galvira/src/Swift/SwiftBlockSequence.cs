using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Galvira.Swift
{
    /// <summary>
    /// Ordered list of message blocks; the tag indexer returns the first block with a matching tag,
    /// so later duplicates are reachable only by enumeration.
    /// </summary>
    public class SwiftBlockSequence : IEnumerable
    {
        List<SwiftBlock> m_vBlocks = new List<SwiftBlock>();

        public void Clear()
        {
            m_vBlocks.Clear();
        }

        public int Add(SwiftBlock aBlock)
        {
            if (aBlock == null)
                throw new ArgumentNullException();

            return ((IList)m_vBlocks).Add(aBlock);
        }

        public SwiftBlock this[string sTag]
        {
            get
            {
                if (sTag == null)
                    throw new ArgumentNullException();

                foreach (SwiftBlock aBlock in m_vBlocks)
                {
                    if (aBlock.Tag == sTag)
                        return aBlock;
                }

                return null;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return m_vBlocks.GetEnumerator();
        }

        /// <summary>
        /// Reads blocks until nMaxBytes are consumed or a block reads nothing; returns bytes
        /// consumed. Each block is given the remaining count, so the total stays within the limit.
        /// </summary>
        public int Read(Stream aInputStream, int nMaxBytes)
        {
            if (aInputStream == null)
                throw new ArgumentNullException();

            if (nMaxBytes < 0)
                throw new ArgumentOutOfRangeException();

            int nBytesLeft = nMaxBytes;

            while (nBytesLeft > 0)
            {
                SwiftBlock aBlock = new SwiftBlock();
                int nBytesRead = aBlock.Read(aInputStream, nBytesLeft);
                if (nBytesRead == 0)
                    break;

                // Whitespace alone after the last block reads as an empty tag and value.
                if (aBlock.Tag.Length > 0 || aBlock.Value.Length > 0)
                    m_vBlocks.Add(aBlock);

                // Each block is limited to the remaining budget; the loop ends when it is used up.
                nBytesLeft -= nBytesRead;
            }

            return nMaxBytes - nBytesLeft;
        }
    }
}
