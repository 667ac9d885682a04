using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Galvira.Forms;
using Galvira.AppBase;
using Galvira.Cloud;
using Galvira.SubFileSystem;
using Galvira.Biometric;

namespace Galvira.Swat
{
	////////////////////////////////////////////////////////////////////////////////////////////////////
	//
	//	WalletInfo
	//

	public sealed class WalletInfo : IComparable
	{
		////////////////////////////////////////////////////////////////////////////////////////////////
		//
		//	WalletInfo.cs
		//
		
		// The WalletInfo class encapsulates information about one particular wallet.

		private const string TOKENUSAGE_TOUCHID = "TouchID";
		private const int CLUSTERSIZE = 512;
		private const int PASSITERATIONS = 0;

		// Two modified times that differ by no more than this are considered equal.
		private const int GLITCHSECONDS = 12;

		// This reference back to the manager, for accessing global features and controlling events.
		private WalletManager m_aManager;

		// The full path to the wallet file.
		private string m_sFilePath;

		// If this wallet is from the cloud, here is the CloudFile with the details.
		private CloudFile m_aCloudFile;

		// Our persistent filesystem in which we store extra info that we need about a wallet.
		private WalletAttributesFile m_aAttributesFile;

		// If non-null, we have this wallet open.
		private SubFile m_aSubFile;

		// When we're using the wallet (so we have SubFile and/or AppLock objects open), we make
		// sure other instances of this app don't mess with the wallet or what's using the wallet.
		private AppFileLock m_aLock;
		private AppFileLockInfo m_aConflictingLockInfo;

		// We use a cache of info from the open file because it's expensive to go get it all every
		// time someone asks for some random thing. It must be cleared after any operation that
		// changes the values inside the cache.
		private bool m_fCacheValid;
		private Guid m_tFileGuid;
		private bool m_fHasToken;

		// Cache this because it's expensive to get it, and we need it fairly often.
		// Initialize it to DateTime.MinValue when we need to refresh.
		private DateTime m_tModifiedTime;


		////////////////////////////////////////////////////////////////////////////////////////////
		//
		//	WalletInfo
		//

		internal WalletInfo (WalletManager aManager,string sFilePath,WalletAttributesFile aSettingsFile=null)
		{
			// Instances are created on demand, so do as little here as possible.

			m_aManager = aManager;
			m_sFilePath = sFilePath;

			// We may eventually want to optimize the process of creating each new settings
			// file object, because it probably takes a while. Perhaps we could keep a pool
			// of inactive objects around.
			m_aAttributesFile = aSettingsFile ?? new WalletAttributesFile(aManager,sFilePath);
		}


		public WalletInfo Clone (string sFilePath)
		{
			return new WalletInfo(m_aManager,sFilePath,m_aAttributesFile);
		}


		internal static WalletInfo FromExternalFile (WalletManager aManager,string sExternalFilePath)
		{
			// Verify the reality of the file before we create and return a WalletInfo.

			WalletInfo aInfo = null;

			if (aManager.IsWalletFileName(sExternalFilePath) && File.Exists(sExternalFilePath))
			{
				aInfo = new WalletInfo(aManager,sExternalFilePath);
			}

			return aInfo;
		}


		// Create a WalletInfo object from a backup FileInfo.

		internal static WalletInfo FromBackupFile (WalletManager aManager,WalletBackupInfo aBackupFileInfo)
		{
			// Verify the reality of the file before we create and return a WalletInfo.

			WalletInfo aInfo = null;

			string sWalletFileName = aBackupFileInfo.WalletFileName;

			if (!string.IsNullOrEmpty(sWalletFileName))
			{
				aInfo = new WalletInfo(aManager,Path.Combine(aManager.WalletFilesPath,sWalletFileName));
			}

			return aInfo;
		}


		////////////////////////////////////////////////////////////////////////////////////////////
		//
		//	WalletInfo
		//

		// The filename and full path of the wallet file as known locally.
		// The local copy might have a different name from the copy stored in the cloud.

		public string FileName
		{
			get
			{
				return Path.GetFileName(m_sFilePath);
			}
		}


		// The full path of the wallet file.
		// For cloud wallets, this is a local filename inside our own Documents folder.

		public string FilePath
		{
			get
			{
				return m_sFilePath;
			}
		}


		// WalletName is the FileName without the extension, when the file has an extension we use.
		// So, when WalletManager.WalletFileExt is "wsx", then a file named "Fred.wsx" gets a
		// WalletName of "Fred", while a file named "Fred.swa" also gets a WalletName of "Fred.swa".
		// And finally, "Fred.swa.wsx" has a WalletName of "Fred.swa".

		public string WalletName
		{
			get
			{
				if (string.IsNullOrEmpty(m_sFilePath))
				{
					return null;
				}

				if (m_aManager.IsWalletFileName(m_sFilePath))
				{
					return Path.GetFileNameWithoutExtension(m_sFilePath);
				}

				return Path.GetFileName(m_sFilePath);
			}
		}


		// Last modified time of the local file.

