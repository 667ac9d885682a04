/*
 * Holds the model's mandates and finds them by mandate id, compared without case and including
 * revoked ones. New payers come from payments or imports, and each reuses or creates its linked
 * payee in Model.Payees.
 */
namespace Galvira.FinModel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    public class Payers : ModelCollection
    {

        internal Payers(Model aModel)
            : base(aModel, aModel)
        {
        }



        /// <summary>
        /// A null or empty code matches every payer. Otherwise it must equal LocalInstrumentCode
        /// exactly, where an unset code counts as CORE. Revoked mandates are left out unless
        /// fIncludeRevoked is set.
        /// </summary>
        public Payer[] GetPayers(string sLclInstrmCd, bool fIncludeRevoked = false)
        {
            List<Payer> vPayers = new List<Payer>(this.Count);
            foreach (Payer tPayer in this)
            {
                if (string.IsNullOrEmpty(sLclInstrmCd) || sLclInstrmCd == tPayer.LocalInstrumentCode)
                {
                    if (!tPayer.IsRevokedMandate || fIncludeRevoked)
                        vPayers.Add(tPayer);
                }
            }
            return vPayers.ToArray();
        }



        /// <summary>
        /// The filter is lower-cased and trimmed before matching. A null filter keeps every payer.
        /// </summary>
        public static Payer[] FilterPayers(Payer[] vPayers, string sFilter)
        {
            List<Payer> vFilteredPayers = new List<Payer>(vPayers != null ? vPayers.Length : 0);

            if (sFilter != null)
                sFilter = Model.Trim(sFilter.ToLowerInvariant());

            if (vPayers != null)
            {
                foreach (Payer aPayer in vPayers)
                {
                    if (aPayer.MatchSearchText(sFilter))
                        vFilteredPayers.Add(aPayer);
                }
            }

            return vFilteredPayers.ToArray();
        }


        /// <summary>
        /// Revoked mandates are included, so a revoked mandate still claims its id. The comparison
        /// ignores case under the invariant culture.
        /// </summary>
        public Payer SearchPayer(string sMandateId)
        {
            if (string.IsNullOrEmpty(sMandateId))
                return null;
            foreach (Payer tPayer in this.GetPayers(null, true))
            {
                if (string.Compare(tPayer.MandateId, sMandateId, true, CultureInfo.InvariantCulture) == 0)
                    return tPayer;
            }

            return null;
        }




        /// <summary>
        /// Needs a name, a mandate id and an IBAN. An existing mandate with the same id is returned
        /// as is. Otherwise the payee is found by IBAN, or created as type Payee without updating
        /// an existing one. The setters then replace the constructor's generated id and today's
        /// date with the payment's values.
        /// </summary>
        public Payer AddPayerFromPaymt(Paymt aPaymt)
        {
            string sName = aPaymt.PayeePayerName;
            string sMandateId = aPaymt.MandateId;
            string sIBAN = aPaymt.IBAN;
            if (string.IsNullOrEmpty(sName) || string.IsNullOrEmpty(sMandateId) || string.IsNullOrEmpty(sIBAN))
                return null;

            Payer aPayer = this.SearchPayer(sMandateId);
            if (aPayer != null)
                return aPayer;

            Payee aPayee = this.Model.Payees.AddPayeeFromPaymt(aPaymt, PayeeTypes.Payee, fUpdate: false);
            if (aPayee == null)
                return null;

            aPayer = new Payer(this.Model, aPayee);
            aPayer.MandateId = aPaymt.MandateId;
            aPayer.MandateDateOfSignature = aPaymt.MandateDateOfSignature;
            aPayer.LocalInstrumentCode = aPaymt.LocalInstrumentCode;
            this.Add(aPayer);

            return aPayer;
        }


        /// <summary>
        /// Skips payers without a mandate id or whose id already exists. A party whose Payees is
        /// null is matched by name and IBAN against Model.Payees. On a match, the payer is
        /// re-pointed to that payee's OID; otherwise the party is added. Returns whether the payer
        /// was added.
        /// </summary>
        internal bool InternalImportPayer(Payer aPayer)
        {
            string sMandateId = aPayer.MandateId;
            if (string.IsNullOrEmpty(sMandateId))
                return false;

            if (this.SearchPayer(sMandateId) == null)
            {
                Payee aPayee = aPayer.Party;
                if ((aPayee != null) && (aPayee.Payees == null))
                {
                    Payees aPayees = this.Model.Payees;
                    Payee aExistingPayee = aPayees.SearchPayee(aPayee.Name, aPayee.IBAN);
                    if (aExistingPayee != null)
                        aPayer.PartyOID = aExistingPayee.OID;
                    else
                        aPayees.Add(aPayee);
                }

                this.Add(aPayer);
                return true;
            }
            return false;
        }




        protected override ModelObject OnLoadObject(PersistBinData aBinData)
        {
            return new Payer(this.Model, aBinData);
        }




        public override string ReferencePrefix { get { return "MD"; } }
    }
}
