using System;

namespace Galvira.Swift {
    /// <summary>
    /// A SwiftStatementOfHoldingsSubBalance instance contains the three fields 93C,
    /// 94C, 70C of an SWIFT MT535 Statement Of Holdings subbalance block, SUBB.
    /// </summary>
    /// <!-- internally based on SwiftBalance -->
    public sealed class SwiftStatementOfHoldingsSubBalance {

        /// <summary>
        /// Qualifier as read from field 93C.
        /// </summary>
        public string Qualifier {
            get {
                return m_sQualifier;
            }
            set {
                m_sQualifier = value;
            }
        }


        /// <summary>
        /// Type of quantity balance as read from field 93C.
        /// </summary>
        public SwiftQuantityType QuantityType {
            get {
                return m_nQuantityType;
            }
            set {
                m_nQuantityType = value;
            }
        }


        /// <summary>
        /// Availability of quantity balance as read from field 93C.
        /// </summary>
        public bool Available {
            get {
                return m_fAvailable;
            }
            set {
                m_fAvailable = value;
            }
        }


        /// <summary>
        /// Quantity of the security. Positive values represent a long (debit)
        /// balance, negative values represent a short (credit) balance.
        /// </summary>
        public decimal Quantity {
            get {
                return m_dSignedQuantity;
            }
            set {
                m_dSignedQuantity = value;
            }
        }


        /// <summary>
        /// Country Of Portfolio as read from field 94C.
        /// </summary>
        public string CountryOfPortfolio {
            get {
                return m_sCountryOfPortfolio;
            }
            set {
                m_sCountryOfPortfolio = value;
            }
        }


        /// <summary>
        /// Portfolio key as read from first line of field 70C.
        /// </summary>
        public string PortfolioKey {
            get {
                return m_sPortfolioKey;
            }
            set {
                m_sPortfolioKey = value;
            }
        }


        /// <summary>
        /// Type of repository as read from second line of field 70C.
        /// </summary>
        public SwiftStatementOfHoldingsRepositoryType TypeOfRepository {
            get {
                return m_nRepositoryType;
            }
            set {
                m_nRepositoryType = value;
            }
        }


        /// <summary>
        /// PlaceOfDeposit as read from second line of field 70C.
        /// </summary>
        public string PlaceOfDeposit {
            get {
                return m_sPlaceOfDeposit;
            }
            set {
                m_sPlaceOfDeposit = value;
            }
        }


        /// <summary>
        /// BlockedUntil as read from second line of field 70C.
        /// </summary>
        public SwiftDate BlockedUntil {
            get {
                return m_tBlockedUntil;
            }
            set {
                m_tBlockedUntil = value;
            }
        }


        /// <summary>
        /// BlockingOtherBankRemarks1 as read from third line of field 70C.
        /// </summary>
        public string BlockingOtherBankRemarks1 {
            get {
                return m_sBlockingOtherBankRemarks1;
            }
            set {
                m_sBlockingOtherBankRemarks1 = value;
            }
        }


        /// <summary>
        /// BlockingOtherBankRemarks2 as read from fourth line of field 70C.
        /// </summary>
        public string BlockingOtherBankRemarks2 {
            get {
                return m_sBlockingOtherBankRemarks2;
            }
            set {
                m_sBlockingOtherBankRemarks2 = value;
            }
        }

        // The string representation of the quantity.

        internal string QuantityString {
            get {
                // Quantities are written unsigned, with a leading N marking a negative value, e.g.
                // -12.5 becomes "N" followed by the formatted 12.5.
                bool fIsNegative = (m_dSignedQuantity < 0);
                decimal dUnsignedQuantity = (fIsNegative) ? -m_dSignedQuantity : m_dSignedQuantity;
                return (fIsNegative ? "N" : "") + SwiftAmt.Format(dUnsignedQuantity);
            }
        }


        // The enum value of the repository type.

        internal string RepositoryTypeString {
            get {
                // Undefined writes an empty subfield; other values write their numeric enum value,
                // matching the digits parsed in field 70C line 2.
                return (m_nRepositoryType == SwiftStatementOfHoldingsRepositoryType.Undefined) ? string.Empty : ((int)m_nRepositoryType).ToString();
            }
        }


        // The string representation of the blockedUntil date.

        internal string BlockedUntilString {
            get {
                // A null date writes an empty subfield rather than a date string.
                return (!m_tBlockedUntil.IsNull) ? m_tBlockedUntil.ToString() : string.Empty;
            }
        }


        /// <summary>
        /// Writes an SwiftStatementOfHoldingsSubBalance to a SwiftWriter.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">
        /// aWriter is null.
        /// </exception>
        /// <exception cref="System.IO.IOException">
        /// An I/O error occurred.
        /// </exception>
        public void Write(SwiftWriter aWriter) {
            // Field 94C is optional and is written only when a country is set; 93C and 70C are
            // always written, even with empty content.
            aWriter.WriteStartOfBlock("SUBBAL");
            aWriter.WriteField(_GenerateField93C());
            if (IsCompleteField94C())
            {
                aWriter.WriteField(_GenerateField94C());
            }
            aWriter.WriteField(_GenerateField70C());
            aWriter.WriteEndOfBlock("SUBBAL");
        }


