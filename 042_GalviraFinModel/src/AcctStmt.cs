using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinModel
{
public sealed class AcctStmt : PaymtsCollection
{
	private bool m_fBalancesDirty;
	private SortedSet<AcctStmtEntry> m_vAdvisedEntries = new SortedSet<AcctStmtEntry>();
	
	internal AcctStmt(Model aModel, Acct aAcct)
		: base(aModel, aAcct)
	{}
	
	// Computed Properties
    
	public decimal UnreadValue
	{
		get
		{
			decimal nValue = 0;
			foreach (AcctStmtEntry aStmtEntry in this)
			{
				if (!aStmtEntry.ReadStatus && !aStmtEntry.IsBatchSlave)
					nValue += aStmtEntry.DecValue;
			}
			return nValue;
		}
	}
    
	// Accessors

	public AcctStmtEntry AcctStmtEntryAt(int nIndex)
	{
		return (AcctStmtEntry)ObjectAt(nIndex);
	}

	public AcctStmtEntry[] GetEntries()
	{
		return ToTypedArray<AcctStmtEntry>();
	}

	/// <summary>
	/// Entries dated before tBefore that have no user category take the one the rules suggest,
	/// so later rule changes leave them as they are.
	/// </summary>
	public void PinCategoriesBefore(DateTime tBefore)
	{
		foreach (AcctStmtEntry aEntry in GetEntries())
		{
			if (aEntry.Date < tBefore)
				aEntry.Categorize();
		}
	}

	public AcctStmtEntry[] SelectEntries(DateTime tFromDate, DateTime tToDate, bool fIncludePending, AcctStmtEntrySplit nSplits, Predicate<AcctStmtEntry> fnPredicate)
	{
		List<AcctStmtEntry> vEntries = new List<AcctStmtEntry>();
		int nIndex = FindFirst(tFromDate);
		while (nIndex < Count)
		{
			AcctStmtEntry aStmtEntry = AcctStmtEntryAt(nIndex);
			if (tToDate != DateTime.MinValue && aStmtEntry.Date > tToDate)
				break;  // EARLY LOOP EXIT


			// Unsplit entries are always included. Split entries only when their split type is
			// selected in nSplits.
			if (aStmtEntry.Split == AcctStmtEntrySplit.None || (aStmtEntry.Split & nSplits) != 0)
			{
					if (fnPredicate == null || fnPredicate(aStmtEntry))
						vEntries.Add(aStmtEntry);
			}
			nIndex++;
		}

		return vEntries.ToArray();
	}
	
	public AcctStmtEntry FirstEntry
	{
		get { return AcctStmtEntryAt(0); }
	}
        
	public AcctStmtEntry LastEntry
	{
		get	{ return AcctStmtEntryAt(Count - 1); }
	}

	public decimal LastBalance
	{
		get
		{
			AcctStmtEntry aStmtEntry = LastEntry;
			return aStmtEntry != null ?
				aStmtEntry.EntryBalance :
				Acct.StmtBalanceValue;
		}
	}

	public AcctStmtEntry LastBookedEntry
	{
		get
		{
			int nIndex = Count-1;
			while (nIndex >= 0)
			{
				AcctStmtEntry aStmtEntry = AcctStmtEntryAt(nIndex);
				if (aStmtEntry.BookingStatus == AcctStmtEntryStatus.Booked)
					return aStmtEntry;	// EARLY EXIT
				nIndex--;
			}
			return null;
		}
	}
	
	internal decimal GetUnreadSummaryItems(List<AcctSummaryItem> vUnreadStmtEntries, string sCurrency)
	{
		decimal nUnreadValue = 0;
		foreach (AcctStmtEntry aEntry in this)
		{
			if (!aEntry.ReadStatus && !aEntry.IsBatchSlave)
			{
				vUnreadStmtEntries.Add(new AcctSummaryItem(Acct, AcctSummaryFlags.None,
					aEntry.ListPrimaryText, aEntry.Date, aEntry.DecValue, aEntry.CurrencyCode));
				nUnreadValue += aEntry.DecValueInCurrency(sCurrency);
			}
		}
		return nUnreadValue;
	}
    
	// Object Operations

	public void CategorizeAll()
	{
		if (Model.Categories != null && Model.Categories.Count > 0)
		{
			BeginUpdate();

			foreach (AcctStmtEntry aStmtEntry in this)
				aStmtEntry.Categorize();

			EndUpdate();
		}
	}

#pragma warning disable CS0612
	/// <summary>
	/// fExportAdvised set exports all entries. Otherwise only booked entries are exported.
	/// </summary>
	public SwiftBalance Export(ICollection<AcctStmtEntry> vExportCollection, DateTime tFromDate, DateTime tToDate, AcctStmtEntrySplit nExportSplits, bool fExportAdvised)
	{
		return Export(vExportCollection, tFromDate, tToDate, nExportSplits,
			aStmtEntry => aStmtEntry.BookingStatus == AcctStmtEntryStatus.Booked | fExportAdvised);
	}
#pragma warning restore CS0612

	public SwiftBalance Export(ICollection<AcctStmtEntry> vExportCollection, DateTime tFromDate, DateTime tToDate, AcctStmtEntrySplit nExportSplits, Predicate<AcctStmtEntry> fnPredicate)
	{
		AcctStmtEntry aFirstEntry = null;

		void __AddStmtEntry(AcctStmtEntry ase)
		{
			// add statement entry to export colleciton if it qualifies
			if (fnPredicate == null || fnPredicate(ase))
			{
				vExportCollection.Add(ase);
				if (aFirstEntry == null)
					aFirstEntry = ase;
			}
		}

		// find all qualified statement entries for export
		int nIndex = FindFirst(tFromDate);
		while (nIndex < Count)
		{
			AcctStmtEntry aStmtEntry = AcctStmtEntryAt(nIndex);
			if (tToDate != DateTime.MinValue && aStmtEntry.Date > tToDate)
				break;  // EARLY LOOP EXIT

			// for split master or singleton of selected type, add to collection
			if (aStmtEntry.Split != AcctStmtEntrySplit.None)
			{
				if ((aStmtEntry.Split & nExportSplits) != 0)
					__AddStmtEntry(aStmtEntry);
			}
			else
				__AddStmtEntry(aStmtEntry);

			nIndex++;
		}

		// determine opening balance for statement
		SwiftBalance tBalance;
		if (aFirstEntry != null)
			tBalance = new SwiftBalance(aFirstEntry.PreEntryBalance, Acct.CurrencyCode, new SwiftDate(aFirstEntry.Date));
		else if (tFromDate == DateTime.MinValue)
			tBalance = new SwiftBalance(Acct.StmtBalanceValue, Acct.CurrencyCode, new SwiftDate(Acct.StmtBalanceDate));
		else
			tBalance = new SwiftBalance(EntryBalance(tFromDate, true), Acct.CurrencyCode, new SwiftDate(tFromDate));
		
		return tBalance;
	}
		
	/// <summary>
	/// A booked entry on or after the statement balance date moves that date and adds to the
	/// balance. An older booked entry only changes the balance on cash accounts. A pending entry
	/// leaves the statement balance alone and only dirties the running balances.
	/// </summary>
	public void AddStmtEntry(AcctStmtEntry aStmtEntry)
	{
		BeginUpdate();

		Add(aStmtEntry);

		if (aStmtEntry.BookingStatus == AcctStmtEntryStatus.Booked)
		{
			decimal nStmtBalance = Acct.StmtBalanceValue;
			DateTime tStmtBalanceDate = Acct.StmtBalanceDate;
			if (aStmtEntry.Date >= Acct.StmtBalanceDate)
			{
				// bump up stmt date to today
				tStmtBalanceDate = aStmtEntry.EntryDate.ToDateTime();
				// add entry amount to stmt balance
				nStmtBalance += aStmtEntry.DecValue;
			}
			else if (Acct.AcctType == AcctTypes.Cash)
			{
				// add entry amount to stmt balance
				nStmtBalance += aStmtEntry.DecValue;
			}
			
			Acct.SetStmtBalance(nStmtBalance, tStmtBalanceDate);
		}
		else
			SetBalancesDirty();

		// mark any cross entries for transfers and insurance etc.
		if (!Model.Settings.DoNotAutoDetectCrossEntries)
			Ai.MarkAllCrossEntries(Model, aStmtEntry.Date, aStmtEntry.Date, Model.Categories?.ReclassCategory, false);

		// categorize it
		aStmtEntry.Categorize();

		EndUpdate();
	}

	public void RemoveStmtEntry(AcctStmtEntry aEntry)
	{
		RemoveStmtEntries(new AcctStmtEntry[] { aEntry });
	}

	/// <summary>
	/// Only booked values are summed, because only they are part of the statement balance.
	/// </summary>
	public void RemoveStmtEntries(ICollection vStmtEntries)
    {
	    decimal nValueRemoved = 0;
	    List<AcctStmtEntry> vEntriesToRemove = new List<AcctStmtEntry>();
	    
	    Acct.BeginUpdate();
	    BeginUpdate();

	    foreach (AcctStmtEntry aEntry in vStmtEntries)
    	{
			if (aEntry.BookingStatus == AcctStmtEntryStatus.Booked)
				nValueRemoved += aEntry.DecValue;

			vEntriesToRemove.Add(aEntry);
	    }
		    
	    RemoveObjects(vEntriesToRemove);
	    
		// re-calc statement balance

	    _AdjustBalance(nValueRemoved);

	    EndUpdate();

	    Acct.EndUpdate();
	}

	internal static void MoveCurrencyEntries(AcctStmt aFromStmt, AcctStmt aToStmt, string sCurrency)
	{
		List<AcctStmtEntry> vMoveEntries = new List<AcctStmtEntry>();
		foreach (AcctStmtEntry aEntry in aFromStmt)
		{
			if (aEntry.CurrencyCode == sCurrency
				&& aEntry.Split == AcctStmtEntrySplit.None)
				vMoveEntries.Add(aEntry);
		}

		aFromStmt.RemoveStmtEntries(vMoveEntries);
		foreach (AcctStmtEntry aEntry in vMoveEntries)
			aEntry.Acct = aToStmt.Acct;
		aToStmt.AddList(vMoveEntries);
	}
    
	// Split / Combine

	public ModelObjectList Split(AcctStmtEntrySplitSlaves vSplitSlaves)
	{
		BeginUpdate();

		// if the number of slaves does not match the amount, add a last slave
		if (vSplitSlaves.Remainder != 0)
			vSplitSlaves.Add(vSplitSlaves.NewSplit());

		AcctStmtEntry aMasterEntry = vSplitSlaves.MasterEntry;
		aMasterEntry.ReadStatus = true;

		// remove split from existing batch or single
		if (aMasterEntry.IsBatchMaster)
		{
			PaymtBatch<Paymt> vBatch = aMasterEntry.GetBatch<Paymt>();
			RemoveObjects(vBatch);
		}
		else if (aMasterEntry.IsBatchSlave)
		{
			EndUpdate();
			return null;
		}
		else
			aMasterEntry.SetSplit(AcctStmtEntrySplit.SplitMaster, aMasterEntry.OID);

		// create a batch to accept the slaves
		ModelObjectList vSplitEntries = new ModelObjectList();
        
    	foreach (AcctStmtEntrySplitSlave aSplitSlave in vSplitSlaves)
		{
			AcctStmtEntry aSplitEntry = aSplitSlave.Original;
			if (aSplitEntry == null)
			{
				aSplitEntry = new AcctStmtEntry(Model);
				aSplitEntry.Acct = aMasterEntry.Acct;
				aSplitEntry.BookingStatus = aMasterEntry.BookingStatus;
				aSplitEntry.EntryDate = aMasterEntry.EntryDate;
				aSplitEntry.ValueDate = aMasterEntry.ValueDate;
				aSplitEntry.TransactionDate = aMasterEntry.TransactionDate;
				aSplitEntry.PayeePayerName = aMasterEntry.PayeePayerName;
				aSplitEntry.UltimatePayeePayerName = aMasterEntry.UltimatePayeePayerName;
				aSplitEntry.PayeePayerAcctNo = aMasterEntry.PayeePayerAcctNo;
				aSplitEntry.PayeePayerBankCode = aMasterEntry.PayeePayerBankCode;
				aSplitEntry.MandateId = aMasterEntry.MandateId;
				aSplitEntry.CreditorId = aMasterEntry.CreditorId;
			}

			aSplitEntry.Debit = aSplitSlave.Debit;
			aSplitEntry.Amount = aSplitSlave.Amount;
			aSplitEntry.CurrencyCode = aMasterEntry.CurrencyCode;
			aSplitEntry.UserCategory = aSplitSlave.UserCategory;
			aSplitEntry.Notes = aSplitSlave.Notes;
			aSplitEntry.Flag = aSplitSlave.Flag;
			aSplitEntry.AnalysisDate = aSplitSlave.AnalysisDate;
			aSplitEntry.VatAmount = aSplitSlave.VatAmount;
			aSplitEntry.SetSplit(AcctStmtEntrySplit.SplitSlave, aMasterEntry.OID);
			aSplitEntry.ReadStatus = true;

			aSplitEntry.Categorize();

			vSplitEntries.Add(aSplitEntry);
    	}
    		
		InsertObjects(vSplitEntries);

		EndUpdate();

		// Runs after EndUpdate so batch indexes see the inserted slaves.
		Paymt.ReIndexBatches(this);

		return vSplitEntries;
	}
		
	public void SplitDelete(AcctStmtEntry aSplitEntry)
	{
		AcctStmtEntry aMasterEntry = (AcctStmtEntry)aSplitEntry.BatchMaster;
		if (aMasterEntry == null)
			return;	// EARLY EXIT
			
		BeginUpdate();

		PaymtBatch<Paymt> vSplitBatch = aMasterEntry.GetBatch<Paymt>();
		RemoveObjects(vSplitBatch);
		aMasterEntry.SetSplit(AcctStmtEntrySplit.None, 0);

		EndUpdate();
	}

	// Balances Calculation

	public decimal EntryBalance(DateTime tDate, bool fOpening)
	{
		int nIndex = FindFirst(tDate);
		if (nIndex == Count)
			return LastBalance;	// EARLY EXIT
		
		AcctStmtEntry aStmtEntry = AcctStmtEntryAt(nIndex);
		if (aStmtEntry.Date == tDate)
		{
			if (fOpening)
				return aStmtEntry.PreEntryBalance;	// EARLY EXIT
			else
				return aStmtEntry.EntryDayBalance;	// EARLY EXIT
		}
		else
			return aStmtEntry.PreEntryBalance;	// EARLY EXIT
	}
	
	// Reconcile

	public PaymtMatch[] FindMatches(Paymt aArchetypePaymt, int nMinScore, SwiftDate tMinDate)
	{
		List<PaymtMatch> vMatches = new List<PaymtMatch>();
		
		foreach (AcctStmtEntry aStmtEntry in this)
		{
			// optimization: skip over old transactions on value date and entry date
			if (aStmtEntry.ValueDate.IsNull || aStmtEntry.ValueDate >= tMinDate || aStmtEntry.EntryDate.IsNull || aStmtEntry.EntryDate >= tMinDate)
			{
			int nScore = aStmtEntry.Match(aArchetypePaymt);
			if (nScore >= nMinScore)
			{
				PaymtMatch aMatch = new PaymtMatch(aStmtEntry, nScore);
				vMatches.Add(aMatch);
			}
		}
		}

		vMatches.Sort();

		return vMatches.ToArray();
	}
    
	/// <summary>
	/// Returns an entry only when one match scores higher than the runner-up among the first two
	/// results. A tie counts as ambiguous and returns null.
	/// </summary>
	public AcctStmtEntry FindBestMatch(Paymt aArchetypePaymt, int nMinScore, SwiftDate tMinDate)
	{
		PaymtMatch[] vMatches = FindMatches(aArchetypePaymt, nMinScore, tMinDate);
		if (vMatches == null || vMatches.Length == 0)
			return null;	// EARLY EXIT

		if (vMatches.Length == 1 || vMatches[0].MatchScore > vMatches[1].MatchScore)
			return (AcctStmtEntry)vMatches[0].Paymt;
		else
			return null;
	}

	public IList<AcctStmtEntry> ReconcilePaymt(AcctStmtEntry aEntry, AcctPaymt aPaymt)
	{
		IList<AcctStmtEntry> vReconciledEntries = null;
		if (aPaymt.IsBatchMaster)
			vReconciledEntries = ReconcileBatch(aEntry, aPaymt);
		else if (!aPaymt.IsBatchSlave)
			ReconcileSingle(aEntry, aPaymt);
		return vReconciledEntries;
	}

	public void ReconcileSingle(AcctStmtEntry aEntry, AcctPaymt aPaymt)
	{
		aEntry.BeginUpdate();
		aEntry.ApplyCategory(aPaymt.UserCategory);
		aEntry.OrderID = aPaymt.OrderID;
		aEntry.Flag = aPaymt.Flag;
		aEntry.EndUpdate();

		if ((aPaymt.State & AcctPaymtState.AllRemitt) != 0)
			aPaymt.Reconcile(aEntry);
		else
			aPaymt.Remove();
	}

	/// <summary>
	/// Creates one booked-alike slave entry per payment in the batch, all under aEntry as master.
	/// </summary>
	public IList<AcctStmtEntry> ReconcileBatch(AcctStmtEntry aEntry, AcctPaymt aPaymt)
	{
		PaymtBatch<AcctPaymt> vBatch = aPaymt.GetBatch<AcctPaymt>();
		List<AcctStmtEntry> vBatchStmtEntries = new List<AcctStmtEntry>(vBatch.Count);

		BeginUpdate();

		aEntry.SetSplit(AcctStmtEntrySplit.BatchMaster, aEntry.OID);
		aEntry.PmtInfId = aPaymt.PmtInfId;
		aEntry.Flag = aPaymt.Flag;
        
    	foreach (AcctPaymt nextPaymt in vBatch)
    	{
		    AcctStmtEntry nextEntry = new AcctStmtEntry(Model, nextPaymt, Acct.AcctType);
			nextEntry.SetSplit(AcctStmtEntrySplit.BatchSlave, aEntry.OID);
			nextEntry.PmtInfId = aEntry.PmtInfId;
			nextEntry.BookingStatus = aEntry.BookingStatus;
			nextEntry.EntryDate = aEntry.EntryDate;
			nextEntry.ValueDate = aEntry.ValueDate;
			nextEntry.EntryText = aEntry.EntryText;
			nextEntry.Primanota = aEntry.Primanota;
			nextEntry.PurposeCode = aEntry.PurposeCode;
			nextEntry.LocalInstrumentCode = aEntry.LocalInstrumentCode;
			nextEntry.SequenceType = aEntry.SequenceType;
			nextEntry.IntRemittMethod = aEntry.IntRemittMethod;
			
			nextEntry.ApplyCategory(aEntry.UserCategory);
			nextEntry.Flag = aEntry.Flag;
			nextEntry.ReadStatus = aEntry.ReadStatus;

			nextEntry.Categorize();

            vBatchStmtEntries.Add(nextEntry);
        }

		InsertObjects(vBatchStmtEntries);

		EndUpdate();

		Paymt.ReIndexBatches(this);
		
		// only reconcile a fully instructed or executed batch
		if ((aPaymt.State & AcctPaymtState.Reconcilable) != 0)
			aPaymt.Reconcile(aEntry);

		return vBatchStmtEntries;
	}

	public void ReconcileSto(AcctStmtEntry aEntry, AcctSto aSto)
	{
		aEntry.Flag = aSto.Flag;
		aEntry.ApplyCategory(aSto.UserCategory);
		
		// bump up local recurring invoice, but not standing orders
		if (aSto.IsLocal)
		{
			if (aSto.SchemeType == PaymtSchemeType.UserExpense || aSto.SchemeType == PaymtSchemeType.UserIncome)
				aSto.BumpSchedule();
		}
	}

	public void ReconcileInvoice(AcctStmtEntry aEntry, Invoice aInvoice)
	{
		aInvoice.AddPayment(aEntry.Amount);

		aEntry.BeginUpdate();
		aEntry.ApplyCategory(aInvoice.UserCategory);
		aEntry.Notes = aInvoice.Notes;
		aEntry.Flag = AcctStmtEntryFlag.OK;
		aEntry.EndUpdate();
	}

	// Private Events

	protected override void OnRepair()
	{
		_RecomputeBalances();
	}
	
	protected override ModelObject OnLoadObject(PersistBinData aBinData)
	{
		AcctStmtEntry aStmtEntry = new AcctStmtEntry(Model, Acct, aBinData);
		if (aStmtEntry.BookingStatus != AcctStmtEntryStatus.Booked)
			m_vAdvisedEntries.Add(aStmtEntry);
		return aStmtEntry;
	}

	/// <summary>
	/// Legacy master entries are loaded before the base finish, so they are part of the list.
	/// Recomputation runs last, when all entries are present.
	/// </summary>
	protected override void OnFinishLoad()
	{
		// convert any legacy master entries (models with array bug)
		bool fLegacyMasterEntriesLoaded = _LoadLegacyMasterEntries();

		base.OnFinishLoad();

		// converted legacy master entries must be saved, their legacy folder is gone
		if (fLegacyMasterEntriesLoaded)
			SetDirty(false);

		// do this after loading and converting
		_RecomputeBalances();
	}

	protected override void OnCollectionChanged(ModelCollectionChangedEventArgs aArgs)
	{
		// notify about collection changes
		base.OnCollectionChanged(aArgs);

		// upate the stmt bal date if the order changed
		if (aArgs.Change == ModelCollectionChange.ObjectOrder)
		{
			AcctStmtEntry aLastBookedEntry = LastBookedEntry;
			DateTime tLastBookingDate = aLastBookedEntry != null ?
				aLastBookedEntry.EntryDate.ToDateTime() : DateTime.MinValue;
			Acct.SetStmtBalance(Acct.StmtBalanceValue, tLastBookingDate);
		}

		// SetChanged ensures that on next OnChanged, OnBalacesUpdated will be called
		// even if no balance operations were performed during the OnChanged
		SetBalancesDirty();
	}

	protected override void OnObjectAdded(ModelObject aObject)
	{
		// the entry must have a valid currency code

		AcctStmtEntry aEntry = (AcctStmtEntry)aObject;
		if (aEntry.CurrencyCode == null)
			aEntry.CurrencyCode = Acct.CurrencyCode;

		// have the entry reference the account
		aEntry.Acct = Acct;

		if (aEntry.UserCategory != null && Model.Categories != null)
		{
			Category aCategory = Model.Categories.ResolveCategory(aEntry.UserCategory);
			aEntry.UserCategory = aCategory?.FullName;
		}

		// add a pending entry to the list of advised entries, after the entry
		// has been assigned to an account
		if (aEntry.BookingStatus != AcctStmtEntryStatus.Booked)
			m_vAdvisedEntries.Add(aEntry);
	}

	protected override void OnObjectRemoved(ModelObject aObject)
	{
		AcctStmtEntry aEntry = (AcctStmtEntry)aObject;

		// A removed entry's balances are zeroed so it shows no stale running balance.
		aEntry.SetEntryBalance(0, 0);

		// unmark to avoid dangling references
		if (!Model.Settings.DoNotAutoDetectCrossEntries)
			Ai.ClearCrossEntry(aEntry, Model.Categories?.ReclassCategory);

		// remove a pending entry from the list of advised entries, before the entry
		// is unassigned from an account
		if (aEntry.BookingStatus != AcctStmtEntryStatus.Booked)
			m_vAdvisedEntries.Remove(aEntry);
	}

	protected override void OnChanged(ModelCollectionChangedEventArgs aArgs)
	{
		// if balances were dirtied, recompute balances and notify balance update
		if (m_fBalancesDirty)
			_RecomputeBalances();

		// notify about collection changes
		base.OnChanged(aArgs);

		// remove any unread zombie notifications that were reconciled
		PurgeNotification.ProduceNotification(Model);
	}
		
	protected override void OnBalanceChanged()
	{
		// mark balances dirty
		SetBalancesDirty();
	}

	// Internal Events

	internal void SetBalancesDirty()
	{
		m_fBalancesDirty = true;
		SetChanged();
	}

	/// <summary>
	/// Moves the entry in or out of the pending set to match its new status.
	/// </summary>
	internal void NotifyChangeBookingStatus(AcctStmtEntry aEntry, AcctStmtEntryStatus nOldStatus)
	{
		if (nOldStatus != AcctStmtEntryStatus.Booked)
			m_vAdvisedEntries.Remove(aEntry);
		if (aEntry.BookingStatus != AcctStmtEntryStatus.Booked)
			m_vAdvisedEntries.Add(aEntry);
		SetBalancesDirty();
	}

	// Static methods

	public static bool ContainsPartialSplits(ModelObjectList vSelection, out AcctStmtEntrySplit nContainedSplits)
	{
		nContainedSplits = AcctStmtEntrySplit.None;
		if (vSelection == null || vSelection.Count == 0)
			return false;	// EARLY EXIT

		List<AcctStmtEntry> vPartialSplits = new List<AcctStmtEntry>();
		foreach (AcctStmtEntry aEntry in vSelection)
		{
			nContainedSplits |= aEntry.Split;

			// if this is a split child
			if ((aEntry.Split & AcctStmtEntrySplit.Slave) != 0)
			{
				// remove it from the partial list since we have it, 
				// or if we didn't have it it's a missing split sibling, so add it to the partial list
				if (!vPartialSplits.Remove(aEntry))
				{
					PaymtBatch<AcctStmtEntry> vBatchedEntries = aEntry.BatchMaster.GetBatch<AcctStmtEntry>();
					foreach (AcctStmtEntry aBatchEntry in vBatchedEntries)
					{
						if (aBatchEntry != aEntry)
							vPartialSplits.Add(aBatchEntry);
					}
				}
			}
		}

		return vPartialSplits.Count > 0;
	}
    
	// Private Methods

	private bool _LoadLegacyMasterEntries()
	{
		AcctStmtMasterEntries vMasterEntries = new AcctStmtMasterEntries(Model, this);
		string sFolderName = "Acct" + Acct.OID + Path.DirectorySeparatorChar + "StmtMasterEntries";
		bool fLoaded = vMasterEntries.Load(sFolderName);

		if (fLoaded)
		{
			// if loaded copy over statement entries to statement list
			AcctStmtEntry[] aEntries = vMasterEntries.ToTypedArray<AcctStmtEntry>();
			vMasterEntries.Clear();
			foreach (AcctStmtEntry aEntry in aEntries)
				LoadObject (aEntry);

			// delete legacy folder
			Model.DeleteFile(sFolderName);
		}
		
		return fLoaded;
	}
    
	/// <summary>
	/// Clears the download marker and resets the statement balance from the newest booked entry.
	/// With no booked entry left, both balance and date are reset.
	/// </summary>
	private void _AdjustBalance(decimal nValueRemoved)
	{
		// zap old last download info to avoid clashes on next download
		Acct.LastDownloadDate = DateTime.MinValue;
		Acct.LastDownloadToken = null;

	    // re-calc statement balance in account from new last entry
	    decimal nStmtBalance = 0;
	    SwiftDate tStmtBalanceDate = SwiftDate.NullDate;
	    
	    AcctStmtEntry aLastEntry = LastBookedEntry;
	    if (aLastEntry != null)
	    {
			// cash accounts subtract the removed value, all others take the
			// absolute balance of the last booked entry
		    if (Acct.AcctType == AcctTypes.Cash)
			    nStmtBalance = Acct.StmtBalanceValue - nValueRemoved;
	    	else
		    	nStmtBalance = aLastEntry.EntryBalance;

		    tStmtBalanceDate = aLastEntry.EntryDate;
	    }

	    Acct.SetStmtBalance(nStmtBalance, tStmtBalanceDate.ToDateTime());
	}

	/// <summary>
	/// Computes every entry's running balance by walking backwards from the newest entry. It starts
	/// from the booked statement balance plus all pending entries, so the newest entry's balance
	/// includes advised amounts. Example: a statement balance of 100 and one pending entry of -30
	/// give a starting balance of 70.
	/// </summary>
	private void _RecomputeBalances()
	{
		// recompute pending balances - this must be done at the end, when all statement entries to be imported are in place
		decimal nPendingBalance = Acct.StmtBalanceValue;
		foreach (AcctStmtEntry aStmtEntry in m_vAdvisedEntries)
		{
			// Slave values are already part of their master's value, so only non-slaves are added
			// to the pending balance.
			if (!aStmtEntry.IsBatchSlave)
				nPendingBalance += aStmtEntry.DecValue;
		}

		// Each entry takes the current running balance, and then its own value is subtracted for
		// the older entries. Example: with a start of 70 and the two newest entries -30 and +50,
		// they get 70 and 100, and the entry before them gets 50.
		decimal nEntryBalance = nPendingBalance;
		DateTime tPriorEntryDate = DateTime.MinValue;
		decimal nDayBalance = nEntryBalance;
		int nLastBatchOID = 0;
		decimal nBatchBalance = 0;
		
        // iterate backwards
		int nIndex = Count-1;
		while (nIndex >= 0)
		{
			AcctStmtEntry aStmtEntry = AcctStmtEntryAt(nIndex);

			// Walking backwards, the first entry met for a date is that day's last entry. So every
			// entry of the day shares the balance at the close of that day.
			if (aStmtEntry.Date != tPriorEntryDate)
			{
				nDayBalance = nEntryBalance;
				tPriorEntryDate = aStmtEntry.Date;
			}
			
			// A new BatchOID starts a group. The balance at that point is kept so the master can
			// show the same balance as its slaves.
			if (aStmtEntry.BatchOID != nLastBatchOID)
			{
				nLastBatchOID = aStmtEntry.BatchOID;
				nBatchBalance = nEntryBalance;
			}
            
			// master transction at top of chain, all slaves with same balance as master
			if (aStmtEntry.IsBatchMaster)
				aStmtEntry.SetEntryBalance(nBatchBalance, nDayBalance);
			else
			{
				aStmtEntry.SetEntryBalance(nEntryBalance, nDayBalance);
				nEntryBalance -= aStmtEntry.DecValue;
			}
			
			nIndex--;
		}

		// mark us as no longer dirty
		m_fBalancesDirty = false;
	}

	/// <summary>
	/// Merges downloaded entries into the statement and returns how many were added as new entries.
	/// Every collection touched here is held in update mode until the finally block, so
	/// notifications and balance recomputation run once at the end.
	/// </summary>
	internal int ImportDownloadNew(IEnumerable<AcctStmtEntry> vNewEntries, SwiftBalance aBookedBalance, bool fPurgePendingZombies)
	{
	List<AcctStmtEntry> vNewlyAddedStmtEntries = new List<AcctStmtEntry>();
		SwiftDate tNow = SwiftDate.Now;

		// begin update and suppress balance recomputation
		BeginUpdate();
		Acct.BeginUpdate();

		Payees vPayees = Model.Payees;
		if (vPayees != null)
			vPayees.BeginUpdate();

		Payers vPayers = Model.Payers;
		if (vPayers != null)
			vPayers.BeginUpdate();

		AcctPaymts vPaymts = Acct.Paymts;
		if (vPaymts != null)
			vPaymts.BeginUpdate();

		AcctStos vStos = Acct.Stos;
		if (vStos != null)
			vStos.BeginUpdate();

		Invoices vInvoices = Model.Invoices;
		if (vInvoices != null)
			vInvoices.BeginUpdate();

		// get existing entry date range on incoming stmt
		SwiftDate tMinValueDate = SwiftDate.MaxDate;
		SwiftDate tMaxValueDate = SwiftDate.MinDate;

		try
		{
			decimal nBookingCrement = 0;
			int nBookingCount = 0;
			SwiftDate tMaxBookingDate = SwiftDate.NullDate;
    		List<AcctStmtEntry> vLatentStmtEntries = new List<AcctStmtEntry>();

			// pass 1: collect new stmt entries that are not older than the purge date
			// ------

			foreach (AcctStmtEntry aNewEntry in vNewEntries)
			{
				// downgrade booking status if we don't have any entry date
				if (aNewEntry.BookingStatus == AcctStmtEntryStatus.Booked)
				{
					if (aNewEntry.EntryDate.IsNull)
						aNewEntry.BookingStatus = AcctStmtEntryStatus.Pending;
				}

				// Entries sorted before the account's purge date are dropped and are not counted
				// in the date range.
				if (aNewEntry.SortByDate >= Acct.StmtPurgeDate)
				{
					// update entry date range
					SwiftDate tEntryDate = aNewEntry.EntryDate;
					if (!tEntryDate.IsNull)
					{
						if (aNewEntry.EntryDate < tMinValueDate)
							tMinValueDate = aNewEntry.EntryDate;
						if (aNewEntry.EntryDate > tMaxValueDate)
							tMaxValueDate = aNewEntry.EntryDate;
					}

					vNewlyAddedStmtEntries.Add(aNewEntry);
				}
			}

			// pass 2: for all existing entries, find the best matching new entry:
			//         pending existing entries are matched against all new entries,
			//         booked existing entries only against booked new entries of the
			//         same entry date and within the new entry date range
			// ------

			foreach (AcctStmtEntry aExistingEntry in GetEntries())
			{
				// batch slaves are updated along with their master
				if (!aExistingEntry.IsBatchSlave)
				{
					// Booked existing entries outside the downloaded entry date range cannot have
					// a counterpart, so they are skipped. When no new entry has an entry date, the
					// range stays empty (max below min), and only pending entries are compared.
					if (aExistingEntry.BookingStatus != AcctStmtEntryStatus.Booked ||
						(aExistingEntry.EntryDate >= tMinValueDate && aExistingEntry.EntryDate <= tMaxValueDate))
					{
						// for all new entries, try to find a matching entry
						AcctStmtEntry aBestEntry = null;
						int nBestScore = 0;
						foreach (AcctStmtEntry aNewEntry in vNewlyAddedStmtEntries)
						{
							// A booked existing entry may only match a booked new entry on the
							// same entry date. A pending entry may match anything.
							if (aExistingEntry.BookingStatus != AcctStmtEntryStatus.Booked || (aNewEntry.BookingStatus == AcctStmtEntryStatus.Booked && aExistingEntry.EntryDate == aNewEntry.EntryDate))
							{
								int nScore = aExistingEntry.Match(aNewEntry);
								// Requires a strictly positive score, and on a tie the first
								// candidate wins. A score of 0 never counts as a match.
								if (nScore > nBestScore)
								{
									aBestEntry = aNewEntry;
									nBestScore = nScore;
								}
							}
						}

						// we found a match
						if (aBestEntry != null)
						{
							// if the existing entry is a zombie
							if (aExistingEntry.BookingStatus != AcctStmtEntryStatus.Booked)
							{
								// if the new entry is booked, keep track of booking crement
								if (aBestEntry.BookingStatus == AcctStmtEntryStatus.Booked)
								{
									// Tracks the net booked amount and the latest booking date.
									// They are used to advance the statement balance when the bank
									// sends no balance.
									nBookingCrement += aBestEntry.DecValue;
									if (aBestEntry.EntryDate > tMaxBookingDate)
										tMaxBookingDate = aBestEntry.EntryDate;
									nBookingCount++;
								}

								// update the entry and resurrect any batches
								PaymtBatch<AcctStmtEntry> aBatch = aExistingEntry.GetBatch<AcctStmtEntry>();

								aExistingEntry.BeginUpdate();
								aExistingEntry.BookingStatus = aBestEntry.BookingStatus;
								aExistingEntry.EntryDate = aBestEntry.EntryDate;
								aExistingEntry.ValueDate = aBestEntry.ValueDate;
								aExistingEntry.PmtInfId = aBestEntry.PmtInfId;
								aExistingEntry.TransactionDate = aBestEntry.TransactionDate;
								aExistingEntry.TransactionCode = aBestEntry.TransactionCode;
								aExistingEntry.EntryText = aBestEntry.EntryText;
								aExistingEntry.Primanota = aBestEntry.Primanota;
								aExistingEntry.BankRef = aBestEntry.BankRef;
								aExistingEntry.GVC = aBestEntry.GVC;
								aExistingEntry.GVCExtension = aBestEntry.GVCExtension;
								aExistingEntry.SwiftTranCode = aBestEntry.SwiftTranCode;
								aExistingEntry.PayeePayerName = aBestEntry.PayeePayerName;
								aExistingEntry.UltimatePayeePayerName = aBestEntry.UltimatePayeePayerName;
								aExistingEntry.PayeePayerStreetName = aBestEntry.PayeePayerStreetName;
								aExistingEntry.PayeePayerTownName = aBestEntry.PayeePayerTownName;
								aExistingEntry.PayeePayerCountryCode = aBestEntry.PayeePayerCountryCode;
								aExistingEntry.PayeePayerAcctNo = aBestEntry.PayeePayerAcctNo;
								aExistingEntry.PayeePayerBankCode = aBestEntry.PayeePayerBankCode;
								aExistingEntry.PaymtPurpose = aBestEntry.PaymtPurpose;
								aExistingEntry.EndToEndId = aBestEntry.EndToEndId;
								aExistingEntry.PurposeCode = aBestEntry.PurposeCode;
								aExistingEntry.MandateId = aBestEntry.MandateId;
								aExistingEntry.MandateDateOfSignature = aBestEntry.MandateDateOfSignature;
								aExistingEntry.CreditorId = aBestEntry.CreditorId;
								aExistingEntry.LocalInstrumentCode = aBestEntry.LocalInstrumentCode;
								aExistingEntry.SequenceType = aBestEntry.SequenceType;
								// only store an OrderID if we have one
								if (!string.IsNullOrEmpty(aBestEntry.OrderID))
									aExistingEntry.OrderID = aBestEntry.OrderID;

								// revive zombie batches and set book and value date
								if (aBatch != null && aBatch.Count > 0)
								{
									foreach (AcctStmtEntry aSubEntry in aBatch)
									{
										aSubEntry.BeginUpdate();
										aSubEntry.BookingStatus = aBestEntry.BookingStatus;
										aSubEntry.EntryDate = aBestEntry.EntryDate;
										aSubEntry.ValueDate = aBestEntry.ValueDate;
										aSubEntry.PmtInfId = aBestEntry.PmtInfId;
										// Split slaves copy the counterparty from the master.
										// Batch slaves keep their own counterparty from the
										// payment they came from.
										if (aSubEntry.Split == AcctStmtEntrySplit.SplitSlave)
										{
											aSubEntry.PayeePayerName = aBestEntry.PayeePayerName;
											aSubEntry.UltimatePayeePayerName = aBestEntry.UltimatePayeePayerName;
											aSubEntry.PayeePayerStreetName = aBestEntry.PayeePayerStreetName;
											aSubEntry.PayeePayerTownName = aBestEntry.PayeePayerTownName;
											aSubEntry.PayeePayerCountryCode = aBestEntry.PayeePayerCountryCode;
											aSubEntry.PayeePayerAcctNo = aBestEntry.PayeePayerAcctNo;
											aSubEntry.PayeePayerBankCode = aBestEntry.PayeePayerBankCode;
										}
										aSubEntry.EndUpdate();
									}
								}
								aExistingEntry.Categorize();
								aExistingEntry.EndUpdate();
							}

							// remove new entry from list since it's integrated now
							vNewlyAddedStmtEntries.Remove(aBestEntry);
						}
						else   // no match for existing entry
						{
							// an unmatched pending entry is a zombie
							if (aExistingEntry.BookingStatus != AcctStmtEntryStatus.Booked)
								vLatentStmtEntries.Add(aExistingEntry);
						}
					}
				}
			}

			// zombie purging
			if (fPurgePendingZombies && vLatentStmtEntries.Count > 0)
				_PurgePendingZombies(vLatentStmtEntries);

			// pass 3: process remaining new entries
			// ------
			foreach (AcctStmtEntry aNewEntry in vNewlyAddedStmtEntries)
			{
				aNewEntry.Acct = Acct;

				// keep track of booking crement
				if (aNewEntry.BookingStatus == AcctStmtEntryStatus.Booked)
				{
					nBookingCrement += aNewEntry.DecValue;
					if (aNewEntry.EntryDate > tMaxBookingDate)
						tMaxBookingDate = aNewEntry.EntryDate;
				}

				Model.AutoAddPayeePayerFromStmtEntry(aNewEntry);

				// add the entry
				Add(aNewEntry);

				// find matching standing order
				if (vStos != null && vStos.Count > 0)
				{
					AcctSto aSto = vStos.FindBestMatch(aNewEntry, AcctStoState.Local | AcctStoState.Bank | AcctStoState.AutoSto, 10);
					if (aSto != null)
						ReconcileSto(aNewEntry, aSto);
				}

				// find matching invoice
				if (vInvoices != null && vInvoices.Count > 0)
				{
					Invoice aInvoice = Model.Invoices.FindMatch(aNewEntry, InvoiceState.Open);
					if (aInvoice != null)
						ReconcileInvoice(aNewEntry, aInvoice);
				}
				
				// find matching paymt
				if (vPaymts != null && vPaymts.Count > 0)
				{
					AcctPaymt aPaymt = AcctPaymts.FindBestMatch (aNewEntry, vPaymts, 6, AcctPaymtState.Reconcilable, SwiftDate.NullDate, SwiftDate.NullDate);
					if (aPaymt != null)
						ReconcilePaymt(aNewEntry, aPaymt);
				}
			}

			// update statement balance based on booked balance

			if (!(aBookedBalance is null))
			{
				if (aBookedBalance.Date >= new SwiftDate(Acct.StmtBalanceDate))
					Acct.SetStmtBalance(aBookedBalance.DecValue, aBookedBalance.Date.ToDateTime());
			}
			else if (vNewlyAddedStmtEntries.Count > 0 || nBookingCount > 0)
			{
				// if there is no explicit booked balance from the bank, find the best balance that
				// we can assume - if the booking is later than the current stmt balance, saved in
				// SavedBalanceDate, we assume it's correct
				if (tMaxBookingDate >= new SwiftDate(Acct.StmtBalanceDate))
					Acct.SetStmtBalance(Acct.StmtBalanceValue + nBookingCrement, tMaxBookingDate.ToDateTime());
			}

			// unhide the account and post-process if new stmt entries were added
			if (vNewlyAddedStmtEntries.Count > 0)
			{
				Acct.IsHidden = false;

				// mark any cross entries for transfers and insurance etc.
				if (!Model.Settings.DoNotAutoDetectCrossEntries)
					Ai.MarkAllCrossEntries(Model, tMinValueDate.ToDateTime(), tNow.ToDateTime(), Model.Categories?.ReclassCategory, false);

				// check for standing orders to be added for new stmt entries
				if (vStos != null && !Model.Settings.DoNotAutoAddStos)
					Ai.ProduceStandingOrders(Acct);

				// automatically categorize new imported stmt entries
				if (Model.Categories != null && Model.Categories.Count > 0)
				{
					foreach (AcctStmtEntry aStmtEntry in vNewlyAddedStmtEntries)
						aStmtEntry.Categorize();
				}
			}
		}

		finally
		{
			if (vInvoices != null)
				vInvoices.EndUpdate();

			if (vStos != null)
				vStos.EndUpdate();

			if (vPaymts != null)
				vPaymts.EndUpdate();

			if (vPayers != null)
				vPayers.EndUpdate();

			if (vPayees != null)
				vPayees.EndUpdate();

			Acct.EndUpdate();
		EndUpdate();
		}

		return vNewlyAddedStmtEntries.Count;
	}

	/// <summary>
	/// Attaches direct-debit advices to existing entries, or adds them as information entries. An
	/// advice with the same mandate, creditor, currency, value and order ID is already known and is
	/// skipped.
	/// </summary>
	internal void ImportDirectDebitAdvice(IEnumerable<AcctStmtEntry> vAdviceEntries)
	{
		BeginUpdate();
		
		foreach (AcctStmtEntry aEntry in vAdviceEntries)
		{
			DateTime tDate = aEntry.EntryDate.ToDateTime();
			SwiftDate tPriorDate = new SwiftDate(SepaDateUtil.GetPreviousBankBusinessDay(tDate));
			SwiftDate tNextDate = new SwiftDate(SepaDateUtil.GetNextBankBusinessDay(tDate));

			bool fFoundDupe = false;
			int nBestScore = 0;
			AcctStmtEntry aBestEntry = null;
			foreach (AcctStmtEntry aStmtEntry in this)
			{
				if (!aStmtEntry.IsBatchSlave)
				{
					if (Model.SameMandateId(aStmtEntry.MandateId, aEntry.MandateId, true)
						&& aStmtEntry.CreditorId == aEntry.CreditorId
						&& aStmtEntry.CurrencyCode == aEntry.CurrencyCode
						&& aStmtEntry.DecValue == aEntry.DecValue)
					{
 						if (aStmtEntry.DirDebIndOrderID == aEntry.DirDebIndOrderID)
						{
							fFoundDupe = true;
							break;
						}
						else if (String.IsNullOrEmpty(aStmtEntry.DirDebIndOrderID))
						{
							// A booked candidate must lie within one bank business day of the
							// advice date. A pending candidate only counts when the advice date is
							// today or later.
							if ((aStmtEntry.BookingStatus != AcctStmtEntryStatus.Booked
								  || (aStmtEntry.EntryDate >= tPriorDate 
								  && aStmtEntry.EntryDate <= tNextDate))
								&&
								((aStmtEntry.BookingStatus == AcctStmtEntryStatus.Booked)
								  || (aEntry.EntryDate >= SwiftDate.Now)))
							{
								// increment score for every value match
								int nScore = aStmtEntry.Match(aEntry);
								if (nScore > nBestScore)
								{
									aBestEntry = aStmtEntry;
									nBestScore = nScore;
								}
							}
						}
					}
				}
			}
		
			if (!fFoundDupe)
			{
				if (aBestEntry != null)
				{
					aBestEntry.DirDebIndOrderID = aEntry.DirDebIndOrderID;
					aBestEntry.DirDebIndEntryDate = aEntry.DirDebIndEntryDate;
					aBestEntry.DirDebIndEntryTime = aEntry.DirDebIndEntryTime;
					fFoundDupe = true;
				}
			}

			if (!fFoundDupe)
			{
				// An unmatched advice is only kept when it is due today or later. Older ones are
				// traced and dropped.
				if (aEntry.EntryDate >= SwiftToday)
				{
					// this is an unmatched advice coming from a biller to the bank we do business with
					// entries we already have are tested above, only new entries need setting flags
					aEntry.BookingStatus = AcctStmtEntryStatus.Information;
					AddStmtEntry(aEntry);
				}
				else
					System.Diagnostics.Trace.WriteLine("ImportDirectDebitAdvice: Unmatched Direct Debit Advice!");
			}
		}

		EndUpdate();
	}

	/// <summary>
	/// Removes unmatched pending entries dated before the previous bank business day. Split and
	/// batch entries are kept.
	/// </summary>
	private void _PurgePendingZombies(IEnumerable<AcctStmtEntry> vPendingEntries)
	{
		// find out which pending zombies we should remove
		List<AcctStmtEntry> vPurgedEntries = new List<AcctStmtEntry>();
		// Entries dated on or after the previous bank business day are kept, since they may still
		// be booked.
		SwiftDate tMinDate = new SwiftDate(SepaDateUtil.GetPreviousBankBusinessDay(Today));
		foreach (AcctStmtEntry aEntry in vPendingEntries)
		{
			if (aEntry.Split == AcctStmtEntrySplit.None && aEntry.EntryDate < tMinDate)
				vPurgedEntries.Add(aEntry);
		}

		if (vPurgedEntries.Count > 0)
			RemoveStmtEntries(vPurgedEntries);
	}
}
}
