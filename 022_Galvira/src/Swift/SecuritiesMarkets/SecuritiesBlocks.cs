using System;
using System.Collections.ObjectModel;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// A repetitive container for a particular type of allowed Securities block which it contains.
    /// </summary>
    /// <typeparam name="TSecuritiesBlock">The type of the contained Securities block.</typeparam>
    public abstract class SecuritiesBlocks<TSecuritiesBlock> : Collection<TSecuritiesBlock>, ISecuritiesRepetitiveSequence, ISecuritiesSequence
        where TSecuritiesBlock : SecuritiesBlock, new()
    {
        private string m_sBlockName;

        /// <summary>
        /// Instantiates a new SecuritiesBlocks.
        /// </summary>
        /// <param name="sBlockName">The name of the repetitive block.</param>
        /// <exception cref="ArgumentException">The block name is invalid.</exception>
        public SecuritiesBlocks(string sBlockName)
        {
            if (String.IsNullOrEmpty(sBlockName))
            {
                throw new ArgumentNullException("sBlockName");
            }

            if (sBlockName.Length > 16 || !SwiftCharset.IsAlphaNumeric(sBlockName))
            {
                throw new ArgumentException(sBlockName, "sBlockName");
            }

            m_sBlockName = sBlockName;
        }


        /// <summary>
        /// Gets the permitted block name of this SecuritiesBlocks instance.
        /// </summary>
        public string BlockName
        {
            get
            {
                return m_sBlockName;
            }
        }

        /// <summary>
        /// Indicates if the repetitive block is entirely empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return this.Count == 0;
            }
        }

        /// <summary>
        /// Indicates if the repetitive block is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // A block that is present but empty makes the whole collection invalid, even
                // though an empty collection counts as valid.
                foreach (SecuritiesBlock aBlock in this)
                {
                    if (aBlock.IsEmpty || !aBlock.IsValid)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public void WriteSequence(SwiftWriter aWriter)
        {
            foreach (SecuritiesBlock aBlock in this)
            {
                aBlock.WriteSequence(aWriter);
            }
        }

        /// <summary>
        /// Adds a new instance of a repetitive **BlockName** to this instance of SecuritiesBlocks.
        /// </summary>
        /// <returns>The newly added block.</returns>
        public virtual SecuritiesBlock AddBlock()
        {
            // The new() constraint lets a block be created with no arguments; its name comes from
            // the derived type's own constructor.
            TSecuritiesBlock aSecuritiesBlock = new TSecuritiesBlock();
            this.Add(aSecuritiesBlock);
            return aSecuritiesBlock;
        }

        // ISecuritiesSequence

        /// <summary>
        /// There is no possible valid implementation.
        /// </summary>
        ISecuritiesSequence ISecuritiesSequence.StartBlock(string sBlockName)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// There is no possible valid implementation.
        /// </summary>
        void ISecuritiesSequence.ProcessField(SwiftField aField)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// There is no possible valid implementation.
        /// </summary>
        void ISecuritiesSequence.FinishBlock()
        {
            throw new InvalidOperationException();
        }
    }
}
