/*
 * Marks a document as in use by writing a lock file next to it that holds the owner's user and
 * device data. ObtainLock creates or takes over that file unless it names a different user,
 * ReleaseLock or Dispose deletes it, and ObtainLockInfo reads the current owner without locking.
 * The lock is only the file's presence and content; no handle stays open after ObtainLock returns.
 */
using System;
using System.IO;
using System.Text;

/////////////////////////////////////////////////////////////////////////////

namespace Galvira.AppBase
{
	/////////////////////////////////////////////////////////////////////////
	// AppFileLock

	public class  AppFileLock : IDisposable
	{
		/////////////////////////////////////////////////////////////////////////
		// Constructors

		private AppFileLock()
		{
		}


		public void Dispose()
		{
			ReleaseLock();
		}


		/////////////////////////////////////////////////////////////////////////
		// Public Methods

		public static AppFileLock  ObtainLock(string sFilePath, out AppFileLockInfo aConflictingLockInfo)
		{
			AppFileLock		aFileLock = null;

			aConflictingLockInfo = null;

			if (!String.IsNullOrEmpty(sFilePath))
			{
				string  sLockFilePath = ProduceLockFilePath(sFilePath);

				if (!String.IsNullOrEmpty(sLockFilePath))
				{
					AppFileLockInfo		aLockInfo = new AppFileLockInfo(App.Singleton.UserInfo, App.Singleton.DeviceName);
					System.IO.FileStream	aLockStream = null;

					try
					{
						// Opened with no sharing, so another attempt at the same moment fails;
						// that failure is logged below and returns null with no conflicting info.
						aLockStream = System.IO.File.Open(sLockFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

						byte[]	vReadBytes = new byte[4096];
						int		nReadBytes = aLockStream.Read(vReadBytes, 0, vReadBytes.Length);

						// Existing content is parsed only when it is non-empty and shorter than
						// the 4096-byte buffer. An empty new file goes straight to writing.
						if (nReadBytes > 0  &&  nReadBytes < vReadBytes.Length)
						{
							AppFileLockInfo		aReadLockInfo = null;
							string				sReadLockData = Encoding.UTF8.GetString(vReadBytes, 0, nReadBytes);

							try
							{
								aReadLockInfo = AppFileLockInfo.Parse(sReadLockData);
							}
							catch (Exception x)
							{
							    // A lock that cannot be parsed is logged and then overwritten as
							    // if it had no owner.
							    App.Singleton.Logging.Exception(x, "Malformed Lock: " + sReadLockData);
							}

							// A lock that IsSameUser matches is taken over; another user's lock is
							// handed back as the conflict.
							if (aReadLockInfo != null  &&  !AppFileLockInfo.IsSameUser(aReadLockInfo, aLockInfo))
							{
								aConflictingLockInfo = aReadLockInfo;
								// The finally block still disposes the stream on this early
								// return.
								return null;
							}

							aLockStream.Seek(0, SeekOrigin.Begin);
						}

						byte[]	vbLockData = Encoding.UTF8.GetBytes(aLockInfo.LockData);

						aLockStream.Write(vbLockData, 0, vbLockData.Length);
						// Truncates to the new data, so nothing is left over from a longer
						// previous lock.
						aLockStream.SetLength(vbLockData.Length);

						aLockStream.Flush();
						aLockStream.Close();
						aLockStream = null;

						aFileLock = new AppFileLock();
						aFileLock.m_aLockInfo     = aLockInfo;
						aFileLock.m_sLockFilePath = sLockFilePath;
					}
					catch (Exception x)
					{
						App.Singleton.Logging.Exception(x, "ObtainLock");
					}
					finally
					{
						aLockStream?.Dispose();
					}
				}
			}

			return aFileLock;
		}


		public static AppFileLockInfo  ObtainLockInfo(string sFilePath)
		{
			if (String.IsNullOrEmpty(sFilePath))
			{
				return null;
			}

			string  sLockFilePath = ProduceLockFilePath(sFilePath);

			if (String.IsNullOrEmpty(sLockFilePath))
			{
				return null;
			}

			if (!File.Exists(sLockFilePath))
			{
				return null;
			}

			try
			{
				return AppFileLockInfo.Parse(File.ReadAllText(sLockFilePath));
			}
			catch
			{
				// A lock file that exists but cannot be read still reports as locked, with
				// placeholder user and device names.
				return new AppFileLockInfo(new AppUserInfo("Unbekannt", null), "Unbekannt");
			}
		}


		public void  ReleaseLock()
		{
			if (m_sLockFilePath != null)
			{
				try
				{
					if (File.Exists(m_sLockFilePath))
					{
						File.Delete(m_sLockFilePath);
					}
				}
				catch (Exception x)
				{
					App.Singleton.Logging.Exception(x, "ReleaseLock");
				}

				// Clearing the path makes a second release or Dispose do nothing.
				m_sLockFilePath = null;
			}
		}


		/// <summary>
		/// Removes the lock file whoever owns it; errors from the delete are not caught here.
		/// </summary>
		public static void  DeleteFileLock(string sFilePath)
		{
			if (!String.IsNullOrEmpty(sFilePath))
			{
				string  sLockFilePath = ProduceLockFilePath(sFilePath);

				if (!String.IsNullOrEmpty(sLockFilePath)  &&  File.Exists(sLockFilePath))
				{
					File.Delete(sLockFilePath);
				}
			}
		}


		/// <summary>
		/// Example: C:\docs\report.txt maps to C:\docs\.~lock.report.txt#.
		/// </summary>
		public static string  ProduceLockFilePath(string sFilePath)
		{
			if (String.IsNullOrEmpty(sFilePath))
			{
				return null;
			}

			string	sDir  = Path.GetDirectoryName(sFilePath);
			string	sFile = Path.GetFileName(sFilePath);

			return Path.Combine(sDir, ".~lock." +  sFile + "#");
		}


		/////////////////////////////////////////////////////////////////////////
		// Class Data

		private AppFileLockInfo  m_aLockInfo;
		private string   m_sLockFilePath;
	}
}
