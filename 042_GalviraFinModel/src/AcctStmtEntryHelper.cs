/*
 * Translates between the AcctStmtEntryTranCode enum and several outside code schemes: three-letter
 * codes, numeric ZKA business transaction codes (GVC), SWIFT statement line fields, purpose codes,
 * PayPal transaction types and localized display texts. To read a statement line,
 * GetTranCodeFromStmtLine first tries the GVC through GetTranCodeFromGVCode, which does a table
 * lookup and then applies fixed overrides. If that yields Other, it falls back to ToTranCode on
 * the TranTypeIdCode. To write a line, SetTranCodeInStmtLine sets the direction mark, GVC and
 * identifier; its GVC numbers are the same ones TranCodeToGVC returns. The only shared state is
 * two static readonly arrays, so the methods need no particular call order.
 */
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// Holds only static members and no instance state; every method is a pure mapping, except
    /// SetTranCodeInStmtLine, which changes the statement line passed to it.
    /// </summary>
    public class AcctStmtEntryHelper
    {
        /// <summary>
        /// GetTransactionText indexes this array by the enum's integer value, so the ten entries
        /// must stay in the enum's numeric order. A new enum member needs its text at the matching
        /// position; a value past the end falls back to the Other text. The array is filled once,
        /// at type initialization, so each entry is whatever Txt.Get returned at that moment.
        /// </summary>
        public static readonly string[] TransactionTexts = new string[]
        {
            Txt.Get("AcctStmtEntryTranCode_Other"),
            Txt.Get("AcctStmtEntryTranCode_Remittance"),
            Txt.Get("AcctStmtEntryTranCode_Debit"),
            Txt.Get("AcctStmtEntryTranCode_WithdrawDeposit"),
            Txt.Get("AcctStmtEntryTranCode_Check"),
            Txt.Get("AcctStmtEntryTranCode_StandingOrder"),
            Txt.Get("AcctStmtEntryTranCode_Reversal"),
            Txt.Get("AcctStmtEntryTranCode_Charges"),
            Txt.Get("AcctStmtEntryTranCode_CashManagement"),
            Txt.Get("AcctStmtEntryTranCode_CardPayment")
        };

        /// <summary>
        /// Matches exact, case-sensitive three-letter codes, and several codes can map to one
        /// value: "COL" and "DDT" both give Debit, and "CHK", "ECK" and "TCK" all give Check. Null,
        /// lower case or any unlisted code falls to the default and gives Other. No input ever
        /// produces CardPayment.
        /// </summary>
        public static AcctStmtEntryTranCode ToTranCode(string sTranCode)
        {
            switch (sTranCode)
            {
                case "TRF":
                    return AcctStmtEntryTranCode.Remittance;

                case "COL":
                case "DDT": 
                    return AcctStmtEntryTranCode.Debit;

                case "CLR": 
                    return AcctStmtEntryTranCode.WithdrawDeposit;

                case "CHK":
                case "ECK":
                case "TCK": 
                    return AcctStmtEntryTranCode.Check;

                case "STO": 
                    return AcctStmtEntryTranCode.StandingOrder;

                case "RTI": 
                    return AcctStmtEntryTranCode.Reversal;

                case "CHG": 
                    return AcctStmtEntryTranCode.Charges;

                case "CMI":
                    return AcctStmtEntryTranCode.CashManagement;

                default:
                    return AcctStmtEntryTranCode.Other;
            }
        }

        /// <summary>
        /// Picks one code per value where ToTranCode accepts several, so Debit gives "DDT" and
        /// Check gives "CHK". CardPayment and Other both fall to "MSC", which ToTranCode maps to
        /// Other, so CardPayment does not survive a round trip through these two methods.
        /// </summary>
        public static string FromTranCode(AcctStmtEntryTranCode nTranCode)
        {
            switch (nTranCode)
            {
                case AcctStmtEntryTranCode.Remittance:       
                    return "TRF";

                case AcctStmtEntryTranCode.Debit:       
                    return "DDT";

                case AcctStmtEntryTranCode.WithdrawDeposit: 
                    return "CLR";

                case AcctStmtEntryTranCode.Check: 
                    return "CHK";

                case AcctStmtEntryTranCode.StandingOrder: 
                    return "STO";

                case AcctStmtEntryTranCode.Reversal: 
                    return "RTI";

                case AcctStmtEntryTranCode.Charges:
                    return "CHG";

                case AcctStmtEntryTranCode.CashManagement:
                    return "CMI";

                default:
                    return "MSC";
            }
        }

        /// <summary>
        /// Most values have separate numbers for the debit and credit direction, chosen by fDebit;
        /// Reversal, Charges and CashManagement return one number for both directions. Each number
        /// must stay equal to the ZkaTranCode that SetTranCodeInStmtLine writes for the same value
        /// and direction. For example, Remittance gives "116" when debiting and "166" otherwise.
        /// </summary>
        public static string TranCodeToGVC(AcctStmtEntryTranCode nTranCode, bool fDebit)
        {
            switch (nTranCode)
            {
                case AcctStmtEntryTranCode.Remittance:       
                    return (fDebit) ? "116" : "166";

                case AcctStmtEntryTranCode.Debit:       
                    return (fDebit) ? "105" : "171";

                case AcctStmtEntryTranCode.WithdrawDeposit: 
                    return (fDebit) ? "083" : "082";

                case AcctStmtEntryTranCode.Check: 
                    return (fDebit) ? "101" : "170";

                case AcctStmtEntryTranCode.StandingOrder: 
                    return (fDebit) ? "117" : "152";

                case AcctStmtEntryTranCode.Reversal: 
                    return "899";

                case AcctStmtEntryTranCode.Charges:
                    return "808";

                case AcctStmtEntryTranCode.CashManagement:
                    return "820";

                case AcctStmtEntryTranCode.CardPayment:
                    return (fDebit) ? "106" : "182";

                default:
                    return "835";
            }
        }

        /// <summary>
        /// fExpense selects the debit branch and its false case the credit branch, each writing
        /// ZkaTranCode and TranTypeIdCode. TextKeyExt is left untouched, which affects how card
        /// payments read back through GetTranCodeFromGVCode.
        /// </summary>
        public static void SetTranCodeInStmtLine(SwiftStatementLine aStmtLine, AcctStmtEntryTranCode nTranCode, bool fExpense)
        {
            if (fExpense)
            {
                // The mark is set before the switch so that the Reversal case can overwrite it.
                aStmtLine.DebitCreditMark = "D";
                switch (nTranCode)
                {
                    case AcctStmtEntryTranCode.Remittance:       
                        aStmtLine.ZkaTranCode = "116"; aStmtLine.TranTypeIdCode = "NTRF"; break;

                    case AcctStmtEntryTranCode.Debit:       
                        aStmtLine.ZkaTranCode = "105"; aStmtLine.TranTypeIdCode = "NDDT"; break;

                    case AcctStmtEntryTranCode.WithdrawDeposit: 
                        aStmtLine.ZkaTranCode = "083"; aStmtLine.TranTypeIdCode = "NMSC"; break;

                    case AcctStmtEntryTranCode.Check: 
                        aStmtLine.ZkaTranCode = "101"; aStmtLine.TranTypeIdCode = "NCHK"; break;

                    case AcctStmtEntryTranCode.StandingOrder: 
                        aStmtLine.ZkaTranCode = "117"; aStmtLine.TranTypeIdCode = "NSTO"; break;

                    case AcctStmtEntryTranCode.Reversal: 
                        // A reversal on the expense side ends with the mark "RC" instead of "D".
                        aStmtLine.ZkaTranCode = "899"; aStmtLine.TranTypeIdCode = "NRTI"; aStmtLine.DebitCreditMark = "RC"; break;

                    case AcctStmtEntryTranCode.Charges: 
                        aStmtLine.ZkaTranCode = "808"; aStmtLine.TranTypeIdCode = "NCHG"; break;

                    case AcctStmtEntryTranCode.CashManagement:
                        // CashManagement shares "NTRF" with Remittance, so the identifier alone
                        // would read back as Remittance. The round trip works because
                        // GetTranCodeFromStmtLine tries ZKA code 820 first, and
                        // GetTranCodeFromGVCode maps 820 to CashManagement.
                        aStmtLine.ZkaTranCode = "820"; aStmtLine.TranTypeIdCode = "NTRF"; break;

                    case AcctStmtEntryTranCode.CardPayment:
                        // This line is written without a TextKeyExt. When read back, 106 becomes
                        // CardPayment only if TextKeyExt parses to 11 or 30; otherwise the static
                        // table entry for 106 decides the result.
                        aStmtLine.ZkaTranCode = "106"; aStmtLine.TranTypeIdCode = "NMSC"; break;

                    default:
                        aStmtLine.ZkaTranCode = "835"; aStmtLine.TranTypeIdCode = "NMSC"; break;
                }
            }
            else  // income
            {
                // This is the income branch of SetTranCodeInStmtLine; its numbers are the
                // credit-side counterparts of the expense branch, and both branches write the same
                // TranTypeIdCode for each value.
                aStmtLine.DebitCreditMark = "C";

                switch (nTranCode)
                {
                    case AcctStmtEntryTranCode.Remittance:       
                        aStmtLine.ZkaTranCode = "166"; aStmtLine.TranTypeIdCode = "NTRF"; break;

                    case AcctStmtEntryTranCode.Debit:       
                        aStmtLine.ZkaTranCode = "171"; aStmtLine.TranTypeIdCode = "NDDT"; break;

                    case AcctStmtEntryTranCode.WithdrawDeposit: 
                        aStmtLine.ZkaTranCode = "082"; aStmtLine.TranTypeIdCode = "NMSC"; break;

                    case AcctStmtEntryTranCode.Check: 
                        aStmtLine.ZkaTranCode = "170"; aStmtLine.TranTypeIdCode = "NCHK"; break;

                    case AcctStmtEntryTranCode.StandingOrder: 
                        aStmtLine.ZkaTranCode = "152"; aStmtLine.TranTypeIdCode = "NSTO"; break;

                    case AcctStmtEntryTranCode.Reversal: 
                        // A reversal on the income side gets the mark "RD" in place of "C".
                        aStmtLine.ZkaTranCode = "899"; aStmtLine.TranTypeIdCode = "NRTI"; aStmtLine.DebitCreditMark = "RD"; break;

                    case AcctStmtEntryTranCode.Charges:
                        aStmtLine.ZkaTranCode = "808"; aStmtLine.TranTypeIdCode = "NCHG"; break;

                    case AcctStmtEntryTranCode.CashManagement:
                        aStmtLine.ZkaTranCode = "820"; aStmtLine.TranTypeIdCode = "NTRF"; break;

                    case AcctStmtEntryTranCode.CardPayment:
                        aStmtLine.ZkaTranCode = "182"; aStmtLine.TranTypeIdCode = "NMSC"; break;

                    default:        
                        aStmtLine.ZkaTranCode = "835"; aStmtLine.TranTypeIdCode = "NMSC"; break;
                }
            }
        }

        /// <summary>
        /// Passes the three relevant fields of the line to the string overload.
        /// </summary>
        public static AcctStmtEntryTranCode GetTranCodeFromStmtLine(SwiftStatementLine aStmtLine)
        {
            return GetTranCodeFromStmtLine(aStmtLine.ZkaTranCode, aStmtLine.TextKeyExt, aStmtLine.TranTypeIdCode);
        }

        /// <summary>
        /// The GVC takes precedence, and TranTypeIdCode is consulted only when the GVC path gives
        /// Other. For example, ZkaTranCode "820" with TranTypeIdCode "NTRF" gives CashManagement,
        /// not Remittance.
        /// </summary>
        public static AcctStmtEntryTranCode GetTranCodeFromStmtLine(string sZkaTranCode, string sTextKeyExt, string sTranTypeIdCode)
        {
            var nTranCode = AcctStmtEntryTranCode.Other;

            // try GVC on ZkaTranCode first
            int nGVC = Model.ParseInt(sZkaTranCode);
            int nGVCExt = Model.ParseInt(sTextKeyExt);

            // A GVC that parses to 0 skips the table lookup entirely and goes straight to the
            // TranTypeIdCode fallback.
            if (nGVC != 0)
            {
                nTranCode = GetTranCodeFromGVCode(nGVC, nGVCExt);
            }

            // if no tran code found, try to get from TranTypeIdCode instead
            if (nTranCode == AcctStmtEntryTranCode.Other)
            {
                // Accepts only four-character identifiers beginning with 'N' or 'F' and strips
                // that first letter. "NCHK" becomes "CHK" and then Check, and "FTRF" becomes
                // Remittance. "NMSC", three-character or five-character values, or other prefixes
                // leave the result as Other.
                if (sTranTypeIdCode != null && sTranTypeIdCode.Length == 4)
                {
                    char cTranCodeFirst = sTranTypeIdCode[0];
                    if (cTranCodeFirst == 'N' || cTranCodeFirst == 'F')
                    {
                        string sTranCode = sTranTypeIdCode.Substring(1);
                        nTranCode = AcctStmtEntryHelper.ToTranCode(sTranCode);
                    }
                }
            }

            return nTranCode;
        }

        // ZKA business transaction codes (GVC) mapped to entry transaction codes

        static readonly byte[] g_vbZkaTranCodeToStmtEntryTranCode = new byte[]
        {
            0xFF, // 0
            0x04, // 1
            0x04, // 2
            0x04, // 3
            0x02, // 4
            0x02, // 5
            0x08, // 6
            0xFF, // 7
            0x05, // 8 
            0x06, // 9
            0x06, // 10
            0x04, // 11
            0x04, // 12
            0x01, // 13 
            0x04, // 14
            0x01, // 15
            0xFF, // 16 
            0x01, // 17 
            0x01, // 18 
            0x01, // 19 
            0x01, // 20
            0xFF, // 21
            0xFF, // 22
            0xFF, // 23
            0xFF, // 24
            0xFF, // 25
            0xFF, // 26
            0xFF, // 27
            0xFF, // 28 
            0xFF, // 29 
            0xFF, // 30 
            0xFF, // 31 
            0xFF, // 32 
            0xFF, // 33 
            0xFF, // 34 
            0xFF, // 35
            0xFF, // 36
            0xFF, // 37
            0xFF, // 38
            0xFF, // 39
            0xFF, // 40
            0xFF, // 41
            0xFF, // 42
            0xFF, // 43
            0xFF, // 44
            0xFF, // 45
            0xFF, // 46
            0xFF, // 47
            0xFF, // 48
            0xFF, // 49
            0xFF, // 50
            0xFF, // 51
            0xFF, // 52
            0xFF, // 53
            0xFF, // 54
            0xFF, // 55
            0x01, // 56
            0x05, // 57
            0x01, // 58
            0x01, // 59 
            0xFF, // 60
            0x01, // 61 
            0xFF, // 62 
            0x01, // 63 
            0x06, // 64 
            0xFF, // 65 
            0xFF, // 66 
            0xFF, // 67
            0x01, // 68
            0xFF, // 69
            0x01, // 70 
            0x04, // 71 
            0x01, // 72
            0x01, // 73 
            0x01, // 74
            0x04, // 75
            0x02, // 76 
            0x04, // 77 
            0x04, // 78 
            0x04, // 79 
            0x04, // 80 
            0x01, // 81 
            0x01, // 82 
            0x01, // 83 
            0x01, // 84 
            0x01, // 85 
            0x01, // 86
            0x03, // 87
            0x03, // 88 
            0x01, // 89 
            0xFF, // 90
            0xFF, // 91
            0x01, // 92 
            0x01, // 93 
            0x01, // 94 
            0x01, // 95 
            0x01, // 96 
            0x01, // 97 
            0x04, // 98 
            0x04, // 99 
            0xFF, // 100 
            0x04, // 101 
            0x04, // 102 
            0xFF, // 103
            0xFF, // 104
            0xFF, // 105
            0x04, // 106
            0x04, // 107
            0x04, // 108
            0x02, // 109
            0x02, // 110
            0x09, // 111
            0x09, // 112
            0x06, // 113
            0x06, // 114
            0x06, // 115
            0xFF, // 116
            0xFF, // 117
            0xFF, // 118
            0xFF, // 119
            0xFF, // 120
            0x01, // 121
            0x05, // 122
            0x01, // 123 
            0x01, // 124
            0xFF, // 125 
            0xFF, // 126
            0x04, // 127 
            0xFF, // 128
            0xFF, // 129
            0xFF, // 130
            0xFF, // 131
            0xFF, // 132
            0xFF, // 133
            0xFF, // 134
            0xFF, // 135
            0xFF, // 136
            0xFF, // 137
            0xFF, // 138
            0xFF, // 139
            0xFF, // 140
            0xFF, // 141
            0xFF, // 142
            0xFF, // 143
            0xFF, // 144
            0xFF, // 145
            0xFF, // 146
            0xFF, // 147
            0xFF, // 148
            0xFF, // 149
            0xFF, // 150
            0xFF, // 151
            0x05, // 152
            0x01, // 153
            0x01, // 154
            0x01, // 155
            0x01, // 156
            0xFF, // 157
            0xFF, // 158
            0x06, // 159
            0x06, // 160
            0xFF, // 161
            0xFF, // 162
            0xFF, // 163
            0xFF, // 164
            0xFF, // 165
            0x01, // 166
            0x01, // 167
            0x01, // 168
            0x01, // 169
            0x04, // 170
            0x02, // 171
            0xFF, // 172
            0xFF, // 173
            0x02, // 174
            0xFF, // 175
            0xFF, // 176
            0x01, // 177
            0xFF, // 178
            0xFF, // 179
            0xFF, // 180
            0x02, // 181
            0x09, // 182
            0x06, // 183
            0x02, // 184
            0x04, // 185
            0xFF, // 186
            0xFF, // 187
            0x01, // 188
            0x01, // 189
            0x09, // 190
            0x01, // 191
            0x02, // 192
            0x06, // 193
            0x01, // 194
            0x02, // 195
            0x02, // 196
            0x02, // 197
            0x09, // 198
            0x06, // 199
        };

        /// <summary>
        /// Combines a static table covering GVC 0 to 199 with fixed overrides for specific codes,
        /// and returns Other when neither applies. nGVCExtension matters only for 106, 182 and 190.
        /// </summary>
        public static AcctStmtEntryTranCode GetTranCodeFromGVCode(int nGVC, int nGVCExtension)
        {
            var nTranCode = AcctStmtEntryTranCode.Other;

            // first we try the array lookup
            if (nGVC >= 0 && nGVC < g_vbZkaTranCodeToStmtEntryTranCode.Length)
            {
                // The table has 200 entries, so codes from 200 up, and any negative code, skip it.
                // The byte is cast straight to the enum, so each entry must be a valid enum
                // number, and 0xFF marks a code with no mapping, which leaves the result as Other.
                byte b = g_vbZkaTranCodeToStmtEntryTranCode[nGVC];
                if (b != 0xFF)
                {
                    nTranCode = (AcctStmtEntryTranCode)b;
                }
            }

            // check if it's a card transaction (merchant, reversal, cash)
            if (nGVC == 106 || nGVC == 182 || nGVC == 190)
            {
                // use Ext to identify card transaction types
                switch (nGVCExtension)
                {
                    // For the three card codes, extension 11 or 30 replaces the table result with
                    // CardPayment.
                    case 11:
                    case 30:
                        nTranCode = AcctStmtEntryTranCode.CardPayment;
                        break;
                        
                    // Extension 3 or 23 gives WithdrawDeposit. Any other extension keeps whatever
                    // the table held for that code, including Other when its entry is 0xFF.
                    case 3:
                    case 23:
                        nTranCode = AcctStmtEntryTranCode.WithdrawDeposit;
                        break;
                }
            }

            // override any static table values based on some special ranges
 
            else if (nGVC == 820)
            {
                // This else-if chain runs only when the code is not 106, 182 or 190. 820 lies
                // beyond the table, so this branch is its only mapping.
                nTranCode = AcctStmtEntryTranCode.CashManagement;
            }
            else if (nGVC > 800 && nGVC <= 813)
            {
                // The bounds cover 801 through 813 inclusive, so 808 (the code
                // SetTranCodeInStmtLine writes for Charges) gives Charges, while 800 and 814 stay
                // Other.
                nTranCode = AcctStmtEntryTranCode.Charges;
            }
            else if (nGVC == 899)
            {
                // 899 is likewise outside the table and is the code both TranCodeToGVC and
                // SetTranCodeInStmtLine use for Reversal, so it reads back as Reversal.
                nTranCode = AcctStmtEntryTranCode.Reversal;
            }

            return nTranCode;
        }

        /// <summary>
        /// Matches four-letter purpose codes exactly and case-sensitively. Null or any unlisted
        /// code leaves the switch without a match and returns Other.
        /// </summary>
        public static AcctStmtEntryTranCode GetTranCodeFromPurposeCode(string sPurpCd)
        {
            switch (sPurpCd)
            {
                // check transactions
                case "BCDM": // banker's or bank?s cheque drawn on our own bank (domestic)
                case "OCDM": // other banker's or bank?s cheque drawn on another bank (domestic)
                case "BCFG": // banker's or bank?s cheque drawn on our own bank (foreign)
                case "OCFG": // other banker's or bank?s cheque drawn on another bank (foreign)
                case "TRVC": // travellers? or eurocheque
                    return AcctStmtEntryTranCode.Check;

                // cash withdrawal transactions
                case "CDCD": // cash withdrawal at a teller (Cash Ind. Cd)
                case "CDCS": // customer G/L withdrawal via system interface (Cash Ind. Cd)
                    return AcctStmtEntryTranCode.WithdrawDeposit;

                // card transactions
                case "CDDP": // deposits made at an automated teller machine (debit card and credit card) (Cash Ind. Cd)
                case "CGDD": // cash deposit to credit card account (Cash Ind. Cd)
                case "IDCP": // intra-company sponsored market based cash-pooling payments (sweeping/topping)
                case "CDCB": // bank cash advance at ATM (Cash Ind. Cd)
                case "CDQC": // cheque encashment at a bank (Cash Ind. Cd)
                case "DCRD": // merchant debit card transaction
                    return AcctStmtEntryTranCode.CardPayment;

                // standing orders
                case "RINP": // processing of a preauthorised debit (renewal instruction)
                    return AcctStmtEntryTranCode.StandingOrder;

                // bank-to-bank reversals
                case "ECPR": // reversal of EC (Payment Reversal Adv. Bank)
                    return AcctStmtEntryTranCode.Reversal;
            }

            return AcctStmtEntryTranCode.Other;
        }

        /// <summary>
        /// Matches PayPal transaction type strings exactly, except for the "Currency Conversion"
        /// prefix in the default branch. The German "Gebühren" and the English "Fee" both give
        /// Charges, and "Transfer" on its own gives Remittance, unlike its "(credit)" and "(debit)"
        /// forms.
        /// </summary>
        public static AcctStmtEntryTranCode GetTranCodeFromPayPalTxnType(string sTxnType, bool fDebit)
        {
            var nTranCode = AcctStmtEntryTranCode.Other;

            switch (sTxnType)
            {
                case "Transfer":                        // eine Übertragung [Bank Account Funding]
                    nTranCode = AcctStmtEntryTranCode.Remittance; break;

                case "Transfer (credit)":               // Übertragung (Zahlung)
                case "Transfer (debit)":                // Übertragung (Abbuchung)
                    nTranCode = AcctStmtEntryTranCode.CashManagement; break;

                case "Payment":                         // eine Zahlung [Payment] 
                    nTranCode = AcctStmtEntryTranCode.Remittance; break;

                case "Recurring Payment":               // eine wiederkehrende Zahlung 
                    nTranCode = AcctStmtEntryTranCode.StandingOrder; break;

                case "Reversal":                        // eine Rücknahme einer Zahlung 
                case "Refund":                          // eine Erstattung      [Payment Refund]
                    nTranCode = AcctStmtEntryTranCode.Reversal; break;

                case "Gebühren":                        // Gebühren 
                case "Fee":                             // Gebühr 
                    nTranCode = AcctStmtEntryTranCode.Charges; break;

                // Null needs its own case because the default branch calls StartsWith on the
                // string, which would throw on null. Here the result stays Other.
                case null:                              // transaction without type - this happens with "fee for incoming payment 3.8%"
                    break;

                default:
                    // A prefix match covers every amount and currency variant of the conversion
                    // text. Any other unmatched type stays Other.
                    if (sTxnType.StartsWith("Currency Conversion"))
                    {
                        // Currency Conversion (Debit 87.33 EUR)
                        // Currency Conversion (Credit 93.12 USD)
                        nTranCode = AcctStmtEntryTranCode.CashManagement;
                    }
                    break;
            }

            return nTranCode;
        }

        /// <summary>
        /// Checks both bounds so that a negative or too-large enum value cannot index past the
        /// array; for example, (AcctStmtEntryTranCode)42 returns the Other text.
        /// </summary>
        public static string GetTransactionText(AcctStmtEntryTranCode nTranCode)
        {
            if (nTranCode >= 0 && (int)nTranCode < TransactionTexts.Length)
            {
                return TransactionTexts[(int)nTranCode];
            }

            // This fallback depends on Other's integer value being a valid index into
            // TransactionTexts.
            return TransactionTexts[(int)AcctStmtEntryTranCode.Other];
        }
    }
}
