using System.Collections.Generic;


namespace Galvira.Swift
    {
    /// <summary>
    /// Compares <see cref="SwiftStatementLine"/> entry dates.
    /// </summary>
    internal sealed class SwiftStatementLineEntryDateComparer : IComparer<SwiftStatementLine>
        {
        /// <summary>
        /// The only instance is Singleton, so callers share one stateless comparer.
        /// </summary>
        private SwiftStatementLineEntryDateComparer()
            {
            }


        /// <summary>
        /// Gets the shared instance.
        /// </summary>
        public static SwiftStatementLineEntryDateComparer Singleton => g_aComparer;


        /// <summary>
        /// Compares two <see cref="SwiftStatementLine"/> instances.
        /// </summary>
        /// <param name="aLeftLine">The left line to compare.</param>
        /// <param name="aRightLine">The right line to compare.</param>
        /// <returns>
        /// Returns a signed number indicating the relative values of x and y, as described in <see cref="Comparer{T}.Compare"/>.
        /// </returns>
        public int Compare(SwiftStatementLine aLeftLine, SwiftStatementLine aRightLine)
            {
            if (aLeftLine.EntryDate < aRightLine.EntryDate)
                {
                return -1;
                }

            if (aLeftLine.EntryDate > aRightLine.EntryDate)
                {
                return +1;
                }

            // Same entry date.
            return 0;
            }


        private static SwiftStatementLineEntryDateComparer g_aComparer = new SwiftStatementLineEntryDateComparer();
        }
    }