		public DateTime ModifiedTime
		{
			get
			{
				if (m_tModifiedTime == DateTime.MinValue)
				{
					// Get and save the real modified time from the file.

					// Sadly, .NET can't get macOS file metadata info, from the Documents folder
					// at least, so we often get the time back wrong. We need to compare the actual
					// file's value with a persistent value we stored in the settings file and try
					// to determine whether we should accept that is incorrect.
					// We define glitching to be when the two different times differ by more than
					// 12 seconds in either direction. That seems to cover all of the cases, good or
					// bad.
					// Example failing times from the debugger after the order change, seconds
					// after midnight:
					//		00:08:00	we fall forward out of midnight, daylight time starts again
					//  	00:00:48	we fall back into midnight, standard time starts again

					DateTime tFileModifiedTime = _GetLastFileModifiedTime();
					DateTime tSettingsFileModifiedTime = AttributesFile.ModifiedTime;

					if (tFileModifiedTime > tSettingsFileModifiedTime.AddSeconds(GLITCHSECONDS))
					{
						// The file was changed after the time we recorded, so adopt the file's
						// time and remember it in the settings file.
						m_tModifiedTime = tFileModifiedTime;
						AttributesFile.ModifiedTime = m_tModifiedTime;
					}
					else
					{
						m_tModifiedTime = tSettingsFileModifiedTime;
					}
				}
				return m_tModifiedTime;
			}
		}


		// Lazily create the settings file when needed because it's a couple of extra file opens.

		private WalletAttributesFile AttributesFile
		{
			get
			{
				if (m_aAttributesFile == null)
				{
					m_aAttributesFile = new WalletAttributesFile(m_aManager,m_sFilePath);
				}
				return m_aAttributesFile;
			}
		}


		// Sets the time to correspond physically to an actual file change.
		// That way, our process to examine the wallet directory for changes won't
		// waste time chasing down tiny differences.

		internal void SetModifiedTime (DateTime tModifiedTime=default(DateTime))
		{
			if (tModifiedTime == DateTime.MinValue)
			{
				m_tModifiedTime = DateTime.UtcNow;
			}
			else
			{
				m_tModifiedTime = tModifiedTime.ToUniversalTime();
			}

			try
			{
				if (IsAvailable)
				{
					File.SetLastWriteTimeUtc(FilePath,m_tModifiedTime);
				}
			}
			catch (Exception e)
			{
				App.Singleton.Logging.Exception(e,"SetModifiedTime");
			}
			
			AttributesFile.ModifiedTime = m_tModifiedTime;
		}


		// Returns the last time the local file was modified.

		public string LocalModifiedTimeText
		{
			get
			{
				DateTime t = ModifiedTime;
				if (t == DateTime.MinValue)
				{
					return Txt.Get("WalletInfo_NoDate");
				}
				t = t.ToLocalTime();
				return t.ToShortDateString() + " " + t.ToLongTimeString();
			}
		}


		// Returns the last time the remote file was modified, as of the last time
		// we enquired about the cloud file list.

		public string RemoteModifiedTimeText
		{
			get
			{
				if (m_aCloudFile != null)
				{
					DateTime t = m_aCloudFile.Modified;
					if (t == DateTime.MinValue)
					{
						return Txt.Get("WalletInfo_NoDate");
					}
					t = t.ToLocalTime();
					return t.ToShortDateString() + " " + t.ToLongTimeString();
				}

				return Txt.Get("WalletInfo_SyncStateLocalOnly");
			}
		}


		// Update the stored cloud sync time for the current time in UTC format.

		internal void UpdateCloudSync (string sCloudName,DateTime tCloudSyncTime)
		{
			if (tCloudSyncTime == DateTime.MinValue)
			{
				tCloudSyncTime = DateTime.UtcNow;
			}
			AttributesFile.UpdateCloudSync(sCloudName,tCloudSyncTime);
		}


		// Returns the last time the local file was synced, as stored in the file's
		// attributes. The returned time is UTC.

		internal DateTime CloudSyncTime
		{
			get
			{
				DateTime t = DateTime.MinValue;
				string sCloudName = m_aManager.Cloud?.Name;
				if (!string.IsNullOrEmpty(sCloudName))
				{
					t = AttributesFile.GetCloudSync(sCloudName);
				}
				return t;
			}
		}


		// Returns the last time the local file was synced, as a display string.

		internal string CloudSyncTimeText
		{
			get
			{
				DateTime t = CloudSyncTime;
				if (t == DateTime.MinValue)
				{
					return Txt.Get("WalletInfo_NoDate");
				}
				t = t.ToLocalTime();
				return t.ToShortDateString() + " " + t.ToLongTimeString();
			}
		}


		// True if our wallet file is available.

		public bool IsAvailable
		{
			get
			{
				try
				{
					return !string.IsNullOrEmpty(m_sFilePath) &&
						Directory.Exists(Path.GetDirectoryName(m_sFilePath)) &&
						File.Exists(m_sFilePath);
				}
				catch
				{
					return false;
				}
			}
		}


		// True if we know this wallet file is part of the cloud.

		public bool IsCloudFile
		{
			get
			{
				return m_aCloudFile != null;
			}
		}


		// True if this is a wallet file we opened from some folder other than our normal
		// collection of wallets. This info is used by the application's UI for various
		// features, and isn't necessarily crypto-relevant.

		public bool IsExternal
		{
			get
			{
				return string.Compare(Path.GetDirectoryName(m_sFilePath),
					m_aManager.WalletFilesPath,StringComparison.OrdinalIgnoreCase) != 0;
			}
		}


		// True if this wallet has any backups.

		public bool HasBackups
		{
			get
			{
				WalletBackupInfo[] vaBackupInfos = m_aManager.GetBackupInfoList(this);
				return vaBackupInfos != null && vaBackupInfos.Length > 0;
			}
		}


		// True if this wallet has all needed interprocess locks to indicate in-use.

		public bool InUse
		{
			get
			{
				return m_aSubFile != null || m_aLock != null;
			}
		}


		// Obtain the interprocess locks needed for finding out if the wallet is
		// already in use. Also remove the working file, if any. Any temporary
		// files left over in the working path have to be deleted before the file
		// could be retrieved or copied again.

