/*
 * Holds one booking of a SWIFT account statement. The constructor parses a tag-61 field into
 * dates, a debit/credit mark, an amount, a type code and references. AugmentInfoToAcctOwner then
 * adds a tag-86 field to the same state. That field may be free text, ZKA-style "?nn" subfields,
 * or a "999"-prefixed text. In every case the purpose text is scanned for SEPA tags, which are
 * copied into their own fields. BuildField61 and BuildField86 turn the state back into field text.
 * Their placeholders (NONREF, KREF+, line breaks) are chosen so the parsers map them back. Most
 * setters check length and charset, but the parsers write fields directly and skip those checks.
 */
using System;
using System.Collections.Generic;
using Galvira.Sepa;
using System.Text.RegularExpressions;

namespace Galvira.Swift
{
    /// <include member="doc/*/member[@name='T:Galvira.Swift.SwiftStatementLine']/*"/>
    ///
    /// <threadsafety static="true" instance="false"/>
    public class SwiftStatementLine
    {
        #region Fields

        /// <summary>
        /// Matches "/OCMT/", three uppercase letters and an amount made of digits with an optional
        /// comma, closed by "/". Group 1 is the currency and group 2 is the amount, so
        /// "/OCMT/EUR12,50/" gives "EUR" and "12,50". The static constructor builds it once and
        /// every instance shares it.
        /// </summary>
        private static Regex? g_aOcmtRegex;
        /// <summary>
        /// Same pattern as the OCMT regex, but for the "/CHGS/" charges marker. Its two groups are
        /// read by _ParseOcmtAndChgs into the charges currency and amount.
        /// </summary>
        private static Regex? g_aChgsRegex;

        /// <summary>
        /// Stays null when field 61 had no MMDD entry date. The EntryDate getter then falls back to
        /// the value date, and BuildField61 omits the subfield.
        /// </summary>
        private SwiftDate m_aEntryDate;
        private SwiftDate m_aValueDate;
        /// <summary>
        /// One of C, D, RC, RD, EC or ED. The setter and the field-61 parser both enforce this.
        /// IsDebit, IsReversal and DecValue derive the sign and kind from it.
        /// </summary>
        private string? m_sDebitCreditMark;
        /// <summary>
        /// Always kept non-negative by the Value and DecValue setters and by the parser. The sign
        /// comes only from the debit/credit mark.
        /// </summary>
        private decimal m_dAmount;
        /// <summary>
        /// Only the third character is read, as the funds code, by FundsCode and BuildField61. The
        /// parser stores "XX" plus the funds letter, or null when the field has none.
        /// </summary>
        private string? m_sCurrency;
        /// <summary>
        /// Purpose lines. In ZKA form they come from subfields ?20–?29 and ?60–?63; otherwise they
        /// hold the whole field-86 text. _ProcessSepa splits them into SEPA tags.
        /// </summary>
        private SwiftTextLines m_aPaymtPurpose;
        /// <summary>
        /// Text gathered from SVWZ+ and untagged SEPA segments, joined with single spaces by
        /// _AppendSepaPaymtPurpose.
        /// </summary>
        private string? m_sSepaPaymtPurpose;
        private string? m_sPayeePayerAcctNo;
        private string? m_sPayeePayerBankCode;
        private string? m_sPayeePayerName;
        private string? m_sTextKeyExt;
        /// <summary>
        /// Null means no code was parsed or set; the TranTypeIdCode getter then reports "NMSC".
        /// </summary>
        private string? m_sTranTypeIdCode;
        /// <summary>
        /// The parser maps the placeholders "NONREF" and "KREF+" to null. A KREF+ SEPA tag in field
        /// 86 can later fill it with a reference too long for field 61.
        /// </summary>
        private string? m_sOwnerRef;
        private string? m_sBankRef;
        private string? m_sSupplementaryDetails;
        /// <summary>
        /// Set to "999" for SEPA-tag text, to the 2–5 digit prefix in ZKA form, and left null for
        /// free text. BuildField86 chooses its layout from it.
        /// </summary>
        private string? m_sZkaTranCode;
        private string? m_sEntryText;
        private string? m_sPrimaNotaNo;
        /// <summary>
        /// Filled from an "/OCMT/" marker. BuildField61 writes it back only when it is non-zero and
        /// a currency is present.
        /// </summary>
        private decimal m_nOriginalAmount;
        private string? m_sOriginalAmountCurrency;
        private decimal m_nChargesAmount;
        private string? m_sChargesAmountCurrency;
        private string? m_sEndToEndId;
        private string? m_sMandateId;
        private string? m_sCreditorId;
        private string? m_sUltimateOriginatorName;
        private string? m_sUltimatePayeePayerName;
        private string? m_sPurposeCode;
        /// <summary>
        /// SEPA tags that _ProcessSepaTag does not map to a field, kept in the order met as
        /// tag/value pairs. SepaPaymtPurpose appends them to its result.
        /// </summary>
        private List<KeyValuePair<string, string>> m_vUnknownSepaFields;

        /// <include member="doc/*/member[@name='F:Galvira.Swift.SwiftStatementLine.MaxPayeePayerAcctNoLength']/*"/>
        public const int MaxPayeePayerAcctNoLength = 34;

        /// <include member="doc/*/member[@name='F:Galvira.Swift.SwiftStatementLine.MaxPayeePayerBankCodeLength']/*"/>
        public const int MaxPayeePayerBankCodeLength = 12;

        /// <include member="doc/*/member[@name='F:Galvira.Swift.SwiftStatementLine.MaxPayeePayerNameLength']/*"/>
        public const int MaxPayeePayerNameLength = 27;

        /// <include member="doc/*/member[@name='F:Galvira.Swift.SwiftStatementLine.MaxEntryTextLength']/*"/>
        public const int MaxEntryTextLength = 27;

        /// <include member="doc/*/member[@name='F:Galvira.Swift.SwiftStatementLine.MaxPrimaNotaNoLength']/*"/>
        public const int MaxPrimaNotaNoLength = 10;

        /// <include member="doc/*/member[@name='F:Galvira.Swift.SwiftStatementLine.MaxPaymtPurposeLines']/*"/>
        public const int MaxPaymtPurposeLines = 14;

        /// <include member="doc/*/member[@name='F:Galvira.Swift.SwiftStatementLine.MaxPaymtPurposeLineLength']/*"/>
        public const int MaxPaymtPurposeLineLength = 65;

        /// <include member="doc/*/member[@name='F:Galvira.Swift.SwiftStatementLine.MaxOwnerRefLength']/*"/>
        public const int MaxOwnerRefLength = 35;

