/*
 * Holds the model's payees and keeps a side index from IBAN string to the payees that use it. The
 * index is filled on load and add, emptied on remove, and rekeyed through NotifyChangeIBAN. Payees
 * arrive from payments, forms, imports and verification-of-payee results. The form and import
 * paths let an incoming entry replace an automatically created payee of type Auto. Lookups go
 * either through the IBAN index, which returns the earliest indexed match, or by a name digest.
 */
namespace Galvira.FinModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Galvira.Sepa;
    using Galvira.Sepa.VerificationOfPayee;
    using Galvira.Swift;

    public class Payees : ModelCollection
    {
        /// <summary>
        /// Several payees may share one IBAN, so each key holds a list in insertion order. Empty
        /// IBANs are never keys, and a key is dropped once its list is empty.
        /// </summary>
        private IDictionary<string, LinkedList<Payee>> m_vMapIBAN = new Dictionary<string, LinkedList<Payee>>();


        internal Payees(Model aModel)
            : base(aModel, aModel)
        {
        }




        public Payee PayeeAt(int nIndex)
        {
            return (Payee)this.ObjectAt(nIndex);
        }



        /// <summary>
        /// Returns null when the payment has no primary payee name. A payee already indexed under
        /// the payment's IBAN is returned untouched unless fUpdate is set. With fUpdate set, that
        /// payee is retyped and overwritten from the payment. If no payee exists, a new one is
        /// created.
        /// </summary>
        public Payee AddPayeeFromPaymt(Paymt aPaymt, PayeeTypes nPayeeType, bool fUpdate)
        {
            if (string.IsNullOrEmpty(aPaymt.PrimaryPayeePayerName) == true)
                return null;

            Payee tPayee = this.SearchPayee(new SepaIBAN(aPaymt.IBAN));
            if ((tPayee != null) && !fUpdate)
                return tPayee;

            // Everything up to EndUpdate runs between BeginUpdate and EndUpdate, so an early
            // return added in between would leave the pair unbalanced.
            this.BeginUpdate();

            if (tPayee == null)
            {
                tPayee = new Payee(this.Model, nPayeeType);
                this.InsertObject(tPayee);
            }
            else
            {
                tPayee.PayeeType = nPayeeType;
            }


            // Names from statement entries are passed through Util.ToTitleCaps. Names from other
            // payment types are kept as written.
            bool fFromStatement = (aPaymt.Type == PaymtType.StatementEntry);

            tPayee.Name = fFromStatement ? Util.ToTitleCaps(aPaymt.PrimaryPayeePayerName) : aPaymt.PrimaryPayeePayerName;
            tPayee.CountryCode = aPaymt.PayeePayerCountryCode;
            tPayee.StreetName = aPaymt.PayeePayerStreetName;
            tPayee.TownName = aPaymt.PayeePayerTownName;

            tPayee.BankName = aPaymt.PayeePayerBankName;
            tPayee.BankStreetName = aPaymt.PayeePayerBankAddressStreet;
            tPayee.BankTownName = aPaymt.PayeePayerBankAddressCity;

            // The IBAN wins over a domestic account number, and the BIC over a bank code. The
            // fallback is written only when the preferred value is null, and nothing is cleared
            // when both are null.
            if (aPaymt.IBAN != null)
                tPayee.IBAN = aPaymt.IBAN;
            else if (aPaymt.PayeePayerAcctNo != null)
                tPayee.AcctNo = aPaymt.PayeePayerAcctNo;

            if (aPaymt.BIC != null)
                tPayee.BIC = aPaymt.BIC;
            else if (aPaymt.PayeePayerBankCode != null)
                tPayee.BankCode = aPaymt.PayeePayerBankCode;

            this.EndUpdate();

            return tPayee;
        }


        /// <summary>
        /// Refuses null and any payee that already has a parent. Before adding, the first payee
        /// indexed under the same IBAN is removed if it is of type Auto, so the entered payee takes
        /// its place. Payees of other types that share the IBAN stay.
        /// </summary>
        public bool AddPayeeFromForm(Payee aPayee)
        {
            if ((aPayee == null) || (aPayee.Parent != null))
                return false;

            this.BeginUpdate();

            if (aPayee.IBAN != null)
            {
                SepaIBAN tIBAN = SepaIBAN.TryCapture(aPayee.IBAN);
                Payee tOldPayee = this.SearchPayee(tIBAN);
                if ((tOldPayee != null) && (tOldPayee.PayeeType == PayeeTypes.Auto))
                {
                    this.Remove(tOldPayee);
                }
            }

            this.Add(aPayee);
            this.EndUpdate();

            return true;
        }




        /// <summary>
        /// Keeps payees whose type shares a flag with nPayeeTypes. With the Acct flag and no filter
        /// text, Accts.GetPayeeAccts results come first, added without any type check. When a
        /// filter is given, they are left out. Example: Acct|Payee with a null filter gives the
        /// account payees, then every entry here typed Acct or Payee.
        /// </summary>
        public Payee[] GetPayees(PayeeTypes nPayeeTypes, string sFilter = null)
        {
            List<Payee> vFilteredPayees = new List<Payee>(this.Count);

            if (sFilter != null)
                sFilter = Model.Trim(sFilter.ToLowerInvariant());

            if (((nPayeeTypes & PayeeTypes.Acct) != 0) && string.IsNullOrEmpty(sFilter)) // payee accts at front of list (only if no filter)
                vFilteredPayees.AddRange(this.Model.Accts.GetPayeeAccts());

            _FilterPayees(vFilteredPayees, this, nPayeeTypes, sFilter);

            return vFilteredPayees.ToArray();
        }



        /// <summary>
        /// Static variant for an array already in hand. A null array gives an empty result.
        /// </summary>
        public static Payee[] FilterPayees(Payee[] vPayees, PayeeTypes nPayeeTypes, string sFilter)
        {
            List<Payee> vFilteredPayees = new List<Payee>(vPayees != null ? vPayees.Length : 0);

            if (sFilter != null)
                sFilter = Model.Trim(sFilter.ToLowerInvariant());

            _FilterPayees(vFilteredPayees, vPayees, nPayeeTypes, sFilter);

            return vFilteredPayees.ToArray();
        }




        /// <summary>
        /// Returns the first payee indexed under the normalized IBAN string, which is the one
        /// indexed earliest. A null or unknown IBAN gives null.
        /// </summary>
        public Payee SearchPayee(SepaIBAN tIBAN)
        {
            if (tIBAN.IsNull) return null;

            Payee tPayee = null;
            LinkedList<Payee> vPayees;
            if (m_vMapIBAN.TryGetValue(tIBAN.IBAN, out vPayees) == true)
                tPayee = vPayees.First?.Value;

            return tPayee;
        }



        /// <summary>
        /// Matches by Ai.NameDigest, and an empty digest gives null. A valid sIBAN restricts the
        /// search to that IBAN's bucket, keyed by the string exactly as passed. Otherwise every
        /// payee is scanned. The first digest match wins.
        /// </summary>
        public Payee SearchPayee(string sPayeeName, string sIBAN = null)
        {
            string sNameDigest = Ai.NameDigest(sPayeeName);
            if (string.IsNullOrEmpty(sNameDigest))
                return null;

            IEnumerable aPayees = null;
            if (SepaIBAN.IsValid(sIBAN))
            {
                LinkedList<Payee> vPayees;
                m_vMapIBAN.TryGetValue(sIBAN, out vPayees);
                aPayees = vPayees;
            }
            else
                aPayees = this;
            if (aPayees != null)
            {
                foreach (Payee tPayee in aPayees)
                {
                    if (tPayee.NameDigest == sNameDigest)
                        return tPayee;
                }
            }

            return null;
        }


        /// <summary>
        /// For each result that carries an IBAN, the first payee with that IBAN takes the corrected
        /// creditor name unless DoNotAutoVopPayees is set. If the payee's name then equals the
        /// correction, the status becomes Match with no suggestion. Otherwise the bank's status and
        /// suggested name are stored. Example: with the setting on, a name of "A Smith" and a
        /// correction of "Anna Smith" keep the bank's status with "Anna Smith" as the suggestion.
        /// </summary>
        public void UpdatePayeesFromVopResult(VopResult aVopResult)
        {
            this.BeginUpdate();
            foreach (VopTransactionResult tVopTransactionResult in aVopResult.TransactionResults)
            {
                if (tVopTransactionResult.OriginalCreditorAccountIBAN.IsNull == false)
                {
                    Payee aPayee = this.SearchPayee(tVopTransactionResult.OriginalCreditorAccountIBAN);
                    if (aPayee != null)
                    {
                        if (string.IsNullOrEmpty(tVopTransactionResult.CorrectCreditorName) == false)
                        {
                            if (this.Model.Settings.DoNotAutoVopPayees == false)
                                aPayee.Name = tVopTransactionResult.CorrectCreditorName;
                        }

                        if ((string.IsNullOrEmpty(tVopTransactionResult.CorrectCreditorName) == false) && (aPayee.Name == tVopTransactionResult.CorrectCreditorName))
                            aPayee.SetVopStatus(VopStatusCode.Match, null);
                        else
                            aPayee.SetVopStatus(tVopTransactionResult.StatusCode, tVopTransactionResult.CorrectCreditorName);
                    }
                }
            }
            this.EndUpdate();
        }



        public override string ReferencePrefix { get { return "KD"; } }


        /// <summary>
        /// Each payee is entered into the IBAN index as it is read.
        /// </summary>
        protected override ModelObject OnLoadObject(PersistBinData aBinData)
        {
            Payee aPayee = new Payee(this.Model, aBinData);
            this._AddPayeeToMapIBAN(aPayee.IBAN, aPayee);
            return aPayee;
        }


        protected override void OnObjectAdded(ModelObject aObject)
        {
            Payee aPayee = (Payee)aObject;
            this._AddPayeeToMapIBAN(aPayee.IBAN, aPayee);
        }


        protected override void OnObjectRemoved(ModelObject aObject)
        {
            Payee aPayee = (Payee)aObject;
            this._RemovePayeeFromMapIBAN(aPayee.IBAN, aPayee);
        }



        /// <summary>
        /// A payee matching by name digest and IBAN blocks the import unless it is of type Auto, in
        /// which case it is replaced. Returns whether the imported payee was added.
        /// </summary>
        internal bool InternalImportPayee(Payee aPayee)
        {
            Payee tExistingPayee = this.SearchPayee(aPayee.Name, aPayee.IBAN);
            if (tExistingPayee == null)
            {
                this.Add(aPayee);
                return true;
            }
            else if (tExistingPayee.PayeeType == PayeeTypes.Auto)
            {
                this.BeginUpdate();
                this.Remove(tExistingPayee);
                this.Add(aPayee);
                this.EndUpdate();
                return true;
            }
            return false;
        }




        /// <summary>
        /// Moves the payee from its old IBAN key to its current one. sOldIBAN must be the value
        /// from before the change, or the old bucket keeps a stale entry.
        /// </summary>
        internal void NotifyChangeIBAN(Payee aPayee, string sOldIBAN)
        {
            this._RemovePayeeFromMapIBAN(sOldIBAN, aPayee);
            this._AddPayeeToMapIBAN(aPayee.IBAN, aPayee);
        }



        /// <summary>
        /// PayeeTypes.Null selects nothing. A non-null filter is passed to MatchSearchText as is,
        /// so both callers lower-case and trim it first.
        /// </summary>
        private static void _FilterPayees(List<Payee> vFilteredPayees, IEnumerable vPayees, PayeeTypes nPayeeTypes, string sFilter)
        {
            if (vPayees == null || nPayeeTypes == PayeeTypes.Null)
                return;

            foreach (Payee tPayee in vPayees)
            {
                if ((tPayee.PayeeType & nPayeeTypes) != 0)
                {
                    if (sFilter != null)
                    {
                        if (tPayee.MatchSearchText(sFilter) == true)
                            vFilteredPayees.Add(tPayee);
                    }
                    else
                        vFilteredPayees.Add(tPayee);
                }
            }
        }



        private void _AddPayeeToMapIBAN(string sIBAN, Payee aPayee)
        {
            if (string.IsNullOrEmpty(sIBAN) == false)
            {
                LinkedList<Payee> tPayees;
                if (m_vMapIBAN.TryGetValue(sIBAN, out tPayees) == false)
                {
                    tPayees = new LinkedList<Payee>();
                    m_vMapIBAN.Add(sIBAN, tPayees);
                }
                tPayees.AddLast(aPayee);
            }
        }


        private void _RemovePayeeFromMapIBAN(string sIBAN, Payee aPayee)
        {
            LinkedList<Payee> tPayees;
            if (string.IsNullOrEmpty(sIBAN) == false)
            {
                if (m_vMapIBAN.TryGetValue(sIBAN, out tPayees) == true)
                {
                    tPayees.Remove(aPayee);
                    if (tPayees.Count == 0)
                        m_vMapIBAN.Remove(sIBAN);
                }
            }
        }
    }
}
