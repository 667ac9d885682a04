/*
 * Represents a direct-debit mandate: a mandate id, signature and optional revocation dates, a
 * local instrument code, and a link to the payee whose account is used. The link is stored as the
 * payee's OID plus a separate copy of the name, and is resolved lazily through Model.Payees. As a
 * result, IBAN, BIC and address follow the current payee while the name stays the mandate's own.
 * The binary constructor and WriteBin persist the state and must handle the same fields in the
 * same order. Validity and revocation drive the icon overlay, the tooltip text and the ghost
 * state.
 */
namespace Galvira.FinModel
{
    using Galvira.Sepa;
    using Galvira.Swift;

    public class Payer : ModelObject, ICategorizableObject, IPaymtTemplate
    {
        /// <summary>
        /// Cache for the resolved party. It is cleared whenever PartyOID changes.
        /// </summary>
        private Payee m_aParty;
        private int m_nPartyOID;
        private string m_sPartyName;

        private string m_sMandateId;
        private SwiftDate m_tMandateDateOfSignature;
        private SwiftDate m_tMandateDateOfRevocation;
        private string m_sLclInstrmCd;

        private string m_sNotes;
        private string m_sUserCategory;


        /// <summary>
        /// A new mandate takes the next reference of Model.Payers as its id and today as its
        /// signature date, so Model.Payers must exist before any Payer is built.
        /// </summary>
        public Payer(Model aModel)
            : base(aModel)
        {
            m_sMandateId = aModel.Payers.BuildNextReference().Reference;
            m_tMandateDateOfSignature = SwiftDate.Now;
        }


        /// <summary>
        /// Caches the given payee as party, so Party needs no lookup.
        /// </summary>
        public Payer(Model aModel, Payee aPayee)
            : this(aModel)
        {
            m_aParty = aPayee;
            m_nPartyOID = aPayee.OID;
            m_sPartyName = aPayee.Name;
        }



        /// <summary>
        /// For a payee or payer source, only the party OID and name are copied, and the party is
        /// resolved later through Party. For any other template, only the name is known. The
        /// default id and signature date are replaced only by non-empty values, and the category is
        /// copied only from a _LegacyMandate payee.
        /// </summary>
        public Payer(Model aModel, IPaymtTemplate aPaymt)
            : this(aModel)
        {
            Payee aPayee = aPaymt as Payee;
            Payer aPayer = aPaymt as Payer;

            if (aPayee != null)
            {
                m_nPartyOID = aPayee.OID;
                m_sPartyName = aPayee.Name;
            }
            else if (aPayer != null)
            {
                m_nPartyOID = aPayer.PartyOID;
                m_sPartyName = aPayer.Name;
            }
            else
                m_sPartyName = aPaymt.Name;

            if (!aPaymt.MandateDateOfSignature.IsNull)
                m_tMandateDateOfSignature = aPaymt.MandateDateOfSignature;

            if (!string.IsNullOrEmpty(aPaymt.MandateId))
                m_sMandateId = aPaymt.MandateId;

            // An empty or missing code leaves the field null, which LocalInstrumentCode reports as
            // CORE.
            string sLclInstrmCd = aPayee?.LocalInstrumentCode ?? aPayer?.LocalInstrumentCode;
            if (!string.IsNullOrEmpty(sLclInstrmCd))
                m_sLclInstrmCd = sLclInstrmCd;

            if (aPayee?.PayeeType == PayeeTypes._LegacyMandate)
                m_sUserCategory = aPayee.UserCategory;
        }



        /// <summary>
        /// Reads the fields after the base data in exactly the order WriteBin writes them. Changing
        /// one side without the other breaks every stored payer. The category is normalized on
        /// read.
        /// </summary>
        internal Payer(Model aModel, PersistBinData aBinData)
            : base(aModel, aBinData)
        {
            m_nPartyOID = aBinData.ReadInt32();
            m_sPartyName = aBinData.ReadString();

            m_sMandateId = aBinData.ReadString();
            m_tMandateDateOfSignature = aBinData.ReadSwiftDate();
            m_tMandateDateOfRevocation = aBinData.ReadSwiftDate();
            m_sLclInstrmCd = aBinData.ReadString();

            m_sNotes = aBinData.ReadString();
            m_sUserCategory = Category.NormalizeFullName(aBinData.ReadString());
        }


