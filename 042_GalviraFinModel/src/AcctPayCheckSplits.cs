/*
 * Holds the pay check splits of one account, loading each stored item as an AcctPayCheckSplit.
 * Splits are linked to their pay check only by PayCheckOID, so lookup, removal and Repair all scan
 * the whole collection and compare that value.
 */
using System.Collections.Generic;

namespace Galvira.FinModel
{
	public class AcctPayCheckSplits : ModelCollection
	{
		private Acct m_aAcct;

		internal AcctPayCheckSplits(Model aModel, Acct aAcct) : base(aModel, aAcct)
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

		public void Repair()
		{
			// Orphans are collected first and removed afterwards, so the collection is not changed
			// while it is being enumerated.
			var deletedSplits = new List<AcctPayCheckSplit>();

			var payChecks = m_aAcct.PayChecks;
			foreach(AcctPayCheckSplit split in this)
			{
				if(payChecks.FindObject(split.PayCheckOID) == null)
				{
					deletedSplits.Add(split);
				}
			}

			if(deletedSplits.Count > 0)
			{
				this.RemoveObjects(deletedSplits);
			}
		}

		public AcctPayCheckSplit[] GetPayCheckSplits(int nPayCheckOID)
		{
			var payCheckSplits = new List<AcctPayCheckSplit>();

			foreach(AcctPayCheckSplit split in this)
			{
				if(split.PayCheckOID == nPayCheckOID)
				{
					payCheckSplits.Add(split);
				}
			}

			// Returns an empty array when no split matches.
			return payCheckSplits.ToArray();
		}

		public void RemovePayCheckSplits(int nPayCheckOID)
		{
			// The lookup and the removal are bracketed by BeginUpdate and EndUpdate as one batch.
			this.BeginUpdate();

			var splits = this.GetPayCheckSplits(nPayCheckOID);
			this.RemoveObjects(splits);

			this.EndUpdate();
		}

		protected override ModelObject OnLoadObject(PersistBinData aBinData)
		{
			return new AcctPayCheckSplit(this.Model, aBinData);
		}
	}
}
