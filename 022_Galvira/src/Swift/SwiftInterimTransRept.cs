/*
 * Holds an interim transaction report: floor limits, a date and time, and a count and sum of
 * entries for each side, on top of the prolog and statement lines kept by Swift9xxBase. A report
 * built with the account constructor gains entries through AddStatementLine, which keeps each
 * side's count and sum in step with the lines added. Parsing instead goes through OnProcessField:
 * it maps the floor-limit, date/time and number-and-sum reader states to the private parse
 * helpers, which fill the same fields. WriteMT942 writes these fields back in a fixed order:
 * prolog, 34F, 13D, statement lines, 90D, 90C and end of text.
 */
using System;
using System.IO;

using Galvira.Swift;

namespace Galvira.Swift
{
    /// <summary>
    /// Zwischenauszug
    /// </summary>
    public sealed class SwiftInterimTransRept : Swift9xxBase
    {
        /// <summary>
        /// Erstellt einen neuen Zwischenauszug.
        /// </summary>
        /// <param name="sAccountIdentification">Kontonummer.</param>
        /// <param name="sAccountCurrency">Wahrung.</param>
        public SwiftInterimTransRept(string sAccountIdentification, string sAccountCurrency)
        {
            // Both values are required because the currency seeds the zero floor limits and zero
            // sums, which AddStatementLine then adds to in that currency.
            if (sAccountIdentification == null || sAccountCurrency == null)
            {
                throw new ArgumentNullException();
            }

            this.TransactionReference = "STARTDISP";
            this.AccountIdentification = sAccountIdentification;
            m_tDebitFloorLimit         = new SwiftAmt(decimal.Zero, sAccountCurrency);
            m_tCreditFloorLimit        = new SwiftAmt(decimal.Zero, sAccountCurrency);
            // The local clock at construction becomes the report time; CreationDate returns it,
            // and WriteMT942 emits it in 13D with the local UTC offset.
            m_tDateTime                = System.DateTime.Now;
            m_tSumOfDebitEntries       = new SwiftAmt(decimal.Zero, sAccountCurrency);
            m_tSumOfCreditEntries      = new SwiftAmt(decimal.Zero, sAccountCurrency);
        }

        /// <summary>
        /// Erstellt einen neuen Zwischenauszug.
        /// </summary>
        public SwiftInterimTransRept()
        {
        }

        /// <summary>
        /// Debet-Limit
        /// </summary>
        public SwiftAmt DebitFloorLimit
        {
            get
            {
                return m_tDebitFloorLimit;
            }
        }

        /// <summary>
        /// Kredit-Limit
        /// </summary>
        public SwiftAmt CreditFloorLimit
        {
            get
            {
                return m_tCreditFloorLimit;
            }
        }

        /// <summary>
        /// Datum / Uhrzeit
        /// </summary>
        public System.DateTime DateTime
        {
            get
            {
                return m_tDateTime;
            }

            set
            {
                m_tDateTime = value;
            }
        }

        /// <summary>
        /// Anzahl der Debetbuchungen
        /// </summary>
        public int NumberOfDebitEntries
        {
            get
            {
                return m_nNumberOfDebitEntries;
            }

            set
            {
                m_nNumberOfDebitEntries = value;
            }
        }

        /// <summary>
        /// Summe der Debetbuchungen
        /// </summary>
        public SwiftAmt SumOfDebitEntries
        {
            get
            {
                return m_tSumOfDebitEntries;
            }

            set
            {
                m_tSumOfDebitEntries = value;
            }
        }

        /// <summary>
        /// Anzahl der Haben-Buchungen
        /// </summary>
        public int NumberOfCreditEntries
        {
            get
            {
                return m_nNumberOfCreditEntries;
            }

            set
            {
                m_nNumberOfCreditEntries = value;
            }
        }

        /// <summary>
        /// Summe der Haben-Buchungen
        /// </summary>
        public SwiftAmt SumOfCreditEntries
        {
            get
            {
                return m_tSumOfCreditEntries;
            }

            set
            {
                m_tSumOfCreditEntries = value;
            }
        }

