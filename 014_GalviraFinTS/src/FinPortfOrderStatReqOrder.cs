using System;
using System.Collections.Generic;

namespace Galvira.FinTS
{
	/// <summary>
	/// The portfolio order status request order to query the status of a
	/// registered portfolio order.
	/// </summary>
	public class FinPortfOrderStatReqOrder : FinOrder {
		// Member variables.
		private FinPortfOrderStatResp[] m_vOrderStats;

		/// <summary>
		/// Constructor to create a generic order for parsing.
		/// </summary>
		public FinPortfOrderStatReqOrder() {
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aHKWSO">The order segment.</param>
		/// <param name="aOrderAcct">The order account or null.</param>
		public FinPortfOrderStatReqOrder(FinSegment aHKWSO, FinAcct aOrderAcct)
			: base(aHKWSO, aOrderAcct) {
		}

		// Accessors.

		public FinPortfOrderStatResp[] OrderStats {
			get { return m_vOrderStats; }
		}

		// Overrides.

		protected override bool InsertScrollRef(string sScrollRef) {
			// The scroll reference sits at a different segment element per segment version;
			// versions other than 3, 4 and 5 are rejected rather than written to a guessed
			// position.
			switch (OrderSegment.Version) {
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

		/// <summary>
		/// Every response segment is taken as a status record, so the result has one entry per
		/// segment and is an empty array when the bank returns none.
		/// </summary>
		protected override void OnExecuteComplete(FinDialog aDialog) {
			// Parse the response segments.
			List<FinPortfOrderStatResp> vStats = new List<FinPortfOrderStatResp>();
			foreach (FinSegment aHIWSO in ResponseSegments) {
				FinPortfOrderStatResp aStat =
					FinPortfOrderStatResp.FromSegmentHIWSO(aHIWSO);
				vStats.Add(aStat);
			}
			// OrderStats stays null until execution completes.
			m_vOrderStats = vStats.ToArray();
		}
	}
}
