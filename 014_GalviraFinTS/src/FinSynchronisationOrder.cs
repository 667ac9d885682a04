using System;


namespace Galvira.FinTS
{
	/// <summary>
	/// FinTS "Task Library" synchronisation order.
	/// </summary>
	/// <remarks>
	/// 	After having synchronized the customer system with the FinTS institute,
	/// 	the customer system ID, the last message number and the signature numbers
	/// 	may contain different values than before. For conveniance reasons the changed values are
	/// 	returned by this order class through <see cref="CustSysID" />, <see cref="LastMsgNo" />,
	/// 	<see cref="LastSigNo" />, and <see cref="LastDigSigNo" /> and thus can be immediately
	/// 	obtained from the sync dialog.
	/// </remarks>

	public class FinSynchronisationOrder : FinOrder
	{
		// Attributes

		private string m_sCustSysID;
		private int m_nLastMsgNo;
		private long m_nLastSigNo;
		private long m_nLastDigSigNo;


		/// <summary>
		/// Static factory method.
		/// </summary>
		/// <param name="aDialog">
		/// 	The dialog in which context the synchronization takes place.
		/// </param>
		/// <param name="nSyncMode">
		/// 	Synchronisation mode.
		/// </param>
		/// <remarks>
		/// 	This method is provided for historical reasons and will be removed in a future version.
		/// </remarks>

		public static FinSynchronisationOrder Build (FinDialog aDialog, FinSyncMode nSyncMode)
		{
			if (aDialog == null)
				throw new ArgumentNullException ();

			// HKSYN version 2 is used for FinTS versions below 300 and version 3 otherwise.
			FinSegment aHKSYN = new FinSegment ("HKSYN", aDialog.Contact.FinTSVersion < 300 ? 2 : 3);
			// The sync mode goes into DEG 2, element 1 as its enum integer value.
			aHKSYN.SetIntegerElement (2, 1, (int)nSyncMode);

			return new FinSynchronisationOrder (aHKSYN);
		}


		/// <summary>
		/// Constructor (System ID).
		/// </summary>
		/// <param name="aHKSYN">
		/// 	The HKSYN segment which constitutes the binary content of this order.
		/// </param>

		public FinSynchronisationOrder (FinSegment aHKSYN) : base (aHKSYN, null)
		{
		}


		/// <summary>
		/// Return the customer system ID returned by the FinTS server.
		/// </summary>
		/// <remarks>
		/// 	The customer system ID can only be obtained with synchronisation mode
		/// 	<see cref="FinSyncMode.SyncCustSysID"/>.
		/// </remarks>

		public string CustSysID
		{
			get { return m_sCustSysID; }
		}


		/// <summary>
		/// Return the last number of succesfully executed message returned from the FinTS server.
		/// </summary>
		/// <remarks>
		/// 	Synchronisation mode <see cref="FinSyncMode.SyncMsgNo"/> applies.
		/// </remarks>

		public int LastMsgNo
		{
			get { return m_nLastMsgNo; }
		}


		/// <summary>
		/// Return the last number signature control returned from the FinTS server.
		/// </summary>
		/// <remarks>
		/// 	Synchronisation mode <see cref="FinSyncMode.SyncSigID"/> applies.
		/// </remarks>

		public long LastSigNo
		{
			get { return m_nLastSigNo; }
		}


		/// <summary>
		/// Return the last encrypted signature control returned from the FinTS server.
		/// </summary>
		/// <remarks>
		/// 	Synchronisation mode <see cref="FinSyncMode.DigSignatureID"/> applies.
		/// </remarks>

		public long LastDigSigNo
		{
			get { return m_nLastDigSigNo; }
		}


		/// <summary>
		/// Callback for derived classes.
		/// </summary>
		/// <param name="aDialog">
		/// 	Dialog in which context the order was executed.
		/// </param>

		protected override void OnExecuteComplete (FinDialog aDialog)
		{
			FinSegment aHISYN = ResponseSegment;
			// Values are taken only from a HISYN reply. Any other or missing response leaves all
			// four properties at their defaults.
			if (aHISYN != null && aHISYN.Type == "HISYN")
			{
				m_sCustSysID = aHISYN.GetStringElement (2, 1);
				// Reply DEGs 2..5 carry, in order, the system ID, the message number, the
				// signature number and the digital signature number.
				m_nLastMsgNo = aHISYN.GetIntegerElement (3, 1);

				string sSigNo = aHISYN.GetStringElement (4, 1);
				// The signature counters are parsed as 64-bit values. Empty elements leave the
				// previous value, and a non-numeric value throws FormatException.
				if (!string.IsNullOrEmpty (sSigNo))
					m_nLastSigNo = Int64.Parse (sSigNo);

				string sDigSigNo = aHISYN.GetStringElement (5, 1);
				if (!string.IsNullOrEmpty (sDigSigNo))
					m_nLastDigSigNo = Int64.Parse (sDigSigNo);

				// The contact's ID is overwritten only when the server sent a non-empty one, so
				// modes that return no ID keep the existing value.
				if (!string.IsNullOrEmpty (m_sCustSysID))
					aDialog.Contact.CustSysID = m_sCustSysID;
			}
		}
	}
}
