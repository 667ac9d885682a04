/*
 * Maps one directory cluster onto an array of fixed 64-byte slots, each holding a first cluster, a
 * size, a flags byte, a name length and a UTF-8 name. The constructor writes an empty cluster or
 * reads an existing one, then builds one SubDirEntry per slot and fills only the slots that
 * decode. Lookups and allocation scan the slots linearly, with cluster 0 marking a free slot.
 * Every change to an entry is copied into the page buffer by WriteEntry and the whole cluster is
 * written back at once, so the buffer and the disk stay equal.
 */
using System;
using System.Text;
using System.Collections.Generic;


namespace Galvira.SubFileSystem
{
    //==========================================================================================
    //
    //  Class SubDirPage
    //
    //==========================================================================================

    internal class SubDirPage
    {
        // Private variables

        private SubFat                              m_aFat;
        /// <summary>
        /// The cluster this page occupies, used for every read and write and by SubDir to extend
        /// the directory chain.
        /// </summary>
        private int                                 m_nCluster;

        /// <summary>
        /// One cluster's worth of bytes; the slots start at multiples of 64 and any remainder at
        /// the end is not used.
        /// </summary>
        private byte[]                              m_vbPageBytes;
        /// <summary>
        /// One entry object per slot, free ones included; WriteEntry finds the slot by this
        /// object's position in the array.
        /// </summary>
        private SubDirEntry[]                       m_vaDirEntries;


        /// <summary>
        /// Offsets inside one slot, e.g. slot 3 starts at 3 * 64 = 192, so its size is at 196 and
        /// its name at 202.
        /// </summary>
        private const int                           SUBDIRENTRY_OFFSET_CLUSTER = 0;
        private const int                           SUBDIRENTRY_OFFSET_SIZE = 4;
        private const int                           SUBDIRENTRY_OFFSET_FLAGS = 8;
        private const int                           SUBDIRENTRY_OFFSET_NAMELENGTH = 9;
        private const int                           SUBDIRENTRY_OFFSET_NAME = 10;

        /// <summary>
        /// 54 bytes of name; longer names are refused.
        /// </summary>
        private const int                           SUBDIRENTRY_LENGTH_NAME = 64 - (4 + 4 + 1 + 1);
        private const int                           SUBDIRENTRY_LENGTH_DIRENTRY = 4 + 4 + 1 + 1 + SUBDIRENTRY_LENGTH_NAME;   // = 64 bytes

