using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinModel
{
    /// <summary>
    /// Static helpers over a Model: cross-entry detection, name digests, standing-order detection
    /// and extraction of IBANs, creditor references, amounts and client or invoice numbers from
    /// free text.
    /// </summary>
    public static class Ai
    {

        //---------------------------------------------------------------------
        #region Cross-Entries

            /// <summary>
            /// Scans the model for cross-entries and marks them as such.
            /// </summary>
            /// <param name="aModel">The FinModel to scan.</param>       
            /// <param name="fResetAll">If true, all existing CrossEntryOIDs will be reset before detection is run.</param>
            ///
        public static void MarkAllCrossEntries(Model aModel, bool fResetAll = false)
		{
            if (aModel.Settings.DoNotAutoDetectCrossEntries)
                return;

            // MinValue and MaxValue mean the whole model; the overload below skips the 7-day
            // widening for these sentinels, so no AddDays call can overflow.
            MarkAllCrossEntries(aModel, DateTime.MinValue, DateTime.MaxValue, aModel.Categories?.ReclassCategory, fResetAll);
        }


        /// <summary>
        /// Scans the model for cross-entries, but only in the specified date period, and marks them as such.
        /// </summary>
        /// <param name="aModel">The FinModel to scan.</param>
        /// <param name="tToDate">The date from which to scan (inclusive).</param>
        /// <param name="tFromDate">The date until which to scan (inclusive).</param>
        /// <param name="aReclassCategory">The reclass-category to be assigned to the two transactions. May be null.</param>
        /// <param name="fResetAll">If true, all existing CrossEntryOIDs will be reset before detection is run.</param>
        ///
        public static void MarkAllCrossEntries(Model aModel, DateTime tFromDate, DateTime tToDate, Category aReclassCategory, bool fResetAll = false)
        {
            // Checked again here because this overload is public and may be called directly.
            if (aModel.Settings.DoNotAutoDetectCrossEntries)
                return;


            // Add a 1 week buffer on each side of the specified date interval,
            // so that we don't miss any matching cross-entries that lie just outside
            // the specified interval.
            //
            if (tFromDate != DateTime.MinValue)
                tFromDate = tFromDate.AddDays(-7);

            // Only non-sentinel bounds are widened; DateTime.MaxValue.AddDays(7) would throw
            // ArgumentOutOfRangeException.
            if (tToDate != DateTime.MaxValue)
                tToDate = tToDate.AddDays(7);


            // Do not detect cross entries in very large models,
            // because it is too slow.
            //
            if (aModel.Accts.TotalEntryCount >= 100 * 1000)
                return;


            // Cross entries or temporary transfers transactions only occur between at least two accounts.
            //
            Acct[] vAccts = aModel.Accts.GetAccts(AcctTypes.Stmt, true, true);
            // With zero or one statement account no pair from different accounts can exist, so the
            // model is left untouched.
            if (vAccts.Length <= 1)
                return;

            // Every return that skips work lies above this call, so each BeginUpdate here is
            // paired with the EndUpdate calls at the end.
            aModel.BeginUpdate();



            // Because we must check every entry against every other entry,
            // we gather the entries that may be cross-entries into separate lists,
            // one for debit entries, and one for credit entries.
            //
            var vDebitEntries = new List<AcctStmtEntry>();
            var vCreditEntries = new List<AcctStmtEntry>();

            foreach (Acct aAcct in vAccts)
            {
                AcctStmt aStmt = aAcct.Stmt;
                if (aStmt == null)
                    continue;

                // Opened for every account with a statement, and closed again in the loop after
                // matching, which applies the same null check.
                aStmt.BeginUpdate();

                foreach (AcctStmtEntry aEntry in aStmt)
                {
                    if (aEntry.Date < tFromDate || aEntry.Date > tToDate)
                        continue;

                    // A split entry cannot be a cross-entry or temporary transfer.
                    //
                    if (aEntry.Split != AcctStmtEntrySplit.None)
                        continue;

                    // Entries with an amount of 0, e.g. information entries cannot be matched.
                    //
                    if (aEntry.Amount == Decimal.Zero)
                        continue;

                    // The reset happens before the CrossEntry test, so with fResetAll an entry
                    // that was already linked is matched afresh. Its former partner keeps its OID
                    // only when it falls outside the scanned range.
                    if (fResetAll) aEntry.CrossEntryOID = 0;

                    // Entries already linked are left out of both lists, so an entry never gets a
                    // second partner.
                    if (aEntry.CrossEntry)
                        continue;

                    // Remember entry on its respective list (either debit or credit).
                    //
                    if (aEntry.Debit)
                        vDebitEntries.Add(aEntry);
                    else
                        vCreditEntries.Add(aEntry);
                }
            }


            // Sort the entry lists by amount, so we can use a linear compare-algorithm
            // to find all matching entries on both lists.
            //
            vDebitEntries.Sort(AcctStmtEntry.CompareAmount);
            // Both lists must be sorted ascending by amount; the merge below moves iCreditEntryMin
            // forward only and never goes back.
            vCreditEntries.Sort(AcctStmtEntry.CompareAmount);

            int nDebitEntries = vDebitEntries.Count;
            int nCreditEntries = vCreditEntries.Count;


            // Consider debit entries on both lists and find matching credit entries.
            //
            int iCreditEntryMin = 0;
            // The loop stops early once the credit list is exhausted, because later debits have
            // equal or larger amounts and can find no partner.
            for (int iDebitEntry = 0; iDebitEntry < nDebitEntries && iCreditEntryMin < nCreditEntries; iDebitEntry++)
            {
                AcctStmtEntry aDebitEntry = vDebitEntries[iDebitEntry];

                Acct aDebitAcct     = aDebitEntry.Acct;
                decimal nDebitValue = aDebitEntry.Amount;


                // Find the maximum date difference between debit and credit date.
                //
                DateTime tDebitDate = aDebitEntry.Date;
                DateTime tMinDate   = tDebitDate.AddDays(-7);
                // A credit qualifies only within 7 days either side of the debit date, e.g. debit
                // on the 10th matches credits dated 3rd to 17th.
                DateTime tMaxDate   = tDebitDate.AddDays(+7);


                // Since the credit amounts are sorted ascending, move the lower
                // limit (iCreditEntryMin) up until it points at a credit entry
                // with an amount big enough for the current debit entry.
                //
                while (iCreditEntryMin < nCreditEntries && vCreditEntries[iCreditEntryMin].Amount < nDebitValue)
                    iCreditEntryMin++;

                // Move the lower limit up, until it points at the first credit
                // entry with an amount greater-than or equal to the current debit amount
                // and a date greater-than or equal to the minimum date.
                //
                while (iCreditEntryMin < nCreditEntries && vCreditEntries[iCreditEntryMin].Amount == nDebitValue)
                {
                    // This assumes entries of equal amount are ordered by date inside
                    // CompareAmount. The lower bound then keeps only credits dated on or after
                    // tMinDate, and skipped ones cannot serve later debits of the same amount.
                    if (vCreditEntries[iCreditEntryMin].Date >= tMinDate)
                        break;

                    // Credits of equal amount that are older than this debit's window are dropped
                    // for good, which relies on debits of equal amount also coming in date order.
                    iCreditEntryMin++;
                }


                // Consider all potential matching counter entries.
                //
                for (int iCreditEntry = iCreditEntryMin; iCreditEntry < nCreditEntries; iCreditEntry++)
                {
                    AcctStmtEntry aCreditEntry = vCreditEntries[iCreditEntry];


                    // Break if the amount of the index-bounded credit entry differs from the amount of the current debit entry,
                    // or if its date is already beyond the maximum date.
                    //
                    if (aCreditEntry.Amount != nDebitValue || aCreditEntry.Date > tMaxDate)
                        break;


                    // Skip every counter entry that is already marked as a cross-entry.
                    //
                    if (aCreditEntry.CrossEntry)
                        continue;


                    // Skip pairs that come from the same account because
                    // cross-entries and temporary transfers can only occur between
                    // different accounts.
                    //
                    if (aDebitAcct == aCreditEntry.Acct)
                        continue;


                    // Find out whether both entries are cross-entries.
                    // If then mark the two entries as such.
                    //
                    if (aDebitEntry.MatchCrossEntry(aCreditEntry))
                    {
                        MarkCrossEntry(aCreditEntry, aDebitEntry, aReclassCategory);
                        // Only the first matching credit is taken; the inner scan resumes at
                        // iCreditEntryMin for the next debit, and the CrossEntry check skips
                        // credits already paired.
                        break;
                    }
                }
            }


			// End update on all transaction lists.
			//
            foreach (Acct aAcct in vAccts)
            {
                AcctStmt aStmt = aAcct.Stmt;
                if (aStmt != null)
                    aStmt.EndUpdate();
            }

            aModel.EndUpdate();
        }


        /// <summary>
        /// Marks the two specified entries as cross-entries and links them together.
        /// </summary>
        /// <param name="aEntry1">One transaction.</param>
        /// <param name="aEntry2">Another transaction.</param>
        /// <param name="aReclassCategory">The reclass-category to be assigned to the two transactions. May be null.</param>
        ///
        public static void MarkCrossEntry(AcctStmtEntry aEntry1, AcctStmtEntry aEntry2, Category aReclassCategory)
        {
            // The link goes both ways, and ClearCrossEntry relies on that to find and clear the
            // partner.
            aEntry1.CrossEntryOID = aEntry2.OID;
            aEntry2.CrossEntryOID = aEntry1.OID;

            if (aReclassCategory != null)
            {
                // A category the user has already set is never overwritten; only empty categories
                // receive the reclass category.
                if (aEntry1.UserCategory == null)
                    aEntry1.UserCategory = aReclassCategory.FullName;

                if (aEntry2.UserCategory == null)
                    aEntry2.UserCategory = aReclassCategory.FullName;
            }
        }


        /// <summary>
        /// For the specified entry, clears the CrossEntry-properties
		/// in the entry's Model.
        /// </summary>
        /// <param name="aEntry">The transaction to be cleared.</param>
        /// <param name="aReclassCategory">The reclass-category to be removed from the two transactions. May be null.</param>
        /// 
        public static void ClearCrossEntry(AcctStmtEntry aEntry, Category aReclassCategory)
        {
            int nCrossEntryOID = aEntry.CrossEntryOID;
            // An OID of 0 means "not linked", so there is nothing to clear.
            if (nCrossEntryOID == 0)
                return;

            aEntry.CrossEntryOID = 0;

            // The category is removed only when it still equals the reclass category, so a
            // category the user changed afterwards is kept.
            if (aReclassCategory != null && aEntry.UserCategory == aReclassCategory.FullName)
                aEntry.UserCategory = null;

            // Find all regular, online accounts.
            //
            Acct[] vAccts = aEntry.Model.Accts.GetAccts(AcctTypes.Stmt, true, true);
            foreach (Acct aAcct in vAccts)
            {
                // The partner's OID is searched in every statement account; the entry's own
                // account is included because the OID alone does not name the account.
                AcctStmtEntry aCrossStmEntry = (AcctStmtEntry)aAcct.Stmt?.FindObject(nCrossEntryOID);
                if (aCrossStmEntry != null)
                {
                    aCrossStmEntry.CrossEntryOID = 0;

                    if (aReclassCategory != null && aCrossStmEntry.UserCategory == aReclassCategory.FullName)
                        aCrossStmEntry.UserCategory = null;

                    // Only one partner exists per link, so the search stops at the first hit.
                    break;
                }
            }
        }

        #endregion



        //---------------------------------------------------------------------
        #region Text / Name Digests

            /// <summary>
            /// Converts the given string into a simple digest
			/// that only consists of uppercase letters and digits.
            /// </summary>
            /// <param name="sText">The string to convert.</param>
            /// <param name="nMinDigestLength">The minimum number of chars the digest must have, else the method returns null.</param>
            /// <returns>The digest, or null if 'sText' is null or could not be converted to a digest according to constraints.</returns>
            ///
        public static string TextDigest(string sText, int nMinDigestLength = 3)
		{
            if (sText == null)
                return null;
            

			int nLen = sText.Length;
            var aDigest = new StringBuilder(nLen);
            
            for (int i = 0; i < nLen; i++)
			{
				char chC = sText[i];

                // Map 'a'-'z' to 'A'-'Z' because we do not care about case.
				//
                if (chC >= 'a' && chC <= 'z') chC = (char)(chC - 'a' + 'A');


                // Accept '0'-9.
                //
				if (chC >= '0' && chC <= '9')
                    aDigest.Append(chC);
                else

                    // Accept 'B'-'Z', but ignore the vowels 'E', 'O' and 'U' because they do not contribute
                    // sufficiently to the uniqueness of the signature.
                    //
                    if (chC >= 'B' && chC <= 'Z' && chC != 'E' && chC != 'O' && chC != 'U')
                        aDigest.Append(chC);
            }

            // The default minimum of 3 makes very short inputs such as "Au" return null instead of
            // a weak digest.
            if (aDigest.Length < nMinDigestLength)
                return null;

            return aDigest.ToString();
		}


        /// <summary>
        /// Converts the specified name into a content-insensitive, simple digest
        /// that only consists of uppercase letters and digits.
        /// </summary>
        /// <param name="sName">The string to convert.</param>
        /// <returns>The digest, or null if 'sName' is null or could not be converted to a digest.</returns>
        ///
        public static string NameDigest(string sName)
		{
            if (String.IsNullOrEmpty(sName))
                return null;


            // Format names like "Lastname, Firstname" into "Firstname Lastname",
            // because the comma may otherwise cause the last part of such
            // a name to be discarded when restricting the length of the digest.
            //
            int nCommaPos = sName.IndexOf(',');
			if (nCommaPos > 0)
            {
				// No separator is inserted, e.g. "Doe, John" becomes " JohnDoe"; the space is then
				// dropped by TextDigest.
				sName = sName.Substring(nCommaPos + 1) + sName.Substring(0, nCommaPos);
            }

            // A minimum length of 1 accepts any digest that keeps at least one character.
            string sDigest = TextDigest(sName, 1);
            if (String.IsNullOrEmpty(sDigest))
                sDigest = Model.Squeeze(sName.ToUpperInvariant());

            return sDigest;
        }

        #endregion



        //---------------------------------------------------------------------
        #region Name Comparison

            /// <summary>
            /// Compares the two name according to the rule that only the first name counts.
            /// This is done by computing 'NameDigest' of the two names, and see whether
            /// they are equal.
            /// </summary>
            /// <param name="sName1">The first name to compare.</param>
            /// <param name="sName2">The second name to compare.</param>
            /// <returns>true if the two names 'represent' the same party.</returns>
            ///
        public static bool CompareNames(string sName1, string sName2)
        {
            string sDigest1 = NameDigest(sName1);
            string sDigest2 = NameDigest(sName2);

            // Two null digests never count as equal, so two empty names do not match.
            return sDigest1 != null && sDigest2 != null && sDigest1 == sDigest2;
        }

        #endregion



        //---------------------------------------------------------------------
        #region Statement Analysis

        private const int PERIOD_MINCOUNT = 3;
        private const int PERIOD_EVALCOUNT = 3;


            /// <summary>
            /// Guesses the number of months left until the next occurence of
            /// the possible standing order is due.
            /// </summary>
            /// <param name="vEntries">The transactions that may or may not constitute such a standing order.</param>
            /// <returns>The number of months, or 0 if there is no discernible period.</returns>
            ///
		public static int GuessMonthPeriod(IReadOnlyList<AcctStmtEntry> vEntries)
		{
            // Only the first PERIOD_EVALCOUNT entries are examined, and fewer than that gives no
            // period.
            int nCount = Math.Min(vEntries.Count, PERIOD_EVALCOUNT);
			if (nCount < PERIOD_EVALCOUNT)
				return 0;


            // Check whether the month periods all match.
            //
            int nMonthPeriodMatch = 0;

			for (int i = 1; i < nCount; i++)
			{
				AcctStmtEntry aEntry1 = vEntries[i - 1];
				AcctStmtEntry aEntry2 = vEntries[i];

				// Entries are expected newest first, so the difference is positive. 30.4375 is the
				// mean length of a month (365.25 / 12); e.g. 61 days gives about 2.004 months.
				double flMonthPeriod = ((aEntry1.EntryDate.ToDateTime() - aEntry2.EntryDate.ToDateTime()).TotalDays / 30.4375);
                // A gap must lie within 0.3 months (about 9 days) of a whole number of months,
                // else there is no period.
                if (Math.Abs(flMonthPeriod - Math.Round(flMonthPeriod)) > 0.3)
					return 0;

                // Round 'flMonthPeriod' to the nearest month interval.
                //
                int nMonthPeriod = (int)Math.Round(flMonthPeriod);

                // Every gap must round to the same month count; e.g. gaps of 1 and 3 months give
                // 0.
                if (nMonthPeriodMatch != 0 && nMonthPeriodMatch != nMonthPeriod)
					return 0;

				nMonthPeriodMatch = nMonthPeriod;
			}


            // Only monthly, quarterly, half-yearly and yearly periods are accepted; e.g. a 2-month
            // rhythm gives 0.
            switch (nMonthPeriodMatch)
			{
				case 1:
				case 3:
				case 6:
				case 12:
				    break;

                default:
					nMonthPeriodMatch = 0;
					break;
			}


            // Check whether the beginning of the pattern is 'recent'.
            //
            DateTime tPeriodStart = DateTime.Today.AddMonths(-nMonthPeriodMatch); // Beginning of period.						
            // The newest entry must lie no earlier than one period plus a week before today, else
            // the order counts as finished. When the period is 0 the limit is just last week.
            DateTime tMinDate = tPeriodStart.AddDays(-7); // It's sufficient to have a past transaction at the beginning of the period (subtract 1 week).
            
            if (vEntries[0].Date < tMinDate)
                return 0;

			return nMonthPeriodMatch;
		}


            /// <summary>
            /// Guesses the average monthly amount of the specified recurring transactions.
            /// </summary>
            /// <param name="vEntries">The transactions that may or may not constitute such a standing order.</param>
            /// <returns>The average monthly amount, or 0 if there is no discernible period.</returns>
            ///
        public static decimal GuessMonthAverage(IReadOnlyList<AcctStmtEntry> vEntries)
        {
            // The period is at least 1 when it is used below, so the division cannot divide by
            // zero.
            int nMonthPeriodMatch = GuessMonthPeriod(vEntries);
            if (nMonthPeriodMatch == 0)
                return Decimal.Zero;


            // Compute the average of the amounts.
            // But the amounts must have the same sign (otherwise the average might not
            // be very meaningful).
            //
            decimal nSum = new decimal();
            int nCount = Math.Min(vEntries.Count, PERIOD_EVALCOUNT);
            for (int i = 0; i < nCount; i++)
			{
				AcctStmtEntry aEntry = vEntries[i];

				nSum += aEntry.Amount;
			}

            // Example: amounts -30, -30, -30 with a quarterly period give -30 / 3 = -10 per month.
            // Signs are not checked here.
            return (nSum / nCount) / nMonthPeriodMatch;
        }

        #endregion



        //---------------------------------------------------------------------
        #region Standing Orders

            /// <summary>
            /// Produces a vector of all standing orders from the statement transactions.
            /// </summary>
            /// <param name="aAcct">The <see cref="Acct"/> from which to extract the standing orders.</param>
            ///
        public static void ProduceStandingOrders(Acct aAcct)
        {
            // Standing orders are grouped by payee name digest and exact amount, from entries of
            // roughly the last year.
            var vStandingOrders = new List<AiStandingOrder>();

            AcctStos aStos = aAcct.Stos;
            AcctStmt aStmt = aAcct.Stmt;
            if (aStos == null || aStmt == null)
                return;


            // Do not detect standing orders in very large models,
            // because it is too slow.
            //
            if (aStmt.Count >= 100 * 1000)
                return;



            // Collect entries that may be a standing order.
            // ---------------------------------------------
            DateTime tBeginOfLastYear = DateTime.Today;
            // Only about the last year (plus 7 days) is scanned; the statement is walked from the
            // end, and the loop stops at the first entry older than that.
            tBeginOfLastYear = tBeginOfLastYear.AddYears(-1);
            var tMinDate = new SwiftDate(tBeginOfLastYear.AddDays(-7)); // Subtract 7 days to overcome weekend offs.

            for (int i = aStmt.Count - 1; i >= 0; i--)
            {
                AcctStmtEntry aEntry = aStmt.AcctStmtEntryAt(i);

                SwiftDate tEntryDate = aEntry.EntryDate;
                if (tEntryDate.IsNull)
                    continue;

                // The break assumes the statement is sorted by entry date, so all remaining
                // entries are older.
                if (tEntryDate < tMinDate)
                    break;

                if (!_IsPossibleStandingOrder(aEntry))
                    continue;

                
                AiStandingOrder aAiSto = _FindStandingOrder(vStandingOrders, aEntry);
                if (aAiSto == null)
                {
                    aAiSto = new AiStandingOrder(aAcct.CurrencyCode);
                    aAiSto.NameDigest = aEntry.PayeePayerNameDigest;
                    aAiSto.Value      = aEntry.DecValue;

                    vStandingOrders.Add(aAiSto);
                }

                // Entries are taken newest first; GuessMonthPeriod later reads the list in the
                // order InsertStmtEntry leaves it.
                aAiSto.Entries.InsertStmtEntry(aEntry);
            }


            // Actual or confirmed standing orders are preserved.
            // Possible standing orders previously found are deleted first
            // (replaced at the end with standing orders found this time).
            //
            aStos.BeginUpdate();

            var vAutoStos = new List<AcctSto>();
            foreach (AcctSto aSto in aStos)
            {
                // Only automatically detected orders are candidates for removal; user-made or
                // confirmed orders are never touched.
                if ((aSto.State & AcctStoState.AutoSto) != 0)
                    vAutoStos.Add(aSto);
            }


            // Consider each standing order in turn and add the new standing orders or at
            // least move the old ones forward.
            //
            foreach (AiStandingOrder aAiSto in vStandingOrders)
            {
                int nStos = aAiSto.Entries.TotalCount;
                // Groups with fewer than PERIOD_MINCOUNT entries are ignored, as GuessMonthPeriod
                // would return 0 for them anyway.
                if (nStos < PERIOD_MINCOUNT)
                    continue;

                int nMonthPeriod = GuessMonthPeriod(aAiSto.Entries.Entries);
                if (nMonthPeriod <= 0)
                    continue;


                    // Create a periodical order if none such exists yet.
                    //
                    AcctSto aSto = _FindSto(aStos, aAiSto.Value, aAiSto.NameDigest);
                // An existing order with the same amount and payee digest is kept. Taking it off
                // the removal list stops it from being deleted below.
                if (aSto != null)
                {
                    vAutoStos.Remove(aSto);
                }
                else
                {
                    AcctStmtEntry aEntry = aAiSto.Entries.LastStmtEntry;

                    // A debit becomes an outgoing credit transfer and a credit becomes an incoming
                    // direct debit, based on the latest entry.
                    aSto = new AcctSto(aEntry.Model, aEntry, aEntry.Debit ? PaymtSchemeType.SepaCreditTransfer : PaymtSchemeType.SepaDirectDebitCore);

                    aSto.State     = AcctStoState.AutoSto;
                    aSto.PeriodLen = nMonthPeriod;

                    aStos.Add(aSto);
                }
            }


            // Automatic orders that were not found again in this run are removed.
            if (vAutoStos.Count > 0)
                aStos.RemoveList(vAutoStos);

            aStos.EndUpdate();
        }


        /// <summary>
        /// Groups entries that share a payee name digest and an exact amount.
        /// </summary>
        private class AiStandingOrder
        {
            public string NameDigest;
            public decimal Value;
            public AcctStmtEntryList Entries;

            public AiStandingOrder(string sCurrencyCode)
            {
                Entries = new AcctStmtEntryList(sCurrencyCode);
            }
        }


        private static AcctSto _FindSto(System.Collections.IEnumerable vStos, decimal nValue, string sNameDigest)
        {
            foreach (AcctSto aSto in vStos)
            {
                if (nValue == aSto.DecValue && sNameDigest == aSto.PayeePayerNameDigest)
                    return aSto;
            }

            return null;
        }


        private static AiStandingOrder _FindStandingOrder(IList<AiStandingOrder> vAiStos, AcctStmtEntry aEntry)
        {
            foreach (AiStandingOrder aAiSto in vAiStos)
            {
                if (aAiSto.NameDigest == aEntry.PayeePayerNameDigest && aAiSto.Value == aEntry.DecValue)
                    return aAiSto;
            }

            return null;
        }


        private static bool _IsPossibleStandingOrder(AcctStmtEntry aEntry)
        {
            if (aEntry.Split != AcctStmtEntrySplit.None)
                return false;

            // Counter-entries are no standing orders
            //
            if (aEntry.PayeePayerName == null)
                return false;

            // We disregard cross entries because we have no clue whether to then classify this as a debit or potentially a credit.
            // Anyway, it's useless as a standing order because the automatic update-standing-order feature
            //        will otherwise eventually start to create erroneous 'regular' transactions based on the cross-entry reclassification rules in Entry's setter
            //
            if (aEntry.CrossEntry)
                return false;

            if (aEntry.EntryDate.IsNull || aEntry.Amount == Decimal.Zero)
                return false;

            // Only the listed transaction codes can count; any other code falls through to false.
            switch (aEntry.TransactionCode)
            {
                // Exclude these tran codes.
                //
                case AcctStmtEntryTranCode.WithdrawDeposit:
                case AcctStmtEntryTranCode.Check:
                case AcctStmtEntryTranCode.Reversal:
                case AcctStmtEntryTranCode.CashManagement:
                case AcctStmtEntryTranCode.CardPayment:

                    return false;


                // Allow these tran codes.
                //
                case AcctStmtEntryTranCode.Other:
                case AcctStmtEntryTranCode.Remittance:
                case AcctStmtEntryTranCode.Debit:
                case AcctStmtEntryTranCode.StandingOrder:
                case AcctStmtEntryTranCode.Charges:

                    // Exclude debits on standing orders.
                    //
                    if (aEntry.TransactionCode == AcctStmtEntryTranCode.StandingOrder && aEntry.Debit)
                        return false;

                    return true;
            }

            return false;
        }

        #endregion



        //---------------------------------------------------------------------
        #region GrabIBANsRF

        private static string g_sCountryCodes;


            /// <summary>
            /// Static constructor.
            /// </summary>
            ///
        static Ai()
        {
            // Builds an alternation such as "DE|AT|FR" from every known IBAN spec, for use in the
            // GrabIBANs regex.
            var vsb = new StringBuilder();
            foreach(SepaIBANSpec aSpec in SepaIBANSpec.Specs)
            {
                if (vsb.Length > 0)
                    vsb.Append("|");
                vsb.Append(aSpec.CountryCode);
            }

            g_sCountryCodes = vsb.ToString();
        }


            /// <summary>
            /// Extracts SCOR references from the specified text.
            /// </summary>
            /// <param name="sText">The text to scan. It should come from a "reason-for-payment" field containing data produced by a biller.</param>
            /// <returns>An array of strings, each of which is is expected to be a valid SCOR.</returns>
            ///
        public static string[] GrabClientReferences(string sText)
		{
            if (String.IsNullOrEmpty(sText))
                return new string[0];
            

            var vsReferences = new List<string>();

			// Squeezing first means references split by spaces in the text are still found as one
			// string.
			sText = Model.Squeeze(sText);

			var aRegEx = new Regex("RF\\d{2}");
			for (Match aMatch = aRegEx.Match(sText); aMatch.Success; aMatch = aMatch.NextMatch())
			{
				string sRF = aMatch.Value;

				int nMaxSCOREnd = aMatch.Index + aMatch.Value.Length;
				// The upper bound is inclusive, and sText.Length - 1 keeps the index inside the
				// string; at most 26 characters follow "RFnn".
				int nMaxSCOREndPost = Math.Min(nMaxSCOREnd + 25, sText.Length - 1);

				string sPostfix = String.Empty;
				for (int i = nMaxSCOREnd; i <= nMaxSCOREndPost; i++)
				{
					char chC = sText[i];
					if (!Char.IsLetterOrDigit(chC))
						break;

					sPostfix += chC.ToString();
				}

                // Now start chopping off characters at the end of the string
                // until we get a prefix that represents a valid SCOR.
                //
				for (int i = sPostfix.Length; i > 1; i--)
				{
					string sSCOR = sPostfix.Substring(0, i);

					string sSepaRF = sRF + sSCOR;
					if (SepaRF.IsValid(sSepaRF))
                        vsReferences.Add(sSepaRF);
				}
			}

            return vsReferences.ToArray();
		}


            /// <summary>
            /// Extracts a list of IBANs from the specified text.
            /// </summary>
            /// <param name="sText">The text to scan.</param>
            /// <returns>
            /// An array of IBANs. They can be assumed to correctly exist in the
            /// specified text, but they are not validated agains the IBAN model.
            /// </returns>
            ///
        public static string[] GrabIBANs(string sText)
        {
            // The null check comes after Squeeze, so it depends on Squeeze returning null for null
            // input.
            sText = Model.Squeeze(sText);
            if (sText == null)
                return null;


            var vsIBANs = new List<string>();

            // The regex has no word boundaries, so a country code may also match in the middle of
            // other text; the length and checksum checks below reject those matches.
            var aRegEx = new Regex("(" + g_sCountryCodes + @")\d{2}");
            for (Match aMatch = aRegEx.Match(sText); aMatch.Success; aMatch = aMatch.NextMatch())
            {
                string sCountryCode = aMatch.Groups[1].Value;

                int nStart = aMatch.Index;

                SepaIBANSpec aSpec = SepaIBANSpec.Find(sCountryCode);
                if (aSpec == null)
                    continue;

                int nLength = aSpec.Length;
                
                // The candidate is cut to the exact length the country's spec gives and skipped if
                // the text is too short.
                if (nStart + nLength > sText.Length)
                    continue;

                string sIBAN = sText.Substring(nStart, nLength);

                if (!SepaIBAN.IsValid(sIBAN))
                    continue;


                // Since the text could theoretically contain multiple IBANs, check for duplicates.
                //
                if (vsIBANs.Contains(sIBAN))
                    continue;

                vsIBANs.Add(sIBAN);
            }


            return vsIBANs.ToArray();
        }

        #endregion



        //---------------------------------------------------------------------
        #region GetAmountsWith2DP

            /// <summary>
            /// Scans the given string for amounts with 2 decimal places.
            /// </summary>
            /// <param name="sInputText">The string to scan.</param>
            /// <returns>An array of amounts found in the given string.</returns>
            ///
        public static decimal[] GetAmountsWith2DP(string sInputText)
        {
            var vDecimals = new List<decimal>();

            // Scan for: "€ 12,34" or "EUR 12,34" or:
            //
            void __DoReg(string sRegExLocal, string sName)
            {
                var aRegEx = new Regex(sRegExLocal, RegexOptions.IgnoreCase);
                for (Match aMatch = aRegEx.Match(sInputText); aMatch.Success; aMatch = aMatch.NextMatch())
                {
                    if (aMatch.Groups != null && aMatch.Groups.Count >= 1)
                    {
                        // Separators are stripped and the value divided by 100, since exactly two
                        // decimal digits are required. Example: "1.234,56" becomes 123456, then
                        // 1234.56. Parsing uses the current culture.
                        decimal nD = decimal.Parse(aMatch.Groups[1].Value.Replace(".", "").Replace(",", ""));
                        nD /= 100.0m;

                        vDecimals.Add(nD);
                    }
                }
            }


            // The four scans are independent, so one amount can be added more than once, e.g. "EUR
            // 12,34" matches both this and the remaining-values pattern.
            __DoReg(@"(?:€|\bEURO?)[ +-]*(\d{1,3}(?:[.,]\d{3})*[.,]\d{2})(?:[^\d.,]|$)", "_GetAmounts.EuroLeft");    // EUR + decimals after comma		


            __DoReg(@"[ +-]*(\d{1,3}(?:[.,]\d{3})*[.,]\d{2})(?:[^\d.,]|$)(?:€|\bEURO?)", "_GetAmounts.EuroRight"); // EUR + decimals after comma		


            // Scan for remaining numbers with two decimal places: "12,34"
            //
            __DoReg(@"[ +-]*(\b\d{1,3}(?:[.,]\d{3})*[.,]\d{2}\b)(?!%|\s%|\s\s%|[.,]\d)", "_GetAmounts.RemainingValues"); // Remaining values with 2 decimals
			
			
            // Scan for 4-digit amounts
            //
            __DoReg(@"[ +-]*(\b\d{4}[.,]\d{2}\b)", "_GetAmounts.4digits"); // 4-digit amounts


            return vDecimals.ToArray();
        }

        #endregion



        //---------------------------------------------------------------------
        #region GrabClientNumber / InvoiceNumber

    		public static string GrabClientNumber(string sInputText)
    		{
                // The whole match is stored in Groups[0], the number itself in group 1.
                //
                return RegExWithAtLeastOneDigit(@"\bKUNDEN?(?:[ \-]?NR\.?|[ \-]?NUMMER)?[ ]*(?::\s*|\s+)([A-Z0-9#][A-Z0-9\-\/]+)", sInputText, 1);
            }


		/// <summary>
		/// The stricter "Rechnungsnummer/Rechnungs-Nr" pattern is tried first; the bare "Rechnung"
		/// pattern is used only if it finds nothing.
		/// </summary>
		public static string GrabInvoiceNumber(string sInputText)
		{
    		// The whole match is stored in Groups[0], the number itself in group 1.
            //
            string sInvoiceNumber = RegExWithAtLeastOneDigit(@"\bRECHNUNGS?(?:[ \-]?NR\.?|[ \-]?NUMMER)[ ]*(?::\s*|\s+)([A-Z0-9#][A-Z0-9\-\/]+)", sInputText, 1);
			
			string sInvoiceNumberRegEx = @"\bRECHNUNG[ ]*(?::[ ]*|[ ]+)([A-Z0-9#][A-Z0-9\-\/]+)";
			if(String.IsNullOrEmpty(sInvoiceNumber))
				sInvoiceNumber = RegExWithAtLeastOneDigit(sInvoiceNumberRegEx, sInputText, 1);
            
					
            return sInvoiceNumber;
		}
		
		
		/// <summary>
		/// With nGroupMatch &gt; 0 the captured group is returned instead of the whole match.
		/// Matches without a digit are skipped, so plain words after the keyword are never
		/// returned.
		/// </summary>
		private static string RegExWithAtLeastOneDigit(string sRegEx, string sInputText, int nGroupMatch = -1)
		{
			var aRegEx = new Regex(sRegEx, RegexOptions.IgnoreCase);
			for (Match aMatch = aRegEx.Match(sInputText); aMatch.Success; aMatch = aMatch.NextMatch())
			{				
				string sInvoiceNumber = aMatch.Value;
				
				if(nGroupMatch > 0)
				{
					// Groups.Count includes group 0, so a group index equal to Count passes this
					// test but does not exist; then Groups[n] yields an empty value, which the
					// test below skips.
					if(aMatch.Groups == null || aMatch.Groups.Count < nGroupMatch)
						continue;
					
					sInvoiceNumber = aMatch.Groups[nGroupMatch].Value;
				}
				
				if(String.IsNullOrWhiteSpace(sInvoiceNumber))
					continue;
				
				
				// Must have at least one digit
				//
				foreach(char c in sInvoiceNumber)
				{
					if(Char.IsDigit(c))
						return sInvoiceNumber;
				}
			}
			
			return null;
		}
		
        #endregion
    }
}
