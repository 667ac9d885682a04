using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;

using Galvira.Swift;
using Galvira.World;
using Galvira.Sepa;
using Galvira.Sepa.VerificationOfPayee;

namespace Galvira.FinModel
{
    /// <summary>
    /// Represents a payee in a payment transaction. This can be a traditional payee who receives a direct credit
    /// transfer payment. Or it can be the SEPA mandate holder who collects funds from a payer's account based on
    /// the mandate. Also can represent one of the payer's own, internal bank accounts; in this case it serves to
    /// simulate a payee for the purpose of internal transfers.
    /// </summary>
    public class Payee : ModelObject, ICategorizableObject, IPaymtTemplate
    {
        /// <summary>Holds the maximum number of characters for the name.</summary>
        public const int MAXNAMELENGTH = 70;

        /// <summary>Holds the maximum number of characters for payment purposes.</summary>
        public const int MAXPURPOSELENGTH = 140;

        /// <summary>Holds the maximum number of characters for the name supplemental text, which is
        /// optionally added to the name.</summary>
        public const int MAXNAMESUPPLEMENTALLENGTH = 70;

        /// <summary>Holds the maximum number of address lines.</summary>
        public const int MAXADDRESSLINECOUNT = 2;

        /// <summary>Holds the maximum number of characters per standard line.</summary>
        public const int MAXSTANDARDLINELENGTH = 35;

        /// <summary>Holds the maximum number of characters per address line.</summary>
        public const int MAXADDRESSLINELENGTH = 35;


        /// <summary>
        /// Creates a payee object for an account-to-account transfer.
        /// </summary>
        /// <param name="aAcct">The target Acct of the transfer.</param>
        /// <returns>The new Payee. Returns null if the acct is not suitable for an acct-to-acct transfer.</returns>
        public static Payee CreatePayee(Acct aAcct)
        {
            Payee aPayee = null;
            // Only bank accounts with a valid IBAN can be transfer targets. For any other account
            // the method returns null, and callers must check for it.
            if (aAcct.AcctType == AcctTypes.Bank && SepaIBAN.IsValid(aAcct.IBAN))
            {
                aPayee = new Payee(aAcct.Model, PayeeTypes.Acct);
                // Setting m_aPayeeAcct marks this payee as standing in for one of the user's own
                // accounts. The display properties then show the account's display name instead of
                // Name.
                aPayee.m_aPayeeAcct = aAcct;
                aPayee.Name = aAcct.AcctHolderName;
                aPayee.IBAN = aAcct.IBAN;
                aPayee.PaymtPurpose = new SwiftTextLines(Txt.Get("Payee_AcctPaymtPurpose"));
            }
            return aPayee;
        }


        /// <summary>
        /// Initializes a new Payee.
        /// </summary>
        /// <param name="aModel">The Model in which to create the Payee.</param>
        /// <param name="nPayeeType">The type of payee to create.</param>
        public Payee(Model aModel, PayeeTypes nPayeeType) : base(aModel)
        {
            m_nPayeeType = nPayeeType;
        }


        /// <summary>
        /// Initializes a new Payee.
        /// </summary>
        /// <param name="aModel">The Model in which to create the Payee.</param>
        /// <param name="aPaymt">The source data for a ProposalPaymt, PaymtStmtEntry, AcctStmtEntry or a
        /// Paymt.</param>
        /// <param name="nPayeeType">The type of payee to create.</param>
        public Payee(Model aModel, IPaymtTemplate aPaymt, PayeeTypes nPayeeType) : this (aModel, nPayeeType) 
        {
            // The source fields are written straight to the backing fields, so no SetDirty is
            // raised and the IBAN index is not told. This object is still new and belongs to no
            // list.
            m_sName         = Util.ToTitleCaps(aPaymt.Name);
            m_sAcctNo       = aPaymt.DomesticAcctNo;    // B1
            m_sIBAN         = aPaymt.IBAN;              // B2
            m_sBankCode     = aPaymt.DomesticBankCode;  // E1
            m_sBIC          = aPaymt.BIC;               // E2
            // The end-to-end ID and the purpose lines are joined with one space and cut to
            // MAXPURPOSELENGTH (140). When the end-to-end ID is null or empty, the purpose text
            // starts with a space, which the trim step may remove.
            m_sPurpose      = Model.Trim(aPaymt.EndToEndId + " " + aPaymt.PaymtPurpose.Join(""), MAXPURPOSELENGTH);
            m_sCurrencyCode = aPaymt.CurrencyCode;
            m_nAmount       = aPaymt.Amount;

            m_sStreetName       = aPaymt.StreetName ;
            m_sTownName         = aPaymt.TownName ;
            m_sBankName         = aPaymt.BankName ;
            m_sBankStreetName   = aPaymt.BankStreetName ;
            m_sBankTownName     = aPaymt.BankTownName ;
            m_sCountryCode      = aPaymt.CountryCode;
        }


