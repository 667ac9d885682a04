using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

using Galvira.AppBase;
using Galvira.Sepa;

#pragma warning disable CS0612 // Obsolete

namespace Galvira.FinModel
{
	/// <summary>
	/// Base class for collections of payments. Fixes some methods to inherited classes.
	/// </summary>
	public abstract class PaymtsCollection : ModelCollection
	{
		private Acct m_aAcct;
		
		protected PaymtsCollection(Model aModel, Acct aAcct) : base(aModel, aAcct)
		{
			m_aAcct = aAcct;
		}
		
		public Acct Acct
		{
			get
			{
				return m_aAcct;
			}
		}

		/// <summary>
		/// Returns the batch associated with the specified master object.
		/// </summary>
		/// <param name="aMasterPaymt">The batch master payment.</param>
		/// <returns>The batch, or null if the payment is not a batch master.</returns>
		public PaymtBatch<TPaymt> GetTypedBatch<TPaymt>(TPaymt aMasterPaymt) where TPaymt : Paymt
		{
			// Non-masters yield null, not an empty batch.
			if (aMasterPaymt == null || !aMasterPaymt.IsBatchMaster)
			{
				return null;
			}
			
			List<TPaymt> vPaymts = new List<TPaymt>();
			
			// Assumes the slaves directly follow their master in collection order. Collection
			// stops at the first payment with a different batch ID. If the master is not in the
			// collection, the result is logged and a batch with no slaves is returned.
			int i = IndexOf(aMasterPaymt);
			
			if (i >= 0)
			{
				for (int n = i + 1; n < Count; n++)
				{
					TPaymt aSlavePaymt = (TPaymt)ObjectAt(n);
					
					// Check that object has the correct batch ID.
					if (aSlavePaymt.BatchOID != aMasterPaymt.BatchOID)
					{
						break;
					}
					
					vPaymts.Add(aSlavePaymt);
				}
			}
			else
			{
				App.Singleton.Logging.Message("GetBatch: Index of MasterPaymt not found!");
				App.Singleton.Logging.Message(new StackTrace(true).ToString());
			}
			
            return new PaymtBatch<TPaymt>(aMasterPaymt, vPaymts.ToArray());
		}

		/// <summary>
		/// Returns the object collection of the batch associated with the specified
		/// master object. The object collection holds the objects following the master.
		/// </summary>
		/// <param name="aMasterPaymt">The batch master payment.</param>
		/// <returns>The list of batch payments.</returns>
		public ModelObjectList GetBatch(Paymt aMasterPaymt)
		{
			// Returns an empty list for a null master. Unlike GetTypedBatch, this does not check
			// that the payment is a batch master.
			ModelObjectList vBatchPaymts = new ModelObjectList();
			
			if (aMasterPaymt != null)
			{
				int i = IndexOf(aMasterPaymt);
				
				if (i >= 0)
				{
					for (int n = i + 1; n < Count; n++)
					{
						Paymt aSlavePaymt = (Paymt)ObjectAt(n);
						
						// Check that object has the correct batch ID.
						if (aSlavePaymt.BatchOID != aMasterPaymt.BatchOID)
						{
							break;
						}
						
						vBatchPaymts.Add(aSlavePaymt);
					}
				}
				else
				{
					App.Singleton.Logging.Message("GetBatch: Index of MasterPaymt not found!");
					App.Singleton.Logging.Message(new StackTrace(true).ToString());
				}
			}
			
			return vBatchPaymts;
		}
		
		/// <summary>
		/// Finds the batch master with the specified batch ID in the collection.
		/// </summary>
		/// <param name="nBatchOID">The batch ID to find.</param>
		/// <returns>A Paymt object, or null if no batch master is found.</returns>
        public Paymt FindBatchMaster(int nBatchOID)
		{
			// We match on OID instead of BatchOID to save code. The OID is equivalent
			// to the BatchOID when the object is a batch master.
            Paymt aPaymt = (Paymt)FindObject(nBatchOID);
            // The BatchOID comparison ensures the object found by OID really is the master of that
            // batch.
            if (aPaymt != null && aPaymt.IsBatchMaster && aPaymt.BatchOID == nBatchOID)
			{
				return aPaymt;
			}
			else
			{
				return null;
			}
		}
			
