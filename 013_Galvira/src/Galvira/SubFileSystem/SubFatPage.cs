using System;

namespace Galvira.SubFileSystem
{
	#region SubFatPage Class

	/// <summary>
	/// One page of the allocation table: each cluster has a 4-byte entry, a status byte then a
	/// 24-bit little-endian next-cluster number, so a page covers ClusterSize/4 clusters.
	/// </summary>
	internal class SubFatPage
	{
		private SubFat	m_aFat;						// file allocation table object
		private int		m_nCluster;					// base cluster number
		private byte[]	m_vbFatPage;				// data buffer for FAT page
		private int		m_nEntryCount;				// number of entries in page
		private int		m_nEntryMask;				// cluster entry mask
		private bool m_fDirty;                  // true if page buffer has changed

        internal const byte FAT_AVAILABLE = 0x00;
        internal const byte FAT_CHAINED = 0x01;
        internal const byte FAT_ENDOFCHAIN = 0xFF;


        #region Public methods

        internal SubFatPage(SubFat aFat, int nCluster)
		{
			m_aFat		= aFat;
			m_nCluster	= nCluster;
			m_vbFatPage = new byte[m_aFat.ClusterSize];
			// Entry 0 is preset to end-of-chain so a new page never hands out its own first
			// cluster.
			m_vbFatPage[0] = SubFatPage.FAT_ENDOFCHAIN;
			m_nEntryCount	= m_aFat.ClusterSize >> 2;
			// Mask works only when the entry count is a power of two; e.g. 4096-byte clusters give
			// 1024 entries, mask 0x3FF.
			m_nEntryMask	= m_nEntryCount - 1;
			// A new page has never been written, so Flush must write it out.
			m_fDirty		= true;
		}	// end of SubFatPage()

		internal int Cluster
		{
			get { return m_nCluster; }
        }   // end of Cluster property

		internal void Read()
		{
			m_aFat.ReadCluster(m_nCluster, m_vbFatPage);
			m_fDirty = false;
        }   // end of Read()

		internal void Write()
		{
			m_aFat.WriteCluster(m_nCluster, m_vbFatPage);
			m_fDirty = false;
        }   // end of Write()

		internal void Flush()
		{
			if(m_fDirty)
				Write();
        }   // end of Flush()

		/// <summary>
		/// Returns 0 for a free cluster, -1 at end of chain, else the next cluster number; an
		/// unknown status byte throws.
		/// </summary>
		internal int NextCluster(int nCluster)
		{
			int nOffset = _GetOffset(nCluster);
			return  _GetEntry(nOffset);
        }   // end of NextCluster()

		internal void ChainCluster(int nThisCluster, int nNextCluster)
		{
			int	nOffset = _GetOffset(nThisCluster);
			_SetEntry(
					nOffset, SubFatPage.FAT_CHAINED, nNextCluster);
        }   // end of ChainCluster()

		internal int AllocCluster(int nStartCluster)
		{
			int nOffset	= _GetOffset(nStartCluster);
			int nMax	= m_aFat.ClusterSize;

			for(; nOffset < nMax; nOffset += 4)
			{
				// if cluster is available, allocate it with next == end of chain
				if (m_vbFatPage[nOffset] == SubFatPage.FAT_AVAILABLE)
				{
					_SetEntry(nOffset,
						SubFatPage.FAT_ENDOFCHAIN, 0);
					// Page base plus entry index; e.g. base 1024 and offset 40 give cluster 1034.
					return m_nCluster + (nOffset >> 2);
				}	// end if()
			}	// end for()

			// -1 means no free entry from the start cluster to the end of this page.
			return -1;
        }   // end of AllocCluster()

		internal void FreeCluster(int nCluster)
		{
			int nOffset	= _GetOffset(nCluster);
			_SetEntry(nOffset, SubFatPage.FAT_AVAILABLE, 0);
		}	// end of FreeCluster()

        #endregion


        #region Private methods

        private int _GetOffset(int nCluster)
		{
			// calc offset into buffer for FAT entry
			return (nCluster & m_nEntryMask) << 2;
        }   // end of _GetOffset()

		private int _GetEntry(int nOffset)
		{
			// get status byte from buffer
			byte nStatus = m_vbFatPage[nOffset];

			switch(nStatus)
			{
				case SubFatPage.FAT_AVAILABLE:
					return SubFat.AVAILABLE;	// cluster available

				case SubFatPage.FAT_ENDOFCHAIN:
					return SubFat.ENDOFCHAIN;	// cluster chain ends here

				case SubFatPage.FAT_CHAINED:
					// Bytes 1-3 assemble the 24-bit next-cluster number, high byte first.
					int nNextCluster= (int) m_vbFatPage[nOffset + 3];
					nNextCluster	= (nNextCluster << 8) | m_vbFatPage[nOffset + 2];
					nNextCluster	= (nNextCluster << 8) | m_vbFatPage[nOffset + 1];
					return nNextCluster;

				default:
					throw new Exception("Illegal cluster status! Page=" + m_nCluster + " Offset=" + nOffset + " Status=" + nStatus);
				}	// end switch
        }   // end of _GetEntry()

		private void _SetEntry(
					int nOffset, byte nStatus, int nNextCluster)
		{
			m_vbFatPage[nOffset++] = nStatus;
			// put next cluster into buffer
			m_vbFatPage[nOffset++] = (byte) nNextCluster;
			nNextCluster >>= 8;
			m_vbFatPage[nOffset++] = (byte) nNextCluster;
			nNextCluster >>= 8;
			m_vbFatPage[nOffset++] = (byte) nNextCluster;
			m_fDirty = true;
        }   // end of _SetEntry()

        #endregion
    }

    #endregion
}
