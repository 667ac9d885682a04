using System.Collections.Generic;
using System.Diagnostics;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Pairs a child sequence with its kind and whether it is mandatory, so the parent can dispatch
    /// parsing, validation and writing by entry.
    /// </summary>
    internal class SecuritiesSequenceSubsequence
    {
        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public SecuritiesSequenceType SequenceType { get; }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public ISecuritiesSequence Subsequence { get; }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public bool IsMandatory { get; }

        // -------------------------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the SecuritiesSequenceSubsequence class.
        /// </summary>
        /// <param name="nSequenceType">Documented in the base class.</param>
        /// <param name="aSubsequence">Documented in the base class.</param>
        /// <param name="fIsMandatory">Documented in the base class.</param>
        public SecuritiesSequenceSubsequence(SecuritiesSequenceType nSequenceType, ISecuritiesSequence aSubsequence, bool fIsMandatory)
        {
            SequenceType = nSequenceType;
            Subsequence = aSubsequence;
            IsMandatory = fIsMandatory;
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public override string ToString()
        {
            return SequenceType.ToString() + " " + Subsequence.ToString();
        }
    }

    /// <summary>
    /// Base implementation of a Securities Sequence.
    /// </summary>
    public abstract class SecuritiesSequence : ISecuritiesSequence
    {
        protected SecuritiesSequence()
        {
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public abstract string BlockName { get; }

        /// <summary>
        /// Adds a Field to the subsequences of this Sequence.
        /// </summary>
        /// <param name="aField">Documented in the base class.</param>
        /// <param name="fIsMandatory">Documented in the base class.</param>
        protected void AddField(SecuritiesField aField, bool fIsMandatory)
        {
            m_vSubsequences.Add(new SecuritiesSequenceSubsequence(SecuritiesSequenceType.Field, aField, fIsMandatory));
        }

        /// <summary>
        /// Adds a Block to the subsequences of this Sequence.
        /// </summary>
        /// <param name="aSequence">Documented in the base class.</param>
        /// <param name="fIsMandatory">Documented in the base class.</param>
        protected void AddBlock(ISecuritiesSequence aSequence, bool fIsMandatory)
        {
            m_vSubsequences.Add(new SecuritiesSequenceSubsequence(SecuritiesSequenceType.Block, aSequence, fIsMandatory));
        }

        /// <summary>
        /// Adds a Repetitive Block to the subsequences of this Sequence.
        /// </summary>
        /// <param name="aSequence">Documented in the base class.</param>
        /// <param name="fIsMandatory">Documented in the base class.</param>
        protected void AddRepetitiveBlock(ISecuritiesRepetitiveSequence aSequence, bool fIsMandatory)
        {
            m_vSubsequences.Add(new SecuritiesSequenceSubsequence(SecuritiesSequenceType.RepetitiveBlock, aSequence, fIsMandatory));
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public virtual bool IsEmpty
        {
            get
            {
                foreach (var aSubsequence in m_vSubsequences)
                {
                    // The sequence counts as empty only when every registered child is empty.
                    if (!aSubsequence.Subsequence.IsEmpty)
                        return false;
                }

                return true;
            }
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public virtual bool IsValid
        {
            get
            {
                foreach (var aSubsequence in m_vSubsequences)
                {
                    // A mandatory child fails when it is empty or invalid. An optional child fails
                    // only when it has content that is invalid.
                    if (aSubsequence.IsMandatory) 
                    {
                        if (aSubsequence.Subsequence.IsEmpty || !aSubsequence.Subsequence.IsValid) 
                        {
                            return false;
                        }
                    }
                    else 
                    {
                        if (!aSubsequence.Subsequence.IsEmpty && !aSubsequence.Subsequence.IsValid) 
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public virtual void Clear()
        {
            foreach (var aSubsequence in m_vSubsequences)
                aSubsequence.Subsequence.Clear();
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public virtual void WriteSequence(SwiftWriter aWriter)
        {
            // Children are written in registration order, so the order of the Add calls in
            // constructors sets the output field order.
            foreach (var aSubsequence in m_vSubsequences)
                aWriter.WriteSequence(aSubsequence.Subsequence, aSubsequence.IsMandatory);
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public virtual ISecuritiesSequence StartBlock(string sBlockName)
        {
            foreach (var aSubsequence in m_vSubsequences)
            {
                switch (aSubsequence.SequenceType)
                {
                    // On duplicate block names the first registered entry wins.
                    case SecuritiesSequenceType.Block:
                        if (sBlockName == aSubsequence.Subsequence.BlockName)
                            return aSubsequence.Subsequence;
                        break;

                    case SecuritiesSequenceType.RepetitiveBlock:
                        if (sBlockName == aSubsequence.Subsequence.BlockName)
                            return ((ISecuritiesRepetitiveSequence) aSubsequence.Subsequence).AddBlock();
                        break;
                }
            }

            Trace.WriteLine("Securities: Ignoring nested Block " + sBlockName + ".");

            // Unknown blocks are parsed into a detached block that is never stored, so their
            // content is consumed and discarded.
            return new SecuritiesBlock(sBlockName);
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public virtual void ProcessField(SwiftField aField)
        {
            foreach (var aSubsequence in m_vSubsequences)
            {
                // The first field whose MatchField accepts the tag takes it. A field with a shared
                // tag must either be registered in the right order or be handled by an override.
                if (aSubsequence.Subsequence is SecuritiesField aFieldSubsequence
                 && aFieldSubsequence.MatchField(aField))
                {
                    aFieldSubsequence.ProcessField(aField);

                    return;
                }
            }

            Trace.WriteLine($"Securities: Ignoring Field {aField}.");
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public virtual void FinishBlock()
        {
        }


        #region Private Objects

        // ========================== PRIVATE ==========================

        private List<SecuritiesSequenceSubsequence> m_vSubsequences = new List<SecuritiesSequenceSubsequence>();

        #endregion Private Objects
    }
}
