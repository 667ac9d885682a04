using System;

using Galvira.Swift;

namespace Galvira.FinTS
{
#region FinPortfAcctStatementReqBuilder class

    /// <summary>
    /// Constructs an HKWDU order for requesting acct statements of depository positions.
    /// Note: HKWDU and HIWDUS are not documented for FinTS protocol version 220 and it seems
    ///       to be removed in favor of HKWDB, HIWDBS, HKWDC and HIWDCS directly for 300.
    /// </summary>
    public class FinPortfAcctStatementReqBuilder : FinOrderBuilder
    {
        public FinPortfAcctStatementReqBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Portfolio)
        {
            // Tried in order, so FinTS 300 version 5 wins over version 4 when the bank offers
            // both.
            FinOrderSegmentInfo[] vaSegmentInfos =
            {
                new FinOrderSegmentInfo("HKWDU", "HIWDUS", 5, 300)
               ,new FinOrderSegmentInfo("HKWDU", "HIWDUS", 4, 220)
            };

            Init(vaSegmentInfos);
        }

        /// <summary>
        /// Gets the maximum storage period in days (0..999), zero if unlimited.
        /// </summary>
        public int StoragePeriodDays
        {
            get
            {
                return GetIntegerParameter(1);
            }
        }

        /// <summary>
        /// Constructs an order for requesting a depository account statement.
        /// </summary>
        public FinPortfAcctStatementReqOrder Build(FinAcct aOrderAcct, string sISIN, SwiftDate tFromDate, SwiftDate tToDate)
        {
            if (aOrderAcct == null)
            {
                throw new ArgumentNullException("aOrderAcct");
            }

            FinSegment aHKWDU = BuildOrderSegment(aOrderAcct);

            // DE 3 is set explicitly so later elements keep their positions.
            aHKWDU.SetBoolElement(3,1,false);    // Statement request flag (Abrufvermerk Auszugsinformation) is always off.

            if (!string.IsNullOrEmpty(sISIN))
            {
                // DE 4 is a group: sub-element 1 is the ID type and sub-element 2 the ISIN.
                aHKWDU.SetStringElement(4,1,"1");     // ISIN or KENN
                aHKWDU.SetStringElement(4,2, sISIN);
            }

            if (!tFromDate.IsNull)
            {
                aHKWDU.SetDateElement(5,1, tFromDate);
            }

            if (!tToDate.IsNull)
            {
                aHKWDU.SetDateElement(6,1, tToDate);
            }

            return new FinPortfAcctStatementReqOrder(aHKWDU,aOrderAcct);
        }
    }

#endregion

#region FinPortfAcctStatementReqOrder Class

    /// <summary>
    /// Provides a HKWDU order for requesting an account statement of a depository position.
    /// </summary>
    public class FinPortfAcctStatementReqOrder : FinOrder
    {
        // Members:

        private FinByteBuffer m_aBuffer;

        // Constructors:

        public FinPortfAcctStatementReqOrder() : base()
        {
        }

        public FinPortfAcctStatementReqOrder(FinSegment aHKWDU, FinAcct aOrderAcct) : base(aHKWDU, aOrderAcct)
        {
        }

        // Properties:

        /// <summary>
        /// The raw, hopefully Swift MT567 message ("Wertpapierstatement") with details.
        /// </summary>
        public FinByteBuffer RawSwiftData
        {
            get
            {
                return m_aBuffer;
            }
        }

        // Protected methods:

        // Sets scroll reference if required.
        protected override bool InsertScrollRef(string sScrollRef)
        {
            // The scroll reference goes to DE 8, after the date fields at DE 5 and 6.
            OrderSegment.SetStringElement(8,1, sScrollRef);
            return true;
        }

        protected override void OnExecuteComplete(FinDialog aDialog)
        {
            foreach (object aResponseSegment in ResponseSegments)
            {
                FinSegment aSegment = (FinSegment)aResponseSegment;
                FinByteBuffer aBuffer = aSegment.GetBinaryElement(2,1);    // bin234
                if (aBuffer != null)
                {
                    // The first buffer is used as-is and later buffers are appended to it.
                    if (m_aBuffer == null)
                    {
                        m_aBuffer = aBuffer;
                    }
                    else
                    {
                        m_aBuffer.AppendByteBuffer(aBuffer);       // Multiple response segments are supported, so append each Swift message into one buffer.
                    }
                }
            }
        }
    }

#endregion

}
