using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// A builder for trusted payee management order for editing a registered entry on the list.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class FinWhitelistModifyBuilder : FinLanravo2ManagementOrderBuilder
    {
        /// <summary>
        /// Creates a trusted payee management order for editing a registered entry on the list for the specified contact.
        /// </summary>
        /// <param name="aContact">The contact for this order.</param>
        public FinWhitelistModifyBuilder(FinContact aContact)
            : base(aContact)
        {
            // Versions are listed newest first, so version 2 is tried before version 1 when the
            // bank supports both.
            FinOrderSegmentInfo[] asegInfo = new FinOrderSegmentInfo[]
            {
                new FinOrderSegmentInfo(FinSegments.HKPWA, FinSegments.HIPWAS, Versions.HKPWA_v2, 300, true),
                new FinOrderSegmentInfo(FinSegments.HKPWA, FinSegments.HIPWAS, Versions.HKPWA_v1, 300, true),
            };
            Init(asegInfo);
        }

        /// <summary>
        /// Indicates if the guiding institute allows modifying the entry caption of an entry in the trusted payees list.
        /// </summary>
        public bool ModifyEntryCaptionAllowed
        {
            get
            {
                // Version 1 parameters carry no permission flags, so every field is treated as
                // modifiable.
                if (SegmentVersion < Versions.HKPWA_v2)
                    return true;
                // Parameter is optional.
                return GetBoolParameter(2);
            }
        }

        /// <summary>
        /// Indicates if the guiding institute allows modifying the payee name of an entry in the trusted payees list.
        /// </summary>
        public bool ModifyPayeeNameAllowed
        {
            get
            {
                if (SegmentVersion < Versions.HKPWA_v2)
                    return true;
                // Parameter is optional.
                return GetBoolParameter(3);
            }
        }

        /// <summary>
        /// Indicates if the guiding institute allows modifying the payee account of an entry in the trusted payees list.
        /// </summary>
        public bool ModifyPayeeAcctAllowed
        {
            get
            {
                if (SegmentVersion < Versions.HKPWA_v2)
                    return true;
                // Parameter is optional.
                return GetBoolParameter(4);
            }
        }

        /// <summary>
        /// Creates a trusted payee management order on a given order account to modify a given entry in the list.
        /// </summary>
        /// <param name="aOrderAcct">The order account.</param>
        /// <param name="aWhitelistEntry">The whitelist entry to modify in the list.</param>
        /// <returns>The modify trusted payee management order.</returns>
        public FinOrder Build(FinAcct aOrderAcct, FinWhitelistEntry aWhitelistEntry)
        {
            if (aWhitelistEntry == null)
                throw new System.ArgumentNullException(nameof(aWhitelistEntry));
            // Modifying needs an ID the bank assigned earlier, so an entry that was never
            // registered is rejected before any segment is built.
            if (string.IsNullOrEmpty(aWhitelistEntry.EntryID))
                throw new System.ArgumentException(nameof(aWhitelistEntry));

            // Element 3 always carries the entry ID; the optional fields follow only when the bank
            // permits changing them.
            FinSegment aOrderSegment = BuildOrderSegment(aOrderAcct);
            aOrderSegment.SetStringElement(3, 1, aWhitelistEntry.EntryID);
            // Empty caption or name leaves the element unset, so the bank keeps the stored value
            // instead of clearing it.
            if (ModifyEntryCaptionAllowed && !string.IsNullOrEmpty(aWhitelistEntry.EntryCaption))
                aOrderSegment.SetStringElement(4, 1, aWhitelistEntry.EntryCaption);
            if (ModifyPayeeNameAllowed && !string.IsNullOrEmpty(aWhitelistEntry.PayeeName))
                aOrderSegment.SetStringElement(5, 1, aWhitelistEntry.PayeeName);
            // The payee account is written in international form; a null account leaves the stored
            // one unchanged.
            if (ModifyPayeeAcctAllowed && aWhitelistEntry.PayeeAcct != null)
                aOrderSegment.SetIntlAccount(6, 1, aWhitelistEntry.PayeeAcct, false);

            return new FinOrder(aOrderSegment, aOrderAcct);
        }
    }
}
