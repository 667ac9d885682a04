/*
 * Stores, finds and exports the files kept for an account in a financial model. AcctFiles keeps
 * each file's content in model storage under a per-account prefix built from the object ID and
 * file type. It indexes files that have a DocumentID so that new downloads can be matched against
 * existing entries. Bulk export builds a three-level tree: AcctFileExport picks a target folder
 * per file, AcctFileExportFolder groups files into output files, and AcctFileExportFile writes
 * each group through ExportFile. MT940 statements can instead be rendered to a PDF preview by
 * AcctFileSwiftPreview, and AcctFileTypeConverter maps file types to tags, display names and MIME
 * types.
 */
using System;
using Galvira.World;
using System.Text;
using System.Collections.Generic;
using System.IO;
using Galvira.Swift;
using Galvira.Crypto;
using Galvira.AppBase;

namespace Galvira.FinModel
{
    #region Internal Classes

    /// <summary>
    /// One output file on disk, possibly holding several account files written one after another.
    /// Export returns 0 on success, or the size of the whole group on any failure, so callers can
    /// sum the results into a count of failed files.
    /// </summary>
    internal class AcctFileExportFile
    {
        /// <summary>
        /// Requested name only; when overwriting is off, the file actually created may carry a
        /// numeric suffix chosen by _CreateFile.
        /// </summary>
        private string m_sFileName;
        private List<AcctFile> m_vFiles;

        public AcctFileExportFile(string sFileName)
        {
            m_sFileName = sFileName;
            m_vFiles = new List<AcctFile>();
        }

        public void AddFile(AcctFile aFile)
        {
            m_vFiles.Add(aFile);
        }

        public int Export(string sFolderPath, bool fOverwrite, bool fSetExportedFlag)
        {
            // Sorting uses AcctFile's own ordering, which decides the order in which grouped files
            // are concatenated into the output.
            m_vFiles.Sort();

            bool fSuccess = true;

            // A null stream means the folder or file could not be created, so every file in the
            // group counts as failed and none is flagged as exported.
            FileStream aDestinationStream = _CreateFile(sFolderPath, m_sFileName, fOverwrite);
            if (aDestinationStream == null)
            {
                return m_vFiles.Count;
            }
            // The stream's Name holds the path that was really created, including any suffix, so a
            // failed write deletes that file and not m_sFileName.
            string sFilePath = aDestinationStream.Name;

            foreach (AcctFile aFile in m_vFiles)
            {
                // The first failing file stops the loop; files are only flagged as exported once
                // every file of the group was written.
                if (!AcctFiles.ExportFile(aFile, aDestinationStream))
                {
                    fSuccess = false;
                    break;
                }
            }
            if (fSuccess && fSetExportedFlag)
            {
                foreach (AcctFile aFile in m_vFiles)
                {
                    aFile.Exported = true;
                }
            }

            // The stream is closed before the delete below, because a file still held open may
            // refuse deletion.
            aDestinationStream.Dispose();
            aDestinationStream = null;

            // Partial output is removed on failure; errors while deleting are swallowed so the
            // failure count is still returned.
            if (!fSuccess)
            {
                try
                {
                    File.Delete(sFilePath);
                }
                catch { }
            }

            return fSuccess ? 0 : m_vFiles.Count;
        }

        /// <summary>
        /// Creates the folder if it is missing. Without overwrite, it probes for the first free
        /// name: if "stmt.txt" exists it tries "stmt_2.txt", then "stmt_3.txt", and so on. Any
        /// exception from the directory, path or create calls yields null.
        /// </summary>
        private static FileStream _CreateFile(string sDirectoryName, string sFileName, bool fOverwrite)
        {
            FileStream aFileStream = null;

            try
            {
                if (!Directory.Exists(sDirectoryName))
                {
                    Directory.CreateDirectory(sDirectoryName);
                }

                string sFilePath = Path.Combine(sDirectoryName, sFileName);

                if (!fOverwrite)
                {
                    int iCount = 1;
                    string sFileNameOnly = Path.GetFileNameWithoutExtension(sFileName);
                    string sExtension = Path.GetExtension(sFileName);
                    while (File.Exists(sFilePath))
                    {
                        ++iCount;
                        sFilePath = Path.Combine(sDirectoryName, sFileNameOnly + "_" + iCount.ToString() + sExtension);
                    }
                }

                // File.Create truncates an existing file, which is how overwrite mode replaces
                // earlier exports.
                aFileStream = File.Create(sFilePath);
            }
            catch
            {
                return null;
            }

            return aFileStream;
        }
    }

    /// <summary>
    /// All output files for one target folder, keyed by output name for single files or by file
    /// format for merged SWIFT files.
    /// </summary>
    internal class AcctFileExportFolder
    {
        private string m_sFolderPath;
        /// <summary>
        /// Both key kinds share this dictionary: AddFile uses unique file names, AppendSwiftFile
        /// uses FileFormat strings.
        /// </summary>
        private Dictionary<string, AcctFileExportFile> m_vExportFiles;

        public AcctFileExportFolder(string sFolderPath)
        {
            m_sFolderPath = sFolderPath;
            m_vExportFiles = new Dictionary<string, AcctFileExportFile>();
        }

        /// <summary>
        /// Each file added here gets its own output file. Names are made unique only within this
        /// batch: a second "a.pdf" becomes "a_2.pdf", a third "a_3.pdf"; clashes with files already
        /// on disk are handled later by _CreateFile.
        /// </summary>
        public void AddFile(AcctFile aFile)
        {
            string sFileName = aFile.FileName;

            int iCount = 1;
            while (m_vExportFiles.ContainsKey(sFileName))
            {
                ++iCount;
                sFileName = Path.GetFileNameWithoutExtension(aFile.FileName) + "_" + iCount.ToString() + Path.GetExtension(aFile.FileName);
            }

            AcctFileExportFile aExportFile = new AcctFileExportFile(sFileName);
            m_vExportFiles.Add(sFileName, aExportFile);
            aExportFile.AddFile(aFile);
        }

