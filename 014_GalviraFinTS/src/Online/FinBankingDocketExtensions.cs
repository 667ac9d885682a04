using System;

namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Extension methods that turn bank status segments and notice segments into docket lines.
	/// </summary>
	public static class FinBankingDocketExtensions
	{
		/// <summary>
		/// Appends the relevant elements of the status segment to use in a docket.
		/// </summary>
		/// <param name="aDocket">The docket to which the result messages should be appended.</param>
		/// <param name="aFinOrder">The order whose status segment shall be dockected.</param>
		public static void AppendOrderResponse(this IFinDocket aDocket, FinOrder aFinOrder)
		{
			if (aDocket == null)
			{
				throw new ArgumentNullException(nameof(aDocket));
			}
			if (aFinOrder == null)
			{
				throw new ArgumentNullException(nameof(aFinOrder));
			}

			FinStatusSegment aStatusSegment = aFinOrder.StatusSegment;
			if (aStatusSegment != null)
			{
				string sOrderSegmentType = aFinOrder.OrderType;
				int nOrderStatusThreshold = aFinOrder.StatusThreshold;
				// A TAN order that has finished with success or error reports on behalf of the
				// order it authorized, so that order's segment type and threshold decide the
				// filtering.
				if (aFinOrder is FinTan aTan &&
					aTan.AssociatedOrder != null &&
					(aTan.TanProcessStatus == FinDialogResultCode.Success || aTan.TanProcessStatus == FinDialogResultCode.Error))
				{
					sOrderSegmentType = aTan.AssociatedOrder.OrderType;
					nOrderStatusThreshold = aTan.AssociatedOrder.StatusThreshold;
				}

				AppendStatusSegment(aDocket, aStatusSegment, sOrderSegmentType, nOrderStatusThreshold);
			}
		}

		/// <summary>
		/// Appends the bank notice of the given HIKIM to use in a docket.
		/// </summary>
		/// <param name="aDocket">The docket to which the result messages should be appended.</param>
		/// <param name="aHIKIM">The HIKIM whose notice shall be dockected.</param>
		public static void AppendBankNotice(this IFinDocket aDocket, FinSegment aHIKIM)
		{
			if (aDocket == null)
			{
				throw new ArgumentNullException(nameof(aDocket));
			}
			if (aHIKIM == null)
			{
				throw new ArgumentNullException(nameof(aHIKIM));
			}

			// A notice may span several lines; each non-empty line becomes its own docket entry,
			// so CRLF pairs and blank lines add nothing.
			void __AppendBankNoticeString(int nStatusCode, string sBankNotice)
			{
				if (!string.IsNullOrEmpty(sBankNotice))
				{
					foreach (string sNotificationLine in sBankNotice.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
					{
						aDocket.Append("HIKIM", nStatusCode, sNotificationLine);
					}
				}
			}
			// Element 2 is logged under code 1000 and element 3 under 1001, which keeps the two
			// notice parts apart in the docket.
			__AppendBankNoticeString(1000, aHIKIM.GetStringElement(2, 1));
			__AppendBankNoticeString(1001, aHIKIM.GetStringElement(3, 1));
		}

		internal static void AppendStatusSegment(this IFinDocket aDocket, FinStatusSegment aStatusSegment, string sOrderSegmentType, int nThreshold)
		{
			if (aDocket == null)
			{
				throw new ArgumentNullException(nameof(aDocket));
			}
			if (aStatusSegment == null)
			{
				throw new ArgumentNullException(nameof(aStatusSegment));
			}

			foreach (FinStatus aStatus in aStatusSegment)
			{
				// exclude some irrelevant segment specific status codes (e.g. from dialog setup)
				int nStatusCode = aStatus.Code;
				// Each listed segment type drops its own routine codes; codes below 100 are
				// dropped for HKVVB, HKIDN and HKISA, and HKSPA is never docketed at all.
				switch (sOrderSegmentType)
				{
					case "HIRMG":
						if (nStatusCode == 1060 ||
							nStatusCode == 3060 ||
							nStatusCode == 9050 ||
							nStatusCode == 3092 ||
							nStatusCode == 3920 ||
							nStatusCode == 3076)
							continue;
						break;

					case "HKVVB":
						if (nStatusCode < 100 ||
							nStatusCode == 1040 ||
							nStatusCode == 1050 ||
							nStatusCode == 3050 ||
							nStatusCode == 3076 ||
							nStatusCode == 3920 ||
							nStatusCode == 3921)
							continue;
						break;

					case "HKIDN":
						if (nStatusCode < 100 ||
							nStatusCode == 3076 ||
							nStatusCode == 3920)
							continue;
						break;

					case "HKISA":
						if (nStatusCode < 100 ||
							nStatusCode == 3010 ||
							nStatusCode == 3310)
							continue;
						break;

					case "HKTAN":
						if (nStatusCode == 3076 ||
							nStatusCode == 3920 ||
							nStatusCode == 3956)
							continue;
						break;

					case "HKVPP":
					case "HKVOO":
						if (nStatusCode == 3093 ||
							nStatusCode == 3040 ||
							nStatusCode == 3092)
							continue;
						break;

					case "HKSPA":
						continue;
				}

				// apply status code threshold
				if (nStatusCode >= nThreshold)
				{
					aDocket.Append(sOrderSegmentType, nStatusCode, aStatus.ToString(FinStatusParts.NoCode));
				}
			}
		}
	}
}
