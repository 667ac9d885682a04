using System;
using System.Collections.Generic;

using Galvira.Swift;

namespace Galvira.FinTS
{
#region FinPortfOrderStatReqBuilder class

    /// <summary>
    /// Constructs an HKWSO order for requesting order status of depository positions.
    /// </summary>
    public class FinPortfOrderStatReqBuilder : FinOrderBuilder
    {
        public FinPortfOrderStatReqBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Portfolio)
        {
            FinOrderSegmentInfo[] vaSegmentInfos =
            {
                new FinOrderSegmentInfo("HKWSO", "HIWSOS", 5, 300)
               ,new FinOrderSegmentInfo("HKWSO", "HIWSOS", 4, 300)
               ,new FinOrderSegmentInfo("HKWSO", "HIWSOS", 3, 300)
            };

            Init(vaSegmentInfos);
        }

        /// <summary>
        /// If true, allows a flag to filter orders by user.
        /// </summary>
        public bool PresentUserOrdersOnlyAllowed
        {
            get
            {
                return GetBoolParameter(1);
            }
        }

        /// <summary>
        /// Gets the maximum storage period in days (0..999), zero if unlimited.
        /// </summary>
        public int StoragePeriodDays
        {
            get
            {
                // Version 4 added a flag at parameter 2, so the storage period moves from 2 to 3.
                return (SegmentVersion >= 4) ? GetIntegerParameter(3) : GetIntegerParameter(2);
            }
        }

        /// <summary>
        /// If true fetch additional segments of order execution status object.
        /// </summary>
        public bool ProvideOrderInfoAllowed
        {
            get
            {
                return (SegmentVersion >= 4 && GetBoolParameter(2));
            }
        }

        /// <summary>
        /// Gets the order statuses supported as a filter criteria for requesting (there is no guarantee these will appear in an actual status request :-|).
        /// </summary>
        public FinPortfOrderStatus[] OrderStatusFilterSupported
        {
            get
            {
                List<FinPortfOrderStatus> aFilters = new List<FinPortfOrderStatus>();

                int nIdx = (SegmentVersion >= 4) ? 4 : 3;
                // Reading stops at the first zero, which the integer getter also returns for a
                // missing element, so the list ends at the first unset filter.
                for (int i = 0; i < 99; ++i)    // There are only 15 available filter codes defined, but some banks claim they're able to process up to 99 (:
                {
                    int nFilterCode = GetIntegerParameter(nIdx+i);
                    if (nFilterCode == 0)
                    {
                        break;
                    }
                    aFilters.Add((FinPortfOrderStatus)nFilterCode);
                }

                return aFilters.ToArray();
            }
        }

        /// <summary>
        /// Constructs an order for requesting a depository order status.
        /// </summary>
        public FinPortfOrderStatReqOrder Build(FinAcct aOrderAcct, bool fProvideOrderInfo, bool fProvideAdditionalInfo, bool fPresentUserOrdersOnly, string sOrderID, string sPortfOrderNo, SwiftDate tFromDate, SwiftDate tToDate, FinPortfOrderStatus[] vnOrderStatusFilter)
        {
            if (aOrderAcct == null)
            {
                throw new ArgumentNullException("aOrderAcct");
            }

            FinSegment aHKWSO = BuildOrderSegment(aOrderAcct);

            int nField = 3;

            int nVersion = aHKWSO.Version;

            // The first flag (Auszugsvermerk Wertpapierdatum) is always off.
            aHKWSO.SetBoolElement(nField++,1,false);

            // Only versions above 3 have the order-info flag; the field index is still increased,
            // even when the bank disallows it, to keep later fields in place.
            if (nVersion > 3)
            {
                if (ProvideOrderInfoAllowed)
                {
                    aHKWSO.SetBoolElement(nField,1, fProvideOrderInfo);
                }
                ++nField;
            }

            aHKWSO.SetBoolElement(nField++,1, fProvideAdditionalInfo);
            // Sent only when the bank allows filtering by user; otherwise false is written.
            aHKWSO.SetBoolElement(nField++,1, fPresentUserOrdersOnly && PresentUserOrdersOnlyAllowed);

            if (!string.IsNullOrEmpty(sOrderID))
            {
                aHKWSO.SetStringElement(nField,1, sOrderID);
            }
            ++nField;

            if (!string.IsNullOrEmpty(sPortfOrderNo))
            {
                aHKWSO.SetStringElement(nField,1, sPortfOrderNo);
            }
            ++nField;

            if (!tFromDate.IsNull)
            {
                aHKWSO.SetDateElement(nField,1,tFromDate);
            }
            ++nField;

            if (!tToDate.IsNull)
            {
                aHKWSO.SetDateElement(nField,1,tToDate);
            }
            ++nField;

            // Note: Number of array items should match number of available filters.
            if (vnOrderStatusFilter != null)
            {
                for (int i = 0; i < vnOrderStatusFilter.Length; ++i)
                {
                    // All filters go into one DE as repeated sub-elements 1, 2, …
                    aHKWSO.SetIntegerElement(nField, i+1, (int)vnOrderStatusFilter[i]);
                }
            }

            return new FinPortfOrderStatReqOrder(aHKWSO,aOrderAcct);
        }
    }

#endregion

}