        /// <summary>
        /// Initializes a new Payee from persisted binary data.
        /// </summary>
        /// <param name="aModel">The Model in which to create the Payee.</param>
        /// <param name="aBinData">A PersistBinData object.</param>
        internal Payee(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
        {
            // Field order here must match WriteBin exactly, because the stream has no tags;
            // reading a field out of turn shifts every later value. New fields can only be
            // appended after the VoP creditor name, and WriteBin must write them in the same
            // place.
            m_sName = aBinData.ReadString();

            m_sAcctNo = aBinData.ReadString();              // B1
            m_sBankCode = aBinData.ReadString();            // E1

            m_sPurpose = aBinData.ReadString();

            m_sUserCategory = Category.NormalizeFullName(aBinData.ReadString());

            m_sIBAN = aBinData.ReadString();
            m_sBIC = aBinData.ReadString();

            m_sNotes = aBinData.ReadString();

            string sStreetName, sTownName;                                      // B3, B4
            // Street and town are kept as one string joined by a newline, and here they are split
            // back into two fields. A null string means that neither part was set.
            Util.SplitAddress(aBinData.ReadString(), out sStreetName, out sTownName);
            m_sStreetName = sStreetName;
            m_sTownName = sTownName;
            m_sCountryCode = aBinData.ReadCode(2);     // B5

            m_sBankName = aBinData.ReadString();        // E4
            Util.SplitAddress(aBinData.ReadString(), out sStreetName, out sTownName);
            m_sBankStreetName = sStreetName;            // E5
            m_sBankTownName = sTownName;                // E6

            m_sMandateId = aBinData.ReadString();
            m_tMandateDateOfSignature = aBinData.ReadSwiftDate();

            // This slot is read and thrown away, yet it stays in the stream so that the currency
            // code and the later fields are still found at the right position. WriteBin writes a
            // null string into the same slot.
            aBinData.ReadString(); // holds m_sPreNoteText;                    

            m_sCurrencyCode = aBinData.ReadCode(3);
            m_nAmount = aBinData.ReadDecimal();

            m_sEMail = aBinData.ReadString();
            m_sCustomerNumber = aBinData.ReadString();  // B8

            m_nPayeeType = (PayeeTypes)aBinData.ReadInt16();
            m_sLclInstrmCd = aBinData.ReadString();                             // SM
            m_tMandateDateOfRevocation = aBinData.ReadSwiftDate();

            m_nFlags = (PayeeFlags)aBinData.ReadInt16();
            m_nVopStatusCode = (VopStatusCode)aBinData.ReadByte();
            m_sVopCreditorName = aBinData.ReadString();

            // unknown or legacy payee types
            if ((uint)m_nPayeeType > 2u && m_nPayeeType != PayeeTypes.Auto)
                m_nPayeeType = PayeeTypes.Null;
        }


        /// <summary>
        /// Writes persisted binary data.
        /// </summary>
        /// <param name="aBinData">A PersisteBinData object.</param>
        internal override void WriteBin(PersistBinData aBinData)
        {
            // When both parts are null, a null string is written rather than a lone "\n", so an
            // empty address reads back as null on load.
            void __WriteAddress(string sStreetName, string sTownName)
            {
                if (sStreetName == null && sTownName == null)
                {
                    aBinData.WriteString(null);
                    return;
                }
                aBinData.WriteString(sStreetName + "\n" + sTownName);
            }

            // The base fields must come first, because the loading constructor passes the same
            // stream to the base constructor before it reads anything itself.
            base.WriteBin(aBinData);

            aBinData.WriteString(m_sName);
            aBinData.WriteString(m_sAcctNo);
            aBinData.WriteString(m_sBankCode);

            aBinData.WriteString(m_sPurpose);

            aBinData.WriteString(m_sUserCategory);
            aBinData.WriteString(m_sIBAN);
            aBinData.WriteString(m_sBIC);
            aBinData.WriteString(m_sNotes);

            __WriteAddress(m_sStreetName, m_sTownName);
            aBinData.WriteCode(m_sCountryCode, 2);

            aBinData.WriteString(m_sBankName);
            __WriteAddress(m_sBankStreetName, m_sBankTownName);

            aBinData.WriteString(m_sMandateId);
            aBinData.WriteSwiftDate(m_tMandateDateOfSignature);

            // This placeholder keeps the slot that the constructor reads and discards, so the
            // stream layout does not change.
            aBinData.WriteString(null);
            
            aBinData.WriteCode(m_sCurrencyCode, 3);
            aBinData.WriteDecimal(m_nAmount);

            aBinData.WriteString(m_sEMail);
            aBinData.WriteString(m_sCustomerNumber);

            aBinData.WriteInt16((int)m_nPayeeType);
            aBinData.WriteString(m_sLclInstrmCd);
            aBinData.WriteSwiftDate(m_tMandateDateOfRevocation);
            aBinData.WriteInt16((int)m_nFlags);

            aBinData.WriteByte((byte)m_nVopStatusCode);
            aBinData.WriteString(m_sVopCreditorName);
        }


        /// <summary>
        /// Gets the Payees list to which the Payee belongs. 
        /// </summary>
        public Payees Payees
        {
            get { return (Payees)this.Parent; }
        }


        /// <summary>
        /// Gets or sets the type of payee. A stored value of PayeeTypes.Null is reported as
        /// PayeeTypes.Payee.</summary>
        public PayeeTypes PayeeType
        {
            get { return m_nPayeeType == PayeeTypes.Null ? PayeeTypes.Payee : m_nPayeeType; }
            set 
            { 
                if (value != m_nPayeeType)
                {
                    m_nPayeeType = value;
                    this.SetDirty();
                }
            }
        }

        /// <summary>
        /// Gets or sets the Payee Flags property, which holds various bit flags. 
        /// </summary>
        public PayeeFlags Flags
        {
            get { return m_nFlags; }
            set
            {
                if (value != m_nFlags)
                {
                    m_nFlags = value;
                    this.SetDirty("Flags");
                }
            }
        }


        /// <summary>Gets the <see cref="VopStatusCode"/> of the verification of payee.</summary>
        public VopStatusCode VopStatusCode { get { return m_nVopStatusCode; } }


        /// <summary>Gets the creditor name reported by the verification of payee.</summary>
        public string VopCreditorName { get { return m_sVopCreditorName; } }

        /// <summary>
        /// Applies the <see cref="VopCreditorName"/> by updating the Name with the creditor name,
        /// setting the status code to a match, and clears the <see cref="VopCreditorName"/>.
        /// </summary>
        public void VopApplyCreditorName()
        {
            if (!string.IsNullOrEmpty(m_sVopCreditorName))
            {
                // BeginUpdate and EndUpdate wrap the two changes so they count as one update.
                // Setting Name clears the VoP fields first, and SetVopStatus then records the
                // match. If the order is reversed, the match is lost.
                BeginUpdate();
                Name = m_sVopCreditorName;
                SetVopStatus( VopStatusCode.Match, null );
                EndUpdate();
            }
        }

        /// <summary>Sets the result of the verification of payee.</summary>
        internal void SetVopStatus(VopStatusCode nVopStatusCode, string sVopCreditorName)
        {
            // Dirty is only raised when the status or the creditor name actually changes. Setting
            // the same result again has no effect.
            if (nVopStatusCode != m_nVopStatusCode || m_sVopCreditorName != sVopCreditorName)
            {
                m_nVopStatusCode = nVopStatusCode;
                m_sVopCreditorName = sVopCreditorName;
                this.SetDirty(nameof(VopStatusCode));
            }
        }


        /// <summary>Get the VopIcon for tables </summary>
        public ModelIcon VopIcon
        {
            get
            {
                // A blank status gives an empty icon, so unchecked payees show nothing in the
                // table column.
                if (m_nVopStatusCode == VopStatusCode.Undefined)
                    return new ModelIcon {};
                else
                    return new ModelIcon("Payee", PaymtVop.GetIconOverlay(m_nVopStatusCode),
                                         m_nVopStatusCode.GetDescription(this.VopCreditorName));
            }
        }


        /// <summary>
        /// Gets or sets the account holder's name. 
        /// </summary>
        public string Name
        {
            get { return m_sName; }
            set
            {
                string sName = Model.Trim(value);
                if (sName != m_sName)
                {
                    m_sName = sName;
                    // The cached digest belongs to the old name. Clearing it makes NameDigest
                    // compute it again the next time it is read.
                    m_sNameDigest = null;

                    // A new name makes the last payee-name check stale, so its status and creditor
                    // name are cleared. Assigning the same trimmed name keeps them.
                    m_nVopStatusCode = VopStatusCode.Undefined;
                    m_sVopCreditorName = null;

                    this.SetDirty(true);
                }
            }
        }


        /// <summary>
        /// Gets or sets the initial letter of the Name. Can be customized by user code. 
        /// </summary>
        public string Initials
        {
            // An initial set by user code wins. Otherwise the first letter of the name is used,
            // and the result is null when the name is null or contains no letters.
            get { return m_sInitials ?? GetInitals(m_sName); }
            set { m_sInitials = value; }
        }


        /// <summary>
        /// Returns just one character: the first letter in the name, made upper case in the current
        /// culture. Leading digits and punctuation are skipped, so "3M Co" gives "M".
        /// </summary>
        public static string GetInitals(string sName)
        {
            string sInitials = null;
            if (sName != null)
            {
                for (int i = 0; i < sName.Length; ++i)
                {
                    char ch = sName[i];
                    if (char.IsLetter(ch))
                    {
                        sInitials = char.ToUpper(ch, CultureInfo.CurrentCulture).ToString();
                        break;
                    }
                }
            }
            return sInitials;
        }


        /// <summary>
        /// Gets a digest of the Name. The digest is only created upon request.
        /// </summary>
        public string NameDigest
        {
            get
            {
                // The digest is computed lazily and kept until Name changes. With a null name it
                // stays null.
                if (m_sNameDigest == null && m_sName != null)
                    m_sNameDigest = Ai.NameDigest(m_sName);
                return m_sNameDigest;
            }
        }


        /// <summary>
        /// Gets or sets any supplemental information on the payee. 
        /// </summary>
        public string NameSupplemental
        {
            get { return m_sNotes; }
            set
            {
                string sNotes = Model.Trim(value);
                if (sNotes != m_sNotes)
                {
                    m_sNotes = sNotes;
                    this.SetDirty();
                }
            }
        }


        public string PayeeDisplayName
        {
            get
            {
                // A payee that stands in for one of the user's own accounts shows the account's
                // display name and no secondary text.
                if (this.PayeeType == PayeeTypes.Acct && m_aPayeeAcct != null)
                    return m_aPayeeAcct.AcctDisplayName;
                string sName = this.Name;
                string s = this.ListSecondaryText;
                // For example, Name "Anna Roth" with notes "Rent" shows as "Anna Roth (Rent)".
                // With no secondary text, only the name is shown.
                if (!String.IsNullOrEmpty (s))
                    sName += " (" + s + ")";
                return sName;
            }
        }


        /// <summary>
        /// Gets or sets the ISO 3166 two-character country code. 
        /// </summary>
        public string CountryCode
        {
            get { return m_sCountryCode; }
            set
            {

                string sCountryCode = Model.Trim(value);
                if (sCountryCode != m_sCountryCode)
                {
                    m_sCountryCode = sCountryCode;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets or sets the street name.
        /// </summary>
        public string StreetName
        {
            get { return m_sStreetName; }
            set
            {
                string sStreetName = Model.Trim(value);
                if (sStreetName != m_sStreetName)
                {
                    m_sStreetName = sStreetName;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets or sets the town name. 
        /// </summary>
        public string TownName
        {
            get { return m_sTownName; }
            set
            {
                string sTownName = Model.Trim(value);
                if (sTownName != m_sTownName)
                {
                    m_sTownName = sTownName;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets or sets the account number (without other identifying information). 
        /// </summary>
        public string AcctNo
        {
            get { return m_sAcctNo; }
            set
            {
                // Account number, bank code, IBAN and BIC use Squeeze, while other text fields use
                // Trim. This matters because equality checks and the IBAN index compare the stored
                // strings directly.
                string sAcctNo = Model.Squeeze(value);
                if (sAcctNo != m_sAcctNo)
                {
                    m_sAcctNo = sAcctNo;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets or sets the bank code. 
        /// </summary>
        public string BankCode
        {
            get { return m_sBankCode; }
            set
            {
                string sBankCode = Model.Squeeze(value);
                if (sBankCode != m_sBankCode)
                {
                    m_sBankCode = sBankCode;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets or sets the bank name. 
        /// </summary>
        public string BankName
        {
            get { return m_sBankName; }
            set
            {
                string sBankName = Model.Trim(value);
                if (sBankName != m_sBankName)
                {
                    m_sBankName = sBankName;
                    this.SetDirty();
                }
            }
        }

        /// <summary>
        /// Gets or sets the e-mail address. 
        /// </summary>
        public string EMail
        {
            get { return m_sEMail; }
            set
            {
                string sEMail = Model.Trim(value);
                if (sEMail != m_sEMail)
                {
                    m_sEMail = sEMail;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets or sets the street name of the bank office. 
        /// </summary>
        public string BankStreetName
        {
            get { return m_sBankStreetName; }
            set
            {
                string sBankStreetName = Model.Trim(value);
                if (sBankStreetName != m_sBankStreetName)
                {
                    m_sBankStreetName = sBankStreetName;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets or sets the town name of the bank office. 
        /// </summary>
        public string BankTownName
        {
            get { return m_sBankTownName; }
            set
            {
                string sBankTownName = Model.Trim(value);
                if (sBankTownName != m_sBankTownName)
                {
                    m_sBankTownName = sBankTownName;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets or sets the client number of the customer at the bank. 
        /// </summary>
        public string CustomerNumber
        {
            get { return m_sCustomerNumber; }
            set
            {
                string sCustomerNumber = Model.Trim(value);
                if (sCustomerNumber != m_sCustomerNumber)
                {
                    m_sCustomerNumber = sCustomerNumber;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets the reference, which is the customer number.
        /// </summary>
        public override string Reference { get { return CustomerNumber; } }


        /// <summary>
        /// Gets or sets the payment purpose as text lines.
        /// </summary>
        public SwiftTextLines PaymtPurpose 
        {
            // Each read builds a new SwiftTextLines from the stored string. Changing the returned
            // object does not change the payee; assign it back to store the change.
            get { return new SwiftTextLines(m_sPurpose); }
            set 
            {
                // The purpose lines are joined with no separator, and the result goes through
                // PurposeText, so it is trimmed and marked dirty in the same way.
                string sPurpose = (value != null) ? value.Join("") : null;
                PurposeText = sPurpose;
            }
        }


        /// <summary>
        /// Gets or sets the purpose property which is a string for the purpose of payment. 
        /// </summary>
        public string PurposeText
        {
            get { return m_sPurpose; }
            set
            {
                string sPurpose = Model.Trim(value);
                if (sPurpose != m_sPurpose)
                {
                    m_sPurpose = sPurpose;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets or sets the user category. 
        /// </summary>
        public string UserCategory
        {
            get { return m_sUserCategory; }
            set 
            {
                // The name is normalized and then resolved against the model's categories. If
                // resolving finds no category, the stored category becomes null, so a name that
                // cannot be resolved clears the category.
                string sUserCategory = Category.NormalizeFullName(value);
                if (sUserCategory != null && this.Model.Categories != null)
                    sUserCategory = this.Model.Categories.ResolveCategory(sUserCategory)?.FullName;
                if (sUserCategory != m_sUserCategory)
                {
                    m_sUserCategory = sUserCategory;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Assigns a category to the payee.
        /// </summary>
        /// <param name="aCat">The category to assign, or null to remove the category.</param>
        public void SelectCategory(Category aCat)
        {
            this.UserCategory = (aCat != null) ? aCat.FullName : null;
        }


        /// <summary>
        /// Gets or sets the IBAN.
        /// </summary>
        public string IBAN
        {
            get { return m_sIBAN; }
            set
            {
                string sIBAN = Model.Squeeze(value);
                if (sIBAN != m_sIBAN)
                {
                    string sOldIBAN = m_sIBAN;
                    m_sIBAN = sIBAN;

                    // The payee-name check was made against the old IBAN, so its result is cleared
                    // here, just as it is when the name changes.
                    m_nVopStatusCode = VopStatusCode.Undefined;
                    m_sVopCreditorName = null;

                    // need to update the IBAN index
                    Payees aPayees = this.Payees;
                    if (aPayees != null)
                        aPayees.NotifyChangeIBAN(this, sOldIBAN);

                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets or sets the BIC code. 
        /// </summary>
        public string BIC
        {
            get { return m_sBIC; }
            set
            {
                string sBIC = Model.Squeeze(value);
                if (sBIC != m_sBIC)
                {
                    m_sBIC = sBIC;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets the mandate ID.
        /// </summary>
        public string MandateId
        {
            get { return m_sMandateId; }
            private set
            {
                string sMandateId = Model.Trim(value);
                if (sMandateId != m_sMandateId)
                {
                    m_sMandateId = sMandateId;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets the mandater signature date.
        /// </summary>
        public SwiftDate MandateDateOfSignature
        {
            get { return m_tMandateDateOfSignature; }
            private set
            {
                SwiftDate tMandateDateOfSignature = value;
                if (tMandateDateOfSignature != m_tMandateDateOfSignature)
                {
                    m_tMandateDateOfSignature = tMandateDateOfSignature;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets the mandate's date of revocation.
        /// </summary>
        public SwiftDate MandateDateOfRevocation
        {
            get { return m_tMandateDateOfRevocation; }
            private set
            {
                SwiftDate tMandateDateOfRevocation = value;
                if (tMandateDateOfRevocation != m_tMandateDateOfRevocation)
                {
                    m_tMandateDateOfRevocation = tMandateDateOfRevocation;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// [SM] Gets the local instrument code for a mandate.
        /// </summary>
        public string LocalInstrumentCode
        {
            get { return m_sLclInstrmCd; }
            private set
            {
                // Unlike the other text setters, this value is stored without trimming.
                if (value != m_sLclInstrmCd)
                {
                    m_sLclInstrmCd = value;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Deletes all mandate information.
        /// </summary>
        public void DeleteMandate()
        {
            // BeginUpdate and EndUpdate group the several setter calls into one update.
            BeginUpdate();

            // Only the legacy mandate type is changed back to a plain payee. Other types keep
            // their type while their mandate fields are cleared.
            if (m_nPayeeType == PayeeTypes._LegacyMandate)
                this.PayeeType = PayeeTypes.Payee;
            MandateId = null;
            MandateDateOfSignature = SwiftDate.NullDate;
            MandateDateOfRevocation = SwiftDate.NullDate;
            LocalInstrumentCode = null;

            EndUpdate();
        }


        /// <summary>
        /// Gets or sets the currency. 
        /// </summary>
        public string CurrencyCode
        {
            get { return m_sCurrencyCode; }
            set
            {
                string sCurrencyCode = Model.Trim(value);
                if (sCurrencyCode != m_sCurrencyCode)
                {
                    m_sCurrencyCode = sCurrencyCode;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets or sets the currency amount. 
        /// </summary>
        public decimal Amount
        {
            get { return m_nAmount; }
            set
            {
                if (value != m_nAmount)
                {
                    m_nAmount = value;
                    this.SetDirty();
                }
            }
        }


        /// <summary>
        /// Gets whether these would be debit payments
        /// </summary>
        public bool Debit { get { return true; } }


        /// <summary>
        /// Gets the short name of the icon to represent an object of this class in tables.
        /// </summary>
        public override string IconName
        {
            get
            {
                string sIconName = "Payee";
                switch (this.PayeeType)
                {
                case PayeeTypes.Payee:
                    sIconName = "Payee";
                    break;
                case PayeeTypes.Auto:
                    sIconName = "PayeeAuto";
                    break;
                case PayeeTypes.Acct:
                    sIconName = "Acct";
                    break;
                case PayeeTypes._LegacyMandate:
                    sIconName = "Payer";
                    break;
                }
                return sIconName;
            }
            set
            {
                base.IconName = value;
            }
        }


        /// <summary>
        /// Gets the overlay style, which tints the icon.
        /// </summary>
        public override ModelIconOverlay IconOverlay
        {
            get { return ModelIconOverlay.None; }
        }


        /// <summary>
        /// Gets the payee type description.
        /// </summary>
        public override string Caption
        {
            get { return PayeeTypeConverter.GetDescription(this.PayeeType); }
        }


        /// <summary>
        /// A descriptive header to be displayed in lists and tables which contain a number of these objects. 
        /// </summary>
        public override string ListPrimaryText
        {
            get
            {
                string sListPrimaryText;
                if (this.PayeeType == PayeeTypes.Acct && m_aPayeeAcct != null)
                    sListPrimaryText = m_aPayeeAcct.AcctDisplayName;
                else
                    sListPrimaryText = m_sName;
                return sListPrimaryText;
            }
        }


        /// <summary>
        /// A descriptive subheader to be displayed in lists and tables under the primary text.
        /// </summary>
        public override string ListSecondaryText
        {
            get
            {
                // The fallback order is notes, then the formatted IBAN if it is valid, then the
                // bank name (or, when the bank name is null, a lookup by country and bank code),
                // followed by the account number. For example, bank name "Sparkasse" and account
                // number "1234" give "Sparkasse; 1234".
                string s = m_sNotes;
                if (String.IsNullOrEmpty(s) && SepaIBAN.IsValid(m_sIBAN))
                    s = SepaIBAN.Format(m_sIBAN);
                if (String.IsNullOrEmpty(s))
                {
                    s = m_sBankName;
                    if (s == null && !string.IsNullOrEmpty(m_sCountryCode) 
                                  && !string.IsNullOrEmpty(m_sBankCode))
                    {
                        // The lookup runs only when both the country code and the bank code are
                        // set. It may still return null, and then only the account number is
                        // shown.
                        s = Model.BankInfoService.FindBankName(m_sCountryCode, m_sBankCode);
                    }
                    if (m_sAcctNo != null)
                    {
                        if (s == null)
                            s = m_sAcctNo;
                        else
                            s += "; " + m_sAcctNo;
                    }
                }
                return s;
            }
        }


        /// <summary>
        /// True if the class has been temporarily added to a list.
        /// </summary>
        public override bool IsGhost
        {
            get 
            { 
                // Auto payees are proposal payees. They are reported as ghosts, which means they
                // were only added to the list for a while.
                if (this.PayeeType == PayeeTypes.Auto)
                    return  true;       // is ProposalPayee
                else
                    return  false;
            }
        }


        /// <summary>
        /// Gets or sets a platform-specific avatar icon bitmap cache.
        /// </summary>
        public object AvatarBitmapCache
        {
            get { return m_aAvatarBitmapCache; }
            set { m_aAvatarBitmapCache = value; }
        }


        /// <summary>
        /// Signals that a new avatar icon bitmap image is available. Invalidates the <see cref="AvatarBitmapCache"/>
        /// and signals the change.
        /// </summary>
        public void AvatarBitmapChanged()
        {
            m_aAvatarBitmapCache = null;
            SetChanged();
        }


        /// <summary>
        /// Gets the acct. 
        /// </summary>
        public Acct PayeeAcct
        {
            get { return m_aPayeeAcct; }
        }


        /// <summary>
        /// Updates IBAN, BIC, CountryCode and BankName for SEPA. Returns true if anything was changed.
        /// </summary>
        public bool SepaConvert()
        {
            // Both checks are run before anything is changed, because the later steps change the
            // IBAN, BIC and country code that the checks depend on.
            bool bIsValidGermanBankCode = Model.IsValidGermanBankCode(m_sBankCode);
            bool bIsValidGermanAcctNo = Model.IsValidGermanAcctNo(m_sAcctNo);
            bool bIsModified = false;

            BeginUpdate();

            // The non-short-circuit & gives the same result here as &&, since both operands are
            // bools that were already computed.
            if (bIsValidGermanBankCode & bIsValidGermanAcctNo)
            {
                string sIBAN, sBIC;
                // IBAN and BIC are derived only when both the German bank code and the account
                // number are valid. Values that were there before are then overwritten.
                Model.DetermineIBAN("DE", m_sBankCode, m_sAcctNo, out sIBAN, out sBIC);
                if (m_sIBAN != sIBAN)
                {
                    bIsModified = true;
                    this.IBAN = sIBAN;
                }
                if (m_sBIC != sBIC)
                {
                    bIsModified = true;
                    this.BIC = sBIC;
                }
            }

            // A BIC is derived from the bank code alone only when none is set yet, for example
            // when there was no valid account number for the step above.
            if (bIsValidGermanBankCode && m_sBIC == null)
            {
                string sBIC = Model.DetermineBIC("DE", m_sBankCode);
                if (m_sBIC != sBIC)
                {
                    bIsModified = true;
                    this.BIC = sBIC;
                }
            }

            if (m_sIBAN != null || m_sBIC != null)
            {
                string sCountryCode = null;
                // The BIC's country is preferred over the IBAN's country. If neither is valid, the
                // country code is set to null, even when it was set before.
                if (SepaBIC.IsValid (m_sBIC))
                    sCountryCode = SepaBIC.GetCountryCode(m_sBIC);
                else if (SepaIBAN.IsValid (m_sIBAN))
                    sCountryCode = SepaIBAN.GetCountryCode(m_sIBAN);
                if (m_sCountryCode != sCountryCode)
                {
                    bIsModified = true;
                    this.CountryCode = sCountryCode;
                }
            }

            // This runs after the country has been updated, so the bank name is only refreshed for
            // German payees. A failed lookup leaves the existing name as it is.
            if (bIsValidGermanBankCode && m_sCountryCode == "DE")
            {
                string s = Model.BankInfoService.FindBankName(m_sCountryCode, m_sBankCode);
                if (s != null)
                {
                    if (m_sBankName != s)
                    {
                        bIsModified = true;
                        this.BankName = s;
                    }
                }
            }

            // Every setter change above is grouped into one update. The return value reports
            // whether any field changed.
            EndUpdate();
            return bIsModified;
        }


        /// <summary>
        /// Queries the Model for all of the AcctStmtEntry objects that match the account number of the payee.
        /// </summary>
        /// <returns>The matching statement entries.</returns>
        public AcctStmtEntryList CollectStmtEntries()
        {
            AcctStmtEntryList aEntries = new AcctStmtEntryList(WorldInfo.DefaultCurrencyCode);

            // A valid IBAN is required before any search starts. Entries are matched on the IBAN,
            // or on the domestic account number when the payee has one.
            if (SepaIBAN.IsValid(m_sIBAN))
            {
                foreach (Acct aAcct in this.Model.Accts.GetAccts(AcctTypes.Stmt, true, true, AcctFlags.None))
                {
                    foreach (AcctStmtEntry aEntry in aAcct.Stmt)
                    {
                        // Split child entries are skipped, so each split transaction is counted
                        // once, through its parent.
                        if ((aEntry.Split & AcctStmtEntrySplit.Slave) == 0)
                        {
                            if (aEntry.IBAN == m_sIBAN
                                || (m_sAcctNo != null && aEntry.PayeePayerAcctNo == m_sAcctNo))
                                aEntries.InsertStmtEntry(aEntry);
                        }
                    }
                }
            }

            return aEntries;
        }


        /// <summary>
        /// Returns True if a searchable item can be matched by the string <paramref name="sTextFilter"/>.
        /// </summary>
        /// <param name="sTextFilter">The string to search for in the current item.</param>
        /// <returns>Returns true if the string represented by the <paramref name="sTextFilter"/> parameter is found
        /// in the current item.</returns>
        public override bool MatchSearchText(string sTextFilter)
        {
            bool __MatchFilter(string sText)
            {
                // The item text is lower-cased but the filter is not, so callers must pass a
                // filter that is already lower case. Only Name and NameSupplemental are searched.
                return sText != null && sText.ToLowerInvariant().Contains(sTextFilter);
            }

            if (string.IsNullOrEmpty(sTextFilter))
                return true;

            if (__MatchFilter(this.Name) || __MatchFilter(this.NameSupplemental))
                return true;

            return false;
        }


        /// <summary>Compares payees by name, first comparing the name, then secondarily the notes field.</summary>
        public override int CompareTo(object aObject)
        {
            return g_aComparer.Compare(this, aObject);
        }


        /// <summary>Sorts payees by name </summary>
        private static PayeeNameComparer g_aComparer = new PayeeNameComparer();


        /// <summary>
        /// Returns the display name of the Payee, including the contents of ListSecondaryText in parentheses. If
        /// ListSecondaryText is null or empty, it will not be included.
        /// </summary>
        /// <returns>String representation of the Payee for on-screen display.</returns>
        public override string ToString()
        {
            return this.PayeeDisplayName;
        }


        /// <summary>
        /// Gets the managed value for a report data table.
        /// </summary>
        /// <param name="sColumnTag">The tag of the column.</param>
        /// <returns>The value for the column.</returns>
        public override object GetTableValue(string sColumnTag)
        {
            object aValue = null;

            switch (sColumnTag)
            {
            case "PayeeNameAndNotes":
                // When there are no notes, TrimEnd removes the trailing newline, so the cell holds
                // only the name.
                aValue = Name + Environment.NewLine + NameSupplemental;
                aValue = ((string)aValue).TrimEnd();
                break;
            case "PayeePayerName":
                aValue = this.Name;
                break;
            case "PayeePayerNameSupplemental":
                aValue = this.NameSupplemental;
                break;
            case "PayeeEMail":
                aValue = this.EMail;
                break;
            case "PayeePayerStreetName":
                aValue = this.StreetName;
                break;
            case "PayeePayerTownName":
                aValue = this.TownName;
                break;
            case "PayeePayerAddress":
                aValue = this.StreetName + Environment.NewLine + this.TownName;
                break;
            case "PayeePayerBankCode":
                aValue = this.BankCode;
                break;
            case "PayeePayerAcctNo":
                aValue = this.AcctNo;
                break;
            case "PayeePayerBankName":
                aValue = this.BankName;
                break;
            case "PayeePayerBankStreetName":
                aValue = this.BankStreetName;
                break;
            case "PayeePayerBankTownName":
                aValue = this.BankTownName;
                break;
            case "PayeePayerBankAddress":
                aValue = this.BankStreetName + Environment.NewLine + this.BankTownName;
                break;
            case "PayeePayerCountryCode":
            case "CountryCode":
                aValue = this.CountryCode;
                break;
            case "PayeePayerBankCountry":
            case "CountryName":
                {
                    WorldCountryInfo aWorldInfo = WorldInfo.FindCountry(this.CountryCode);
                    aValue = (aWorldInfo != null ? aWorldInfo.Name : null);
                }
                break;
            case "CountryIcon":
                {
                    WorldCountryInfo aWorldInfo = WorldInfo.FindCountry(this.CountryCode);
                    aValue = (aWorldInfo != null ? aWorldInfo.IconName : null);
                }
                break;
            case "Category":
                aValue = this.UserCategory;
                break;
            case "CategoryIcon":
                aValue = this.GetUserCategoryIconName();
                break;
            case "Value":
            case "Amount":
                aValue = this.Amount;
                break;
            case "CustomerNumber":
            case "EndToEndId":
                aValue = this.CustomerNumber;
                break;
            case "CustomerID":  // deprecated 2021-04-17
            case "Purpose":
                // The deprecated tag is still accepted and gives the purpose text, so older report
                // layouts keep working.
                aValue = this.PaymtPurpose.ToString ();
                break;
            case "IBAN":
                aValue = this.IBAN;
                break;
            case "BIC":
                aValue = this.BIC;
                break;
            case "IBANBIC":
                aValue = IBAN + Environment.NewLine + BIC;
                break;
            case "VopIcon":
                aValue = this.VopIcon;
                break;
            default:
                aValue = base.GetTableValue(sColumnTag);
                break;
            }
            return aValue;
        }


        /// <summary>
        /// Formats a value from GetTableValue for a report table. 
        /// </summary>
        /// <param name="sColumnTag">The tag of the column.</param>
        /// <param name="aValue">The value to format.</param>
        /// <returns>The formatted text.</returns>
        public override string FormatReportValue(string sColumnTag, object aValue)
        {
            string sText;
            if (aValue == null)
                sText = string.Empty;
            else if (sColumnTag == "Amount" || sColumnTag == "Value")
                sText = ModelAmount.FormatCurrency((decimal)aValue, this.CurrencyCode);
            else
                sText = base.FormatReportValue(sColumnTag, aValue);
            return sText;
        }


        /// <summary>
        /// Gets the user report schema for this type of object. 
        /// </summary>
        /// <returns>The report schema for payees.</returns>
        protected override PaymtSchema GetReportSchema(string sAspectName = null)
        {
            return this.Model.PaymtSchemas.GetObjectSchema("Payee");
        }


        // IPaymtTemplate

        Acct IPaymtTemplate.Acct
        {
            // A payee is not tied to a source account, so a payment built from this template has
            // to have its account chosen elsewhere.
            get { return null; }
        }

        /// <summary>
        /// The customer number serves as the end-to-end ID for payments made from this payee.
        /// </summary>
        string IPaymtTemplate.EndToEndId
        {
            get { return this.CustomerNumber; }
        }

        string IPaymtTemplate.DomesticAcctNo
        {
            get { return this.AcctNo; }
        }

        string IPaymtTemplate.DomesticBankCode
        {
            get { return this.BankCode; }
        }


        // serialized data

        private PayeeTypes m_nPayeeType;        // mandate + etc. flags
        private PayeeFlags m_nFlags;            // mandate + etc. flags

        private string m_sName;

        private string m_sEMail;
        private string m_sCountryCode;
        private string m_sStreetName;
        private string m_sTownName;
        private string m_sAcctNo;
        private string m_sBankCode;
        private string m_sIBAN;
        private string m_sBIC;

        private string m_sBankName;

        private string m_sBankStreetName;
        private string m_sBankTownName;

        private string m_sNotes;
        private string m_sUserCategory;

        private string m_sCustomerNumber;

        private string m_sPurpose;

        private string m_sCurrencyCode;
        private decimal m_nAmount;

        private string m_sMandateId;
        private SwiftDate m_tMandateDateOfSignature;
        private SwiftDate m_tMandateDateOfRevocation;

        private string m_sLclInstrmCd;

        private VopStatusCode m_nVopStatusCode;
        private string m_sVopCreditorName;


        // session data

        private string m_sNameDigest;

        private object m_aAvatarBitmapCache;

        /// <summary>
        /// Only set by CreatePayee. It is not persisted, so a payee loaded from disk has no link to
        /// an account.
        /// </summary>
        private Acct m_aPayeeAcct;              // identifies this as a simulated internal account payee

        private string m_sInitials;             // optional initial letter of the name field

    }


    /// <summary>
    /// Compares payee names. Use this object to sort collections which don't use the method of the Payee object.
    /// </summary>
    public class PayeeNameComparer : IComparer
    {
        /// <summary>Compare payee names inside a list view.</summary>
        public int Compare(object x, object y)
        {
            // Null sorts before any payee, and two nulls are equal. Any other object that is not a
            // Payee throws when it is cast.
            if (x == null)
            {
                if (y != null)
                    return -1;
                else
                    return 0;
            }
            if (y == null)
                return 1;
            Payee aPayee1 = (Payee)x;
            Payee aPayee2 = (Payee)y;
            // Name and notes are compared ignoring case, and the IBAN is compared
            // case-sensitively. The OID difference is the last tie-break, so two distinct payees
            // never compare equal. This keeps the order of payees with the same name stable.
            int n = String.Compare(aPayee1.Name, aPayee2.Name, true);                       // ignore case
            if (n == 0)
            {
                n = String.Compare(aPayee1.NameSupplemental, aPayee2.NameSupplemental, true);   // ignore case
               if (n == 0)
                {
                    n = String.Compare(aPayee1.IBAN, aPayee2.IBAN);  // case respecting
                    if (n == 0)
                        n = aPayee1.OID - aPayee2.OID;
                }
            }
            return n;
        }
    }
}
