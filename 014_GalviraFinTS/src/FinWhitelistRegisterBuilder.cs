using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// A builder for trusted payee management order for registering a new entry on the list.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class FinWhitelistRegisterBuilder : FinLanravo2ManagementOrderBuilder
    {
        /// <summary>
        /// Creates a trusted payee management order for registering new entry on the list for the specified contact.
        /// </summary>
        /// <param name="aContact">The contact for this order.</param>
        public FinWhitelistRegisterBuilder(FinContact aContact)
                : base(aContact)
        {
            // Version 2 comes before version 1, so the newer segment version is preferred when
            // both are offered.
            FinOrderSegmentInfo[] asegInfo = new FinOrderSegmentInfo[]
            {
                new FinOrderSegmentInfo(FinSegments.HKPWE, FinSegments.HIPWES, Versions.HKPWE_v2, 300, true),
                new FinOrderSegmentInfo(FinSegments.HKPWE, FinSegments.HIPWES, Versions.HKPWE_v1, 300, true),
            };
            Init(asegInfo);
        }

        /// <summary>
        /// Creates a trusted payee management order on a given order account to register a new entry in the list.
        /// </summary>
        /// <param name="aOrderAcct">The order account.</param>
        /// <param name="aWhitelistEntry">The whitelist entry to register in the list.</param>
        /// <returns>The new register trusted payee management order.</returns>
        public FinWhitelistRegisterOrder Build(FinAcct aOrderAcct, FinWhitelistEntry aWhitelistEntry)
        {
            if (aWhitelistEntry == null)
                throw new System.ArgumentNullException(nameof(aWhitelistEntry));

            // No entry ID exists yet, so caption, name and account shift down to elements 3, 4 and
            // 5 instead of the 4, 5, 6 used by modify and revoke.
            FinSegment aOrderSegment = BuildOrderSegment(aOrderAcct);
            // These fields are written without empty checks, unlike in modify; whatever the entry
            // holds, null included, goes out.
            aOrderSegment.SetStringElement(3, 1, aWhitelistEntry.EntryCaption);
            aOrderSegment.SetStringElement(4, 1, aWhitelistEntry.PayeeName);
            aOrderSegment.SetIntlAccount(5, 1, aWhitelistEntry.PayeeAcct, false);

            // The entry is passed along so the bank-assigned ID can be written back into it when
            // the order completes.
            return new FinWhitelistRegisterOrder(aOrderSegment, aOrderAcct, aWhitelistEntry);
        }
    }

    /// <summary>
    /// A trusted payee management order for registering an entry on the list.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class FinWhitelistRegisterOrder : FinOrder
    {
        private FinWhitelistEntry m_aWhitelistEntry;
        private string m_sEntryID;

        /// <summary>
        /// Creates an empty instance.
        /// </summary>
        public FinWhitelistRegisterOrder()
        {
        }

        /// <summary>
        /// Creates the trusted payee management order.
        /// </summary>
        /// <param name="aOrderSegment">The order segment.</param>
        /// <param name="aOrderAcct">The order account.</param>
        /// <param name="aWhitelistEntry">The registered whitelist entry.</param>
        public FinWhitelistRegisterOrder(FinSegment aOrderSegment, FinAcct aOrderAcct, FinWhitelistEntry aWhitelistEntry)
                : base(aOrderSegment, aOrderAcct)
        {
            // May be null when constructed directly; completion then records the ID only in this
            // order.
            m_aWhitelistEntry = aWhitelistEntry;
        }

        /// <summary>
        /// Gets the whitelist entry ID for the registered entry. Only set after the management order completes successfully, otherwise is null.
        /// </summary>
        public string EntryID
        {
            get { return m_sEntryID; }
        }

        /// <summary>
        /// Called by the FinDialog after the order execution is complete.
        /// </summary>
        /// <param name="aDialog">The dialog.</param>
        protected override void OnExecuteComplete(FinDialog aDialog)
        {
            // Find the response segment with the entry ID.
            foreach (FinSegment aSegment in this.ResponseSegments)
            {
                if (aSegment.Type == FinSegments.HIPWE)
                {
                    // If several matching segments arrive, the last one wins, since the loop does
                    // not stop at the first.
                    m_sEntryID = aSegment.GetStringElement(2, 1);
                    // The caller's entry object receives the new ID, so it can later be passed to
                    // modify or revoke builders, which require one.
                    if (m_aWhitelistEntry != null)
                        m_aWhitelistEntry.EntryID = m_sEntryID;
                }
            }
        }
    }
}
