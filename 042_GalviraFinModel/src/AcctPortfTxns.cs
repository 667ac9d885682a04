/*
 * Holds the portfolio transactions of one account, passing that account to each transaction
 * rebuilt from stored data in OnLoadObject. Select returns a settlement-date range, and
 * ImportDownload merges downloaded transactions using the matching from AcctPortfTxn.
 */
using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
    public sealed class AcctPortfTxns : ModelCollection
    {
        internal AcctPortfTxns(Model aModel, Acct aAcct)
            : base(aModel, aAcct)
        {
            m_aAcct = aAcct;
        }

        protected override ModelObject OnLoadObject(PersistBinData aBinData)
        {
            return new AcctPortfTxn(Model, m_aAcct, aBinData);
        }

        public Acct Acct
        {
            get { return m_aAcct; }
        }

        /// <summary>
        /// Stops at the first settlement date after tToDate, so the result is complete only if the
        /// collection is ordered by settlement date. A tToDate of MinValue means no upper bound.
        /// Undated transactions are included only when tFromDate is also MinValue.
        /// </summary>
        public AcctPortfTxn[] Select(DateTime tFromDate, DateTime tToDate)
        {
            List<AcctPortfTxn> vTxns = new List<AcctPortfTxn>(Count);

            foreach (AcctPortfTxn aPortfTxn in this)
            {
                DateTime tDate = aPortfTxn.SettlementDate;
                if (tDate >= tFromDate)
                {
                    if (tToDate != DateTime.MinValue)
                    {
                        if (tDate > tToDate)
                            break;
                    }

                    vTxns.Add(aPortfTxn);
                }
            }

            return vTxns.ToArray();
        }

        /// <summary>
        /// Matches each download with a minimum score of 1 against stored transactions only. New
        /// ones are added after the loop, so duplicates within vTxns are all added. Returns how
        /// many were added.
        /// </summary>
        public int ImportDownload(AcctPortfTxn[] vTxns, bool fUpdateExisting)
        {
            List<AcctPortfTxn> vNewTxns = new List<AcctPortfTxn>();

            BeginUpdate();

            foreach (AcctPortfTxn aNewPortfTxn in vTxns)
            {
                AcctPortfTxn aOldPortfTxn = AcctPortfTxn.FindBestMatch(ToTypedEnumerable<AcctPortfTxn>(), aNewPortfTxn, nMinScore: 1);
                // When fUpdateExisting is false, matched records are skipped and the stored entry
                // is left as it is.
                if (aOldPortfTxn != null && fUpdateExisting)
                    aOldPortfTxn.UpdateFrom(aNewPortfTxn);
                else if (aOldPortfTxn == null)
                    vNewTxns.Add(aNewPortfTxn);
            }

            if (vNewTxns.Count > 0)
                AddList(vNewTxns);

            EndUpdate();

            return vNewTxns.Count;
        }


        private Acct m_aAcct;
    }
}
