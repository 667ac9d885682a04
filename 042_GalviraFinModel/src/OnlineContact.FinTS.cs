/*
 * Downloads account data from a bank over FinTS: account details and interest rates, tax
 * exemptions, statement entries, direct debit advice and account files, and acknowledges files
 * once they are received. Each download looks up an order builder by type, checks that the account
 * supports it, builds an order, runs it through _ExecuteDownloadOrder and, only on
 * SuccessContinue, turns the response into model objects such as AcctStmtEntry, AcctTaxExemption
 * or AcctFile. Statement download follows a fixed order of preference: camt statements, then MT940
 * movements, then credit card movements, then building savings. Attestation header and token are
 * cached in fields per user, customer ID and day, and that pair is set as an HTTP header on the
 * connection.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Galvira.World;
using Galvira.Swift;
using Galvira.Printing;
using Galvira.Csv;
using Galvira.Crypto;
using Galvira.AppBase;
using Galvira.Interweb;

using Galvira.Sepa;
using Galvira.FinTS;
using Galvira.Attestation;

namespace Galvira.FinModel
{
    /// <summary>
    /// Handles a FinTS online connection to a bank.
    /// </summary>
    public partial class OnlineContactFinTS : OnlineContact, IOnlineContactPersist
    {
        /// <summary>
        /// Copies the opening date and fixed interest rates from the bank into aAcctInfo. If there
        /// is no builder or it is unsupported, returns NotSupportedContinue without contacting the
        /// bank. Any other result from the order is passed back unchanged, and aAcctInfo is only
        /// touched on SuccessContinue.
        /// </summary>
        OnlineContactResult _DownloadAcctDetails(FinAcct aFinAcct, Acct aAcctInfo)
        {
            FinAcctDetailsOrder vAcctDetailsOrder = null;
            FinAcctDetailsBuilder aAcctDetailsBuilder = (FinAcctDetailsBuilder)_GetBuilder(BuilderType.FinAcctDetailsBuilder);

            if (aAcctDetailsBuilder == null || !aAcctDetailsBuilder.IsSupported)
                return OnlineContactResult.NotSupportedContinue;

            vAcctDetailsOrder = aAcctDetailsBuilder.Build(aFinAcct);

            OnlineContactResult eResult =
                _ExecuteDownloadOrder(vAcctDetailsOrder, DOWNLOADSTATUSTHRESHOLD);

            if (eResult == OnlineContactResult.SuccessContinue)
            {
                // Details are applied only when the response holds exactly one record. With zero
                // or several records, aAcctInfo stays unchanged while the result still reports
                // success.
                if (vAcctDetailsOrder.AcctDetails != null &&
                    vAcctDetailsOrder.AcctDetails.Length == 1)
                {
                    FinAcctDetails aAcctDetails = vAcctDetailsOrder.AcctDetails[0];

                    // Update general account info:
                    aAcctInfo.OpeningDate = aAcctDetails.OpeningDate;

                    // Only fixed rates are copied, and only for the three interest types in the
                    // switch; all other rates are skipped. If several fixed rates share a type,
                    // the last one in the list wins.
                    foreach (FinAcctDetailsInterestRate aInterestRate in aAcctDetails.InterestRates)
                    {
                        if (aInterestRate.InterestRateType == FinAcctDetailsInterestRateType.FixedInterestRate)
                        {
                            switch (aInterestRate.InterestType)
                            {
                                case FinAcctDetailsInterestType.CreditInterest:
                                    aAcctInfo.CreditInterestRate = aInterestRate.InterestRate;
                                    break;
                                case FinAcctDetailsInterestType.LoanInterest:
                                    aAcctInfo.DebitInterestRate = aInterestRate.InterestRate;
                                    break;
                                case FinAcctDetailsInterestType.OverdraftInterest:
                                    aAcctInfo.OverdraftInterestRate = aInterestRate.InterestRate;
                                    break;
                            }
                        }
                    }
                }
            }

            return eResult;
        }

        /// <summary>
        /// Fetches the tax exemption list for the current calendar year. vTaxExemptions is null
        /// whenever the result is not SuccessContinue. On success it is a list, which may be empty
        /// when the bank returns none or only non-allowance exemptions.
        /// </summary>
        OnlineContactResult _DownloadTaxExemptions(
            Acct aAcct,
            FinAcct aFinAcct,
            out IEnumerable<AcctTaxExemption> vTaxExemptions)
        {
            FinTaxExemptionListOrder vTaxExemptionListOrder = null;
            FinTaxExemptionListBuilder aTaxExemptionListBuilder =
                (FinTaxExemptionListBuilder)_GetBuilder(BuilderType.FinTaxExemptionListBuilder);

            if (aTaxExemptionListBuilder == null ||
                !aTaxExemptionListBuilder.IsSupported)
            {
                vTaxExemptions = null;
                return OnlineContactResult.NotSupportedContinue;
            }

            // These two bank codes are reported as not supported even when their builder claims
            // support, so no order is sent for them.
            if (this.BankCode == "30060601" || this.BankCode == "50050222")
            {
                vTaxExemptions = null;
                return OnlineContactResult.NotSupportedContinue;
            }

            // The year comes from the local clock, so a call made on the last day of a year still
            // asks for that year's exemptions.
            vTaxExemptionListOrder = aTaxExemptionListBuilder.Build(aFinAcct, DateTime.Today.Year);

            OnlineContactResult eResult =
                _ExecuteDownloadOrder(vTaxExemptionListOrder, DOWNLOADSTATUSTHRESHOLD);

            if (eResult == OnlineContactResult.SuccessContinue)
            {
                List<AcctTaxExemption> aTaxExemptions = new List<AcctTaxExemption>();

                if (vTaxExemptionListOrder.TaxExemptions != null)
                {
                    foreach (FinTaxExemption aFinTaxExemption in vTaxExemptionListOrder.TaxExemptions)
                    {
                        // Only exemptions of the ExemptionAllowanceOrder type are converted; the others are
                        // skipped.
                        if (aFinTaxExemption.ExemptionType == FinTaxExemptionType.ExemptionAllowanceOrder)
                        {
                            AcctTaxExemption aTaxExemption = new AcctTaxExemption(aAcct.Model);
                            aTaxExemption.SetValidity(aFinTaxExemption.ValidFrom, aFinTaxExemption.ValidTill);

                            // These asserts run only in debug builds. They record that allowance
                            // orders are expected to carry all three amounts, which the Value
                            // reads below rely on.
                            Debug.Assert(aFinTaxExemption.ExemptAmount != null);
                            Debug.Assert(aFinTaxExemption.UsedAmount != null);
                            Debug.Assert(aFinTaxExemption.RemainingAmount != null);

                            decimal decExemptAmount = aFinTaxExemption.ExemptAmount.Value;
                            decimal decUsedAmount = aFinTaxExemption.UsedAmount.Value;
                            decimal decRemainingAmount = aFinTaxExemption.RemainingAmount.Value;

                            aTaxExemption.SetAmounts(decExemptAmount, decUsedAmount, decRemainingAmount);

                            aTaxExemptions.Add(aTaxExemption);
                        }
                    }
                }

                vTaxExemptions = aTaxExemptions;
            }
            else
            {
                vTaxExemptions = null;
            }

            return eResult;
        }


        #region Mobile Attestation


        /// <summary>
        /// Sets the attestation header on m_aFinContact only when attestation is in use and a
        /// header and token could be obtained. Otherwise this method sets no header.
        /// </summary>
        void SetupAttestationHeader()
        {
            if (this.UseAttestation && _ObtainAttestation())
            {
                m_aFinContact.SetHttpHeader(m_sAttestationHeader, m_sAttestationToken);
            }
        }


        /// <summary>
        /// Attestation applies only when an AttestationProvider is set and ModelOEM accepts the
        /// connection's bank code.
        /// </summary>
        bool UseAttestation
        {
            get { return AttestationProvider != null && ModelOEM.HasOEMBankCode(m_aFinContact.BankCode); }
        }


        /// <summary>
        /// Returns the cached header and token when the user ID, customer ID and today's date all
        /// match the cached values and both strings are non-empty. Otherwise it builds a new nonce
        /// and asks the provider again. Returns false when attestation is not in use or the
        /// provider returns null.
        /// </summary>
        bool _ObtainAttestation()
        {
            if (!this.UseAttestation)
                return false;

            DateTime tToday = DateTime.Today;
            string sUserID = m_aFinContact.UserID;
            // Without a default customer ID, the user ID is used twice, so user "u1" gives the
            // nonce source "u1\nu1\n" followed by the date.
            string sCustID = m_aFinContact.DefaultCustID ?? m_aFinContact.UserID;

            if (m_sAttestationUserID == sUserID &&
                m_sAttestationCustID == sCustID &&
                m_tAttestationDate == tToday &&
                !String.IsNullOrEmpty(m_sAttestationHeader) &&
                !String.IsNullOrEmpty(m_sAttestationToken))
            {
                return true;
            }

            // The cache key is stored before the request, and header and token are cleared. After
            // a failed request both stay null, so the cache check fails on the next call and it
            // retries instead of reusing an older token.
            m_sAttestationUserID = sUserID;
            m_sAttestationCustID = sCustID;
            m_tAttestationDate = tToday;
            m_sAttestationHeader = null;
            m_sAttestationToken = null;

            byte[] vbNonce = _CreateAttestationNonce(
                m_sAttestationUserID, m_sAttestationCustID, m_tAttestationDate);

            var aAttestationResult = AttestationProvider.RequestAttestation(vbNonce);

            // A null provider result leaves header and token null and reports failure, so
            // SetupAttestationHeader sets no header.
            if (aAttestationResult == null)
                return false;

            m_sAttestationHeader = aAttestationResult.Header;
            m_sAttestationToken = aAttestationResult.Token;

            // Writes the obtained header name and token to the verbose trace.
            Script.TraceAppendLine(
                TraceLevel.Verbose,
                m_sAttestationHeader + ": " + m_sAttestationToken);

            return true;
        }


        /// <summary>
        /// The nonce is the 32-byte SHA-256 digest of the UTF-8 string
        /// "userID\ncustID\nyyyy-MM-dd". It changes with each calendar day, matching the per-day
        /// cache in _ObtainAttestation. The plain string and the hex digest are both traced at
        /// verbose level.
        /// </summary>
        byte[] _CreateAttestationNonce(string sUserID, string sCustID, DateTime tDate)
        {
            string sDefStr = sUserID + "\n" + sCustID + "\n" + tDate.ToString("yyyy-MM-dd");
            byte[] vbDefStr = Encoding.UTF8.GetBytes(sDefStr);

            CryDigest aDigest = new CrySHA256();
            byte[] vbDefStrDigest = aDigest.Hash(vbDefStr);

            Script.TraceAppendLine(TraceLevel.Verbose, "X-SafetyNet-Nonce: " + sDefStr);
            Script.TraceAppendLine(TraceLevel.Verbose, "X-SafetyNet-Nonce-SHA256: " + CryUtil.HexFromByteArray(vbDefStrDigest));

            return vbDefStrDigest;
        }


        #endregion


        #region Downloading entries


        /// <summary>
        /// Determines if this online contact supports downloading bank statements for
        /// a specified account.
        /// </summary>
        /// <returns>True if supported; otherwise false.</returns>
        public override bool SupportsStatement(Acct aAcct)
        {
            // When m_aFinContact is not synchronised, support is reported without consulting any
            // builder.
            if (!m_aFinContact.IsSynchronised)
                return true;

            if (_SupportsOrder(aAcct, BuilderType.FinCamtStatementBuilder))
                return true;

            if (_SupportsOrder(aAcct, BuilderType.FinAcctMvmtsSpecifiedPeriodBuilder))
                return true;

            if (_SupportsOrder(aAcct, BuilderType.FinCreditCardMvmtsBuilder))
                return true;

            // Building savings need both the info order and the movements order, because
            // _OnDownloadEntriesDKBUM runs one after the other.
            if (_SupportsOrder(aAcct, BuilderType.FinBuildingSavingsInfosBuilder) &&
                _SupportsOrder(aAcct, BuilderType.FinBuildingSavingsMvmtsBuilder))
                return true;

            return false;
        }

        /// <summary>
        /// Downloads statement entries for an account.
        /// </summary>
        /// <returns>Success flag.</returns>
        protected override OnlineContactResult OnDownloadEntries(
            Acct aAcct,
            DateTime tFromDate,
            DateTime tToDate,
            List<AcctStmtEntry> vEntries,
            out SwiftBalance aBookedBalance,
            ref string sLastDownloadToken)
        {
            // Stays NotSupportedContinue when none of the four statement routes is supported for
            // the account.
            OnlineContactResult eResult = OnlineContactResult.NotSupportedContinue;
            aBookedBalance = null;
            // Both bounds pass through FinUtil.ConvertToGermanTime before becoming SwiftDate
            // values, so the dates sent to the bank are the converted ones.
            SwiftDate tFromSwiftDate = new SwiftDate(
                FinUtil.ConvertToGermanTime(tFromDate));
            SwiftDate tToSwiftDate = new SwiftDate(
                FinUtil.ConvertToGermanTime(tToDate));

            // The bookmark is null when no account info is found, and then the statement is always
            // requested.
            string sStmtBookMkr = _FindAcctInfo(aAcct, false)?.Bookmark;
            bool bRequestStmt = true;

            // A matching bookmark and last download token skip the camt/MT940 request and report
            // success. Otherwise the token is replaced by the bookmark, which may be null. For
            // example, bookmark "B7" with token "B7" skips the request; with token "B6" the
            // request runs and the token becomes "B7".
            if (!String.IsNullOrEmpty(sStmtBookMkr) &&
                !String.IsNullOrEmpty(sLastDownloadToken) &&
                sStmtBookMkr == sLastDownloadToken)
            {
                bRequestStmt = false;
            }
            else
            {
                sLastDownloadToken = sStmtBookMkr;
            }

            FinAcct aFinAcct = _GetFinAcct(aAcct);

            FinCamtStatementBuilder aCamtStatementBuilder =
                (FinCamtStatementBuilder)_GetBuilder(BuilderType.FinCamtStatementBuilder);

            bool bHKCAZ = _SupportsOrder(aAcct, aCamtStatementBuilder);

            FinAcctMvmtsSpecifiedPeriodBuilder aAcctMvmtsBuilder =
                (FinAcctMvmtsSpecifiedPeriodBuilder)_GetBuilder(BuilderType.FinAcctMvmtsSpecifiedPeriodBuilder);

            bool bHKKAZ = _SupportsOrder(aAcct, aAcctMvmtsBuilder);

            FinCreditCardMvmtsBuilder aCreditCardMvmtsBuilder =
                (FinCreditCardMvmtsBuilder)_GetBuilder(BuilderType.FinCreditCardMvmtsBuilder);

            FinBuildingSavingsInfosBuilder aBuildingSavingsInfosBuilder =
                (FinBuildingSavingsInfosBuilder)_GetBuilder(
                    BuilderType.FinBuildingSavingsInfosBuilder);

            FinBuildingSavingsMvmtsBuilder aBuildingSavingsMvmtsBuilder =
                (FinBuildingSavingsMvmtsBuilder)_GetBuilder(
                    BuilderType.FinBuildingSavingsMvmtsBuilder);

            // Only one route runs per call: camt first, then MT940, then credit card, then
            // building savings. The bookmark skip affects only the first two routes.
            if (bHKCAZ || bHKKAZ)
            {
                if (bRequestStmt)
                {
                    if (bHKCAZ)
                    {
                        eResult = _OnDownloadEntriesHKCAZ(
                            aCamtStatementBuilder,
                            aFinAcct,
                            aAcct,
                            tFromSwiftDate,
                            tToSwiftDate,
                            vEntries,
                            out aBookedBalance);
                    }
                    else if (bHKKAZ)
                    {
                        eResult = _OnDownloadEntriesHKKAZ(
                            aAcctMvmtsBuilder,
                            aFinAcct,
                            aAcct,
                            tFromSwiftDate,
                            tToSwiftDate,
                            vEntries,
                            out aBookedBalance);
                    }
                }
                else
                {
                    // The skipped request is still reported to the user through the docket, using
                    // a progress icon.
                    Script.DocketAppend(
                        OnlineDocketIcon.Progress,
                        Txt.Get("OnlineContactFinTS_NoStmtNeeded"));

                    eResult = OnlineContactResult.SuccessContinue;
                }
            }
            else if (_SupportsOrder(aAcct, aCreditCardMvmtsBuilder))
            {
                eResult = _OnDownloadEntriesDKKKU(
                    aCreditCardMvmtsBuilder,
                    aFinAcct,
                    aAcct,
                    tFromSwiftDate,
                    tToSwiftDate,
                    vEntries,
                    out aBookedBalance);
            }
            else if (_SupportsOrder(aAcct, aBuildingSavingsInfosBuilder) &&
                _SupportsOrder(aAcct, aBuildingSavingsMvmtsBuilder))
            {
                eResult = _OnDownloadEntriesDKBUM(
                    aBuildingSavingsInfosBuilder,
                    aBuildingSavingsMvmtsBuilder,
                    aFinAcct,
                    aAcct,
                    tFromSwiftDate,
                    tToSwiftDate,
                    vEntries,
                    out aBookedBalance);
            }

            return eResult;
        }


        #endregion


        #region Downloading direct debit advice


        /// <summary>
        /// Determines if this online contact supports downloading direct debit advice for
        /// a specified account.
        /// </summary>
        /// <returns>True if supported; otherwise false.</returns>
        public override bool SupportsDirectDebitAdvice(Acct aAcct)
        {
            // As with statements, an unsynchronised connection reports support without checking
            // builders.
            if (!m_aFinContact.IsSynchronised)
                return true;

            // Direct debit advice is offered only for accounts of type Bank.
            if (aAcct.AcctType == AcctTypes.Bank)
            {
                if (_SupportsOrder(aAcct, BuilderType.FinSepaDirectDebitIndicationListBuilder))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Downloads direct debit advice entries for an account.
        /// </summary>
        /// <returns>Success flag.</returns>
        protected override OnlineContactResult OnDownloadDirectDebitAdvice(Acct aAcct, ICollection<AcctStmtEntry> vEntries)
        {
            // Returns NotSupportedContinue when the indication list order is not supported.
            // Otherwise it returns the result of that single order.
            OnlineContactResult eResult = OnlineContactResult.NotSupportedContinue;

            FinSepaDirectDebitIndicationListBuilder aDirDebIndListBuilder =
                (FinSepaDirectDebitIndicationListBuilder)_GetBuilder(BuilderType.FinSepaDirectDebitIndicationListBuilder);

            if (_SupportsOrder(aAcct, aDirDebIndListBuilder))
            {
                FinAcct aFinAcct = _GetFinAcct(aAcct);

                // Both dates are passed as SwiftDate.NullDate, so no date range is sent for the
                // indication list.
                FinSepaDirectDebitIndicationList aDirDebIndList = aDirDebIndListBuilder.Build(
                    aFinAcct,
                    SwiftDate.NullDate,
                    SwiftDate.NullDate, 0, null);

                eResult = _ExecuteDownloadOrder(aDirDebIndList, DOWNLOADSTATUSTHRESHOLD);

                if (eResult == OnlineContactResult.SuccessContinue)
                {
                    if (aDirDebIndList.DirectDebitIndications != null)
                    {
                        foreach (FinSepaDirectDebitIndication aDirDebInd in
                            aDirDebIndList.DirectDebitIndications)
                        {
                            // Rejected indications are dropped without trace. Unrejected ones
                            // lacking a creditor ID, mandate ID, order ID or entry date are
                            // dropped with a trace line.
                            if (!aDirDebInd.Rejected)
                            {
                                if (String.IsNullOrEmpty(aDirDebInd.CreditorId) ||
                                    String.IsNullOrEmpty(aDirDebInd.MandateId) ||
                                    String.IsNullOrEmpty(aDirDebInd.OrderID) ||
                                    aDirDebInd.EntryDate.IsNull)
                                {
                                    Trace.WriteLine(
                                        "OnDownloadDirectDebitAdvice: Ignoring incomplete HIDSB!");
                                }
                                else
                                {
                                    // Each accepted indication becomes an Information-status debit
                                    // entry for aAcct. It is added to vEntries, not booked.
                                    AcctStmtEntry aEntry = new AcctStmtEntry(aAcct.Model);

                                    aEntry.Acct = aAcct;
                                    aEntry.BookingStatus = AcctStmtEntryStatus.Information;
                                    // The payee account is null when the indication carries no
                                    // creditor account.
                                    aEntry.PayeePayerAcctNo = aDirDebInd.CreditorAcct?.IBAN;
                                    aEntry.PayeePayerName = aDirDebInd.CreditorName;
                                    aEntry.CreditorId = aDirDebInd.CreditorId;
                                    aEntry.EntryDate = aDirDebInd.EntryDate;
                                    aEntry.ValueDate = aDirDebInd.ValueDate;
                                    aEntry.Debit = true;
                                    aEntry.Amount = aDirDebInd.Amount.Value;
                                    aEntry.CurrencyCode = aDirDebInd.Amount.Currency;
                                    aEntry.PaymtPurpose = new SwiftTextLines(
                                        aDirDebInd.PaymtPurpose);
                                    aEntry.EndToEndId = aDirDebInd.EndToEndId;
                                    aEntry.MandateId = aDirDebInd.MandateId;
                                    // The order ID, entry date and entry time are also kept in
                                    // dedicated indication fields on the entry, besides the
                                    // general EntryDate.
                                    aEntry.DirDebIndOrderID = aDirDebInd.OrderID;
                                    aEntry.DirDebIndEntryDate = aDirDebInd.EntryDate;
                                    aEntry.DirDebIndEntryTime = aDirDebInd.EntryTime;

                                    vEntries.Add(aEntry);
                                }
                            }
                        }
                    }
                }
            }

            return eResult;
        }


        #endregion


        #region Downloading statements from specific orders


        /// <summary>
        /// Parses every booked and every non-booked camt buffer into vEntries. aBookedBalance ends
        /// as the closing balance of the last booked buffer, or null.
        /// </summary>
        OnlineContactResult _OnDownloadEntriesHKCAZ(FinCamtStatementBuilder aCamtStatementBuilder, FinAcct aFinAcct, Acct aAcct, SwiftDate tFromDate, SwiftDate tToDate, List<AcctStmtEntry> vEntries, out SwiftBalance aBookedBalance)
        {
            aBookedBalance = null;

            FinCamtStatement vCamtStmt = aCamtStatementBuilder.Build(aFinAcct, tFromDate, tToDate);
            OnlineContactResult eResult = _ExecuteDownloadOrder(vCamtStmt, DOWNLOADSTATUSTHRESHOLD);

            if (eResult == OnlineContactResult.SuccessContinue)
            {
                foreach (FinByteBuffer aCamtBuffer in vCamtStmt.BookedTransBuffers)
                {
                    SepaStatement aSepaStmt = _ParseCamtStatement(aCamtBuffer);
                    // Booked transactions use default dates and false flags. Non-booked ones below
                    // use the full DateTime range and true flags, so both kinds are converted
                    // differently by Model.ConvertCamtStmt.
                    Model.ConvertCamtStmt(aSepaStmt, vEntries, default(DateTime), default(DateTime), false, false);
                    aBookedBalance = Model.FindClosingBalance(aSepaStmt);
                }

                foreach (FinByteBuffer aCamtBuffer in vCamtStmt.NonbookedTransBuffers)
                {
                    SepaStatement aSepaStmt = _ParseCamtStatement(aCamtBuffer);
                    Model.ConvertCamtStmt(aSepaStmt, vEntries, DateTime.MinValue, DateTime.MaxValue, true, true);
                }

                // A non-empty ScrollRef in the status segment clears the balance. A balance is
                // therefore reported only when the response carries no scroll reference.
                if (!String.IsNullOrEmpty(vCamtStmt.StatusSegment?.ScrollRef))
                    aBookedBalance = null;
            }

            return eResult;
        }


        /// <summary>
        /// Wraps the buffer's slice (Offset, Length) in a read-only MemoryStream over the same
        /// array, parses it as a SEPA document and returns the statement. The cast throws
        /// InvalidCastException if the message is not a bank-to-customer message.
        /// </summary>
        private static SepaStatement _ParseCamtStatement(FinByteBuffer aCamtBuffer)
        {
            MemoryStream aCamtStream = new MemoryStream(
                aCamtBuffer.Bytes, aCamtBuffer.Offset, aCamtBuffer.Length, false);

            SepaDocument aCamtDoc = SepaDocument.NewDocument(aCamtStream);
            aCamtStream.Close();

            return ((SepaBankToCustomerMessage)aCamtDoc.Message).Statement;
        }


        /// <summary>
        /// Downloads MT940 movements and converts booked statements and non-booked interim reports
        /// into vEntries. A parse error in the booked part turns the result into ErrorContinue and
        /// imports nothing. A parse error in the non-booked part is only logged, and the booked
        /// entries are still imported.
        /// </summary>
        OnlineContactResult _OnDownloadEntriesHKKAZ(FinAcctMvmtsSpecifiedPeriodBuilder aAcctMvmtsBuilder, FinAcct aFinAcct, Acct aAcct, SwiftDate tFromDate, SwiftDate tToDate, List<AcctStmtEntry> vEntries, out SwiftBalance aBookedBalance)
        {
            aBookedBalance = null;
            OnlineContactResult eResult;

            FinAcctMvmtsSpecifiedPeriod vAcctMvmts =
                aAcctMvmtsBuilder.Build(
                    aFinAcct,
                    false,
                    tFromDate,
                    tToDate, 0, null);

            eResult = _ExecuteDownloadOrder(vAcctMvmts, DOWNLOADSTATUSTHRESHOLD);

            if (eResult == OnlineContactResult.SuccessContinue)
            {
                SwiftStatement[] aSwiftStatements = null;
                SwiftInterimTransRept[] aSwiftReceipts = null;

                try
                {
                    aSwiftStatements = vAcctMvmts.GetBooked();
                }
                catch (SwiftException aExcp)
                {
                    App.Singleton.Logging.Exception(aExcp, "OnDownloadStatement");
                    // The booked data could not be read, so the user sees a fatal docket message
                    // and no entries or balance are taken from this response.
                    Script.DocketAppend(OnlineDocketIcon.Fatal, Txt.Get("OnlineContactFinTS_BadMt940"));
                    aSwiftStatements = null;
                    eResult = OnlineContactResult.ErrorContinue;
                }

                if (eResult == OnlineContactResult.SuccessContinue)
                {
                    try
                    {
                        aSwiftReceipts = vAcctMvmts.GetNonbooked();
                    }
                    catch (SwiftException aExcp)
                    {
                        App.Singleton.Logging.Exception(aExcp, "OnDownloadStatement");
                        aSwiftReceipts = null;
                    }

                    aBookedBalance = null;

                    if (aSwiftStatements != null)
                    {
                        // Each statement's converted closing balance overwrites the previous one,
                        // so the last statement's balance is kept.
                        foreach (SwiftStatement aSwiftStatement in aSwiftStatements)
                            aBookedBalance = ImportExportMT940.ConvertSwiftStmt(Model, aSwiftStatement, aAcct.CurrencyCode, vEntries);
                    }

                    if (aSwiftReceipts != null)
                    {
                        foreach (SwiftInterimTransRept aSwiftReceipt in aSwiftReceipts)
                            ImportExportMT940.ConvertSwiftRept(Model, aSwiftReceipt, aAcct.CurrencyCode, vEntries);
                    }

                    // As in the camt route, a scroll reference in the status segment discards the
                    // balance.
                    if (!String.IsNullOrEmpty(vAcctMvmts.StatusSegment?.ScrollRef))
                        aBookedBalance = null;
                }
            }

            return eResult;
        }


        /// <summary>
        /// Converts credit card movements into entries, looking the card up by aAcct.AcctNo. The
        /// balance is taken from the response only when the status segment has no scroll reference.
        /// </summary>
        OnlineContactResult _OnDownloadEntriesDKKKU(FinCreditCardMvmtsBuilder aCreditCardMvmtsBuilder, FinAcct aFinAcct, Acct aAcct, SwiftDate tFromDate, SwiftDate tToDate, List<AcctStmtEntry> vEntries, out SwiftBalance aBookedBalance)
        {
            aBookedBalance = null;
            OnlineContactResult eResult;
            string sAcctNo = aAcct.AcctNo;

            FinCreditCardMvmts vCreditCardMvmts = aCreditCardMvmtsBuilder.Build(
                aFinAcct, sAcctNo, tFromDate, tToDate);

            eResult = _ExecuteDownloadOrder(vCreditCardMvmts, DOWNLOADSTATUSTHRESHOLD);

            if (eResult == OnlineContactResult.SuccessContinue)
            {
                foreach (FinCreditCardMvmt aMovement in vCreditCardMvmts.CreditCardMvmts)
                {
                    SwiftDate tBookingDate = aMovement.BookingDate;
                    SwiftDate tValueDate = aMovement.ValueDate;

                    // When the booking date differs from the value date but equals the settlement
                    // date, the value date becomes the entry date. For example, value day 3,
                    // booking day 10 and settlement day 10 give an entry dated day 3.
                    if (tBookingDate != tValueDate && tBookingDate == aMovement.SettlementDate)
                    {
                        tBookingDate = tValueDate;
                    }

                    AcctStmtEntry aEntry = new AcctStmtEntry(Model);
                    aEntry.EntryDate = tBookingDate;
                    aEntry.ValueDate = tValueDate;
                    aEntry.TransactionDate = aMovement.ReceiptDate.ToDateTime();
                    // DecValue keeps the sign of the booked amount, while the instructed amount
                    // below is stored as an absolute value.
                    aEntry.DecValue = aMovement.BookedAmount.Value;
                    aEntry.CurrencyCode = aMovement.BookedAmount.Currency;
                    aEntry.PayeePayerName = aMovement.MerchantName;

                    SwiftTextLines aPaymtPurpose = new SwiftTextLines(aMovement.TransactionText);

                    // The original amount is stored only when it differs from the booked amount,
                    // as judged by the amount type's != operator.
                    if (aMovement.OriginalAmount != aMovement.BookedAmount)
                    {
                        aEntry.InstructedAmount = Math.Abs(aMovement.OriginalAmount.Value);
                        aEntry.InstructedAmountCurrencyCode = aMovement.OriginalAmount.Currency;
                    }

                    // The cash and foreign charge texts are appended after the transaction text,
                    // and the terminal ID comes last when present.
                    aPaymtPurpose.AddLine(aMovement.CashChargeInfo);
                    aPaymtPurpose.AddLine(aMovement.ForeignChargeInfo);

                    if (!String.IsNullOrEmpty(aMovement.TerminalID))
                        aPaymtPurpose.AddLine(Txt.Format("OnlineContactFinTS_TerminalID", aMovement.TerminalID));

                    aEntry.PaymtPurpose = aPaymtPurpose;
                    vEntries.Add(aEntry);
                }

                if (String.IsNullOrEmpty(vCreditCardMvmts.StatusSegment?.ScrollRef))
                    aBookedBalance = vCreditCardMvmts.Balance;
            }

            return eResult;
        }


        /// <summary>
        /// Runs the info order first and returns its result at once on failure. Then one movements
        /// order is sent per contract, using that contract's AcctType. All movements go into
        /// vEntries, and the closing balances of the contracts are summed into aBookedBalance.
        /// </summary>
        OnlineContactResult _OnDownloadEntriesDKBUM(FinBuildingSavingsInfosBuilder aBuildingSavingsInfosBuilder, FinBuildingSavingsMvmtsBuilder aBuildingSavingsMvmtsBuilder, FinAcct aFinAcct, Acct aAcct, SwiftDate tFromDate, SwiftDate tToDate, List<AcctStmtEntry> vEntries, out SwiftBalance aBookedBalance)
        {
            aBookedBalance = null;
            OnlineContactResult eResult;

            FinBuildingSavingsInfos vBuildingSavingsInfos = aBuildingSavingsInfosBuilder.Build(aFinAcct, 0, null);

            eResult = _ExecuteDownloadOrder(vBuildingSavingsInfos, DOWNLOADSTATUSTHRESHOLD);

            if (eResult != OnlineContactResult.SuccessContinue)
                return eResult;

            foreach (FinBuildingSavingsInfo aBuildingSavings in vBuildingSavingsInfos.BuildingSavingsInfos)
            {
                FinBuildingSavingsMvmts aBuildingSavingsMvmts = aBuildingSavingsMvmtsBuilder.Build(aFinAcct, aBuildingSavings.AcctType, 0, null);

                // eResult is overwritten for each contract and the loop does not stop on failure,
                // so the returned result is that of the last contract.
                eResult = _ExecuteDownloadOrder(aBuildingSavingsMvmts, DOWNLOADSTATUSTHRESHOLD);

                if (eResult == OnlineContactResult.SuccessContinue)
                {
                    foreach (FinBuildingSavingsMvmt aMovement in aBuildingSavingsMvmts.BuildingSavingsMvmts)
                    {
                        AcctStmtEntry aEntry = new AcctStmtEntry(Model);
                        aEntry.EntryDate = aMovement.EntryDate;
                        aEntry.ValueDate = aMovement.ValueDate;
                        aEntry.DecValue = aMovement.EntryAmount.Value;
                        aEntry.CurrencyCode = aMovement.EntryAmount.Currency;
                        aEntry.AppendPaymtPurpose(aMovement.EntryText);

                        vEntries.Add(aEntry);
                    }

                    // A contract whose response has a scroll reference adds no balance, so the sum
                    // covers only the other contracts.
                    if (String.IsNullOrEmpty(aBuildingSavingsMvmts.StatusSegment?.ScrollRef))
                    {
                        // Summ up the closing balances (of the individual contracts) to simulate a common account closing balance:
                        SwiftBalance closingSavingsBalance = aBuildingSavingsMvmts.ClosingBalance;

                        if (closingSavingsBalance != null)
                        {
                            // The first contract's balance object is used directly and later
                            // contracts are added into it in place. The date moves to the latest
                            // one: 1000 on day 5 plus 250 on day 7 gives 1250 dated day 7.
                            if (aBookedBalance == null)
                            {
                                aBookedBalance = aBuildingSavingsMvmts.ClosingBalance;
                            }
                            else
                            {
                                aBookedBalance.Add(closingSavingsBalance.DecValue);

                                if (closingSavingsBalance.Date > aBookedBalance.Date)
                                    aBookedBalance.Date = closingSavingsBalance.Date;
                            }
                        }
                    }
                }
            }

            return eResult;
        }


        #endregion


        #region Downloading files


        /// <summary>
        /// Determines what type of files this online contact supports.
        /// </summary>
        /// <returns>Support flags.</returns>
        public override OnlineContactAcctFileSupport SupportsFiles(Acct aAcct)
        {
            // Collects flags from several builders with OR. PDF, camt (business edition only),
            // plain statement and PDF credit card statements set Current. Builders that allow
            // statement numbers add Request. The list, document and mail orders set Directory.
            OnlineContactAcctFileSupport eSupport = OnlineContactAcctFileSupport.None;

            FinAcctStmtPdfBuilder aAcctStmtPdfBuilder =
                (FinAcctStmtPdfBuilder)_GetBuilder(BuilderType.FinAcctStmtPdfBuilder);

            if (_SupportsOrder(aAcct, aAcctStmtPdfBuilder))
            {
                eSupport |= OnlineContactAcctFileSupport.Current;

                if (aAcctStmtPdfBuilder.StmtNoAllowed)
                    eSupport |= OnlineContactAcctFileSupport.Request;
            }

            if (ModelOEM.Business)
            {
                FinAcctStmtCamtBuilder aAcctStmtCamtBuilder =
                    (FinAcctStmtCamtBuilder)_GetBuilder(BuilderType.FinAcctStmtCamtBuilder);

                if (_SupportsOrder(aAcct, aAcctStmtCamtBuilder))
                {
                    eSupport |= OnlineContactAcctFileSupport.Current;

                    if (aAcctStmtCamtBuilder.StmtNoAllowed)
                        eSupport |= OnlineContactAcctFileSupport.Request;
                }
            }

            FinAcctStmtBuilder aAcctStmtBuilder =
                (FinAcctStmtBuilder)_GetBuilder(BuilderType.FinAcctStmtBuilder);

            if (_SupportsOrder(aAcct, aAcctStmtBuilder))
            {
                eSupport |= OnlineContactAcctFileSupport.Current;

                if (aAcctStmtBuilder.StmtNoAllowed)
                    eSupport |= OnlineContactAcctFileSupport.Request;
            }

            if (_SupportsOrder(aAcct, BuilderType.FinAcctStmtListBuilder))
                eSupport |= OnlineContactAcctFileSupport.Directory;

            if (_SupportsOrder(aAcct, BuilderType.FinDocListBuilder) &&
                _SupportsOrder(aAcct, BuilderType.FinDocReqBuilder))
            {
                eSupport |= OnlineContactAcctFileSupport.Directory;
            }

            FinCreditCardStmtBuilder aCreditCardStmtBuilder =
                (FinCreditCardStmtBuilder)_GetBuilder(BuilderType.FinCreditCardStmtBuilder);

            // A credit card statement builder counts only when its format is PDF.
            if (_SupportsOrder(aAcct, aCreditCardStmtBuilder))
            {
                if (aCreditCardStmtBuilder.StmtFormat == FinAcctStmtFormat.PDF)
                    eSupport |= OnlineContactAcctFileSupport.Current;
            }

            if (_SupportsOrder(aAcct, BuilderType.FinCreditCardStmtListBuilder))
                eSupport |= OnlineContactAcctFileSupport.Directory;

            if (_SupportsOrder(aAcct, BuilderType.FinMailListBuilder) &&
                _SupportsOrder(aAcct, BuilderType.FinMailDownloadBuilder))
            {
                eSupport |= OnlineContactAcctFileSupport.Directory;
            }

            return eSupport;
        }


        /// <summary>
        /// Downloads directory of account files from this online contact.
        /// </summary>
        /// <returns>Success flag.</returns>
        protected override OnlineContactResult OnDownloadFileDirectory(
            Acct aAcct,
            out AcctFile[] vFiles)
        {
            // Runs up to four list orders in turn (statement list, credit card statement list,
            // document list, mail list), all collecting into one list. A result that asks for
            // disconnection stops the later orders. The returned result is that of the last order
            // run, so an earlier error can be replaced by a later success.
            OnlineContactResult eResult = OnlineContactResult.NotSupportedContinue;
            List<AcctFile> aAcctFileList = new List<AcctFile>();
            bool bDisconnect = false;
            vFiles = null;

            FinAcctStmtListBuilder aAcctStmtListBuilder =
                (FinAcctStmtListBuilder)_GetBuilder(BuilderType.FinAcctStmtListBuilder);

            if (_SupportsOrder(aAcct, aAcctStmtListBuilder))
            {
                eResult = _OnDownloadFilesHKKAU(aAcctStmtListBuilder, aAcct, aAcctFileList);
                bDisconnect = eResult.ShallDisconnect();
            }

            if (!bDisconnect)
            {
                FinCreditCardStmtListBuilder aCreditCardStmtListBuilder =
                    (FinCreditCardStmtListBuilder)_GetBuilder(BuilderType.FinCreditCardStmtListBuilder);

                if (_SupportsOrder(aAcct, aCreditCardStmtListBuilder))
                {
                    eResult = _OnDownloadFilesDKKAU(aCreditCardStmtListBuilder, aAcct, aAcctFileList);
                    bDisconnect = eResult.ShallDisconnect();
                }
            }

            if (!bDisconnect)
            {
                FinDocListBuilder aDocListBuilder =
                    (FinDocListBuilder)_GetBuilder(BuilderType.FinDocListBuilder);

                if (_SupportsOrder(aAcct, aDocListBuilder))
                {
                    eResult = _OnDownloadFilesHKFDL(aDocListBuilder, aAcct, aAcctFileList);
                    bDisconnect = eResult.ShallDisconnect();
                }
            }

            if (!bDisconnect)
            {
                FinMailListBuilder aMailListBuilder =
                    (FinMailListBuilder)_GetBuilder(BuilderType.FinMailListBuilder);

                if (_SupportsOrder(aAcct, aMailListBuilder))
                {
                    eResult = _OnDownloadFilesHKPOF(aMailListBuilder, aAcct, aAcctFileList);
                }
            }

            // vFiles is always a non-null array on return, holding whatever the orders that ran
            // have collected, possibly nothing.
            vFiles = aAcctFileList.ToArray();

            return eResult;
        }


        /// <summary>
        /// Downloads an account file from this online contact.
        /// </summary>
        /// <returns>Success flag.</returns>
        protected override OnlineContactResult OnDownloadFile(
            AcctFile aFileRequest,
            out AcctFile aFileResponse)
        {
            // A single-file request must yield exactly one file. No file or several files turn a
            // success into ErrorContinue with a null response.
            AcctFile[] vRespFiles;
            OnlineContactResult eResult = _DownloadFiles(aFileRequest.Acct, aFileRequest, out vRespFiles);

            aFileResponse = null;

            if (eResult == OnlineContactResult.SuccessContinue)
            {
                if (vRespFiles != null && vRespFiles.Length == 1)
                    aFileResponse = vRespFiles[0];
                else
                    eResult = OnlineContactResult.ErrorContinue;
            }

            return eResult;
        }


        /// <summary>
        /// Downloads account files from this online contact.
        /// </summary>
        /// <returns>Success flag.</returns>
        protected override OnlineContactResult OnDownloadFiles(Acct aAcct, out AcctFile[] vFiles)
        {
            // A null request asks _DownloadFiles for every available file of the account rather
            // than one specific file.
            return _DownloadFiles(aAcct, null, out vFiles);
        }


        /// <summary>
        /// Acknowledges receipt of an account file to the financial institute.
        /// </summary>
        /// <returns>Success flag.</returns>
        protected override OnlineContactResult OnAcknowledgeFile(Acct aAcct, AcctFile aFile)
        {
            // The acknowledge token is stored in the file as Base64. Convert.FromBase64String
            // throws for null or malformed text. NotSupportedContinue is returned when no
            // acknowledgement builder exists.
            FinOrder aAcknowledgeOrder = _BuildAcknowledgeOrder(
                aAcct, Convert.FromBase64String(aFile.AcknowledgeToken));

            if (aAcknowledgeOrder == null)
                return OnlineContactResult.NotSupportedContinue;

            return _ExecuteDownloadOrder(aAcknowledgeOrder, 0);
        }


        /// <summary>
        /// Rebuilds an acknowledgement order from stored order XML. The XML must start with the
        /// order's tag, and an AcknowledgeToken element holding Base64 must come next, or the
        /// XmlReader calls throw.
        /// </summary>
        FinOrder _BuildAcknowledgeOrder(Acct aAcct, OutboxOrder aFinOrder)
        {
            // Restore attributes ...
            XmlNodeReader aXmlReader = new XmlNodeReader(aFinOrder.OrderData);
            aXmlReader.ReadStartElement(aFinOrder.OrderTag);

            string sAcknowledgeToken = aXmlReader.ReadElementString("AcknowledgeToken");

            // Create order ...
            aXmlReader.Close();

            return _BuildAcknowledgeOrder(aAcct, Convert.FromBase64String(sAcknowledgeToken));
        }


        /// <summary>
        /// Wraps the token bytes in a FinByteBuffer and builds the order. Returns null when no
        /// acknowledgement builder exists. Only the builder's presence is checked here, not its
        /// IsSupported flag.
        /// </summary>
        FinOrder _BuildAcknowledgeOrder(Acct aAcct, byte[] vbAcknowledgeToken)
        {
            FinOrderBuilder aOrderBuilder = null;
            FinOrder aFinAcknowledgeOrder = null;
            FinByteBuffer aAcknowledgeToken = new FinByteBuffer(vbAcknowledgeToken);

            aOrderBuilder = _GetBuilder(BuilderType.FinAcknowledgementBuilder);

            if (aOrderBuilder != null)
                aFinAcknowledgeOrder = ((FinAcknowledgementBuilder)aOrderBuilder).Build(aAcknowledgeToken);

            return aFinAcknowledgeOrder;
        }


        #endregion
    }
}