        // Checks if the 94 field contains a country code.

        /// <summary>
        /// Returns true if a country of portfolio is set, so that field 94C can be written.
        /// </summary>
        /// <returns></returns>
        public bool IsCompleteField94C()
        {
            if (string.IsNullOrEmpty(m_sCountryOfPortfolio))
                return false;

            return true;
        }


        // Creates a SwiftStatementOfHoldings initialized from aReader.

        internal static SwiftStatementOfHoldingsSubBalance Read(SwiftStatementOfHoldingsMT535Reader aReader) {
            var aSubBalance = new SwiftStatementOfHoldingsSubBalance();
            aSubBalance.ReadSubBalance(aReader);
            return aSubBalance;
        }


        // Initializes this SwiftStatementOfHoldings from a SwiftStatementOfHoldingsReader.

        internal void ReadSubBalance(SwiftStatementOfHoldingsMT535Reader aReader) {
            var nState = aReader.State;
            // The reader must be positioned on the 16R that opens the subbalance block; otherwise
            // the call is rejected.
            if(nState != SwiftStatementOfHoldingsMT535ReaderState.B1_16R) {
                throw new InvalidOperationException();
            }
            // Loops until the closing 16S; fields of other states inside the block are skipped.
            // Exceptions from ReadField end the loop.
            while(true) {
                nState = aReader.ReadField();
                var aField = aReader.Field;
                switch(nState) {
                case SwiftStatementOfHoldingsMT535ReaderState.B1_93C:
                    _ParseField93C(aField);
                    break;
                case SwiftStatementOfHoldingsMT535ReaderState.B1_94C:
                    _ParseField94C(aField);
                    break;
                case SwiftStatementOfHoldingsMT535ReaderState.B1_70C:
                    _ParseField70C(aField);
                    break;
                case SwiftStatementOfHoldingsMT535ReaderState.B1_16S:
                    return;
                default:
                    break;
                }
            }
        }


        // Constructor.

        /// <summary>
        /// Constructor.
        /// </summary>
        public SwiftStatementOfHoldingsSubBalance() {
        }


        // Parses field 93C.

        private void _ParseField93C(SwiftField aField) {
            // Only generic fields carry the qualifier/subfield layout used below.
            if (aField.FieldType != SwiftFieldType.GenericField)
            {
                throw new SwiftException(SwiftExceptionCode.UnexpectedFieldContent, aField);
            }
            // A missing or unknown availability token leaves the balance marked available.
            bool fAvailable = true;
            decimal dSignedQuantity = new decimal();
            SwiftQuantityType eQuantityType = SwiftQuantityTypeExtensions.FromToken(aField.Subfield(0));
            switch (aField.Subfield(1))
            {
                case "AVAI": fAvailable = true; break;
                case "NAVL": fAvailable = false; break;
            }
            string sQuantity = aField.Subfield(2);
            bool fNegateQuantity = false;
            // A leading N is the negative sign, e.g. "N100," gives -100.
            if (sQuantity != null && sQuantity != "" && sQuantity[0] == 'N')
            {
                fNegateQuantity = true;
                sQuantity = sQuantity.Substring(1);
            }
            // An empty quantity leaves the value at zero.
            if (sQuantity != null && sQuantity != "")
            {
                dSignedQuantity = SwiftAmt.TryParse(sQuantity);
                if (fNegateQuantity)
                {
                    dSignedQuantity = -dSignedQuantity;
                }
            }
            // Members are assigned only after parsing completes, so a throw leaves the previous
            // values unchanged.
            m_sQualifier = aField.Qualifier;
            m_nQuantityType = eQuantityType;
            m_fAvailable = fAvailable;
            m_dSignedQuantity = dSignedQuantity;
        }


        // Parses field 94C.

        private void _ParseField94C(SwiftField aField) {
            // Only the SAFE qualifier is stored; other qualifiers are ignored and keep the
            // previous country.
            switch (aField.Qualifier)
            {
                case "SAFE":
                {
                    m_sCountryOfPortfolio = Txt.NullTrim(aField.Content);
                    break;
                }
            }
        }


        // Parses field 70C.

