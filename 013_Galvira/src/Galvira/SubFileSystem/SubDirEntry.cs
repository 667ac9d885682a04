/*
 * Holds the in-memory copy of one directory slot and keeps it in step with the page on disk: every
 * change to cluster, size, flags or name is followed by SubDirPage.WriteEntry, which rewrites the
 * whole page cluster. A cluster of 0 marks a free slot, and -1 marks a slot in use with no data
 * chain yet. The entry opens read and write streams on the file data, lets only one stream be open
 * at a time, and takes the new chain from a writer on close, freeing the old chain afterwards. For
 * directories it loads or creates the child SubDir on demand and caches it, and Delete recurses
 * through that child before freeing the slot.
 */
using System;
using System.IO;
using System.Text;
using Galvira.Crypto;


namespace Galvira.SubFileSystem
{
    //==========================================================================================
    //
    //  Class SubDirEntry
    //
    //==========================================================================================

    public class SubDirEntry
    {
        // Private variables

        private SubDir                              m_aParentDir;
        private SubFat                              m_aFat;
        private SubDirPage                          m_aDirPage;

        /// <summary>
        /// First cluster of the entry's chain; 0 for a free slot and -1 for an allocated slot with
        /// no data yet.
        /// </summary>
        private int                                 m_nCluster;
        private int                                 m_nSize;
        private SubDirEntryFlags                    m_nFlags;
        private string                              m_sName;

        /// <summary>
        /// Cached child directory, filled by OpenDirectory or CreateDirectory so every caller
        /// shares one SubDir and one deleted flag.
        /// </summary>
        private SubDir                              m_aDir;

        /// <summary>
        /// Set while a stream is open; IsOpen combines both and blocks a second open, a delete and
        /// a parent's delete.
        /// </summary>
        private bool                                m_fOpenRead;
        private bool                                m_fOpenWrite;


    // Internal constructors
    internal
        SubDirEntry (SubDir aParentDir, SubFat aFat, SubDirPage aPage)
        {
            m_aParentDir = aParentDir;
            m_aFat = aFat;
            m_aDirPage = aPage;
        }


    // Public properties
    public int Size
        {
            get
                {
                    return m_nSize;
                }
        }

    public string Name
        {
            get
                {
                    return m_sName;
                }
        }

    public bool IsDirectory
        {
            get
                {
                    // A slot that failed to load or has been freed has no flags, so it reads as
                    // neither a directory nor encrypted.
                    return m_nFlags.HasFlag(SubDirEntryFlags.Directory);
                }
        }

    public bool IsEncrypted
        {
            get
                {
                    return m_nFlags.HasFlag(SubDirEntryFlags.Encrypted);
                }
        }

    public SubDirEntryFlags Flags
        {
            get
                {
                    return m_nFlags;
                }
        }


    internal
        int Cluster
        {
            get
                {
                    return m_nCluster;
                }
        }


    //==========================================================================================
    // Init
    //==========================================================================================

    internal
        void Init (int nCluster, int nSize, SubDirEntryFlags nFlags, string sName)
        {
            // Called by SubDirPage while loading; it sets the fields without writing the page
            // back.
            m_nCluster = nCluster;
            m_nSize = nSize;
            m_nFlags = nFlags;
            m_sName = sName;
        }


    //==========================================================================================
    // OpenDirectory
    //==========================================================================================

    internal
        SubDir OpenDirectory()
        {
            // The SubDir is built only once and reused, so its deleted flag reaches every holder.
            if (m_aDir == null)
            {
                // A directory slot with no chain (0 or -1) has no pages to read, so no SubDir is
                // made.
                if (m_nCluster == 0 || m_nCluster == -1)
                    return null;

                // Reads every page of the chain; a chain that loops or points at a free cluster
                // throws ClusterChainCorrupt.
                m_aDir = new SubDir(m_aFat, m_nCluster, false);
            }

            return m_aDir;
        }


    //==========================================================================================
    // CreateDirectory
    //==========================================================================================

    internal
        SubDir CreateDirectory()
        {
            // Calling it again returns the directory already made instead of allocating a second
            // chain.
            if (m_aDir != null)
                return m_aDir;

            // The new chain is one cluster marked end-of-chain; it is written into the slot before
            // the SubDir writes its empty page there.
            m_nCluster = m_aFat.CreateChain();
            m_nSize = 0;
            m_aDirPage.WriteEntry(this);

            m_aDir = new SubDir(m_aFat, m_nCluster, true);
            return m_aDir;
        }


    //==========================================================================================
    // Delete
    //==========================================================================================

    internal
        void Delete()
        {
            // Directory contents go first, so no child slot is left pointing at clusters after its
            // parent's chain is freed.
            if (IsDirectory)
            {
                SubDir aSubDir = OpenDirectory();

                if (aSubDir != null)
                {
                    foreach (SubDirEntry aSubDirEntry in aSubDir.GetEntries())
                    {
                        // The check is made per child as the loop reaches it, so children before
                        // an open one are already deleted when the IOException is thrown.
                        if (aSubDirEntry.IsOpen)
                            throw new IOException("SubDirEntry.Delete");

                        aSubDirEntry.Delete();
                    }
                }

                // Marks the cached SubDir deleted so any caller still holding it gets
                // InvalidOperationException instead of using freed pages.
                if (m_aDir != null)
                    m_aDir.FlagAsDeleted();
                m_aDir = null;
            }

            int nChain = m_nCluster;

            // The old chain is saved first because clearing the cluster field is what makes the
            // slot free.
            m_nCluster = 0;
            m_nSize = 0;
            m_nFlags = SubDirEntryFlags.None;
            m_sName = null;

            // The page is rewritten before the chain is freed, so the slot never points at
            // clusters that are already free.
            m_aDirPage.WriteEntry(this);

            // Nothing is freed for a slot that never had data (-1) or was already free (0).
            if (nChain != -1 && nChain != 0)
                m_aFat.DeleteChain(nChain);
        }


