/*
 * Builds HKWPD depository statement requests and collects the holdings the bank returns.
 * FinPortfListBuilder hands its version list to Init, which picks the first HKWPD version, from 6
 * down to 2, for which the bank parameters hold an HIWPDS of exactly that version. Build fills the
 * optional fields at positions that shift with that version and wraps the segment in a
 * FinPortfList. After execution, OnExecuteComplete joins the binary element of every response
 * segment into one buffer. PortfSecuritiesList then parses that buffer as MT535 or MT571, chosen
 * by the order segment version.
 */
using System;

using Galvira.Swift;

namespace Galvira.FinTS
{
#region FinPortfList Class

    /// <summary>
    /// Provides a HKWPD order for requesting a depository statement.
    /// </summary>
    public class FinPortfList : FinOrder
    {
        // Members:

        private FinByteBuffer          m_aPortfSecuritiesListBuffer;

        // Constructors:

        public FinPortfList() : base()
        {
        }

        public FinPortfList(FinSegment aHKWPD, FinAcct aOrderAcct) : base(aHKWPD, aOrderAcct)
        {
        }

        // Properties:

        /// <summary>
        /// Gets the received list of depository holdings (if any) as a SWIFT MT535 or MT571.
        /// </summary>
        public SwiftStatementOfHoldings PortfSecuritiesList
        {
            get
            {
                if (m_aPortfSecuritiesListBuffer == null)
                {
                    return null;
                }

                // The format comes from the order segment version, not from the received bytes. A
                // buffer from a version outside 1..6 yields 0 here and the getter returns null.
                int nFormat = SwiftMessageType;
                switch (nFormat)
                {
                    case 535:
                    case 571:
                        // The buffer is parsed again on every get, with a new reader each time.
                        SwiftReader aReader = new SwiftReader(m_aPortfSecuritiesListBuffer.OpenRead(),SwiftOptions.MaxTolerance);
                        return SwiftStatementOfHoldings.Read(nFormat,aReader);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the raw list of depository holdings (if any) in SWIFT MT535 or MT571 format.
        /// </summary>
        public FinByteBuffer PortfSecuritiesListBuffer
        {
            get
            {
                return m_aPortfSecuritiesListBuffer;
            }
        }

        /// <summary>
        /// Gets the Swift message type (535 or 571) as specified by the FinTS order version.
        /// </summary>
        public int SwiftMessageType
        {
            get
            {
                int nFormat = 0;
                // Versions 1 to 4 map to 571 and versions 5 and 6 to 535. For example, an order
                // built with version 5 reports 535.
                switch (OrderSegment.Version)
                {
                    case  1:
                    case  2:
                    case  3:
                    case  4: nFormat = 571; break;
                    case  5:
                    case  6: nFormat = 535; break;
                }

                return nFormat;
            }
        }

        // Protected methods:

        // Sets scroll reference if required.
        protected override bool InsertScrollRef(string sScrollRef)
        {
            // This matches the layout Build writes. From version 4 on, fields 3 to 6 hold
            // currency, exchange rate quality, max entries and the scroll reference. Older
            // versions put max entries at 3 and the scroll reference at 4.
            int nAck = (OrderSegment.Version >= 4) ? 6 : 4;
            OrderSegment.SetStringElement(nAck, 1, sScrollRef);
            return true;
        }

        protected override void OnExecuteComplete(FinDialog aDialog)
        {
            foreach (object aResponseSegment in ResponseSegments)
            {
                FinSegment aSegment = (FinSegment)aResponseSegment;
                FinByteBuffer aBuffer = aSegment.GetBinaryElement(2,1);    // bin234, size depends on message, but around 20,000 bytes for 20 securities!
                // Missing or empty binary elements are skipped, so the indexing of aBuffer[0]
                // below always has a byte to read.
                if (aBuffer != null && aBuffer.Length > 0)
                {
                    if (m_aPortfSecuritiesListBuffer == null)
                    {
                        // If the first chunk starts with the byte '1', CR LF ':' is put in front
                        // so the data begins as a field line. The capacity of 3 plus the length
                        // fits exactly those bytes.
                        if (aBuffer[0] == '1')  // Segment begins without "\r\n:"?
                        {
                            m_aPortfSecuritiesListBuffer = new FinByteBuffer(3+aBuffer.Length);
                            m_aPortfSecuritiesListBuffer.AppendByte((byte)'\r');
                            m_aPortfSecuritiesListBuffer.AppendByte((byte)'\n');
                            m_aPortfSecuritiesListBuffer.AppendByte((byte)':');
                            m_aPortfSecuritiesListBuffer.AppendByteBuffer(aBuffer);
                        }
                        else
                        {
                            // Otherwise the first chunk's buffer object itself becomes the
                            // accumulator, and later chunks are appended to it.
                            m_aPortfSecuritiesListBuffer = aBuffer;
                        }
                    }
                    else
                    {
                        int nLength = m_aPortfSecuritiesListBuffer.Length;
                        if (nLength > 0)
                        {
                            byte bCut = m_aPortfSecuritiesListBuffer[nLength-1];
                            byte bNew = aBuffer[0];
                            // A CR LF goes in only when the previous chunk ends with '-' and the
                            // next one starts with ':'. In every other case the bytes are joined
                            // directly, so a line split across two segments is rejoined.
                            if (bCut == '-' && bNew == ':')    // Need to break lines instead of splitting them in the middle?
                            {
                                m_aPortfSecuritiesListBuffer.AppendByte((byte)'\r');
                                m_aPortfSecuritiesListBuffer.AppendByte((byte)'\n');
                            }
                        }
                        m_aPortfSecuritiesListBuffer.AppendByteBuffer(aBuffer);       // Multiple response segments are supported, so just concatenate each segment's Swift message buffer.
                    }
                }
            }
        }
    }

#endregion

#region FinPortfListBuilder Class

    /// <summary>
    /// Provides a builder of HKWPD orders for requesting a depository statement.
    /// </summary>
    public class FinPortfListBuilder : FinOrderBuilder
    {
        /// <summary>
        /// These three flags read parameter elements 1 to 3 in the parameter DEG, which is 5 for
        /// FinTS 300 and 4 otherwise.
        /// </summary>
        public bool MaxEntriesAllowed
        {
            get
            {
                return GetBoolParameter(1);
            }
        }

        public bool PortfolioSecListCcyAvail
        {
            get
            {
                return GetBoolParameter(2);
            }
        }

        public bool ExchRateQualityAvailable
        {
            get
            {
                return GetBoolParameter(3);
            }
        }

        public FinPortfList Build(FinAcct aOrderAcct, string sPortfolioSecurListCcy, FinExchRateQuality nExchRateQuality, int nMaxNoEntries, string sScrollRef)
        {
            // This throws InvalidOperationException when the bank offers no matching parameter
            // segment, so check IsSupported first. A null account leaves the account field unset.
            FinSegment aHKWPD = BuildOrderSegment(aOrderAcct);

            int nIdx = 3;
            // Each position advances even when its value is omitted, so later fields keep fixed
            // indices. Version 4 and up adds two fields ahead of max entries.
            if (SegmentVersion >= 4)
            {
                if (sPortfolioSecurListCcy != null)
                {
                    aHKWPD.SetStringElement(nIdx, 1, sPortfolioSecurListCcy);
                }

                ++nIdx;

                // A value of zero means no quality was requested, and the element stays empty.
                if (nExchRateQuality != 0)
                {
                    aHKWPD.SetIntegerElement(nIdx, 1, (int)nExchRateQuality);
                }

                ++nIdx;
            }

            // Zero or negative means no limit, and the element stays empty.
            if (nMaxNoEntries > 0)
            {
                aHKWPD.SetIntegerElement(nIdx, 1, nMaxNoEntries);
            }

            ++nIdx;

            if (sScrollRef != null)
            {
                aHKWPD.SetStringElement(nIdx, 1, sScrollRef);
            }

            ++nIdx;


            return new FinPortfList(aHKWPD,aOrderAcct);
        }

        public FinPortfListBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Portfolio)
        {
            // The array order sets the preference, because Init keeps the first version the bank
            // supports.
            FinOrderSegmentInfo[] vaSegmentInfos =
            {
                new FinOrderSegmentInfo("HKWPD", "HIWPDS", 6, 300)
               ,new FinOrderSegmentInfo("HKWPD", "HIWPDS", 5, 220)
               ,new FinOrderSegmentInfo("HKWPD", "HIWPDS", 4, 220)
               ,new FinOrderSegmentInfo("HKWPD", "HIWPDS", 3, 210)
               ,new FinOrderSegmentInfo("HKWPD", "HIWPDS", 2, 201)
            };

            Init(vaSegmentInfos);
        }
    }

#endregion

}