        public void AppendSwiftFile(AcctFile aFile, DateTime tTimeStamp)
        {
            // Keying by format makes every SWIFT file of the same format in this folder append to
            // a single output file.
            string sKey = aFile.FileFormat;

            AcctFileExportFile aExportFile;
            if (!m_vExportFiles.TryGetValue(sKey, out aExportFile))
            {
                // The merged name is the shared timestamp as yyyyMMddHHmmss, an underscore, the
                // FileTitle of the first file added, a dot and the lowercased format; a format
                // "ABC" gives the extension ".abc".
                aExportFile = new AcctFileExportFile(tTimeStamp.ToString("yyyyMMddHHmmss") + "_" + aFile.FileTitle + "." + aFile.FileFormat.ToLowerInvariant());
                m_vExportFiles.Add(sKey, aExportFile);
            }

            aExportFile.AddFile(aFile);
        }

        /// <summary>
        /// Groups are exported independently, so a failing group does not stop the others; the
        /// result is the total number of failed files.
        /// </summary>
        public int Export(bool fOverwrite, bool fSetExportedFlag)
        {
            int iRet = 0;
            foreach (AcctFileExportFile aExportFile in m_vExportFiles.Values)
            {
                iRet += aExportFile.Export(m_sFolderPath, fOverwrite, fSetExportedFlag);
            }
            return iRet;
        }
    }

    /// <summary>
    /// Entry point of bulk export: decides the folder for each file and whether it is merged, then
    /// triggers the writing.
    /// </summary>
    internal class AcctFileExport
    {
        private Dictionary<string, AcctFileExportFolder> m_vExportFolders;
        /// <summary>
        /// Taken once at construction, so all merged SWIFT file names from one bulk export share
        /// the same timestamp.
        /// </summary>
        private DateTime m_tTimestamp;
        private string m_sRootFolderPath;
        private bool m_fPerAcctFolder;
        private bool m_fSwiftMerge;
        
        public AcctFileExport(string sRootFolderPath, bool fPerAcctFolder, bool fSwiftMerge)
        {
            m_vExportFolders = new Dictionary<string, AcctFileExportFolder>();
            m_tTimestamp = DateTime.Now;
            m_sRootFolderPath = sRootFolderPath;
            m_fPerAcctFolder = fPerAcctFolder;
            m_fSwiftMerge = fSwiftMerge;
        }

        public void AddFile(AcctFile aFile)
        {
            string sFolderPath = m_sRootFolderPath;
            if (m_fPerAcctFolder)
            {
                Acct aAcct = aFile.Acct;
                // The subfolder prefers the account number, then the IBAN, then the object ID; ??
                // only falls through on null, so an empty account number is used as it is.
                string sSubFolder = aAcct.AcctNo ?? aAcct.IBAN ?? aAcct.OID.ToString();
                sFolderPath = Path.Combine(sFolderPath, sSubFolder);
            }

            AcctFileExportFolder aExportFolder;
            // Folders are keyed by full path, so all files of one account, or all files when there
            // are no subfolders, share one folder object.
            if (!m_vExportFolders.TryGetValue(sFolderPath, out aExportFolder))
            {
                aExportFolder = new AcctFileExportFolder(sFolderPath);
                m_vExportFolders.Add(sFolderPath, aExportFolder);
            }

            // Merging applies only when requested and only to BankSWIFT files; every other file
            // becomes its own output file.
            if (m_fSwiftMerge && aFile.FileType == AcctFileType.BankSWIFT)
            {
                aExportFolder.AppendSwiftFile(aFile, m_tTimestamp);
            } else {
                aExportFolder.AddFile(aFile);
            }
        }

        /// <summary>
        /// Sums the failed-file counts of every folder; 0 means everything was written.
        /// </summary>
        public int Export(bool fOverwrite, bool fSetExportedFlag)
        {
            int iRet = 0;
            foreach (AcctFileExportFolder aExportFolder in m_vExportFolders.Values)
            {
                iRet += aExportFolder.Export(fOverwrite, fSetExportedFlag);
            }
            return iRet;
        }
    }
    #endregion

    #region AcctFiles

    /// <summary>
    /// Provides access to the collection of account files (statement/mail)
    /// associated with an account.
    /// </summary>
	public sealed class AcctFiles : ModelCollection
	{
        /// <summary>
        /// Owning account; also used for the purge date in ImportDownload and for the
        /// export-directory setting.
        /// </summary>
        private Acct m_aAcct;
        /// <summary>
        /// Relative storage prefix for this account's content; for account OID 7 it is "Acct7" plus
        /// the platform directory separator.
        /// </summary>
        private string m_sFilesPath;
        
        /// <summary>
        /// DocumentID index holding only files with a non-empty DocumentID. Loading, adding,
        /// removing and NotifyChangeDocumentID keep it in step with the collection.
        /// </summary>
        private IDictionary<string, AcctFile> m_vDictionary;


        internal AcctFiles(Model aModel, Acct aAcct) : base(aModel, aAcct)
		{
            m_aAcct = aAcct;
            m_sFilesPath = "Acct" + aAcct.OID.ToString() + Path.DirectorySeparatorChar.ToString();
            m_vDictionary = new Dictionary<string, AcctFile>();
        }

        /// <summary>
        /// Rebuilds a file from persisted data and indexes it. If two loaded files share a
        /// DocumentID, the one loaded later owns the index entry.
        /// </summary>
        protected override ModelObject OnLoadObject(PersistBinData aBinData)
        {
            AcctFile aFile = new AcctFile(this.Model, m_aAcct, aBinData);
			if (!string.IsNullOrEmpty(aFile.DocumentID))
			{
				m_vDictionary[aFile.DocumentID] = aFile;
			}

            return aFile;
        }

