namespace Galvira.FinTS
{
	using Swift;

	/// <summary>
	/// Builder class for instances of <see cref="FinAcctStmtOrder"/> class representing a task to list the
	/// available account statements. Uses the HKKAU/HIKAUS segments.
	/// </summary>
	public class FinAcctStmtListBuilder : FinOrderBuilder
	{
		#region CTOR

		/// <summary>
		/// Initializes the FinAcctStmtListBuilder instance.
		/// </summary>
		/// <param name="aContact">User contact.</param>
		public FinAcctStmtListBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			// Versions newest first, as in the other builders.
			var vInfo = new FinOrderSegmentInfo[] 
				{ 
					new FinOrderSegmentInfo(HKKAU.SegType, HIKAUS.SegType, 3, 300, true),
					new FinOrderSegmentInfo(HKKAU.SegType, HIKAUS.SegType, 2, 300, true),
					new FinOrderSegmentInfo(HKKAU.SegType, HIKAUS.SegType, 1, 300),
				};
			this.Init(vInfo);
		}

		#endregion

		#region METHODS

		/// <summary>
		/// Builds a ready-to-execute list order.
		/// </summary>
		/// <param name="aOrderAcct">Account on which to order statement on.</param>
		/// <param name="nMaxNoEntries">Maximum number of statement events to obtain. May be zero to obtain all events.</param>
		/// <param name="sScrollRef">Scroll reference to continue the request from an earlier date.</param>
		public FinAcctStmtOrder Build(FinAcct aOrderAcct, int nMaxNoEntries, string sScrollRef)
		{
			FinSegment aSegment = this.BuildOrderSegment(aOrderAcct);
			int nGD = 3;
			if (nMaxNoEntries != 0)
				aSegment.SetIntegerElement(nGD, 1, nMaxNoEntries);
			nGD++;
			if (sScrollRef != null)
				aSegment.SetStringElement(nGD, 1, sScrollRef);
			nGD++;

			// No builder is passed, so these orders carry no acknowledgement settings.
			return new FinAcctStmtOrder(aSegment, aOrderAcct);
		}

		#endregion
	}
}
