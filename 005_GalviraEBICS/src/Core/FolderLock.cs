using System;
using System.IO;
using System.Runtime.CompilerServices;
using Galvira.EBICS.Core;

namespace Galvira.EBICS.Core {
    
    
    /// <summary>
    /// Locks a folder by holding its sentinel file open with FileShare.None, so a second open by
    /// any process fails until Unlock.
    /// </summary>
    internal sealed class FolderLock: ILock {

        public FolderLock(string sFolderPath, string sSentinelFileName) {
            // The sentinel file is created if missing and is never deleted, so its presence alone
            // does not mean the folder is locked.
            m_sSentinelFilePath = Path.Combine(sFolderPath, sSentinelFileName);
            m_aSentinelFile = null;
        }
        
        
        /// <summary>
        ///  Returns true if this FolderLock has successfully acquired the lock for m_sSentinelFile.
        /// </summary>
        
        public bool IsLocked => m_aSentinelFile != null;

        
        /// <summary>
        ///  Tries to acquire a lock for the folder.
        ///  <para />
        ///  This method must not be called if the folder is already locked by this object.
        ///  Returns false if the folder cannot be locked.
        /// </summary>
        
        public bool Lock() {
            if(m_aSentinelFile != null)
                throw new InvalidOperationException("FolderLock::Lock");
            
            try {
                // Any failure, including a sharing violation because another holder has the file
                // open, is reported as false rather than thrown.
                m_aSentinelFile = File.Open(m_sSentinelFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                return true;
            } catch {
                if(m_aSentinelFile != null) {
                    m_aSentinelFile.Dispose();
                    m_aSentinelFile = null;
                }
                
                return false;
            }
        }

        
        /// <summary>
        ///  Unlocks the folder. This method must only be called once after Lock() has succeeded.
        /// </summary>
        
        public void Unlock() {
            if(m_aSentinelFile == null)
                throw new InvalidOperationException("FolderLock::Unlock");
            
            // Closing the stream is what releases the lock; the field is cleared so Lock can be
            // called again.
            m_aSentinelFile.Dispose();
            m_aSentinelFile = null;
        }

        
        //--- Instance Fields ---
        
        // path to the "sentinel file" that serves as the lock
        
        private readonly string      m_sSentinelFilePath;
        
        // the open stream of the sentinel file; null if folder is not locked
        
        private          FileStream  m_aSentinelFile;
        
    }
    
    
}