        internal override void WriteBin(PersistBinData aBinData)
        {
            base.WriteBin(aBinData);

            aBinData.WriteInt32(m_nPartyOID);
            aBinData.WriteString(m_sPartyName);

            aBinData.WriteString(m_sMandateId);
            aBinData.WriteSwiftDate(m_tMandateDateOfSignature);
            aBinData.WriteSwiftDate(m_tMandateDateOfRevocation);
            aBinData.WriteString(m_sLclInstrmCd);

            aBinData.WriteString(m_sNotes);
            aBinData.WriteString(m_sUserCategory);

        }



        public Payers Payers { get { return (Payers)Parent; } }



        /// <summary>
        /// Changing the OID drops the cached party, so the next Party access looks up the new one.
        /// </summary>
        public int PartyOID
        {
            get { return m_nPartyOID; }
            set
            {
                if (value != m_nPartyOID)
                {
                    m_nPartyOID = value;
                    m_aParty = null;
                    base.SetDirty(false);
                }
            }
        }




        /// <summary>
        /// Resolved on first use from Model.Payees by OID. A failed lookup is not cached, so it is
        /// retried on every access.
        /// </summary>
        public Payee Party
        {
            get
            {
                if (m_aParty == null)
                {
                    m_aParty = (Payee)this.Model.Payees.FindObject(m_nPartyOID);
                }
                return m_aParty;
            }
        }




        /// <summary>
        /// Trimmed with Model.Trim on assignment, and marked dirty only on a real change. It is
        /// independent of the party's own name.
        /// </summary>
        public string Name
        {
            get { return m_sPartyName; }
            set
            {
                string sNewValue = Model.Trim(value);
                if (sNewValue != m_sPartyName)
                {
                    m_sPartyName = sNewValue;
                    base.SetDirty(true);
                }
            }
        }



        /// <summary>
        /// Example: "Acme" with notes "Rent" gives "Acme (Rent)". Without notes, the IBAN is put in
        /// the parentheses.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string sText = this.Name;

                string sSupplement = this.ListSecondaryText;
                if (string.IsNullOrEmpty(sSupplement) == false)
                    sText += " (" + sSupplement + ")";

