using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Galvira.AppBase;
using Galvira.Biometric;
using Galvira.Crypto;
using Galvira.SubFileSystem;
using Galvira.Cloud;

namespace Galvira.Swat
{
    /// <summary>
    /// Wallet manager for handling sets of wallet files.
    /// </summary>
    /// <remarks>
    /// <para>The manager keeps the list of local, external and cloud wallets, their backup
    /// files, and the connection to the cloud service used to sync the wallets.</para>
    /// </remarks>
    public partial class WalletManager : IList<WalletInfo>, ICloudPanelCallback
    {
        #region Fields

        /// <summary>Result code for a login that is refused during the password penalty time.</summary>
        public const SubFileResult SUBFILERESULT_LOGINPENALTY = (SubFileResult)1;
        /// <summary>Result code for a failed Face ID activation.</summary>
        public const SubFileResult SUBFILERESULT_ACTIVATEFACEIDFAILED = (SubFileResult)2;
        /// <summary>Result code for a failed Touch ID activation.</summary>
        public const SubFileResult SUBFILERESULT_ACTIVATETOUCHIDFAILED = (SubFileResult)3;
        /// <summary>Result code for a failed lock of the wallet file.</summary>
        public const SubFileResult SUBFILERESULT_LOCKFAILED = (SubFileResult)4;

        // The UI thread context that cloud callbacks are marshalled to
        private SynchronizationContext m_aUISyncContext;

        // The sorted list of known wallets
        private List<WalletInfo> m_vWalletList;

        // Whether the persisted wallet list has been loaded
        private bool m_fLoadedWalletList;

        // The current cloud service, if any
        private ICloudService m_aCloud;

        // The cached cloud files, or null if not known
        private List<CloudFile> m_vCloudFiles;

        // The wallet of the pending cloud pull or push operation
        private WalletInfo m_aCloudWalletInfo;

        // The cloud state seen by the last state change event
        private CloudState m_nCloudLastState;

        /// <summary>
        /// Created lazily by Singleton with no locking, so first access is expected on the UI
        /// thread; the constructor captures SynchronizationContext.Current at that moment.
        /// </summary>
        private static WalletManager g_aWalletManagerSingleton;

        /// <summary>
        /// Session-only value; never written to the settings, so it is null again after a restart.
        /// </summary>
        private string m_sWorkingPath;

        #endregion

        #region Plugin events

        // These events correspond to plugin events. These are called on the UI thread.

        /// <summary>Event raised when an asynchronous cloud operation has finished.</summary>
        /// <remarks>This is for low-level diagnostics and trace.</remarks>
        public event EventHandler<AsyncCompletedEventArgs> AsyncCompleted;

        /// <summary>
        /// Event raised when the wallet list changes, either because the user adds
        /// or removes a wallet, or because a cloud file change is detected.
        /// </summary>
        public event EventHandler WalletListChanged;

        /// <summary>Event raised when the user logs in or out of wallet cloud storage.</summary>
        public event EventHandler CloudAuthorizedChanged;

        /// <summary>
        /// Event raised when a wallet has been downloaded from the cloud to the local
        /// wallets folder.
        /// </summary>
        public event EventHandler<AsyncCompletedEventArgs> CloudPullCompleted;

        /// <summary>Event raised when the all cloud files request has completed.</summary>
        public event EventHandler<AsyncCompletedEventArgs> CloudFindAllFilesCompleted;

        #endregion

        #region Singleton

        /// <summary>
        /// Private constructor called by the Singleton property when the manager
        /// is first instantiated.
        /// </summary>
        private WalletManager()
        {
            // Captured once here. If the singleton is first created off the UI thread this is
            // null, and _InvokeAction then runs every callback on whatever thread raised it.
            m_aUISyncContext = SynchronizationContext.Current;
            m_vWalletList = new List<WalletInfo>();

            // Create the cloud service instance, but don't connect it
            ICloudService aCloud = null;
            // The setting holds "NONE" after a disconnect because the CloudService setter stores
            // that text for null, so both null and "NONE" mean no service.
            string sCloudService = CloudService;
            if (sCloudService != null && sCloudService != "NONE")
            {
                aCloud = CloudFactory.CreateService(sCloudService);
            }
            // The service is created and subscribed but not connected or asked for files here;
            // only ConnectCloud starts a find-all-files request when the service is already
            // authorized.
            if (aCloud != null)
            {
                m_aCloud = aCloud;
                // These six subscriptions must match the unsubscriptions in ConnectCloud one for
                // one, or a replaced service keeps calling into this manager.
                m_aCloud.StateChanged += new EventHandler(
                    Cloud_StateChanged);

                m_aCloud.FindAllFilesCompleted += new EventHandler<CloudFindAllFilesAsyncCompletedEventArgs>(
                    Cloud_FindAllFilesCompleted);

                m_aCloud.PullFileCompleted += new AsyncCompletedEventHandler(
                    Cloud_PullFileCompleted);

                m_aCloud.PushFileCompleted += new EventHandler<CloudPushFileAsyncCompletedEventArgs>(
                    Cloud_PushFileCompleted);

                m_aCloud.DeleteFileCompleted += new AsyncCompletedEventHandler(
                    Cloud_DeleteFileCompleted);

                m_aCloud.CloudFilesChanged += new EventHandler<CloudFilesChangedEventArgs>(
                    Cloud_CloudFilesChanged);
            }
        }

        // Whether the singleton object has been created.
        /// <summary>Whether WalletManager.Singleton has been instantiated.</summary>
        public static bool IsCreated
        {
            // Reading this never creates the singleton, unlike Singleton.
            get { return g_aWalletManagerSingleton != null; }
        }

        // Wallet manager singleton property
        /// <summary>
        /// Return the WalletManager singleton instance, also creating it the first time if
        /// necessary.
        /// </summary>
        public static WalletManager Singleton
        {
            get
            {
                // Not thread-safe: two threads seeing null at once would each build a manager, and
                // each would hook its own cloud service.
                if (g_aWalletManagerSingleton == null)
                {
                    g_aWalletManagerSingleton = new WalletManager();
                }

                return g_aWalletManagerSingleton;
            }
        }

        /// <summary>
        /// Get a new name for a wallet file that does not conflict with an existing
        /// wallet file in WalletFilesPath.
        /// </summary>
        /// <returns>A unique name based on the default wallet name.</returns>
        public string GetUniqueWalletDefaultName()
        {
            return GetUniqueWalletName(g_sWalletDefaultName);
        }


        /// <summary>
        /// Get a new name for a wallet file that does not conflict with an existing
        /// wallet file in WalletFilesPath.
        /// </summary>
        /// <param name="sWalletName">The desired wallet name.</param>
        /// <returns>A unique name based on the specified name.</returns>
        public string GetUniqueWalletName(string sWalletName)
        {
            // Tries the plain name first, then "Name (2)", "Name (3)" and so on. For "Wallet" with
            // "Wallet.wlt" and "Wallet (2).wlt" listed, the result is "Wallet (3)".
            string sNewName = sWalletName;
            // The search stops at 999. If every candidate is taken, the loop ends with "Name
            // (999)" set but never checked, and that name is returned even though it may clash.
            for (int n = 2; n < 1000; n++)
            {
                // Check for any existing wallet file with this name
                if (FindWallet(sNewName + g_sWalletSuffix) == null)
                    break;

                // The result carries no suffix; callers append the suffix themselves, as
                // FindWallet is called here with the suffix added.
                sNewName = sWalletName + " (" + n.ToString() + ")";
            }

            return sNewName;
        }

        /// <summary>
        /// Gets or sets the path to use as the working directory when opening
        /// wallet files for exporting memos or external files for importing
        /// into wallets.
        /// </summary>
        /// <remarks>
        /// This path is not persisted and is meant be set only for the duration
        /// of the current app session.
        /// </remarks>
        public string WorkingPath
        {
            get { return m_sWorkingPath; }
            set { m_sWorkingPath = value; }
        }

        /// <summary>
        /// Adopts an external wallet file so it appears in the wallet list
        /// and can then become the last used wallet, etc., as well as shares
        /// all the usual functionality. <paramref name="sFilePath"/> must be
        /// a wallet file in any local folder. Externally adopted wallets can
        /// be removed from the list, but can never be deleted, renamed, or
        /// synced to cloud storage.
        /// </summary>
        /// <param name="sFilePath">The path to an external Galvira Crypto
        /// Wallet file. This may be in any local folder.</param>
        /// <returns>A WalletInfo object for the adopted wallet, or null if
        /// it failed.
        /// </returns>
        public WalletInfo AdoptFile(string sFilePath)
        {
            // The list is saved and WalletListChanged raised only when adoption succeeds. Adopting
            // a file that is already listed returns its existing info and still saves and
            // notifies.
            WalletInfo aInfo = _TryAdoptFile(sFilePath);
            if (aInfo != null)
            {
                _SaveWalletList();
                OnWalletListChanged(EventArgs.Empty);
            }

            return aInfo;
        }

