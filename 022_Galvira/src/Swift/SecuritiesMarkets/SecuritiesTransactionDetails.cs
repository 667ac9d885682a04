/*
 * Models the TRANSDET block of a securities transaction as eleven fixed fields, each created with
 * its tag and qualifier. The constructor registers each field with a mandatory flag, and the base
 * sequence uses those flags for validation and the registration order for matching incoming
 * fields. WriteSequence repeats the same fields in the same order with the same flags, so both
 * lists must be changed together. The indicator properties expose the indicator values directly,
 * while the quantity, amount, date and narrative properties return the field objects for callers
 * to fill in.
 */
namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Contains a set of Securities Transaction Details (TRANSDET).
    /// </summary>
    public class SecuritiesTransactionDetails : SecuritiesBlock
    {
        /// <summary>
        /// The constant name for this Block.
        /// </summary>
        public const string BLOCKNAME = "TRANSDET";

        /// <summary>
        /// Initializes a new instance of the SecuritiesTransactionDetails class.
        /// </summary>
        public SecuritiesTransactionDetails() : base(BLOCKNAME)
        {
            // The base ProcessField gives an incoming field to the first registered field whose
            // MatchField accepts it, so this order decides which field wins when tags overlap.
            AddField(m_aPostingQuantity, true);
            AddField(m_aNumberOfDaysAccrued, false);
            AddField(m_aPostingAmount, false);
            AddField(m_aAccruedInterestAmount, false);
            // For a mandatory entry, base IsValid fails when the field is empty or invalid; an
            // optional entry fails only when it is filled and invalid.
            AddField(m_aTransactionIndicator, true);
            AddField(m_aReceiveDeliverIndicator, true);
            AddField(m_aPaymentIndicator, true);
            AddField(m_aCorporateActionEventIndicator, false);
            AddField(m_aEffectiveSettlementDate, true);
            AddField(m_aSettlementDate, false);
            AddField(m_aTransactionDetailsNarrative, false);

            // This runs after registration, so a new block starts with the payment indicator
            // already set to FREE.
            m_aPaymentIndicator.Indicator = SecuritiesPaymentIndicator.FREE;
        }

        /// <summary>
        /// Returns the Posting Quantity (36B / PSTA).
        /// </summary>
        public SecuritiesQuantityField PostingQuantity
        {
            get
            {
                return m_aPostingQuantity;
            }
        }

        /// <summary>
        /// Returns the Number Of Days Accrued (99A / DAAC).
        /// </summary>
        public SecuritiesNumberCountField NumberOfDaysAccrued
        {
            get
            {
                return m_aNumberOfDaysAccrued;
            }
        }

        /// <summary>
        /// Returns the Posting Amount (19A / PSTA).
        /// </summary>
        public SecuritiesAmountField PostingAmount
        {
            get
            {
                return m_aPostingAmount;
            }
        }

        /// <summary>
        /// Returns the Accrued Interest Amount (19A / ACRU).
        /// </summary>
        public SecuritiesAmountField AccruedInterestAmount
        {
            get
            {
                return m_aAccruedInterestAmount;
            }
        }

        // -------------------------------------------------------------------------------

        /// <summary>
        /// Returns or sets the Transaction Indicator (22F::TRAN).
        /// </summary>
        public SecuritiesTransactionIndicator TransactionIndicator
        {
            get
            {
                // The value is read from and stored in the wrapped indicator field, which is the
                // object WriteSequence emits.
                return m_aTransactionIndicator.Indicator;
            }

            set
            {
                m_aTransactionIndicator.Indicator = value;
            }
        }

        /// <summary>
        /// Returns or sets the ReceiveDeliver Indicator (22H::REDE).
        /// </summary>
        public SecuritiesReceiveDeliverIndicator ReceiveDeliverIndicator
        {
            get
            {
                return m_aReceiveDeliverIndicator.Indicator;
            }

            set
            {
                m_aReceiveDeliverIndicator.Indicator = value;
            }
        }

        /// <summary>
        /// Returns or sets the Payment Indicator (22H::PAYM).
        /// </summary>
        public SecuritiesPaymentIndicator PaymentIndicator
        {
            get
            {
                return m_aPaymentIndicator.Indicator;
            }

            set
            {
                m_aPaymentIndicator.Indicator = value;
            }
        }

        /// <summary>
        /// Returns or sets the CorporateActionEventIndicator (22F::CAEV).
        /// </summary>
        public string CorporateActionEventIndicator
        {
            get
            {
                // Unlike the other indicators, this one is a plain string and not a typed value.
                return m_aCorporateActionEventIndicator.Indicator;
            }

            set
            {
                m_aCorporateActionEventIndicator.Indicator = value;
            }
        }

        /// <summary>
        /// Returns the Effective Settlement Date (98F::ESET).
        /// </summary>
        public SecuritiesDateTimeField EffectiveSettlementDate
        {
            get
            {
                return m_aEffectiveSettlementDate;
            }
        }

        /// <summary>
        /// Returns the Settlement Date (98F::SETT).
        /// </summary>
        public SecuritiesDateTimeField SettlementDate
        {
            get
            {
                return m_aSettlementDate;
            }
        }

        /// <summary>
        /// Returns the Transaction Details Narrative (70E::TRDE).
        /// </summary>
        public SecuritiesNarrativeField TransactionDetailsNarrative
        {
            get
            {
                return m_aTransactionDetailsNarrative;
            }
        }


        /// <summary></summary>
        /// <remarks>Documented in the base class.</remarks>
        public override void WriteSequence(SwiftWriter aWriter)
        {
            // The start and end markers use BlockName, so the fields are written between TRANSDET
            // markers.
            aWriter.WriteStartOfBlock(BlockName);

            // Each second argument repeats the mandatory flag given for the same field in the
            // constructor; a change to one list needs the same change in the other.
            aWriter.WriteField(m_aPostingQuantity, true);
            aWriter.WriteField(m_aNumberOfDaysAccrued, false);
            aWriter.WriteField(m_aPostingAmount, false);
            aWriter.WriteField(m_aAccruedInterestAmount, false);
            aWriter.WriteField(m_aTransactionIndicator, true);
            aWriter.WriteField(m_aReceiveDeliverIndicator, true);
            aWriter.WriteField(m_aPaymentIndicator, true);
            aWriter.WriteField(m_aCorporateActionEventIndicator, false);
            // The effective settlement date is written as mandatory and the settlement date below
            // as optional.
            aWriter.WriteField(m_aEffectiveSettlementDate, true);
            aWriter.WriteField(m_aSettlementDate, false);
            aWriter.WriteField(m_aTransactionDetailsNarrative, false);
            
            aWriter.WriteEndOfBlock(BlockName);
        }


        #region Private objects

        // =========================== PRIVATE ===========================

        private SecuritiesQuantityField m_aPostingQuantity = new SecuritiesQuantityField("36B", "PSTA");
        private SecuritiesNumberCountField m_aNumberOfDaysAccrued = new SecuritiesNumberCountField("99A", "DAAC");
        private SecuritiesAmountField m_aPostingAmount = new SecuritiesAmountField("19A", "PSTA");
        /// <summary>
        /// Both amount fields share tag 19A and differ only by qualifier, PSTA versus ACRU.
        /// </summary>
        private SecuritiesAmountField m_aAccruedInterestAmount = new SecuritiesAmountField("19A", "ACRU");
        private SecuritiesIndicatorField<SecuritiesTransactionIndicator> m_aTransactionIndicator = new SecuritiesIndicatorField<SecuritiesTransactionIndicator>("22F", "TRAN");
        /// <summary>
        /// Receive/deliver and payment indicators both use tag 22H and differ only by qualifier.
        /// </summary>
        private SecuritiesIndicatorField<SecuritiesReceiveDeliverIndicator> m_aReceiveDeliverIndicator = new SecuritiesIndicatorField<SecuritiesReceiveDeliverIndicator>("22H", "REDE");
        private SecuritiesIndicatorField<SecuritiesPaymentIndicator> m_aPaymentIndicator = new SecuritiesIndicatorField<SecuritiesPaymentIndicator>("22H", "PAYM");
        private SecuritiesGenericIndicatorField m_aCorporateActionEventIndicator = new SecuritiesGenericIndicatorField("22F", "CAEV");
        /// <summary>
        /// Both date fields use tag 98a and differ only by qualifier, ESET versus SETT.
        /// </summary>
        private SecuritiesDateTimeField m_aEffectiveSettlementDate = new SecuritiesDateTimeField("98a", "ESET");
        private SecuritiesDateTimeField m_aSettlementDate = new SecuritiesDateTimeField("98a", "SETT");
        /// <summary>
        /// The narrative uses tag 70E with qualifier TRDE.
        /// </summary>
        private SecuritiesNarrativeField m_aTransactionDetailsNarrative = new SecuritiesNarrativeField("70E", "TRDE");

        #endregion Private objects
    }
}