        private void _ParseField70C(SwiftField aField) {
            var aLines = aField.SplitLines();
            string sPortfolioKey = null;
            string sPlaceOfDeposit = null;
            var nRepositoryType = SwiftStatementOfHoldingsRepositoryType.Undefined;
            var tBlockedUntil = SwiftDate.NullDate;
            string sBlockingOtherBankRemarks1 = null;
            string sBlockingOtherBankRemarks2 = null;
            for(int i = 0; i < aLines.Length; ++i) {
                var sLine = aLines[i];
                // Line positions are fixed: 1 key, 2 repository/place/date, 3 and 4 remarks; lines
                // beyond 4 are ignored.
                switch(i + 1) {
                case 1:
                    sPortfolioKey = Txt.NullTrim(sLine);
                    break;
                case 2:
                    // Line 2 has the form type+place+date, e.g. "2+X+20240131"; missing trailing
                    // subfields keep their defaults.
                    string[] aSubfields = sLine.Split(new Char[] {'+'});
                    int nNumSubfields = aSubfields.Length;
                    if (nNumSubfields > 0)
                    {
                        // Any code other than 1, 2, 3, 4 or 9 leaves the type Undefined.
                        switch (aSubfields[0])
                        {
                            case "1": nRepositoryType = SwiftStatementOfHoldingsRepositoryType.CurrentAccountCollectiveRepository; break;
                            case "2": nRepositoryType = SwiftStatementOfHoldingsRepositoryType.JacketCustody; break;
                            case "3": nRepositoryType = SwiftStatementOfHoldingsRepositoryType.InhouseCollectiveCustody; break;
                            case "4": nRepositoryType = SwiftStatementOfHoldingsRepositoryType.ComputationOfEffectiveInterestRate; break;
                            case "9": nRepositoryType = SwiftStatementOfHoldingsRepositoryType.Miscellaneous; break;
                        }
                    }
                    if (nNumSubfields > 1)
                    {
                        sPlaceOfDeposit = Txt.NullTrim(aSubfields[1]);
                    }
                    if (nNumSubfields > 2)
                    {
                        tBlockedUntil = SwiftDate.TryParse(aSubfields[2], SwiftDateFormat.SwiftDateYYYYMMDD);
                        // Year 1 indicates the parse produced no real date, so it is normalized to
                        // the null date.
                        if (tBlockedUntil.Year == 1)        // Check if null date is parsed.
                        {
                            tBlockedUntil = SwiftDate.NullDate;
                        }
                    }
                    break;
                case 3:
                    sBlockingOtherBankRemarks1 = Txt.NullTrim(sLine);
                    break;
                case 4:
                    sBlockingOtherBankRemarks2 = Txt.NullTrim(sLine);
                    break;
                }
            }
            // All six members are replaced together, so fields absent from this 70C are cleared.
            m_sPortfolioKey = sPortfolioKey;
            m_sPlaceOfDeposit = sPlaceOfDeposit;
            m_nRepositoryType = nRepositoryType;
            m_tBlockedUntil = tBlockedUntil;
            m_sBlockingOtherBankRemarks1 = sBlockingOtherBankRemarks1;
            m_sBlockingOtherBankRemarks2 = sBlockingOtherBankRemarks2;
        }


        // Creates the SwiftField containing the quantity.

        private SwiftField _GenerateField93C() {
            string sContent = SwiftQuantityTypeExtensions.ToToken(m_nQuantityType) + "/" + (m_fAvailable ? "AVAI" : "NAVL") + "/" + QuantityString;
            return new SwiftField("93C", Qualifier, sContent);
        }


        // Creates the SwiftField containing the country code (SAFE).

        private SwiftField _GenerateField94C() {
            return new SwiftField("94C", "SAFE", m_sCountryOfPortfolio);
        }


        // Creates the Swift70-field containing the other fields

        private SwiftField _GenerateField70C() {
            var bldr = SwiftStructuredFieldBuilder.CreateLineAppender();
            bldr.Append(m_sPortfolioKey);
            var bldr2 = SwiftStructuredFieldBuilder.CreateFieldAppender('+');
            // Empty items still reserve their position, e.g. type "2", no place, date D gives
            // "2++D".
            bldr2.Append(RepositoryTypeString, m_sPlaceOfDeposit, BlockedUntilString);
            bldr.Append(bldr2.ToString());
            // Remarks are lines 3 and 4; a missing line 3 followed by line 4 still leaves an empty
            // line so positions stay intact.
            bldr.Append(new String[] { m_sBlockingOtherBankRemarks1, m_sBlockingOtherBankRemarks2 });
            // The qualifier is always SUBB regardless of what was read.
            return new SwiftField("70C", "SUBB", bldr.ToString());
        }


        private string m_sQualifier;
        private SwiftQuantityType m_nQuantityType;
        private bool m_fAvailable;
        private Decimal m_dSignedQuantity;
        private string m_sCountryOfPortfolio;
        private string m_sPortfolioKey;
        private SwiftStatementOfHoldingsRepositoryType m_nRepositoryType;
        private string m_sPlaceOfDeposit;
        private SwiftDate m_tBlockedUntil;
        private string m_sBlockingOtherBankRemarks1;
        private string m_sBlockingOtherBankRemarks2;

    } // SwiftStatementOfHoldingsSubBalance class
} // Galvira.Swift namespace
