using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Builder for the document list service.
    /// </summary>
    public class FinDocListBuilder : FinOrderBuilder
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aContact">Contact for which orders will be built.</param>
        public FinDocListBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Giro)
        {
            // Listed from newest to oldest; SegmentVersion follows whichever the bank supports,
            // and each property and Build below switch on it.
            FinOrderSegmentInfo[] vTypes = new FinOrderSegmentInfo[] {
                new FinOrderSegmentInfo("HKFDL", "HIFDLS", 3, 300),
                new FinOrderSegmentInfo("HKFDL", "HIFDLS", 2, 300),
                new FinOrderSegmentInfo("XKDOB", "XIDOBS", 1, 210)
            };
            this.Init(vTypes);
        }


        /// <summary>
        /// Returns true if the institution will accept a message with all documents meeting the specifications,
        /// false if it will accept at most one document.
        /// </summary>
        public bool MaxEntriesAllowed
        {
            get
            {
                // The flag sits at parameter 1 in version 3 but parameter 2 in version 1; version
                // 2 has none, so one document is assumed.
                switch (this.SegmentVersion)
                {
                    case 3:
                        return this.GetBoolParameter(1);
                    case 2:
                        return false;
                    case 1:
                        return this.GetBoolParameter(2);
                    default:
                        return false;
                }
            }
        }


        /// <summary>
        /// Returns the minimum storage period of docs in days.
        /// </summary>
        public int StoragePeriodDays
        {
            get
            {
                switch (this.SegmentVersion)
                {
                    // Version 2 has no storage period, so 0 is returned.
                    case 1:
                        return this.GetIntegerParameter(1);
                    case 3:
                        return this.GetIntegerParameter(2);
                    default:
                        return 0;
                }
            }
        }


        /// <summary>
        /// Builds an order for a document list.
        /// </summary>
        /// <param name="aOrderAcct">Account associated with this order.</param>
        /// <param name="tFromDate">Creation date to start selection from, null value if not applicable.</param>
        /// <param name="tEndDate">Creation date to end selection, null value if not applicable.</param>
        /// <param name="sDocType">Document type to include, null if any.</param>
        /// <param name="aFormatInfo">Document format to include, null if any.</param>
        /// <returns>FinDocListOrder instance.</returns>
        public FinDocListOrder Build(FinAcct aOrderAcct, SwiftDate tFromDate, SwiftDate tEndDate, string sDocType, FinDocFormatInfo aFormatInfo)
        {
            if (aOrderAcct == null)
                throw new System.ArgumentNullException("aOrderAcct");

            FinSegment aSeg = this.BuildOrderSegment(aOrderAcct);

            // Each version puts the same filters at different positions; version 2 takes no filter
            // at all, so the arguments are ignored.
            switch (aSeg.Version)
            {
                case 1:
                    if (!tFromDate.IsNull)
                        aSeg.SetDateElement(4, 1, tFromDate);
                    if (!tEndDate.IsNull)
                        aSeg.SetDateElement(5, 1, tEndDate);
                    if (!string.IsNullOrEmpty(sDocType))
                        aSeg.SetStringElement(6, 1, sDocType);
                    // Version 1 takes only the format name, not the full format group.
                    if (!string.IsNullOrEmpty(aFormatInfo?.FormatName))
                        aSeg.SetStringElement(7, 1, aFormatInfo?.FormatName);
                    break;

                case 2:
                    break;

                case 3:
                    if (!tFromDate.IsNull)
                        aSeg.SetDateElement(3, 1, tFromDate);
                    if (!tEndDate.IsNull)
                        aSeg.SetDateElement(4, 1, tEndDate);
                    if (!string.IsNullOrEmpty(sDocType))
                        aSeg.SetStringElement(5, 1, sDocType);
                    // Version 3 writes the whole format group at group 6.
                    if (aFormatInfo != null)
                        aFormatInfo.ToSegment(aSeg, 6);
                    break;

                default:
                    throw new System.InvalidOperationException();
            }

            return new FinDocListOrder(aSeg, aOrderAcct);
        }
    }
}
