using System.Text;

namespace Galvira.Swift {
    // structured field, or SWIFT "list"
    internal sealed class SwiftStructuredFieldBuilder {

        private SwiftStructuredFieldBuilder(StringBuilder sb, char cSeparator, bool fStartsWithIndex) {
            m_sb = sb ?? new StringBuilder();
            m_cSeparator = cSeparator;
            m_fStartsWithIndex = fStartsWithIndex;
            m_nCurrent = 0;
            m_nWritten = 0;
        }

        #region Fluent API

        internal SwiftStructuredFieldBuilder Append(string sItem) {
            ++m_nCurrent;
            if(!string.IsNullOrEmpty(sItem)) {
                ++m_nWritten;
                // Pads skipped positions after the first written item; nothing is emitted for
                // leading empties here, but the first real item then gets a separator, e.g.
                // Append(null), Append("A") gives ",A" style output.
                while(m_nWritten != m_nCurrent) {
                    if(m_nWritten != 1) {
                        m_sb.Append(m_cSeparator);
                    }
                    if(m_fStartsWithIndex) {
                        m_sb.Append(m_nWritten);
                    }
                    ++m_nWritten;
                }
                // Position 1 never gets a leading separator; trailing empty items produce nothing.
                if(m_nCurrent != 1) {
                    m_sb.Append(m_cSeparator);
                }
                if(m_fStartsWithIndex) {
                    // Line appenders prefix each line with its index, e.g. "1key\n2..." is
                    // produced as the positional text.
                    m_sb.Append(m_nCurrent);
                }
                m_sb.Append(sItem);
                m_nWritten = m_nCurrent;
            }
            return this;
        }

        #endregion

        /// <summary>
        /// Returns aBuilder's content as a string.
        /// </summary>
        /// <returns>
        /// The string.
        /// </returns>
        public override string ToString() {
            return m_sb.ToString();
        }

        /// <summary>
        /// Creates a builder that generates a structured field.
        /// </summary>
        /// <param name="cSeparator">The separator character.</param>
        /// <param name="sb">The string builder that receives the content. If null, a purpose-built
        /// string builder is used internally.</param>
        /// <returns>
        /// The builder.
        /// </returns>
        internal static SwiftStructuredFieldBuilder CreateFieldAppender(char cSeparator, StringBuilder sb = null) {
            return new SwiftStructuredFieldBuilder(sb, cSeparator, false);
        }

        /// <summary>
        /// Create a builder that generates a multi-line structured field,
        /// e.g. MT542 7240 description, or MT940/942 :86: field.
        /// </summary>
        /// <param name="sb">The string builder that receives the content. If null, a purpose-built
        /// string builder is used internally.</param>
        /// <returns>
        /// The builder.
        /// </returns>
        internal static SwiftStructuredFieldBuilder CreateLineAppender(StringBuilder sb = null) {
            return new SwiftStructuredFieldBuilder(sb, '\n', true);
        }

        private StringBuilder m_sb;
        private char m_cSeparator;
        private bool m_fStartsWithIndex;
        private int m_nCurrent;
        private int m_nWritten;

    } // SwiftStructuredFieldBuilder class
} // Galvira.Swift namespace

namespace Galvira.Swift {

    // structured field builder extensions
    internal static class SwiftStructuredFieldBuilderExtensions {

        internal static SwiftStructuredFieldBuilder Append(this SwiftStructuredFieldBuilder aBuilder,
                params string[] vsItems) {
            // Each item takes one position, including null or empty ones.
            foreach(var sItem in vsItems) {
                aBuilder.Append(sItem);
            }
            return aBuilder;
        }

    } // SwiftStructuredFieldBuilderExtensions class
} // Galvira.Swift namespace