        /// <summary>
        /// Erzeugt eine SWIFT-Nachricht MT942 aus diesem Zwischenauszug.
        /// </summary>
        /// <param name="aSwiftWriter">SWIFT-Ausgabestream</param>
        public void WriteMT942(SwiftWriter aSwiftWriter)
        {
            WriteProlog(aSwiftWriter);

            // Only the values are compared, not the currencies. Equal limits collapse into one 34F
            // without a D/C mark, which OnProcessField reads back as applying to both sides.
            // Different values produce a debit line followed by a credit line.
            if (m_tDebitFloorLimit.Value != m_tCreditFloorLimit.Value)
            {
                aSwiftWriter.WriteField("34F", m_tDebitFloorLimit.Currency + "D" + SwiftAmt.Format(m_tDebitFloorLimit.Value));
                aSwiftWriter.WriteField("34F", m_tCreditFloorLimit.Currency + "C" + SwiftAmt.Format(m_tCreditFloorLimit.Value));
            }
            else
            {
                aSwiftWriter.WriteField("34F", m_tCreditFloorLimit.ToString());
            }

            // The "zzz" specifier gives the offset as "+hh:mm", so the 16-character result is cut
            // around index 13 to drop the colon; with an offset of +02:00 the ten date and time
            // digits are followed by "+0200".
            string sDateTime = m_tDateTime.ToString("yyMMddHHmmzzz");
            aSwiftWriter.WriteField("13D", sDateTime.Substring(0, 13) + sDateTime.Substring(14, 2));

            WriteStatementLines(aSwiftWriter);
            // 90D and 90C are written only when their side has at least one entry, so a report
            // with no debits omits 90D and reads back with a debit count of zero.
            if (m_nNumberOfDebitEntries > 0)
            {
                aSwiftWriter.WriteField("90D", m_nNumberOfDebitEntries.ToString() + m_tSumOfDebitEntries.ToString());
            }

            if (m_nNumberOfCreditEntries > 0)
            {
                aSwiftWriter.WriteField("90C", m_nNumberOfCreditEntries.ToString() + m_tSumOfCreditEntries.ToString());
            }

            aSwiftWriter.WriteEndOfText();
        }

        /// <summary>
        /// Erzeugt einen SWIFT-Output Stream und schreibt diesen Zwischenauszug dort hinein.
        /// </summary>
        /// <param name="aStream">SWIFT-Ausgabestream</param>
        public void WriteMT942(System.IO.Stream aStream)
        {
            if (aStream == null)
            {
                throw new ArgumentNullException();
            }

            // The writer uses SwiftOptions.Default; Flush is needed so the buffered output reaches
            // aStream before this method returns.
            var aSwiftWriter = new SwiftWriter(aStream, SwiftOptions.Default);
            WriteMT942(aSwiftWriter);
            aSwiftWriter.Flush();
        }

        /// <summary>
        /// Fügt einen Kontoauszugsposten hinzu.
        /// </summary>
        /// <param name="aStatementLine"></param>
        public override void AddStatementLine(SwiftStatementLine aStatementLine)
        {
            if (aStatementLine == null)
            {
                throw new ArgumentNullException();
            }

            // The line is stored before the totals change, so an exception from Insert leaves the
            // counts and sums as they were.
            Insert(aStatementLine);

            // Each line counts toward exactly one side by IsDebit; e.g. adding debits of 10 and 5
            // to a report from the account constructor gives a debit count of 2 and a debit sum of
            // 15. On a parsed report, counting continues from the values read from the 90D and 90C
            // fields.
            if (aStatementLine.IsDebit)
            {
                m_nNumberOfDebitEntries++;
                // A report read without :90D: has no sum yet; it starts at zero.
                if (m_tSumOfDebitEntries.IsNull)
                    m_tSumOfDebitEntries = new SwiftAmt(decimal.Zero, m_tDebitFloorLimit.Currency);
                m_tSumOfDebitEntries = new SwiftAmt(m_tSumOfDebitEntries.Value + aStatementLine.Value, m_tSumOfDebitEntries.Currency);
            }
            else
            {
                m_nNumberOfCreditEntries++;
                if (m_tSumOfCreditEntries.IsNull)
                    m_tSumOfCreditEntries = new SwiftAmt(decimal.Zero, m_tCreditFloorLimit.Currency);
                m_tSumOfCreditEntries = new SwiftAmt(m_tSumOfCreditEntries.Value + aStatementLine.Value, m_tSumOfCreditEntries.Currency);
            }
        }

