/*
 * Reads and writes ISO 20022 bank-to-customer messages (account reports and statements) for the
 * model's accounts. The constructor uses a Provision value to make the instance either the single
 * import filter or one export filter, and for export it keeps the message kind and version in
 * m_nCamtFlavour. Import parses a SepaDocument from a reader or a file and accepts only report or
 * statement messages. It passes their statements to the model's conversion methods and turns
 * SepaException codes into localized BadFile results. Export checks the account and builds a
 * document with CreateCamt, which fills the account block through ConvertAccount, then writes it
 * out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Galvira.AppBase;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// Context Object for import/export of data as SEPA CAMT 05x documents.
    /// This implementation supports CAMT 052 and CAMT 053.
    /// </summary>
    public class ImportExportCAMT : ImportExport
    {
        /// <summary>
        /// One import identifier covers both 052 and 053 input, while each export version has its
        /// own identifier, so a collection that matches filters by identifier keeps all four
        /// exporters apart.
        /// </summary>
        public const string IDENTIFIER_IMPORT = "org.iso20022.camt052.xml";
        public const string IDENTIFIER_EXPORT_CAMT052_02 = "org.iso20022.camt052.02.xml";
        public const string IDENTIFIER_EXPORT_CAMT052_08 = "org.iso20022.camt052.08.xml";
        public const string IDENTIFIER_EXPORT_CAMT053_02 = "org.iso20022.camt053.02.xml";
        public const string IDENTIFIER_EXPORT_CAMT053_08 = "org.iso20022.camt053.08.xml";

        /// <summary>
        /// Message kind and version written by OnExportStmt. Only the export provisions set it; for
        /// Import it keeps its default value, and the import paths never read it.
        /// </summary>
        private SepaWellKnownMessageInfos m_nCamtFlavour;

        /// <summary>
        /// Import is 0 and the four export members follow in order; each one selects one setup in
        /// the constructor.
        /// </summary>
        public enum Provision
        {
            Import = 0,
            ExportCamt052v02,
            ExportCamt052v08,
            ExportCamt053v02,
            ExportCamt053v08
        }

        /// <summary>
        /// Sets up the filter for importing CAMT 052/053 statements or for exporting
        /// statements in one of the supported CAMT versions.
        /// </summary>
        public ImportExportCAMT(Provision nProvision)
        {
            // Each case sets the supported operation, identifier, display name and file wildcards.
            // The default case sets none of them, but the shared suffix, MIME type and encoding
            // below are still applied.
            switch (nProvision)
            {
                case Provision.Import:
                    Supports = ImportExportSupports.ImportStmt;
                    FilterIdentifier = IDENTIFIER_IMPORT;
                    FilterName = "CAMT 052/053 XML";
                    FilterWildcards = "*.xml;*.c52;*.c53";
                    break;

                case Provision.ExportCamt052v02:
                    Supports = ImportExportSupports.ExportStmt;
                    FilterIdentifier = IDENTIFIER_EXPORT_CAMT052_02;
                    FilterName = "CAMT 052 v02 XML";
                    FilterWildcards = "*.xml;*.c52";
                    m_nCamtFlavour = SepaWellKnownMessageInfos.CAMT052v02;
                    break;

                case Provision.ExportCamt052v08:
                    Supports = ImportExportSupports.ExportStmt;
                    FilterIdentifier = IDENTIFIER_EXPORT_CAMT052_08;
                    FilterName = "CAMT 052 v08 XML";
                    FilterWildcards = "*.xml;*.c52";
                    m_nCamtFlavour = SepaWellKnownMessageInfos.CAMT052v08;
                    break;

                case Provision.ExportCamt053v02:
                    Supports = ImportExportSupports.ExportStmt;
                    FilterIdentifier = IDENTIFIER_EXPORT_CAMT053_02;
                    FilterName = "CAMT 053 v02 XML";
                    FilterWildcards = "*.xml;*.c53";
                    m_nCamtFlavour = SepaWellKnownMessageInfos.CAMT053v02;
                    break;

                case Provision.ExportCamt053v08:
                    Supports = ImportExportSupports.ExportStmt;
                    FilterIdentifier = IDENTIFIER_EXPORT_CAMT053_08;
                    FilterName = "CAMT 053 v08 XML";
                    FilterWildcards = "*.xml;*.c53";
                    m_nCamtFlavour = SepaWellKnownMessageInfos.CAMT053v08;
                    break;

                default:
                    break;
            }
            FilterSuffix = "xml";
            MimeType = MIMETYPE_XML;
            WriteEncoding = new UTF8Encoding(false); // writes BOM prefix = false
        }

        #region Utilities

        /// <summary>
        /// Parses the whole reader into a SepaDocument. For report or statement messages, the
        /// model's ConvertCamt053 fills vStmtEntries and its return value becomes aStmtBalance; a
        /// null and two default dates are passed as the remaining arguments. Any other message type
        /// yields BadFile. Only SepaException is caught here, so other exceptions reach the caller.
        /// </summary>
        protected override ImportExportResult OnImportStmt(TextReader aReader, Acct aAcct, List<AcctStmtEntry> vStmtEntries, out SwiftBalance aStmtBalance)
        {
            // An out parameter must be assigned on every return path, including the BadFile
            // returns, so it is cleared before anything can fail.
            aStmtBalance = null;

            try
            {
                SepaDocument xDoc = SepaDocument.NewDocument(aReader);
                switch (xDoc.MessageType)
                {
                    case SepaMessageType.BankToCustomerAccountReport:
                    case SepaMessageType.BankToCustomerStatement:
                        // Both accepted message types are read through the same
                        // SepaBankToCustomerMessage shape, which is why the two cases share one
                        // branch.
                        var xMessage = (SepaBankToCustomerMessage)xDoc.Message;
                        aStmtBalance = aAcct.Model.ConvertCamt053(xMessage, vStmtEntries, null, default(DateTime), default(DateTime));
                        return ImportExportResult.Success;

                    default:
                        //#ImportExportCAMT.WrongSepaMessageType#Unsupported type of SEPA message.#
                        var sMsg = Txt.Get("ImportExportCAMT_WrongSepaMessageType");
                        return new ImportExportResult(ImportExportResultCode.BadFile, sMsg);
                }
            }
            catch (SepaException e)
            {
                // The exception is logged first, then its code picks the user text. InvalidIBAN
                // and InvalidBIC embed the exception message in a formatted text, and every other
                // code gets one generic text.
                App.Singleton.Logging.Exception(e, "OnImportStmt()");
                string sMsg;
                switch (e.ExceptionCode)
                {
                    case SepaExceptionCode.InvalidIBAN:
                        sMsg = Txt.Format("ImportExportCAMT_SepaExceptionInvalidIBAN", e.Message);
                        break;
                    case SepaExceptionCode.InvalidBIC:
                        sMsg = Txt.Format("ImportExportCAMT_SepaExceptionInvalidBIC", e.Message);
                        break;
                    default:
                        sMsg = Txt.Get("ImportExportCAMT_SepaException");
                        break;
                }
                return new ImportExportResult(ImportExportResultCode.BadFile, sMsg);
            }
        }

        /// <summary>
        /// An account needs an IBAN or an account number, and a non-null Stmt; otherwise the result
        /// is BadAcct before any XML is built.
        /// </summary>
        protected override ImportExportResult OnExportStmt(TextWriter aWriter, Acct aAcct, SwiftBalance aOpeningBalance, IList<AcctStmtEntry> vStmtEntries)
        {
            if (aAcct.IBAN == null && aAcct.AcctNo == null)
            {
                return ImportExportResult.BadAcct;
            }
            if (aAcct.Stmt == null)
            {
                return ImportExportResult.BadAcct;
            }

            // Uses the message kind and version chosen in the constructor. A null document is also
            // reported as BadAcct.
            var xDoc = CreateCamt(aAcct, aOpeningBalance, vStmtEntries, m_nCamtFlavour);
            if (xDoc != null)
            {
                xDoc.WriteDocument(aWriter);
                return ImportExportResult.Success;
            }
            return ImportExportResult.BadAcct;
        }

        /// <summary>
        /// Import statements from a CAMT file. This method assigns statements to matching accounts in the given model.
        /// </summary>
        /// <param name="sFilename">Filename of CAMT File</param>
        /// <param name="aModel">model context</param>
        /// <returns>Import Result</returns>
        internal ImportExportResult ImportStmtFile(string sFilename, Model aModel)
        {
            // Two catch blocks follow: SepaException gets the same code-to-text mapping as
            // OnImportStmt, and any other exception is logged and wrapped unchanged.
            try
            {
                SepaDocument xDoc = SepaDocument.NewDocument(sFilename);
                // Only reports and statements are accepted; any other message type returns BadFile
                // without touching an account.
                if (xDoc.MessageType != SepaMessageType.BankToCustomerAccountReport && xDoc.MessageType != SepaMessageType.BankToCustomerStatement)
                {
                    //#ImportExportCAMT.WrongSepaMessageType#Unsupported type of SEPA message.#
                    var sMsg = Txt.Get("ImportExportCAMT_WrongSepaMessageType");
                    return new ImportExportResult(ImportExportResultCode.BadFile, sMsg);
                }

                var xMessage = (SepaBankToCustomerMessage)xDoc.Message;
                // Each statement is matched to a bank account by IBAN and currency. A statement
                // with no matching account is skipped without notice, so a file that matches no
                // account still returns Success.
                foreach (var xMsgStatement in xMessage.Statements)
                {
                    var sIBAN = xMsgStatement.Account.IBAN.IBAN;
                    var sCurrency = xMsgStatement.Account.Currency;
                    var xAcct = aModel.Accts.FindAcct(sIBAN, sCurrency, null, AcctTypes.Bank);
                    if (xAcct != null)
                    {
                        // The list's capacity is preset to the statement's entry count.
                        var vStmtEntries = new List<AcctStmtEntry>(xMsgStatement.Entries.Count);
                        xAcct.Model.ConvertCamtStmt(xMsgStatement, vStmtEntries, default(DateTime), default(DateTime), false, false);
                        var xOpeningBalance = Model.FindClosingBalance(xMsgStatement); // because CAMT uses CLBD for both, opening and closing balance
                        // The converted entries and the statement's closing balance, used here as
                        // the opening balance, are handed to the account's statement for import.
                        xAcct.Stmt.ImportDownloadNew(vStmtEntries, xOpeningBalance, false);
                    }
                }
                return ImportExportResult.Success;
            }
            catch (SepaException e)
            {
                App.Singleton.Logging.Exception(e, "ImportStmtFile(" + sFilename + ")");
                string sMsg;
                switch (e.ExceptionCode)
                {
                    case SepaExceptionCode.InvalidIBAN:
                        sMsg = Txt.Format("ImportExportCAMT_SepaExceptionInvalidIBAN", e.Message);
                        break;
                    case SepaExceptionCode.InvalidBIC:
                        sMsg = Txt.Format("ImportExportCAMT_SepaExceptionInvalidBIC", e.Message);
                        break;
                    default:
                        sMsg = Txt.Get("ImportExportCAMT_SepaException");
                        break;
                }
                return new ImportExportResult(ImportExportResultCode.BadFile, sMsg);
            }
            catch (Exception e)
            {
                // The file name is added to the log context; the exception itself becomes the
                // result.
                App.Singleton.Logging.Exception(e, "ImportStmtFile(" + sFilename + ")");
                return new ImportExportResult(e);
            }
        }

        #endregion

        #region Private Utilities

        /// <summary>
        /// Create a SEPA document with specific version for CAMT 052 or 053.
        /// </summary>
        /// <param name="aAcct">Account to export</param>
        /// <param name="aOpeningBalance">SWIFT balance for opening balance.</param>
        /// <param name="vStmtEntries">statement entries</param>
        /// <param name="nCamtFlavour">CAMT-specific argument</param>
        /// <returns>a SEPA Document or null</returns>
        public static SepaDocument CreateCamt(Acct aAcct, SwiftBalance aOpeningBalance, IList<AcctStmtEntry> vStmtEntries, SepaWellKnownMessageInfos nCamtFlavour)
        {
            // ConvertAccount returns null only for a null account, and that is the only way this
            // method returns null. aOpeningBalance must be non-null because its Date and DecValue
            // are read below.
            var xAccount = ConvertAccount(aAcct);
            if (xAccount == null)
            {
                return null;
            }

            DateTime dtMinBooking; // lowest booking date in list
            // Start date: with no entries, the opening balance date is used, or today if that date
            // is NullDate. Otherwise the first entry's Date is used. For example, entries on day 3
            // and day 5 give a start of day 3.
            if (vStmtEntries.Count == 0)
            {
                if (aOpeningBalance.Date != SwiftDate.NullDate)
                {
                    dtMinBooking = aOpeningBalance.Date.ToDateTime();
                }
                else
                {
                    dtMinBooking = DateTime.Today;
                }
            }
            else
            {
                dtMinBooking = vStmtEntries[0].Date; // assuming entries are sorted by date.
            }
            // Set closing balance date to higher value if there are entries younger than opening balance.
            decimal decLedger = aOpeningBalance.DecValue;

            // The message is created for the requested kind and version. Its first statement,
            // added just below if none exists, receives every balance and entry.
            var xMsgInfo = SepaMessageInfo.Create(nCamtFlavour);
            var xMessage = (SepaBankToCustomerMessage)xMsgInfo.NewMessage();
            // A new message holds no statement yet (Statement gives the first, or null).
            if (xMessage.Statement == null) xMessage.Statements.Add(new SepaStatement(SepaBankToCustomerMessage.GetStatementTag(xMsgInfo.MessageType)));
            var xStatement = xMessage.Statement;
            // Version 8 and later tag the opening balance as PreviouslyClosedBooked, earlier
            // versions as OpeningBooked. Either way it carries the start date and the opening
            // value.
            var xBalanceType = xMsgInfo.Version >= 8 ? SepaBalanceType.PreviouslyClosedBooked : SepaBalanceType.OpeningBooked;
            xStatement.Balances.Add(new SepaBalance(decLedger, aAcct.CurrencyCode, dtMinBooking, xBalanceType));
            xStatement.FromDateTime = dtMinBooking;
            xStatement.Account = xAccount;
            // Only statement messages (053) get an electronic sequence number, fixed at 0; reports
            // leave it unset.
            if (xMsgInfo.MessageType == SepaMessageType.BankToCustomerStatement)
            {
                xStatement.ElectronicSequenceNumber = 0;
            }

            foreach (var xEntry in vStmtEntries)
            {
                // In statement messages only booked entries are written, while reports take every
                // entry. Skipped entries add nothing to the closing balance or the end date.
                if (xEntry.BookingStatus == AcctStmtEntryStatus.Booked || xMsgInfo.MessageType != SepaMessageType.BankToCustomerStatement)
                {
                    // Every exported entry gets exactly one transaction-details record, and amount
                    // and currency are written to both levels.
                    var xSepaStmtEntry = new SepaStatementEntry();
                    xStatement.Entries.Add(xSepaStmtEntry);
                    var xTx = new SepaTransactionDetails();
                    xSepaStmtEntry.TransactionDetails.Add(xTx);

                    xSepaStmtEntry.Status = xEntry.BookingStatusCode;
                    xSepaStmtEntry.BookingDate = xEntry.EntryDate.ToDateTime();
                    // A booked entry with no value date takes its booking date. Every other entry
                    // copies its ValueDate as it is.
                    if (xEntry.BookingStatus == AcctStmtEntryStatus.Booked && xEntry.ValueDate.IsNull)
                    {
                        xSepaStmtEntry.ValueDate = xSepaStmtEntry.BookingDate;
                    }
                    else
                    {
                        xSepaStmtEntry.ValueDate = xEntry.ValueDate.ToDateTime();
                    }
                    xSepaStmtEntry.Amount.Amount = xEntry.Amount;
                    // An entry without its own currency falls back to the account currency.
                    xSepaStmtEntry.Amount.Currency = xEntry.CurrencyCode ?? aAcct.CurrencyCode;
                    xTx.Amount.Amount = xEntry.Amount;
                    xTx.Amount.Currency = xEntry.CurrencyCode ?? aAcct.CurrencyCode;

                    // These three references point at the counterparty objects chosen by the debit
                    // flag, so the name, account and bank code code below fill either the creditor
                    // side or the debtor side.
                    SepaPartyIdentification xPayeePayer;
                    SepaAccount xPayeePayerAcct;
                    SepaFinancialInstitutionIdentification xPayeePayerAgent;

                    // For a debit the counterparty is the creditor, and mandate id, creditor
                    // scheme id and purpose code are written only in this branch. For a credit the
                    // counterparty is the debtor.
                    if (xEntry.Debit)
                    {
                        xSepaStmtEntry.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.Debit;
                        xPayeePayer = xTx.Creditor;
                        xPayeePayerAcct = xTx.CreditorAccount;
                        xPayeePayerAgent = xTx.CreditorAgent;
                        if (xEntry.MandateId != null)
                        {
                            xTx.MandateIdentification = SepaUtil.EnforceIdentification(xEntry.MandateId);
                        }
                        if (xEntry.CreditorId != null)
                        {
                            xPayeePayer.CreditorSchemeIdentification = SepaUtil.EnforceIdentification(xEntry.CreditorId);
                        }
                        xTx.PurposeCode = xEntry.PurposeCode;
                    }
                    else
                    {
                        xSepaStmtEntry.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.Credit;
                        xPayeePayer = xTx.Debtor;
                        xPayeePayerAcct = xTx.DebtorAccount;
                        xPayeePayerAgent = xTx.DebtorAgent;
                    }

                    if (xEntry.PayeePayerName != null)
                    {
                        xPayeePayer.Name = SepaUtil.EnforceGermanName(xEntry.PayeePayerName);
                    }
                    // A counterparty account number that validates as an IBAN is stored as IBAN;
                    // any other value becomes an other id after EnforceIdentification.
                    if (xEntry.PayeePayerAcctNo != null)
                    {
                        if (SepaIBAN.IsValid(xEntry.PayeePayerAcctNo))
                        {
                            xPayeePayerAcct.IBAN = new SepaIBAN(xEntry.PayeePayerAcctNo);
                        }
                        else
                        {
                            xPayeePayerAcct.OtherId = SepaUtil.EnforceIdentification(xEntry.PayeePayerAcctNo);
                        }
                    }
                    // A bank code is tried first as a BIC, then as a German bank code, which is
                    // stored as the clearing member id, and otherwise it is stored as an other id.
                    if (xEntry.PayeePayerBankCode != null)
                    {
                        if (SepaBIC.IsValid(xEntry.PayeePayerBankCode))
                        {
                            xPayeePayerAgent.BIC = new SepaBIC(xEntry.PayeePayerBankCode);
                        }
                        else if (Model.IsValidGermanBankCode(xEntry.PayeePayerBankCode))
                        {
                            xPayeePayerAgent.ClearingSystemMemberIdentification = xEntry.PayeePayerBankCode;
                        }
                        else
                        {
                            xPayeePayerAgent.OtherId = SepaUtil.EnforceIdentification(xEntry.PayeePayerBankCode);
                        }
                    }
                    // Each purpose line goes through Model.Trim with a limit of 140, and
                    // characters outside the German charset are replaced by '.'. The lines are
                    // then joined with Environment.NewLine into one remittance text.
                    if (!xEntry.PaymtPurpose.IsEmpty())
                    {
                        var xRemmitInfo = new List<string>();
                        foreach (string sLine in xEntry.PaymtPurpose)
                        {
                            var sSepaLine = Model.Trim(sLine, 140);
                            sSepaLine = SepaUtil.EnforceGermanCharset(sSepaLine, '.');
                            xRemmitInfo.Add(sSepaLine);
                        }
                        xTx.RemittanceInformation = string.Join(Environment.NewLine, xRemmitInfo);
                    }
                    if (xEntry.EndToEndId != null)
                    {
                        xTx.EndToEndId = SepaUtil.EnforceIdentification(xEntry.EndToEndId);
                    }
                    if (xEntry.PmtInfId != null)
                    {
                        xSepaStmtEntry.BatchPaymentInformationIdentification = SepaUtil.EnforceIdentification(xEntry.PmtInfId);
                    }
                    // The entry text gets the same treatment with a limit of 500 and is set even
                    // when it is empty.
                    var sEntryInfo = Model.Trim(xEntry.EntryText, 500);
                    sEntryInfo = SepaUtil.EnforceGermanCharset(sEntryInfo, '.');
                    xSepaStmtEntry.AdditionalEntryInformation = sEntryInfo;
                    if (xEntry.BankRef != null)
                    {
                        xTx.AccountServicerReference = SepaUtil.EnforceIdentification(xEntry.BankRef);
                    }
                    // Instructed amount and charges are written only when the amount is positive
                    // and a currency code is present; a zero or negative amount leaves the element
                    // unset.
                    if ((xEntry.InstructedAmount > 0)  && (!string.IsNullOrEmpty(xEntry.InstructedAmountCurrencyCode)))
                    {
                        xTx.InstructedAmount.Amount = xEntry.InstructedAmount;
                        xTx.InstructedAmount.Currency = xEntry.InstructedAmountCurrencyCode;
                    }
                    if ((xEntry.ChargesAmount > 0) && (!string.IsNullOrEmpty(xEntry.ChargesAmountCurrencyCode)))
                    {
                        xTx.Charges.TotalChargesAndTaxAmount.Amount = xEntry.ChargesAmount;
                        xTx.Charges.TotalChargesAndTaxAmount.Currency = xEntry.ChargesAmountCurrencyCode;
                    }

                    // set D-CAMT Bank Transaction Code
                    var xGermanBankTransactionCode = new SepaGermanBankTransactionCode();
                    // The entry's own SWIFT code is used if present; otherwise it is "N" followed
                    // by the code derived from TransactionCode.
                    var sSwiftTranCode = xEntry.SwiftTranCode;
                    if (string.IsNullOrEmpty(sSwiftTranCode))
                        sSwiftTranCode = "N" + AcctStmtEntryHelper.FromTranCode(xEntry.TransactionCode);
                    xGermanBankTransactionCode.SwiftTransactionCode = sSwiftTranCode;
                    string sGVC;
                    // A non-zero GVC is formatted with three digits, so 5 becomes "005". Zero
                    // means none is stored, and a code is derived from the transaction code and
                    // the debit flag instead.
                    if (xEntry.GVC != 0)
                        sGVC = xEntry.GVC.ToString("D3");
                    else
                        sGVC = AcctStmtEntryHelper.TranCodeToGVC(xEntry.TransactionCode, xEntry.Debit);
                    xGermanBankTransactionCode.GVCode = sGVC;
                    xGermanBankTransactionCode.PrimaNotaNo = xEntry.Primanota;
                    // The text key extension is set only when it is non-zero, using the same
                    // three-digit format.
                    if (xEntry.GVCExtension != 0)
                        xGermanBankTransactionCode.TextKeyExtension = xEntry.GVCExtension.ToString("D3");
                    // The same setup is applied twice, so that both the entry and its transaction
                    // details carry the bank transaction code.
                    xGermanBankTransactionCode.SetupBankTransactionCode(xEntry.Debit ? SepaCreditDebitIndicator.Debit : SepaCreditDebitIndicator.Credit, xEntry.PurposeCode, xSepaStmtEntry.TransactionCode);
                    xGermanBankTransactionCode.SetupBankTransactionCode(xEntry.Debit ? SepaCreditDebitIndicator.Debit : SepaCreditDebitIndicator.Credit, xEntry.PurposeCode, xTx.TransactionCode);

                    // Running ledger: starting from the opening value, each exported entry's
                    // DecValue is added. For example, 100 plus entries of 50 and -30 gives a
                    // closing balance of 120.
                    decLedger += xEntry.DecValue;
                    var xEntryDate = xEntry.Date;
                    // Despite its name, dtMinBooking is raised to the latest exported entry date,
                    // so after the loop it holds the statement's end date.
                    if (xEntryDate > dtMinBooking)
                    {
                        dtMinBooking = xEntryDate;
                    }

                }
            }
            // The closing balance and ToDateTime both use that end date. With no exported entries
            // they equal the start date.
            xStatement.Balances.Add(new SepaBalance(decLedger, aAcct.CurrencyCode, dtMinBooking, SepaBalanceType.ClosingBooked));
            xStatement.ToDateTime = dtMinBooking;
            xStatement.AdditionalInformation = Txt.Format("ImportExportCAMT_Disclaimer", App.Singleton.Manifest.AppFullName); // string is not enforced because already English.
            return new SepaDocument(xMsgInfo, xMessage);
        }

        /// <summary>
        /// Convert a model account to a SEPA account.
        /// </summary>
        /// <param name="aAcct">Model account to convert.</param>
        /// <returns>SepaAccount with properly filled lists.</returns>
        internal static SepaAccount ConvertAccount(Acct aAcct)
        {
            // A null account gives null, which CreateCamt passes on as its own null result.
            if (aAcct == null)
            {
                return null;
            }

            string sSepaType = null;
            string sCountryCode = aAcct.CountryCode;
            string sBankCode = aAcct.BankCode;
            string sAcctNo = aAcct.AcctNo;
            string sIBAN = aAcct.IBAN;
            string sBIC = aAcct.BIC;

            var xSepaAcct = new SepaAccount();

            // IBAN and BIC are set only when non-empty, so an account may leave either one out.
            if (!string.IsNullOrEmpty(sIBAN))
            {
                xSepaAcct.IBAN = new SepaIBAN(sIBAN);
            }

            if (!string.IsNullOrEmpty(sBIC))
            {
                xSepaAcct.Servicer.BIC = new SepaBIC(sBIC);
            }

            // Bank accounts get type CACC. A German account whose bank code has exactly
            // MAXGERMANBANKCODELENGTH characters, and whose account number is at most
            // MAXGERMANACCTNOLENGTH characters long, also gets a DEBLZ clearing id and a BBAN
            // other id. That id is the bank code followed by the account number, left-padded with
            // '0' to the maximum length.
            switch (aAcct.AcctType)
            {
                case AcctTypes.Bank:
                    sSepaType = "CACC";
                    if (sCountryCode == "DE" && !string.IsNullOrEmpty(sBankCode) && (sBankCode.Length == Model.MAXGERMANBANKCODELENGTH) && !string.IsNullOrEmpty(sAcctNo) && (sAcctNo.Length <= Model.MAXGERMANACCTNOLENGTH))
                    {
                        xSepaAcct.Servicer.ClearingSystemCode = "DEBLZ";
                        xSepaAcct.Servicer.ClearingSystemMemberIdentification = sBankCode;
                        xSepaAcct.OtherSchemeNameCode = "BBAN";
                        xSepaAcct.OtherId = sBankCode + sAcctNo.PadLeft(Model.MAXGERMANACCTNOLENGTH, '0');
                    }
                    break;

                // Credit cards get type CRDC, and the account number, if present, is stored under
                // scheme CPAN.
                case AcctTypes.CreditCard:
                    // SEPA List ExternalCashAccountType1Code
                    // CPAN = card primary account number
                    sSepaType = "CRDC";
                    if (!string.IsNullOrEmpty(sAcctNo))
                    {
                        xSepaAcct.OtherSchemeNameCode = "CPAN";
                        xSepaAcct.OtherId = sAcctNo;
                    }
                    break;

                // Other account types keep a null type code. Bank code and account number are
                // stored only when non-empty, under placeholder scheme codes.
                default:
                    if (!string.IsNullOrEmpty(sBankCode))
                    {
                        xSepaAcct.Servicer.ClearingSystemCode = "XXXXX";
                        xSepaAcct.Servicer.ClearingSystemMemberIdentification = sBankCode;
                    }
                    if (!string.IsNullOrEmpty(sAcctNo))
                    {

                        xSepaAcct.OtherSchemeNameCode = "XXXX";
                        xSepaAcct.OtherId = sAcctNo;
                    }
                    break;
            }

            // Currency, type code, display name of the account type, and the holder's name after
            // EnforceName are set for every account type.
            xSepaAcct.Currency = aAcct.CurrencyCode;
            xSepaAcct.TypeCode = sSepaType;
            xSepaAcct.Name = AcctType.GetName(aAcct.AcctType);
            xSepaAcct.Owner.Name = SepaUtil.EnforceName(aAcct.AcctHolderName);

            // Every German account gets the same fixed servicer other id with issuer UmsStId,
            // whatever its bank.
            if (sCountryCode == "DE")
            {
                xSepaAcct.Servicer.OtherId = "DE999999999";
                xSepaAcct.Servicer.OtherIssuer = "UmsStId";
            }

            return xSepaAcct;
        }
        #endregion
    }
}
