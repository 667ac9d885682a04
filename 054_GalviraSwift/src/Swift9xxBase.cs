using System;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.Swift
{
/// <summary>
/// <para>Represents the base contents of a SWIFT MT9xx statement.</para>
/// </summary>

public class Swift9xxBase : IEnumerable, IComparable {

    // Public interface

    public int MT {
        // Message type indicator,
        // e.g. 940, 942 or 950
        get { return m_nMT; }
    }

    public string TransactionReference {
        // Transaction reference number (tag :20:)
        get { return m_sTransactionReference; }
        set {
	        if (value != null && !_IsValidReference(value)) { throw new ArgumentOutOfRangeException(); }
	        m_sTransactionReference = value;
        }
    }

    public string RelatedReference {
        // Related reference (tag :21:)
        get { return m_sRelatedReference; }
        set {
	        if (value != null && !_IsValidReference(value)) { throw new ArgumentOutOfRangeException(); }
	        m_sRelatedReference = value;
        }
    }

    public string AccountIdentification {
        // Account identification (tag :25:)
        get { return m_sAccountIdentification; }
        set {
	        if (value != null) {
        		// A value over 35 characters or outside the SWIFT character set is rejected before
        		// any derived part changes.
        		if (value.Length > 35 || !SwiftCharset.IsSwift(value)) { throw new ArgumentOutOfRangeException(); }
	        }
	        // update derived fields:
	        _SetAccountIdentification(value);
        }
    }

    public string AccountIBAN {
        // Account number of this account as IBAN
        // (if it represents a valid IBAN), or null.
        get { return m_sAcctIBAN; }
    }

    public string AccountBIC {
        // BIC code of the account's bank as parsed
        // from the :AccountIdentification: field,
        // or null.
        get { return m_sAcctBIC; }
    }

    public string AccountBankCode {
        // Bank code of the account's bank as parsed from
        // the :AccountIdentificion: field, or null.
        get { return m_sAcctBankCode; }
    }

    public string AccountNumber {
        // Local account number as parsed from
        // the :AccountIdentification: field, or null.
        get { return m_sAcctNo; }
    }

    public string AccountCurrency {
        // Account currency as parsed from
        // the :AccountIdentification: field, or null.
        get { return m_sAcctCurrency; }
    }

    public int StatementNumber {
        // Statement number XXXXX (part of tags :28 and :28C:)
        get { return m_nStatementNumber; }
        set {
	        // The range 0..99999 matches the five-digit subfield of :28: and :28C:, and it keeps
	        // the subtraction in CompareTo from overflowing.
	        if (value < 0 || value > 99999) { throw new ArgumentOutOfRangeException(); }
	        m_nStatementNumber = value;
        }
    }

    public int SequenceNumber {
        // Sequence number YYYYY (optional, part of tags :28 and :28C:)
        get { return m_nSequenceNumber; }
        set {
	        if (value < 0 || value > 99999) { throw new ArgumentOutOfRangeException(); }
	        m_nSequenceNumber = value;
        }
    }

    /// <summary>
    /// The internal list itself is returned, so lines added through it skip the date ordering that
    /// Insert applies.
    /// </summary>
    public IList StatementLines {
        // List of SwiftStatementLines (tags :61: and :86:). The items in this list
        // are of type SwiftStatementLine.
        get { return m_vaStatementLines; }
    }

    public int Count {
        // Number of SwiftStatementLines in StatementLines list.
        get { return m_vaStatementLines.Count; }
    }

    public SwiftStatementLine GetStatementLine(int i) {
        // Returns the i-th statement line from the list of SwiftStatementLines.
        if (i < 0 || i >= m_vaStatementLines.Count) { throw new ArgumentOutOfRangeException(); }
        return (SwiftStatementLine) m_vaStatementLines[i];
    }

    public int Insert(SwiftStatementLine aStatementLine) {
        // Adds SwiftStatementLine to the StatementLines list, (approximately) sorted by
        // increasing entry/value date. Returns the new item's index in the list.
        if (aStatementLine == null) { throw new ArgumentNullException(); }
        // A line without an entry date is appended at the end rather than placed by date, which is
        // why the list is only approximately sorted. A later closing balance fills that date in
        // without moving the line.
        if (aStatementLine.EntryDate.IsNull) { return ((IList) m_vaStatementLines).Add(aStatementLine); }
	    int k = m_vaStatementLines.BinarySearch(0, m_vaStatementLines.Count, aStatementLine, SwiftStatementLineEntryDateComparer.Singleton);
	    // A negative result is the complement of the insertion point. On a match, the index moves
	    // past every line whose date is not later, so a new line goes after existing lines of the
	    // same date and input order is kept among equal dates.
	    if (k < 0) { k = ~k; }
	    else { for ( ; k < m_vaStatementLines.Count && !(m_vaStatementLines[k].EntryDate > aStatementLine.EntryDate); k++); }
	    m_vaStatementLines.Insert(k, aStatementLine);
	    return k;
    }

    public string InfoToAccountOwner {
        // Text of :InfoToAccountOwner: field (tag :86:) that applies to all statements.
        get { return m_sInfoToAccountOwner; }
        set {
	        if (value != null) {
        		// Longer text or characters outside the SWIFT set are rejected; null clears the
        		// field.
        		if (value.Length > 395 || !SwiftCharset.IsSwift(value)) { throw new ArgumentOutOfRangeException(); }
	        }
	        m_sInfoToAccountOwner = value;
        }
    }

    public SwiftBalance OpeningBalance {
        // Opening balance, or null.
        get { return m_aOpeningBalance; }
        set { m_aOpeningBalance = value; }
    }

    public SwiftBalance ClosingBalance {
        // Closing balance, or null.
        get { return m_aClosingBalance; }
        set { m_aClosingBalance = value; }
    }

    // IEnumerable interface

    public IEnumerator GetEnumerator() {
        // Enumerates the StatementLines, just like subscript operator.
        return m_vaStatementLines.GetEnumerator();
    }

    // IComparable interface

    public int CompareTo(object aObject) {
        // Compares statements, based on :AccountIdentification:, :ClosingBalance:,
        // and :StatementNumber: fields.
        Swift9xxBase aStatement = (Swift9xxBase) aObject;
        // The cast throws for an object of another type, and a null argument fails on the first
        // property access.
        int nComparison = 0;
        // Account identification and closing balance date are used only when both statements have
        // them; otherwise the comparison falls through to the next key.
        if (AccountIdentification != null && aStatement.AccountIdentification != null) {
	        nComparison = AccountIdentification.CompareTo(aStatement.AccountIdentification);
        }
        if (nComparison == 0 && ClosingBalance != null && aStatement.ClosingBalance != null) {
	        nComparison = ClosingBalance.Date.CompareTo(aStatement.ClosingBalance.Date);
        }
        if (nComparison == 0) { nComparison = StatementNumber - aStatement.StatementNumber; }
        if (nComparison == 0) { nComparison = SequenceNumber - aStatement.SequenceNumber; }
        return nComparison;
    }

    // Statement I/O functions

    public bool ReadMessage(SwiftStatementReader aStatementReader) {
        // Reads the fields of one statement message.
        // Returns true if statement was read, false at end of stream.
        if (aStatementReader == null) { throw new ArgumentNullException(); }

        SwiftStatementReaderState nState;

        try {
            // Only the message type is reset per call. Reading a second message into the same
            // object keeps its opening balance and appends to its statement lines.
            m_nMT = 0;
            nState = aStatementReader.State;
            // Start or EndOfText means the reader sits before a message, so advance to its first
            // field before testing for end of stream.
            if (nState == SwiftStatementReaderState.Start ||
                nState == SwiftStatementReaderState.EndOfText) {
                nState = aStatementReader.ReadField();
            }
            if (nState == SwiftStatementReaderState.EndOfStream) { return false; }

            while (nState != SwiftStatementReaderState.EndOfText &&
                   nState != SwiftStatementReaderState.EndOfStream) {
            SwiftField aField = aStatementReader.Field;
            switch (nState) {
            case SwiftStatementReaderState.Start:
                // Ignore.
                break;
            case SwiftStatementReaderState.TranRefNo:
                // Fields read here are assigned directly and skip the length and charset checks of
                // the public setters.
                m_sTransactionReference = aField.Content;
                break;
            case SwiftStatementReaderState.RelRef:
                m_sRelatedReference = aField.Content;
                break;
            case SwiftStatementReaderState.AcctId:
                string sAcctId = aField.Content;
                _SetAccountIdentification(sAcctId);
                break;
            case SwiftStatementReaderState.StmtNo:
                _SetStatementNumberField(aField);
                break;
            case SwiftStatementReaderState.InfoToAcctOwner:
                m_sInfoToAccountOwner = aField.Content;
                break;
            case SwiftStatementReaderState.StatementLine:
                Insert(aStatementReader.StatementLine);
                break;
            case SwiftStatementReaderState.OpeningBal:
                // Only the first opening balance of a message is kept; later ones are ignored.
                if (m_aOpeningBalance == null) {
                    m_aOpeningBalance = aField.ParseBalance();
                }
                break;
            case SwiftStatementReaderState.ClosingBal:
                // Each closing balance replaces the previous one.
                m_aClosingBalance = aField.ParseBalance();
                // Update missing dates and currecies in preceding statement lines.
                for (int i = m_vaStatementLines.Count - 1; i >= 0; i--) {
                    // Lines are scanned from the end, and the scan stops at the first line that
                    // needed no change. Only the trailing run read since the last fill is touched.
                    // A currency starting with "XX" counts as missing.
                    bool nUpdated = false;
                    SwiftStatementLine aStatementLine = (SwiftStatementLine) m_vaStatementLines[i];
                    if (aStatementLine.EntryDate.IsNull) {
                        aStatementLine.EntryDate = m_aClosingBalance.Date;
                        nUpdated = true;
                    }
                    if (aStatementLine.Currency == null ||
                        aStatementLine.Currency.StartsWith("XX")) {
                        aStatementLine.Currency = m_aClosingBalance.Currency;
                        nUpdated = true;
                    }
                    if (!nUpdated) { break; }
                }
                break;
            }

            // Subclasses may handle additional fields.
            ParseField(nState, aField);

            // Determine MT.
            if (m_nMT == 0 && aStatementReader.MT != 999 && aStatementReader.MT != 0) {
                // Common case: Use sender's MT as a sensible default.
                m_nMT = aStatementReader.MT;
            }

            // Move on to next field.
            nState = aStatementReader.ReadField();
            }
            return true;
        }
        catch (FormatException) {
            // A bad number or out-of-range value in any field becomes a SwiftException carrying
            // the field being read.
            throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aStatementReader.Field);
        }
        catch (ArgumentOutOfRangeException) {
            throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aStatementReader.Field);
        }
    }

    /// <summary>
    /// Called for every field, including those ReadMessage already handled, after the built-in
    /// handling.
    /// </summary>
    protected virtual void ParseField(SwiftStatementReaderState nState, SwiftField aField) {
        // Subclasses override this for additional fields.
    }

    protected void WriteProlog(SwiftWriter aSwiftWriter, string sStatementNumberTag) {
        // Writes SWIFT fields :20:, :21: (optional), :25:, and either :28: or :28C:.
        if (m_sTransactionReference == null || m_sAccountIdentification == null) {
            // A statement cannot be written without :20: and :25:.
            throw new InvalidOperationException();
        }
        aSwiftWriter.WriteField("20", m_sTransactionReference);
        if (m_sRelatedReference != null) {
            aSwiftWriter.WriteField("21", m_sRelatedReference);
        }
        aSwiftWriter.WriteField("25", m_sAccountIdentification);
        // A null tag omits the statement number field.
        if (sStatementNumberTag != null) {
	        // A sequence number of 0 means none. Statement 12 with sequence 3 is written as
	        // "12/3", and with sequence 0 as "12", with no zero padding.
	        if (m_nSequenceNumber == 0) {
	            aSwiftWriter.WriteField(sStatementNumberTag, m_nStatementNumber.ToString());
	        }
	        else {
	            aSwiftWriter.WriteField(sStatementNumberTag, m_nStatementNumber.ToString() + "/" + m_nSequenceNumber.ToString());
	        }
        }
    }

    protected void WriteStatementLines(SwiftWriter aSwiftWriter) {
        // Writes as many :61: and :86: fields as there are StatementLines.
        foreach (SwiftStatementLine aStatementLine in m_vaStatementLines) {
            // Lines are written in list order. A :86: follows its :61: only when the line builds
            // one.
            aSwiftWriter.WriteField(aStatementLine.BuildField61());
            SwiftField aField86 = aStatementLine.BuildField86();
            if (aField86 != null) {
                aSwiftWriter.WriteField(aField86);
            }
        }
    }

    protected void WriteEpilog(SwiftWriter aSwiftWriter) {
        // Writes the :InfoToAccountOwner: field (:86:) (optional) and
        // calls the SwiftWriter object's WriteEndOfText method.
        if (m_sInfoToAccountOwner != null) {
            // Written after all statement lines, just before end of text.
            aSwiftWriter.WriteField("86", m_sInfoToAccountOwner);
        }
        aSwiftWriter.WriteEndOfText();
    }

    private void _SetAccountIdentification(string sAcctId) {
        // Sets the elements of an account ID.
        m_sAccountIdentification = sAcctId;
        // Derived parts are cleared first so nothing from an earlier identification survives.
        m_sAcctIBAN = null;
        m_sAcctBIC = null;
        m_sAcctBankCode = null;
        m_sAcctNo = null;
        m_sAcctCurrency = null;
        if (sAcctId == null) { return; }
        // A valid IBAN is kept whole, and the bank code, BIC, account number and currency stay
        // null.
        if (SwiftIBAN.IsValid(sAcctId)) {
            m_sAcctIBAN = sAcctId;
            return;
        }
        int i = sAcctId.IndexOf('/');
        if (i >= 0 && i < sAcctId.Length) {
            // Text before the first '/' goes to AccountBIC if it is a valid BIC, otherwise to
            // AccountBankCode. The rest is parsed as the account.
            string sBankCode = sAcctId.Substring(0, i);
            if (SwiftBIC.IsValid(sBankCode)) { m_sAcctBIC = sBankCode; }
            else { m_sAcctBankCode = sBankCode; }
            sAcctId = sAcctId.Substring(i + 1);
        }
        // A remainder of three characters or fewer sets neither account number nor currency.
        if (sAcctId.Length > 3) {
            string sCurrency = sAcctId.Substring(sAcctId.Length - 3);
            // Three trailing uppercase letters are split off, so "1234567890EUR" gives account
            // "1234567890" and currency "EUR".
            if (SwiftCharset.IsAlpha(sCurrency)) {
                // ISO currency code as suffix.
                m_sAcctNo = sAcctId.Substring(0, sAcctId.Length - 3);
                m_sAcctCurrency = sCurrency;
            }
            else if (sAcctId.Length == 13 && !sAcctId.StartsWith("000")) {
                // Bundesbank country code as 3-digit suffix.
                m_sAcctCurrency = _GetCurrencyCodeFromBundesbankLanderverzeichnis(sCurrency);
                // A 13-character remainder not starting with "000" has its last three characters
                // looked up in the Bundesbank table; they are split off only on a match.
                if (m_sAcctCurrency == null) {
                    // Not a known Bundesbank code, probably an account number.
                    m_sAcctNo = sAcctId;
                }
                else {
                    m_sAcctNo = sAcctId.Substring(0, sAcctId.Length - 3);
                }
            }
            else {
                // No currency suffix.
                m_sAcctNo = sAcctId;
            }
        }
    }

    private void _SetStatementNumberField(SwiftField aField) {
        // Parses tag :28: or :28C:.
        if (aField == null) { throw new ArgumentNullException(); }
        if (aField.Tag != "28" && aField.Tag != "28C") { throw new ArgumentOutOfRangeException(); }
        int i = 0;
        // The statement number runs up to the slash and the sequence number follows it. Each has
        // up to five digits, and a missing part becomes 0, so "12/3" gives 12 and 3.
        string sStatementNumber = aField.Subfield(ref i, 5, SwiftCharsets.Numeric, SwiftSubfieldFlags.Optional | SwiftSubfieldFlags.EndsAtSlash);
        // Steps over the slash.
        i++;
        string sSequenceNumber = aField.Subfield(ref i, 5, SwiftCharsets.Numeric, SwiftSubfieldFlags.Optional);
        m_nStatementNumber = (sStatementNumber != null) ? Int32.Parse(sStatementNumber) : 0;
        m_nSequenceNumber = (sSequenceNumber != null) ? Int32.Parse(sSequenceNumber) : 0;
    }

    private static bool _IsValidReference(string sReference) {
        // Accepts any :TransactionReference: or :RelatedReference: field value.
        return true;
    }

    private static string _GetCurrencyCodeFromBundesbankLanderverzeichnis(string sBundesbankCountryCode) {
        // Returns the ISO currency code from the Bundesbank's 'Landerverzeichnis für
        // den Auslandszahlungsverkehr' or null if it's not known. This is only used
        // to parse the account identification, not for exports.
        for (int i = 0; i < g_vsBundesbankLanderverzeichnis.Length; i += 2) {
            // The table holds pairs: an even index is the currency and the following odd index its
            // Bundesbank code.
            if (sBundesbankCountryCode == g_vsBundesbankLanderverzeichnis[i+1]) {
                // Found matching Bundesbank code.
                return g_vsBundesbankLanderverzeichnis[i];
            }
        }
        return null;
    }

    // Private members

    private int m_nMT;
    // Message type
    private string m_sTransactionReference;
    // :TransactionReference: tag (20)
    private string m_sRelatedReference;
    // :RelatedReference: tag (21)
    private string m_sAccountIdentification;
    // Original :AccountIdenfification: (25) field
    private int m_nStatementNumber;
    // :StatementNumber: (28/28C) field
    private int m_nSequenceNumber;
    // :SequenceNumber: (28/28C)
    private List<SwiftStatementLine> m_vaStatementLines = new List<SwiftStatementLine>();
    // Collection of SwiftStatementLines.

    private string m_sInfoToAccountOwner;
    // (job-specific or free-form) text to account owner (main tag :86:)

    // Parts of parsed account identification:

    private string m_sAcctIBAN;
    // IBAN if AccountIdentification is valid IBAN, null otherwise
    private string m_sAcctBIC;
    // BIC if part of AccountIdentification
    private string m_sAcctBankCode;
    // bank code (aka :ABA number:, BLZ etc.) of account's bank
    private string m_sAcctNo;
    // local account number
    private string m_sAcctCurrency;
    // account currency

    // Balances:

    private SwiftBalance m_aOpeningBalance;
    // Opening balance or null
    private SwiftBalance m_aClosingBalance;
    // Closing balance or null

    // Static members:

    private static string[] g_vsBundesbankLanderverzeichnis = new string[] {
        "EUR","888","USD","400","JPY","732","BGN","068","CZK","061","DKK","008","EEK","053","GBP","006","HUF","064","LTL","055","LVL","054","PLN","060","RON","066","SEK","030","CHF","039","NOK","028","HRK","092","RUB","075","TRY","052","AUD","800","BRL","508","CAD","404","CNY","720","HKD","740","IDR","700","INR","664","KRW","728","MXN","412","MYR","701","NZD","804","PHP","708","SGD","706","THB","680","ZAR","388"
    };
    // Pairs of ISO currency code and Bundesbank country code.
}

} // namespace Galvira.Swift
