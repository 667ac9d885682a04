using System;

namespace Galvira.FinTS
{
	/// <summary>Downloads a digital document from the FS. The document is forwarded to the client as is and may be saved into a file.</summary>
	public class FinMailDownloadOrder : FinOrder
	{
		// Download

		private FinMail m_aMail;


		/// <summary>Returns an unusable order instance.</summary>
		public FinMailDownloadOrder()
		{
		}


		/// <summary>Constructor that initializes the order with the specified segment.</summary>
		/// <param name="aOrderSegment">One of the supported order segments returned by <see cref="FinMailDownloadBuilder.Build(FinMail)" />.</param>
		public
		FinMailDownloadOrder(FinSegment aOrderSegment) :
				base(aOrderSegment, null)
		{
		}


		/// <summary>Mail document data.</summary>
		public FinMail Mail {
			get {
				return m_aMail;
			}
			internal set {
				m_aMail = value;
			}
		}

		// Insert scroll reference element into our order segment
		/// <summary>Inserts the scroll reference into the order segment.</summary>
		protected override bool InsertScrollRef(string sScrollRef)
		{
			// Position 6 matches the scroll reference element written by
			// FinMailDownloadBuilder.Build for every segment version.
			OrderSegment.SetStringElement(6, 1, sScrollRef);

			return true;
		}

		/// <summary>Invoked when <see cref="FinOrder.Execute" /> completes.</summary>
		protected override void OnExecuteComplete(FinDialog aDialog)
		{
			foreach(FinSegment aResponseSegment in ResponseSegments) {
				if(aResponseSegment.Type == "HIKAA") {
					// An order built from a FinMail fills in that same instance, so the caller's
					// mail object gains the document data; otherwise a new one is created.
					if(m_aMail == null) {
						m_aMail = new FinMail();
					}
					// With several HIKAA segments, each parse overwrites the same mail, so the
					// last one wins.
					m_aMail.ParseSegmentHIKAA(aResponseSegment);
				}
			}
		}
	}
}