		public bool StartUsing()
		{
			// Always let sandboxed apps do whatever interprocess locking they want to.
			// If we're not sandboxed, ensure that no other instances of the app are
			// changing the Documents folder content while this instance is doing so.

			// DON'T try to take a lock away from yourself...

			if (App.Singleton.AppSandboxed)
			{
				return true;
			}

			if (m_aLock == null)
			{
				_RemoveWorkingFile();

				m_aLock = AppFileLock.ObtainLock(m_sFilePath,out m_aConflictingLockInfo);
				return m_aLock != null;
			}

			return false;
		}


		// When we're finished with a wallet, we close it if it's open and release
		// any existing interprocess locks.

		public void StopUsing()
		{
			if (m_aSubFile != null)
			{
				try
				{
					m_aSubFile.Dispose();
				}
				catch (Exception e)
				{
					App.Singleton.Logging.Exception(e,"WalletInfo.StopUsing()");
				}
				m_aSubFile = null;
			}

			if (m_aLock != null)
			{
				m_aLock.ReleaseLock();
				m_aLock = null;
			}
		}


		// True if the file is a wallet file (as opposed to a backup file).

		public bool IsWallet
		{
			get
			{
				return m_aManager.IsWalletFileName(m_sFilePath);
			}
		}


		// The wallet's numeric password setting, which is not encrypted.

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


		// The current GUID associated with this wallet. It could be GUID.Empty for
		// a nonexistent or newly-created wallet (before it's ever opened). We cache
		// this Guid because we look it up a lot.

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


		// If anything goes wrong, the return code is non-zero, so Success means the
		// return code is zero.

		// This uses the password to open the file if it already exists, but doesn't
		// take the new wallet off the prospects list.

		public SubFileResult Create (string sPassword)
		{
			SubFileResult nFileResult = SubFileResult.InUse;

			if (StartUsing())
			{
				// It's okay to use the same SubFile object for multiple sequential operations.

				m_aSubFile = new SubFile(App.Singleton.AppInstanceGuid);

				// Create the new file with whatever password you know is correct.
				// Overwrites any existing file at that path.

				nFileResult = m_aSubFile.Create(m_sFilePath,CLUSTERSIZE,sPassword,
					WalletManager.WalletTypeGuid,
					WalletManager.WalletSecurityFlags,SubFileCipher.AES256);
				if (nFileResult == SubFileResult.Success)
				{
					_UpdateCorrectPassword(sPassword);
					_FillCache(m_aSubFile);
				}
				else
				{
					if (m_aSubFile.LastException != null)
					{
						App.Singleton.Logging.Exception(m_aSubFile.LastException,"WalletInfo.Create");
					}
					StopUsing();
					if (nFileResult == SubFileResult.WrongPassword)
					{
						_UpdateWrongPassword();
					}
				}
				m_aManager.InvokeWalletListChanged(this);
			}

			return nFileResult;
		}


		public SubFileResult Open (string sPassword)
		{
			// Require user to wait between attempts to open a file after they get the
			// password wrong some number of times.

			if (AttributesFile.ConsecutiveLoginFailures >= WalletManager.WalletPenaltyAttempts)
			{
				if ((DateTime.Now - AttributesFile.LastLoginFailure).TotalSeconds <
					WalletManager.WalletPenaltySeconds)
				{
					return WalletManager.SUBFILERESULT_LOGINPENALTY;
				}
			}

			SubFileResult nFileResult = SubFileResult.InUse;

			if (StartUsing())
			{
				m_aManager.BackupWallet(this);

				m_aSubFile = new SubFile(App.Singleton.AppInstanceGuid);

				string sOpenFilePath = m_sFilePath;

				string sWorkingFilePath = _CreateWorkingFile();
				if (!string.IsNullOrEmpty(sWorkingFilePath))
				{
					sOpenFilePath = sWorkingFilePath;
				}

				nFileResult = m_aSubFile.Select(sOpenFilePath);
				if (nFileResult != SubFileResult.Success)
				{
					if (m_aSubFile.LastException != null)
					{
						App.Singleton.Logging.Exception(m_aSubFile.LastException,"WalletInfo.Open");
					}
					StopUsing();
					_RemoveWorkingFile();
					return nFileResult;
				}

				nFileResult = m_aSubFile.Open(sPassword);
				if (nFileResult == SubFileResult.Success)
				{
					_UpdateCorrectPassword(sPassword);
					_FillCache(m_aSubFile);
				}
				else
				{
					if (m_aSubFile.LastException != null)
					{
						App.Singleton.Logging.Exception(m_aSubFile.LastException,"WalletInfo.Open");
					}
					StopUsing();
					if (nFileResult == SubFileResult.WrongPassword)
					{
						_UpdateWrongPassword();
					}
					_RemoveWorkingFile();
				}
			}

			m_aManager.InvokeWalletListChanged(this);

			return nFileResult;
		}