        /// <summary>
        /// Erstellungsdatum
        /// </summary>
        protected override System.DateTime CreationDate
        {
            get
            {
                // The base class's creation date is the same value that 13D is written from and
                // parsed into, and it follows the DateTime setter.
                return this.DateTime;
            }
        }

        /// <summary>
        /// Behandlung von Feldern für bestimmte Parser-Zustände.
        /// </summary>
        /// <param name="nState">Parser-Zustand.</param>
        /// <param name="aField">Behandeltes Feld.</param>
        internal override void OnProcessField(SwiftStatementReaderState nState, SwiftField aField)
        {
            // Only the floor-limit, date/time and number-and-sum states are handled; this override
            // ignores any other state.
            switch (nState)
            {
                case SwiftStatementReaderState.FloorLmtInd1:
                case SwiftStatementReaderState.FloorLmtInd2:
                    char chCreditDebitMark;
                    var aFloorLmt = _ParseFloorLmt(aField, out chCreditDebitMark);
                    // An unmarked 34F sets both limits, mirroring how WriteMT942 writes equal
                    // limits, and a later marked 34F then overrides one side. Any other mark that
                    // _ParseFloorLmt hands back, such as a stray letter, is rejected here.
                    switch (chCreditDebitMark)
                    {
                        case 'C':
                            m_tCreditFloorLimit = aFloorLmt;
                            break;
                        case '\0':
                            m_tDebitFloorLimit = aFloorLmt;
                            m_tCreditFloorLimit = aFloorLmt;
                            break;
                        case 'D':
                            m_tDebitFloorLimit = aFloorLmt;
                            break;
                        default:
                            throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
                    }
                    break;
                case SwiftStatementReaderState.DateTimeInd:
                    m_tDateTime = _ParseDateTimeInd(aField);
                    break;
                case SwiftStatementReaderState.NumSumDebEntries:
                    // The count goes straight into the field through out, so a side's count and
                    // sum are replaced together.
                    m_tSumOfDebitEntries = _ParseNumSumEntries(aField, out m_nNumberOfDebitEntries);
                    break;
                case SwiftStatementReaderState.NumSumCredEntries:
                    m_tSumOfCreditEntries = _ParseNumSumEntries(aField, out m_nNumberOfCreditEntries);
                    break;
            }
        }

        /// <summary>
        /// FloorLmtInd1-Feld parsen.
        /// </summary>
        /// <param name="aField34F">FloorLmtInd1-Feld, muss 34F sein.</param>
        /// <param name="chCreditDebitMark">Lastschrift/Gutschrift-Kennzeichen, 'D', 'C' oder '\0', falls nicht spezifiziert.</param>
        /// <returns>Betrag.</returns>
        private SwiftAmt _ParseFloorLmt(SwiftField aField34F, out char chCreditDebitMark)
        {
            int nOffset = 0;

            // Layout: three-letter currency, an optional mark, then up to 15 decimal characters;
            // "EURD100," gives EUR, mark D and value "100,", while "EUR100," gives mark '\0'.
            var sCurrency = aField34F.Subfield(ref nOffset, 3, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);

            // '-' and '+' are accepted in place of D and C. A digit means no mark, so the offset
            // stays put and the digit begins the amount. Any other character is consumed and
            // passed back as the mark for OnProcessField to reject.
            char ch = aField34F.Content[nOffset];
            switch (ch)
            {
                case '-':
                case 'D':
                    ++nOffset;
                    chCreditDebitMark = 'D';
                    break;
                case '+':
                case 'C':
                    ++nOffset;
                    chCreditDebitMark = 'C';
                    break;
                default:
                    if (ch >= '0' && ch <= '9')
                    {
                        chCreditDebitMark = '\0';
                    }
                    else
                    {
                        ++nOffset;
                        chCreditDebitMark = ch;
                    }
                    break;
            }

            var sValue = aField34F.Subfield(ref nOffset, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None);

            return new SwiftAmt(sValue, sCurrency);
        }

