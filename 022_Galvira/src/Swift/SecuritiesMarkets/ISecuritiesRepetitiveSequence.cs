namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Interface implemented by custom types of zero, one, or more Securities blocks or sequences, 
    /// typically a <see cref="SecuritiesBlocks{TSecuritiesBlock}"/>.
    /// </summary>
    /// <remarks>
    /// Sequences are a Swift standards concept, not to be confused with SecuritiesBlock instances,
    /// which map directly to the Securities message blocks. Custom types implementing the ISecuritiesRepetitiveSequence
    /// interface must be designed to ensure the correct sequence of SwiftFields are output.
    /// </remarks>
    public interface ISecuritiesRepetitiveSequence 
    {
        /// <summary>
        /// Indicates if the SecuritiesBlocks instance contains no blocks or sequences.
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// Indicates if every block in the SecuritiesBlocks instance is neither empty nor invalid.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Writes zero or more Securities fields comprising a repetitive Securities message block.
        /// </summary>
        /// <param name="aWriter">The SwiftWriter.</param>
        /// <remarks>
        /// If the sequence is empty, no fields are written.
        /// </remarks>
        void WriteSequence(SwiftWriter aWriter);
    }
}
