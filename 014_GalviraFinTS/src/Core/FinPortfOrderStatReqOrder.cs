/*
 * Holds one portfolio order status request and, after execution, its parsed results.
 * InsertScrollRef writes a scroll reference into the request segment for follow-up requests.
 * OnExecuteComplete turns each response segment into a FinPortfOrderStatResp, which OrderStats
 * then exposes.
 */
using System;
using System.Collections.Generic;

namespace Galvira.FinTS.Core
{
    public class FinPortfOrderStatReqOrder : FinOrder
    {
        #region Construction

        public FinPortfOrderStatReqOrder(FinSegment aHKWSO) : base(aHKWSO)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Stays null until OnExecuteComplete has run.
        /// </summary>
        private FinPortfOrderStatResp[] m_vOrderStats;
        public FinPortfOrderStatResp[] OrderStats => m_vOrderStats;

        #endregion

        #region Overridden methods

        protected override bool InsertScrollRef(string sScrollRef)
        {
            // The extra flag in versions 4 and 5 moves the scroll reference from element 12 to
            // element 13; any other version throws.
            switch (OrderSegment.Version)
            {
            case 3:
                OrderSegment.SetStringElement(12, 1, sScrollRef);
                break;
            case 4:
            case 5:
                OrderSegment.SetStringElement(13, 1, sScrollRef);
                break;

            default:
                throw new InvalidOperationException();
            }

            return true;
        }

        protected override void OnExecuteComplete(FinDialog aDialog)
        {
            var vResp = new List<FinPortfOrderStatResp>();

            // Each response segment yields exactly one entry, in response order.
            foreach (FinSegment tResponse in ResponseSegments)
            {
                var tOrderStats = FinPortfOrderStatResp.FromSegmentHIWSO(tResponse);
                vResp.Add(tOrderStats);
            }

            m_vOrderStats = vResp.ToArray();
        }

        #endregion
    }
}