		/// <summary>
		/// Expands or collapses all batches.
		/// </summary>
		/// <param name="fExpand"></param>
		public void ExpandAllBatches(bool fExpand)
		{
			// Wrapping the loop in BeginUpdate and EndUpdate batches change notifications.
			BeginUpdate();
			
			foreach (ModelObject obj in this)
			{
				((Paymt)obj).Expand(fExpand);
			}
			
			EndUpdate();
		}
		
        /// <summary>
		/// Repairs out-of-sync or buggy data within a collection of payments.
		/// </summary>
		public void Repair()
		{
			// Batches are fixed before individual payments so that per-payment repair sees
			// consistent batch flags. OnRepair runs last so overrides see the repaired state.
			BeginUpdate();
			
			_RepairBatches();
			_RepairPaymts();
			OnRepair();
			
			EndUpdate();
		}
		
        /// <summary>
		/// Marks the collection as changed, and calls the OnBalanceChanged event handler.
		/// </summary>
		internal void SetBalanceChanged()
		{
			BeginUpdate();
			
			SetChanged();
			OnBalanceChanged();
			
			EndUpdate();
		}
		
		/// <summary>
		/// A virtual event handler that is called when the balance has changed.
		/// </summary>
		protected virtual void OnBalanceChanged()
		{
		}
		
		/// <summary>
		/// A virtual event handler for custom code invoked when the collection is repaired.
		/// </summary>
		protected virtual void OnRepair() 
		{
		}

		#region  Protected Event Handlers  ----------------------------

		/// <summary>
		/// Overrides base method to reindex collections.
		/// </summary>
		protected override void OnFinishLoad()
        {
            base.OnFinishLoad();

            // Only statements and account payments are reindexed after loading.
            if (this is AcctStmt
                || this is AcctPaymts)
            {
                Paymt.ReIndexBatches(this);
            }
        }

		#endregion	/Protected Event Handlers

		#region  Private Methods  ----------------------------------------
		
		/// <summary>
		/// Checks the consistency of the batch objects, and repairs, if possible.
		/// </summary>
        private void _RepairBatches()
        {
            // Groups masters and slaves by batch ID and then applies one rule per batch. Slaves
            // with no master lose their batch flags. A master with no slaves loses its flags. Any
            // other inconsistent batch is split or broken up by the owning collection.
            BatchInfos vBatchInfos = new BatchInfos();

            foreach (Paymt aPaymt in this)
            {
                if (aPaymt.IsBatchMaster)
                {
                    vBatchInfos.AddBatchParent(aPaymt, aPaymt.BatchOID);
                }
                else if (aPaymt.IsBatchSlave)
                {
                    vBatchInfos.AddChildPaymt(aPaymt, aPaymt.BatchOID);
                }
            }

            foreach (BatchInfo aBatchInfo in vBatchInfos)
            {
                if (aBatchInfo.ParentPaymt == null)
                {
                    foreach (Paymt aPaymt in aBatchInfo.ChildPaymts)
                    {
                        aPaymt.ResetAllBatchFlags();
                    }
                }
                else if (aBatchInfo.Count == 0)
                {
                    aBatchInfo.ParentPaymt.ResetAllBatchFlags();
                }
                else if (aBatchInfo.IsConsistent == false)
                {
                    // Parent types other than these two are left unchanged.
                    if (aBatchInfo.ParentPaymt is AcctStmtEntry)
                    {
                        AcctStmtEntry aStmtEntry = (AcctStmtEntry)aBatchInfo.ParentPaymt;
                        aStmtEntry.Stmt.SplitDelete(aStmtEntry);
                    }
                    else if (aBatchInfo.ParentPaymt is AcctPaymt)
                    {
                        AcctPaymt aPaymt = (AcctPaymt)aBatchInfo.ParentPaymt;
                        aPaymt.Paymts.BreakBatch(aPaymt);
                    }
                }
            }
        }
		
		/// <summary>
		/// Calls the custom repair method for each payment in the collection.
		/// </summary>
		private void _RepairPaymts()
		{
			foreach (ModelObject aObject in this)
			{
				((Paymt)aObject).Repair();
			}
		}
		
		#endregion	/Private Methods
	}
}