        /// <summary>Find the wallet with the specified file name.</summary>
        /// <param name="sFileName">The file name as stored in the WalletInfo.FileName
        /// field, either a simple name or a full path.</param>
        /// <returns>A WalletInfo object for the named wallet, or null if not found.
        /// </returns>
        public WalletInfo FindWallet(string sFileName)
        {
            // A bare name such as "A.wlt" may match either a full path or the FileName part. A
            // name with a directory matches only a full path, so "C:\x\A.wlt" does not match a
            // listed "D:\y\A.wlt".
            bool fPathIsSimple = string.IsNullOrEmpty(Path.GetDirectoryName(sFileName));
            foreach (WalletInfo aWalletInfo in m_vWalletList)
            {
                // Comparison ignores case, matching the case-insensitive file systems of .NET
                // Framework on Windows.
                if (string.Compare(sFileName, aWalletInfo.FilePath, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return aWalletInfo;
                // Returns the first match in list order. Two wallets with the same simple name in
                // different folders cannot be told apart by simple name.
                if (fPathIsSimple
                    && string.Compare(sFileName, aWalletInfo.FileName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return aWalletInfo;
                }
            }
            return null;
        }

        /// <summary>Find the manifest wallet, if it exists.</summary>
        /// <remarks>
        /// <para>The manifest wallet must have the default name.</para>
        /// </remarks>
        /// <returns>A WalletInfo object for the manifest wallet, or null if it was
        /// not found.</returns>
        public WalletInfo FindManifestWallet()
        {
            return FindWallet(g_sWalletDefaultName + g_sWalletSuffix);
        }

        /// <summary>Rename a wallet file.</summary>
        /// <remarks>
        /// <para>The name must not overwrite an existing wallet file. To replace a file with the
        /// same name, delete the original file first.</para>
        /// </remarks>
        /// <param name="aWalletInfo">The wallet info describing the file to rename.</param>
        /// <param name="sNewFileName">The new simple file name without directory prefix.</param>
        public void RenameWallet(WalletInfo aWalletInfo, string sNewFileName)
        {
            try
            {
                // Any failure from Rename or the refresh is swallowed, so the caller cannot tell
                // whether the rename took place.
                aWalletInfo.Rename(sNewFileName);
                RefreshWalletList();
            }
            catch { }
        }

        /// <summary>Return whether a wallet file can be removed from the wallet list.</summary>
        /// <remarks>
        /// <para>Wallets can be removed only if they are <b>externally adopted</b> wallets
        /// without backup files and without a cloud file.</para>
        /// </remarks>
        /// <param name="aWalletInfo">The wallet to consider for removal from the list.</param>
        /// <returns>True if the specified wallet can be removed from the list.</returns>
        public bool CanRemoveWallet(WalletInfo aWalletInfo)
        {
            // Only externally adopted wallets can be removed. Wallets in WalletFilesPath or from
            // the cloud would be re-added by the next RefreshWalletList anyway.
            if (aWalletInfo.IsExternal == false)
            {
                // This must be a wallet from the cloud or from the wallet path.
                return false;
            }

            // A wallet with backups would come back through the orphan-backup scan in
            // RefreshWalletList, so backups must be deleted first.
            if (GetBackupInfoList(aWalletInfo).Length > 0)
            {
                // There are backup files. File them away first.
                return false;
            }

            if (aWalletInfo.SyncState != WalletSyncState.LocalOnly)
            {
                // The file has a cloud wallet
                return false;
            }

            return true;
        }

        /// <summary>Remove a wallet file from the list.</summary>
        /// <remarks>
        /// <para>Files are only removed from the list. They are neither removed from the device
        /// nor removed from the cloud.</para>
        /// </remarks>
        /// <param name="aWalletInfo">The wallet to remove from the list.</param>
        public void RemoveWallet(WalletInfo aWalletInfo)
        {
            try
            {
                // Nothing is checked here; callers are expected to consult CanRemoveWallet first.
                // Removing a wallet in the wallet folder would only last until RefreshWalletList
                // finds the file again.
                m_vWalletList.Remove(aWalletInfo);
                _SaveWalletList();
                // RefreshWalletList raises WalletListChanged and saves the list again only if it
                // changed.
                RefreshWalletList();
            }
            catch (Exception aException)
            {
                App.Singleton.Logging.Exception(aException, "RemoveWallet");
            }
        }

        /// <summary>Return whether a wallet file can be deleted from the cloud.</summary>
        /// <param name="aWalletInfo">The wallet to consider for deletion.</param>
        /// <remarks>
        /// <para>The cloud service must be authorized and support deleting files, and the
        /// wallet must exist in the cloud.</para>
        /// <para>Obviously, deleting a wallet file is irreversible and you should get confirmation
        /// from the user before proceeding.</para>
        /// </remarks>
        /// <returns>True if the specified wallet can be deleted.</returns>
        public bool CanDeleteWalletFromCloud(WalletInfo aWalletInfo)
        {
            bool fCanDelete = false;
            // CloudAuthorized is tested first, so m_aCloud is not null when SupportsDeleteFile is
            // read.
            if (CloudAuthorized
                && m_aCloud.SupportsDeleteFile)
            {
                // Can delete from the cloud if both cloud and local exist
                switch (aWalletInfo.SyncState)
                {
                // These states all mean a cloud copy exists alongside the local one. LocalOnly and
                // any other state fall to the default case and cannot be deleted.
                case WalletSyncState.CloudNewer:
                case WalletSyncState.LocalNewer:
                case WalletSyncState.NotInSync:
                case WalletSyncState.OtherCloudIsNewer:
                    fCanDelete = true;
                    break;

                default:
                    // The wallet can only be deleted if it exists in the cloud
                    break;
                }
            }

            return fCanDelete;
        }

        /// <summary>Delete a wallet file and/or delete it from the wallet cloud storage.</summary>
        /// <remarks>
        /// <para>In-use wallet files can be neither deleted nor renamed. StopUsing
        /// must first be called on the wallet info.</para>
        /// <para>All backup files of the wallet are deleted as well.</para>
        /// </remarks>
        /// <param name="aWalletInfo">The wallet cloud info to delete.</param>
        /// <param name="fDeleteLocal">Whether to delete the local wallet file.</param>
        /// <param name="fDeleteFromCloud">Whether to delete the wallet from the cloud service.</param>
        public void DeleteWallet(WalletInfo aWalletInfo, bool fDeleteLocal, bool fDeleteFromCloud)
        {
            // Returns silently, with no backups or files touched, so callers must call StopUsing
            // first to get any effect.
            if (aWalletInfo.InUse)
                return; // Can't delete or rename an in-use wallet

            // The path is captured before the local delete, because DeleteFile still needs it to
            // name the local file after Delete has run.
            string sWalletPath = aWalletInfo.FilePath;
            try
            {
                // All backups are deleted, whatever the flags say, even when neither the local nor
                // the cloud copy is deleted.
                _DeleteBackups(aWalletInfo, 0);
                if (fDeleteLocal)
                {
                    aWalletInfo.Delete();
                }
                // If the cloud deletion is not allowed, the request is skipped without error and
                // only the local steps take effect.
                if (fDeleteFromCloud
                    && CanDeleteWalletFromCloud(aWalletInfo))
                {
                    // Remove the cloud file from the list we already have,
                    // and ask to the delete the file. The cloud will send
                    // back notifications.
                    m_vCloudFiles.Remove(aWalletInfo.CloudFile);
                    // CanDeleteWalletFromCloud needs a cloud copy, and the cloud copy comes only
                    // from m_vCloudFiles, so the list is present at this point. The cached entry
                    // is removed first so a refresh before the completion event does not re-attach
                    // the deleted file.
                    m_aCloud.DeleteFile(aWalletInfo.CloudFile, sWalletPath);
                    aWalletInfo.CloudFile = null;
                }
                // Remove the wallet from the list if it has neither a local
                // nor a cloud file left.
                if (aWalletInfo.IsAvailable == false && aWalletInfo.CloudFile == null)
                {
                    // If the wallet is still listed without a local file or backups, the next
                    // refresh removes it anyway.
                    m_vWalletList.Remove(aWalletInfo);
                }

                _SaveWalletList();
                OnWalletListChanged(EventArgs.Empty);
            }
            catch
            {
            }

        }

        /// <summary>Create a new wallet file, delete if one exists with the same name.</summary>
        /// <remarks>This function does not write the file to a cloud service.</remarks>
        /// <param name="sFileName">The simple file name without directory prefix, ex: MyWallet.wallet.</param>
        /// <param name="sPassword">The new user password for the new wallet file.</param>
        /// <returns>A WalletInfo object for the new wallet, or null if the call failed.</returns>
        public WalletInfo CreateWallet(string sFileName, string sPassword)
        {
            // sFileName is combined without checks; a rooted or ".." name escapes WalletFilesPath,
            // so callers pass a name checked with IsValidWalletName.
            string sFilePath = Path.Combine(WalletFilesPath, sFileName);
            // Any existing file of this name is replaced with no backup, so its contents are lost.
            if (File.Exists(sFilePath))
            {
                File.Delete(sFilePath);
            }

            // The info is listed, saved and announced before the file exists. If Create then
            // fails, the entry stays until a refresh drops it as unavailable.
            WalletInfo aWalletInfo = new WalletInfo(this, sFilePath, null);
            _Insert(aWalletInfo);
            _SaveWalletList();
            OnWalletListChanged(EventArgs.Empty);

            // Create the new wallet file, unless there was an error
            if (aWalletInfo.Create(sPassword) != SubFileResult.Success)
                return null;

            return aWalletInfo;
        }

        /// <summary>Create the manifest wallet.</summary>
        /// <remarks>
        /// <para>If one exists it will be deleted and recreated, dropping any
        /// existing accounts in the wallet.</para>
        /// <para>The manifest wallet must have the default name.</para>
        /// </remarks>
        /// <param name="sPassword">The wallet password.</param>
        /// <returns>The manifest wallet info object, or null if the call failed.</returns>
        public WalletInfo CreateManifestWallet(string sPassword)
        {
            // The manifest wallet is found by name only, so the name used here must match
            // FindManifestWallet.
            return CreateWallet(WalletDefaultName + WalletManager.g_sWalletSuffix, sPassword);
        }

        /// <summary>Get the current wallet to use by default, or null if no wallets are
        /// available.</summary>
        /// <remarks>
        /// <para>This returns the last wallet used by the user, unless it has been deleted.
        /// If the last wallet is no longer available, returns the first wallet
        /// in the wallet list.</para>
        /// </remarks>
        /// <returns>A WalletInfo object for the default wallet, or null if there
        /// are no wallets available.</returns>
        public WalletInfo GetDefaultWallet()
        {
            // Only wallets that pass IsWallet and are available are considered, so a last wallet
            // that now exists only in the cloud or backups is skipped.
            string sLastFilePath = LastWalletFilePath;
            WalletInfo aDefaultWalletInfo = null;
            foreach (WalletInfo aWalletInfo in m_vWalletList)
            {
                if (aWalletInfo.IsWallet && aWalletInfo.IsAvailable)
                {
                    // Exact, case-sensitive match against the path saved by SetLastWallet. The
                    // fallback is the first eligible wallet in sorted order.
                    if (!string.IsNullOrEmpty(sLastFilePath)
                        && sLastFilePath == aWalletInfo.FilePath)
                    {
                        aDefaultWalletInfo = aWalletInfo;
                        break;
                    }
                    if (aDefaultWalletInfo == null)
                    {
                        aDefaultWalletInfo = aWalletInfo;
                    }
                }
            }

            return aDefaultWalletInfo;
        }

        /// <summary>
        /// Refresh the wallet list from the local filesystem and cloud storage, and
        /// notify the platforms that the list has changed.
        /// </summary>
        /// <remarks>
        /// The wallet list is saved only if it actually changes.
        /// </remarks>
        public void RefreshWalletList()
        {
            bool fChanged = false;
            try
            {
                // Clear the freshness flags
                foreach (WalletInfo aWalletInfo in m_vWalletList)
                {
                    // Refresh runs on the entries already listed, before the saved list is loaded,
                    // so wallets loaded this time are not refreshed in this pass.
                    aWalletInfo.Refresh();
                }

                // The flag is set before loading, so a load that throws is not retried on later
                // refreshes.
                if (m_fLoadedWalletList == false)
                {
                    m_fLoadedWalletList = true;
                    _LoadWalletList();
                }

                // Remove any non-wallet files. This is a patch, because our wallet list
                // file was previously permitted, erroneously, to have other non-wallet
                // file names in it.
                for (int i = m_vWalletList.Count - 1; i >= 0; i--)
                {
                    // The suffix test is exact and case-sensitive, while IsWalletFileName ignores
                    // case, so "A.WLT" is dropped here.
                    string sPathExt = Path.GetExtension(m_vWalletList[i].FileName);
                    if (sPathExt != g_sWalletSuffix)
                    {
                        m_vWalletList.RemoveAt(i);
                        fChanged = true;
                    }
                }

                // Add local wallets, other than those already in the list
                string[] vLocalWalletFiles = Directory.GetFiles(WalletFilesPath, "*" + g_sWalletSuffix);
                if (vLocalWalletFiles != null)
                {
                    foreach (string sFilename in vLocalWalletFiles)
                    {
                        string sName = Path.GetFileName(sFilename);

                        // Skip hidden marker files
                        if (sName.StartsWith("."))
                        {
                            continue;
                        }

                        // A full path is passed, so only a FilePath match counts here, not a
                        // simple-name match.
                        WalletInfo aWalletInfo = FindWallet(sFilename);
                        if (aWalletInfo == null)
                        {
                            // This wallet is not yet in the list
                            aWalletInfo = new WalletInfo(this, sFilename, null);
                            _Insert(aWalletInfo);
                            fChanged = true;
                        }
                    }
                }


                string sBackupPath = BackupPath;
                if (sBackupPath != null && Directory.Exists(sBackupPath))
                {
                    // Backup files are named "<wallet file name>.<stamp>.bak" by
                    // WalletBackupInfo.MakeBackupFileName.
                    string[] vBackupFiles = Directory.GetFiles(sBackupPath, "*" + g_sWalletSuffix + ".*.bak");
                    foreach (string sBackupFileName in vBackupFiles)
                    {
                        WalletBackupInfo aBackupInfo = new WalletBackupInfo(sBackupFileName);
                        // A backup whose wallet is gone brings back a listed entry, so backups can
                        // be restored after the wallet file was deleted.
                        if (FindWallet(aBackupInfo.WalletFileName) == null)
                        {
                            // We have the orphan of a backup with no wallet
                            WalletInfo aWalletInfo = WalletInfo.FromBackupFile(this, aBackupInfo);
                            if (aWalletInfo != null)
                            {
                                _Insert(aWalletInfo);
                                fChanged = true;
                            }
                        }
                    }
                }

                // Attach cloud files to our existing wallets, if any
                foreach (WalletInfo aWalletInfo in m_vWalletList)
                {
                    // Every cloud link is rebuilt from the cache by name. When the cache is null,
                    // all links are cleared, and the cleanup step below may then drop cloud-only
                    // wallets.
                    aWalletInfo.CloudFile = _FindCloudFile(aWalletInfo);
                }

                if (m_vCloudFiles != null)
                {
                    foreach (CloudFile aCloudFile in m_vCloudFiles)
                    {
                        string sName = aCloudFile.FileName;
                        string sPathExt = Path.GetExtension(sName);
                        // Cloud names use the same period and suffix rules as local files.
                        if (sName.StartsWith(".")
                            || sPathExt != g_sWalletSuffix)
                        {
                            // Skip our marker files and non-wallet files
                            continue;
                        }

                        // A cloud-only wallet is listed with the local path it would have after a
                        // pull.
                        WalletInfo aWalletInfo = FindWallet(sName);
                        if (aWalletInfo == null)
                        {
                            // There is a cloud wallet with no local wallet
                            aWalletInfo = new WalletInfo(this,
                                Path.Combine(WalletFilesPath, sName), null);
                            aWalletInfo.CloudFile = aCloudFile;
                            _Insert(aWalletInfo);
                            fChanged = true;
                        }
                    }
                }

                // Remove any non-available wallet without a cloud file or local backups
                for (int i = m_vWalletList.Count - 1; i >= 0; i--)
                {
                    WalletInfo aWalletInfo = m_vWalletList[i];
                    if (aWalletInfo.CloudFile == null
                        && !aWalletInfo.IsAvailable
                        && !aWalletInfo.HasBackups)
                    {
                        m_vWalletList.RemoveAt(i);
                        fChanged = true;
                    }
                }
            }
            catch (Exception aException)
            {
                // A failure in any step above leaves the list partly refreshed. Changes made
                // before the failure are still saved below.
                App.Singleton.Logging.Exception(aException, "WalletManager.RefreshWalletList()");
            }

            if (fChanged)
            {
                _SaveWalletList();
            }

            // Raised on every refresh, even when nothing changed.
            OnWalletListChanged(EventArgs.Empty);
        }

        #endregion
    }

    /// <summary>
    /// Defrag and wallet file access methods.
    /// </summary>
    public partial class WalletManager
    {
        #region Defrag and wallet file security and security settings

        // Manifest parameters that control wallet behavior:
        private const string MANIFEST_WALLETDEFAULTNAME = "WalletManager_WalletDefaultName";
        private const string MANIFEST_WALLETSUFFIX = "WalletManager_WalletSuffix";
        private const string MANIFEST_WALLETTYPEGUID = "WalletManager_WalletTypeGuid";
        private const string MANIFEST_WALLETPASSWORDMINLENGTH = "WalletManager_WalletPasswordMinLength";
        private const string MANIFEST_WALLETPASSWORDMINSTRENGTH = "WalletManager_WalletPasswordMinStrength";
        private const string MANIFEST_WALLETPASSWORDCHARCLASSES = "WalletManager_WalletPasswordCharClasses";
        private const string MANIFEST_WALLETPASSWORDCREATEPROMPT = "WalletManager_WalletPasswordCreatePrompt";
        private const string MANIFEST_WALLETPENALTYATTEMPTS = "WalletManager_WalletPenaltyAttempts";
        private const string MANIFEST_WALLETPENALTYSECONDS = "WalletManager_WalletPenaltySeconds";
        private const string MANIFEST_WALLETPRIVATESTORAGE = "WalletManager_WalletPrivateStorage";
        private const string MANIFEST_WALLETSECURITYFLAGS = "WalletManager_WalletSecurityFlags";

        private static string g_sWalletDefaultName;
        private static string g_sWalletSuffix;
        private static Guid g_tWalletTypeGuid;
        private static int g_nWalletPasswordMinLength;
        private static int g_nWalletPasswordMinStrength;
        private static CryPasswordCharClasses g_nWalletPasswordCharClasses;
        private static string g_sWalletPasswordCreatePrompt;
        private static int g_nWalletPenaltyAttempts;
        private static int g_nWalletPenaltySeconds;
        private static bool g_fWalletPrivateStorage;
        private static SubFileSecurityFlags g_nWalletSecurityFlags;

        /// <summary>
        /// Get the default name of wallet files (<b>WalletManager_WalletDefaultName</b>).
        /// </summary>
        /// <remarks>
        /// <para>This name is relevant only when creating a new wallet for first use.</para>
        /// </remarks>
        public static string WalletDefaultName
        {
            get { return g_sWalletDefaultName; }
        }

        /// <summary>
        /// Get the default suffix of wallet files (manifest parameter
        /// <b>WalletManager_WalletSuffix</b>). This defaults to ".wlt".
        /// </summary>
        public static string WalletSuffix
        {
            get { return g_sWalletSuffix; }
        }

        /// <summary>
        /// Get the GUID used to type wallets when stored to the wallet storage system
        /// (manifest parameter <b>WalletManager_WalletTypeGuid</b>).
        /// </summary>
        public static Guid WalletTypeGuid
        {
            get { return g_tWalletTypeGuid; }
        }

        /// <summary>
        /// Get the minimum number of characters in a wallet password
        /// (manifest parameter <b>WalletManager_WalletPasswordMinLength</b>).
        /// </summary>
        public static int WalletPasswordMinLength
        {
            get { return g_nWalletPasswordMinLength; }
        }

        /// <summary>
        /// Get the minimum password strength value to allow as the bit strength
        /// (manifest parameter <b>WalletManager_WalletPasswordMinStrength</b>).
        /// If the password is at least <see cref="WalletPasswordMinLength" />,
        /// but less than <see cref="WalletPasswordMinStrength" />, then a
        /// warning for a weak password is issued to the user.
        /// </summary>
        public static int WalletPasswordMinStrength
        {
            get { return g_nWalletPasswordMinStrength; }
        }

        /// <summary>Get the character classes that passwords must have to be
        /// accepted.
        /// </summary>
        /// <remarks>
        /// If the value is zero, then a minimum length and strength are used to
        /// judge whether any password is accepted. If set to a non-zero value,
        /// then passwords must have all the character classes in the returned
        /// value to be accepted.
        /// </remarks>
        public static CryPasswordCharClasses WalletPasswordCharClasses
        {
            get { return g_nWalletPasswordCharClasses; }
        }

        /// <summary>
        /// Get the text message to display to the user when the user tries to create
        /// a password that doesn't meet the minimum length requirement
        /// (Manifest parameter <b>WalletManager_WalletPasswordCreatePrompt</b>).
        /// </summary>
        public static string WalletPasswordCreatePrompt
        {
            get
            {
                string sPrompt = g_sWalletPasswordCreatePrompt;
                if (string.IsNullOrEmpty(sPrompt))
                {
                    // Use the min length if present
                    sPrompt = g_nWalletPasswordMinLength > 1
                        ? Txt.Format("WalletManager_CreatePromptMinLength", g_nWalletPasswordMinLength)
                        : Txt.Get("WalletManager_CreatePrompt");
                }

                return sPrompt;
            }
        }

        /// <summary>
        /// Get the value of <b>WalletManager_WalletPenaltyAttempts</b> from the
        /// manifest. This parameter specifies how many tries the user has to try to
        /// enter the correct password before being locked out for
        /// <see cref="WalletPenaltySeconds" />.
        /// </summary>
        public static int WalletPenaltyAttempts
        {
            get { return g_nWalletPenaltyAttempts; }
        }


        /// <summary>
        /// Get the value of <b>WalletManager_WalletPenaltySeconds</b> from the
        /// manifest. After <see cref="WalletPenaltyAttempts" /> attempts by the user,
        /// if they fail to enter the correct password, the user is forbidden access for
        /// this number of seconds.
        /// </summary>
        public static int WalletPenaltySeconds
        {
            get { return g_nWalletPenaltySeconds; }
        }

        /// <summary>
        /// Whether wallet files are placed in private storage. Private storage is the
        /// app data folder, while public storage is the user's documents folder.
        /// </summary>
        public bool WalletPrivateStorage
        {
            get { return g_fWalletPrivateStorage; }
        }


        /// <summary>
        /// Get the value of <b>WalletManager_WalletSecurityFlags</b> from the manifest.
        /// These flags control the use of device-based biometric security, if the device
        /// supports it, for accessing wallet files.
        /// </summary>
        public static SubFileSecurityFlags WalletSecurityFlags
        {
            get { return g_nWalletSecurityFlags; }
        }

        #endregion

        #region Wallet file paths and default path accessors

        /// <summary>
        /// The default platform wallet files storage path. The path is based on whether
        /// the wallets are stored in private storage or not.
        /// </summary>
        public string DefaultWalletFilesPath
        {
            get
            {
                // The choice comes from the manifest, so it is the same for every session of the
                // app.
                return g_fWalletPrivateStorage
                    ? App.Singleton.AppDataPath
                    : App.Singleton.MyDocumentsPath;
            }
        }

        /// <summary>
        /// Return whether the specified file path has the wallet file suffix.
        /// </summary>
        /// <param name="sFilePath">The file path or name to check.</param>
        /// <returns>True if the file is named like a wallet file.</returns>
        public bool IsWalletFileName(string sFilePath)
        {
            if (string.IsNullOrEmpty(sFilePath))
                return false;

            // Ignores case, unlike the refresh filter that drops list entries with other suffixes.
            return string.Compare(Path.GetExtension(sFilePath), g_sWalletSuffix, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Defragment a wallet file on a worker thread, and report the result on the UI thread.
        /// </summary>
        /// <param name="aWalletInfo">The wallet to defragment.</param>
        /// <param name="fnAction">The action that receives the result.</param>
        public void DefragWalletAsync(WalletInfo aWalletInfo, Action<WalletDefragResult> fnAction)
        {
            // Defrag runs on a pool thread. The same WalletInfo may be touched on the UI thread at
            // the same time; nothing here prevents that.
            ThreadPool.QueueUserWorkItem((object oState) =>
            {
                WalletDefragResult aResult = aWalletInfo.Defrag();
                // The result is delivered through _InvokeAction, so fnAction runs on the UI thread
                // whenever a UI context was captured.
                _InvokeAction(() =>
                {
                    fnAction(aResult);
                });
            });
        }

        /// <summary>
        /// Get or set the path to use to store wallet files in the platform file system.
        /// Set to null or string.empty to apply the platform default.
        /// </summary>
        /// <remarks>
        /// <para>Only non-sandboxed apps may choose a different path. The wallet list
        /// itself is always kept in the app data folder.</para>
        /// </remarks>
        public string WalletFilesPath
        {
            get
            {
                // Cached after the first read; the settings are not read again until the setter
                // changes the value.
                if (m_sWalletFilesPath == null)
                {
                    // Only non-sandboxed apps are allowed to choose a different
                    // wallet files path.
                    if (App.Singleton.AppSandboxed == false)
                        m_sWalletFilesPath = App.Singleton.Settings.GetValue(SETTING_WALLETFILESPATH);
                    if (string.IsNullOrEmpty(m_sWalletFilesPath))
                    {
                        m_sWalletFilesPath = DefaultWalletFilesPath;
                    }
                }

                return m_sWalletFilesPath;
            }

            set
            {
                // In a sandboxed app the setter does nothing and raises no error.
                if (App.Singleton.AppSandboxed == false)
                {
                    string sWalletPath = value?.Trim();
                    if (string.IsNullOrEmpty(sWalletPath))
                        sWalletPath = null;

                    // Store null in the settings file to use the default path.
                    if (sWalletPath == DefaultWalletFilesPath)
                        sWalletPath = null;
                    // Compares against the cached value. After setting null, the cache holds null,
                    // and the getter falls back to the default on the next read.
                    if (sWalletPath != m_sWalletFilesPath)
                    {
                        App.Singleton.Settings.SetValue(SETTING_WALLETFILESPATH, sWalletPath);
                        m_sWalletFilesPath = sWalletPath;
                        // The list is cleared before the refresh. Adopted external wallets are not
                        // reloaded, because the saved list is loaded only once per session; the
                        // refresh then saves the list without them.
                        m_vWalletList.Clear();
                        RefreshWalletList();
                    }
                }
            }
        }

        /// <summary>
        /// Whether the user has selected a path for WalletFilesPath.
        /// </summary>
        public bool HasUserWalletFilesPath
        {
            get
            {
                // Reads the raw setting, so storing the default path reports false, because the
                // setter saves the default as null.
                bool fHasPath = false;
                if (App.Singleton.AppSandboxed == false)
                {
                    // Only non-sandboxed apps are allowed to choose a different
                    // wallet files path.
                    fHasPath = !string.IsNullOrEmpty(App.Singleton.Settings.GetValue(SETTING_WALLETFILESPATH));
                }

                return fHasPath;
            }
        }

        /// <summary>
        /// The default platform backup path, a "Backups" folder in the app data folder.
        /// </summary>
        public string DefaultBackupPath
        {
            get
            {
                return Path.Combine(App.Singleton.AppDataPath, "Backups");
            }
        }

        /// <summary>Copy a wallet file to the backup folder.</summary>
        /// <remarks>
        /// Call this before writing to or deleting the old wallet file. Older backups beyond
        /// MaxBackups are deleted.
        /// </remarks>
        /// <param name="aWalletInfo">The wallet to back up.</param>
        /// <returns>True if the wallet was backed up. False if this operation failed.</returns>
        internal bool BackupWallet(WalletInfo aWalletInfo)
        {
            string sBackupPath = BackupPath;

            // Create the backup directory if necessary
            if (!Directory.Exists(sBackupPath))
            {
                try
                {
                    Directory.CreateDirectory(sBackupPath);
                }
                catch (Exception aException)
                {
                    App.Singleton.Logging.Exception(aException, "Failed to create backup directory");
                    return false;
                }
            }

            // Create a timestamp and fix it on a file name so we can recount the backups
            // after the wallet is refreshed, etc.
            DateTime aTimestamp = DateTime.Now;

            // Make a backup file name and path from the current timestamp
            string sBackupFilePath =
                Path.Combine(sBackupPath, WalletBackupInfo.MakeBackupFileName(aWalletInfo.FileName, aTimestamp));

            // A stamp that clashes with an existing backup aborts the backup unless the app was
            // just updated. The copy below then overwrites it.
            if (App.Singleton.AppUpdated == false && File.Exists(sBackupFilePath))
            {
                // We already have past backup data, and we've not just updated the app.
                // Never overwrite backups except after an update.
                return false;
            }

            try
            {
                File.Copy(aWalletInfo.FilePath, sBackupFilePath, true);
                // The copy keeps the source's write time, so it is reset to the stamp.
                File.SetLastWriteTime(sBackupFilePath, aTimestamp);
            }
            catch (Exception aException)
            {
                App.Singleton.Logging.Exception(aException, "Failed to create backup");
                return false;
            }

            // Trims to the newest MaxBackups, counting the one just made. With MaxBackups 30 and
            // 31 files, the oldest is deleted. MaxBackups 0 deletes every backup, this one too.
            _DeleteBackups(aWalletInfo, MaxBackups);
            return true;
        }

        /// <summary>Restore a wallet from a backup file.</summary>
        /// <param name="aWalletInfo">The WalletInfo structure describing the wallet whose
        /// backup file is being restored.</param>
        /// <param name="aBackupFileInfo">The backup to restore, which can be obtained by
        /// calling GetBackupInfoList.</param>
        public void RestoreWalletFromBackup(WalletInfo aWalletInfo, WalletBackupInfo aBackupFileInfo)
        {
            // Overwrites the wallet file with no backup and no check that the wallet is not in
            // use; a failure throws to the caller.
            File.Copy(aBackupFileInfo.BackupFilePath, aWalletInfo.FilePath, true);
            // The modified time is set to the backup's date so sync state compares against when
            // the backup was taken, not when it was restored.
            aWalletInfo.SetModifiedTime(aBackupFileInfo.Date);
            OnWalletListChanged(EventArgs.Empty);
        }

        /// <summary>Get a list of wallet backups for the specified wallet.</summary>
        /// <remarks>
        /// <para>Wallet backups are date-stamped backups of the operative wallet file and placed in
        /// the BackupPath path.</para>
        /// <para>The array is sorted with the newest backup file at the beginning.</para>
        /// </remarks>
        /// <param name="aWalletInfo">The wallet file to list the backups of.</param>
        /// <returns>An array of WalletBackupInfo objects sorted by date, newest first.</returns>
        public WalletBackupInfo[] GetBackupInfoList(WalletInfo aWalletInfo)
        {
            List<WalletBackupInfo> vList = new List<WalletBackupInfo>();

            string sBackupPath = BackupPath;
            if (sBackupPath != null && Directory.Exists(sBackupPath))
            {
                // The wallet's FileName is used as a wildcard pattern. A name with "*" or "?"
                // could match another wallet's backups, but IsValidWalletName refuses both
                // characters.
                string sBackupPattern = aWalletInfo.FileName + ".*.bak";
                string[] vBackupFiles = Directory.GetFiles(sBackupPath, sBackupPattern);
                foreach (string sBackupFilePath in vBackupFiles)
                {
                    WalletBackupInfo aBackupInfo = new WalletBackupInfo(sBackupFilePath);
                    vList.Add(aBackupInfo);
                }

                // Sort the backups oldest to newest
                vList.Sort();

                // Send them from newest to oldest
                vList.Reverse();
            }

            return vList.ToArray();
        }


        /// <summary>Delete the specified backup file for a wallet.</summary>
        /// <param name="aBackup">The wallet backup to delete. Call GetBackupInfoList
        /// to get a list of backups for a wallet.</param>
        public void DeleteBackup(WalletBackupInfo aBackup)
        {
            if (aBackup != null && !string.IsNullOrEmpty(aBackup.BackupFilePath))
            {
                try
                {
                    File.Delete(aBackup.BackupFilePath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Delete wallet backup files while keeping the specified number of them. If <paramref name="nKeep"/>
        /// is zero, none of the backup files are kept.
        /// </summary>
        /// <param name="aWalletInfo">The info structure for the wallet file whose
        /// backups are to be deleted.</param>
        /// <param name="nKeep">The number of newest wallet backup files to keep.</param>
        private void _DeleteBackups(WalletInfo aWalletInfo, int nKeep)
        {
            WalletBackupInfo[] vBackupInfoList = GetBackupInfoList(aWalletInfo);
            // Starts at nKeep because the list is sorted newest first. A negative nKeep would
            // throw on the first index.
            for (int i = nKeep; i < vBackupInfoList.Length; i++)
            {
                DeleteBackup(vBackupInfoList[i]);
            }
        }

        #endregion
    }

    /// <summary>
    /// Cloud services access methods.
    /// </summary>
    public partial class WalletManager
    {
        #region Cloud service accessors

        /// <summary>Connect to the specified cloud service instead of the default cloud service.</summary>
        /// <param name="aCloud">The ICloudService service to use, or null to disconnect.</param>
        /// <param name="fDisposePrevious">Whether to dispose of the previous cloud service.</param>
        public void ConnectCloud(ICloudService aCloud, bool fDisposePrevious)
        {
            // Connecting the same service again skips the rewiring, but the notify, refresh and
            // find steps below still run.
            if (aCloud != m_aCloud)
            {
                if (m_aCloud != null)
                {
                    // Cancel any current async operation and disconnect
                    CloudCancel();
                    // Removal works with new delegate instances because delegates for the same
                    // method and target compare equal.
                    m_aCloud.StateChanged -= new EventHandler(
                        Cloud_StateChanged);
                    m_aCloud.FindAllFilesCompleted -= new EventHandler<CloudFindAllFilesAsyncCompletedEventArgs>(
                        Cloud_FindAllFilesCompleted);
                    m_aCloud.PullFileCompleted -= new AsyncCompletedEventHandler(
                        Cloud_PullFileCompleted);
                    m_aCloud.PushFileCompleted -= new EventHandler<CloudPushFileAsyncCompletedEventArgs>(
                        Cloud_PushFileCompleted);
                    m_aCloud.DeleteFileCompleted -= new AsyncCompletedEventHandler(
                        Cloud_DeleteFileCompleted);
                    m_aCloud.CloudFilesChanged -= new EventHandler<CloudFilesChangedEventArgs>(
                        Cloud_CloudFilesChanged);

                    if (fDisposePrevious)
                    {
                        // Release any unmanaged resources
                        m_aCloud.Dispose();
                    }

                    m_aCloud = null;
                }

                m_aCloud = aCloud;
                // The cache is cleared before the refresh below, so wallets linked to the old
                // service lose their cloud links.
                m_vCloudFiles = null;
                if (m_aCloud != null)
                {
                    m_aCloud.StateChanged += new EventHandler(
                        Cloud_StateChanged);
                    m_aCloud.FindAllFilesCompleted += new EventHandler<CloudFindAllFilesAsyncCompletedEventArgs>(
                        Cloud_FindAllFilesCompleted);
                    m_aCloud.PullFileCompleted += new AsyncCompletedEventHandler(
                        Cloud_PullFileCompleted);
                    m_aCloud.PushFileCompleted += new EventHandler<CloudPushFileAsyncCompletedEventArgs>(
                        Cloud_PushFileCompleted);
                    m_aCloud.DeleteFileCompleted += new AsyncCompletedEventHandler(
                        Cloud_DeleteFileCompleted);
                    m_aCloud.CloudFilesChanged += new EventHandler<CloudFilesChangedEventArgs>(
                        Cloud_CloudFilesChanged);
                }

                // Save the cloud service name in the settings
                CloudService = m_aCloud?.Name;
            }

            OnCloudAuthorizedChanged(EventArgs.Empty);
            RefreshWalletList();

            // An unauthorized service gets its file list later, from a state change, or when
            // CloudStartFindAllFiles is called.
            if (m_aCloud != null
                && m_aCloud.State == CloudState.Authorized)
            {
                CloudStartFindAllFiles();
            }
        }

        /// <summary>Return the current cloud service interface.</summary>
        /// <remarks>The value may be null, or may be a service in any authorization state, including failed.</remarks>
        public ICloudService Cloud => m_aCloud;

        /// <summary>Whether the cloud service exists and is neither in the None nor the Disposed state.</summary>
        public bool CloudAvailable
        {
            get
            {
                return m_aCloud != null
                        && m_aCloud.State != CloudState.None
                        && m_aCloud.State != CloudState.Disposed;
            }
        }

        /// <summary>Whether the cloud service exists and is already authorized to communicate with the cloud.</summary>
        public bool CloudAuthorized
        {
            get
            {
                return m_aCloud != null
                        && m_aCloud.State == CloudState.Authorized;
            }
        }

        /// <summary>Return whether the cloud service is busy with an operation.</summary>
        public bool CloudBusy
        {
            get
            {
                if (m_aCloud != null)
                {
                    switch (m_aCloud.State)
                    {
                    case CloudState.FindingFiles:
                    case CloudState.PullingFile:
                    case CloudState.PushingFile:
                    case CloudState.Authenticating:
                    // Suspended counts as busy, so CloudCancel also cancels a suspended service.
                    case CloudState.Suspended:
                        return true;

                    default:
                        break;
                    }
                }

                return false;
            }
        }

        /// <summary>Return whether the cache of cloud file infos is present.</summary>
        public bool CloudHaveFileInfos
        {
            get { return m_vCloudFiles != null; }
        }

        /// <summary>
        /// Start an asynchronous find-all-files request.
        /// </summary>
        /// <remarks>
        /// <para>This is called automatically when a connected cloud service is authorized, but can be
        /// called on demand also. Events will be generated to inform the UI
        /// app about the results.</para>
        /// </remarks>
        /// <returns><b>true</b> if the operation started. <b>false</b> if there is
        /// already an operation in progress or an error occurred.</returns>
        public bool CloudStartFindAllFiles()
        {
            // Only needs the service to be available, not authorized, so the service decides
            // whether an unauthorized request can start.
            if (!CloudAvailable)
                return false;
            try
            {
                return m_aCloud.FindAllFiles();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Start a cloud pull file operation.
        /// </summary>
        /// <remarks>
        /// <para>This pulls a wallet file from the cloud into local storage.</para>
        /// </remarks>
        /// <param name="aWalletInfo">The wallet file to pull.</param>
        /// <returns>Completed if the wallet was synced. ASyncStarted if the async
        /// operation is still pending and the UI should display a wait cursor.
        /// Failed if the file could not be synced.</returns>
        public CloudSyncState CloudStartPullFile(WalletInfo aWalletInfo)
        {
            if (!CloudAuthorized)
                return CloudSyncState.Failed;

            // The wallet is held in use for the whole pull. The completion handler, or the catch
            // below, must release it.
            if (aWalletInfo.StartUsing() != SubFileResult.Success)
                return CloudSyncState.Failed;

            try
            {
                // Only one pending operation is tracked. Starting a second before the first
                // completes overwrites this, and the first wallet then stays in use.
                m_aCloudWalletInfo = aWalletInfo;
                m_aCloud.PullFile(aWalletInfo.CloudFile, aWalletInfo.FilePath);

                // The service named "iCloud" may finish during the call. Authorized afterwards
                // means a synchronous success, with no completion event.
                if (m_aCloud.Name == "iCloud")
                {
                    // The pull may already have completed synchronously
                    switch (m_aCloud.State)
                    {
                    // The wallet is released here and m_aCloudWalletInfo is cleared, in case no
                    // event follows; a completion handler that already ran has done the same.
                    case CloudState.Authorized:
                        // Successful completion. No event is generated.
                        aWalletInfo.StopUsing();
                        m_aCloudWalletInfo = null;
                        return CloudSyncState.Completed;

                    case CloudState.PullingFile:
                        // Expect a later event with success or failure
                        return CloudSyncState.ASyncStarted;

                    default:
                        // Otherwise, something bad happened inside the sync service
                        break;
                    }
                }
                else if (m_aCloud.State == CloudState.PullingFile)
                {
                    // Look for the expected (and actual) state.
                    return CloudSyncState.ASyncStarted;
                }

                aWalletInfo.StopUsing();
                m_aCloudWalletInfo = null;
                return CloudSyncState.Failed;
            }
            catch (Exception aException)
            {
                App.Singleton.Logging.Exception(aException, "CloudStartPullFile");
                // Runs only when PullFile or the state checks throw.
                m_aCloudWalletInfo.StopUsing();
                m_aCloudWalletInfo = null;
                return CloudSyncState.Failed;
            }
        }

        /// <summary>
        /// Start a cloud push file operation.
        /// </summary>
        /// <remarks>
        /// <para>This pushes a wallet file from local storage to cloud storage.</para>
        /// </remarks>
        /// <param name="aWalletInfo">The wallet file to push.</param>
        /// <returns>Completed if the wallet was synced. ASyncStarted if the async
        /// operation is still pending. Failed if the file could not be synced.</returns>
        public CloudSyncState CloudStartPushFile(WalletInfo aWalletInfo)
        {
            if (!CloudAuthorized)
                return CloudSyncState.Failed;

            // Same in-use and single-operation rules as CloudStartPullFile.
            if (aWalletInfo.StartUsing() != SubFileResult.Success)
                return CloudSyncState.Failed;

            try
            {
                m_aCloudWalletInfo = aWalletInfo;
                // A null CloudFile is passed for a wallet not yet in the cloud. The completion
                // event supplies the new cloud file.
                m_aCloud.PushFile(aWalletInfo.CloudFile, aWalletInfo.FilePath);

                if (m_aCloud.Name == "iCloud")
                {
                    // The push may already have completed synchronously
                    switch (m_aCloud.State)
                    {
                    case CloudState.Authorized:
                        // Successful completion. No event is generated.
                        aWalletInfo.StopUsing();
                        m_aCloudWalletInfo = null;
                        return CloudSyncState.Completed;

                    case CloudState.PushingFile:
                        // Expect a later event with success or failure
                        return CloudSyncState.ASyncStarted;

                    default:
                        // Otherwise, something bad happened inside the sync service
                        break;
                    }
                }
                else if (m_aCloud.State == CloudState.PushingFile)
                {
                    // Look for the expected (and actual) state.
                    return CloudSyncState.ASyncStarted;
                }

                aWalletInfo.StopUsing();
                m_aCloudWalletInfo = null;
                return CloudSyncState.Failed;
            }
            catch (Exception aException)
            {
                App.Singleton.Logging.Exception(aException, "CloudStartPushFile");
                m_aCloudWalletInfo.StopUsing();
                m_aCloudWalletInfo = null;
                return CloudSyncState.Failed;
            }
        }

        /// <summary>
        /// Cancel the current operation, if any.
        /// </summary>
        public void CloudCancel()
        {
            // Not busy means nothing to cancel, so Cancel is never called on an idle or null
            // service.
            if (CloudBusy)
            {
                m_aCloud.Cancel();
            }
        }

        #endregion

        #region Cloud event handling

        //--- Events called from the cloud service ---

        private void Cloud_StateChanged(object sender, EventArgs e)
        {
            _InvokeAction(() =>
            {
                CloudState nPrevState = m_nCloudLastState;
                m_nCloudLastState = m_aCloud != null ? m_aCloud.State : CloudState.None;

                // A null service or State None means no service. Cached cloud files are dropped,
                // so wallets lose their cloud links in the refresh.
                if (m_aCloud == null || m_aCloud.State == CloudState.None)
                {
                    m_vCloudFiles = null;
                    RefreshWalletList();
                }

                OnCloudAuthorizedChanged(EventArgs.Empty);

                // A service that has just become authorized, other than at the end of an
                // operation, is asked for its file list.
                if (m_nCloudLastState == CloudState.Authorized
                    && nPrevState != CloudState.Authorized
                    && nPrevState != CloudState.FindingFiles
                    && nPrevState != CloudState.PullingFile
                    && nPrevState != CloudState.PushingFile)
                {
                    CloudStartFindAllFiles();
                }
            });
        }


        private void Cloud_FindAllFilesCompleted(object sender, CloudFindAllFilesAsyncCompletedEventArgs e)
        {
            _InvokeAction(() =>
            {
                OnAsyncCompleted(e);

                // Copy the file infos
                var aFiles = e.Files;
                // The list is copied so the service's own collection can change without changing
                // the cache. Null means the file list is not known.
                m_vCloudFiles = aFiles != null
                     ? new List<CloudFile>(aFiles)
                     : null;

                RefreshWalletList();

                OnCloudFindAllFilesCompleted(e);
            });
        }

        /// <summary>
        /// Errors and cancellations still release the wallet. Only a successful pull updates sync
        /// times and raises CloudPullCompleted.
        /// </summary>
        private void Cloud_PullFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            _InvokeAction(() =>
            {
                OnAsyncCompleted(e);

                WalletInfo aWalletInfo = m_aCloudWalletInfo;
                if (aWalletInfo != null)
                {
                    aWalletInfo.StopUsing();
                    m_aCloudWalletInfo = null;

                    if (!e.Cancelled && e.Error == null)
                    {
                        // A true pull was done, so update our records of cloud sync times and dates
                        CloudFile aCloudFile = aWalletInfo.CloudFile;
                        aWalletInfo.UpdateCloudSyncTime(m_aCloud.Name, aCloudFile);

                        // Make the pulled local file modified only as far as the cloud file we
                        // pulled, because we pulled the same file from the cloud. 
                        if (aCloudFile != null)
                        {
                            // A pull writes the file now, so its time is reset to the cloud
                            // file's, keeping the two equal for sync comparison.
                            aWalletInfo.SetModifiedTime(aCloudFile.Modified);
                        }

                        RefreshWalletList();

                        // Pass the pulled wallet to the subscribers as the user state
                        var aArgs = new AsyncCompletedEventArgs(null, false, aWalletInfo);
                        OnCloudPullCompleted(aArgs);
                    }
                }
            });
        }

        private void Cloud_PushFileCompleted(object sender, CloudPushFileAsyncCompletedEventArgs e)
        {
            _InvokeAction(() =>
            {
                OnAsyncCompleted(e);

                WalletInfo aWalletInfo = m_aCloudWalletInfo;
                if (aWalletInfo != null)
                {
                    aWalletInfo.StopUsing();
                    m_aCloudWalletInfo = null;

                    if (!e.Cancelled && e.Error == null)
                    {
                        // The push created a new cloud file. Replace the previous
                        // cloud file in our local cache, m_vCloudFiles.
                        CloudFile aCloudFile = e.CloudFile;

                        // If there is no cache yet, the new cloud file is not recorded until the
                        // next file list arrives.
                        if (aCloudFile != null && m_vCloudFiles != null)
                        {
                            // Looked up by name, so a cloud file with the same name is replaced.
                            CloudFile aPrev = _FindCloudFile(aWalletInfo);
                            if (aPrev != null)
                            {
                                m_vCloudFiles.Remove(aPrev);
                            }

                            m_vCloudFiles.Add(aCloudFile);
                            aWalletInfo.CloudFile = aCloudFile;
                            aWalletInfo.UpdateCloudSyncTime(m_aCloud.Name, aCloudFile);
                        }

                        RefreshWalletList();
                    }
                }
            });
        }

        /// <summary>
        /// Handle the event generated when a cloud delete file call completes.
        /// </summary>
        private void Cloud_DeleteFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            _InvokeAction(() =>
            {
                // Relay the event to our own clients
                OnAsyncCompleted(e);

                // Deletion already took the file out of the cache, so a failed delete leaves the
                // cloud file unlinked until the next file list arrives.
                if (!e.Cancelled && e.Error == null)
                {
                    RefreshWalletList();
                }
            });
        }
        
        private void Cloud_CloudFilesChanged(object sender, CloudFilesChangedEventArgs e)
        {
            _InvokeAction(() =>
            {
                // Copy the file infos
                var aFiles = e.Files;
                // Replaces the whole cache with the service's new list rather than merging
                // changes.
                m_vCloudFiles = aFiles != null
                     ? new List<CloudFile>(aFiles)
                     : null;

                // Refresh the wallet list
                RefreshWalletList();
            });
        }

        #endregion

        #region Event triggers

        protected virtual void OnWalletListChanged(EventArgs e)
        {
            // Raise the WalletListChanged event.
            if (WalletListChanged != null)
            {
                WalletListChanged(this, e);
            }
        }

        protected virtual void OnAsyncCompleted(AsyncCompletedEventArgs e)
        {
            // Raise the AsyncCompleted event.
            if (AsyncCompleted != null)
            {
                AsyncCompleted(this, e);
            }
        }

        protected virtual void OnCloudAuthorizedChanged(EventArgs e)
        {
            // Raise the CloudAuthorizedChanged event.
            if (CloudAuthorizedChanged != null)
            {
                CloudAuthorizedChanged(this, e);
            }
        }

        protected virtual void OnCloudPullCompleted(AsyncCompletedEventArgs e)
        {
            // Raise the CloudPullCompleted event.
            if (CloudPullCompleted != null)
            {
                CloudPullCompleted(this, e);
            }
        }

        protected virtual void OnCloudFindAllFilesCompleted(AsyncCompletedEventArgs e)
        {
            // Raise the CloudFindAllFilesCompleted event.
            if (CloudFindAllFilesCompleted != null)
            {
                CloudFindAllFilesCompleted(this, e);
            }
        }

        /// <summary>
        /// Raise a wallet list changed event on the UI thread because metadata about
        /// a wallet was modified.
        /// </summary>
        /// <param name="aInfo">The WalletInfo object that was updated.</param>
        internal void InvokeWalletListChanged(WalletInfo aInfo)
        {
            // Unlike OnWalletListChanged, this is safe to call off the UI thread.
            _InvokeAction(() =>
            {
                OnWalletListChanged(EventArgs.Empty);
            });
        }

        #endregion
    }

    /// <summary>
    /// Cross-platform internal platform utility functions.
    /// </summary>
    public partial class WalletManager
    {
        #region Utility functions

        private void _MigrateAttributeFiles()
        {
            // Migrate very-old wallets
            string[] vFilenames = Directory.GetFiles(App.Singleton.AppDataPath, ".*.att");
            if (vFilenames != null)
            {
                foreach (string sFilename in vFilenames)
                {
                    WalletAttributesFile aAttributesFile = WalletAttributesFile.FromFile(this, sFilename);
                    if (aAttributesFile != null)
                    {
                        string sWalletFileName = Path.GetFileNameWithoutExtension(sFilename).Substring(1);

                        string sPath = aAttributesFile.LegacyWalletFilePath;
                        if (string.IsNullOrEmpty(sPath))
                        {
                            // Without a legacy path, assume the wallet is in the wallet files path.
                            sPath = Path.Combine(WalletFilesPath, sWalletFileName);
                        }
                        if (File.Exists(sPath))
                        {
                            // Only done when the wallet file exists. Attribute files for missing
                            // wallets are deleted, so migration runs at most once per file.
                            aAttributesFile.MoveSettingsFile(sPath);

                            WalletInfo aWalletInfo = new WalletInfo(this, sPath, aAttributesFile);

                            _Insert(aWalletInfo);
                        }
                        else
                        {
                            // We have a stray attributes file with no wallet file.
                            File.Delete(sFilename);
                        }
                    }
                }
            }

            // Writes WalletList.txt, so later loads read that file and skip migration.
            _SaveWalletList();
        }

        // Load the wallet list
        private void _LoadWalletList()
        {
            // The list always lives in app data, whatever WalletFilesPath is, so changing the
            // wallet path keeps the list.
            string sFilename = Path.Combine(App.Singleton.AppDataPath, "WalletList.txt");
            if (File.Exists(sFilename))
            {
                using (StreamReader aReader = File.OpenText(sFilename))
                {
                    for (; ; )
                    {
                        string sPath = aReader.ReadLine();
                        if (sPath == null)
                            break;

                        // Lines that are blank, relative or name a missing file are dropped, and
                        // the next save leaves them out.
                        _TryAdoptFile(sPath);
                    }
                }
            }
            else
            {
                // Migrate wallets from legacy attribute files
                _MigrateAttributeFiles();
            }
        }

        // Try to adopt an external wallet file as a WalletInfo, returning the
        // info if successful
        private WalletInfo _TryAdoptFile(string sWalletFilePath)
        {
            // Only rooted paths to existing files are accepted, so a relative path is rejected
            // even if it would resolve.
            if (string.IsNullOrEmpty(sWalletFilePath)
                || Path.IsPathRooted(sWalletFilePath) == false
                || File.Exists(sWalletFilePath) == false)
            {
                return null;
            }

            WalletInfo aWalletInfo = null;
            try
            {
                // An already-listed wallet is returned as it is, so a second adoption adds no
                // duplicate.
                aWalletInfo = FindWallet(sWalletFilePath);
                if (aWalletInfo == null)
                {
                    // We don't already know this wallet
                    aWalletInfo = WalletInfo.FromExternalFile(this, sWalletFilePath);
                    if (aWalletInfo != null)
                    {
                        _Insert(aWalletInfo);
                    }
                }
            }
            catch (Exception aException)
            {
                App.Singleton.Logging.Exception(aException, "_TryAdoptFile");
                aWalletInfo = null;
            }

            return aWalletInfo;
        }

        // Save the wallet list
        private void _SaveWalletList()
        {
            // Save our list of wallets in WalletList.txt in the app data folder
            string sFilePath = Path.Combine(App.Singleton.AppDataPath, "WalletList.txt");
            // Rewrites the whole file each time. An IO error here reaches the caller, and only
            // some callers catch it.
            using (StreamWriter aWriter = File.CreateText(sFilePath))
            {
                foreach (WalletInfo aWalletInfo in m_vWalletList)
                {
                    aWriter.WriteLine(aWalletInfo.FilePath);
                }
            }
        }

        /// <summary>Run an action on the UI thread.</summary>
        /// <remarks>Callbacks must be on the main UI thread. This is a wrapper around Send and
        /// direct calling, to ensure the correct thread is used.</remarks>
        private void _InvokeAction(Action fnAction)
        {
            // Cloud services may call back on other threads, so we need to Send()
            // to get back to the UI thread.
            if (m_aUISyncContext != null && m_aUISyncContext != SynchronizationContext.Current)
            {
                m_aUISyncContext.Send((object sState) =>
                {
                    fnAction();
                }, null);
            }
            else
            {
                // Don't Send() if we already are on the UI thread.
                fnAction();
            }
        }

        private void _Insert(WalletInfo aWalletInfo)
        {
            // Needs the list kept sorted by WalletInfo's own comparison. An item that compares
            // equal to one already listed is not inserted, so there are no duplicates.
            int nIndex = m_vWalletList.BinarySearch(aWalletInfo);
            if (nIndex < 0)
            {
                // ~nIndex is the insertion point that keeps the order.
                m_vWalletList.Insert(~nIndex, aWalletInfo);
            }
        }

        private CloudFile _FindCloudFile(WalletInfo aWalletInfo)
        {
            if (m_vCloudFiles != null && aWalletInfo != null)
            {
                // Find the cloud file with the same name as the wallet file (metadata ignored)
                string sWalletFileName = aWalletInfo.FileName;
                foreach (CloudFile aFile in m_vCloudFiles)
                {
                    // Matched by file name only, ignoring case and any other file data.
                    if (string.Compare(sWalletFileName, aFile.FileName, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return aFile;
                    }
                }
            }

            return null;
        }

        #endregion

        #region IList


        /// <summary>
        /// Get the index of the specified wallet info in the wallet manager's wallet list.
        /// </summary>
        /// <param name="aItem">The WalletInfo object to search for in the list of wallets.</param>
        /// <returns>The position of the requested wallet info, or -1 if not found.</returns>
        public int IndexOf(WalletInfo aItem)
        {
            return m_vWalletList.IndexOf(aItem);
        }

        /// <summary>Not implemented.</summary>
        public void Insert(int nIndex, WalletInfo aItem)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>Not implemented.</summary>
        public void RemoveAt(int nIndex)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Returns the wallet info at the specified position.
        /// </summary>
        /// <param name="nIndex">Specifies the numeric position of the requested wallet info.</param>
        /// <returns>The requested wallet info.</returns>
        public WalletInfo this[int nIndex]
        {
            get { return m_vWalletList[nIndex]; }
            // All mutating IList members throw; use the manager's own methods, which keep the list
            // sorted and saved.
            set { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Return an enumerator of the wallet manager's wallet infos.
        /// </summary>
        /// <returns>The enumerator for the wallet manager's wallet infos.</returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_vWalletList.GetEnumerator();
        }

        /// <summary>Not implemented.</summary>
        public void Add(WalletInfo aItem)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>Not implemented.</summary>
        public void Clear()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Return whether the specified wallet info is in the wallet manager's list of wallets.
        /// </summary>
        /// <param name="aItem">The wallet info to look for.</param>
        /// <returns>True if the specified wallet info is in the wallet manager's list of wallets.</returns>
        public bool Contains(WalletInfo aItem)
        {
            return m_vWalletList.Contains(aItem);
        }

        /// <summary>
        /// Copies the list of wallets to the given array starting at the given index.
        /// </summary>
        /// <param name="vArray">The array to copy to.</param>
        /// <param name="nArrayIndex">The position in the array to start copying to.</param>
        public void CopyTo(WalletInfo[] vArray, int nArrayIndex)
        {
            m_vWalletList.CopyTo(vArray, nArrayIndex);
        }

        /// <summary>
        /// Return the number of wallets in the wallet manager's wallet list.
        /// </summary>
        public int Count
        {
            get { return m_vWalletList.Count; }
        }

        /// <summary>
        /// Always return true indicating that the wallet list cannot be changed using the IList interface.
        /// </summary>
        public bool IsReadOnly
        {
            // True so IList consumers do not call the members that throw.
            get { return true; }
        }

        /// <summary>Not implemented.</summary>
        public bool Remove(WalletInfo aItem)
        {
            throw new System.NotImplementedException();
        }

        IEnumerator<WalletInfo> IEnumerable<WalletInfo>.GetEnumerator()
        {
            return m_vWalletList.GetEnumerator();
        }


        #endregion

        #region ICloudPanelCallback

        /// <summary>Select a cloud service and connect to it.</summary>
        /// <param name="aCloud">The cloud service to connect to.</param>
        public void ConnectCloudService(ICloudService aCloud)
        {
            // The previous service is always disposed through this callback.
            ConnectCloud(aCloud, true);
        }

        /// <summary>Disconnect from the cloud service, if any.</summary>
        /// <remarks>After calling this method, no cloud service is connected.</remarks>
        public void RemoveCloudService()
        {
            ConnectCloud(null, true);
        }

        #endregion
    }
}
