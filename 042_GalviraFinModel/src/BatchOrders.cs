/*
 * Combines payments into batch orders and takes existing batches apart. BatchInfo and BatchInfos
 * index payments by batch OID, pairing a parent with its children and checking that dates and sums
 * agree. BatchOrders decides whether a selection can be broken, batched or submitted as a multi
 * order. MakeBatches merges eligible local payments into new master payments grouped by account,
 * scheme, instrument, date and payment-information ID. Every AcctPaymts collection that
 * MakeBatches touches is bracketed by BeginUpdate and EndUpdate and then reindexed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Galvira.Sepa;

namespace Galvira.FinModel
{
	#region BatchInfo

	/// <summary>
	/// Children keep insertion order, so IsFirst and IsLast compare by reference against the first
	/// and last child added.
	/// </summary>
	class BatchInfo
	{
		private int m_nBatchOID;

		private Paymt m_aParentPaymt;
		private List<Paymt> m_vChildPaymts;

		public BatchInfo(int nBatchOID)
		{
			m_nBatchOID = nBatchOID;

			m_vChildPaymts = new List<Paymt>();
		}
		
		public int BatchOID
		{
			get
			{
				return m_nBatchOID;
			}
		}
		
		public Paymt ParentPaymt
		{
			get
			{
				return m_aParentPaymt;
			}
		}
		
		public int Count
		{
			get
			{
				return m_vChildPaymts.Count;
			}
		}
		
		public Paymt[] ChildPaymts
		{
			get
			{
				return m_vChildPaymts.ToArray();
			}
		}

		public void SetParentPaymt(Paymt aPaymt)
		{
			m_aParentPaymt = aPaymt;
		}
		
		public void AddChildPaymt(Paymt aPaymt)
		{
			m_vChildPaymts.Add(aPaymt);
		}

		public bool Contains(Paymt aPaymt)
		{
			return m_vChildPaymts.Contains(aPaymt);
		}

		public int IndexOf(Paymt aPaymt)
		{
			return m_vChildPaymts.IndexOf(aPaymt);
		}

		public bool IsFirst(Paymt aPaymt)
		{
			return (m_vChildPaymts.Count > 0 && Object.ReferenceEquals(m_vChildPaymts[0], aPaymt));
		}

		public bool IsLast(Paymt aPaymt)
		{
			return (m_vChildPaymts.Count > 0 && Object.ReferenceEquals(m_vChildPaymts[m_vChildPaymts.Count - 1], aPaymt));
		}

		/// <summary>
		/// Example: a parent of 150.00 with children of 100.00 and 50.00 on its date passes, while
		/// 100.00 and 49.99 fails; a missing parent or no children also fails.
		/// </summary>
		public bool IsConsistent
		{
			get
			{
				if (m_aParentPaymt == null)
					return false;

				if(m_vChildPaymts.Count == 0)
					return false;

				decimal nSum = 0;

				DateTime dtScheduled = m_aParentPaymt.SortByDate;

				foreach (Paymt aPaymt in m_vChildPaymts)
				{
					if (aPaymt.SortByDate != dtScheduled)
						return false;

					nSum += aPaymt.DecValue;
				}

				if (nSum != m_aParentPaymt.DecValue)
					return false;

				return true;
			}
		}
	}

	#endregion


	#region BatchInfos

	/// <summary>
	/// Get-or-create index by batch OID, so parents and children may arrive in any order.
	/// </summary>
	class BatchInfos : IEnumerable<BatchInfo>
	{
		private Dictionary<int, BatchInfo> m_vBatchInfos = new Dictionary<int, BatchInfo>();

		public BatchInfo ProduceBatchInfo(int nBatchOID)
		{
			BatchInfo aBatchInfo;

			if (!m_vBatchInfos.TryGetValue(nBatchOID, out aBatchInfo))
			{
				aBatchInfo = new BatchInfo(nBatchOID);

				m_vBatchInfos.Add(nBatchOID, aBatchInfo);
			}

			return aBatchInfo;
		}

		/// <summary>
		/// Unlike ProduceBatchInfo, returns null for an unknown OID instead of creating an entry.
		/// </summary>
		public BatchInfo GetBatchInfo(int nBatchOID)
		{
			BatchInfo aBatchInfo;

			m_vBatchInfos.TryGetValue(nBatchOID, out aBatchInfo);

			return aBatchInfo;
		}

		public BatchInfo AddBatchParent(Paymt aPaymt, int nBatchOID)
		{
			BatchInfo aBatchInfo = this.ProduceBatchInfo(nBatchOID);

			// A second parent for the same OID replaces the first.
			aBatchInfo.SetParentPaymt(aPaymt);

			return aBatchInfo;
		}

		public BatchInfo AddChildPaymt(Paymt aPaymt, int nBatchOID)
		{
			BatchInfo aBatchInfo = this.ProduceBatchInfo(nBatchOID);

			aBatchInfo.AddChildPaymt(aPaymt);

			return aBatchInfo;
		}

		public IEnumerator<BatchInfo> GetEnumerator()
		{
			return m_vBatchInfos.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_vBatchInfos.Values.GetEnumerator();
		}
	}

	#endregion

	#region BatchOrders

	public static class BatchOrders
	{
		#region Break

		/// <summary>
		/// The foreach casts each element to AcctPaymt, so every element must be one; null or empty
		/// input gives false.
		/// </summary>
		public static bool CanBreakBatch(IList vPaymts)
		{
			if (vPaymts == null || vPaymts.Count == 0)
				return false;

			foreach (AcctPaymt aPaymt in vPaymts)
			{
				if (!aPaymt.IsBatchMaster)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Non-master entries are skipped, and the lists returned for each master are concatenated.
		/// </summary>
		public static ModelObjectList BreakBatch(ICollection vPaymts)
		{
			ModelObjectList vResult = new ModelObjectList();

			if (vPaymts != null)
			{
				foreach (AcctPaymt aPaymt in vPaymts)
				{
					if (aPaymt.IsBatchMaster)
					{
						ModelObjectList vBreaks = aPaymt.Paymts.BreakBatch(aPaymt);

						vResult.AddList(vBreaks);
					}
				}
			}

			return vResult;
		}

		#endregion

		#region Make

		/// <summary>
		/// A single payment whose derived type is already a multi order is returned as is;
		/// otherwise the selection is checked as a new batch, which can accept a single plain
		/// payment.
		/// </summary>
		public static OutboxOrderType CanObtainBatchOrder(IList vPaymts)
		{
			if (vPaymts == null || vPaymts.Count == 0)
				return OutboxOrderType.None;

			if (vPaymts.Count == 1)
			{
				OutboxOrderType tpOrder = ((AcctPaymt)vPaymts[0]).DeriveOrderType();

				if (OutboxOrderTypeConverter.IsMultOrderType(tpOrder))
					return tpOrder;
			}

			return CanCreateBatchOrder(vPaymts);
		}

		/// <summary>
		/// Every payment must be local and unbatched, and must share the first payment's Acct
		/// instance, scheme and derived order type. Each must also pass ValidateOrder, where null
		/// means no error. The result is the scheme's multi order type, not the payments' own type.
		/// </summary>
		public static OutboxOrderType CanCreateBatchOrder(IList vPaymts)
		{
			if (vPaymts == null || vPaymts.Count == 0)
				return OutboxOrderType.None;

			AcctPaymt aPaymt0 = (AcctPaymt)vPaymts[0];
			PaymtSchemeType tpScheme = aPaymt0.SchemeType;
			OutboxOrderType tpOrder = aPaymt0.DeriveOrderType();

			OutboxOrderType tpMultOrder = tpScheme.DeriveMultOrderType();

			if (tpMultOrder == OutboxOrderType.None)
				return OutboxOrderType.None;

			foreach (AcctPaymt aPaymt in vPaymts)
			{
				if (!aPaymt.IsLocal)
					return OutboxOrderType.None;

				if (aPaymt.BatchPaymtType != BatchPaymtTypes.Null)
					return OutboxOrderType.None;

				if (!Object.ReferenceEquals(aPaymt0.Acct, aPaymt.Acct))
					return OutboxOrderType.None;

				if (aPaymt.SchemeType != tpScheme)
					return OutboxOrderType.None;

				if (tpOrder != aPaymt.DeriveOrderType())
					return OutboxOrderType.None;

				if (aPaymt.ValidateOrder(tpOrder) != null)
					return OutboxOrderType.None;
			}

			return tpMultOrder;
		}

		/// <summary>
		/// A single multi-order payment is returned unchanged. A single plain payment is returned
		/// only when fDoNotBatchSinglePaymt is set and it validates, else null. Every other case,
		/// including a plain single payment without the flag, goes to MakeBatch on the first
		/// payment's collection.
		/// </summary>
		public static AcctPaymt ObtainBatchOrder(ModelObjectList vPaymts, bool fDoNotBatchSinglePaymt = false)
		{
			if (vPaymts == null || vPaymts.Count == 0)
				return null;

			AcctPaymt aBatchPaymt = null;

			if (vPaymts.Count == 1)
			{
				AcctPaymt aPaymt0 = (AcctPaymt)vPaymts[0];

				OutboxOrderType tpOrder = aPaymt0.DeriveOrderType();

				switch (tpOrder)
				{
					case OutboxOrderType.SepaMultRemitt:
					case OutboxOrderType.SepaMultDirDeb:
					case OutboxOrderType.MultIntRemitt:
					case OutboxOrderType.SepaMultDirDebB2B:
					case OutboxOrderType.MultIntRemittIso20022:
					case OutboxOrderType.SepaMultInstPaymt:
						aBatchPaymt = aPaymt0;
						break;

					case OutboxOrderType.SepaSingRemitt:
					case OutboxOrderType.IntRemitt:
					case OutboxOrderType.SepaSingDirDeb:
					case OutboxOrderType.SepaSingDirDebB2B:
					case OutboxOrderType.IntRemittIso20022:
						if (fDoNotBatchSinglePaymt)
						{
							if (aPaymt0.ValidateOrder(tpOrder) == null)
								return aPaymt0;

							return null;
						}
						break;
				}
			}

			if (aBatchPaymt == null)
			{
				aBatchPaymt = ((AcctPaymt)vPaymts[0]).Paymts.MakeBatch(vPaymts);
			}

			return aBatchPaymt;
		}
		#endregion
		
		#region MakeBatches (Sammelüberweisung via FinDesk um einzelne SEPA Überweisung zusammenzufügen)

		/// <summary>
		/// fResult becomes true only once an element is seen, so empty input gives false, as does
		/// any non-AcctPaymt or ineligible element.
		/// </summary>
		public static bool CanMakeBatches(IEnumerable vPaymts)
		{
			if (vPaymts == null)
				return false;

			bool fResult = false;

			foreach (object aObject in vPaymts)
			{
				fResult = true;

				AcctPaymt aPaymt = aObject as AcctPaymt;

				if (aPaymt == null)
					return false;

				if (!_ValidatePaymtCanBeBatched(aPaymt))
					return false;
			}

			return fResult;
		}

		/// <summary>
		/// vPaymts is enumerated twice, so it must yield the same AcctPaymt items both times.
		/// </summary>
		public static ModelObjectList MakeBatches(IEnumerable vPaymts, bool fWithPmtInfIdOnly = false)
		{
			List<Batch> vBatches = new List<Batch>();
			List<AcctPaymt> vResult = new List<AcctPaymt>();
			HashSet<AcctPaymts> vModified = new HashSet<AcctPaymts>();

			// HashSet.Add is false for a collection already seen, so each one gets a single
			// BeginUpdate, matched in finally even when batching throws.
			foreach (AcctPaymt aPaymt in vPaymts)
			{
				AcctPaymts aPaymts = aPaymt.Paymts;

				if (aPaymts != null && vModified.Add(aPaymts))
					aPaymts.BeginUpdate();
			}

			try
			{
				foreach (AcctPaymt aPaymt in vPaymts)
				{
					// Ineligible payments are left out of the result entirely. Under
					// fWithPmtInfIdOnly, payments without a PmtInfId are returned unbatched.
					if (!_ValidatePaymtCanBeBatched(aPaymt))
						continue;

					if (fWithPmtInfIdOnly)
					{
						if (String.IsNullOrEmpty(aPaymt.PmtInfId))
						{
							vResult.Add(aPaymt);
							continue;
						}
					}

					Batch aBatch = null;

					// Linear search over open batches keyed on the same Acct instance, scheme,
					// local instrument, scheduled date and PmtInfId. Direct debits must also share
					// creditor and sequence type, and a mismatch keeps searching.
					foreach (Batch aOther in vBatches)
					{
						AcctPaymt aOtherPaymt = aOther.MasterPaymt;

						if (object.ReferenceEquals(aOtherPaymt.Acct, aPaymt.Acct) &&
							aOtherPaymt.SchemeType == aPaymt.SchemeType &&
							aOtherPaymt.LocalInstrumentCode == aPaymt.LocalInstrumentCode &&
							aOtherPaymt.ScheduledDate == aPaymt.ScheduledDate &&
							aOtherPaymt.PmtInfId == aPaymt.PmtInfId)
						{
							if (aPaymt.SchemeType == PaymtSchemeType.SepaDirectDebitCore ||
								aPaymt.SchemeType == PaymtSchemeType.SepaDirectDebitB2B)
							{
								if (!SepaCreditorID.SameCreditor(aOtherPaymt.CreditorId, aPaymt.CreditorId))
									continue;

								if (aOtherPaymt.SequenceType != aPaymt.SequenceType)
									continue;
							}

							aBatch = aOther;
							break;
						}
					}

					if (aBatch == null)
					{
						// A new master copies the first member's header fields and amount. It
						// takes creditor data only for direct debits and the VoP preference from
						// the account flags only for credit transfers.
						AcctPaymt aOther = new AcctPaymt(aPaymt.Acct, aPaymt.SchemeType);

						aOther.Amount = aPaymt.Amount;
						aOther.CurrencyCode = aPaymt.CurrencyCode;

						aOther.PmtInfId = aPaymt.PmtInfId;
						aOther.ScheduledDate = aPaymt.ScheduledDate;
						aOther.InitiatorName = aPaymt.InitiatorName;
						aOther.BatchBooking = aPaymt.BatchBooking;
						aOther.LocalInstrumentCode = aPaymt.LocalInstrumentCode;

						if (aPaymt.SchemeType == PaymtSchemeType.SepaDirectDebitCore ||
							aPaymt.SchemeType == PaymtSchemeType.SepaDirectDebitB2B)
						{
							aOther.CreditorId = aPaymt.CreditorId;
							aOther.SequenceType = aPaymt.SequenceType;
						}

						if (aPaymt.SchemeType == PaymtSchemeType.SepaCreditTransfer ||
						    aPaymt.SchemeType == PaymtSchemeType.SepaInstantCreditTransfer)
						{
							aOther.VopOptInPreferred = aOther.Acct.Flags.HasFlag(AcctFlags.VopOptInPreferred);
						}

						aBatch = new Batch();

						aBatch.MasterPaymt = aOther;

						vBatches.Add(aBatch);
					}
					else
					{
						// Example: 10, 20 and 30 EUR give a master of 60 EUR; adding a CHF payment
						// still sums the amount but sets the currency code to XXX.
						aBatch.MasterPaymt.Amount += aPaymt.Amount;

						if (aBatch.MasterPaymt.CurrencyCode != aPaymt.CurrencyCode)
							aBatch.MasterPaymt.CurrencyCode = @"XXX";
					}

					aBatch.SlavePaymts.Add(aPaymt);
				}

				foreach (Batch aBatch in vBatches)
				{
					int nCount = aBatch.SlavePaymts.Count;

					// Only groups of two or more become batches; for a lone member the master is
					// discarded and the original payment is returned.
					if (nCount > 1)
					{
						AcctPaymt aBatchPaymt = aBatch.MasterPaymt;

						Acct aAcct = aBatchPaymt.Acct;

						if (String.IsNullOrEmpty(aBatchPaymt.InitiatorName))
						{
							// A missing initiator name falls back to the originator name, then to
							// the holder name; a missing PmtInfId is generated with prefix P.
							aBatchPaymt.InitiatorName = aAcct.AcctOriginatorName ?? aAcct.AcctHolderName;
						}

						if (String.IsNullOrEmpty(aBatchPaymt.PmtInfId))
						{
							aBatchPaymt.PmtInfId = Galvira.Sepa.SepaUtil.GenerateIdentification("P");
						}

						aBatchPaymt.UpdateBatchPaymtPurpose(nCount);

						// The master's own OID becomes the batch OID, and each member copies it
						// along with PmtInfId and InitiatorName.
						aBatchPaymt.BatchOID = aBatchPaymt.OID;

						foreach (AcctPaymt aPaymt in aBatch.SlavePaymts)
						{
							aPaymt.BatchOID = aBatchPaymt.BatchOID;
							aPaymt.PmtInfId = aBatchPaymt.PmtInfId;
							aPaymt.InitiatorName = aBatchPaymt.InitiatorName;
						}

						vResult.Add(aBatchPaymt);

						aAcct.Paymts.Add(aBatchPaymt);
					}
					else
					{
						vResult.Add(aBatch.SlavePaymts[0]);
					}
				}
			}
			finally
			{
				foreach (AcctPaymts aPaymts in vModified)
				{
					aPaymts.EndUpdate();
					Paymt.ReIndexBatches(aPaymts);
				}
			}

			return new ModelObjectList(vResult);
		}

		/// <summary>
		/// Requires an account and a collection, a local payment not already batched, and a valid
		/// scheme that has a multi order type.
		/// </summary>
		private static bool _ValidatePaymtCanBeBatched(AcctPaymt aPaymt)
		{
			if (aPaymt.Acct == null || aPaymt.Paymts == null)
				return false;

			if (!aPaymt.IsLocal)
				return false;

			if (aPaymt.BatchPaymtType != BatchPaymtTypes.Null)
				return false;

			if (!aPaymt.ValidateScheme())
				return false;

			if (aPaymt.SchemeType.DeriveMultOrderType() == OutboxOrderType.None)
				return false;

			return true;
		}
		#endregion

		/// <summary>
		/// MasterPaymt is the new header payment; SlavePaymts holds the original payments in input
		/// order.
		/// </summary>
		private class Batch
		{
			public AcctPaymt MasterPaymt { get; set; }
			public List<AcctPaymt> SlavePaymts { get; private set; }

			public Batch()
			{
				this.SlavePaymts = new List<AcctPaymt>();
			}
		}
	}

	#endregion
}