		public SubFileResult OpenWithToken (string sTokenUsageID,byte[] vbToken,bool fBackup)
		{
			SubFileResult nFileResult = SubFileResult.InUse;

			if (StartUsing())
			{
				if (fBackup)
				{
					m_aManager.BackupWallet(this);
				}

				m_aSubFile = new SubFile(App.Singleton.AppInstanceGuid);

				string sOpenPath = m_sFilePath;

				string sWorkingFilePath = _CreateWorkingFile();
				if (!string.IsNullOrEmpty(sWorkingFilePath))
				{
					sOpenPath = sWorkingFilePath;
				}

				nFileResult = m_aSubFile.Select(sOpenPath);
				if (nFileResult != SubFileResult.Success)
				{
					if (m_aSubFile.LastException != null)
					{
						App.Singleton.Logging.Exception(m_aSubFile.LastException,"WalletInfo.OpenWithToken");
					}
					StopUsing();
					_RemoveWorkingFile();
					return nFileResult;
				}

				nFileResult = m_aSubFile.OpenWithToken(vbToken,sTokenUsageID);
				if (nFileResult == SubFileResult.Success)
				{
					_FillCache(m_aSubFile);
				}
				else
				{
					if (m_aSubFile.LastException != null)
					{
						App.Singleton.Logging.Exception(m_aSubFile.LastException,"WalletInfo.OpenWithToken");
					}
					StopUsing();
					if (sTokenUsageID == TOKENUSAGE_TOUCHID)
					{
						if (nFileResult == SubFileResult.InvalidToken)
						{
							// The user removed TouchID registration from the file,
							// so get rid of our usage key allocation too.
							TouchKey.EraseTouchKey(TouchKeyName);
						}
					}
					_RemoveWorkingFile();
				}
			}

			m_aManager.InvokeWalletListChanged(this);

			return nFileResult;
		}


		public SubFileResult IssueToken (string sPassword,string sTokenUsageID,out byte[] vbToken)
		{
			SubFileResult nFileResult = SubFileResult.InUse;
			vbToken = null;

			if (m_aSubFile != null && m_aSubFile.State == SubFileState.Open)
			{
				vbToken = m_aSubFile.IssueToken(sTokenUsageID);
				_FillCache(m_aSubFile);
				nFileResult = SubFileResult.Success;
			}
			else
			{
				nFileResult = Open(sPassword);
				if (nFileResult == SubFileResult.Success)
				{
					vbToken = m_aSubFile.IssueToken(sTokenUsageID);
					_FillCache(m_aSubFile);
					Close();
				}
			}

			return nFileResult;
		}


		public SubFileResult RevokeToken (string sPassword,string sTokenUsageID)
		{
			SubFileResult nFileResult = SubFileResult.InUse;

			if (m_aSubFile != null && m_aSubFile.State == SubFileState.Open)
			{
				m_aSubFile.RevokeTokens();
				_FillCache(m_aSubFile);
				nFileResult = SubFileResult.Success;
			}
			else
			{
				nFileResult = Open(sPassword);
				if (nFileResult == SubFileResult.Success)
				{
					m_aSubFile.RevokeTokens();
					_FillCache(m_aSubFile);
					Close();
				}
			}

			return nFileResult;
		}


		public bool HasToken ()
		{
			// If the file is open, this is a cache access, so it won't fail.
			// If the file is not open, we access the file system to read only this wallet's GUID.
			_EnsureCache();
			return m_fHasToken;
		}


		public void Close ()
		{
			bool fWasChanged = false;

			if (m_aSubFile != null)
			{
				fWasChanged = m_aSubFile.WasChanged;
			}

			StopUsing();

			if (fWasChanged)
			{
				SetModifiedTime();
			}

			_MoveWorkingFileToOriginal();

			m_aManager.InvokeWalletListChanged(this);
		}


		// The file is presumed to be open already with the current password from SubFileSystem.
		// Change the password inside the file from the old password to the new password.
		// Even if the operation fails, the file might wind up in a transient state.

		public bool ChangePasswordAndClose (string sNewPassword)
		{
			if (m_aSubFile == null)
			{
				return false;
			}

			SubFileResult nFileResult = m_aSubFile.ChangePassword(sNewPassword,
				WalletManager.WalletSecurityFlags);
			if (nFileResult == SubFileResult.Success)
			{
				_UpdateCorrectPassword(sNewPassword);
			}
			else if (nFileResult == SubFileResult.WrongPassword)
			{
				_UpdateWrongPassword();
			}
			Close();

			return nFileResult == SubFileResult.Success;
		}


		public bool Delete ()
		{
			if (AppFileLock.ObtainLockInfo(m_sFilePath) != null)
			{
				// The wallet is in use. Sorry, pal.
				return false;
			}

			// Get rid of this wallet's directory settings file before the wallet.
			// The UI might want to use the wallet for a little while after it's been removed, and
			// if we get rid of the settings file first, then we revert instantly to the defaults
			// instead of getting interim access.

			DeleteSettingsFile();
			m_aAttributesFile = null;

			// The wallet could have a remote copy, but no local copy.

			if (File.Exists(m_sFilePath))
			{
				File.Delete(m_sFilePath);
			}

			return true;
		}


		public bool Rename (string sNewFileName)
		{
			if (AppFileLock.ObtainLockInfo(m_sFilePath) != null)
			{
				// The wallet is in use. Sorry, pal.
				return false;
			}

			WalletBackupInfo[] vaBackupInfos = m_aManager.GetBackupInfoList(this);

			string sNewFilePath = Path.Combine(Path.GetDirectoryName(m_sFilePath),sNewFileName);

			File.Move(m_sFilePath,sNewFilePath);
			m_sFilePath = sNewFilePath;

			// The wallet's current settings
			if (m_aAttributesFile != null)
			{
				m_aAttributesFile.MoveSettingsFile(sNewFilePath);
			}

			// All the wallet's backups
			foreach (WalletBackupInfo aBackupInfo in vaBackupInfos)
			{
				aBackupInfo.MoveBackup(m_aManager.BackupPath,sNewFileName);
			}

			return true;
		}


