namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Contains a repetitive set of Securities Settlement Details (GENL / SETDET).
    /// </summary>
    public class SecuritiesSettlementDetails : SecuritiesBlock
    {
        /// <summary>
        /// The constant name for this Block.
        /// </summary>
        public const string BLOCKNAME = "SETDET";


        /// <summary>
        /// Initializes a new instance of the SecuritiesSettlementDetails
        /// class.
        /// </summary>
        public SecuritiesSettlementDetails() : base(BLOCKNAME)
        {
            // Output does not use the registration loop; the amounts are written as optional in
            // WriteSequence.
            AddRepetitiveBlock(m_vAmounts, true);
        }

        /// <summary>
        /// Returns the Amount Blocks ("PSTA", "ACRU").
        /// </summary>
        public SecuritiesAmountBlocks Amounts
        {
            get
            {
                return m_vAmounts;
            }
        }

        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public override void WriteSequence(SwiftWriter aWriter)
        {
            aWriter.WriteStartOfBlock(BlockName);

            // 22F::SETR and 17B::STAN are always written as fixed values, whatever was parsed.
            aWriter.WriteField("22F", "SETR", "TRAD");
            aWriter.WriteField("17B", "STAN", "N");

            aWriter.WriteSequence(m_vAmounts, false);

            aWriter.WriteEndOfBlock(BlockName);
        }


        #region Private objects

        // =========================== PRIVATE ===========================

        private SecuritiesAmountBlocks m_vAmounts = new SecuritiesAmountBlocks();

        #endregion Private objects
    }
}
