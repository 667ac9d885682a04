using System;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Base class for custom types implementing a named Securities block.
    /// </summary>
    public class SecuritiesBlock : SecuritiesSequence
    {
        private string m_sBlockName;

        /// <summary>
        /// Instantiates a new SecuritiesBlock.
        /// </summary>
        /// <param name="sBlockName">The name of the block.</param>
        /// <exception cref="ArgumentException">The block name is invalid.</exception>
        public SecuritiesBlock(string sBlockName)
        {
            if (String.IsNullOrEmpty(sBlockName))
            {
                throw new ArgumentNullException("sBlockName");
            }

            // The name must be 1 to 16 alphanumeric characters; the same rule applies in
            // SecuritiesBlocks.
            if (sBlockName.Length > 16 || !SwiftCharset.IsAlphaNumeric(sBlockName))
            {
                throw new ArgumentException(sBlockName, "sBlockName");
            }

            m_sBlockName = sBlockName;
        }

        public override string BlockName
        {
            get
            {
                return m_sBlockName;
            }
        }

        public override void WriteSequence(SwiftWriter aWriter)
        {
            // The start and end markers bracket the inherited field output and use the same name,
            // so the block is always closed with the name it opened with.
            aWriter.WriteStartOfBlock(m_sBlockName);

            base.WriteSequence(aWriter);

            aWriter.WriteEndOfBlock(m_sBlockName);
        }

        public override string ToString()
        {
            return m_sBlockName;
        }
    }
}