                return sText;
            }
        }



        public string IBAN { get { return this.Party?.IBAN; } }

        public string BIC { get { return this.Party?.BIC; } }


        /// <summary>
        /// The BIC's country is preferred. The IBAN's is used when the BIC gives none.
        /// </summary>
        public string CountryCode
        {
            get
            {
                SepaBIC tBIC = SepaBIC.TryCapture(this.BIC);
                SepaIBAN tIBAN = SepaIBAN.TryCapture(this.IBAN);
                return tBIC.CountryCode ?? tIBAN.CountryCode;
            }
        }



        /// <summary>
        /// Found through the model's bank info service by IBAN. Gives null when the party has no
        /// usable IBAN.
        /// </summary>
        public string BankName
        {
            get
            {
                SepaIBAN tIBAN = SepaIBAN.TryCapture(this.IBAN);
                if (!tIBAN.IsNull)
                    return this.Model.BankInfoService.FindBankName(tIBAN);
                return null;
            }
        }




        public string MandateId
        {
            get { return m_sMandateId; }
            set
            {
                string sNewValue = Model.Trim(value);
                if (sNewValue != m_sMandateId)
                {
                    m_sMandateId = sNewValue;
                    base.SetDirty(false);
                }
            }
        }




        public SwiftDate MandateDateOfSignature
        {
            get { return m_tMandateDateOfSignature; }
            set
            {
                SwiftDate tNewValue = value;
                if (tNewValue != m_tMandateDateOfSignature)
                {
                    m_tMandateDateOfSignature = tNewValue;
                    base.SetDirty(false);
                }
            }
        }




        public SwiftDate MandateDateOfRevocation
        {
            get { return m_tMandateDateOfRevocation; }
            set
            {
                SwiftDate tNewValue = value;
                if (tNewValue != m_tMandateDateOfRevocation)
                {
                    m_tMandateDateOfRevocation = tNewValue;
                    base.SetDirty(false);
                }
            }
        }



        /// <summary>
        /// An unset code reads as "CORE". The setter compares against the raw field, so assigning
        /// "CORE" to an unset payer stores it and marks it dirty even though the getter's result
        /// does not change.
        /// </summary>
        public string LocalInstrumentCode
        {
            get { return m_sLclInstrmCd ?? "CORE"; }
            set
            {
                if (value != m_sLclInstrmCd)
                {
                    m_sLclInstrmCd = value;
                    base.SetDirty(false);
                }
            }
        }



        /// <summary>
        /// Valid only with a name, a valid party IBAN, a BIC that is empty or valid, a mandate id
        /// and a signature date.
        /// </summary>
        public bool IsValidMandate
        {
            get
            {
                if (string.IsNullOrEmpty(this.Name))
                    return false;

                if (!SepaIBAN.IsValid(this.IBAN))
                    return false;

                if (!string.IsNullOrEmpty(this.BIC) && !SepaBIC.IsValid(this.BIC))
                    return false;

                if (string.IsNullOrEmpty(m_sMandateId))
                    return false;

                if (m_tMandateDateOfSignature.IsNull)
                    return false;

                return true;
            }
        }




        /// <summary>
        /// A revocation dated today or earlier counts as revoked. A future one does not count yet.
        /// </summary>
        public bool IsRevokedMandate
        {
            get
            {
                if (!m_tMandateDateOfRevocation.IsNull && (m_tMandateDateOfRevocation <= SwiftDate.Now))
                    return true;
                return false;
            }
        }


        public string Notes
        {
            get { return m_sNotes; }
            set
            {
                string sNewValue = Model.Trim(value);
                if (sNewValue != m_sNotes)
                {
                    m_sNotes = sNewValue;
                    base.SetDirty(false);
                }
            }
        }



        /// <summary>
        /// The value is normalized and, when the model has categories, replaced by the resolved
        /// category's full name. A name that does not resolve becomes null, so assigning it clears
        /// the category.
        /// </summary>
        public string UserCategory
        {
            get { return m_sUserCategory; }
            set
            {
                string sNewValue = Category.NormalizeFullName(value);
                if (sNewValue != null)
                {
                    if (this.Model.Categories != null)
                        sNewValue = this.Model.Categories.ResolveCategory(sNewValue)?.FullName;
                }
                if (sNewValue != m_sUserCategory)
                {
                    m_sUserCategory = sNewValue;
                    base.SetDirty(false);
                }
            }
        }




        public void SelectCategory(Category aCat)
        {
            this.UserCategory = aCat?.FullName;
        }


        public string StreetName { get { return this.Party?.StreetName; } }

        public string TownName { get { return this.Party?.TownName; } }



        public override string IconName
        {
            get
            {
                if (this.LocalInstrumentCode != "B2B")
                    return "Payer";
                return "PayerB2B";
            }
            set { base.IconName = value; }
        }


        /// <summary>
        /// A missing party is checked first, so Fail is shown before Warning is considered.
        /// </summary>
        public override ModelIconOverlay IconOverlay
        {
            get
            {
                if (this.Party == null)
                    return ModelIconOverlay.Fail;
                if (this.IsValidMandate == false)
                    return ModelIconOverlay.Warning;
                return ModelIconOverlay.None;
            }
        }


        /// <summary>
        /// Appends one line per problem after the caption, mirroring the checks in IsValidMandate,
        /// so the two must change together. Without a party, a single missing-party line replaces
        /// the name, IBAN and BIC lines.
        /// </summary>
        public override string IconText
        {
            get
            {
                string sText = this.Caption;

                if (Party == null)
                    sText += System.Environment.NewLine + Txt.Get("Payer_NoParty");
                else
                {
                    if (string.IsNullOrEmpty(Name))
                        sText += System.Environment.NewLine + Txt.Get("Payer_NoPartyName");
                    if (!SepaIBAN.IsValid(this.IBAN))
                        sText += System.Environment.NewLine + Txt.Get("Payer_NoPartyIban");
                    if (!string.IsNullOrEmpty(this.BIC) && !SepaBIC.IsValid(this.BIC))
                        sText += System.Environment.NewLine + Txt.Get("Payer_BadPartyBic");
                }

                if (string.IsNullOrEmpty(m_sMandateId))
                    sText += System.Environment.NewLine + Txt.Get("Payer_NoMandateId");
                if (m_tMandateDateOfSignature.IsNull)
                    sText += System.Environment.NewLine + Txt.Get("Payer_NoMandateDate");

                return sText;
            }
        }



        public override string Caption
        {
            get { return Txt.Get("Payer_Caption"); }
        }


        public override string ListPrimaryText
        {
            get { return this.Name ?? this.Caption; }
        }


        /// <summary>
        /// Notes when they are not null, otherwise the party's IBAN.
        /// </summary>
        public override string ListSecondaryText
        {
            get { return this.m_sNotes ?? this.IBAN; }
        }



        public override bool IsGhost
        {
            get { return this.IsRevokedMandate; }
        }



        protected override PaymtSchema GetReportSchema(string sAspectName = null)
        {
            return this.Model.PaymtSchemas.GetObjectSchema("Payer");
        }


        /// <summary>
        /// The mandate id doubles as the object's reference, matching the reference the constructor
        /// drew from Payers.
        /// </summary>
        public override string Reference
        {
            get { return this.MandateId; }
        }


        /// <summary>
        /// Only the searched fields are lower-cased, so the filter must arrive lower-cased, as
        /// FilterPayers supplies it. An empty or null filter matches everything. Otherwise the
        /// name, mandate id, notes and then the party's own search are tried in that order.
        /// </summary>
        public override bool MatchSearchText(string sTextFilter)
        {
            bool __MatchFilter(string sText) { return sText?.ToLowerInvariant().Contains(sTextFilter) == true; }

            if (string.IsNullOrEmpty(sTextFilter))
                return true;
            if (__MatchFilter(m_sPartyName))
                return true;
            if (__MatchFilter(m_sMandateId))
                return true;
            if (__MatchFilter(m_sNotes))
                return true;

            Payee aPayee = this.Party;
            if (aPayee != null)
            {
                if (aPayee.MatchSearchText(sTextFilter) == true)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Dates are returned as DateTime or null. The combined two-line columns are trimmed at the
        /// end, so a missing second part leaves no trailing line break. PayeePayerNameSupplemental
        /// is an alias for Notes, and unknown tags go to the base class.
        /// </summary>
        public override object GetTableValue(string sColumnTag)
        {
            string sNL = System.Environment.NewLine;

            object aValue = null;
            switch (sColumnTag)
            {
                case "PayeeNameAndNotes": aValue = (this.Name + sNL + this.Notes).TrimEnd(); break;

                case "PayeePayerName": aValue = this.Name; break;
                case "IBAN": aValue = this.IBAN; break;
                case "BIC": aValue = this.BIC; break;
                case "IBANBIC": aValue = (this.IBAN + sNL + this.BIC).TrimEnd(); break;
                case "PayeePayerBankName": aValue = this.BankName; break;

                case "MandateId": aValue = this.MandateId; break;
                case "MandateDateOfSignature": SwiftDate tDate1 = this.MandateDateOfSignature; aValue = tDate1.IsNull ? null : (object)tDate1.ToDateTime(); break;
                case "MandateDateOfRevocation": SwiftDate tDate2 = this.MandateDateOfRevocation; aValue = tDate2.IsNull ? null : (object)tDate2.ToDateTime(); break;
                case "LclInstrmCd": aValue = this.LocalInstrumentCode; break;

                case "PayeePayerNameSupplemental":
                case "Notes": aValue = this.Notes; break;
                case "Category": aValue = this.UserCategory; break;
                case "CategoryIcon": aValue = this.GetUserCategoryIconName(); break;
                default: aValue = base.GetTableValue(sColumnTag); break;
            }
            return aValue;
        }


        /// <summary>
        /// Orders by name, then IBAN, then OID.
        /// </summary>
        public override int CompareTo(object aObject)
        {
            return g_aComparer.Compare(this, aObject);
        }



        public override string ToString()
        {
            return this.DisplayName;
        }



        #region IPaymtTemplate Members

        /// <summary>
        /// One comparer instance is shared by all payers for CompareTo.
        /// </summary>
        private static PayerNameComparer g_aComparer = new PayerNameComparer();
        /// <summary>
        /// These get-only members are never assigned, so they return their type's default: null,
        /// zero or false. PaymtPurpose returns a new, empty set of lines on each call.
        /// </summary>
        Acct IPaymtTemplate.Acct { get; }
        string IPaymtTemplate.DomesticAcctNo { get; }
        string IPaymtTemplate.DomesticBankCode { get; }
        string IPaymtTemplate.CurrencyCode { get; }
        decimal IPaymtTemplate.Amount { get; }
        bool IPaymtTemplate.Debit { get; }
        string IPaymtTemplate.EndToEndId { get; }
        SwiftTextLines IPaymtTemplate.PaymtPurpose { get { return new SwiftTextLines(); } }
        string IPaymtTemplate.BankStreetName { get; }
        string IPaymtTemplate.BankTownName { get; }
        #endregion
    }
}