    //==========================================================================================
    // Alloc
    //==========================================================================================

    internal
        void Alloc (string sName, SubDirEntryFlags nFlags)
        {
            // -1 marks the slot as used (non-zero) while it has no data chain, so AllocEntry won't
            // hand it out again.
            m_nCluster = -1;
            m_nSize = 0;
            m_nFlags = nFlags;
            m_sName = sName;

            // Writes the new slot at once so the directory page on disk lists the name.
            m_aDirPage.WriteEntry(this);
        }


    //==========================================================================================
    // SetClusterChain
    //==========================================================================================

    internal
        void SetClusterChain (int nNewClusterChain, int nNewSize)
        {
            // The slot points at the new chain before the old one is freed, as in Delete.
            int nOldClusterChain = m_nCluster;

            m_nCluster = nNewClusterChain;
            m_nSize = nNewSize;

            m_aDirPage.WriteEntry(this);

            // An entry opened for writing for the first time had -1, so there was no old chain to
            // free.
            if (nOldClusterChain != -1 && nOldClusterChain != 0)
                m_aFat.DeleteChain(nOldClusterChain);
        }


    //==========================================================================================
    // OpenRead
    //==========================================================================================

    internal
        bool IsOpen
        {
            get
                {
                    // A single flag pair per entry means at most one stream, reader or writer, can
                    // be open on it.
                    return m_fOpenRead || m_fOpenWrite;
                }
        }


    internal
        Stream OpenRead()
        {
            if (IsDirectory) throw new InvalidOperationException("SubDir.OpenRead");
            if (IsOpen) throw new IOException("SubDir.OpenRead");

            // Stays null for plain entries; only an entry with the Encrypted flag gets a cipher
            // from the owning file.
            CryBlockCipher kCipher = null;

            if (m_nFlags.HasFlag(SubDirEntryFlags.Encrypted))
            {
                // The cipher comes from the SubFile behind the FAT, so every encrypted entry in
                // one container uses that file's key.
                kCipher = m_aFat.File.GetDecryptCipher();
            }

            // Set only after the cipher was obtained, so a failing GetDecryptCipher leaves the
            // entry closed.
            m_fOpenRead = true;

            return new SubReadStream(this, m_aFat, kCipher);
        }


    internal
        void CloseRead()
        {
            // Locks the parent SubDir, the same object its public methods lock, so closing can't
            // race with Delete checking IsOpen.
            lock (m_aParentDir)
            {
                m_fOpenRead = false;
            }
        }


    internal
        Stream OpenWrite()
        {
            if (IsDirectory) throw new InvalidOperationException("SubDir.OpenWrite");
            if (IsOpen) throw new IOException("SubDir.OpenWrite");

            CryBlockCipher kCipher = null;

            if (m_nFlags.HasFlag(SubDirEntryFlags.Encrypted))
            {
                kCipher = m_aFat.File.GetEncryptCipher();
            }

            SubWriteStream kWriteStream = new SubWriteStream(this, m_aFat, kCipher);
            // Set after the stream was built, so a stream constructor that throws leaves the entry
            // openable.
            m_fOpenWrite = true;

            return kWriteStream;
        }


    internal
        void CloseWrite (int nNewClusterChain, int nNewSize)
        {
            // The swap to the new chain and the cleared flag happen under the parent's lock in one
            // step.
            lock (m_aParentDir)
            {
                SetClusterChain(nNewClusterChain, nNewSize);
                m_fOpenWrite = false;
            }
        }


    //==========================================================================================
    // ToString
    //==========================================================================================

    public override
        string ToString()
        {
            StringBuilder kBuilder = new StringBuilder();

            kBuilder.Append(m_sName);

            if (m_nSize != 0)
            {
                kBuilder.Append(' ');

                // Size shown in kilobytes rounded up, e.g. 1500 bytes gives 1500/1024 = 1.46, so
                // "2 kB"; size 0 shows the name only.
                int nKBytes = (int)Math.Ceiling(m_nSize / 1024F);
                kBuilder.Append(nKBytes);

                kBuilder.Append(" kB");
            }

            return kBuilder.ToString();
        }


    //==========================================================================================
    // ToString(nIndentCount)
    //==========================================================================================

    public
        string ToString(int nIndentCount)
        {
            StringBuilder kBuilder = new StringBuilder();

            // Four spaces per level, e.g. level 2 gives eight spaces.
            kBuilder.Append(' ', 4 * nIndentCount);
            kBuilder.Append(ToString());

            // Only a directory already loaded is expanded; unopened subdirectories show as a
            // single line.
            if (m_aDir != null)
            {
                kBuilder.AppendLine();
                kBuilder.Append(m_aDir.ToString(nIndentCount + 1));
            }

            return kBuilder.ToString();
        }
}


} // Galvira.SubFileSystem
