using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Galvira.Swift
{
    /// <summary>
    /// A SWIFT statement.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The statement can be written as MT940.
    /// </para>
    /// </remarks>
    public sealed class SwiftStatement : Swift9xxBase
    {
        /// <summary>
        /// Constructs a new SWIFT statement from an opening balance.
        /// </summary>
        /// <param name="sAccountIdentification">The account id of the account owner, e.g. an IBAN.</param>
        /// <param name="aOpeningBalance">The opening balance for the statement.</param>
        public SwiftStatement (string sAccountIdentification, SwiftBalance aOpeningBalance)
        {
            if (sAccountIdentification == null)
                throw new ArgumentNullException();
            // A null opening balance becomes a default balance. Both balances are cloned, so later
            // changes to the closing balance never affect the opening balance or the caller's
            // object.
            if (aOpeningBalance == null)
                aOpeningBalance = new SwiftBalance();

            this.TransactionReference = "STARTUMS";
            this.AccountIdentification = sAccountIdentification;

            this.m_aOpeningBalance = aOpeningBalance.Clone();
            this.m_aClosingBalance = aOpeningBalance.Clone();
        }

        /// <summary>
        /// Constructs a new SWIFT statement. Initialize this with a call to Add().
        /// </summary>
        public SwiftStatement ()
        {}

        /// <summary>
        /// Opening balance.
        /// </summary>
        public SwiftBalance OpeningBalance
        {
            get { return this.m_aOpeningBalance; }
            set { this.m_aOpeningBalance = value; }
        }

        /// <summary>
        /// Final/Closing balance.
        /// </summary>
        public SwiftBalance ClosingBalance
        {
            get { return this.m_aClosingBalance; }
            set { this.m_aClosingBalance = value; }
        }

        /// <remarks>
        /// Specifies available balance after closing the statement (Verfügbarer Saldo nach Buchungsschluss).
        /// </remarks>
        public SwiftBalance ClosingAvailableBalance
        {
            get { return this.m_aClosingAvailableBalance; }
            set { this.m_aClosingAvailableBalance = value; }
        }

        /// <summary>
        /// Forward available balances (field 65) for the days following the statement closing.
        /// </summary>
        public IList ForwardAvailableBalances
        {
            get { return this.m_vaForwardAvailableBalances; }
        }

        /// <summary>
        /// Free format information text about the account owner (must be Swift charset).
        /// Limited to 395 chars.
        /// </summary>
        public string InfoToAccountOwner
        {
            get { return this.m_sInfoToAccountOwner; }
            set
            {
                if (value != null && (value.Length > 395 || ! SwiftCharset.IsSwift(value)))
                    throw new ArgumentOutOfRangeException();
                this.m_sInfoToAccountOwner = value;
            }
        }

        /// <summary>
        /// Writes SWIFT MT940.
        /// </summary>
        public void WriteMT940 (SwiftWriter aSwiftWriter)
        {
            if (aSwiftWriter == null)
                throw new ArgumentNullException();
            this.WriteProlog(aSwiftWriter);
            aSwiftWriter.WriteField("60F", this.m_aOpeningBalance.ToString());
            this.WriteStatementLines(aSwiftWriter);
            aSwiftWriter.WriteField("62F", this.m_aClosingBalance.ToString());
            if (this.m_aClosingAvailableBalance != null)
                aSwiftWriter.WriteField("64", this.m_aClosingAvailableBalance.ToString());

            foreach (SwiftBalance aForwardAvailBalance in this.m_vaForwardAvailableBalances)
                aSwiftWriter.WriteField("65", aForwardAvailBalance.ToString());
            if (this.m_sInfoToAccountOwner != null)
                aSwiftWriter.WriteField("86", this.m_sInfoToAccountOwner);
            aSwiftWriter.WriteEndOfText();
        }

        /// <summary>
        /// Writes SWIFT MT940.
        /// </summary>
        public void WriteMT940 (Stream aStream)
        {
            if (aStream == null)
                throw new ArgumentNullException();
            var aSwiftWriter = new SwiftWriter(aStream, SwiftOptions.Default);
            this.WriteMT940(aSwiftWriter);
            aSwiftWriter.Flush();
        }

        /// <summary>
        /// Adds an MT940 statement line.
        /// </summary>
        public override void AddStatementLine (SwiftStatementLine aStatementLine)
        {
            if (aStatementLine == null)
                throw new ArgumentNullException();
            if (aStatementLine.EntryDate.IsNull)
                throw new ArgumentException();
            this.Insert(aStatementLine);
            if (this.m_aOpeningBalance != null && this.m_aClosingBalance != null)
            {
                // The first line added to a statement with an undated opening balance sets both
                // dates. The closing balance starts from the opening value, and the line's amount
                // is then booked into it below.
                if (this.m_aOpeningBalance.Date.IsNull)
                {
                    this.m_aOpeningBalance.Date = aStatementLine.EntryDate;
                    this.m_aClosingBalance.Date = aStatementLine.EntryDate;
                    this.m_aClosingBalance.Currency = aStatementLine.Currency;
                    this.m_aClosingBalance.DecValue = this.m_aOpeningBalance.DecValue;
                }
                // A line dated before the opening balance moves the opening date back and reverses
                // the line's effect. For example, an opening balance of 100 and an earlier debit
                // of 30 give 130. Any other line is booked into the closing balance, which moves
                // its date forward only for a line dated on or after it.
                if (aStatementLine.EntryDate < this.m_aOpeningBalance.Date)
                {
                    this.m_aOpeningBalance.Date = aStatementLine.EntryDate;
                    if (aStatementLine.IsDebit)
                        this.m_aOpeningBalance.Add(aStatementLine.Amount.Value);
                    else
                        this.m_aOpeningBalance.Sub(aStatementLine.Amount.Value);
                }
                else
                {
                    if (aStatementLine.EntryDate >= this.m_aClosingBalance.Date)
                        this.m_aClosingBalance.Date = aStatementLine.EntryDate;
                    if (aStatementLine.IsDebit)
                        this.m_aClosingBalance.Sub(aStatementLine.Amount.Value);
                    else
                        this.m_aClosingBalance.Add(aStatementLine.Amount.Value);
                }
            }
        }

        /// <summary>
        /// The statement's creation date, taken from the closing balance date if present.
        /// </summary>
        protected override System.DateTime CreationDate
        {
            get
            {
                if (this.m_aClosingBalance != null)
                    return this.m_aClosingBalance.Date.ToDateTime();
                return base.CreationDate;
            }
        }

        internal override void OnProcessField (SwiftStatementReaderState nState, SwiftField aField)
        {
            switch (nState)
            {
            case SwiftStatementReaderState.OpeningBal:
                this.m_aLastOpeningBalance = aField.ParseBalance();
                // This records where the current opening balance begins, so that the next closing
                // balance only fills in entry dates for the lines that follow it.
                this.m_nLastOpeningBalanceStatementLineIndex = this.Count;
                if (this.m_aOpeningBalance == null && this.m_aLastOpeningBalance != null)
                {
                    // Only the first opening balance read is kept; later :60M:/:60F: fields update
                    // only m_aLastOpeningBalance.
                    this.m_aOpeningBalance = this.m_aLastOpeningBalance;
                    if (this.Account != null && this.Account.Currency == null)
                        this.Account.Currency = this.m_aOpeningBalance.Currency;
                }
                break;

            case SwiftStatementReaderState.ClosingBal:
                this.m_aClosingBalance = aField.ParseBalance();
                if (this.m_aClosingBalance != null)
                {
                    IList<SwiftStatementLine> vStatementLines = this.StatementLines;
                    for (int i=this.m_nLastOpeningBalanceStatementLineIndex; i<this.Count; i++)
                    {
                        SwiftStatementLine aStatementLine = vStatementLines[i];
                        if (!aStatementLine.HasEntryDate)   // e.g. if statement lines were read before first closing balance
                            aStatementLine.EntryDate = this.m_aClosingBalance.Date;
                    }
                }
                // Fields 64 and 65 are cleared at each closing balance, so only those that follow
                // the last :62: are kept.
                this.m_aClosingAvailableBalance = null;
                this.m_vaForwardAvailableBalances.Clear();
                break;

            case SwiftStatementReaderState.ClosingAvailBal:
                this.m_aClosingAvailableBalance = aField.ParseBalance();
                break;

            case SwiftStatementReaderState.ForwardAvailBal:
                this.m_vaForwardAvailableBalances.Add(aField.ParseBalance());
                break;

            case SwiftStatementReaderState.InfoToAcctOwner:
                this.m_sInfoToAccountOwner = aField.Content;
                break;
            }
        }

        private SwiftBalance            m_aOpeningBalance;
        private SwiftBalance            m_aClosingBalance;
        private SwiftBalance            m_aClosingAvailableBalance;
        private List<SwiftBalance>      m_vaForwardAvailableBalances = new List<SwiftBalance>();
        private string                  m_sInfoToAccountOwner;

        private SwiftBalance            m_aLastOpeningBalance;
        private int                     m_nLastOpeningBalanceStatementLineIndex;
    }
}