        /// <summary>
        /// Gets the account these account files belong to.
        /// </summary>
        public Acct Acct
        {
            get { return m_aAcct; }
        }

        /// <summary>
        /// Snapshot array in collection order; FindDownload reverses its own copy.
        /// </summary>
        public AcctFile[] GetFiles()
        {
            return ToTypedArray<AcctFile>();
        }

        /// <summary>
        /// Content that the file still holds in memory is written to storage when the file joins
        /// the collection, at the path GetFilePath derives from its OID and type.
        /// </summary>
        protected override void OnObjectAdded(ModelObject aObject)
        {
            AcctFile aFile = (AcctFile)aObject;
            if (aFile.HavePrimeData)
            {
                string sFilePath = GetFilePath(aFile);
                SavePrimeData(aFile, sFilePath);
            }

			if (!string.IsNullOrEmpty(aFile.DocumentID))
			{
				m_vDictionary[aFile.DocumentID] = aFile;
			}
		}

        /// <summary>
        /// Deletes the stored content at the same derived path used when it was saved, then drops
        /// the index entry.
        /// </summary>
        protected override void OnObjectRemoved(ModelObject aObject)
        {
            AcctFile aFile = (AcctFile)aObject;
            string sFilePath = GetFilePath(aFile);
            Model.DeleteFile(sFilePath);

			if (!string.IsNullOrEmpty(aFile.DocumentID))
			{
				m_vDictionary.Remove(aFile.DocumentID);
			}
		}

        protected override void OnCollectionChanged(ModelCollectionChangedEventArgs aArgs)
        {
            base.OnCollectionChanged(aArgs);
            // Every collection change also raises a purge notification on the model.
            PurgeNotification.ProduceNotification(Model);
        }

        public AcctFile FileAt(int nIndex)
        {
            return (AcctFile)ObjectAt(nIndex);
        }

        /// <summary>
        /// Returns null for a null or empty ID and for an ID that is not indexed.
        /// </summary>
        public AcctFile GetByDocumentID(string sDocumentID)
        {
            if (string.IsNullOrEmpty(sDocumentID))
            {
                return null;
            }

            AcctFile aFile;
            m_vDictionary.TryGetValue(sDocumentID, out aFile);
            
            return aFile;
        }

        /// <summary>
        /// Matching order: the DocumentID index first, then a newest-first scan. During the scan,
        /// if both files have IDs only ID equality counts. Otherwise an equal hash matches,
        /// differing acknowledge tokens exclude, and date and statement number must agree wherever
        /// both sides have them. Example: same type, same date, no statement numbers gives a match;
        /// same date but statement numbers 3 and 4 gives none.
        /// </summary>
        internal AcctFile FindDownload(AcctFile aFile)
		{
			// If a DocumentID exists, we can find the file via the dictionary.
			AcctFile aMatchingFile = GetByDocumentID(aFile.DocumentID);
			if (aMatchingFile != null)
			{
				return aMatchingFile;
			}

			// Otherwise compare against the existing files, most recent first.
			AcctFile[] vFiles = this.GetFiles();
			// Reversing scans from the highest index down, which the comment above treats as most
			// recent first.
			Array.Reverse(vFiles);

			foreach (AcctFile aExistingFile in vFiles)
			{
                // When both files carry IDs, differing IDs never match, even if hashes or dates
                // are equal.
                if (!string.IsNullOrEmpty(aFile.DocumentID) && !string.IsNullOrEmpty(aExistingFile.DocumentID))
                {
                    if (aFile.DocumentID == aExistingFile.DocumentID)
                    {
                        return aExistingFile;
                    }
                }
                else
                {
                    // An equal content hash matches regardless of file type, date or statement
                    // number.
                    if (aFile.DocumentHash != null && aExistingFile.DocumentHash != null &&
                        CryUtil.CompareBytes(aFile.DocumentHash, aExistingFile.DocumentHash))
                    {
                        return aExistingFile;
                    }

                    // Files with different acknowledge tokens never match.
                    if (!string.IsNullOrEmpty(aFile.AcknowledgeToken) && !string.IsNullOrEmpty(aExistingFile.AcknowledgeToken) &&
                         aFile.AcknowledgeToken != aExistingFile.AcknowledgeToken)
                    {
                        continue;
                    }

                    // Match by file date and/or by statement number.
                    bool fMatch1 = false;
                    // DateTime.MinValue stands for "no date"; if only one side has a date, the
                    // date neither matches nor excludes.
                    if (aFile.FileDate != DateTime.MinValue && aExistingFile.FileDate != DateTime.MinValue)
                    {
                        if (aFile.FileDate != aExistingFile.FileDate)
                        {
                            continue;
                        }
                        fMatch1 = true;
                    }

                    bool fMatch2 = false;
                    // StmtNumber 0 stands for "no number". The year must also agree, so statement
                    // 5 of one year does not match statement 5 of another.
                    if (aFile.StmtNumber != 0 && aExistingFile.StmtNumber != 0)
                    {
                        if (aFile.StmtNumber != aExistingFile.StmtNumber || aFile.StmtYear != aExistingFile.StmtYear)
                        {
                            continue;
                        }
                        fMatch2 = true;
                    }

                    // At least one criterion must actually have been compared, and the types must
                    // be equal; a file with neither date nor statement number on both sides falls
                    // through to no match.
                    if (aFile.FileType == aExistingFile.FileType && (fMatch1 || fMatch2))
                    {
                        return aExistingFile;
                    }
                }
            }

			return null;
		}

        /// <summary>
        /// A matching existing file absorbs the download. Otherwise the file is added only if its
        /// SortByDate is not before the account's purge date, so downloads older than that are
        /// dropped without notice.
        /// </summary>
        public void ImportDownload(AcctFile aFile)
        {
            AcctFile aMatchingFile = FindDownload(aFile);
            if (aMatchingFile != null)
            {
                aMatchingFile.ImportDownload(aFile);
                return;
            }

            if (aFile.SortByDate >= this.Acct.FilesPurgeDate)
            {
                this.Add(aFile);
            }
        }
        
