using System;
using System.Diagnostics;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Represents a Structured Narrative String Field
    /// (Tags 70C and 70E) in a Securities Message.
    /// </summary>
    public abstract class SecuritiesStructuredNarrativeField : SecuritiesGenericField
    {
        /// <summary>
        /// Initializes a new instance of the SecuritiesStructuredNarrativeField class.
        /// </summary>
        /// <param name="sTag">The Tag of the field.</param>
        /// <param name="sQualifier">The Qualifier of the field.</param>
        public SecuritiesStructuredNarrativeField(string sTag, string sQualifier) : base(sTag, sQualifier)
        {
        }

        /// <summary>
        /// Returns or sets the Narrative as a simplified string of text lines.
        /// </summary>
        public SwiftTextLines Narrative
        {
            get
            {
                return m_vTextLines;
            }
            set
            {
                m_vTextLines = value;
            }
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public sealed override bool IsEmpty
        {
            get
            {
                // When no text lines are set, emptiness comes from the structured subfields.
                if (m_vTextLines == null)
                    return OnAreSubFieldsEmpty();

                return m_vTextLines.IsEmpty();
            }
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        protected override string OnValidate()
        {
            if (m_vTextLines == null)
            {
                if (!OnAreSubFieldsValid())
                    return "Invalid SubFields.";
            }
            else
            {
                // Free text wins over subfields. Lines are capped at 35 characters, 70C allows 4
                // lines, 70E allows 10, and any other tag fails validation.
                if (m_vTextLines.MaxChars > 35) return "Line longer than 35 characters.";

                switch (Tag)
                {
                    case "70C": if (m_vTextLines.Count > 4)  return "More that 4 lines.";  break;
                    case "70E": if (m_vTextLines.Count > 10) return "More that 10 lines."; break;
                    default: return "Unsupported Tag.";
                };
            }

            return null;
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        protected sealed override void OnClear()
        {
            m_vTextLines = null;
            OnClearSubFields();
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        protected sealed override string OnGenerateFieldContent(string sTag, string sQualifier)
        {
            // Stored text lines take priority over subfields when generating content.
            if (m_vTextLines != null)
                return m_vTextLines.Join("\n");

            var aBuilder = new SecuritiesNarrativeSubFieldBuilder();
            OnGenerateSubFields(aBuilder);
            return aBuilder.ToString();
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        protected sealed override void OnParseFieldContent(SwiftField aField)
        {
            // The raw lines are kept before subfield parsing, so the field still round-trips its
            // text when parsing throws and the subfields are cleared.
            m_vTextLines = new SwiftTextLines(aField.Content, true);

            try
            {
                string[] vsLines = aField.SplitLines();

                if ((vsLines != null) && (vsLines.Length > 0))
                    _ParseLines(vsLines);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Failed to parse structured content [{aField}]");
                Trace.WriteLine(e.ToString());
                OnClearSubFields();
            }
        }

        private void _ParseLines(string[] vsLines)
        {
            int[] vcPerLine = OnGetSubFieldCountPerLine();
            // Numbering starts at 2 after the first increment, so subfield numbers begin at 2. For
            // counts {1,2}: line 0 gives subfield 2, line 1 gives 4 and 5, since the pre-increment
            // shifts every line after the first.
            int   nSubFieldNo = 1;
            // Lines beyond the per-line counts are ignored.
            int   len = Math.Min(vsLines.Length, vcPerLine.Length);

            for (int i = 0; i < len; i++)
            {
                string sLine = vsLines[i];
                nSubFieldNo++;
                int nSubFieldsPerLine = vcPerLine[i];

                if (nSubFieldsPerLine == 1)
                {
                    _ParseSubField(nSubFieldNo, sLine);
                }
                else
                {
                    // multiple subfields per line, separated by a '+'
                    string[] vsSubFields = sLine.Split('+');
                    // Extra '+' parts past the expected count are dropped. Fewer parts leave the
                    // remaining subfields unset.
                    int      sublen = Math.Min(nSubFieldsPerLine, vsSubFields.Length);

                    for (int j = 0; j < sublen; j++)
                    {
                        _ParseSubField(nSubFieldNo + j, vsSubFields[j]);
                    }
                }

                nSubFieldNo += nSubFieldsPerLine;
            }
        }

        private void _ParseSubField(int nSubFieldNo, string sSubFieldValue)
        {
            sSubFieldValue = sSubFieldValue?.Trim();

            // Blank or whitespace-only subfields are skipped and never passed to OnParseSubField.
            if (!string.IsNullOrEmpty(sSubFieldValue))
            {
                OnParseSubField(nSubFieldNo, sSubFieldValue);
            }
        }

        /// <summary>
        /// True if all subfields are empty.
        /// </summary>
        protected abstract bool OnAreSubFieldsEmpty();

        /// <summary>
        /// True if all subfields are valid.
        /// </summary>
        protected abstract bool OnAreSubFieldsValid();

        /// <summary>
        /// Clears all subfields.
        /// </summary>
        protected abstract void OnClearSubFields();

        /// <summary>
        /// Generates all subfields.
        /// </summary>
        protected abstract void OnGenerateSubFields(SecuritiesNarrativeSubFieldBuilder aBuilder);

        /// <summary>
        /// Returns the subfield count per line.
        /// </summary>
        protected abstract int[] OnGetSubFieldCountPerLine();

        /// <summary>
        /// Parses a subfield.
        /// </summary>
        /// <param name="nSubFieldNo">The subfield number.</param>
        /// <param name="sValue">The string value of the subfield.</param>
        protected abstract void OnParseSubField(int nSubFieldNo, string sValue);


        #region Private objects

        // =========================== PRIVATE ===========================

        private SwiftTextLines m_vTextLines;

        #endregion Private objects
    }
}
