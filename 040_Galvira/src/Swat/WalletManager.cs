using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

using Galvira.AppBase;
using Galvira.Biometric;
using Galvira.Cloud;
using Galvira.Crypto;
using Galvira.SubFileSystem;

namespace Galvira.Swat
{
    /// <summary>
    /// Manages a folder of wallet files.
    /// </summary>
    public class WalletManager: IList<WalletInfo>, ICloudPanelCallback
    {
        #region Constants

        /// <summary>
        /// Maximum number of backups that will be kept for any one Wallet.
        /// </summary>
        private const int MAXBACKUPS = 10;

        /// <summary>
        /// Result code for a login that is delayed by the wrong password penalty.
        /// </summary>
        public const SubFileResult SUBFILERESULT_LOGINPENALTY = (SubFileResult)1;

        /// <summary>
        /// Result code for a failed activation of face authentication.
        /// </summary>
        public const SubFileResult SUBFILERESULT_ACTIVATEFACEIDFAILED = (SubFileResult)2;

        /// <summary>
        /// Result code for a failed activation of fingerprint authentication.
        /// </summary>
        public const SubFileResult SUBFILERESULT_ACTIVATETOUCHIDFAILED = (SubFileResult)3;

        #endregion
        
        #region Private data

        /// <summary>
        /// Synchronization context that was current when this object was created.
        /// </summary>
        private SynchronizationContext m_aUISyncContext;

        private List<WalletInfo> m_vWalletList;
        private bool m_fLoadedWalletList = false;

        private ICloudService m_aCloud;
        
        private List<CloudFile> m_vCloudFiles;

        private WalletInfo m_aCloudWalletInfo;

        #endregion
        
        #region Singleton
        
        /// <summary>
        /// Indicates whether the singleton instance has been created.
        /// </summary>
        public static bool IsCreated
        {
            get { return g_aWalletManagerSingleton != null; }
        }
        
        /// <summary>
        /// Singleton object instance.
        /// </summary>
        private static WalletManager g_aWalletManagerSingleton = null;

        /// <summary>
        /// Singleton instance of this class.
        /// </summary>
        public static WalletManager Singleton
        {
            // This lazy creation has no lock. The first access is expected from a single thread,
            // because a race could create two managers, each with its own list and cloud
            // subscriptions.
            get
            {
                if ( g_aWalletManagerSingleton == null )
                {
                    // The static constructor has already read the manifest by now, so the instance
                    // constructor can use the default name and suffix.
                    g_aWalletManagerSingleton = new WalletManager();
                }

                return g_aWalletManagerSingleton;
            }
        }
        
        #endregion

        #region Public events

        /// <summary>
        /// Event raised when the wallet list has changed.
        /// </summary>
        public event EventHandler WalletListChanged;

        /// <summary>
        /// Event raised when an Async request has completed.
        /// </summary>
        public event EventHandler<AsyncCompletedEventArgs> AsyncCompleted;

        /// <summary>
        /// Event raised when the cloud authorization state has changed.
        /// </summary>
        public event EventHandler CloudAuthorizedChanged;

        /// <summary>
        /// Event raised when a cloud wallet pull request has completed.
        /// </summary>
        public event EventHandler<AsyncCompletedEventArgs> CloudPullCompleted;

        /// <summary>
        /// Event raised when a cloud find-all-files request has completed.
        /// </summary>
        public event EventHandler<AsyncCompletedEventArgs> CloudFindAllFilesCompleted;

        #endregion

        #region Construction

        /// <summary>
        /// Creates and initializes a new WalletManager object.
        /// </summary>
        private WalletManager()
        {
            // Get synchronization context for UI thread, if available.
            m_aUISyncContext = SynchronizationContext.Current;

            // Create a wallet list.
            m_vWalletList = new List<WalletInfo>();

            // See if there is a cloud service configured by default.
            ICloudService aCloudService = null;
            string sCloudService = this.CloudService;
            // "NONE" is the value the CloudService setter writes for null, so a user who removed
            // the cloud service does not get one created again at start-up.
            if ( sCloudService != null && sCloudService != "NONE" )
            {
                // Create the cloud service handler.
                aCloudService = CloudFactory.CreateService(sCloudService);
            }

            if ( aCloudService != null )
            {
                m_aCloud = aCloudService;
                m_aCloud.StateChanged += this.Cloud_StateChanged;
                m_aCloud.FindAllFilesCompleted += this.Cloud_FindAllFilesCompleted;
                m_aCloud.PullFileCompleted += this.Cloud_PullFileCompleted;
                m_aCloud.PushFileCompleted += this.Cloud_PushFileCompleted;
                m_aCloud.DeleteFileCompleted += this.Cloud_DeleteFileCompleted;
                m_aCloud.CloudFilesChanged += this.Cloud_CloudFilesChanged;
            }
        }
      
        #endregion

        #region WalletInfo handling

        /// <summary>
        /// Get a unique name for a new wallet.
        /// </summary>
        /// <returns>A wallet file name.</returns>
        public string GetUniqueWalletDefaultName()
        {
            return GetUniqueWalletName(g_sWalletDefaultName);
        }

        /// <summary>
        /// Get a unique name for a new wallet.
        /// </summary>
        /// <returns>A wallet file name.</returns>
        public string GetUniqueWalletName(string sWalletName)
        {
            string sBaseName = sWalletName;
            
            // The loop runs at most 998 times, so a name that is still taken after " (999)" is
            // returned as it stands, and the caller cannot tell. For example, with "Wallet.wlt"
            // and "Wallet (2).wlt" both listed, the result is "Wallet (3)". The returned name
            // never includes the suffix.
            for ( int i = 2; i < 1000; i++ )
            {
                if ( this.FindWallet(sBaseName + g_sWalletSuffix) == null )
                    break;

                // The number is always added to the caller's original name, not to the last
                // candidate, so this yields "Wallet (3)" rather than "Wallet (2) (3)".
                sBaseName = sWalletName + " (" + i.ToString() + ")";
            }

            return sBaseName;
        }

        /// <summary>
        /// Gets/sets the path to the wallet working files folder.
        /// </summary>
        public string WorkingPath
        {
            get { return m_sWorkingPath; }
            set { m_sWorkingPath = value; }
        }
        private string m_sWorkingPath;
        
        /// <summary>
        /// Tries to use an existing Wallet file.
        /// </summary>
        /// <param name="sFilePath">File path to the wallet file.</param>
        /// <returns>WalletInfo object if successful, or null if not found.</returns>
        public WalletInfo AdoptFile(string sFilePath)
        {
            WalletInfo aWalletInfo = this.TryAdoptFile(sFilePath);

            if ( aWalletInfo != null )
            {
                this.SaveWalletList();
                this.OnWalletListChanged(EventArgs.Empty);
            }

            return aWalletInfo;
        }
        
        /// <summary>
        /// Finds a wallet by name.
        /// </summary>
        /// <param name="sFileName">File name or file path.</param>
        public WalletInfo FindWallet(string sFileName)
        {
            // A bare file name, with no directory part, may match either a full path or a file
            // name. A path may only match a full path, so a wallet in another folder with the same
            // file name is never taken for this one.
            bool bUseFileName = string.IsNullOrEmpty(Path.GetDirectoryName(sFileName));

            foreach ( WalletInfo aWalletInfo in m_vWalletList )
            {
                // Matching ignores case, so "Wallet.wlt" and "WALLET.WLT" count as the same
                // wallet. Names differing only in case also map to one entry when the cloud list
                // is merged.
                if ( String.Compare(sFileName, aWalletInfo.FilePath, StringComparison.InvariantCultureIgnoreCase) == 0 )
                    return aWalletInfo;
                
                if ( bUseFileName && String.Compare(sFileName, aWalletInfo.FileName, StringComparison.InvariantCultureIgnoreCase) == 0 )
                    return aWalletInfo;
            }

            return null;
        }

        /// <summary>
        /// Finds the manifest wallet.
        /// </summary>
        public WalletInfo FindManifestWallet()
        {
            string sFileName = g_sWalletDefaultName + g_sWalletSuffix;
            return this.FindWallet(sFileName);
        }