        /// <include member="doc/*/member[@name='F:Galvira.Swift.SwiftStatementLine.MaxBankRefLength']/*"/>
        public const int MaxBankRefLength = 16;

        /// <include member="doc/*/member[@name='F:Galvira.Swift.SwiftStatementLine.MaxSupplementaryDetailsLength']/*"/>
        public const int MaxSupplementaryDetailsLength = 34;

        /// <include member="doc/*/member[@name='F:Galvira.Swift.SwiftStatementLine.MaxEndToEndIdLength']/*"/>
        public const int MaxEndToEndIdLength = 35;

        /// <include member="doc/*/member[@name='F:Galvira.Swift.SwiftStatementLine.MaxMandateIdLength']/*"/>
        public const int MaxMandateIdLength = 35;

        /// <include member="doc/*/member[@name='F:Galvira.Swift.SwiftStatementLine.MaxCreditorIdLength']/*"/>
        public const int MaxCreditorIdLength = 35;
        #endregion

        #region Init and disposal

        /// <summary>
        /// Runs once for the type before first use. That is why the nullable regex fields can be
        /// dereferenced with "!" in _ParseOcmtAndChgs.
        /// </summary>
        static SwiftStatementLine ()
        {
            g_aOcmtRegex = new Regex ("\\/OCMT\\/([A-Z]{3})(\\d*,?\\d*)\\/");
            g_aChgsRegex = new Regex ("\\/CHGS\\/([A-Z]{3})(\\d*,?\\d*)\\/");
        }


        /// <include member="doc/*/member[@name='M:Galvira.Swift.SwiftStatementLine.#ctor']/*"/>
        public SwiftStatementLine ()
        {
            // Both collections exist from construction, so later code uses them without null
            // checks. All other state stays null or zero, and BuildField61 throws until ValueDate
            // and DebitCreditMark are set.
            m_aPaymtPurpose = new SwiftTextLines ();
            m_vUnknownSepaFields = new List<KeyValuePair<string, string>> ();
        }


        /// <include member="doc/*/member[@name='M:Galvira.Swift.SwiftStatementLine.#ctor_SwiftField']/*"/>
        public SwiftStatementLine (SwiftField aField61) : this (aField61, null)
        {
        }


        /// <include member="doc/*/member[@name='M:Galvira.Swift.SwiftStatementLine.#ctor_SwiftField_SwiftFields']/*"/>
        public SwiftStatementLine (SwiftField aField61, SwiftBalance? aOpeningBalance)
        {
            m_aPaymtPurpose = new SwiftTextLines ();
            m_vUnknownSepaFields = new List<KeyValuePair<string, string>> ();
            if (aField61 == null) {
                throw new ArgumentNullException ();
            }
            // Only a non-generic field tagged "61" with content is accepted. Anything else fails
            // before any parsing starts.
            if ((aField61.FieldType != SwiftFieldType.NonGenericField) || (aField61.Tag != "61") ||
                (aField61.Content == null)) {
                throw new ArgumentOutOfRangeException ();
            }
            // The opening balance is optional. When it has a date, _ProcessField61 uses it to
            // choose the year of the MMDD entry date.
            _ProcessField61 (aField61, aOpeningBalance);
        }
        #endregion

