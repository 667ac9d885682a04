/*
 * Models a block of SWIFT fields as a tree. Read pulls fields from a SwiftReader into an ordered
 * list, and each StartOfBlock field starts a nested sequence that reads itself until its matching
 * EndOfBlock. A sequence without a block name is the top level and also stops at EndOfText or at
 * the end of the stream. Write hands the whole sequence to the writer as one field.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.Swift
{
    /// <summary>
    /// Contains a sequence of fields delimited by a SwiftFieldType.StartOfBlock
    /// section field and a closing SwiftFieldType.EndOfBlock section field. For 
    /// the top level sequence of a message a SwiftFieldType.EndOfText section field 
    /// also closes the block.
    /// </summary>
    public class SwiftFieldSequence : SwiftField, IEnumerable
    {
        /// <summary>
        /// Children in the order read or added; nested blocks appear as SwiftFieldSequence entries.
        /// </summary>
        private System.Collections.Generic.List<SwiftField> m_vSequence = new System.Collections.Generic.List<SwiftField>();

        /// <summary>
        /// Leaves Content null, so BlockName is null and the sequence acts as the top level.
        /// </summary>
        public SwiftFieldSequence() : base(SwiftFieldType.Sequence) { }

        public SwiftFieldSequence(string sBlockName) : base(SwiftFieldType.Sequence)
        { 
            if (sBlockName == null)
                throw (new ArgumentNullException());

            this.Content = sBlockName; 
        }

        public SwiftFieldSequence(SwiftField aField) : base(SwiftFieldType.Sequence)
        { 
            if (aField == null)
                throw (new ArgumentNullException());

            if (aField.FieldType != SwiftFieldType.StartOfBlock)
                throw (new ArgumentException());

            // The opening field's content becomes the block name, and its line is kept for error
            // messages.
            this.Content = aField.Content;
            this.Line = aField.Line;
        }

        /// <summary>
        /// The text before the first slash of Content, e.g. "A/B" gives "A"; null when Content is
        /// null.
        /// </summary>
        public string BlockName { get { return(this.Subfield(0)); } }

        public SwiftField this[int nIndex] 
        { 
            get 
            {
                if (nIndex < 0)  
                    throw (new ArgumentOutOfRangeException());

                // Past the end the indexer returns null rather than throwing.
                if (nIndex < m_vSequence.Count)
                    return ((SwiftField)m_vSequence[nIndex]);

                return (null); 
            } 
        }

        public int Count { get { return(m_vSequence.Count); } }

        public void Clear() { m_vSequence.Clear(); }

        public void Add(SwiftField aField)
        {
            if (aField == null)
                throw (new ArgumentNullException());

            m_vSequence.Add(aField);
        }

        /// <summary>
        /// Clears earlier children first; the result is true once any field, including the
        /// terminator, was read.
        /// </summary>
        public bool Read(SwiftReader aSwiftReader)
        {
            m_vSequence.Clear();
            bool fFound = false;

            while (true)
            {
                SwiftField aField = aSwiftReader.ReadField();
                if (aField == null)
                {
                    if (this.BlockName == null)
                        break;

                    throw (new SwiftException(SwiftExceptionCode.UnexpectedEndOfStream));
                }

                fFound = true;
                if (aField.FieldType == SwiftFieldType.StartOfBlock)
                {
                    SwiftFieldSequence aSequence = new SwiftFieldSequence(aField);
                    // The nested read consumes everything up to its own closing field before this
                    // loop resumes.
                    aSequence.Read(aSwiftReader);

                    m_vSequence.Add(aSequence);
                }
                else
                {
                    if (aField.FieldType == SwiftFieldType.EndOfBlock) // Closing bracket
                    {
                        // A closing field must name this block; any other EndOfBlock is an error.
                        if (this.BlockName == aField.Subfield(0))
                            break;

                        throw (new SwiftException(SwiftExceptionCode.UnexpectedField, aField));
                    }
                    else if (aField.FieldType == SwiftFieldType.EndOfText)
                    {
                        if (this.BlockName == null)
                            break;

                        throw (new SwiftException(SwiftExceptionCode.UnexpectedField));
                    }

                    m_vSequence.Add(aField);
                }
            }

            return fFound;
        }

        public void Write(SwiftWriter aSwiftWriter)
        {
            aSwiftWriter.WriteField(this);
        }

        public IEnumerator GetEnumerator() { return(m_vSequence.GetEnumerator()); }
    }
}
