/*
 * Represents one directory as the list of SubDirPage objects read from its cluster chain, one page
 * per cluster. The public methods check the name, refuse to work once the directory is flagged
 * deleted, then take a lock on this object and search the pages in order for the entry. Entries
 * are created on demand by AllocEntry, which reuses a free slot or grows the chain by one cluster.
 * Changes that touch the allocation table, such as creating a directory or deleting an entry, end
 * with SubFat.FlushFat so the table on disk matches the rewritten directory pages. SubDirEntry
 * takes the same lock when it closes a stream, so open flags change in step with these methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;


namespace Galvira.SubFileSystem
{
    //==============================================================================================
    //
    //  Class SubDir
    //
    //==============================================================================================

    public class SubDir
    {
        // Private variables

        private SubFat                              m_aFat;
        /// <summary>
        /// Pages in chain order; AllocEntry extends the chain from the last page's cluster, so the
        /// order must match the chain.
        /// </summary>
        private List<SubDirPage>                    m_vaDirPages;
        /// <summary>
        /// Set by FlagAsDeleted once the owning entry is deleted; from then on every public method
        /// throws and _FindEntry finds nothing.
        /// </summary>
        private bool                                m_fIsDeleted;


    // Internal constructors
    internal
        SubDir (SubFat aFat, int nChain, bool fCreateNew)
        {
            m_aFat = aFat;
            m_vaDirPages = new List<SubDirPage>();

            // A new directory gets one zero-filled page written to the given cluster, so it starts
            // with no entries and a chain of one cluster.
            if (fCreateNew)
            {
                SubDirPage kDirPage = new SubDirPage(this, m_aFat, nChain, true);
                m_vaDirPages.Add(kDirPage);
            }
            else
            {
                // Holds every cluster already read; a cluster seen twice means the chain loops
                // back on itself.
                HashSet<int> vnVisitedClusters = new HashSet<int>();

                // Reading stops at -1, the end-of-chain value that FollowChain returns after the
                // last cluster.
                while (nChain != -1)
                {
                    if (!vnVisitedClusters.Add(nChain))
                        throw new SubFileException(SubFileExceptionCode.ClusterChainCorrupt);

                    SubDirPage kDirPage = new SubDirPage(this, m_aFat, nChain, false);
                    m_vaDirPages.Add(kDirPage);

                    // FollowChain throws ClusterChainCorrupt if the next link is free or beyond
                    // the cluster count, so a bad chain stops the load.
                    nChain = m_aFat.FollowChain(nChain);
                }
            }
        }


    public
        bool IsDirectory(string sFileName)
        {
            if (sFileName == null) throw new ArgumentNullException("SubDir.IsDirectory");
            if (sFileName == string.Empty) throw new ArgumentException("SubDir.IsDirectory");
            // A handle to a deleted directory must not read or write pages whose clusters may now
            // belong to other data.
            if (m_fIsDeleted) throw new InvalidOperationException("SubDir.OpenWrite: Directory has been deleted!");

            // The lock is the same one SubDirEntry takes in CloseRead and CloseWrite, so lookups
            // don't interleave with open-flag changes.
            lock (this)
            {
                SubDirEntry kDirEntry = _FindEntry(sFileName);
                // A missing name gives false rather than an exception.
                if (kDirEntry == null) return false;

                return kDirEntry.IsDirectory;
            }
        }


    public
        Stream OpenRead (string sFileName)
        {
            if (sFileName == null) throw new ArgumentNullException("SubDir.OpenRead");
            if (sFileName == string.Empty) throw new ArgumentException("SubDir.OpenRead");
            if (m_fIsDeleted) throw new InvalidOperationException("SubDir.OpenWrite: Directory has been deleted!");

            lock (this)
            {
                SubDirEntry kDirEntry = _FindEntry(sFileName);
                // A missing file gives null rather than an exception.
                if (kDirEntry == null) return null;

                return kDirEntry.OpenRead();
            }
        }


    public
        Stream OpenWrite (string sFileName, bool fEncrypted)
        {
            if (sFileName == null) throw new ArgumentNullException("SubDir.OpenWrite");
            if (sFileName == string.Empty) throw new ArgumentException("SubDir.OpenWrite");
            if (m_fIsDeleted) throw new InvalidOperationException("SubDir.OpenWrite: Directory has been deleted!");

            lock (this)
            {
                SubDirEntry kDirEntry = _FindEntry(sFileName);

                // Only a new entry gets the Encrypted flag; an existing entry keeps the flags it
                // already has, whatever fEncrypted says.
                if (kDirEntry == null)
                {
                    kDirEntry = AllocEntry(sFileName, fEncrypted ? SubDirEntryFlags.Encrypted : 0);
                }

                // Throws if the name is a directory or the entry is already open for reading or
                // writing.
                return kDirEntry.OpenWrite();
            }
        }


    public
        SubDir OpenDirectory (string sDirName, bool fCreateIfNotExists)
        {
            if (sDirName == null) throw new ArgumentNullException("SubDir.GetSubDir");
            if (sDirName == string.Empty) throw new ArgumentException("SubDir.GetSubDir");
            if (m_fIsDeleted) throw new InvalidOperationException("SubDir.OpenWrite: Directory has been deleted!");

            // Stays null when the name is missing and creation wasn't asked for, or when the name
            // belongs to a file.
            SubDir aSubDir = null;

            lock (this)
            {
                SubDirEntry kDirEntry = _FindEntry(sDirName);

                if (kDirEntry == null)
                {
                    if (fCreateIfNotExists)
                    {
                        kDirEntry = AllocEntry(sDirName, SubDirEntryFlags.Directory);
                        // CreateDirectory allocates the first cluster of the new chain and writes
                        // it into the slot just allocated.
                        aSubDir = kDirEntry.CreateDirectory();

                        // The new cluster and any page added by AllocEntry live only in the
                        // in-memory FAT until this flush.
                        m_aFat.FlushFat();
                    }
                }
                else if (kDirEntry.IsDirectory)
                {
                    // An existing entry that is a file falls through and null is returned.
                    aSubDir = kDirEntry.OpenDirectory();
                }

                return aSubDir;
            }
        }

    
    public
        bool Exists(string sName)
        {
            if (sName == null) throw new ArgumentNullException("SubDir.Exists");
            if (sName == string.Empty) throw new ArgumentException("SubDir.Exists");
            if (m_fIsDeleted) throw new InvalidOperationException("SubDir.OpenWrite: Directory has been deleted!");

            lock (this)
            {
                SubDirEntry kDirEntry = _FindEntry(sName);
                return kDirEntry != null;
            }
        }


    public
        bool Delete (string sName)
        {
            if (sName == null) throw new ArgumentNullException("SubDir.DeleteEntry");
            if (sName == string.Empty) throw new ArgumentException("SubDir.DeleteEntry");
            if (m_fIsDeleted) throw new InvalidOperationException("SubDir.OpenWrite: Directory has been deleted!");

            lock (this)
            {
                SubDirEntry kDirEntry = _FindEntry(sName);

                if (kDirEntry == null)
                    return false;

                // An entry open for reading or writing can't be deleted; for a directory,
                // SubDirEntry.Delete also checks every entry below it.
                if (kDirEntry.IsOpen)
                    throw new IOException("SubDir.Delete");

                // Frees the entry's slot and cluster chain, recursing into subdirectories;
                // FlushFat then writes the freed clusters.
                kDirEntry.Delete();

                m_aFat.FlushFat();

                return true;
            }
        }

     
    public
        IList<SubDirEntry> GetEntries()
        {
            if (m_fIsDeleted) throw new InvalidOperationException("SubDir.OpenWrite: Directory has been deleted!");

            List<SubDirEntry> vEntryList = new List<SubDirEntry>();

            // The entries are copied into a new list under the lock, so the caller gets a snapshot
            // that later changes to the pages don't alter.
            lock (this)
            {
                foreach (SubDirPage aDirPage in m_vaDirPages)
                {
                    vEntryList.AddRange(aDirPage.GetEntries());
                }
            }

            return vEntryList;
        }


    internal
        SubDirEntry AllocEntry (string sName, SubDirEntryFlags nFlags)
        {
            // Callers hold the lock on this directory; this method takes no lock of its own and
            // needs at least one page in the list.
            SubDirEntry aEntry = null;

            // Find a free entry in an existing DIR page

            foreach (SubDirPage aDirPage in m_vaDirPages)
            {
                // The first page with a free slot wins; SubDirPage.AllocEntry throws for a name
                // above the byte limit before it looks for a slot.
                aEntry = aDirPage.AllocEntry(sName, nFlags);
                if (aEntry != null) return aEntry;
            }

            // Create a new DIR page and alloc a new cluster chain for it

            int nChain = m_vaDirPages[m_vaDirPages.Count - 1].Cluster;

            // Adds one cluster after the current last cluster of the directory chain and returns
            // its number.
            int nNewChain = m_aFat.AppendChain(nChain);

            // The page is created empty and written at once, so every slot in it is free and the
            // allocation below finds one.
            SubDirPage aNewPage = new SubDirPage(this, m_aFat, nNewChain, true);
            m_vaDirPages.Add(aNewPage);

            // Can still throw for a name above the byte limit, but a free slot is guaranteed by
            // the fresh page.
            aEntry = aNewPage.AllocEntry(sName, nFlags);

            return aEntry;
        }


    internal
        void FlagAsDeleted()
        {
            // Only sets the flag; the pages stay in memory but every public method now refuses to
            // use them.
            m_fIsDeleted = true;
        }


    //==========================================================================================
    // ToString
    //==========================================================================================

    public override
        string ToString()
        {
            StringBuilder kBuilder = new StringBuilder();

            kBuilder.Append("SubDir {");

            // Gives a single line such as "SubDir { a.txt b }" listing names in page and slot
            // order.
            foreach (SubDirEntry aEntry in GetEntries())
            {
                kBuilder.Append(" ");
                kBuilder.Append(aEntry.Name);
            }

            kBuilder.Append(" }");

            return kBuilder.ToString();
        }


    //==========================================================================================
    // ToString(IndentCount)
    //==========================================================================================

    public
        string ToString(int nIndentCount)
        {
            StringBuilder kBuilder = new StringBuilder();

            foreach (SubDirEntry aSubDirEntry in GetEntries())
            {
                // Each entry renders its own indent and, for a directory it has already loaded,
                // its contents one level deeper.
                kBuilder.AppendLine(aSubDirEntry.ToString(nIndentCount));
            }

            return kBuilder.ToString();
        }


    //==========================================================================================
    // _FindEntry
    //==========================================================================================

    private
        SubDirEntry _FindEntry (string sName)
        {
            SubDirEntry aEntry = null;

            // A deleted directory finds nothing, so even internal lookups don't touch its pages.
            if (!m_fIsDeleted)
            {
                foreach (SubDirPage aDirPage in m_vaDirPages)
                {
                    // GetEntry compares names with ==, so matching is case-sensitive; free slots
                    // have a null name and never match.
                    aEntry = aDirPage.GetEntry(sName);
                    if (aEntry != null) break;
                }
            }

            return aEntry;
        }


    } // class SubDir
}