		public WalletDefragResult Defrag ()
		{
			var aResult = new WalletDefragResult(this);

			if (!IsWallet || !IsAvailable)
			{
				return aResult;
			}

			if (!StartUsing())
			{
				return aResult;
			}

			SubFile aSubFile = new SubFile(App.Singleton.AppInstanceGuid);
			try
			{
				string sWalletPath = FilePath;

				aResult.Result = aSubFile.Select(sWalletPath,true);
				if (aResult.Success)
				{
					string sDefragPath = Path.ChangeExtension(sWalletPath,"defrag");

					File.Delete(sDefragPath);

					aResult.SizeBefore = aSubFile.FileSize;
					aResult.SizeAfter = aSubFile.CopyTo(sDefragPath,CLUSTERSIZE,true,true);

					aSubFile.Dispose();
					aSubFile = null;

					if (aResult.SizeAfter > 0)
					{
						if (aResult.SizeAfter < aResult.SizeBefore)
						{
							File.Delete(sWalletPath);
							File.Move(sDefragPath,sWalletPath);

							SetModifiedTime();
						}
						else
						{
							File.Delete(sDefragPath);
						}
					}
				}
			}
			catch (Exception e)
			{
				App.Singleton.Logging.Exception(e,"WalletInfo.Defrag");
			}
			finally
			{
				if (aSubFile != null)
				{
					try
					{
						aSubFile.Dispose();
					}
					catch (Exception e2)
					{
						App.Singleton.Logging.Exception(e2,"WalletInfo.Defrag");
					}
					aSubFile = null;
				}
				StopUsing();
			}

			if (aResult.Success)
			{
				m_aManager.InvokeWalletListChanged(this);
			}

			return aResult;
		}


		////////////////////////////////////////////////////////////////////////////////////////////
		//
		//	WalletInfo
		//

		public WalletSyncState SyncState
		{
			get
			{
				if (!m_aManager.CloudAvailable)
				{
					return WalletSyncState.NoCloud;
				}

				if (!m_aManager.CloudHaveFileInfos || InUse)
				{
					return WalletSyncState.Unknown;
				}

				WalletSyncState nState = WalletSyncState.Unknown;

				bool fLocalAvailable = IsAvailable;

				if (m_aCloudFile != null)
				{
					if (fLocalAvailable)
					{
						// Cloud and local are both available.

						DateTime tCloudSyncTime = CloudSyncTime;
						if (tCloudSyncTime == DateTime.MinValue)
						{
							// Missing SYNC record. Let's evaluate and akshully look at dates.

							DateTime tLocalTime = ModifiedTime;
							DateTime tCloudTime = m_aCloudFile.Modified;

							// I hate all this sloppy glitching humans introduced into ordered time, so
							// let's allow some rational error here in case our file modified times are
							// actually different, just a bit, not millis.
							if (Math.Abs((tCloudTime-tLocalTime).TotalSeconds) <= GLITCHSECONDS)
							{
								nState = WalletSyncState.InSync;
							}
							else if (tLocalTime < tCloudTime)
							{
								nState = WalletSyncState.LocalOutdated;
							}
							else if (tLocalTime > tCloudTime)
							{
								nState = WalletSyncState.RemoteOutdated;
							}
						}
						else
						{
							// Local sync record known and stored.

							bool fLocalTimeChanged = ModifiedTime > tCloudSyncTime;
							bool fCloudTimeChanged = m_aCloudFile.Modified > tCloudSyncTime;

							if (!fLocalTimeChanged && !fCloudTimeChanged)
							{
								nState = WalletSyncState.InSync;
							}
							else if (fLocalTimeChanged && !fCloudTimeChanged)
							{
								nState = WalletSyncState.RemoteOutdated;
							}
							else if (!fLocalTimeChanged && fCloudTimeChanged)
							{
								nState = WalletSyncState.LocalOutdated;
							}
							else
							{
								nState = WalletSyncState.Conflict;
							}
						}
					}
					else
					{
						// The file is cloud only.
						nState = WalletSyncState.RemoteOnly;
					}
				}
				else
				{
					// The file doesn't exist in the cloud.

					if (fLocalAvailable)
					{
						// The file exists locally, so it's local only.
						nState = WalletSyncState.LocalOnly;
					}
				}

				return nState;
			}
		}


		// Returns a localized representation of the sync state.

		public string SyncStateText
		{
			get
			{
				string sSyncStateText = null;
				switch (SyncState)
				{
					case WalletSyncState.NoCloud:
						sSyncStateText = Txt.Get("WalletInfo_SyncStateNoCloud");
						break;
					case WalletSyncState.LocalOnly:
						sSyncStateText = Txt.Get("WalletInfo_SyncStateLocalOnly");
						break;
					case WalletSyncState.InSync:
						sSyncStateText = Txt.Get("WalletInfo_SyncStateInSync");
						break;
					case WalletSyncState.RemoteOutdated:
						sSyncStateText = Txt.Get("WalletInfo_SyncStateRemoteOutdated");
						break;
					case WalletSyncState.LocalOutdated:
						sSyncStateText = Txt.Get("WalletInfo_SyncStateLocalOutdated");
						break;
					case WalletSyncState.RemoteOnly:
						sSyncStateText = Txt.Get("WalletInfo_SyncStateRemoteOnly");
						break;
					case WalletSyncState.Conflict:
						sSyncStateText = Txt.Get("WalletInfo_SyncStateConflict");
						break;
					case WalletSyncState.Unknown:
						sSyncStateText = Txt.Get("WalletInfo_SyncStateUnknown");
						break;
				}
				return sSyncStateText;
			}
		}


		// Returns a localized message about a state that the user should take action upon.

