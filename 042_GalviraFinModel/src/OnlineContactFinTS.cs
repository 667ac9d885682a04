/*
 * Fetches account statements, bank documents and postbox mails for an account over FinTS and turns
 * each result into an AcctFile, and also changes the security medium passphrase, prints an INI
 * letter for the user's RSA key and imports or exports key files. _DownloadFiles picks one order
 * path from the requested file and the builders the account supports. Each _OnDownloadFiles helper
 * builds an order and runs it, either directly or through _ExecuteStmtOrder. It then converts the
 * results with _ConvertFinDoc, _ConvertMail or _ImportStmt and appends them to the caller's shared
 * list. Any entry that arrives without data is marked DownloadPending so it can be fetched later
 * by its DocumentID. The key and password members all work on the contact held in m_aFinContact.
 */
using System;
using System.Collections.Generic;

using Galvira.AppBase;
using Galvira.FinTS;
using Galvira.FinModel;
using Galvira.Printing;
using Galvira.Swift;

namespace Galvira.FinModel
    {
    public partial class OnlineContactFinTS : OnlineContact, IOnlineContactPersist
        {
        /// <summary>
        /// Downloads the files that match aFileInfo. A null file info, a statement or an unknown
        /// type goes down the statement paths; otherwise a mail goes to HKKAA and any other
        /// document to HKFDA. The result is the value from the last order that ran, or
        /// NotSupportedContinue if no builder supports the account. vFiles is filled from the
        /// collected list on every normal return, so it is an empty array, not null, when nothing
        /// was found.
        /// </summary>
        private OnlineContactResult _DownloadFiles(Acct aAcct, AcctFile aFileInfo, out AcctFile[] vFiles)
            {
            List<AcctFile> vNewFiles = new List<AcctFile>();
            // This default is what the caller sees when none of the supported-order checks below
            // succeeds.
            OnlineContactResult nRetries = OnlineContactResult.NotSupportedContinue;
            vFiles = null;

            // With no file info these stay 0, 0 and null and are passed to the builders as such;
            // _ImportStmt falls back to the number and year only where the bank's statement
            // reports 0.
            int nStmtNumber = 0;
            int nStmtYear = 0;
            string sStmtID = null;
            if (aFileInfo != null)
                {
                nStmtNumber = aFileInfo.StmtNumber;
                nStmtYear = aFileInfo.StmtYear;
                sStmtID = aFileInfo.DocumentID;
                }

            FinAcct aFinAcct = _GetFinAcct(aAcct);
            bool fHandled = false;

            // The camt order below does not set fHandled, so a later PDF or statement order still
            // runs. Its result then replaces the camt result, while the camt files stay in
            // vNewFiles.
            if (aFileInfo == null || aFileInfo.IsStatement || aFileInfo.FileType == AcctFileType.Unknown)
                {
                // The camt statement order is tried only when ModelOEM.Business is set.
                if (ModelOEM.Business)
                    {
                    var aCamtBuilder = (FinAcctStmtCamtBuilder)_GetBuilder(BuilderType.FinAcctStmtCamtBuilder);
                    if (_SupportsOrder(aAcct, aCamtBuilder))
                        nRetries = _OnDownloadFilesHKECA(aCamtBuilder, aAcct, nStmtNumber, nStmtYear, vNewFiles);
                    }

                var aPdfBuilder = (FinAcctStmtPdfBuilder)_GetBuilder(BuilderType.FinAcctStmtPdfBuilder);
                var aStmtBuilder = (FinAcctStmtBuilder)_GetBuilder(BuilderType.FinAcctStmtBuilder);
                var aCrdBuilder = (FinCreditCardStmtBuilder)_GetBuilder(BuilderType.FinCreditCardStmtBuilder);

                // The preference only changes which of the two orders is tried first. For example,
                // with PreferHKEKA set and both supported, HKEKA runs and HKEKP is skipped; with
                // it cleared, HKEKP runs instead.
                if (PreferHKEKA)
                    {
                    if (_SupportsOrder(aAcct, aStmtBuilder))
                        {
                        nRetries = _OnDownloadFilesHKEKA(aStmtBuilder, aAcct, nStmtNumber, nStmtYear, vNewFiles);
                        fHandled = true;
                        }
                    else if (_SupportsOrder(aAcct, aPdfBuilder))
                        {
                        nRetries = _OnDownloadFilesHKEKP(aPdfBuilder, aAcct, nStmtNumber, nStmtYear, vNewFiles);
                        fHandled = true;
                        }
                    }
                else if (_SupportsOrder(aAcct, aPdfBuilder))
                    {
                    nRetries = _OnDownloadFilesHKEKP(aPdfBuilder, aAcct, nStmtNumber, nStmtYear, vNewFiles);
                    fHandled = true;
                    }
                else if (_SupportsOrder(aAcct, aStmtBuilder))
                    {
                    nRetries = _OnDownloadFilesHKEKA(aStmtBuilder, aAcct, nStmtNumber, nStmtYear, vNewFiles);
                    fHandled = true;
                    }

                // The credit card statement order is the last resort and needs a non-empty
                // document ID, such as the StmtID that _OnDownloadFilesDKKAU stores. With a null
                // or empty ID this path is skipped.
                if (!fHandled && !String.IsNullOrEmpty(sStmtID) && _SupportsOrder(aAcct, aCrdBuilder))
                    {
                    string sAcctNo = aAcct.AcctNo;
                    FinAcctStmtOrder aOrder = aCrdBuilder.Build(aFinAcct, sAcctNo, sStmtID, 0);
                    nRetries = _ExecuteStmtOrder(aOrder, aAcct, 0, 0, vNewFiles);
                    fHandled = true;
                    }
                }

            // Reached only when no statement path ran and a file was named. A mail goes to HKKAA,
            // and a file that is neither mail nor statement, such as a bank PDF, goes to HKFDA. A
            // statement that is not mail and that no builder took falls through with the default
            // result.
            if (!fHandled && aFileInfo != null)
                {
                if (aFileInfo.IsMail)
                    {
                    var aMailBuilder = (FinMailDownloadBuilder)_GetBuilder(BuilderType.FinMailDownloadBuilder);
                    if (_SupportsOrder(aAcct, aMailBuilder))
                        nRetries = _OnDownloadFilesHKKAA(aMailBuilder, aAcct, aFileInfo, vNewFiles);
                    }
                else if (!aFileInfo.IsStatement)
                    {
                    var aDocReqBuilder = (FinDocReqBuilder)_GetBuilder(BuilderType.FinDocReqBuilder);
                    if (_SupportsOrder(aAcct, aDocReqBuilder))
                        nRetries = _OnDownloadFilesHKFDA(aDocReqBuilder, aAcct, aFileInfo, vNewFiles);
                    }
                }

            vFiles = vNewFiles.ToArray();
            return nRetries;
            }


        /// <summary>
        /// Lists the account's statements with a list order built with 0 and null. It reuses
        /// _ExecuteStmtOrder, so listed entries without data but with CanDownload become pending
        /// AcctFiles.
        /// </summary>
        private OnlineContactResult _OnDownloadFilesHKKAU(FinAcctStmtListBuilder aStmtListBuilder, Acct aAcct, List<AcctFile> vNewFiles)
            {
            FinAcct aFinAcct = _GetFinAcct(aAcct);

            FinAcctStmtOrder aOrder = aStmtListBuilder.Build(aFinAcct, 0, null);
            return _ExecuteStmtOrder(aOrder, aAcct, 0, 0, vNewFiles);
            }


        /// <summary>
        /// Lists credit card statements. Each entry becomes a StmtPDF AcctFile without data, marked
        /// DownloadPending, whose DocumentID is the StmtID. A later _DownloadFiles call with that
        /// file takes the credit card branch, which needs this ID.
        /// </summary>
        private OnlineContactResult _OnDownloadFilesDKKAU(FinCreditCardStmtListBuilder aCrdListBuilder, Acct aAcct, List<AcctFile> vNewFiles)
            {
            FinAcct aFinAcct = _GetFinAcct(aAcct);
            string sAcctNo = aAcct.AcctNo;

            FinCreditCardStmtListOrder aOrder = aCrdListBuilder.Build(aFinAcct, sAcctNo, 0);
            // The threshold constant is passed unchanged to every _ExecuteDownloadOrder call in
            // this code.
            OnlineContactResult nRetries = _ExecuteDownloadOrder(aOrder, DOWNLOADSTATUSTHRESHOLD);

            foreach (FinCreditCardStmtInfo aStmtInfo in aOrder.CreditCardStmtInfos)
                {
                AcctFile aFile = new AcctFile(aAcct, AcctFileType.StmtPDF);
                aFile.Status = AcctFileStatus.DownloadPending;
                // Only an acknowledged entry sets the status; otherwise AcknowledgeStatus keeps
                // the value set by the AcctFile constructor.
                if (aStmtInfo.WasAcknowledged)
                    aFile.AcknowledgeStatus = AcctFileAcknowledgeStatus.IsAcknowledged;

                aFile.DocumentID = aStmtInfo.StmtID;

                aFile.FileDate = aStmtInfo.StmtDate.ToDateTime();

                vNewFiles.Add(aFile);
                }

            return nRetries;
            }


        /// <summary>
        /// Requests a statement in PDF if the builder lists PDF among its formats, otherwise in the
        /// first listed format; see _ChooseStmtFormat.
        /// </summary>
        private OnlineContactResult _OnDownloadFilesHKEKA(FinAcctStmtBuilder aStmtBuilder, Acct aAcct, int nStmtNumber, int nStmtYear, List<AcctFile> vNewFiles)
            {
            FinAcct aFinAcct = _GetFinAcct(aAcct);

            FinAcctStmtFormat aFormat = _ChooseStmtFormat(aStmtBuilder, FinAcctStmtFormat.PDF);
            FinAcctStmtOrder aOrder;
            aOrder = aStmtBuilder.Build(aFinAcct, aFormat, nStmtNumber, nStmtYear, 0, null);
            return _ExecuteStmtOrder(aOrder, aAcct, nStmtNumber, nStmtYear, vNewFiles);
            }

        /// <summary>
        /// Requests a camt statement for the given number and year and imports the results through
        /// _ExecuteStmtOrder.
        /// </summary>
        private OnlineContactResult _OnDownloadFilesHKECA(FinAcctStmtCamtBuilder aCamtBuilder, Acct aAcct, int nStmtNumber, int nStmtYear, List<AcctFile> vNewFiles)
            {
            FinAcct aFinAcct = _GetFinAcct(aAcct);

            FinAcctStmtOrder aOrder;
            aOrder = aCamtBuilder.Build(aFinAcct, nStmtNumber, nStmtYear, 0, null);
            return _ExecuteStmtOrder(aOrder, aAcct, nStmtNumber, nStmtYear, vNewFiles);
            }

        /// <summary>
        /// Requests a PDF statement through the separate PDF builder, passing the same number and
        /// year that _ImportStmt uses as fallbacks.
        /// </summary>
        private OnlineContactResult _OnDownloadFilesHKEKP(FinAcctStmtPdfBuilder aPdfBuilder, Acct aAcct, int nStmtNumber, int nStmtYear, List<AcctFile> vNewFiles)
            {
            FinAcct aFinAcct = _GetFinAcct(aAcct);

            FinAcctStmtOrder aOrder;
            aOrder = aPdfBuilder.Build(aFinAcct, nStmtNumber, nStmtYear, 0, null);
            return _ExecuteStmtOrder(aOrder, aAcct, nStmtNumber, nStmtYear, vNewFiles);
            }


        /// <summary>
        /// Lists bank documents starting 89 days before today, with SwiftDate.NullDate as the end
        /// date. Documents whose converted type is Unknown are dropped, that is, those without
        /// format info or with a format type other than Swift or Pdf.
        /// </summary>
        private OnlineContactResult _OnDownloadFilesHKFDL(FinDocListBuilder aDocListBuilder, Acct aAcct, List<AcctFile> vNewFiles)
            {
            FinAcct aFinAcct = _GetFinAcct(aAcct);

            SwiftDate aFromDate = SwiftDate.Now.AddDays(-89);

            FinDocListOrder aOrder = aDocListBuilder.Build(aFinAcct, aFromDate, SwiftDate.NullDate, null, null);
            OnlineContactResult nRetries = _ExecuteDownloadOrder(aOrder, DOWNLOADSTATUSTHRESHOLD);

            if (aOrder.Documents != null)
                {
                foreach (FinDoc aDoc in aOrder.Documents)
                    {
                    AcctFile aFile = _ConvertFinDoc(aAcct, aDoc);
                    if (aFile != null && aFile.FileType != AcctFileType.Unknown)
                        vNewFiles.Add(aFile);
                    }
                }

            return nRetries;
            }


        /// <summary>
        /// Fetches one document again from the stored AcctFile. It rebuilds a FinDoc from the
        /// file's DocumentID, format name and version, always with format type Swift and
        /// DateTime.MinValue as the timestamp. Unlike the list path, converted files with type
        /// Unknown are kept.
        /// </summary>
        private OnlineContactResult _OnDownloadFilesHKFDA(FinDocReqBuilder aDocReqBuilder, Acct aAcct, AcctFile aFile, List<AcctFile> vNewFiles)
            {
            FinAcct aFinAcct = _GetFinAcct(aAcct);

            FinDocFormatInfo aFormatInfo = new FinDocFormatInfo(FinDocFormatType.Swift, aFile.FileFormat, aFile.FileFormatVersion);
            FinDoc aDocIn = new FinDoc(aFile.DocumentID, aFormatInfo, DateTime.MinValue);

            FinDocReqOrder aOrder = aDocReqBuilder.Build(aFinAcct, aDocIn);
            OnlineContactResult nRetries = _ExecuteDownloadOrder(aOrder, DOWNLOADSTATUSTHRESHOLD);

            foreach (FinDoc aDocOut in aOrder.Documents)
                {
                AcctFile aNewFile = _ConvertFinDoc(aAcct, aDocOut);
                if (aNewFile != null)
                    vNewFiles.Add(aNewFile);
                }

            return nRetries;
            }


        /// <summary>
        /// Maps a FinDoc to an AcctFile. The file type comes from the format type, and it is
        /// Unknown when the document has no format info. Optional fields are copied only when set,
        /// so AcctFile defaults survive empty input.
        /// </summary>
        private static AcctFile _ConvertFinDoc(Acct aAcct, FinDoc aDoc)
            {
            AcctFile aFile = null;

            FinDocFormatInfo aFormatInfo = aDoc.FormatInfo;

            if (aFormatInfo != null)
                {
                aFile = new AcctFile(aAcct, _ConvertFileType(aFormatInfo.FormatType));
                aFile.FileFormat = aFormatInfo.FormatName;
                aFile.FileFormatVersion = aFormatInfo.FormatVersion;
                }
            else
                {
                aFile = new AcctFile(aAcct, AcctFileType.Unknown);
                }

            aFile.DocumentID = aDoc.DocumentID;

            // Date precedence: a reference timestamp other than MinValue wins, then a provision
            // date other than NullDate. If neither is set, FileDate keeps its default.
            if (aDoc.ReferenceTimeStamp != DateTime.MinValue)
                aFile.FileDate = aDoc.ReferenceTimeStamp;
            else if (aDoc.ProvisionDate != SwiftDate.NullDate)
                aFile.FileDate = aDoc.ProvisionDate.ToDateTime();

            if (!String.IsNullOrEmpty(aDoc.Subject))
                aFile.FileTitle = aDoc.Subject;

            if (!String.IsNullOrEmpty(aDoc.AdditionalInformation))
                aFile.FileAdditionalInfo = aDoc.AdditionalInformation;

            // The buffer's offset and length are passed with its bytes, so only that slice is
            // handed to PrimeData.
            FinByteBuffer aByteBuffer = aDoc.DocumentData;
            if (aByteBuffer != null)
                aFile.PrimeData(aByteBuffer.Bytes, aByteBuffer.Offset, aByteBuffer.Length);
            else
                {
                // Es gibt auch Dokumente ohne Daten, die später separat abzufragen sind.

                aFile.Status = AcctFileStatus.DownloadPending;
                }

            return aFile;
            }


        /// <summary>
        /// Only Swift and Pdf have a mapping; every other format type becomes Unknown, which
        /// _OnDownloadFilesHKFDL uses to drop the document.
        /// </summary>
        private static AcctFileType _ConvertFileType(FinDocFormatType nFormatType)
            {
            AcctFileType nFileType;

            switch (nFormatType)
                {
                case FinDocFormatType.Swift:
                    nFileType = AcctFileType.BankSWIFT;
                    break;

                case FinDocFormatType.Pdf:
                    nFileType = AcctFileType.BankPDF;
                    break;

                default:
                    nFileType = AcctFileType.Unknown;
                    break;
                }

            return nFileType;
            }


        /// <summary>
        /// Lists current postbox mails with no date range and keeps those that belong to this
        /// account. A mail with a reference account must match it per _SameAcct. A mail without one
        /// is kept only when IsPrimaryContactAcct holds for this account.
        /// </summary>
        private OnlineContactResult _OnDownloadFilesHKPOF(FinMailListBuilder aMailListBuilder, Acct aAcct, List<AcctFile> vNewFiles)
            {
            FinMailListOrder aOrder = aMailListBuilder.Build(null, null, FinMailArchiveStatus.Current, default(SwiftDate), default(SwiftDate), 0);
            OnlineContactResult nRetries = _ExecuteDownloadOrder(aOrder, DOWNLOADSTATUSTHRESHOLD);

            if (aOrder.Mails != null)
                {
                foreach (FinMail aMail in aOrder.Mails)
                    {
                    bool fRelevant = false;
                    if (aMail.ReferenceAccount != null)
                        fRelevant = _SameAcct(aAcct, aMail.ReferenceAccount);
                    else
                        fRelevant = IsPrimaryContactAcct(aAcct);

                    if (fRelevant)
                        {
                        AcctFile aFile = _ConvertMail(aAcct, aMail);
                        vNewFiles.Add(aFile);
                        }
                    }
                }

            return nRetries;
            }


        /// <summary>
        /// Downloads a single mail by the DocumentID stored in aFileInfo, with format type Null. If
        /// the order returns no mail, nothing is added and only the result is passed back.
        /// </summary>
        private OnlineContactResult _OnDownloadFilesHKKAA(FinMailDownloadBuilder aBuilder, Acct aAcct, AcctFile aFileInfo, List<AcctFile> vNewFiles)
            {
            FinMailDownloadOrder aOrder = aBuilder.Build(aFileInfo.DocumentID, FinDocFormatType.Null, FinMailDownloadExtent.Single);
            OnlineContactResult nRetries = _ExecuteDownloadOrder(aOrder, DOWNLOADSTATUSTHRESHOLD);

            if (aOrder.Mail != null)
                {
                AcctFile aFile = _ConvertMail(aAcct, aOrder.Mail);
                vNewFiles.Add(aFile);
                }

            return nRetries;
            }


        /// <summary>
        /// Maps a FinMail to an AcctFile of type MailPDF for PDF mails and Mail otherwise. Date,
        /// ID, subject and file name are copied as given, even when null. A mail without data is
        /// marked DownloadPending.
        /// </summary>
        private static AcctFile _ConvertMail(Acct aAcct, FinMail aMail)
            {
            AcctFileType nFileType = aMail.FormatType == FinDocFormatType.Pdf ? AcctFileType.MailPDF : AcctFileType.Mail;

            AcctFile aFile = new AcctFile(aAcct, nFileType);
            aFile.FileDate = aMail.ProvisionDate;
            aFile.DocumentID = aMail.DocumentID;

            aFile.FileTitle = aMail.Subject;

            aFile.FileName = aMail.FileName;

            FinByteBuffer aByteBuffer = aMail.DocumentData;
            if (aByteBuffer != null)
                aFile.PrimeData(aByteBuffer.Bytes, aByteBuffer.Offset, aByteBuffer.Length);
            else
                aFile.Status = AcctFileStatus.DownloadPending;

            // Unlike _ImportStmt, NotApplicable counts as NotAcknowledged here and ConsentRequired
            // maps to NeedConsent. Any other status leaves the constructor's value.
            switch (aMail.AcknowledgementStatus)
                {
                case FinAcctStmtAckStatus.Acknowledged:
                    aFile.AcknowledgeStatus = AcctFileAcknowledgeStatus.IsAcknowledged;
                    break;

                case FinAcctStmtAckStatus.Required:
                case FinAcctStmtAckStatus.NotApplicable:
                    aFile.AcknowledgeStatus = AcctFileAcknowledgeStatus.NotAcknowledged;
                    break;

                case FinAcctStmtAckStatus.ConsentRequired:
                    aFile.AcknowledgeStatus = AcctFileAcknowledgeStatus.NeedConsent;
                    break;

                default:
                    break;
                }

            // The acknowledgement code bytes are stored as a Base64 string, so the token can be
            // kept as text.
            FinByteBuffer aAckByteBuffer = aMail.AcknowledgementCode;
            if (aAckByteBuffer != null)
                aFile.AcknowledgeToken = System.Convert.ToBase64String(aAckByteBuffer.Bytes, aAckByteBuffer.Offset, aAckByteBuffer.Length);

            // Only the first format info is used; a null or empty array leaves FileFormat and
            // FileFormatVersion unset.
            if (aMail.FormatInfos != null && aMail.FormatInfos.Length > 0)
                {
                FinDocFormatInfo aInfo = aMail.FormatInfos[0];
                aFile.FileFormat = aInfo.FormatName;
                aFile.FileFormatVersion = aInfo.FormatVersion;
                }

            return aFile;
            }


        /// <summary>
        /// Decides whether a FinTS account is the same as a local account. A local country code
        /// other than null or "DE" rejects at once. Bank code, account number, IBAN and currency
        /// are compared only when both sides are non-empty, and any mismatch rejects. Currency can
        /// only reject, never accept.
        /// </summary>
        private static bool _SameAcct(Acct aAcct, FinAcct aFinAcct)
            {
            if (aAcct.CountryCode != null && aAcct.CountryCode != "DE")
                return false;

            // A flag stays false when either side lacks the value. For example, equal bank codes
            // with an account number missing on one side and no IBAN give false at the end.
            bool fBankCodeEq = false, fAcctNoEq = false, fIBANEq = false;

            if (!String.IsNullOrEmpty(aAcct.BankCode) && !String.IsNullOrEmpty(aFinAcct.BankCode))
                {
                fBankCodeEq = aAcct.BankCode == aFinAcct.BankCode;
                if (!fBankCodeEq)
                    return false;
                }

            if (!String.IsNullOrEmpty(aAcct.AcctNo) && !String.IsNullOrEmpty(aFinAcct.AcctNo))
                {
                    // The account numbers are compared through Model.SameAcctNo, while bank code
                    // and IBAN use plain string equality.
                    fAcctNoEq = Model.SameAcctNo(aAcct.AcctNo, aFinAcct.AcctNo);
                    if (!fAcctNoEq)
                        return false;
                }

            if (!String.IsNullOrEmpty(aAcct.IBAN) && !String.IsNullOrEmpty(aFinAcct.IBAN))
                {
                fIBANEq = aAcct.IBAN == aFinAcct.IBAN;
                if (!fIBANEq)
                    return false;
                }

            if (!String.IsNullOrEmpty(aAcct.CurrencyCode) && !String.IsNullOrEmpty(aFinAcct.Currency))
                if (aAcct.CurrencyCode != aFinAcct.Currency)
                    return false;

            // Das Konto gilt als gleich, wenn
            // entweder die Bankleitzahl und die Kontonummer,
            // oder wenn
            // die IBAN übereinstimmen.

            return (fBankCodeEq && fAcctNoEq) || fIBANEq;
            }


        /// <summary>
        /// Returns the desired format if the builder allows it or lists no formats at all;
        /// otherwise it returns the first allowed one. For example, with allowed formats [MT940,
        /// CAMT053] and PDF desired, the result is MT940.
        /// </summary>
        private FinAcctStmtFormat _ChooseStmtFormat(FinAcctStmtBuilder aBuilder, FinAcctStmtFormat nDesiredFormat)
            {
            FinAcctStmtFormat[] vAllowedFormats = aBuilder.StmtFormats;

            if (vAllowedFormats != null && vAllowedFormats.Length > 0)
                {
                int nIndex = Array.IndexOf(vAllowedFormats, nDesiredFormat);
                // Wenn das gewünschte Format nicht vertreten ist, nehmen wir das
                // erste aus der Liste.
                if (nIndex < 0)
                    nDesiredFormat = vAllowedFormats[0];
                }

            return nDesiredFormat;
            }


        /// <summary>
        /// Runs a statement order and imports only statements that carry data or report
        /// CanDownload; all others are skipped. The requested number and year are passed through as
        /// fallbacks for _ImportStmt.
        /// </summary>
        private OnlineContactResult _ExecuteStmtOrder(FinAcctStmtOrder aStmtOrder, Acct aAcct, int nStmtNo, int nStmtYear, List<AcctFile> vNewFiles)
            {
            OnlineContactResult nRetries = _ExecuteDownloadOrder(aStmtOrder, DOWNLOADSTATUSTHRESHOLD);

            if (aStmtOrder.AcctStmts != null)
                {
                foreach (FinAcctStmt aAcctStmt in aStmtOrder.AcctStmts)
                    {
                    // A statement with neither a buffer nor CanDownload could not be fetched
                    // later, so no AcctFile is made for it.
                    if (aAcctStmt.StmtBuffer != null || aAcctStmt.CanDownload)
                        {
                        AcctFile aNew = _ImportStmt(aAcct, nStmtNo, nStmtYear, aAcctStmt);
                        if (aNew != null)
                            vNewFiles.Add(aNew);
                        }
                    }
                }

            return nRetries;
            }


        /// <summary>
        /// Converts one statement into an AcctFile. The type follows the statement format, and any
        /// unmapped format counts as StmtPDF. The date is BuildDate, else ToDate, else the default.
        /// A statement without a buffer is marked DownloadPending.
        /// </summary>
        private static AcctFile _ImportStmt(Acct aAcct, int nStmtNo, int nStmtYear, FinAcctStmt aAcctStmt)
            {
            AcctFileType nFileType;
            switch (aAcctStmt.StmtFormat)
                {
                case FinAcctStmtFormat.MT940:
                    nFileType = AcctFileType.StmtMT940;
                    break;

                case FinAcctStmtFormat.ISO8583:
                    nFileType = AcctFileType.StmtISO8583;
                    break;

                case FinAcctStmtFormat.PDF:
                    nFileType = AcctFileType.StmtPDF;
                    break;

                case FinAcctStmtFormat.CAMT053:
                    nFileType = AcctFileType.StmtCAMT053;
                    break;

                default:
                    nFileType = AcctFileType.StmtPDF;
                    break;
                }

            AcctFile aFile = new AcctFile(aAcct, nFileType);
            if (!aAcctStmt.BuildDate.IsNull)
                aFile.FileDate = aAcctStmt.BuildDate.ToDateTime();
            else if (!aAcctStmt.ToDate.IsNull)
                aFile.FileDate = aAcctStmt.ToDate.ToDateTime();

            // Joins the bank's info and the customer info with Model.CRLF. For example, "A" and
            // "B" give "A", CRLF, "B"; a null StmtInfo gives just "B"; a null CustInfo leaves
            // StmtInfo as it is.
            string sStmtAdditionalInfo = aAcctStmt.StmtInfo;
            if (aAcctStmt.CustInfo != null)
                {
                if (sStmtAdditionalInfo == null)
                    sStmtAdditionalInfo = aAcctStmt.CustInfo;
                else
                    sStmtAdditionalInfo += Model.CRLF + aAcctStmt.CustInfo;
                }
            aFile.FileAdditionalInfo = sStmtAdditionalInfo;

            // The bank's number and year win when non-zero. For example, a returned StmtNo of 0
            // with 5 requested stores 5, and a returned 7 stores 7.
            aFile.StmtNumber = (aAcctStmt.StmtNo != 0) ? aAcctStmt.StmtNo : nStmtNo;
            aFile.StmtYear = (aAcctStmt.StmtYear != 0) ? aAcctStmt.StmtYear : nStmtYear;
            aFile.DocumentID = aAcctStmt.StmtID;

            // Both Required and ConsentRequired map to NotAcknowledged here; other statuses leave
            // the constructor's value.
            switch (aAcctStmt.AcknowledgementStatus)
                {
                case FinAcctStmtAckStatus.Acknowledged:
                    aFile.AcknowledgeStatus = AcctFileAcknowledgeStatus.IsAcknowledged;
                    break;

                case FinAcctStmtAckStatus.Required:
                case FinAcctStmtAckStatus.ConsentRequired:
                    aFile.AcknowledgeStatus = AcctFileAcknowledgeStatus.NotAcknowledged;
                    break;

                default:
                    break;
                }

            aFile.FileName = aAcctStmt.FileName;

            FinByteBuffer aAckByteBuffer = aAcctStmt.AcknowledgementCode;
            if (aAckByteBuffer != null)
                aFile.AcknowledgeToken = System.Convert.ToBase64String(aAckByteBuffer.Bytes, aAckByteBuffer.Offset, aAckByteBuffer.Length);

            FinByteBuffer aByteBuffer = aAcctStmt.StmtBuffer;
            if (aByteBuffer != null)
                aFile.PrimeData(aByteBuffer.Bytes, aByteBuffer.Offset, aByteBuffer.Length);
            else
                aFile.Status = AcctFileStatus.DownloadPending;

            return aFile;
            }


        public override bool CanChangePassword
            {
            get
                {
                IFinSecurityMedia aSecurityMedia = m_aFinContact.SecurityMedia;
                if (aSecurityMedia != null)
                    {
                    // Only media that report CanChange may change the passphrase. Without a
                    // security medium it is false.
                    if (aSecurityMedia.PassphraseFlags.HasFlag(FinSecurityMediaPassphraseFlags.CanChange))
                        return true;
                    }

                return false;
                }
            }


        /// <summary>
        /// Checks the same conditions under which OnCreateIniLetter returns a document, namely an
        /// RSA contact with exponent, modulus and fingerprint all present.
        /// </summary>
        public override bool CanCreateIniLetter
            {
            get
                {
                if (!m_aFinContact.IsRSA)
                    return false;

                byte[] vExponent = m_aFinContact.PublicUserKeyExponent;
                byte[] vModulus = m_aFinContact.PublicUserKeyModulus;
                byte[] vFingerprint = m_aFinContact.PublicUserKeyFingerprint;

                return vExponent != null && vModulus != null && vFingerprint != null;
                }
            }


        /// <summary>
        /// First selects the security medium by the contact's ID, then changes the passphrase for
        /// the stored UserName; the select must come first. Either step failing sets sMessage from
        /// FinUtil and returns false. The finally block releases the medium after success, failure
        /// or an exception.
        /// </summary>
        protected override bool OnChangePassword(string sOldPassword, string sNewPassword, out string sMessage)
            {
            sMessage = null;

            IFinSecurityMedia aSecurityMedia = m_aFinContact.SecurityMedia;

            try
                {
                FinAuthenticateResult nAuthRes;

                nAuthRes = aSecurityMedia.Select(m_aFinContact.SecurityMediaID);
                if (nAuthRes != FinAuthenticateResult.Success)
                    {
                    sMessage = FinUtil.GetAuthenticateResultMessage(nAuthRes, m_aFinContact.SecurityMediaType);
                    return false;
                    }

                nAuthRes = aSecurityMedia.ChangePassphrase(m_aFinContact["UserName"], sOldPassword, sNewPassword);
                if (nAuthRes != FinAuthenticateResult.Success)
                    {
                    sMessage = FinUtil.GetAuthenticateResultMessage(nAuthRes, m_aFinContact.SecurityMediaType);
                    return false;
                    }
                }
            finally
                {
                aSecurityMedia.Release();
                }

            return true;
            }


        /// <summary>
        /// Builds a printable INI letter for the user's public RSA key, with a header, key data, a
        /// commitment text, signature lines and help text. It returns null when CanCreateIniLetter
        /// would be false.
        /// </summary>
        protected override ReportDocument OnCreateIniLetter()
            {
            if (!m_aFinContact.IsRSA)
                return null;

            byte[] vExponent = m_aFinContact.PublicUserKeyExponent;
            byte[] vModulus = m_aFinContact.PublicUserKeyModulus;
            byte[] vFingerprint = m_aFinContact.PublicUserKeyFingerprint;
            int nKeyVersion = m_aFinContact.PublicUserKeyVersion;
            int nKeyNumber = m_aFinContact.PublicUserKeyNumber;

            if (vExponent == null || vModulus == null || vFingerprint == null)
                return null;

            ReportDocument aDoc = new ReportDocument();

            aDoc.DefaultFont = new ReportFont(ReportFontFamily.Serif, 10);
            // The footer holds the app's full name and build, two tabs, then the current local
            // time.
            aDoc.FooterText = App.Singleton.Manifest.AppFullName + " " + App.Singleton.AppBuild + "\t\t" + DateTime.Now;

            ReportTextBlock aHeader = new ReportTextBlock();
            aHeader.Font = new ReportFont(ReportFontFamily.Serif, 16, ReportFontStyle.Bold);
            aHeader.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterHeader");
            aDoc.AddSnippet(aHeader);

            ReportDictionary aDict1 = new ReportDictionary();
            aDict1.TopMargin = 20;
            aDict1.TermWidth = 150;
            aDict1.AddItem(Txt.Get("OnlineContactFactoryFinTS_IniLetterBankCode"), m_aFinContact.BankCode);
            aDict1.AddItem(Txt.Get("OnlineContactFactoryFinTS_IniLetterUserID"), m_aFinContact.UserID);
            // "D3" pads to three digits, so key number 2 prints as "002".
            aDict1.AddItem(Txt.Get("OnlineContactFactoryFinTS_IniLetterKeyNumber"), nKeyNumber.ToString("D3"));
            aDict1.AddItem(Txt.Get("OnlineContactFactoryFinTS_IniLetterKeyVersion"), nKeyVersion.ToString("D3"));
            aDict1.AddItem(Txt.Get("OnlineContactFactoryFinTS_IniLetterSecProfile"), m_aFinContact.SecurityProfile.ToString());
            aDoc.AddSnippet(aDict1);

            ReportTextBlock aContactKeysHeader = new ReportTextBlock();
            aContactKeysHeader.TopMargin = 20;
            aContactKeysHeader.Font = new ReportFont(ReportFontFamily.Serif, 14, ReportFontStyle.Bold);
            aContactKeysHeader.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterPubKey");
            aDoc.AddSnippet(aContactKeysHeader);

            ReportFont aHexaFont;
            int nLineWidth;

            // A modulus longer than MAXCONTACTNAMELENGTH bytes gets a 6-point font and a line
            // width of 32 for ToHex; a shorter one gets 12 points and 16. The exponent is printed
            // with the same choice.
            if (vModulus.Length > MAXCONTACTNAMELENGTH)
                {
                aHexaFont = new ReportFont(ReportFontFamily.Monospace, 6);
                nLineWidth = 32;
                }
            else
                {
                aHexaFont = new ReportFont(ReportFontFamily.Monospace, 12);
                nLineWidth = 16;
                }

            ReportTextBlock aExponentHeader = new ReportTextBlock();
            aExponentHeader.TopMargin = 10;
            aExponentHeader.Font = new ReportFont(ReportFontFamily.Serif, 12, ReportFontStyle.Bold);
            aExponentHeader.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterExponent");
            aDoc.AddSnippet(aExponentHeader);

            ReportTextBlock aExponentBlock = new ReportTextBlock();
            aExponentBlock.Indent = 28;
            aExponentBlock.Font = aHexaFont;
            aExponentBlock.Text = ToHex(vExponent, nLineWidth);
            aDoc.AddSnippet(aExponentBlock);

            ReportTextBlock aModulusHeader = new ReportTextBlock();
            // The modulus and fingerprint headings copy the exponent heading's margin and font so
            // all three look the same.
            aModulusHeader.TopMargin = aExponentHeader.TopMargin;
            aModulusHeader.Font = aExponentHeader.Font;
            aModulusHeader.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterModulus");
            aDoc.AddSnippet(aModulusHeader);

            ReportTextBlock aModulusBlock = new ReportTextBlock();
            aModulusBlock.Indent = aExponentBlock.Indent;
            aModulusBlock.Font = aHexaFont;
            aModulusBlock.Text = ToHex(vModulus, nLineWidth);
            aDoc.AddSnippet(aModulusBlock);

            ReportTextBlock aFingerprintHeader = new ReportTextBlock();
            aFingerprintHeader.TopMargin = aExponentHeader.TopMargin;
            aFingerprintHeader.Font = aExponentHeader.Font;
            aFingerprintHeader.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterFingerprint");
            aDoc.AddSnippet(aFingerprintHeader);

            ReportTextBlock aFingerprintBlock = new ReportTextBlock();
            aFingerprintBlock.Indent = aExponentBlock.Indent;
            aFingerprintBlock.Font = new ReportFont(ReportFontFamily.Monospace, 12);
            // The fingerprint always uses 12 points, and its line width is half its length in
            // integer division; for example, a 20-byte fingerprint passes 10.
            aFingerprintBlock.Text = ToHex(vFingerprint, vFingerprint.Length / 2);
            aDoc.AddSnippet(aFingerprintBlock);

            ReportTextBlock aCommitmentText = new ReportTextBlock();
            aCommitmentText.TopMargin = 20;
            aCommitmentText.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterCommitment");
            aDoc.AddSnippet(aCommitmentText);

            ReportDictionary aDict2 = new ReportDictionary();
            aDict2.TopMargin = 60;
            aDict2.TermWidth = 200;
            // Two rows of 30 underscores form the blank lines above the place/date and signature
            // labels in the next row.
            aDict2.AddItem(new string('_', 30), new string('_', 30));
            aDict2.AddItem(Txt.Get("OnlineContactFactoryFinTS_IniLetterPlaceDate"), Txt.Get("OnlineContactFactoryFinTS_IniLetterSignature"));
            aDoc.AddSnippet(aDict2);

            ReportTextBlock aHelpText = new ReportTextBlock();
            aHelpText.TopMargin = 20;
            aHelpText.Text = Txt.Get("OnlineContactFactoryFinTS_IniLetterHelp");
            aDoc.AddSnippet(aHelpText);

            return aDoc;
            }


        /// <summary>
        /// Exports the contact's keys to sFilename. The message is null on success, empty on cancel
        /// and text otherwise; see _GetAuthenticateResultMessage.
        /// </summary>
        protected override string OnExternalizeKeyFile(string sFilename, string sContactPassword, string sKeyFilePassword, bool fAdoptKeyFile)
            {
            FinAuthenticateResult nAuthRes = m_aFinContact.ExportKeys(sFilename, sContactPassword, sKeyFilePassword, fAdoptKeyFile);
            return _GetAuthenticateResultMessage(nAuthRes);
            }


        /// <summary>
        /// Imports keys with the given password and reports the outcome with the same three-way
        /// message as the export.
        /// </summary>
        protected override string OnInternalizeKeyFile(string sPassword)
            {
            FinAuthenticateResult nAuthRes = m_aFinContact.ImportKeys(sPassword);
            return _GetAuthenticateResultMessage(nAuthRes);
            }


        /// <summary>
        /// Turns an authentication result into one of three outcomes: null for success,
        /// String.Empty for cancel, and a FinUtil message for anything else. Callers can therefore
        /// tell a silent cancel apart from success.
        /// </summary>
        private string _GetAuthenticateResultMessage(FinAuthenticateResult nAuthRes)
            {
            if (nAuthRes == FinAuthenticateResult.Cancelled)
                {
                // Wenn der Benutzer abbricht, interessiert eine generische Fehlermeldung kaum.
                return String.Empty;
                }
            else if (nAuthRes == FinAuthenticateResult.Success)
                {
                // Alles in Ordnung.
                return null;
                }
            else
                {
                return FinUtil.GetAuthenticateResultMessage(nAuthRes, m_aFinContact.SecurityMediaType);
                }
            }
        }
    }
