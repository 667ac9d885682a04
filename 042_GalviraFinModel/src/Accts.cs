/*
 * Keeps the model's accounts as an ordered collection and answers queries over them: filtered
 * lists, lookups by name, IBAN, domestic number or SWIFT data, default choices for payments and
 * orders, unread counts and currency totals. Most queries are linear scans in collection order
 * that return the first match. The collection's change hooks keep each account's Position equal to
 * its index, start cross-entry detection and produce notifications. Removing an account also
 * deletes its per-account file, and loading skips accounts whose type is None.
 */
using System;
using System.Collections.Generic;
using Galvira.AppBase;

namespace Galvira.FinModel
{
    public sealed partial class Accts : ModelCollection
    {
        internal Accts(Model aModel) : base(aModel, aModel)
        {
        }

        public Acct AcctAt(int nIndex)
        {
            return (Acct)this.ObjectAt(nIndex);
        }

        /// <summary>
        /// An account passes when it has none of nExcludeFlags, shares at least one bit with
        /// nAcctTypes, and is online with fOnline set or offline with fOffline set. By default
        /// hidden accounts are left out. For example, GetAccts(AcctTypes.Stmt, false) keeps only
        /// offline statement accounts.
        /// </summary>
        public Acct[] GetAccts(AcctTypes nAcctTypes = AcctTypes.All, bool fOnline = true, bool fOffline = true, AcctFlags nExcludeFlags = AcctFlags.Hide)
        {
            List<Acct> vAccts = new List<Acct>(this.Count);
            foreach (Acct aAcct in this)
            {
                if ((aAcct.Flags & nExcludeFlags) == 0
                    && ((aAcct.AcctType & nAcctTypes) != 0))
                {
                    if ((fOnline && aAcct.IsOnlineAccount)
                        || (fOffline && aAcct.IsOfflineAccount))
                        vAccts.Add(aAcct);
                }
            }
            return vAccts.ToArray();
        }

        /// <summary>
        /// Returns null for a null contact, otherwise a possibly empty array. An account matches
        /// when the contact is either its Contact or its OrderContact.
        /// </summary>
        public Acct[] SelectAcctsByContact(OnlineContact aContact)
        {
            if (aContact == null)
                return null;
            List<Acct> vAccts = new List<Acct>(this.Count);
            foreach (Acct aAcct in this)
            {
                if ((aAcct.Contact == aContact) || (aAcct.OrderContact == aContact))
                    vAccts.Add(aAcct);
            }
            return vAccts.ToArray();
        }

        /// <summary>
        /// Builds the full filtered array just to test its length, so it uses the same filter rules
        /// as GetAccts.
        /// </summary>
        public bool HaveAccts(AcctTypes nAcctTypes = AcctTypes.All, bool fOnline = true, bool fOffline = true, AcctFlags nExcludeFlags = AcctFlags.Hide)
        {
            return this.GetAccts(nAcctTypes, fOnline, fOffline, nExcludeFlags).Length > 0;
        }

        public Acct[] GetAllAccts()
        {
            return this.ToTypedArray<Acct>();
        }

        public Acct GetAcct(int nOID)
        {
            return (Acct)this.FindObject(nOID);
        }

        /// <summary>
        /// Null or empty names give null. Otherwise the comparison ignores case, and the first
        /// account in collection order wins.
        /// </summary>
        public Acct FindAcctByName(string sAcctName)
        {
            if ((sAcctName == null) || (sAcctName == ""))
                return null;
            foreach (Acct aAcct in this)
            {
                if (String.Compare(sAcctName, aAcct.AcctName, true) == 0)
                    return aAcct;
            }
            return null;
        }