		public string SyncMessageText
		{
			get
			{
				string sMessageText = null;
				switch (SyncState)
				{
					case WalletSyncState.LocalOnly:
						sMessageText = Txt.Get("WalletInfo_SyncMessageText_LocalOnly");
						break;
					case WalletSyncState.RemoteOnly:
						sMessageText = Txt.Get("WalletInfo_SyncMessageText_RemoteOnly");
						break;
					case WalletSyncState.LocalOutdated:
						sMessageText = Txt.Get("WalletInfo_SyncMessageText_LocalOutdated");
						break;
					case WalletSyncState.RemoteOutdated:
						sMessageText = Txt.Get("WalletInfo_SyncMessageText_RemoteOutdated");
						break;
					case WalletSyncState.Conflict:
						sMessageText = Txt.Get("WalletInfo_SyncMessageText_Conflict");
						break;
				}
				return sMessageText;
			}
		}


		// Returns the message catgegory to use when displaying a sync message.

		public FormMessageStyle SyncMessageStyle
		{
			get
			{
				FormMessageStyle nSyncMessageStyle = FormMessageStyle.None;
				switch (SyncState)
				{
					case WalletSyncState.LocalOutdated:
					case WalletSyncState.Conflict:
						nSyncMessageStyle = FormMessageStyle.Warn;
						break;
					case WalletSyncState.LocalOnly:
					case WalletSyncState.RemoteOutdated:
						nSyncMessageStyle = FormMessageStyle.None;
						break;
				}
				return nSyncMessageStyle;
			}
		}


		// Returns which buttons should appear on a sync message, or zero if no message is applicable.

		public WalletSyncButtons SyncMessageButtons
		{
			get
			{
				WalletSyncButtons nSyncButtons = WalletSyncButtons.None;
				switch (SyncState)
				{
					case WalletSyncState.LocalOutdated:
					case WalletSyncState.RemoteOnly:
						nSyncButtons = WalletSyncButtons.Download;
						break;
					case WalletSyncState.LocalOnly:
					case WalletSyncState.RemoteOutdated:
						nSyncButtons = WalletSyncButtons.Upload;
						break;
					case WalletSyncState.Conflict:
						nSyncButtons = WalletSyncButtons.Upload | WalletSyncButtons.Download;
						break;
				}
				return nSyncButtons;
			}
		}


		// Build the required messages from the bits we have.

		public string[] InfoTexts
		{
			get
			{
				List<string> vsInfoTexts = new List<string>();

				void __Add (string s)
				{
					if (!string.IsNullOrEmpty(s))
					{
						vsInfoTexts.Add(s);
					}
				}

				__Add(LocalInfoText);
				__Add(CloudInfoText);

				if (IsExternal)
				{
					__Add(FilePath);
				}

				return vsInfoTexts.ToArray();
			}
		}


		// Returns the message text to Display about the local wallet file.

		private string LocalInfoText
		{
			get
			{
				if (InUse)
				{
					return Txt.Get("WalletInfo_InUse");
				}

				if (SyncState == WalletSyncState.LocalOnly)
				{
					return Txt.Format("WalletInfo_Modified",LocalModifiedTimeText);
				}

				return Txt.Format("WalletInfo_ModifiedLocal",LocalModifiedTimeText);
			}
		}


		// Returns the message text to display about the cloud wallet file, or null if unavailable.

		private string CloudInfoText
		{
			get
			{
				string sText = null;

				if (!InUse)
				{
					switch (SyncState)
					{
						case WalletSyncState.NoCloud:
							sText = null;
							break;

						case WalletSyncState.LocalOnly:
						case WalletSyncState.InSync:
						case WalletSyncState.Unknown:
							sText = SyncStateText;
							break;

						case WalletSyncState.RemoteOnly:
							sText = Txt.Format("WalletInfo_ModifiedCloud",RemoteModifiedTimeText);
							break;

						case WalletSyncState.RemoteOutdated:
						case WalletSyncState.LocalOutdated:
						case WalletSyncState.Conflict:
							sText = Txt.Format("WalletInfo_ModifiedCloud",RemoteModifiedTimeText);
							sText += Environment.NewLine + Txt.Format("WalletInfo_CloudSyncTime",CloudSyncTimeText);
							break;

						default:
							sText = SyncStateText;
							break;
					}
				}

				return sText;
			}
		}


		// The name of the touchkey as registered with the OS. We use the wallet GUID.

		public string TouchKeyName
		{
			get
			{
				Guid guidWallet = FileGuid;
				if (guidWallet != Guid.Empty)
				{
					return guidWallet.ToString();
				}
				return null;
			}
		}


		// Title for prompting to allow use of TouchID to open this wallet.

		public string LoginTouchKeyDescription
		{
			get
			{
				if (TouchKey.BiometricType == BiometricType.Face)
				{
					return Txt.Get("WalletInfo_FaceLogin");
				}

				return Txt.Get("WalletInfo_FingerprintLogin");
			}
		}


		// Text for command button to toggle TouchID enablement on the wallet.

		public string ManageTouchKeyCaption
		{
			get
			{
				bool fActivateAction = !CanOpenTouchID();

				string sName = TouchKey.BiometricName;
				if (!string.IsNullOrEmpty(sName))
				{
					if (!fActivateAction)
					{
						return Txt.Format("WalletInfo_DeactivateBiometricLoginWithName",sName);
					}
					return Txt.Format("WalletInfo_ActivateBiometricLoginWithName",sName);
				}

				switch (TouchKey.BiometricType)
				{
					case BiometricType.Touch:
						if (!fActivateAction)
						{
							return Txt.Get("WalletInfo_DeactivateFingerprintLogin");
						}
						return Txt.Get("WalletInfo_ActivateFingerprintLogin");

					case BiometricType.Face:
						if (!fActivateAction)
						{
							return Txt.Get("WalletInfo_DeactivateFaceLogin");
						}
						return Txt.Get("WalletInfo_ActivateFaceLogin");

					default:
						if (!fActivateAction)
						{
							return Txt.Get("WalletInfo_DeactivateBiometricLogin");
						}
						return Txt.Get("WalletInfo_ActivateBiometricLogin");
				}
			}
		}
				

