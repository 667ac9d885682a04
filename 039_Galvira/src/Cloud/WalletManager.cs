/*
 * Keeps one shared, sorted list of WalletInfo entries built from several sources: wallet files in
 * the configured wallet directory, settings files in the app data directory, backup files and the
 * most recent cloud file listing. RefreshWalletList is the central rebuild step. Many mutating
 * operations end by calling it, including rename, remove, migration, path changes and cloud
 * events, and it finishes by raising WalletListChanged. A single ICloudService is wired to six
 * completion handlers. Each handler marshals its work onto the SynchronizationContext captured
 * when the singleton was constructed before it touches the list or the cached cloud files. Push
 * and pull remember the wallet in m_aCloudWalletInfo until the matching completion handler calls
 * StopUsing, and the list is exposed as a read-only IList whose mutating members throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Galvira.AppBase;
using Galvira.Cloud;
using Galvira.Crypto;
using Galvira.SubFileSystem;



namespace Galvira.Cloud
{
  /// <summary>
  /// Singleton class for managing a collection of SubWallet file, including synchronization with a cloud service.
  /// </summary>
  public class WalletManager : IList<WalletInfo>
  {
    #region Properties

    /// <summary>
    /// Lets callers test whether the instance exists without creating it. Reading Singleton
    /// constructs it on first access, and the constructor reads the manifest and settings.
    /// </summary>
    public static bool IsCreated
    {
      get
      {
        return g_aWalletManagerSingleton != null;
      }
    }


    /// <summary>
    /// Returns the only instance of the WalletManager class.
    /// </summary>
    public static WalletManager Singleton
    {
      get
      {
        // Created lazily on first read. The constructor captures SynchronizationContext.Current,
        // so the thread that makes this first call decides where cloud handlers later run.
        if(g_aWalletManagerSingleton == null)
          g_aWalletManagerSingleton = new WalletManager();
        return g_aWalletManagerSingleton;
      }
    }


    /// <summary>
    /// Returns true if the passed name is an acceptable name for a wallet file.
    /// </summary>
    /// <param name="sWalletName"></param>
    /// <returns></returns>
    public static bool IsValidWalletName(string sWalletName)
    {
      // Rejects the control characters U+0000 through U+001F plus the listed punctuation. A single
      // occurrence of any of them anywhere in the name makes it invalid.
      char[] vInvalidChars =
      {
        '\u0000',
        '\u0001',
        '\u0002',
        '\u0003',
        '\u0004',
        '\u0005',
        '\u0006',
        '\u0007',
        '\u0008',
        '\u0009',
        '\u000A',
        '\u000B',
        '\u000C',
        '\u000D',
        '\u000E',
        '\u000F',
        '\u0010',
        '\u0011',
        '\u0012',
        '\u0013',
        '\u0014',
        '\u0015',
        '\u0016',
        '\u0017',
        '\u0018',
        '\u0019',
        '\u001A',
        '\u001B',
        '\u001C',
        '\u001D',
        '\u001E',
        '\u001F',
        '\u0022', // Quotation mark/APL quote
        '\u003C', // Less-than sign
        '\u003E', // Greater-than sign
        '\u007C', // Pipe/Vertical bar
        '\u002F', // Solidus
        '\u005C', // Reverse solidus
        '\u003A', // Colon
        '\u003F', // Question mark
        '\u002A', // Asterisk
        '\u0026', // Ampersand
      };

      if(sWalletName.IndexOfAny(vInvalidChars) >= 0)
        return false;
      
      return true;
    }


    /// <summary>
    /// Maps a sub file result to localized text. FileAlreadyExists, FileIoError, InternalError,
    /// OutOfMemory and any unlisted code all share the generic I/O error text, and Ok yields null.
    /// </summary>
    public static string GetErrorMessage(SubFileResult nErrorCode)
    {
      string sMessage;

      switch(nErrorCode)
      {
        case SubFileResult.FileInUse:
          sMessage = Txt.Get("WalletManager_SubFileErrorInUse");
          break;

        case SubFileResult.NoFingerprintReader:
          sMessage = Txt.Get("WalletManager_SubFileErrorNoFingerprintReader");
          break;

        case SubFileResult.UnknownFingerprint:
          sMessage = Txt.Get("WalletManager_SubFileErrorUnknownFingerprint");
          break;

        case SubFileResult.InvalidToken:
          sMessage = Txt.Get("WalletManager_SubFileErrorInvalidToken");
          break;

        case SubFileResult.FileNotExists:
          sMessage = Txt.Get("WalletManager_SubFileErrorFileNotExists");
          break;

        case SubFileResult.FileAlreadyExists:
        case SubFileResult.FileIoError:
          sMessage = Txt.Get("WalletManager_SubFileErrorFileIoError");
          break;

        case SubFileResult.WrongPassword:
          sMessage = Txt.Get("WalletManager_SubFileErrorWrongPassword");
          break;

        case SubFileResult.InternalError:
        case SubFileResult.OutOfMemory:
          sMessage = Txt.Get("WalletManager_SubFileErrorFileIoError");
          break;

        case SubFileResult.NoSubFile:
          sMessage = Txt.Get("WalletManager_SubFileErrorNoSubFile");
          break;

        case SubFileResult.Ok:
          sMessage = null;
          break;

        case SubFileResult.LoginPenalty:
          // The penalty duration comes from the static field that the constructor fills from the
          // manifest, so it is still 0 before the singleton exists.
          sMessage = Txt.Format("WalletManager_SubFileErrorLoginPenalty", g_nWalletPenaltySeconds);
          break;

        default:
          sMessage = Txt.Get("WalletManager_SubFileErrorFileIoError");
          break;
      }

      return sMessage;
    }


    public String GetPasswordRatingText(string sPassword)
    {
      // Order matters here. Null or empty is rated None before the length check runs, so an empty
      // password never reports TooShort. Anything shorter than the manifest minimum is reported
      // TooShort without being scored.
      if(String.IsNullOrEmpty(sPassword))
        return Txt.Get("WalletManager_PasswordRatingNone");

      if(sPassword.Length < g_nWalletPasswordMinLength)
        return Txt.Get("WalletManager_PasswordRatingTooShort");

      // The password generator scores the strength and buckets it into a rating. A rating outside
      // the five cases below leaves the result null.
      CryPasswordRating vRat = CryPasswordGenerator.GetRating(CryPasswordGenerator.GetStrength(sPassword, 0));

      string sRating = null;

      switch(vRat)
      {
        case CryPasswordRating.None: sRating = Txt.Get("WalletManager_PasswordRatingNone"); break;
        case CryPasswordRating.Weak: sRating = Txt.Get("WalletManager_PasswordRatingWeak"); break;
        case CryPasswordRating.Medium: sRating = Txt.Get("WalletManager_PasswordRatingMedium"); break;
        case CryPasswordRating.Strong: sRating = Txt.Get("WalletManager_PasswordRatingStrong"); break;
        case CryPasswordRating.VeryStrong: sRating = Txt.Get("WalletManager_PasswordRatingVeryStrong"); break;
      }

      return sRating;
    }


    public string WalletDefaultName
    {
      get { return g_sWalletDefaultName; }
    }


    public string WalletSuffix
    {
      get { return g_sWalletSuffix; }
    }


    public string GetUniqueWalletDefaultName()
    {
      // Tries the bare default name first, then appends 2, 3 and so on. Example with default
      // Wallet and suffix .sub: if Wallet.sub is listed, the next candidate is Wallet2, which is
      // then checked as Wallet2.sub. The returned name carries no suffix.
      string sResult = g_sWalletDefaultName;

      for(int ii = 2; ii < 1000; ++ii)
      {
        if(FindWallet(sResult + g_sWalletSuffix) == null)
          break;

        sResult = g_sWalletDefaultName + ii.ToString();
      }

      return sResult;
    }


    public Guid WalletTypeGuid
    {
      get { return g_tWalletTypeGuid; }
    }


    public int WalletPasswordMinLength
    {
      get { return g_nWalletPasswordMinLength; }
    }


    public int WalletPenaltyAttempts
    {
      get { return g_nWalletPenaltyAttempts; }
    }


    public int WalletPenaltySeconds
    {
      get { return g_nWalletPenaltySeconds; }
    }


    public string WalletPasswordCreatePrompt
    {
      get
      {
        // A minimum of 0 or 1 selects the plain prompt. Any larger minimum is formatted into the
        // prompt text.
        if(g_nWalletPasswordMinLength <= 1)
          return Txt.Get("WalletManager_CreatePrompt");

        return Txt.Format("WalletManager_CreatePromptMinLength", g_nWalletPasswordMinLength);
      }
    }


    /// <summary>
    /// Adds a wallet with the passed external file path to the WalletManager.
    /// </summary>
    /// <param name="sFilePath"></param>
    /// <returns>The WalletInfo object of the wallet added, or null if the file does not exist or is not
    /// a valid wallet file.</returns>
    public WalletInfo AdoptFile(string sFilePath)
    {
      // Lookup is by file name only, so an external file whose name matches any listed wallet
      // returns that existing entry instead of adding a second one. Example: adopting a path
      // ending in Home.sub while Home.sub is already listed returns the listed entry unchanged.
      if(String.IsNullOrEmpty(sFilePath))
        return null;

      WalletInfo aWalletInfo = FindWallet(Path.GetFileName(sFilePath));

      if(aWalletInfo == null)
      {
        // FromExternalFile returns null for a missing or invalid file. In that case nothing is
        // inserted, no event is raised and null is returned.
        aWalletInfo = WalletInfo.FromExternalFile(this, sFilePath);
        if(aWalletInfo != null)
        {
          _Insert(aWalletInfo);
          OnWalletListChanged(EventArgs.Empty);
        }
      }

      return aWalletInfo;
    }


    public WalletInfo FindWallet(string sFileName)
    {
      // A bare name with no directory part may match either a full path or a file name, while a
      // name with a directory part only matches full paths. Both comparisons ignore case under the
      // invariant culture, and the first match in the sorted list wins.
      bool fFileNameOnly = (Path.GetDirectoryName(sFileName) == "");

      foreach(WalletInfo aWalletInfo in m_vWalletList)
      {
        if(0 == String.Compare(sFileName, aWalletInfo.FilePath, StringComparison.InvariantCultureIgnoreCase))
          return aWalletInfo;

        if(fFileNameOnly)
        {
          if(0 == String.Compare(sFileName, aWalletInfo.FileName, StringComparison.InvariantCultureIgnoreCase))
            return aWalletInfo;
        }
      }

      return null;
    }


    public void RenameWallet(WalletInfo aWalletInfo, string sNewFileName)
    {
      // Wallets in use are skipped silently, and rename failures are swallowed, so the caller gets
      // no indication either way. The list refresh runs only after a rename that did not throw.
      if(aWalletInfo.InUse)
        return;

      try
      {
        aWalletInfo.Rename(sNewFileName);
        RefreshWalletList();
      }
      catch
      {
      }
    }


    public bool CanRemoveWallet(WalletInfo aWalletInfo)
    {
      // All three conditions must hold: the wallet is external, GetBackupInfoList finds no backups
      // for it, and its sync state is LocalOnly.
      if(!aWalletInfo.IsExternal)
        return false;

      // Wallets with backups are not removeable:
      if(GetBackupInfoList(aWalletInfo).Length > 0)
        return false;

      if(aWalletInfo.SyncState != WalletSyncState.LocalOnly)
        return false;

      return true;
    }


    /// <summary>
    /// Invalidates a WalletInfo object by deleting its settings file and removing it from the
    /// WalletManager's wallet list. Nothing happens if the wallet is in use.
    /// </summary>
    /// <param name="aWalletInfo">The WalletInfo object to remove (may become invalid on return).</param>
    public void RemoveWallet(WalletInfo aWalletInfo)
    {
      // The settings file is deleted before the entry is removed and the list is rebuilt. If the
      // deletion throws, the entry stays listed and the exception is swallowed.
      if(aWalletInfo.InUse)
        return;

      try
      {
        aWalletInfo.DeleteSettingsFile();
        m_vWalletList.Remove(aWalletInfo);
        RefreshWalletList();
      }
      catch
      {
      }
    }


    /// <summary>
    /// Returns true if DeleteWallet can be called with the passed wallet in cloud states that currently allow deleting
    /// cloud files.
    /// </summary>
    /// <param name="aWalletInfo"></param>
    /// <returns></returns>
    public bool CanDeleteWalletFromCloud(WalletInfo aWalletInfo)
    {
      bool fResult = false;

      // Requires an authorized cloud whose service supports deletion, plus one of four sync
      // states: CloudOnly, LocalOlder, CloudOlder or LocalUnsynced. Any other state, such as
      // LocalOnly, returns false.
      if(CloudAuthorized && m_aCloud.SupportsDeleteFile)
      {
        WalletSyncState nSyncState = aWalletInfo.SyncState;

        if((nSyncState == WalletSyncState.CloudOnly)
          || (nSyncState == WalletSyncState.LocalOlder)
          || (nSyncState == WalletSyncState.CloudOlder)
          || (nSyncState == WalletSyncState.LocalUnsynced))
        {
          fResult = true;
        }
      }

      return fResult;
    }


    /// <summary>
    /// Invalidates a WalletInfo object by deleting its backups and, as requested, its local file and its
    /// cloud file. The wallet is removed from the WalletManager's wallet list if it is neither available
    /// locally nor in the cloud anymore.
    /// </summary>
    /// <param name="aWalletInfo">The WalletInfo object whose file to delete (may become invalid on return).</param>
    public void DeleteWallet(WalletInfo aWalletInfo, bool fDeleteLocal, bool fDeleteFromCloud)
    {
      if(aWalletInfo.InUse)
        return;

      // The path is captured before the local delete and is later passed to the cloud delete call.
      string sWalletFilePath = aWalletInfo.FilePath;

      try
      {
        // Every backup is deleted first, using a keep count of 0, whatever the two flags say.
        _DeleteBackups(aWalletInfo, 0);

        if(fDeleteLocal)
          aWalletInfo.Delete();

        // The cloud file is dropped from the cached listing before the delete request is issued,
        // and the wallet's link is cleared, so the removal check below sees no cloud copy.
        if(fDeleteFromCloud && CanDeleteWalletFromCloud(aWalletInfo))
        {
          m_vCloudFiles.Remove(aWalletInfo.CloudFile);
          m_aCloud.DeleteFile(aWalletInfo.CloudFile, sWalletFilePath);
          aWalletInfo.CloudFile = null;
        }

        // The entry leaves the list only when it is neither available locally nor linked to a
        // cloud file. For example, deleting only the local file of a wallet that has a cloud file
        // keeps it listed.
        if(!aWalletInfo.IsAvailable && (aWalletInfo.CloudFile == null))
          m_vWalletList.Remove(aWalletInfo);

        // Raised without a full RefreshWalletList. Any exception above skips this line and is
        // swallowed.
        OnWalletListChanged(EventArgs.Empty);
      }
      catch
      {
      }
    }


    /// <summary>
    /// Creates a new sub file wallet in the wallet files directory. If a file of the same name
    /// already exists it will be replaced.
    /// </summary>
    /// <param name="sFileName"></param>
    /// <param name="sPassword"></param>
    /// <returns></returns>
    public WalletInfo CreateWallet(string sFileName, string sPassword)
    {
      // The name is combined with the wallet directory, and any existing file at that path is
      // deleted before the new wallet is created.
      string sPath = Path.Combine(WalletFilesPath, sFileName);

      if(File.Exists(sPath))
        File.Delete(sPath);

      WalletInfo aWalletInfo = new WalletInfo(this, sPath, null);

      // The entry is listed and WalletListChanged is raised before Create runs. If Create fails,
      // null is returned but the inserted entry stays in the list.
      _Insert(aWalletInfo);

      OnWalletListChanged(EventArgs.Empty);

      SubFileResult nSubFileResult = aWalletInfo.Create(sPassword);
      if(nSubFileResult != SubFileResult.Ok)
        return null;

      return aWalletInfo;
    }
    
    
    /// <summary>
    /// Returns the wallet that was last used, or else the first available wallet; may be null.
    /// </summary>
    /// <returns></returns>
    public WalletInfo GetDefaultWallet()
    {
      // Walks the sorted list, skipping non-wallets and unavailable entries. The first eligible
      // entry becomes the fallback. An eligible entry whose file name equals the saved last-wallet
      // name (exact, case-sensitive) replaces it and ends the loop. With no eligible entry the
      // result is null.
      string sLastWalletFileName = m_aSettings.GetValue(SETTING_LASTWALLET);
      WalletInfo aFallBackWalletInfo = null;

      foreach(WalletInfo aWalletInfo in m_vWalletList)
      {
        if(!aWalletInfo.IsWallet)
          continue;

        if(!aWalletInfo.IsAvailable)
          continue;

        if(sLastWalletFileName != null)
        {
          if(sLastWalletFileName == aWalletInfo.FileName)
          {
            aFallBackWalletInfo = aWalletInfo;
            break;
          }
        }

        if(aFallBackWalletInfo == null)
          aFallBackWalletInfo = aWalletInfo;
      }

      return aFallBackWalletInfo;
    }


    /// <summary>
    /// Refreshes the WalletInfo objects in the list based on the contents of currently listed File directories.
    /// Invalid wallet entries will be removed.
    /// </summary>
    public void RefreshWalletList()
    {
      try
      {
        // Step 1: when only suffixed files are shown, entries without the suffix are pruned. The
        // loop runs backward so RemoveAt does not shift items not yet visited. The extension
        // comparison here is case-sensitive.
        if(!ShowAllFiles)
        {
          for(int ii = m_vWalletList.Count - 1;ii >= 0;ii--)
          {
            if(Path.GetExtension(m_vWalletList[ii].FileName) != g_sWalletSuffix)
              m_vWalletList.RemoveAt(ii);
          }
        }

        string sFilePath = WalletFilesPath;
        string[] vFiles = null;
        
        // Step 2: scans the wallet directory, refreshing entries already listed and inserting new
        // ones. Names starting with a dot are skipped.
        if(ShowAllFiles)
          vFiles = Directory.GetFiles(sFilePath);
        else
          vFiles = Directory.GetFiles(sFilePath, "*" + g_sWalletSuffix);

        if(vFiles != null)
        {
          foreach(string sFile in vFiles)
          {
            string sFileName = Path.GetFileName(sFile);
            if(sFileName.StartsWith("."))
              continue;

            WalletInfo aWalletInfo = FindWallet(sFileName);
            
            if(aWalletInfo != null)
            {
              aWalletInfo.Refresh();
            }
            else
            {
              aWalletInfo = new WalletInfo(this, sFile, null);
              _Insert(aWalletInfo);
            }
          }
        }

        // Step 3: files in the app data directory named as a dot, then the wallet file name, then
        // .att, add entries for wallets not otherwise listed.
        vFiles = Directory.GetFiles(App.Singleton.AppDataPath, "*" + g_sWalletSuffix + ".att");
        if(vFiles != null)
        {
          foreach(string sFile in vFiles)
          {
            string sFileName = Path.GetFileName(sFile);
            if(sFileName.StartsWith(".") && sFileName.EndsWith(".att"))
            {
              // Strips the leading dot and the trailing .att. Example: .Home.sub.att has length
              // 13, so Substring(1, 8) yields Home.sub.
              sFileName = sFileName.Substring(1, sFileName.Length - 5);
              WalletInfo aWalletInfo = FindWallet(sFileName);

              if(aWalletInfo == null)
              {
                aWalletInfo = WalletInfo.FromSettingsFile(this, sFile);
                if(aWalletInfo != null)
                  _Insert(aWalletInfo);
              }
            }
          }
        }

        // Step 4: backup files whose wallet is not listed add entries built from the backup, so a
        // wallet that has only backups left still appears.
        string sBackupPath = this.BackupPath;
        if(sBackupPath != null)
        {
          if(Directory.Exists(sBackupPath))
          {
            foreach(string sFile in Directory.GetFiles(sBackupPath, "*" + g_sWalletSuffix + ".*.bak"))
            {
              WalletBackupInfo aBackupInfo = new WalletBackupInfo(sFile);

              if(FindWallet(aBackupInfo.WalletFileName) == null)
              {
                WalletInfo aWalletInfo = WalletInfo.FromBackupFile(this, aBackupInfo);
                if(aWalletInfo != null)
                  _Insert(aWalletInfo);
              }
            }
          }
        }

        // Step 5: every entry is relinked to the cached cloud listing by case-insensitive file
        // name. Each entry gets null when no listing is cached.
        foreach(WalletInfo aWalletInfo in m_vWalletList)
        {
          aWalletInfo.CloudFile = _FindCloudFile(aWalletInfo);
        }

        // Step 6: cloud files with no matching entry become new entries whose path points into the
        // wallet directory, even though no local file exists there yet. The suffix filter applies
        // here too.
        if(m_vCloudFiles != null)
        {
          foreach(CloudFile aCloudFile in m_vCloudFiles)
          {
            string sLeafName = aCloudFile.FileName;

            if(!ShowAllFiles)
            {
              if(Path.GetExtension(sLeafName) != g_sWalletSuffix)
                continue;
            }

            WalletInfo aWalletInfo = FindWallet(sLeafName);

            if(aWalletInfo == null)
            {
              aWalletInfo = new WalletInfo(this, Path.Combine(WalletFilesPath, sLeafName), null);

              aWalletInfo.CloudFile = aCloudFile;

              _Insert(aWalletInfo);
            }
          }
        }

        // Step 7: drops entries that are not in use, not available locally, and have no cloud file
        // and no backups. After RemoveAt, ii is decremented so the item that shifted down into
        // that slot is not skipped.
        for(int ii = 0;ii < m_vWalletList.Count;ii++)
        {
          WalletInfo aWalletInfo = m_vWalletList[ii];

          if(!aWalletInfo.InUse)
          {
            if(!aWalletInfo.IsAvailable)
            {
              if( (aWalletInfo.CloudFile == null)
                && (GetBackupInfoList(aWalletInfo).Length == 0)
              )
              {
                m_vWalletList.RemoveAt(ii);
                ii--;
              }
            }
          }
        }
      }
      catch(Exception )
      {
      }

      // Any exception aborts the remaining steps and is swallowed, which can leave the list partly
      // updated. The change event is still raised.
      OnWalletListChanged(EventArgs.Empty);
    }


    /// <summary>
    /// Indicates whether the user wants to be able to see all Wallet Files or only the
    /// ones with the right suffix.
    /// </summary>
    public bool ShowAllFiles
    {
      // Stored in app settings. The setter rebuilds the list at once, so pruning or adding
      // non-suffixed files takes effect immediately.
      get { return m_aSettings.GetBoolValue(SETTING_SHOWALLFILES); }
      set
      {
        m_aSettings.SetBoolValue(SETTING_SHOWALLFILES, value);
        RefreshWalletList();
      }
    }


    /// <summary>
    /// Gets or sets the path to the directory containing the wallets.
    /// </summary>
    public string WalletFilesPath
    {
      get
      {
        // Resolved once and cached. A sandboxed app ignores the saved setting, and a missing or
        // blank value falls back to the documents folder.
        if (m_sWalletFilesPath == null)
        {
          if (!App.Singleton.AppSandboxed)
            m_sWalletFilesPath = m_aSettings.GetValue(SETTING_WALLETFILESPATH);

          if (String.IsNullOrWhiteSpace(m_sWalletFilesPath))
            m_sWalletFilesPath = App.Singleton.MyDocumentsPath;
        }

        return m_sWalletFilesPath;
      }

      set
      {
        // Ignored entirely when the app is sandboxed. Blank input is stored as null and the cache
        // is cleared so the getter resolves the path again. The list is emptied before the rebuild
        // so entries from the old directory do not linger.
        if(!App.Singleton.AppSandboxed)
        {
          string sFilesPath = value?.Trim();

          if(String.IsNullOrWhiteSpace(sFilesPath))
            sFilesPath = null;

          m_aSettings.SetValue(SETTING_WALLETFILESPATH, sFilesPath);
          m_sWalletFilesPath = null;
          m_vWalletList.Clear();
          RefreshWalletList();
        }
      }
    }


    public bool MigrateWalletFiles()
    {
      // Moves suffixed wallet files from the documents folder into the configured directory.
      // Nothing happens when both are the same path.
      string sWalletFilesPath = this.WalletFilesPath;
      string sRootDir = App.Singleton.MyDocumentsPath;
      bool fChanged = false;

      if(sWalletFilesPath == sRootDir)
        return false;

      foreach(string sFilePath in Directory.GetFiles(sRootDir, "*"+g_sWalletSuffix))
      {
        string sFileName = Path.GetFileName(sFilePath);

        //
        // Do not migrate sample subwallet (will be deleted and recreated if needed)
        //
        if(sFileName == OEM_WALLETNAME_PARTNER1)
          continue;
        if(sFileName == OEM_WALLETNAME_PARTNER2)
          continue;
        if(sFileName == OEM_WALLETNAME_PARTNER3)
          continue;
        if(sFileName == OEM_WALLETNAME_PARTNER4)
          continue;
        if(sFileName == OEM_WALLETNAME_PARTNER5)
          continue;

        string sWalletSourcePath = sFilePath;
        string sWalletTargetPath = Path.Combine(sWalletFilesPath, sFileName);

        // Per-file failures, including a target that already exists, are logged inside
        // _MigrateFile and only leave fChanged unset.
        if(_MigrateFile(sWalletSourcePath, sWalletTargetPath))
          fChanged = true;
      }

      if(fChanged)
        RefreshWalletList();

      return fChanged;
    }


    public bool MigrateWalletFile(string sWalletFileName, string sSourcePath)
    {
      // A null source means the documents folder. The copy runs only when the target is missing
      // and the source exists, so an existing target is never touched.
      string sWalletFilesPath = this.WalletFilesPath;

      if(sSourcePath == null)
        sSourcePath = App.Singleton.MyDocumentsPath;

      bool fChanged = false;

      if(sWalletFilesPath == sSourcePath)
        return false;

      string sWalletSourcePath = Path.Combine(sSourcePath, sWalletFileName);
      string sWalletTargetPath = Path.Combine(sWalletFilesPath, sWalletFileName);

      if(!File.Exists(sWalletTargetPath))
      {
        if(File.Exists(sWalletSourcePath))
        {
          if(_MigrateFile(sWalletSourcePath, sWalletTargetPath))
            fChanged = true;
        }
      }

      if(fChanged)
        RefreshWalletList();

      return fChanged;
    }


    public bool IsWalletFileName(string sFilePath)
    {
      if(String.IsNullOrEmpty(sFilePath))
        return false;

      // Compares the extension ordinally, ignoring case. Null or empty paths are never wallet
      // names.
      return (0 == string.Compare(Path.GetExtension(sFilePath), g_sWalletSuffix, StringComparison.OrdinalIgnoreCase));
    }


    public void SetLastWallet(WalletInfo aWallet)
    {
      // Persists the file name, not the full path, because GetDefaultWallet later matches against
      // FileName.
      if(aWallet.FileName != null)
      {
        m_aSettings.SetValue(SETTING_LASTWALLET, aWallet.FileName);
      }
    }


    public string BackupPath
    {
      get
      {
        // Resolved once and cached. A configured directory that exists is probed by listing it,
        // and if listing throws the setting is dropped. A directory that does not exist is kept;
        // BackupWallet creates it later. Sandboxed apps, a missing setting or a failed probe all
        // fall back to a Backups folder under app data.
        if(m_sBackupPath == null)
        {
          if(!App.Singleton.AppSandboxed)
            m_sBackupPath = m_aSettings.GetValue(SETTING_BACKUPPATH);

          try
          {
            if(m_sBackupPath != null)
            {
              if(Directory.Exists(m_sBackupPath))
                Directory.GetFiles(m_sBackupPath, "*");
            }
          }
          catch
          {
            m_sBackupPath = null;
          }

          if(String.IsNullOrEmpty(m_sBackupPath))
          {
            string sDataRoot = App.Singleton.AppDataPath;
            m_sBackupPath = Path.Combine(sDataRoot, "Backups");
          }
        }

        return m_sBackupPath;
      }

      set
      {
        // Blank input becomes null. When the value changes, it is saved, cached directly and
        // followed by a list rebuild. A null cached here makes the next read of the getter resolve
        // the default again.
        string sBackupPath = value?.Trim();

        if(String.IsNullOrEmpty(sBackupPath))
          sBackupPath = null;

        if(sBackupPath != m_sBackupPath)
        {
          m_aSettings.SetValue(SETTING_BACKUPPATH, sBackupPath);
          m_sBackupPath = sBackupPath;
          RefreshWalletList();
        }
      }
    }


    /// <summary>
    /// The passed wallet in its current state will be backed up.
    /// </summary>
    /// <param name="aWalletInfo"></param>
    public void BackupWallet(WalletInfo aWalletInfo)
    {
      // Creates the backup directory on demand. If creating it or copying the file fails, the
      // error is logged and the call ends without pruning old backups.
      string sBackupPath = this.BackupPath;

      if(!Directory.Exists(sBackupPath))
      {
        try
        {
          Directory.CreateDirectory(sBackupPath);
        }
        catch(Exception aException)
        {
          App.Singleton.Logging.Exception(aException, "Failed to create backup directory");
          return;
        }
      }

      // The backup name is built from the wallet's file name and the current local time. File.Copy
      // overwrites any existing backup of the same name.
      string sBackupFilePath = Path.Combine(sBackupPath, WalletBackupInfo.MakeBackupFileName(aWalletInfo.FileName, DateTime.Now));

      try
      {
        File.Copy(aWalletInfo.FilePath, sBackupFilePath, true);
      }
      catch(Exception aException)
      {
        App.Singleton.Logging.Exception(aException, "Failed to create backup");
        return;
      }

      // Keeps the MAXBACKUPS newest backups and deletes the rest, relying on the newest-first
      // order of GetBackupInfoList.
      _DeleteBackups(aWalletInfo, MAXBACKUPS);
    }


    /// <summary>
    /// Overwrites the passed wallet's file with the selected backup/restore point. The wallet info
    /// on disk will be refreshed in the wallet.
    /// </summary>
    /// <param name="aWalletInfo"></param>
    /// <param name="aBackupFileInfo"></param>
    public void RestoreWalletFromBackup(WalletInfo aWalletInfo, WalletBackupInfo aBackupFileInfo)
    {
      // Exceptions from the copy propagate to the caller. ModifiedTime is assigned after Refresh,
      // so the backup's date is the value left in place.
      File.Copy(aBackupFileInfo.BackupFilePath, aWalletInfo.FilePath, true);
      aWalletInfo.Refresh();
      aWalletInfo.ModifiedTime = aBackupFileInfo.Date;
      RefreshWalletList();
    }


    public WalletBackupInfo[] GetBackupInfoList(WalletInfo aWalletInfo)
    {
      // Collects backups matched by either of two patterns: the file GUID as a prefix, or the file
      // name followed by a dot-separated part and .bak. A missing backup directory yields an empty
      // array.
      List<WalletBackupInfo> vResult = new List<WalletBackupInfo>(20);
      string sBackupPath = this.BackupPath;

      if(sBackupPath != null)
      {
        if(Directory.Exists(sBackupPath))
        {
          foreach(string sFile in Directory.GetFiles(sBackupPath, aWalletInfo.FileGuid.ToString() + "*.bak"))
          {
            WalletBackupInfo aBackupInfo = new WalletBackupInfo(sFile);
            vResult.Add(aBackupInfo);
          }

          foreach(string sFile in Directory.GetFiles(sBackupPath, $"{aWalletInfo.FileName}.*.bak"))
          {
            var aBackupInfo = new WalletBackupInfo(sFile);
            vResult.Add(aBackupInfo);
          }
          
          // The order depends on WalletBackupInfo's comparison. Reversing it gives the order that
          // _DeleteBackups relies on when it keeps the first nKeep entries.
          vResult.Sort();
          vResult.Reverse(); // Most recent first
        }
      }

      return vResult.ToArray();
    }


    public void DeleteBackup(WalletBackupInfo aBackup)
    {
      if(aBackup != null)
      {
        // Null entries and empty paths are ignored, and delete failures are swallowed, so a backup
        // that cannot be deleted stays on disk without notice.
        if(!String.IsNullOrEmpty(aBackup.BackupFilePath))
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
    }


    private void _DeleteBackups(WalletInfo aWalletInfo, int nKeep)
    {
      WalletBackupInfo[] vInfos = GetBackupInfoList(aWalletInfo);

      // Deletes every entry from index nKeep onward. With nKeep 0 all backups go. Example: 13
      // backups and nKeep 10 delete indexes 10, 11 and 12.
      for(int ii = nKeep; ii < vInfos.Length; ii++)
        DeleteBackup(vInfos[ii]);
    }

    #endregion Properties



    #region Cloud Synchronization Methods


    /// <summary>
    /// This method can be used to handle initialization and shutdown of the WalletManager
    /// in response to global application events. All it really does is sets the internal
    /// settings member and connects the currently configured Cloud service (if any), or
    /// disconnects and deletes the current one (if any).
    /// </summary>
    public void ConnectCloud(ICloudService aCloud, bool fDisposePrevious)
    {
      // Switching services first cancels any running operation, detaches all six handlers and
      // optionally disposes the old service. The cloud listing cache is then dropped and the new
      // service is wired up. The chosen name, or NONE, is saved for the constructor to restore.
      if(aCloud != m_aCloud)
      {
        if(m_aCloud != null)
        {
          CloudCancel();
          m_aCloud.StateChanged -= Cloud_StateChanged;
          m_aCloud.FindAllFilesCompleted -= Cloud_FindAllFilesCompleted;
          m_aCloud.PullFileCompleted -= Cloud_PullFileCompleted;
          m_aCloud.PushFileCompleted -= Cloud_PushFileCompleted;
          m_aCloud.DeleteFileCompleted -= Cloud_DeleteFileCompleted;
          m_aCloud.CloudFilesChanged -= Cloud_CloudFilesChanged;
          if(fDisposePrevious)
            m_aCloud.Dispose();
          m_aCloud = null;
        }

        m_aCloud = aCloud;
        m_vCloudFiles = null;

        if(m_aCloud != null)
        {
          m_aCloud.StateChanged += Cloud_StateChanged;
          m_aCloud.FindAllFilesCompleted += Cloud_FindAllFilesCompleted;
          m_aCloud.PullFileCompleted += Cloud_PullFileCompleted;
          m_aCloud.PushFileCompleted += Cloud_PushFileCompleted;
          m_aCloud.DeleteFileCompleted += Cloud_DeleteFileCompleted;
          m_aCloud.CloudFilesChanged += Cloud_CloudFilesChanged;
        }

        m_aSettings.SetValue(SETTING_CLOUDSERVICE, (m_aCloud != null) ? m_aCloud.Name : "NONE");
      }

      // These steps run even when the same service is passed again. Reconnecting therefore
      // re-raises the authorization event and rebuilds the list. When the service is already
      // authorized, it also starts a fresh file listing.
      OnCloudAuthorizedChanged(EventArgs.Empty);
      RefreshWalletList();

      if(m_aCloud != null)
      {
        if(m_aCloud.State == CloudState.Authorized)
          CloudStartFindAllFiles();
      }
    }
    

    /// <summary>
    /// The ICloudService object for the currently connected cloud service, or null if none is connected.
    /// </summary>
    public ICloudService Cloud
    {
      get { return m_aCloud; }
    }


    public bool CloudAvailable
    {
      get
      {
        // True in every state except NotAvailable and Disposed, so it also holds while the service
        // is busy or not yet authorized.
        return (m_aCloud != null)
          && (m_aCloud.State != CloudState.NotAvailable)
          && (m_aCloud.State != CloudState.Disposed);
      }
    }


    public bool CloudAuthorized
    {
      get
      {
        // Only the Authorized state counts. A service that is busy pushing or pulling reports
        // false here.
        return ((m_aCloud != null) && (m_aCloud.State == CloudState.Authorized));
      }
    }


    public bool CloudHaveFileInfos
    {
      // Null until a listing arrives. It is also reset to null when a new service is connected and
      // when the service becomes unavailable.
      get { return (m_vCloudFiles != null); }
    }


    public bool CloudStartFindAllFiles()
    {
      // Needs only an available service, not an authorized one. Exceptions from the service are
      // turned into false.
      if(!CloudAvailable)
        return false;

      try
      {
        return m_aCloud.FindAllFiles();
      }
      catch(Exception)
      {
        return false;
      }
    }


    public bool CloudStartPullFile(WalletInfo aWalletInfo)
    {
      if(!CloudAuthorized)
        return false;

      // If StartUsing fails, the pull is not started. Otherwise the wallet is remembered so that
      // Cloud_PullFileCompleted can call StopUsing.
      bool fOk = aWalletInfo.StartUsing();
      if(!fOk)
        return false;

      try
      {
        m_aCloudWalletInfo = aWalletInfo;
        m_aCloud.PullFile(aWalletInfo.CloudFile, aWalletInfo.FilePath);
        // True only when the service has entered the PullingFile state after the call.
        return (m_aCloud.State == CloudState.PullingFile);
      }
      catch(Exception)
      {
        // An exception undoes the StartUsing call and clears the remembered wallet before
        // returning false.
        m_aCloudWalletInfo.StopUsing();
        m_aCloudWalletInfo = null;
        return false;
      }
    }


    public bool CloudStartPushFile(WalletInfo aWalletInfo)
    {
      if(!CloudAuthorized)
        return false;

      bool fOk = aWalletInfo.StartUsing();
      if(!fOk)
        return false;

      try
      {
        m_aCloudWalletInfo = aWalletInfo;
        // Mirrors the pull. Cloud_PushFileCompleted releases the remembered wallet, and the return
        // value shows whether the state became PushingFile.
        m_aCloud.PushFile(aWalletInfo.CloudFile, aWalletInfo.FilePath);
      
        return (m_aCloud.State == CloudState.PushingFile);
      }
      catch(Exception)
      {
        m_aCloudWalletInfo.StopUsing();
        m_aCloudWalletInfo = null;
        return false;
      }
    }


    public void CloudCancel()
    {
      if(m_aCloud != null)
      {
        CloudState nCloudState = m_aCloud.State;

        // Cancel is sent only in the five busy states; idle or unavailable services are left
        // alone.
        if( (nCloudState == CloudState.FindingAllFiles)
          || (nCloudState == CloudState.PullingFile)
          || (nCloudState == CloudState.PushingFile)
          || (nCloudState == CloudState.DeletingFile)
          || (nCloudState == CloudState.CloudFilesUpdating)
        )
        {
          m_aCloud.Cancel();
        }
      }
    }
    

    private void Cloud_StateChanged(object sender, EventArgs e)
    {
      // Each cloud handler goes through _InvokeAction, so list and cache changes happen on the
      // captured context. Losing availability drops the cached listing and rebuilds the list,
      // which can prune entries that only had a cloud copy.
      _InvokeAction(delegate()
      {
        if((m_aCloud == null) || (m_aCloud.State == CloudState.NotAvailable))
        {
          m_vCloudFiles = null;
          RefreshWalletList();
        }

        OnCloudAuthorizedChanged(EventArgs.Empty);
      });
    }


    private void Cloud_FindAllFilesCompleted(object sender, CloudFindAllFilesAsyncCompletedEventArgs e)
    {
      _InvokeAction(delegate()
      {
        // Update the list of Cloud files, then refresh the wallet list to
        // reflect whether new wallet files were found in the cloud:
        //
        var aFiles = e.Files;
        // The listing is copied into a new list, so later local removals and replacements on
        // delete and push do not touch the service's collection.
        m_vCloudFiles = (aFiles != null) ? new List<CloudFile>(aFiles) : null;
        RefreshWalletList();

        OnCloudFindAllFilesCompleted(e);
        OnAsyncCompleted(e);
      });
    }


    private void Cloud_PullFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
      _InvokeAction(delegate()
      {
        // Reads and clears the remembered wallet first. StopUsing is called whatever the outcome,
        // while the timestamp and the list and pull events are updated only on success.
        WalletInfo aWalletInfo = m_aCloudWalletInfo;

        if(aWalletInfo != null)
        {
          aWalletInfo.StopUsing();
          m_aCloudWalletInfo = null;

          if(!e.Cancelled && (e.Error == null))
          {
            CloudFile aCloudFile = aWalletInfo.CloudFile;

            if(aCloudFile != null)
            {
              // The local entry takes the cloud file's modification time.
              aWalletInfo.ModifiedTime = aCloudFile.Modified;
            }

            OnWalletListChanged(EventArgs.Empty);

            OnCloudPullCompleted(new AsyncCompletedEventArgs(null, false, aWalletInfo));
          }
        }

        // Raised for every completion, including cancelled and failed ones and those with no
        // remembered wallet.
        OnAsyncCompleted(e);
      });
    }


    private void Cloud_PushFileCompleted(object sender, CloudPushFileAsyncCompletedEventArgs e)
    {
      _InvokeAction(delegate()
      {
        WalletInfo aWalletInfo = m_aCloudWalletInfo;

        if(aWalletInfo != null)
        {
          aWalletInfo.StopUsing();
          m_aCloudWalletInfo = null;

          if(!e.Cancelled && (e.Error == null))
          {
            CloudFile aCloudFile = e.CloudFile;

            // The cache is updated only when a listing exists. The old cloud file for this wallet,
            // matched by name, is replaced with the one the push returned, and the wallet is
            // relinked and stamped with its time.
            if((aCloudFile != null) && (m_vCloudFiles != null))
            {
              CloudFile aOldCloudFile = _FindCloudFile(aWalletInfo);

              if(aOldCloudFile != null)
                m_vCloudFiles.Remove(aOldCloudFile);

              m_vCloudFiles.Add(aCloudFile);

              aWalletInfo.CloudFile = aCloudFile;
              aWalletInfo.ModifiedTime = aCloudFile.Modified;
            }

            OnWalletListChanged(EventArgs.Empty);
          }
        }

        OnAsyncCompleted(e);
      });
    }


    private void Cloud_DeleteFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
      _InvokeAction(delegate()
      {
        // Only a notification. DeleteWallet already updated the cached listing and the wallet link
        // before it issued the request.
        if(!e.Cancelled && (e.Error == null))
        {
          OnWalletListChanged(EventArgs.Empty);
        }

        OnAsyncCompleted(e);
      });
    }


    private void Cloud_CloudFilesChanged(object sender, CloudFilesChangedEventArgs e)
    {
      _InvokeAction(delegate()
      {
        var aFiles = e.Files;
        // Same handling as a completed full listing, but without raising the completion events.
        m_vCloudFiles = (aFiles != null) ? new List<CloudFile>(aFiles) : null;
        RefreshWalletList();
      });
    }

    #endregion Cloud Synchronization Methods



    #region Events

    public event EventHandler<AsyncCompletedEventArgs> AsyncCompleted;
    public event EventHandler WalletListChanged;
    public event EventHandler CloudAuthorizedChanged;
    public event EventHandler<AsyncCompletedEventArgs> CloudPullCompleted;
    public event EventHandler<AsyncCompletedEventArgs> CloudFindAllFilesCompleted;


    /// <summary>
    /// Internal so other types in the assembly can signal list changes. Handlers run synchronously
    /// on the calling thread.
    /// </summary>
    internal virtual void OnWalletListChanged(EventArgs e)
    {
      if(WalletListChanged != null)
        WalletListChanged(this, e);
    }


    /// <summary>
    /// The cloud completion handlers raise this after each push, pull, delete and full listing,
    /// already on the captured context.
    /// </summary>
    protected virtual void OnAsyncCompleted(AsyncCompletedEventArgs e)
    {
      if(this.AsyncCompleted != null)
        this.AsyncCompleted(this, e);
    }


    protected virtual void OnCloudAuthorizedChanged(EventArgs e)
    {
      if(this.CloudAuthorizedChanged != null)
        this.CloudAuthorizedChanged(this, e);
    }


    /// <summary>
    /// Carries the pulled WalletInfo as UserState, with no error and not cancelled.
    /// </summary>
    protected virtual void OnCloudPullCompleted(AsyncCompletedEventArgs e)
    {
      if(this.CloudPullCompleted != null)
        this.CloudPullCompleted(this, e);
    }


    /// <summary>
    /// Receives the service's own listing event args unchanged.
    /// </summary>
    protected virtual void OnCloudFindAllFilesCompleted(AsyncCompletedEventArgs e)
    {
      if(this.CloudFindAllFilesCompleted != null)
        this.CloudFindAllFilesCompleted(this, e);
    }


    /// <summary>
    /// Lets code on other threads request a rebuild that runs on the captured context.
    /// </summary>
    internal void InvokeRefreshWalletList()
    {
      _InvokeAction(delegate()
      {
        RefreshWalletList();
      });
    }

    #endregion Events



    #region Private and Internal Members

    /// <summary>
    /// Private constructor to ensure only the local method can create a WalletManager object.
    /// </summary>
    private WalletManager()
    {
      // Manifest values fill the static settings read by every call. String values come from the
      // indexer, and numeric ones go through _S with defaults of 1, 0 and 0. A non-numeric number
      // or a malformed type GUID makes construction throw.
      AppManifest aManifest = App.Singleton.Manifest;
      g_sWalletDefaultName = aManifest.AppParameters[MANIFEST_WALLETDEFAULTNAME];
      g_sWalletSuffix = aManifest.AppParameters[MANIFEST_WALLETSUFFIX];
      g_tWalletTypeGuid = new Guid(aManifest.AppParameters[MANIFEST_WALLETTYPEGUID]);
      g_nWalletPasswordMinLength = _S(MANIFEST_WALLETPASSWORDMINLENGTH, 1);
      g_nWalletPenaltyAttempts = _S(MANIFEST_WALLETPENALTYATTEMPTS, 0);
      g_nWalletPenaltySeconds = _S(MANIFEST_WALLETPENALTYSECONDS, 0);

      m_aSettings = Galvira.AppBase.App.Singleton.Settings;

      // Captured here and used by _InvokeAction for every cloud event. A null context means
      // handlers run directly on whichever thread raises them.
      m_aUISyncContext = SynchronizationContext.Current;
      m_vWalletList = new List<WalletInfo>();

      ICloudService aCloud = null;

      // Restores the service saved by ConnectCloud; a missing setting or NONE leaves no cloud
      // connected. The handlers are attached directly, without raising events, refreshing the list
      // or starting a file listing.
      string sCloudService = m_aSettings.GetValue(SETTING_CLOUDSERVICE);
      if(sCloudService != null)
      {
        if(sCloudService != "NONE")
          aCloud = CloudFactory.Create(sCloudService);
      }

      if(aCloud != null)
      {
        m_aCloud = aCloud;
        m_aCloud.StateChanged += Cloud_StateChanged;
        m_aCloud.FindAllFilesCompleted += Cloud_FindAllFilesCompleted;
        m_aCloud.PullFileCompleted += Cloud_PullFileCompleted;
        m_aCloud.PushFileCompleted += Cloud_PushFileCompleted;
        m_aCloud.DeleteFileCompleted += Cloud_DeleteFileCompleted;
        m_aCloud.CloudFilesChanged += Cloud_CloudFilesChanged;
      }

      // Local helper. A missing or empty parameter yields the default, and anything else must
      // parse as an integer.
      int _S(string sParameterName, int nDefaultValue)
      {
        string sParameterValue = aManifest.GetAppParameter(sParameterName);

        if(!String.IsNullOrEmpty(sParameterValue))
          return int.Parse(sParameterValue);

        return nDefaultValue;
      }
    }


    private void _InvokeAction(Action fnAction)
    {
      // Send blocks until the action has run on the captured context. When no context was
      // captured, or the caller is already on it, the action runs inline.
      if( (m_aUISyncContext != null)
        && (m_aUISyncContext != SynchronizationContext.Current)
      )
      {
        m_aUISyncContext.Send(
          delegate(object user_data)
          {
            fnAction();
          },
          null);
      }
      else
      {
        fnAction();
      }
    }


    private void _Insert(WalletInfo aWalletInfo)
    {
      //
      // Handle a duplicate file GUID (could happen for example if a file is copied) by changing
      // the file's GUID.
      //
      Guid tCandidateGuid = aWalletInfo.FileGuid;

      // A GUID equal to that of any listed entry makes ChangeFileGuid run once before insertion.
      foreach(WalletInfo aInfo in m_vWalletList)
      {
        if(aInfo.FileGuid == tCandidateGuid)
        {
          aWalletInfo.ChangeFileGuid();
          break;
        }
      }

      // The wallet list must remain sorted at all times:
      //
      int nIndex = m_vWalletList.BinarySearch(aWalletInfo);

      // BinarySearch returns the complement of the insertion point when the item is not found; for
      // example, -3 becomes index 2. A non-negative result means an entry comparing equal is
      // already listed, and the new one is not inserted.
      if(nIndex < 0)
      {
        nIndex = ~nIndex;
        m_vWalletList.Insert(nIndex, aWalletInfo);
      }
    }


    private CloudFile _FindCloudFile(WalletInfo aWallet)
    {
      // Null when no listing is cached or no wallet is passed. Otherwise the result is the first
      // cloud file whose name matches, ignoring case.
      CloudFile aCloudFileResult = null;

      if(m_vCloudFiles != null)
      {
        if(aWallet != null)
        {
          string sWalletFileName = aWallet.FileName;
          aCloudFileResult = m_vCloudFiles.Find(delegate(CloudFile aCloudFile)
          {
            return (0 == String.Compare(sWalletFileName, aCloudFile.FileName, StringComparison.InvariantCultureIgnoreCase));
          });
        }
      }

      return aCloudFileResult;
    }


    private bool _MigrateFile(string sWalletSourcePath, string sWalletTargetPath)
    {
      try
      {
        // The copy refuses to overwrite, so an existing target fails the migration. The source is
        // renamed with an .old suffix only after the copy succeeds. If the rename throws, the copy
        // remains but false is returned.
        File.Copy(sWalletSourcePath, sWalletTargetPath, false);
        File.Move(sWalletSourcePath, sWalletSourcePath + ".old");

        App.Singleton.Logging.Message("Migrated " + sWalletSourcePath + " to " + sWalletTargetPath);

        return true;
      }
      catch(Exception aException)
      {
        App.Singleton.Logging.Exception(aException, "_MigrateFile(" + sWalletSourcePath + "," + sWalletTargetPath + ")");
      }

      return false;
    }


    #region Implementation of System.Collections.Generic.IList<WalletInfo>


    /// <summary>
    /// Implements a method of the IList interface. Returns the zero-based index of the passed wallet info in
    /// the collection, or -1 if the wallet info object is not found.
    /// </summary>
    /// <param name="aItem"></param>
    /// <returns></returns>
    public int IndexOf(WalletInfo aItem)
    {
      // Indexes follow the sorted order that _Insert maintains.
      return m_vWalletList.IndexOf(aItem);
    }


    /// <summary>
    /// Implements a method of the IList interface. Not supported and will throw an exception.
    /// </summary>
    /// <param name="nIndex"></param>
    /// <param name="aItem"></param>
    public void Insert(int nIndex, WalletInfo aItem)
    {
      throw(new NotImplementedException());
    }


    /// <summary>
    /// Implements a method of the IList interface. Not supported and will throw an exception.
    /// </summary>
    /// <param name="nIndex"></param>
    public void RemoveAt(int nIndex)
    {
      throw(new NotImplementedException());
    }


    /// <summary>
    /// Implements a property of the IList interface. Get-only.
    /// </summary>
    /// <param name="nIndex">Zero-based index into the wallet info collection.</param>
    public WalletInfo this[int nIndex]
    {
      get { return m_vWalletList[nIndex]; }

      set { throw(new NotImplementedException()); }
    }


    /// <summary>
    /// Enumerates the live internal list, not a copy. A RefreshWalletList that runs during
    /// enumeration invalidates the enumerator.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return m_vWalletList.GetEnumerator();
    }


    /// <summary>
    /// Implements a method of the IList interface. Not supported and will throw an exception.
    /// </summary>
    /// <param name="aItem"></param>
    public void Add(WalletInfo aItem)
    {
      throw(new NotImplementedException());
    }


    /// <summary>
    /// Implements a method of the IList interface. Not supported and will throw an exception.
    /// </summary>
    public void Clear()
    {
      throw(new NotImplementedException());
    }


    /// <summary>
    /// Implements a method of the IList interface. Returns true if the wallet info object is found in the collection.
    /// </summary>
    /// <param name="aItem"></param>
    /// <returns></returns>
    public bool Contains(WalletInfo aItem)
    {
      return m_vWalletList.Contains(aItem);
    }


    /// <summary>
    /// Implements a method of the IList interface. Copies the collection of wallet info objects into an array.
    /// </summary>
    /// <param name="vArray"></param>
    /// <param name="nArrayIndex"></param>
    public void CopyTo(WalletInfo[] vArray, int nArrayIndex)
    {
      m_vWalletList.CopyTo(vArray, nArrayIndex);
    }


    /// <summary>
    /// Implements a property of the IList interface. Get-only.
    /// </summary>
    public int Count
    {
      get { return m_vWalletList.Count; }
    }


    /// <summary>
    /// Implements a property of the IList interface. Get-only, always returns true.
    /// </summary>
    public Boolean IsReadOnly
    {
      get { return true; }
    }


    /// <summary>
    /// Implements a method of the IList interface. Not supported and will throw an exception.
    /// </summary>
    /// <param name="aItem"></param>
    /// <returns></returns>
    public bool Remove(WalletInfo aItem)
    {
      throw(new NotImplementedException());
    }


    /// <summary>
    /// The generic enumerator walks the same live list as the non-generic one.
    /// </summary>
    IEnumerator<WalletInfo> IEnumerable<WalletInfo>.GetEnumerator()
    {
      return m_vWalletList.GetEnumerator();
    }


    #endregion Implementation of System.Collections.Generic.IList<WalletInfo>



    #region Constants and Statics

    /// <summary>
    /// Number of newest backups that BackupWallet keeps per wallet.
    /// </summary>
    const int MAXBACKUPS = 10;

    /// <summary>
    /// Sample wallet names that MigrateWalletFiles leaves in place.
    /// </summary>
    const string OEM_WALLETNAME_PARTNER1 = "Partner Alpha.sub";
    const string OEM_WALLETNAME_PARTNER2 = "Partner Beta.sub";
    const string OEM_WALLETNAME_PARTNER3 = "Partner Gamma.sub";
    const string OEM_WALLETNAME_PARTNER4 = "Partner Delta.sub";
    const string OEM_WALLETNAME_PARTNER5 = "Partner Epsilon.sub";

    /// <summary>
    /// Public alias of the login-penalty result code.
    /// </summary>
    public const SubFileSystem.SubFileResult SUBFILERESULT_LOGINPENALTY = SubFileSystem.SubFileResult.LoginPenalty;

    private const string MANIFEST_WALLETDEFAULTNAME = "WalletManager_WalletDefaultName";
    private const string MANIFEST_WALLETSUFFIX = "WalletManager_WalletSuffix";
    private const string MANIFEST_WALLETTYPEGUID = "WalletManager_WalletTypeGuid";
    private const string MANIFEST_WALLETPASSWORDMINLENGTH = "WalletManager_WalletPasswordMinLength";
    private const string MANIFEST_WALLETPENALTYATTEMPTS = "WalletManager_WalletPenaltyAttempts";
    private const string MANIFEST_WALLETPENALTYSECONDS = "WalletManager_WalletPenaltySeconds";

    /// <summary>
    /// Static so that the static GetErrorMessage can read the penalty seconds. Only the constructor
    /// sets these six fields.
    /// </summary>
    static string g_sWalletDefaultName;
    static string g_sWalletSuffix;
    static Guid g_tWalletTypeGuid;
    static int g_nWalletPasswordMinLength;
    static int g_nWalletPenaltyAttempts;
    static int g_nWalletPenaltySeconds;

    /// <summary>
    /// Keys into the shared app settings store.
    /// </summary>
    private const string SETTING_WALLETFILESPATH = "WalletFilesPath";
    private const string SETTING_BACKUPPATH = "BackupPath";
    private const string SETTING_CLOUDSERVICE = "WalletManager_CloudService";
    private const string SETTING_LASTWALLET = "WalletManager_LastWallet";
    private const string SETTING_SHOWALLFILES = "WalletManager_ShowAllFiles";

    private AppSettings m_aSettings;

    /// <summary>
    /// Lazily resolved caches; null means the path is resolved again on the next read.
    /// </summary>
    private string m_sWalletFilesPath;
    private string m_sBackupPath;

    private SynchronizationContext m_aUISyncContext;

    /// <summary>
    /// Kept sorted by _Insert so BinarySearch works. The IList members expose it read-only.
    /// </summary>
    private List<WalletInfo> m_vWalletList;


    #endregion Constants and Statics


    #region Cloud Synchronization Private Instance Data

    /// <summary>
    /// Set by the Singleton getter on first read and never cleared.
    /// </summary>
    static WalletManager g_aWalletManagerSingleton;
    /// <summary>
    /// Null when no service is connected. Set only at construction or through ConnectCloud.
    /// </summary>
    private ICloudService m_aCloud;

    /// <summary>
    /// Most recent list of files on the Cloud.
    /// </summary>
    List<CloudFile> m_vCloudFiles;

    /// <summary>
    /// If a Push or Pull operation is in progress then the WalletInfo object is remembered,
    /// otherwise it is null.
    /// </summary>
    WalletInfo m_aCloudWalletInfo;


    #endregion Cloud Synchronization Private Instance Data
    #endregion Private and Internal Members
  }
}