    // Internal constructors
    internal
        SubDirPage (SubDir aParentDir, SubFat aFat, int nCluster, bool fCreate)
        {
            m_aFat = aFat;
            m_nCluster = nCluster;

            // Entry count is the cluster size over 64, e.g. 512 gives 8 slots and 4096 gives 64.
            int nClusterSize = m_aFat.ClusterSize;
            m_vbPageBytes = new byte[nClusterSize];

            int nEntryCount = nClusterSize / SUBDIRENTRY_LENGTH_DIRENTRY;
            m_vaDirEntries = new SubDirEntry[nEntryCount];

            // A new page writes the zeroed buffer, so every slot on disk reads as free.
            if (fCreate)
            {
                WritePage();
            }
            else
            {
                ReadPage();
            }

            // Every slot gets an entry object; one that fails a check below is left uninitialized
            // and so counts as free.
            for (int nEntry = 0; nEntry < nEntryCount; nEntry++)
            {
                SubDirEntry aEntry = new SubDirEntry(aParentDir, m_aFat, this);
                m_vaDirEntries[nEntry] = aEntry;

                int nOffset = nEntry * SUBDIRENTRY_LENGTH_DIRENTRY;

                int nChain = BitConverter.ToInt32(m_vbPageBytes, nOffset);
                // Cluster 0 marks a free slot.
                if (nChain == 0) continue;

                int nSize = BitConverter.ToInt32(m_vbPageBytes, nOffset + SUBDIRENTRY_OFFSET_SIZE);
                // A negative size is taken as a damaged slot and skipped.
                if (nSize < 0) continue;

                SubDirEntryFlags nFlags = (SubDirEntryFlags)m_vbPageBytes[nOffset + SUBDIRENTRY_OFFSET_FLAGS];

                int nNameLength = m_vbPageBytes[nOffset + SUBDIRENTRY_OFFSET_NAMELENGTH];
                // A length above 54 would read past the slot into the next one, so such slots are
                // skipped.
                if (nNameLength < 0 || nNameLength > SUBDIRENTRY_LENGTH_NAME) continue;

                string sName;

                try
                {
                    // Only the bytes the length field names are decoded, so the zero padding after
                    // the name is not part of it.
                    sName = Encoding.UTF8.GetString(m_vbPageBytes, nOffset + SUBDIRENTRY_OFFSET_NAME, nNameLength);
                }
                catch (Exception)
                {
                    continue;
                }

                // Loading fills the fields without writing back; only slots that passed every
                // check are live.
                aEntry.Init(nChain, nSize, nFlags, sName);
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
    // GetEntry
    //==========================================================================================

    internal
        SubDirEntry GetEntry (string sName)
        {
            // Scans every slot, free ones too; their null name can't equal a non-null name.
            foreach (SubDirEntry aEntry in m_vaDirEntries)
            {
                if (aEntry.Name == sName) return aEntry;
            }

            return null;
        }


    //==========================================================================================
    // AllocEntry
    //==========================================================================================

    internal
        SubDirEntry AllocEntry (string sName, SubDirEntryFlags nFlags)
        {
            // Names are limited in bytes, not characters, e.g. 27 two-byte UTF-8 characters use
            // exactly the 54 bytes.
            if (sName != null && Encoding.UTF8.GetByteCount(sName) > SUBDIRENTRY_LENGTH_NAME)
                throw new SubFileException(SubFileExceptionCode.Unknown);

            foreach (SubDirEntry aEntry in m_vaDirEntries)
            {
                // The first free slot in slot order is taken.
                if (aEntry.Cluster == 0)
                {
                    aEntry.Alloc(sName, nFlags);
                    return aEntry;
                }
            }

            // Null tells SubDir.AllocEntry this page is full and the next page, or a new one, must
            // be tried.
            return null;
        }


    //==========================================================================================
    // GetEntries
    //==========================================================================================

    internal
        IEnumerable<SubDirEntry> GetEntries()
        {
            // Runs lazily, so the slots are read when the caller enumerates; SubDir does that
            // inside its lock.
            foreach (SubDirEntry aEntry in m_vaDirEntries)
            {
                if (aEntry.Cluster != 0)
                    yield return aEntry;
            }
        }


    //==========================================================================================
    // WriteEntry
    //==========================================================================================

    internal
        void WriteEntry (SubDirEntry aEntry)
        {
            // The entry is found by reference, so only an object created for this page has a slot
            // here.
            int nIndex = Array.IndexOf(m_vaDirEntries, aEntry);
            if (nIndex < 0) throw new SubFileException(SubFileExceptionCode.Unknown);

            int nOffset = nIndex * SUBDIRENTRY_LENGTH_DIRENTRY;

            // Clearing the slot first removes a longer old name and leaves a freed slot all zeros.
            Array.Clear(m_vbPageBytes, nOffset, SUBDIRENTRY_LENGTH_DIRENTRY);

            SubUtil.ConvertToBytes(m_vbPageBytes, nOffset, aEntry.Cluster);
            SubUtil.ConvertToBytes(m_vbPageBytes, nOffset + SUBDIRENTRY_OFFSET_SIZE, aEntry.Size);

            m_vbPageBytes[nOffset + SUBDIRENTRY_OFFSET_FLAGS] = (byte)aEntry.Flags;

            // A deleted entry has a null name, so its length byte and name bytes stay zero.
            if (aEntry.Name != null)
            {
                byte[] vbNameBytes = Encoding.UTF8.GetBytes(aEntry.Name);
                // AllocEntry refuses new names above the byte limit; only a name read back from an
                // older container, cut there, can still reach it and is cut again the same way.
                int nLength = Math.Min(vbNameBytes.Length, SUBDIRENTRY_LENGTH_NAME);

                m_vbPageBytes[nOffset + SUBDIRENTRY_OFFSET_NAMELENGTH] = (byte)nLength;
                Buffer.BlockCopy(vbNameBytes, 0, m_vbPageBytes, nOffset + SUBDIRENTRY_OFFSET_NAME, nLength);
            }

            // The whole cluster is written for every single-slot change.
            WritePage();
        }


    //==========================================================================================
    // WritePage
    //==========================================================================================

    internal
        void WritePage()
        {
            // WriteCluster and ReadCluster always move one full cluster, which matches the buffer
            // length.
            m_aFat.WriteCluster(m_nCluster, m_vbPageBytes);
        }


    //==========================================================================================
    // ReadPage
    //==========================================================================================

    internal
        void ReadPage()
        {
            m_aFat.ReadCluster(m_nCluster, m_vbPageBytes);
        }
}


} // Galvira.SubFileSystem