        /// <summary>
        /// Writes the contents of the specified file to the specified stream.
        /// </summary>
        /// <param name="aDestinationStream">Stream to write to.</param>
        /// <param name="fPreview">True to convert statement to PDF preview.</param>
        /// <returns>True on success, else false.</returns>
        public static bool ExportFile(AcctFile aFile, Stream aDestinationStream, bool fPreview = false)
		{
            // The source is found through the file's own collection, so this static method works
            // for a file of any account.
            AcctFiles aCollection = aFile.Files;

            // Open the data

            string sSourceFilePath = aCollection.GetFilePath(aFile);
            // If the stored content cannot be opened, the method returns false without logging.
            Stream aSourceStream = aCollection.Model.OpenFile(sSourceFilePath);
            if (aSourceStream != null)
            {
                bool fCopied = false;
                try
                {
                    // Conversion happens only for MT940 statements; with fPreview set, any other
                    // type is still copied byte for byte.
                    if (fPreview && aFile.FileType == AcctFileType.StmtMT940)
                    {
                        AcctFileSwiftPreview aConvert = new AcctFileSwiftPreview(aCollection.Acct);
                        aConvert.Convert(aSourceStream, aDestinationStream, aFile.FileAdditionalInfo);
                    }
                    else
                    {
                        _Copy(aSourceStream, aDestinationStream);
                    }
                    
                    // Reached only after the copy or conversion has finished; any exception is
                    // logged and leaves the result false.
                    fCopied = true;
                }
                catch (Exception e)
                {
                    App.Singleton.Logging.Exception(e, "ExportFile failed!");
                }
                finally
                {
                    // Only the source is disposed here; the destination stream stays open and
                    // belongs to the caller.
                    aSourceStream.Dispose();
                    aSourceStream = null;
                }

                return fCopied;
            }

            return false;
        }
        
        public bool ImportFile(AcctFile aFile, Stream aSourceStream)
        {
            bool fRet = false;

            // Content is written to the same derived path that ExportFile and OnObjectRemoved use,
            // so the file's OID and type determine where it lands.
            string sDestinationFilePath = GetFilePath(aFile);
            try
            {
                using (Stream aDestinationStream = Model.CreateFile(sDestinationFilePath, true))
                {
                    _Copy(aSourceStream, aDestinationStream);
                }
                
                fRet = true;
            }
            catch (Exception e)
            {
                App.Singleton.Logging.Exception(e, "AcctFiles.ImportFile");
            }

            return fRet;
        }

        /// <summary>
        /// Gets the default export directory for the specified account.
        /// </summary>
        /// <param name="aFile"></param>
        /// <returns>Default export directory, or null if none is available.</returns>
        public static string GetDefaultExportDirectory(AcctFile aFile)
        {
            // The remembered per-account directory is used only while it still exists; otherwise,
            // or if none is stored, My Documents is returned.
            Acct aAcct = aFile.Acct;
            string sExportDirectory = App.Singleton.Settings.GetValue(_ExportDirectorySettingName(aAcct));
            if (!string.IsNullOrEmpty(sExportDirectory))
            {
                if (!Directory.Exists(sExportDirectory))
                {
                    sExportDirectory = null;
                }
            }
            if (string.IsNullOrEmpty(sExportDirectory))
            {
                sExportDirectory = App.Singleton.MyDocumentsPath;
            }
            return sExportDirectory;
        }

        /// <summary>
        /// Sets the provided directory as export directory for the specified account.
        /// </summary>
        /// <param name="aFile"></param>
        /// <param name="sDestinationFilePath">The full path of a file inside the export directory.</param>
        public static void SetDefaultExportDirectory(AcctFile aFile, string sDestinationFilePath)
        {
            // Takes the directory part of the given file path; a bare file name has none and
            // leaves the stored setting unchanged.
            string sExportDirectory = Path.GetDirectoryName(sDestinationFilePath);
            if (!string.IsNullOrEmpty(sExportDirectory))
            {
                App.Singleton.Settings.SetValue(_ExportDirectorySettingName(aFile.Acct), sExportDirectory);
            }
        }

        /// <summary>
        /// Exports the this account statement file to the specified destination file,
        /// overwriting it if it already exists.
        /// </summary>
        /// <param name="sDestinationFilePath">The full path of the destination file.</param>
        /// <returns>True on success.</returns>
        public static bool Export(AcctFile aFile, string sDestinationFilePath)
        {
            // The directory is remembered before the file is created, so it is saved even when the
            // export then fails. Exceptions from creating the file also end in false.
            bool fRet = false;

            try
            {
                SetDefaultExportDirectory(aFile, sDestinationFilePath);

                using (FileStream aDestinationStream = File.Create(sDestinationFilePath))
                {
                    // This returns true only when ExportFile wrote the content successfully.
                    fRet = ExportFile(aFile, aDestinationStream);
                }
            }
            catch { }

            return fRet;
        }

        /// <summary>
        /// Exports all the selected banking documents into the specified directory,
        /// using their representating filenames.
        /// </summary>
        /// <param name="vSelection"></param>
        /// <param name="sDirectory"></param>
        /// <param name="fOverwrite"></param>
        /// <param name="fSetExportedFlag"></param>
        /// <param name="fPerAcctFolder"></param>
        /// <param name="fSwiftMerge"></param>
        /// <returns>0 in case of success. Non-zero is returned in case of a failure, which is the number of files that failed to export.</returns>
        public static int ExportBulk(System.Collections.ICollection vSelection, string sDirectory, bool fOverwrite = false, bool fSetExportedFlag = false,
                              bool fPerAcctFolder = false, bool fSwiftMerge = false)
        {
            // Only files whose Status is Contained are added; files with other statuses are
            // skipped and not counted as failures.
            AcctFileExport aExport = new AcctFileExport(sDirectory, fPerAcctFolder, fSwiftMerge);

            foreach (AcctFile aFile in vSelection)
            {
                if (aFile.Status == AcctFileStatus.Contained)
                {
                    aExport.AddFile(aFile);
                }
            }
            
            return aExport.Export(fOverwrite, fSetExportedFlag);
        }

