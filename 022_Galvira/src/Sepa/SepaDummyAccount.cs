using System;
using System.Collections.Generic;

using Galvira.Supa;

namespace Galvira.Sepa
{
    //========================================================================
    #region Class SepaDummyAccount

    /// <summary>
    /// The SEPADummy can be used to test Galvira SEPA <see cref="ISepaDs"/> 
    /// classes without a real bank account.<para/>
    /// SEPADummy uses SUPADummy test data for this. 
    /// </summary>
    public class SepaDummyAccount
    {
        private SepaAccount     m_aAccount;
        private SupaDummyData   m_aDummyData;

        public const    string  GALVIRA_BANKCODE  = "99000354";
        public const    string  GALVIRA_BIC       = "SUBSDEM0000";
        public const    string  GALVIRA_VATID     = "DE999999999";
        public const    string  GALVIRA_ACCTHOLDER= "Anna Muster";
        public const    string  GALVIRA_CARDHOLDER= "Anna Muster";


        //---
        // Magic data returned for MAGIC_ACCT_NO and MAGIC_CARD_NO:

        public const    string  MAGIC_ACCT_NO       = "9999999999";
        public const    string  ALTERNATE_ACCT_NO   = "9999999998";
        public const    string  BUSINESS_ACCT_NO    = "9999999997";

        public const    string  MAGIC_CARD_NO       = "2720999999999996";  // Valid MasterCard PAN



        public const    string  DEFAULT_ACCT_CURRENCY = "EUR";  // Currency Code

        /// <summary>
        /// Produces a SEPA Bank-Account with all dummy data.
        /// </summary>
        /// <param name="sGermanAcctNo">German Account Nr., 2-10 digits; 
        /// <paramref name="sGermanAcctNo"/> is the SEPA BBAN, 
        /// created from <paramref name="sBankCode"/> and the PadLeft(10, '0') 
        /// version of <paramref name="sGermanAcctNo"/>.</param>
        /// <param name="sBankCode">German Bankcode (8 digits)</param>
        /// <param name="sBIC">A valid German BIC.</param>
        /// <param name="sCurrencyCode">ISO 4217 Currency Code</param>
        /// <param name="sAcctHolderName">Account Holder Name.</param>
        /// <returns>An object that denotes a Bank-Account with all the requested 
        /// attributes (IBAN, BIC, Bank Code).</returns>
        public static SepaAccount ProduceBankAccount(
            string sGermanAcctNo = MAGIC_ACCT_NO,
            string sBankCode = GALVIRA_BANKCODE, 
            string sBIC = GALVIRA_BIC, 
            string sCurrencyCode = DEFAULT_ACCT_CURRENCY, 
            string sAcctHolderName = GALVIRA_ACCTHOLDER)
        {
            if (string.IsNullOrEmpty(sGermanAcctNo))
                throw new ArgumentNullException(nameof(sGermanAcctNo));
            // Between 2 and 10 digits are allowed because the number is left-padded with zeros to
            // the 10-digit German account part of the BBAN.
            if (sGermanAcctNo.Length < 2 
                || sGermanAcctNo.Length > 10 
                || !SepaUtil.IsNumeric(sGermanAcctNo))
                throw new ArgumentException();

            if (string.IsNullOrEmpty(sBankCode))
                throw new ArgumentNullException(nameof(sBankCode));
            if (sBankCode.Length != 8 || !SepaUtil.IsNumeric(sBankCode))
                throw new ArgumentException();

            if (string.IsNullOrEmpty(sBIC))
                throw new ArgumentNullException(nameof(sBIC));
            // Only German BICs are accepted, because the IBAN is always built with country code
            // "DE".
            if (!SepaBIC.IsValid(sBIC) || SepaBIC.GetCountryCode(sBIC) != "DE")
                throw new ArgumentException();

            if (string.IsNullOrEmpty(sCurrencyCode))
                throw new ArgumentNullException(nameof(sCurrencyCode));
            if (!SepaUtil.IsValidCurrencyCode(sCurrencyCode))
                throw new ArgumentException();

            SepaAccount result = new SepaAccount()
            {
                AccountType = SepaAccountType.Current,
                Currency = sCurrencyCode,
                IBAN = new SepaIBAN("DE", sBankCode, sGermanAcctNo.PadLeft(10, '0')),
                Servicer = {  BIC = new SepaBIC(sBIC), 
                              ClearingSystemCode = "DEBLZ", 
                              ClearingSystemMemberIdentification = sBankCode, 
                              VatID = GALVIRA_VATID },
                OtherSchemeNameCode = "BBAN", 
                OtherId = sBankCode + sGermanAcctNo.PadLeft(10, '0'),
                Owner = { Name = sAcctHolderName }
            };

            return result;
        }