		// For the open wallet, issue an OpenWithToken token and register it with the OS.

		public SubFileResult ActivateTouchID (string sPassword)
		{
			string sTouchKeyName = TouchKeyName;
			if (sTouchKeyName == null)
			{
				return SubFileResult.NoSubFile;
			}

			byte[] vbToken;
			SubFileResult nFileResult = IssueToken(sPassword,TOKENUSAGE_TOUCHID,out vbToken);

			if (nFileResult == SubFileResult.Success)
			{
				// Store the returned token with the OS under biometric protection.
				if (!TouchKey.StoreTouchKey(sTouchKeyName,vbToken))
				{
					// There was a failure of some kind. We must revoke the newly issued token,
					// because there's no way to retrieve them once issued.

					RevokeToken(sPassword,TOKENUSAGE_TOUCHID);

					// Diagnose the problem as accurately as we can for the user.

					if (TouchKey.BiometricType == BiometricType.Face)
					{
						nFileResult = WalletManager.SUBFILERESULT_ACTIVATEFACEIDFAILED;
					}
					else
					{
						nFileResult = WalletManager.SUBFILERESULT_ACTIVATETOUCHIDFAILED;
					}
				}

				m_aManager.InvokeWalletListChanged(this);
			}

			return nFileResult;
		}


		// Revoke the whole TouchID token and remove any OS memory of the item.

		public SubFileResult RevokeTouchID (string sPassword)
		{
			// We use the wallet GUID as the name for our TouchKey in the operating system.

			string sTouchKeyName = TouchKeyName;
			if (sTouchKeyName == null)
			{
				return SubFileResult.NoSubFile;
			}

			SubFileResult nFileResult = RevokeToken(sPassword,TOKENUSAGE_TOUCHID);

			if (nFileResult == SubFileResult.Success)
			{
				TouchKey.EraseTouchKey(sTouchKeyName);

				m_aManager.InvokeWalletListChanged(this);
			}

			return nFileResult;
		}


		// Use OpenWithToken and an OS-level TouchID authentication to change the wallet password.

		public void ChangePasswordByTouchID (
			string sNewPassword,
			Action<WalletInfo> fnSuccessCallback=null,
			Action<string> fnErrorCallback=null)
		{
			_OpenWithTouchID(Txt.Get("WalletInfo_ConfirmPasswordChange"),
			currentWallet =>
			{
				if (ChangePasswordAndClose(sNewPassword))
				{
					fnSuccessCallback?.Invoke(this);
				}
				else
				{
					fnErrorCallback?.Invoke(Txt.Get("WalletInfo_FailChangePassword"));
				}
			},
			fnErrorCallback);
		}


		////////////////////////////////////////////////////////////////////////////////////////////
		//
		//	WalletInfo
		//

		public void OpenWithTouchID (Action<WalletInfo> fnSuccessCallback=null,
			Action<string> fnErrorCallback=null)
		{
			string sPrompt = (WalletName == WalletManager.WalletDefaultName) ?
				Txt.Get("WalletInfo_OpenWithTouchID") :
				Txt.Format("WalletInfo_OpenWithTouchIDWithName",WalletName);

			_OpenWithTouchID(sPrompt,fnSuccessCallback,fnErrorCallback);
		}
			

		// True if we can open the wallet and change the password without putting in the password. 

		public bool CanOpenTouchID ()
		{
			string sTouchKeyName = TouchKeyName;
			if (sTouchKeyName == null)
			{
				return false;
			}

			return HasToken() && TouchKey.HasBiometricAuthentication &&
				TouchKey.HaveTouchKey(sTouchKeyName);
		}


		////////////////////////////////////////////////////////////////////////////////////////////
		//
		//	WalletInfo
		//

		public string GetErrorMessage (SubFileResult nErrorCode)
		{
			string sMessage;

			if (nErrorCode == SubFileResult.InUse && m_aConflictingLockInfo != null)
			{
				sMessage = Txt.Format("WalletInfo_ErrorInUse",
					m_aConflictingLockInfo.UserDisplayName,
					m_aConflictingLockInfo.UserName,
					m_aConflictingLockInfo.UserHostName);
			}
			else
			{
				sMessage = WalletManager.GetErrorMessage(nErrorCode);
			}

			return sMessage;
		}


		public override string ToString()
		{
			return m_sFilePath ?? string.Empty;
		}


		////////////////////////////////////////////////////////////////////////////////////////////
		//
		//	WalletInfo
		//

		// Update the cloud file info presented here with one from the current active cloud.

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


		// Clear the record of something we probably changed about the file.

		internal void Refresh ()
		{
			m_fCacheValid = false;
			m_tFileGuid = Guid.Empty;
			m_fHasToken = false;
			m_tModifiedTime = DateTime.MinValue;
		}


		internal void DeleteSettingsFile ()
		{
			if (m_aAttributesFile != null)
			{
				m_aAttributesFile.DeleteSettingsFile();
			}
		}


		// Makes sure the wallet is open or we have some other copy of the info, then caches all
		// that good stuff.

		private void _EnsureCache ()
		{
			if (!m_fCacheValid)
			{
				if (m_aSubFile == null)
				{
					if (IsWallet && IsAvailable)
					{
						using (var aSubFile = new SubFile(App.Singleton.AppInstanceGuid))
						{
							if (aSubFile.Select(m_sFilePath) == SubFileResult.Success)
							{
								_FillCache(aSubFile);
							}
						}
					}
				}
				else
				{
					_FillCache(m_aSubFile);
				}
			}
		}