        private byte[] GetFileData(AcctFile aFile)
        {
            // ExportFile's result is ignored here; an empty array is how callers tell that nothing
            // was written.
            MemoryStream aStream = new MemoryStream();
            ExportFile(aFile, aStream);
            byte[] vData = aStream.ToArray();
            aStream.Dispose();
            
			return vData;
		}

        /// <summary>
        /// Scans from the last index down and returns the statement at the highest index, or null
        /// if the collection has no statements.
        /// </summary>
        public AcctFile FindMostRecentStmt()
        {
            for (int i = Count - 1; i >= 0; --i)
            {
                AcctFile aFile = FileAt(i);
                if (aFile.IsStatement)
                {
                    return aFile;
                }
            }

            return null;
        }

        /// <summary>
        /// Performs data check and repair (if needed).
        /// The method NotifyChangeDocumentID takes care of AcctFile's DocumentID field, so this is not included.
        /// </summary>
        public void Repair()
        {
            // For Contained files missing a hash, it computes one from the stored content;
            // discarded downloads keep their hash, which keeps them reachable by FindDownload's
            // hash comparison; every other status loses its hash.
            this.BeginUpdate();
            {
                foreach (AcctFile aFile in this)
                {
                    aFile.FixupSwiftStmtNo(this);

                    switch (aFile.Status)
                    {
                        case AcctFileStatus.Contained:
                            if (aFile.DocumentHash == null)
                            {
                                // Content that could not be read comes back empty and leaves the
                                // hash null, so a later Repair tries again.
                                byte[] vData = GetFileData(aFile);
                                if (vData.Length > 0)
                                { 
                                    aFile.UpdateDocumentHash(vData);
                                }
                            }
                            break;

                        case AcctFileStatus.DownloadDiscarded:
                            break;

                        default:
                            aFile.DocumentHash = null;
                            break;
                    }
                }
            }
            this.EndUpdate();
        }

        /// <summary>
        /// Must be called with the previous ID after a file's DocumentID changes, so that lookups
        /// by the old ID stop finding the file and lookups by the new one do.
        /// </summary>
        internal void NotifyChangeDocumentID(AcctFile aFile, string sOldDocumentID)
        {
            if (!string.IsNullOrEmpty(sOldDocumentID))
            {
                m_vDictionary.Remove(sOldDocumentID);
            }

            if (!string.IsNullOrEmpty(aFile.DocumentID))
            {
                m_vDictionary[aFile.DocumentID] = aFile;
            }
        }

        /// <summary>
        /// The file writes its in-memory content through PrimeFlush into newly created storage; any
        /// exception is logged and reported as false.
        /// </summary>
        internal bool SavePrimeData(AcctFile aFile, string sFilePath)
        {
            bool fRet = false;

            try
            {
                using (Stream aPrimeStream = Model.CreateFile(sFilePath, true))
                {
                    aFile.PrimeFlush(aPrimeStream);
                }
                
                fRet = true;
            }
            catch (Exception e)
            {
                App.Singleton.Logging.Exception(e, "AcctFiles.SavePrimeData");
            }

            return fRet;
        }

        /// <summary>
        /// The extension depends only on the file type: file OID 12 of type StmtPDF in account 7 is
        /// stored as "Acct7", separator, "12.pdf". Every type not listed, including CAMT053 and
        /// BankSWIFT, is stored as .bin.
        /// </summary>
        internal string GetFilePath(AcctFile aFile)
        {
            string sExt;
            switch (aFile.FileType)
            {
                case AcctFileType.StmtMT940: sExt = ".txt"; break;
                case AcctFileType.StmtPDF: sExt = ".pdf"; break;
                case AcctFileType.BankPDF: sExt = ".pdf"; break;
                default: sExt = ".bin"; break;
            }

            return m_sFilesPath + aFile.OID.ToString() + sExt;
        }

        /// <summary>
        /// Only the first file whose OutboxOID equals the order's OID is notified.
        /// </summary>
        internal void OutboxNotify(OutboxOrder aOrder)
        {
            foreach (AcctFile aFile in this)
            {
                if (aFile.OutboxOID == aOrder.OID)
                {
                    aFile.OutboxNotify(aOrder);
                    break;
                }
            }
        }

        private static string _ExportDirectorySettingName(Acct aAcct)
        {
            // One setting per account, keyed by the account's OID.
            return "AcctFiles_ExportDirectory_" + aAcct.OID.ToString();
        }

        /// <summary>
        /// Copies in 100000-byte chunks from the source's current position until Read returns 0.
        /// </summary>
        private static void _Copy(Stream aSourceStream, Stream aDestinationStream)
        {
            byte[] vBuffer = new byte[100000];
            while (true)
            {
                int nRead = aSourceStream.Read(vBuffer, 0, vBuffer.Length);
                if (nRead <= 0)
                {
                    break;
                }

                aDestinationStream.Write(vBuffer, 0, nRead);
            }
        }
    }

    #endregion

    #region AcctFileSwiftPreview

    /// <summary>
    /// Renders an MT940 stream as a paged document. m_aCurrentTable set to null means the next
    /// balance or entry opens a new table; it is reset at each transaction reference, statement
    /// number, closing balance and additional-info block. Convert replaces the reader and document
    /// on each call.
    /// </summary>
    internal class AcctFileSwiftPreview
    {
        private Acct m_aAcct;
        private SwiftStatementReader m_aStmtReader;
        private ModelDocument m_aDocument;
        private Galvira.Printing.ReportTable m_aCurrentTable;