        /// <summary>
        /// Produces a SEPA Card-Account with all dummy data.
        /// </summary>
        /// <param name="sPAN">A 16-digit PAN</param>
        /// <param name="sCurrencyCode">ISO 4217 Currency Code</param>
        /// <param name="sCardHolderName">Card Holder Name.</param>
        /// <returns>An object that denotes a Card-Account.</returns>
        public static SepaAccount ProduceCardAccount(
            string sPAN = SepaDummyAccount.MAGIC_CARD_NO,  // Valid MasterCard PAN
            string sCurrencyCode = DEFAULT_ACCT_CURRENCY, 
            string sCardHolderName = GALVIRA_CARDHOLDER)
        {
            // The PAN is only checked for being present, not for length or check digit.
            if (string.IsNullOrEmpty(sPAN))
                throw new ArgumentNullException(nameof(sPAN));

            if (string.IsNullOrEmpty(sCurrencyCode))
                throw new ArgumentNullException(nameof(sCurrencyCode));
            if (!SepaUtil.IsValidCurrencyCode(sCurrencyCode))
                throw new ArgumentException();

            SepaAccount result = new SepaAccount()
            {
                AccountType = SepaAccountType.SUPA_CreditCard,
                Currency = sCurrencyCode,
                OtherSchemeNameCode = "CPAN", 
                OtherId = sPAN,
                Owner = { Name = sCardHolderName }
            };

            return result;
        }


        /// <summary>
        /// The credit limit defaults to 2000 and is put into every balance produced by this
        /// instance.
        /// </summary>
        public  decimal CreditLimit
            { get; set; } = 2000.0M;
        public string AdditionalStmtInformation
            { get; set; } = @"Dummy Statement created by Galvira SEPA Dummy. Contact Galvira GmbH for more information about our products." ;


        public SepaDummyAccount(SepaAccount aAccount)
        {
            if (aAccount == null)
                throw new ArgumentNullException(nameof(aAccount));
            // The currency is checked first because it goes to both the sample data and every
            // balance.
            if (!SepaUtil.IsValidCurrencyCode(aAccount.Currency))
                throw new ArgumentException($"{nameof(SepaDummyAccount)}: Account must have a valid Currency!");


            // Load accompanying Dummy Data:
            string  sSupaDummyData;
            // The account type picks the embedded sample data file, and only current and card
            // accounts have one.
            switch (aAccount.AccountType)
            {
                case SepaAccountType.Current:
                    // Current accounts pick a data set by their German account number; see
                    // _GetDummyDataSetName.
                    sSupaDummyData = $"SupaDummyData{_GetDummyDataSetName(aAccount)}.json";
                    break;
                case SepaAccountType.CardAccount:
                case SepaAccountType.SUPA_CreditCard:
                    // All card accounts share one data set, whatever their PAN.
                    sSupaDummyData = "SupaDummyData2720999999999996.json";
                    break;
                    
                default:
                    throw new NotSupportedException($"{nameof(SepaDummyAccount)}: Account Type not supported!");
            }

            // Success:
            m_aAccount  = aAccount;
            // The sample data is loaded in the account currency, so the amounts carry that
            // currency.
            m_aDummyData= SupaDummyData.FromManifestResourceStream(
                sSupaDummyData, 
                aAccount.Currency);
        }



        /// <summary>
        /// The <see cref="SepaAccount"/> type of this Account.
        /// </summary>
        public SepaAccount Account
        {
            get { return m_aAccount; }
        }


        /// <summary>
        /// Produces a <see cref="SepaDocument"/> with a 
        /// <see cref="SepaMessageType.BankToCustomerAccountReport"/>.
        /// </summary>
        /// <returns>A Bank-To-Customer Account Report.</returns>
        public SepaDocument ProduceBankToCustomerAccountReport()
        {
            // The default report covers today and the next three days, so it usually contains
            // Pending entries.
            DateTime    tToday      = DateTime.Today; 

            return ProduceBankToCustomerAccountReport(
                tToday,
                tToday.AddDays(3),
                null);
        }


