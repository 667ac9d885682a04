/*
 * Turns banking-server data into the application's model objects for one online contact. Pending
 * signature orders become pay checks with splits, SEPA draft orders and whitelist entries become
 * payees, and holdings and securities statements become portfolio items and transactions. The
 * download paths ask _SupportsOrder whether a builder applies, build an order, run it through
 * _ExecuteDownloadOrder, and read the order's result data only when that returns SuccessContinue.
 * Change PIN and TAN generator sync share one pattern: set Script for logging, create the banking
 * object, run the dialog, then dispose the banking object and clear Script in finally. A nested
 * class keeps a customer system ID per contact GUID in the app settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using Galvira.AppBase;
using Galvira.EBICS;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Swift.SecuritiesMarkets;

namespace Galvira.FinModel {
    public partial class OnlineContactFinTS : OnlineContact, IOnlineContactPersist {

        /// <summary>
        /// Stores and reads the customer system ID in the app settings, under one setting per
        /// contact GUID.
        /// </summary>
        private class OnlineContactCustSys : IFinCustomerSystem {
            /// <summary>
            /// Settings store passed in at construction; every read, write and delete goes through
            /// it.
            /// </summary>
            IAppSettings m_aSettings;

            public OnlineContactCustSys(IAppSettings aSettings) {
                m_aSettings = aSettings;
            }

            /// <summary>
            /// Returns whatever the settings hold under the contact's key; what comes back for a
            /// missing key depends on GetValue.
            /// </summary>
            public string RetrieveCustSysId(Guid tContactGuid) {
                return m_aSettings.GetValue(_GetSettingName(tContactGuid));
            }

            public void StoreCustSysId(Guid tContactGuid, string sCustSysID) {
                // A null or empty ID deletes the setting instead of storing an empty value, so
                // clearing the ID removes the entry.
                if (string.IsNullOrEmpty(sCustSysID)) {
                    m_aSettings.DeleteValue(_GetSettingName(tContactGuid));
                } else {
                    m_aSettings.SetValue(_GetSettingName(tContactGuid), sCustSysID);
                }
            }

            private static string _GetSettingName(Guid tContactGuid) {
                // The "N" format writes the GUID as 32 hex digits without hyphens, so each contact
                // gets a fixed prefix plus its 32-character GUID as its key.
                return "OnlineContactCustSys_" + tContactGuid.ToString("N");
            }
        }  // end class OnlineContactCustSys


        /// <summary>
        /// Builds an AcctPayCheck from a pending distributed-signature order. It fills
        /// EbicsOrderDetails from the order info and its SEPA document, appends one split per SEPA
        /// transaction to the caller's list, then attaches the details and the raw order segment
        /// bytes. The splits point to the pay check only through its OID, so the caller has to keep
        /// the returned pay check and the added splits together.
        /// </summary>
        private AcctPayCheck _ConvertOrderInfo(Acct aAcct, FinDistHvbOrderInfo aOrderInfo, IList<AcctPayCheckSplit> vPayCheckSplits) {
            // Runs the pattern over AdditionalInformation and returns capture group 1, or null
            // when nothing matches; it is only called after AdditionalInformation was checked for
            // null.
            string __Extract(string sRegex) {
                Regex re = new Regex(sRegex);
                Match m = re.Match(aOrderInfo.AdditionalInformation);
                if (!m.Success) {
                    return null;
                }
                return m.Groups[1].Value;
            }

            EbicsOrderDetails aOrderDetails = new EbicsOrderDetails();
            AcctPayCheck aPayCheck = new AcctPayCheck(aAcct);

            aOrderDetails.OrderID = aOrderInfo.OrderID;
            aOrderDetails.DisplayFile = aOrderInfo.AdditionalInformation;
            // Signature counts start as fixed values here; the SHA-256 order hash below becomes
            // the data digest.
            aOrderDetails.NumSigDone = 0;
            aOrderDetails.NumSigRequired = 1;
            aOrderDetails.DataDigest = new EbicsDataBuffer(aOrderInfo.GetOrderHash(FinHash.Sha256));

            // Without a SEPA document only the order ID, display text and digest are filled, and
            // no splits are added.
            SepaDocument sepaDocument = aOrderInfo.GetOrderSepaDocument();
            if (sepaDocument != null) {
                // The cast expects a payment initiation message; any other message type throws
                // InvalidCastException.
                SepaPaymentInitiation msgPaymentInitiation =
                    (SepaPaymentInitiation)sepaDocument.Message;
                // Only the first payment information block supplies the batch reference, date,
                // source IBAN and splits; later blocks are not read.
                SepaPaymentInformation paymentInformation =
                    msgPaymentInitiation.PaymentInformations[0];
                aOrderDetails.FirstOrderPartyInfo = msgPaymentInitiation.InitiatingParty.Name;
                aOrderDetails.TotalAmount = msgPaymentInitiation.ControlSum;
                aOrderDetails.TotalOrders = msgPaymentInitiation.NumberOfTransactions;
                // The details currency is set to EUR whatever the transactions say; each split
                // keeps its own currency code.
                aOrderDetails.Currency = "EUR";
                aOrderDetails.BatchReference = paymentInformation.PaymentInformationIdentification;

                // These start as sentinels: if the message is neither a credit transfer nor a
                // direct debit they stay unchanged, so the creation time is used as the scheduled
                // date and no account info is set.
                DateTime dtScheduledDate = DateTime.MinValue;
                SepaIBAN sourceIBAN = SepaIBAN.NullIBAN;
                AcctPayCheckSplit lastSplit = null;
                // Counts the splits added so far; positions are 1-based, so the first transaction
                // gets Position 1.
                int nPosition = 0;
                if (sepaDocument.MessageType == SepaMessageType.CreditTransferPaymentInitiation) {
                    SepaCreditTransferPaymentInformation paymentInfo =
                        (SepaCreditTransferPaymentInformation)paymentInformation;
                    // Credit transfer: money leaves the account, so splits are debits,
                    // counterparties are the creditors and the source account is the debtor IBAN.
                    aOrderDetails.OrderType = "CCT";
                    dtScheduledDate = paymentInfo.RequestedExecutionDate;
                    sourceIBAN = paymentInfo.DebtorAccountIBAN;

                    foreach (SepaCreditTransferTransactionInformation tiPayment
                        in paymentInfo.TransactionInformations) {
                        // Each split is bound to the pay check through the pay check's OID.
                        lastSplit = new AcctPayCheckSplit(Model, aPayCheck.OID);
                        lastSplit.Position = nPosition + 1;
                        lastSplit.Debit = true;
                        lastSplit.Amount = tiPayment.Amount;
                        lastSplit.CurrencyCode = tiPayment.AmountCurrency;
                        lastSplit.PayeePayerName = tiPayment.Creditor.Name;
                        lastSplit.PayeePayerAcctNo = tiPayment.CreditorAccountIBAN.IBAN;
                        lastSplit.PayeePayerBankCode = tiPayment.CreditorAgentBIC.BIC;
                        lastSplit.SetPurposeLines(
                            tiPayment.RemittanceInformationObject.UnstructuredLines);
                        vPayCheckSplits.Add(lastSplit);
                        nPosition++;
                    }  // end foreach
                } else if (sepaDocument.MessageType == SepaMessageType.DirectDebitPaymentInitiation) {
                    SepaDirectDebitPaymentInformation paymentInfo =
                        (SepaDirectDebitPaymentInformation)paymentInformation;
                    // Direct debit: collections credit the account, so splits are not debits,
                    // counterparties are the debtors and the source account is the creditor IBAN.
                    aOrderDetails.OrderType = "CDD";
                    dtScheduledDate = paymentInfo.RequestedCollectionDate;
                    sourceIBAN = paymentInfo.CreditorAccountIBAN;

                    foreach (SepaDirectDebitTransactionInformation tiCollection
                        in paymentInfo.TransactionInformations) {
                        lastSplit = new AcctPayCheckSplit(Model, aPayCheck.OID);
                        lastSplit.Position = nPosition + 1;
                        lastSplit.Debit = false;
                        lastSplit.Amount = tiCollection.Amount;
                        lastSplit.CurrencyCode = tiCollection.AmountCurrency;
                        lastSplit.PayeePayerName = tiCollection.Debtor.Name;
                        lastSplit.PayeePayerAcctNo = tiCollection.DebtorAccountIBAN.IBAN;
                        lastSplit.PayeePayerBankCode = tiCollection.DebtorAgentBIC.BIC;
                        lastSplit.SetPurposeLines(
                            tiCollection.RemittanceInformationObject.UnstructuredLines);
                        vPayCheckSplits.Add(lastSplit);
                        nPosition++;
                    }  // end foreach
                }

                // Checks the count declared in the payment information header, not the number of
                // splits built. With a declared count of 1 the split's name, account, bank code
                // and purpose are copied to the pay check itself; with 3 the pay check gets no
                // payee fields.
                if ((lastSplit != null) && (paymentInformation.NumberOfTransactions == 1)) {
                    // single payment/collection - populate payer and purpose from split:
                    aPayCheck.PayeePayerName = lastSplit.PayeePayerName;
                    aPayCheck.PayeePayerAcctNo = lastSplit.PayeePayerAcctNo;
                    aPayCheck.PayeePayerBankCode = lastSplit.PayeePayerBankCode;
                    aPayCheck.PaymtPurpose = new SwiftTextLines(lastSplit.Purpose);
                }

                // Dates on or before 1 Jan 1999, including the MinValue sentinel, count as unset;
                // for example, an execution date of year 1 falls back to the message creation
                // time.
                if (dtScheduledDate > new DateTime(1999, 1, 1)) {
                    aOrderDetails.ScheduledDate = dtScheduledDate;
                } else {
                    aOrderDetails.ScheduledDate = sepaDocument.Message.CreationDateTime;
                }

                // Account info is only attached when an IBAN was read from the payment
                // information.
                if (!sourceIBAN.IsNull) {
                    EbicsAccountInfo aAccountInfo = new EbicsAccountInfo();
                    aAccountInfo.IBAN = sourceIBAN.IBAN;
                    aOrderDetails.FirstOrderAccountInfo = aAccountInfo;
                }
            }

            aPayCheck.SetOrderDetails(aOrderDetails);
            aPayCheck.Flags = 1;
            // Keeps the raw order segment as a byte array on the pay check.
            aPayCheck.OrderData = aOrderInfo.OrderSegmentBuffer.ToArray();

            // The state becomes OutboxSignatureSent only when at least one signature is done and
            // the done count reaches the required count.
            if (aOrderDetails.NumSigDone != 0 && (aOrderDetails.NumSigDone >= aOrderDetails.NumSigRequired)) {
                aPayCheck.State = AcctPayCheckState.OutboxSignatureSent;
            }

            if (aOrderInfo.AdditionalInformation != null) {
                // Captures the digits that follow "eingereicht von", optional spaces, a colon and
                // one whitespace character.
                string sOriginatingUser = __Extract("eingereicht von\\s*:\\s(\\d+)");
                // Captures a timestamp of the form dd.MM.yyyy HH:mm:ss after "eingereicht am"; the
                // later parse decides whether the text is a valid date.
                string sOriginatingDate = __Extract("eingereicht am\\s*:\\s(\\d\\d\\.\\d\\d.\\d\\d\\d\\d \\d\\d:\\d\\d:\\d\\d)");

                // Originator info is only created when a user ID was found; the timestamp is
                // optional.
                if (!string.IsNullOrEmpty(sOriginatingUser)) {   // if initiating user data is available
                    EbicsHVSignerInfo aOriginatorInfo = new EbicsHVSignerInfo("OriginatorInfo");
                    aOriginatorInfo.UserID = sOriginatingUser;

                    // A null provider means the current culture is used, and AssumeLocal reads the
                    // text as local time. If parsing fails, which includes a null string when the
                    // pattern did not match, the timestamp is left unset.
                    if (DateTime.TryParseExact(sOriginatingDate, "dd.MM.yyyy HH:mm:ss", null,
                            System.Globalization.DateTimeStyles.AssumeLocal, out DateTime dt)) {
                        aOriginatorInfo.Timestamp = dt;
                    }

                    aOrderDetails.OriginatorInfo = aOriginatorInfo;
                }
            }

            return aPayCheck;
        }


        // ----- Payees -----


        public override bool SupportsPayees(Acct aAcct) {
            // Before the contact is synchronised this answers true without checking builders;
            // after synchronisation it depends on the SEPA draft order builder alone.
            if (!m_aFinContact.IsSynchronised) {
                return true;
            }

            if (_SupportsOrder(aAcct, BuilderType.FinSepaDraftOrderBuilder)) {
                return true;
            }

            return false;  // false means we're sure there's nothing to support
        }

        /// <summary>
        /// Payees come only from the bank's SEPA draft orders. The out array is built from the list
        /// even when the download fails, so callers get an empty array rather than null.
        /// </summary>
        protected override OnlineContactResult OnDownloadPayees(Acct aAcct, out Payee[] vPayees) {
            List<Payee> aPayeeList = new List<Payee>();
            // The out parameter must be assigned before the call below; it is replaced once the
            // helper returns.
            vPayees = null;

            OnlineContactResult eResult = _DownloadSepaDraftOrders(aAcct, aPayeeList);

            vPayees = aPayeeList.ToArray();
            return eResult;
        }

        private OnlineContactResult _DownloadSepaDraftOrders(
            Acct aAcct, IList<Payee> aPayeeList) {

            // Returned unchanged when the account does not support draft orders.
            OnlineContactResult eResult = OnlineContactResult.NotSupportedContinue;
            FinSepaDraftOrderBuilder aBuilder =
                (FinSepaDraftOrderBuilder)_GetBuilder(BuilderType.FinSepaDraftOrderBuilder);

            if (_SupportsOrder(aAcct, aBuilder)) {
                FinAcct aFinAcct = _GetFinAcct(aAcct);
                FinSepaDraftOrderList aOrder = aBuilder.Build(aFinAcct, null, 0);
                eResult = _ExecuteDownloadOrder(aOrder, 9900);

                // Drafts are read only on SuccessContinue; otherwise the list is left as it was
                // and the result is passed back.
                if (eResult == OnlineContactResult.SuccessContinue) {
                    foreach (FinSepaRemitt aDraft in aOrder.DraftOrders) {
                        // A draft whose document does not have the expected credit-transfer shape
                        // fails the casts or indexing and is skipped by the empty catch, while the
                        // remaining drafts are still read.
                        try {
                            Payee aPayee = new Payee(Model, PayeeTypes.Payee);
                            // Only the first payment information block and its first transaction
                            // are used for each draft.
                            SepaCreditTransferTransactionInformation sepaDraft =
                                (SepaCreditTransferTransactionInformation)(
                                (SepaCreditTransferPaymentInformation)
                                ((SepaPaymentInitiation)aDraft.SepaDocument.Message)
                                .PaymentInformations[0])
                                .TransactionInformations[0];
                            aPayee.Name = sepaDraft.Creditor.Name;
                            aPayee.IBAN = sepaDraft.CreditorAccountIBAN.IBAN;
                            aPayee.BIC = sepaDraft.CreditorAgentBIC.BIC;
                            aPayee.PurposeText = sepaDraft.RemittanceInformation;
                            // The SEPA end-to-end ID is stored as the payee's customer number.
                            aPayee.CustomerNumber = sepaDraft.EndToEndId;
                            aPayee.Amount = sepaDraft.Amount;
                            aPayee.CurrencyCode = sepaDraft.AmountCurrency;
                            aPayeeList.Add(aPayee);
                        } catch {
                        }
                    }
                }
            }

            return eResult;
        }

        /// <summary>
        /// Same pattern as the draft-order download, for whitelist entries; there is no try/catch
        /// here, so an exception while mapping an entry ends the method.
        /// </summary>
        private OnlineContactResult _DownloadWhitelist(Acct aAcct, IList<Payee> aPayeeList) {
            OnlineContactResult eResult = OnlineContactResult.NotSupportedContinue;
            FinWhitelistListBuilder aBuilder =
                (FinWhitelistListBuilder)_GetBuilder(BuilderType.FinWhitelistListBuilder);

            if (_SupportsOrder(aAcct, aBuilder)) {
                FinAcct aFinAcct = _GetFinAcct(aAcct);
                FinWhitelistListOrder aOrder = aBuilder.Build(aFinAcct);
                eResult = _ExecuteDownloadOrder(
                    aOrder, 9900);

                if (eResult == OnlineContactResult.SuccessContinue) {
                    foreach (FinWhitelistEntry aWlEntry in aOrder.Whitelist) {
                        Payee aPayee = new Payee(Model, PayeeTypes.Payee);
                        aPayee.NameSupplemental = aWlEntry.EntryCaption;
                        aPayee.Name = aWlEntry.PayeeName;
                        // An entry without a payee account gets null IBAN and BIC through the
                        // null-conditional access.
                        aPayee.IBAN = aWlEntry.PayeeAcct?.IBAN;
                        aPayee.BIC = aWlEntry.PayeeAcct?.BIC;
                        aPayeeList.Add(aPayee);
                    }
                }
            }

            return eResult;
        }


        // ----- Management: Change Pin


        public bool SupportsChangePin {
            get {
                // Requires a PIN/TAN contact and a change-PIN builder; the support check is made
                // with a null account.
                return m_aFinContact.IsPinTan
                    && _SupportsOrder(null, BuilderType.FinChangePinBuilder);
            }
        }

        public bool ChangePin(OnlineScript aScript) {
            // When unsupported it returns false without creating a banking object or contacting
            // the bank.
            if (!SupportsChangePin) {
                return false;
            }

            FinDialogResult aResult = null;
            // Script receives the dialog log only for the length of this call; finally sets it
            // back to null.
            Script = aScript;   // logging to aScript

            try {
                SetupAttestationHeader();

                // A banking object is created for this call alone and disposed in finally, also
                // after an exception.
                _InvokeCreateBanking();
                aResult = m_aBanking.ChangePin();
                _AppendDialogResult(aResult);
            } catch (Exception ex) {
                App.Singleton.Logging.Exception(ex, "ChangePin");
                Script.DocketAppend(OnlineDocketIcon.Fatal, ex.Message);
                // A failure becomes a FinDialogResult built from the exception, so aResult is set
                // at the return below on both paths.
                aResult = new FinDialogResult(ex);
            } finally {
                _DisposeBanking();
                // Script is cleared only after the banking object is disposed.
                Script = null;
            }

            return aResult.IsSuccess;
        }


        // ----- Management: Tan Generator Synchronization


        public bool SupportsTanGeneratorSync {
            get {
                return m_aFinContact.IsPinTan
                    && _SupportsOrder(null, BuilderType.FinTanGeneratorSyncBuilder);
            }
        }

        public bool TanGeneratorSync(OnlineScript aScript) {
            // Same flow as ChangePin: false without a dialog when unsupported, otherwise a single
            // dialog with logging, disposal and Script reset.
            if (!SupportsTanGeneratorSync) {
                return false;
            }

            FinDialogResult aResult = null;
            Script = aScript;   // logging to aScript

            try {
                SetupAttestationHeader();

                _InvokeCreateBanking();
                aResult = m_aBanking.TanGeneratorSync();
                _AppendDialogResult(aResult);
            } catch (Exception ex) {
                App.Singleton.Logging.Exception(ex, "TanGeneratorSync");
                Script.DocketAppend(OnlineDocketIcon.Fatal, ex.Message);
                aResult = new FinDialogResult(ex);
            } finally {
                _DisposeBanking();
                Script = null;
            }

            return aResult.IsSuccess;
        }


        public override bool SupportsPortfolio(Acct aAcct) {
            // Before synchronisation this answers true; after it, either the portfolio list
            // builder or the Deka fund list builder is enough.
            if (!m_aFinContact.IsSynchronised) {
                return true;
            }

            return
                (_SupportsOrder(aAcct, BuilderType.FinPortfListBuilder)
                || _SupportsOrder(aAcct, BuilderType.FinDekaFondsListBuilder));
        }

        /// <summary>
        /// Picks the source from builder support: the Deka fund list is used only when it is
        /// supported and the portfolio list is not. Every other combination, including neither
        /// being supported, requests the portfolio list.
        /// </summary>
        protected override OnlineContactResult OnDownloadPortfolio(Acct aAcct, out AcctPortfItem[] vaItems) {
            vaItems = null;
            FinAcct aFinAcct = _GetFinAcct(aAcct);
            OnlineContactResult eResult = OnlineContactResult.NotSupportedContinue;

            FinDekaFondsListBuilder aDekaBuilder =
                (FinDekaFondsListBuilder)_GetBuilder(BuilderType.FinDekaFondsListBuilder);
            FinPortfListBuilder aPortfListBuilder =
                (FinPortfListBuilder)_GetBuilder(BuilderType.FinPortfListBuilder);

            bool bSupportsDeka = _SupportsOrder(aAcct, aDekaBuilder);
            bool bSupportsPortf = _SupportsOrder(aAcct, aPortfListBuilder);

            if (bSupportsDeka && !bSupportsPortf) {
                // only deka fonds list supported (FinTS1)
                FinDekaFondsList aDekaList =
                    aDekaBuilder.Build(aFinAcct, 0, null);
                eResult = _ExecuteDownloadOrder(aDekaList, DOWNLOADSTATUSTHRESHOLD);

                if (eResult == OnlineContactResult.SuccessContinue) {
                    // Deka entries become holdings through _ImportFondsList; on any other result
                    // vaItems stays null.
                    vaItems = _ImportFondsList(aAcct, aDekaList.DekaFondsList);
                }
            } else {
                FinPortfList aPortfList = aPortfListBuilder.Build(
                    aFinAcct, null, FinExchRateQuality.Unknown, 0, null);
                eResult = _ExecuteDownloadOrder(aPortfList, DOWNLOADSTATUSTHRESHOLD);

                if (eResult == OnlineContactResult.SuccessContinue) {
                    // An MT535 answer with a raw buffer is parsed with a tolerant SWIFT reader;
                    // otherwise the MT571 holdings object already parsed on the order is used.
                    if (aPortfList.SwiftMessageType == 535 && aPortfList.PortfSecuritiesListBuffer != null) {
                        // The stream is disposed once the import returns.
                        using (Stream aStream = aPortfList.PortfSecuritiesListBuffer.OpenRead()) {
                            SwiftReader aReader = new SwiftReader(aStream, SwiftOptions.MaxTolerance);
                            vaItems = ImportExportMT535.ImportStream(aReader, aAcct);
                        }
                    } else {
                        SwiftStatementOfHoldings aMT571 = aPortfList.PortfSecuritiesList;
                        // When neither holdings source exists, Success decides between an empty
                        // array and leaving vaItems null.
                        if (aMT571 != null) {
                            vaItems = ImportExportMT571.ImportHoldings(aAcct, aMT571);
                        } else if (aPortfList.Success) {
                            vaItems = new AcctPortfItem[0];  // no items available
                        }
                    }
                }

            }

            // On a result other than SuccessContinue vaItems stays null.
            return eResult;
        }


        public override bool SupportsPortfolioStatement(Acct aAcct) {
            // Before synchronisation this answers true; after it, either the account statement
            // builder or the order status builder is enough.
            if (!m_aFinContact.IsSynchronised) {
                return true;
            }

            return
                (_SupportsOrder(aAcct, BuilderType.FinPortfAcctStatementReqBuilder)
                || _SupportsOrder(aAcct, BuilderType.FinPortfOrderStatReqBuilder));
        }

        /// <summary>
        /// The account statement download decides the result. The order status download runs only
        /// after it succeeds; its exceptions are logged and dropped and its result is ignored.
        /// vTxns is only set on success.
        /// </summary>
        protected override OnlineContactResult OnDownloadPortfolioStatement(
            Acct aAcct, out AcctPortfTxn[] vTxns) {

            vTxns = null;
            FinAcct aFinAcct = _GetFinAcct(aAcct);
            List<AcctPortfTxn> aTxnsList = new List<AcctPortfTxn>();

            OnlineContactResult eResult = OnlineContactResult.NotSupportedContinue;

            // If the account statement order is unsupported, eResult stays NotSupportedContinue,
            // so the order status download is skipped even when it is supported.
            if (_SupportsOrder(aAcct, BuilderType.FinPortfAcctStatementReqBuilder)) {
                eResult = _DownloadHKWDU(aAcct, aFinAcct, aTxnsList);
            }

            if (eResult == OnlineContactResult.SuccessContinue
                    && _SupportsOrder(aAcct, BuilderType.FinPortfOrderStatReqBuilder)) {
                // optional - continue regardless of result:
                try {
                    // This must follow the statement download: it matches order status data
                    // against the transactions already in the list.
                    _DownloadHKWSO(aAcct, aFinAcct, aTxnsList);
                } catch (Exception ex) {
                    App.Singleton.Logging.Exception(ex, "_DownloadHKWSO");
                }
            }

            if (eResult == OnlineContactResult.SuccessContinue) {
                vTxns = aTxnsList.ToArray();
            }

            return eResult;
        }

        /// <summary>
        /// Requests a statement from StoragePeriodDays before today with an open end, parses the
        /// raw MT536 data and appends the converted transactions to the caller's list.
        /// </summary>
        private OnlineContactResult _DownloadHKWDU(
            Acct aAcct, FinAcct aFinAcct, List<AcctPortfTxn> vTxnsList) {

            OnlineContactResult eResult = OnlineContactResult.NotSupportedContinue;
            FinPortfAcctStatementReqBuilder aAcctStatementReqBuilder =
                (FinPortfAcctStatementReqBuilder)_GetBuilder(BuilderType.FinPortfAcctStatementReqBuilder);

            if (_SupportsOrder(aAcct, aAcctStatementReqBuilder)) {
                // For example, StoragePeriodDays of 90 starts the request 90 days before today.
                DateTime dtFrom = DateTime.Today.AddDays(-aAcctStatementReqBuilder.StoragePeriodDays);
                FinPortfAcctStatementReqOrder aStatementReqOrder =
                    aAcctStatementReqBuilder.Build(aFinAcct, null,
                        new SwiftDate(dtFrom), SwiftDate.NullDate);

                eResult = _ExecuteDownloadOrder(aStatementReqOrder, DOWNLOADSTATUSTHRESHOLD);
                // Raw data can be null even on success; then nothing is added but success is still
                // returned.
                if (eResult == OnlineContactResult.SuccessContinue && aStatementReqOrder.RawSwiftData != null) {
                    SecuritiesStatementOfTransactions aMT536 = new SecuritiesStatementOfTransactions();
                    _ParseSwift(aStatementReqOrder.RawSwiftData, aMT536);
                    AcctPortfTxn[] vaTxns = ImportExportMT536.ConvertStatement(aAcct, aMT536);
                    // A null conversion result adds nothing.
                    if (vaTxns != null) {
                        vTxnsList.AddRange(vaTxns);
                    }
                }
            }

            return eResult;
        }

        /// <summary>
        /// Each order status response gives at most one transaction, from the MT515 confirmation
        /// when present, else from the MT513 advice. A transaction that matches one already in the
        /// list updates it in place; others are appended.
        /// </summary>
        private OnlineContactResult _DownloadHKWSO(
            Acct aAcct, FinAcct aFinAcct, List<AcctPortfTxn> vTxnsList) {

            OnlineContactResult eResult = OnlineContactResult.NotSupportedContinue;
            // New transactions are collected apart and appended after the loop, so responses are
            // matched only against transactions present before this call, not against each other.
            List<AcctPortfTxn> aNewTxnsList = new List<AcctPortfTxn>();

            FinPortfOrderStatReqBuilder aOrderStatReqBuilder =
                (FinPortfOrderStatReqBuilder)_GetBuilder(BuilderType.FinPortfOrderStatReqBuilder);

            if (_SupportsOrder(aAcct, aOrderStatReqBuilder)) {
                FinPortfOrderStatReqOrder aStatReqOrder = aOrderStatReqBuilder.Build(
                    aFinAcct, aOrderStatReqBuilder.ProvideOrderInfoAllowed, true, false,
                    null, null, SwiftDate.NullDate, SwiftDate.NullDate, null);

                eResult = _ExecuteDownloadOrder(aStatReqOrder, DOWNLOADSTATUSTHRESHOLD);
                if (eResult == OnlineContactResult.SuccessContinue && aStatReqOrder.OrderStats != null) {

                    foreach (FinPortfOrderStatResp aResp in aStatReqOrder.OrderStats) {
                        AcctPortfTxn aTxn = null;  // to be created by MT513 or, if absent, backup MT515
                        // A message counts as present only when its buffer is non-null and
                        // non-empty.
                        bool bHasAdvice = aResp.AdviceOfExecutionData != null
                            && aResp.AdviceOfExecutionData.Length > 0;
                        bool bHasConfirmation = aResp.ConfirmationOfExecutionData != null
                            && aResp.ConfirmationOfExecutionData.Length > 0;

                        // The advice is used only without a confirmation; when both exist, the
                        // confirmation is used.
                        if (bHasAdvice && !bHasConfirmation) {
                            // there's no associated MT515
                            SecuritiesClientAdviceOfExecution aMT513 =
                                new SecuritiesClientAdviceOfExecution();
                            _ParseSwift(aResp.AdviceOfExecutionData, aMT513);
                            aTxn = ImportExportMT513.Convert(aAcct, aMT513);
                        } else if (bHasConfirmation) {
                            SecuritiesClientConfirmationOfPurchaseOrSale aMT515 =
                                new SecuritiesClientConfirmationOfPurchaseOrSale();
                            _ParseSwift(aResp.ConfirmationOfExecutionData, aMT515);
                            aTxn = ImportExportMT515.Convert(aAcct, aMT515);
                        }

                        // A response with neither message, or a converter returning null, yields
                        // no transaction and is skipped.
                        if (aTxn != null) {
                            AcctPortfTxn aMatchingTxn =
                                AcctPortfTxn.FindBestMatch(vTxnsList, aTxn, 2);
                            if (aMatchingTxn == null) {
                                aNewTxnsList.Add(aTxn);
                            } else {
                                aMatchingTxn.UpdateFrom(aTxn);
                            }

                        }
                    }  // end foreach aResp
                    vTxnsList.AddRange(aNewTxnsList);
                }
            }

            return eResult;
        }


        /// <summary>
        /// Parses a securities message from a buffer with the most tolerant SWIFT reader settings;
        /// the stream is disposed after parsing and parse exceptions reach the caller.
        /// </summary>
        private void _ParseSwift(FinByteBuffer aBuffer, SecuritiesMessage aMessage) {
            using (Stream aStrm = aBuffer.OpenRead()) {
                SwiftReader aReader = new SwiftReader(
                    aStrm, SwiftOptions.MaxTolerance);
                aMessage.Parse(aReader);
            }
        }

        /// <summary>
        /// Converts Deka fund list entries into holdings one to one, in the same order, so the
        /// array has exactly as many items as the list.
        /// </summary>
        private AcctPortfItem[] _ImportFondsList(Acct aAcct, IList aFondsList) {
            // Taken once before the loop, so every entry lacking a price date gets the same
            // timestamp.
            SwiftDate sdNow = SwiftDate.Now;
            int nHoldingsCount = aFondsList.Count;
            AcctPortfItem[] vaHoldings = new AcctPortfItem[nHoldingsCount];

            for (int nIdx = 0; nIdx < nHoldingsCount; nIdx++) {
                FinDekaFondsListEntry aEntry = (FinDekaFondsListEntry)aFondsList[nIdx];

                AcctPortfItem aHolding = new AcctPortfItem(aAcct);

                // ISIN properties
                string sSecurityID = aEntry.FondSecurityID;
                if (!string.IsNullOrEmpty(sSecurityID)) {
                    // A 6-character ID is treated as a German WKN and stored with the "/DE/"
                    // prefix, so "123456" becomes "/DE/123456"; IDs of any other length are stored
                    // unchanged.
                    if (sSecurityID.Length == 6) {  // German WKN
                        aHolding.ISIN = "/DE/" + sSecurityID;
                    } else {   // hopefully a valid ISIN
                        aHolding.ISIN = sSecurityID;
                    }
                }
                // A null name or portfolio key leaves the holding's default value in place.
                if (aEntry.FondSecurityName != null) {
                    aHolding.Name = aEntry.FondSecurityName;
                }
                if (aEntry.PortfolioKey != null) {
                    aHolding.PortfolioKey = aEntry.PortfolioKey;
                }

                // Position
                aHolding.Quantity = aEntry.Shares;
                aHolding.QuantityType = SwiftQuantityType.FAMT;

                // price: use redemption price or calculate from total value
                SwiftAmt aPrice = aEntry.RedemptionPrice;
                SwiftDate dtPrice = aEntry.PriceDate;

                // Without a redemption price the unit price is derived from the total value, in
                // its currency: for example, a total value of 1000 EUR over 40 shares gives 25
                // EUR.
                if (aPrice.IsNull) {
                    SwiftAmt aTotalValue = aEntry.TotalValue;
                    aPrice = new SwiftAmt(aTotalValue.Value / aEntry.Shares, aTotalValue.Currency);
                }

                // A missing price date falls back to the time captured before the loop.
                if (dtPrice.IsNull) {
                    dtPrice = sdNow;
                }

                // Price
                aHolding.PriceType = SwiftPriceType.ACTU;
                aHolding.PriceCurrent = aPrice.Value;
                aHolding.PriceCurrentCurrency = aPrice.Currency;
                aHolding.PriceCurrentDate = dtPrice;
                vaHoldings[nIdx] = aHolding;
            }

            return vaHoldings;
        }

        /// <summary>
        /// Keys the builder lookups through _GetBuilder and _SupportsOrder; each member names the
        /// builder class that the caller casts the lookup result to, so a member and its cast must
        /// match.
        /// </summary>
        private enum BuilderType {
            None,
            FinAcctBalBuilder,
            FinAcctDetailsBuilder,
            FinAcctMvmtsSpecifiedPeriodBuilder,
            FinAcctStmtBuilder,
            FinAcctStmtCamtBuilder,
            FinAcctStmtListBuilder,
            FinAcctStmtPdfBuilder,
            FinAcknowledgementBuilder,
            FinBuildingSavingsInfosBuilder,
            FinBuildingSavingsMvmtsBuilder,
            FinCamtStatementBuilder,
            FinChangePinBuilder,
            FinConsentDeclarationBuilder,
            FinCreditCardBalBuilder,
            FinCreditCardMvmtsBuilder,
            FinCreditCardStmtBuilder,
            FinCreditCardStmtListBuilder,
            FinCustMsgBuilder,
            FinDekaFondsListBuilder,
            FinDistCancellationOrderBuilder,
            FinDistHvbCancellationOrderBuilder,
            FinDistHvbOrderListBuilder,
            FinDistHvbSignatureOrderBuilder,
            FinDistOrderListBuilder,
            FinDistSignatureOrderBuilder,
            FinDocListBuilder,
            FinDocReqBuilder,
            FinFixedtermDepositInventoryBuilder,
            FinInternationalRemittBuilder,
            FinMailDownloadBuilder,
            FinMailListBuilder,
            FinPortfAcctStatementReqBuilder,
            FinPortfListBuilder,
            FinPortfOrderStatReqBuilder,
            FinPrepaidLoadBuilder,
            FinSepaAllStoBuilder,
            FinSepaCancelPostdatedBusinessSingDirDebBuilder,
            FinSepaCancelPostdatedSingDirDebBuilder,
            FinSepaCancelPostdatedSingRemittBuilder,
            FinSepaCancelStoBuilder,
            FinSepaDirectDebitIndicationListBuilder,
            FinSepaDirectDebitRejectBuilder,
            FinSepaDraftOrderBuilder,
            FinSepaInstPaymtBuilder,
            FinSepaInstPaymtReclassBuilder,
            FinSepaIntRemittBuilder,
            FinSepaModifyInstPaymtStoBuilder,
            FinSepaModifyStoBuilder,
            FinSepaMultInstPaymtBuilder,
            FinSepaMultInstPaymtStatusBuilder,
            FinSepaMultRemittBuilder,
            FinSepaOutstandingPostdatedBusinessSingDirDebBuilder,
            FinSepaOutstandingPostdatedSingDirDebBuilder,
            FinSepaOutstandingPostdatedSingRemittBuilder,
            FinSepaReclassAcctListBuilder,
            FinSepaReclassBuilder,
            FinSepaSetupInstPaymtStoBuilder,
            FinSepaSetupStoBuilder,
            FinSepaSingInstPaymtStatusBuilder,
            FinSepaSingRemittBuilder,
            FinSepaSubmitPostdatedBusinessMultDirDebBuilder,
            FinSepaSubmitPostdatedBusinessSingDirDebBuilder,
            FinSepaSubmitPostdatedInstPaymtBuilder,
            FinSepaSubmitPostdatedMultDirDebBuilder,
            FinSepaSubmitPostdatedMultInstPaymtBuilder,
            FinSepaSubmitPostdatedMultRemittBuilder,
            FinSepaSubmitPostdatedSingDirDebBuilder,
            FinSepaSubmitPostdatedSingRemittBuilder,
            FinSepaUrgntPaymtBuilder,
            FinTanGeneratorSyncBuilder,
            FinTaxExemptionListBuilder,
            FinWhitelistListBuilder,
        }

    }  // end class OnlineContactFinTS
}