        public AcctFileSwiftPreview(Acct aAcct)
        {
            m_aAcct = aAcct;
        }

        /// <summary>
        /// Always returns true when it finishes; parser or rendering exceptions propagate to
        /// ExportFile, which logs them and reports failure.
        /// </summary>
        public bool Convert(Stream aSwiftStream, Stream aPdfStream, string sAdditionalInfo)
        {
            SwiftReader aReader =
                new SwiftReader(aSwiftStream, SwiftOptions.MaxTolerance);
            
            // 940 selects MT940 statement parsing in the reader.
            m_aStmtReader = new SwiftStatementReader(aReader, 940);

            m_aDocument = new ModelDocument(m_aAcct.Model, Txt.Get("AcctFileSwiftPreview_DocumentName"));
            m_aDocument.DefaultFont = new Galvira.Printing.ReportFont(Galvira.Printing.ReportFontFamily.Monospace, 12.0f,
                Galvira.Printing.ReportFontStyle.Regular);

            while (true)
            {
                SwiftStatementReaderState ST = m_aStmtReader.ReadField();

                if (ST == SwiftStatementReaderState.EndOfStream)
                {
                    break;
                }

                // A transaction reference marks a new statement, so the next rows go into a fresh
                // table; its content is not printed.
                if (ST == SwiftStatementReaderState.TranRefNo)
                {
                    m_aCurrentTable = null;
                    continue;
                }
                
                // The field is read only after the state is known, since the end-of-stream and
                // reference states are handled without it.
                SwiftField aField = m_aStmtReader.Field;
                string sContent = aField.Content;
                
                switch (ST)
                {
                    case SwiftStatementReaderState.AcctId:
                        _WriteAcctID(sContent);
                        break;

                    case SwiftStatementReaderState.StmtNo:
                        _WriteStmtNo(sContent);
                        break;

                    case SwiftStatementReaderState.OpeningBal:
                        _WriteBalance(aField);
                        break;

                    case SwiftStatementReaderState.StatementLine:
                        _WriteEntry(m_aStmtReader.StatementLine);
                        break;

                    case SwiftStatementReaderState.ClosingBal:
                        _WriteBalance(aField);
                        m_aCurrentTable = null;
                        break;
                }
            }

            if (!string.IsNullOrEmpty(sAdditionalInfo))
            {
                _WriteAdditionalInfo(sAdditionalInfo);
            }

            // Renders on portrait A4 into the caller's stream, then drops the references so the
            // instance holds no document between calls.
            m_aDocument.CreatePrintDocument(Printing.ReportPageFormat.DefaultPortraitA4).WritePDF(aPdfStream);
            m_aDocument = null;
            m_aCurrentTable = null;
            return true;
        }

        /// <summary>
        /// Splits at the first slash: "BANK/123" gives bank code "BANK" and account "123", each
        /// formatted. Each account field replaces the document header, so the last one read is the
        /// one shown.
        /// </summary>
        private void _WriteAcctID(string sAcctID)
        {
            string sHeader;
            int nSlashPos = sAcctID.IndexOf('/');
            if (nSlashPos >= 0 && nSlashPos < sAcctID.Length)
            {
                string sBankCode = sAcctID.Substring(0, nSlashPos);
                string sAcctNo = sAcctID.Substring(nSlashPos + 1);

                sHeader = Txt.Format("AcctFileSwiftPreview_AcctNoBankCode",
                    Galvira.FinModel.Util.FormatAcctNo(sAcctNo),
                    Galvira.FinModel.Util.FormatBankCode(sBankCode));
            }
            else
            {
                sHeader = Txt.Format("AcctFileSwiftPreview_AcctNo",
                    Galvira.FinModel.Util.FormatAcctNo(sAcctID));
            }

            m_aDocument.HeaderText = sHeader;
        }

        /// <summary>
        /// "5/1" is split into statement "5" and sequence "1"; a value without a slash is shown
        /// whole. The statement subheader also starts a new table.
        /// </summary>
        private void _WriteStmtNo(string sStmtNo)
        {
            string sStmtFull;

            int nSlashPos = sStmtNo.IndexOf('/');
            if (nSlashPos >= 0 && nSlashPos < sStmtNo.Length)
            {
                string sSeqNo = sStmtNo.Substring(nSlashPos + 1);
                sStmtNo = sStmtNo.Substring(0, nSlashPos);

                sStmtFull = Txt.Format("AcctFileSwiftPreview_StmtNoSeqNo", sStmtNo, sSeqNo);
            }
            else
            {
                sStmtFull = Txt.Format("AcctFileSwiftPreview_StmtNo", sStmtNo);
            }

            m_aCurrentTable = null;
            m_aDocument.AddSubHeader(sStmtFull);
        }

        /// <summary>
        /// Creates a three-column table (date, description, amount with widths 15, 40 and 15) and
        /// adds it to the document at once; rows added later appear inside it.
        /// </summary>
        private void _BeginTable()
        {
            m_aCurrentTable = new Galvira.Printing.ReportTable();
            m_aCurrentTable.TopMargin = 20.0f;
            m_aCurrentTable.CellPadding = 4.0f;
            m_aCurrentTable.HeaderFont = new Galvira.Printing.ReportFont(Galvira.Printing.ReportFontFamily.Monospace, 12.0f,
                Galvira.Printing.ReportFontStyle.Bold);

            Galvira.Printing.ReportTableColumn aColumn;
            
            aColumn = new Galvira.Printing.ReportTableColumn();
            aColumn.HeaderText = Txt.Get("AcctFileSwiftPreview_DateHeader");
            aColumn.Width = 15;
            m_aCurrentTable.Columns.Add(aColumn);

            aColumn = new Galvira.Printing.ReportTableColumn();
            aColumn.HeaderText = Txt.Get("AcctFileSwiftPreview_DescriptionHeader");
            aColumn.Width = 40;
            m_aCurrentTable.Columns.Add(aColumn);

            aColumn = new Galvira.Printing.ReportTableColumn();
            aColumn.HeaderText = Txt.Get("AcctFileSwiftPreview_AmountHeader");
            aColumn.Width = 15;
            aColumn.Alignment = Galvira.Printing.ReportTextAlignment.Right;
            m_aCurrentTable.Columns.Add(aColumn);

            m_aDocument.AddSnippet(m_aCurrentTable);
        }

