namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Convenience extension methods for SWIFT field types representing a Securities message field.
    /// </summary>
    public static class SecuritiesFieldExtensions
    {
        /// <summary>
        /// Writes the Securities SWIFT field type if it is mandatory or not empty.
        /// </summary>
        /// <param name="aWriter">The SwiftWriter.</param>
        /// <param name="aField">The field to write.</param>
        /// <param name="fMandatory">Indicates if the field must be written even if empty.</param>
        public static void WriteField(this SwiftWriter aWriter, ISecuritiesSequence aField, bool fMandatory)
        {
            // An optional field that is empty is skipped silently; a mandatory one is always
            // passed on and fails on generation if incomplete.
            if (fMandatory || !aField.IsEmpty)
            {
                SecuritiesSequenceExtensions.WriteSequence(aWriter, aField, fMandatory);
            }
        }
    }
}
