using System;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// A base class for custom types representing a Securities message field.
    /// </summary>
    public abstract class SecuritiesField : ISecuritiesSequence
    {
        /// <summary>
        /// A field has no block name.
        /// </summary>
        public string BlockName
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Empty and valid are separate states: writers skip empty optional fields, and an empty
        /// mandatory field fails on generation.
        /// </summary>
        public abstract bool IsEmpty
        {
            get;
        }

        public abstract bool IsValid
        {
            get;
        }

        public abstract void Clear();

        public abstract SwiftField GenerateField();

        public abstract void ProcessField(SwiftField aField);

        public abstract bool MatchField(SwiftField aField);

        public void WriteSequence(SwiftWriter aWriter)
        {
            // GenerateField throws for an invalid or incomplete field, so writing one fails rather
            // than emitting partial content.
            aWriter.WriteField(this.GenerateField());
        }

        /// <summary>
        /// SecuritiesField implements ISecuritiesSequence.StartBlock to throw an InvalidOperationException.
        /// </summary>
        /// <param name="sBlockName">The block name.</param>
        /// <returns>Never returns.</returns>
        ISecuritiesSequence ISecuritiesSequence.StartBlock(string sBlockName)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// SecuritiesField implements ISecuritiesSequence.FinishBlock to throw an InvalidOperationException.
        /// </summary>
        void ISecuritiesSequence.FinishBlock()
        {
            throw new InvalidOperationException();
        }
    }
}
