/*
 * Keeps the allocation table of the container: a linked list per cluster chain, stored as 4-byte
 * entries of a status byte and a 24-bit next-cluster link. The table itself lives in clusters
 * called FAT pages, each covering clusterSize / 4 clusters starting at its own cluster, and these
 * pages are chained to each other through the entry of their own cluster. Cluster n sits at byte
 * (n + 1) * clusterSize of the file, so the first cluster-sized block is outside the cluster
 * numbering. Allocation scans forward from the last cluster handed out, adding FAT pages and
 * growing the file as needed, and pages changed in memory reach disk only when FlushFat is called.
 * Public chain methods lock this object; ReadCluster and WriteCluster don't.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO;


namespace Galvira.SubFileSystem
{
    //==========================================================================================
    //
    //  Class SubFat
    //
    //==========================================================================================

    internal class SubFat
    {
        //  A cluster chain is a linked list of clusters in the SubFat.

        // Special chain values
        public const int                            MAXCLUSTERCOUNT = 0x1000000;
        /// <summary>
        /// A link of 0 means free; cluster 0 is the first FAT page and is never handed out, so 0
        /// also works as "no chain". MAXCLUSTERCOUNT, 0x1000000, is 2^24, the number of values a
        /// 24-bit link holds.
        /// </summary>
        public const int                            AVAILABLE = 0;
        public const int                            ENDOFCHAIN = -1;


        // Private variables

        private SubFile                             m_aSubFile;
        /// <summary>
        /// Always a power of two from 512 to 64K, so shift and mask replace division, e.g. 4096
        /// gives shift 12 and mask 4095.
        /// </summary>
        private readonly int                        m_nClusterSize;
        private readonly int                        m_nClusterShift;
        private readonly int                        m_nClusterMask;

        private List<SubFatPage>                    m_vaFatPages;
        /// <summary>
        /// Clusters covered by one FAT page, e.g. 128 for 512-byte clusters.
        /// </summary>
        private readonly int                        m_nFatPageEntryCount;

        /// <summary>
        /// Number of clusters the file holds, i.e. its size in clusters minus the leading block.
        /// </summary>
        private int                                 m_nClusterCount;
        /// <summary>
        /// Where the next allocation search starts, plus one; reset to 0 on every free so freed
        /// clusters are found again.
        /// </summary>
        private int                                 m_nLastClusterAllocated;


    // Private constructors
    private
        SubFat (SubFile aSubFile, int nClusterSize)
        {
            m_aSubFile = aSubFile;

            // Maps the requested size to its shift; any size not listed, including a bad one read
            // from a file, becomes 512.
            switch (nClusterSize)
            {
                case 1024:
                    m_nClusterShift = 10;
                    break;

                case 2048:
                    m_nClusterShift = 11;
                    break;

                case 4 * 1024:
                    m_nClusterShift = 12;
                    break;

                case 8 * 1024:
                    m_nClusterShift = 13;
                    break;

                case 16 * 1024:
                    m_nClusterShift = 14;
                    break;

                case 32 * 1024:
                    m_nClusterShift = 15;
                    break;

                case 64 * 1024:
                    m_nClusterShift = 16;
                    break;

                default:
                    nClusterSize = 512;
                    m_nClusterShift = 9;
                    break;
            }

            m_nClusterSize = nClusterSize;
            // The mask keeps the low bits of a byte offset, so (size & mask) != 0 means the size
            // is not a whole number of clusters.
            m_nClusterMask = nClusterSize - 1;

            m_vaFatPages = new List<SubFatPage>();

            // Four bytes per FAT entry, e.g. 4096-byte clusters give 1024 entries per page.
            m_nFatPageEntryCount = m_nClusterSize / 4;      // = FAT_ENTRY_SIZE
        }


    // Public static methods
    public static
        SubFat CreateFat (SubFile aSubFile, int nClusterSize)
        {
            SubFat aFat = new SubFat(aSubFile, nClusterSize);
            // A new table holds only FAT page 0 and the file grows to two blocks.
            aFat._CreateFat();

            return aFat;
        }


    public static
        SubFat ReadFat (SubFile aSubFile, int nClusterSize, int nFileSize)
        {
            SubFat aFat = new SubFat(aSubFile, nClusterSize);
            // The file size decides the cluster count and must be a whole number of clusters.
            aFat._ReadFat(nFileSize);

            return aFat;
        }


    // Public properties
    public
        SubFile File
        {
            get
                {
                    return m_aSubFile;
                }
        }

    public
        int ClusterSize
        {
            get
                {
                    return m_nClusterSize;
                }
        }


    //==========================================================================================
    // FlushFat
    //==========================================================================================

    public
        void FlushFat()
        {
            lock (this)
            {
                // Only pages changed since their last read or write are written.
                foreach (SubFatPage aFatPage in m_vaFatPages)
                {
                    aFatPage.Flush();
                }

                // The file flush follows the page writes so the table reaches the file in one
                // pass.
                m_aSubFile.Flush();
            }
        }


    //==========================================================================================
    // CreateChain
    //==========================================================================================

    public
        int CreateChain()
        {
            int nCluster;

            lock (this)
            {
                // The new cluster is marked end-of-chain, so it forms a chain of one.
                nCluster = _AllocCluster();
            }

            return nCluster;
        }


    //==========================================================================================
    // DeleteChain
    //==========================================================================================

    public
        void DeleteChain (int nCluster)
        {
            lock (this)
            {
                // Walks the links, freeing each cluster, until the cluster marked end-of-chain has
                // been freed.
                while (nCluster != ENDOFCHAIN)
                {
                    nCluster = _FreeCluster(nCluster);
                }
            }
        }


    //==========================================================================================
    // FollowChain
    //==========================================================================================

    public
        int FollowChain (int nCluster)
        {
            // Cluster 0 is the first FAT page, not data, so it is rejected along with -1 and
            // anything outside the file.
            if (nCluster == ENDOFCHAIN || nCluster == AVAILABLE || nCluster < 0 || nCluster >= m_nClusterCount)
                throw new ArgumentException();

            int nNext = ENDOFCHAIN;

            lock (this)
            {
                SubFatPage aFatPage = _GetFatPage(nCluster);
                nNext = aFatPage.NextCluster(nCluster);
            }

            // A link to a free cluster or past the file means the chain is damaged; -1 passes
            // through as the end.
            if (nNext == AVAILABLE || nNext >= m_nClusterCount)
                throw new SubFileException(SubFileExceptionCode.ClusterChainCorrupt);

            return nNext;
        }
    

    //==========================================================================================
    // AppendChain
    //==========================================================================================

    public
        int AppendChain (int nLastCluster)
        {
            // The same checks as FollowChain, so the tail must be a real data cluster.
            if (nLastCluster == ENDOFCHAIN || nLastCluster == AVAILABLE || nLastCluster < 0 || nLastCluster >= m_nClusterCount)
                throw new ArgumentException();

            int nNewCluster = ENDOFCHAIN;

            lock (this)
            {
                // Allocation comes first; the new cluster is already end-of-chain, so linking the
                // tail to it gives a complete chain.
                nNewCluster = _AllocCluster();

                SubFatPage aFatPage = _GetFatPage(nLastCluster);
                // Only the last cluster of a chain may be extended; linking from the middle would
                // cut off the rest of the chain.
                if (aFatPage.NextCluster(nLastCluster) != ENDOFCHAIN)
                    throw new SubFileException(SubFileExceptionCode.ClusterChainCorrupt);

                aFatPage.ChainCluster(nLastCluster, nNewCluster);
            }

            return nNewCluster;
        }


    //==========================================================================================
    // ReadCluster
    //==========================================================================================

    public
        void ReadCluster (int nCluster, byte[] vbBuffer, int nBufferOffset = 0)
        {
            // The +1 skips the leading block, e.g. with 4096-byte clusters cluster 2 starts at
            // byte 12288.
            int nOffset = (nCluster + 1) * m_nClusterSize;

            m_aSubFile.ReadBlock(nOffset, vbBuffer, nBufferOffset, m_nClusterSize);
        }


    //==========================================================================================
    // WriteCluster
    //==========================================================================================

    public
        void WriteCluster (int nCluster, byte[] vbBuffer, int nBufferOffset = 0)
        {
            // No range check here; callers pass cluster numbers taken from the table.
            int nOffset = (nCluster + 1) * m_nClusterSize;

            m_aSubFile.WriteBlock(nOffset, vbBuffer, nBufferOffset, m_nClusterSize);
        }


    //==========================================================================================
    // _CreateFat
    //==========================================================================================

    private
        void _CreateFat()
        {
            // Add the first Fat page only.
            // The following FAT pages will be created on demand.

            SubFatPage aFatPage = new SubFatPage(this, 0);
            // Page 0's constructor marks its own cluster 0 end-of-chain, so it is never allocated
            // and ends the page chain.
            m_vaFatPages.Add(aFatPage);

            // The first FAT page makes the cluster 0 unavailable.

            _EnsureClusterCount(1);
        }


    //==========================================================================================
    // _ReadFat
    //==========================================================================================

    private
        void _ReadFat (int nFileSize)
        {
            // The file needs the leading block plus at least one cluster for FAT page 0, e.g. 1024
            // bytes with 512-byte clusters.
            if ((nFileSize & m_nClusterMask) != 0 || nFileSize < 2 * m_nClusterSize)
                throw new SubFileException(SubFileExceptionCode.InvalidFile);

            // One block is left out for the leading block, e.g. a 40960-byte file with 4096-byte
            // clusters has 10 blocks and 9 clusters.
            m_nClusterCount = (nFileSize >> m_nClusterShift) - 1;


            // Load the FAT pages

            int nPageCluster = 0;

            // Follows the page chain from cluster 0 through the entry each page holds for its own
            // cluster.
            while (true)
            {
                SubFatPage aFatPage = new SubFatPage(this, nPageCluster);
                aFatPage.Read();

                m_vaFatPages.Add(aFatPage);

                // A page's own cluster is the first cluster it covers, so its own entry links to
                // the next page.
                int nNext = aFatPage.NextCluster(nPageCluster);

                if (nNext == ENDOFCHAIN) break;

                // Each page must sit right after the clusters of the one before, e.g. 0, 128, 256
                // with 128 entries per page; _GetFatPage relies on this by dividing by the entry
                // count.
                if (nNext != nPageCluster + m_nFatPageEntryCount)
                    throw new SubFileException(SubFileExceptionCode.AllocationTableCorrupt);

                nPageCluster = nNext;
            }
        }


    //==========================================================================================
    // _AddFatPage
    //==========================================================================================

    private
        SubFatPage _AddFatPage()
        {
            // Alloc next available cluster

            int nCluster = _AddCluster();

            // Create new FAT page

            SubFatPage aFatPage = new SubFatPage(this, nCluster);
            // The new page starts dirty and is written by the next FlushFat.
            m_vaFatPages.Add(aFatPage);

            // Make the previous FAT page point to the new FAT page

            SubFatPage aTailPage = m_vaFatPages[m_vaFatPages.Count - 2];

            // The previous page's own entry, which was end-of-chain, now links to the new page,
            // keeping the chain _ReadFat walks.
            aTailPage.ChainCluster(aTailPage.Cluster, nCluster);

            return aFatPage;
        }


    //==========================================================================================
    // _AddCluster
    //==========================================================================================

    private
        int _AddCluster()
        {
            // The cluster just past the end of the file; when every page is full this is the first
            // cluster the next page covers.
            int nClusterAvailable = m_nClusterCount;

            // Grows the file by one cluster so the new page has room on disk.
            _EnsureClusterCount(nClusterAvailable + 1);

            return nClusterAvailable;
        }


    //==========================================================================================
    // _AllocCluster
    //==========================================================================================

    private
        int _AllocCluster()
        {
            // A next-fit search, e.g. after cluster 130 was handed out the search starts at 131.
            int nStartCluster = m_nLastClusterAllocated + 1;
            // The page covering the start, e.g. 131 / 128 = page 1.
            int nPageIndex = nStartCluster / m_nFatPageEntryCount;

            while (true)
            {
                // Get the next Fat page
                // Add a new Fat page, if the index is beyond the array

                SubFatPage aFatPage;

                // Only reached when every existing page is full; the new page covers the next
                // block of clusters and all but its own are free.
                if (nPageIndex >= m_vaFatPages.Count)
                {
                    aFatPage = _AddFatPage();
                }
                else
                {
                    aFatPage = m_vaFatPages[nPageIndex];
                }

                // Alloc a cluster in the page, if any are available

                int nCluster = aFatPage.AllocCluster(nStartCluster);
                // A page can return a cluster past the current file end, since its free entries go
                // to the end of the page.
                if (nCluster >= 0)
                {
                    // Grows the file when the cluster found is beyond the current count, e.g.
                    // cluster 131 needs a count of 132.
                    _EnsureClusterCount(nCluster + 1);

                    m_nLastClusterAllocated = nCluster;
                    return m_nLastClusterAllocated;
                }

                // Next time we will start with the first cluster in the next Fat page

                nPageIndex++;
                // The search never goes back to earlier pages; only a free resets the start to
                // cluster 1.
                nStartCluster = nPageIndex * m_nFatPageEntryCount;
            }
        }


    //==========================================================================================
    // _FreeCluster
    //==========================================================================================

    private
        int _FreeCluster (int nCluster)
        {
            // Get the relevant Fat page

            SubFatPage aFatPage = _GetFatPage(nCluster);

            // Get the link to the next cluster in the chain

            int nNext = aFatPage.NextCluster(nCluster);

            // Free the cluster by making it available

            aFatPage.FreeCluster(nCluster);

            // Resets the search start so the next allocation scans again from cluster 1 and can
            // reuse this cluster.
            m_nLastClusterAllocated = AVAILABLE;

            return nNext;
        }


    //==========================================================================================
    // _GetFatPage
    //==========================================================================================

    private
        SubFatPage _GetFatPage (int nCluster)
        {
            // No range check; FollowChain and AppendChain check the cluster before calling.
            int nPageIndex = nCluster / m_nFatPageEntryCount;

            return m_vaFatPages[nPageIndex];
        }


    //==========================================================================================
    // _EnsureClusterCount
    //==========================================================================================

    private
        void _EnsureClusterCount (int nClusterCount)
        {
            // The count only grows; freeing clusters never shrinks the file.
            if (nClusterCount > m_nClusterCount)
            {
                m_nClusterCount = nClusterCount;

                // One extra block for the leading block, e.g. one cluster of 512 bytes needs a
                // 1024-byte file.
                int nFileSize = (1 + nClusterCount) * m_nClusterSize;

                m_aSubFile.SetFileSize(nFileSize);
            }
        }


//==============================================================================================
//
//  Class SubFatPage
//
//==============================================================================================

private class SubFatPage
    {
        // FAT page layout:

        //  Each 4-byte entry consists of:

        //  Off+00  Byte    Cluster status
        //  Off+01  Int24   Link

    // Private constants

        private const byte                          FAT_AVAILABLE = 0;
        /// <summary>
        /// Status values of the entry's first byte; a link is read only for FAT_CHAINED.
        /// </summary>
        private const byte                          FAT_CHAINED = 1;
        private const byte                          FAT_ENDOFCHAIN = 255;


        // Private variables
    
        private SubFat                              m_aFat;
        private int                                 m_nCluster;

        /// <summary>
        /// One cluster of entries; entry i describes cluster m_nCluster + i.
        /// </summary>
        private byte[]                              m_vbFatPage;
        private int                                 m_nEntryCount;
        /// <summary>
        /// Entry count is a power of two, so masking a cluster number gives its index in the page.
        /// </summary>
        private int                                 m_nEntryMask;

        /// <summary>
        /// True for a page built in memory, false after a read or write, true again after any entry
        /// change.
        /// </summary>
        private bool                                m_fDirty;


    // Public constructors
    public
        SubFatPage (SubFat aFat, int nCluster)
        {
            m_aFat = aFat;
            m_nCluster = nCluster;

            m_vbFatPage = new byte[m_aFat.ClusterSize];
            // The first entry describes the page's own cluster; end-of-chain keeps it from being
            // allocated and marks this as the last FAT page.
            m_vbFatPage[0] = FAT_ENDOFCHAIN;

            // Four bytes per entry, e.g. 4096-byte clusters give 1024 entries and a mask of 1023.
            m_nEntryCount = m_aFat.ClusterSize >> 2;
            m_nEntryMask = m_nEntryCount - 1;

            // A new page has never been written, so the first flush must write it.
            m_fDirty = true;
        }


    // Public properties
    public
        int Cluster
        {
            get
                {
                    return m_nCluster;
                }
        }


    //==========================================================================================
    // Read
    //==========================================================================================

    public
        void Read()
        {
            m_aFat.ReadCluster(m_nCluster, m_vbFatPage);
            // Reading replaces the in-memory bytes, including the own-cluster entry the
            // constructor set.
            m_fDirty = false;
        }


    //==========================================================================================
    // Write
    //==========================================================================================

    public
        void Write()
        {
            m_aFat.WriteCluster(m_nCluster, m_vbFatPage);
            m_fDirty = false;
        }


    //==========================================================================================
    // Flush
    //==========================================================================================

    public
        void Flush()
        {
            // Clean pages are skipped, so a flush writes only what changed.
            if (m_fDirty)
            {
                Write();
            }
        }


    //==========================================================================================
    // NextCluster
    //==========================================================================================

    public
        int NextCluster (int nCluster)
        {
            int nOffset = _GetOffset(nCluster);

            return _GetEntry(nOffset);
        }


    //==========================================================================================
    // ChainCluster
    //==========================================================================================

    public
        void ChainCluster (int nThisCluster, int nNextCluster)
        {
            int nOffset = _GetOffset(nThisCluster);

            _SetEntry(nOffset, FAT_CHAINED, nNextCluster);
        }


    //==========================================================================================
    // AllocCluster
    //==========================================================================================

    public
        int AllocCluster (int nStartCluster)
        {
            // Starts at the start cluster's offset and runs to the page end, so clusters before it
            // in this page are not looked at.
            for (int nOffset = _GetOffset(nStartCluster); nOffset < m_aFat.ClusterSize; nOffset += 4)
            {
                if (m_vbFatPage[nOffset] == FAT_AVAILABLE)
                {
                    // The new cluster becomes a one-cluster chain with a zero link.
                    _SetEntry(nOffset, FAT_ENDOFCHAIN, 0);
                    // The page's first cluster plus the entry index, e.g. page 128 and offset 12
                    // give cluster 131.
                    return m_nCluster + (nOffset >> 2);
                }
            }

            // -1 tells _AllocCluster this page has nothing free from the start point on.
            return ENDOFCHAIN;
        }


    //==========================================================================================
    // FreeCluster
    //==========================================================================================

    public
        void FreeCluster (int nCluster)
        {
            int nOffset = _GetOffset(nCluster);

            // Status and link are both zeroed.
            _SetEntry(nOffset, FAT_AVAILABLE, 0);
        }


    //==========================================================================================
    // _GetOffset
    //==========================================================================================

    private
        int _GetOffset (int nCluster)
        {
            // Index in the page times four, e.g. with 128 entries cluster 131 gives index 3 and
            // offset 12.
            return (nCluster & m_nEntryMask) << 2;
        }


    //==========================================================================================
    // _GetEntry
    //==========================================================================================

    private
        int _GetEntry (int nOffset)
        {
            byte nStatus = m_vbFatPage[nOffset];

            switch (nStatus)
            {
                case FAT_AVAILABLE:
                    return AVAILABLE;

                case FAT_ENDOFCHAIN:
                    return ENDOFCHAIN;

                case FAT_CHAINED:
                {
                    // The link is 24 bits, low byte first, e.g. bytes 01 83 00 00 give status
                    // chained and next cluster 131.
                    int nNext = m_vbFatPage[nOffset + 1] | (m_vbFatPage[nOffset + 2] << 8) | (m_vbFatPage[nOffset + 3] << 16);
                    return nNext;
                }

                default:
                    // Any other status byte means the page holds bytes that aren't a valid FAT
                    // entry.
                    throw new Exception("Illegal cluster status! Page=" + m_nCluster + " Offset=" + nOffset + " Status=" + nStatus);
            }
        }


    //==========================================================================================
    // _SetEntry
    //==========================================================================================

    private
        void _SetEntry (int nOffset, byte nStatus, int nNextCluster)
        {
            // Written byte by byte, so the layout is the same on any platform.
            m_vbFatPage[nOffset] = nStatus;

            // Only the low 24 bits of the link are stored, low byte first.
            m_vbFatPage[nOffset + 1] = (byte)nNextCluster;
            nNextCluster >>= 8;

            m_vbFatPage[nOffset + 2] = (byte)nNextCluster;
            nNextCluster >>= 8;

            m_vbFatPage[nOffset + 3] = (byte)nNextCluster;

            // Mark the page as modified, so that Flush() will write it to disk.
        
            m_fDirty = true;
        }
}


} // class SubFat
}