        /// <summary>
        /// Renames a wallet.
        /// </summary>
        /// <param name="aWalletInfo">Wallet to rename.</param>
        /// <param name="sNewFileName">New file name.</param>
        public void RenameWallet(WalletInfo aWalletInfo, string sNewFileName)
        {
            try
            {
                aWalletInfo.Rename(sNewFileName);

                // Refresh the wallet list.
                this.RefreshWalletList();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Indicates whether the wallet is not referenced on the cloud.
        /// </summary>
        /// <param name="aWalletInfo">Wallet to check.</param>
        /// <returns>True if the wallet file can be removed from this list.</returns>
        public bool CanRemoveWallet(WalletInfo aWalletInfo)
        {
            // Only externally adopted wallets may be removed. Wallets in the wallet folder would
            // simply be found again by the next refresh.
            if ( ! aWalletInfo.IsExternal )
                return false;

            // Can't remove if there are any backups.
            WalletBackupInfo[] vBackup = this.GetBackupInfoList(aWalletInfo);
            if ( vBackup.Length > 0 )
                return false;

            // If this wallet is not on the cloud, then it can be removed from the list.
            if ( aWalletInfo.SyncState != WalletSyncState.LocalOnly )
                return false;

            return true;
        }
        
        /// <summary>
        /// Remove a Wallet from this list.
        /// </summary>
        /// <param name="aWalletInfo">Wallet to remove.</param>
        public void RemoveWallet(WalletInfo aWalletInfo)
        {
            try
            {
                // Remove the item from the wallet list.
                m_vWalletList.Remove(aWalletInfo);

                // Save the current list.
                this.SaveWalletList();

                // Refresh the wallet list.
                this.RefreshWalletList();
            }
            catch (Exception e)
            {
                App.Singleton.Logging.Exception(e, "RemoveWallet");
            }
        }
        
        /// <summary>
        /// Indicates whether the wallet is on the cloud and can be deleted.
        /// </summary>
        /// <param name="aWalletInfo">Wallet to check.</param>
        public bool CanDeleteWalletFromCloud(WalletInfo aWalletInfo)
        {
            bool fCanDelete = false;

            if ( this.CloudAuthorized && m_aCloud.SupportsDeleteFile )
            {
                switch ( aWalletInfo.SyncState )
                {
                case WalletSyncState.Conflict:
                case WalletSyncState.LocalOutdated:
                case WalletSyncState.RemoteOutdated:
                case WalletSyncState.InSync:
                    fCanDelete = true;
                    break;
                }
            }

            return fCanDelete;
        }

        /// <summary>
        /// Deletes a Wallet file.
        /// </summary>
        /// <param name="aWalletInfo">Wallet to delete.</param>
        /// <param name="fDeleteLocal">True to delete the wallet file on this device.</param>
        /// <param name="fDeleteFromCloud">True to delete the wallet file on the cloud.</param>
        public void DeleteWallet(WalletInfo aWalletInfo, bool fDeleteLocal, bool fDeleteFromCloud)
        {
            // A wallet that is open elsewhere is left untouched. The call returns without any
            // event, so the caller cannot tell it was refused.
            if ( aWalletInfo.InUse )
                return;

            // The path is kept before anything is deleted, so the cloud delete request can still
            // name the local file.
            string sWalletFilePath = aWalletInfo.FilePath;

            try
            {
                // Delete all backups.
                this.DeleteBackups(aWalletInfo, 0);

                if ( fDeleteLocal )
                {
                    // Delete the wallet file.
                    aWalletInfo.Delete();
                }

                // See if deleting from the cloud.
                if ( fDeleteFromCloud && this.CanDeleteWalletFromCloud(aWalletInfo) )
                {
                    // The file is removed from the cached listing before the request starts, so a
                    // refresh during the async delete does not bring the wallet back as
                    // cloud-only.
                    m_vCloudFiles.Remove(aWalletInfo.CloudFile);

                    // Delete the cloud file now.
                    m_aCloud.DeleteFile(aWalletInfo.CloudFile, sWalletFilePath);
                    aWalletInfo.CloudFile = null;
                }

                // The entry stays when either a local file or a cloud file remains. Only a wallet
                // with neither is dropped here.
                if ( ! aWalletInfo.IsAvailable && aWalletInfo.CloudFile == null )
                {
                    // Remove the item from the wallet list.
                    m_vWalletList.Remove(aWalletInfo);
                }

                // Save the current list.
                this.SaveWalletList();

                this.OnWalletListChanged(EventArgs.Empty);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Create a new Wallet.
        /// </summary>
        /// <param name="sFileName">File name to use for the wallet.</param>
        /// <param name="sPassword">Password to encrypt the wallet.</param>
        /// <returns>WalletInfo object if successful, or null if not created.</returns>
        public WalletInfo CreateWallet(string sFileName, string sPassword)
        {
            string sWalletFilePath = Path.Combine(this.WalletFilesPath, sFileName);

            // Any existing file at this path is deleted first with no prompt, so callers must
            // check for a name clash themselves, for example with GetUniqueWalletName.
            if ( File.Exists(sWalletFilePath) )
            {
                File.Delete(sWalletFilePath);
            }
            
            // The entry is listed and saved before Create runs. On a failed Create the method
            // returns null, but the entry stays in the list.
            WalletInfo aWalletInfo = new WalletInfo(this, sWalletFilePath, null);
            this.Insert(aWalletInfo);
            this.SaveWalletList();
            this.OnWalletListChanged(EventArgs.Empty);
            
            SubFileResult nResult = aWalletInfo.Create(sPassword);
            if ( nResult != SubFileResult.Success )
                return null;
            
            return aWalletInfo;
        }

        /// <summary>
        /// Create a new Wallet with the manifest default name.
        /// </summary>
        /// <param name="sPassword">Password to encrypt the wallet.</param>
        /// <returns>WalletInfo object if successful, or null if not created.</returns>
        public WalletInfo CreateManifestWallet(string sPassword)
        {
            string sFileName = g_sWalletDefaultName + g_sWalletSuffix;
            return this.CreateWallet(sFileName, sPassword);
        }
        
        /// <summary>
        /// Gets the default wallet.
        /// </summary>
        public WalletInfo GetDefaultWallet()
        {
            string sFilePath = this.LastWalletFilePath;

            WalletInfo aDefaultWallet = null;
            foreach ( WalletInfo aWalletInfo in m_vWalletList )
            {
                if ( aWalletInfo.IsWallet && aWalletInfo.IsAvailable )
                {
                    // The last used wallet wins only when it is still a valid and available
                    // wallet. Otherwise the first usable entry in sorted order is chosen. The
                    // result is null when no entry qualifies.
                    if ( ! string.IsNullOrEmpty(sFilePath) && sFilePath == aWalletInfo.FilePath )
                    {
                        aDefaultWallet = aWalletInfo;
                        break;
                    }

                    if ( aDefaultWallet == null )
                    {
                        aDefaultWallet = aWalletInfo;
                    }
                }
            }

            return aDefaultWallet;
        }

        /// <summary>
        /// Opens all wallets in the wallet folder.
        /// </summary>
        /// <remarks>
        /// This does not open the wallets, but reads some basic info like creation time and wallet GUID.
        /// </remarks>
        public void RefreshWalletList()
        {
            bool fSaveList = false;
            
            try
            {
                foreach ( WalletInfo aWalletInfo in m_vWalletList )
                {
                    // Refresh the wallet info.
                    aWalletInfo.Refresh();
                }

                // The saved list is read only on the first refresh. Entries that need refreshing
                // come from that load, and later refreshes only reconcile with the folders and the
                // cloud.
                if ( ! m_fLoadedWalletList )
                {
                    // Load the wallet list we saved.
                    m_fLoadedWalletList = true;
                    this.LoadWalletList();
                }

                // Remove wallets with the wrong extension.
                for ( int i = m_vWalletList.Count - 1; i >= 0; i-- )
                {
                    if ( Path.GetExtension(m_vWalletList[i].FileName) != g_sWalletSuffix )
                    {
                        m_vWalletList.RemoveAt(i);
                        fSaveList = true;
                    }
                }

                // Populate with any wallets in the Wallet files folder that weren't in the list.
                string[] vWalletFilePath = Directory.GetFiles(this.WalletFilesPath, "*"+g_sWalletSuffix);
                if ( vWalletFilePath != null )
                {
                    foreach ( string sWalletFilePath in vWalletFilePath )
                    {
                        // Ignore invisible files.
                        if ( Path.GetFileName(sWalletFilePath).StartsWith(".") )
                            continue;
                        
                        WalletInfo aWalletInfo = this.FindWallet(sWalletFilePath);
                        if ( aWalletInfo == null )
                        {
                            // Wallet not in current list, so add a new element.
                            aWalletInfo = new WalletInfo(this, sWalletFilePath, null);
                            this.Insert(aWalletInfo);
                            fSaveList = true;
                        }
                    }
                }

                string sBackupPath = this.BackupPath;
                if ( sBackupPath != null && Directory.Exists(sBackupPath) )
                {
                    // Find all backup files.
                    string[] vBackupFilePath = Directory.GetFiles(sBackupPath, "*"+g_sWalletSuffix+".*.bak");
                    foreach ( string sBackupFilePath in vBackupFilePath )
                    {
                        // Get backup info.
                        WalletBackupInfo aBackupInfo = new WalletBackupInfo(sBackupFilePath);
                        
                        WalletInfo aWalletInfo = this.FindWallet(aBackupInfo.WalletFileName);
                        if ( aWalletInfo == null )
                        {
                            // Wallet not already in the list, so create one.
                            aWalletInfo = WalletInfo.FromBackupFile(this, aBackupInfo);
                            if ( aWalletInfo != null )
                            {
                                this.Insert(aWalletInfo);
                                fSaveList = true;
                            }
                        }
                    }
                }
                
                // The links are rebuilt from the current cloud listing on every refresh. An entry
                // whose file is no longer listed loses its CloudFile, and every link is cleared
                // while m_vCloudFiles is null.
                foreach ( WalletInfo aWalletInfo in m_vWalletList )
                {
                    // See if the wallet is associated with a cloud file.
                    aWalletInfo.CloudFile = this.FindCloudFile(aWalletInfo);
                }

                // Do we have a list of files from a cloud service.
                if ( m_vCloudFiles != null )
                {
                    // Process cloud-only wallets.
                    foreach ( CloudFile aCloudFile in m_vCloudFiles )
                    {
                        string sFileName = aCloudFile.FileName;

                        // Get the file name extension.
                        string sFileExtension = Path.GetExtension(sFileName);

                        // Ignore invisible files.
                        if ( sFileName.StartsWith(".") )
                            continue;
                        
                        // Ignore files that don't have the wallet file extension.
                        if ( sFileExtension != g_sWalletSuffix )
                            continue;

                        WalletInfo aWalletInfo = this.FindWallet(sFileName);
                        if ( aWalletInfo == null )
                        {
                            // Wallet not already in current list, so create an entry.
                            string sWalletPath = Path.Combine(this.WalletFilesPath, sFileName);
                            aWalletInfo = new WalletInfo(this, sWalletPath, null);
                            aWalletInfo.CloudFile = aCloudFile;
                            this.Insert(aWalletInfo);
                            fSaveList = true;
                        }
                    }
                }

                // Now remove any elements for missing wallet files with no backups.
                for ( int i = m_vWalletList.Count - 1; i >= 0; i-- )
                {
                    WalletInfo aWalletInfo = m_vWalletList[i];
                    if ( aWalletInfo.CloudFile == null && ! aWalletInfo.IsAvailable && ! aWalletInfo.HasBackups )
                    {
                        m_vWalletList.RemoveAt(i);
                        fSaveList = true;
                    }
                }
            }
            catch (Exception e)
            {
                App.Singleton.Logging.Exception(e, "WalletManager.RefreshWalletList()");
            }

            // The list file is written only when entries were added or removed, but the changed
            // event fires on every call, even after an exception.
            if ( fSaveList )
            {
                this.SaveWalletList();
            }

            this.OnWalletListChanged(EventArgs.Empty);
        }
        
        /// <summary>
        /// Gets the default path for wallet files.
        /// </summary>
        public string DefaultWalletFilesPath
        {
            get
            {
                // The private-storage manifest flag selects the app data folder. Without it,
                // wallets go in the user's Documents folder.
                if ( ! g_fWalletPrivateStorage )
                {
                    // Return path to My Documents folder if the application is allowed to write there.
                    return App.Singleton.MyDocumentsPath;
                }

                // Return path to documents folder that only this app can access.
                return App.Singleton.AppDataPath;
            }
        }

        /// <summary>
        /// Checks to see if a file path seems to be a Wallet file.
        /// </summary>
        /// <param name="sFilePath">File path to check.</param>
        /// <returns>True if the file path has the wallet file name extension.</returns>
        public bool IsWalletFileName(string sFilePath)
        {
            if ( string.IsNullOrEmpty(sFilePath) )
                return false;

            // The extension check ignores case here, unlike the exact comparisons used in
            // RefreshWalletList.
            return (String.Compare(Path.GetExtension(sFilePath), g_sWalletSuffix, StringComparison.OrdinalIgnoreCase ) == 0);
        }
        
        /// <summary>
        /// Defragments the Wallet.
        /// </summary>
        /// <param name="aWalletInfo">WalletInfo object.</param>
        /// <param name="fnAction">Action to invoke when completed.</param>
        public void DefragWalletAsync(WalletInfo aWalletInfo, Action<WalletDefragResult> fnAction)
        {
            // Defragment the wallet on a separate thread.
            ThreadPool.QueueUserWorkItem((object dummy) =>
            {
                WalletDefragResult aResult = aWalletInfo.Defrag();

                // Invoke completion action on the UI.
                this._InvokeAction(() =>
                {
                    fnAction.Invoke(aResult);
                } );
            } );
        }
        
        #endregion

        #region Wallet backup

        /// <summary>
        /// Gets the default path for wallet backup files.
        /// </summary>
        public string DefaultBackupPath
        {
            get
            {
                return Path.Combine(App.Singleton.AppDataPath, "Backups");
            }
        }

        /// <summary>
        /// Backs up a wallet file.
        /// </summary>
        /// <param name="aWalletInfo">WalletInfo object.</param>
        internal bool BackupWallet(WalletInfo aWalletInfo)
        {
            string sBackupPath = this.BackupPath;

            if ( ! Directory.Exists(sBackupPath) )
            {
                // Create the backup directory.
                try
                {
                    Directory.CreateDirectory(sBackupPath);
                }
                catch (Exception e)
                {
                    App.Singleton.Logging.Exception(e, "Failed to create backup directory");
                    return false;
                }
            }

            DateTime aDate = DateTime.Now;

            // Create the backup file name.
            string sBackupFileName = WalletBackupInfo.MakeBackupFileName(aWalletInfo.FileName, aDate);

            string sBackupFilePath = Path.Combine(sBackupPath, sBackupFileName);

            // The stamp from MakeBackupFileName can repeat within one period, so an existing file
            // normally means a backup was already made. After an app update the copy is made again
            // and overwrites that file.
            if ( ! App.Singleton.AppUpdated && File.Exists(sBackupFilePath) )
            {
                // Back up file already exists and app wasn't updated, so don't do anything.
                return false;
            }

            try
            {
                File.Copy(aWalletInfo.FilePath, sBackupFilePath, true);
                // The write time is set to the same instant that was used in the name, so the file
                // time and the name stay consistent.
                File.SetLastWriteTime(sBackupFilePath, aDate);
            }
            catch (Exception e)
            {
                App.Singleton.Logging.Exception(e, "Failed to create backup");
                return false;
            }

            // MAXBACKUPS is passed as the number to keep, so the newest ten remain and older ones
            // are deleted. For example, with 12 backups, indices 10 and 11 are removed.
            this.DeleteBackups(aWalletInfo, MAXBACKUPS);

            return true;
        }

        /// <summary>
        /// Restore the Wallet from one of its backups.
        /// </summary>
        public void RestoreWalletFromBackup(WalletInfo aWalletInfo, WalletBackupInfo aBackupFileInfo)
        {
            // Overwrites the live wallet file. The modified time is then set from the backup date,
            // so the restored file does not look newer than the cloud copy just because of the
            // copy.
            File.Copy(aBackupFileInfo.BackupFilePath, aWalletInfo.FilePath, true);
            aWalletInfo.SetModifiedTime(aBackupFileInfo.Date);
            this.OnWalletListChanged(EventArgs.Empty);
        }
        
        /// <summary>
        /// Gets a list of backup files for a Wallet.
        /// </summary>
        public WalletBackupInfo[] GetBackupInfoList(WalletInfo aWalletInfo)
        {
            List<WalletBackupInfo> vBackupInfoList = new List<WalletBackupInfo>(MAXBACKUPS + 1);

            string sBackupPath = this.BackupPath;
            if ( sBackupPath != null && Directory.Exists(sBackupPath) )
            {
                // Convert the file name to a pattern for finding all its backups.
                string sPattern = aWalletInfo.FileName + ".*.bak";

                string[] vBackupFile = Directory.GetFiles(sBackupPath, sPattern);
                foreach ( string sBackupFilePath in vBackupFile )
                {
                    // Parse the file name to get the date.
                    WalletBackupInfo aBackupFileInfo = new WalletBackupInfo(sBackupFilePath);
                    vBackupInfoList.Add(aBackupFileInfo);
                }

                // Sort then Reverse gives newest first, provided WalletBackupInfo orders by date.
                // DeleteBackups relies on this order to keep the first nKeep entries.
                vBackupInfoList.Sort();
                vBackupInfoList.Reverse();
            }

            return vBackupInfoList.ToArray();
        }

        /// <summary>
        /// Deletes a wallet backup file.
        /// </summary>
        /// <param name="aBackup">Backup to delete.</param>
        public void DeleteBackup(WalletBackupInfo aBackup)
        {
            if ( aBackup != null && ! string.IsNullOrEmpty(aBackup.BackupFilePath) )
            {
                try
                {
                    File.Delete(aBackup.BackupFilePath);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Deletes a wallet backup file.
        /// </summary>
        /// <param name="aWalletInfo">WalletInfo object.</param>
        /// <param name="nKeep">Number of backups to keep.</param>
        private void DeleteBackups(WalletInfo aWalletInfo, int nKeep)
        {
            WalletBackupInfo[] vBackupInfoList = this.GetBackupInfoList(aWalletInfo);
            // With nKeep = 0 every backup is deleted. With nKeep at or above the count the loop
            // body never runs. Failures to delete are ignored one file at a time.
            for ( int i = nKeep; i < vBackupInfoList.Length; i++ )
            {
                this.DeleteBackup(vBackupInfoList[i]);
            }
        }
        
        #endregion

        #region Cloud handling

        /// <summary>
        /// Assigns an ICloudService object to this Wallet Manager.
        /// </summary>
        /// <param name="aCloud">ICloudService object to assign, or null to remove previous cloud object.</param>
        /// <param name="fDisposePrevious">True to dispose the previous ICloudService object.</param>
        public void ConnectCloud(ICloudService aCloud, bool fDisposePrevious)
        {
            // Is this a different cloud object than previously?
            if ( aCloud != m_aCloud )
            {
                if ( m_aCloud != null )
                {
                    // Disconnect from previous cloud object.
                    this.CloudCancel();
                    m_aCloud.StateChanged -= this.Cloud_StateChanged;
                    m_aCloud.FindAllFilesCompleted -= this.Cloud_FindAllFilesCompleted;
                    m_aCloud.PullFileCompleted -= this.Cloud_PullFileCompleted;
                    m_aCloud.PushFileCompleted -= this.Cloud_PushFileCompleted;
                    m_aCloud.DeleteFileCompleted -= this.Cloud_DeleteFileCompleted;
                    m_aCloud.CloudFilesChanged -= this.Cloud_CloudFilesChanged;

                    // The old service is disposed only after its handlers are detached, so any
                    // StateChanged raised by Dispose is not handled here.
                    if ( fDisposePrevious )
                        m_aCloud.Dispose();

                    m_aCloud = null;
                }

                // Now the object is different.
                m_aCloud = aCloud;
                // The old listing belongs to the previous service. Clearing it makes the refresh
                // below drop the cloud-only entries and cloud links that came from it.
                m_vCloudFiles = null;

                if ( m_aCloud != null )
                {
                    // Connect to the new object.
                    m_aCloud.StateChanged += this.Cloud_StateChanged;
                    m_aCloud.FindAllFilesCompleted += this.Cloud_FindAllFilesCompleted;
                    m_aCloud.PullFileCompleted += this.Cloud_PullFileCompleted;
                    m_aCloud.PushFileCompleted += this.Cloud_PushFileCompleted;
                    m_aCloud.DeleteFileCompleted += this.Cloud_DeleteFileCompleted;
                    m_aCloud.CloudFilesChanged += this.Cloud_CloudFilesChanged;
                }

                // Record the cloud service name in our user settings for next time we start.
                this.CloudService = (m_aCloud != null) ? m_aCloud.Name : null;
            }

            // Assume that the cloud authorization state has changed.
            this.OnCloudAuthorizedChanged(EventArgs.Empty);

            // Assume that the wallet list has changed.
            this.RefreshWalletList();

            // A listing is requested only when the service is already authorized. For other
            // services the listing follows a later state change.
            if ( m_aCloud != null && m_aCloud.State == CloudState.Authorized )
            {
                this.CloudStartFindAllFiles();
            }
        }

        /// <summary>
        /// Gets the ICloudService object used by this Wallet Manager.
        /// </summary>
        public ICloudService Cloud { get { return m_aCloud; } }
        
        /// <summary>
        /// Indicates whether there is a cloud object available.
        /// </summary>
        public bool CloudAvailable
        {
            get
            {
                return (m_aCloud != null) && ( m_aCloud.State != CloudState.Null ) && ( m_aCloud.State != CloudState.Disposed );
            }
        }

        /// <summary>
        /// Indicates whether the user has authorized cloud access.
        /// </summary>
        public bool CloudAuthorized
        {
            get
            {
                return ( m_aCloud != null ) && ( m_aCloud.State == CloudState.Authorized );
            }
        }

        /// <summary>
        /// Indicates whether currently busy querying the cloud.
        /// </summary>
        public bool CloudBusy
        {
            get
            {
                if ( m_aCloud != null )
                {
                    switch ( m_aCloud.State )
                    {
                    case CloudState.Authorizing:
                    case CloudState.FindingAllFiles:
                    case CloudState.PullingFile:
                    case CloudState.PushingFile:
                    case CloudState.DeletingFile:
                        return true;
                    }
                }

                // We don't seem to be busy.
                return false;
            }
        }

        /// <summary>
        /// Indicates whether we have a cloud file listing.
        /// </summary>
        public bool CloudHaveFileInfos
        {
            get
            {
                return m_vCloudFiles != null;
            }
        }

        /// <summary>
        /// Finds all files on the current cloud object.
        /// </summary>
        /// <returns>True if the request was started.</returns>
        public bool CloudStartFindAllFiles()
        {
            if ( ! this.CloudAvailable )
                return false;

            try
            {
                // Start the async request.
                return m_aCloud.FindAllFiles();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads the Wallet from the cloud storage.
        /// </summary>
        /// <param name="aWalletInfo">WalletInfo object.</param>
        /// <returns>See CloudSyncState enum.</returns>
        public CloudSyncState CloudStartPullFile(WalletInfo aWalletInfo)
        {
            if ( ! this.CloudAuthorized )
                return CloudSyncState.Failed;

            // StartUsing marks the wallet busy until the completion handler calls StopUsing. A
            // wallet that is already in use is refused, and this also blocks a second pull or push
            // on it.
            if ( ! aWalletInfo.StartUsing() )
            {
                // Wallet object in use.
                return CloudSyncState.Failed;
            }

            try
            {
                // Save the Wallet object where the event handler can get it.
                m_aCloudWalletInfo = aWalletInfo;

                // Start the async request.
                m_aCloud.PullFile(aWalletInfo.CloudFile, aWalletInfo.FilePath);

                // Delayed check for true iCloud file pull.
                if ( m_aCloud.Name == "iCloud" )
                {
                    switch ( m_aCloud.State )
                    {
                    case CloudState.Authorized:
                        return CloudSyncState.Completed;

                    case CloudState.PullingFile:
                        return CloudSyncState.ASyncStarted;
                    }
                }

                // See if the async request was accepted and started.
                if ( m_aCloud.State == CloudState.PullingFile )
                {
                    // Tell caller to expect an async event handler callback.
                    return CloudSyncState.ASyncStarted;
                }
                
                // On this path the wallet remains in use and m_aCloudWalletInfo stays set. Only
                // the completion handler clears them.
                return CloudSyncState.Failed;
            }
            catch (Exception e)
            {
                App.Singleton.Logging.Exception(e, "CloudStartPullFile");
                // The exception path releases the wallet here, because no completion event will
                // arrive to do it.
                m_aCloudWalletInfo.StopUsing();
                m_aCloudWalletInfo = null;
                return CloudSyncState.Failed;
            }
        }

        /// <summary>
        /// Uploads an encrypted Wallet to cloud storage.
        /// </summary>
        /// <param name="aWalletInfo">WalletInfo object.</param>
        /// <returns>See CloudSyncState enum.</returns>
        public CloudSyncState CloudStartPushFile(WalletInfo aWalletInfo)
        {
            if ( ! this.CloudAuthorized )
                return CloudSyncState.Failed;

            if ( ! aWalletInfo.StartUsing() )
            {
                // Wallet object in use.
                return CloudSyncState.Failed;
            }

            try
            {
                // Save the Wallet object where the event handler can get it.
                m_aCloudWalletInfo = aWalletInfo;

                // Start the async request.
                m_aCloud.PushFile(aWalletInfo.CloudFile, aWalletInfo.FilePath);

                // Delayed check for true iCloud file push.
                if ( m_aCloud.Name == "iCloud" )
                {
                    switch ( m_aCloud.State )
                    {
                    case CloudState.Authorized:
                        return CloudSyncState.Completed;

                    case CloudState.PushingFile:
                        return CloudSyncState.ASyncStarted;
                    }
                }

                // See if the async request was accepted and started.
                if ( m_aCloud.State == CloudState.PushingFile )
                {
                    // Tell caller to expect an async event handler callback.
                    return CloudSyncState.ASyncStarted;
                }
                
                return CloudSyncState.Failed;
            }
            catch (Exception e)
            {
                App.Singleton.Logging.Exception(e, "CloudStartPushFile");
                m_aCloudWalletInfo.StopUsing();
                m_aCloudWalletInfo = null;
                return CloudSyncState.Failed;
            }
        }
        
        /// <summary>
        /// Cancels any pending async request.
        /// </summary>
        public void CloudCancel()
        {
            if ( this.CloudBusy )
            {
                m_aCloud.Cancel();
            }
        }

        /// <summary>
        /// Called on cloud state changed event.
        /// </summary>
        private void Cloud_StateChanged(object sender, EventArgs e)
        {
            this._InvokeAction(() =>
            {
                // Only when the service goes away is the cached listing dropped, so that
                // cloud-only entries disappear. Other state changes keep the current listing.
                if ( m_aCloud == null || m_aCloud.State == CloudState.Null )
                {
                    m_vCloudFiles = null;
                    this.RefreshWalletList();
                }

                // Notify the UI.
                this.OnCloudAuthorizedChanged(EventArgs.Empty);
            } );
        }

        /// <summary>
        /// Called on cloud find-files completion.
        /// </summary>
        private void Cloud_FindAllFilesCompleted(object sender, CloudFindAllFilesAsyncCompletedEventArgs e)
        {
            this._InvokeAction(() =>
            {
                // The generic completion event is raised before the listing is replaced. Listeners
                // still see the old list at that point.
                this.OnAsyncCompleted(e);

                // Save the cloud file list we just retrieved.
                CloudFile[] vCloudFiles = e.Files;
                // The array is copied, so later changes such as the removals in DeleteWallet do
                // not affect the service's array. A null Files value means no listing.
                m_vCloudFiles = (vCloudFiles != null) ? new List<CloudFile>(vCloudFiles) : null;

                // Assume the wallet list has changed.
                this.RefreshWalletList();

                this.OnCloudFindAllFilesCompleted(e);
            } );
        }

        /// <summary>
        /// Called on cloud pull file completion.
        /// </summary>
        private void Cloud_PullFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            this._InvokeAction(() =>
            {
                this.OnAsyncCompleted(e);

                // The tracked wallet is read and cleared on the UI thread, so a new request can
                // start only after this handler has released it. A cancelled or failed pull still
                // releases it.
                WalletInfo aWalletInfo = m_aCloudWalletInfo;
                if ( aWalletInfo != null )
                {
                    // No longer using this Wallet object.
                    aWalletInfo.StopUsing();
                    m_aCloudWalletInfo = null;

                    if ( ! e.Cancelled && e.Error == null )
                    {
                        // Get the cloud file info for the wallet we pulled.
                        CloudFile aCloudFile = aWalletInfo.CloudFile;

                        // Record that the cloud file was synced.
                        aWalletInfo.UpdateCloudSync(m_aCloud.Name, DateTime.MinValue);

                        if ( aCloudFile != null )
                        {
                            // Update the timestamp to match the cloud time.
                            aWalletInfo.SetModifiedTime(aCloudFile.Modified);
                        }

                        // Assume the wallet list has changed.
                        this.RefreshWalletList();

                        this.OnCloudPullCompleted(new AsyncCompletedEventArgs(null, false, aWalletInfo));
                    }
                }
            } );
        }
        
        /// <summary>
        /// Called on cloud push file completion.
        /// </summary>
        private void Cloud_PushFileCompleted(object sender, CloudPushFileAsyncCompletedEventArgs e)
        {
            this._InvokeAction(() =>
            {
                this.OnAsyncCompleted(e);

                WalletInfo aWalletInfo = m_aCloudWalletInfo;
                if ( aWalletInfo != null )
                {
                    // No longer using this Wallet object.
                    aWalletInfo.StopUsing();
                    m_aCloudWalletInfo = null;

                    if ( ! e.Cancelled && e.Error == null )
                    {
                        // Get the cloud file info for the wallet we pushed.
                        CloudFile aCloudFile = e.CloudFile;

                        // When there is no listing yet, the new cloud file info is not recorded.
                        // The wallet keeps its old link until the next find-all-files.
                        if ( aCloudFile != null && m_vCloudFiles != null )
                        {
                            // Remove any existing file info for this wallet.
                            CloudFile aPrevFile = this.FindCloudFile(aWalletInfo);
                            if ( aPrevFile != null )
                            {
                                m_vCloudFiles.Remove(aPrevFile);
                            }

                            // Replace with new cloud file info.
                            m_vCloudFiles.Add(aCloudFile);

                            // Update the UI.
                            aWalletInfo.CloudFile = aCloudFile;

                            // Record that the cloud file was synced.
                            DateTime aCloudFileTime = DateTime.UtcNow;
                            if ( aCloudFile.Modified > aCloudFileTime )
                            {
                                aCloudFileTime = aCloudFile.Modified;
                            }
                            aWalletInfo.UpdateCloudSync(m_aCloud.Name, aCloudFileTime);
                        }

                        // Assume the wallet list has changed.
                        this.RefreshWalletList();
                    }
                }
            } );
        }

        /// <summary>
        /// Called on cloud delete file completion.
        /// </summary>
        private void Cloud_DeleteFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            this._InvokeAction(() =>
            {
                this.OnAsyncCompleted(e);

                if ( ! e.Cancelled && e.Error == null )
                {
                    // Assume the wallet list has changed.
                    this.RefreshWalletList();
                }
            } );
        }

        /// <summary>
        /// Called when the cloud file list has been updated by external process.
        /// </summary>
        private void Cloud_CloudFilesChanged(object sender, CloudFilesChangedEventArgs e)
        {
            this._InvokeAction(() =>
            {
                // Save the cloud file list we have.
                CloudFile[] vCloudFiles = e.Files;
                m_vCloudFiles = (vCloudFiles != null) ? new List<CloudFile>(vCloudFiles) : null;

                // Assume the wallet list has changed.
                this.RefreshWalletList();
            } );
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Raises the WalletListChanged event.
        /// </summary>
        /// <param name="e">EventArgs for the current event.</param>
        protected virtual void OnWalletListChanged(EventArgs e)
        {
            // These raisers read the field twice and are called only on the UI thread through
            // _InvokeAction or from UI-thread methods.
            if ( WalletListChanged != null )
            {
                WalletListChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the AsyncCompleted event.
        /// </summary>
        /// <param name="e">EventArgs for the current event.</param>
        protected virtual void OnAsyncCompleted(AsyncCompletedEventArgs e)
        {
            if ( AsyncCompleted != null )
            {
                AsyncCompleted(this, e);
            }
        }

        /// <summary>
        /// Raises the CloudAuthorizedChanged event.
        /// </summary>
        /// <param name="e">EventArgs for the current event.</param>
        protected virtual void OnCloudAuthorizedChanged(EventArgs e)
        {
            if ( CloudAuthorizedChanged != null )
            {
                CloudAuthorizedChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the CloudPullCompleted event.
        /// </summary>
        /// <param name="e">EventArgs for the current event.</param>
        protected virtual void OnCloudPullCompleted(AsyncCompletedEventArgs e)
        {
            if ( CloudPullCompleted != null )
            {
                CloudPullCompleted(this, e);
            }
        }

        /// <summary>
        /// Raises the CloudFindAllFilesCompleted event.
        /// </summary>
        /// <param name="e">EventArgs for the current event.</param>
        protected virtual void OnCloudFindAllFilesCompleted(AsyncCompletedEventArgs e)
        {
            if ( CloudFindAllFilesCompleted != null )
            {
                CloudFindAllFilesCompleted(this, e);
            }
        }

        #endregion
        
        #region Internal methods
        
        /// <summary>
        /// Causes the Wallet Manager to send a WalletListChanged event.
        /// </summary>
        internal void InvokeWalletListChanged(WalletInfo aInfo)
        {
            this._InvokeAction(() =>
            {
                this.OnWalletListChanged(EventArgs.Empty);
            } );
        }

        /// <summary>
        /// Migrates wallet settings from old files to the wallet.
        /// </summary>
        /// <remarks>
        /// Earlier versions of this app kept a dotted attribute file for each wallet file.
        /// Now all settings are in each wallet. But leftover attribute files need to be migrated.
        /// </remarks>
        private void MigrateAttributeFiles()
        {
            // Look for attribute files in the previous documents path.
            string[] vAttributeFilePath = Directory.GetFiles(App.Singleton.AppDataPath, ".*.att");
            if ( vAttributeFilePath != null )
            {
                foreach ( string sAttributeFilePath in vAttributeFilePath )
                {
                    WalletAttributesFile aWalletAttributes = WalletAttributesFile.FromFile(this, sAttributeFilePath);
                    if ( aWalletAttributes != null )
                    {
                        // Base file name without dots.
                        string sWalletFileName = Path.GetFileNameWithoutExtension(sAttributeFilePath).Substring(1);

                        // Determine the path to the Wallet file.
                        string sWalletFilePath = aWalletAttributes.LegacyWalletFilePath;
                        // A file that stores no path of its own is assumed to belong to a wallet
                        // of that name in the current wallet folder.
                        if ( string.IsNullOrEmpty(sWalletFilePath) )
                        {
                            sWalletFilePath = Path.Combine(this.WalletFilesPath, sWalletFileName);
                        }

                        // An orphaned attribute file is deleted only when FromFile could read it.
                        // Unreadable files are left where they are.
                        if ( File.Exists(sWalletFilePath) )
                        {
                            // Move attribute info into wallet file.
                            aWalletAttributes.MoveSettingsFile(sWalletFilePath);

                            // Process the Wallet file.
                            WalletInfo aWalletInfo = new WalletInfo(this, sWalletFilePath, aWalletAttributes);
                            this.Insert(aWalletInfo);
                        }
                        else
                        {
                            // Wallet file not found, so just delete the attribute file.
                            File.Delete(sAttributeFilePath);
                        }
                    }
                }
            }

            // The list is saved even when nothing was migrated.
            this.SaveWalletList();
        }

       /// <summary>
       /// Load the list of Wallets (we handle external wallets for them).
       /// </summary>
        private void LoadWalletList()
        {
            // Load the list of external wallet file paths.
            string sListFilePath = Path.Combine(App.Singleton.AppDataPath, "WalletList.txt");
            if ( File.Exists(sListFilePath) )
            {
                // Read the list of external wallets that we've used before.
                using ( StreamReader aStream = File.OpenText(sListFilePath) )
                {
                    for (;;)
                    {
                        string sFilePath = aStream.ReadLine();
                        // When the file ends, the method returns at once, so the migration below
                        // runs only when no list file exists.
                        if ( sFilePath == null )
                            return;
                        
                        // Lines that are empty, relative or point to missing files are skipped by
                        // TryAdoptFile. The next save then drops them from the file.
                        this.TryAdoptFile(sFilePath);
                    }
                }
            }

            // Migrate wallet attributes from old files.
            this.MigrateAttributeFiles();
        }
        
        /// <summary>
        /// Tries to use an existing Wallet file.
        /// </summary>
        /// <param name="sWalletFilePath">File path to the wallet file.</param>
        private WalletInfo TryAdoptFile(string sWalletFilePath)
        {
            // Only rooted paths to existing files are adopted. A relative path would depend on the
            // current directory.
            if ( string.IsNullOrEmpty(sWalletFilePath) || ! Path.IsPathRooted(sWalletFilePath) || ! File.Exists(sWalletFilePath) )
                return null;

            WalletInfo aWalletInfo = null;

            try
            {
                // See if we already have the wallet in this list.
                aWalletInfo = this.FindWallet(sWalletFilePath);
                if ( aWalletInfo == null )
                {
                    // See if the file is a valid wallet.
                    aWalletInfo = WalletInfo.FromExternalFile(this, sWalletFilePath);
                    if ( aWalletInfo != null )
                    {
                        // Insert the new wallet in the ordered list.
                        this.Insert(aWalletInfo);
                    }
                }
            }
            catch (Exception e)
            {
                // Just ignore the wallet file if it's not valid somehow.
                App.Singleton.Logging.Exception(e, "_TryAdoptFile");
                aWalletInfo = null;
            }

            return aWalletInfo;
        }

        /// <summary>
        /// Saves the list of wallet file paths.
        /// </summary>
        private void SaveWalletList()
        {
            string sListFilePath = Path.Combine(App.Singleton.AppDataPath, "WalletList.txt");

            // CreateText truncates the file, so the whole list is rewritten in sorted order on
            // each save. An exception here goes to the caller.
            using ( StreamWriter aStream = File.CreateText(sListFilePath) )
            {
                // Save the list of external wallets that we've used before.
                foreach ( WalletInfo aWalletInfo in m_vWalletList )
                {
                    aStream.WriteLine(aWalletInfo.FilePath);
                }
            }
        }
        
        /// <summary>
        /// Invokes an action on the UI thread.
        /// </summary>
        /// <param name="fnAction">Action to invoke.</param>
        private void _InvokeAction(Action fnAction)
        {
            // Send blocks the calling thread until the UI thread has run the action. Cloud and
            // thread pool callbacks therefore finish their list updates before they return. When
            // there is no captured context, or the caller is already on it, the action runs
            // inline.
            if ( m_aUISyncContext != null && m_aUISyncContext != SynchronizationContext.Current )
            {
                // Invoke/dispatch on the UI thread.
                m_aUISyncContext.Send((object state) =>
                {
                    fnAction();
                }, null);
            }
            else
            {
                // Can invoke directly.
                fnAction();
            }
        }

        /// <summary>
        /// Insert a wallet in the ordered list of wallets.
        /// </summary>
        /// <param name="aWalletInfo">WalletInfo object.</param>
        private void Insert(WalletInfo aWalletInfo)
        {
            // BinarySearch uses the default comparer of WalletInfo, so the list stays sorted only
            // if every insertion goes through this method. A negative result is the bitwise
            // complement of the insertion point. An item that compares equal to one already
            // present is dropped, which keeps duplicates out.
            int nIndex = m_vWalletList.BinarySearch(aWalletInfo);
            if ( nIndex < 0 )
            {
                // The complement of a negative BinarySearch result is the index of the first
                // larger element, or Count when there is none. Inserting there keeps the list in
                // order.
                m_vWalletList.Insert(~nIndex, aWalletInfo);
            }
        }
        
        /// <summary>
        /// Find the cloud file record that corresponds to an local wallet file.
        /// </summary>
        /// <param name="aWalletInfo">WalletInfo object.</param>
        private CloudFile FindCloudFile(WalletInfo aWalletInfo)
        {
            if ( m_vCloudFiles != null && aWalletInfo != null )
            {
                string sWalletFileName = aWalletInfo.FileName;

                // Find a cloud file with the same name as the local file.
                foreach ( CloudFile aCloudFile in m_vCloudFiles )
                {
                    if ( string.Compare(sWalletFileName, aCloudFile.FileName, StringComparison.InvariantCultureIgnoreCase) == 0 )
                    {
                        return aCloudFile;
                    }
                }
            }

            return null;
        }

        #endregion
        
        #region IList<WalletInfo>
        
        /// <summary>
        /// Determines the index of a specific item in the IList.
        /// </summary>
        /// <param name="item">The object to locate in the IList.</param>
        public int IndexOf(WalletInfo aItem)
        {
            return m_vWalletList.IndexOf(aItem);
        }

        /// <summary>
        /// Inserts an item to the IList at the specified index.
        /// </summary>
        /// <param name="nIndex">The zero-based index at which item should be inserted.</param>
        /// <param name="aItem">The object to insert into the IList.</param>
        public void Insert(int nIndex, WalletInfo aItem)
        {
            // The manager keeps its own sort order and owns membership, so positional and external
            // edits through IList are refused.
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Removes the IList item at the specified index.
        /// </summary>
        /// <param name="nIndex">The zero-based index of the item to remove.</param>
        public void RemoveAt(int nIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the element at the specified index.
        /// </summary>
        /// <param name="nIndex">The zero-based index of the element to get or set.</param>
        public WalletInfo this[int nIndex]
        {
            get
            {
                return m_vWalletList[nIndex];
            }
            
            set
            {
                // The list is read-only.
                throw new NotSupportedException();
            }
        }
        
        #endregion
        
        #region IEnumerable
        
        /// <summary>
        /// Returns an IEnumerator that allows iteration over a collection.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_vWalletList.GetEnumerator();
        }
        
        #endregion
        
        #region ICollection<WalletInfo>
        
        /// <summary>
        /// Adds an items to the ICollection.
        /// </summary>
        /// <param name="item">The object to add to the ICollection.</param>
        public void Add(WalletInfo aItem)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes all items from the ICollection.
        /// </summary>
        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether the ICollection contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the ICollection.</param>
        public bool Contains(WalletInfo aItem)
        {
            return m_vWalletList.Contains(aItem);
        }

        /// <summary>
        /// Copies the elements of the ICollection to an Array, starting at a particular Array index.
        /// </summary>
        /// <param name="vArray">The one-dimensional Array that is the destination of the elements copied from ICollection.</param>
        /// <param name="nArrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(WalletInfo[] vArray, int nArrayIndex)
        {
            m_vWalletList.CopyTo(vArray, nArrayIndex);
        }

        /// <summary>
        /// Gets the number of elements contained in the ICollection.
        /// </summary>
        public int Count
        {
            get
            {
                return m_vWalletList.Count;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the ICollection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Read-only applies only to callers. The manager changes the list internally
                // through Insert and RemoveWallet.
                return true;
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the ICollection.
        /// </summary>
        /// <param name="aItem">The object to remove from the ICollection.</param>
        public bool Remove(WalletInfo aItem)
        {
            throw new NotSupportedException();
        }
        
        #endregion

        #region IEnumerable<WalletInfo>

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        IEnumerator<WalletInfo> IEnumerable<WalletInfo>.GetEnumerator()
        {
            return m_vWalletList.GetEnumerator();
        }

        #endregion

        #region ICloudPanelCallback
        
        /// <summary>
        /// Assigns an ICloudService object to this Wallet Manager.
        /// </summary>
        /// <param name="aCloud">ICloudService object to assign, or null to remove previous cloud object.</param>
        public void ConnectCloudService(ICloudService aCloud)
        {
            ConnectCloud(aCloud, true);
        }
        
        /// <summary>
        /// Removes access to an ICloudService object.
        /// </summary>
        public void RemoveCloudService()
        {
            ConnectCloud(null, true);
        }
        
        #endregion

        #region Statics
        
        //-----------------------------------------------------
        #region Static wallet settings

        /// <summary>
        /// Reads the wallet settings from the application manifest.
        /// </summary>
        static WalletManager()
        {
            AppManifest aManifest = App.Singleton.Manifest;

            // Each missing manifest value falls back to a default: the name "Wallet" and the
            // suffix ".wlt".
            g_sWalletDefaultName = aManifest.GetAppParameter(MANIFEST_WALLETDEFAULTNAME) ?? "Wallet";
            g_sWalletSuffix = aManifest.GetAppParameter(MANIFEST_WALLETSUFFIX) ?? ".wlt";
            // When the parameter is absent, the 32-digit fallback string parses to Guid.Empty.
            g_tWalletTypeGuid = new Guid(aManifest.GetAppParameter(MANIFEST_WALLETTYPEGUID) ?? "00000000000000000000000000000000");
            g_nWalletPasswordMinLength = GetIntParameter(aManifest, MANIFEST_WALLETPASSWORDMINLENGTH, 1);
            g_nWalletPasswordMinStrength = GetIntParameter(aManifest, MANIFEST_WALLETPASSWORDMINSTRENGTH, 1);
            // Zero means no character classes are required, which switches GetPasswordRating to
            // the strength-based rating.
            g_nWalletPasswordCharClasses = (CryPasswordCharClasses)GetIntParameter(aManifest, MANIFEST_WALLETPASSWORDCHARCLASSES, 0);
            g_sWalletPasswordCreatePrompt = aManifest.GetAppParameter(MANIFEST_WALLETPASSWORDCREATEPROMPT);
            g_nWalletPenaltyAttempts = GetIntParameter(aManifest, MANIFEST_WALLETPENALTYATTEMPTS, 0);
            g_nWalletPenaltySeconds = GetIntParameter(aManifest, MANIFEST_WALLETPENALTYSECONDS, 0);
            // Any nonzero integer turns private storage on.
            g_fWalletPrivateStorage = GetIntParameter(aManifest, MANIFEST_WALLETPRIVATESTORAGE, 0) != 0;
            g_nWalletSecurityFlags = (SubFileSecurityFlags)GetIntParameter(aManifest, MANIFEST_WALLETSECURITYFLAGS, 0);
        }

        /// <summary>
        /// The default name for a wallet file.
        /// </summary>
        public static string WalletDefaultName
        {
            get
            {
                return g_sWalletDefaultName;
            }
        }

        /// <summary>
        /// The suffix a wallet file.
        /// </summary>
        public static string WalletSuffix
        {
            get
            {
                return g_sWalletSuffix;
            }
        }

        /// <summary>
        /// The GUID for the type of wallet file supported.
        /// </summary>
        public static Guid WalletTypeGuid
        {
            get
            {
                return g_tWalletTypeGuid;
            }
        }

        /// <summary>
        /// The minimum password length required to create a wallet.
        /// </summary>
        public static int WalletPasswordMinLength
        {
            get
            {
                return g_nWalletPasswordMinLength;
            }
        }

        /// <summary>
        /// The minimum password strength required to create a wallet.
        /// </summary>
        public static int WalletPasswordMinStrength
        {
            get
            {
                return g_nWalletPasswordMinStrength;
            }
        }

        /// <summary>
        /// The character classes that must be used in a password for it to be acceptable.
        /// </summary>
        public static CryPasswordCharClasses WalletPasswordCharClasses
        {
            get
            {
                return g_nWalletPasswordCharClasses;
            }
        }

        /// <summary>
        /// Prompting text for creating a wallet password that meets conditions.
        /// </summary>
        public static string WalletPasswordCreatePrompt
        {
            get
            {
                string sMessage = g_sWalletPasswordCreatePrompt;
                if ( string.IsNullOrEmpty(sMessage) )
                {
                    // A manifest prompt takes priority. Otherwise the minimum-length text is used
                    // only when the minimum is more than one character.
                    sMessage = (g_nWalletPasswordMinLength > 1) ?
                        Txt.Format("WalletManager_CreatePromptMinLength", g_nWalletPasswordMinLength) :
                        Txt.Get("WalletManager_CreatePrompt");
                }

                return sMessage;
            }
        }

        /// <summary>
        /// Number of attempts allowed to login with a wrong password before enforcing a login penalty delay.
        /// </summary>
        public static int WalletPenaltyAttempts
        {
            get
            {
                return g_nWalletPenaltyAttempts;
            }
        }

        /// <summary>
        /// Number of seconds of delay between wrong password attempts after exceeding penalty allowance.
        /// </summary>
        public static int WalletPenaltySeconds
        {
            get
            {
                return g_nWalletPenaltySeconds;
            }
        }

        /// <summary>
        /// True if wallet files are to be stored in the manifest-defined private app storage by default.
        /// </summary>
        public bool WalletPrivateStorage
        {
            get
            {
                return g_fWalletPrivateStorage;
            }
        }

        /// <summary>
        /// Gets the manifest-specified security flags for wallets.
        /// </summary>
        public static SubFileSecurityFlags WalletSecurityFlags
        {
            get
            {
                return g_nWalletSecurityFlags;
            }
        }

        /// <summary>
        /// The manifest parameter name for the default wallet name.
        /// </summary>
        private const string MANIFEST_WALLETDEFAULTNAME = "WalletManager_WalletDefaultName";

        /// <summary>
        /// The manifest parameter name for the wallet suffix.
        /// </summary>
        private const string MANIFEST_WALLETSUFFIX = "WalletManager_WalletSuffix";

        /// <summary>
        /// The manifest parameter name for the wallet type GUID.
        /// </summary>
        private const string MANIFEST_WALLETTYPEGUID = "WalletManager_WalletTypeGuid";

        /// <summary>
        /// The manifest parameter name for the wallet password minimum length.
        /// </summary>
        private const string MANIFEST_WALLETPASSWORDMINLENGTH = "WalletManager_WalletPasswordMinLength";

        /// <summary>
        /// The manifest parameter name for the wallet password minimum strength.
        /// </summary>
        private const string MANIFEST_WALLETPASSWORDMINSTRENGTH = "WalletManager_WalletPasswordMinStrength";

        /// <summary>
        /// The manifest parameter name for the character classes used in ta password.
        /// </summary>
        private const string MANIFEST_WALLETPASSWORDCHARCLASSES = "WalletManager_WalletPasswordCharClasses";

        /// <summary>
        /// The manifest parameter name for prompting text to use for password creation.
        /// </summary>
        private const string MANIFEST_WALLETPASSWORDCREATEPROMPT = "WalletManager_WalletPasswordCreatePrompt";

        /// <summary>
        /// The manifest parameter name for the wallet's penalty attempts.
        /// </summary>
        private const string MANIFEST_WALLETPENALTYATTEMPTS = "WalletManager_WalletPenaltyAttempts";

        /// <summary>
        /// The manifest parameter name for the wallet's penalty seconds.
        /// </summary>
        private const string MANIFEST_WALLETPENALTYSECONDS = "WalletManager_WalletPenaltySeconds";

        /// <summary>
        /// The manifest parameter name for the wallet's private storage.
        /// </summary>
        private const string MANIFEST_WALLETPRIVATESTORAGE = "WalletManager_WalletPrivateStorage";

        /// <summary>
        /// The manifest parameter name for the wallet's security flags.
        /// </summary>
        private const string MANIFEST_WALLETSECURITYFLAGS = "WalletManager_WalletSecurityFlags";

        /// <summary>
        /// The default name for a wallet file.
        /// </summary>
        private static string g_sWalletDefaultName;

        /// <summary>
        /// The suffix of a wallet file.
        /// </summary>
        private static string g_sWalletSuffix;

        /// <summary>
        /// The GUID for the type of wallet file supported.
        /// </summary>
        private static Guid g_tWalletTypeGuid;

        /// <summary>
        /// The minimum password length required to create a wallet.
        /// </summary>
        private static int g_nWalletPasswordMinLength;

        /// <summary>
        /// The minimum password strength required to create a wallet.
        /// </summary>
        private static int g_nWalletPasswordMinStrength;

        /// <summary>
        /// The character classes that must be used in a password for it to be acceptable.
        /// </summary>
        private static CryPasswordCharClasses g_nWalletPasswordCharClasses;
        
        /// <summary>
        /// Prompting text for creating a wallet password that meets conditions.
        /// </summary>
        private static string g_sWalletPasswordCreatePrompt;
        
        /// <summary>
        /// Number of attempts allowed to login with a wrong password before enforcing a login penalty delay.
        /// </summary>
        private static int g_nWalletPenaltyAttempts;

        /// <summary>
        /// Number of seconds of delay between wrong password attempts after exceeding penalty allowance.
        /// </summary>
        private static int g_nWalletPenaltySeconds;

        /// <summary>
        /// If true then wallet files are to be stored in private app storage by defautl.
        /// </summary>
        private static bool g_fWalletPrivateStorage;

        /// <summary>
        /// Manifest-specified security flags to use when saving a Wallet.
        /// </summary>
        private static SubFileSecurityFlags g_nWalletSecurityFlags;
        #endregion
        //-----------------------------------------------------
        #region Backups and default path

        /// <summary>
        /// Gets/sets the path to wallet files.
        /// </summary>
        public string WalletFilesPath
        {
            get
            {
                // The path is resolved once and cached. The setting is read only for apps that are
                // not sandboxed, and an empty value falls back to the default folder.
                if ( m_sWalletFilesPath == null )
                {
                    if ( ! App.Singleton.AppSandboxed )
                    {
                        // Get the previous path from our user settings.
                        m_sWalletFilesPath = App.Singleton.Settings.GetValue(SETTING_WALLETFILESPATH);
                    }

                    if ( string.IsNullOrEmpty(m_sWalletFilesPath) )
                    {
                        // Use the default Wallet storage directory.
                        m_sWalletFilesPath = this.DefaultWalletFilesPath;
                    }
                }

                return m_sWalletFilesPath;
            }

            set
            {
                if ( ! App.Singleton.AppSandboxed )
                {
                    // Trim any whitespace from the path.
                    string sWalletFilesPath = value?.Trim();
                    if ( string.IsNullOrEmpty(sWalletFilesPath) )
                    {
                        sWalletFilesPath = null;
                    }

                    // Choosing the default folder clears the stored setting, so the app follows
                    // the default if it changes.
                    if ( sWalletFilesPath == this.DefaultWalletFilesPath )
                    {
                        // Remove any user colnfiguration and use the default path.
                        sWalletFilesPath = null;
                    }

                    if ( sWalletFilesPath != m_sWalletFilesPath )
                    {
                        App.Singleton.Settings.SetValue(SETTING_WALLETFILESPATH, sWalletFilesPath);
                        m_sWalletFilesPath = sWalletFilesPath;

                        // The list is emptied before the refresh so that entries from the old
                        // folder are not kept. Adopted external wallets are loaded again only if
                        // the saved list has not been read yet.
                        m_vWalletList.Clear();

                        this.RefreshWalletList();
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether the user has configured a wallet files path setting.
        /// </summary>
        public bool HasUserWalletFilesPath
        {
            get
            {
                bool fHasUserSetting = false;
                
                if ( ! App.Singleton.AppSandboxed )
                {
                    // Get the setting from our user settings.
                    fHasUserSetting = ( ! string.IsNullOrEmpty( App.Singleton.Settings.GetValue(SETTING_WALLETFILESPATH) ) );
                }

                return fHasUserSetting;
            }
        }

        /// <summary>
        /// Gets/sets the path to wallet backup files.
        /// </summary>
        public string BackupPath
        {
            get
            {
                if ( m_sBackupPath == null )
                {
                    if ( ! App.Singleton.AppSandboxed )
                    {
                        // Get the previous path from our user settings.
                        m_sBackupPath = App.Singleton.Settings.GetValue(SETTING_BACKUPPATH);

                        try
                        {
                            // The saved backup folder is probed by listing it. If access fails,
                            // the path is dropped in favour of the default. A folder that does not
                            // exist is kept, and BackupWallet creates it.
                            if ( m_sBackupPath != null && Directory.Exists(m_sBackupPath) )
                            {
                                // Test to see if we can access the directory contents.
                                Directory.GetFiles(m_sBackupPath, "*");
                            }
                        }
                        catch
                        {
                            m_sBackupPath = null;
                        }
                    }

                    if ( string.IsNullOrEmpty(m_sBackupPath) )
                    {
                        // Use the default Backup directory.
                        m_sBackupPath = this.DefaultBackupPath;
                    }
                }

                return m_sBackupPath;
            }

            set
            {
                if ( ! App.Singleton.AppSandboxed )
                {
                    // Trim any whitespace from the path.
                    string sBackupPath = value?.Trim();
                    if ( string.IsNullOrEmpty(sBackupPath) )
                    {
                        sBackupPath = null;
                    }

                    if ( sBackupPath == this.DefaultBackupPath )
                    {
                        // Remove any user colnfiguration and use the default path.
                        sBackupPath = null;
                    }

                    if ( sBackupPath != m_sBackupPath )
                    {
                        App.Singleton.Settings.SetValue(SETTING_BACKUPPATH, sBackupPath);
                        m_sBackupPath = sBackupPath;

                        // Unlike the wallet folder, the list is not cleared, so wallets known only
                        // from old backups are dropped by the refresh pruning.
                        this.RefreshWalletList();
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether the user has configured a backup path setting.
        /// </summary>
        public bool HasUserBackupPath
        {
            get
            {
                bool fHasUserSetting = false;
                
                if ( ! App.Singleton.AppSandboxed )
                {
                    // Get the setting from our user settings.
                    fHasUserSetting = ( ! string.IsNullOrEmpty( App.Singleton.Settings.GetValue(SETTING_BACKUPPATH) ) );
                }

                return fHasUserSetting;
            }
        }

        /// <summary>
        /// Backing variable for the WalletFilesPath property.
        /// </summary>
        private string m_sWalletFilesPath = null;

        /// <summary>
        /// Backing variable for the BackupPath property.
        /// </summary>
        private string m_sBackupPath = null;

        /// <summary>
        /// Value for the wallet files path setting.
        /// </summary>
        private const string SETTING_WALLETFILESPATH = "WalletFilesPath";

        /// <summary>
        /// Value for the backup path setting.
        /// </summary>
        private const string SETTING_BACKUPPATH = "BackupPath";

        #endregion
        //-----------------------------------------------------
        #region Cloud service

        /// <summary>
        /// Gets/sets the name of the current cloud service.
        /// </summary>
        public string CloudService
        {
            get
            {
                return App.Singleton.Settings.GetValue(SETTING_CLOUDSERVICE);
            }

            set
            {
                App.Singleton.Settings.SetValue(SETTING_CLOUDSERVICE, value ?? "NONE");
            }
        }

        /// <summary>
        /// Value for the cloud service name setting.
        /// The indiciates the last selected cloud (if any) when the app exited.
        /// </summary>
        private const string SETTING_CLOUDSERVICE = "WalletManager_CloudService";

        #endregion
        //-----------------------------------------------------
        #region Last wallet

        /// <summary>
        /// Gets/sets the path to the last wallet selected.
        /// </summary>
        public string LastWalletFilePath
        {
            get
            {
                return App.Singleton.Settings.GetValue(SETTING_LASTWALLET);
            }

            set
            {
                App.Singleton.Settings.SetValue(SETTING_LASTWALLET, value);
            }
        }

        /// <summary>
        /// Sets the last used wallet.
        /// </summary>
        /// <param name="aWalletInfo">Last WalletInfo object used, or null if none.</param>
        public void SetLastWallet(WalletInfo aWalletInfo)
        {
            this.LastWalletFilePath = aWalletInfo?.FilePath;
        }

        /// <summary>
        /// Settings value for the last used wallet file path.
        /// The indicates the last selected wallet file (if any) when the app exited.
        /// </summary>
        private const string SETTING_LASTWALLET = "WalletManager_LastWallet";

        #endregion
        //-----------------------------------------------------
        #region Wallet helpers

        /// <summary>
        /// Checks to see if a wallet name is valid/acceptable for use as a wallet file name.
        /// </summary>
        /// <param name="sWalletName">Wallet name to check.</param>
        public static bool IsValidWalletName(string sWalletName)
        {
            // This list covers the C0 control characters and the characters '"', '<', '>', '|',
            // '/', '\', ':', '?', '*' and '&'. A null name throws instead of returning false.
            char[] vBadChar =
            {
                '\u0000', '\u0001', '\u0002', '\u0003', '\u0004', '\u0005', '\u0006', '\u0007',
                '\u0008', '\u0009', '\u000A', '\u000B', '\u000C', '\u000D', '\u000E', '\u000F',
                '\u0010', '\u0011', '\u0012', '\u0013', '\u0014', '\u0015', '\u0016', '\u0017',
                '\u0018', '\u0019', '\u001A', '\u001B', '\u001C', '\u001D', '\u001E', '\u001F',
                '\u0022', '\u003C', '\u003E', '\u007C', '\u002F', '\u005C', '\u003A', '\u003F', '\u002A',
                '\u0026'
            };

            // Look for any character that is not allowed in a file name.
            // Note that we disallow non-printing characters,
            // double-quote, less-than, greater-than, vertical-bar, and ampersand, even though Microsoft
            // allows them on Windows FAT volumes.  Excluding some of these characters makes it
            // easier to safely encode/decode file names in multi-part command lines and such.
            if ( sWalletName.IndexOfAny(vBadChar) >= 0 )
                return false;

            // We also exclude any file path that might be interpreted as an invisible file.
            if ( sWalletName.StartsWith(".") )
                return false;

            return true;
        }

        /// <summary>
        /// Gets a user message for an error return code from a SubFile method.
        /// </summary>
        /// <param name="nErrorCode">Result code from a SubFile method.</param>
        public static string GetErrorMessage(SubFileResult nErrorCode)
        {
            // This generic message with the numeric code is the fallback for any code not listed
            // below. Ok maps to null.
            string sErrorMessage = Txt.Format("WalletManager_SubFileError", (int)nErrorCode);

            switch ( nErrorCode )
            {
            case SubFileResult.InUse:
                sErrorMessage = Txt.Get("WalletManager_SubFileErrorInUse");
                break;

            // The app's own result codes 1 to 3 are cast values, so they must not overlap any
            // named SubFileResult member, or the switch will not compile.
            case SUBFILERESULT_LOGINPENALTY:
                sErrorMessage = Txt.Format("WalletManager_SubFileErrorLoginPenalty", g_nWalletPenaltySeconds);
                break;

            case SubFileResult.InvalidToken:
                // The biometric type chosen at run time selects which invalid-token message is
                // shown.
                if ( TouchKey.BiometricType == BiometricType.Face )
                {
                    sErrorMessage = Txt.Get("WalletManager_SubFileErrorInvalidFaceToken");
                }
                else if ( TouchKey.BiometricType == BiometricType.Touch )
                {
                    sErrorMessage = Txt.Get("WalletManager_SubFileErrorInvalidFingerprintToken");
                }
                else
                {
                    sErrorMessage = Txt.Get("WalletManager_SubFileErrorInvalidToken");
                }
                break;

            case SubFileResult.FileNotExists:
                sErrorMessage = Txt.Get("WalletManager_SubFileErrorFileNotExists");
                break;

            case SubFileResult.FileIoError:
                sErrorMessage = Txt.Get("WalletManager_SubFileErrorFileIoError");
                break;

            case SubFileResult.WrongPassword:
                sErrorMessage = Txt.Get("WalletManager_SubFileErrorWrongPassword");
                break;

            case SubFileResult.BadSubFile:
                sErrorMessage = Txt.Get("WalletManager_SubFileErrorBadSubFile");
                break;

            case SubFileResult.NoSubFile:
                sErrorMessage = Txt.Get("WalletManager_SubFileErrorNoSubFile");
                break;

            case SubFileResult.Success:
                sErrorMessage = null;
                break;

            case SUBFILERESULT_ACTIVATEFACEIDFAILED:
                sErrorMessage = Txt.Get("WalletManager_SubFileErrorNoFaceAuthentication");
                break;

            case SUBFILERESULT_ACTIVATETOUCHIDFAILED:
                sErrorMessage = Txt.Get("WalletManager_SubFileErrorNoFingerprintAuthentication");
                break;
            }

            return sErrorMessage;
        }

        /// <summary>
        /// Gets a user message about the strength of a password.
        /// </summary>
        /// <param name="sPassword">Password to check.</param>
        /// <param name="sRatingText">On return contains a short rating level string.</param>
        /// <param name="sRatingMessage">On return contains a message about the current password.</param>
        /// <returns>WalletPasswordRating value indicating whether the password is allowed.</returns>
        public static WalletPasswordRating GetPasswordRating(string sPassword, out string sRatingText, out string sRatingMessage)
        {
            if ( string.IsNullOrEmpty(sPassword) )
            {
                sRatingText = Txt.Get("WalletManager_PasswordRatingNone");
                sRatingMessage = Txt.Get("WalletManager_PasswordNone");
                return WalletPasswordRating.NotAcceptable;
            }

            if ( sPassword.Length < g_nWalletPasswordMinLength )
            {
                sRatingText = Txt.Get("WalletManager_PasswordRatingTooShort");
                sRatingMessage = Txt.Format("WalletManager_PasswordTooShort", g_nWalletPasswordMinLength);
                return WalletPasswordRating.NotAcceptable;
            }
            
            // When character classes are configured, they are the only test after the length
            // check. A password containing all required classes is accepted as OK, and no strength
            // rating is done.
            if ( g_nWalletPasswordCharClasses != 0 )
            {
                CryPasswordCharClasses nCharClasses = CryPasswordGenerator.GetCharClasses(sPassword);
                // Every required flag must be present. For example, if the required classes are
                // lower and digit but the password has only lower, the mask result differs from
                // the requirement and the password is rejected.
                if ( (g_nWalletPasswordCharClasses & nCharClasses) != g_nWalletPasswordCharClasses )
                {
                    sRatingText = Txt.Get("WalletManager_PasswordRatingTooFewCharClasses");
                    sRatingMessage = Txt.Get("WalletManager_PasswordNotAccepted");
                    // An empty prompt still adds two blank lines, because only null is checked
                    // here.
                    if ( g_sWalletPasswordCreatePrompt != null )
                    {
                        sRatingMessage += Environment.NewLine + Environment.NewLine + g_sWalletPasswordCreatePrompt;
                    }

                    return WalletPasswordRating.NotAcceptable;
                }

                sRatingText = Txt.Get("WalletManager_PasswordRatingOK");
                sRatingMessage = null;
                return WalletPasswordRating.AcceptOK;
            }

            CryPasswordRating nRating = CryPasswordGenerator.GetRating(CryPasswordGenerator.GetStrength(sPassword), 1.0 / 400.0);
            WalletPasswordRating nRtnValue = WalletPasswordRating.NotAcceptable;
            switch ( nRating )
            {
            case CryPasswordRating.None:
                nRtnValue = WalletPasswordRating.NotAcceptable;
                sRatingText = Txt.Get("WalletManager_PasswordRatingNone");
                sRatingMessage = Txt.Get("WalletManager_PasswordNone");
                break;
            
            // Weak and medium passwords are allowed with a warning, and both show the same weak
            // message.
            case CryPasswordRating.Weak:
                nRtnValue = WalletPasswordRating.AcceptWithWarning;
                sRatingText = Txt.Get("WalletManager_PasswordRatingWeak");
                sRatingMessage = Txt.Get("WalletManager_PasswordWeak");
                break;
            
            case CryPasswordRating.Medium:
                nRtnValue = WalletPasswordRating.AcceptWithWarning;
                sRatingText = Txt.Get("WalletManager_PasswordRatingMedium");
                sRatingMessage = Txt.Get("WalletManager_PasswordWeak");
                break;
           
            case CryPasswordRating.Strong:
                nRtnValue = WalletPasswordRating.AcceptOK;
                sRatingText = Txt.Get("WalletManager_PasswordRatingStrong");
                sRatingMessage = null;
                break;

            case CryPasswordRating.VeryStrong:
                nRtnValue = WalletPasswordRating.AcceptOK;
                sRatingText = Txt.Get("WalletManager_PasswordRatingVeryStrong");
                sRatingMessage = null;
                break;

            // An unknown rating leaves both texts null and reports NotAcceptable.
            default:
                sRatingText = null;
                sRatingMessage = null;
                break;
            }

            return nRtnValue;
        }

        /// <summary>
        /// Gets the app parameter value as an int32, or default.
        /// </summary>
        private static int GetIntParameter(AppManifest aManifest, string sParameterName, int nDefaultValue)
        {
            string sValue = aManifest.GetAppParameter(sParameterName);
            if ( ! String.IsNullOrEmpty(sValue) )
            {
                // Int32.Parse throws on malformed text. Because this is called from the static
                // constructor, a bad manifest value makes the type fail to load.
                return Int32.Parse(sValue);
            }

            return nDefaultValue;
        }
        #endregion
        #endregion
    }
}
