/*
 * Models message type 535 as a securities message with a mandatory general block, an optional
 * repetitive set of holdings and an optional additional-information block. They are registered in
 * that order, which sets the order in which the base sequence validates, clears and writes them.
 * The general block receives a reference to this message. StartBlock treats a SUBSAFE block as
 * part of the message itself, so its contents reach the same registered subsequences as top-level
 * content.
 */
using System;
using System.Diagnostics;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Represents a Securities Statement of Holdings
    /// (Message Type 535).
    /// </summary>
    public class SecuritiesStatementOfHoldings : SecuritiesMessage
    {
        /// <summary>
        /// Initializes a new instance of the SecuritiesStatementOfHoldings class.
        /// </summary>
        public SecuritiesStatementOfHoldings() : base(535)
        {
            m_aGeneral        = new SecuritiesHoldingsGeneralBlock(this);
            m_vHoldings       = new SecuritiesHoldingsFinancialInstruments();
            m_aAdditionalInfo = new SecuritiesHoldingsAdditionalInfo();

            // Registration order is write order, so the general block comes first, then the
            // holdings, then the additional information.
            AddBlock(m_aGeneral, true);
            AddRepetitiveBlock(m_vHoldings, false);
            AddBlock(m_aAdditionalInfo, false);
        }

        /// <summary>
        /// Returns the General Sequence.
        /// </summary>
        public SecuritiesHoldingsGeneralBlock General
        {
            get
            {
                return m_aGeneral;
            }
        }

        /// <summary>
        /// Returns the Holdings Sequence (Repetitive).
        /// </summary>
        public SecuritiesHoldingsFinancialInstruments Holdings
        {
            get
            {
                return m_vHoldings;
            }
        }

        /// <summary>
        /// Returns the Additional Information Sequence.
        /// </summary>
        public SecuritiesHoldingsAdditionalInfo AdditionalInfo
        {
            get
            {
                return m_aAdditionalInfo;
            }
        }

        /// <inheritdoc />
        public override ISecuritiesSequence StartBlock(string sBlockName)
        {
            if (sBlockName == "SUBSAFE")
            {
                // Returning this message instead of a nested block sends every field and block
                // inside SUBSAFE to the message's own subsequences; any other name goes to the
                // base lookup.
                Trace.WriteLine("Securities: Subsuming sequence " + sBlockName + ".");

                return this;
            }

            return base.StartBlock(sBlockName);
        }


        #region Private objects

        // =========================== PRIVATE ===========================

        private SecuritiesHoldingsGeneralBlock m_aGeneral;
        private SecuritiesHoldingsFinancialInstruments m_vHoldings;
        private SecuritiesHoldingsAdditionalInfo m_aAdditionalInfo;

        #endregion Private objects
    }
}