        #region Properties

        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.EntryDate']/*"/>
        public SwiftDate EntryDate
        {
            get {
                // A line without its own entry date reports its value date. Callers can tell the
                // two cases apart only through HasEntryDate.
                if (!m_aEntryDate.IsNull) {
                    return m_aEntryDate;
                }
                else {
                    return m_aValueDate;
                }
            }
            set {
                m_aEntryDate = value;
            }
        }

        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.HasEntryDate']/*"/>
        public bool HasEntryDate => !m_aEntryDate.IsNull;


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.ValueDate']/*"/>
        public SwiftDate ValueDate
        {
            get {
                return m_aValueDate;
            }
            set {
                m_aValueDate = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.DebitCreditMark']/*"/>
        public string? DebitCreditMark
        {
            get {
                return m_sDebitCreditMark;
            }
            set {
                if (value != null) {
                    // Null is allowed and clears the mark; any other value must be one of the six
                    // marks the parser accepts.
                    if ((value != "C") && (value != "D") && (value != "RC") && (value != "RD") &&
                        (value != "EC") && (value != "ED")) {
                        throw new ArgumentOutOfRangeException ();
                    }
                }
                m_sDebitCreditMark = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.IsDebit']/*"/>
        public bool IsDebit
        {
            get {
                // Counts D, RC (reversal of a credit) and ED as debits. C, EC and RD therefore
                // count as credits in DecValue.
                return (m_sDebitCreditMark != null) && ((m_sDebitCreditMark == "D") || (m_sDebitCreditMark == "RC") || (m_sDebitCreditMark == "ED"));
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.IsReversal']/*"/>
        public bool IsReversal
        {
            get {
                // Only RD and RC are reversals; EC and ED are not.
                return (m_sDebitCreditMark != null) && ((m_sDebitCreditMark == "RD") || (m_sDebitCreditMark == "RC"));
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.Amount']/*"/>
        public SwiftAmt Amount => new SwiftAmt (m_dAmount, m_sCurrency == null ? "XXX" : m_sCurrency);


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.Currency']/*"/>
        public string? Currency
        {
            get {
                return m_sCurrency;
            }
            set {
                m_sCurrency = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.Value']/*"/>
        public decimal Value
        {
            get {
                return m_dAmount;
            }
            set {
                // Negative values are rejected because the sign belongs to the debit/credit mark;
                // DecValue is the signed entry point.
                if (value < decimal.Zero) {
                    throw new ArgumentOutOfRangeException ();
                }
                m_dAmount = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.DecValue']/*"/>
        public decimal DecValue
        {
            get {
                // Signed view of the amount. For example, mark RC with amount 5 gives -5, and mark
                // RD with amount 5 gives +5.
                if (IsDebit) {
                    return -m_dAmount;
                }
                else {
                    return m_dAmount;
                }
            }
            set {
                // Overwrites any existing mark with a plain C or D, so an R or E prefix is lost.
                // For example, -12.5 stores 12.5 with D, and 0 stores 0 with C.
                if (value < decimal.Zero) {
                    m_dAmount = -value;
                    m_sDebitCreditMark = "D";
                }
                else {
                    m_dAmount = value;
                    m_sDebitCreditMark = "C";
                }
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.FundsCode']/*"/>
        public char FundsCode
        {
            get {
                // Returns '\0' when there is no currency; otherwise it returns the character at
                // index 2.
                if (m_sCurrency == null) {
                    return '\0';
                }
                else {
                    return m_sCurrency[2];
                }
            }
            set {
                // Accepts a letter or zero. Zero is stored as "XX" followed by a NUL, so the
                // getter then returns '\0'.
                if ((value != 0) && (!SwiftCharset.IsAlpha (value))) {
                    throw new ArgumentOutOfRangeException ();
                }
                // The "XX" prefix only pads the string so the funds letter lands at index 2, where
                // FundsCode and BuildField61 read it.
                m_sCurrency = "XX" + value;
            }
        }

        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.PaymtPurpose']/*"/>
        public string[] PaymtPurpose
        {
            get {
                return m_aPaymtPurpose.ToArray();
            }
            set {
                m_aPaymtPurpose.SetLines (value);
            }
        }

        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.SepaPaymtPurpose']/*"/>
        public string? SepaPaymtPurpose
        {
            get {
                // Built on each read from the parsed SEPA purpose plus one line per unknown tag,
                // written as tag followed by value. If no SEPA purpose exists, the result starts
                // with a newline. For example, an unknown ("XYZ+", "abc") gives NewLine +
                // "XYZ+abc".
                string? sSepaPaymtPurpose = m_sSepaPaymtPurpose;
                foreach (var nUnknownField in m_vUnknownSepaFields) {
                    sSepaPaymtPurpose += Environment.NewLine + nUnknownField.Key + nUnknownField.Value;
                }
                return sSepaPaymtPurpose;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.PurposeCode']/*"/>
        public string? PurposeCode
        {
            get {
                return m_sPurposeCode;
            }
            set {
                if (value != null) {
                    // Must be exactly four alphanumeric characters. The SEPA parser stores PURP+
                    // values directly, truncated to four characters without this check.
                    if ((value.Length != 4) || (!SwiftCharset.IsAlphaNumeric (value))) {
                        throw new ArgumentException();
                    }
                }
                m_sPurposeCode = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.PayeePayerAcctNo']/*"/>
        public string? PayeePayerAcctNo
        {
            get {
                return m_sPayeePayerAcctNo;
            }
            set {
                if (value != null) {
                    // At most 34 alphanumeric characters. An IBAN+ tag or a ?31 subfield is stored
                    // directly without this check.
                    if ((value.Length > MaxPayeePayerAcctNoLength) || (!SwiftCharset.IsAlphaNumeric (value))) {
                        throw new ArgumentException ();
                    }
                }
                m_sPayeePayerAcctNo = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.PayeePayerBankCode']/*"/>
        public string? PayeePayerBankCode
        {
            get {
                return m_sPayeePayerBankCode;
            }
            set {
                if (value != null) {
                    // At most 12 alphanumeric characters. A BIC+ tag or a ?30 subfield is stored
                    // directly without this check.
                    if ((value.Length > MaxPayeePayerBankCodeLength) || (!SwiftCharset.IsAlphaNumeric (value))) {
                        throw new ArgumentException();
                    }
                }
                m_sPayeePayerBankCode = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.PayeePayerName1']/*"/>
        public string? PayeePayerName1
        {
            get {
                // The first 27 characters of the name, which BuildField86 writes as subfield ?32.
                if ((m_sPayeePayerName != null) && (m_sPayeePayerName.Length > MaxPayeePayerNameLength)) {
                    return m_sPayeePayerName.Substring (0, MaxPayeePayerNameLength);
                }
                else {
                    return m_sPayeePayerName;
                }
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.PayeePayerName2']/*"/>
        public string? PayeePayerName2
        {
            get {
                // The second 27-character chunk, written as ?33. It is null when the name fits in
                // 27 characters. A name of 40 characters gives characters 27–39, and a
                // 60-character name gives 27–53, so its last 6 characters appear in neither part.
                if ((m_sPayeePayerName == null) || (m_sPayeePayerName.Length <= MaxPayeePayerNameLength)) {
                    return null;
                }
                else if (m_sPayeePayerName.Length <= (2 * MaxPayeePayerNameLength)) {
                    return m_sPayeePayerName.Substring (MaxPayeePayerNameLength);
                }
                else {
                    return m_sPayeePayerName.Substring (MaxPayeePayerNameLength, MaxPayeePayerNameLength);
                }
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.PayeePayerName']/*"/>
        public string? PayeePayerName
        {
            get {
                return m_sPayeePayerName;
            }
            set {
                // No length check; the full name is kept and only split when Name1 and Name2 are
                // read.
                m_sPayeePayerName = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.TextKeyExt']/*"/>
        public string? TextKeyExt
        {
            get {
                return m_sTextKeyExt;
            }
            set {
                if (value != null) {
                    // Must be exactly three digits, matching subfield ?34.
                    if ((value.Length != 3) || (!SwiftCharset.IsNumeric (value))) {
                        throw new ArgumentException ();
                    }
                }
                m_sTextKeyExt = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.TranTypeIdCode']/*"/>
        public string TranTypeIdCode
        {
            get {
                // "NMSC" stands in whenever no code was parsed or set, and BuildField61 writes
                // this value too.
                return m_sTranTypeIdCode ?? "NMSC";
            }
            set {
                if (value != null) {
                    // Four characters, the first a letter and all alphanumeric. Null resets the
                    // getter to "NMSC".
                    if ((value.Length != 4) || (!SwiftCharset.IsAlpha (value[0])) || (!SwiftCharset.IsAlphaNumeric (value))) {
                        throw new ArgumentException();
                    }
                }
                m_sTranTypeIdCode = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.OwnerRef']/*"/>
        public string? OwnerRef
        {
            get {
                return m_sOwnerRef;
            }
            set {
                // At most 35 characters. Values longer than 16 characters count as long SEPA
                // references (see _IsLongSepaOwnerRef) and are carried in field 86 instead of
                // field 61.
                if ((value != null) && (value.Length > MaxOwnerRefLength)) {
                    throw new ArgumentException ();
                }
                m_sOwnerRef = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.BankRef']/*"/>
        public string? BankRef
        {
            get {
                return m_sBankRef;
            }
            set {
                m_sBankRef = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.SupplementaryDetails']/*"/>
        public string? SupplementaryDetails
        {
            get {
                return m_sSupplementaryDetails;
            }
            set {
                m_sSupplementaryDetails = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.OriginalAmount']/*"/>
        public decimal OriginalAmount
        {
            get {
                return m_nOriginalAmount;
            }
            set {
                if (value < decimal.Zero) {
                    throw new ArgumentOutOfRangeException ();
                }
                m_nOriginalAmount = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.OriginalAmountCurrency']/*"/>
        public string? OriginalAmountCurrency
        {
            get {
                return m_sOriginalAmountCurrency;
            }
            set {
                // Null or empty clears the value; anything else must pass
                // SepaUtil.IsValidCurrencyCode.
                if (!string.IsNullOrEmpty (value)) {
                    if (!SepaUtil.IsValidCurrencyCode (value)) {
                        throw new ArgumentException ();
                    }
                }
                m_sOriginalAmountCurrency = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.ChargesAmount']/*"/>
        public decimal ChargesAmount
        {
            get {
                return m_nChargesAmount;
            }
            set {
                if (value < decimal.Zero) {
                    throw new ArgumentOutOfRangeException ();
                }
                m_nChargesAmount = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.ChargesAmountCurrency']/*"/>
        public string? ChargesAmountCurrency
        {
            get {
                return m_sChargesAmountCurrency;
            }
            set {
                // Same rule as OriginalAmountCurrency: empty clears the value, and otherwise
                // SepaUtil must accept the code.
                if (!string.IsNullOrEmpty (value)) {
                    if (!SepaUtil.IsValidCurrencyCode (value)) {
                        throw new ArgumentException ();
                    }
                }
                m_sChargesAmountCurrency = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.ZkaTranCode']/*"/>
        public string? ZkaTranCode
        {
            get {
                return m_sZkaTranCode;
            }
            set {
                // Exactly three digits when set here, although the field-86 parser stores any 2–5
                // digit prefix directly.
                if (value != null) {
                    if ((value.Length != 3) || (!SwiftCharset.IsNumeric (value))) {
                        throw new ArgumentException();
                    }
                }
                m_sZkaTranCode = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.EntryText']/*"/>
        public string? EntryText
        {
            get {
                return m_sEntryText;
            }
            set {
                // At most 27 characters, written as subfield ?00 in the ZKA layout.
                if ((value != null) && (value.Length > MaxEntryTextLength)) {
                    throw new ArgumentException ();
                }
                m_sEntryText = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.PrimaNotaNo']/*"/>
        public string? PrimaNotaNo
        {
            get {
                return m_sPrimaNotaNo;
            }
            set {
                // At most 10 characters, written as subfield ?10.
                if ((value != null) && (value.Length > MaxPrimaNotaNoLength)) {
                    throw new ArgumentException ();
                }
                m_sPrimaNotaNo = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.EndToEndId']/*"/>
        public string? EndToEndId
        {
            get {
                return m_sEndToEndId;
            }
            set {
                // At most 35 characters. The EREF+ SEPA tag fills it directly without this limit.
                if ((value != null) && (value.Length > MaxEndToEndIdLength)) {
                    throw new ArgumentException ();
                }
                m_sEndToEndId = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.MandateId']/*"/>
        public string? MandateId
        {
            get {
                return m_sMandateId;
            }
            set {
                if ((value != null) && (value.Length > MaxMandateIdLength)) {
                    throw new ArgumentException ();
                }
                m_sMandateId = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.CreditorId']/*"/>
        public string? CreditorId
        {
            get {
                return m_sCreditorId;
            }
            set {
                if ((value != null) && (value.Length > MaxCreditorIdLength)) {
                    throw new ArgumentException ();
                }
                m_sCreditorId = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.UltimateOriginatorName']/*"/>
        public string? UltimateOriginatorName
        {
            get {
                return m_sUltimateOriginatorName;
            }
            set {
                m_sUltimateOriginatorName = value;
            }
        }


        /// <include member="doc/*/member[@name='P:Galvira.Swift.SwiftStatementLine.UltimatePayeePayerName']/*"/>
        public string? UltimatePayeePayerName
        {
            get {
                return m_sUltimatePayeePayerName;
            }
            set {
                m_sUltimatePayeePayerName = value;
            }
        }

        #endregion

        #region Methods

        /// <include member="doc/*/member[@name='M:Galvira.Swift.SwiftStatementLine.AugmentInfoToAcctOwner(Galvira.Swift.SwiftField)']/*"/>
        public void AugmentInfoToAcctOwner (SwiftField aField86)
        {
            // Must be a non-generic "86" field with content. It is meant to follow construction
            // from field 61 and adds to the state already parsed.
            if (aField86 == null) {
                throw new ArgumentNullException ();
            }
            if ((aField86.FieldType != SwiftFieldType.NonGenericField) || (aField86.Tag != "86") ||
                (aField86.Content == null)) {
                throw new ArgumentOutOfRangeException ();
            }
            // Only values found in field 86 are written. Fields it does not mention keep what
            // field 61 or the setters gave them.
            _ProcessField86 (aField86);
        }

        /// <include member="doc/*/member[@name='M:Galvira.Swift.SwiftStatementLine.BuildField61']/*"/>
        public SwiftField BuildField61 ()
        {
            // Value date and debit/credit mark are the required parts of field 61, so building
            // without them fails.
            if (m_aValueDate.IsNull || string.IsNullOrEmpty(m_sDebitCreditMark)) {
                throw new InvalidOperationException ();
            }
            var aBuilder = new System.Text.StringBuilder (200);
            // The layout mirrors _ProcessField61: YYMMDD value date, optional MMDD entry date,
            // mark, optional funds letter, amount, type code, reference, optional "//" bank
            // reference, then optional newline and details.
            aBuilder.Append (m_aValueDate.ToString (SwiftDateFormat.SwiftDateYYMMDD));
            if (!m_aEntryDate.IsNull) {
                aBuilder.Append (m_aEntryDate.ToString (SwiftDateFormat.SwiftDateMMDD));
            }
            aBuilder.Append (m_sDebitCreditMark);
            if (m_sCurrency != null) {
                // Only the funds letter at index 2 is written; the "XX" padding never appears in
                // the output.
                aBuilder.Append (m_sCurrency[2]);
            }
            aBuilder.Append (SwiftAmt.Format (m_dAmount));
            // Uses the property rather than the field, so a missing code is written as "NMSC".
            aBuilder.Append (TranTypeIdCode);
            if (!string.IsNullOrEmpty (m_sOwnerRef)) {
                // A reference longer than 16 characters is not written here. The placeholder
                // "KREF+" goes in instead, and _CreateSepaTagLines puts the real value into field
                // 86. On parsing, "KREF+" becomes null and the KREF+ SEPA tag restores the
                // reference.
                if (_IsLongSepaOwnerRef (m_sOwnerRef)) {
                    aBuilder.Append ("KREF+");
                }
                else {
                    aBuilder.Append (m_sOwnerRef);
                }
            }
            else {
                // "NONREF" fills the mandatory reference slot, and _ProcessField61 maps it back to
                // null.
                aBuilder.Append ("NONREF");
            }
            if (!string.IsNullOrEmpty (m_sBankRef)) {
                aBuilder.Append ("//");
                aBuilder.Append (m_sBankRef);
            }
            string? sSupplementaryDetails = null;
            // Stored supplementary details take precedence. OCMT and CHGS are rebuilt only when
            // there are none, so a parsed field is not written twice.
            if (!string.IsNullOrEmpty (m_sSupplementaryDetails)) {
                sSupplementaryDetails = m_sSupplementaryDetails;
            }
            else {
                if ((m_nOriginalAmount != decimal.Zero) && (!string.IsNullOrEmpty (m_sOriginalAmountCurrency))) {
                    // Appending to a null string starts it fresh. EUR 100 gives "/OCMT/EUR", then
                    // the SwiftAmt.Format text, then "/". CHGS follows when present.
                    sSupplementaryDetails += "/OCMT/" + m_sOriginalAmountCurrency + SwiftAmt.Format (m_nOriginalAmount) + "/";
                }
                if ((m_nChargesAmount != decimal.Zero) && (!string.IsNullOrEmpty (m_sChargesAmountCurrency))) {
                    sSupplementaryDetails += "/CHGS/" + m_sChargesAmountCurrency + SwiftAmt.Format (m_nChargesAmount) + "/";
                }
            }
            if (!string.IsNullOrEmpty (sSupplementaryDetails)) {
                // A single newline separates the details; the parser skips exactly one '\n' before
                // reading them.
                aBuilder.Append ('\n');
                aBuilder.Append (sSupplementaryDetails);
            }
            return new SwiftField ("61", aBuilder.ToString ());
        }


        /// <include member="doc/*/member[@name='M:Galvira.Swift.SwiftStatementLine.BuildField86']/*"/>
        public SwiftField? BuildField86 ()
        {
            // Three layouts: with no ZKA code, the purpose lines are joined by "\n". With a code
            // starting with '9', the code is followed by those lines. With any other code, the
            // code is followed by "?nn" subfields.
            var aBuilder = new System.Text.StringBuilder (396);
            if (m_sZkaTranCode == null) {
                // free-form format
                if (m_aPaymtPurpose != null) {
                    aBuilder.Append (m_aPaymtPurpose.Join ("\n"));
                }
            }
            else {
                // ZKA format
                aBuilder.Append (m_sZkaTranCode);
                // A code such as "999" is written directly before the purpose text. This matches
                // the parser's "999" branch, which takes everything after the prefix as
                // SEPA-tagged purpose.
                if (m_sZkaTranCode.StartsWith ("9")) {
                    if (m_aPaymtPurpose != null) {
                        aBuilder.Append (m_aPaymtPurpose.Join ("\n"));
                    }
                }
                else {
                    SwiftTextLines? aPaymtPurpose;
                    // If any SEPA-only value is present, or the owner reference is too long for
                    // field 61, the purpose is rebuilt as SEPA tag lines. Otherwise the stored
                    // lines are used, broken to 27 characters and at most 14 lines.
                    if (!string.IsNullOrEmpty (m_sEndToEndId) || !string.IsNullOrEmpty (m_sMandateId) || !string.IsNullOrEmpty (m_sCreditorId) ||
                        !string.IsNullOrEmpty (m_sUltimateOriginatorName) || !string.IsNullOrEmpty (m_sUltimatePayeePayerName) ||
                        !string.IsNullOrEmpty (m_sPurposeCode) || _IsLongSepaOwnerRef (m_sOwnerRef)) {
                        aPaymtPurpose = _CreateSepaTagLines ();
                    }
                    else {
                        // The clone is broken instead of the stored lines, so building does not
                        // change the object's purpose text.
                        aPaymtPurpose = m_aPaymtPurpose.Clone();
                        aPaymtPurpose.BreakLines (MaxPayeePayerNameLength, MaxPaymtPurposeLines);
                    }
                    if (!string.IsNullOrEmpty (m_sEntryText)) {
                        aBuilder.Append ("?00");
                        aBuilder.Append (m_sEntryText);
                    }
                    if (!string.IsNullOrEmpty (m_sPrimaNotaNo)) {
                        aBuilder.Append ("?10");
                        aBuilder.Append (m_sPrimaNotaNo);
                    }
                    if (aPaymtPurpose != null) {
                        for (int i = 0; i < MaxPrimaNotaNoLength; i++) {
                            if (i >= aPaymtPurpose.Count) {
                                break;
                            }
                            aBuilder.Append ("?2");
                            aBuilder.Append ((char)('0' + i));
                            aBuilder.Append (aPaymtPurpose[i]);
                        }
                    }
                    if (!string.IsNullOrEmpty (m_sPayeePayerBankCode)) {
                        aBuilder.Append ("?30");
                        aBuilder.Append (m_sPayeePayerBankCode);
                    }
                    if (!string.IsNullOrEmpty (m_sPayeePayerAcctNo)) {
                        aBuilder.Append ("?31");
                        aBuilder.Append (m_sPayeePayerAcctNo);
                    }
                    if (!string.IsNullOrEmpty (PayeePayerName1)) {
                        aBuilder.Append ("?32");
                        aBuilder.Append (PayeePayerName1);
                    }
                    if (!string.IsNullOrEmpty (PayeePayerName2)) {
                        aBuilder.Append ("?33");
                        aBuilder.Append (PayeePayerName2);
                    }
                    if (!string.IsNullOrEmpty (m_sTextKeyExt)) {
                        aBuilder.Append ("?34");
                        aBuilder.Append (m_sTextKeyExt);
                    }
                    if (aPaymtPurpose != null) {
                        for (int i = 0; i < 5; i++) {
                            if (i + MaxPrimaNotaNoLength >= aPaymtPurpose.Count) {
                                break;
                            }
                            aBuilder.Append ("?6");
                            aBuilder.Append ((char)('0' + i));
                            aBuilder.Append (aPaymtPurpose[i + MaxPrimaNotaNoLength]);
                        }
                    }
                    // Inserts a newline after every 65 characters of the built text, code
                    // included. Stepping by 66 skips the newline just inserted. A 140-character
                    // text gets breaks at 65 and 131. The ZKA parser removes all line feeds, so
                    // these breaks never reach a value.
                    for (int i = MaxPaymtPurposeLineLength; i < aBuilder.Length; i += (MaxPaymtPurposeLineLength + 1)) {
                        aBuilder.Insert (i, "\n");
                    }
                }
            }
            // Returns null when there is nothing to write, for example free text with no purpose
            // lines.
            if (aBuilder.Length > 0) {
                return new SwiftField ("86", aBuilder.ToString ());
            }
            return null;
        }

        /// <summary>
        /// Builds the purpose as SEPA tag lines for the ZKA layout; _ProcessSepa can split these
        /// back into the same fields.
        /// </summary>
        private SwiftTextLines _CreateSepaTagLines ()
        {
            var aPaymtPurpose = new SwiftTextLines ();

            // Skips null or empty values, so a field without a value produces no tag at all.
            void __AddSepaTag (string sSepaTag, string? sValue)
            {
                if (!string.IsNullOrEmpty (sValue)) {
                    aPaymtPurpose.AddLine (sSepaTag + sValue);
                }
            }

            // The parsed SEPA purpose text, or else the whole purpose text joined without
            // separators, goes behind one SVWZ+ tag, then tags are added in a fixed order.
            __AddSepaTag ("SVWZ+", m_sSepaPaymtPurpose ?? m_aPaymtPurpose.Join (""));
            // Tags follow SVWZ+ in a fixed order: EREF+, MREF+, CRED+, ABWA+, ABWE+, PURP+ and,
            // when long, KREF+.
            __AddSepaTag ("EREF+", m_sEndToEndId);
            __AddSepaTag ("MREF+", m_sMandateId);
            __AddSepaTag ("CRED+", m_sCreditorId);
            __AddSepaTag ("ABWA+", m_sUltimateOriginatorName);
            __AddSepaTag ("ABWE+", m_sUltimatePayeePayerName);
            __AddSepaTag ("PURP+", m_sPurposeCode);
            // KREF+ is added only for references longer than 16 characters; shorter ones stay
            // inline in field 61.
            if (_IsLongSepaOwnerRef (m_sOwnerRef)) {
                __AddSepaTag ("KREF+", m_sOwnerRef);
            }

            // Uses the same 27-character width as the other BreakLines call in BuildField86 so the
            // lines fit the ?2x and ?6x slots. This call passes 0 as the second argument instead
            // of 14.
            aPaymtPurpose.BreakLines (MaxPayeePayerNameLength, 0);
            return aPaymtPurpose;
        }


        /// <include member="doc/*/member[@name='M:Galvira.Swift.SwiftStatementLine.Equals_Object']/*"/>
        public override bool Equals (object? obj)
        {
            // Compares the stored fields directly, not derived values such as EntryDate's
            // fallback. m_sSepaPaymtPurpose, m_sPurposeCode and m_vUnknownSepaFields are not
            // compared.
            var sLine = (SwiftStatementLine)obj!;
            return ((m_aEntryDate == sLine.m_aEntryDate) && (m_aValueDate == sLine.m_aValueDate) && (m_sDebitCreditMark == sLine.m_sDebitCreditMark) &&
                (m_dAmount == sLine.m_dAmount) && (m_sCurrency == sLine.m_sCurrency) && (m_sPayeePayerAcctNo == sLine.m_sPayeePayerAcctNo) &&
                (m_sPayeePayerBankCode == sLine.m_sPayeePayerBankCode) && (m_sPayeePayerName == sLine.m_sPayeePayerName) && (m_sTextKeyExt == sLine.m_sTextKeyExt) &&
                (m_aPaymtPurpose == sLine.m_aPaymtPurpose) && (m_sTranTypeIdCode == sLine.m_sTranTypeIdCode) && (m_sOwnerRef == sLine.m_sOwnerRef) &&
                (m_sBankRef == sLine.m_sBankRef) && (m_sSupplementaryDetails == sLine.m_sSupplementaryDetails) &&
                (m_sZkaTranCode == sLine.m_sZkaTranCode) && (m_sEntryText == sLine.m_sEntryText) && (m_sPrimaNotaNo == sLine.m_sPrimaNotaNo) &&
                (m_sEndToEndId == sLine.m_sEndToEndId) && (m_sMandateId == sLine.m_sMandateId) && (m_sCreditorId == sLine.m_sCreditorId) &&
                (m_sUltimateOriginatorName == sLine.m_sUltimateOriginatorName) && (m_sUltimatePayeePayerName == sLine.m_sUltimatePayeePayerName) &&
                (m_nOriginalAmount == sLine.m_nOriginalAmount) && (m_sOriginalAmountCurrency == sLine.m_sOriginalAmountCurrency) &&
                (m_nChargesAmount == sLine.m_nChargesAmount) && (m_sChargesAmountCurrency == sLine.m_sChargesAmountCurrency));
        }


        /// <include member="doc/*/member[@name='M:Galvira.Swift.SwiftStatementLine.GetHashCode']/*"/>
        public override int GetHashCode ()
        {
            // Combines only the entry date and the amount. Both are compared in Equals, so equal
            // lines give equal hashes.
            return m_aEntryDate.GetHashCode () ^ m_dAmount.GetHashCode ();
        }
        #endregion

        #region Private methods

        private void _ProcessField61 (SwiftField aField61, SwiftBalance? aOpeningBalance)
        {
            // iIndex is passed by ref to each Subfield call and also used by the character checks
            // between them, so each step starts where the previous one stopped.
            var sContent = aField61.Content!;
            string? sSubfield;
            int iIndex = 0;
            try {
                // value date (mandatory)
                sSubfield = aField61.Subfield (ref iIndex, 6, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength);
                // The six-digit value date is mandatory and parsed as YYMMDD.
                m_aValueDate = SwiftDate.Parse (sSubfield!, SwiftDateFormat.SwiftDateYYMMDD);
                // entry date (optional)
                sSubfield = aField61.Subfield (ref iIndex, 4, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength | SwiftSubfieldFlags.Optional);
                if (sSubfield != null) {
                    // The MMDD digits are only range-checked (month 1–12, day 1–31). The year is
                    // not in the field and is inferred below.
                    int iMonth = (((sSubfield[0] - '0') * 10) + (sSubfield[1] - '0'));
                    int iDay = (((sSubfield[2] - '0') * 10) + (sSubfield[3] - '0'));
                    if ((iMonth < 1) || (iMonth > 12) || (iDay < 1) || (iDay > 31)) {
                        throw new SwiftException (SwiftExceptionCode.MalformedFieldContent, aField61);
                    }
                    int iYear;
                    if ((aOpeningBalance != null) && (!aOpeningBalance.Date.IsNull)) {
                        // entry date must not precede the opening balance date
                        iYear = aOpeningBalance.Date.Year;
                        var aEntryDate = new SwiftDate (iYear, iMonth, iDay);
                        if (aEntryDate < aOpeningBalance.Date) {
                            iYear++;
                        }
                    }
                    else if (m_aValueDate.IsNull) {
                        // Without a balance date or a value date, the current year is used.
                        iYear = DateTime.Now.Year;
                    }
                    else {
                        iYear = m_aValueDate.Year;
                        // Otherwise a month gap of more than six is taken as a year boundary.
                        // Value date 2024-01-03 with entry "1231" gives a gap of -11, so the year
                        // is 2023. Value date 2023-12-30 with entry "0102" gives 11, so the year
                        // is 2024.
                        int iDiff = m_aValueDate.Month - iMonth;
                        if (iDiff < -6) {
                            iYear--;
                        }
                        else if (iDiff > 6) {
                            iYear++;
                        }
                    }
                    m_aEntryDate = new SwiftDate (iYear, iMonth, iDay);
                }
                // debit or credit mark
                if ((sContent[iIndex] == 'C') || (sContent[iIndex] == 'D')) {
                    m_sDebitCreditMark = sContent.Substring (iIndex, 1);
                    iIndex++;
                }
                else if (((sContent[iIndex] == 'R') || (sContent[iIndex] == 'E')) && ((sContent[iIndex + 1] == 'C') || (sContent[iIndex + 1] == 'D'))) {
                    m_sDebitCreditMark = sContent.Substring (iIndex, 2);
                    iIndex += 2;
                }
                else {
                    throw new SwiftException (SwiftExceptionCode.MalformedFieldContent, aField61);
                }
                // funds code (optional)
                if (SwiftCharset.IsAlpha (sContent[iIndex])) {
                    this.FundsCode = sContent[iIndex];
                    iIndex++;
                }
                else {
                    m_sCurrency = null;
                }
                // amount (mandatory)
                sSubfield = aField61.Subfield (ref iIndex, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None);
                m_dAmount = SwiftAmt.Parse (sSubfield);
                // transaction type identification code (mandatory) and owner reference to account owner (optional)
                sSubfield = aField61.Subfield (ref iIndex, 39, SwiftCharsets.All, SwiftSubfieldFlags.Optional | SwiftSubfieldFlags.EndsAtDoubleSlash | SwiftSubfieldFlags.EndsAtCrLf);
                // Both are cleared first, so an absent subfield leaves them null and the getter
                // reports "NMSC".
                m_sTranTypeIdCode = null;
                m_sOwnerRef = null;
                if (sSubfield != null) {
                    if (sSubfield.Length > 4) {
                        m_sTranTypeIdCode = sSubfield.Substring (0, 4);
                        m_sOwnerRef = sSubfield.Substring (4);
                        // Maps the placeholders written by BuildField61 back to null. A real long
                        // reference can then arrive through the KREF+ tag in field 86.
                        if ((m_sOwnerRef == "NONREF") || (m_sOwnerRef == "KREF+")) {
                            m_sOwnerRef = null;
                        }
                    }
                    else {
                        m_sTranTypeIdCode = sSubfield;
                    }
                }
                // bank reference (optional)
                if ((iIndex < sContent.Length - 1) && (sContent[iIndex] == '/') && (sContent[iIndex + 1] == '/')) {
                    iIndex += 2;
                    m_sBankRef = aField61.Subfield (ref iIndex, Int32.MaxValue,
                        SwiftCharsets.All, SwiftSubfieldFlags.Optional | SwiftSubfieldFlags.EndsAtCrLf);
                }
                // supplementary details (optional)
                if (iIndex < sContent.Length) {
                    // One newline separates the supplementary details, which take the rest of the
                    // content.
                    if (sContent[iIndex] == '\n') {
                        iIndex++;
                    }
                    m_sSupplementaryDetails = aField61.Subfield (ref iIndex, Int32.MaxValue,
                        SwiftCharsets.All, SwiftSubfieldFlags.Optional);
                    if (!string.IsNullOrEmpty (m_sSupplementaryDetails)) {
                        // OCMT and CHGS amounts are copied into their own fields, and the raw text
                        // is still kept; BuildField61 writes that text back instead of rebuilding
                        // it.
                        _ParseOcmtAndChgs (m_sSupplementaryDetails);
                    }
                }
                // All content must be consumed; any text left unread makes the field malformed.
                if (iIndex != sContent.Length) {
                    throw new SwiftException (SwiftExceptionCode.MalformedFieldContent, aField61);
                }
            }
            catch (FormatException) {
                // FormatExceptions from the date and amount parsing are reported as malformed
                // content together with the field.
                throw new SwiftException (SwiftExceptionCode.MalformedFieldContent, aField61);
            }
        }

        private void _ProcessField86 (SwiftField aField86)
        {
            int iIndex = 0;
            int iEnd = 0;
            string sContent = aField86.Content!;
            // A "999" prefix means the rest is SEPA-tagged text. It becomes the purpose and is
            // split into tags, and the ZKA pattern is never tried.
            if (sContent.StartsWith("999")) {
                m_sZkaTranCode = "999";
                // SEPA tags
                m_aPaymtPurpose.SetText (sContent.Substring (3));
                _ProcessSepa ();
                return;
            }
            // ZKA form is 2–5 digits, then one delimiter character, then two digits.
            // "166?00GUTSCHRIFT?20…" gives code "166" and delimiter '?'. This regex is built on
            // each call, unlike the shared OCMT/CHGS ones.
            var aRegex = new Regex ("^(\\d{2,5})(.)\\d\\d");
            var aRegexMatch = aRegex.Match (sContent);
            if (!aRegexMatch.Success) {
                // free form format - all text goes to payment purpose
                m_aPaymtPurpose.SetText (sContent);
                _ProcessSepa ();
                return;
            }
            // ZKA format
            m_sZkaTranCode = aRegexMatch.Groups[1].Value;
            char cFieldDelimiter = aRegexMatch.Groups[2].Value[0];
            // Drops only the code, so the loop below starts on the first delimiter.
            sContent = sContent.Substring (aRegexMatch.Groups[1].Length);
            // remove line feeds
            sContent = sContent.Replace ("\n", "");
            // The purpose lines and unknown SEPA tags are refilled from scratch. Other fields
            // change only when their subfield appears.
            m_aPaymtPurpose.Clear ();
            m_vUnknownSepaFields.Clear ();
            // Each pass reads a delimiter (whose character is not checked), two digits for the
            // subfield number, and the value up to the next delimiter followed by two digits, or
            // to the end. A delimiter not followed by digits stays part of the value.
            while (iIndex < (sContent.Length - 2)) {
                // Two digits must follow each delimiter; otherwise the field is malformed.
                if ((!SwiftCharset.IsNumeric (sContent[iIndex + 1])) || (!SwiftCharset.IsNumeric (sContent[iIndex + 2]))) {
                    throw new SwiftException (SwiftExceptionCode.MalformedFieldContent, aField86);
                }
                int iField = (((sContent[iIndex + 1] - '0') * 10) + (sContent[iIndex + 2] - '0'));
                iIndex += 3;
                iEnd = iIndex;
                for (; iEnd < sContent.Length; iEnd++) {
                    if ((sContent[iEnd] == cFieldDelimiter) && (iEnd + 2 < sContent.Length) &&
                        (SwiftCharset.IsNumeric (sContent[iEnd + 1])) && (SwiftCharset.IsNumeric (sContent[iEnd + 2]))) {
                        break;
                    }
                }
                var sValue = sContent.Substring (iIndex, iEnd - iIndex);
                iIndex = iEnd;
                // An ArgumentException while storing one subfield is swallowed, so only that value
                // is lost and the remaining subfields are still read.
                try {
                    // Most values are stored trimmed. Purpose lines and name parts keep their
                    // spaces, so "NORTH " in ?32 and "WIND" in ?33 join as "NORTH WIND".
                    string sTrimmedValue = sValue.Trim();
                    switch (iField) {
                    case 0:
                        m_sEntryText = sTrimmedValue;
                        break;
                    case 10:
                        m_sPrimaNotaNo = sTrimmedValue;
                        break;
                    case 20:
                    case 21:
                    case 22:
                    case 23:
                    case 24:
                    case 25:
                    case 26:
                    case 27:
                    case 28:
                    case 29:
                    case 60:
                    case 61:
                    case 62:
                    case 63:
                        // ?20–?29 and ?60–?63 are appended in the order they appear, and each is
                        // searched for OCMT and CHGS markers.
                        m_aPaymtPurpose.AddLine (sValue);
                        if (!string.IsNullOrEmpty (sTrimmedValue)) {
                            _ParseOcmtAndChgs (sTrimmedValue);
                        }
                        break;
                    case 30:
                        m_sPayeePayerBankCode = sTrimmedValue;
                        break;
                    case 31:
                        m_sPayeePayerAcctNo = sTrimmedValue;
                        break;
                    case 32:
                    case 33:
                        // ?32 and ?33 are joined in order; appending to a null name starts it
                        // fresh. This reverses the PayeePayerName1/PayeePayerName2 split.
                        m_sPayeePayerName = m_sPayeePayerName + sValue;
                        break;
                    case 34:
                        m_sTextKeyExt = sTrimmedValue;
                        break;
                    default:
                        // ignore other fields
                        break;
                    }
                }
                catch (ArgumentException) {
                }
            }
            // SEPA tags are processed after all subfields, so IBAN+ and BIC+ override values from
            // ?31 and ?30, and KREF+ overrides the field-61 reference.
            _ProcessSepa ();
        }

        private void _ParseOcmtAndChgs (string sTextLine)
        {
            // Each regex takes the first match in this text. Repeated calls overwrite earlier
            // results, so the last line carrying a marker wins.
            var aMatch = g_aOcmtRegex!.Match (sTextLine);
            if ((aMatch != null) && (aMatch.Success)) {
                m_sOriginalAmountCurrency = aMatch.Groups[1].Value;
                m_nOriginalAmount = SwiftAmt.TryParse (aMatch.Groups[2].Value);
            }
            aMatch = g_aChgsRegex!.Match (sTextLine);
            if ((aMatch != null) && (aMatch.Success)) {
                m_sChargesAmountCurrency = aMatch.Groups[1].Value;
                m_nChargesAmount = SwiftAmt.TryParse (aMatch.Groups[2].Value);
            }
        }

        private void _ProcessSepa ()
        {
            // Does nothing when there is no purpose text. Otherwise each tag/value pair from
            // SplitSepaTags is handled in order.
            if (m_aPaymtPurpose == null || m_aPaymtPurpose.IsEmpty()) {
                return;
            }
            foreach (var aSepaTag in SwiftSepaTags.SplitSepaTags (m_aPaymtPurpose)) {
                _ProcessSepaTag (aSepaTag.Key, aSepaTag.Value);
            }
        }

        private void _ProcessSepaTag (string? sSepaTag, string sSepaValue)
        {
            switch (sSepaTag) {
            // SVWZ+ text and segments with an empty or null tag all go into the SEPA purpose.
            case "SVWZ+":
            case "":
            case null:
                _AppendSepaPaymtPurpose (sSepaValue);
                break;
            case "EREF+":
                m_sEndToEndId = sSepaValue;
                break;
            case "KREF+":
                m_sOwnerRef = sSepaValue;
                break;
            case "MREF+":
                m_sMandateId = sSepaValue;
                break;
            case "CRED+":
                m_sCreditorId = sSepaValue;
                break;
            case "PURP+":
                // Only the first four characters of PURP+ are kept, and the PurposeCode setter
                // checks are not applied.
                if (sSepaValue.Length > 4) {
                    sSepaValue = sSepaValue.Substring (0, 4);
                }
                m_sPurposeCode = sSepaValue;
                break;
            case "ABWA+":
                m_sUltimateOriginatorName = sSepaValue;
                break;
            case "ABWE+":
                m_sUltimatePayeePayerName = sSepaValue;
                break;
            case "IBAN+":
                // IBAN+ and BIC+ fill the payee account and bank code directly, without the
                // alphanumeric and length checks of their setters.
                m_sPayeePayerAcctNo = sSepaValue;
                break;
            case "BIC+":
                m_sPayeePayerBankCode = sSepaValue;
                break;
            default:
                // unknown SEPA tag
                m_vUnknownSepaFields.Add (new KeyValuePair<string, string> (sSepaTag!, sSepaValue));
                break;
            }
        }

        private void _AppendSepaPaymtPurpose (string sText)
        {
            // The first segment is stored as is, and later ones are added after a single space, so
            // "Invoice" then "42" gives "Invoice 42".
            if (string.IsNullOrEmpty (m_sSepaPaymtPurpose)) {
                m_sSepaPaymtPurpose = sText;
            }
            else {
                m_sSepaPaymtPurpose += " " + sText;
            }
        }

        private static bool _IsLongSepaOwnerRef (string? sOwnerRef)
        {
            // References longer than MaxBankRefLength (16) count as long. A 20-character reference
            // moves to a KREF+ tag in field 86 and forces the SEPA tag layout, while a
            // 16-character one stays inline in field 61.
            return (!string.IsNullOrEmpty (sOwnerRef)) && (sOwnerRef!.Length > MaxBankRefLength);
        }
        #endregion
    }
}
