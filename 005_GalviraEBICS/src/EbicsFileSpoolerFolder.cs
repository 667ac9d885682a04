/*
 * Manages an EBICS file spooler rooted in one directory, laid out as host folders that hold
 * partner folders, which in turn hold named boxes such as outbox and the camt boxes. The spooler
 * can be protected by per-folder access control lists. When it is protected, each folder key
 * either comes from the current user's access-control entry in that folder or is derived by
 * hashing the parent folder's key with the folder name, recursing up to the spooler root. OpenRead
 * and OpenWrite wrap file streams in crypto streams keyed that way, and the upload, result and
 * journal methods go through them. The protection flag and the current credentials are the shared
 * state; SetupAccessControl turns protection on for an unprotected spooler.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using Galvira.Crypto;
using Galvira.Sepa;

namespace Galvira.EBICS
{
    public class EbicsFileSpoolerFolder : EbicsFileFolder
    {
        /// <summary>
        /// Credentials, when given, must carry both a name and a password. Null credentials are
        /// allowed and leave the instance anonymous; on a protected spooler, HasAccess then returns
        /// false and every encrypted open throws.
        /// </summary>
        public EbicsFileSpoolerFolder (
            string sSpoolerFolder,
            EbicsFileSpoolerCredentials aUserCredentials = null
            )
            : base(sSpoolerFolder)
        {
            if (aUserCredentials != null) {
                if (aUserCredentials.UserName == null || aUserCredentials.Password == null) {
                    throw new ArgumentException("Must provide UserName and Password");
                }
            }
            if (!Exists) {
                throw new ArgumentException("Directory " + sSpoolerFolder + " does not exist!");
            }

            string sAccessControlPath;
            sAccessControlPath = Path.Combine(FolderPath, ACCESSFILENAME);

            m_aUserCredentials = aUserCredentials;
            // Protection is decided once here, by whether the access file exists in the spooler
            // root. Only SetupAccessControl changes the flag afterwards.
            m_fIsProtected = File.Exists(sAccessControlPath);
        }

        public bool IsProtected
        {
            get { return m_fIsProtected; }
        }

        /// <summary>
        /// Appended to a dot-prefixed copy of an upload's base name to form its result file in the
        /// outbox; see LoadOrderResult.
        /// </summary>
        public const string RESULTFILENAMESUFFIX = ".result";

        /// <summary>
        /// The only user name accepted by SetupAccessControl, and the only one
        /// CreateAccessControlEntry accepts for the current credentials.
        /// </summary>
        public const string ROOT = "root";
        public const string BOX_CAMT053 = "camt053";
        public const string BOX_CAMT052 = "camt052";
        public const string BOX_CAMT054 = "camt054";
        public const string BOX_DOCS = "docs";
        public const string BOX_OUTBOX = "outbox";

        /// <summary>
        /// Each box getter passes fCreate true, so host, partner and box directories are created on
        /// disk even when the caller only reads.
        /// </summary>
        public EbicsFileFolder GetCamt053Folder(string sHostID, string sPartnerID)
        {
            return GetBoxFolder(sHostID, sPartnerID, BOX_CAMT053, true);
        }

        public EbicsFileFolder GetCamt052Folder(string sHostID, string sPartnerID)
        {
            return GetBoxFolder(sHostID, sPartnerID, BOX_CAMT052, true);
        }

        public EbicsFileFolder GetCamt054Folder(string sHostID, string sPartnerID)
        {
            return GetBoxFolder(sHostID, sPartnerID, BOX_CAMT054, true);
        }

        public EbicsFileFolder GetDocsFolder(string sHostID, string sPartnerID)
        {
            return GetBoxFolder(sHostID, sPartnerID, BOX_DOCS, true);
        }

        public EbicsFileFolder GetOutboxFolder(string sHostID, string sPartnerID)
        {
            return GetBoxFolder(sHostID, sPartnerID, BOX_OUTBOX, true);
        }

        /// <summary>
        /// Rejects a box name that contains any character from Path.GetInvalidFileNameChars, then
        /// resolves the partner folder, which validates both IDs, and takes the box as its
        /// subfolder. With fCreate false, the returned folder object can refer to a directory that
        /// does not exist.
        /// </summary>
        public EbicsFileFolder GetBoxFolder(string sHostID, string sPartnerID, string sBoxName, bool fCreate)
        {
            if (sBoxName == null) {
                throw new ArgumentNullException("sBoxName");
            }
            if (!_IsValidFileName(sBoxName)) {
                throw new ArgumentException(sBoxName, "sBoxName");
            }
            EbicsFileFolder aPartnerFolder;
            aPartnerFolder = GetPartnerFolder(sHostID, sPartnerID, fCreate);
            return aPartnerFolder.GetSubFolder(sBoxName, fCreate);
        }

        /// <summary>
        /// A configured global contact folder path takes precedence. Only when that path is null or
        /// empty does the spooler use its own contact folder bound to this instance.
        /// </summary>
        public IEbicsContactFolder GetContactFolder()
        {
            IEbicsContactFolder aContactFolder;
            if (!String.IsNullOrEmpty(EbicsConfig.ContactFolderPath)) {
                // Use global contact folder
                aContactFolder = EbicsContactFolder.Default;
            }
            else {
                aContactFolder = new EbicsFileSpoolerContactFolder(this);
            }
            return aContactFolder;
        }

        /// <summary>
        /// Keeps only the immediate subfolders whose names pass the host ID check, so other
        /// directories in the root are skipped. The result is an empty array, not null, when none
        /// qualify.
        /// </summary>
        public EbicsFileFolder[] GetHostFolders()
        {
            List<EbicsFileFolder> vHostFolders;
            vHostFolders = new List<EbicsFileFolder>();
            EbicsFileFolder[] vSubFolders;
            vSubFolders = GetSubFolders();
            foreach (EbicsFileFolder aSubFolder in vSubFolders) {
                if (EbicsUtil.IsValidHostID(aSubFolder.FolderName)) {
                    vHostFolders.Add(aSubFolder);
                }
            }
            return vHostFolders.ToArray();
        }

        /// <summary>
        /// The host ID is neither validated nor created here. A missing host folder yields an empty
        /// array rather than an exception, and subfolders failing the ID check are left out.
        /// </summary>
        public EbicsFileFolder[] GetPartnerFolders(string sHostID)
        {
            List<EbicsFileFolder> vPartnerFolders;
            vPartnerFolders = new List<EbicsFileFolder>();
            EbicsFileFolder aPartnerFolder = GetSubFolder(sHostID, false);
            if (aPartnerFolder.Exists) {
                EbicsFileFolder[] vSubFolders;
                vSubFolders = aPartnerFolder.GetSubFolders();
                foreach (EbicsFileFolder aSubFolder in vSubFolders) {
                    if (EbicsUtil.IsValidID(aSubFolder.FolderName)) {
                        vPartnerFolders.Add(aSubFolder);
                    }
                }
            }
            return vPartnerFolders.ToArray();
        }

        public EbicsFileFolder GetPartnerFolder(string sHostID, string sPartnerID, bool fCreate)
        {
            if (sHostID == null) {
                throw new ArgumentNullException("sHostID");
            }
            if (!EbicsUtil.IsValidHostID(sHostID)) {
                throw new ArgumentException(sHostID, "sHostID");
            }
            if (sPartnerID == null) {
                throw new ArgumentNullException("sPartnerID");
            }
            if (!EbicsUtil.IsValidID(sPartnerID)) {
                throw new ArgumentException(sPartnerID, "sPartnerID");
            }
            // Both IDs are checked before they are combined, so an invalid ID throws before any
            // directory is created.
            string sPartnerFolder = Path.Combine(sHostID, sPartnerID);
            return GetFolder(sPartnerFolder, fCreate);
        }

        /// <summary>
        /// A null or empty path yields the spooler root itself. The path is combined as given,
        /// without validation. Directory.CreateDirectory creates every missing level and does
        /// nothing if the directory already exists.
        /// </summary>
        public EbicsFileFolder GetFolder(string sPath, bool fCreate)
        {
            string sFolderPath = FolderPath;
            if (!String.IsNullOrEmpty(sPath)) {
                sFolderPath = Path.Combine(sFolderPath, sPath);
            }
            if (fCreate) {
                Directory.CreateDirectory(sFolderPath);
            }
            return new EbicsFileFolder(sFolderPath);
        }

        /// <summary>
        /// Enables protection on a spooler that has none. The caller must pass root credentials
        /// with a password, this instance must not already hold credentials, and no access file may
        /// exist in the root. A new key from CrySimpleCrypt becomes the root folder key; it is
        /// stored only inside a single root entry in the new list. Every other folder key is later
        /// derived from it unless a folder has its own entry.
        /// </summary>
        public void SetupAccessControl(EbicsFileSpoolerCredentials aRootCredentials)
        {
            if (aRootCredentials == null) {
                throw new ArgumentNullException("aRootCredentials");
            }
            if (aRootCredentials.UserName != ROOT) {
                throw new ArgumentException("UserName", "aRootCredentials");
            }
            if (aRootCredentials.Password == null) {
                throw new ArgumentException("Password", "aRootCredentials");
            }
            if (m_aUserCredentials != null) {
                throw new InvalidOperationException();
            }

            // Fails if an access control file already exists
            string sPathACL = Path.Combine(FolderPath, ACCESSFILENAME);
            if (File.Exists(sPathACL)) {
                throw new InvalidOperationException();
            }

            CrySimpleCrypt aSimpleCrypt = new CrySimpleCrypt();
            byte[] vbFolderKey = aSimpleCrypt.GenerateKey();

            EbicsFileSpoolerAccessControlList aAccessControlList;
            aAccessControlList = new EbicsFileSpoolerAccessControlList();

            EbicsFileSpoolerAccessControlEntry aAccessControlEntry;
            aAccessControlEntry = new EbicsFileSpoolerAccessControlEntry(aRootCredentials, vbFolderKey);
            aAccessControlList.AddAccessControlEntry(aAccessControlEntry);

            aAccessControlList.Save(sPathACL, EbicsVersion.H005);

            // Adopting the root credentials lets this instance read and write encrypted files at
            // once, without constructing a new spooler object.
            m_aUserCredentials = aRootCredentials;
            m_fIsProtected = true;
        }

        /// <summary>
        /// Returns the folder's own list, or a new empty one when the folder has no access file.
        /// Callers can therefore always add to the result and write it back with
        /// UpdateAccessControlList.
        /// </summary>
        public EbicsFileSpoolerAccessControlList ObtainAccessControlList(EbicsFileFolder aFileFolder)
        {
            if (aFileFolder == null) {
                throw new ArgumentNullException("aFileFolder");
            }
            if (!IsProtected) {
                throw new InvalidOperationException("Access Control not enabled!");
            }
            EbicsFileSpoolerAccessControlList aAccessControlList;
            aAccessControlList = _LoadACL(aFileFolder.FolderPath);
            if (aAccessControlList == null) {
                aAccessControlList = new EbicsFileSpoolerAccessControlList();
            }
            return aAccessControlList;
        }

        public void UpdateAccessControlList(
            EbicsFileFolder aFileFolder,
            EbicsFileSpoolerAccessControlList aAccessControlList
            )
        {
            if (aFileFolder == null) {
                throw new ArgumentNullException("aFileFolder");
            }
            if (aAccessControlList == null) {
                throw new ArgumentNullException("aAccessControlList");
            }
            if (!IsProtected) {
                throw new InvalidOperationException("Access Control not enabled!");
            }

            string sPathACL;
            sPathACL = Path.Combine(aFileFolder.FolderPath, ACCESSFILENAME);
            // An empty list is not saved; the file is removed instead, so the folder falls back to
            // a key derived from its parent. File.Delete does not throw when the file is already
            // absent.
            if (aAccessControlList.Count > 0) {
                aAccessControlList.Save(sPathACL, EbicsVersion.H005);
            }
            else {
                // Delete ACL file
                File.Delete(sPathACL);
            }
        }

        /// <summary>
        /// Builds, without storing, an entry that gives another user the folder's current key. The
        /// current credentials must be root's. The key is whatever root obtains for the folder,
        /// either from an entry there or by derivation from its parent, so files already encrypted
        /// in the folder keep working under the new entry. Returns null when root cannot obtain the
        /// key.
        /// </summary>
        public EbicsFileSpoolerAccessControlEntry CreateAccessControlEntry(
            EbicsFileFolder aFileFolder,
            EbicsFileSpoolerCredentials aUserCredentials
            )
        {
            EbicsFileSpoolerCredentials aRootCredentials;
            aRootCredentials = m_aUserCredentials;

            if (aFileFolder == null) {
                throw new ArgumentNullException("aFileFolder");
            }
            if (aRootCredentials == null) {
                throw new ArgumentNullException("aRootCredentials");
            }
            if (aUserCredentials == null) {
                throw new ArgumentNullException("aUserCredentials");
            }
            if (aRootCredentials.UserName != ROOT) {
                throw new ArgumentException("UserName", "aRootCredentials");
            }
            if (aRootCredentials.Password == null) {
                throw new ArgumentException("Password", "aRootCredentials");
            }
            if (aUserCredentials.UserName == null) {
                throw new ArgumentException("UserName", "aUserCredentials");
            }
            if (aUserCredentials.Password == null) {
                throw new ArgumentException("Password", "aUserCredentials");
            }

            byte[] vbFolderKey = _ObtainFolderKey(aFileFolder.FolderPath);
            if (vbFolderKey == null) {
                return null;
            }
            else {
                EbicsFileSpoolerAccessControlEntry aAccessControlEntry;
                aAccessControlEntry = new EbicsFileSpoolerAccessControlEntry(
                    aUserCredentials, vbFolderKey);
                return aAccessControlEntry;
            }
        }

        /// <summary>
        /// The entry is built from the folder's current key before the list is loaded and
        /// rewritten. The new entry therefore holds the same key that derivation gave the folder
        /// before it had a list of its own.
        /// </summary>
        public EbicsFileSpoolerAccessControlEntry AddAccessControlEntry(
            EbicsFileFolder aFileFolder,
            EbicsFileSpoolerCredentials aUserCredentials
            )
        {
            EbicsFileSpoolerAccessControlEntry aAccessControlEntry;
            aAccessControlEntry = CreateAccessControlEntry(
                aFileFolder, aUserCredentials);

            EbicsFileSpoolerAccessControlList aAccessControlList;
            aAccessControlList = ObtainAccessControlList(aFileFolder);
            aAccessControlList.AddAccessControlEntry(aAccessControlEntry);

            UpdateAccessControlList(aFileFolder, aAccessControlList);

            return aAccessControlEntry;
        }

        /// <summary>
        /// An unprotected spooler grants access to anyone. Otherwise, access means the current
        /// credentials can obtain a key for the folder through an entry in that folder or in one of
        /// its ancestors.
        /// </summary>
        public bool HasAccess(EbicsFileFolder aFileFolder)
        {
            if (aFileFolder == null) {
                throw new ArgumentNullException("aFileFolder");
            }

            if (!IsProtected) {
                return true;
            }
            if (m_aUserCredentials == null
                || m_aUserCredentials.UserName == null
                || m_aUserCredentials.Password == null) {
                return false;
            }

            byte[] vbFolderKey = _ObtainFolderKey(aFileFolder.FolderPath);
            return (vbFolderKey != null);
        }

        // ==========================================================================

        public Stream OpenRead(EbicsFileFolder aFileFolder, EbicsFileName aFileName)
        {
            if (aFileFolder == null) {
                throw new ArgumentNullException("aFileFolder");
            }
            if (aFileName == null) {
                throw new ArgumentNullException("aFileName");
            }
            // The encryption flag comes from the file name object, not from the spooler's
            // protection state.
            return OpenRead(aFileFolder, aFileName.FileSystemFileName, aFileName.IsEncrypted);
        }

        /// <summary>
        /// For an encrypted file, the folder key must be obtainable; otherwise an ArgumentException
        /// is thrown before the file is opened. The file is opened with FileShare.None, so any
        /// other open of it fails while this stream lives. The caller owns the returned stream. If
        /// wrapping fails, the raw file stream is disposed and the error rethrown.
        /// </summary>
        public Stream OpenRead(EbicsFileFolder aFileFolder, string sFileName, bool fIsEncrypted)
        {
            if (aFileFolder == null) {
                throw new ArgumentNullException("aFileFolder");
            }
            if (sFileName == null) {
                throw new ArgumentNullException("sFileName");
            }

            byte[] vbFolderKey = null;
            string sFolderPath = aFileFolder.FolderPath;
            string sFilePath = Path.Combine(sFolderPath, sFileName);
            if (fIsEncrypted) {
                if (m_aUserCredentials == null) {
                    throw new ArgumentException("Cannot read encrypted file without credentials.");
                }
                if (!IsProtected) {
                    throw new ArgumentException("Spooler folder is not using encryption.");
                }
                vbFolderKey = _ObtainFolderKey(sFolderPath);
                if (vbFolderKey == null) {
                    throw new ArgumentException("Wrong user or password.");
                }
            }

            Stream aInputStream = File.Open(sFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
            try {
                if (vbFolderKey != null) {
                    aInputStream = new CryInputStream(aInputStream, vbFolderKey);
                }
                return aInputStream;
            }
            catch {
                aInputStream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Changes the caller's name object: IsEncrypted is set to the spooler's protection state,
        /// then any existing file under that name is deleted through the folder before the new one
        /// is created.
        /// </summary>
        public Stream OpenWrite(EbicsFileFolder aFileFolder, EbicsFileName aFileName)
        {
            if (aFileFolder == null) {
                throw new ArgumentNullException("aFileFolder");
            }
            if (aFileName == null) {
                throw new ArgumentNullException("aFileName");
            }
            aFileName.IsEncrypted = IsProtected;
            aFileFolder.Delete(aFileName);
            return OpenWrite(aFileFolder, aFileName.FileSystemFileName, aFileName.IsEncrypted);
        }

        /// <summary>
        /// Applies the same key checks as OpenRead. FileMode.Create truncates an existing file, so
        /// writing replaces content rather than appending. The caller owns and must dispose the
        /// returned stream.
        /// </summary>
        public Stream OpenWrite(EbicsFileFolder aFileFolder, string sFileName, bool fIsEncrypted)
        {
            if (aFileFolder == null) {
                throw new ArgumentNullException("aFileFolder");
            }
            if (sFileName == null) {
                throw new ArgumentNullException("sFileName");
            }

            byte[] vbFolderKey = null;
            string sFolderPath = aFileFolder.FolderPath;
            string sFilePath = Path.Combine(sFolderPath, sFileName);
            if (fIsEncrypted) {
                if (m_aUserCredentials == null) {
                    throw new ArgumentException("Cannot write encrypted file without credentials.");
                }
                if (!IsProtected) {
                    throw new ArgumentException("Spooler folder is not using encryption.");
                }
                vbFolderKey = _ObtainFolderKey(sFolderPath);
                if (vbFolderKey == null) {
                    throw new ArgumentException("Wrong user or password.");
                }
            }

            Stream aOutputStream = File.Open(sFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
            try {
                if (vbFolderKey != null) {
                    aOutputStream = new CryOutputStream(aOutputStream, vbFolderKey);
                }
                return aOutputStream;
            }
            catch {
                aOutputStream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Writes a SEPA document into the partner's outbox under a name built from the document.
        /// The outbox lock is held across both the existence check and the write, so another submit
        /// taking the same lock cannot create that name in between. A failed lock raises
        /// EbicsFileSpoolerException; an existing file raises ArgumentException. In both cases
        /// nothing is written, and finally releases the lock on every path after it was taken.
        /// </summary>
        public EbicsFileName SubmitSepaUpload(string sHostID, string sPartnerID, SepaDocument aSepaDocument)
        {
            if (sHostID == null) {
                throw new ArgumentNullException("sHostID");
            }
            if (!EbicsUtil.IsValidHostID(sHostID)) {
                throw new ArgumentException(sHostID, "sHostID");
            }
            if (sPartnerID == null) {
                throw new ArgumentNullException("sPartnerID");
            }
            if (!EbicsUtil.IsValidID(sPartnerID)) {
                throw new ArgumentException(sPartnerID, "sPartnerID");
            }
            if (aSepaDocument == null) {
                throw new ArgumentNullException("aSepaDocument");
            }
            EbicsFileName aFileName = EbicsFileName.BuildFileName(aSepaDocument);
            EbicsFileFolder aOutboxFolder = GetOutboxFolder(sHostID, sPartnerID);
            if (!aOutboxFolder.Lock()) {
                throw new EbicsFileSpoolerException();
            }
            try {
                if (aOutboxFolder.FileExists(aFileName)) {
                    throw new ArgumentException("A file " + aFileName.FileName + " already exists");
                }
                using (Stream aOutputStream = OpenWrite(aOutboxFolder, aFileName)) {
                    aSepaDocument.WriteDocument(aOutputStream);
                    aOutputStream.Flush();
                }
                return aFileName;
            }
            finally {
                aOutboxFolder.Unlock();
            }
        }

        /// <summary>
        /// Copies an arbitrary source file into the outbox under a name built from today's date,
        /// the order type, a single file ID and the source file's extension. When no file ID is
        /// given, one is generated with the prefix F. Locking and the existing-file check work as
        /// in SubmitSepaUpload.
        /// </summary>
        public EbicsFileName SubmitFileUpload(
            string sHostID,
            string sPartnerID,
            string sSourceFilePath,
            string sOrderType,
            string sFileId = null
            )
        {
            if (sHostID == null) {
                throw new ArgumentNullException("sHostID");
            }
            if (!EbicsUtil.IsValidHostID(sHostID)) {
                throw new ArgumentException("Invalid!", "sHostID");
            }
            if (sPartnerID == null) {
                throw new ArgumentNullException("sPartnerID");
            }
            if (!EbicsUtil.IsValidID(sPartnerID)) {
                throw new ArgumentException("Invalid!", "sPartnerID");
            }
            if (sSourceFilePath == null) {
                throw new ArgumentNullException("sSourceFilePath");
            }
            if (sSourceFilePath.Length == 0) {
                throw new ArgumentException();
            }
            if (sOrderType == null) {
                throw new ArgumentNullException("sOrderType");
            }
            if (!EbicsUtil.IsValidOrderType(sOrderType)) {
                throw new ArgumentException("Invalid OrderType " + sOrderType + "!");
            }
            if (sFileId == null) {
                sFileId = Sepa.SepaUtil.GenerateIdentification("F");
            }

            // DateTime.Today is the local date, so the name follows the machine's time zone.
            EbicsFileName aFileName = EbicsFileName.BuildFileName(DateTime.Today, sOrderType, new string[] { sFileId },
                Path.GetExtension(sSourceFilePath));
            EbicsFileFolder aOutboxFolder = GetOutboxFolder(sHostID, sPartnerID);
            if (!aOutboxFolder.Lock()) {
                throw new EbicsFileSpoolerException();
            }
            try {
                if (aOutboxFolder.FileExists(aFileName)) {
                    throw new ArgumentException("A file " + aFileName.FileName + " already exists");
                }
                using (Stream aOutputStream = OpenWrite(aOutboxFolder, aFileName)) {
                    // The source is opened only after the lock is taken and the destination is
                    // created. If it cannot be opened, the exception arises inside the try, so the
                    // lock is still released.
                    using (Stream aInputStream = File.OpenRead(sSourceFilePath)) {
                        aInputStream.CopyTo(aOutputStream);
                    }
                    aOutputStream.Flush();
                }
                return aFileName;
            }
            finally {
                aOutboxFolder.Unlock();
            }
        }

        /// <summary>
        /// Looks for the result of an earlier upload next to it in the outbox. It tries the plain
        /// dot-prefixed name first, then the same name with .cryptd appended, which is read as
        /// encrypted. For a base name abc, it tries .abc.result and then .abc.result.cryptd; null
        /// means neither exists yet. GetOutboxFolder validates both IDs and creates the folders.
        /// </summary>
        public EbicsFileTransferResult LoadOrderResult(
            string sHostID,
            string sPartnerID,
            EbicsFileName aFileName
            )
        {
            EbicsFileFolder aOutboxFolder;
            aOutboxFolder = GetOutboxFolder(sHostID, sPartnerID);
            string sBaseName;
            sBaseName = "." + aFileName.FileNameWithoutSuffix + RESULTFILENAMESUFFIX;
            string sFileName = Path.Combine(aOutboxFolder.FolderPath, sBaseName);
            bool fEncrypted = false;
            if (!File.Exists(sFileName)) {
                sFileName = sFileName + ".cryptd";
                if (!File.Exists(sFileName)) {
                    return null;
                }
                fEncrypted = true;
            }

            EbicsFileTransferResult aTransferResult = new EbicsFileTransferResult();
            using (Stream aInputStream = OpenRead(aOutboxFolder, sFileName, fEncrypted)) {
                aTransferResult.Load(aInputStream, EbicsVersion.H005);
            }

            return aTransferResult;
        }

        /// <summary>
        /// Loads the outbox journal on every call and searches it with the upload's file name,
        /// which FindJournalEntry compares against each entry's OrderID. Returns null when no entry
        /// matches, including when the journal file is missing.
        /// </summary>
        public EbicsFileSpoolerJournalEntry GetJournalEntry(string sHostID, string sPartnerID, EbicsFileName aFileName)
        {
            EbicsFileFolder aOutboxFolder = GetOutboxFolder(sHostID, sPartnerID);
            EbicsFileSpoolerJournal aJournal = EbicsFileSpoolerJournal.LoadJournal(this, aOutboxFolder);
            return aJournal.FindJournalEntry(aFileName.FileName);
        }

        /// <summary>
        /// Appends one text line per result to the okay file in the partner folder, creating the
        /// folder and the file if needed. GetLastOkay reads back only the final line, so the newest
        /// result is the one that counts.
        /// </summary>
        public void AppendOkay(string sHostID, string sPartnerID, EbicsFileSpoolerResult aSpoolerResult)
        {
            using (StreamWriter aWriter = File.AppendText(_GetOkayFilePath(sHostID, sPartnerID))) {
                aWriter.WriteLine(aSpoolerResult.ToString());
            }
        }

        /// <summary>
        /// Returns null when the file is missing or has no lines; otherwise only the last line is
        /// parsed.
        /// </summary>
        public EbicsFileSpoolerResult GetLastOkay(string sHostID, string sPartnerID)
        {
            string sOkayFilePath = _GetOkayFilePath(sHostID, sPartnerID);
            if (!File.Exists(sOkayFilePath)) {
                return null;
            }
            string[] vsOkayLines = File.ReadAllLines(sOkayFilePath);
            if (vsOkayLines == null || vsOkayLines.Length == 0) {
                return null;
            }
            string sLastOkayLine = vsOkayLines[vsOkayLines.Length - 1];
            EbicsFileSpoolerResult aLastOkay;
            aLastOkay = EbicsFileSpoolerResult.FromString(sLastOkayLine);
            return aLastOkay;
        }

        // ===================================================================

        private static EbicsFileSpoolerAccessControlEntry _FindACE(string sFolderPath, string sUserName)
        {
            // A missing list and a list without this user both yield null, and _ObtainFolderKey
            // treats the two cases alike by deriving from the parent.
            EbicsFileSpoolerAccessControlList aAccessControlList;
            aAccessControlList = _LoadACL(sFolderPath);
            if (aAccessControlList != null) {
                return aAccessControlList.FindUser(sUserName);
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when the folder has no access file.
        /// ObtainAccessControlList turns that null into a new list.
        /// </summary>
        private static EbicsFileSpoolerAccessControlList _LoadACL(string sFolderPath)
        {
            string sPathACL;
            sPathACL = Path.Combine(sFolderPath, ACCESSFILENAME);
            if (!File.Exists(sPathACL)) {
                return null;
            }
            EbicsFileSpoolerAccessControlList aAccessControlList;
            aAccessControlList = new EbicsFileSpoolerAccessControlList();
            aAccessControlList.Load(sPathACL, EbicsVersion.H005);
            return aAccessControlList;
        }

        /// <summary>
        /// Resolves a folder key with the current credentials, which must be non-null because their
        /// user name is read without a check. If the folder's list has an entry for the user, that
        /// entry alone decides; even a null result from it is returned without trying the parent.
        /// Otherwise the parent's key is obtained recursively and hashed with this folder's name.
        /// Example: with only a root entry, root/H1/P1/outbox gets SHA256(SHA256(SHA256(rootKey +
        /// "H1") + "P1") + "outbox").
        /// </summary>
        private byte[] _ObtainFolderKey(string sFolderPath)
        {
            EbicsFileSpoolerAccessControlEntry aAccessControlEntry;
            aAccessControlEntry = _FindACE(sFolderPath, m_aUserCredentials.UserName);
            byte[] vbFolderKey = null;
            if (aAccessControlEntry == null) {
                string sParentFolderPath = _GetParentFolder(sFolderPath);
                if (sParentFolderPath != null) {
                    byte[] vbParentFolderKey = _ObtainFolderKey(sParentFolderPath);
                    if (vbParentFolderKey != null) {
                        string sFolderName = Path.GetFileName(sFolderPath);
                        vbFolderKey = _DeriveFolderKey(vbParentFolderKey, sFolderName);
                    }
                }
            }
            else {
                vbFolderKey = aAccessControlEntry.ObtainFolderKey(m_aUserCredentials);
            }
            return vbFolderKey;
        }

        /// <summary>
        /// The stop test is an exact string comparison with the root's FolderPath, so paths must be
        /// formed the same way as the root's. Otherwise the climb passes the root and continues
        /// until Path.GetDirectoryName returns null at the file-system root.
        /// </summary>
        private string _GetParentFolder(string sFolderPath)
        {
            if (sFolderPath == this.FolderPath) {
                return null;
            }
            else {
                return Path.GetDirectoryName(sFolderPath);
            }
        }

        /// <summary>
        /// The child key is SHA-256 over the parent key bytes followed by the UTF-8 bytes of the
        /// folder name. The result is 32 bytes whatever the parent key's length. Renaming a folder
        /// without its own entry changes its derived key and the keys of everything beneath it.
        /// </summary>
        private static byte[] _DeriveFolderKey(byte[] vbParentFolderKey, string sFolderName)
        {
            CryDigest aKeyHash = new CrySHA256();
            aKeyHash.Initialize();
            aKeyHash.HashCore(vbParentFolderKey);
            aKeyHash.HashCore(Encoding.UTF8.GetBytes(sFolderName));
            return aKeyHash.HashFinal();
        }

        /// <summary>
        /// Null or empty names fail. Otherwise, any character from Path.GetInvalidFileNameChars
        /// rejects the name; that set depends on the platform and includes '/' on all of them.
        /// </summary>
        private static bool _IsValidFileName(string sFileName)
        {
            if (string.IsNullOrEmpty(sFileName)) {
                return false;
            }
            char[] vInvalidChars = Path.GetInvalidFileNameChars();
            return (sFileName.IndexOfAny(vInvalidChars) < 0);
        }

        /// <summary>
        /// Creates the partner folder as a side effect, so even GetLastOkay can create it. The okay
        /// file is written and read with plain File APIs, not through OpenWrite or OpenRead, so it
        /// is not passed through the crypto streams even on a protected spooler.
        /// </summary>
        private string _GetOkayFilePath(string sHostID, string sPartnerID)
        {
            EbicsFileName aFileName = new EbicsFileName(OKAYFILENAME, false, false);
            return GetPartnerFolder(sHostID, sPartnerID, true).GetFilePath(aFileName);
        }

        /// <summary>
        /// Current user; null means anonymous. It is set by the constructor or by
        /// SetupAccessControl, and CreateAccessControlEntry requires it to be root.
        /// </summary>
        private EbicsFileSpoolerCredentials m_aUserCredentials;
        /// <summary>
        /// Set at construction from whether the root access file exists, and set to true by
        /// SetupAccessControl.
        /// </summary>
        private bool m_fIsProtected;
    }
}