        /// <summary>
        /// DateTimeInd-Feld parsen.
        /// </summary>
        /// <param name="aField13D">DateTimeInd-Feld.</param>
        /// <returns>Datum + Uhrzeit.</returns>
        private DateTime _ParseDateTimeInd(SwiftField aField13D)
        {
            int nOffset = 0;

            // Date (YYMMDD) and time (HHMM) are fixed-width digit runs. The combined value has
            // DateTimeKind.Unspecified, so without an offset the time is returned exactly as
            // written.
            var sDate = aField13D.Subfield(ref nOffset, 6, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength);
            var sTime = aField13D.Subfield(ref nOffset, 4, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength);

            var dtDate = SwiftDate.Parse(sDate, SwiftDateFormat.SwiftDateYYMMDD);
            var dtTime = SwiftTime.Parse(sTime);

            var dt = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, dtTime.Hour, dtTime.Minute, dtTime.Second, DateTimeKind.Unspecified);

            // An offset is read only for tag 13D and only when a sign and four digits remain after
            // the time.
            if (aField13D.Tag == "13D" && nOffset + 5 <= aField13D.ContentLength)
            {
                char chSign = aField13D.Content[nOffset++];
                var sOffset = aField13D.Subfield(ref nOffset, 4, SwiftCharsets.Numeric, SwiftSubfieldFlags.FixedLength);

                var tsLocalTimeToUtc = SwiftTime.Parse(sOffset);

                TimeSpan tsSwiftTimeOffset;

                // The sign applies to hours and minutes alike, so "-0530" becomes minus five hours
                // and thirty minutes; any character other than '+' or '-' is malformed.
                if (chSign == '+')
                {
                    tsSwiftTimeOffset = new TimeSpan(tsLocalTimeToUtc.Hour, tsLocalTimeToUtc.Minute, 0);
                }
                else if (chSign == '-')
                {
                    tsSwiftTimeOffset = new TimeSpan(-tsLocalTimeToUtc.Hour, -tsLocalTimeToUtc.Minute, 0);
                }
                else
                {
                    throw new SwiftException(SwiftExceptionCode.MalformedFieldContent, aField13D);
                }

                // Wir benutzen die Nachrichtenzeitzone, um die lokale Ortszeit zu ermitteln.
                var dtoTimeWrongZone = new DateTimeOffset(dt, tsSwiftTimeOffset);
                // The written time is shifted to UTC and then to the machine's local zone: 1430
                // with "+0200" is 12:30 UTC, which on a machine at UTC+1 becomes 13:30 with
                // DateTimeKind.Local.
                dt = dtoTimeWrongZone.UtcDateTime.ToLocalTime();
            }

            return dt;
        }

        /// <summary>
        /// NumSumEntries-Feld parsen.
        /// </summary>
        /// <param name="aField90">NumSumEntries-Feld.</param>
        /// <returns>Summenbetrag.</returns>
        private SwiftAmt _ParseNumSumEntries(SwiftField aField90, out int nNum)
        {
            int nOffset = 0;

            // The count of up to five digits is optional and comes before the three-letter
            // currency and an amount of up to 15 decimal characters; "3EUR150,00" gives count 3,
            // EUR and "150,00", while "EUR150,00" gives count 0.
            var sNum = aField90.Subfield(ref nOffset, 5, SwiftCharsets.Numeric, SwiftSubfieldFlags.Optional);
            var sCurrency = aField90.Subfield(ref nOffset, 3, SwiftCharsets.Alpha, SwiftSubfieldFlags.FixedLength);
            var sValue = aField90.Subfield(ref nOffset, 15, SwiftCharsets.Decimal, SwiftSubfieldFlags.None);

            if (sNum != null && sNum != "")
            {
                nNum = int.Parse(sNum);
            }
            else
            {
                nNum = 0;
            }

            return new SwiftAmt(sValue, sCurrency);
        }

        /// <summary>
        /// With the parameterless constructor these stay at their defaults until OnProcessField
        /// fills them; AddStatementLine seeds a sum still marked IsNull with zero.
        /// </summary>
        private SwiftAmt m_tDebitFloorLimit;
        private SwiftAmt m_tCreditFloorLimit;
        private DateTime m_tDateTime;
        private int m_nNumberOfDebitEntries;
        private SwiftAmt m_tSumOfDebitEntries;
        private int m_nNumberOfCreditEntries;
        private SwiftAmt m_tSumOfCreditEntries;
    }
}
