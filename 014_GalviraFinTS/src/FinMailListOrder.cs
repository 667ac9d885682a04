using System;
using System.Collections.Generic;

namespace Galvira.FinTS
{
	/// <summary>Request list of available mails.<br />
	/// To acknowledge a document (after downloading it via <see cref="FinMailDownloadOrder" />), use a <see cref="FinMailConfirmOrder" />).</summary>
	public class FinMailListOrder : FinOrder
	{
		// List

		private FinMail[] m_vMails;
		

		/// <summary>Returns an unusable order instance.</summary>
		public FinMailListOrder()
		{
		}


		/// <summary>Constructor that initializes the order with the specified segment.</summary>
		/// <param name="aOrderSegment">One of the supported order segments returned by <see cref="FinMailListBuilder.Build" />.</param>
		public
		FinMailListOrder(FinSegment aOrderSegment) :
				base(aOrderSegment, null)
		{
		}


		/// <summary>Mail receipt list.</summary>
		public FinMail[] Mails {
			get {
				return m_vMails;
			}
		}


		// Insert scroll reference element into our order segment
		/// <summary>Inserts the scroll reference into the order segment.</summary>
		protected override bool InsertScrollRef(string sScrollRef)
		{
			FinSegment aOrderSegment = OrderSegment;
			// Positions must match FinMailListBuilder.Build: scroll reference at 4 in version 1
			// and at 8 in version 2.
			if(aOrderSegment.Version == 1) {
				aOrderSegment.SetStringElement(4, 1, sScrollRef);
			}
			else {
				aOrderSegment.SetStringElement(8, 1, sScrollRef);
			}

			return true;
		}

		/// <summary>Invoked when <see cref="FinOrder.Execute" /> completes.</summary>
		protected override void OnExecuteComplete(FinDialog aDialog)
		{
			// Mails is rebuilt on every completion; with no HIPOF segment it becomes an empty
			// array, not null.
			List<FinMail> vMails = new List<FinMail>();

			foreach(FinSegment aResponseSegment in ResponseSegments) {
				if(aResponseSegment.Type == "HIPOF")
				{
					FinMail aMail = new FinMail();
					aMail.ParseSegmentHIPOF(aResponseSegment);
					vMails.Add(aMail);
				}
			}

			m_vMails = vMails.ToArray();
		}
	}
}