        /// <summary>
        /// Produces a <see cref="SepaDocument"/> with a 
        /// <see cref="SepaMessageType.BankToCustomerAccountReport"/>.
        /// </summary>
        /// <param name="tFromDate">The date from which on Entries shall be 
        /// included in the Statement.</param>
        /// <param name="tToDate">The date to which Entries shall be 
        /// included in the Statement.</param>
        /// <param name="aMessageInfo">Defines the specific variant of the 
        /// Statement (e.g. all ZKA variants). If null, the "ZKA-camt.052.001.08" 
        /// variant is used.</param>
        /// <returns>A Bank-To-Customer Account Report.</returns>
        public SepaDocument ProduceBankToCustomerAccountReport(
            DateTime tFromDate, 
            DateTime tToDate,
            SepaMessageInfo aMessageInfo = null)
        {
            if (aMessageInfo == null)
                aMessageInfo = SepaMessageInfo.Create(SepaWellKnownMessageInfos.ZKA_Camt_052_001_08);

            if (aMessageInfo.MessageType != SepaMessageType.BankToCustomerAccountReport)
                throw new ArgumentException("SepaDummyAcct: MessageType must be BankToCustomerAccountReport!", nameof(aMessageInfo));



            SepaStatement                   aStatement  = ProduceBankToCustomerAccountReportStatement(tFromDate, tToDate);
            SepaBankToCustomerAccountReport aAcctRpt    = new SepaBankToCustomerAccountReport("BkToCstmrAcctRpt");
            aAcctRpt.Statements.Add(aStatement);

            // The document takes its creation time from its single statement.
            aAcctRpt.CreationDateTime = aStatement.CreationDateTime;


            return new SepaDocument(aMessageInfo, aAcctRpt);
        }



        /// <summary>
        /// Produces a <see cref="SepaStatement"/> for a 
        /// <see cref="SepaBankToCustomerAccountReport"/>.
        /// </summary>
        /// <returns>One <see cref="SepaStatement"/> for a 
        /// <see cref="SepaBankToCustomerAccountReport"/></returns>
        public SepaStatement ProduceBankToCustomerAccountReportStatement(
            DateTime tFromDate, 
            DateTime tToDate)
        {
            SepaStatement   aResult = new SepaStatement("Rpt");

            aResult.Account = m_aAccount;
            ProduceEntries(aResult.Entries, tFromDate, tToDate);

            return  aResult;
        }



        /// <summary>
        /// Produces a <see cref="SepaDocument"/> with a 
        /// <see cref="SepaMessageType.BankToCustomerStatement"/>.
        /// </summary>
        /// <param name="tFromDate">The date from which on Entries shall be 
        /// included in the Statement.</param>
        /// <param name="tToDate">The date to which Entries shall be 
        /// included in the Statement.</param>
        /// <param name="nElctrncSeqNb">Defines the Electronic Sequence Number of 
        /// the <see cref="SepaStatement"/>.</param>
        /// <param name="aMessageInfo">Defines the specific variant of the 
        /// Statement (e.g. all ZKA variants). If null, the "ZKA-camt.053.001.08" 
        /// variant is used.</param> 
        /// <returns>A Bank-To-Customer Statement.</returns>
        public SepaDocument ProduceBankToCustomerStatement(
            DateTime tFromDate, 
            DateTime tToDate, 
            int nElctrncSeqNb, 
            SepaMessageInfo aMessageInfo = null)
        {
            if (aMessageInfo == null)
                aMessageInfo = SepaMessageInfo.Create(SepaWellKnownMessageInfos.ZKA_Camt_053_001_08);

            if (aMessageInfo.MessageType != SepaMessageType.BankToCustomerStatement)
                throw new ArgumentException("SepaDummyAcct: MessageType must be BankToCustomerStatement!", nameof(aMessageInfo));



            SepaStatement                   aStatement  = ProduceBankToCustomerStatementStatement(tFromDate, tToDate, nElctrncSeqNb);
            SepaBankToCustomerStatement     aStmt       = new SepaBankToCustomerStatement("BkToCstmrStmt");
            aStmt.Statements.Add(aStatement);

            aStmt.CreationDateTime  = aStatement.CreationDateTime;


            return new SepaDocument(aMessageInfo, aStmt);
        }



