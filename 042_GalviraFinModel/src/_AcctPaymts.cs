/*
 * Holds one account's payments, kept in order of SortByDate so that range queries can start at
 * FindFirst and stop at the first later date. Three lookup maps sit beside that list: a legacy
 * batch map used only while loading, and outbox-OID and import-ID maps. OnObjectAdded,
 * OnObjectRemoved and the Notify* methods keep those maps in step with the payments. On top of
 * that it builds and breaks batches, deletes selections across accounts, and imports payments with
 * duplicate checks. It also merges bank-supplied postdated remittances with local ones through
 * scored matching, and a small extension turns payment states into display text.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Galvira.FinTS;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{

#region AcctPaymts

/// <summary>
/// Every element is an AcctPaymt; the accessors below cast without checking.
/// </summary>
public sealed class AcctPaymts : PaymtsCollection
	{
		internal AcctPaymts (Model aModel, Acct aAcct) : base (aModel, aAcct)
		{
		}

		public AcctPaymt AcctPaymtAt (int nIndex)
		{
			return (AcctPaymt) ObjectAt(nIndex);
		}

		/// <summary>
		/// State and batch-type arguments are bit masks, and a payment passes if it shares any bit
		/// with them. Payments whose BatchPaymtType is zero pass the type filter whatever
		/// nBatchPaymtTypes holds.
		/// </summary>
		public AcctPaymt[] GetPaymts (AcctPaymtState nStates, BatchPaymtTypes nBatchPaymtTypes, DateTime tMinDate, DateTime tMaxDate)
		{
			List<AcctPaymt> vAcctPaymts = new List<AcctPaymt>(this.Count);

			int nFirst = 0;
			int nCount = this.Count;

			// With no lower bound the scan starts at index zero, and the FindFirst search is
			// skipped.
			if (tMinDate > DateTime.MinValue)
				nFirst = this.FindFirst(tMinDate);

			for (int i = nFirst; i < nCount; i++)
			{
				AcctPaymt		vPaymt = this.AcctPaymtAt(i);

				// Breaking here is only correct because the collection is ordered by SortByDate;
				// everything after this point is later still.
				if (vPaymt.SortByDate > tMaxDate)
					break;

				if ((vPaymt.State & nStates) != 0)
					{
						BatchPaymtTypes		nBatchPaymtType = vPaymt.BatchPaymtType;

						if (nBatchPaymtType == 0 || (nBatchPaymtType & nBatchPaymtTypes) != 0)
							vAcctPaymts.Add(vPaymt);
					}
			}

			return vAcctPaymts.ToArray();
		}

		/// <summary>
		/// Returns a snapshot array of every payment indexed by import ID, in dictionary order, so
		/// callers can change the collection while walking it.
		/// </summary>
		public AcctPaymt[] GetPaymtsWithImportID ()
		{
			ICollection<AcctPaymt>		vValues = this.m_vMapImportID.Values;
			AcctPaymt[]					vPaymts = new AcctPaymt[vValues.Count];
			
			vValues.CopyTo(vPaymts, 0);

			return vPaymts;
		}

		/// <summary>
		/// Filled by OnLoadObject with legacy batch masters keyed by their stored BatchOID, read
		/// once in OnFinishLoad, then set to null; it is not usable after loading.
		/// </summary>
		private IDictionary<int, AcctPaymt>		m_vMapBatchOID = new Dictionary<int, AcctPaymt>();
		/// <summary>
		/// Entries can outlive a change of the payment's OutboxOID, so FindPaymtByOutboxOID checks
		/// the key again against the payment.
		/// </summary>
		private IDictionary<int, AcctPaymt>		m_vMapOutboxOID = new Dictionary<int, AcctPaymt>();
		private IDictionary<string, AcctPaymt>	m_vMapImportID = new Dictionary<string, AcctPaymt>();

		/// <summary>
		/// Opens an update bracket on every visible payment account and on the outbox, so all
		/// removals arrive as one change set. Each bracket is closed at the end. The caller's list
		/// is changed in place: batch masters are taken out of it.
		/// </summary>
		public static void DeletePaymts (Model aModel, ModelObjectList vSelectedPaymts)
		{
			const bool AllAccts = true;
			const bool AssoTAN = true;
			const AcctFlags AcctFlags_Exclude = AcctFlags.Hide;

			Acct[] vAccts = aModel.Accts.GetAccts(AcctTypes.Paymts, AllAccts, AssoTAN, AcctFlags_Exclude);

			foreach (Acct vAcct in vAccts)
				vAcct.Paymts.BeginUpdate();

			aModel.Outbox.BeginUpdate();

			// Walks backwards so that RemoveAt does not shift entries still to be visited. An
			// expanded master is broken and its slaves become standalone; a collapsed master is
			// deleted together with its slaves.
			for (int i = vSelectedPaymts.Count - 1; i >= 0; i--)
			{
				AcctPaymt	vPaymt = (AcctPaymt) vSelectedPaymts[i];

				if (vPaymt.IsBatchMaster)
				{
					if (vPaymt.IsBatchExpanded)
						vPaymt.Paymts.BreakBatch(vPaymt);
					else
						vPaymt.Paymts._DeletePaymt(vPaymt);

					vSelectedPaymts.RemoveAt(i);
				}
			}

			// A set, so a master whose batch lost several selected slaves is tidied up only once.
			HashSet<AcctPaymt>	vTouchedBatches = new HashSet<AcctPaymt>();

			foreach (AcctPaymt vPaymt in vSelectedPaymts)
			{
				// The master is captured before the slave is removed.
				AcctPaymt		vBatchMaster =(AcctPaymt)  vPaymt.BatchMaster;

				if (vBatchMaster != null)
					vTouchedBatches.Add(vBatchMaster);

				vPaymt.Remove();

				// A standalone remittance waiting in the outbox also takes its active outbox order
				// with it.
				if (vPaymt.IsNotInBatch && vPaymt.State == AcctPaymtState.OutboxRemitt)
				{
					OutboxOrder		vOrder = vPaymt.OutboxOrder;

					if (vOrder != null && vOrder.State == OutboxOrderState.Active)
						vOrder.Remove();
				}
			}

			foreach (AcctPaymt vMaster in vTouchedBatches)
			{
				PaymtBatch<AcctPaymt>vBatch = vMaster.GetBatch<AcctPaymt>();

				// A batch left empty loses its master, and the master's active order too;
				// otherwise UpdateBatchMaster recomputes the master from the slaves that remain.
				if (vBatch.Count == 0)
				{
					vMaster.Remove();

					if (vMaster.State == AcctPaymtState.OutboxRemitt)
					{
						OutboxOrder		vOrder = vMaster.OutboxOrder;

						if (vOrder != null && vOrder.State == OutboxOrderState.Active)
							vOrder.Remove();
					}
				}
				else
					vBatch.UpdateBatchMaster();
			}

			foreach (Acct vAcct in vAccts)
				vAcct.Paymts.EndUpdate();

			aModel.Outbox.EndUpdate();
		}

		/// <summary>
		/// Returns null unless BatchOrders reports a batch order type for the list. The first
		/// payment supplies the shared fields: PmtInfId (generated with prefix "P" if empty),
		/// scheduled date, initiator, batch booking and local instrument. Direct debits also take
		/// the creditor ID and sequence type, and credit transfers take the account's VoP
		/// preference. The master's BatchOID is its own OID, and each payment gets that BatchOID
		/// and the shared fields.
		/// </summary>
		public AcctPaymt MakeBatch (IList vPaymts)
		{
			OutboxOrderType		nBatchOrderType = BatchOrders.CanCreateBatchOrder(vPaymts);
			bool				fInMap = nBatchOrderType != OutboxOrderType.None;

			if (!fInMap)
				return null;

			AcctPaymt			vFirstPaymt = (AcctPaymt) vPaymts[0];

			PaymtSchemeType		nSchemeType = vFirstPaymt.SchemeType;
			string				sBatchPmtInfId = vFirstPaymt.PmtInfId;

			if (string.IsNullOrEmpty(sBatchPmtInfId))
				sBatchPmtInfId = SepaUtil.GenerateIdentification("P");

			SwiftDate			tBatchScheduledDate = vFirstPaymt.ScheduledDate;
			string				sBatchInitiatorName = vFirstPaymt.InitiatorName;
			SepaTriState		nBatchBooking = vFirstPaymt.BatchBooking;

			AcctPaymt			vBatchMaster = new AcctPaymt(this.Acct, nSchemeType);

			vBatchMaster.BeginUpdate();
			vBatchMaster.PmtInfId = sBatchPmtInfId;
			vBatchMaster.ScheduledDate = tBatchScheduledDate;
			vBatchMaster.InitiatorName = sBatchInitiatorName;
			vBatchMaster.BatchBooking = nBatchBooking;

			vBatchMaster.LocalInstrumentCode = vFirstPaymt.LocalInstrumentCode;

			if (nSchemeType == PaymtSchemeType.SepaDirectDebitCore || nSchemeType == PaymtSchemeType.SepaDirectDebitB2B)
				{
				//	The various DD mandate fields may not differ within a DD batch.

					vBatchMaster.CreditorId = vFirstPaymt.CreditorId;
					vBatchMaster.SequenceType = vFirstPaymt.SequenceType;
				}

			if (nSchemeType == PaymtSchemeType.SepaCreditTransfer || nSchemeType == PaymtSchemeType.SepaInstantCreditTransfer)
				vBatchMaster.VopOptInPreferred = vBatchMaster.Acct.Flags.HasFlag(AcctFlags.VopOptInPreferred);

			// Sets the master's BatchOID to its own OID and keeps the value for stamping the
			// slaves.
			int				nBatchOID = vBatchMaster.BatchOID = vBatchMaster.OID;

			vBatchMaster.EndUpdate();

			this.BeginUpdate();

			string		sBatchCurrencyCode = vFirstPaymt.CurrencyCode;
			decimal		nBatchAmount = 0;

			foreach (AcctPaymt vPaymt in vPaymts)
				{
				vPaymt.BeginUpdate();

				// Any currency different from the first payment's marks the batch as mixed. EUR 10
				// + EUR 5 gives a master of 15 EUR, while EUR 10 + USD 5 gives 15 with "XXX".
				if (vPaymt.CurrencyCode != sBatchCurrencyCode)
					sBatchCurrencyCode = "XXX";

				nBatchAmount += vPaymt.Amount;

				vPaymt.PmtInfId = sBatchPmtInfId;
				vPaymt.ScheduledDate = tBatchScheduledDate;
				vPaymt.InitiatorName = sBatchInitiatorName;
				vPaymt.BatchBooking = nBatchBooking;

				if (nBatchOrderType == OutboxOrderType.SepaMultDirDeb || nBatchOrderType == OutboxOrderType.SepaMultDirDebB2B)
					{
					//	The various DD mandate fields may not differ within a DD batch.

						vPaymt.CreditorId = vFirstPaymt.CreditorId;
						vPaymt.LocalInstrumentCode = vFirstPaymt.LocalInstrumentCode;
						vPaymt.SequenceType = vFirstPaymt.SequenceType;
					}

				vPaymt.BatchOID = nBatchOID;
				vPaymt.EndUpdate();
				}

			vBatchMaster.BeginUpdate();

			vBatchMaster.CurrencyCode = sBatchCurrencyCode;
			vBatchMaster.Amount = nBatchAmount;
			vBatchMaster.UpdateBatchPaymtPurpose(vPaymts.Count);

			vBatchMaster.EndUpdate();

			// The master is inserted inside the same update bracket as the slave changes, then
			// ReIndexBatches runs once all links are in place.
			InsertObject(vBatchMaster);

			this.EndUpdate();

			Paymt.ReIndexBatches(this);

			return vBatchMaster;
		}

		public ModelObjectList BreakBatch (AcctPaymt aMasterPaymt)
		{
		//	Break the batch (if any) that the master paymt manages into
		//	separate paymts, removing the batch master paymt itself.
		//	Return the list of paymts that belonged to the batch.

			this.BeginUpdate();

			ModelObjectList		vBatch =  this.GetBatch(aMasterPaymt);
			AcctPaymtState		nBreakToState = aMasterPaymt.State;

			// Each former slave takes the master's state and loses its BatchOID and PmtInfId, so
			// it no longer groups with anything.
			foreach (AcctPaymt vOtherPaymt in vBatch)
				{
					vOtherPaymt.State = nBreakToState;
					vOtherPaymt.BatchOID = 0;
					vOtherPaymt.PmtInfId = null;
				}

			aMasterPaymt.BatchOID = 0;

			this.Remove(aMasterPaymt);

			this.EndUpdate();

			return vBatch;
		}


		/// <summary>
		/// Sums, in account currency, debit payments up to today that are in the outbox or already
		/// sent. Batch masters count, while slaves whose batch type is nonzero and not BatchMaster
		/// are filtered out, so a batch is counted once. Payments flagged Warning are skipped.
		/// </summary>
		public decimal TotalAmountScheduled ()
		{
			const AcctPaymtState	nIncludeStates = AcctPaymtState.OutboxRemitt | AcctPaymtState.OutboxRemittSent;
			const BatchPaymtTypes	nIncludeTypes = BatchPaymtTypes.BatchMaster;

			decimal		nAmount = 0;

			foreach (AcctPaymt vPaymt in GetPaymts(nIncludeStates, nIncludeTypes, DateTime.MinValue, this.Today))
				{
					if (vPaymt.Debit)
						if (!vPaymt.Flags.HasFlag(AcctPaymtFlags.Warning))
							nAmount += vPaymt.DecValueInAcctCurrency();
				}

			return nAmount;
		}

		/// <summary>
		/// The number of visible payments due today (the payments view's status line).
		/// </summary>
		public int TotalCountDue
		{
			get
			{
				int			nCount = 0;
				// Counts only visible payments, due relative to the current date.
				SwiftDate	tToday = SwiftDate.Now;

				foreach (AcctPaymt vPaymt in this)
				{
					if (vPaymt.IsVisible && vPaymt.IsDue(tToday))
						nCount++;
				}

				return nCount;
			}
		}

		/// <summary>
		/// Unlike TotalCountDue, this sums every payment due on the given date, visible or not,
		/// each converted to the account currency.
		/// </summary>
		public decimal TotalAmountDue (DateTime tDueDate)
		{
			decimal		nAmount = 0;

			SwiftDate	tDueSwiftDate = new SwiftDate(tDueDate);

			foreach (AcctPaymt vPaymt in this)
			{
				if (vPaymt.IsDue(tDueSwiftDate))
					nAmount += vPaymt.DecValueInAcctCurrency();
			}

			return nAmount;
		}

		/// <summary>
		/// Counts payments that are both visible and emphasized.
		/// </summary>
		public int TotalCountEmphasized
		{
			get
			{
				int		nCount = 0;

				foreach (AcctPaymt vPaymt in this)
				{
					if (vPaymt.IsVisible && vPaymt.IsEmphasized)
						nCount++;
				}

				return nCount;
			}
		}

		/// <summary>
		/// A null sequence gives null. With fSkipDuplicates, each payment is checked only against
		/// payments already in the collection, since nothing is inserted until the loop ends.
		/// Accepted payments are moved to this account and inserted in one update; the array
		/// returned may be empty.
		/// </summary>
		public AcctPaymt[] ImportPaymts (IEnumerable<AcctPaymt> vPaymts, bool fSkipDuplicates)
		{
			if (vPaymts == null)
				return null;				//==>

			List<AcctPaymt> vAdded = new List<AcctPaymt>();

			foreach (AcctPaymt vPaymt in vPaymts)
			{
				if (!fSkipDuplicates || this.FindDuplicate(vPaymt) == null)
					{
						vPaymt.Acct = this.Acct;
						vAdded.Add(vPaymt);
					}
			}

			AcctPaymt[]		vPaymtsAdded = vAdded.ToArray();

			if (vPaymtsAdded.Length > 0) {
				this.BeginUpdate();
				this.InsertObjects(vPaymtsAdded);
                this.EndUpdate();
            }
            return vPaymtsAdded;
        }

		public AcctPaymt FindPaymtByOutboxOID (int nOutboxOID)
		{
			// Zero and -1 both count as having no outbox order.
			if (nOutboxOID == 0 || nOutboxOID == -1)
				return null;				//==>

			AcctPaymt		vPaymt;
			this.m_vMapOutboxOID.TryGetValue(nOutboxOID, out vPaymt);

			// Discards a stale map entry whose payment now carries another outbox OID.
			if (vPaymt != null && vPaymt.OutboxOID != nOutboxOID)
				vPaymt = null;

			return vPaymt;
		}

		public AcctPaymt FindPaymtByImportID (string sImportID)
		{
			if (string.IsNullOrEmpty(sImportID))
				return null;				//==>

			AcctPaymt		vPaymt;
			this.m_vMapImportID.TryGetValue(sImportID, out vPaymt);

			// Same staleness check as for outbox OIDs.
			if (vPaymt != null && vPaymt.ImportID != sImportID)
				vPaymt = null;
			
			return vPaymt;
		}

		/// <summary>
		/// A matching import ID decides at once. Otherwise the scan covers only payments with
		/// exactly the same SortByDate, and a payment counts as a duplicate when all seven fields
		/// match: ID pair, counterparty account and bank, value, currency and name digest.
		/// </summary>
		public AcctPaymt FindDuplicate (AcctPaymt aPaymt)
		{
			AcctPaymt	vPaymt = null;

			if (!string.IsNullOrEmpty(aPaymt.ImportID))
			{
				vPaymt = this.FindPaymtByImportID(aPaymt.ImportID);

				if (vPaymt != null)
					return vPaymt;			//==>
			}

			int		nFirst = this.FindFirst(aPaymt.SortByDate);
			int		nCount = this.Count;

			while (nFirst < nCount)
				{
				vPaymt = this.AcctPaymtAt(nFirst++);

				if (vPaymt.SortByDate > aPaymt.SortByDate)
					break;			//=========>

				if (aPaymt.PmtInfId == vPaymt.PmtInfId
						&& aPaymt.EndToEndId == vPaymt.EndToEndId
						&& aPaymt.PayeePayerAcctNo == vPaymt.PayeePayerAcctNo
						&& aPaymt.PayeePayerBankCode == vPaymt.PayeePayerBankCode
						&& aPaymt.DecValue == vPaymt.DecValue
						&& aPaymt.CurrencyCode == vPaymt.CurrencyCode
						&& aPaymt.PayeePayerNameDigest == vPaymt.PayeePayerNameDigest)
					return vPaymt;			//==>
				}

			return null;
		}

		/// <summary>
		/// Keeps payments whose state shares a bit with nStates, that are not batch slaves and not
		/// flagged Warning. Their ScheduledDate must fall inside the inclusive window; a default
		/// (null) bound leaves that side open. Each candidate is scored with Match, kept if the
		/// score reaches nMinScore, and the list is sorted by PaymtMatch's own ordering.
		/// </summary>
		public static PaymtMatch[] FindMatches (
					Paymt aArchetypePaymt,
					IEnumerable vPaymts,
					int nMinScore,
					AcctPaymtState nStates,
					SwiftDate tMinDate = default,
					SwiftDate tMaxDate = default)
		{
			List<PaymtMatch>	vMatches = new List<PaymtMatch>();

			foreach (AcctPaymt vPaymt in vPaymts)
			{
				if ((vPaymt.State & nStates) != 0)
					if (!vPaymt.IsBatchSlave)
						if (!vPaymt.Flags.HasFlag(AcctPaymtFlags.Warning))
						{
							if (tMinDate.IsNull || vPaymt.ScheduledDate >= tMinDate)
							if (tMaxDate.IsNull || vPaymt.ScheduledDate <= tMaxDate)
							{
								int				nScore = vPaymt.Match(aArchetypePaymt);

								if (nScore >= nMinScore)
								{
									PaymtMatch	vMatch = new PaymtMatch(vPaymt, nScore);

									vMatches.Add(vMatch);
								}
							}
						}
			}

			vMatches.Sort();

			return vMatches.ToArray();
		}

		public static AcctPaymt FindBestMatch (
					Paymt aArchetypePaymt,
					IEnumerable vPaymts,
					int nMinScore,
					AcctPaymtState nStates,
					SwiftDate tMinDate = default,
					SwiftDate tMaxDate = default)
		{
			PaymtMatch[]		vMatches =
									FindMatches(aArchetypePaymt, vPaymts, nMinScore, nStates, tMinDate, tMaxDate);

			// FindBestMatch treats the first sorted entry as the best. A tie refuses a choice:
			// scores 120 and 120 give null, while 130 and 120 give the first payment.
			switch (vMatches.Length)
				{
				case 0:
				//	No matches
					return null;

				case 1:
				//	One match
					return (AcctPaymt) vMatches[0].Paymt;

				default:
				//	Use the best match only if no other match has the same score
					if (vMatches[0].MatchScore > vMatches[1].MatchScore)
						return (AcctPaymt) vMatches[0].Paymt;

					return null;
				}
		}

		protected override void OnRepair ()
		{
			// Lets each payment restore its outbox state.
			foreach (AcctPaymt vPaymt in this)
				vPaymt.RepairOutboxState();
		}


	//	Override methods inherited from ModelObjectCollection

		protected override ModelObject OnLoadObject (PersistBinData aBinData)
		{
			// Only the flag bits in this mask survive loading; the legacy batch bits are read from
			// the unmasked flags just below.
			const AcctPaymtFlags	nLoadFlagsMask = (AcctPaymtFlags) 0xFFE3;

			AcctPaymt		vPaymt = new AcctPaymt(this.Model, this.Acct, aBinData);

			AcctPaymtState	nState = vPaymt.State;
			AcctPaymtFlags	nFlags = vPaymt.Flags & nLoadFlagsMask;

			AcctPaymtFlags	nBatchFlags = vPaymt.Flags & AcctPaymtFlags._LEGACY_BatchFlags;

			// Payments in this legacy state produce null here instead of a payment.
			if (nState == AcctPaymtState._LEGACY_AdvisedDirDeb)
				return null;					// => No longer supported

			AcctPaymtState	nLoadedState = nState;
			AcctPaymtFlags	nLoadedFlags = nFlags;

		//	Handle conversion of legacy states:

			if (nState == AcctPaymtState._LEGACY_AdvisedPaymt)
				nLoadedState = AcctPaymtState.Local;

			if (nState == AcctPaymtState._LEGACY_OutboxPostdatedRemitt)
				nLoadedState = AcctPaymtState.OutboxRemitt;

		//	Handle batches:

			if (nBatchFlags.HasFlag(AcctPaymtFlags._LEGACY_BatchMaster))
			{
				this.m_vMapBatchOID.Add(vPaymt.BatchOID, vPaymt);
				vPaymt.BatchOID = vPaymt.OID;
			}

			vPaymt.InternalSetState(nLoadedState, nLoadedFlags);

			// Indexes the loaded payment the same way OnObjectAdded does for later additions.
			if (vPaymt.OutboxOID != 0)
				this.m_vMapOutboxOID[vPaymt.OutboxOID] = vPaymt;

			if (!string.IsNullOrEmpty(vPaymt.ImportID))
				this.m_vMapImportID[vPaymt.ImportID] = vPaymt;

			if (!string.IsNullOrEmpty(vPaymt.PmtInfId))
				this.Model.OnPaymtAdded(vPaymt.PmtInfId, vPaymt);

			return vPaymt;
		}

		/// <summary>
		/// Relinks slaves to legacy masters: a slave whose BatchOID matches a stored key gets the
		/// master's new BatchOID and scheduled date. The map is dropped afterwards, whether or not
		/// it was used.
		/// </summary>
		protected override void OnFinishLoad ()
		{
			if (this.m_vMapBatchOID.Count > 0)
			{
				foreach (AcctPaymt vPaymt in this)
				{
					if (vPaymt.IsBatchSlave)
					{
						if (this.m_vMapBatchOID.TryGetValue(vPaymt.BatchOID, out AcctPaymt vBatchMaster))
						{
							vPaymt.InitBatchOID(vBatchMaster.BatchOID);
							vPaymt.InternalSetScheduledDate(vBatchMaster.ScheduledDate);
						}
					}
				}
			}

			this.m_vMapBatchOID = null;

			base.OnFinishLoad();
		}

		protected override void OnChanged (ModelCollectionChangedEventArgs aArgs)
		{
			base.OnChanged(aArgs);

			AcctPaymtsNotification.ProduceNotifications(this.Model);
		}

		protected override void OnCollectionChanged (ModelCollectionChangedEventArgs aArgs)
		{
			base.OnCollectionChanged(aArgs);

			PurgeNotification.ProduceNotification(this.Model);
		}

		/// <summary>
		/// An added payment advances the schedule of the standing order it came from, and is
		/// entered in the OID, import-ID and PmtInfId indexes.
		/// </summary>
		protected override void OnObjectAdded (ModelObject aObject)
		{
			AcctPaymt		vPaymt = (AcctPaymt) aObject;

			if (vPaymt.OriginatingSto != null)
				vPaymt.OriginatingSto.BumpSchedule();

			if (vPaymt.OutboxOID != 0)
				this.m_vMapOutboxOID[vPaymt.OutboxOID] = vPaymt;

			if (!string.IsNullOrEmpty(vPaymt.ImportID))
				this.m_vMapImportID[vPaymt.ImportID] = vPaymt;

			if (!string.IsNullOrEmpty(vPaymt.PmtInfId))
				this.Model.OnPaymtAdded(vPaymt.PmtInfId, vPaymt);
		}

		/// <summary>
		/// Mirrors OnObjectAdded so the maps and the model's PmtInfId index do not keep removed
		/// payments.
		/// </summary>
		protected override void OnObjectRemoved (ModelObject aObject)
		{
			AcctPaymt	vPaymt = (AcctPaymt) aObject;

			if (!string.IsNullOrEmpty(vPaymt.ImportID))
				this.m_vMapImportID.Remove(vPaymt.ImportID);

			if (vPaymt.OutboxOID != 0)
				this.m_vMapOutboxOID.Remove(vPaymt.OutboxOID);

			if (!string.IsNullOrEmpty(vPaymt.PmtInfId))
				this.Model.OnPaymtRemoved(vPaymt.PmtInfId, vPaymt);
		}

	//	Internal methods

		internal AcctPaymt ImportFinIntRemitt (FinIntRemitt aRemitt)
		{
			// Builds a DTAZV credit transfer from the remittance; it is scheduled for today when
			// the remittance gives no date.
			AcctPaymt		vPaymt = new AcctPaymt(this.Acct, PaymtSchemeType.DtazvCreditTransfer);
			
			vPaymt.ImportFinIntRemitt(aRemitt);

			if (vPaymt.ScheduledDate.IsNull)
				vPaymt.ScheduledDate = SwiftDate.Now;

			this.Add(vPaymt);

			return vPaymt;
		}

		internal void OutboxNotify (OutboxOrder aOrder)
		{
			// Forwards the outbox order to the payment that carries its OID, if any.
			AcctPaymt		vPaymt = this.FindPaymtByOutboxOID(aOrder.OID);

			if (vPaymt != null)
				vPaymt.OutboxNotify(aOrder);
		}

		/// <summary>
		/// Called with the old key after a payment's OutboxOID changes, so the map entry moves to
		/// the new key; zero means no key on either side.
		/// </summary>
		internal void NotifyChangeOutboxOID (AcctPaymt aPaymt, int nOldOutboxOID)
		{
			if (nOldOutboxOID != 0)
				this.m_vMapOutboxOID.Remove(nOldOutboxOID);

			if (aPaymt.OutboxOID != 0)
				this.m_vMapOutboxOID[aPaymt.OutboxOID] = aPaymt;
		}

		internal void NotifyChangeImportID (AcctPaymt aPaymt, string sOldImportID)
		{
			if (!string.IsNullOrEmpty(sOldImportID))
				this.m_vMapImportID.Remove(sOldImportID);

			if (!string.IsNullOrEmpty(aPaymt.ImportID))
				this.m_vMapImportID[aPaymt.ImportID] = aPaymt;
		}

		internal void NotifyChangePmtInfId (AcctPaymt aPaymt, string sOldPmtInfId)
		{
			if (!string.IsNullOrEmpty(sOldPmtInfId))
				this.Model.OnPaymtRemoved(sOldPmtInfId, aPaymt);

			if (!string.IsNullOrEmpty(aPaymt.PmtInfId))
				this.Model.OnPaymtAdded(aPaymt.PmtInfId, aPaymt);
		}

		/// <summary>
		/// Copies the input into a list because _ImportPostdatedRemitts removes matched entries
		/// from it. A null input becomes an empty list, and then every local postdated remittance
		/// is orphaned and removed.
		/// </summary>
		internal void ReplaceBankPostdatedRemitts (IEnumerable<AcctPaymt> vPostdatedRemitts)
		{
			List<AcctPaymt>		vPaymts = new List<AcctPaymt>();

			if (vPostdatedRemitts != null)
				foreach (AcctPaymt vPaymt in vPostdatedRemitts)
					vPaymts.Add(vPaymt);

			this._ImportPostdatedRemitts(vPaymts);
		}

		/// <summary>
		/// Slaves are gathered before the master is removed, while the batch can still be read from
		/// it. An outbox remittance also takes its active outbox order with it. The result is
		/// always true.
		/// </summary>
		private bool _DeletePaymt (AcctPaymt aPaymt)
		{
			this.BeginUpdate();

			ModelObjectList vBatchSlaves = null;

			if (aPaymt.IsBatchMaster)
				vBatchSlaves = this.GetBatch(aPaymt);

			this.RemoveObject(aPaymt);

			if (vBatchSlaves != null)
				this.RemoveObjects(vBatchSlaves);

			if (aPaymt.State == AcctPaymtState.OutboxRemitt)
				{
				OutboxOrder		vOrder = aPaymt.OutboxOrder;

				if (vOrder != null)
					if (vOrder.State == OutboxOrderState.Active)
						vOrder.Remove();
				}

			this.EndUpdate();

			return true;
		}

		/// <summary>
		/// First pass: each local postdated master is matched, score at least 100 and same
		/// scheduled day, against the bank's list. A match keeps ours and drops theirs; no match
		/// orphans and removes ours. Second pass: the bank's remaining entries replace any matching
		/// sent outbox remittance, and then each is inserted.
		/// </summary>
		private void _ImportPostdatedRemitts (IList<AcctPaymt> vImportPostdatedRemitts)
		{
			this.BeginUpdate();

			foreach (AcctPaymt vPaymt in this.GetPaymts(AcctPaymtState.PostdatedRemitt,
															BatchPaymtTypes.BatchMaster,
															DateTime.MinValue, DateTime.MaxValue))
			{
				AcctPaymt		vMatch = FindBestMatch(vPaymt,
														vImportPostdatedRemitts,
														100,
														AcctPaymtState.PostdatedRemitt,
														vPaymt.ScheduledDate,
														vPaymt.ScheduledDate);

				if (vMatch != null)
					{
						//	Found a matching bank-provided postdated remitt on same day, so keep ours and discard theirs
							vImportPostdatedRemitts.Remove(vMatch);

						//	Clear the warning flag that is set for non-confirmed postdated remitts
							vPaymt.SetFlag(AcctPaymtFlags.Warning, false);

						//	Make sure the order ID gets updated
							if (!string.IsNullOrEmpty(vMatch.OrderID))
								vPaymt.OrderID = vMatch.OrderID;
					}
				else
					{
						//	No matching bank-provided postdated remitt is present, so get rid of ours

						vPaymt.State = AcctPaymtState.OrphanedPostdatedRemitt;
						// The state is set before removal, so the removed payment is marked
						// orphaned.
						this.RemoveObject(vPaymt);
					}
			}

			//	Remove all our sent outbox paymts that match, on the same date, one of
			//	the bank-provided postdated remitts we're merging

			List<AcctPaymt>		vOutboxRemitts = new List<AcctPaymt>(GetPaymts(AcctPaymtState.OutboxRemittSent,
																				BatchPaymtTypes.BatchMaster,
																				DateTime.MinValue, DateTime.MaxValue));

			foreach (AcctPaymt vPaymt in vImportPostdatedRemitts)
			{
				AcctPaymt		vMatch = FindBestMatch(vPaymt,
														vOutboxRemitts,
														100,
														AcctPaymtState.OutboxRemittSent,
														vPaymt.ScheduledDate,
														vPaymt.ScheduledDate);

				if (vMatch != null)
				{
					//	Found a matching paymt that we sent in the outbox, and now it shows up as on bank-provided
					//	postdated remitt on the same day, so remove the sent remitt so we can merge.

						vOutboxRemitts.Remove(vMatch);
						// Removing the sent payment first drops its entries from the OID and
						// import-ID maps. Inserting the bank's payment below then re-adds them
						// under the copied OutboxOID and ImportID.
						RemoveObject(vMatch);

					//	Update the importing paymt with our category, used TAN info, and outbox order OID, since these
					//	may be used for creating other paymts and recognizing reversals later.

						vPaymt.UserCategory = vMatch.UserCategory;
						vPaymt.UsedTAN = vMatch.UsedTAN;
						vPaymt.OutboxOID = vMatch.OutboxOID;
						vPaymt.ImportID = vMatch.ImportID;
						vPaymt.ReconciledStmtEntryOID = vMatch.ReconciledStmtEntryOID;

					//	Take our order ID only if the bank did not provide one
						if (string.IsNullOrEmpty(vPaymt.OrderID) && !string.IsNullOrEmpty(vMatch.OrderID))
							vPaymt.OrderID = vMatch.OrderID;
				}

				// Every remaining bank-supplied remittance is inserted, matched or not.
				InsertObject(vPaymt);
			}

			this.EndUpdate();
		}
	}

#endregion


public static class AcctPaymtStateExtensions
{
	/// <summary>
	/// Any state not listed, combined flag values included, gets the generic unknown text.
	/// </summary>
	public static string		GetDescription (this AcctPaymtState nState)
	{
		string			sString;

		switch (nState)
			{
			case AcctPaymtState.Local:								sString = Txt.Get("AcctPaymtState_Local"); break;
			case AcctPaymtState.OutboxRemitt:						sString = Txt.Get("AcctPaymtState_OutboxRemitt"); break;
			case AcctPaymtState.OutboxCancelPostdatedRemitt:		sString = Txt.Get("AcctPaymtState_OutboxCancelPostdatedRemitt"); break;
			case AcctPaymtState.PostdatedRemitt:					sString = Txt.Get("AcctPaymtState_PostdatedRemitt"); break;
			case AcctPaymtState.OutboxRemittSent:					sString = Txt.Get("AcctPaymtState_OutboxRemittSent"); break;
			case AcctPaymtState.OrphanedPostdatedRemitt:			sString = Txt.Get("AcctPaymtState_OrphanedPostdatedRemitt"); break;
			case AcctPaymtState.ReconciledRemitt:					sString = Txt.Get("AcctPaymtState_ReconciledRemitt"); break;
	
			default:												sString = Txt.Get("AcctPaymtState_Unknown"); break;
			}

		return sString;
	}
}



}
