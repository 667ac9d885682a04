using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Retrieve bookings from an account for a specified period.
	/// </summary>
	public class FinAcctMvmtsSpecifiedPeriod : FinOrder
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public FinAcctMvmtsSpecifiedPeriod()
		{
		}

		#region Construction

		/// <summary>
		/// Constructor from an order segment and the order account.
		/// </summary>
		public FinAcctMvmtsSpecifiedPeriod(FinSegment aHKKAZ, FinAcct aOrderAcct)
			: base(aHKKAZ, aOrderAcct)
		{
		}

		#endregion


		#region Public Methods

		/// <summary>
		/// Get array of booked SWIFT MT940 status messages (empty array if none).
		/// Returns null if not executed.
		/// "Booked" movements contain only booked booking lines and are closed on
		/// a daily basis. To get the booking statements for individual days, information
		/// about the startup and shutdown balances must be added by the client software.
		/// </summary>
		public SwiftStatement[] GetBooked()
		{
			// Null means OnExecuteComplete has not produced booked data; an executed order with no
			// data also leaves this null.
			if (m_aBookedTransBuffer == null)
				return null;

			using (System.IO.Stream aStm = m_aBookedTransBuffer.OpenRead())
			{
				Swift9xxBase[] aMsgs = Swift9xxBase.ReadAllMessages(aStm, 940);
				SwiftStatement[] aStmts = new SwiftStatement[aMsgs.Length];
				// Array.Copy casts each element, so every message read must be a SwiftStatement or
				// the copy throws.
				System.Array.Copy(aMsgs, aStmts, aMsgs.Length);
				return aStmts;
			}
		}

		/// <summary>
		/// Get a statement reader for accessing booked SWIFT statements.
		/// Returns null if not executed.
		/// "Booked" movements contain only booked booking lines and are closed on a daily basis.
		/// To get the booking statements for individual days, information about the startup and
		/// shutdown balances must be added by the client software.
		/// </summary>
		public SwiftStatementReader BookedTrans
		{
			get
			{
				if (m_aBookedTransBuffer == null)
					return null;

				// The reader works on a read-only view over the same bytes, so it sees later
				// appends to the buffer only if it is created afterwards.
				return new SwiftStatementReader(
					new SwiftReader(new System.IO.MemoryStream(m_aBookedTransBuffer.Bytes,
					m_aBookedTransBuffer.Offset, m_aBookedTransBuffer.Length, false), SwiftOptions.MaxTolerance),
					940);
			}
		}

		/// <summary>
		/// Get byte buffer representing the booked SWIFT statements.
		/// Returns null if not executed.
		/// </summary>
		public FinByteBuffer BookedTransBuffer
		{
			get { return m_aBookedTransBuffer; }
		}


		/// <summary>
		/// Get array of non-booked SWIFT MT942 statements (empty if none).
		/// Returns null if not executed.
		/// "Non-booked movements" (english translation is bogus) or the interim transaction report
		/// contains movements followed by an indication of the funds that is valuable if no booking
		/// lines have yet been entered.
		/// </summary>
		public SwiftInterimTransRept[] GetNonbooked()
		{
			if (m_aNonbookedTransBuffer == null)
				return null;

			using (System.IO.Stream aStm = m_aNonbookedTransBuffer.OpenRead())
			{
				Swift9xxBase[] aMsgs = Swift9xxBase.ReadAllMessages(aStm, 942);
				SwiftInterimTransRept[] aStmts = new SwiftInterimTransRept[aMsgs.Length];
				System.Array.Copy(aMsgs, aStmts, aMsgs.Length);
				return aStmts;
			}
		}

		/// <summary>
		/// Get a statement reader for Non-booked SWIFT MT942 statements.
		/// Returns null if not executed.
		/// "Non-booked movements" (english translation is bogus) or the interim transaction report
		/// contains movements followed by an indication of the funds that is valuable if no booking
		/// lines have yet been entered.
		/// </summary>
		public SwiftStatementReader NonbookedTrans
		{
			get
			{
				if (m_aNonbookedTransBuffer == null)
					return null;

				return new SwiftStatementReader(
					new SwiftReader(new System.IO.MemoryStream(m_aNonbookedTransBuffer.Bytes,
					m_aNonbookedTransBuffer.Offset, m_aNonbookedTransBuffer.Length, false), SwiftOptions.MaxTolerance),
					942);
			}
		}

		/// <summary>
		/// Get byte buffer representing the non-booked SWIFT statements.
		/// Returns null if not executed.
		/// </summary>
		public FinByteBuffer NonbookedTransBuffer
		{
			get { return m_aNonbookedTransBuffer; }
		}

		#endregion



		#region FinOrder

		/// <summary>
		/// Set order-specific ScrollRef parameter.
		/// </summary>
		protected override bool InsertScrollRef(string sScrollRef)
		{
			// Element 7 is the same position Build uses for the scroll reference.
			OrderSegment.SetStringElement(7, 1, sScrollRef);
			return true;
		}

		/// <summary>
		/// Called when execution completes. Process the FinResponse segments.
		/// </summary>
		protected override void OnExecuteComplete(FinDialog aDialog)
		{
			// Reset first so a repeated execution does not append onto results from an earlier
			// run.
			m_aBookedTransBuffer = null;
			m_aNonbookedTransBuffer = null;

			foreach (FinSegment s in ResponseSegments)
			{
				FinByteBuffer buffer = s.GetBinaryElement(2, 1);
				if (buffer != null)
				{
					// The first response buffer is kept as the accumulator and later ones are
					// appended to it, so that first buffer object is modified in place.
					if (m_aBookedTransBuffer == null)
						m_aBookedTransBuffer = buffer;
					else
						m_aBookedTransBuffer.AppendByteBuffer(buffer);
				}
				buffer = s.GetBinaryElement(3, 1);
				if (buffer != null)
				{
					if (m_aNonbookedTransBuffer == null)
						m_aNonbookedTransBuffer = buffer;
					else
						m_aNonbookedTransBuffer.AppendByteBuffer(buffer);
				}
			}
		}

		#endregion


		#region Private Members

		private FinByteBuffer m_aBookedTransBuffer;
		private FinByteBuffer m_aNonbookedTransBuffer;

		#endregion
	}
}