		// Grab a bunch of necessary info out of the already-open wallet file.

		private void _FillCache (SubFile aSubFile)
		{
			m_tFileGuid = aSubFile.FileGuid;
			m_fHasToken = aSubFile.HaveTokens();
			m_fCacheValid = true;
		}


		private void _UpdateCorrectPassword (string sPassword)
		{
			AttributesFile.ResetLoginFailures(!SubUtil.IsAlfaNum(sPassword));
		}


		private void _UpdateWrongPassword ()
		{
			AttributesFile.AddLoginFailure();
		}


		private DateTime _GetLastFileModifiedTime ()
		{
			if (!IsAvailable)
			{
				return DateTime.MinValue;
			}

			return File.GetLastWriteTimeUtc(m_sFilePath);
		}


		private void _OpenWithTouchID (
			string sPrompt,
			Action<WalletInfo> fnSuccessCallback=null,
			Action<string> fnErrorCallback=null)
		{
			string sTouchKeyName = TouchKeyName;
			if (sTouchKeyName == null)
			{
				return;
			}

			// We're using TouchID, and the call to retrieve a key from it is asynchronous.
			// Save the current dispatch context, then when we successfully retrieve one,
			// drop in on the original context to run our handler. This is so the original calling
			// method, likely in a completely different UI framework, stays sane and gets threaded
			// into the correct context.

			SynchronizationContext aContext = SynchronizationContext.Current;

			if (!TouchKey.RetrieveTouchKey(sTouchKeyName,sPrompt,
				(byte[] vbTouchKey) =>
				{
					// Yes, this could run on a different thread.
					// So, drop in on the original calling context.
					if (aContext != SynchronizationContext.Current)
					{
						aContext.Send(e =>
						{
							_OpenWithToken(vbTouchKey,fnSuccessCallback,fnErrorCallback);
						},null);
					}
					else
					{
						_OpenWithToken(vbTouchKey,fnSuccessCallback,fnErrorCallback);
					}
				},
				(string sErrorText) =>
				{
					if (sErrorText != null && fnErrorCallback != null)
					{
						if (aContext != SynchronizationContext.Current)
						{
							aContext.Send(e =>
							{
								fnErrorCallback.Invoke(sErrorText);
							},null);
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


		private void _OpenWithToken (byte[] vbTouchKey,Action<WalletInfo> fnSuccessCallback,
			Action<string> fnErrorCallback)
		{
			SubFileResult nFileResult = OpenWithToken(TOKENUSAGE_TOUCHID,vbTouchKey,true);
			if (nFileResult == SubFileResult.Success)
			{
				fnSuccessCallback?.Invoke(this);
			}
			else
			{
				fnErrorCallback?.Invoke(WalletManager.GetErrorMessage(nFileResult));
			}
		}


		////////////////////////////////////////////////////////////////////////////////////////////
		//
		//	WalletInfo
		//

		// The working files are just some new files where we'll make changes while they are open.

		private string WorkingFilePath
		{
			get
			{
				if (!string.IsNullOrEmpty(m_aManager.WorkingPath))
				{
					if (!Directory.Exists(m_aManager.WorkingPath))
					{
						Directory.CreateDirectory(m_aManager.WorkingPath);
					}

					return Path.Combine(m_aManager.WorkingPath,FileName);
				}
				return null;
			}
		}


		// Make a copy of the specified wallet file, which could be a backup file.

		private string _CreateWorkingFile ()
		{
			string sWorkingPath = WorkingFilePath;
			if (string.IsNullOrEmpty(sWorkingPath))
			{
				return null;
			}

			if (!File.Exists(m_sFilePath))
			{
				return null;
			}

			if (File.Exists(sWorkingPath))
			{
				File.Delete(sWorkingPath);
			}

			File.Copy(m_sFilePath,sWorkingPath);
			return sWorkingPath;
		}


		// Copy changes from working file into this wallet's file.

		private void _MoveWorkingFileToOriginal ()
		{
			string sWorkingPath = WorkingFilePath;
			if (string.IsNullOrEmpty(sWorkingPath))
			{
				return;
			}

			if (File.Exists(sWorkingPath))
			{
				if (File.Exists(m_sFilePath))
				{
					File.Delete(m_sFilePath);
				}

				File.Copy(sWorkingPath,m_sFilePath);
				File.Delete(sWorkingPath);
			}
		}


		// Call this after a failure to open a working path to clean out the stuff that
		// we don't need to deal with. If we don't do this, things get dicey.

		private void _RemoveWorkingFile ()
		{
			string sWorkingPath = WorkingFilePath;
			if (string.IsNullOrEmpty(sWorkingPath))
			{
				return;
			}

			if (File.Exists(sWorkingPath))
			{
				File.Delete(sWorkingPath);
			}
		}


		////////////////////////////////////////////////////////////////////////////////////////////
		//
		//	WalletInfo
		//

		public int CompareTo (object aObject)
		{
			// Wallets come before backups, and then we compare by path.

			WalletInfo aWalletInfo = (WalletInfo)aObject;
			int n;

			if (IsWallet && !aWalletInfo.IsWallet)
			{
				n = -1;
			}
			else if (!IsWallet && aWalletInfo.IsWallet)
			{
				n = 1;
			}
			else
			{
				n = string.Compare(FileName,aWalletInfo.FileName,StringComparison.OrdinalIgnoreCase);
				if (n == 0)
				{
					n = string.Compare(FilePath,aWalletInfo.FilePath,StringComparison.OrdinalIgnoreCase);
				}
			}
			return n;
		}
	}
}