        /// <summary>
        /// Serves both opening and closing balances: a grey row with the balance date, a label that
        /// includes the currency, and the amount formatted for that currency.
        /// </summary>
        private void _WriteBalance(SwiftField aBalanceField)
        {
            if (m_aCurrentTable == null)
            {
                _BeginTable();
            }

            SwiftBalance aBalance = aBalanceField.ParseBalance();

            string sBalance = Txt.Format("AcctFileSwiftPreview_Balance", aBalance.Currency);
            string sAmount = ModelAmount.FormatAmount(aBalance.DecValue, aBalance.Currency);

            Galvira.Printing.ReportTableRow aTableRow = new Galvira.Printing.ReportTableRow(m_aCurrentTable);
            aTableRow.BackColor = Galvira.Printing.ReportColor.LightGray;
            aTableRow.AddCell(_FormatDate(aBalance.Date));
            aTableRow.AddCell(sBalance);
            aTableRow.AddCell(sAmount);
            m_aCurrentTable.Rows.Add(aTableRow);
        }

        /// <summary>
        /// Builds a multi-line description cell from whichever parts of the line are present, in a
        /// fixed order: text, value date, payee names and account, purpose lines, prima nota,
        /// references, supplementary details.
        /// </summary>
        private void _WriteEntry(SwiftStatementLine aLine)
        {
            if (m_aCurrentTable == null)
            {
                _BeginTable();
            }

            string sText = null;
            
            // The line's own entry text wins; otherwise a text is looked up from the transaction
            // code derived from the line.
            string sPaymtTextKey = aLine.EntryText ?? AcctStmtEntryHelper.GetTransactionText(AcctStmtEntryHelper.GetTranCodeFromStmtLine(aLine));
            sText = sPaymtTextKey;

            // Value (note) date

            sText += "\n" + Txt.Format("AcctFileSwiftPreview_ValueDate", _FormatDate(aLine.ValueDate));

            // Payee

            if (!string.IsNullOrEmpty(aLine.PayeePayerName1))
            {
                sText += "\n" + aLine.PayeePayerName1;
            }

            if (!string.IsNullOrEmpty(aLine.PayeePayerName2))
            {
                sText += "\n" + aLine.PayeePayerName2;
            }

            // Only a null account number skips this row; the bank code is appended as given.
            if (aLine.PayeePayerAcctNo != null)
            {
                sText += "\n" + Galvira.FinModel.Util.FormatAcctNo(aLine.PayeePayerAcctNo) + " " + aLine.PayeePayerBankCode;
            }

            // Purpose

            string[] vPaymtPurpose = aLine.PaymtPurpose;
            if (vPaymtPurpose != null)
            {
                for (int i = 0; i < vPaymtPurpose.Length; ++i)
                {
                    sText += "\n" + vPaymtPurpose[i];
                }
            }

            // Prima nota

            if (!string.IsNullOrEmpty(aLine.PrimaNotaNo))
            {
                sText += "\n" + Txt.Format("AcctFileSwiftPreview_Primanota", aLine.PrimaNotaNo);
            }

            // References

            if (!string.IsNullOrEmpty(aLine.OwnerRef))
            {
                sText += "\n" + aLine.OwnerRef;
            }

            if (!string.IsNullOrEmpty(aLine.BankRef))
            {
                sText += "\n" + aLine.BankRef;
            }

            // Additional information

            if (!string.IsNullOrEmpty(aLine.SupplementaryDetails))
            {
                sText += "\n" + aLine.SupplementaryDetails;
            }
            
            // Date

            Galvira.Printing.ReportTableRow aTableRow = new Galvira.Printing.ReportTableRow(m_aCurrentTable);
            aTableRow.AddCell(_FormatDate(aLine.EntryDate));
            aTableRow.AddCell(sText);
            // The amount uses the decimal count of the account's currency rather than a currency
            // taken from the line.
            aTableRow.AddCell(ModelAmount.FormatAmount(aLine.DecValue, WorldInfo.GetCurrencyDecimals(m_aAcct.CurrencyCode)));
            
            m_aCurrentTable.Rows.Add(aTableRow);
        }

        /// <summary>
        /// Additional info goes on a new page as monospace text, and any following rows would open
        /// a new table.
        /// </summary>
        private void _WriteAdditionalInfo(string sAdditionalInfo)
        {
            m_aDocument.AddPageBreak();
            m_aDocument.AddMonospaceTextBlock(sAdditionalInfo);
            m_aCurrentTable = null;
        }

        /// <summary>
        /// Zero-padded day, month and four-digit year joined by dots; day 3 and month 7 give
        /// "03.07." followed by the year.
        /// </summary>
        private static string _FormatDate(SwiftDate tDate)
        {
            return string.Format("{0:D2}.{1:D2}.{2:D4}", tDate.Day, tDate.Month, tDate.Year);
        }
    }

    #endregion

    #region AcctFileTypeConverter

