using System;

namespace Galvira.Swift.SecuritiesMarkets
{
    /// <summary>
    /// Base class of a Securities General Block (GENL) container for fields and subsequences 
    /// used in all Securities send and receive messages, 
    /// and is further refined in subclasses as required for specific message types.
    /// </summary>
    public abstract class SecuritiesGeneralBlock : SecuritiesBlock
    {
        public const string BLOCKNAME = "GENL";

        /// <summary>
        /// The preparation date defaults to local now, set in the constructor, so a new general
        /// block is never empty.
        /// </summary>
        private SecuritiesDateTimeField m_aPreparationDate = new SecuritiesDateTimeField("98a", "PREP");
        /// <summary>
        /// SafekeepingAccount is not registered here; any registration is left to the subclasses.
        /// </summary>
        private SecuritiesAccountField m_aSafekeepingAccount = new SecuritiesAccountField("97A", "SAFE");
        private SecuritiesLinkages m_aLinkages = new SecuritiesLinkages();

        /// <summary>
        /// Instantiates a new SecuritiesGeneralBlock.
        /// </summary>
        public SecuritiesGeneralBlock()
            :base(BLOCKNAME)
        {
            m_aPreparationDate.Date = DateTime.Now;
        }


        /// <summary>
        /// Gets the member SecuritiesDateTimeField <see cref="PreparationDate"/>.
        /// </summary>
        public SecuritiesDateTimeField PreparationDate
        {
            get { return m_aPreparationDate; }
        }

        /// <summary>
        /// Gets the member SecuritiesAccountField <see cref="SafekeepingAccount"/>.
        /// </summary>
        public SecuritiesAccountField SafekeepingAccount
        {
            get { return m_aSafekeepingAccount; }
        }

        /// <summary>
        /// Gets the member SecuritiesLinkages <see cref="Linkages"/>.
        /// </summary>
        public SecuritiesLinkages Linkages
        {
            get { return m_aLinkages; }
        }
    }
}
