using System;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// A container for Securities amount fields.
    /// </summary>
    public class SecuritiesAmountBlocks : SecuritiesBlocks<SecuritiesAmountBlock>
    {
        /// <summary>
        /// Instantiates a new SecuritiesAmountBlocks.
        /// </summary>
        public SecuritiesAmountBlocks()
            : base("AMT")
        {
        }

        /// <summary>
        /// Adds a new securities amount block with the specified securities amount field. 
        /// </summary>
        /// <param name="aAmount">The securities amount field. Must not be null.</param>
        /// <exception cref="ArgumentNullException"><paramref name="aAmount"/> is null.</exception>
        /// <exception cref="ArgumentException">The <see cref="SecuritiesGenericField.Qualifier"/> is not set.</exception>
        /// <exception cref="InvalidOperationException">An amount field with the same qualifier already exists in this SecuritiesAmountBlocks.</exception>
        public SecuritiesAmountBlock AddAmount(SecuritiesAmountField aAmount)
        {
            if (aAmount == null)
            {
                throw new ArgumentNullException("aAmount");
            }

            if (String.IsNullOrEmpty(aAmount.Qualifier))
            {
                throw new ArgumentException();
            }


            // Qualifiers are unique within this container, so FindAmount can return the first
            // match.
            if (this.FindAmount(aAmount.Qualifier) != null)
            {
                throw new InvalidOperationException();
            }

            // Only the qualifier, currency and value are copied into a fresh block; the caller's
            // field instance is not stored, so later changes to it do not reach the block.
            SecuritiesAmountBlock aSecuritiesAmountBlock = new SecuritiesAmountBlock();
            aSecuritiesAmountBlock.Amount.Qualifier = aAmount.Qualifier;
            aSecuritiesAmountBlock.Amount.CurrencyCode = aAmount.CurrencyCode;
            aSecuritiesAmountBlock.Amount.Value = aAmount.Value;

            this.Add(aSecuritiesAmountBlock);
            return aSecuritiesAmountBlock;
        }

        /// <summary>
        /// Locates a securities amount field on this SecuritiesAmountBlocks.
        /// </summary>
        /// <param name="sQualifier">The amount field qualifier.</param>
        /// <returns>The amount field, or null.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sQualifier"/> is null.</exception>
        public SecuritiesAmountField FindAmount(string sQualifier)
        {
            // An empty qualifier is also rejected, with ArgumentNullException rather than
            // ArgumentException.
            if (String.IsNullOrEmpty(sQualifier))
            {
                throw new ArgumentNullException("sQualifier");
            }

            // A linear scan over the blocks, returning the first block whose qualifier matches
            // exactly (case-sensitive).
            foreach (SecuritiesAmountBlock aBlock in this)
            {
                if (aBlock.Amount.Qualifier == sQualifier)
                {
                    return aBlock.Amount;
                }
            }

            return null;
        }
    }
}
