using System.Text;

namespace Galvira.Swift
{
    /// <summary>
    /// A simple class to support convenient generation of strings for SWIFT fields. 
    /// All items added are added in sequence with an internal counter keeping track
    /// of number of items and separators between them.
    /// </summary>
    internal sealed class SwiftStructuredFieldBuilder
    {
        private StringBuilder m_sb;

        private char m_cSeparator;
        private bool m_fStartsWithIndex;

        private int m_nCurrent;
        private int m_nWritten;

        private SwiftStructuredFieldBuilder(StringBuilder sb, char cSeparator, bool fStartsWithIndex)
        {
            // Passing an existing builder makes the output append to whatever text it already
            // holds.
            m_sb = sb ?? new StringBuilder();
            m_cSeparator = cSeparator;
            m_fStartsWithIndex = fStartsWithIndex;
            m_nCurrent = 0;
            m_nWritten = 0;
        }

        /// <summary>
        /// Adds the specified value string of any length to the output in correct order.
        /// </summary>
        /// <param name="sItem">The string to be added as the next item in the sequence.</param>
        /// <returns>The instance of the field appender so the call can be chained.</returns>
        internal SwiftStructuredFieldBuilder Append(string sItem)
        {
            // Every item is counted, even an empty one. Empty items write nothing until a later
            // non-empty item adds their separators, so trailing empty items add nothing. Example:
            // "A", null, "C" with '/' gives "A//C". A line appender with "x", null, "y" gives
            // "1x\n2\n3y".
            m_nCurrent++;

            if (!string.IsNullOrEmpty(sItem))
            {
                m_nWritten++;

                while (m_nWritten != m_nCurrent)
                {
                    // Add missing separators for empty items
                    if (m_nWritten != 1)
                        m_sb.Append(m_cSeparator);

                    // Line appenders also write the number of each skipped line.
                    if (m_fStartsWithIndex)
                        m_sb.Append(m_nWritten);

                    m_nWritten++;
                }

                if (m_nCurrent != 1)
                    m_sb.Append(m_cSeparator);

                if (m_fStartsWithIndex)
                    m_sb.Append(m_nCurrent);

                m_sb.Append(sItem);

                m_nWritten = m_nCurrent;
            }

            return this;
        }

        public override string ToString()
        {
            return m_sb.ToString();
        }

        internal static SwiftStructuredFieldBuilder CreateFieldAppender(char cSeparator, StringBuilder sb = null)
        {
            return new SwiftStructuredFieldBuilder(sb, cSeparator, false);
        }

        internal static SwiftStructuredFieldBuilder CreateLineAppender(StringBuilder sb = null)
        {
            return new SwiftStructuredFieldBuilder(sb, '\n', true);
        }
    }

    internal static class SwiftStructuredFieldBuilderExtensions
    {
        /// <summary>
        /// Adds the specified value strings of any length to the output in correct order.
        /// </summary>
        /// <param name="vsItems">The strings to be added as the next items in the sequence.</param>
        /// <returns>The instance of the field appender so the call can be chained.</returns>
        internal static SwiftStructuredFieldBuilder Append(this SwiftStructuredFieldBuilder aBuilder, params string[] vsItems)
        {
            // A null item is skipped like an empty one but still takes a position.
            foreach (var sItem in vsItems)
            {
                aBuilder.Append(sItem);
            }
            return aBuilder;
        }
    }
}
