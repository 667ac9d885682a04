using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// A builder for trusted payee management order for revoking a registered entry from the list.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class FinWhitelistRevokeBuilder : FinLanravo2ManagementOrderBuilder
    {
        /// <summary>
        /// Creates a trusted payee management order for revoking a registered entry from the list for the specified contact.
        /// </summary>
        /// <param name="aContact">The contact for this order.</param>
        public FinWhitelistRevokeBuilder(FinContact aContact)
            : base(aContact)
        {
            // Only one segment version is offered for revocation.
            FinOrderSegmentInfo[] asegInfo = new FinOrderSegmentInfo[]
            {
                new FinOrderSegmentInfo(FinSegments.HKPWL, FinSegments.HIPWLS, Versions.HKPWL_v1, 300, true),
            };
            Init(asegInfo);
        }

        /// <summary>
        /// Indicates if the guiding institute requires more details about the entry being revoked from the list
        /// or just the ID of the revoked entry.
        /// </summary>
        public bool EntryDetailsRequired
        {
            get
            {
                // Parameter is required.
                return GetBoolParameter(2);
            }
        }

        /// <summary>
        /// Indicates if the guiding institute allows revoking all the registered entries from the list instead of one specific entry.
        /// </summary>
        public bool RevokeAllEntriesAllowed
        {
            get
            {
                // Parameter is required.
                return GetBoolParameter(3);
            }
        }

        /// <summary>
        /// Creates a trusted payee management order on a given order account to revoke a given entry from the list.
        /// </summary>
        /// <param name="aOrderAcct">The order account.</param>
        /// <param name="aWhitelistEntry">The whitelist entry to revoke from the list.</param>
        /// <param name="fRevokeAllEntries">Optional parameter to specify that all entries should be revoked instead of specifying the whitelist entry.</param>
        /// <returns>The revoke trusted payee management order.</returns>
        public FinOrder Build(FinAcct aOrderAcct, FinWhitelistEntry aWhitelistEntry, bool fRevokeAllEntries = false)
        {
            if (aWhitelistEntry == null)
                throw new System.ArgumentNullException(nameof(aWhitelistEntry));
            // Even a revoke-all order carries an entry ID, so one must be present.
            if (string.IsNullOrEmpty(aWhitelistEntry.EntryID))
                throw new System.ArgumentException(nameof(aWhitelistEntry));
            // Asking for revoke-all where the bank does not allow it fails here instead of being
            // silently sent as a single revoke.
            if (fRevokeAllEntries && !RevokeAllEntriesAllowed)
                throw new System.ArgumentException(nameof(fRevokeAllEntries));

            FinSegment aOrderSegment = BuildOrderSegment(aOrderAcct);
            aOrderSegment.SetStringElement(3, 1, aWhitelistEntry.EntryID);
            // Details are only sent when the bank demands them; otherwise the ID alone identifies
            // the entry.
            if (EntryDetailsRequired)
            {
                if (!string.IsNullOrEmpty(aWhitelistEntry.EntryCaption))
                    aOrderSegment.SetStringElement(4, 1, aWhitelistEntry.EntryCaption);
                if (!string.IsNullOrEmpty(aWhitelistEntry.PayeeName))
                    aOrderSegment.SetStringElement(5, 1, aWhitelistEntry.PayeeName);
                if (aWhitelistEntry.PayeeAcct != null)
                    aOrderSegment.SetIntlAccount(6, 1, aWhitelistEntry.PayeeAcct, false);
            }
            // The revoke-all flag is written whenever the bank supports it, so false is sent
            // explicitly rather than omitted.
            if (RevokeAllEntriesAllowed)
                aOrderSegment.SetBoolElement(7, 1, fRevokeAllEntries);

            return new FinOrder(aOrderSegment, aOrderAcct);
        }
    }
}
