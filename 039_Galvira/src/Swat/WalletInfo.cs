/*
 * Tracks one wallet file on disk: where it lives, whether it is locked or open, its modification
 * and cloud-sync times, and its biometric unlock token. Open, OpenWithToken and Create first take
 * an inter-process lock through StartUsing, then hold a SubFile in m_aSubFile until Close or
 * StopUsing disposes it and releases the lock. When the manager has a working directory, the
 * wallet is opened from a copy there, and Close copies that copy back over the original. Times,
 * login failures and per-cloud sync stamps live in a lazily created attributes file. Several
 * getters read SyncState, which compares those times against the cloud file's time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using Galvira.AppBase;
using Galvira.Biometric;
using Galvira.Cloud;
using Galvira.Crypto;
using Galvira.Forms;
using Galvira.Json;
using Galvira.SubFileSystem;

namespace Galvira.Swat
{
	public sealed class WalletInfo : IComparable
	{
		/// <summary>
		/// Owning manager, which supplies the folder paths, backups, cloud state and list-change
		/// notifications.
		/// </summary>
		private WalletManager m_aManager;

		private string m_sFilePath;

		/// <summary>
		/// Cloud counterpart assigned through the CloudFile property; null means no matching cloud
		/// file is known, which SyncState treats as local-only or unknown.
		/// </summary>
		private CloudFile m_aCloudFile;

		/// <summary>
		/// Lazily created by AttributesFile; Delete sets it to null so the next access builds a
		/// fresh instance.
		/// </summary>
		private WalletAttributesFile m_aAttributesFile;

		/// <summary>
		/// Non-null only while the wallet is open; IsOpen and InUse test it.
		/// </summary>
		private SubFile m_aSubFile;

		/// <summary>
		/// Lock held between StartUsing and StopUsing; it stays null in a sandboxed app, where
		/// StartUsing skips locking.
		/// </summary>
		private AppFileLock m_aLock;

		/// <summary>
		/// Written by each StartUsing that tries a lock, and read by GetErrorMessage to name who
		/// holds the file.
		/// </summary>
		private AppFileLockInfo m_aConflictingLockInfo;

		/// <summary>
		/// Guards m_tFileGuid and m_fHasToken; _FillCache sets it and Refresh clears it.
		/// </summary>
		private bool m_fCacheValid;

		private Guid m_tFileGuid;

		private bool m_fHasToken;

		/// <summary>
		/// DateTime.MinValue means not yet computed; ModifiedTime fills it and Refresh resets it.
		/// </summary>
		private DateTime m_tModifiedTime;

		private const string TOKENUSAGE_TOUCHID = "TouchID";

		private const int GLITCHSECONDS = 3;

		/// <summary>
		/// Uses the supplied attributes file when one is passed, so Clone can share its instance;
		/// otherwise builds one for this path.
		/// </summary>
		internal WalletInfo(WalletManager aManager, string sFilePath, WalletAttributesFile aSettingsFile = null)
		{
			m_aManager = aManager;
			m_sFilePath = sFilePath;
			WalletAttributesFile aSettingsFile2 = aSettingsFile;
			m_aAttributesFile = ((aSettingsFile2 != null) ? aSettingsFile2 : new WalletAttributesFile(aManager, sFilePath));
		}

		/// <summary>
		/// The clone gets the new path but shares the same attributes-file object, so attribute
		/// changes made through either instance are seen by both.
		/// </summary>
		public WalletInfo Clone(string sFilePath)
		{
			return new WalletInfo(m_aManager, sFilePath, m_aAttributesFile);
		}

		/// <summary>
		/// Returns null unless the path has a wallet file name and the file exists.
		/// </summary>
		internal static WalletInfo FromExternalFile(WalletManager aManager, string sExternalFilePath)
		{
			WalletInfo aWalletInfo = null;
			if (aManager.IsWalletFileName(sExternalFilePath) && File.Exists(sExternalFilePath))
			{
				aWalletInfo = new WalletInfo(aManager, sExternalFilePath, null);
			}
			return aWalletInfo;
		}

		/// <summary>
		/// Puts the backup's wallet file name in the manager's wallet folder; returns null when the
		/// backup carries no name.
		/// </summary>
		internal static WalletInfo FromBackupFile(WalletManager aManager, WalletBackupInfo aBackupFileInfo)
		{
			WalletInfo aWalletInfo = null;
			string sWalletFileName = aBackupFileInfo.WalletFileName;
			if (!string.IsNullOrEmpty(sWalletFileName))
			{
				aWalletInfo = new WalletInfo(aManager, Path.Combine(aManager.WalletFilesPath, sWalletFileName), null);
			}
			return aWalletInfo;
		}

		public string FileName
		{
			get
			{
				return Path.GetFileName(m_sFilePath);
			}
		}

		public string FilePath
		{
			get
			{
				return m_sFilePath;
			}
		}

		/// <summary>
		/// Wallet files show without their extension; any other file keeps its full name; a null or
		/// empty path gives null.
		/// </summary>
		public string WalletName
		{
			get
			{
				string sWalletName;
				if (string.IsNullOrEmpty(m_sFilePath))
				{
					sWalletName = null;
				}
				else if (m_aManager.IsWalletFileName(m_sFilePath))
				{
					sWalletName = Path.GetFileNameWithoutExtension(m_sFilePath);
				}
				else
				{
					sWalletName = Path.GetFileName(m_sFilePath);
				}
				return sWalletName;
			}
		}

		/// <summary>
		/// Cached UTC time; the file's write time wins only when it is more than 3 seconds newer
		/// than the stored time, and it is then written back. Example: stored 10:00:00 and file
		/// 10:00:02 gives 10:00:00; file 10:00:05 gives 10:00:05. A missing file gives MinValue, so
		/// the stored time is used. If both are MinValue, the value is recomputed on every read.
		/// </summary>
		public DateTime ModifiedTime
		{
			get
			{
				if (m_tModifiedTime == DateTime.MinValue)
				{
					DateTime tFileTime = _GetLastFileModifiedTime();
					DateTime tJsonFileTime = AttributesFile.ModifiedTime;
					if (tFileTime > tJsonFileTime.AddSeconds(3.0))
					{
						m_tModifiedTime = tFileTime;
						AttributesFile.ModifiedTime = m_tModifiedTime;
					}
					else
					{
						m_tModifiedTime = tJsonFileTime;
					}
				}
				return m_tModifiedTime;
			}
		}

		/// <summary>
		/// Recreates the attributes file on demand, which matters after Delete has cleared the
		/// field.
		/// </summary>
		private WalletAttributesFile AttributesFile
		{
			get
			{
				if (m_aAttributesFile == null)
				{
					m_aAttributesFile = new WalletAttributesFile(m_aManager, m_sFilePath);
				}
				return m_aAttributesFile;
			}
		}

		/// <summary>
		/// The default argument means "now"; other values are converted to UTC before being stored.
		/// The time is written to the file's last-write time when the file exists and always to the
		/// attributes file, so both sources agree for the next ModifiedTime read.
		/// </summary>
		internal void SetModifiedTime(DateTime tModifiedTime = default(DateTime))
		{
			if (tModifiedTime == DateTime.MinValue)
			{
				m_tModifiedTime = DateTime.UtcNow;
			}
			else
			{
				m_tModifiedTime = tModifiedTime.ToUniversalTime();
			}
			if (IsAvailable)
			{
				try
				{
					File.SetLastWriteTimeUtc(FilePath, m_tModifiedTime);
				}
				catch (Exception ex)
				{
					App.Singleton.Logging.Exception(ex, "SetModifiedTime");
				}
			}
			AttributesFile.ModifiedTime = m_tModifiedTime;
		}

		public string LocalModifiedTimeText
		{
			get
			{
				DateTime tTime = ModifiedTime;
				string sText;
				if (tTime == DateTime.MinValue)
				{
					sText = Txt.Get("WalletInfo_NoDate");
				}
				else
				{
					tTime = tTime.ToLocalTime();
					sText = tTime.ToShortDateString() + " " + tTime.ToLongTimeString();
				}
				return sText;
			}
		}

		/// <summary>
		/// Without a cloud file this shows the local-only label rather than a date.
		/// </summary>
		public string RemoteModifiedTimeText
		{
			get
			{
				string sText;
				if (m_aCloudFile != null)
				{
					DateTime tTime = m_aCloudFile.Modified;
					if (tTime == DateTime.MinValue)
					{
						sText = Txt.Get("WalletInfo_NoDate");
					}
					else
					{
						tTime = tTime.ToLocalTime();
						sText = tTime.ToShortDateString() + " " + tTime.ToLongTimeString();
					}
				}
				else
				{
					sText = Txt.Get("WalletInfo_SyncStateLocalOnly");
				}
				return sText;
			}
		}

		/// <summary>
		/// Records a sync stamp 3 seconds in the future, or the cloud file's time if that is later,
		/// so a file written during the sync does not count as modified afterward. Example: now
		/// 12:00:00 stores 12:00:03, and a cloud time of 12:00:01 is then not after the stamp.
		/// </summary>
		internal void UpdateCloudSyncTime(string sCloudName, CloudFile aCloudFile)
		{
			DateTime tNow = DateTime.UtcNow.AddSeconds(3.0);
			if (aCloudFile != null && aCloudFile.Modified > tNow)
			{
				tNow = aCloudFile.Modified;
			}
			AttributesFile.UpdateCloudSync(sCloudName, tNow);
		}

		/// <summary>
		/// MinValue when no cloud is configured or it has no name; otherwise the stamp stored for
		/// that cloud's name.
		/// </summary>
		internal DateTime CloudSyncTime
		{
			get
			{
				DateTime tSyncTime = DateTime.MinValue;
				string sCloudName = m_aManager.Cloud?.Name;
				if (!string.IsNullOrEmpty(sCloudName))
				{
					tSyncTime = AttributesFile.GetCloudSync(sCloudName);
				}
				return tSyncTime;
			}
		}

		internal string CloudSyncTimeText
		{
			get
			{
				DateTime tTime = CloudSyncTime;
				string sText;
				if (tTime == DateTime.MinValue)
				{
					sText = Txt.Get("WalletInfo_NoDate");
				}
				else
				{
					tTime = tTime.ToLocalTime();
					sText = tTime.ToShortDateString() + " " + tTime.ToLongTimeString();
				}
				return sText;
			}
		}

		/// <summary>
		/// Any exception from the path checks, such as from a malformed path, is treated as not
		/// available.
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				bool fResult;
				try
				{
					fResult = (!string.IsNullOrEmpty(m_sFilePath) && Directory.Exists(Path.GetDirectoryName(m_sFilePath)) && File.Exists(m_sFilePath));
				}
				catch
				{
					fResult = false;
				}
				return fResult;
			}
		}

		public bool IsCloudFile
		{
			get
			{
				return m_aCloudFile != null;
			}
		}

		public bool IsExternal
		{
			get
			{
				// True when the file's folder differs from the manager's wallet folder under a
				// case-insensitive comparison.
				return string.Compare(Path.GetDirectoryName(m_sFilePath), m_aManager.WalletFilesPath, StringComparison.InvariantCultureIgnoreCase) != 0;
			}
		}

		public bool HasBackups
		{
			get
			{
				WalletBackupInfo[] backups = m_aManager.GetBackupInfoList(this);
				return backups != null && backups.Length != 0;
			}
		}

		/// <summary>
		/// True while a lock or an open SubFile is held; in a sandboxed app only an open file
		/// counts.
		/// </summary>
		public bool InUse
		{
			get
			{
				return m_aSubFile != null || m_aLock != null;
			}
		}

		/// <summary>
		/// Returns Success at once when sandboxed or when this instance already holds the lock.
		/// Otherwise any leftover working copy is deleted before the lock attempt, even if the lock
		/// then fails. FileInUse means another holder was reported, which GetErrorMessage can name;
		/// OpenFailed means no lock and no holder information.
		/// </summary>
		public SubFileResult StartUsing()
		{
			SubFileResult nResult;
			if (App.Singleton.AppSandboxed)
			{
				nResult = SubFileResult.Success;
			}
			else if (m_aLock != null)
			{
				nResult = SubFileResult.Success;
			}
			else
			{
				_RemoveWorkingFile();
				m_aLock = AppFileLock.ObtainLock(m_sFilePath, out m_aConflictingLockInfo);
				if (m_aLock != null)
				{
					nResult = SubFileResult.Success;
				}
				else if (m_aConflictingLockInfo != null)
				{
					nResult = SubFileResult.FileInUse;
				}
				else
				{
					nResult = SubFileResult.OpenFailed;
				}
			}
			return nResult;
		}

		/// <summary>
		/// Disposes the open SubFile before releasing the lock; a dispose failure is only logged,
		/// so the lock is still released. The working copy is left in place; Close or StartUsing
		/// deals with it.
		/// </summary>
		public void StopUsing()
		{
			if (m_aSubFile != null)
			{
				try
				{
					m_aSubFile.Dispose();
				}
				catch (Exception ex)
				{
					App.Singleton.Logging.Exception(ex, "WalletInfo.StopUsing()");
				}
				m_aSubFile = null;
			}
			if (m_aLock != null)
			{
				m_aLock.ReleaseLock();
				m_aLock = null;
			}
		}

		public bool IsWallet
		{
			get
			{
				return m_aManager.IsWalletFileName(m_sFilePath);
			}
		}

		public bool NumericPassword
		{
			get
			{
				return AttributesFile.NumericPassword;
			}
			set
			{
				AttributesFile.NumericPassword = value;
			}
		}

		/// <summary>
		/// May briefly open the file through _EnsureCache when the cache is stale.
		/// </summary>
		internal Guid FileGuid
		{
			get
			{
				_EnsureCache();
				return m_tFileGuid;
			}
		}

		public SubFile WalletFile
		{
			get
			{
				return m_aSubFile;
			}
		}

		public bool IsOpen
		{
			get
			{
				return m_aSubFile != null;
			}
		}

		/// <summary>
		/// Creates the wallet directly at m_sFilePath with no working copy. On failure the lock is
		/// dropped, and a WrongPasswordOrCorrupt result also counts as a login failure. Listeners
		/// are notified only when the lock was obtained.
		/// </summary>
		public SubFileResult Create(string sPassword)
		{
			SubFileResult result = StartUsing();
			if (result == SubFileResult.Success)
			{
				m_aSubFile = new SubFile(App.Singleton.AppInstanceGuid);
				result = m_aSubFile.Create(m_sFilePath, 4096, sPassword, WalletManager.WalletTypeGuid, WalletManager.WalletSecurityFlags, SubFileCipher.AES256GCM);
				if (result == SubFileResult.Success)
				{
					_UpdateCorrectPassword(sPassword);
					_FillCache(m_aSubFile);
				}
				else
				{
					if (m_aSubFile.LastException != null)
					{
						App.Singleton.Logging.Exception(m_aSubFile.LastException, "WalletInfo.Create");
					}
					StopUsing();
					if (result == SubFileResult.WrongPasswordOrCorrupt)
					{
						_UpdateWrongPassword();
					}
				}
				m_aManager.InvokeWalletListChanged(this);
			}
			return result;
		}

		/// <summary>
		/// Refuses with TooManyFailedLogins while the failure count is at the penalty limit and the
		/// last failure is newer than the penalty window. The order matters: backup first, then a
		/// working copy, then Select and password check, so the original stays untouched until
		/// Close copies the working copy back. A Select failure returns early without notifying
		/// listeners.
		/// </summary>
		public SubFileResult Open(string sPassword)
		{
			if (AttributesFile.ConsecutiveLoginFailures >= WalletManager.WalletPenaltyAttempts && (DateTime.Now - AttributesFile.LastLoginFailure).TotalSeconds < (double)WalletManager.WalletPenaltySeconds)
			{
				return SubFileResult.TooManyFailedLogins;
			}
			SubFileResult result = StartUsing();
			if (result == SubFileResult.Success)
			{
				m_aManager.BackupWallet(this);
				m_aSubFile = new SubFile(App.Singleton.AppInstanceGuid);
				string sOpenFilePath = m_sFilePath;
				string sWorkingFilePath = _CreateWorkingFile();
				if (!string.IsNullOrEmpty(sWorkingFilePath))
				{
					sOpenFilePath = sWorkingFilePath;
				}
				result = m_aSubFile.Select(sOpenFilePath, false);
				if (result != SubFileResult.Success)
				{
					if (m_aSubFile.LastException != null)
					{
						App.Singleton.Logging.Exception(m_aSubFile.LastException, "WalletInfo.Open");
					}
					StopUsing();
					_RemoveWorkingFile();
					return result;
				}
				result = m_aSubFile.Open(sPassword);
				if (result == SubFileResult.Success)
				{
					_UpdateCorrectPassword(sPassword);
					_FillCache(m_aSubFile);
				}
				else
				{
					if (m_aSubFile.LastException != null)
					{
						App.Singleton.Logging.Exception(m_aSubFile.LastException, "WalletInfo.Open");
					}
					StopUsing();
					if (result == SubFileResult.WrongPasswordOrCorrupt)
					{
						_UpdateWrongPassword();
					}
					_RemoveWorkingFile();
				}
			}
			m_aManager.InvokeWalletListChanged(this);
			return result;
		}

		/// <summary>
		/// Same flow as Open, but with no login-penalty check and no failure counting, and the
		/// backup is optional. A wrong or expired token for the TouchID usage also erases the
		/// stored biometric key, so CanOpenTouchID becomes false afterwards.
		/// </summary>
		public SubFileResult OpenWithToken(string sTokenUsageID, byte[] vbToken, bool fBackup)
		{
			SubFileResult result = StartUsing();
			if (result == SubFileResult.Success)
			{
				if (fBackup)
				{
					m_aManager.BackupWallet(this);
				}
				m_aSubFile = new SubFile(App.Singleton.AppInstanceGuid);
				string sOpenFilePath = m_sFilePath;
				string sWorkingFilePath = _CreateWorkingFile();
				if (!string.IsNullOrEmpty(sWorkingFilePath))
				{
					sOpenFilePath = sWorkingFilePath;
				}
				result = m_aSubFile.Select(sOpenFilePath, false);
				if (result != SubFileResult.Success)
				{
					if (m_aSubFile.LastException != null)
					{
						App.Singleton.Logging.Exception(m_aSubFile.LastException, "WalletInfo.OpenWithToken");
					}
					StopUsing();
					_RemoveWorkingFile();
					return result;
				}
				result = m_aSubFile.OpenWithToken(vbToken, sTokenUsageID);
				if (result == SubFileResult.Success)
				{
					_FillCache(m_aSubFile);
				}
				else
				{
					if (m_aSubFile.LastException != null)
					{
						App.Singleton.Logging.Exception(m_aSubFile.LastException, "WalletInfo.OpenWithToken");
					}
					StopUsing();
					if (sTokenUsageID == "TouchID" && result == SubFileResult.WrongOrExpiredToken)
					{
						TouchKey.EraseTouchKey(TouchKeyName);
					}
					_RemoveWorkingFile();
				}
			}
			m_aManager.InvokeWalletListChanged(this);
			return result;
		}

		/// <summary>
		/// If the wallet is already open, the token is issued and the file stays open. Otherwise it
		/// is opened with the password, the token is issued, and the wallet is closed again; that
		/// Close can copy a working file back and update the modified time. The cache is refreshed
		/// so HasToken reflects the new token.
		/// </summary>
		public SubFileResult IssueToken(string sPassword, string sTokenUsageID, out byte[] vbToken)
		{
			SubFileResult result = SubFileResult.FileInUse;
			vbToken = null;
			if (m_aSubFile != null && m_aSubFile.State == SubFileState.Open)
			{
				vbToken = m_aSubFile.IssueToken(sTokenUsageID);
				_FillCache(m_aSubFile);
				result = SubFileResult.Success;
			}
			else
			{
				result = Open(sPassword);
				if (result == SubFileResult.Success)
				{
					vbToken = m_aSubFile.IssueToken(sTokenUsageID);
					_FillCache(m_aSubFile);
					Close();
				}
			}
			return result;
		}

		/// <summary>
		/// Calls RevokeTokens, which takes no usage ID, so sTokenUsageID does not affect what is
		/// revoked here. It opens and closes the wallet only when it is not already open.
		/// </summary>
		public SubFileResult RevokeToken(string sPassword, string sTokenUsageID)
		{
			SubFileResult result;
			if (m_aSubFile != null && m_aSubFile.State == SubFileState.Open)
			{
				m_aSubFile.RevokeTokens();
				_FillCache(m_aSubFile);
				result = SubFileResult.Success;
			}
			else
			{
				result = Open(sPassword);
				if (result == SubFileResult.Success)
				{
					m_aSubFile.RevokeTokens();
					_FillCache(m_aSubFile);
					Close();
				}
			}
			return result;
		}

		public bool HasToken()
		{
			_EnsureCache();
			return m_fHasToken;
		}

		/// <summary>
		/// WasChanged is read before StopUsing disposes the SubFile and clears the field. The
		/// modified time is set only for changed wallets, and then the working copy replaces the
		/// original.
		/// </summary>
		public void Close()
		{
			bool fWasChanged = false;
			if (m_aSubFile != null)
			{
				fWasChanged = m_aSubFile.WasChanged;
			}
			StopUsing();
			if (fWasChanged)
			{
				SetModifiedTime(default(DateTime));
			}
			_MoveWorkingFileToOriginal();
			m_aManager.InvokeWalletListChanged(this);
		}

		/// <summary>
		/// Returns false without closing when nothing is open; otherwise the wallet is always
		/// closed, whatever the password-change result.
		/// </summary>
		public bool ChangePasswordAndClose(string sNewPassword)
		{
			if (m_aSubFile == null)
			{
				return false;
			}
			SubFileResult result = m_aSubFile.ChangePassword(sNewPassword, WalletManager.WalletSecurityFlags);
			if (result == SubFileResult.Success)
			{
				_UpdateCorrectPassword(sNewPassword);
			}
			else if (result == SubFileResult.WrongPasswordOrCorrupt)
			{
				_UpdateWrongPassword();
			}
			Close();
			return result == SubFileResult.Success;
		}

		/// <summary>
		/// Refuses when AppFileLock reports lock information for the path. The settings file goes
		/// first and the field is cleared, so later attribute access starts from a new file.
		/// </summary>
		public bool Delete()
		{
			bool fSuccess;
			if (AppFileLock.ObtainLockInfo(m_sFilePath) != null)
			{
				fSuccess = false;
			}
			else
			{
				DeleteSettingsFile();
				m_aAttributesFile = null;
				if (File.Exists(m_sFilePath))
				{
					File.Delete(m_sFilePath);
				}
				fSuccess = true;
			}
			return fSuccess;
		}

		/// <summary>
		/// Fails when lock info exists for the path. The backup list is read before the path
		/// changes, because the lookup receives this instance. File.Move throws if the target name
		/// already exists. The settings file is moved only if it has been loaded, and each backup
		/// is renamed to match.
		/// </summary>
		public bool Rename(string sNewFileName)
		{
			bool fSuccess;
			if (AppFileLock.ObtainLockInfo(m_sFilePath) != null)
			{
				fSuccess = false;
			}
			else
			{
				WalletBackupInfo[] aBackupInfos = m_aManager.GetBackupInfoList(this);
				string sNewFilePath = Path.Combine(Path.GetDirectoryName(m_sFilePath), sNewFileName);
				File.Move(m_sFilePath, sNewFilePath);
				m_sFilePath = sNewFilePath;
				if (m_aAttributesFile != null)
				{
					m_aAttributesFile.MoveSettingsFile(sNewFilePath);
				}
				foreach (WalletBackupInfo aBackupInfo in aBackupInfos)
				{
					aBackupInfo.MoveBackup(m_aManager.BackupPath, sNewFileName);
				}
				fSuccess = true;
			}
			return fSuccess;
		}

		/// <summary>
		/// Copies the wallet into a sibling file with the "defrag" extension and swaps it in only
		/// when the copy reports a positive size. The source SubFile is disposed before the delete
		/// and move so the original is no longer held open. Exceptions are logged and leave Result
		/// as set so far; the finally block always releases the lock taken by StartUsing.
		/// </summary>
		public WalletDefragResult Defrag()
		{
			WalletDefragResult result = new WalletDefragResult(this);
			if (!IsWallet || !IsAvailable)
			{
				return result;
			}
			if (StartUsing() != SubFileResult.Success)
			{
				return result;
			}
			SubFile aSubFile = new SubFile(App.Singleton.AppInstanceGuid);
			try
			{
				string sOpenFilePath = FilePath;
				result.Result = aSubFile.Select(sOpenFilePath, true);
				if (result.Success)
				{
					string sBackupFilePath = Path.ChangeExtension(sOpenFilePath, "defrag");
					File.Delete(sBackupFilePath);
					result.SizeBefore = aSubFile.FileSize;
					result.SizeAfter = aSubFile.CopyTo(sBackupFilePath, 4096, true, true);
					aSubFile.Dispose();
					aSubFile = null;
					if (result.SizeAfter > 0)
					{
						File.Delete(sOpenFilePath);
						File.Move(sBackupFilePath, sOpenFilePath);
						SetModifiedTime(default(DateTime));
					}
				}
			}
			catch (Exception ex)
			{
				App.Singleton.Logging.Exception(ex, "WalletInfo.Defrag");
			}
			finally
			{
				if (aSubFile != null)
				{
					try
					{
						aSubFile.Dispose();
					}
					catch (Exception ex2)
					{
						App.Singleton.Logging.Exception(ex2, "WalletInfo.Defrag");
					}
					aSubFile = null;
				}
				StopUsing();
			}
			if (result.Success)
			{
				m_aManager.InvokeWalletListChanged(this);
			}
			return result;
		}

		/// <summary>
		/// Without a stored sync stamp, the local and cloud times are compared with a 3-second
		/// tolerance. Example: local 10:00:00 and remote 10:00:02 is InSync, while remote 10:00:05
		/// is LocalOutdated. With a stamp, each side counts as modified if it is newer than the
		/// stamp: neither gives InSync, only local gives RemoteOutdated, only remote gives
		/// LocalOutdated, and both give Conflict. A file in use or missing cloud listings gives
		/// Unknown.
		/// </summary>
		public WalletSyncState SyncState
		{
			get
			{
				WalletSyncState nSyncState;
				if (!m_aManager.CloudAvailable)
				{
					nSyncState = WalletSyncState.NoCloud;
				}
				else if (!m_aManager.CloudHaveFileInfos || InUse)
				{
					nSyncState = WalletSyncState.Unknown;
				}
				else
				{
					nSyncState = WalletSyncState.Unknown;
					bool fExists = IsAvailable;
					if (m_aCloudFile != null)
					{
						if (fExists)
						{
							DateTime tSyncTime = CloudSyncTime;
							if (tSyncTime == DateTime.MinValue)
							{
								DateTime tLocalTime = ModifiedTime;
								DateTime tRemoteTime = m_aCloudFile.Modified;
								if (Math.Abs((tRemoteTime - tLocalTime).TotalSeconds) <= 3.0)
								{
									nSyncState = WalletSyncState.InSync;
								}
								else if (tLocalTime < tRemoteTime)
								{
									nSyncState = WalletSyncState.LocalOutdated;
								}
								else if (tLocalTime > tRemoteTime)
								{
									nSyncState = WalletSyncState.RemoteOutdated;
								}
							}
							else
							{
								bool fLocalModified = ModifiedTime > tSyncTime;
								bool fRemoteModified = m_aCloudFile.Modified > tSyncTime;
								if (!fLocalModified && !fRemoteModified)
								{
									nSyncState = WalletSyncState.InSync;
								}
								else if (fLocalModified && !fRemoteModified)
								{
									nSyncState = WalletSyncState.RemoteOutdated;
								}
								else if (!fLocalModified & fRemoteModified)
								{
									nSyncState = WalletSyncState.LocalOutdated;
								}
								else
								{
									nSyncState = WalletSyncState.Conflict;
								}
							}
						}
						else
						{
							nSyncState = WalletSyncState.RemoteOnly;
						}
					}
					else if (fExists)
					{
						nSyncState = WalletSyncState.LocalOnly;
					}
				}
				return nSyncState;
			}
		}

		/// <summary>
		/// Maps each sync state to its display label; an unmatched value yields null.
		/// </summary>
		public string SyncStateText
		{
			get
			{
				string sText = null;
				WalletSyncState nSyncState = SyncState;
				switch (nSyncState)
				{
				case WalletSyncState.NoCloud:
					sText = Txt.Get("WalletInfo_SyncStateNoCloud");
					break;
				case WalletSyncState.LocalOnly:
					sText = Txt.Get("WalletInfo_SyncStateLocalOnly");
					break;
				case WalletSyncState.RemoteOutdated:
					sText = Txt.Get("WalletInfo_SyncStateRemoteOutdated");
					break;
				case WalletSyncState.LocalOutdated:
					sText = Txt.Get("WalletInfo_SyncStateLocalOutdated");
					break;
				case WalletSyncState.RemoteOnly:
					sText = Txt.Get("WalletInfo_SyncStateRemoteOnly");
					break;
				case WalletSyncState.InSync:
					sText = Txt.Get("WalletInfo_SyncStateInSync");
					break;
				case WalletSyncState.Conflict:
					sText = Txt.Get("WalletInfo_SyncStateConflict");
					break;
				case WalletSyncState.Unknown:
					sText = Txt.Get("WalletInfo_SyncStateUnknown");
					break;
				}
				return sText;
			}
		}

		/// <summary>
		/// Only states that need user action get a message; InSync, NoCloud and Unknown return
		/// null.
		/// </summary>
		public string SyncMessageText
		{
			get
			{
				string sText = null;
				WalletSyncState nSyncState = SyncState;
				switch (nSyncState)
				{
				case WalletSyncState.LocalOnly:
					sText = Txt.Get("WalletInfo_SyncMessageText_LocalOnly");
					break;
				case WalletSyncState.RemoteOnly:
					sText = Txt.Get("WalletInfo_SyncMessageText_RemoteOnly");
					break;
				case WalletSyncState.LocalOutdated:
					sText = Txt.Get("WalletInfo_SyncMessageText_LocalOutdated");
					break;
				case WalletSyncState.RemoteOutdated:
					sText = Txt.Get("WalletInfo_SyncMessageText_RemoteOutdated");
					break;
				case WalletSyncState.Conflict:
					sText = Txt.Get("WalletInfo_SyncMessageText_Conflict");
					break;
				}
				return sText;
			}
		}

		/// <summary>
		/// Starts from Danger, so every state other than LocalOutdated and Conflict, including
		/// InSync, reports Danger.
		/// </summary>
		public FormMessageStyle SyncMessageStyle
		{
			get
			{
				FormMessageStyle nStyle = FormMessageStyle.Danger;
				WalletSyncState nSyncState = SyncState;
				switch (nSyncState)
				{
				case WalletSyncState.LocalOutdated:
				case WalletSyncState.Conflict:
					nStyle = FormMessageStyle.Warning;
					break;
				case WalletSyncState.LocalOnly:
				case WalletSyncState.RemoteOutdated:
					nStyle = FormMessageStyle.Danger;
					break;
				}
				return nStyle;
			}
		}

		/// <summary>
		/// States with a newer or only cloud copy offer Download, states with a newer or only local
		/// copy offer Upload, and Conflict offers both.
		/// </summary>
		public WalletSyncButtons SyncMessageButtons
		{
			get
			{
				WalletSyncButtons nButtons = WalletSyncButtons.None;
				WalletSyncState nSyncState = SyncState;
				switch (nSyncState)
				{
				case WalletSyncState.LocalOutdated:
				case WalletSyncState.RemoteOnly:
					nButtons = WalletSyncButtons.Download;
					break;
				case WalletSyncState.LocalOnly:
				case WalletSyncState.RemoteOutdated:
					nButtons = WalletSyncButtons.Upload;
					break;
				case WalletSyncState.Conflict:
					nButtons = (WalletSyncButtons.Upload | WalletSyncButtons.Download);
					break;
				}
				return nButtons;
			}
		}

		/// <summary>
		/// The local helper drops null or empty texts, so the array holds only lines that have
		/// content; the full path is added only for wallets outside the wallet folder.
		/// </summary>
		public string[] InfoTexts
		{
			get
			{
				List<string> vsInfoTexts = new List<string>();
				void _Add(string s)
				{
					if (!string.IsNullOrEmpty(s))
					{
						vsInfoTexts.Add(s);
					}
				}

				_Add(LocalInfoText);
				_Add(CloudInfoText);
				if (IsExternal)
				{
					_Add(FilePath);
				}
				return vsInfoTexts.ToArray();
			}
		}

		private string LocalInfoText
		{
			get
			{
				string sText;
				if (InUse)
				{
					sText = Txt.Get("WalletInfo_InUse");
				}
				else if (SyncState == WalletSyncState.InSync)
				{
					sText = Txt.Format("WalletInfo_Modified", new object[]
					{
						LocalModifiedTimeText
					});
				}
				else
				{
					sText = Txt.Format("WalletInfo_ModifiedLocal", new object[]
					{
						LocalModifiedTimeText
					});
				}
				return sText;
			}
		}

		/// <summary>
		/// Returns null while in use or when no cloud is configured. Outdated and conflict states
		/// add the last sync time on a second line under the cloud time.
		/// </summary>
		private string CloudInfoText
		{
			get
			{
				string sText = null;
				if (!InUse)
				{
					WalletSyncState nSyncState = SyncState;
					switch (nSyncState)
					{
					case WalletSyncState.NoCloud:
						sText = null;
						break;
					case WalletSyncState.LocalOnly:
					case WalletSyncState.InSync:
					case WalletSyncState.Unknown:
						sText = SyncStateText;
						break;
					case WalletSyncState.RemoteOutdated:
					case WalletSyncState.LocalOutdated:
					case WalletSyncState.Conflict:
						sText = Txt.Format("WalletInfo_ModifiedCloud", new object[]
						{
							RemoteModifiedTimeText
						});
						sText = sText + Environment.NewLine + Txt.Format("WalletInfo_CloudSyncTime", new object[]
						{
							CloudSyncTimeText
						});
						break;
					case WalletSyncState.RemoteOnly:
						sText = Txt.Format("WalletInfo_ModifiedCloud", new object[]
						{
							RemoteModifiedTimeText
						});
						break;
					default:
						sText = SyncStateText;
						break;
					}
				}
				return sText;
			}
		}

		/// <summary>
		/// The wallet's file GUID as text is the key name for the stored biometric token; null when
		/// the GUID is empty, for example when the file cannot be selected.
		/// </summary>
		public string TouchKeyName
		{
			get
			{
				Guid g = FileGuid;
				string result;
				if (!(g == Guid.Empty))
				{
					result = g.ToString();
				}
				else
				{
					result = null;
				}
				return result;
			}
		}

		public string LoginTouchKeyDescription
		{
			get
			{
				string result;
				if (TouchKey.BiometricType == BiometricType.FaceID)
				{
					result = Txt.Get("WalletInfo_FaceLogin");
				}
				else
				{
					result = Txt.Get("WalletInfo_FingerprintLogin");
				}
				return result;
			}
		}

		/// <summary>
		/// A platform-supplied biometric name is used when present; otherwise the text is chosen by
		/// type, with TouchID using fingerprint wording, FaceID face wording, and others generic
		/// wording. Activate or deactivate follows CanOpenTouchID.
		/// </summary>
		public string ManageTouchKeyCaption
		{
			get
			{
				bool fCanOpenTouchID = CanOpenTouchID();
				string sBiometricName = TouchKey.BiometricName;
				string result;
				if (!string.IsNullOrEmpty(sBiometricName))
				{
					if (fCanOpenTouchID)
					{
						result = Txt.Format("WalletInfo_DeactivateBiometricLoginWithName", new object[]
						{
							sBiometricName
						});
					}
					else
					{
						result = Txt.Format("WalletInfo_ActivateBiometricLoginWithName", new object[]
						{
							sBiometricName
						});
					}
				}
				else
				{
					BiometricType biometricType = TouchKey.BiometricType;
					if (biometricType != BiometricType.TouchID)
					{
						if (biometricType == BiometricType.FaceID)
						{
							if (fCanOpenTouchID)
							{
								result = Txt.Get("WalletInfo_DeactivateFaceLogin");
							}
							else
							{
								result = Txt.Get("WalletInfo_ActivateFaceLogin");
							}
						}
						else if (fCanOpenTouchID)
						{
							result = Txt.Get("WalletInfo_DeactivateBiometricLogin");
						}
						else
						{
							result = Txt.Get("WalletInfo_ActivateBiometricLogin");
						}
					}
					else if (fCanOpenTouchID)
					{
						result = Txt.Get("WalletInfo_DeactivateFingerprintLogin");
					}
					else
					{
						result = Txt.Get("WalletInfo_ActivateFingerprintLogin");
					}
				}
				return result;
			}
		}

		/// <summary>
		/// InvalidHandle means no key name could be derived. If the token was issued but could not
		/// be stored, it is revoked again and a FaceID or TouchID failure is reported by biometric
		/// type.
		/// </summary>
		public SubFileResult ActivateTouchID(string sPassword)
		{
			SubFileResult result;
			string sTouchKeyName = TouchKeyName;
			if (sTouchKeyName == null)
			{
				result = SubFileResult.InvalidHandle;
			}
			else
			{
				byte[] vbToken;
				result = IssueToken(sPassword, "TouchID", out vbToken);
				if (result == SubFileResult.Success)
				{
					if (!TouchKey.StoreTouchKey(sTouchKeyName, vbToken))
					{
						RevokeToken(sPassword, "TouchID");
						if (TouchKey.BiometricType == BiometricType.FaceID)
						{
							result = SubFileResult.FaceIDFailure;
						}
						else
						{
							result = SubFileResult.TouchIDFailure;
						}
					}
					m_aManager.InvokeWalletListChanged(this);
				}
			}
			return result;
		}

		/// <summary>
		/// The stored key is erased only after revocation succeeds, so a failed password leaves
		/// both the token and the key in place.
		/// </summary>
		public SubFileResult RevokeTouchID(string sPassword)
		{
			SubFileResult result;
			string sTouchKeyName = TouchKeyName;
			if (sTouchKeyName == null)
			{
				result = SubFileResult.InvalidHandle;
			}
			else
			{
				result = RevokeToken(sPassword, "TouchID");
				if (result == SubFileResult.Success)
				{
					TouchKey.EraseTouchKey(sTouchKeyName);
					m_aManager.InvokeWalletListChanged(this);
				}
			}
			return result;
		}

		/// <summary>
		/// The password change runs only after biometric unlock opens the wallet;
		/// ChangePasswordAndClose closes it whatever the outcome.
		/// </summary>
		public void ChangePasswordByTouchID(string sNewPassword, Action<WalletInfo> fnSuccessCallback = null, Action<string> fnErrorCallback = null)
		{
			_OpenWithTouchID(Txt.Get("WalletInfo_ConfirmPasswordChange"), delegate(WalletInfo aWallet)
			{
				if (ChangePasswordAndClose(sNewPassword))
				{
					Action<WalletInfo> fnSuccessCallback2 = fnSuccessCallback;
					if (fnSuccessCallback2 != null)
					{
						fnSuccessCallback2(this);
					}
				}
				else
				{
					Action<string> fnErrorCallback2 = fnErrorCallback;
					if (fnErrorCallback2 != null)
					{
						fnErrorCallback2(Txt.Get("WalletInfo_FailChangePassword"));
					}
				}
			}, fnErrorCallback);
		}

		public void OpenWithTouchID(Action<WalletInfo> fnSuccessCallback = null, Action<string> fnErrorCallback = null)
		{
			// A wallet with the default name gets the generic prompt; any other wallet's prompt
			// includes its name.
			string sPrompt = (WalletName == WalletManager.WalletDefaultName) ? Txt.Get("WalletInfo_OpenWithTouchID") : Txt.Format("WalletInfo_OpenWithTouchIDWithName", new object[]
			{
				WalletName
			});
			_OpenWithTouchID(sPrompt, fnSuccessCallback, fnErrorCallback);
		}

		/// <summary>
		/// All four checks must pass; HasToken may open the file briefly to fill the cache.
		/// </summary>
		public bool CanOpenTouchID()
		{
			string sTouchKeyName = TouchKeyName;
			return sTouchKeyName != null && HasToken() && TouchKey.HasBiometricAuthentication && TouchKey.HaveTouchKey(sTouchKeyName);
		}

		/// <summary>
		/// Uses the holder details captured by the last StartUsing only for FileInUse; every other
		/// code falls back to the manager's text.
		/// </summary>
		public string GetErrorMessage(SubFileResult nErrorCode)
		{
			string sErrorMessage;
			if (nErrorCode == SubFileResult.FileInUse && m_aConflictingLockInfo != null)
			{
				sErrorMessage = Txt.Format("WalletInfo_ErrorInUse", new object[]
				{
					m_aConflictingLockInfo.UserDisplayName,
					m_aConflictingLockInfo.UserName,
					m_aConflictingLockInfo.UserHostName
				});
			}
			else
			{
				sErrorMessage = WalletManager.GetErrorMessage(nErrorCode);
			}
			return sErrorMessage;
		}

		public override string ToString()
		{
			string sReturn = m_sFilePath;
			if (sReturn == null)
			{
				sReturn = string.Empty;
			}
			return sReturn;
		}

		internal CloudFile CloudFile
		{
			get
			{
				return m_aCloudFile;
			}
			set
			{
				m_aCloudFile = value;
			}
		}

		/// <summary>
		/// Clears cached GUID, token flag and modified time so the next reads consult the file
		/// again.
		/// </summary>
		internal void Refresh()
		{
			m_fCacheValid = false;
			m_tFileGuid = Guid.Empty;
			m_fHasToken = false;
			m_tModifiedTime = DateTime.MinValue;
		}

		internal void DeleteSettingsFile()
		{
			if (m_aAttributesFile != null)
			{
				m_aAttributesFile.DeleteSettingsFile();
			}
		}

		/// <summary>
		/// Prefers the already open SubFile; otherwise it selects a temporary one without a
		/// password. If Select fails, the cache stays invalid and the next call tries again.
		/// </summary>
		private void _EnsureCache()
		{
			if (!m_fCacheValid)
			{
				if (m_aSubFile != null)
				{
					_FillCache(m_aSubFile);
				}
				else if (IsWallet && IsAvailable)
				{
					using (SubFile aSubFile = new SubFile(App.Singleton.AppInstanceGuid))
					{
						if (aSubFile.Select(m_sFilePath, false) == SubFileResult.Success)
						{
							_FillCache(aSubFile);
						}
					}
				}
			}
		}

		private void _FillCache(SubFile aSubFile)
		{
			m_tFileGuid = aSubFile.FileGuid;
			m_fHasToken = aSubFile.HaveTokens();
			m_fCacheValid = true;
		}

		/// <summary>
		/// Stores the negation of SubUtil.IsAlfaNum for this password as the numeric flag while
		/// resetting the failure count.
		/// </summary>
		private void _UpdateCorrectPassword(string sPassword)
		{
			bool fNumericPassword = !SubUtil.IsAlfaNum(sPassword);
			AttributesFile.ResetLoginFailures(fNumericPassword);
		}

		private void _UpdateWrongPassword()
		{
			AttributesFile.AddLoginFailure();
		}

		private DateTime _GetLastFileModifiedTime()
		{
			DateTime tFileModified;
			if (!IsAvailable)
			{
				tFileModified = DateTime.MinValue;
			}
			else
			{
				tFileModified = File.GetLastWriteTimeUtc(m_sFilePath);
			}
			return tFileModified;
		}

		/// <summary>
		/// The biometric callbacks may arrive on another thread, so each one is sent synchronously
		/// back to the context captured here before opening the wallet or reporting an error. A
		/// null error text is not passed to the error callback. Listeners are notified when
		/// RetrieveTouchKey returns true.
		/// </summary>
		private void _OpenWithTouchID(string sPrompt, Action<WalletInfo> fnSuccessCallback = null, Action<string> fnErrorCallback = null)
		{
			string sTouchKeyName = TouchKeyName;
			if (sTouchKeyName != null)
			{
				SynchronizationContext aContext = SynchronizationContext.Current;
				if (TouchKey.RetrieveTouchKey(sTouchKeyName, sPrompt, delegate(byte[] vbTouchKey)
				{
					if (aContext != SynchronizationContext.Current)
					{
						aContext.Send(delegate(object _)
						{
							_OpenWithToken(vbTouchKey, fnSuccessCallback, fnErrorCallback);
						}, null);
					}
					else
					{
						_OpenWithToken(vbTouchKey, fnSuccessCallback, fnErrorCallback);
					}
				}, delegate(string sErrorText)
				{
					if (sErrorText != null && fnErrorCallback != null)
					{
						if (aContext != SynchronizationContext.Current)
						{
							aContext.Send(delegate(object _)
							{
								fnErrorCallback.Invoke(sErrorText);
							}, null);
						}
						else
						{
							fnErrorCallback.Invoke(sErrorText);
						}
					}
				}))
				{
					m_aManager.InvokeWalletListChanged(this);
				}
			}
		}

		/// <summary>
		/// Always makes a backup before opening, and turns a failure code into the manager's error
		/// message.
		/// </summary>
		private void _OpenWithToken(byte[] vbTouchKey, Action<WalletInfo> fnSuccessCallback, Action<string> fnErrorCallback)
		{
			SubFileResult nResult = OpenWithToken("TouchID", vbTouchKey, true);
			if (nResult == SubFileResult.Success)
			{
				if (fnSuccessCallback != null)
				{
					fnSuccessCallback(this);
				}
			}
			else if (fnErrorCallback != null)
			{
				fnErrorCallback(WalletManager.GetErrorMessage(nResult));
			}
		}

		/// <summary>
		/// Creates the working folder as a side effect; a null or empty WorkingPath disables
		/// working copies entirely.
		/// </summary>
		private string WorkingFilePath
		{
			get
			{
				string sWorkingFilePath;
				if (!string.IsNullOrEmpty(m_aManager.WorkingPath))
				{
					if (!Directory.Exists(m_aManager.WorkingPath))
					{
						Directory.CreateDirectory(m_aManager.WorkingPath);
					}
					sWorkingFilePath = Path.Combine(m_aManager.WorkingPath, FileName);
				}
				else
				{
					sWorkingFilePath = null;
				}
				return sWorkingFilePath;
			}
		}

		/// <summary>
		/// Returns null, so the caller opens the original, when working copies are disabled or the
		/// original is missing; any stale copy is overwritten.
		/// </summary>
		private string _CreateWorkingFile()
		{
			string sWorkingFilePath = WorkingFilePath;
			string result;
			if (string.IsNullOrEmpty(sWorkingFilePath))
			{
				result = null;
			}
			else if (!File.Exists(m_sFilePath))
			{
				result = null;
			}
			else
			{
				if (File.Exists(sWorkingFilePath))
				{
					File.Delete(sWorkingFilePath);
				}
				File.Copy(m_sFilePath, sWorkingFilePath);
				result = sWorkingFilePath;
			}
			return result;
		}

		/// <summary>
		/// Deletes the original before copying so File.Copy does not fail on an existing target,
		/// then removes the working copy. It does nothing when there is no working copy.
		/// </summary>
		private void _MoveWorkingFileToOriginal()
		{
			string sWorkingFilePath = WorkingFilePath;
			if (!string.IsNullOrEmpty(sWorkingFilePath) && File.Exists(sWorkingFilePath))
			{
				if (File.Exists(m_sFilePath))
				{
					File.Delete(m_sFilePath);
				}
				File.Copy(sWorkingFilePath, m_sFilePath);
				File.Delete(sWorkingFilePath);
			}
		}

		private void _RemoveWorkingFile()
		{
			string sWorkingFilePath = WorkingFilePath;
			if (!string.IsNullOrEmpty(sWorkingFilePath) && File.Exists(sWorkingFilePath))
			{
				File.Delete(sWorkingFilePath);
			}
		}

		/// <summary>
		/// Wallet files sort before other files, then by file name, then by full path, all
		/// case-insensitive. A non-WalletInfo argument throws InvalidCastException, and null throws
		/// NullReferenceException because aOther is always dereferenced.
		/// </summary>
		public int CompareTo(object aObject)
		{
			WalletInfo aOther = (WalletInfo)aObject;
			int nResult;
			if (IsWallet && !aOther.IsWallet)
			{
				nResult = -1;
			}
			else if (!IsWallet && aOther.IsWallet)
			{
				nResult = 1;
			}
			else
			{
				nResult = string.Compare(FileName, aOther.FileName, StringComparison.InvariantCultureIgnoreCase);
				if (nResult == 0)
				{
					nResult = string.Compare(FilePath, aOther.FilePath, StringComparison.InvariantCultureIgnoreCase);
				}
			}
			return nResult;
		}
	}
}
