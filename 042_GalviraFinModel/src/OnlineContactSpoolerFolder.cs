/*
 * Connects the finance model to a local EBICS file spooler folder rather than to a bank server.
 * OnConnect checks the configured folder path, asks for a PIN when a user ID is set, and stores an
 * EbicsFileSpoolerFolder in m_aSpoolerFolder. The download, send, protocol and preload methods
 * then use that folder, and OnDisconnect clears it. Statements come from camt.053 files plus
 * today's camt.052 files, documents come from the docs folder, and SEPA orders are written into
 * the outbox folder, each located by HostID and CustomerID. All settings are persisted as
 * attributes of the shared OnlineContactData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Galvira.EBICS;
using Galvira.FinTS;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// Models an OnlineContact with a spooler folder.
    /// </summary>
    public class OnlineContactSpoolerFolder : OnlineContact
    {
        // - Private Fields (Persistent) ----------
        private const string ATTR_SPOOLERFOLDERPATH = "SpoolerFolderPath";
        /// <summary>
        /// Attribute keys under which settings are stored in the contact data; renaming a key
        /// string makes values already saved under the old key unreachable through these
        /// properties.
        /// </summary>
        private const string ATTR_HOSTID = "HostID";
        private const string ATTR_IMPORTC53ASDOCUMENTS = "ImportC53asDocuments";

        /// <summary>
        /// Document window used by LoadFiles: the start date is today minus 89 days, so on any day
        /// D files dated D-89 through D are requested, 90 calendar days including today.
        /// </summary>
        private const int MAXDOCUMENTDAYS = 90;

        /// <summary>
        /// Backing store for every persistent setting of this contact; most properties read and
        /// write through it, Save writes it to disk and OnDelete removes it.
        /// </summary>
        private OnlineContactData m_aContactData;

        // - Private Fields ----------
        private EbicsFileSpoolerFolder m_aSpoolerFolder;

        // - Constructor ------------------------------

        public OnlineContactSpoolerFolder( Model aModel )
            : base( aModel )
        {
            // A new contact starts with fresh data that has no file name yet; the first Save
            // assigns one.
            m_aContactData = new OnlineContactData( aModel );
        }

        /// <summary>
        /// Used when contact data is already loaded, so its settings and existing file name are
        /// kept.
        /// </summary>
        internal OnlineContactSpoolerFolder( Model aModel, OnlineContactData aContactData )
            : base( aModel )
        {
            m_aContactData = aContactData;
        }

        // - Control ------------------------------

        public override void Save()
        {
            if (m_aContactData != null)
            {
                string sFilePath = m_aContactData.Filename;
                // An empty file name means the data was never saved; it is then written to a new
                // file named by a fresh GUID inside the SpoolerContacts subfolder, joined with the
                // platform directory separator.
                if (string.IsNullOrEmpty(sFilePath))
                {
                    Guid nContactGuid = Util.GenerateGuid();
                    sFilePath = string.Concat("SpoolerContacts", Path.DirectorySeparatorChar.ToString(), nContactGuid.ToString());
                    m_aContactData.SaveAs(sFilePath);
                }
                else
                {
                    // Already saved data is rewritten to its existing file.
                    m_aContactData.Save();
                }
            }
        }

        public override string Caption { get { return Txt.Get("OnlineContactSpoolerFolder_Caption"); } }
        /// <summary>
        /// Reported as Ready without checks because only a local folder is needed; whether it is
        /// usable is checked in OnConnect.
        /// </summary>
        public override OnlineContactStatus Status { get { return OnlineContactStatus.Ready; } }

        public override Guid ContactGuid { get { return m_aContactData.ContactGuid; } }

        public override string ContactName
        {
            // Tolerates missing contact data: the getter returns null and the setter ignores the
            // value.
            get { return m_aContactData?.ContactName; }
            set { if (m_aContactData != null) m_aContactData.ContactName = value; }
        }

        /// <summary>
        /// Gets or sets the folder path of the EBICS (emsfileuser) spooler (contact) folder.
        /// </summary>
        public string SpoolerFolderPath
        {
            get { return m_aContactData.GetAttribute(ATTR_SPOOLERFOLDERPATH); }
            set
            {
                // The path is stored after Model.Trim, so OnConnect's empty check and
                // Directory.Exists test see the normalized value.
                string sTrimmedPath = Model.Trim(value);
                m_aContactData.SetAttribute(ATTR_SPOOLERFOLDERPATH, sTrimmedPath);
            }
        }

        public bool ImportC53asDocuments
        {
            // Stored as the strings "true" and "false"; a missing or any other value reads as
            // false, so a never-set attribute disables importing camt.053 files as documents.
            get { return (m_aContactData.GetAttribute(ATTR_IMPORTC53ASDOCUMENTS) == "true"); }
            set { m_aContactData.SetAttribute(ATTR_IMPORTC53ASDOCUMENTS, value ? "true" : "false"); }
        }

        public override string UserID
        {
            get { return m_aContactData.UserID; }
            set { m_aContactData.UserID = value; }
        }

        public string HostID
        {
            get { return m_aContactData.GetAttribute(ATTR_HOSTID); }
            set
            {
                // Trimmed like the path because HostID, together with CustomerID, selects the
                // camt, docs and outbox subfolders of the spooler folder.
                string sTrimmedHostID = Model.Trim(value);
                m_aContactData.SetAttribute(ATTR_HOSTID, sTrimmedHostID);
            }
        }

        public override string CustomerID
        {
            get { return m_aContactData.CustomerID; }
            set { m_aContactData.CustomerID = value; }
        }

        public override OnlineContactProtocol Protocol { get { return OnlineContactProtocol.SpoolerFolder; } }

        public override int MaxStatementHistory { get { return 30; } }

        public override bool SupportsAccount( Acct aAcct )
        {
            // Only bank accounts qualify; for those the answer equals SupportsStatement, so while
            // disconnected every bank account is accepted and while connected it depends on access
            // to the camt.053 folder.
            if (aAcct.AcctType != AcctTypes.Bank) return false;

            return SupportsStatement( aAcct );
        }

        /// <summary>
        /// Gives generic callers read and write access to any stored attribute, including the keys
        /// defined above.
        /// </summary>
        public override string GetAttribute( string sAttrName )
        {
            return m_aContactData.GetAttribute( sAttrName );
        }

        public override void SetAttribute( string sAttrName, string sAttrValue )
        {
            m_aContactData.SetAttribute( sAttrName, sAttrValue );
        }

        /// <summary>
        /// Path presence and existence are checked before the PIN prompt, so no PIN is requested
        /// for a misconfigured folder; every failure writes a docket message and returns false
        /// without setting m_aSpoolerFolder.
        /// </summary>
        protected override bool OnConnect( IList<Acct> vAcctList )
        {
            string sSpoolerFolderPath = SpoolerFolderPath;
            if (string.IsNullOrEmpty( sSpoolerFolderPath ))
            {
                Script.DocketAppend( OnlineDocketIcon.Error, Txt.Get( "OnlineContactSpoolerFolder_SpoolerFolderPathNotSet" ) );
                return false;
            }
            if (!Directory.Exists( sSpoolerFolderPath ))
            {
                Script.DocketAppend( OnlineDocketIcon.Error, Txt.Get( "OnlineContactSpoolerFolder_SpoolerFolderPathNotExists" ) );
                return false;
            }

            EbicsFileSpoolerCredentials oSpoolerCredentials;
            // Returns false only when the PIN prompt was cancelled; without a UserID the
            // credentials remain null and connecting continues.
            if (!_GetSpoolerCredentials( out oSpoolerCredentials ))
                return false;

            EbicsFileSpoolerFolder oSpoolerFolder = new EbicsFileSpoolerFolder( sSpoolerFolderPath, oSpoolerCredentials );

            // Accounts discovered from camt.053 file names, keyed by IBAN or, when IBAN is null,
            // by account number; the first file seen for a key wins, so many statement files of
            // one account yield a single entry.
            Dictionary<string, EbicsAccountInfo> oDistinctAccounts = new Dictionary<string, EbicsAccountInfo>();

            EbicsFileFolder oCamt053Folder = oSpoolerFolder.GetCamt053Folder( HostID, CustomerID );
            if (oCamt053Folder.Exists)
            {
                // DateTime.MinValue as the from-date puts no lower date bound on the listing, so
                // accounts with only old statement files are found as well.
                EbicsFileName[] vCamt053FileInfos = oCamt053Folder.GetFiles( DateTime.MinValue, null, null, null, false );
                foreach (EbicsFileName oCamt053FileInfo in vCamt053FileInfos)
                {
                    EbicsAccountInfo aEbicsAccountInfo = oCamt053FileInfo.Account;
                    if (aEbicsAccountInfo != null)
                    {
                        // The ?? operator only replaces null: an empty IBAN is not replaced by
                        // AcctNo and is then skipped by the emptiness check below.
                        string sIBANorAcctNo = aEbicsAccountInfo.IBAN ?? aEbicsAccountInfo.AcctNo;
                        if (!string.IsNullOrEmpty( sIBANorAcctNo ) && !oDistinctAccounts.ContainsKey( sIBANorAcctNo ))
                            oDistinctAccounts.Add( sIBANorAcctNo, aEbicsAccountInfo );
                    }
                }
            }

            // A null list skips creating model accounts; the scan above still runs and the
            // connection still succeeds.
            if (vAcctList != null)
            {
                foreach (EbicsAccountInfo oModelAcct in oDistinctAccounts.Values)
                {
                    // Each discovered account becomes a new bank account owned by this contact;
                    // null infos were already filtered out above.
                    Acct oAcct = _CreateModelAcct( this.Model, oModelAcct );
                    oAcct.Contact = this;
                    vAcctList.Add( oAcct );
                }
            }

            // Assigned only after every check passed; a non-null value switches SupportsStatement,
            // SupportsFiles and SupportsOrder from their offline answers to real access checks.
            m_aSpoolerFolder = oSpoolerFolder;

            return true;
        }

        protected override void OnDelete()
        {
            m_aContactData.Delete();
        }

        protected override void OnDisconnect( bool fAbort )
        {
            // Clearing the folder returns the Supports methods to their offline answers.
            m_aSpoolerFolder = null;
        }

        public override bool SupportsStatement( Acct aAcct )
        {
            if (m_aSpoolerFolder == null)
                return true;            // Enabled in offline mode

            // While connected, statements are supported only if the camt.053 folder for HostID and
            // CustomerID is accessible; the account itself is not consulted.
            EbicsFileFolder oCamt053Folder = m_aSpoolerFolder.GetCamt053Folder( HostID, CustomerID );
            return m_aSpoolerFolder.HasAccess( oCamt053Folder );
        }

        protected override OnlineContactResult OnDownloadEntries( Acct aAcct, DateTime tFromDate, DateTime tToDate,
                List<AcctStmtEntry> vEntries, out SwiftBalance aBookedBalance, ref string sLastDownloadToken )
        {
            // Uses m_aSpoolerFolder directly, so it relies on OnConnect having succeeded first.
            EbicsFileFolder oCamt053Folder = m_aSpoolerFolder.GetCamt053Folder( HostID, CustomerID );
            if (!m_aSpoolerFolder.HasAccess( oCamt053Folder ))
            {
                Script.DocketAppend( OnlineDocketIcon.Error, Txt.Get( "OnlineContactSpoolerFolder_NoAccessToFolder" ) );
                // No access to the statement folder is treated like a wrong PIN, so the PIN is
                // disputed and the session disconnects; otherwise the PIN is approved below.
                DisputePin();
                aBookedBalance = null;
                return OnlineContactResult.ErrorDisconnect;
            }
            ApprovePin();

            EbicsFileFolder oCamt052Folder = m_aSpoolerFolder.GetCamt052Folder( HostID, CustomerID );
            if (!m_aSpoolerFolder.HasAccess( oCamt052Folder ))
                oCamt052Folder = null;

            return LoadEntries( m_aSpoolerFolder, oCamt053Folder, oCamt052Folder, aAcct, tFromDate, tToDate, vEntries, out aBookedBalance );
        }

        public override OnlineContactAcctFileSupport SupportsFiles( Acct aAcct )
        {
            if (m_aSpoolerFolder == null)
                return OnlineContactAcctFileSupport.Current;            // Enabled in offline mode

            // Reports Current when either the docs folder or the camt.053 folder is accessible,
            // checked in that order; only when neither is reachable is None returned.
            EbicsFileFolder oDocsFolder = m_aSpoolerFolder.GetDocsFolder( HostID, CustomerID );
            if (m_aSpoolerFolder.HasAccess( oDocsFolder ))
                return OnlineContactAcctFileSupport.Current;

            EbicsFileFolder oCamt053Folder = m_aSpoolerFolder.GetCamt053Folder( HostID, CustomerID );
            if (m_aSpoolerFolder.HasAccess( oCamt053Folder ))
                return OnlineContactAcctFileSupport.Current;

            return OnlineContactAcctFileSupport.None;
        }

        /// <summary>
        /// Collects documents from the docs folder and, when ImportC53asDocuments is set, camt.053
        /// statement files as documents too; inaccessible folders are skipped, so the result is
        /// SuccessContinue even with an empty array.
        /// </summary>
        protected override OnlineContactResult OnDownloadFiles( Acct aAcct, out AcctFile[] vFiles )
        {
            List<AcctFile> vModelFiles = new List<AcctFile>();

            EbicsFileFolder oDocsFolder = m_aSpoolerFolder.GetDocsFolder( HostID, CustomerID );
            if (m_aSpoolerFolder.HasAccess( oDocsFolder ))
            {
                AcctFile[] vDocumentFiles = LoadFiles( m_aSpoolerFolder, oDocsFolder, aAcct );
                if (vDocumentFiles != null)
                    vModelFiles.AddRange( vDocumentFiles );
            }

            if (ImportC53asDocuments)
            {
                EbicsFileFolder oCamt053Folder = m_aSpoolerFolder.GetCamt053Folder( HostID, CustomerID );
                if (m_aSpoolerFolder.HasAccess( oCamt053Folder ))
                {
                    AcctFile[] vStatementFiles = LoadFiles( m_aSpoolerFolder, oCamt053Folder, aAcct );
                    if (vStatementFiles != null)
                        vModelFiles.AddRange( vStatementFiles );
                }
            }

            vFiles = vModelFiles.ToArray();

            return OnlineContactResult.SuccessContinue;
        }

        // ---- Orders (Sending) -------------------

        public override bool SupportsOrder( Acct aAcct, OutboxOrderType nOrderType )
        {
            // Orders don't depend on Account!?!?

            if (m_aSpoolerFolder != null)
            {
                EbicsFileFolder oOutboxFolder = m_aSpoolerFolder.GetOutboxFolder(HostID, CustomerID);
                if (!m_aSpoolerFolder.HasAccess( oOutboxFolder ))
                    return false;
            }

            // Only the SEPA transfer, instant, urgent and direct-debit types listed here are
            // supported; while disconnected the order type alone decides, while connected the
            // outbox folder must also be accessible.
            switch (nOrderType)
            {
                case OutboxOrderType.SepaSingRemitt:
                case OutboxOrderType.SepaSingDirDeb:
                case OutboxOrderType.SepaMultRemitt:
                case OutboxOrderType.SepaMultDirDeb:
                case OutboxOrderType.SepaInstPaymt:
                case OutboxOrderType.SepaUrgntPaymt:
                case OutboxOrderType.SepaSingDirDebB2B:
                case OutboxOrderType.SepaMultDirDebB2B:
                case OutboxOrderType.SepaMultInstPaymt:
                    return true;
                default:
                    return false;
            }
        }

        protected override OnlineContactResult OnSendOrder( Acct aAcct, OutboxOrder aOrder )
        {
            EbicsFileFolder oOutboxFolder = m_aSpoolerFolder.GetOutboxFolder(HostID, CustomerID);
            // Without outbox access the order is set back to Active so it remains pending, the PIN
            // is disputed and the session disconnects.
            if (!m_aSpoolerFolder.HasAccess( oOutboxFolder ))
            {
                Script.DocketAppend( OnlineDocketIcon.Error, Txt.Get( "OnlineContactSpoolerFolder_NoAccessToFolder" ) );
                Script.UpdateOrderState( aOrder, OutboxOrderState.Active );
                DisputePin();
                return OnlineContactResult.ErrorDisconnect;
            }

            // The stored order XML wraps the SEPA document in an element named by OrderTag; the
            // reader enters that wrapper, parses the inner document, then consumes the closing
            // tag.
            XmlNodeReader oXmlReader = new XmlNodeReader( aOrder.OrderData );
            oXmlReader.ReadStartElement( aOrder.OrderTag );
            SepaDocument oSepaDocument = SepaDocument.NewDocumentXml( oXmlReader );
            oXmlReader.ReadEndElement();
            oXmlReader.Close();

            EbicsFileName aOutboxFileName = m_aSpoolerFolder.SubmitSepaUpload(HostID, CustomerID, oSepaDocument);

            // A null file name is reported as a locked outbox; the order returns to Active and the
            // session disconnects, but unlike missing access no PIN dispute is raised.
            if (aOutboxFileName == null)
            {
                Script.DocketAppend( OnlineDocketIcon.Error, Txt.Get( "OnlineContactSpoolerFolder_OutboxLocked" ) );
                Script.UpdateOrderState( aOrder, OutboxOrderState.Active );
                return OnlineContactResult.ErrorDisconnect;
            }

            // Update model...
            Script.UpdateModel( delegate( Model a )
            {
                // Changes run inside Script.UpdateModel and between BeginUpdate and EndUpdate so
                // they apply as one update; the outbox file name becomes OrderReference, which
                // LoadOutboxFile later uses to reopen the file.
                aOrder.BeginUpdate();
                aOrder.SetExecutedBy( this );
                aOrder.AddResponseText( Txt.Get( "OnlineContactSpoolerFolder_PutInOutbox" ) );
                aOrder.OrderReference = aOutboxFileName.FileName;
                aOrder.SetState( OutboxOrderState.SucceededInfo );
                aOrder.EndUpdate();
                return;
            } );

            return OnlineContactResult.SuccessContinue;
        }

        // ---- Protocol ---------------------------

        public override bool SupportsProtocol { get { return true; } }

        /// <summary>
        /// Builds the protocol from two sources covering the last 14 days: .result files in the
        /// outbox folder and entries of the spooler journal for that folder.
        /// </summary>
        protected override OnlineContactResult OnDownloadProtocol( out OutboxOrderProtocolEntry[] vProtocol )
        {
            DateTime tToDate = DateTime.UtcNow;
            // The from-date is 14 days before the current UTC time and bounds both the result
            // files and the journal entries.
            DateTime tFromDate = tToDate.AddDays(-14);

            List<OutboxOrderProtocolEntry> vProtocolEntries = new List<OutboxOrderProtocolEntry>();

            EbicsFileFolder oOutboxFolder = m_aSpoolerFolder.GetOutboxFolder(HostID, CustomerID);
            if (!m_aSpoolerFolder.HasAccess( oOutboxFolder ))
            {
                Script.DocketAppend( OnlineDocketIcon.Error, Txt.Get( "OnlineContactSpoolerFolder_NoAccessToFolder" ) );
                vProtocol = null;
                return OnlineContactResult.ErrorDisconnect;
            }

            // - Result Files

            EbicsFileName[] vFileInfos = oOutboxFolder.GetFiles( tFromDate, null, null, ".result", true );
            for (int i = 0; i < vFileInfos.Length; i++)
            {
                EbicsFileName oFileInfo = vFileInfos[i];
                EbicsFileTransferResult oTransferResult = new EbicsFileTransferResult();
                // The stream is disposed in the finally block, so a failing Load does not leave
                // the file open; the exception itself still propagates and ends the method.
                Stream aResultStream = m_aSpoolerFolder.OpenRead( oOutboxFolder, oFileInfo );
                try
                {
                    oTransferResult.Load( aResultStream, EbicsVersion.H005 );

                    DateTime tTimestamp = oTransferResult.Timestamp;
                    // Timestamps with a known kind are converted to local time and then marked
                    // Unspecified; timestamps already Unspecified are used unchanged.
                    if (tTimestamp.Kind != DateTimeKind.Unspecified)
                    {
                        tTimestamp = tTimestamp.ToLocalTime();
                        tTimestamp = DateTime.SpecifyKind(tTimestamp, DateTimeKind.Unspecified);
                    }

                    OutboxOrderState nOrderState;
                    // Error classes map to order states: information, note and warning become
                    // successes of decreasing quality, both error classes become Failed, a
                    // security-medium error leaves the order Active, and any other value is
                    // Indeterminate.
                    switch (oTransferResult.ErrorClass)
                    {
                        case EbicsErrorClass.Information: nOrderState = OutboxOrderState.Succeeded; break;
                        case EbicsErrorClass.Note: nOrderState = OutboxOrderState.SucceededInfo; break;
                        case EbicsErrorClass.Warning: nOrderState = OutboxOrderState.SucceededWarning; break;
                        case EbicsErrorClass.RecoverableError: nOrderState = OutboxOrderState.Failed; break;
                        case EbicsErrorClass.NonRecoverableError: nOrderState = OutboxOrderState.Failed; break;
                        case EbicsErrorClass.SecurityMediumError: nOrderState = OutboxOrderState.Active; break;
                        default: nOrderState = OutboxOrderState.Indeterminate; break;
                    }

                    // The text lists order type description, order ID and transaction ID, each
                    // only when present and on its own line, followed by the full result text.
                    StringBuilder oTextBuilder = new StringBuilder();
                    if (!string.IsNullOrEmpty( oTransferResult.OrderType ))
                    {
                        oTextBuilder.Append( EbicsUtil.GetOrderTypeDescription(oTransferResult.OrderType) );
                        oTextBuilder.Append( Model.CRLF );
                    }
                    if (!string.IsNullOrEmpty( oTransferResult.OrderID ))
                    {
                        oTextBuilder.Append( Txt.Format( "OnlineContactSpoolerFolder_ResultOrderID", oTransferResult.OrderID ) );
                        oTextBuilder.Append( Model.CRLF );
                    }
                    if (!string.IsNullOrEmpty( oTransferResult.TransactionID ))
                    {
                        oTextBuilder.Append( Txt.Format( "OnlineContactSpoolerFolder_ResultTransactionID", oTransferResult.TransactionID ) );
                        oTextBuilder.Append( Model.CRLF );
                    }
                    oTextBuilder.Append( oTransferResult.ToString() );
                    oTextBuilder.Append( Model.CRLF );

                    OutboxOrderProtocolEntry oProtocolEntry = new OutboxOrderProtocolEntry( tTimestamp, oTransferResult.FileName,
                        nOrderState, oTextBuilder.ToString(), true );
                    vProtocolEntries.Add( oProtocolEntry );
                }
                finally
                {
                    if (aResultStream != null) aResultStream.Dispose();
                }
            }

            // - Journal

            EbicsFileSpoolerJournal oSpoolerJournal = EbicsFileSpoolerJournal.LoadJournal( m_aSpoolerFolder, oOutboxFolder );
            // Journal entries older than the from-date are skipped; each remaining entry may add
            // several protocol entries, and conversions that return null are left out.
            EbicsFileSpoolerJournalEntry[] vJournalEntries = oSpoolerJournal.JournalEntries;
            for (int i = 0; i < vJournalEntries.Length; i++)
            {
                EbicsFileSpoolerJournalEntry oJournalEntry = vJournalEntries[i];
                if (oJournalEntry.Timestamp >= tFromDate)
                {
                    EbicsProtocolEntry[] vEbicsProtocolEntries = oJournalEntry.ProtocolEntries;
                    for (int j = 0; j < vEbicsProtocolEntries.Length; j++)
                    {
                        OutboxOrderProtocolEntry oProtocolEntry = OnlineContactEbics.ConvertProtocolEntry(
                            vEbicsProtocolEntries[j], oJournalEntry.FileName );
                        if (oProtocolEntry != null)
                            vProtocolEntries.Add( oProtocolEntry );
                    }
                }
            }

            vProtocol = vProtocolEntries.ToArray();

            return OnlineContactResult.SuccessContinue;
        }

        // ---- InboxOrders ---------------------

        /// <summary>
        /// Loads the raw content of the file that an order was put into in the contact outbox folder.
        /// </summary>
        /// <param name="aOutboxOrder">The order to load.</param>
        /// <returns>The bytes of the file.</returns>
        public Byte[] LoadOutboxFile(OutboxOrder aOutboxOrder)
        {
            // The following lines use m_aSpoolerFolder, which OnConnect sets, so a connection is
            // opened first through a test script with no account list.
            OnlineScript oScript = new OnlineTestScript(this.Model);
            Connect(oScript, null);

            EbicsFileFolder oOutboxFolder = m_aSpoolerFolder.GetOutboxFolder(HostID, CustomerID);
            // OrderReference holds the outbox file name stored by OnSendOrder; it is turned back
            // into an EbicsFileName to locate the file.
            EbicsFileName oFileInfo = new EbicsFileName(aOutboxOrder.OrderReference, true, true);

            EbicsDataBuffer oDataBuffer = new EbicsDataBuffer();
            using (Stream aInputStream = m_aSpoolerFolder.OpenRead(oOutboxFolder, oFileInfo))
            {
                oDataBuffer.AppendByteStream(aInputStream, 0);
            }

            return oDataBuffer.ToArray();
        }

        #region Utility Methods

        /// <summary>
        /// Shared as internal static so other contacts can reuse it; reads the account's camt.053
        /// files from tFromDate on, appends their entries to vEntries and returns the booked
        /// balance with the latest date, or null if no file yields one.
        /// </summary>
        internal static OnlineContactResult LoadEntries( EbicsFileSpoolerFolder aSpoolerFolder,
            EbicsFileFolder aCamt053Folder, EbicsFileFolder aCamt052Folder, Acct aAcct,
            DateTime tFromDate, DateTime tToDate, List<AcctStmtEntry> vEntries, out SwiftBalance aBookedBalance )
        {
            aBookedBalance = null;

            EbicsAccountInfo oEbicsAccountInfo = _CreateEbicsAccount( aAcct );

            EbicsFileName[] vCamt053FileInfos = aCamt053Folder.GetFiles( tFromDate, null, oEbicsAccountInfo, null, false );
            foreach (EbicsFileName oCamt053FileInfo in vCamt053FileInfos)
            {
                SepaDocument oCamt053Document;
                using (Stream aInputStream = aSpoolerFolder.OpenRead( aCamt053Folder, oCamt053FileInfo ))
                {
                    oCamt053Document = SepaDocument.NewDocument( aInputStream );
                }
                // tFromDate and tToDate are handed to ConvertCamt053 together with a null account.
                SwiftBalance aCamt053Balance = _GetEntriesFromCamt053Document(oCamt053Document, vEntries, aAcct.Model, null, tFromDate, tToDate);
                if (aCamt053Balance != null)
                {
                    // Uses >= so that among equal dates the file processed later wins; for
                    // balances dated day 1, day 3 and day 3, the second day-3 balance is kept.
                    if (aBookedBalance == null || aCamt053Balance.Date >= aBookedBalance.Date)
                        aBookedBalance = aCamt053Balance;
                }
            }

            if (aCamt052Folder != null)
            {
                // Intraday camt.052 files are requested only from today on, and their entries are
                // appended without a date range and without affecting the balance.
                EbicsFileName[] vCamt052FileInfos = aCamt052Folder.GetFiles(DateTime.Today, null, oEbicsAccountInfo, null, false);
                foreach (EbicsFileName oCamt052FileInfo in vCamt052FileInfos)
                {
                    SepaDocument oCamt052Document;
                    using (Stream aInputStream = aSpoolerFolder.OpenRead( aCamt052Folder, oCamt052FileInfo ))
                    {
                        oCamt052Document = SepaDocument.NewDocument( aInputStream );
                    }
                    _GetEntriesFromCamt052Document(oCamt052Document, vEntries, aAcct.Model, null);
                }
            }

            return OnlineContactResult.SuccessContinue;
        }

        /// <summary>
        /// Returns document files of the account from the last MAXDOCUMENTDAYS days; files that
        /// CreateAcctFile cannot map are skipped, and each kept file is linked to aAcct and filled
        /// with its full content.
        /// </summary>
        internal static AcctFile[] LoadFiles( EbicsFileSpoolerFolder aSpoolerFolder, EbicsFileFolder aDocsFolder, Acct aAcct )
        {
            List<AcctFile> vModelFiles = new List<AcctFile>();

            EbicsAccountInfo oEbicsAccountInfo = _CreateEbicsAccount(aAcct);

            EbicsFileName[] vFileInfos = aDocsFolder.GetFiles(DateTime.Today.AddDays(-(MAXDOCUMENTDAYS - 1)), null, oEbicsAccountInfo, null, false);
            foreach (EbicsFileName oFileInfo in vFileInfos)
            {
                AcctFile oModelFile = OnlineContactEbics.CreateAcctFile(aAcct.Model, oFileInfo);
                if (oModelFile != null)
                {
                    oModelFile.Acct = aAcct;
                    using (Stream aInputStream = aSpoolerFolder.OpenRead( aDocsFolder, oFileInfo ))
                    {
                        // The whole file is copied into memory and handed over as a byte array, so
                        // each file costs its full size in memory while loading.
                        MemoryStream aBinaryBuffer = new MemoryStream();
                        aInputStream.CopyTo( aBinaryBuffer );

                        byte[] vBuffer = aBinaryBuffer.ToArray();
                        aBinaryBuffer.Dispose();

                        oModelFile.PrimeData( vBuffer );
                    }
                    vModelFiles.Add( oModelFile );
                }
            }

            return vModelFiles.ToArray();
        }


        #endregion

        // ---- Configuration ------------------------------

        public override string CountryCode
        {
            get { return m_aContactData.CountryCode; }
            set { m_aContactData.CountryCode = value; }
        }

        public override string BankCode
        {
            get { return m_aContactData.BankCode; }
            set { m_aContactData.BankCode = value; }
        }

        public override string Internet
        {
            get { return m_aContactData.Internet; }
            set { m_aContactData.Internet = value; }
        }

        public override string TanProcedure
        {
            // No TAN procedure applies to a spooler folder: the getter returns null and the setter
            // ignores the value, as for SecurityMediaID below.
            get { return null; }
            set { }
        }

        public override OnlineContactSecurityMediaType SecurityMediaType
        {
            get { return OnlineContactSecurityMediaType.None; }
        }

        public override string SecurityMediaID
        {
            get { return null; }
            set { }
        }

        // ---- Utility Methods --------------------------

        private bool _GetSpoolerCredentials(out EbicsFileSpoolerCredentials aCredentials)
        {
            // Credentials stay null when no UserID is set, which still counts as success; only a
            // cancelled PIN prompt returns false.
            aCredentials = null;
            if (!string.IsNullOrEmpty( UserID ))
            {
                string sPin = GetPinForContact(Script, 999);
                if (sPin == null)
                {
                    // A null PIN means the prompt was cancelled; this is logged as information
                    // rather than an error.
                    Script.DocketAppend( OnlineDocketIcon.Info, Txt.Get( "OnlineContactSpoolerFolder_Cancelled" ) );
                    return false;
                }
                aCredentials = new EbicsFileSpoolerCredentials( UserID, sPin );
            }
            return true;
        }

        private static SwiftBalance _GetEntriesFromCamt053Document( SepaDocument aCamtDocument,
            List<AcctStmtEntry> vAcctStmtEntries, Model aModel, Acct aAcct, DateTime tFromDate, DateTime tToDate )
        {
            // The cast expects the document to hold a bank-to-customer statement; any other
            // message type throws InvalidCastException.
            SepaBankToCustomerStatement aCamtMessage = (SepaBankToCustomerStatement) aCamtDocument.Message;
            return aModel.ConvertCamt053(aCamtMessage, vAcctStmtEntries, aAcct, tFromDate, tToDate);
        }

        private static void _GetEntriesFromCamt052Document(SepaDocument aCamtDocument,
            List<AcctStmtEntry> vAcctStmtEntries, Model aModel, Acct aAcct)
        {
            SepaBankToCustomerAccountReport aCamtMessage = (SepaBankToCustomerAccountReport) aCamtDocument.Message;
            aModel.ConvertCamt052(aCamtMessage, vAcctStmtEntries, aAcct);
        }

        private static EbicsAccountInfo _CreateEbicsAccount( Acct aAcct )
        {
            // A null account yields null account info, which is then passed to GetFiles as the
            // account filter.
            if (aAcct == null) return null;
            return new EbicsAccountInfo
            {
                IBAN = aAcct.IBAN,
                BIC = aAcct.BIC,
                AcctNo = aAcct.AcctNo,
                BankCode = aAcct.BankCode,
                Currency = aAcct.CurrencyCode
            };
        }

        private static Acct _CreateModelAcct( Model aModel, EbicsAccountInfo aEbicsAccount )
        {
            // Reverse of _CreateEbicsAccount: copies the same five fields into a new bank account.
            if (aEbicsAccount == null) return null;
            return new Acct( aModel, AcctTypes.Bank )
            {
                IBAN = aEbicsAccount.IBAN,
                BIC = aEbicsAccount.BIC,
                AcctNo = aEbicsAccount.AcctNo,
                BankCode = aEbicsAccount.BankCode,
                CurrencyCode = aEbicsAccount.Currency
            };
        }

        public override OnlineSendReceiveFlags SupportsPreload()
        {
            // Statements and files are offered for preload.
            return OnlineSendReceiveFlags.Statements | OnlineSendReceiveFlags.Files;
        }

        protected override OnlineContactResult OnPreload( OnlineSendReceiveFlags nSendRecvFlags, DateTime tFromDate, DateTime tToDate )
        {
            // - Retrieve last executed spooler time stamp
            DateTime tLastExecuted = DateTime.MinValue;
            // The last successful spooler run for HostID and CustomerID; without one,
            // tLastExecuted stays MinValue and the age check below is always true.
            EbicsFileSpoolerResult aSpoolerResult = m_aSpoolerFolder.GetLastOkay(HostID, CustomerID);
            if (aSpoolerResult != null)
            {
                tLastExecuted = aSpoolerResult.Timestamp.ToLocalTime();
            }

            // - If the spooler was not executed recently, run it now and
            //   fetch its result again.
            if ((DateTime.Now - tLastExecuted).TotalHours > 1)
            {
                // Runs the spooler on the whole contact folder, not only on the HostID and
                // CustomerID subfolders.
                EbicsFileSpooler aSpooler = new EbicsFileSpooler(m_aSpoolerFolder, m_aSpoolerFolder.GetContactFolder(), null);
                aSpooler.Execute();

                aSpoolerResult = m_aSpoolerFolder.GetLastOkay(HostID, CustomerID);
            }

            OnlineContactResult nRetVal = OnlineContactResult.SuccessContinue;

            if (aSpoolerResult != null)
            {
                nRetVal = _DocketAppendSpoolerResult(aSpoolerResult);
            }
            else
            {
                // Still no result after a run means no successful run was ever recorded; this is
                // logged as fatal and disconnects.
                Script.DocketAppend( OnlineDocketIcon.Fatal, Txt.Get( "OnlineContactSpoolerFolder_SpoolerNeverExecuted" ) );
                nRetVal = OnlineContactResult.ErrorDisconnect;
            }

            return nRetVal;
        }

        private OnlineContactResult _DocketAppendSpoolerResult( EbicsFileSpoolerResult aSpoolerResult )
        {
            // Writes two docket lines, the last run time and the result description; an old run or
            // a non-success code yields ErrorContinue, so the session continues but reports an
            // error.
            DateTime tTimeUtc = aSpoolerResult.Timestamp;
            DateTime tTimeLocal = tTimeUtc.ToLocalTime();
            OnlineDocketIcon nDocketIcon = OnlineDocketIcon.None;
            OnlineContactResult nRetVal = OnlineContactResult.SuccessContinue;

            // Measured against midnight: a last run more than 48 hours before today is reported
            // as an error, but the session continues.
            if ((DateTime.Today - tTimeLocal).TotalHours > 48)
            {
                // A run at 23:00 local time three days ago is 49 hours before today's midnight,
                // above 48, so it is flagged; a run 47 hours before midnight is not.
                nDocketIcon = OnlineDocketIcon.Error;
                nRetVal = OnlineContactResult.ErrorContinue;
            }

            Script.DocketAppend( nDocketIcon, Txt.Format( "OnlineContactSpoolerFolder_LastExecuteSpooler", tTimeLocal ) );

            // The time line keeps the None icon when the run is recent; the icon of the second
            // line depends only on the result code.
            if (aSpoolerResult.ResultCode == EbicsFileSpoolerResultCode.Success)
                nDocketIcon = OnlineDocketIcon.Success;
            else
            {
                nDocketIcon = OnlineDocketIcon.Error;
                nRetVal = OnlineContactResult.ErrorContinue;
            }

            Script.DocketAppend(
                nDocketIcon,
                EbicsFileSpoolerResultCodeConverter.GetDescription( aSpoolerResult.ResultCode ) );

            return nRetVal;
        }
    }
}
