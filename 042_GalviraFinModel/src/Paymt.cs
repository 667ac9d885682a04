using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;
using Galvira.World;
using Galvira.Json;
using Galvira.Printing;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.FinTS;
using Galvira.Forms;
using Galvira.AppBase;

namespace Galvira.FinModel
{
    /// <summary>
    /// Represents an amount paid to a payee.
    /// </summary>
    /// <remarks>
    /// This class is abstract. It additionally provides access to all fields maintained in 
    /// external banking formats. Derived classes <see cref="StandingPaymt"/>, <see cref="PayCheck"/>, <see cref="AcctStmtEntry"/> 
    /// and others describe payment entities used for different purposes. 
    /// Until version 0.8.0 and beginning with version 1.5.0 the main difference between 
    /// classes <see cref="StandingPaymt"/> and <see cref="PayCheck"/> was, that instances of 
    /// the <see cref="StandingPaymt"/> class are processed in repeatedly in time intervals,
    /// while instances of the <see cref="PayCheck"/> class are processed once only.
    /// </remarks>
    public abstract class Paymt : MonetaryObject, 
        ICategorizableObject, IPaymtTemplate, IExpandableObject
    {
        /// <summary>
        /// Caps the packed remittance text in CreateSepaTransactionInformation and is the line
        /// width given to BreakLines when a template is converted to one of the SEPA schemes.
        /// </summary>
        public const int MAXPAYMTPURPOSECHARS  = 140;
        /// <summary>
        /// Line count passed to BreakLines, together with a width of 27, when a template is
        /// converted to DtausCreditTransfer.
        /// </summary>
        public const int MAXPAYMTPURPOSELINES  = 14;
        public const int MAXPAYMTPURPOSELENGTH = 378;
        /// <summary>
        /// Width for DTAZV text blocks: purpose is wrapped to 4 lines of this width, name lines are
        /// capped at it in _CombineNameAndAddress, originator street and town are trimmed to it,
        /// and _SplitNameAndAddress tests a first name line of exactly this length to decide
        /// whether the second line is joined with or without a space.
        /// </summary>
        public const int MAXADDRESSLINELENGTH  = 35;

        public const int MAXSCHEDULEDAYS = 365;

        public const int MAXENDTOENDIDLENGTH    = 35;
        public const int MAXORIGINATORIDLENGTH  = 35;
        public const int MAXMANDATEIDLENGTH     = 35;

        /// <summary>
        /// Separates street from town inside one PADR+ or BADR+ tag line;
        /// _ProduceOrderTextPaymtPurpose writes it and _SetSepaPaymtPurpose splits on it, so both
        /// sides must use the same character.
        /// </summary>
        const char MULTILINEFIELDSEPARATOR = '\u0001';

        /// <summary>
        /// Owner account the payment is booked on. The SEPA and DTAZV builders,
        /// ChooseSepaPainFormat and DecValueInAcctCurrency read it directly and so need it set,
        /// while the three validators return false when it is null.
        /// </summary>
        private Acct m_aAcct = null;

        /// <summary>
        /// Null means no scheme: Debit then comes from m_fDebit, CurrencyCode has no scheme default
        /// and ValidateScheme returns false.
        /// </summary>
        private PaymtSchemeType m_nPaymtSchemeType = PaymtSchemeType.Null;

        #region Fields

        /// <summary>
        /// Direction flag that Debit reports only while the scheme is Null; with a scheme set the
        /// scheme decides. It is persisted in bit 0 of the first byte that WriteBin writes.
        /// </summary>
        private bool m_fDebit = false;
        /// <summary>
        /// Unsigned amount: the Amount setter rejects negative values, so the sign of a payment
        /// comes from Debit alone.
        /// </summary>
        private decimal m_dAmount = 0.0m;
        private string m_sCurrencyCode;

        private string m_sPayeeName;

        private string m_sPayeeStreetName;
        private string m_sPayeeTownName;
        private string m_sPayeeCountryCode;

        private string m_sPayeeAcctNo;
        private string m_sPayeeBankCode;

        /// <summary>
        /// Loaders replace this list with a new instance rather than editing it, and the copy
        /// constructor clones it, so the lines belong to this payment.
        /// </summary>
        private SwiftTextLines m_aPaymtPurpose = new SwiftTextLines(); // purpose of this payment

        /// <summary>
        /// A null SwiftDate means no explicit date: ScheduledDateString returns an empty string and
        /// CreateOrderText only prints dates later than now.
        /// </summary>
        private SwiftDate m_tScheduledDate; // payment execution day (if does not match normal computed day)

        // (optional) identifier of payment instruction on user-level
        // optional for SEPA (not valid within DTA)
        // max 35 chars (was 20 between 2014/2015)
        private string m_sOrderID;

        /// <summary>
        /// Full path of a personal database category, e.g. "Private:Car:Car Insurance".
        /// </summary>
        private string m_sUserCategory;

        // (optional) end-to-end ID, to be passed to the payee
        // abbreviated as EREF for DTAUS
        // max 35 chars
        private string m_sEndToEndId;

        // (optional) identifies a credit or collect instruction within message
        private string m_sPmtInfId;

        // (optional) purpose code
        private string m_sPurpCd;

        // (optional) category purpose code for IntRemitt
        private string m_sCtgyPurpCd;

        // Mandate Id
        // abbreviated as MREF for DTAUS
        // max 35 chars
        private string m_sMandateId;
        /// <summary>
        /// A null date counts as missing: _ProduceOrderTextPaymtPurpose emits MDOS+ only when it is
        /// set, and validation reports an error when the schema field is required and the date is
        /// null.
        /// </summary>
        private SwiftDate m_tMandateDateOfSignature;

        //max 35 chars
        private string m_sCreditorId;

        // (optional) local instrument code
        private string m_sLclInstrmCd;

        // (optional) sequence type
        private string m_sSqTp;

        // (optional) ultimate payee/payer name
        // abbreviated as ABWA (creditor known) or ABWE (debitor known) for DTAUS
        private string m_sUltimatePayeeName;

        #endregion

        #region IntRemitt Fields

        /// <summary>
        /// Stored for every scheme, but the CostBearer getter reports Null for all schemes other
        /// than DtazvCreditTransfer and GbicForeignCreditTransfer. It is persisted as a single
        /// byte.
        /// </summary>
        private IntRemittCostBearer m_nCostBearer;
        /// <summary>
        /// OID of the own account that pays the charges; zero means none, and PTCA+ is emitted only
        /// for a non-zero value. CostBearerAcct resolves it through Model.Accts on every read.
        /// </summary>
        private int m_nCostBearerAcctOID;
        private string m_sIntRemittMethod;
        private string m_sIntRemittInstruction;

        private string m_sPayeeBankName;
        private string m_sPayeeBankStreetName;
        private string m_sPayeeBankTownName;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs/initializes an instance of the <see cref="Paymt"/> class.
        /// </summary>
        /// <param name="aModel">
        /// The <see cref="Model"/> this payment belongs to.
        /// </param>
        /// <param name="nSchemeType">
        /// Payment type.
        /// </param>
        public Paymt(Model aModel, PaymtSchemeType nSchemeType)
            : base(aModel)
        {
            // All other fields keep their defaults, so Debit follows the scheme, or stays false
            // while the scheme is Null, and CurrencyCode falls back by scheme.
            m_nPaymtSchemeType = nSchemeType;
        }

        /// <summary>
        /// Copy constructor: scalar and string fields are assigned, the owner account object is
        /// shared, and the purpose list is cloned so that later edits to either payment's lines
        /// stay separate.
        /// </summary>
        public Paymt(Paymt aPaymt)
            : base(aPaymt.Model)
        {
            m_aAcct = aPaymt.m_aAcct;

            m_nPaymtSchemeType = aPaymt.m_nPaymtSchemeType;

            m_fDebit = aPaymt.m_fDebit;
            m_dAmount = aPaymt.m_dAmount;
            m_sCurrencyCode = aPaymt.m_sCurrencyCode;

            m_sPayeeName = aPaymt.m_sPayeeName;
            m_sPayeeStreetName = aPaymt.m_sPayeeStreetName;
            m_sPayeeTownName = aPaymt.m_sPayeeTownName;

            m_sPayeeAcctNo = aPaymt.m_sPayeeAcctNo;
            m_sPayeeBankCode = aPaymt.m_sPayeeBankCode;

            m_sPayeeCountryCode = aPaymt.m_sPayeeCountryCode;

            // Cloned because SwiftTextLines is edited in place (BreakLines, AddText, TrimLines); a
            // shared instance would let edits on the copy change the source.
            m_aPaymtPurpose = aPaymt.m_aPaymtPurpose.Clone();

            m_tScheduledDate = aPaymt.m_tScheduledDate;
            m_sOrderID = aPaymt.m_sOrderID;

            m_sUserCategory = aPaymt.m_sUserCategory;

            m_sEndToEndId = aPaymt.m_sEndToEndId;
            m_sPmtInfId = aPaymt.m_sPmtInfId;

            m_sMandateId = aPaymt.m_sMandateId;
            m_sCreditorId = aPaymt.m_sCreditorId;

            m_sPurpCd = aPaymt.m_sPurpCd;
            m_sCtgyPurpCd = aPaymt.m_sCtgyPurpCd;

            m_sLclInstrmCd = aPaymt.m_sLclInstrmCd;
            m_sSqTp = aPaymt.m_sSqTp;

            m_sUltimatePayeeName = aPaymt.m_sUltimatePayeeName;
            m_tMandateDateOfSignature = aPaymt.m_tMandateDateOfSignature;

            // IntRemitt

            m_nCostBearer = aPaymt.m_nCostBearer;

            m_sIntRemittMethod = aPaymt.m_sIntRemittMethod;
            m_sIntRemittInstruction = aPaymt.m_sIntRemittInstruction;

            m_sPayeeBankName = aPaymt.m_sPayeeBankName;
            m_sPayeeBankStreetName = aPaymt.m_sPayeeBankStreetName;
            m_sPayeeBankTownName = aPaymt.m_sPayeeBankTownName;
        }

        /// <summary>
        /// Builds a payment from a template in two stages: fields common to all schemes first, then
        /// a scheme-specific conversion of account identifiers, purpose wrapping, currency and
        /// country.
        /// </summary>
        public Paymt(Model aModel, IPaymtTemplate aPaymtTemplate, PaymtSchemeType nSchemeType)
            : base(aModel)
        {
            m_aAcct = aPaymtTemplate.Acct;
            m_nPaymtSchemeType = nSchemeType;

            // Common

            m_dAmount = aPaymtTemplate.Amount;
            m_fDebit = aPaymtTemplate.Debit;

            m_sPayeeName = aPaymtTemplate.Name;

            m_sEndToEndId = aPaymtTemplate.EndToEndId;

            SwiftTextLines vPaymtPurpose = aPaymtTemplate.PaymtPurpose;
            m_aPaymtPurpose = new SwiftTextLines();
            for (int i = 0; i < vPaymtPurpose.Count; i++)
            {
                // Each template line passes through Util.ReplacePlaceholders, so the new payment
                // holds the expanded text rather than the raw template line.
                m_aPaymtPurpose.AddLine(Util.ReplacePlaceholders(vPaymtPurpose[i]));
            }

            // Non-null only when the template is itself a Paymt. Fields that IPaymtTemplate does
            // not expose (purpose code, creditor ID, sequence type, cost bearer, remittance method
            // and instruction) are copied only in that case and otherwise stay null.
            Paymt aPaymt = aPaymtTemplate as Paymt;

            // Converted

            switch (nSchemeType)
            {
                // Schemes not listed below keep only the common fields: no account number, bank
                // code, currency or country is set.
                default:
                    break;

                case PaymtSchemeType.SepaCreditTransfer:
                case PaymtSchemeType.SepaInstantCreditTransfer:
                case PaymtSchemeType.GbicUrgentCreditTransfer:
                    m_sPayeeAcctNo = aPaymtTemplate.IBAN;
                    m_sPayeeBankCode = aPaymtTemplate.BIC;

                    // SEPA purpose is rewrapped with MAXPAYMTPURPOSECHARS as the width and 0 as
                    // the line-count argument. Currency is forced to EUR whatever the template
                    // holds.
                    m_aPaymtPurpose.BreakLines(Paymt.MAXPAYMTPURPOSECHARS, 0);

                    m_sCurrencyCode = "EUR";
                    m_sPayeeCountryCode = aPaymtTemplate.CountryCode;
                    // Only the plain SEPA credit transfer takes over a purpose code; instant and
                    // urgent transfers leave it null.
                    if (nSchemeType == PaymtSchemeType.SepaCreditTransfer)
                    {
                        m_sPurpCd = aPaymt?.m_sPurpCd;
                    }
                    break;

                case PaymtSchemeType.SepaDirectDebitCore:
                case PaymtSchemeType.SepaDirectDebitB2B:
                    m_sPayeeAcctNo = aPaymtTemplate.IBAN;
                    m_sPayeeBankCode = aPaymtTemplate.BIC;

                    m_aPaymtPurpose.BreakLines(Paymt.MAXPAYMTPURPOSECHARS, 0);
                    
                    m_sCurrencyCode = "EUR";
                    m_sPayeeCountryCode = aPaymtTemplate.CountryCode;

                    //note that mandate will be overwritten if this Paymt is assigned a new template!
                    m_sMandateId = aPaymtTemplate.MandateId;
                    // The mandate signature date comes from the template, but the creditor ID and
                    // sequence type are only taken from a Paymt template and stay null otherwise.
                    m_tMandateDateOfSignature = aPaymtTemplate.MandateDateOfSignature;
                    m_sCreditorId = aPaymt?.m_sCreditorId;
                    m_sSqTp = aPaymt?.m_sSqTp;
                    break;

                case PaymtSchemeType.DtausCreditTransfer:
                    // DTAUS needs domestic identifiers. For a template whose account is a valid
                    // German IBAN, DomesticAcctNo and DomesticBankCode extract them from it; for a
                    // foreign IBAN they are null.
                    m_sPayeeAcctNo = aPaymtTemplate.DomesticAcctNo;
                    m_sPayeeBankCode = aPaymtTemplate.DomesticBankCode;

                    // DTAUS text is rewrapped to 27 characters per line and at most
                    // MAXPAYMTPURPOSELINES lines, and the currency and country are fixed to DEM
                    // and DE.
                    m_aPaymtPurpose.BreakLines(27, Paymt.MAXPAYMTPURPOSELINES);
                    m_sCurrencyCode = "DEM";
                    m_sPayeeCountryCode = "DE";
                    break;

                case PaymtSchemeType.DtazvCreditTransfer:
                case PaymtSchemeType.GbicForeignCreditTransfer:
                    // Foreign transfers prefer IBAN and BIC and fall back to the domestic values;
                    // purpose becomes at most 4 lines of 35 characters, and payee and bank
                    // addresses are copied for the DTAZV name blocks.
                    m_sPayeeAcctNo = aPaymtTemplate.IBAN ?? aPaymtTemplate.DomesticAcctNo;
                    m_sPayeeBankCode = aPaymtTemplate.BIC ?? aPaymtTemplate.DomesticBankCode;

                    m_aPaymtPurpose.BreakLines(Paymt.MAXADDRESSLINELENGTH, 4);

                    m_sCurrencyCode = aPaymtTemplate.CurrencyCode;
                    m_sPayeeCountryCode = aPaymtTemplate.CountryCode;

                    m_sPayeeStreetName = aPaymtTemplate.StreetName;
                    m_sPayeeTownName = aPaymtTemplate.TownName;

                    m_sPayeeBankName = aPaymtTemplate.BankName;
                    m_sPayeeBankStreetName = aPaymtTemplate.BankStreetName;
                    m_sPayeeBankTownName = aPaymtTemplate.BankTownName;

                    // Cost bearer, remittance method and instruction exist only on a Paymt
                    // template, so a plain template leaves them at their defaults.
                    if (aPaymt != null)
                    {
                        m_nCostBearer = aPaymt.CostBearer;
                        m_sIntRemittMethod = aPaymt.IntRemittMethod;
                        m_sIntRemittInstruction = aPaymt.IntRemittInstruction;
                    }
                    break;

                case PaymtSchemeType.Null:
                case PaymtSchemeType.UserExpense:
                case PaymtSchemeType.UserIncome:
                    // Only identifiers are copied here. Currency stays null, so for the user
                    // schemes the CurrencyCode getter falls back to the owner account's currency.
                    m_sPayeeAcctNo = aPaymtTemplate.IBAN ?? aPaymtTemplate.DomesticAcctNo;
                    m_sPayeeBankCode = aPaymtTemplate.BIC ?? aPaymtTemplate.DomesticBankCode;
                    break;
            }
        }

        #endregion

        #region Persistence Interface

        /// <summary>
        /// Reads a record in exactly the order WriteBin writes it, after the base class data. A
        /// field added, removed or reordered on one side must be mirrored on the other, or every
        /// following field is read from the wrong bytes.
        /// </summary>
        protected Paymt(Model aModel, Acct aAcct, PersistBinData aBinData)
            : base(aModel, aBinData)
        {
            m_aAcct = aAcct;

            //
            // always
            //

            byte nSchCls;
            {
                byte btFlagsAndSchCls = aBinData.ReadByte();

                // The first byte packs the scheme class into the high nibble and the debit flag
                // into bit 0; bits 1 to 3 are not read.
                nSchCls = (byte)(btFlagsAndSchCls >> 4);
                m_fDebit = (btFlagsAndSchCls & 0x01) != 0;
            }

            m_dAmount = aBinData.ReadDecimal();
            m_sCurrencyCode = aBinData.ReadCode(3);

            m_sPayeeName = aBinData.ReadString();

            m_sPayeeAcctNo = aBinData.ReadString();
            m_sPayeeBankCode = aBinData.ReadString();

            m_sPayeeCountryCode = aBinData.ReadCode(2);

            // The purpose was stored as one string joined with "\n" and is split back into lines
            // here. It is used as is or parsed for tags, depending on the branch below.
            SwiftTextLines vPaymtPurpose = new SwiftTextLines(aBinData.ReadString(), true); // still a temp variable

            m_tScheduledDate = aBinData.ReadSwiftDate();

            m_sOrderID = aBinData.ReadString();

            string sUserCategoryName = aBinData.ReadString();
            // The category path is normalised on load, so differently spelled paths compare equal
            // afterwards.
            m_sUserCategory = Category.NormalizeFullName(sUserCategoryName);

            // With no further chunks the record ends after the category. SEPA references such as
            // EREF+ or MREF+ are then recovered from tagged purpose lines, and the scheme stays
            // Null until the Type switch below derives it.
            if (!aBinData.MoreChunks)
            {
                //
                // for LiteDb version 1.0.0 or earlier can have SEPA purpose lines embedded
                //
                _SetSepaPaymtPurpose(vPaymtPurpose, (PaymtClass)nSchCls, m_fDebit);
            }
            else
            {
                //
                // since version 1.0.1 all SEPA tags are partitioned into individual fields
                //

                m_aPaymtPurpose = vPaymtPurpose;

                m_sPayeeStreetName = aBinData.ReadString();
                m_sPayeeTownName = aBinData.ReadString();

                m_sEndToEndId = aBinData.ReadString();
                m_sPmtInfId = aBinData.ReadString();

                m_sPurpCd = aBinData.ReadString();
                m_sCtgyPurpCd = aBinData.ReadString();

                m_sMandateId = aBinData.ReadString();

                m_tMandateDateOfSignature = aBinData.ReadSwiftDate();

                m_sCreditorId = aBinData.ReadString();

                m_sLclInstrmCd = aBinData.ReadString();
                m_sSqTp = aBinData.ReadString();

                m_sUltimatePayeeName = aBinData.ReadString();

                // One byte for the cost bearer and four for its account OID, matching WriteByte
                // and WriteInt32 in WriteBin.
                m_nCostBearer = (IntRemittCostBearer)aBinData.ReadByte();
                m_nCostBearerAcctOID = aBinData.ReadInt32();

                m_sIntRemittMethod = aBinData.ReadString();
                m_sIntRemittInstruction = aBinData.ReadString();

                m_sPayeeBankName = aBinData.ReadString();
                m_sPayeeBankStreetName = aBinData.ReadString();
                m_sPayeeBankTownName = aBinData.ReadString();

                m_nPaymtSchemeType = (PaymtSchemeType)aBinData.ReadInt32();
            }

            // Type is the derived class's override, called here while this base constructor runs,
            // so it must not rely on fields the derived constructor sets later. Statement entries
            // and pay checks never keep a scheme; standing payments without a stored scheme derive
            // one from the class nibble, the debit flag and the local instrument code.
            switch(Type)
            {
                case PaymtType.None:
                case PaymtType.StatementEntry:
                case PaymtType.PayCheck:
                    m_nPaymtSchemeType = PaymtSchemeType.Null;
                    break;

                case PaymtType.StandingExpense:
                case PaymtType.StandingIncome:
                    if (m_nPaymtSchemeType == PaymtSchemeType.Null)
                    {
                        m_nPaymtSchemeType = PaymtSchemeTypeExtensions.DerivePaymtSchemeType(
                                (PaymtClass)nSchCls, m_fDebit, m_sLclInstrmCd);
                    }
                    break;
            }

        }

        /// <summary>
        /// Writes the layout that the persistence constructor reads: the fixed fields, then every
        /// extended field, ending with the scheme type.
        /// </summary>
        internal override void WriteBin(PersistBinData aBinData)
        {
            base.WriteBin(aBinData);

            //
            // always
            //

            int nSchCls = (int)PaymtSchemeClass;

            // Example: if PaymtSchemeClass casts to 3 and Debit is true, the byte is (3 << 4) | 1
            // = 0x31; the reader gets 0x31 >> 4 = 3 and 0x31 & 1 = 1. The class value must fit in
            // four bits.
            nSchCls = nSchCls << 4;
            nSchCls |= Debit ? 0x01 : 0x00;

            aBinData.WriteByte((byte)nSchCls);

            aBinData.WriteDecimal(m_dAmount);
            aBinData.WriteCode(m_sCurrencyCode, 3);

            aBinData.WriteString(this.PayeePayerName);

            aBinData.WriteString(m_sPayeeAcctNo);
            aBinData.WriteString(m_sPayeeBankCode);

            aBinData.WriteCode(m_sPayeeCountryCode, 2);

            // Lines are joined with "\n" so that the reader can split the string back into lines.
            aBinData.WriteString(m_aPaymtPurpose.Join("\n"));

            aBinData.WriteSwiftDate(m_tScheduledDate);

            aBinData.WriteString(m_sOrderID);

            aBinData.WriteString(m_sUserCategory);

            aBinData.WriteString(m_sPayeeStreetName);
            aBinData.WriteString(m_sPayeeTownName);

            aBinData.WriteString(m_sEndToEndId);
            aBinData.WriteString(m_sPmtInfId);

            aBinData.WriteString(m_sPurpCd);
            aBinData.WriteString(m_sCtgyPurpCd);

            aBinData.WriteString(m_sMandateId);

            aBinData.WriteSwiftDate(m_tMandateDateOfSignature);

            aBinData.WriteString(m_sCreditorId);

            aBinData.WriteString(m_sLclInstrmCd);
            aBinData.WriteString(m_sSqTp);

            aBinData.WriteString(m_sUltimatePayeeName);

            aBinData.WriteByte((byte)m_nCostBearer);
            aBinData.WriteInt32(m_nCostBearerAcctOID);

            aBinData.WriteString(m_sIntRemittMethod);
            aBinData.WriteString(m_sIntRemittInstruction);

            aBinData.WriteString(m_sPayeeBankName);
            aBinData.WriteString(m_sPayeeBankStreetName);
            aBinData.WriteString(m_sPayeeBankTownName);

            aBinData.WriteInt32((int)m_nPaymtSchemeType);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Decides how the persistence constructor treats the stored scheme and whether Repair
        /// resets the currency.
        /// </summary>
        public abstract PaymtType Type
        {
            get;
        }

        public Acct Acct
        {
            get { return m_aAcct; }
            set { m_aAcct = value; }
        }

        public virtual bool IsLocal
        {
            get { return false; }
        }

        #endregion

        #region Type/Scheme

        /// <summary>
        /// Marks dirty only on a real change. A new scheme also changes what Debit, CurrencyCode,
        /// LocalInstrumentCode, CostBearer and IntRemittMethod report, even though the underlying
        /// fields stay the same.
        /// </summary>
        public PaymtSchemeType SchemeType
        {
            get { return m_nPaymtSchemeType; }
            set {
                if (value != m_nPaymtSchemeType)
                {
                    m_nPaymtSchemeType = value;
                    SetDirty("SchemeType", false);
                }
            }
        }

        public string ServiceLevelCode
        {
            get
            {
                string slvlCode = null;

                // Maps the scheme to its service level code; Null and any unlisted scheme get
                // "ANY", the same as the user schemes.
                switch (m_nPaymtSchemeType)
                {
                    case PaymtSchemeType.UserExpense:
                    case PaymtSchemeType.UserIncome:
                        slvlCode = "ANY";
                        break;
                    case PaymtSchemeType.DtausCreditTransfer:
                        slvlCode = "IZV";
                        break;
                    case PaymtSchemeType.DtazvCreditTransfer:
                        slvlCode = "AZV";
                        break;
                    case PaymtSchemeType.GbicForeignCreditTransfer:
                        slvlCode = "NURG";
                        break;
                    case PaymtSchemeType.SepaCreditTransfer:
                    case PaymtSchemeType.SepaDirectDebitCore:
                    case PaymtSchemeType.SepaDirectDebitB2B:
                    case PaymtSchemeType.SepaInstantCreditTransfer:
                        slvlCode = "SEPA";
                        break;
                    case PaymtSchemeType.GbicUrgentCreditTransfer:
                        slvlCode = "URGP";
                        break;
                    default:
                        slvlCode = "ANY";
                        break;
                }

                return slvlCode;
            }
        }

        public PaymtClass PaymtSchemeClass
        {
            // Recomputed from the scheme on every read; WriteBin stores it in the high nibble of
            // the flags byte and _WriteOrderXml dispatches on it.
            get => PaymtSchemeTypeExtensions.DerivePaymtClass(m_nPaymtSchemeType);
        }

        #endregion

        public override string ListPrimaryText
        {
            get 
            {
                // The ultimate party's name is preferred over the payee name; when ToTitleCaps
                // returns null the object's Caption is shown instead.
                string sText = Util.ToTitleCaps(m_sUltimatePayeeName ?? m_sPayeeName);
                if (sText == null)
                    sText = Caption;
                
                return sText;
            }
        }

        public override string ListSecondaryText
        {
            get 
            {
                // Read through UserCategory, which is null for batch masters, so a master row
                // shows its purpose text instead of a category.
                string sText = this.UserCategory;
                if (sText != null)
                {
                    sText = Categories.FormatCategoryForGrid(sText);
                }
                else
                {
                    sText = this.PaymtPurposeDisplayString;
                }
                return sText;
            }
        }

        public override bool Debit
        {
            get 
            {
                // With a scheme set, the direction comes from the scheme's IsDebit and m_fDebit is
                // ignored.
                if (m_nPaymtSchemeType == PaymtSchemeType.Null)
                    return m_fDebit;
                return m_nPaymtSchemeType.IsDebit();
            }
            set 
            { 
                // Only effective while the scheme is Null; otherwise the assignment is silently
                // dropped. The old signed value is captured before the flip and OnDecValueChanged
                // is skipped when it was zero, for example while Amount is still 0.
                if (m_nPaymtSchemeType == PaymtSchemeType.Null && value != m_fDebit)
                {
                    decimal dValue = this.DecValue;     // oldest value
                    m_fDebit = value;
                    if (dValue != 0.0m)                 // newest value
                        OnDecValueChanged(dValue);
                    SetDirty("Debit", false);
                }
            }
        }

        public bool IsIncome
        {
            get { return !this.Debit; }
        }

        public bool IsExpense
        {
            get { return this.Debit; }
        }

        public override decimal Amount
        {
            get { return m_dAmount; }
            set
            {
                // Negative amounts throw; direction lives in Debit. The old DecValue is read
                // before storing, so an override of OnDecValueChanged gets the previous value and
                // can compute a delta, e.g. 50 to 80 on a debit passes the old value based on 50.
                if (value < 0.0m)
                    throw new ArgumentOutOfRangeException();
                if (value != m_dAmount)
                {
                    decimal dValue = this.DecValue;     // oldest value
                    m_dAmount = value;
                    OnDecValueChanged(dValue);          // newest value
                    SetDirty("Amount", false);
                }
            }
        }

        public override string CurrencyCode
        {
            get
            {
                // A stored code always wins. Without one, DTAUS reports DEM, the SEPA schemes EUR,
                // the user schemes the owner account's currency (null without an account), and
                // every other scheme null.
                if (!String.IsNullOrEmpty(m_sCurrencyCode))
                    return m_sCurrencyCode;
                switch (m_nPaymtSchemeType)
                {
                    default:
                        return m_sCurrencyCode;
                    case PaymtSchemeType.DtausCreditTransfer:
                        return "DEM";
                    case PaymtSchemeType.SepaCreditTransfer:
                    case PaymtSchemeType.SepaDirectDebitCore:
                    case PaymtSchemeType.SepaDirectDebitB2B:
                    case PaymtSchemeType.SepaInstantCreditTransfer:
                        return "EUR";
                    case PaymtSchemeType.UserExpense:
                    case PaymtSchemeType.UserIncome:
                        return this.Acct?.CurrencyCode;
                }
            }
            set
            {
                // Input is trimmed; storing null clears the code so the scheme fallback applies
                // again.
                string sCurrencyCode = Galvira.FinModel.Model.Trim(value);
                if (sCurrencyCode != m_sCurrencyCode)
                {
                    m_sCurrencyCode = sCurrencyCode;
                    SetDirty("CurrencyCode", false);
                }
            }
        }

        // for custom implementations, if m_sCurrencyCode cannot be recovered from scheme type
        protected void EnforceCurrencyCode(string sCurrencyCode)
        {
            // Sets the code without trimming and without marking the object dirty.
            m_sCurrencyCode = sCurrencyCode;
        }

        /// <summary>
        /// Returns the Amount converted to the owner account's currency.
        /// </summary>
        /// <returns>
        /// Value in the owner account's currency or zero if there income/expense was not specified (<see cref="Amount"/> is zero).
        /// </returns>
        public decimal DecValueInAcctCurrency()
        {
            // Requires an owner account, since its currency is read without a null check.
            return this.DecValueInCurrency(m_aAcct.CurrencyCode);
        }

        public string PayeePayerName
        {
            get { return m_sPayeeName; }
            set
            {
                // The trimmed name is compared with the old one, and the digest cache is cleared
                // so that the next read of PayeePayerNameDigest recomputes it.
                string sPayeeName = Galvira.FinModel.Model.Trim(value);
                if (sPayeeName != m_sPayeeName)
                {
                    m_sPayeeName = sPayeeName;
                    m_sPayeeNameDigest = null;
                    SetDirty("PayeePayerName", false);
                }
            }
        }

        /// <summary>
        /// Lazily computed Ai.NameDigest of the payee name; null means not yet computed or no name.
        /// The PayeePayerName setter clears it.
        /// </summary>
        private string m_sPayeeNameDigest = null;

        public string PayeePayerNameDigest
        {
            get
            {
                if (m_sPayeeNameDigest == null && m_sPayeeName != null)
                {
                    m_sPayeeNameDigest = Ai.NameDigest(m_sPayeeName);
                }
                return m_sPayeeNameDigest;
            }
        }

        public string PayeePayerStreetName
        {
            get { return m_sPayeeStreetName; }
            set
            {
                string sValue = Galvira.FinModel.Model.Trim(value);
                if (sValue != m_sPayeeStreetName)
                {
                    m_sPayeeStreetName = sValue;
                    SetDirty("PayeePayerStreetName", false);
                }
            }
        }

        public string PayeePayerTownName
        {
            get { return m_sPayeeTownName; }
            set
            {
                string sValue = Galvira.FinModel.Model.Trim(value);
                if (sValue != m_sPayeeTownName)
                {
                    m_sPayeeTownName = sValue;
                    SetDirty("PayeePayerTownName", false);
                }
            }
        }

        public string PayeePayerAcctNo
        {
            get { return m_sPayeeAcctNo; }
            set
            {
                // Account numbers, bank codes and creditor IDs go through Model.Squeeze, whereas
                // names and addresses go through Model.Trim.
                string sAcctNo = Galvira.FinModel.Model.Squeeze(value);
                if (sAcctNo != m_sPayeeAcctNo)
                {
                    m_sPayeeAcctNo = sAcctNo;
                    SetDirty("PayeePayerAcctNo", false);
                }
            }
        }

        public string PayeePayerBankCode
        {
            get { return m_sPayeeBankCode; }
            set
            {
                string sBankCode = Galvira.FinModel.Model.Squeeze(value);
                if (sBankCode != m_sPayeeBankCode)
                {
                    m_sPayeeBankCode = sBankCode;
                    SetDirty("PayeePayerBankCode", false);
                }
            }
        }

        public string PayeePayerCountryCode
        {
            get
            {
                // Order of preference: the stored code, then the country of a valid BIC, then the
                // country of a valid IBAN, else null. Example: no stored code, an invalid BIC and
                // a valid IBAN give the IBAN's country.
                if (!String.IsNullOrEmpty(m_sPayeeCountryCode))
                    return m_sPayeeCountryCode;
                if (SepaBIC.IsValid(m_sPayeeBankCode))
                    return SepaBIC.GetCountryCode(m_sPayeeBankCode);
                if (SepaIBAN.IsValid(m_sPayeeAcctNo))
                    return SepaIBAN.GetCountryCode(m_sPayeeAcctNo);
                return null;
            }
            set
            {
                string sCountryCode = Galvira.FinModel.Model.Trim(value);
                if (sCountryCode != m_sPayeeCountryCode)
                {
                    m_sPayeeCountryCode = sCountryCode;
                    SetDirty("PayeePayerCountryCode", false);
                }
            }
        }

        public SwiftTextLines PaymtPurpose
        {
            get { return m_aPaymtPurpose; }
            set
            {
                // Null becomes an empty list. TrimLines runs on the instance passed in, which is
                // then kept, so the caller's list is trimmed and becomes owned by this payment.
                SwiftTextLines aPaymtPurpose = value ?? new SwiftTextLines();
                aPaymtPurpose.TrimLines();
                if (m_aPaymtPurpose != aPaymtPurpose)
                {
                    m_aPaymtPurpose = aPaymtPurpose;
                    SetDirty("PaymtPurpose", false);
                }
            }
        }

        public string PaymtPurposeText
        {
            // Lines are joined with the platform newline; the result is null only when the list
            // itself is null.
            get { return m_aPaymtPurpose?.Join(Environment.NewLine); }
        }

        public void SetPaymtPurpose(string sPaymtPurpose)
        {
            // Parses free text into separate fields. Between BeginUpdate and EndUpdate the setters
            // for EndToEndId, PmtInfId, MandateId, CreditorId and PaymtPurpose run as one update.
            // Null or empty text clears the purpose but leaves the reference fields untouched.
            SwiftTextLines aPaymtPurpose = new SwiftTextLines();

            this.BeginUpdate();

            if (!String.IsNullOrEmpty(sPaymtPurpose))
            {
                foreach (KeyValuePair<string, string> pair in SwiftSepaTags.SplitSepaTags(sPaymtPurpose))
                {
                    string sKey = pair.Key;
                    string sText = pair.Value;

                    switch (sKey)
                    {
                        // Untagged text and SVWZ+ become purpose lines; for example, if
                        // SplitSepaTags yields ("EREF+", "ABC") and ("SVWZ+", "Rent"), EndToEndId
                        // becomes "ABC" and the purpose holds the single line "Rent".
                        case "":
                        case "SVWZ+":
                            aPaymtPurpose.AddLine(sText);
                            break;
                        case "EREF+":
                            this.EndToEndId = sText;
                            break;
                        case "KREF+":
                            this.PmtInfId = sText;
                            break;
                        case "MREF+":
                            this.MandateId = sText;
                            break;
                        case "CRED+":
                            this.CreditorId = sText;
                            break;
                        default:
                            // Unknown tags stay in the purpose with their tag prefix, so the
                            // information is kept.
                            aPaymtPurpose.AddLine(sKey + sText);
                            break;
                    }
                }
            }

            PaymtPurpose = aPaymtPurpose;

            this.EndUpdate();
        }


        /// <summary>
        /// Creates the payment purpose lines describing a batch entry.
        /// </summary>
        public SwiftTextLines CreateBatchPaymtPurpose(int nCount)
        {
            // Builds up to three lines: a localised label for credit transfer or direct debit
            // schemes (other schemes get none), the PmtInfId when set, and a count line when
            // nCount is above zero. LoadCamtEntry uses it for batch entries without remittance
            // text.
            SwiftTextLines aPaymtPurpose = new SwiftTextLines();

            switch (this.SchemeType)
            {
                case PaymtSchemeType.DtazvCreditTransfer:
                case PaymtSchemeType.SepaCreditTransfer:
                case PaymtSchemeType.GbicForeignCreditTransfer:
                    aPaymtPurpose.AddLine(Txt.Get("Paymt_BatchCreditTransfer"));
                    break;

                case PaymtSchemeType.SepaDirectDebitCore:
                case PaymtSchemeType.SepaDirectDebitB2B:
                    aPaymtPurpose.AddLine(Txt.Get("Paymt_BatchDirectDebit"));
                    break;
            }

            if (m_sPmtInfId != null)
            {
                aPaymtPurpose.AddLine(m_sPmtInfId);
            }

            if (nCount > 0)
            {
                aPaymtPurpose.AddLine(Txt.Format("Paymt_BatchCount", nCount));
            }

            return aPaymtPurpose;
        }

        public void AppendPaymtPurpose(string sPaymtPurposeLine)
        {
            // Creates the list if missing and adds the text with AddText rather than AddLine; the
            // object is marked dirty even when the text is empty.
            if (m_aPaymtPurpose == null)
                m_aPaymtPurpose = new SwiftTextLines();
            m_aPaymtPurpose.AddText(sPaymtPurposeLine);
            SetDirty("PaymtPurpose", false);
        }

        public string PaymtPurposeDisplayString
        {
            get 
            {
                // The lines are packed into one string and runs of spaces are collapsed for
                // display; the purpose list must not be null.
                return Util.CoalesceSpaces(m_aPaymtPurpose.Pack(), false);
            }
        }

        public SwiftDate ScheduledDate
        {
            get { return m_tScheduledDate; }
            set 
            { 
                if (value != m_tScheduledDate)
                {
                    m_tScheduledDate = value;
                    // Unlike the other property setters, this one passes true as SetDirty's second
                    // argument.
                    SetDirty("ScheduledDate", true);
                }
            }
        }

        public string ScheduledDateString
        {
            get
            {
                if (!m_tScheduledDate.IsNull)
                    return m_tScheduledDate.ToDateTime().ToShortDateString();
                return string.Empty;
            }
        }

        internal void InternalSetScheduledDate(SwiftDate tScheduledDate)
        {
            // Sets the date without marking the object dirty, for internal callers.
            m_tScheduledDate = tScheduledDate;
        }

        public virtual DateTime Date
        {
            // Derived classes may override it; CreateSepaPaymentInformation uses it as the
            // requested execution or collection date and treats DateTime.MinValue as no date.
            get => SortByDate.Date;
        }

        public string OrderID
        {
            get { return m_sOrderID; }
            set 
            { 
                string sValue = Galvira.FinModel.Model.Trim(value);
                if (sValue != m_sOrderID)
                {
                    m_sOrderID = sValue;
                    SetDirty("OrderID", false);
                }
            }
        }

        //
        // SEPA
        //

        public string EndToEndId
        {
            get { return m_sEndToEndId; }
            set 
            { 
                string sValue = Galvira.FinModel.Model.Trim(value);
                if (sValue != m_sEndToEndId)
                {
                    m_sEndToEndId = sValue;
                    SetDirty("EndToEndId", false);
                }
            }
        }

        public virtual string PmtInfId
        {
            get { return m_sPmtInfId; }
            set 
            {
                // Normalised through SepaUtil.TrimReference, the same function the camt loader
                // applies to incoming references.
                string sValue = SepaUtil.TrimReference(value);
                if (sValue != m_sPmtInfId)
                {
                    m_sPmtInfId = sValue;
                    SetDirty("PmtInfId", false);
                }
            }
        }

        public string MandateId
        {
            get { return m_sMandateId; }
            set 
            { 
                string sValue = Galvira.FinModel.Model.Trim(value);
                if (m_sMandateId != sValue)
                {
                    m_sMandateId = sValue;
                    SetDirty("MandateId", false);
                }
            }
        }

        public SwiftDate MandateDateOfSignature
        {
            get { return m_tMandateDateOfSignature; }
            set
            {
                if (m_tMandateDateOfSignature != value)
                {
                    m_tMandateDateOfSignature = value;
                    SetDirty("MandateDateOfSignature", false);
                }
            }
        }

        public string CreditorId
        {
            get { return m_sCreditorId; }
            set 
            { 
                string sValue = Galvira.FinModel.Model.Squeeze(value);
                if (sValue != m_sCreditorId)
                {
                    m_sCreditorId = sValue;
                    SetDirty("CreditorId", false);
                }
            }
        }

        public string PurposeCode
        {
            get { return m_sPurpCd; }
            set
            {
                // Purpose and category purpose codes are stored exactly as given, without
                // trimming.
                if (value != m_sPurpCd)
                {
                    m_sPurpCd = value;
                    SetDirty("PurposeCode", false);
                }
            }
        }

        public string CategoryPurposeCode
        {
            get { return m_sCtgyPurpCd; }
            set
            {
                if (value != m_sCtgyPurpCd)
                {
                    m_sCtgyPurpCd = value;
                    SetDirty("CategoryPurposeCode", false);
                }
            }
        }

        public string LocalInstrumentCode
        {
            get
            {
                // Direct debit Core, B2B and instant transfers report fixed codes whatever is
                // stored, the DTAUS, DTAZV and GBIC schemes report null, and SEPA credit transfer
                // and other schemes report the stored value.
                switch (m_nPaymtSchemeType)
                {
                    case PaymtSchemeType.SepaCreditTransfer:
                        return m_sLclInstrmCd;
                    case PaymtSchemeType.SepaDirectDebitCore:
                        return "CORE";
                    case PaymtSchemeType.SepaDirectDebitB2B:
                        return "B2B";
                    case PaymtSchemeType.SepaInstantCreditTransfer:
                        return "INST";
                    case PaymtSchemeType.DtausCreditTransfer:
                    case PaymtSchemeType.DtazvCreditTransfer:
                    case PaymtSchemeType.GbicUrgentCreditTransfer:
                    case PaymtSchemeType.GbicForeignCreditTransfer:
                        return null;
                    default:
                        return m_sLclInstrmCd;
                }
            }
            set
            {
                // The setter always stores the value, so it is persisted even while the getter
                // overrides it for the current scheme.
                if (value != m_sLclInstrmCd)
                {
                    m_sLclInstrmCd = value;
                    SetDirty("LocalInstrumentCode", false);
                }
            }
        }

        public virtual string SequenceType
        {
            get { return m_sSqTp; }
            set
            {
                if (value != m_sSqTp)
                {
                    m_sSqTp = value;
                    SetDirty("SequenceType", false);
                }
            }
        }

        public string UltimatePayeePayerName
        {
            get { return m_sUltimatePayeeName; }
            set
            {
                string sUltimatePayeeName = Galvira.FinModel.Model.Trim(value);
                if (sUltimatePayeeName != m_sUltimatePayeeName)
                {
                    m_sUltimatePayeeName = sUltimatePayeeName;
                    SetDirty("UltimatePayeePayerName", false);
                }
            }
        }

        public string PrimaryPayeePayerName
        {
            // Ultimate name first, payee name as fallback; CreateOrderText uses it for the first
            // line.
            get { return m_sUltimatePayeeName ?? m_sPayeeName; }
        }

        //
        // IntRemitt
        //

        public string IntRemittMethod
        {
            get 
            { 
                // Reported only for DtazvCreditTransfer, so GbicForeignCreditTransfer reads null
                // here although CostBearer is visible for it.
                if (m_nPaymtSchemeType != PaymtSchemeType.DtazvCreditTransfer)
                    return null;

                return m_sIntRemittMethod; 
            }

            set
            {
                if (value != m_sIntRemittMethod)
                {
                    m_sIntRemittMethod = value;
                    SetDirty("IntRemittMethod", false);
                }
            }
        }

        public string IntRemittInstruction
        {
            get 
            { 
                return m_sIntRemittInstruction; 
            }

            set
            {
                string sInstruction = Galvira.FinModel.Model.Trim(value);
                if (m_sIntRemittInstruction != sInstruction)
                {
                    m_sIntRemittInstruction = sInstruction;
                    SetDirty("IntRemittInstruction", false);
                }
            }
        }

        public IntRemittCostBearer CostBearer
        {
            get
            {
                // Visible for DTAZV and GBIC foreign transfers only; for other schemes it reads
                // Null while the stored value is kept.
                if (m_nPaymtSchemeType != PaymtSchemeType.DtazvCreditTransfer && m_nPaymtSchemeType != PaymtSchemeType.GbicForeignCreditTransfer) 
                    return IntRemittCostBearer.Null; 
                return m_nCostBearer; 
            }
            set
            {
                if (value != m_nCostBearer)
                {
                    m_nCostBearer = value;
                    SetDirty("CostBearer", false);
                }
            }
        }

        public string CostBearerCode
        {
            // Converts between the enum and its code in both directions, through the same
            // CostBearer property.
            get { return IntRemittCostBearerConverter.ToCode(this.CostBearer); }
            set { this.CostBearer = IntRemittCostBearerConverter.FromCode(value); }
        }

        public int CostBearerAcctOID
        {
            get { return m_nCostBearerAcctOID; }
            set
            {
                if (value != m_nCostBearerAcctOID)
                {
                    m_nCostBearerAcctOID = value; 
                    SetDirty("CostBearerAcctOID", false);
                }
            }
        }

        public Acct CostBearerAcct
        {
            // Looked up in Model.Accts on every read; nothing is cached.
            get { return Model.Accts.GetAcct(m_nCostBearerAcctOID); }
        }

        public string PayeePayerBankName
        {
            get
            {
                string sBankName = m_sPayeeBankName;
                // Without a stored name, the bank directory is searched by country and bank code
                // first and then by the IBAN captured from the account number; the found name is
                // returned without being stored.
                if (sBankName == null)
                {
                    SepaBankInfo aBankInfo = Model.BankInfoService.FindBankInfo(this.PayeePayerCountryCode, this.PayeePayerBankCode) ??
                        Model.BankInfoService.FindBankInfo(SepaIBAN.TryCapture(m_sPayeeAcctNo));
                    sBankName = aBankInfo?.BankName;
                }
                return sBankName;
            }
            set
            {
                string sBankName = Galvira.FinModel.Model.Trim(value);
                if (sBankName != m_sPayeeBankName)
                {
                    m_sPayeeBankName = sBankName;
                    SetDirty("PayeePayerBankName", false);
                }
            }
        }

        public string PayeePayerBankAddressStreet
        {
            get { return m_sPayeeBankStreetName; }
            set
            {
                string sValue = Galvira.FinModel.Model.Trim(value);
                if (sValue != m_sPayeeBankStreetName)
                {
                    m_sPayeeBankStreetName = sValue;
                    SetDirty("PayeePayerBankAddressStreet", false);
                }
            }
        }

        public string PayeePayerBankAddressCity
        {
            get { return m_sPayeeBankTownName; }
            set
            {
                string sValue = Galvira.FinModel.Model.Trim(value);
                if (sValue != m_sPayeeBankTownName)
                {
                    m_sPayeeBankTownName = sValue;
                    SetDirty("PayeePayerBankAddressCity", false);
                }
            }
        }

        public string PayeePayerBankCountry
        {
            get
            {
                // A valid BIC decides the bank's country; otherwise the payee's country, with its
                // own fallbacks, is used.
                if (SepaBIC.IsValid(m_sPayeeBankCode))
                    return SepaBIC.GetCountryCode(m_sPayeeBankCode);
                return this.PayeePayerCountryCode;
            }
        }

        /// <summary>
        /// Gets or sets the payment's user-level category.
        /// </summary>
        /// <remarks>
        /// <para>
        /// User-level categories are defined in the <see cref="CategoriesCollection"/> descendant that is pointed to by <see cref="Model.Categories"/>.
        /// </para>
        /// </remarks>
        public virtual string UserCategory
        {
            get
            {
                // Batch masters never report a category, even when one is stored.
                return IsBatchMaster ? null : m_sUserCategory;
            }
            set
            {
                SetUserCategory(value);
            }
        }

        public Category SetUserCategory(string sUserCategory)
        {
            // With a category table present, the input is resolved and the stored value becomes
            // the resolved full name, or null if it cannot be resolved; without a table the input
            // is stored as given. Returns the resolved category, or null.
            Category aCat = null;

            // table may not exist, i.e. for ancillary operations
            if (this.Model.Categories != null)
            {
                aCat = this.Model.Categories.ResolveCategory(sUserCategory);
                sUserCategory = aCat?.FullName;
            }

            if (sUserCategory != m_sUserCategory)
            {
                m_sUserCategory = sUserCategory;
                this.SetDirty("UserCategory", false);
            }

            return aCat;
        }

        public virtual void SelectCategory(Category aCat)
        {
            // A null category clears the user category.
            this.UserCategory = aCat?.FullName;
        }

        #region Investigations

        public void LoadStmtLine(SwiftStatementLine aStmtLine)
        {
            // Loads an MT940 statement line. Debit is set through the property, so it only takes
            // effect while the scheme is Null; all other fields are written directly and
            // SetDirty(false) ends the load.
            _ = this.DecValue;     // oldest value

            this.Debit = aStmtLine.IsDebit;

            m_dAmount = aStmtLine.Amount.Value;
            // Cleared so that CurrencyCode falls back by scheme, which for user schemes is the
            // owner account's currency.
            m_sCurrencyCode = null;

            // Names and purpose may arrive in DTA encoding and are converted by
            // _ConvertDtaEncoding before being stored.
            m_sPayeeName = _ConvertDtaEncoding(Galvira.FinModel.Model.Trim(aStmtLine.PayeePayerName));

            m_sPayeeAcctNo = Galvira.FinModel.Model.Trim(aStmtLine.PayeePayerAcctNo);
            m_sPayeeBankCode = Galvira.FinModel.Model.Trim(aStmtLine.PayeePayerBankCode);

            string sInputString = aStmtLine.SepaPaymtPurpose;

            sInputString = _ConvertDtaEncoding(sInputString);

            m_aPaymtPurpose = new SwiftTextLines(sInputString, true);

            {
                string sEndToEndId = Galvira.FinModel.Model.Trim(aStmtLine.EndToEndId);
                // "NOTPROVIDED" and "NONREF" are placeholders used in statements and are stored as
                // null.
                if (sEndToEndId == "NOTPROVIDED")
                    sEndToEndId = null;
                m_sEndToEndId = sEndToEndId;
            }

            {
                string sOwnerRef = Galvira.FinModel.Model.Trim(aStmtLine.OwnerRef);
                if (sOwnerRef == "NONREF")
                    sOwnerRef = null;
                m_sPmtInfId = sOwnerRef;
            }

            m_sMandateId = Galvira.FinModel.Model.Trim(aStmtLine.MandateId);
            m_sCreditorId = Galvira.FinModel.Model.Trim(aStmtLine.CreditorId);

            string sUltimatePayeeName = null;
            // Debit/credit of official account vs MT940 item
            bool fIsDebit = aStmtLine.IsDebit;

            AcctStmtEntryTranCode nTranCode = AcctStmtEntryHelper.GetTranCodeFromStmtLine(aStmtLine);
            // For Debit and CardPayment transaction codes a debit line takes the ultimate
            // originator and a credit line the ultimate payee; for any other code the choice is
            // reversed.
            if (nTranCode == AcctStmtEntryTranCode.Debit || nTranCode == AcctStmtEntryTranCode.CardPayment)
            {
                sUltimatePayeeName = fIsDebit ? aStmtLine.UltimateOriginatorName : aStmtLine.UltimatePayeePayerName;
            }
            else
            {
                sUltimatePayeeName = fIsDebit ? aStmtLine.UltimatePayeePayerName : aStmtLine.UltimateOriginatorName;
            }

            m_sUltimatePayeeName = _ConvertDtaEncoding(Galvira.FinModel.Model.Trim(sUltimatePayeeName));

            this.SetDirty(false);
        }

        private string _ConvertDtaEncoding(string sText)
        {
            // Only text that FinConvert.IsDta recognises is converted; null and other text pass
            // through unchanged.
            if (sText != null && FinConvert.IsDta(sText))
            {
                sText = FinConvert.FromDta(sText);
            }
            return sText;
        }

        public void LoadCamtEntry(SepaStatement aCamtStmt, SepaStatementEntry aCamtNtry)
        {
            // Loads the whole entry without a specific transaction.
            LoadCamtEntry(aCamtStmt, aCamtNtry, null, false);
        }

        public virtual void LoadCamtEntry(SepaStatement aCamtStmt, SepaStatementEntry aCamtNtry, SepaTransactionDetails aCamtTx, bool fSplit)
        {
            //
            // prerequisites
            //

            if (aCamtNtry == null)
                throw new ArgumentNullException(nameof(aCamtNtry));

            // The given transaction must belong to the entry, and a split load requires one; both
            // violations throw ArgumentException.
            if (aCamtTx != null)
            {
                if (!aCamtNtry.TransactionDetails.Contains(aCamtTx))
                    throw new ArgumentException();
            }
            else
            {
                if (fSplit)
                    throw new ArgumentException();

                // too expensive to check, just pick first item
                _ = aCamtNtry.TransactionDetails.Count;
            }

            _ = this.DecValue;

            //
            // main
            //

            SepaAmount aCamtAmt = aCamtNtry.Amount;
            // A split takes the transaction amount, using TransactionAmount when Amount is empty;
            // otherwise the entry total. Direction and currency always come from the entry.
            if (fSplit)
            {
                if (!aCamtTx.Amount.IsEmpty)
                    m_dAmount = aCamtTx.Amount.Amount;
                else
                    m_dAmount = aCamtTx.TransactionAmount.Amount;
            }
            else
            {
                m_dAmount = aCamtAmt.Amount;
            }
            this.Debit = aCamtAmt.CreditDebitIndicator == SepaCreditDebitIndicator.Debit;
            m_sCurrencyCode = aCamtAmt.Currency;

            // Reference

            m_sPmtInfId = SepaUtil.TrimReference(aCamtTx?.PaymentInformationIdentification) ?? SepaUtil.TrimReference(aCamtNtry.BatchPaymentInformationIdentification);
            m_sMandateId = SepaUtil.TrimReference(aCamtTx?.MandateIdentification);
            m_sCreditorId = SepaUtil.TrimReference(aCamtTx?.Creditor.CreditorSchemeIdentification);
            m_sEndToEndId = SepaUtil.TrimReference(aCamtTx?.EndToEndId);

            // Accounts/FIs

            SepaAccount aCreditorAcct = null;
            SepaAccount aDebtorAcct = null;
            SepaFinancialInstitutionIdentification aCreditorAgent = null;
            SepaPostalAddress aPstlAdr = null;

            if (aCamtTx != null)
            {
                // The counterparty side flips on reversals: a plain debit and a reversed credit
                // read the creditor, while a plain credit and a reversed debit read the debtor.
                bool fIsReversal = aCamtNtry.ReversalIndicator || !String.IsNullOrEmpty(aCamtTx.ReturnInformationReasonCode);

                if (this.Debit ^ fIsReversal)
                {
                    m_sPayeeName = SepaUtil.TrimReference(aCamtTx.Creditor.Name);
                    m_sUltimatePayeeName = SepaUtil.TrimReference(aCamtTx.UltimateCreditor.Name);
                    SepaUtil.TrimReference(aCamtTx.UltimateDebtor.Name); // not used

                    // In this branch the payee account comes from the transaction's creditor
                    // account and the bank from the creditor agent; the variable named
                    // aCreditorAcct holds the opposite account, which is only compared with the
                    // statement account further down.
                    aCreditorAcct = aCamtTx.DebtorAccount;
                    aDebtorAcct = aCamtTx.CreditorAccount;
                    aCreditorAgent = aCamtTx.CreditorAgent;
                    aPstlAdr = aCamtTx.Creditor.PostalAddress;
                }
                else
                {
                    m_sPayeeName = SepaUtil.TrimReference(aCamtTx.Debtor.Name);
                    m_sUltimatePayeeName = SepaUtil.TrimReference(aCamtTx.UltimateDebtor.Name);
                    SepaUtil.TrimReference(aCamtTx.UltimateCreditor.Name); // not used

                    aCreditorAcct = aCamtTx.CreditorAccount;
                    aDebtorAcct = aCamtTx.DebtorAccount;
                    aCreditorAgent = aCamtTx.DebtorAgent;
                    aPstlAdr = aCamtTx.Debtor.PostalAddress;
                }
            }
            else
            {
                // Without transaction details there is no counterparty, and the null account and
                // agent below clear the account number and bank code.
                m_sPayeeName = null;
                m_sUltimatePayeeName = null;
            }

            if (aDebtorAcct != null)
            {
                // The IBAN is preferred; otherwise the other ID is used.
                m_sPayeeAcctNo = aDebtorAcct.IBAN.IBAN;
                if (m_sPayeeAcctNo == null)
                {
                    string sOtherId = SepaUtil.TrimReference(aDebtorAcct.OtherId);
                    if (sOtherId != null)
                    {
                        // An 18-digit numeric BBAN keeps its last 10 characters:
                        // "123456789012345678" becomes "9012345678". Other IDs are stored as they
                        // are.
                        if (sOtherId.Length == 18 && SepaUtil.IsNumeric(sOtherId) && aDebtorAcct.OtherSchemeNameCode == "BBAN")
                        {
                            m_sPayeeAcctNo = sOtherId.Substring(8);
                        }
                        else
                        {
                            m_sPayeeAcctNo = sOtherId;
                        }
                    }
                }
            }
            else
            {
                m_sPayeeAcctNo = null;
            }

            if (aCreditorAgent != null)
            {
                // Bank code fallback chain: BIC, then clearing system member ID, then the agent's
                // other ID.
                m_sPayeeBankCode = aCreditorAgent.BIC.BIC;
                if (m_sPayeeBankCode == null)
                {
                    m_sPayeeBankCode = SepaUtil.TrimReference(aCreditorAgent.ClearingSystemMemberIdentification);
                }
                if (m_sPayeeBankCode == null)
                {
                    m_sPayeeBankCode = SepaUtil.TrimReference(aCreditorAgent.OtherId);
                }
            }
            else
            {
                m_sPayeeBankCode = null;
            }

            // PurposeCode

            string sPurpCd = SepaUtil.TrimReference(aCamtTx?.PurposeCode);
            // The purpose code is overwritten only when the transaction has one; the setter's
            // dirty mark is cleared by the final SetDirty(false).
            if (sPurpCd != null)
                this.PurposeCode = sPurpCd;

            // PaymtPurpose

            m_aPaymtPurpose = new SwiftTextLines();

            // Purpose line order: structured creditor reference, unstructured lines, fallback text
            // when still empty, the opposite IBAN when it differs from the statement account, then
            // the additional transaction information.
            string sCreditorReference = SepaUtil.TrimReference(aCamtTx?.RemittanceInformationObject.Structured.CreditorReference);

            if (!String.IsNullOrEmpty(sCreditorReference))
            {
                m_aPaymtPurpose.AddLine(sCreditorReference);
            }

            string[] asUnstructuredLines = aCamtTx?.RemittanceInformationLines;
            if (asUnstructuredLines != null)
            {
                foreach (string sPaymtPurpose in asUnstructuredLines)
                {
                    string sValue = SepaUtil.TrimReference(sPaymtPurpose);
                    if (!String.IsNullOrEmpty(sValue))
                    {
                        m_aPaymtPurpose.AddLine(sValue);
                    }
                }
            }

            // A batch entry without text gets CreateBatchPaymtPurpose with the entry's transaction
            // count; a single entry falls back to its additional entry information.
            if (m_aPaymtPurpose.IsEmpty())
            {
                if (aCamtNtry.Batch)
                {
                    m_aPaymtPurpose = CreateBatchPaymtPurpose(aCamtNtry.BatchNumberOfTransactions);
                }
                else
                {
                    m_aPaymtPurpose.AddText(SepaUtil.TrimReference(aCamtNtry.AdditionalEntryInformation));
                }
            }

            if (aCreditorAcct != null)
            {
                if (!string.IsNullOrEmpty(aCreditorAcct.IBAN.IBAN))
                {
                    // The opposite account's IBAN is added only when both IBANs are known and
                    // differ, so a transfer between the statement's own accounts shows where the
                    // money went.
                    if (!string.IsNullOrEmpty(aCamtStmt.Account.IBAN.IBAN))
                    {
                        if (aCreditorAcct.IBAN.IBAN != aCamtStmt.Account.IBAN.IBAN)
                        {
                            m_aPaymtPurpose.AddLine(aCreditorAcct.IBAN.IBAN);
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(aCamtTx?.AdditionalTransactionInformation))
            {
                m_aPaymtPurpose.AddLine(aCamtTx.AdditionalTransactionInformation);
            }

            // Postal Address

            m_sPayeeStreetName = aPstlAdr?.StreetNameAndBuildingNumber;
            m_sPayeeTownName = aPstlAdr?.PostCodeAndTownName;

            this.SetDirty(false);
        }

        private bool _WriteRemittXml(XmlWriter aXmlWriter, OutboxOrderType nOrderType)
        {
            // DTAUS order body: element names follow the direction, and the country code is
            // written as the literal "280".
            aXmlWriter.WriteStartElement(this.Debit ? "PayerAcct" : "PayeeAcct");

            aXmlWriter.WriteElementString("AcctNo", m_sPayeeAcctNo);

            aXmlWriter.WriteStartElement("BankID");
            aXmlWriter.WriteElementString("CountryCode", "280");
            aXmlWriter.WriteElementString("BankCode", m_sPayeeBankCode);
            aXmlWriter.WriteEndElement();

            aXmlWriter.WriteEndElement();

            aXmlWriter.WriteElementString(this.Debit ? "PayerName" : "PayeeName", m_sPayeeName);

            {
                aXmlWriter.WriteStartElement("Amount");
                // The amount is written with '.' as the decimal separator and the currency through
                // CurrencyCode with its fallbacks; purpose lines are written only when there are
                // any.
                aXmlWriter.WriteElementString("Value", Galvira.Swift.SwiftAmt.Format(m_dAmount, '.', -1));
                aXmlWriter.WriteElementString("Currency", this.CurrencyCode);
                aXmlWriter.WriteEndElement();

                // @note not available in DtausLisLib - though, we provide additional info
                if (m_aPaymtPurpose.Count > 0)
                {
                    aXmlWriter.WriteStartElement("PaymtPurpose");
                    for (int i = 0; i < m_aPaymtPurpose.Count; i++)
                    {
                        string sLine = m_aPaymtPurpose[i];
                        aXmlWriter.WriteElementString("PaymtPurposeLine", sLine);
                    }
                    aXmlWriter.WriteEndElement();
                }
            }

            return true;
        }

        internal SepaWellKnownMessageInfos ChooseSepaPainFormat(OutboxOrderType nOrderType)
        {
            SepaWellKnownMessageInfos nMessageInfoId = 0;

            // The format comes from the owner account's contact parameter "Supported_PainFormats",
            // which may start with a country prefix: "CH:<format>" uses the Swiss table, while a
            // value without a valid prefix is looked up as German.
            OnlineContact aOrderContact = m_aAcct.OrderContact;
            if (aOrderContact != null)
            {
                string sPainFormat = aOrderContact.GetOrderParameter(nOrderType, "Supported_PainFormats");
                if (!String.IsNullOrEmpty(sPainFormat))
                {
                    string sCountryCode = "DE";

                    string[] sa = sPainFormat.Split(':');
                    if (sa.Length > 1 && SepaUtil.IsValidCountryCode(sa[0]))
                    {
                        sCountryCode = sa[0];
                        sPainFormat = sa[1];
                    }
                    else
                    {
                        sPainFormat = sa[0];
                    }

                    // A prefix other than DE, CH or AT leaves the result 0, so the fallback below
                    // applies.
                    switch (sCountryCode)
                    {
                        default:
                            break;
                        case "DE":
                            nMessageInfoId = SepaMessageInfo.GetZkaWellKnownMessageInfo(sPainFormat);
                            break;
                        case "CH":
                            nMessageInfoId = SepaMessageInfo.GetSwissWellKnownMessageInfo(sPainFormat);
                            break;
                        case "AT":
                            nMessageInfoId = SepaMessageInfo.GetAustrianWellKnownMessageInfo(sPainFormat);
                            break;
                    }
                }
            }

            // use fallback for file-based transmission and for missing indication
            if (nMessageInfoId == 0)
            {
                // Fallbacks by order type: credit transfers, instant and urgent payments share one
                // pain.001 format, the GBIC foreign transfers another, and all direct debits
                // pain.008; order types not listed return 0.
                switch (nOrderType)
                {
                    case OutboxOrderType.SepaSingRemitt:
                    case OutboxOrderType.SepaMultRemitt:
                    case OutboxOrderType.SepaSetupStandingOrder:
                    case OutboxOrderType.SepaModifyStandingOrder:
                    case OutboxOrderType.SepaCancelStandingOrder:
                    case OutboxOrderType.SepaCancelPostdatedSingRemitt:
                    case OutboxOrderType.SepaReclassification:
                        nMessageInfoId = SepaWellKnownMessageInfos.pain_001_003_03_DE;
                        break;

                    case OutboxOrderType.SepaInstPaymt:
                    case OutboxOrderType.SepaMultInstPaymt:
                    case OutboxOrderType.SepaInstPaymtReclassification:
                    case OutboxOrderType.SepaSetupStandingInstPaymt:
                    case OutboxOrderType.SepaModifyStandingInstPaymt:
                    case OutboxOrderType.SepaCancelStandingInstPaymt:
                        nMessageInfoId = SepaWellKnownMessageInfos.pain_001_003_03_DE;
                        break;

                    case OutboxOrderType.SepaUrgntPaymt:
                        nMessageInfoId = SepaWellKnownMessageInfos.pain_001_003_03_DE;
                        break;

                    case OutboxOrderType.IntRemittIso20022:
                    case OutboxOrderType.MultIntRemittIso20022:
                        nMessageInfoId = SepaWellKnownMessageInfos.pain_001_003_03_GBIC_1;
                        break;

                    case OutboxOrderType.SepaSingDirDeb:
                    case OutboxOrderType.SepaMultDirDeb:
                    case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
                    case OutboxOrderType.SepaSetupStandingDirDeb:
                    case OutboxOrderType.SepaModifyStandingDirDeb:
                    case OutboxOrderType.SepaCancelStandingDirDeb:
                    case OutboxOrderType.SepaSingDirDebB2B:
                    case OutboxOrderType.SepaMultDirDebB2B:
                    case OutboxOrderType.SepaSetupStandingDirDebB2B:
                    case OutboxOrderType.SepaModifyStandingDirDebB2B:
                    case OutboxOrderType.SepaCancelStandingDirDebB2B:
                    case OutboxOrderType.SepaCancelPostdatedSingDirDebB2B:
                        nMessageInfoId = SepaWellKnownMessageInfos.pain_008_003_02_DE;
                        break;
                }
            }

            return nMessageInfoId;
        }

        //
        // SepaPaymentItem Creation
        //
        public virtual SepaPaymentInitiation CreateSepa(SepaMessageInfo aMessageInfo)
        {
            // Builds the three message levels (initiation, one payment information, one
            // transaction) from this payment alone. Any exception is logged and null is returned,
            // which _WriteSepaXml treats as failure.
            try
            {
                // Top-Level

                SepaPaymentInitiation aPain = this.CreateSepaPaymentInitiation(aMessageInfo);

                SepaPaymentInformation aPmtInfo = this.CreateSepaPaymentInformation(aPain, aMessageInfo);
                aPain.PaymentInformations.Add(aPmtInfo);

                SepaTransactionInformation aTxInfo = this.CreateSepaTransactionInformation(aPmtInfo, aMessageInfo);
                aPmtInfo.TransactionInformations.Add(aTxInfo);

                return aPain;
            }
            catch (Exception ex)
            {
                App.Singleton.Logging.Exception(ex, $"{nameof(Paymt)}.{nameof(CreateSepa)}");
            }

            return null;
        }

        public SepaPaymentInitiation CreateSepaPaymentInitiation(SepaMessageInfo aMessageInfo, string sInitiatorName = null)
        {
            // The message created by aMessageInfo must be a payment initiation, or the cast
            // throws.
            SepaPaymentInitiation aPain = (SepaPaymentInitiation)aMessageInfo.NewMessage();

            if (!string.IsNullOrEmpty(m_sPmtInfId))
                aPain.MessageIdentification = SepaUtil.EnforceIdentification(m_sPmtInfId);

            // The initiator name falls back from the parameter to the account's originator name
            // and then to its holder name.
            if (string.IsNullOrEmpty(sInitiatorName))
                sInitiatorName = m_aAcct.AcctOriginatorName ?? m_aAcct.AcctHolderName;
            aPain.InitiatingParty.Name = SepaUtil.EnforceGermanName(sInitiatorName);

            return aPain;
        }

        public SepaPaymentInformation CreateSepaPaymentInformation(SepaPaymentInitiation aPain, SepaMessageInfo aMessageInfo, SepaTriState nBatchBookg = SepaTriState.Default)
        {
            // Builds the payment information level from the owner account and this payment's
            // scheme; the owner account must be set.
            SepaPaymentInformation aPmtInfo = aPain.NewPaymentInformation();

            aPmtInfo.BatchBooking = nBatchBookg;

            if (!string.IsNullOrEmpty(m_sPmtInfId))
                aPmtInfo.PaymentInformationIdentification = SepaUtil.EnforceIdentification(m_sPmtInfId);

            string sOriginatorName = m_aAcct.AcctOriginatorName;
            if (!string.IsNullOrEmpty(sOriginatorName))
                sOriginatorName = SepaUtil.EnforceName(sOriginatorName);

            string sHolderName = SepaUtil.EnforceGermanName(m_aAcct.AcctHolderName);

            // DateTime.MinValue means no date, and the requested date is then left unset.
            DateTime tScheduledDate = this.Date;

            if (aPmtInfo is SepaCreditTransferPaymentInformation aCreditTransferPmtInfo)
            {
                if (tScheduledDate != DateTime.MinValue)
                    aCreditTransferPmtInfo.RequestedExecutionDate = tScheduledDate;

                if (!string.IsNullOrEmpty(sOriginatorName))
                    aCreditTransferPmtInfo.UltimateDebtor.Name = sOriginatorName;
                aCreditTransferPmtInfo.Debtor.Name = sHolderName;

                aCreditTransferPmtInfo.DebtorAccountIBAN = new SepaIBAN(m_aAcct.IBAN);
                aCreditTransferPmtInfo.DebtorAccountCurrency = m_aAcct.CurrencyCode;
                aCreditTransferPmtInfo.DebtorAgentBIC = new SepaBIC(m_aAcct.BIC);

                // Foreign transfers name a separate charges account when CostBearerAcct resolves
                // to one.
                if (m_nPaymtSchemeType == PaymtSchemeType.DtazvCreditTransfer || m_nPaymtSchemeType == PaymtSchemeType.GbicForeignCreditTransfer)
                {
                    Acct aChargesAcct = CostBearerAcct;
                    if (aChargesAcct != null)
                    {
                        aCreditTransferPmtInfo.ChargesAccount.IBAN = new SepaIBAN(aChargesAcct.IBAN);
                        aCreditTransferPmtInfo.ChargesAccount.Currency = aChargesAcct.CurrencyCode;
                    }
                }

                if (m_nPaymtSchemeType == PaymtSchemeType.SepaInstantCreditTransfer)
                {
                    aCreditTransferPmtInfo.LocalInstrumentCode = "INST";
                }

                if (m_nPaymtSchemeType == PaymtSchemeType.GbicUrgentCreditTransfer)
                {
                    aCreditTransferPmtInfo.ServiceLevelCode = "URGP";

                    // The charge bearer SHAR is set for urgent payments only from message version
                    // 9 on.
                    if (aMessageInfo.Version >= 9)
                    {
                        aCreditTransferPmtInfo.ChargeBearer = "SHAR";
                    }
                }

                // Runs after the instant and urgent blocks; for foreign transfers the charge
                // bearer moves to the transaction level and the payment type information is
                // cleared.
                if (m_nPaymtSchemeType == PaymtSchemeType.DtazvCreditTransfer || m_nPaymtSchemeType == PaymtSchemeType.GbicForeignCreditTransfer)
                {
                    aCreditTransferPmtInfo.ChargeBearer = null;
                    aCreditTransferPmtInfo.ClearPaymentTypeInformation();
                }
            }
            else
            {
                // Any other payment information is taken to be a direct debit; the cast throws
                // otherwise, and CreateSepa catches it.
                SepaDirectDebitPaymentInformation aDirectDebitPmtInfo = (SepaDirectDebitPaymentInformation)aPmtInfo;

                if (tScheduledDate != DateTime.MinValue)
                    aDirectDebitPmtInfo.RequestedCollectionDate = tScheduledDate;

                if (!string.IsNullOrEmpty(sOriginatorName))
                    aDirectDebitPmtInfo.UltimateCreditor.Name = sOriginatorName;
                aDirectDebitPmtInfo.Creditor.Name = sHolderName;

                aDirectDebitPmtInfo.CreditorAccountIBAN = new SepaIBAN(m_aAcct.IBAN);
                aDirectDebitPmtInfo.CreditorAccountCurrency = m_aAcct.CurrencyCode;
                aDirectDebitPmtInfo.CreditorAgentBIC = new SepaBIC(m_aAcct.BIC);

                // Creditor ID, local instrument and sequence type are set only when known; the
                // local instrument follows the scheme, not the stored code.
                string sCreditorId = this.CreditorId;
                if (sCreditorId != null)
                    aDirectDebitPmtInfo.CreditorSchemeIdentification = SepaUtil.EnforceIdentification(sCreditorId);

                if (m_nPaymtSchemeType == PaymtSchemeType.SepaDirectDebitCore)
                    aDirectDebitPmtInfo.LocalInstrumentCode = "CORE";
                else if (m_nPaymtSchemeType == PaymtSchemeType.SepaDirectDebitB2B)
                    aDirectDebitPmtInfo.LocalInstrumentCode = "B2B";

                if (m_sSqTp != null)
                    aDirectDebitPmtInfo.SequenceType = m_sSqTp;
            }

            return aPmtInfo;
        }

        public SepaTransactionInformation CreateSepaTransactionInformation(SepaPaymentInformation aPmtInf, SepaMessageInfo aMessageInfo)
        {
            // Builds the transaction level: amount and currency, remittance text, end-to-end ID
            // and the counterparty fields for either a credit transfer or a direct debit.
            SepaTransactionInformation aTxInfo = aPmtInf.NewTransactionInformation();

            aTxInfo.Amount = m_dAmount;
            aTxInfo.AmountCurrency = this.CurrencyCode;

            if (m_aPaymtPurpose != null && m_aPaymtPurpose.Count > 0)
            {
                // The packed purpose is mapped to the German charset and cut to
                // MAXPAYMTPURPOSECHARS: 150 characters become the first 140, with trailing spaces
                // trimmed.
                string sRemittInfo = SepaUtil.EnforceGermanCharset(m_aPaymtPurpose.Pack(), /* blank but '.': */ '.');
                if (sRemittInfo.Length > Paymt.MAXPAYMTPURPOSECHARS)
                {
                    sRemittInfo = sRemittInfo.Substring(0, Paymt.MAXPAYMTPURPOSECHARS).Trim();
                }
                aTxInfo.RemittanceInformation = sRemittInfo;
            }

            aTxInfo.EndToEndId = SepaUtil.EnforceIdentification(m_sEndToEndId);

            // TryCapture yields a null IBAN or BIC for invalid input, which selects the fallback
            // fields below.
            SepaIBAN aPayeeIBAN = SepaIBAN.TryCapture(m_sPayeeAcctNo);
            SepaBIC aPayeeBICFI = SepaBIC.TryCapture(m_sPayeeBankCode);
            string sPayeeName = SepaUtil.EnforceGermanName(m_sPayeeName);

            if (aTxInfo is SepaCreditTransferTransactionInformation aCreditTransferTxInfo)
            {
                // GBIC foreign transfers carry charge bearer, service level NURG, category
                // purpose, instruction and postal addresses; every other credit transfer carries
                // only the purpose code.
                if (m_nPaymtSchemeType == PaymtSchemeType.GbicForeignCreditTransfer)
                {
                    aCreditTransferTxInfo.ChargeBearer = IntRemittCostBearerConverter.ToIsoCode(m_nCostBearer);
                    aCreditTransferTxInfo.ServiceLevelCode = "NURG";
                    if (!String.IsNullOrEmpty(m_sCtgyPurpCd))
                        aCreditTransferTxInfo.CategoryPurpose = m_sCtgyPurpCd;
                    if (!String.IsNullOrEmpty(m_sIntRemittInstruction))
                        aCreditTransferTxInfo.InstructionForDebtorAgent = m_sIntRemittInstruction;

                    _SetPostalAddress(aMessageInfo, aCreditTransferTxInfo.Creditor.PostalAddress, m_sPayeeStreetName, m_sPayeeTownName, this.PayeePayerCountryCode);
                    if (!String.IsNullOrEmpty(m_sPayeeBankName))
                    {
                        aCreditTransferTxInfo.CreditorAgentFinancialInstitutionIdentification.Name = m_sPayeeBankName;
                        _SetPostalAddress(aMessageInfo, aCreditTransferTxInfo.CreditorAgentFinancialInstitutionIdentification.PostalAddress, m_sPayeeBankStreetName, m_sPayeeBankTownName, this.PayeePayerBankCountry);
                    }
                }
                else
                {
                    aCreditTransferTxInfo.PurposeCode = m_sPurpCd;
                }

                aCreditTransferTxInfo.Creditor.Name = sPayeeName;
                // An invalid IBAN is sent as the account's other ID and an invalid BIC as the
                // clearing system member ID, so domestic identifiers still reach the message.
                if (aPayeeIBAN.IsNull)
                    aCreditTransferTxInfo.CreditorAccount.OtherId = m_sPayeeAcctNo;
                else
                    aCreditTransferTxInfo.CreditorAccountIBAN = aPayeeIBAN;
                if (aPayeeBICFI.IsNull)
                    aCreditTransferTxInfo.CreditorAgentFinancialInstitutionIdentification.ClearingSystemMemberIdentification = m_sPayeeBankCode;
                else
                    aCreditTransferTxInfo.CreditorAgentBIC = aPayeeBICFI;
            }
            else
            {
                SepaDirectDebitTransactionInformation aDirectDebitTxInfo = (SepaDirectDebitTransactionInformation)aTxInfo;

                aDirectDebitTxInfo.Debtor.Name = sPayeeName;
                if (aPayeeIBAN.IsNull)
                    aDirectDebitTxInfo.DebtorAccount.OtherId = m_sPayeeAcctNo;
                else
                    aDirectDebitTxInfo.DebtorAccountIBAN = aPayeeIBAN;

                // The debtor address is written only when street or town is present.
                if (!String.IsNullOrEmpty(m_sPayeeStreetName) || !String.IsNullOrEmpty(m_sPayeeTownName))
                {
                    _SetPostalAddress(aMessageInfo, aDirectDebitTxInfo.Debtor.PostalAddress, m_sPayeeStreetName, m_sPayeeTownName, this.PayeePayerCountryCode);
                }

                if (!aPayeeBICFI.IsNull)
                    aDirectDebitTxInfo.DebtorAgentBIC = aPayeeBICFI;

                // The mandate ID is trimmed and then shaped by EnforceIdentification; the
                // signature date is converted even when it is null.
                string sMandateId = SepaUtil.EnforceIdentification(Galvira.FinModel.Model.Trim(m_sMandateId));

                aDirectDebitTxInfo.MandateIdentification = sMandateId;
                aDirectDebitTxInfo.MandateDateOfSignature = m_tMandateDateOfSignature.ToDateTime();
            }
            return aTxInfo;
        }

        public void ImportSepa(SepaPaymentInformation aPmtInf, SepaTransactionInformation aTxInfo)
        {
            // The scheme is derived from the message and set through the property; the field-level
            // imports then write directly, and SetDirty(false) ends the import.
            this.SchemeType = PaymtSchemeTypeExtensions.DerivePaymtSchemeType(aPmtInf, aTxInfo);

            switch (aPmtInf.MessageType)
            {
                case SepaMessageType.CreditTransferPaymentInitiation:
                    _ImportSepaCreditTransfer((SepaCreditTransferPaymentInformation)aPmtInf, (SepaCreditTransferTransactionInformation)aTxInfo);
                    break;
                case SepaMessageType.DirectDebitPaymentInitiation:
                    _ImportSepaDirectDebit((SepaDirectDebitPaymentInformation)aPmtInf, (SepaDirectDebitTransactionInformation)aTxInfo);
                    break;
            }

            this.SetDirty(false);
        }

        private void _ImportSepaCreditTransfer(SepaCreditTransferPaymentInformation aPmtInf, SepaCreditTransferTransactionInformation aTxInf)
        {
            // The currency defaults to EUR when the message has none.
            m_dAmount = aTxInf.Amount;
            m_sCurrencyCode = aTxInf.AmountCurrency ?? "EUR";

            this.PayeePayerName = Model.Trim(aTxInf.Creditor.Name);

            m_sPayeeStreetName = aTxInf.Creditor.PostalAddress.StreetNameAndBuildingNumber;
            m_sPayeeTownName = aTxInf.Creditor.PostalAddress.PostCodeAndTownName;
            // The country comes from the postal address, falling back to the creditor IBAN's
            // country.
            m_sPayeeCountryCode = aTxInf.Creditor.PostalAddress.Country ?? aTxInf.CreditorAccountIBAN.CountryCode;

            m_sPayeeAcctNo = aTxInf.CreditorAccountIBAN.IBAN ?? aTxInf.CreditorAccount.OtherId;
            m_sPayeeBankCode = aTxInf.CreditorAgentBIC.BIC ?? aTxInf.CreditorAgentFinancialInstitutionIdentification.OtherId;

            m_aPaymtPurpose = new SwiftTextLines(aTxInf.RemittanceInformation);
            m_tScheduledDate = new SwiftDate(aPmtInf.RequestedExecutionDate);

            m_sEndToEndId = Model.Trim(aTxInf.EndToEndId);
            m_sPurpCd = aTxInf.PurposeCode;
            m_sCtgyPurpCd = aTxInf.CategoryPurpose;

            m_sUltimatePayeeName = aTxInf.UltimateCreditor.Name;

            // The transaction's charge bearer is preferred over the payment information's. The
            // charges account is matched among bank accounts by IBAN and currency; without a match
            // the stored OID stays unchanged.
            m_nCostBearer = IntRemittCostBearerConverter.FromIsoCode(aTxInf.ChargeBearer ?? aPmtInf.ChargeBearer);
            string sChargesIBAN = aPmtInf.ChargesAccount.IBAN.IBAN;
            string sChargesCurrency = aPmtInf.ChargesAccount.Currency;
            if (!String.IsNullOrEmpty(sChargesIBAN))
            {
                Acct aChargesAcct = Model.Accts.FindAcct(sChargesIBAN, sChargesCurrency, null, AcctTypes.Bank);

                if (aChargesAcct != null)
                {
                    m_nCostBearerAcctOID = aChargesAcct.OID;
                }
            }

            // URGP service level or HIGH priority maps the remittance method to "10", anything
            // else to "00".
            bool fIsUrgent = aTxInf.ServiceLevelCode == "URGP" || aTxInf.InstructionPriority == "HIGH";
            m_sIntRemittMethod = fIsUrgent ? "10" : "00";

            m_sIntRemittInstruction = aTxInf.InstructionForDebtorAgent;

            m_sPayeeBankName = aTxInf.CreditorAgentFinancialInstitutionIdentification.Name;

            m_sPayeeBankStreetName = aTxInf.CreditorAgentFinancialInstitutionIdentification.PostalAddress.StreetNameAndBuildingNumber;
            m_sPayeeBankTownName = aTxInf.CreditorAgentFinancialInstitutionIdentification.PostalAddress.PostCodeAndTownName;

            // Local instrument and, for direct debits, sequence type prefer the transaction level
            // over the payment information level.
            m_sLclInstrmCd = aTxInf.LocalInstrumentCode ?? aPmtInf.LocalInstrumentCode;
        }

        private void _ImportSepaDirectDebit(SepaDirectDebitPaymentInformation aPmtInf, SepaDirectDebitTransactionInformation aTxInf)
        {
            m_dAmount = aTxInf.Amount;
            m_sCurrencyCode = aTxInf.AmountCurrency ?? "EUR";

            m_sPayeeName = Model.Trim(aTxInf.Debtor.Name);
            m_sPayeeAcctNo = aTxInf.DebtorAccountIBAN.IBAN;
            m_sPayeeBankCode = aTxInf.DebtorAgentBIC.BIC;
            // Country is assigned twice; the later assignment, from the address with the IBAN as
            // fallback, decides.
            m_sPayeeCountryCode = aTxInf.DebtorAccountIBAN.CountryCode;
            m_aPaymtPurpose = new SwiftTextLines(aTxInf.RemittanceInformation);

            m_tScheduledDate = new SwiftDate(aPmtInf.RequestedCollectionDate);

            m_sEndToEndId = Model.Trim(aTxInf.EndToEndId);

            m_sMandateId = Model.Trim(aTxInf.MandateIdentification);
            m_tMandateDateOfSignature = new SwiftDate(aTxInf.MandateDateOfSignature);

            // The transaction's creditor ID is preferred, with the payment information's as
            // fallback.
            m_sCreditorId = Model.Trim(aTxInf.CreditorSchemeIdentification) ?? Model.Trim(aPmtInf.CreditorSchemeIdentification);

            m_sPayeeStreetName = aTxInf.Debtor.PostalAddress.StreetNameAndBuildingNumber;
            m_sPayeeTownName = aTxInf.Debtor.PostalAddress.PostCodeAndTownName;
            m_sPayeeCountryCode = aTxInf.Debtor.PostalAddress.Country ?? aTxInf.DebtorAccountIBAN.CountryCode;

            m_sLclInstrmCd = aTxInf.LocalInstrumentCode ?? aPmtInf.LocalInstrumentCode;
            m_sSqTp = aTxInf.SequenceType ?? aPmtInf.SequenceType;
        }

        private bool _WriteSepaXml(XmlWriter aXmlWriter, OutboxOrderType nOrderType)
        {
            // Chooses the format, builds the message and writes it into the order XML; failing to
            // build or to write returns false, and CreateOrderXml then returns null.
            SepaWellKnownMessageInfos nMessageInfoId = this.ChooseSepaPainFormat(nOrderType);
            SepaMessageInfo aMessageInfo = SepaMessageInfo.Create(nMessageInfoId);
            SepaPaymentInitiation aPain = this.CreateSepa(aMessageInfo);
            if (aPain == null)
                return false;

            SepaDocument aDocument = new SepaDocument(aMessageInfo, aPain);

            try
            {
                aDocument.WriteXml(aXmlWriter);
            }
            catch (Exception ex)
            {
                App.Singleton.Logging.Exception(ex, "_WriteSepaXml");
                return false;
            }

            // Add <OrderID> for modifications and cancellations
            if (nOrderType == OutboxOrderType.SepaCancelPostdatedSingRemitt ||
                nOrderType == OutboxOrderType.SepaCancelPostdatedSingDirDeb ||
                nOrderType == OutboxOrderType.SepaCancelPostdatedSingDirDebB2B ||
                nOrderType == OutboxOrderType.SepaModifyStandingOrder ||
                nOrderType == OutboxOrderType.SepaModifyStandingDirDeb ||
                nOrderType == OutboxOrderType.SepaModifyStandingDirDebB2B ||
                nOrderType == OutboxOrderType.SepaCancelStandingOrder ||
                nOrderType == OutboxOrderType.SepaCancelStandingDirDeb ||
                nOrderType == OutboxOrderType.SepaCancelStandingDirDebB2B)
            {
                // OrderID is written only for the listed modification and cancellation orders, and
                // only when one is set.
                if (!String.IsNullOrEmpty(m_sOrderID))
                    aXmlWriter.WriteElementString("OrderID", m_sOrderID);
            }

            return true;
        }
        #endregion

        public void ImportFinIntRemitt(FinIntRemitt aRemitt)
        {
            // Imports a DTAZV remittance: the scheme is forced to DtazvCreditTransfer, fields are
            // written directly, and SetDirty(false) ends the import.
            _ = this.DecValue;     // oldest value

            this.SchemeType = PaymtSchemeType.DtazvCreditTransfer;

            m_dAmount = aRemitt.Amount.Value;
            m_sCurrencyCode = aRemitt.Amount.Currency;

            // The 4-line name block is split into name, street and town by _SplitNameAndAddress,
            // the reverse of _CombineNameAndAddress.
            _SplitNameAndAddress(aRemitt.PayeeName, out m_sPayeeName, out m_sPayeeStreetName, out m_sPayeeTownName);

            FinAcct aPayeeAcct = aRemitt.PayeeAcct;
            m_sPayeeAcctNo = aPayeeAcct.IBAN ?? aPayeeAcct.AcctNo;
            m_sPayeeBankCode = aPayeeAcct.BIC ?? aPayeeAcct.BankCode;

            m_sPayeeCountryCode = aRemitt.PayeeCountry;

            m_aPaymtPurpose = aRemitt.PaymtPurpose.Clone();

            _SplitNameAndAddress(aRemitt.PayeeInstName, out m_sPayeeBankName, out m_sPayeeBankStreetName, out m_sPayeeBankTownName);

            // Cast between two enums, which relies on both using the same numeric values;
            // CreateFinIntRemitt casts back the same way.
            m_nCostBearer = (IntRemittCostBearer) aRemitt.CostBearer;
            FinAcct aCharges = aRemitt.CostBearerAcct;
            if (aCharges != null)
            {
                // The charges account is matched among bank accounts by account number, bank code
                // and currency; without a match the OID stays unchanged.
                Acct aChargesAcct = Model.Accts.FindAcct(null, aCharges.AcctNo, aCharges.BankCode, aCharges.Currency, null, AcctTypes.Bank);
                if (aChargesAcct != null)
                {
                    m_nCostBearerAcctOID = aChargesAcct.OID;
                }
            }

            m_sIntRemittMethod = aRemitt.PaymtType;
            // The DTAZV instruction code is mapped to a category purpose code only when one is
            // present.
            if (!String.IsNullOrEmpty(aRemitt.InstructionCode1))
                m_sCtgyPurpCd = IntRemittInstructionCodeConverter.FromDtazvCode(aRemitt.InstructionCode1); // mapping
            m_sIntRemittInstruction = aRemitt.InstructionAdditionalInfo;

            this.SetDirty(false);
        }

        /// <summary>
        /// Returns a DTAZV remittance initialized with the values of this object.
        /// </summary>
        public FinIntRemitt CreateFinIntRemitt()
        {
            // Builds a DTAZV remittance from this payment and its owner account and returns null
            // when the result fails its own IsValid check.
            FinIntRemitt aRemitt = new FinIntRemitt();

            aRemitt.OrderingCustAcct = new FinAcct();
            aRemitt.PayeeAcct = new FinAcct();

            aRemitt.OrderingCustAcct.AcctNo = m_aAcct.AcctNo;
            aRemitt.OrderingCustAcct.BankCode = m_aAcct.BankCode;
            aRemitt.OrderingCustAcct.Currency = m_aAcct.CurrencyCode;

            // Missing names are filled with "UNBEKANNT" so that the name block is never empty.
            string sOriginatorName = m_aAcct.AcctOriginatorName ?? m_aAcct.AcctHolderName ?? "UNBEKANNT";
            string sOriginatorStreetName = Model.Trim(m_aAcct.AcctHolderStreetName, MAXADDRESSLINELENGTH);
            string sOriginatorTownName = Model.Trim(m_aAcct.AcctHolderTownName, MAXADDRESSLINELENGTH);
            aRemitt.OrderingCustName = _CombineNameAndAddress(sOriginatorName, sOriginatorStreetName, sOriginatorTownName);

            aRemitt.PayeeName = _CombineNameAndAddress(m_sPayeeName, m_sPayeeStreetName, m_sPayeeTownName);
            aRemitt.PayeeCountry = this.PayeePayerCountryCode;

            string sPayeeCountryCode = null;
            {
                // A valid IBAN or BIC goes into the IBAN or BIC slot, anything else into the
                // domestic slot. The bank institution's country takes the BIC's country over the
                // IBAN's, with the payee country as last fallback.
                if (SepaIBAN.IsValid(m_sPayeeAcctNo))
                {
                    aRemitt.PayeeAcct.IBAN = m_sPayeeAcctNo;
                    sPayeeCountryCode = SepaIBAN.GetCountryCode(m_sPayeeAcctNo);
                }
                else
                {
                    aRemitt.PayeeAcct.AcctNo = m_sPayeeAcctNo;
                }

                if (SepaBIC.IsValid(m_sPayeeBankCode))
                {
                    aRemitt.PayeeAcct.BIC = m_sPayeeBankCode;
                    sPayeeCountryCode = SepaBIC.GetCountryCode(m_sPayeeBankCode);
                }
                else
                {
                    aRemitt.PayeeAcct.BankCode = m_sPayeeBankCode;
                }
            }

            aRemitt.PayeeInstName = _CombineNameAndAddress(m_sPayeeBankName, m_sPayeeBankStreetName, m_sPayeeBankTownName);
            aRemitt.PayeeInstCountry = sPayeeCountryCode ?? this.PayeePayerCountryCode; // if country-code is null, it cannot work anyway, but that'll prevent exception

            // For US payees, when the owner account's bank code passes this Model check, the
            // institution block is rebuilt: "//FW" plus the bank code, the bank name cut to 35
            // characters, a fixed two-line head, then street and town.
            if (Model.IsCommerzbankBankCode(m_aAcct.BankCode) && this.PayeePayerCountryCode == "US")
            {
                aRemitt.PayeeAcct.BankCode = null;

                SwiftTextLines aPayeeInst = new SwiftTextLines();

                // the ABA routing transit number, prefixed with "//FW"
                aPayeeInst.AddLine("//FW" + m_sPayeeBankCode);

                // the name of the financial institution
                if (!String.IsNullOrEmpty(m_sPayeeBankName))
                    aPayeeInst.AddLine(m_sPayeeBankName.Length <= 35 ? m_sPayeeBankName : m_sPayeeBankName.Substring(0,35) );

                // at least two lines
                aPayeeInst.SetLineCount(2);
                // the street (which includes the number) of the financial institution
                aPayeeInst.AddLine(m_sPayeeBankStreetName ?? "UNBEKANNT");
                // postal code and town of the financial institution
                aPayeeInst.AddLine(m_sPayeeBankTownName ?? "UNBEKANNT");

                aRemitt.PayeeInstName = aPayeeInst;
            }

            // Text with maximum 35x4, free text (can be empty)
            SwiftTextLines aPaymtPurpose = null;
            // The purpose is cloned before wrapping to 4 lines of 35, so the stored lines keep
            // their layout.
            if (m_aPaymtPurpose != null)
            {
                aPaymtPurpose = m_aPaymtPurpose.Clone();
                aPaymtPurpose.BreakLines(MAXADDRESSLINELENGTH, 4);
            }
            else
            {
                aPaymtPurpose = new SwiftTextLines();
            }
            aRemitt.PaymtPurpose = aPaymtPurpose;

            aRemitt.Amount = new SwiftAmt(m_dAmount, this.CurrencyCode);
            aRemitt.CostBearer = (FinIntRemittCostBearer) m_nCostBearer;

            aRemitt.PaymtType = m_sIntRemittMethod;

            // mapping to dtazv codes
            aRemitt.InstructionCode1 = IntRemittInstructionCodeConverter.GetDtavzCode(m_sCtgyPurpCd);
            aRemitt.InstructionAdditionalInfo = m_sIntRemittInstruction;


            Acct aCostBearerAcct = CostBearerAcct;
            if (aCostBearerAcct != null)
            { 
                aRemitt.CostBearerAcct = new FinAcct();
                aRemitt.CostBearerAcct.AcctNo = aCostBearerAcct.AcctNo;
                aRemitt.CostBearerAcct.BankCode = aCostBearerAcct.BankCode;
                aRemitt.CostBearerAcct.Currency = aCostBearerAcct.CurrencyCode;
            }

            // An invalid remittance is dropped rather than returned half-filled.
            if (!aRemitt.IsValid)
            {
                return null;
            }

            return aRemitt;
        }

        public virtual byte[] CreateDtazv()
        {
            // A single-payment DTAZV file dated with ScheduledDate; _WriteIntRemittXml embeds it
            // Base64-encoded.
            return ImportExportDTAZV.CreateDtazv(new Paymt[] { this }, this.ScheduledDate.ToDateTime());
        }

        private bool _WriteIntRemittXml(XmlWriter aXmlWriter, OutboxOrderType nOrderType)
        {
            aXmlWriter.WriteElementString("PayeeAcctID", m_sPayeeAcctNo);

            byte[] dta = CreateDtazv();
            aXmlWriter.WriteElementString("DTAZV_DataRec", Convert.ToBase64String(dta, 0, dta.Length));

            return true;
        }

        private static void _SplitNameAndAddress(SwiftTextLines vNameAddress, out string sName, out string sAddressStreet, out string sAddressCity)
        {
            sName = null;
            sAddressStreet = null;
            sAddressCity = null;
            if (vNameAddress != null)
            {
                string sLine = null;
                if (vNameAddress.Count >= 1)
                {
                    sLine = vNameAddress[0];
                }
                if (vNameAddress.Count >= 2)
                {
                    // A first line of exactly MAXADDRESSLINELENGTH characters is read as a wrapped
                    // word and joined without a space; otherwise a space is inserted, so "NORTH
                    // SUPPLY" and "SERVICES" give "NORTH SUPPLY SERVICES".
                    if (sLine.Length == MAXADDRESSLINELENGTH)
                        sLine += vNameAddress[1];
                    else
                        sLine = sLine + " " + vNameAddress[1];
                }
                sName = Galvira.FinModel.Model.Trim(sLine);
                sAddressStreet = Galvira.FinModel.Model.Trim(vNameAddress[2]);
                sAddressCity = Galvira.FinModel.Model.Trim(vNameAddress[3]);
            }
        }

        private static SwiftTextLines _CombineNameAndAddress(string sName, string sAddressStreet, string sAddressCity)
        {
            // The name is wrapped at MAXADDRESSLINELENGTH, and the block is set to two lines so
            // that street and town land at indices 2 and 3, where _SplitNameAndAddress reads them;
            // missing parts become "UNBEKANNT".
            SwiftTextLines aNameAddress = new SwiftTextLines();
            if (!String.IsNullOrEmpty(sName))
            {
                aNameAddress.AddLine(sName, MAXADDRESSLINELENGTH, false);
            }
            else
            {
                aNameAddress.AddLine("UNBEKANNT");   // name requires a min length of 1 char
            }

            // name occupies exactly two lines
            aNameAddress.SetLineCount(2);

            {
                aNameAddress.AddLine(sAddressStreet ?? "UNBEKANNT");

                aNameAddress.AddLine(sAddressCity ?? "UNBEKANNT");
            }
            return aNameAddress;
        }

        #region Business logic

        /// <summary>
        /// Returns the <see cref="OutboxOrderType"/> code for this paymt.
        /// </summary>
        /// <remarks>
        /// derived classes return different types depending on the type of payment
        /// </remarks>
        public virtual OutboxOrderType DeriveOrderType()
        {
            // The base class has no order type; derived payments return theirs.
            return OutboxOrderType.None;
        }

        public virtual XmlDocument CreateOrderXml(OutboxOrderType nOrderType)
        {
            // The root element comes from the order type. The body is written into a string buffer
            // that is always closed, and only on success is it parsed into an XmlDocument; failure
            // returns null.
            string sOrderTag = OutboxOrderTypeConverter.GetOrderTag(nOrderType);

            StringWriter aStringWriter = new StringWriter(new StringBuilder(2048));
            XmlTextWriter aXmlWriter = new XmlTextWriter(aStringWriter);
            aXmlWriter.WriteStartDocument();
            aXmlWriter.WriteStartElement(sOrderTag);

            bool fSuccess = _WriteOrderXml(aXmlWriter, nOrderType);

            aXmlWriter.WriteEndElement();
            aXmlWriter.WriteEndDocument();
            aXmlWriter.Close();

            if (fSuccess)
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(aStringWriter.ToString());

                return xmlDocument;
            }

            return null;
        }

        private bool _WriteOrderXml(XmlWriter aXmlWriter, OutboxOrderType nOrderType)
        {
            bool fSuccess = false;

            // Dispatches on the scheme class; any class other than SEPA, DTAUS or DTAZV produces
            // no order.
            switch (this.PaymtSchemeClass)
            {
                case PaymtClass.SEPA:
                    fSuccess = _WriteSepaXml(aXmlWriter, nOrderType);
                    break;
                case PaymtClass.DTAUS:
                    fSuccess = _WriteRemittXml(aXmlWriter, nOrderType);
                    break;
                case PaymtClass.DTAZV:
                    fSuccess = _WriteIntRemittXml(aXmlWriter, nOrderType);
                    break;
                default:
                    fSuccess = false;
                    break;
            }

            return fSuccess;
        }

        /// <summary>
        /// Creates a new order.
        /// </summary>
        /// <param name="nOrderType">
        /// Order Type.
        /// </param>
        public OutboxOrder CreateOrder(OutboxOrderType nOrderType)
        {
            // No order is created when the XML cannot be built; otherwise the order takes the
            // owner account, amount, currency, order type, summary text and the payee's IBAN,
            // which is null for a non-IBAN account.
            XmlDocument aOrderXml = CreateOrderXml(nOrderType);
            if (aOrderXml == null)
                return null;

            string sOrderText = CreateOrderText(nOrderType);

            OutboxOrder aOutboxOrder = new OutboxOrder(Model, m_aAcct, aOrderXml);
            aOutboxOrder.CurrencyCode = this.CurrencyCode;
            aOutboxOrder.OrderAmount = m_dAmount;
            aOutboxOrder.OrderType = nOrderType;
            aOutboxOrder.OrderText = sOrderText;
            aOutboxOrder.RemittedAcctIBAN = this.IBAN;

            return aOutboxOrder;
        }

        public virtual string CreateOrderText(OutboxOrderType nOrderType)
        {
            // Builds the order summary from non-empty parts joined by CRLF: the primary name, the
            // formatted IBAN or else the account and bank text, a date only when it is later than
            // now, and the purpose with its appended tags.
            StringBuilder sOrderText = new StringBuilder(80);

            bool __AppendOrderText(string sText)
            {
                if (!String.IsNullOrEmpty(sText))
                {
                    if (sOrderText.Length > 0)
                        sOrderText.Append(Model.CRLF);
                    sOrderText.Append(sText);
                    return true;
                }
                return false;
            }

            __AppendOrderText(this.PrimaryPayeePayerName);

            if (!__AppendOrderText(SepaIBAN.Format(m_sPayeeAcctNo)))
            {
                __AppendOrderText(Txt.Format("Paymt_Account", m_sPayeeAcctNo, m_sPayeeBankCode));
            }

            if (m_tScheduledDate > SwiftDate.Now)
            {
                __AppendOrderText(Txt.Format("Paymt_Date", m_tScheduledDate.ToDateTime().ToShortDateString()));
            }

            SwiftTextLines aPaymtPurpose = _ProduceOrderTextPaymtPurpose();
            if (aPaymtPurpose != null && aPaymtPurpose.Count > 0)
            {
                __AppendOrderText(aPaymtPurpose.Join(Model.CRLF));
            }

            return sOrderText.ToString();
        }

        /// <summary>
        /// Every comparison must succeed: scheme, exact amount, account, bank code, and also order
        /// ID, PmtInfId, end-to-end ID, mandate ID and creditor ID. A single mismatch returns
        /// false.
        /// </summary>
        public bool IsDuplicate(Paymt aPaymt)
        {
            // check mandatory properties...

            if (aPaymt.SchemeType != m_nPaymtSchemeType)
                return false;

            if (aPaymt.m_dAmount != m_dAmount)
                return false;

            if (!Galvira.FinModel.Util.PrettyMuchTheSame(aPaymt.m_sPayeeAcctNo, m_sPayeeAcctNo, true))
                return false;
            if (!Galvira.FinModel.Util.PrettyMuchTheSame(aPaymt.m_sPayeeBankCode, m_sPayeeBankCode, true))
                return false;

            // ...and match any of the relevant unicity fields

            if (!Galvira.FinModel.Util.PrettyMuchTheSame(aPaymt.m_sOrderID, m_sOrderID, true))
                return false;

            if (!Galvira.FinModel.Util.PrettyMuchTheSame(aPaymt.m_sPmtInfId, m_sPmtInfId, true))
                return false;

            if (!Galvira.FinModel.Util.PrettyMuchTheSame(aPaymt.m_sEndToEndId, m_sEndToEndId, true))
                return false;

            if (!Galvira.FinModel.Util.PrettyMuchTheSame(aPaymt.m_sMandateId, m_sMandateId, true))
                return false;

            if (!Galvira.FinModel.Util.PrettyMuchTheSame(aPaymt.m_sCreditorId, m_sCreditorId, true))
                return false;

            return true;
        }

        public override bool MatchSearchText(string sSearch)
        {
            // Each field is lowercased before the search while sSearch is used as given, so only a
            // lowercase search string can match text with capitals. Null or empty search text
            // matches nothing.
            bool __Match(string s)
            {
                if (s != null)
                {
                    s = s.ToLowerInvariant();
                    if (s.IndexOf(sSearch) >= 0)
                        return true;
                }
                return false;
            }

            if (string.IsNullOrEmpty(sSearch))
                return false;

            return
                __Match(m_sPayeeName) ||
                __Match(m_aPaymtPurpose.Pack()) ||
                __Match(m_sEndToEndId) ||
                __Match(m_sPmtInfId) ||
                __Match(m_sMandateId) ||
                __Match(m_sCreditorId) ||
                __Match(m_sPayeeAcctNo) ||
                __Match(m_sPayeeBankCode) ||
                __Match(m_sUltimatePayeeName) ;
        }

        /// <summary>
        /// Provides specific match by comparing parameterized <see cref="Paymt"/> properties.
        /// </summary>
        /// <param name="aPaymt">
        /// Parameterized <see cref="Paymt"/>.
        /// </param>
        /// <returns>
        /// Zero if items don't match at all and one and above for different levels of match, where one is the lowest.
        /// Below are the key properties for match ranking, from usage to low-volume:
        /// <list type="bullet">
        ///     <item> <description> Debit </description> </item>
        ///     <item> <description> Amount </description> </item>
        ///     <item> <description> CurrencyCode </description> </item>
        ///     <item> <description> OrderID </description> </item>
        ///     <item> <description> PayeeAcctNo </description> </item>
        ///     <item> <description> PayeeBankCode </description> </item>
        ///     <item> <description> PayeeName </description> </item>
        ///     <item> <description> PaymtPurposeLines </description> </item>
        ///     <item> <description> Date </description> </item>
        /// </list>
        /// </returns>
        public virtual int Match(Paymt aPaymt)
        {
            // first, we match unambiguous items, from general to specific
            if (Debit != aPaymt.Debit)
                return 0;
            // Direction and amount must be equal, and the currencies must not conflict, before any
            // score is given; a missing currency on either side does not block a match.
            if (Amount != aPaymt.Amount)
                return 0;
            if (CurrencyCode != null && aPaymt.CurrencyCode != null && CurrencyCode != aPaymt.CurrencyCode)
                return 0;

            // match is found, now we check other items with ranking

            int nMatch = 1;

            // Starting from 1, equal order IDs and equal payee accounts add 100 each and an equal
            // bank code adds 1. Example: equal account and bank code, equal name digests and the
            // same date give 1 + 100 + 1 + 20 + 1 = 123.
            if (!String.IsNullOrEmpty(OrderID) && !String.IsNullOrEmpty(aPaymt.OrderID) && OrderID == aPaymt.OrderID)
                nMatch += 100;

            // check other accounts being referenced (not our own, but the one we pay to or get paid from)
            if (m_sPayeeAcctNo != null && aPaymt.m_sPayeeAcctNo != null && Model.SameAcctNo(m_sPayeeAcctNo, aPaymt.m_sPayeeAcctNo))
                nMatch += 100;
            if (m_sPayeeBankCode != null && aPaymt.m_sPayeeBankCode != null && m_sPayeeBankCode == aPaymt.m_sPayeeBankCode)
                nMatch += 1;

            //
            // enforced digest checks
            //

            {
                // d1 and d2 are the payee name digests, and d3 and d4 digests of each payment's
                // whole purpose; equal names add 20, a name found in the other payment's purpose
                // adds 10, each own purpose line found in the other's purpose adds 5, and an
                // end-to-end ID found there adds 10.
                string d1 = PayeePayerNameDigest;
                string d2 = aPaymt.PayeePayerNameDigest;
                string d3 = Ai.TextDigest(this.m_aPaymtPurpose.Join(""), 3);
                string d4 = Ai.TextDigest(aPaymt.m_aPaymtPurpose.Join(""), 3);

                if (d1 != null && d2 != null && d1 == d2)
                    nMatch += 20;
                if (d4 != null && d1 != null && d4.IndexOf(d1) >= 0)
                    nMatch += 10;
                if (d3 != null && d2 != null && d3.IndexOf(d2) >= 0)
                    nMatch += 10;

                if (d4 != null)
                {
                    foreach (string sPaymtPurpose in this.m_aPaymtPurpose)
                    {
                        string d = Ai.TextDigest(sPaymtPurpose, 3);
                        if (d != null && d4.IndexOf(d) >= 0)
                            nMatch += 5;
                    }

                    if (this.m_sEndToEndId != null)
                    {
                        string d = Ai.TextDigest(this.m_sEndToEndId, 3);
                        if (d != null && d4.IndexOf(d) >= 0)
                            nMatch += 10;
                    }
                }

                if (d3 != null)
                {
                    foreach (string sPaymtPurpose in aPaymt.m_aPaymtPurpose)
                    {
                        string d = Ai.TextDigest(sPaymtPurpose, 3);
                        if (d != null && d3.IndexOf(d) >= 0)
                            nMatch += 5;
                    }
                    if (aPaymt.m_sEndToEndId != null)
                    {
                        string d = Ai.TextDigest(aPaymt.m_sEndToEndId, 3);
                        if (d != null && d3.IndexOf(d) >= 0)
                            nMatch += 10;
                    }
                }
            }
            // low-ranking matching
            if (Date == aPaymt.Date)
                nMatch += 1;

            // Equal end-to-end IDs add 100, the same weight as an order ID or account match.
            if (m_sEndToEndId != null && aPaymt.m_sEndToEndId != null)
            {
                if (m_sEndToEndId == aPaymt.m_sEndToEndId)
                    nMatch += 100;
            }

            return nMatch;
        }

        public override string ToString()
        {
            // Date, primary text, secondary text and display value, separated by spaces.
            return SortByDate.ToString("d") + " " + ListPrimaryText + " " + ListSecondaryText + " " + DecValueDisplayString;
        }

        #endregion

        #region Access to columns

        public override object GetTableValue(string sColumnTag)
        {
            object aValue;

            // Maps grid and report column tags to values; tags not handled here go to the base
            // class.
            switch (sColumnTag)
            {
                case "PaymtScheme":
                    aValue = m_nPaymtSchemeType.GetDisplayName();
                    break;

                case "PaymtSchemeAbbr":
                    aValue = m_nPaymtSchemeType.GetPaymentSchemeTLA();
                    break;

                case "SvcLvl":
                    aValue = this.ServiceLevelCode;
                    break;

                case "OwnrAcct":
                    aValue = m_aAcct;
                    break;

                case "OwnrAcctIBAN":
                    aValue = m_aAcct?.IBAN;
                    break;

                case "OwnrAcctName":
                    aValue = m_aAcct?.AcctName;
                    break;

                case "ScheduledDate":
                    {
                        DateTime tValue = this.ScheduledDate.ToDateTime();
                        aValue = tValue == DateTime.MinValue ? null : (object)tValue;
                    }
                    break;

                case "CountryCode":
                case "PayeePayerCountryCode":
                    aValue = this.PayeePayerCountryCode;
                    break;

                case "CountryName":
                case "PayeePayerBankCountry":
                    {
                        WorldCountryInfo aCountryInfo = WorldInfo.FindCountry(this.PayeePayerCountryCode);
                        aValue = aCountryInfo?.Name;
                    }
                    break;
                case "CountryIcon":
                    {
                        WorldCountryInfo aCountryInfo = WorldInfo.FindCountry(PayeePayerCountryCode);
                        aValue = aCountryInfo?.IconName;
                    }
                    break;

                case "PayeePayerName":
                    aValue = Util.ToTitleCaps(this.PayeePayerName);
                    break;

                case "PayeePayerBankCode":
                    aValue = this.PayeePayerBankCode;
                    break;

                case "PayeePayerAcctNo":
                    aValue = this.PayeePayerAcctNo;
                    break;

                case "EndToEndId":
                    aValue = EndToEndId;
                    break;

                case "OriginatorId":
                    aValue = PmtInfId;
                    break;

                case "MandateId":
                    aValue = MandateId;
                    break;

                case "CreditorId":
                    aValue = CreditorId;
                    break;

                case "Purpose":
                    aValue = PaymtPurposeDisplayString;
                    break;

                case "OrderID":
                    aValue = this.OrderID;
                    break;

                case "Category":
                    aValue = this.UserCategory;
                    break;

                case "CategoryIcon":
                    aValue = this.GetUserCategoryIconName();
                    break;

                case "LclInstrmCd":
                    aValue = this.LocalInstrumentCode;
                    break;

                case "SeqTp":
                    aValue = this.SequenceType;
                    break;

                // Amount "Debit"

                case "DebitAmount":
                    // The debit and credit columns are mutually exclusive: each holds the amount
                    // for its direction and a null decimal otherwise.
                    aValue = this.Debit ? this.Amount : default(decimal?);
                    break;

                // Amount "Credit"

                case "CreditAmount":
                    aValue = this.IsIncome ? this.Amount : default(decimal?);
                    break;

                case "FutureBalance":
                    {
                        DateTime tScheduledDate = this.Date;
                        // The future balance is shown only for dates from today on; it needs an
                        // owner account.
                        aValue = tScheduledDate >= DateTime.Today ? this.m_aAcct.FutureBalance(tScheduledDate) : default(decimal?);
                    }
                    break;

                case "Date":
                    aValue = this.Date != DateTime.MinValue ? this.Date : default(DateTime?);
                    break;

                case "PurposeCode":
                    aValue = PurposeCode;
                    break;

                case "Amount":
                    aValue = Amount;
                    break;

                case "PayeePayerStreetName":
                    aValue = PayeePayerStreetName;
                    break;

                case "PayeePayerTownName":
                    aValue = PayeePayerTownName;
                    break;

                case "PayeePayerBankStreetName":
                    aValue = PayeePayerBankAddressStreet;
                    break;

                case "PayeePayerBankTownName":
                    aValue = PayeePayerBankAddressCity;
                    break;

                case "PayeePayerAddress":
                    aValue = PayeePayerStreetName + Environment.NewLine + PayeePayerTownName;
                    break;

                case "PayeePayerBankAddress":
                    aValue = PayeePayerBankAddressStreet + Environment.NewLine + PayeePayerBankAddressCity;
                    break;

                case "IntRemittMethod":
                    // DTAZV-only columns return null for every other scheme, without reaching the
                    // shared return.
                    if (this.SchemeType != PaymtSchemeType.DtazvCreditTransfer)
                        return null;
                    aValue = this.IntRemittMethod;
                    break;

                case "IntRemittInstructionCode":
                    if (this.SchemeType != PaymtSchemeType.DtazvCreditTransfer)
                        return null;
                    aValue = CategoryPurposeCode;
                    break;

                case "IntRemittInstructionText":
                    if (this.SchemeType != PaymtSchemeType.DtazvCreditTransfer)
                        return null;
                    aValue = IntRemittInstruction;
                    break;

                case "CostBearer":
                    aValue = this.CostBearer;
                    break;

                case "CostBearerCode":
                    aValue = this.CostBearerCode;
                    break;

                case "CostBearerAcct":
                    aValue = this.CostBearerAcct;
                    break;

                case "PayeePayerIBAN":
                    {
                        string sPayeePayerAcctNo = PayeePayerAcctNo;
                        // IBAN and BIC columns show the stored value only when it is valid, so
                        // domestic identifiers leave them empty.
                        aValue = SepaIBAN.IsValid(sPayeePayerAcctNo) ? sPayeePayerAcctNo : (string)null;
                    }
                    break;

                case "PayeePayerBIC":
                    {
                        string sPayeePayerBankCode = PayeePayerBankCode;
                        aValue = SepaBIC.IsValid(sPayeePayerBankCode) ? sPayeePayerBankCode : (string)null;
                    }
                    break;

                case "PayeePayerBankName":
                    aValue = PayeePayerBankName;
                    break;

                case "MandateDateOfSignature":
                    {
                        SwiftDate tMandateDateOfSignature = MandateDateOfSignature;
                        aValue = tMandateDateOfSignature.IsNull ? null : (object)tMandateDateOfSignature.ToDateTime();
                    }
                    break;

                case "Acct":
                    aValue = m_aAcct;
                    break;

                case "PaymtPurpose":
                    aValue = PaymtPurpose.ToString();
                    break;

                default:
                    // Default implementation for some standard columns 
                    aValue = base.GetTableValue(sColumnTag);
                    break;
            }

            return aValue;
        }

        public override string FormatReportValue(string sColumnTag, object aValue)
        {
            string sText;

            // Formats values produced by GetTableValue; each cast expects the type that its column
            // returns.
            switch (sColumnTag)
            {
                case "IntRemittMethod":
                    sText = IntRemittPaymtMethodConverter.GetDescription((string)aValue);
                    break;

                case "IntRemittInstructionCode":
                    sText = IntRemittInstructionCodeConverter.GetDescription((string)aValue);
                    break;

                case "CostBearer":
                    sText = IntRemittCostBearerConverter.GetDescription((IntRemittCostBearer)aValue);
                    break;

                case "PurposeCode":
                    sText = SepaPurposeCodeConverter.GetDescription((string)aValue);
                    break;

                case "LclInstrmCd":
                    sText = Galvira.Sepa.SepaLocalInstrumentCode.GetDescription((string)aValue);
                    break;

                case "SeqTp":
                    sText = SepaSequenceTypeConverter.GetDescription((string)aValue);
                    break;

                case "Value":
                case "Amount":
                    sText = ModelAmount.FormatCurrency((decimal)aValue, this.CurrencyCode);
                    break;

                default:
                    sText = base.FormatReportValue(sColumnTag, aValue);
                    break;
            }

            return sText;
        }

        protected override PaymtSchema GetReportSchema(string sAspectName = null)
        {
            // The schema follows the scheme type; _ValidateSchema iterates its fields.
            return this.Model.PaymtSchemas.GetPaymtSchema(m_nPaymtSchemeType);
        }

        internal static void AppendPaymtListReport(ModelDocument aReport, PaymtBatch<Paymt> aBatch)
        {
            // Adds a table of the batch's payments to the report; nothing is added for a null or
            // empty batch.
            if (aBatch == null || aBatch.Count == 0)
                return;

            PaymtClass nPaymtClass = aBatch.MasterPaymt.PaymtSchemeClass;

            ReportTable aTable = new ReportTable();
            aTable.TopMargin = 20;

            ReportTableColumn aColumn = new ReportTableColumn();
            aColumn.HeaderText = Txt.Get("Paymt_ReportPayeeName");
            aColumn.Width = 20;
            aTable.Columns.Add(aColumn);

            // The master's scheme class picks the columns: SEPA uses one IBAN column of width 24,
            // other classes two columns for account and bank code.
            if (nPaymtClass == PaymtClass.SEPA)
            {
                aColumn = new ReportTableColumn();
                aColumn.HeaderText = Txt.Get("Paymt_ReportPayeeIBAN");
                aColumn.Width = 24;
                aTable.Columns.Add(aColumn);
            }
            else
            {
                aColumn = new ReportTableColumn();
                aColumn.HeaderText = Txt.Get("Paymt_ReportPayeeAcctNo");
                aColumn.Width = 10;
                aTable.Columns.Add(aColumn);

                aColumn = new ReportTableColumn();
                aColumn.HeaderText = Txt.Get("Paymt_ReportPayeeBankCode");
                aColumn.Width = 10;
                aTable.Columns.Add(aColumn);
            }

            aColumn = new ReportTableColumn();
            aColumn.HeaderText = Txt.Get("Paymt_ReportPurpose");
            aColumn.Width = 40;
            aTable.Columns.Add(aColumn);

            aColumn = new ReportTableColumn();
            aColumn.HeaderText = Txt.Get("Paymt_ReportAmount");
            aColumn.Width = 15;
            aColumn.Alignment = ReportTextAlignment.Right;
            aTable.Columns.Add(aColumn);

            foreach (Paymt aPaymt in aBatch)
            {
                ReportTableRow aRow = new ReportTableRow(aTable);

                aRow.AddCell(aPaymt.PayeePayerName);

                if (nPaymtClass == PaymtClass.SEPA)
                {
                    aRow.AddCell(aPaymt.PayeePayerAcctNo);
                }
                else
                {
                    aRow.AddCell(aPaymt.PayeePayerAcctNo);
                    aRow.AddCell(aPaymt.PayeePayerBankCode);
                }

                aRow.AddCell(aPaymt.PaymtPurpose.ToString());
                aRow.AddCell(ModelAmount.FormatCurrency(aPaymt.Amount, aPaymt.CurrencyCode));

                aTable.Rows.Add(aRow);
            }

            aReport.AddSnippet(aTable);
        }

        internal static void AddReportOutboxInfo(ModelDocument aReport, OutboxOrder aOutboxOrder)
        {
            // Adds outbox state, transmission time (empty when unset), reference and the response
            // texts, one per line; nothing is added without an order.
            if (aOutboxOrder != null)
            {
                aReport.AddSubHeader(Txt.Get("AcctPaymt_ReportOutboxInfoResponseSubHeader"));

                aReport.AddDictionaryEntry(Txt.Get("AcctPaymt_ReportOutboxInfoStateLabel"), aOutboxOrder.StateText);

                DateTime tDateTime = aOutboxOrder.TransmittedDateTime;
                string sDateTime = tDateTime != DateTime.MinValue ? tDateTime.ToString("G") : string.Empty;
                aReport.AddDictionaryEntry(Txt.Get("AcctPaymt_ReportOutboxExecutedDateTimeLabel"), sDateTime);

                aReport.AddDictionaryEntry(Txt.Get("AcctPaymt_ReportOutboxInfoReferenceLabel"), aOutboxOrder.OrderReference);

                aReport.AddDictionaryEntry(Txt.Get("AcctPaymt_ReportOutboxInfoResponeLabel"), string.Join(Environment.NewLine, aOutboxOrder.ResponseTexts));
            }
        }
        #endregion

        #region Miscellenaous

        /// <summary>
        /// Called by the Amount and Debit setters with the signed value from before the change.
        /// </summary>
        protected virtual void OnDecValueChanged(decimal dOldDecValue)
        {
            // no default implementation
        }

        internal virtual void Repair()
        {
            // a default country code that the payee IBAN contradicts is cleared
            if (this.m_sPayeeCountryCode == WorldInfo.DefaultCountryCode)
            {
                SepaIBAN aPayeeIBAN = SepaIBAN.TryCapture(m_sPayeeAcctNo);
                if (!aPayeeIBAN.IsNull && aPayeeIBAN.CountryCode != this.m_sPayeeCountryCode)
                    this.PayeePayerCountryCode = null; // derive from IBAN or bank-code
            }

            // previous versions based on LiteDB might have this wrong
            if (this.Type == PaymtType.StatementEntry && m_sCurrencyCode != this.Acct.CurrencyCode)
                this.CurrencyCode = this.Acct.CurrencyCode;
        }

        private void _SetSepaPaymtPurpose(SwiftTextLines aPaymtPurpose, PaymtClass nPaymtClass, bool fDebit)
        {
            // Parses tagged lines of the form "TAGS+text", with four characters and '+' at index
            // 4, into fields; untagged lines, SVWZ+ text and unknown tags stay in the purpose.
            m_aPaymtPurpose = new SwiftTextLines();

            string sAbwa = null;
            string sAbwe = null;

            for (int i = 0; i < aPaymtPurpose.Count; i++)
            {
                string sLine = aPaymtPurpose[i];
                if (sLine == null)
                    continue;

                // Lines shorter than five characters or without '+' at index 4 are plain purpose
                // text.
                if (sLine.Length < 5 || sLine[4] != '+')
                {
                    m_aPaymtPurpose.AddLine(sLine);
                    continue;
                }

                string sTag = sLine.Substring(0, 4);
                string sText = sLine.Substring(5);

                switch (sTag)
                {
                    case "EREF":
                        m_sEndToEndId = SepaUtil.TrimReference(sText);
                        break;

                    case "KREF":
                        m_sPmtInfId = SepaUtil.TrimReference(sText);
                        break;

                    case "MREF":
                        m_sMandateId = sText;
                        break;

                    case "CRED":
                    case "DEBT":
                        m_sCreditorId = sText;
                        break;

                    case "SVWZ":
                        m_aPaymtPurpose.AddLine(sText);
                        break;

                    case "TXTS":
                        {
                            // TXTS text shorter than two characters is ignored. The key is the
                            // first two characters, and the extension the next three when the text
                            // has five or more: "12345" gives key "12" and extension "345".
                            if (sText.Length < 2)
                                break;

                            string sTextKey = sText.Substring(0, 2);
                            string sTextKeyExt = null;
                            if (sText.Length >= 5)
                                sTextKeyExt = sText.Substring(2, 3);

                            // For SEPA debits the key and extension give a purpose code; for SEPA
                            // credits they give a local instrument and sequence type; for DTAZV
                            // the key is the remittance method.
                            if (nPaymtClass == PaymtClass.SEPA)
                            {
                                if (fDebit)
                                {
                                    m_sPurpCd = SepaPurposeCodeConverter.FromTextKey(Galvira.FinModel.Model.ParseInt(sTextKey), Galvira.FinModel.Model.ParseInt(sTextKeyExt));
                                }
                                else
                                {
                                    m_sLclInstrmCd = SepaLocalInstrumentCodeConverter.FromTextKey(sTextKey);
                                    m_sSqTp = SepaSequenceTypeConverter.FromTextKeyExt(sTextKeyExt);
                                }
                            }
                            else if (nPaymtClass == PaymtClass.DTAZV)
                            {
                                m_sIntRemittMethod = sTextKey;
                            }
                        }
                        break;

                    case "MDOS":
                    case "MDAT":
                        try
                        {
                            // An unparsable date is ignored and the previous value stays.
                            m_tMandateDateOfSignature = SwiftDate.Parse(sText);
                        }
                        catch
                        {
                            // ignore invalid dates
                        }
                        break;

                    case "PADR":
                        {
                            // Street and town are split at MULTILINEFIELDSEPARATOR; a line written
                            // by _ProduceOrderTextPaymtPurpose with only a town yields an empty
                            // street at index 0.
                            SwiftTextLines vAddress = new SwiftTextLines(sText.Split(MULTILINEFIELDSEPARATOR));
                            m_sPayeeStreetName = vAddress[0];
                            m_sPayeeTownName = vAddress[1];
                        }
                        break;

                    case "BNAM":
                        m_sPayeeBankName = sText;
                        break;

                    case "BADR":
                        {
                            SwiftTextLines vAddress = new SwiftTextLines(sText.Split(MULTILINEFIELDSEPARATOR));
                            m_sPayeeBankStreetName = vAddress[0];
                            m_sPayeeBankTownName = vAddress[1];
                        }
                        break;

                    case "PTCB":
                        m_nCostBearer = IntRemittCostBearerConverter.FromCode(sText);
                        break;

                    case "PTCA":
                        m_nCostBearerAcctOID = Galvira.FinModel.Model.ParseInt(sText);
                        break;

                    case "PTMT":
                        m_sIntRemittMethod = sText;
                        break;

                    case "PT20":
                        m_sIntRemittInstruction = sText;
                        break;

                    case "PURP":
                        // Text longer than four characters carries a four-letter code followed by
                        // purpose text, for example "RENTMay" gives code RENT and line "May"; CORT
                        // and INTC are category purpose codes; anything else is a purpose code.
                        if (sText.Length > 4)
                        {
                            m_sPurpCd = sText.Substring(0, 4);
                            m_aPaymtPurpose.AddLine(sText.Substring(4));
                        }
                        else if (sText == "CORT" || sText == "INTC")
                        {
                            m_sCtgyPurpCd = sText;
                        }
                        else
                        {
                            m_sPurpCd = sText;
                        }
                        break;

                    case "CPCD":
                        m_sCtgyPurpCd = sText;
                        break;

                    case "LCIC":
                        m_sLclInstrmCd = sText;
                        break;

                    case "SQTP":
                        m_sSqTp = sText;
                        break;

                    case "ABWA":
                        sAbwa = sText;
                        break;

                    case "ABWE":
                        sAbwe = sText;
                        break;

                    default:
                        m_aPaymtPurpose.AddLine(sLine);
                        break;
                }
            }

            // ABWA and ABWE are resolved after the loop, when the creditor ID is known. With a
            // creditor ID on a debit, or none on a credit, ABWA names the ultimate party;
            // otherwise ABWE. The unused one stays as a tagged purpose line.
            if (sAbwa != null || sAbwe != null)
            {
                if ((m_sCreditorId != null && fDebit) || (m_sCreditorId == null && !fDebit))
                {
                    m_sUltimatePayeeName = sAbwa;
                    if (sAbwe != null)
                        m_aPaymtPurpose.AddLine("ABWE+" + sAbwe);
                }
                else
                {
                    m_sUltimatePayeeName = sAbwe;
                    if (sAbwa != null)
                        m_aPaymtPurpose.AddLine("ABWA+" + sAbwa);
                }
            }
        }

        private SwiftTextLines _ProduceOrderTextPaymtPurpose()
        {
            // Works on a clone, so the stored purpose stays unchanged; each non-empty field is
            // appended as a tag line that _SetSepaPaymtPurpose can read back.
            SwiftTextLines aPaymtPurpose = m_aPaymtPurpose.Clone();

            if (m_sEndToEndId != null)
                aPaymtPurpose.AddLine("EREF+" + m_sEndToEndId);
            if (m_sPmtInfId != null)
                aPaymtPurpose.AddLine("KREF+" + m_sPmtInfId);
            if (m_sMandateId != null)
                aPaymtPurpose.AddLine("MREF+" + m_sMandateId);
            if (m_sCreditorId != null)
                aPaymtPurpose.AddLine("CRED+" + m_sCreditorId);
            if (m_sPurpCd != null)
                aPaymtPurpose.AddLine("PURP+" + m_sPurpCd);
            if (m_sCtgyPurpCd != null)
                aPaymtPurpose.AddLine("CPCD+" + m_sCtgyPurpCd);
            if (!m_tMandateDateOfSignature.IsNull)
                aPaymtPurpose.AddLine("MDOS+" + m_tMandateDateOfSignature.ToString());
            if (m_sLclInstrmCd != null)
                aPaymtPurpose.AddLine("LCIC+" + m_sLclInstrmCd);
            if (m_sSqTp != null)
                aPaymtPurpose.AddLine("SQTP+" + m_sSqTp);

            if (m_sUltimatePayeeName != null)
            {
                // Uses the same creditor ID and direction rule as _SetSepaPaymtPurpose to choose
                // between ABWA and ABWE, so a round trip restores the ultimate name.
                if ((m_sCreditorId != null && this.Debit) || (m_sCreditorId == null && !this.Debit))
                    aPaymtPurpose.AddLine("ABWA+" + m_sUltimatePayeeName);
                else
                    aPaymtPurpose.AddLine("ABWE+" + m_sUltimatePayeeName);
            }

            if (m_sPayeeStreetName != null || m_sPayeeTownName != null)
            {
                // The street comes first, and the separator is added only before a town:
                // "PADR+Main St" plus town "Springfield" gives "PADR+Main St" + separator +
                // "Springfield".
                string sAddress = "PADR+";
                if (m_sPayeeStreetName != null)
                    sAddress += m_sPayeeStreetName;
                if (m_sPayeeTownName != null)
                    sAddress = sAddress + MULTILINEFIELDSEPARATOR + m_sPayeeTownName;
                aPaymtPurpose.AddLine(sAddress);
            }

            if (m_sPayeeBankName != null)
                aPaymtPurpose.AddLine("BNAM+" + m_sPayeeBankName);

            if (m_sPayeeBankStreetName != null || m_sPayeeBankTownName != null)
            {
                string sBankAddress = "BADR+";
                if (m_sPayeeBankStreetName != null)
                    sBankAddress += m_sPayeeBankStreetName;
                if (m_sPayeeBankTownName != null)
                    sBankAddress = sBankAddress + MULTILINEFIELDSEPARATOR + m_sPayeeBankTownName;
                aPaymtPurpose.AddLine(sBankAddress);
            }

            // Cost bearer, charges account, method and instruction are tagged only for DTAZV
            // payments.
            if (m_nPaymtSchemeType == PaymtSchemeType.DtazvCreditTransfer)
            {
                if (m_nCostBearer != IntRemittCostBearer.Null)
                    aPaymtPurpose.AddLine("PTCB+" + IntRemittCostBearerConverter.ToCode(m_nCostBearer));
                if (m_nCostBearerAcctOID != 0)
                    aPaymtPurpose.AddLine("PTCA+" + m_nCostBearerAcctOID.ToString());
                if (m_sIntRemittMethod != null)
                    aPaymtPurpose.AddLine("PTMT+" + m_sIntRemittMethod);
                if (m_sIntRemittInstruction != null)
                    aPaymtPurpose.AddLine("PT20+" + m_sIntRemittInstruction);
            }

            return aPaymtPurpose;
        }

        private static void _SetPostalAddress(SepaMessageInfo aMessageInfo, SepaPostalAddress aPostalAddress, string sStreetNameAndBuildingNumber, string sPostCodeAndTownName, string sCountryCode)
        {
            // Message versions below 8 get up to two unstructured address lines; later versions
            // get structured street and town. Both are cut to 70 characters, and the country is
            // always set.
            if (aMessageInfo.Version < 8)
            {
                List<string> vsAddressLines = new List<string>();
                if (!String.IsNullOrEmpty(sStreetNameAndBuildingNumber))
                    vsAddressLines.Add(Galvira.FinModel.Model.Trim(sStreetNameAndBuildingNumber, 70));
                if (!String.IsNullOrEmpty(sPostCodeAndTownName))
                    vsAddressLines.Add(Galvira.FinModel.Model.Trim(sPostCodeAndTownName, 70));
                aPostalAddress.AddressLines = vsAddressLines.ToArray();
            }
            else
            {
                aPostalAddress.StreetName = Galvira.FinModel.Model.Trim(sStreetNameAndBuildingNumber, 70);
                aPostalAddress.TownName = Galvira.FinModel.Model.Trim(sPostCodeAndTownName, 70);
            }
            aPostalAddress.Country = sCountryCode;
        }
        #endregion        

        #region IPaymtTemplate Implementation

        string IPaymtTemplate.Name
        {
            get { return this.PayeePayerName; }
        }

        string IPaymtTemplate.DomesticAcctNo
        {
            get
            {
                // For a valid German IBAN the domestic account number is extracted; for a valid
                // foreign IBAN null is returned; anything else is returned as stored.
                if (SepaIBAN.IsValid(m_sPayeeAcctNo))
                {
                    if (SepaIBAN.GetCountryCode(m_sPayeeAcctNo) == "DE")
                        return SepaGermanIBAN.GetAcctNo(m_sPayeeAcctNo);
                    return null;
                }
                return m_sPayeeAcctNo;
            }
        }

        public string IBAN
        {
            get
            {
                // Returns the stored account number only when it is a valid IBAN.
                if (!SepaIBAN.IsValid(m_sPayeeAcctNo))
                {
                    return null;
                }
                return m_sPayeeAcctNo;
            }
        }

        string IPaymtTemplate.DomesticBankCode
        {
            get
            {
                // A valid BIC yields the domestic bank code only when the account is a valid
                // German IBAN, otherwise null; a non-BIC bank code is returned as stored.
                if (SepaBIC.IsValid(m_sPayeeBankCode))
                {
                    if (SepaIBAN.IsValid(m_sPayeeAcctNo) && SepaIBAN.GetCountryCode(m_sPayeeAcctNo) == "DE")
                        return SepaGermanIBAN.GetBankCode(m_sPayeeAcctNo);
                    return null;
                }
                return m_sPayeeBankCode;
            }
        }

        public string BIC
        {
            get
            {
                // Returns the stored bank code only when it is a valid BIC.
                if (!SepaBIC.IsValid(m_sPayeeBankCode))
                {
                    return null;
                }
                return m_sPayeeBankCode;
            }
        }

        string IPaymtTemplate.CountryCode
        {
            get { return PayeePayerCountryCode; }
        }

        string IPaymtTemplate.StreetName
        {
            get { return PayeePayerStreetName; }
        }

        string IPaymtTemplate.TownName
        {
            get { return PayeePayerTownName; }
        }

        string IPaymtTemplate.BankName
        {
            get { return PayeePayerBankName; }
        }

        string IPaymtTemplate.BankStreetName
        {
            get { return PayeePayerBankAddressStreet; }
        }

        string IPaymtTemplate.BankTownName
        {
            get { return PayeePayerBankAddressCity; }
        }

        #endregion

        #region Batching

        /// <summary>
        /// NULL and OIDTBD both mean not in a batch; otherwise the value is the master's OID, so
        /// the master holds its own OID here.
        /// </summary>
        private int m_nBatchOID = (int)PersistOIDFlags.OIDTBD;

        internal void InitBatchOID(int nBatchOID)
        {
            // refresh (in-case of load) or start counter (in-case of new object[s])
            if (nBatchOID != (int)PersistOIDFlags.NULL)
            {
                this.Model.BumpLastOID(nBatchOID);
            }
            m_nBatchOID = nBatchOID;
        }

        public int BatchOID
        {
            get
            {
                return m_nBatchOID;
            }

            set
            {
                // Marks dirty only when the batch changes.
                if (value != m_nBatchOID)
                {
                    m_nBatchOID = value;
                    SetDirty(true);
                }
            }
        }

        public int SortByOID
        {
            get
            {
                // Batch members sort under their master's OID, so a batch stays together; other
                // payments use their own OID.
                if (m_nBatchOID != (int)PersistOIDFlags.NULL && m_nBatchOID != (int)PersistOIDFlags.OIDTBD)
                {
                    return m_nBatchOID;
                }
                return base.OID;
            }
        }

        /// <summary>
        /// Gets whether this payment is a batch master, a batch slave or not part of a batch.
        /// </summary>
        public BatchPaymtTypes BatchPaymtType
        {
            get
            {
                // Master when the payment's own OID equals its batch OID, slave otherwise.
                if (m_nBatchOID != (int)PersistOIDFlags.NULL && m_nBatchOID != (int)PersistOIDFlags.OIDTBD)
                {
                    if (base.OID != m_nBatchOID)
                    {
                        return BatchPaymtTypes.BatchSlave;
                    }
                    else
                    {
                        return BatchPaymtTypes.BatchMaster;
                    }
                }

                return BatchPaymtTypes.Null;

            }
        }

        /// <summary>
        /// Tests if entry/object... 
        /// </summary>
        public bool IsNotInBatch
        {
            get { return (m_nBatchOID == (int)PersistOIDFlags.NULL || m_nBatchOID == (int)PersistOIDFlags.OIDTBD); }
        }

        /// <summary>
        /// Tests if item is master, when found (this:Top) return true, else false
        /// </summary>
        public bool IsBatchMaster
        {
            get
            {
                if (m_nBatchOID == (int)PersistOIDFlags.NULL || m_nBatchOID == (int)PersistOIDFlags.OIDTBD)
                {
                    return false;
                }

                return (base.OID == m_nBatchOID);
            }
        }

        /// <summary>
        /// Tests if item (the other account transaction info) is Slave and exclusive to IsMaster
        /// </summary>
        public bool IsBatchSlave
        {
            get
            {
                if (m_nBatchOID == (int)PersistOIDFlags.NULL || m_nBatchOID == (int)PersistOIDFlags.OIDTBD)
                {
                    return false;
                }

                return (base.OID != m_nBatchOID);
            }
        }

        /// <summary>
        /// Returns true if this is a batch master and is expanded.
        /// </summary>
        public bool IsBatchExpanded
        {
            get
            {
                // True only for an expanded master; the setter stores the flag without checks.
                if (m_nBatchOID == (int)PersistOIDFlags.NULL || m_nBatchOID == (int)PersistOIDFlags.OIDTBD)
                {
                    return false;
                }

                return (this.IsBatchMaster && m_fIsBatchExpanded);
            }
            set
            {
                m_fIsBatchExpanded = value;
            }
        }

        /// <summary>
        /// Returns the batch master of this payment, if it is part of a batch.
        /// </summary>
        public Paymt BatchMaster
        {
            get
            {
                Paymt aMaster = null;

                switch (this.BatchPaymtType)
                {
                    case BatchPaymtTypes.BatchMaster:
                        aMaster = this; break;

                    case BatchPaymtTypes.BatchSlave:
                        // A slave finds its master through the parent collection, which must be a
                        // PaymtsCollection; without a parent the result is null.
                        aMaster = ((PaymtsCollection)this.Parent)?.FindBatchMaster(this.BatchOID); break;
                    default:
                        aMaster = null;
                        break;
                }

                return aMaster;
            }
        }

        public PaymtBatch<TPaymt> GetBatch<TPaymt>() where TPaymt : Paymt
        {
            // Only a master returns its batch; all others return null.
            if (this.IsBatchMaster)
            {
                return ((PaymtsCollection)this.Parent)?.GetTypedBatch<TPaymt>((TPaymt)this);
            }
            return null;
        }

        /// <summary>
        /// Zero-based position among the batch's slaves, set only by ReIndexBatches.
        /// </summary>
        int m_nBatchIndex = 0;

        /// <summary>
        /// Index of this payment within its batch, or zero if it is not a batch slave.
        /// </summary>
        public int BatchSlaveIndex
        {
            get
            {
                // Zero for non-slaves and for slaves without a parent collection.
                return (this.IsBatchSlave && (this.Parent != null)) ? m_nBatchIndex : 0;
            }
        }

        public int BatchSlaveCount
        {
            get
            {
                // Zero unless this is a master inside a collection.
                if (!this.IsBatchMaster || this.Parent == null)
                {
                    return 0;
                }

                PaymtBatch<Paymt> aPaymtBatch = this.GetBatch<Paymt>();
                if (aPaymtBatch == null)
                {
                    return 0;
                }

                return aPaymtBatch.Count;
            }
        }

        public string BatchIndexText
        {
            get
            {
                string sText = null;

                if (this.IsBatchSlave)
                {
                    // The index is shown one-based: the second slave of five gives 2 and 5 as
                    // arguments.
                    int i =                 this.BatchSlaveIndex + 1;
                    int nCount =            this.BatchMaster.BatchSlaveCount;

                    sText = Txt.Format("AcctStmtEntry_SplitSlaveNumeration", i, nCount);
                }

                return sText;
            }
        }
                
        internal static void ReIndexBatches(PaymtsCollection vPaymts)
        {
            // Walks a collection in order, numbering slaves behind their master; the collection
            // must keep each master directly followed by its slaves. Masters without slaves and
            // slaves outside their master's run are reset to no batch.
            Paymt aBatchMaster = null;
            int nBatchIndex = 0;
            vPaymts.BeginUpdate();

            foreach (Paymt aPaymt in vPaymts)
            {
                aPaymt.m_nBatchIndex = 0;

                if (aBatchMaster != null)
                {
                    if (aPaymt.BatchOID != aBatchMaster.BatchOID)
                    {
                        // A master followed directly by a payment from another batch had no slaves
                        // and is reset.
                        if (nBatchIndex == 0)
                        {
                            // reset orphan
                            aBatchMaster.ResetAllBatchFlags();
                        }
                        else
                        {
                            nBatchIndex = 0;
                        }

                        // exit the batch scope
                        aBatchMaster = null;
                    }
                    else
                    {
                        // Consecutive slaves get 0, 1, 2 and so on: a master with two slaves
                        // numbers them 0 and 1.
                        aPaymt.m_nBatchIndex = nBatchIndex++;

                        // move on, batch master has been initialized
                        continue;
                    }
                }

                if (aPaymt.IsBatchMaster)
                {
                    aBatchMaster = aPaymt;
                }
                else if (aPaymt.IsBatchSlave)
                {
                    // reset orphan
                    aPaymt.ResetAllBatchFlags();
                }
            }

            // The last master in the collection is reset when no slaves followed it.
            if (aBatchMaster != null && nBatchIndex == 0)
            {
                // reset orphan
                aBatchMaster.ResetAllBatchFlags();
            }

            vPaymts.EndUpdate();
        }

        public ModelChevronType ChevronType
        {
            get
            {
                // Only masters show a chevron, and it shows the action that is available: Collapse
                // when expanded, Expand otherwise.
                ModelChevronType nChevronType = ModelChevronType.None;
                if (this.IsBatchMaster)
                {
                    nChevronType = this.IsBatchExpanded ? ModelChevronType.Collapse : ModelChevronType.Expand;
                }
                return nChevronType;
            }
        }

        public bool IsVisible
        {
            get
            {
                // A slave is visible only while its master is visible and expanded; a slave whose
                // master cannot be found stays visible.
                if (this.IsBatchSlave)
                {
                    Paymt aBatchMaster = this.BatchMaster;
                    if (aBatchMaster != null && aBatchMaster.IsVisible)
                        return aBatchMaster.IsBatchExpanded;
                }
                return true;
            }
        }

        public bool Expand(bool fExpand)
        {
            // Changes only the expansion of masters and reports whether anything changed.
            bool fChange = false;

            if (this.IsBatchMaster && m_fIsBatchExpanded != fExpand)
            {
                m_fIsBatchExpanded = fExpand;
                this.SetChanged();
                fChange = true; // we want the row to redisplay itself immediately
            }
            return fChange;
        }

        /// <summary>
        /// One shared comparer orders all payments by date.
        /// </summary>
        private static IComparer g_aComparer = new PaymtDateComparer<Paymt>(false);

        public override int CompareTo(object aObject)
        {
            return g_aComparer.Compare(this, aObject);
        }

        bool m_fIsBatchExpanded = false;

        internal void ResetAllBatchFlags()
        {
            // Clears batch membership, expansion and index inside one update; statement entries
            // also drop their split.
            this.BeginUpdate();
            this.BatchOID = (int) PersistOIDFlags.NULL;
            this.IsBatchExpanded = false;
            this.m_nBatchIndex = 0;

            AcctStmtEntry aStmtEntry = this as AcctStmtEntry;
            if (aStmtEntry != null)
            {
                aStmtEntry.SetSplit(AcctStmtEntrySplit.None, 0);
            }

            this.EndUpdate();
        }
        #endregion

        #region Validation

        public bool ValidateScheme(ICollection<string> vsErrors = null)
        {
            // Dispatches to the validator for the scheme; the user schemes and DTAUS always pass,
            // and Null or unknown schemes always fail.
            switch (this.SchemeType)
            {
                case PaymtSchemeType.UserExpense:
                case PaymtSchemeType.UserIncome:
                    return true;

                case PaymtSchemeType.DtausCreditTransfer:
                    return true;

                case PaymtSchemeType.DtazvCreditTransfer:
                    return this.ValidateDTAZV(vsErrors);

                case PaymtSchemeType.SepaCreditTransfer:
                case PaymtSchemeType.SepaDirectDebitCore:
                case PaymtSchemeType.SepaDirectDebitB2B:
                case PaymtSchemeType.SepaInstantCreditTransfer:
                case PaymtSchemeType.GbicUrgentCreditTransfer:
                    return this.ValidateSepa(vsErrors);

                case PaymtSchemeType.GbicForeignCreditTransfer:
                    return this.ValidateIntRemittIso20022(vsErrors);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Validates the payment properties for the supported SEPA schemes.
        /// </summary>
        /// <returns>
        /// <c>true</c> if all validation constraints were met, otherwise <c>false</c>.
        /// </returns>
        public bool ValidateSepa(ICollection<string> vsErrors = null)
        {
            // Business check - common to all SEPA Credit Transfer and Direct Debit schemes
            if (m_aAcct == null)        // entity not loaded (e.g. stripped-down entities in Inbox)
                return false;

            // Batch members, non-SEPA schemes and payments without an account fail without adding
            // any error text.
            if (this.BatchPaymtType != BatchPaymtTypes.Null)
                return false;

            if (this.PaymtSchemeClass != PaymtClass.SEPA)
                return false;

            // A null list is replaced by a private one, so the caller only gets the result; the
            // result also counts entries that were already in a list passed in.
            if (vsErrors == null)
                vsErrors = new List<string>();

            _ValidateOwnerAcctIBAN(vsErrors);

            // SEPA requires EUR as the effective currency, including the scheme fallback.
            if (this.CurrencyCode != "EUR")
                vsErrors.Add(Txt.Get("Paymt_ErrorCurrency"));

            _ValidateSchema(vsErrors);

            return vsErrors.Count == 0;
        }

        /// <summary>
        /// Validates the payment properties for the foreign ISO 20022 credit transfer scheme.
        /// </summary>
        /// <returns>
        /// <c>true</c> if all validation constraints were met, otherwise <c>false</c>.
        /// </returns>
        public bool ValidateIntRemittIso20022(ICollection<string> vsErrors = null)
        {
            // Checks the owner IBAN and currency, a valid payment currency, the schema fields, a
            // payee bank code or name, and the charges account's IBAN and currency.
            if (m_aAcct == null)        // entity not loaded (e.g. stripped-down entities in Inbox)
                return false;

            if (vsErrors == null)
                vsErrors = new List<string>();

            _ValidateOwnerAcctIBAN(vsErrors);
            _ValidateCurrencyRequired(vsErrors);
            _ValidateSchema(vsErrors);

            if (String.IsNullOrEmpty(m_sPayeeBankCode) && String.IsNullOrEmpty(m_sPayeeBankName))
            {
                vsErrors.Add(Txt.Get("Paymt_ErrorPayeePayerBankCodeOrName"));
            }

            Acct aCostBearerAcct = this.CostBearerAcct;
            if (aCostBearerAcct != null)
            {
                if (!SepaIBAN.IsValid(aCostBearerAcct.IBAN))
                {
                    vsErrors.Add(Txt.Get("Paymt_ErrorCostBearerGermanAcctNo"));
                }

                if (!SepaUtil.IsValidCurrencyCode(aCostBearerAcct.CurrencyCode))
                {
                    vsErrors.Add(Txt.Get("Paymt_ErrorCostBearerAcctCurrency"));
                }
            }

            return vsErrors.Count == 0;
        }

        /// <summary>
        /// Validates the payment properties for the <see cref="PaymtClass.DTAZV"/> scheme.
        /// </summary>
        /// <returns>
        /// <c>true</c> if all validation constraints were met, otherwise <c>false</c>.
        /// </returns>
        public bool ValidateDTAZV(ICollection<string> vsErrors = null)
        {
            if (m_aAcct == null)        // entity not loaded (e.g. stripped-down entities in Inbox)
                return false;

            if (vsErrors == null)
                vsErrors = new List<string>();

            // DTAZV needs domestic owner account and bank code rather than an IBAN; the charges
            // account is checked the same way.
            if (!Model.IsValidGermanAcctNo(m_aAcct.AcctNo))
            {
                vsErrors.Add(Txt.Get("Paymt_ErrorOwnerGermanAcctNo"));
            }

            if (!Model.IsValidGermanBankCode(m_aAcct.BankCode))
            {
                vsErrors.Add(Txt.Get("Paymt_ErrorOwnerGermanBankCode"));
            }

            if (!SepaUtil.IsValidCurrencyCode(m_aAcct.CurrencyCode))
            {
                vsErrors.Add(Txt.Get("Paymt_ErrorOwnerAcctCurrency"));
            }

            _ValidateCurrencyRequired(vsErrors);

            _ValidateSchema(vsErrors);

            if (String.IsNullOrEmpty(m_sPayeeBankCode) && String.IsNullOrEmpty(m_sPayeeBankName))
            {
                vsErrors.Add(Txt.Get("Paymt_ErrorPayeePayerBankCodeOrName"));
            }

            Acct aCostBearerAcct = this.CostBearerAcct;
            if (aCostBearerAcct != null)
            {
                if (!Model.IsValidGermanAcctNo(aCostBearerAcct.AcctNo))
                {
                    vsErrors.Add(Txt.Get("Paymt_ErrorCostBearerGermanAcctNo"));
                }

                if (!Model.IsValidGermanBankCode(aCostBearerAcct.BankCode))
                {
                    vsErrors.Add(Txt.Get("Paymt_ErrorCostBearerGermanBankCode"));
                }

                if (!SepaUtil.IsValidCurrencyCode(aCostBearerAcct.CurrencyCode))
                {
                    vsErrors.Add(Txt.Get("Paymt_ErrorCostBearerAcctCurrency"));
                }
            }

            return vsErrors.Count == 0;
        }

        private void _ValidateSchema(ICollection<string> vsErrors)
        {
            // Checks the amount against the scheme's limits with the currency's decimals, then
            // every editable component field of the scheme's schema.
            PaymtSchema aSchema = GetReportSchema();

            PaymtLimits aLimits = new PaymtLimits(this.SchemeType);

            if (!aLimits.ValidateAmount(this.Amount, this.CurrencyDecimals))
            {
                vsErrors.Add(aLimits.ErrorText);
            }

            foreach (PaymtSchemaField aField in aSchema)
            {
                if (aField.FieldType != PaymtSchemaFieldType.Component)
                    continue;
                if (aField.ReadOnly)
                    continue;
                _ValidateField(aField, aLimits, vsErrors);
            }
        }

        private void _ValidateField(PaymtSchemaField aField, PaymtLimits aLimits, ICollection<string> vsErrors)
        {
            // Each error is prefixed with the field label: "Payee name: " followed by the limit's
            // error text.
            void __AddErrorText(bool fIsValid, string sErrorText) { if (!fIsValid) vsErrors.Add(aField.Label + ": " + sErrorText); }
            void __AddLimitsErrorText(bool fIsValid) { __AddErrorText(fIsValid, aLimits.ErrorText); }

            void __ValidateText(string sText) { __AddLimitsErrorText(aLimits.ValidateText(sText, aField.Mandatory, aField.MinLength, aField.MaxLength, aField.Charset)); }

            switch (aField.Tag)
            {
                case "PayeePayerName":
                case "PayerName":
                    __AddLimitsErrorText(aLimits.ValidatePayeeName(this.PayeePayerName, aField.Mandatory));
                    break;

                case "PayeePayerIBAN":
                    __AddLimitsErrorText(aLimits.ValidateIBAN(this.PayeePayerAcctNo, aField.Mandatory));
                    break;

                case "PayeePayerAcctNo":
                    __AddLimitsErrorText(aLimits.ValidateAcctNo(this.PayeePayerAcctNo, aField.Mandatory));
                    break;

                case "PayeePayerBIC":
                    __AddLimitsErrorText(aLimits.ValidateBIC(this.PayeePayerBankCode, aField.Mandatory));
                    break;

                case "PayeePayerBankCode":
                    __AddLimitsErrorText(aLimits.ValidateBankCode(this.PayeePayerBankCode, aField.Mandatory));
                    break;
                    
                case "EndToEndId":
                    {
                        string sEndToEndId = this.EndToEndId;
                        __ValidateText(sEndToEndId);

                        // The end-to-end ID is checked by the schema rules and, when present, also
                        // against SepaUtil.CheckIdentification.
                        if (!String.IsNullOrEmpty(sEndToEndId))
                        {
                            __AddErrorText(SepaUtil.CheckIdentification(sEndToEndId), Txt.Get("Paymt_ErrorEndToEndId"));
                        }
                    }
                    break;

                case "PaymtPurpose":
                    __AddLimitsErrorText(aLimits.ValidatePurpose(this.PaymtPurposeText));
                    break;

                case "CreditorId":
                    __AddErrorText(SepaCreditorID.IsValid(this.CreditorId), Txt.Get("Paymt_ErrorCreditorID"));
                    break;

                case "MandateId":
                    __ValidateText(this.MandateId);
                    break;

                case "MandateDateOfSignature":
                    __AddErrorText(! this.MandateDateOfSignature.IsNull, Txt.Get("Paymt_ErrorMandateDate"));
                    break;

                case "SeqTp":
                    __AddErrorText(!String.IsNullOrEmpty(this.SequenceType), Txt.Get("Paymt_ErrorSequenceType"));
                    break;
                    
                case "PayeePayerStreetName":
                    __ValidateText(this.PayeePayerStreetName);
                    break;

                case "PayeePayerTownName":
                    __ValidateText(this.PayeePayerTownName);
                    break;

                case "PayeePayerBankStreetName":
                    __ValidateText(this.PayeePayerBankAddressStreet);
                    break;

                case "PayeePayerBankTownName":
                    __ValidateText(this.PayeePayerBankAddressCity);
                    break;

                case "CostBearer":
                    // Only BEN, OUR and SHA pass; Null and any other value report that a cost
                    // bearer is required.
                    __AddErrorText(
                        m_nCostBearer == IntRemittCostBearer.BEN || 
                        m_nCostBearer == IntRemittCostBearer.OUR || 
                        m_nCostBearer == IntRemittCostBearer.SHA, 
                        Txt.Get("Paymt_ErrorCostBearerRequired"));
                    break;
            }
        }

        private void _ValidateOwnerAcctIBAN(ICollection<string> vsErrors)
        {
            // The owner account must have a valid IBAN and a valid currency code.
            if (!SepaIBAN.IsValid(m_aAcct.IBAN))
            {
                vsErrors.Add(Txt.Get("Paymt_ErrorOwnerIBAN"));
            }

            if (!SepaUtil.IsValidCurrencyCode(m_aAcct.CurrencyCode))
            {
                vsErrors.Add(Txt.Get("Paymt_ErrorOwnerAcctCurrency"));
            }
        }

        private void _ValidateCurrencyRequired(ICollection<string> vsErrors)
        {
            // Checks the effective currency, including the scheme fallback.
            if (!SepaUtil.IsValidCurrencyCode(this.CurrencyCode))
            {
                vsErrors.Add(Txt.Get("Paymt_ErrorCurrencyRequired"));
            }
        }
        #endregion
    }
}