        /// <summary>
        /// IBANs are compared with plain string equality, so spacing or case differences prevent a
        /// match. A null currency or sub-account ID on either side acts as a wildcard. Passing 0
        /// for nAcctTypes accepts any type.
        /// </summary>
        public Acct FindAcct(string sAcctIBAN, string sCurrencyCode = null, string sHbciSubAcctID = null, AcctTypes nAcctTypes = AcctTypes.Iban)
        {
            foreach (Acct aAcct in this)
            {
                if ((nAcctTypes == 0) || ((aAcct.AcctType & nAcctTypes) != 0))
                {
                    if (aAcct.IBAN == sAcctIBAN)
                    {
                        if ((sCurrencyCode == null) || (aAcct.CurrencyCode == null) || (aAcct.CurrencyCode == sCurrencyCode))
                        {
                            if ((sHbciSubAcctID != null) && (aAcct.HbciAcctSubID != null) && (sHbciSubAcctID != aAcct.HbciAcctSubID))
                                continue;
                            return aAcct;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each criterion is lenient: a null or empty value on either side matches anything. Bank
        /// codes are compared after stripping leading zeros, so "00123" matches "123". A
        /// 16-character account number is also tried as a masked card number.
        /// </summary>
        public Acct FindAcct(string sCountryCode, string sAcctNo, string sBankCode, string sCurrencyCode, string sHbciSubAcctID, AcctTypes nAcctTypes)
        {
            foreach (Acct aAcct in this)
            {
                if ((sCountryCode == null) || (aAcct.CountryCode == null) || (aAcct.CountryCode == sCountryCode))
                {
                    // Trimming again on each pass is harmless because trimming an already trimmed
                    // code changes nothing.
                    sBankCode = sBankCode?.TrimStart(new char[] { '0' });
                    string sBankCode1 = aAcct.BankCode?.TrimStart(new char[] { '0' });
                    if (String.IsNullOrEmpty(sBankCode) || String.IsNullOrEmpty(sBankCode1) || (sBankCode1 == sBankCode))
                    {
                        if ((sAcctNo == null) || (Model.SameAcctNo(aAcct.AcctNo, sAcctNo)) || ((sAcctNo.Length == 16) && (Model.IsMaskedCreditCardNo(aAcct.AcctNo, sAcctNo, '0'))))
                        {
                            if ((sCurrencyCode == null) || (aAcct.CurrencyCode == null) || (aAcct.CurrencyCode == sCurrencyCode))
                            {
                                if ((sHbciSubAcctID != null) && (aAcct.HbciAcctSubID != null) && (aAcct.HbciAcctSubID != sHbciSubAcctID))
                                    continue;
                                // A type of 0 accepts every account type. Otherwise at least one
                                // type bit must be shared.
                                if ((nAcctTypes != 0) && ((aAcct.AcctType & nAcctTypes) == 0))
                                    continue;
                                return aAcct;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Splits a German IBAN into bank code and account number and searches for a euro account
        /// in "DE". If either part cannot be extracted, the result is null.
        /// </summary>
        public Acct FindGermanAcct(string sIBAN, AcctTypes nAcctTypes)
        {
            string sBankCode = Galvira.Sepa.SepaIBAN.GetGermanBankCode(sIBAN);
            string sAcctNo = Galvira.Sepa.SepaIBAN.GetGermanAcctNo(sIBAN);
            Acct vAcct = null;
            if ((sBankCode != null) && (sAcctNo != null))
                vAcct = this.FindAcct("DE", sAcctNo, sBankCode, "EUR", null, nAcctTypes);
            return vAcct;
        }

        /// <summary>
        /// At least an IBAN or an account number must be given. Empty fields on either side act as
        /// wildcards. The check below still requires a positive identity match, either equal
        /// non-empty IBANs or matching account numbers, before BIC, bank code and currency are
        /// compared leniently.
        /// </summary>
        public Acct FindSwiftAcct(Galvira.Swift.SwiftAcct aSwiftAcct, AcctTypes nAcctTypes)
        {
            if (String.IsNullOrEmpty(aSwiftAcct.IBAN) && String.IsNullOrEmpty(aSwiftAcct.AccountNumber))
                return null;
            foreach (Acct aAcct in this)
            {
                if ((nAcctTypes == 0) || ((aAcct.AcctType & nAcctTypes) != 0))
                {
                    if (String.IsNullOrEmpty(aSwiftAcct.IBAN) || String.IsNullOrEmpty(aAcct.IBAN) || (aSwiftAcct.IBAN == aAcct.IBAN))
                    {
                        if (String.IsNullOrEmpty(aSwiftAcct.AccountNumber) || String.IsNullOrEmpty(aAcct.AcctNo) || Model.SameAcctNo(aSwiftAcct.AccountNumber, aAcct.AcctNo))
                        {
                            // Without this check, an account with a blank IBAN and a blank number
                            // would pass both wildcard tests above.
                            if ((!String.IsNullOrEmpty(aSwiftAcct.IBAN) && (aSwiftAcct.IBAN == aAcct.IBAN)) || Model.SameAcctNo(aSwiftAcct.AccountNumber, aAcct.AcctNo))
                            {
                                if (String.IsNullOrEmpty(aSwiftAcct.BIC) || String.IsNullOrEmpty(aAcct.BIC) || Model.SameBIC(aSwiftAcct.BIC, aAcct.BIC))
                                {
                                    if (String.IsNullOrEmpty(aSwiftAcct.BankCode) || String.IsNullOrEmpty(aAcct.BankCode) || (aSwiftAcct.BankCode == aAcct.BankCode))
                                    {
                                        if (String.IsNullOrEmpty(aSwiftAcct.Currency) || String.IsNullOrEmpty(aAcct.CurrencyCode) || (aSwiftAcct.Currency == aAcct.CurrencyCode))
                                            return aAcct;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Needs the same type, the same contact instance and exactly sCurrencyCode. It can return
        /// aAcct itself when aAcct is in this collection and already uses that currency.
        /// </summary>
        public Acct FindCorrespondingCurrencyAcct(Acct aAcct, string sCurrencyCode)
        {
            foreach (Acct aCandAcct in this)
            {
                if ((aCandAcct.AcctType == aAcct.AcctType) && ((aCandAcct.Contact == aAcct.Contact) && (aCandAcct.CurrencyCode == sCurrencyCode)))
                    return aCandAcct;
            }
            return null;
        }

        /// <summary>
        /// Payment types use visible accounts of any connection. Statement entries use only offline
        /// statement accounts. Any other PaymtType yields null.
        /// </summary>
        public Acct[] GetPaymtAccts(PaymtType nType)
        {
            Acct[] vAccts = null;
            switch (nType)
            {
                case PaymtType.Expense:
                case PaymtType.Income:
                    vAccts = this.GetAccts(AcctTypes.Paymts);
                    break;
                case PaymtType.StandingExpense:
                case PaymtType.StandingIncome:
                    vAccts = this.GetAccts(AcctTypes.Paymts);
                    break;
                case PaymtType.StatementEntry:
                    vAccts = this.GetAccts(AcctTypes.Stmt, false);
                    break;
            }
            return vAccts;
        }

        public Payee[] GetPayeeAccts()
        {
            Acct[] vAccts = this.GetAccts(AcctTypes.Bank);
            List<Payee> vPayees = new List<Payee>(vAccts.Length);
            foreach (Acct aAcct in vAccts)
            {
                if (!aAcct.IsSurrogateAccount)
                {
                    Payee aPayee = Payee.CreatePayee(aAcct);
                    if (aPayee != null)
                        vPayees.Add(aPayee);
                }
            }
            return vPayees.ToArray();
        }

        /// <summary>
        /// Keeps aCurrentAcct when it is still eligible. Otherwise the first eligible account is
        /// used, or null when none is eligible. For example, when the current account is hidden and
        /// two accounts qualify, the first of those two is returned.
        /// </summary>
        public Acct ChooseDefaultPaymtAcct(PaymtType nType, Acct aCurrentAcct)
        {
            Acct[] vAccts = this.GetPaymtAccts(nType);
            if (Array.IndexOf(vAccts, aCurrentAcct) < 0)
            {
                if (vAccts.Length == 0)
                    return null;
                else
                    return vAccts[0];
            }
            return aCurrentAcct;
        }

        public Acct ChooseDefaultStmtEntryAcct(AcctTypes nAcctType, Acct aCurrentAcct)
        {
            Acct[] vAccts = GetAccts(nAcctType, false);
            if (Array.IndexOf(vAccts, aCurrentAcct) < 0)
            {
                if (vAccts.Length == 0)
                    return null;
                else
                    return vAccts[0];
            }
            return aCurrentAcct;
        }

        /// <summary>
        /// Starts from visible bank accounts, online or offline, and keeps those that
        /// Acct.OpensOrder accepts for the order type.
        /// </summary>
        public Acct[] GetOrderAccts(OutboxOrderType nOrderType)
        {
            List<Acct> vAccts = new List<Acct>(this.Count);
            foreach (Acct aAcct in this.GetAccts(AcctTypes.Bank))
            {
                if (aAcct.OpensOrder(nOrderType))
                    vAccts.Add(aAcct);
            }
            return vAccts.ToArray();
        }

        public Acct ChooseDefaultOrderAcct(OutboxOrderType nOrderType, Acct aCurrentAcct)
        {
            Acct[] vAccts = GetOrderAccts(nOrderType);
            if (Array.IndexOf(vAccts, aCurrentAcct) < 0)
            {
                if (vAccts.Length == 0)
                    return null;
                else
                    return vAccts[0];
            }
            return aCurrentAcct;
        }

        /// <summary>
        /// Accounts without a contact are skipped. The contact must report the Request bit for that
        /// account.
        /// </summary>
        public Acct[] GetFileRequestAccts()
        {
            List<Acct> vAccts = new List<Acct>();
            foreach (Acct aAcct in this.GetAccts())
            {
                OnlineContact aContact = aAcct.Contact;
                if ((aContact != null) && ((aContact.SupportsFiles(aAcct) & OnlineContactAcctFileSupport.Request) != 0))
                    vAccts.Add(aAcct);
            }
            return vAccts.ToArray();
        }

        /// <summary>
        /// Only visible online bank accounts are asked. The first supporting account ends the scan.
        /// </summary>
        public bool SupportsOrder(OutboxOrderType nOrderType)
        {
            foreach (Acct aAcct in this.GetAccts(AcctTypes.Bank, true, false))
            {
                if (aAcct.SupportsOrder(nOrderType))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds statement and file unread counts per account. A null statement or file list
        /// contributes nothing.
        /// </summary>
        public override int UnreadCount
        {
            get
            {
                int nCount = 0;
                foreach (Acct aAcct in this)
                {
                    AcctStmt aStmt = aAcct.Stmt;
                    if (aStmt != null)
                        nCount += aStmt.UnreadCount;
                    AcctFiles aFiles = aAcct.Files;
                    if (aFiles != null)
                        nCount += aFiles.UnreadCount;
                }
                return nCount;
            }
        }

        public override void CheckAll()
        {
            foreach (Acct aAcct in this)
            {
                AcctStmt aStmt = aAcct.Stmt;
                if (aStmt != null)
                    aStmt.CheckAll();
                AcctFiles aFiles = aAcct.Files;
                if (aFiles != null)
                    aFiles.CheckAll();
            }
        }

        /// <summary>
        /// Returns true as soon as any account's statement or file list can be checked.
        /// </summary>
        public override bool EnableCheckAll
        {
            get
            {
                foreach (Acct aAcct in this)
                {
                    AcctStmt aStmt = aAcct.Stmt;
                    if ((aStmt != null) && aStmt.EnableCheckAll)
                        return true;
                    AcctFiles aFiles = aAcct.Files;
                    if ((aFiles != null) && aFiles.EnableCheckAll)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Counts statement entries only. Files are not included.
        /// </summary>
        public int TotalEntryCount
        {
            get
            {
                int nCount = 0;
                foreach (Acct aAcct in this)
                {
                    if (aAcct.Stmt != null)
                        nCount += aAcct.Stmt.Count;
                }
                return nCount;
            }
        }

        /// <summary>
        /// An account is skipped if it, or its group, is excluded from totals. Each balance is
        /// converted to sCurrencyCode before being added. For example, 100 plus 50 gives 150, or
        /// 100 when the second account's group is excluded.
        /// </summary>
        public decimal TotalBalance(string sCurrencyCode)
        {
            decimal nBalance = 0;
            foreach (Acct aAcct in this)
            {
                if (!aAcct.ExcludeFromTotals)
                {
                    AcctGroup aGroup = aAcct.Group;
                    if ((aGroup == null) || !aGroup.ExcludeFromTotals)
                    {
                        decimal nAcctBalance = aAcct.BookBalanceValueInCurrency(sCurrencyCode);
                        nBalance += nAcctBalance;
                    }
                }
            }
            return nBalance;
        }

        public decimal TotalAvailableBalance(string sCurrencyCode)
        {
            decimal nBalance = 0;
            foreach (Acct aAcct in this)
            {
                if (!aAcct.ExcludeFromTotals)
                {
                    AcctGroup aGroup = aAcct.Group;
                    if ((aGroup == null) || !aGroup.ExcludeFromTotals)
                    {
                        decimal nAcctBalance = aAcct.AvailableBalanceInCurrency(sCurrencyCode);
                        nBalance += nAcctBalance;
                    }
                }
            }
            return nBalance;
        }

        /// <summary>
        /// Skips the move when the account already sits at that position, so no change event is
        /// raised.
        /// </summary>
        public void MoveAcct(Acct aAcct, int nNewPosition)
        {
            if (aAcct.Position != nNewPosition)
                this.MoveObject(aAcct, nNewPosition);
        }

        public void SortByAcctName()
        {
            _SortBy(new AcctNameComparer());
        }

        public void SortByAcctNo()
        {
            _SortBy(new AcctNumberComparer());
        }

        /// <summary>
        /// Clears group references that no longer resolve, with 0 meaning no group. Updates are
        /// batched between BeginUpdate and EndUpdate.
        /// </summary>
        public void Repair()
        {
            AcctGroups aGroups = this.Model.Groups;
            if (aGroups != null)
            {
                this.BeginUpdate();
                foreach (Acct aAcct in this)
                {
                    int nAcctGroupOID = aAcct.GroupOID;
                    if ((nAcctGroupOID != 0) && (aGroups.FindGroup(nAcctGroupOID) == null))
                        aAcct.GroupOID = 0;
                }
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Returns null instead of an account whose type is None.
        /// </summary>
        protected override ModelObject OnLoadObject(PersistBinData aBinData)
        {
            Acct aAcct = new Acct(this.Model, aBinData);
            if (aAcct.AcctType == AcctTypes.None)
                return null;
            return aAcct;
        }

        /// <summary>
        /// Deletes the account's own file, for example "Acct17" for OID 17. Failures are logged and
        /// not rethrown, so the removal itself completes.
        /// </summary>
        protected override void OnObjectRemoved(ModelObject aObject)
        {
            try
            {
                Acct aAcct = (Acct)aObject;
                this.Model.DeleteFile("Acct" + aAcct.OID.ToString());
            }
            catch (Exception aException)
            {
                App.Singleton.Logging.Exception(aException, "OnObjectRemoved");
            }
        }

        /// <summary>
        /// Positions are renumbered before cross-entry detection runs. Detection runs only when
        /// accounts were added or removed and the setting allows it, and it is told whether a
        /// removal happened.
        /// </summary>
        protected override void OnCollectionChanged(ModelCollectionChangedEventArgs aArgs)
        {
            base.OnCollectionChanged(aArgs);
            this._UpdatePositions();
            if (!this.Model.Settings.DoNotAutoDetectCrossEntries && ((aArgs.Change & (ModelCollectionChange.ObjectsAdded | ModelCollectionChange.ObjectsRemoved)) != 0))
                Ai.MarkAllCrossEntries(this.Model, aArgs.Change.HasFlag(ModelCollectionChange.ObjectsRemoved));
            PurgeNotification.ProduceNotification(this.Model);
        }

        protected override void OnChanged(ModelCollectionChangedEventArgs aArgs)
        {
            base.OnChanged(aArgs);
            this.Model.ProduceNotifications();
            // Unlike the flag test in OnCollectionChanged, this is an exact comparison: a change
            // that combines additions and removals does not produce these three notifications.
            if ((aArgs.Change == ModelCollectionChange.ObjectsAdded) || (aArgs.Change == ModelCollectionChange.ObjectsRemoved))
            {
                AcctPaymtsNotification.ProduceNotifications(this.Model);
                AcctStosNotification.ProduceNotifications(this.Model);
                AcctPayCheckNotification.ProduceNotifications(this.Model);
            }
            ModelCallbacks.AcctsChanged(this.Model);
        }

        /// <summary>
        /// Keeps Position equal to the index. For example, after removing the middle of three
        /// accounts, the last one goes from 2 to 1.
        /// </summary>
        private void _UpdatePositions()
        {
            int nCount = this.Count;
            for (int nCandIdx = 0; nCandIdx < nCount; nCandIdx++)
            {
                Acct aAcct = this.AcctAt(nCandIdx);
                aAcct.SetPosition(nCandIdx);
            }
        }

        private void _SortBy(IComparer<ModelObject> aComparer)
        {
            // vObjects refers to the same array as vAccts through array covariance, so sorting it
            // also orders vAccts.
            Acct[] vAccts = this.GetAllAccts();
            ModelObject[] vObjects = vAccts;
            Array.Sort<ModelObject>(vObjects, aComparer);

            // Each account's sorted index is written to its Position, batched between BeginUpdate
            // and EndUpdate.
            BeginUpdate();
            for (int nIndex = 0; nIndex < vAccts.Length; nIndex++)
                vAccts[nIndex].Position = nIndex;
            EndUpdate();
        }
    }
}
