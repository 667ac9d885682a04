/*
 * Implements ILock by holding a sentinel file in a folder open with FileShare.None; while the
 * stream is held, any other attempt to open that file fails, so a competing Lock returns false.
 * Lock and Unlock must alternate on one instance: calling Lock twice, or Unlock without a lock,
 * throws InvalidOperationException. The file is created if missing and stays on disk after Unlock.
 */
using System;
using System.IO;

namespace Galvira.EBICS
{
    internal sealed class FolderLock : ILock
    {
        private readonly string m_sSentinelFilePath;
        private FileStream m_aSentinelFile;

        public FolderLock(string sFolderPath, string sSentinelFileName)
        {
            m_sSentinelFilePath = Path.Combine(sFolderPath, sSentinelFileName);
            m_aSentinelFile = null;
        }

        /// <summary>
        /// </summary>

        public bool IsLocked
        {
            get { return m_aSentinelFile != null; }
        }

        /// <summary>
        /// </summary>

        public bool Lock()
        {
            if (m_aSentinelFile != null) throw new InvalidOperationException(
                "FolderLock::Lock");

            try
            {
                // Any open failure, such as the file being held elsewhere or a missing folder, is
                // reported as false instead of being thrown.
                m_aSentinelFile = File.Open(
                    m_sSentinelFilePath, FileMode.OpenOrCreate, 
                    FileAccess.ReadWrite, FileShare.None);

                return true;
            }
            catch
            {
                if (m_aSentinelFile != null)
                {
                    m_aSentinelFile.Dispose();
                    m_aSentinelFile = null;
                }

                return false;
            }
        }

        /// <summary>
        /// </summary>

        public void Unlock()
        {
            if (m_aSentinelFile == null) throw new InvalidOperationException(
                "FolderLock::Unlock");

            m_aSentinelFile.Dispose();
            m_aSentinelFile = null;
        }
    }
}
