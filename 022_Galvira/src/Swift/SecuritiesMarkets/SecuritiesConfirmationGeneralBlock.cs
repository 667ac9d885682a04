namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Confirmation General Block (GENL) container for fields and subsequences used in all Securities buy/sell and settle confirmations.
    /// </summary>
    public class SecuritiesConfirmationGeneralBlock : SecuritiesGeneralBlock
    {
        /// <summary>
        /// Instantiates a new SecuritiesConfirmationGeneralBlock.
        /// </summary>
        public SecuritiesConfirmationGeneralBlock()
        {
            this.AddField(this.PreparationDate, false);
            this.AddBlock(this.Linkages, true);
            // A placeholder related reference is set so that the mandatory Linkages block always
            // has content to write.
            this.Linkages.RelatedReference.Reference = "0000000000000000";
        }

        /// <summary>
        /// Writes SWIFT fields to a SwiftWriter.
        /// </summary>
        /// <param name="aWriter">The SwiftWriter.</param>
        public override void WriteSequence(SwiftWriter aWriter)
        {
            // This override writes fixed values for the sender's reference, function and
            // transaction indicator; only PreparationDate and Linkages come from the object state.
            aWriter.WriteStartOfBlock(this.BlockName);

            aWriter.WriteField("20C", "SEME", "NONREF");

            aWriter.WriteField("23G", "NEWM");

            aWriter.WriteField(this.PreparationDate, false);

            aWriter.WriteField("22F", "TRTR", "TRAD");

            SecuritiesSequenceExtensions.WriteSequence(aWriter, this.Linkages, true);

            aWriter.WriteEndOfBlock(this.BlockName);
        }
    }
}
