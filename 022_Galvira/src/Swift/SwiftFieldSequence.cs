/*
 * Groups fields read from a SwiftReader into a tree of named blocks. A sequence is itself a
 * SwiftField of type Sequence whose Content holds the block name, and Read collects fields until
 * the block's closing marker, building a nested SwiftFieldSequence for each block started inside
 * it. A sequence with no name reads until end of text or end of stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.Swift
{
    public class SwiftFieldSequence : SwiftField, IEnumerable
    {
        private List<SwiftField> m_vSequence = new List<SwiftField>();

        public SwiftFieldSequence()
            : base(SwiftFieldType.Sequence)
        {
        }

        public SwiftFieldSequence(string sBlockName) : base(SwiftFieldType.Sequence)
        {
            if (sBlockName == null)
                throw new ArgumentNullException();

            this.Content = sBlockName;
        }

        public SwiftFieldSequence(SwiftField aField) : base(SwiftFieldType.Sequence)
        {
            if (aField == null)
                throw new ArgumentNullException();
            if (aField.FieldType != SwiftFieldType.StartOfBlock)
                throw new ArgumentException();

            this.Content = aField.Content;
            this.Line = aField.Line;
        }

        /// <summary>
        /// The part of Content before the first slash; null for an unnamed sequence, whose Content
        /// is null.
        /// </summary>
        public string BlockName
        {
            get
            {
                return this.Subfield(0);
            }
        }

        /// <summary>
        /// An index past the end yields null instead of throwing.
        /// </summary>
        public SwiftField this[int nIndex]
        {
            get
            {
                if (nIndex < 0)
                    throw new ArgumentOutOfRangeException();

                if (nIndex >= m_vSequence.Count)
                    return null;

                return m_vSequence[nIndex];
            }
        }

        public int Count
        {
            get
            {
                return m_vSequence.Count;
            }
        }

        public void Clear()
        {
            m_vSequence.Clear();
        }

        public void Add(SwiftField aField)
        {
            if (aField == null)
                throw new ArgumentNullException();

            m_vSequence.Add(aField);
        }

        /// <summary>
        /// Clears earlier children first. A named sequence ends at an EndOfBlock whose first
        /// subfield matches its name, and throws on another name, on EndOfText or at end of stream;
        /// an unnamed one ends at EndOfText or end of stream. Returns whether any field, terminator
        /// included, was read.
        /// </summary>
        public bool Read(SwiftReader aSwiftReader)
        {
            m_vSequence.Clear();

            bool fHaveBlocks = false;

            do
            {
                SwiftField aField = aSwiftReader.ReadField();
                if (aField == null)
                {
                    if (this.BlockName != null)
                        throw new SwiftException(SwiftExceptionCode.UnexpectedEndOfStream);

                    break;
                }

                fHaveBlocks = true;

                if (aField.FieldType == SwiftFieldType.StartOfBlock)
                {
                    SwiftFieldSequence aSequence = new SwiftFieldSequence(aField);
                    // The nested call consumes fields through its own EndOfBlock, so this loop
                    // resumes after the inner block.
                    aSequence.Read(aSwiftReader);
                    m_vSequence.Add(aSequence);
                }
                else if (aField.FieldType == SwiftFieldType.EndOfBlock)
                {
                    if (this.BlockName != aField.Subfield(0))
                        throw new SwiftException(SwiftExceptionCode.UnexpectedField, aField);

                    break;
                }
                else if (aField.FieldType == SwiftFieldType.EndOfText)
                {
                    if (this.BlockName != null)
                        throw new SwiftException(SwiftExceptionCode.UnexpectedField);

                    break;
                }
                else
                {
                    m_vSequence.Add(aField);
                }
            }
            while (true);

            return fHaveBlocks;
        }

        /// <summary>
        /// Hands the whole sequence to the writer as a single field.
        /// </summary>
        public void Write(SwiftWriter aSwiftWriter)
        {
            aSwiftWriter.WriteField(this);
        }

        public IEnumerator GetEnumerator()
        {
            return m_vSequence.GetEnumerator();
        }
    }
}