        /// <summary>
        /// Produces a <see cref="SepaStatement"/> for a Bank-To-Customer Statement.
        /// </summary>
        /// <param name="tFromDate">The date from which on Entries shall be 
        /// included in the Statement.</param>
        /// <param name="tToDate">The date to which Entries shall be 
        /// included in the Statement.</param>
        /// <returns>One Statement of a Bank-To-Customer Statement</returns>
        public SepaStatement ProduceBankToCustomerStatementStatement(
            DateTime tFromDate, 
            DateTime tToDate,
            int      nElctrncSeqNb)
        {
            DateTime    tToday = DateTime.Today;
            // A statement may only cover days before today, so all its entries are Booked and its
            // closing balance is final.
            if (tFromDate == DateTime.MinValue || tFromDate >= tToday)
                throw new ArgumentException(nameof(tFromDate));
            if (tToDate == DateTime.MinValue || tToDate >= tToday)
                throw new ArgumentException(nameof(tToDate));
            if (tFromDate > tToDate)
                throw new ArgumentException(nameof(tToDate));
            if (nElctrncSeqNb <= 0)
                throw new ArgumentOutOfRangeException(nameof(nElctrncSeqNb));



            SepaStatement   aResult = new SepaStatement("Stmt");

            aResult.Account = m_aAccount;
            // The creation time is the last second of tToDate, e.g. 23:59:59 on the 31st for a
            // statement up to the 31st.
            aResult.CreationDateTime = new DateTime(tToDate.Year, tToDate.Month, tToDate.Day, 23, 59, 59);
            aResult.ElectronicSequenceNumber = nElctrncSeqNb;


            // Add Closing Balance for tFromDate(-1) and tToDate:
            aResult.Balances.Add(ProduceBalance(tFromDate.AddDays(-1), SepaBalanceType.PreviouslyClosedBooked));
            aResult.Balances.Add(ProduceBalance(tToDate, SepaBalanceType.ClosingBooked));

            ProduceEntries(aResult.Entries, tFromDate, tToDate);
            aResult.AdditionalInformation = AdditionalStmtInformation;

            return  aResult;
        }



        /// <summary>
        /// Not yet implemented!<para/>
        /// Produces one or more Bank-To-Customer-DebitCreditNotification 
        /// <see cref="SepaDocument"/>s.
        /// </summary>
        /// <returns>Always null.</returns>
        /// <remarks>Not yet implemented!</remarks>
        public SepaDocument[] ProduceBankToCustomerDebitCreditNotification(
            DateTime tFromDate, 
            DateTime tToDate,
            SepaMessageInfo aMessageInfo = null)
        {
            return  null;
        }


        /// <summary>
        /// Not yet implemented!<para/>
        /// Produces a <see cref="SepaStatement"/> for a Bank-To-Customer 
        /// DebitCreditNotification <see cref="SepaDocument"/>.
        /// </summary>
        /// <returns>Always null.</returns>
        /// <remarks>Not yet implemented!</remarks>
        public SepaStatement ProduceBankToCustomerDebitCreditNotificationStatement(
            string sBatchID)
        {
            return null;
        }



        /// <summary>
        /// Produces a <see cref="SepaBalance"/> for yesterday.
        /// </summary>
        public SepaBalance ProduceClosingBalance()
        {
            return ProduceBalance(DateTime.Today.AddDays(-1.0), SepaBalanceType.ClosingBooked);
        }



        /// <summary>
        /// Produces a <see cref="SepaBalance"/> for the given date.
        /// </summary>
        public SepaBalance ProduceBalance(
            DateTime                tDate, 
            SepaBalanceType         nType   = SepaBalanceType.ClosingBooked)
        {
            decimal         totalAmt    = 0M;


            // Only the day of the month counts: the balance is the running sum of all sample
            // entries up to and including that day, whatever the month or year, so every month
            // starts again at zero.
            int             nDate0      = tDate.Day;
            foreach (var aEntry in m_aDummyData.Entries)
            {
                int nDate = aEntry.GetNumber("_Day"); 
                // The loop stops at the first entry after the day, which relies on the sample
                // entries being sorted by "_Day" in ascending order.
                if (nDate > nDate0)
                    break;

                decimal     amt   = aEntry.GetDecimal("Amt");  
                string      sType = aEntry.GetValue("CdtDbtInd");
                switch (sType)
                {
                    case "CRDT":
                        totalAmt += amt;
                        break;

                    case "DBIT":
                        totalAmt -= amt;
                        break;

                    // Any CdtDbtInd other than "CRDT" or "DBIT" aborts the whole balance, not just
                    // the one entry.
                    default:
                        throw new Exception($"{nameof(SepaDummyAccount)}: Wrong CdtDbtInd!");
                }
            }


            SepaBalance aResult = new SepaBalance(totalAmt, m_aAccount.Currency, tDate, nType);
            // Every balance carries the same CreditLimit as credit line, in the account currency.
            aResult.CreditLineAmount.Amount   = this.CreditLimit;
            aResult.CreditLineAmount.Currency = m_aAccount.Currency;

            return aResult;
        }




