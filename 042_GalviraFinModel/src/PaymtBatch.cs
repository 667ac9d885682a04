using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// A batch of Paymt objects.
	/// </summary>
	/// <typeparam name="TPaymt">The type of Paymt objects included in the batch.</typeparam>
	public class PaymtBatch<TPaymt> : IEnumerable<TPaymt> where TPaymt : Paymt
	{
		#region Private Fields
		private TPaymt m_aMasterPaymt;
		private TPaymt[] m_vSlavePaymts;
		/// <summary>
		/// Built on first lookup only; it is never rebuilt, so slaves whose EndToEndId changes
		/// afterwards are still found under the old key.
		/// </summary>
		private Dictionary<string, List<TPaymt>> m_vEndToEndIdIndex;
		#endregion

		#region Construction
		/// <summary>
		/// A batch of the master and its slaves (the collection's GetTypedBatch builds it).
		/// </summary>
		internal PaymtBatch(TPaymt aMasterPaymt, TPaymt[] vSlavePaymts)
		{
			m_aMasterPaymt = aMasterPaymt;
			m_vSlavePaymts = vSlavePaymts;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// The database index of the batch.
		/// </summary>
		public int BatchOID
		{
			get { return m_aMasterPaymt.BatchOID; }
		}

		/// <summary>
		/// The master payment of the batch.
		/// </summary>
		public TPaymt MasterPaymt
		{
			get { return m_aMasterPaymt; }
		}

		/// <summary>
		/// The number of Paymt objects in the batch.
		/// </summary>
		public int Count
		{
			get { return m_vSlavePaymts.Length; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Get all batch paymts with a particular EndToEndId.
		/// </summary>
		/// <param name="sEndToEndId">The EndToEndId.</param>
		/// <returns></returns>
		public TPaymt[] SelectByEndToEndId(string sEndToEndId)
		{
			// Lazy allocation because this index is only used in rare circumstances.
			if (m_vEndToEndIdIndex == null)
			{
				_BuildEndToEndIdIndex();
			}

			List<TPaymt> vPaymts;

			if (m_vEndToEndIdIndex.TryGetValue(sEndToEndId, out vPaymts))
			{
				// Returns a copy, so callers cannot alter the index list through the result.
				return vPaymts.ToArray();
			}

			// An unknown id gives an empty array, never null.
			return new TPaymt[0];
		}

		/// <summary>
		/// Get the batch paymt with a particular EndToEndId, assuming that exactly one such paymt
		/// exists, otherwise null.
		/// </summary>
		/// <param name="sEndToEndId">The EndToEndId.</param>
		/// <returns></returns>
		public TPaymt GetSingleByEndToEndId(string sEndToEndId)
		{
			TPaymt[] vPaymts = SelectByEndToEndId(sEndToEndId);

			// Both zero matches and duplicate ids give null, so callers cannot tell them apart.
			if (vPaymts.Length != 1)
			{
				return null;
			}

			return vPaymts[0];
		}

		/// <summary>
		/// Set the scheduled transfer date for each paymt of the batch.
		/// </summary>
		/// <param name="tScheduledDate">The transfer date.</param>
		public void SetScheduledDate(SwiftDate tScheduledDate)
		{
			// Parent is optional; without one the dates are set without an update bracket.
			m_aMasterPaymt.Parent?.BeginUpdate();

			m_aMasterPaymt.ScheduledDate = tScheduledDate;

			foreach (TPaymt aPaymt in m_vSlavePaymts)
			{
				aPaymt.ScheduledDate = tScheduledDate;
			}

			m_aMasterPaymt.Parent?.EndUpdate();
		}

		/// <summary>
		/// Postprocessor to manually update the memory model for a batch that originated
		/// as an import from a business-oriented file format (such as PAIN).
		/// </summary>
		public void UpdateBatchMaster()
		{
			decimal dTotalValue =0m;
			string sTotalCurrencyCode = null;

			foreach(TPaymt aPaymt in m_vSlavePaymts)
			{
				// Totals cover slaves only; the master's own previous value is overwritten, not
				// added.
				Paymt pmt = (Paymt)aPaymt;
				dTotalValue += pmt.DecValue;
				// The first slave with a non-empty currency sets the code; slaves with an empty
				// code still add to the total.
				if(string.IsNullOrEmpty(sTotalCurrencyCode))
				{
					sTotalCurrencyCode = pmt.CurrencyCode;
				}
				else if(sTotalCurrencyCode != pmt.CurrencyCode)
				{
					// Once currencies differ the code stays "XXX", because "XXX" is never empty
					// and never equals a real code. With no slaves the total is 0 and the code
					// stays null.
					sTotalCurrencyCode = "XXX";
				}
			}

			// This brackets the master itself, unlike the other methods, which bracket the
			// master's Parent.
			m_aMasterPaymt.BeginUpdate();
			m_aMasterPaymt.DecValue = dTotalValue;
			((MonetaryObject)m_aMasterPaymt).CurrencyCode = sTotalCurrencyCode;
			// The purpose is built from Count, which counts the slaves and not the master.
			m_aMasterPaymt.PaymtPurpose = m_aMasterPaymt.CreateBatchPaymtPurpose(Count);
			m_aMasterPaymt.EndUpdate();
		}

		/// <summary>
		/// Postprocessor to manually update the memory model for a batch that originated
		/// as an import from a business-oriented file format (such as PAIN).
		/// </summary>
		/// <param name="tScheduledDate"></param>
		/// <returns></returns>
		public int UpdateBatchSlaves(SwiftDate tScheduledDate)
		{
			// SEPA direct debit fields are copied only for the Core and B2B scheme types.
			bool fSdd = (m_aMasterPaymt.SchemeType == PaymtSchemeType.SepaDirectDebitCore) ||
				(m_aMasterPaymt.SchemeType == PaymtSchemeType.SepaDirectDebitB2B);

			AcctPaymt aAcctMaster = m_aMasterPaymt as AcctPaymt;

			m_aMasterPaymt.Parent?.BeginUpdate();
			m_aMasterPaymt.ScheduledDate = tScheduledDate;
			m_aMasterPaymt.PaymtPurpose = m_aMasterPaymt.CreateBatchPaymtPurpose(Count);

			foreach(TPaymt aPaymt in m_vSlavePaymts)
			{
				Paymt pmt = (Paymt)aPaymt;
				// Every slave takes the master's PmtInfId, tying it to the master's payment
				// information block.
				pmt.PmtInfId = m_aMasterPaymt.PmtInfId;
				pmt.ScheduledDate = tScheduledDate;

				// Extra conditions for acct payments.
				AcctPaymt aAcctPaymt = pmt as AcctPaymt;

				// The acct fields are copied only when both master and slave are AcctPaymt; any
				// other pairing skips them.
				if((aAcctPaymt != null) && (aAcctMaster != null))
				{
					aAcctPaymt.InitiatorName = aAcctMaster.InitiatorName;
					aAcctPaymt.BatchBooking = aAcctMaster.BatchBooking;
					aAcctPaymt.VopOptInPreferred = aAcctMaster.VopOptInPreferred;
				}

				// Extra conditions for SDDs.
				if (fSdd)
				{
					pmt.CreditorId = m_aMasterPaymt.CreditorId;
					pmt.LocalInstrumentCode = m_aMasterPaymt.LocalInstrumentCode;
					pmt.SequenceType = m_aMasterPaymt.SequenceType;
				}
			}

			m_aMasterPaymt.Parent?.EndUpdate();

			// Returns the slave count, which excludes the master.
			return Count;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the batch paymts, not counting the master paymt.
		/// </summary>
		/// <returns></returns>
		public IEnumerator<TPaymt> GetEnumerator()
		{
			// The master is not enumerated.
			return m_vSlavePaymts.Cast<TPaymt>().GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the batch paymts, not counting the master paymt.
		/// </summary>
		/// <returns></returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Builds an index of EndToEndIds and associated Paymt objects from the batch.
		/// </summary>
		private void _BuildEndToEndIdIndex()
		{
			m_vEndToEndIdIndex = new Dictionary<string, List<TPaymt>>();

			foreach (TPaymt aPaymt in m_vSlavePaymts)
			{
				List<TPaymt> v;
				// A slave whose EndToEndId is null makes Add throw, since Dictionary keys cannot
				// be null.
				m_vEndToEndIdIndex.TryGetValue(aPaymt.EndToEndId, out v);
				if(v == null)
				{
					v = new List<TPaymt>();
					m_vEndToEndIdIndex.Add(aPaymt.EndToEndId, v);
				}
				v.Add(aPaymt);
			}
		}
		#endregion
	} // class PaymtBatch

	/// <summary>
	/// An IComparer subclass that can compare two Paymt objects based on their ScheduledDate.
	/// </summary>
	/// <typeparam name="TPaymt">The type of the Paymt objects to be compared.</typeparam>
	public class PaymtDateComparer<TPaymt> : IComparer, System.Collections.Generic.IComparer<TPaymt> where TPaymt : Paymt
	{
		#region Fields
		private bool m_fDescending;
		#endregion

		#region Constructors
		public PaymtDateComparer(bool fDescending)
		{
			m_fDescending = fDescending;
		}
		#endregion

		#region IComparer Members
		/// <summary>
		/// Compares two paymts based on date, then ID.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		int IComparer.Compare(object x, object y)
		{
			return _Compare((TPaymt)x, (TPaymt)y);
		}
		#endregion

		#region IComparer<Paymt> Members
		int System.Collections.Generic.IComparer<TPaymt>.Compare(TPaymt x, TPaymt y)
		{
			return _Compare(x, y);
		}
		#endregion

		#region Private Methods
		private int _Compare(TPaymt x, TPaymt y)
		{
			// Compare date.
			int nCompare = 0;

			// Need a master sort order across all paymt sets.
			if (object.ReferenceEquals(x,y))
			{
				// Identical references, including two nulls, compare equal before any null checks.
				return 0;
			}
			else if(x == null)
			{
				// A null sorts first when ascending. If only one side is null, the code below
				// still reads SortByOID on both.
				nCompare = -1;
			}
			else if(y == null)
			{
				nCompare = 1;
			}
			else
			{
				nCompare =
					x.SortByDate.CompareTo(y.SortByDate);
			}

			if(nCompare == 0)
			{
				// Subtracting ints can overflow when the ids are far apart, which flips the sign.
				nCompare = x.SortByOID - y.SortByOID;

				// Ensure that a BatchMaster always
				// comes before/after its slaves.
				if (nCompare == 0)
				{
					if (x.IsBatchMaster)
					{
						// The master sorts before its slaves in both directions: descending sets 1,
						// which the final negation below turns into -1.
						nCompare = m_fDescending ? 1 : -1;
					}
					else if (y.IsBatchMaster)
					{
						nCompare = m_fDescending ? -1 : 1;
					}
					else
					{
						// Falls back to OID so that slaves under the same master have a stable
						// order.
						nCompare = x.OID - y.OID;
					}
				}
			}

			// Handle descending comparison.
			if (!m_fDescending)
			{
				return nCompare;
			}
			else
			{
				// Negation reverses the whole result, including the null order and the master
				// placement set above.
				return -nCompare;
			}
		}
		#endregion
	} // PaymtDateComparer
} // Galvira.FinModel