    /// <summary>
    /// Maps file types to four-character tags and back, to localized names and to MIME types.
    /// Unmapped types give null from GetTagName and Unknown from FromTagName.
    /// </summary>
    public static class AcctFileTypeConverter
    {
        public static string GetTagName(AcctFileType nFileType)
        {
            string sTag = null;

            switch (nFileType)
            {
                case AcctFileType.StmtPDF: sTag = "SPDF"; break;
                case AcctFileType.StmtISO8583: sTag = "SISO"; break;
                case AcctFileType.StmtMT940: sTag = "S940"; break;
                case AcctFileType.User: sTag = "USER"; break;
                case AcctFileType.BankPDF: sTag = "IPDF"; break;
                case AcctFileType.Empty: sTag = "MPTY"; break;
                case AcctFileType.BankSWIFT: sTag = "SWFT"; break;
                case AcctFileType.Mail: sTag = "MAIL"; break;
                case AcctFileType.MailPDF: sTag = "MPDF"; break;
                case AcctFileType.StmtCAMT053: sTag = "C053"; break;
            }
            return sTag;
        }

        /// <summary>
        /// Matching is exact and case-sensitive; any other tag, including null, yields Unknown.
        /// </summary>
        public static AcctFileType FromTagName(string sTag)
        {
            AcctFileType nFileType = AcctFileType.Unknown;

            switch (sTag)
            {
                case "SPDF": nFileType = AcctFileType.StmtPDF; break;
                case "SISO": nFileType = AcctFileType.StmtISO8583; break;
                case "S940": nFileType = AcctFileType.StmtMT940; break;
                case "USER": nFileType = AcctFileType.User; break;
                case "IPDF": nFileType = AcctFileType.BankPDF; break;
                case "MPTY": nFileType = AcctFileType.Empty; break;
                case "SWFT": nFileType = AcctFileType.BankSWIFT; break;
                case "MAIL": nFileType = AcctFileType.Mail; break;
                case "MPDF": nFileType = AcctFileType.MailPDF; break;
                case "C053": nFileType = AcctFileType.StmtCAMT053; break;
            }
            return nFileType;
        }

        /// <summary>
        /// BankSWIFT shows its format string when one is given, otherwise a generic name; types
        /// missing from the switch yield null.
        /// </summary>
        public static string GetFormatName(AcctFileType nFileType, string sFileFormat)
        {
            string sName = null;

            switch (nFileType)
            {
                case AcctFileType.Unknown: sName = Txt.Get("AcctFile_Type_Unknown"); break;
                case AcctFileType.StmtMT940: sName = Txt.Get("AcctFile_Type_StmtMT940"); break;
                case AcctFileType.StmtISO8583: sName = Txt.Get("AcctFile_Type_StmtISO8583"); break;
                case AcctFileType.StmtPDF: sName = Txt.Get("AcctFile_Type_StmtPDF"); break;
                case AcctFileType.StmtCAMT053: sName = Txt.Get("AcctFile_Type_StmtCAMT053"); break;
                case AcctFileType.User: sName = Txt.Get("AcctFile_Type_User"); break;
                case AcctFileType.BankPDF: sName = Txt.Get("AcctFile_Type_InfoPDF"); break;
                case AcctFileType.Empty: sName = Txt.Get("AcctFile_Type_Empty"); break;
                case AcctFileType.BankSWIFT: sName = !string.IsNullOrEmpty(sFileFormat) ? sFileFormat : Txt.Get("AcctFile_Type_Swift"); break;
                case AcctFileType.Mail: sName = Txt.Get("AcctFile_Type_Mail"); break;
                case AcctFileType.MailPDF: sName = Txt.Get("AcctFile_Type_MailPDF"); break;
            }

            return sName;
        }

        /// <summary>
        /// Groups types into statement, bank, user and mail; anything not listed falls back to the
        /// unknown name.
        /// </summary>
        public static string GetTypeName(AcctFileType nFileType)
        {
            string sName = null;

            switch (nFileType)
            {
                case AcctFileType.StmtMT940: sName = Txt.Get("AcctFileType_Stmt"); break;
                case AcctFileType.StmtISO8583: sName = Txt.Get("AcctFileType_Stmt"); break;
                case AcctFileType.StmtPDF: sName = Txt.Get("AcctFileType_Stmt"); break;
                case AcctFileType.StmtCAMT053: sName = Txt.Get("AcctFileType_Stmt"); break;
                case AcctFileType.BankPDF: sName = Txt.Get("AcctFileType_Bank"); break;
                case AcctFileType.Empty: sName = Txt.Get("AcctFileType_Bank"); break;
                case AcctFileType.BankSWIFT: sName = Txt.Get("AcctFileType_Bank"); break;
                case AcctFileType.User: sName = Txt.Get("AcctFileType_User"); break;
                case AcctFileType.Mail: sName = Txt.Get("AcctFileType_Mail"); break;
                case AcctFileType.MailPDF: sName = Txt.Get("AcctFileType_Mail"); break;
                default: sName = Txt.Get("AcctFileType_Unknown"); break;
            }

            return sName;
        }

        public static string GetDescription(AcctFileType nFileType)
        {
            string sDesc = GetTypeName(nFileType);
            // Empty, Unknown and User get only the type name; every other type appends its format
            // name, e.g. StmtPDF gives the statement type name, a space and the PDF statement
            // name.
            if (nFileType != AcctFileType.Empty && nFileType != AcctFileType.Unknown && nFileType != AcctFileType.User)
            {
                sDesc += " " + GetFormatName(nFileType, null);
            }

            return sDesc;
        }

        public static string GetMimeType(AcctFileType nFileType)
        {
            switch (nFileType)
            {
                case AcctFileType.StmtPDF: return "application/pdf";
                case AcctFileType.StmtMT940: return "text/plain";
                case AcctFileType.StmtISO8583: return "text/plain";
                case AcctFileType.StmtCAMT053: return "application/xml";
                case AcctFileType.BankPDF: return "application/pdf";
                case AcctFileType.BankSWIFT: return "text/plain";
                case AcctFileType.Mail: return "text/plain";
                case AcctFileType.MailPDF: return "application/pdf";
            }

            // Fallback for types without a specific MIME type, such as User, Empty and Unknown.
            return "application/octet-stream";
        }

    }
    #endregion
}
