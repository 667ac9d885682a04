/*
 * Manages an account's standing orders as a persistent collection. It filters them by state, swaps
 * in the set reported by the bank, turns local orders into one-off payments, totals amounts,
 * counts due or emphasized orders, and picks the single best match for a statement entry. Changes
 * are batched between BeginUpdate and EndUpdate, and every change also produces notifications for
 * the whole model. Removing an order withdraws its outbox order if that order is still active.
 * State filters are bit flags, so an order is selected when any of its State bits overlaps the
 * requested mask.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Galvira.Swift;

namespace Galvira.FinModel
{
    public sealed class AcctStos : PaymtsCollection
    {
        internal AcctStos(Model aModel, Acct aAcct) : base(aModel, aAcct) { }

        public AcctSto AcctStoAt(int nIndex)
        {
            return (AcctSto)this.ObjectAt(nIndex);
        }

        /// <summary>
        /// Unlike _Select, which Remove and FindBestMatch use, this skips deleted orders. It
        /// returns a new array, which is empty when nothing matches.
        /// </summary>
        public AcctSto[] GetStos(AcctStoState nStates = AcctStoState.All)
        {
            var list = new List<AcctSto>(this.Count);
            foreach (AcctSto sto in this)
            {
                if (!sto.IsDeleted && (sto.State & nStates) != 0)
                {
                    list.Add(sto);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Removes every order whose state overlaps nStates, deleted ones included, and returns
        /// them so callers can still read their data. RemoveList is not called when nothing
        /// matches.
        /// </summary>
        public AcctSto[] Remove(AcctStoState nStates)
        {
            var aStos = _Select(nStates);
            if (aStos.Length > 0)
                this.RemoveList(aStos);
            return aStos;
        }

        public void ReplaceBankStandingOrders(AcctSto[] vStos)
        {
            this.BeginUpdate();

            // Orders waiting in the outbox or already received from the bank are dropped first,
            // while other local orders stay. The removed orders are kept so their user categories
            // can be carried over.
            var aOldStos = this.Remove(AcctStoState.OutboxModifySto | AcctStoState.OutboxCancelSto | AcctStoState.Bank);
            if (vStos != null)
            {
                foreach (var aSto in vStos)
                {
                    // A new order takes the category of the first old order with the same OrderID.
                    // New orders with no OrderID keep their own category. When vStos is null, the
                    // old orders are still removed and nothing is inserted.
                    if (aSto.OrderID != null)
                    {
                        foreach (var aOldSto in aOldStos)
                        {
                            if (aOldSto.OrderID == aSto.OrderID)
                            {
                                aSto.UserCategory = aOldSto.UserCategory;
                                break;
                            }
                        }
                    }
                }
                this.InsertObjects(vStos);
            }

            this.EndUpdate();
        }

        /// <summary>
        /// Returns true only when the collection is non-empty and every order is local, passes SEPA
        /// validation and belongs to an account that has a payments collection. A single failure
        /// makes it false, and elements that are not AcctSto make the cast throw.
        /// </summary>
        public static bool CanMakePaymts(ICollection vStos)
        {
            bool bMake = false;
            if (vStos != null && (vStos.Count > 0))
            {
                bMake = true;
                foreach (AcctSto aSto in vStos)
                {
                    if (!aSto.IsLocal || !aSto.ValidateSepa(null) || (aSto.Acct.Paymts == null))
                    {
                        bMake = false;
                        break;
                    }
                }
            }
            return bMake;
        }

        public static ModelObjectList MakePaymts(ICollection vStos)
        {
            if (!AcctStos.CanMakePaymts(vStos))
            {
                return null;
            }

            var list = new ModelObjectList(vStos.Count);

            // Update mode is opened on each affected account before its payment is created, and
            // all are closed in a second loop after every payment exists. An account shared by
            // several orders gets BeginUpdate and EndUpdate once per order.
            foreach (AcctSto aSto in vStos)
            {
                aSto.Acct.Paymts.BeginUpdate();
                aSto.Acct.Stos.BeginUpdate();
                var aPaymt = aSto.CreatePaymt(false);
                aSto.Acct.Paymts.Add(aPaymt);
                list.Add(aPaymt);
            }
            foreach (AcctSto aSto in vStos)
            {
                aSto.Acct.Paymts.EndUpdate();
                aSto.Acct.Stos.EndUpdate();
            }

            return list;
        }

        internal void OutboxNotify(OutboxOrder aOrder)
        {
            this.BeginUpdate();

            foreach (AcctSto aSto in this)
            {
                // Only the first order linked to this outbox order is notified.
                if (aSto.OutboxOID == aOrder.OID)
                {
                    aSto.OutboxNotify(aOrder);
                    break;
                }
            }

            this.EndUpdate();
        }

        /// <summary>
        /// Sums all non-deleted orders in account currency, whether or not they are due.
        /// </summary>
        public decimal TotalAmount()
        {
            var total = (decimal)0.0;
            foreach (AcctSto aSto in this)
            {
                if (!aSto.IsDeleted)
                {
                    total += aSto.DecValueInAcctCurrency();
                }
            }
            return total;
        }

        /// <summary>
        /// Uses the given date for IsDue, whereas TotalCountDue always checks against
        /// SwiftDate.Now.
        /// </summary>
        public decimal TotalAmountDue(DateTime tDueDate)
        {
            var total = (decimal)0.0;
            var date = new SwiftDate(tDueDate);
            foreach (AcctSto aSto in this)
            {
                if (aSto.IsDue(date))
                {
                    total += aSto.DecValueInAcctCurrency();
                }
            }
            return total;
        }

        public int TotalCountDue
        {
            get
            {
                int count = 0;
                var date = SwiftDate.Now;
                foreach (AcctSto aSto in this)
                {
                    if (aSto.IsDue(date))
                    {
                        count += 1;
                    }
                }
                return count;
            }
        }

        public int TotalCountEmphasized
        {
            get
            {
                int count = 0;
                foreach (AcctSto aSto in this)
                {
                    if (aSto.IsEmphasized)
                    {
                        count += 1;
                    }
                }
                return count;
            }
        }

        #region Internals

        /// <summary>
        /// A match is returned only when the top score reaches nMinScore and no other order ties
        /// it. For example, scores 5, 3, 5 give best 5 counted twice, so the result is null. Scores
        /// 5, 3 with nMinScore 4 return the first order. Scores of zero or less are ignored.
        /// </summary>
        internal AcctSto FindBestMatch(AcctStmtEntry aStmtEntry, AcctStoState nStates, int nMinScore)
        {
            AcctSto aBestMatch = null;
            int nBestScore = 0;
            int nBestScoreCount = 0;

            foreach (AcctSto aSto in this._Select(nStates))
            {
                int nScore = aSto.Match(aStmtEntry);
                if (nScore > 0)
                {
                    if (nScore > nBestScore)
                    {
                        aBestMatch = aSto;
                        nBestScore = nScore;
                        nBestScoreCount = 1;
                    }
                    else if (nScore == nBestScore)
                    {
                        nBestScoreCount++;
                    }
                }
            }
            if ((nBestScore >= nMinScore) && (nBestScoreCount == 1))
            {
                return aBestMatch;
            }
            return null;
        }

        #endregion

        protected override ModelObject OnLoadObject(PersistBinData aBinData)
        {
            return new AcctSto(this.Model, this.Acct, aBinData);
        }

        protected override void OnObjectRemoved(ModelObject aObject)
        {
            var aSto = (AcctSto)aObject;
            // The linked outbox order is read before the OID is cleared. Only an order still in
            // the Active state is then removed from its outbox.
            var aOrder = aSto.OutboxOrder;
            aSto.InternalClearOutboxOID();
            if ((aOrder != null) && (aOrder.State == OutboxOrderState.Active))
            {
                aOrder.Outbox.Remove(aOrder);
            }
        }

        protected override void OnChanged(ModelCollectionChangedEventArgs aArgs)
        {
            base.OnChanged(aArgs);
            AcctStosNotification.ProduceNotifications(this.Model);
        }

        protected override void OnRepair()
        {
            // Each order brings its own outbox state back in line.
            foreach (AcctSto aSto in this)
            {
                aSto.RepairOutboxState();
            }
        }

        private AcctSto[] _Select(AcctStoState nStates)
        {
            var aStos = new List<AcctSto>();
            foreach (AcctSto aSto in this)
            {
                if ((aSto.State & nStates) != 0)
                {
                    aStos.Add(aSto);
                }
            }
            return aStos.ToArray();
        }
    }
}
