/*
 * Builds portfolio order status requests as HKWSO segments in versions 3 to 5, and reads the
 * parameters those segment versions carry. The constructor registers the versions. The properties
 * read parameter elements whose positions move up by one in versions above 3, because those
 * versions add a provide-order-info flag. Build fills one segment from the caller's arguments and
 * wraps it in a FinPortfOrderStatReqOrder for execution.
 */
using System;
using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS.Core
{
    public class FinPortfOrderStatReqBuilder : FinOrderBuilder
    {
        #region Construction

        public FinPortfOrderStatReqBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Portfolio)
        {
            var vSegmentInfos = new FinOrderSegmentInfo[3];
            // The three entries differ only in segment version and are listed from version 5 down
            // to version 3.
            vSegmentInfos[0] = new FinOrderSegmentInfo("HKWSO", "HIWSOS", 5, 300);
            vSegmentInfos[1] = new FinOrderSegmentInfo("HKWSO", "HIWSOS", 4, 300);
            vSegmentInfos[2] = new FinOrderSegmentInfo("HKWSO", "HIWSOS", 3, 300);

            Init(vSegmentInfos);
        }

        #endregion

        #region Properties

        public bool PresentUserOrdersOnly
        {
            get => GetBoolParameter(1);
        }

        public int StoragePeriodDays
        {
            get
            {
                // Version 3 has no provide-order-info flag at element 2, so the storage period
                // sits one element earlier than in versions 4 and 5.
                if (SegmentVersion == 3)
                {
                    return GetIntegerParameter(2);
                }
                else
                {
                    return GetIntegerParameter(3);
                }
            }
        }

        public bool ProvideOrderInfoAllowed
        {
            // Version 3 has no such flag, so it reports false without reading a parameter; later
            // versions read element 2.
            get => (SegmentVersion > 3 && GetBoolParameter(2));
        }

        public FinPortfOrderStatus[] OrderStatusFilterSupported
        {
            get
            {
                var vSupported = new List<FinPortfOrderStatus>();
                // The status list starts right after the storage period: element 3 in version 3,
                // element 4 in versions 4 and 5.
                int iStatusElement = SegmentVersion > 3 ? 4 : 3;

                // Reads at most 99 consecutive elements. A value of zero ends the list, so a
                // parameter set with no statuses gives an empty array.
                for (int i = 0; i < 99; ++i)
                {
                    var nValue = (FinPortfOrderStatus) GetIntegerParameter(iStatusElement + i);
                    if (nValue == 0) break;
                    vSupported.Add(nValue);
                }

                return vSupported.ToArray();
            }
        }

        #endregion

        #region Methods

        public FinPortfOrderStatReqOrder Build
        (
            FinAcct aOrderAcct,

            bool fProvideOrderInfo,
            bool fProvideAdditionalInfo,
            bool fPresentUserOrdersOnly,

            string sOrderID,
            string sPortfOrderNo,
            SwiftDate tFromDate,
            SwiftDate tToDate,
            FinPortfOrderStatus[] vnOrderStatusFilter
        )
        {
            // Only the account is required; null strings, dates or filter are passed to the
            // segment setters as given.
            if (aOrderAcct == null) throw new ArgumentNullException(nameof(aOrderAcct));

            FinSegment tHKWSO = BuildOrderSegment(aOrderAcct);

            // iParam advances after each element, so one sequence of calls produces both layouts.
            // In version 3 the filter lands in element 10; in versions 4 and 5 it lands in element
            // 11.
            int iParam = 3;
            int iVersion = tHKWSO.Version;

            // iParam 3 Only own orders (J/N)
            tHKWSO.SetBoolElement(iParam++, 1, false);

            if (iVersion > 3)
            {
                // iParam 4 Status information / Provide order info (J/N)
                tHKWSO.SetBoolElement(iParam++, 1, fProvideOrderInfo);
            }

            // iParam 4|5 Additional information (J/N)
            tHKWSO.SetBoolElement(iParam++, 1, fProvideAdditionalInfo);

            // iParam 5|6 View our orders only (J/N)
            tHKWSO.SetBoolElement(iParam++, 1, fPresentUserOrdersOnly);

            // iParam 6|7 Order ID
            tHKWSO.SetStringElement(iParam++, 1, sOrderID);

            // iParam 7|8 Portfolio order ID number
            tHKWSO.SetStringElement(iParam++, 1, sPortfOrderNo);

            // iParam 8|9 From date (YYYYMMDD)
            tHKWSO.SetDateElement(iParam++, 1, tFromDate);

            // iParam 9|10 To date (YYYYMMDD)
            tHKWSO.SetDateElement(iParam++, 1, tToDate);

            // iParam 10|11 (ff) Order status selection
            if (vnOrderStatusFilter != null)
            {
                // All selected statuses go into the same element as repeated components 1, 2, 3
                // and so on; iParam does not advance between them.
                for (int i = 0; i < vnOrderStatusFilter.Length; ++i)
                {
                    tHKWSO.SetIntegerElement(iParam, i + 1, (int)vnOrderStatusFilter[i]);
                }
            }

            return new FinPortfOrderStatReqOrder(tHKWSO);
        }

        #endregion
    }
}