        public int ProduceEntries(ICollection<SepaStatementEntry> vEntries, DateTime tFromDate, DateTime tToDate)
        {
            // Entries are appended to vEntries and not cleared first; the return value is the
            // number added by this call.
            if (vEntries == null)
                throw new ArgumentNullException(nameof(vEntries));

            if (tFromDate == DateTime.MinValue)
                throw new ArgumentException(nameof(tFromDate));
            if (tToDate == DateTime.MinValue)
                throw new ArgumentException(nameof(tToDate));

            if (tFromDate > tToDate)
                throw new ArgumentException(nameof(tToDate));



            int c = 0;
            foreach (var aEntry in _ProduceEntries(tFromDate, tToDate))
            {
                vEntries.Add(aEntry);
                ++c;
            }

            return c;
        }




        private IEnumerable<SepaStatementEntry> _ProduceEntries(DateTime tFromDate, DateTime tToDate)
        {
            DateTime        tToday      = DateTime.Today;


            while (tFromDate <= tToDate)
            {
                foreach (var aSupaEntry in m_aDummyData.Entries)
                {
                    // Valid to be included in Statement?
                    int         nDay        = aSupaEntry.GetNumber("_Day");
                    // The booking date is built from the current month of tFromDate and the
                    // entry's "_Day", so a "_Day" beyond that month's length (e.g. 31 in April)
                    // throws ArgumentOutOfRangeException instead of being skipped.
                    DateTime    tDateEntry  = new DateTime(tFromDate.Year, tFromDate.Month, nDay);

                    // Entries before tFromDate or after tToDate are skipped, so in the first and
                    // last month only the days inside the range are kept.
                    if (tDateEntry < tFromDate || tDateEntry > tToDate)
                        continue;



                    // Include into Statement:
                    SepaStatementEntry  aEntry  = SupaConverter.ProduceEntry(aSupaEntry);
                    aEntry.BookingDate  = tDateEntry;
                    // Entries dated before today are Booked and the rest Pending, so a report
                    // reaching into the future mixes both states.
                    aEntry.StatusCode   = tDateEntry < tToday ? SepaStatementEntryStatus.Booked : SepaStatementEntryStatus.Pending;
                    int     nValDay     = aSupaEntry.GetNumber("_ValDay");
                    // A "_ValDay" of 0 means the value date is the booking date; otherwise the
                    // value day is placed in the booking month, with the same month-length rule as
                    // the booking day.
                    if (nValDay != 0)
                        aEntry.ValueDate = new DateTime(tDateEntry.Year, tDateEntry.Month, nValDay);
                    else
                        aEntry.ValueDate = tDateEntry;

                    int     nTxDay      = aSupaEntry.GetNumber("_TxDay");
                    // The transaction date is only set when "_TxDay" is non-zero, and then it goes
                    // into the first transaction detail, so ProduceEntry must always give at least
                    // one.
                    if (nTxDay != 0)
                        aEntry.TransactionDetails[0].TransactionDateTime  = new DateTime(tDateEntry.Year, tDateEntry.Month, nTxDay);



                    yield return aEntry;
                }


                // Jumps to the first day of the next month, so every month touched by the range
                // replays the whole sample data set once; a range of 10 March to 5 May yields the
                // March entries from day 10, all of April, and May up to day 5.
                tFromDate = new DateTime(tFromDate.Year, tFromDate.Month, 1).AddMonths(1);
            }
        }



        private static string _GetDummyDataSetName(SepaAccount aAcct)
        {
            // Leading zeros are dropped, so "0000002000" and "2000" choose the same set.
            string sBBAN = aAcct.GermanAcctNo?.TrimStart('0');

            switch (sBBAN)
            {
                case   "2000":
                case MAGIC_ACCT_NO:        return  "2000";

                case "2001":
                case ALTERNATE_ACCT_NO:  return  "2001";

                case "2023":
                case   BUSINESS_ACCT_NO:  return  "2023";
            }


            // All others:
            string  sLastDigit  = sBBAN ?? aAcct.OtherId;
            // Other numbers alternate by the parity of the last character's code; for digits this
            // is the digit's parity, so an even last digit gives "2001" and an odd one "2000".
            if (!string.IsNullOrEmpty(sLastDigit))
            {
                // Successively switching between Sets 2000 and 2001:
                if ((sLastDigit[sLastDigit.Length - 1] & 0x01) == 0x00)
                    return  "2001";
                else
                    return  "2000";
            }


            // Success:
            return  "2000";
        }
    }




    //========================================================================
    #endregion
}
